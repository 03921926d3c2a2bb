using System.Text;
using System.Xml;

namespace ZALVAVIA.eValidator
{
    public static class XmlHelper
    {
        /// <summary>
        /// Each character that XmlConvert.IsXmlChar rejects is replaced by the whole replacement
        /// string, which may be empty to drop it.
        /// </summary>
        public static string ReplaceInvalidCharacters(this string value, string invalidCharacterReplacement)
        {
            var sb = new StringBuilder();
            foreach (var c in value)
            {
                if (XmlConvert.IsXmlChar(c))
                    sb.Append(c);
                else
                    sb.Append(invalidCharacterReplacement);
            }

            return sb.ToString();
        }
    }
}
