/*
 * Collects the actions of PDF link annotations into LinkInfo records, writes those records as XML,
 * reports broken links and bookmarks, tests whether a file is the target of another file's links,
 * and provides three workflow actions for image compression, XMP metadata and Info dictionary
 * items. pdfium_ProcessHyperlinkActions walks one link's action. It follows action arrays and Next
 * chains by recursion and appends LinkInfo entries to the caller's list. The three exported
 * actions share one shape. Each reads and resolves its parameters, resets its output variables,
 * stops for ignored files, non-.pdf paths and test runs, and uses the PDFEx passed in modParams or
 * loads one. Each closes only a document it loaded itself. IsLinked reads the hyperlink and
 * bookmark dictionaries of this instance and of _yappExtension, so it finds only links already
 * collected there.
 */
using Common.Logging;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml;
using Zalvavia.YAPP;
using System.Security.AccessControl;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDFIUM
    {
        #region privatemethods
        /// <summary>
        /// Builds LinkInfo entries for one link annotation and its action, and appends them to
        /// listHyperlinks. Entries are tagged with id so that several entries made from one link
        /// share it. Page numbers are stored 1-based, so iPage 0 is stored as page 1. caseSensitive
        /// is only passed on to pdfium_ProcessActionType and to the recursive calls.
        /// </summary>
        private void pdfium_ProcessHyperlinkActions(string file, PDFEx pex, PdfLink link, PdfTypeBase action, int iPage, ref List<LinkInfo> listHyperlinks, int id, bool processMultiActions, string caseSensitive)
        {
            // dest first holds the link's own Dest entry. Further down the same variable is reused
            // for the action's D entry, which is why it is disposed in between.
            PdfTypeBase dest = null;

            if (link != null)
                link.Dictionary.TryGetValue("Dest", out dest);

            // An array action is split up: each element goes through a recursive call with the
            // same link and id and adds its own entries. With processMultiActions false only the
            // first element is handled, so an array of three actions yields the entries of one.
            if (action != null && action.Is<PdfTypeArray>()) //linked actions contains two or more actions to execute
            {
                foreach (var nAction in action.As<PdfTypeArray>())
                {
                    pdfium_ProcessHyperlinkActions(file, pex, link, nAction, iPage, ref listHyperlinks, id, processMultiActions, caseSensitive);
                    if (!processMultiActions) break; //do not process additional actions, just the first
                }

                // Returning here keeps the array itself from also being treated as a single action
                // below.
                return;
            }
            else if (action == null || !action.Is<PdfTypeDictionary>())
            {
                //Sometimes there is no action, but only a destination, but it may not be working.
                if (link.Destination == null)
                {
                    // A link with no dictionary action, no resolved Destination and no Dest entry
                    // gets a single inactive entry with an empty action. The method stops here, so
                    // no GoTo handling or Next chain follows.
                    if (link.Dictionary != null && dest == null)
                    {
                        var li = new LinkInfo(iPage + 1, "", LinkType.notset, 0, "", "", false, "", "", "", "");
                        li.Action = "";
                        li.LinkType |= LinkType.inactive;
                        li.ID = id;

                        listHyperlinks.Add(li);
                        return;
                    }
                }
            }

            // liNew is the entry for this action. The branches below only add flags and fill
            // fields. It is appended at the end, or earlier if GetDestinationFile throws.
            LinkInfo liNew = new LinkInfo(iPage + 1, "", LinkType.notset, -1, "", "", false, "", "", "", "");

            #region INTERNAL-1
            // A link without an action whose destination pdfium resolved is treated as a GoTo
            // inside the same document.
            if (action == null && link != null && link.Destination != null)
            {
                liNew.LinkType |= LinkType.idoc;
                liNew.Action = "GoTo";

                // noinheritzoom is set unless the destination type is Unknown and its zoom is
                // missing or 0. For example, an Unknown destination with zoom 0 stays without the
                // flag, while any other destination type gets it.
                if (!(link.Destination.DestinationType.Equals(DestinationTypes.Unknown) &&
                    (link.Destination.Zoom == null || link.Destination.Zoom == 0)))
                {
                    liNew.LinkType |= LinkType.noinheritzoom;
                }

                //inner link - same file
                liNew.IsInternalLink = true;

                // DestName starts from the resolved destination. A Dest entry given as a PDF name
                // or string then replaces it and also becomes the Target.
                liNew.DestName = link.Destination.Name;

                if (dest != null && dest.Is<PdfTypeName>())
                {
                    liNew.DestName = dest.As<PdfTypeName>().Value;
                    liNew.Target = liNew.DestName;
                }
                else if (dest.Is<PdfTypeString>())
                {
                    liNew.DestName = dest.As<PdfTypeString>().UnicodeString;
                    liNew.Target = liNew.DestName;
                }

                // The destination is checked against the document. On failure the entry is flagged
                // broken and its Target is replaced by "(broken)".
                if (!pdfium_TestLinkDestination(file, liNew, pex, true))
                {
                    liNew.LinkType |= LinkType.broken;
                    liNew.Target = "(broken)";
                }
            }
            else if (action == null && dest != null)
            {
                liNew.LinkType |= LinkType.idoc;
                liNew.Action = "GoTo";

                //inner link - same file
                liNew.IsInternalLink = true;
                if (dest.Is<PdfTypeName>())
                {
                    liNew.DestName = dest.As<PdfTypeName>().Value;
                    liNew.Target = liNew.DestName;
                }
                else if (dest.Is<PdfTypeString>())
                {
                    liNew.DestName = dest.As<PdfTypeString>().UnicodeString;
                    liNew.Target = liNew.DestName;
                }

                if (!pdfium_TestLinkDestination(file, liNew, pex, true))
                {
                    liNew.LinkType |= LinkType.broken;
                    liNew.Target = "(broken)";
                }
            }
            #endregion

            // The Dest object is released here, before the variable is reused for the action's D
            // entry.
            if (dest != null)
                dest.Dispose();

            PdfTypeDictionary d = null;

            // Only a dictionary action is read. Any other kind leaves d null, so typ stays null
            // and the entry is marked inactive below.
            if (action != null)
            {
                d = action.Is<PdfTypeDictionary>() ? action.As<PdfTypeDictionary>() : null;

                PdfTypeBase t = null;
                PdfTypeName typ = null;

                // S names the action type. A value that is not a name is disposed at once and
                // treated like a missing S.
                if (d != null && d.TryGetValue("S", out t))
                {
                    if (t.Is<PdfTypeName>())
                    {
                        typ = (PdfTypeName)t;
                    }

                    if (typ == null)
                        t.Dispose();
                }

                try
                {
                    if (typ != null)
                    {
                        // The action type name, such as GoTo, GoToR or URI, is stored as the
                        // entry's Action.
                        liNew.Action = typ.Value.ToString();

                        dest = null;

                        // D carries the target of GoTo-style actions. A name or string there
                        // overrides the DestName and Target set earlier.
                        if (action.As<PdfTypeDictionary>().TryGetValue("D", out dest))
                        {
                            if (dest != null && dest.Is<PdfTypeName>())
                            {
                                liNew.DestName = dest.As<PdfTypeName>().Value;
                                liNew.Target = liNew.DestName;
                            }
                            else if (dest.Is<PdfTypeString>())
                            {
                                liNew.DestName = dest.As<PdfTypeString>().UnicodeString;
                                liNew.Target = liNew.DestName;
                            }
                        }

                        if (dest != null)
                            dest.Dispose();

                        string nfile = "";

                        try
                        {
                            // GetDestinationFile resolves the file that the action points to. If
                            // it throws, the entry is marked unknown, rooted and noinheritzoom are
                            // cleared, and the entry is appended at once. The method then returns
                            // without setting ID and without looking at Next.
                            nfile = GetDestinationFile(file, d, liNew);
                        }
                        catch
                        {
                            //other is invalid
                            //get rid of referenced by
                            if ((liNew.LinkType & LinkType.rooted) == LinkType.rooted)
                                liNew.LinkType -= LinkType.rooted;
                            liNew.LinkType |= LinkType.unknown;
                            // Each flag is subtracted only after checking that it is set. That way
                            // the subtraction removes exactly that bit and leaves the other flags
                            // as they were.
                            if ((liNew.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                                liNew.LinkType -= LinkType.noinheritzoom;

                            listHyperlinks.Add(liNew);
                            return;
                        }

                        try
                        {
                            // DestPage comes from the link's resolved destination when there is
                            // one. Any exception here, such as from a null link, is ignored, and
                            // DestPage keeps its constructor value.
                            if (link.Destination != null)
                                liNew.DestPage = link.Destination.PageIndex;
                        }
                        catch
                        {
                        }

                        // pdfium_ProcessActionType receives the action dictionary, the resolved
                        // file and the entry so it can finish the entry for this action type.
                        // FullTargetPath then records the resolved file, or the source file itself
                        // for an internal link.
                        pdfium_ProcessActionType(file, pex, d, nfile, typ, liNew, caseSensitive);
                        liNew.FullTargetPath = nfile;

                        if (liNew.IsInternalLink) liNew.FullTargetPath = file;
                    }
                    else
                    {
                        // Without an S name the action cannot be classified. The entry becomes
                        // inactive with an empty action and without the zoom flag.
                        liNew.Action = "";
                        liNew.LinkType |= LinkType.inactive;

                        if ((liNew.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                            liNew.LinkType -= LinkType.noinheritzoom;
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure is only logged. The partly filled entry is still given the
                    // id and appended below.
                    Logger.Error(ex);
                }
            }

            liNew.ID = id;

            listHyperlinks.Add(liNew);

            //Multiple actions

            PdfTypeBase next = null;

            // A Next entry chains further actions. A non-empty dictionary or array sets
            // multiaction on liNew even when processMultiActions is false. Only when it is true
            // does the recursion follow the chain, and an array there is split by the branch at
            // the top.
            if (d != null && d.TryGetValue("Next", out next))
            {
                // Next may be an indirect reference, so it is resolved before its type is tested.
                next = next.Resolve();

                if (next.Is<PdfTypeDictionary>() && next.As<PdfTypeDictionary>().Count > 0 || //Single action
                    next.Is<PdfTypeArray>() && next.As<PdfTypeArray>().Count > 0) //Array of actions
                {
                    //A Dictionary means a new action
                    liNew.LinkType |= LinkType.multiaction;

                    if (processMultiActions)
                    {
                        pdfium_ProcessHyperlinkActions(file, pex, link, next, iPage, ref listHyperlinks, id, processMultiActions, caseSensitive);
                    }
                }
            }
        }

        /// <summary>
        /// Appends one link element under the document element of x, or a bookmark element when
        /// isBookmark is true. The element gets twelve children named after LinkInfo fields, and
        /// all of them are written in every case. Null or empty strings become empty text.
        /// </summary>
        private void AddLinkToVar(XmlDocument x, LinkInfo li, bool isBookmark = false)
        {
            XmlNode linkNode = x.DocumentElement.AppendChild(Globals.XmlHelper.Child(x, isBookmark ? "bookmark" : "link", ""));

            linkNode.AppendChild(Globals.XmlHelper.Child(x, "action", string.IsNullOrEmpty(li.Action) ? "" : li.Action));
            linkNode.AppendChild(Globals.XmlHelper.Child(x, "destname", string.IsNullOrEmpty(li.DestName) ? "" : li.DestName));
            // A DestPage of -1 is written as empty text. Any other value is written as its number,
            // for example 3 becomes "3".
            linkNode.AppendChild(Globals.XmlHelper.Child(x, "destpage", li.DestPage == -1 ? "" : li.DestPage.ToString()));
            linkNode.AppendChild(Globals.XmlHelper.Child(x, "destraw", string.IsNullOrEmpty(li.DestRaw) ? "" : li.DestRaw));
            linkNode.AppendChild(Globals.XmlHelper.Child(x, "fulldestpath", string.IsNullOrEmpty(li.FullTargetPath) ? "" : li.FullTargetPath));
            linkNode.AppendChild(Globals.XmlHelper.Child(x, "isinternal", li.IsInternalLink.ToString()));
            linkNode.AppendChild(Globals.XmlHelper.Child(x, "jscode", string.IsNullOrEmpty(li.JSCode) ? "" : li.JSCode));
            linkNode.AppendChild(Globals.XmlHelper.Child(x, "linktype", li.LinkType.ToString()));
            linkNode.AppendChild(Globals.XmlHelper.Child(x, "name", string.IsNullOrEmpty(li.Name) ? "" : li.Name));
            linkNode.AppendChild(Globals.XmlHelper.Child(x, "page", li.Page.ToString()));
            linkNode.AppendChild(Globals.XmlHelper.Child(x, "target", string.IsNullOrEmpty(li.Target) ? "" : li.Target));
            linkNode.AppendChild(Globals.XmlHelper.Child(x, "targetfile", string.IsNullOrEmpty(li.TargetFile) ? "" : li.TargetFile));
        }


        /// <summary>
        /// Adds a finding only for a bookmark flagged broken or corrupt, and passes the bookmark's
        /// name and target file as the message arguments.
        /// </summary>
        private void ReportBrokenBookmark(IWorkflowActivity activity, int implementationIndex, LinkInfo li, string sourceFile)
        {
            if ((li.LinkType & LinkType.broken) == LinkType.broken || (li.LinkType & LinkType.corrupt) == LinkType.corrupt)
            {
                string[] p = { li.Name, li.TargetFile };
                Extension.FindingPDF(activity, implementationIndex, sourceFile, sourceFile, false, new string[] { Globals.I18N.AddWrapper("i18n_txt_rpt_pdf_bookmark_is_not_working", p) });
            }
        }

        /// <summary>
        /// Same broken-or-corrupt test as for bookmarks, but the arguments are the page number
        /// padded to six digits and the target file. For example, page 7 is passed as "000007".
        /// </summary>
        private void ReportBrokenLink(IWorkflowActivity activity, int implementationIndex, LinkInfo li, string sourceFile)
        {
            if ((li.LinkType & LinkType.broken) == LinkType.broken || (li.LinkType & LinkType.corrupt) == LinkType.corrupt)
            {
                string[] p = { li.Page.ToString("000000"), li.TargetFile };
                Extension.FindingPDF(activity, implementationIndex, sourceFile, sourceFile, false, new string[] { Globals.I18N.AddWrapper("i18n_txt_rpt_pdf_hyperlink_is_not_working", p) });
            }
        }

        /// <summary>
        /// Tells whether file is the target of any link or bookmark found in tocFile. Four
        /// collections are searched: this instance's lists and those of _yappExtension. The
        /// comparison ignores case and uses a suffix match on the target resolved against tocFile's
        /// folder. The lists are looked up under the key that names tocFile with either separator,
        /// and file is compared with '\'.
        /// </summary>
        private bool IsLinked(string tocFile, string file)
        {
            // The folder is taken from the caller's tocFile before tocFile is replaced by a stored
            // key. Each relative TargetFile is resolved against this folder.
            string path = new FileInfo(tocFile).DirectoryName;
            // Takes the first matching key across the collections, in the order listed, and skips
            // null collections. When no key matches, tocFile keeps the caller's spelling.
            tocFile = new[] { _listHyperlinks, _listBookmarks, _yappExtension._listHyperlinks, _yappExtension._listBookmarks }.Where(d => d != null).SelectMany(d => d.Keys).FirstOrDefault(k => k.Replace('/', '\\').Equals(tocFile.Replace('/', '\\'), StringComparison.InvariantCultureIgnoreCase)) ?? tocFile;
            file = file.Replace('/', '\\');

            // The key found may exist in only some of the collections, so each list is checked
            // with ContainsKey before it is read. The first matching entry in any of them returns
            // true.
            if (_listHyperlinks.ContainsKey(tocFile))
            {
                foreach (LinkInfo l in _listHyperlinks[tocFile])
                {
                    // Suffix match example: file C:\docs\sub\a.pdf matches when BuildFullPath
                    // gives sub\a.pdf or C:\docs\sub\a.pdf for the target, in any letter case.
                    if (file.ToLower().EndsWith(Extension.BuildFullPath(path, l.TargetFile).ToLower()))
                        return true;
                }
            }

            if (_yappExtension._listHyperlinks != null && _yappExtension._listHyperlinks.ContainsKey(tocFile))
            {
                foreach (LinkInfo l in _yappExtension._listHyperlinks[tocFile])
                {
                    if (file.ToLower().EndsWith(Extension.BuildFullPath(path, l.TargetFile).ToLower()))
                        return true;
                }
            }

            if (_listBookmarks.ContainsKey(tocFile))
            {
                foreach (LinkInfo l in _listBookmarks[tocFile])
                {
                    if (file.ToLower().EndsWith(Extension.BuildFullPath(path, l.TargetFile).ToLower()))
                        return true;
                }
            }

            if (_yappExtension._listBookmarks != null && _yappExtension._listBookmarks.ContainsKey(tocFile))
            {
                foreach (LinkInfo l in _yappExtension._listBookmarks[tocFile])
                {
                    if (file.ToLower().EndsWith(Extension.BuildFullPath(path, l.TargetFile).ToLower()))
                        return true;
                }
            }

            return false;
        }
        #endregion
        #region privatemethods



        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{AB632441-31C1-4C1A-886D-E849B5CDBD9D}",
            Category = "PDFIUM",
            Subject = "Misc",
            Check = "Check for image compression",
            Parameters = "pdf,ignore_file_list,show_ignored,hide_findings,save_result_to,report_text,compression_name,full_search,save_success_to,save_error_to",
            LicKey = "PDF"
        )]
        public void pdfium_CheckForImageCompression(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // The implementation index selects which of the activity's implementations supplies
            // actionParams. modParams are passed alongside to every parameter getter.
            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;

            string parameter_pdf = Extension.GetParamResolved(P_PDF, actionParams, modParams, false);
            string parameter_ignore_file_list = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            bool parameter_show_ignored = Globals.Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            bool parameter_hide_findings = Globals.Misc.BoolFromString(Extension.GetParamResolved("hide_findings", actionParams, modParams, false, "false"));
            // full_search defaults to true, so every matching page is listed unless it is turned
            // off. hide_findings and show_ignored default to false.
            bool parameter_full_search = Globals.Misc.BoolFromString(Extension.GetParamResolved("full_search", actionParams, modParams, false, "true"));
            string parameter_save_result_to = Extension.GetParamResolved("save_result_to", actionParams, modParams, false).Trim();
            string parameter_save_success_to = Extension.GetParamResolved("save_success_to", actionParams, modParams, false).Trim();
            string parameter_save_error_to = Extension.GetParamResolved("save_error_to", actionParams, modParams, false).Trim();
            string parameter_report_text = Extension.GetParamResolved("report_text", actionParams, modParams, false).Trim();
            string parameter_compression_name = Extension.GetParamResolved("compression_name", actionParams, modParams, false).Trim();

            // Outputs start as no error, no result and success "true". The ignore path and the
            // error paths change them later.
            if (!string.IsNullOrEmpty(parameter_save_error_to)) Extension.SetVariable(parameter_save_error_to, "");
            if (!string.IsNullOrEmpty(parameter_save_result_to)) Extension.SetVariable(parameter_save_result_to, "");
            if (!string.IsNullOrEmpty(parameter_save_success_to)) Extension.SetVariable(parameter_save_success_to, "true");



            // Ignored files and paths that do not end in .pdf (in any case) set success to "false"
            // and stop.
            if (pdfium_IgnoreThisDocument(activity, implementationIndex, true, parameter_pdf, parameter_ignore_file_list, parameter_show_ignored) ||
                !parameter_pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                if (!string.IsNullOrEmpty(parameter_save_success_to)) Extension.SetVariable(parameter_save_success_to, "false");
                return;
            }

            // A test run stops here without opening the document, and success stays "true".
            if (activity.IsTest)
            {
                return;
            }

            PDFEx pex;
            bool callClose = false;

            // A PDFEx passed in modParams under P_PDFEX is reused and left open. Only a document
            // loaded here sets callClose, so only that one is closed at the end.
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                pex = pdfium_TryLoadPDF(parameter_pdf, modParams);
                callClose = true;
            }
            else
            {
                pex = (PDFEx)modParams[P_PDFEX].Value;
            }

            //Check document state
            if (pex.PdfiumDoc == null)
            {
                // A failed load is reported as a corrupted or invalid document, and a fixed
                // message is written into the error variable.
                Extension.HandleError(activity, implementationIndex, parameter_save_success_to, parameter_save_error_to, !parameter_hide_findings, Globals.I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened", Array.Empty<string>()), parameter_pdf);
                if (!string.IsNullOrEmpty(parameter_save_error_to)) Extension.SetVariable(parameter_save_error_to, "Could not open document");
                return;
            }

            try
            {
                // pages holds the 1-based numbers of pages that contain a matching image. When it
                // is empty, no finding or result is written.
                List<int> pages = pdfium_ContainsCompression(pex.PdfiumDoc, parameter_compression_name, parameter_full_search);

                if (pages.Count > 0)
                {
                    if (!string.IsNullOrEmpty(parameter_save_result_to))
                    {
                        // Pages 2 and 5 are stored as "2, 5". report_text is then resolved again,
                        // so its value is read after this variable has been written.
                        Extension.SetVariable(parameter_save_result_to, string.Join(", ", pages));
                        parameter_report_text = Extension.GetParamResolved("report_text", actionParams, modParams, false).Trim();
                    }

                    // Without report_text the finding lists the pages. When the activity has a
                    // ReportStyle, the message is prefixed with the file, and the file is passed
                    // as an extra argument. With report_text, that text is the only argument.
                    // hide_findings suppresses all three.
                    if (!parameter_hide_findings && string.IsNullOrEmpty(parameter_report_text) && string.IsNullOrEmpty(activity.ReportStyle))
                    {
                        Extension.FindingPDF(activity, implementationIndex, parameter_pdf, "Images with invalid compression found (page list)", false, new string[] { string.Join(", ", pages) });
                    }
                    else if (!parameter_hide_findings && string.IsNullOrEmpty(parameter_report_text) && !string.IsNullOrEmpty(activity.ReportStyle))
                    {
                        Extension.FindingPDF(activity, implementationIndex, parameter_pdf, parameter_pdf + ": Images with invalid compression found (page list)", false, new string[] { parameter_pdf, string.Join(", ", pages) });
                    }
                    else if (!parameter_hide_findings && !string.IsNullOrEmpty(parameter_report_text))
                    {
                        Extension.FindingPDF(activity, implementationIndex, parameter_pdf, parameter_pdf + ": Images with invalid compression found", false, new string[] { parameter_report_text });
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure during the scan goes to HandleError together with the exception.
                Extension.HandleError(activity, implementationIndex, parameter_save_success_to, parameter_save_error_to, !parameter_hide_findings, "Error checking for compression. ", ex);
            }

            try
            {
                // Errors while closing are ignored, so they do not change the outputs already
                // written.
                if (callClose)
                    pex.Close(modParams);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Scans the pages in order and collects the 1-based numbers of pages that hold an image
        /// with the given filter. For example, matches at page indexes 1 and 4 give [2, 5], or [2]
        /// when fullSearch is false, because the loop then stops at the first match.
        /// </summary>
        private List<int> pdfium_ContainsCompression(PdfDocument pdf, string compressionName, bool fullSearch)
        {
            List<int> pages = new List<int>();

            foreach (PdfPage p in pdf.Pages)
            {
                if (pdfium_ContainsCompression(p, compressionName))
                {
                    pages.Add(p.PageIndex + 1);

                    if (!fullSearch)
                    {
                        break;
                    }
                }

                // Each page object is released once it has been checked.
                p.Dispose();
            }

            return pages;
        }

        /// <summary>
        /// Returns true when the page's own Resources XObject dictionary holds an image stream
        /// whose Filter is a single name equal to compressionName, compared case-sensitively. A
        /// Filter given as an array of names is not a name and never matches. Form XObjects are not
        /// searched for nested images.
        /// </summary>
        private bool pdfium_ContainsCompression(PdfPage page, string compressionName)
        {
            PdfTypeBase res;

            // Resources and XObject may be indirect references, so both are resolved before their
            // type is tested. A missing or empty resources dictionary gives false.
            if (page.Dictionary.TryGetValue("Resources", out res))
            {
                res = res.Resolve();
                if (res.Is<PdfTypeDictionary>() && res.As<PdfTypeDictionary>().Count > 0)
                {
                    PdfTypeBase xobj;

                    if (res.As<PdfTypeDictionary>().TryGetValue("XObject", out xobj))
                    {
                        xobj = xobj.Resolve();
                        if (xobj.Is<PdfTypeDictionary>())
                        {
                            foreach (var ximg in xobj.As<PdfTypeDictionary>().Values)
                            {
                                if (ximg.Is<PdfTypeStream>())
                                {
                                    PdfTypeStream img = ximg.As<PdfTypeStream>();

                                    PdfTypeBase pbSubType;
                                    PdfTypeBase pbDecoder;

                                    // Both Subtype and Filter must be present. An image without a
                                    // Filter has no filter to compare and is skipped.
                                    if (img.Dictionary.TryGetValue("Subtype", out pbSubType) && img.Dictionary.TryGetValue("Filter", out pbDecoder))
                                    {
                                        if (pbSubType.Is<PdfTypeName>() && pbSubType.As<PdfTypeName>().Value.Equals("Image") &&
                                            pbDecoder.Is<PdfTypeName>() && pbDecoder.As<PdfTypeName>().Value.Equals(compressionName))
                                        {
                                            // The objects in use are released before the early
                                            // return, the same ones that are released at the end
                                            // of each loop pass.
                                            pbDecoder.Dispose();
                                            xobj.Dispose();
                                            ximg.Dispose();
                                            res.Dispose();
                                            return true;
                                        }

                                        pbDecoder.Dispose();
                                    }

                                    ximg.Dispose();
                                }
                            }

                            xobj.Dispose();
                        }
                    }

                    res.Dispose();
                }
            }

            return false;
        }

        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{2E101423-CABE-41DE-BE13-1820BB122A8A}",
            Category = "PDFIUM",
            Subject = "Misc",
            Check = "Retrieve Metadata XMP from PDF document",
            Parameters = "pdf,ignore_file_list,show_ignored,save_value_to,save_error_to,save_success_to,report_error",
            LicKey = "PDF"
        )]
        public void pdfium_GetPDFMetaData(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {

            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;

            string parameter_pdf = Extension.GetParamResolved(P_PDF, actionParams, modParams, false);
            string parameter_ignore_file_list = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            bool parameter_show_ignored = Globals.Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            string parameter_save_value_to = Extension.GetParamResolved("save_value_to", actionParams, modParams, false).Trim();
            string parameter_save_error_to = Extension.GetParamResolved("save_error_to", actionParams, modParams, false, "");
            string parameter_save_success_to = Extension.GetParamResolved("save_success_to", actionParams, modParams, false, "");
            // report_error is passed to HandleError as its reporting flag and defaults to false.
            bool parameter_report_error = Globals.Misc.BoolFromString(Extension.GetParam("report_error", actionParams, modParams, "false"));

            // Ignored files, non-.pdf paths and test runs return before any output variable is
            // touched.
            if (pdfium_IgnoreThisDocument(activity, implementationIndex, true, parameter_pdf, parameter_ignore_file_list, parameter_show_ignored) ||
                !parameter_pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            if (activity.IsTest)
            {
                return;
            }

            // The value is cleared and success is set to "true" only once the document is about to
            // be read.
            if (!string.IsNullOrEmpty(parameter_save_value_to)) Extension.SetVariable(parameter_save_value_to, "");
            if (!string.IsNullOrEmpty(parameter_save_success_to)) Extension.SetVariable(parameter_save_success_to, "true");

            PDFEx pex;
            bool callClose = false;

            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                pex = pdfium_TryLoadPDF(parameter_pdf, modParams);
                callClose = true;
            }
            else
            {
                pex = (PDFEx)modParams[P_PDFEX].Value;
            }

            //Check document state
            if (pex.PdfiumDoc == null)
            {
                Extension.HandleError(activity, implementationIndex, parameter_save_success_to, parameter_save_error_to, parameter_report_error, Globals.I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened", Array.Empty<string>()), parameter_pdf);
                if (!string.IsNullOrEmpty(parameter_save_error_to)) Extension.SetVariable(parameter_save_error_to, "Could not open document");
                return;
            }

            try
            {
                PdfTypeBase meta;

                // The XMP packet is the Metadata stream referenced from the document catalog. Its
                // decoded text is stored unchanged.
                if (pex.PdfiumDoc.Root.TryGetValue("Metadata", out meta))
                {
                    var pbMeta = meta.Resolve();

                    // If Metadata does not resolve to a stream, the as cast yields null and
                    // reading DecodedText throws. That exception lands in the same handler as a
                    // missing entry.
                    string metaResult = (pbMeta as PdfTypeStream).DecodedText;

                    if (!string.IsNullOrEmpty(parameter_save_value_to)) Extension.SetVariable(parameter_save_value_to, metaResult);

                    meta.Dispose();
                }
                else
                {
                    // A missing Metadata entry is thrown on purpose, so it takes the same
                    // HandleError path as a read failure.
                    throw new Exception("Metadata not found");
                }
            }
            catch (Exception ex)
            {
                Extension.HandleError(activity, implementationIndex, parameter_save_success_to, parameter_save_error_to, parameter_report_error, "Error in MetaData detection: " + parameter_pdf, ex);
            }

            try
            {
                if (callClose)
                    pex.Close(modParams);
            }
            catch
            {

            }
        }

        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{A7391039-E8BC-4CEC-9570-7C1ABA8EB294}",
            Category = "PDFIUM",
            Subject = "Misc",
            Check = "Retrieve Info dictionary item from PDF document",
            Parameters = "pdf,ignore_file_list,show_ignored,save_value_to,item_name,save_success_to,save_error_to,report_error",
            LicKey = "PDF"
        )]
        public void pdfium_GetPDFInfoItem(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {

            int implementationIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implementationIndex].ActionParameters;

            string parameter_pdf = Extension.GetParamResolved(P_PDF, actionParams, modParams, false);
            string parameter_ignore_file_list = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            bool parameter_show_ignored = Globals.Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            string parameter_save_value_to = Extension.GetParamResolved("save_value_to", actionParams, modParams, false).Trim();
            string parameter_item_name = Extension.GetParamResolved("item_name", actionParams, modParams, false).Trim();
            // item_name falls back to metadata_item_name when it is empty after trimming.
            if (string.IsNullOrEmpty(parameter_item_name)) parameter_item_name = Extension.GetParamResolved("metadata_item_name", actionParams, modParams, false).Trim();
            string parameter_save_success_to = Extension.GetParamResolved("save_success_to", actionParams, modParams, false).Trim();
            string parameter_save_error_to = Extension.GetParamResolved("save_error_to", actionParams, modParams, false).Trim();
            bool parameter_report_error = Globals.Misc.BoolFromString(Extension.GetParam("report_error", actionParams, modParams, "false"));

            // Success starts as "false" and the value empty, so ignored files, non-.pdf paths and
            // test runs leave success at "false".
            if (!string.IsNullOrEmpty(parameter_save_success_to)) Extension.SetVariable(parameter_save_success_to, "false");
            if (!string.IsNullOrEmpty(parameter_save_value_to)) Extension.SetVariable(parameter_save_value_to, "");

            if (pdfium_IgnoreThisDocument(activity, implementationIndex, true, parameter_pdf, parameter_ignore_file_list, parameter_show_ignored) ||
                !parameter_pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            if (activity.IsTest)
            {
                return;
            }

            // A missing item name is reported as an error before the document is loaded.
            if (string.IsNullOrEmpty(parameter_item_name))
            {
                Extension.HandleError(activity, implementationIndex, parameter_save_success_to, parameter_save_error_to, parameter_report_error, "Missing metadata item name");
                return;
            }

            // Only now is success set to "true". The value is cleared a second time.
            if (!string.IsNullOrEmpty(parameter_save_value_to)) Extension.SetVariable(parameter_save_value_to, "");
            if (!string.IsNullOrEmpty(parameter_save_success_to)) Extension.SetVariable(parameter_save_success_to, "true");

            PDFEx pex;
            bool callClose = false;

            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                pex = pdfium_TryLoadPDF(parameter_pdf, modParams);
                callClose = true;
            }
            else
            {
                pex = (PDFEx)modParams[P_PDFEX].Value;
            }

            //Check document state
            if (pex.PdfiumDoc == null)
            {
                Extension.HandleError(activity, implementationIndex, parameter_save_success_to, parameter_save_error_to, parameter_report_error, Globals.I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened", Array.Empty<string>()), parameter_pdf);
                if (!string.IsNullOrEmpty(parameter_save_error_to)) Extension.SetVariable(parameter_save_error_to, "Could not open document");
                return;
            }

            string result = "";

            // Standard Info keys are read through the document's properties. The item name
            // ModifyDate maps to ModificationDate. Matching is exact and case-sensitive, so for
            // example "author" falls through to the raw lookup below.
            switch (parameter_item_name)
            {
                case "Author":
                    result = pex.PdfiumDoc.Author;
                    break;
                case "CreationDate":
                    result = pex.PdfiumDoc.CreationDate;
                    break;
                case "Creator":
                    result = pex.PdfiumDoc.Creator;
                    break;
                case "Keywords":
                    result = pex.PdfiumDoc.Keywords;
                    break;
                case "ModifyDate":
                    result = pex.PdfiumDoc.ModificationDate;
                    break;
                case "Producer":
                    result = pex.PdfiumDoc.Producer;
                    break;
                case "Subject":
                    result = pex.PdfiumDoc.Subject;
                    break;
                case "Title":
                    result = pex.PdfiumDoc.Title;
                    break;
                default:
                    result = "";

                    PdfTypeBase meta;

                    // Any other name is looked up as a raw Info dictionary key. A missing key
                    // reports an error but does not stop the method, so an opened document is
                    // still closed.
                    if (pex.PdfiumDoc.Info.TryGetValue(parameter_item_name, out meta))
                    {
                        // Only string values are read. A non-string value gives an empty result.
                        var metaString = meta.Resolve() as PdfTypeString;
                        result = metaString != null ? metaString.UnicodeString : "";
                    }
                    else
                    {
                        Extension.HandleError(activity, implementationIndex, parameter_save_success_to, parameter_save_error_to, parameter_report_error, "Unknown metadata item name");
                    }
                    break;
            }

            // An empty result leaves the value variable at the empty string set earlier.
            if (!string.IsNullOrEmpty(parameter_save_value_to) && !string.IsNullOrEmpty(result)) Extension.SetVariable(parameter_save_value_to, result);

            try
            {
                // Closes only a document that this method loaded. Errors while closing are
                // ignored.
                if (callClose)
                    pex.Close(modParams);
            }
            catch
            {

            }
        }
        #endregion
    }
}
