// Stand-in for IKVM's java.io (Apache FOP on IKVM): File and OutputStream, as PDFHelper uses them.
using System;

namespace java.io
{
    public class File
    {
        private readonly string path;

        public File(string pathname)
        {
            path = pathname;
        }

        public virtual string getPath()
        {
            return path;
        }
    }

    /// <summary>IKVM maps java.io.Closeable to IDisposable, so a using block closes the stream.</summary>
    public abstract class OutputStream : IDisposable
    {
        public abstract void write(int b);

        public virtual void write(byte[] b)
        {
            write(b, 0, b.Length);
        }

        public virtual void write(byte[] b, int off, int len)
        {
            for (int i = 0; i < len; i++)
                write(b[off + i]);
        }

        public virtual void flush()
        {
        }

        public virtual void close()
        {
        }

        void IDisposable.Dispose()
        {
            close();
        }
    }
}
