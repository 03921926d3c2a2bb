// Stand-in for IKVM's javax.xml.transform: transforming an XSL-FO file into a Fop's handler runs Debian's fop as a process.
using System;
using System.Diagnostics;
using System.IO;

namespace javax.xml.transform
{
    public interface Source
    {
    }

    public interface Result
    {
    }

    public class TransformerFactory
    {
        public static TransformerFactory newInstance()
        {
            return new TransformerFactory();
        }

        public virtual Transformer newTransformer()
        {
            return new Transformer();
        }
    }

    public class Transformer
    {
        /// <summary>
        /// Identity transform of an XSL-FO file into FOP: runs `fop [-c config] -fo file -out mime tmp`
        /// and writes the rendered bytes to the Fop's OutputStream.
        /// </summary>
        public virtual void transform(Source source, Result result)
        {
            var src = source as stream.StreamSource;
            var sax = result as sax.SAXResult;
            // Only a StreamSource over a java.io.File and a SAXResult from Fop.getDefaultHandler
            // are handled, and anything else throws NotSupportedException, whereas the Java
            // transformer also takes DOM, SAX and stream sources and results.
            if (src == null || src.File == null || sax == null || sax.Handler == null)
                throw new NotSupportedException("The FOP stand-in only transforms an XSL-FO file into a Fop's handler.");
            var fop = sax.Handler.Fop;
            var tmp = Path.GetTempFileName();
            try
            {
                var args = "";
                var config = fop.Factory.Config;
                if (config != null && File.Exists(config.getPath()))
                    args = "-c " + Quote(config.getPath()) + " ";
                args += "-fo " + Quote(src.File.getPath()) + " -out " + Quote(fop.OutputFormat) + " " + Quote(tmp);
                var psi = new ProcessStartInfo("fop", args)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                using (var p = Process.Start(psi))
                {
                    var stdout = p.StandardOutput.ReadToEndAsync();
                    var stderr = p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    // A failed fop run throws InvalidOperationException carrying its output,
                    // whereas the Java transformer reports failures as TransformerException.
                    if (p.ExitCode != 0)
                        throw new InvalidOperationException("fop exited with " + p.ExitCode + ": " + stderr + stdout.Result);
                }
                var bytes = File.ReadAllBytes(tmp);
                fop.Stream.write(bytes, 0, bytes.Length);
                fop.Stream.flush();
            }
            finally
            {
                File.Delete(tmp);
            }
        }

        private static string Quote(string s)
        {
            return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }
}

namespace javax.xml.transform.stream
{
    public class StreamSource : Source
    {
        internal java.io.File File { get; private set; }

        public StreamSource(java.io.File f)
        {
            File = f;
        }
    }
}

namespace javax.xml.transform.sax
{
    public class SAXResult : Result
    {
        internal org.xml.sax.helpers.DefaultHandler Handler { get; private set; }

        public SAXResult(org.xml.sax.helpers.DefaultHandler handler)
        {
            Handler = handler;
        }
    }
}
