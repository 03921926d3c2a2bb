namespace ZALVAVIA.Automator.Globals.Logging.log4net
{
    using global::log4net.Core;
    using global::log4net.Layout.Pattern;
    using System;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// Writes some more performance intensive data to the log. Since this could occur every time log is called,
    /// we output this information only on error cases.
    /// 
    /// Currently these performance-intensive values are saved:
    /// Stacktrace of the application calling log
    /// </summary>
    public class StackTraceOnErrorPatternConverter : PatternLayoutConverter
    {
        /// <summary>
        /// Write Stacktrace and other intesive data into the log output
        /// </summary>
        /// <param name="writer">TextWriter to which the log output will be written</param>
        /// <param name="loggingEvent">The event being logged.</param>
        protected override void Convert(TextWriter writer, LoggingEvent loggingEvent)
        {
            // Only Error and higher pay for a stack capture. Lower levels write nothing, leaving
            // the field empty between its separators.
            if (loggingEvent.Level >= Level.Error)
            {
                // Capturing file information is what makes line numbers available. Where none is
                // known the number is 0 and the suffix is left out.
                var stackTrace = new StackTrace(true);

                // show some stacktrace information on errors
                var stackFrames = stackTrace.GetFrames();
                if (stackFrames == null)
                {
                    return;
                }

                foreach (var stackFrame in stackFrames)
                {
                    // Frames of log4net, Common.Logging, this converter and Logg.Log are skipped
                    // so the output starts near the calling code. Matching is by substring and
                    // ignores case, so any module whose name contains either text is hidden too.
                    var moduleName = stackFrame.GetMethod().Module.Name;
                    if (moduleName.IndexOf("log4net", StringComparison.OrdinalIgnoreCase) < 0
                        && moduleName.IndexOf("Common.Logging", StringComparison.OrdinalIgnoreCase) < 0
                        && stackFrame.GetMethod().DeclaringType != typeof(StackTraceOnErrorPatternConverter)
                        && (stackFrame.GetMethod().DeclaringType != typeof(Logg) ||
                        !stackFrame.GetMethod().Name.Equals("Log")))
                        {
                        // Frames are written innermost first, e.g.
                        // <-App.exe:Run:line42<-App.exe:Main:line10.
                        writer.Write(
                            "<-"
                            + stackFrame.GetMethod().Module.Name
                            + ":"
                            + stackFrame.GetMethod().Name
                            + (stackFrame.GetFileLineNumber() != 0
                                   ? ":line" + stackFrame.GetFileLineNumber()
                                   : String.Empty));
                    }
                }
            }
        }
    }
}
