/*
 * Walks the /Resources of every page and collects one FontInfo per distinct font, in page order.
 * ProcessResources also descends into the resources of Type 3 fonts and of form XObjects, sharing
 * two sets across the whole walk: seenResources skips resource dictionaries already visited, and
 * seenFonts skips fonts already listed. Describe then reads a font's name, subset tag and
 * embedding, using the first descendant font for composite fonts.
 */
using System.Collections.Generic;

namespace Zalvavia.YAPP.Tools
{
    /// <summary>
    /// Lists the fonts a document uses, from the font resources of its pages and of the form
    /// XObjects drawn on them.
    /// </summary>
    public static class FontsAnalyzer
    {
        /// <summary>
        /// A font of the document. Name is the /BaseFont without the six-letter subset tag.
        /// </summary>
        public class FontInfo
        {
            public string Name { get; internal set; }
            public bool IsSubset { get; internal set; }
            public bool IsEmbedded { get; internal set; }
            public bool IsStandard { get { return BaseFont.IsBuiltInFont(Name); } }

            public override string ToString()
            {
                // A flag that is false still leaves its separating spaces: Name "Arial", subset
                // only, gives "Arial  subset ".
                return string.Format("{0} {1} {2} {3}",
                    Name, IsStandard ? "standard" : "", IsSubset ? "subset" : "", IsEmbedded ? "embedded" : "");
            }
        }

        /// <summary>Each font object of the document once, in page order.</summary>
        public static List<FontInfo> GetFonts(PDIDocument document)
        {
            var fonts = new List<FontInfo>();
            var seenFonts = new HashSet<object>();
            var seenResources = new HashSet<PDDictionary>();
            for (int i = 0; i < document.PageCount; i++)
            {
                PDObject resources = document.GetPage(i).GetDict().Lookup("Resources");
                ProcessResources(resources, fonts, seenFonts, seenResources);
            }
            return fonts;
        }

        private static void ProcessResources(PDObject resources, List<FontInfo> fonts, HashSet<object> seenFonts, HashSet<PDDictionary> seenResources)
        {
            PDDictionary res = resources.GetDict();
            // A resources dictionary shared by several pages or forms is handled only the first
            // time it is added.
            if (res == null || !seenResources.Add(res)) return;

            PDObject fontDict = res.Lookup("Font");
            if (fontDict.IsDict())
            {
                foreach (string key in fontDict.GetDict().Keys)
                {
                    // LookupNF keeps the stored entry, which may be a reference, while Lookup
                    // gives the resolved font dictionary.
                    PDObject stored = fontDict.GetDict().LookupNF(key);
                    PDObject font = fontDict.GetDict().Lookup(key);
                    if (!font.IsDict()) continue;
                    // A referenced font is keyed by "num/gen", so two resource names pointing at
                    // the same object count once; a direct font is keyed by its dictionary.
                    object identity = stored.IsRef() ? (object)(stored.GetRef().Num + "/" + stored.GetRef().Gen) : font.GetDict();
                    if (!seenFonts.Add(identity)) continue;
                    fonts.Add(Describe(font.GetDict()));
                    // The glyph procedures of a Type 3 font can use fonts from the font's own
                    // /Resources.
                    if (font.GetDict().Lookup("Subtype").IsName("Type3"))
                        ProcessResources(font.GetDict().Lookup("Resources"), fonts, seenFonts, seenResources);
                }
            }

            PDObject xobjects = res.Lookup("XObject");
            if (xobjects.IsDict())
            {
                foreach (string key in xobjects.GetDict().Keys)
                {
                    PDObject x = xobjects.GetDict().Lookup(key);
                    // Only form XObjects are entered; images and other streams are skipped.
                    if (x.IsStream() && x.GetDict().Lookup("Subtype").IsName("Form"))
                        ProcessResources(x.GetDict().Lookup("Resources"), fonts, seenFonts, seenResources);
                }
            }
        }

        private static FontInfo Describe(PDDictionary font)
        {
            var info = new FontInfo { Name = "" };
            PDObject baseFont = font.Lookup("BaseFont");
            if (baseFont.IsName())
            {
                string name = baseFont.GetName();
                // "ABCDEF+Arial": six capital letters and a plus sign mark a subset.
                if (name.Length > 7 && name[6] == '+' && IsSubsetTag(name))
                {
                    // "ABCDEF+Arial" becomes "Arial" with IsSubset set; "ABCDEF+" alone (length 7)
                    // is kept as it is.
                    name = name.Substring(7);
                    info.IsSubset = true;
                }
                info.Name = name;
            }
            else if (font.Lookup("Name").IsName())
            {
                // Without a /BaseFont name, the font's /Name entry is used instead.
                info.Name = font.Lookup("Name").GetName();
            }

            // Type 3 glyphs are described in the document itself.
            if (font.Lookup("Subtype").IsName("Type3"))
            {
                info.IsEmbedded = true;
                return info;
            }

            // A composite font has its descriptor on the descendant font.
            PDDictionary described = font;
            PDObject descendants = font.Lookup("DescendantFonts");
            // Only the first descendant font is examined.
            if (descendants.IsArray() && descendants.GetArray().Get(0).IsDict())
                described = descendants.GetArray().Get(0).GetDict();
            PDObject descriptor = described.Lookup("FontDescriptor");
            if (descriptor.IsDict())
            {
                PDDictionary fd = descriptor.GetDict();
                // Without a /FontDescriptor dictionary, IsEmbedded stays false.
                info.IsEmbedded = fd.Lookup("FontFile").IsStream() || fd.Lookup("FontFile2").IsStream() || fd.Lookup("FontFile3").IsStream();
            }
            return info;
        }

        private static bool IsSubsetTag(string name)
        {
            // Only the first six characters are checked, so the caller must ensure the name is
            // longer than six.
            for (int i = 0; i < 6; i++)
                if (name[i] < 'A' || name[i] > 'Z') return false;
            return true;
        }
    }
}
