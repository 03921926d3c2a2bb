using System;
using System.Linq;
using System.Xml.Linq;

namespace ZALVAVIA.Automator.Globals
{
    public static class XmlUtility
    {
        /// <summary>
        /// A copy of document in a canonical order for comparing content: attributes sorted by
        /// name (namespace declarations dropped), child elements sorted by name and then by their
        /// normalized content, text trimmed, comments and processing instructions dropped.
        /// </summary>
        public static XDocument Normalize(XDocument document)
        {
            return new XDocument(document.Root == null ? null : NormalizeElement(document.Root));
        }

        private static XElement NormalizeElement(XElement element)
        {
            var attributes = element.Attributes()
                .Where(a => !a.IsNamespaceDeclaration)
                .OrderBy(a => a.Name.NamespaceName, StringComparer.Ordinal)
                .ThenBy(a => a.Name.LocalName, StringComparer.Ordinal)
                .Select(a => new XAttribute(a.Name, a.Value));

            if (!element.HasElements)
                return new XElement(element.Name, attributes, element.Value.Trim());

            var children = element.Elements()
                .Select(NormalizeElement)
                .OrderBy(e => e.Name.NamespaceName, StringComparer.Ordinal)
                .ThenBy(e => e.Name.LocalName, StringComparer.Ordinal)
                .ThenBy(e => e.ToString(SaveOptions.DisableFormatting), StringComparer.Ordinal)
                .ToList();
            var text = string.Concat(element.Nodes().OfType<XText>().Select(t => t.Value)).Trim();
            return new XElement(element.Name, attributes, text.Length > 0 ? text : null, children);
        }
    }
}
