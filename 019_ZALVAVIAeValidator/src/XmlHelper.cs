using System.Text;
using System.Xml;

namespace ZALVAVIA.eValidator
{
    public static class XmlHelper
    {
        /// <summary>
        /// Each character that XmlConvert.IsXmlChar rejects, unless it is half of a valid surrogate pair, is replaced by the whole replacement
        /// string, which may be empty to drop it.
        /// </summary>
        public static string ReplaceInvalidCharacters(this string value, string invalidCharacterReplacement)
        {
            var sb = new StringBuilder();
            for (var i = 0; i < value.Length; i++)
            {
                var c = value[i];
                if (XmlConvert.IsXmlChar(c))
                    sb.Append(c);
                else if (i + 1 < value.Length && XmlConvert.IsXmlSurrogatePair(value[i + 1], c))
                    sb.Append(c).Append(value[++i]);
                else
                    sb.Append(invalidCharacterReplacement);
            }

            return sb.ToString();
        }
    }
}
