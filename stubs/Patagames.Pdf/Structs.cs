// Stand-in for the Pdfium.Net SDK (Patagames.Pdf): colour, rectangle and matrix values.
using System.Runtime.InteropServices;

namespace Patagames.Pdf
{
    /// <summary>An RGB colour with alpha; 0..255 per channel.</summary>
    public struct FS_COLOR
    {
        public int A;
        public int R;
        public int G;
        public int B;

        /// <summary>An opaque colour.</summary>
        public FS_COLOR(int r, int g, int b)
        {
            A = 255;
            R = r;
            G = g;
            B = b;
        }
    }

    /// <summary>A rectangle in page units given by its edges; on a page, top lies above bottom.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FS_RECTF
    {
        public float left;
        public float top;
        public float right;
        public float bottom;

        public FS_RECTF(float left, float top, float right, float bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        public float Width { get { return right - left; } }

        public float Height { get { return top - bottom; } }
    }

    /// <summary>The transformation matrix of a page object, [a b c d e f].</summary>
    public class FS_MATRIX
    {
        public float a, b, c, d, e, f;

        internal FS_MATRIX(Native.Matrix m)
        {
            a = m.a; b = m.b; c = m.c; d = m.d; e = m.e; f = m.f;
        }
    }
}
