namespace ZALVAVIA.Automator.Globals.Logging.log4net
{
    using global::log4net.Appender;
    using global::log4net.Core;

    /// <summary>
    ///     Replaces the default failover mechanism of log4net, which can only be set to log to a second appender the same
    ///     way the primary appender is, i.e. event log or file.
    ///     Usage:
    ///     &lt;appender name="FailOverAppender"
    ///     type="ZALVAVIA.Automator.Globals.Logging.log4net.FailoverAppender, AutomatorGlobals" &gt;
    ///     &lt;property&gt;
    ///     &lt;name&gt;PrimaryAppender&lt;/name&gt;
    ///     &lt;value value="ADONetAppender" /&gt;
    ///     &lt;/property&gt;
    ///     &lt;property&gt;
    ///     &lt;name&gt;FailOverAppender&lt;/name&gt;
    ///     &lt;value value="EventLogAppender" /&gt;
    ///     &lt;/property&gt;
    ///     &lt;/appender&gt;
    /// </summary>
    public class FailoverAppender : AppenderSkeleton
    {
        #region Fields

        /// <summary>
        /// Both appenders are set by name from configuration, as in the usage example above.
        /// </summary>
        private AppenderSkeleton _primaryAppender;
        private AppenderSkeleton _failOverAppender;

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the appender to use for logging as specified in the log4net's configuration section
        /// </summary>
        public AppenderSkeleton PrimaryAppender
        {
            get
            {
                return _primaryAppender;
            }
            set
            {
                _primaryAppender = value;
                // The primary's DoAppend reports its failures to its ErrorHandler instead of
                // throwing. This wrapper rethrows them while FailoverAppender.Append is on the
                // stack, so the catch in Append sees them. It captures this appender's
                // ErrorHandler at set time. A null value throws here.
                _primaryAppender.ErrorHandler = new PropagateErrorHandler<FailoverAppender>
                {
                    ErrorHandler = ErrorHandler
                };
            }
        }

        /// <summary>
        ///     Gets or sets the appender to use if the <see cref="PrimaryAppender" /> cannot be reached or throws an exception, as
        ///     specified in the log4net's configuration section
        /// </summary>
        public AppenderSkeleton FailOverAppender
        {
            get
            {
                return _failOverAppender;
            }
            set
            {
                _failOverAppender = value;
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        ///     Attempts to append the event to the primary appender. If that throws, the event is appended to the
        ///     failover appender instead.
        /// </summary>
        /// <param name="loggingEvent">the event being logged</param>
        protected override void Append(LoggingEvent loggingEvent)
        {
            try
            {
                // With no primary set, nothing is written and the failover is not tried either.
                PrimaryAppender?.DoAppend(loggingEvent);
            }
            catch
            {
                // Any exception from the primary lands here. An exception from the failover is not
                // caught in Append.
                FailOverAppender?.DoAppend(loggingEvent);
            }
        }

        #endregion
    }
}
