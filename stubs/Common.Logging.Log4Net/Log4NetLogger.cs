/*
 * Passes Common.Logging calls on to one log4net ILogger: each enabled check asks that logger about
 * the matching level, and each write goes to it with its level mapped across, where any unmapped
 * level becomes Off.
 */
using System;
using Common.Logging.Factory;
using log4net.Core;

namespace Common.Logging.Log4Net
{
    /// <summary>
    /// A Common.Logging logger writing to one log4net logger.
    /// </summary>
    public class Log4NetLogger : AbstractLogger
    {
        private static readonly Type CallerStackBoundaryType = typeof(AbstractLogger);
        private static readonly IVariablesContext GlobalContext = new Log4NetGlobalVariablesContext();
        private static readonly IVariablesContext ThreadContext = new Log4NetThreadVariablesContext();

        private readonly ILogger _logger;

        public Log4NetLogger(ILogger logger)
        {
            _logger = logger;
        }

        public override bool IsTraceEnabled => _logger.IsEnabledFor(Level.Trace);
        public override bool IsDebugEnabled => _logger.IsEnabledFor(Level.Debug);
        public override bool IsInfoEnabled => _logger.IsEnabledFor(Level.Info);
        public override bool IsWarnEnabled => _logger.IsEnabledFor(Level.Warn);
        public override bool IsErrorEnabled => _logger.IsEnabledFor(Level.Error);
        public override bool IsFatalEnabled => _logger.IsEnabledFor(Level.Fatal);

        public override IVariablesContext GlobalVariablesContext => GlobalContext;
        public override IVariablesContext ThreadVariablesContext => ThreadContext;

        protected override void WriteInternal(LogLevel logLevel, object message, Exception exception)
        {
            _logger.Log(CallerStackBoundaryType, GetLevel(logLevel), message, exception);
        }

        private static Level GetLevel(LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.All:
                    return Level.All;
                case LogLevel.Trace:
                    return Level.Trace;
                case LogLevel.Debug:
                    return Level.Debug;
                case LogLevel.Info:
                    return Level.Info;
                case LogLevel.Warn:
                    return Level.Warn;
                case LogLevel.Error:
                    return Level.Error;
                case LogLevel.Fatal:
                    return Level.Fatal;
                default:
                    return Level.Off;
            }
        }
    }
}
