namespace ZALVAVIA.Automator.Globals.Logging.log4net
{
    using global::log4net.Core;
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    ///     Propagates an exception thrown within an appender, if that appender detected it was in the Append method (append
    ///     initiated exception). Does not propagate if there is no Append on the stack. Useful when using failover appenders.
    /// </summary>
    /// <typeparam name="TAppender">The type of the appender using this error handler</typeparam>
    public class PropagateErrorHandler<TAppender> : IErrorHandler
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the error handler of log4net to use if not in the Append method (i.e. not append initiated exception)
        /// </summary>
        public IErrorHandler ErrorHandler { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        ///     This method is called when an error occurs in the <see cref="IAppender" />.
        /// </summary>
        /// <param name="message">The message associated with the error</param>
        /// <param name="e">The <see cref="Exception" /> thrown when the error occurred</param>
        /// <param name="errorCode">The <paramref name="errorCode" /> type</param>
        /// <remarks>
        ///     <para>
        ///         This method is called when an error occurs in the
        ///         <see cref="IAppender" />. The <paramref name="message" />
        ///         and <paramref name="e" /> fields may contain additional information
        ///         about the error.
        ///     </para>
        ///     <para>
        ///         The <paramref name="errorCode" /> field is set to one of the
        ///         predefined error codes in <see cref="ErrorCode" />. When
        ///         using the <see cref="ErrorHandler" /> to log to an alternate
        ///         appender this code can be used to decide whether to immediately
        ///         log the error or to buffer the message until later.
        ///     </para>
        /// </remarks>
        public void Error(string message, Exception e, ErrorCode errorCode)
        {
            // Propagate runs first. When it throws, the wrapped handler is skipped, so an
            // append-time failure is reported only as the exception.
            Propagate(message, e);
            ErrorHandler?.Error(message, e, errorCode);
        }

        /// <summary>
        ///     This method is called when an error occurs in the <see cref="IAppender" />.
        /// </summary>
        /// <param name="message">The message associated with the error</param>
        /// <param name="e">The <see cref="Exception" /> thrown when the error occurred</param>
        /// <remarks>
        ///     <para>
        ///         This method is called when an error occurs in the
        ///         appender. The <paramref name="message" /> and
        ///         <paramref name="e" /> fields may contain additional information
        ///         about the error.
        ///     </para>
        ///     <para>
        ///         This method is equivalent to calling the <see cref="Error(String,Exception,ErrorCode)" />
        ///         passing the <see cref="ErrorCode.GenericFailure" /> error code.
        ///     </para>
        /// </remarks>
        public void Error(string message, Exception e)
        {
            Propagate(message, e);
            ErrorHandler?.Error(message, e);
        }

        /// <summary>
        ///     This method is called when an error occurs in the <see cref="IAppender" />.
        /// </summary>
        /// <param name="message">The message associated with the error</param>
        /// <remarks>
        ///     <para>
        ///         This method is called when an error occurs in the
        ///         appender. The <paramref name="message" /> parameter
        ///         may contain additional information about the error.
        ///     </para>
        ///     <para>
        ///         This method is equivalent to creating a new <see cref="Exception" />
        ///         and calling the <see cref="Error(String,Exception)" />
        ///         passing <see langword="null" /> as the Exception.
        ///     </para>
        /// </remarks>
        public void Error(string message)
        {
            Propagate(message);
            ErrorHandler?.Error(message);
        }

        #endregion

        /// <summary>
        /// True when any frame's method is declared directly on TAppender and named Append. A
        /// subclass overriding Append declares its own method and does not match. The full stack is
        /// walked on every error, so the cost is paid only when something fails.
        /// </summary>
        private static bool WasInAppend()
        {
            var frames = new StackTrace().GetFrames();

            // Without frames the error is only forwarded, never thrown.
            if(frames != null)
            {
                return
                    frames.Select(frame => frame.GetMethod())
                        .Any(method => method.DeclaringType == typeof(TAppender) && method.Name.Equals("Append"));
            }

            return false;
        }

        private static void Propagate(string message, Exception e)
        {
            if (WasInAppend())
            {
                // The original exception becomes the inner exception. The catch in the failover
                // appender accepts any exception type.
                throw new AggregateException(message, e);
            }
        }

        private static void Propagate(string message)
        {
            if (WasInAppend())
            {
                // Without an exception object, a LogException carries only the message.
                throw new LogException("Error logging an event: " + message);
            }
        }
    }
}
