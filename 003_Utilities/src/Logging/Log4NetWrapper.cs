/*
 * Adapts a log4net logger to ILogger: the constructor fetches the logger for the given type once,
 * and each method and flag forwards straight to it with no added formatting or filtering.
 */
using System;
using log4net;

namespace Utilities.Logging
{
    public class Log4NetWrapper : ILogger
    {
        private readonly ILog _logger;

        public Log4NetWrapper(Type type)
        {
            _logger = LogManager.GetLogger(type);
        }

        public void Error(object message)
        {
            _logger.Error(message);
        }

        /// <summary>
        /// These flags read the level currently configured for the wrapped logger, so callers can
        /// test one before building a costly message.
        /// </summary>
        public bool IsErrorEnabled
        {
            get { return _logger.IsErrorEnabled; }
        }

        public void Warn(object message)
        {
            _logger.Warn(message);
        }

        public bool IsWarnEnabled
        {
            get { return _logger.IsWarnEnabled; }
        }

        public void Debug(object message)
        {
            _logger.Debug(message);
        }

        public bool IsDebugEnabled
        {
            get { return _logger.IsDebugEnabled; }
        }

        public void Info(object message)
        {
            _logger.Info(message);
        }

        public bool IsInfoEnabled
        {
            get { return _logger.IsInfoEnabled; }
        }
    }
}
