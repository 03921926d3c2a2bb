using Common.Logging.Configuration;
using Common.Logging.Factory;

namespace Common.Logging.Log4Net
{
    /// <summary>
    /// Hands out Common.Logging loggers that write to the log4net logger of the same name. The
    /// properties are accepted for the caller's sake; log4net is configured by the caller.
    /// </summary>
    public class Log4NetLoggerFactoryAdapter : AbstractCachingLoggerFactoryAdapter
    {
        public Log4NetLoggerFactoryAdapter(NameValueCollection properties)
            : base(true)
        {
        }

        protected override ILog CreateLogger(string name)
        {
            return new Log4NetLogger(global::log4net.LogManager.GetLogger(name).Logger);
        }
    }
}
