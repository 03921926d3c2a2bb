namespace ZALVAVIA.Automator.Globals.Logging.log4net
{
    using global::log4net.Core;
    using global::log4net.Layout.Pattern;
    using System.IO;

    /// <summary>
    /// Writes the level field of a log line the way Logg.GetLogDebug marks it: "!" for Error and
    /// higher, a blank for every lower level.
    /// </summary>
    public class CustomLogLevelPatternConverter : PatternLayoutConverter
    {
        /// <summary>
        /// Write the level marker into the log output
        /// </summary>
        /// <param name="writer">TextWriter to which the log output will be written</param>
        /// <param name="loggingEvent">The event being logged.</param>
        protected override void Convert(TextWriter writer, LoggingEvent loggingEvent)
        {
            writer.Write(loggingEvent.Level >= Level.Error ? "!" : " ");
        }
    }
}
