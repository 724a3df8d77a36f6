<%@ Application Codebehind="MzServiceTicker.Web/Global.asax.cs" Inherits="MzServiceTicker.MvcApplication" Language="C#" %>
