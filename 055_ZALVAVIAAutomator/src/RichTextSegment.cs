/*
 * Holds one formatted run of a cell's rich text as a plain serializable object, stored in XML as a
 * "Segment" element, and moves its formatting to and from an EPPlus ExcelRichText. CreateFrom
 * copies a run's formatting into a new segment and writes its color as text. MergeInto writes the
 * fields back onto a run. PreserveSpaces is written as the xml:space attribute.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using OfficeOpenXml.Style;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Represents a portion of a textRun visible in the work sheet cell.
    /// </summary>
    [Serializable]
    [XmlType("Segment")]
    public class RichTextSegment
    {
        public int Index { get; set; }

        public string FontName { get; set; }

        public bool IsBold { get; set; }

        public string FontColor { get; set; }

        public bool IsItalic { get; set; }

        public bool IsUnderlined { get; set; }

        public bool IsStrikethrough { get; set; }

        public float FontSize { get; set; }

        [XmlAttribute("space", Namespace = "http://www.w3.org/XML/1998/namespace")]
        public string PreserveSpaces { get; set; }

        public ExcelVerticalAlignmentFont VerticalAlignment { get; set; }

        public string Text { get; set; }

        public RichTextSegment()
        {
            // When an XML segment has no xml:space attribute, the serializer leaves this default
            // in place, so spaces are kept.
            PreserveSpaces = "preserve";
        }

        public void MergeInto(ExcelRichText excelRichText)
        {
            excelRichText.Bold = IsBold;
            // An empty or null FontColor keeps the run's current color. A name or hex string is
            // parsed, so "#FF0000FF" gives opaque blue. An unknown value throws ArgumentException.
            excelRichText.Color = FontColor.ToSystemDrawingColor(excelRichText.Color);
            excelRichText.FontName = FontName;
            excelRichText.Italic = IsItalic;
            // Only the exact value "preserve" turns PreserveSpace on; "default" or any other text
            // turns it off.
            excelRichText.PreserveSpace = PreserveSpaces.Equals("preserve");
            excelRichText.Size = FontSize;
            excelRichText.Strike = IsStrikethrough;
            excelRichText.UnderLine = IsUnderlined;
            excelRichText.VerticalAlign = VerticalAlignment;
            excelRichText.Text = Text;
        }

        public static RichTextSegment CreateFrom(ExcelRichText excelRichText, int index = 0)
        {
            return new RichTextSegment()
            {
                Index = index,
                IsBold = excelRichText.Bold,
                FontColor = excelRichText.Color.ToString((String)null),
                FontName = excelRichText.FontName,
                IsItalic = excelRichText.Italic,
                FontSize = excelRichText.Size,
                IsStrikethrough = excelRichText.Strike,
                IsUnderlined = excelRichText.UnderLine,
                VerticalAlignment = excelRichText.VerticalAlign,
                PreserveSpaces = excelRichText.PreserveSpace ? "preserve" : "default",
                Text = excelRichText.Text
            };
        }
    }
}
