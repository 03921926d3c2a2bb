using System;
using System.IO;

namespace ZALVAVIA.eValidator.eVSharedLib
{
    /// <summary>
    /// While it lives, everything written to the console (standard output and error, including
    /// console log appenders) is dropped; Dispose restores the previous writers.
    /// </summary>
    public sealed class OutputSink : IDisposable
    {
        private readonly TextWriter _oldOut;
        private readonly TextWriter _oldError;

        public OutputSink()
        {
            _oldOut = Console.Out;
            _oldError = Console.Error;
            Console.SetOut(TextWriter.Null);
            Console.SetError(TextWriter.Null);
        }

        public void Dispose()
        {
            Console.SetOut(_oldOut);
            Console.SetError(_oldError);
        }
    }
}
