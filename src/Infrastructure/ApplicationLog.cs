/*
 * Writes log records through the business layer's LogManager in three kinds: error, audit and
 * login. Each method builds a Log stamped with the local time, the application name as source and
 * the session username, then hands it to LogManager.Create together with that username. Error and
 * audit entries take a severity that defaults to 0, while login entries always use 0. Nothing is
 * caught, so a failed write reaches the caller.
 */
using System;
using System.Web;

using MzServiceTicker.Infrastructure.Session;
using MzCommon.ExceptionHandler;
using MzCommon.ApplicationContext;
using MzCommon.MessageHandler;
using MzServiceTickerBusiness;
using MzServiceTickerModel;

namespace MzServiceTicker.Infrastructure
{
    /// <summary>
    /// Este proyecto usa 2 servicios de log 
    ///  - 1 de messageLog que devuelve msg al usuario, al sistema y tambien lo persiste, cuando se lanza una exception por ejemplo
    ///  - 2 uno de applicationWideLog que solo persiste datos
    /// </summary>
    public static class ApplicationLog
    {
        #region ERROR_LOG

        public static void ErrorLog(String message, int severity = 0)
        {
            LogManager mgr = new LogManager();
            Log logObj = new Log();

            // DateTime.Now is the server's local time, not UTC.
            logObj.DateTime = DateTime.Now;
            logObj.LogType = Log.LogMsgTypes.ERROR;
            logObj.Severity = severity;
            logObj.Source = ApplicationContextHelper.GetApplicationName();
            // The username comes from SessionControl, so each entry records whoever is logged in
            // for the current request.
            logObj.Username = SessionControl.GetUsername();
            logObj.Message = message;

            mgr.Create(logObj, logObj.Username);
        }

        #endregion

        #region AUDIT_LOG

        public static void AuditLog(string message, int severity = 0)
        {
            LogManager mgr = new LogManager();
            Log logObj = new Log();

            logObj.DateTime = DateTime.Now;
            logObj.LogType = Log.LogMsgTypes.AUDIT;
            logObj.Severity = severity;
            logObj.Source = ApplicationContextHelper.GetApplicationName();
            logObj.Username = SessionControl.GetUsername();
            logObj.Message = message;

            mgr.Create(logObj, logObj.Username);
        }

        #endregion

        #region LOGIN_LOG

        public static void LoginLog(string message)
        {
            LogManager mgr = new LogManager();
            Log logObj = new Log();

            logObj.DateTime = DateTime.Now;
            logObj.LogType = Log.LogMsgTypes.LOGIN;
            logObj.Severity = 0;
            logObj.Source = ApplicationContextHelper.GetApplicationName();
            logObj.Username = SessionControl.GetUsername();
            logObj.Message = message;

            mgr.Create(logObj, logObj.Username);
        }

        #endregion
    }
}
