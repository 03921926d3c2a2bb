/*
 * Turns PDF link and bookmark actions into LinkInfo records, reports the broken ones, tests
 * whether a table-of-contents file links to a given file, and writes records out as XML.
 * ProcessHyperlinkAction reads keys such as /Actionkind, /Destfile and /URI from an extended
 * action object through the document's Navigator. It derives LinkType flags, appends one record to
 * the caller's list and recurses into /Next chained actions. The report methods look only at the
 * broken and corrupt flags. IsLinked searches the per-file lists held by this class and by
 * _pdfiumExtension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml;
using System.Windows.Threading;
using System.Linq;
using Patagames.Pdf;
using Patagames.Pdf.Net;
using Patagames.Pdf.Enums;
using Zalvavia.YAPP;
using System.Runtime.CompilerServices;
using static ZALVAVIA.Automator.Globals.IO;
using System.Drawing.Imaging;
using ZALVAVIA.Automator.Globals;
using Common.Logging;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDF
    {
        #region Members
        /// <summary>
        /// Lazy, so the logger is only created on first use. Being static, it is shared by every
        /// instance.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<WorkflowExtension_PDF>);
        /// <summary>
        /// Static, so one dictionary is shared by all instances of the class.
        /// </summary>
        private static Dictionary<string, DateTime> _duration = new Dictionary<string, DateTime>();

        /// <summary>
        /// Each member is one bit, so several can be combined. cannot_open is 1 &lt;&lt; 12 = 4096,
        /// which leaves 512, 1024 and 2048 unassigned.
        /// </summary>
        [Flags]
        private enum CheckMode
        {
            notset = 0,             // 0x000000
            no_print = 1,           // 0x000001
            no_modify_content = 2,  // 0x000002
            no_copy_content = 4,    // 0x000004
            no_commenting = 8,      // 0x000008
            no_accessibility = 16,   // 0x000010
            no_field_fill_and_sign = 32,   // 0x000020
            no_assembly = 64,   // 0x000040
            encrypted = 128,  // 0x000080
            owner_password = 256,  // 0x000100
            cannot_open = 1 << 12 // 0x001000
        }

        /// <summary>
        /// Builds one LinkInfo from objActionEx, the extended view with /Actionkind and related
        /// keys, and objActionRaw, the raw action text used for substring tests. typesToLookFor and
        /// deepTreeScan are only passed on to the recursive calls. A non-empty caseSensitive turns
        /// on the case-exact path check for existing targets.
        /// </summary>
        void ProcessHyperlinkAction(string file, PDIDocument inputPDF, PDObject objActionEx, PDObject objActionRaw,
                                    int iPage, LinkType typesToLookFor, bool deepTreeScan,
                                    ref List<LinkInfo> listHyperlinks, int id, bool processMultiActions, string caseSensitive)
        {
            // destfile
            var pdDestfile = inputPDF.Navigator.GetObject("/Destfile", objActionEx);
            // Action kind
            var pdActionkind = inputPDF.Navigator.GetObject("/Actionkind", objActionEx);
            // URI
            var pdURI = inputPDF.Navigator.GetObject("/URI", objActionEx);
            //Destination
            var pdDestination = inputPDF.Navigator.GetObject("/Destination", objActionEx);
            // DestinationName
            var pdDestname = inputPDF.Navigator.GetObject("/Destname", objActionEx);
            // Destination page
            var pdDestpage = inputPDF.Navigator.GetObject("/Destpage", objActionEx);
            // DestfileRaw
            var pdDestfileRaw = inputPDF.Navigator.GetObject("/DestfileRaw", objActionEx);
            // Stays empty unless a /Destfile string resolves to a path. It ends up in
            // FullTargetPath.
            var pathFull = "";
            var showZoom = false;

            // A five-entry destination array is the /XYZ form [page /XYZ left top zoom]. A null or
            // zero zoom in the PDF standard keeps the viewer's current zoom. For example, zoom 0
            // gives showZoom true, while zoom 1.5, or a non-/XYZ destination, leaves it false.
            if (pdDestination.IsArray(5))
            {
                var p = pdDestination.GetArray().Get(4);
                showZoom = p.IsNull() || (p.IsNum() && p.GetNum() <= 0);
            }

            // A named destination in a GoToR action is treated as keeping the zoom, whatever the
            // array said.
            if (pdDestname.IsName() || pdDestname.IsString())
            {
                if (!pdActionkind.IsNull() && pdActionkind.GetName().Equals("GoToR"))
                    showZoom = true;
            }

            // Launch actions are likewise never marked noinheritzoom.
            if (!pdActionkind.IsNull())
                if (pdActionkind.GetName().Equals("Launch"))
                    showZoom = true;

            //Create link info object
            var li = new LinkInfo(iPage + 1, "", LinkType.notset, 0, "", "", false, "", "", "", "");
            // noinheritzoom is added first and then removed again by every branch that ends as
            // extwww, unknown, media or inactive. Only internal and file links keep it.
            if (!showZoom)
                li.LinkType |= LinkType.noinheritzoom;

            //DestinationFileRaw
            try
            {
                // A missing or unreadable /DestfileRaw leaves DestRaw empty; it is filled from
                // TargetFile or Target further down.
                li.DestRaw = pdDestfileRaw.GetUnicodeString();
            }
            catch
            {
            }

            if (!pdActionkind.IsNull())
            {
                //Determine link type 
                try
                {
                    var pdActionRawString = objActionRaw.ToString();
                    // Spaces are removed first, so an empty "/Next [ ]" is not counted as a
                    // multi-action. "/Next [1 0 R]" is counted.
                    if (pdActionRawString.Contains("/Next"))
                    {
                        string s = pdActionRawString.Replace(" ", "");
                        if (!s.Contains("/Next[]"))
                            li.LinkType |= LinkType.multiaction;
                    }
                    // Matches only this exact spacing. "/NewWindow  true" with two spaces would
                    // not set newwindow.
                    if (pdActionRawString.Contains("/NewWindow true"))
                    {
                        li.LinkType |= LinkType.newwindow;
                    }
                }
                catch { }

                //Before we loose the PDObject we get the name
                try
                {
                    li.Action = pdActionkind.GetName();
                }
                catch
                {
                }

                // A None action object is flagged inactive but still falls through to the GoTo
                // label, DestRaw and /Next steps below.
                if (objActionEx.IsNone())
                {
                    li.LinkType |= LinkType.inactive;
                }
                else
                {
                    // A relative /Destfile is resolved against the folder of the PDF being
                    // scanned. A rooted one is taken as it is and also flagged rooted.
                    if (pdDestfile.IsString())
                    {
                        li.Target = pdDestfile.GetUnicodeString();
                        if (li.Target == null) li.Target = "";
                        li.TargetFile = li.Target;
                        try
                        {
                            if (Path.IsPathRooted(li.Target))
                            {
                                li.LinkType |= LinkType.rooted;
                                pathFull = li.Target;
                            }
                            else
                            {
                                pathFull = Extension.BuildFullPath(new FileInfo(file).DirectoryName, li.Target, false);
                            }
                        }
                        catch
                        {
                            // If resolving fails, rooted and noinheritzoom are removed and unknown
                            // is added. The record is then added early, so it skips
                            // FullTargetPath, DestName, the ID (which stays 0) and any /Next
                            // actions.
                            if ((li.LinkType & LinkType.rooted) == LinkType.rooted) li.LinkType -= LinkType.rooted;
                            li.LinkType |= LinkType.unknown;
                            if ((li.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom) li.LinkType -= LinkType.noinheritzoom;
                            listHyperlinks.Add(li);
                            return;
                        }
                    }
                    switch (pdActionkind.GetName())
                    {
                        case "GoTo":
                            li.LinkType |= LinkType.idoc;
                            try
                            {
                                // An unreadable /Destpage leaves DestPage at 0.
                                li.DestPage = pdDestpage.GetInt();
                            }
                            catch
                            {
                            }
                            break;
                        case "Launch":
                        case "GoToR":
                            try
                            {
                                li.DestPage = pdDestpage.GetInt();
                            }
                            catch
                            {
                            }

                            // A missing target is broken unless it is a web or mail address. An
                            // existing one can still be broken by a case mismatch, and can be
                            // flagged corrupt on its own.
                            if (!Extension.FileExists(pathFull))
                            {
                                if (!IsWebLinkOrEMail(pathFull))
                                    li.LinkType |= LinkType.broken;
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(caseSensitive) && !ComparePathCaseSensitive(pathFull, caseSensitive))
                                {
                                    li.LinkType |= LinkType.broken;
                                }

                                if (IsCorruptedPDF(pathFull, true))
                                    li.LinkType |= LinkType.corrupt;
                            }

                            // Location is classified in a fixed order: sequence folder, then
                            // application folder, then the application folder's parent, then web
                            // or mail, then anything else. An unset variable falls back to "???".
                            if (Extension.IsFileInContextFolder(pathFull, Extension.GetVariable<string>("r_sequence_path_backslash", "???"), false))
                            {
                                li.LinkType |= LinkType.iseq;
                            }
                            else
                            {
                                if (Extension.IsFileInContextFolder(pathFull, Extension.GetVariable<string>("r_app_path", "???"), false))
                                {
                                    li.LinkType |= LinkType.iapp;
                                }
                                else
                                {
                                    var RAppPath = Extension.GetVariable<string>("r_app_path", "???");

                                    try
                                    {
                                        // The trailing backslash is trimmed so that GetParent
                                        // returns the real parent. For example, "C:\a\app\"
                                        // becomes "C:\a\app" and then "C:\a". If this fails,
                                        // RAppPath keeps its value, trimmed or not.
                                        if (RAppPath.EndsWith(@"\")) RAppPath = RAppPath.Substring(0, RAppPath.Length - 1);
                                        RAppPath = Directory.GetParent(RAppPath).ToString();
                                    }
                                    catch { }
                                    if (Extension.IsFileInContextFolder(pathFull, RAppPath, false))
                                    {
                                        li.LinkType |= LinkType.xapp;
                                    }
                                    else
                                    {
                                        if (IsWebLinkOrEMail(pathFull))
                                        {
                                            li.LinkType |= LinkType.extwww;
                                        }
                                        else if (pathFull != null)
                                        {
                                            li.LinkType |= LinkType.extother;
                                        }
                                    }
                                }
                            }
                            break;
                        case "URI":
                        case "Movie":
                            try
                            {
                                // Movie actions read /URI just like URI actions. Any exception
                                // here turns the record into unknown instead of extwww.
                                li.Target = pdURI.GetUnicodeString();
                                if (li.Target != null)
                                {
                                    try
                                    {
                                        if (Path.IsPathRooted(li.Target)) li.LinkType |= LinkType.rooted;
                                    }
                                    catch { }
                                }
                                li.LinkType |= LinkType.extwww;
                                if ((li.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom) li.LinkType -= LinkType.noinheritzoom;
                            }
                            catch
                            {
                                li.LinkType |= LinkType.unknown;
                                if ((li.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom) li.LinkType -= LinkType.noinheritzoom;
                            }
                            break;

                        case "JavaScript":
                            // The whole raw action text is stored as the script, not only the
                            // JavaScript body.
                            var actionRawJs = objActionRaw.ToString();
                            li.Action = "JavaScript";
                            li.JSCode = actionRawJs;
                            li.LinkType |= LinkType.unknown;
                            if ((li.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom) li.LinkType -= LinkType.noinheritzoom;
                            break;

                        case "Sound":
                        case "GoTo3DView":
                            // Action and JSCode both get the raw action text for these media
                            // actions.
                            li.Action = objActionRaw.ToString();
                            li.JSCode = objActionRaw.ToString();
                            li.LinkType |= LinkType.media;
                            if ((li.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom) li.LinkType -= LinkType.noinheritzoom;
                            break;

                        default:
                            if (objActionRaw != null && !objActionRaw.IsNull()) li.Action = objActionRaw.ToString();
                            li.LinkType |= LinkType.unknown;
                            if ((li.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom) li.LinkType -= LinkType.noinheritzoom;
                            break;
                    }
                }
            }
            else
            {
                // Without /Actionkind, the raw text is classified by substring. JavaScript is
                // checked before Sound and GoTo3DView, so text containing both is treated as
                // JavaScript. Empty or "null" text leaves the link inactive.
                var unknownActionFound = false;
                try
                {
                    var objActionRawString = objActionRaw.ToString();
                    if (objActionRawString.Contains("JavaScript"))
                    {
                        li.Action = "JavaScript";
                        unknownActionFound = true;
                        li.JSCode = objActionRawString;
                        li.LinkType |= LinkType.unknown;
                        if ((li.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom) li.LinkType -= LinkType.noinheritzoom;
                    }
                    else if (objActionRawString.Contains("Sound"))
                    {
                        unknownActionFound = true;
                        li.Action = objActionRawString;
                        li.LinkType |= LinkType.media;
                        if ((li.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom) li.LinkType -= LinkType.noinheritzoom;
                    }
                    else if (objActionRawString.Contains("GoTo3DView"))
                    {
                        unknownActionFound = true;
                        li.Action = objActionRawString;
                        li.LinkType |= LinkType.media;
                        if ((li.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom) li.LinkType -= LinkType.noinheritzoom;
                    }
                    else if (!string.IsNullOrEmpty(objActionRawString) && !objActionRawString.Equals("null"))
                    {
                        unknownActionFound = true;
                        li.Action = objActionRawString;
                        li.LinkType |= LinkType.unknown;
                        if ((li.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom) li.LinkType -= LinkType.noinheritzoom;
                    }
                }
                catch
                {
                }
                if (!unknownActionFound)
                {
                    li.LinkType |= LinkType.inactive;
                    if ((li.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom) li.LinkType -= LinkType.noinheritzoom;
                }
            }

            if (!pdActionkind.IsNull())
            {
                if (pdActionkind.GetName().Equals("GoTo"))
                {
                    // pdDestfile is reused to hold /Destpage. An integer page gives the internal
                    // label; anything else gives the broken label and flag. This overwrites any
                    // Target set earlier.
                    pdDestfile = inputPDF.Navigator.GetObject("/Destpage", objActionEx);
                    if (pdDestfile.IsInt())
                    {
                        li.Target = LocalDef.TXT_INTERNAL_HYPERLINK;
                    }
                    else
                    {
                        li.Target = LocalDef.TXT_BROKEN_HYPERLINK_INTERNAL_ERROR;
                        li.LinkType |= LinkType.broken;
                    }
                }
            }
            try
            {
                // DestRaw falls back to TargetFile and then to Target. For example, a GoTo with no
                // /DestfileRaw and an empty TargetFile ends up with DestRaw "(internal)".
                if (string.IsNullOrEmpty(li.DestRaw)) li.DestRaw = li.TargetFile;
            }
            catch { }
            try
            {
                if (string.IsNullOrEmpty(li.DestRaw)) li.DestRaw = li.Target;
            }
            catch { }

            // Internal means there is no action kind or the action is GoTo. GoToR and Launch
            // records stay external even when they point to the same file.
            if (pdActionkind == null || pdActionkind.GetName() == null || pdActionkind.GetName().Equals("GoTo")) li.IsInternalLink = true;
            // DestName is the object's ToString form, not a decoded Unicode string like Target.
            if (pdDestname != null && (pdDestname.IsName() || pdDestname.IsString())) li.DestName = pdDestname.ToString();

            li.FullTargetPath = pathFull;
            li.ID = id;
            // The record is added before its chained actions, so it comes before them in the list.
            listHyperlinks.Add(li);

            var pdNextArray = inputPDF.Navigator.GetObject("/Next", objActionEx);
            // The single & evaluates both sides. Recursive calls pass processMultiActions true, so
            // chains are followed to any depth, and each link adds a record with the same page and
            // id.
            if (!pdNextArray.IsNull() & processMultiActions)
            {
                objActionRaw = inputPDF.Navigator.GetObject("/Next", objActionRaw);
                for (int i = 0; i < pdNextArray.GetArray().Length; i++)
                {
                    // Extended and raw chained actions are paired by index. When the raw /Next is
                    // not an array, every chained action gets that same raw object.
                    ProcessHyperlinkAction(file, inputPDF, pdNextArray.GetArray()[i], objActionRaw.IsArray() ? objActionRaw.GetArray()[i] : objActionRaw, iPage, typesToLookFor, deepTreeScan, ref listHyperlinks, id, true, caseSensitive);
                }
            }
        }

        /// <summary>
        /// Adds one finding when the bookmark is flagged broken or corrupt, naming the bookmark and
        /// its TargetFile. Other flags such as unknown or inactive are not reported here.
        /// </summary>
        void ReportBrokenBookmark(IWorkflowActivity activity, int implementationIndex, LinkInfo li, string sourceFile)
        {
            // is the link broken?
            if ((li.LinkType & LinkType.broken) == LinkType.broken || (li.LinkType & LinkType.corrupt) == LinkType.corrupt)
            {
                Extension.FindingPDF(activity, implementationIndex, sourceFile, sourceFile, false, new string[] {
                    I18N.AddWrapper(LocalDef.I18N_TXT_RPT_PDF_BOOKMARK_IS_NOT_WORKING, li.Name, li.TargetFile) });
            }
        }

        // report broken hyperlinks
        void ReportBrokenLink(IWorkflowActivity activity, int implementationIndex, LinkInfo li, string sourceFile)
        {
            // is the link broken?
            if ((li.LinkType & LinkType.broken) == LinkType.broken || (li.LinkType & LinkType.corrupt) == LinkType.corrupt)
            {
                // The page is padded to six digits, so page 12 appears as "000012".
                Extension.FindingPDF(activity, implementationIndex, sourceFile, sourceFile, false, new string[] {
                    I18N.AddWrapper(LocalDef.I18N_TXT_RPT_PDF_HYPERLINK_IS_NOT_WORKING, li.Page.ToString("000000") , li.TargetFile) });
            }
        }

        /// <summary>
        /// True when any hyperlink or bookmark of tocFile, from this extension's lists or the
        /// pdfium ones, resolves to a path that file ends with, ignoring case. For example,
        /// TargetFile "m1\a.pdf" in D:\s\toc.pdf resolves to "D:\s\m1\a.pdf", which matches file
        /// "D:\s\m1\a.pdf". Returns false when tocFile has no entries. The lists are looked up
        /// under the key that names tocFile with either separator, and file is compared with '\'.
        /// </summary>
        private bool IsLinked(string tocFile, string file)
        {
            // determine correct full path
            string dir = new FileInfo(tocFile).DirectoryName;
            // The first key in the four lists that matches tocFile after mapping '/' to '\' and
            // ignoring case becomes the lookup key. dir was taken from the caller's tocFile before
            // this step.
            tocFile = new[] { _listHyperlinks, _listBookmarks, _pdfiumExtension._listHyperlinks, _pdfiumExtension._listBookmarks }.Where(d => d != null).SelectMany(d => d.Keys).FirstOrDefault(k => k.Replace('/', '\\').Equals(tocFile.Replace('/', '\\'), StringComparison.InvariantCultureIgnoreCase)) ?? tocFile;
            file = file.Replace('/', '\\');

            // check hyperlink list
            if (_listHyperlinks.ContainsKey(tocFile))
            {
                foreach (var li in _listHyperlinks[tocFile])
                {
                    // Each TargetFile is resolved against the table-of-contents folder and
                    // compared as a lowercase suffix of file. The first match stops the search.
                    if (file.ToLower().EndsWith((Extension.BuildFullPath(dir, li.TargetFile, false)).ToLower())) return true;
                }
            }

            // check bookmark list
            if (_listBookmarks.ContainsKey(tocFile))
            {
                foreach (var li in _listBookmarks[tocFile])
                {
                    if (file.ToLower().EndsWith((Extension.BuildFullPath(dir, li.TargetFile, false)).ToLower())) return true;
                }
            }

            // check pdfium hyperlink list
            if (_pdfiumExtension._listHyperlinks.ContainsKey(tocFile))
            {
                // The pdfium lists are indexed directly, so _pdfiumExtension and its two
                // dictionaries must exist; only the key search above skips null dictionaries.
                foreach (var li in _pdfiumExtension._listHyperlinks[tocFile])
                {
                    if (file.ToLower().EndsWith((Extension.BuildFullPath(dir, li.TargetFile, false)).ToLower())) return true;
                }
            }

            // check pdfium bookmark list
            if (_pdfiumExtension._listBookmarks.ContainsKey(tocFile))
            {
                foreach (var li in _pdfiumExtension._listBookmarks[tocFile])
                {
                    if (file.ToLower().EndsWith((Extension.BuildFullPath(dir, li.TargetFile, false)).ToLower())) return true;
                }
            }

            return false;
        }

        // save hyperlinks to context variables
        void AddLinkToVar(XmlDocument x, LinkInfo li, bool isBookmark = false)
        {
            // Appends a <link> or <bookmark> element under the document's root element, with one
            // child per field in a fixed order. Null or empty strings become "".
            XmlNode n = x.DocumentElement.AppendChild(XmlHelper.Child(x, isBookmark ? "bookmark" : "link", ""));
            n.AppendChild(XmlHelper.Child(x, "action", string.IsNullOrEmpty(li.Action) ? "" : li.Action));
            n.AppendChild(XmlHelper.Child(x, "destname", string.IsNullOrEmpty(li.DestName) ? "" : li.DestName));
            n.AppendChild(XmlHelper.Child(x, "destpage", li.DestPage.ToString()));
            n.AppendChild(XmlHelper.Child(x, "destraw", string.IsNullOrEmpty(li.DestRaw) ? "" : li.DestRaw));
            n.AppendChild(XmlHelper.Child(x, "fulldestpath", string.IsNullOrEmpty(li.FullTargetPath) ? "" : li.FullTargetPath));
            n.AppendChild(XmlHelper.Child(x, "isinternal", li.IsInternalLink.ToString()));
            n.AppendChild(XmlHelper.Child(x, "jscode", string.IsNullOrEmpty(li.JSCode) ? "" : li.JSCode));
            // The flags are written in the enum's ToString form, so readers of this XML have to
            // parse that text.
            n.AppendChild(XmlHelper.Child(x, "linktype", li.LinkType.ToString()));
            n.AppendChild(XmlHelper.Child(x, "name", string.IsNullOrEmpty(li.Name) ? "" : li.Name));
            n.AppendChild(XmlHelper.Child(x, "page", li.Page.ToString()));
            n.AppendChild(XmlHelper.Child(x, "target", string.IsNullOrEmpty(li.Target) ? "" : li.Target));
            n.AppendChild(XmlHelper.Child(x, "targetfile", string.IsNullOrEmpty(li.TargetFile) ? "" : li.TargetFile));
        }
        #endregion

    }
    /// <summary>
    /// Pairs a file path with a PDIDocument already created for it. Both fields are public and can
    /// be reassigned.
    /// </summary>
    class PDICache
    {
        public string file;
        public PDIDocument pdi;

        public PDICache(string f, PDIDocument p)
        {
            file = f;
            pdi = p;
        }
    }
}
