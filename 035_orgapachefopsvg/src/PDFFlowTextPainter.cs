/*
 * Supplies PDF text painting whose text runs come from Batik's flow-text painter; everything else
 * is inherited from the base PDF painter.
 */
namespace org.apache.fop.svg
{
	public class PDFFlowTextPainter : org.apache.fop.svg.PDFTextPainter
	{

        public PDFFlowTextPainter(org.apache.fop.fonts.FontInfo fontInfo) : base(fontInfo)
        {
        }

        public override java.util.List getTextRuns(org.apache.batik.bridge.TextNode node, java.text.AttributedCharacterIterator aci)
        {
            // Delegates run building to the instance from getInstance, passing the same node and
            // iterator through unchanged.
            org.apache.batik.bridge.FlowTextPainter painter = (org.apache.batik.bridge.FlowTextPainter) org.apache.batik.bridge.FlowTextPainter.getInstance();
            return painter.getTextRuns(node, aci);
        }

    }

}
