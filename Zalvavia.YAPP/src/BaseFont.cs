using System.Collections.Generic;

namespace Zalvavia.YAPP
{
    /// <summary>
    /// Font names every PDF viewer provides itself.
    /// </summary>
    public static class BaseFont
    {
        private static readonly HashSet<string> Standard14 = new HashSet<string>
        {
            "Times-Roman", "Times-Bold", "Times-Italic", "Times-BoldItalic",
            "Helvetica", "Helvetica-Bold", "Helvetica-Oblique", "Helvetica-BoldOblique",
            "Courier", "Courier-Bold", "Courier-Oblique", "Courier-BoldOblique",
            "Symbol", "ZapfDingbats"
        };

        /// <summary>True for the names of the 14 standard Type 1 fonts.</summary>
        public static bool IsBuiltInFont(string name)
        {
            return name != null && Standard14.Contains(name);
        }
    }
}
