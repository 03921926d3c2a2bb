// Stand-in for IKVM Apache FOP/Batik's SVG text painters (org.apache.fop.svg, org.apache.batik.bridge), for 035 to compile; FOP itself runs as a process.
using System;

namespace org.apache.fop.fonts
{
    public class FontInfo
    {
    }
}

namespace org.apache.fop.svg
{
    public class PDFTextPainter
    {
        public PDFTextPainter(org.apache.fop.fonts.FontInfo fi)
        {
        }

        /// <summary>
        /// In this stub, getTextRuns here and in FlowTextPainter always throws
        /// NotSupportedException, whereas the FOP and Batik painters return the node's laid-out
        /// text runs.
        /// </summary>
        public virtual java.util.List getTextRuns(org.apache.batik.bridge.TextNode node, java.text.AttributedCharacterIterator aci)
        {
            throw new NotSupportedException("SVG text layout is done by the fop process, not by the stand-in.");
        }
    }
}

namespace org.apache.batik.bridge
{
    public class TextNode
    {
    }

    public class FlowTextPainter
    {
        private static readonly FlowTextPainter singleton = new FlowTextPainter();

        public static FlowTextPainter getInstance()
        {
            return singleton;
        }

        public virtual java.util.List getTextRuns(TextNode node, java.text.AttributedCharacterIterator aci)
        {
            throw new NotSupportedException("SVG text layout is done by the fop process, not by the stand-in.");
        }
    }
}

namespace java.util
{
    public interface List
    {
    }
}

namespace java.text
{
    public interface AttributedCharacterIterator
    {
    }
}
