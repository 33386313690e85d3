/*
 * Returns a new log4net-backed ILogger for the given type on every call.
 */
using System;

namespace Utilities.Logging
{
    public static class LoggerFactory
    {
        public static ILogger GetLogger(Type type)
        {
            return new Log4NetWrapper(type);
        }
    }
}
