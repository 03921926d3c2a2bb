// Stand-in for IKVM Apache FOP's org.apache.fop.apps: the factory keeps the fop.xconf file, the Fop its output format and stream.
namespace org.apache.fop.apps
{
    public class FopFactory
    {
        internal java.io.File Config { get; private set; }

        public static FopFactory newInstance(java.io.File config)
        {
            return new FopFactory { Config = config };
        }

        public virtual Fop newFop(string outputFormat, java.io.OutputStream stream)
        {
            return new Fop(this, outputFormat, stream);
        }
    }

    public class Fop
    {
        internal FopFactory Factory { get; private set; }
        internal string OutputFormat { get; private set; }
        internal java.io.OutputStream Stream { get; private set; }

        internal Fop(FopFactory factory, string outputFormat, java.io.OutputStream stream)
        {
            Factory = factory;
            OutputFormat = outputFormat;
            Stream = stream;
        }

        /// <summary>The handler a SAXResult hands the XSL-FO to; here it only leads back to this Fop.</summary>
        public virtual org.xml.sax.helpers.DefaultHandler getDefaultHandler()
        {
            return new org.xml.sax.helpers.DefaultHandler(this);
        }
    }
}

namespace org.xml.sax.helpers
{
    public class DefaultHandler
    {
        internal org.apache.fop.apps.Fop Fop { get; private set; }

        internal DefaultHandler(org.apache.fop.apps.Fop fop)
        {
            Fop = fop;
        }
    }
}
