using System;
using System.Drawing;

namespace ZALVAVIA.Automator
{
    public static class ColorExtensions
    {
        /// <summary>
        /// Converts a Color to a string.  If the format parameter is null, the format "#AARRGGBB" will be used.
        /// </summary>
        public static String ToString(this Color color, String format)
        {
            // Arguments are passed as A, R, G, B, so {0} is alpha in a custom format; the default
            // turns opaque red into "#FFFF0000".
            if (format == null)
            {
                format = "#{0:X2}{1:X2}{2:X2}{3:X2}";
            }

            return String.Format(format, color.A, color.R, color.G, color.B);
        }


        /// <summary>
        /// Converts a string to a System.Drawing.Color:<br />
        /// - #AARRGGBB, where AA is the alpha value, RR is the value of red, GG is the value of green, and BB is the value of blue. All of these values are hexadecimal values.<br />
        /// - #RRGGBB, where RR is the value of red, GG is the value of green, and BB is the value of blue. All of these values are hexadecimal values, and the alpha value is considered to be 255 (fully opaque).<br />
        /// - Solid color names, such as blue, Red, GreenYellow, which represent the predefined colors described by the System.Drawing.Color structure.<br />
        /// </summary>
        public static System.Drawing.Color ToSystemDrawingColor(this String colorString, System.Drawing.Color defaultColor)
        {
            // Null or empty returns the fallback instead of throwing.
            if (String.IsNullOrEmpty(colorString))
            {
                return defaultColor;
            }

            // Try to find a known color
            var foundColor = System.Drawing.Color.FromName(colorString);
            if (!foundColor.IsKnownColor)
            {
                // Missing the # on a hex value?
                try
                {
                    // Names are tried first, so a bare hex value like "FF0000" only reaches here;
                    // with or without "#" it is read as #AARRGGBB or #RRGGBB (not through WPF's
                    // ColorConverter, which Mono lacks).
                    var hex = colorString.TrimStart('#');
                    uint argb = Convert.ToUInt32(hex, 16);
                    if (hex.Length == 6)
                        argb |= 0xFF000000;
                    else if (hex.Length != 8)
                        throw new FormatException(colorString);
                    foundColor = System.Drawing.Color.FromArgb((int)argb);
                }
                catch (Exception ex)
                {
                    // Any conversion failure becomes an ArgumentException, with the original
                    // exception kept as inner.
                    throw new ArgumentException(String.Format(Automator.Globals.I18N.L10NEx("i18n_office_error_unknown_color_name", "There is no color named \"{0}\""), colorString), ex);
                }
            }

            return foundColor;
        }
    }
}
