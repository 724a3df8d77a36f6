<%@ Application Codebehind="Global.asax.cs" Inherits="MzServiceTicker.MvcApplication" Language="C#" %>
