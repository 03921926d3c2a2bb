/*
 * Collects everything written through the Java OutputStream interface into a .NET MemoryStream,
 * which the caller reads back through Stream once writing is done.
 */
using System.IO;
using System.Security;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace ZALVAVIA.Automator
{
    internal class MyOutputStream : java.io.OutputStream
    {
        private MemoryStream ms = new MemoryStream();

        public MemoryStream Stream
        {
            get
            {
                return ms;
            }
        }

        public override void write(int i)
        {
            // The byte cast keeps only the low 8 bits of i, so 0x1FF is stored as 0xFF.
            ms.WriteByte((byte)i);
        }

        public override void write(byte[] b, int off, int len)
        {
            ms.Write(b, off, len);
        }

        public override void write(byte[] b)
        {
            ms.Write(b, 0, b.Length);
        }

        public override void close()
        {
            ms.Close();
        }

        public override void flush()
        {
            ms.Flush();
        }
    }
}
