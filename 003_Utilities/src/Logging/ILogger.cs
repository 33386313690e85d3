namespace Utilities.Logging
{
    /// <summary>
    /// The logger that LoggerFactory hands out (a log4net wrapper).
    /// </summary>
    public interface ILogger
    {
        void Error(object message);
        bool IsErrorEnabled { get; }
        void Warn(object message);
        bool IsWarnEnabled { get; }
        void Debug(object message);
        bool IsDebugEnabled { get; }
        void Info(object message);
        bool IsInfoEnabled { get; }
    }
}
