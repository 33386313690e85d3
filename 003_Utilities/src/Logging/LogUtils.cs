/*
 * Static logging helpers over one shared logger. Debug calls are filtered by the logType app
 * setting, while error and info calls always pass through. Exceptions are flattened into text by
 * CreateExceptionLog before they are logged.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Text;
using MethodBase = System.Reflection.MethodBase;

namespace Utilities.Logging
{
    public static class LogUtils
    {
        /// <summary>
        /// Created once, when the class is first used, by passing LogUtils's own type to the
        /// factory via reflection.
        /// </summary>
        private static readonly ILogger Logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Logs at Info level only when the logType app setting equals logType ignoring case, so
        /// "Proxy" matches a setting of "PROXY"; a missing setting logs nothing.
        /// </summary>
        public static void LogDebug(string ex, string logType)
        {
            var configLogType = ConfigurationManager.AppSettings["logType"];
            if (configLogType != null && configLogType.Equals(logType, StringComparison.OrdinalIgnoreCase))
            {
                Logger.Info(ex);
            }
        }

        public static void LogDebug(Exception ex, string logType)
        {
            var configLogType = ConfigurationManager.AppSettings["logType"];
            if (configLogType != null && configLogType.Equals(logType, StringComparison.OrdinalIgnoreCase))
            {
                Logger.Info(CreateExceptionLog(ex));
            }
        }

        public static void LogError(string ex)
        {
            Logger.Error(ex);
        }

        public static void LogInfo(string ex)
        {
            Logger.Info(ex);
        }

        public static void LogError(Exception ex)
        {
            LogError(CreateExceptionLog(ex));
        }

        /// <summary>
        /// Walks the InnerException chain from outer to inner, writing one block per exception with
        /// a blank line after each. An exception with one inner exception gives two blocks, and
        /// null gives an empty string.
        /// </summary>
        public static string CreateExceptionLog(Exception exception)
        {
            var exceptionLog = new StringBuilder();
            while (exception != null)
            {
                exceptionLog.AppendLine("Name:" + exception.GetType().Name)
                            .AppendLine("Message:" + exception.Message)
                            .AppendLine("Target:" + exception.TargetSite)
                            .AppendLine("Stack:" + exception.StackTrace)
                            .AppendLine();
                exception = exception.InnerException;
            }
            return exceptionLog.ToString();
        }
    }
}
