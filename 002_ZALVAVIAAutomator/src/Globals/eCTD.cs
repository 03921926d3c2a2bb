using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Common.Logging;
using ZALVAVIA.Automator.LocalizationContract;

namespace ZALVAVIA.Automator.Globals
{
    /// <summary>
    /// Misc class with everything that lacks a home
    /// </summary>
    public static class eCTD
    {
        /// <summary>
        /// Returns the sequence folder name of a file below one of the given application paths
        /// </summary>
        /// <param name="file"></param>
        /// <param name="appPath"></param>
        /// <param name="altAppPaths">Alternative paths, each divided via: |</param>
        /// <returns></returns>
        public static string GetSequenceFromFilePath(string file, string appPath, string altAppPaths)
        {
            // All paths and the file are compared lower-cased, with '\' separators. An empty
            // altAppPaths just adds an empty entry, which is skipped.
            string[] paths = (appPath + "|" + altAppPaths).ToLower().Replace('/', '\\').Split('|');
            file = file.ToLower().Replace('/', '\\');
            foreach (string p in paths)
            {
                if (!string.IsNullOrEmpty(p))
                {
                    string ap = p;
                    // The trailing separator prevents "c:\app" from matching "c:\app2\...".
                    if (!p.EndsWith(@"\")) ap = p + @"\";

                    if (file.StartsWith(ap))
                    {
                        file = file.Replace(ap, "");
                        // Returns the first folder below the matching root. For example,
                        // "c:\app\0003\m1\x.pdf" gives "0003". A file directly in the root has no
                        // further separator, so it gives the "????" marker.
                        int sep = file.IndexOf(@"\");
                        return (sep < 0 ? "????" : file.Substring(0, sep));
                    }
                }
            }

            // "????" marks a file outside all given roots.
            return ("????");
        }

        public static string GetLeafPath(XmlNode n, bool bIncludingDocumentElement, bool includeAttributes = true)
        {
           
                string targetPath = "";
                if (n != null && n.ParentNode != null)
                {
                    // Recursion stops at the document node, or one level earlier when the document
                    // element is to be left out of the path.
                    if (bIncludingDocumentElement) { if (n.NodeType == XmlNodeType.Document) { return (""); } }
                    else
                    {
                        if (n.ParentNode.NodeType == XmlNodeType.Document)
                        {
                            return ("");
                        }
                    }

                    // Builds the path from the root down. For example, "/a/b[@id='1']" for element
                    // b with id 1 under a.
                    targetPath = GetLeafPath(n.ParentNode, bIncludingDocumentElement, includeAttributes) + @"/" + ResolveNodeLocation(n, includeAttributes);
                }

                return (targetPath);
        }

        private static string ResolveNodeLocation(XmlNode n, bool includeAttributes = true)
        {
            string loc = n.Name;
            if ( n.Attributes != null )
            {
                // SortedList orders the attributes by name, so the same node yields the same path
                // whatever the attribute order in the source.
                SortedList<string,string> lattribs = new SortedList<string, string>(); 
                if(includeAttributes)
                {
                    // sort the attributes by name
                    foreach ( XmlAttribute attrib in n.Attributes )
                    {
                        lattribs.Add(attrib.Name,attrib.Value);
                    }
                    foreach ( KeyValuePair<string, string> attrib in lattribs )
                    {
                        loc += @"[@" + attrib.Key + "='" + attrib.Value + "']";
                    }

                    
                }
            }


            // node-extension elements are told apart by their title child text, since they may
            // share the same attributes.
            if (n.Name.Equals(@"node-extension") && (n.SelectSingleNode(@"title") != null))
            {
               loc += @"[title='" + n.SelectSingleNode(@"title").InnerText + "']";
            }

            return(loc);
        }
    }
}
