/*
 * Holds one hyperlink or bookmark found in a PDF: where it sits, what it points to, how it was
 * classified and where it sits in the bookmark tree. The detailed constructor fills the
 * descriptive fields and zeroes the bookmark level, child count, ID and object number, so callers
 * must set those afterwards. The copy constructor copies every field, including those later-set
 * values.
 */
using System;

namespace ZALVAVIA.Automator
{
    public class LinkInfo
    {
        /// <summary>
        /// ProcessHyperlinkAction passes its zero-based page index plus one, so records built there
        /// carry one-based page numbers.
        /// </summary>
        public int Page { get; set; }
        public string Target { get; set; }
        public string TargetFile { get; set; }
        /// <summary>
        /// Flag set built with |= and tested bit by bit. A record can be, for example, broken and
        /// corrupt and iseq at once.
        /// </summary>
        public LinkType LinkType { get; set; }
        public int DestPage { get; set; }
        public string DestName { get; set; }
        public string Name { get; set; }
        public string DestRaw { get; set; }
        public bool IsInternalLink { get; set; }
        public string FullTargetPath { get; set; }
        public string Action { get; set; }
        public string JSCode { get; set; }
        public int BookmarkLevel { get; set; }
        public int BookmarkChilds { get; set; }
        public int ID { get; set; }
        public int ObjectNumber { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public LinkInfo(
            int page,
            string target,
            LinkType type,
            int targetPage,
            string name,
            string destRaw,
            bool isInternal,
            string destName,
            string fullTargetPath,
            string action,
            string jsCode
            )
        {
            Page = page;
            Target = target;
            LinkType = type;
            // TargetFile starts equal to Target, but the two can diverge: for a GoTo action Target
            // is later replaced by a label, while TargetFile keeps the /Destfile text.
            TargetFile = target;
            DestPage = targetPage;
            Name = name;
            DestRaw = destRaw;
            IsInternalLink = isInternal;
            DestName = destName;
            FullTargetPath = fullTargetPath;
            Action = action;
            JSCode = jsCode;
            // Bookmark fields, ID and ObjectNumber start at zero here; a caller that needs them
            // has to assign them after construction.
            BookmarkLevel = 0;
            BookmarkChilds = 0;
            ID = 0;
            ObjectNumber = 0;
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        public LinkInfo(LinkInfo li)
        {
            Page = li.Page;
            Target = li.Target;
            LinkType = li.LinkType;
            TargetFile = li.TargetFile;
            DestPage = li.DestPage;
            Name = li.Name;
            DestRaw = li.DestRaw;
            IsInternalLink = li.IsInternalLink;
            DestName = li.DestName;
            FullTargetPath = li.FullTargetPath;
            Action = li.Action;
            JSCode = li.JSCode;
            BookmarkLevel = li.BookmarkLevel;
            BookmarkChilds = li.BookmarkChilds;
            ID = li.ID;
            ObjectNumber = li.ObjectNumber;
        }
    }
}
