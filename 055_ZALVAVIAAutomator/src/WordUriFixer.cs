using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Mends a Word package whose relationship parts hold targets that are not valid URIs, which
    /// the Open XML SDK refuses with "Invalid Hyperlink".
    /// </summary>
    public static class WordUriFixer
    {
        private static readonly XNamespace Relationships = "http://schemas.openxmlformats.org/package/2006/relationships";

        /// <summary>
        /// Replaces, in every .rels part of the package in the stream, each relationship target
        /// that is not a valid URI with the URI invalidUriHandler gives for it. The package is
        /// rewritten in the stream; the stream stays open when leaveOpen is true.
        /// </summary>
        public static void FixInvalidUri(Stream stream, Func<string, Uri> invalidUriHandler, bool leaveOpen)
        {
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Update, leaveOpen))
            {
                foreach (var entry in archive.Entries.Where(e => e.FullName.EndsWith(".rels", StringComparison.OrdinalIgnoreCase)).ToList())
                {
                    XDocument rels;
                    using (var entryStream = entry.Open())
                    {
                        rels = XDocument.Load(entryStream);
                    }

                    var broken = rels.Descendants(Relationships + "Relationship")
                        .Where(r => !Uri.TryCreate((string)r.Attribute("Target"), UriKind.RelativeOrAbsolute, out _))
                        .ToList();
                    if (broken.Count == 0)
                        continue;

                    foreach (var relationship in broken)
                    {
                        relationship.SetAttributeValue("Target", invalidUriHandler((string)relationship.Attribute("Target")).ToString());
                    }

                    using (var entryStream = entry.Open())
                    {
                        entryStream.SetLength(0);
                        rels.Save(entryStream);
                    }
                }
            }
        }
    }
}
