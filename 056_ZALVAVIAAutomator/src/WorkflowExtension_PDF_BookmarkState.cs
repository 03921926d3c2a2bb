/*
 * Checks whether a PDF's bookmarks at a chosen outline level are expanded or collapsed, and
 * reports findings, variables and an XML summary for a workflow action. CheckBookmarkState
 * validates its parameters and loads the document. On the first visit to a file it walks the
 * outline through GetBookmarks, GetBookmarks2, ProcessBookmark and ProcessBookmarkAction, which
 * turn each bookmark into LinkInfo entries that are then cached per file in _listBookmarks. The
 * check itself reads the cached entries and compares each entry's level and signed child count
 * with the expected state. IsWebLinkOrEMail and TestLinkDestination classify link targets and
 * confirm destinations, and IsWebLinkOrEMail serializes on ThisLock.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.ComponentModel.Composition;
using System.Text.RegularExpressions;
using ZALVAVIA.Automator.Globals;
using Zalvavia.YAPP;
using Common.Logging;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDF
    {
        /// <summary>
        /// Workflow action that decides whether bookmarks at bookmark_level (or at every level for
        /// -1) are in expected_state. It stops early without any result when expected_state is
        /// invalid (this reports an error), when the file is ignored or lacks a .pdf extension, or
        /// when the activity is a test run. Otherwise it signals the outcome through
        /// save_success_to, first set to "true" and lowered to "false" by any issue. It can also
        /// store an XML report in a variable or a file.
        /// </summary>
        [Export("MethodExport"), WorkflowExtensionExport(
             Id = "{017973FA-A0DB-4B29-94BB-AFC8E24F70FE}",
             Category = "PDF",
             Subject = "Bookmarks",
             Check = "Bookmarks collapsed/expanded",
             Parameters = "pdf,ignore_file_list,expected_state,bookmark_level,show_ignored,include_encrypted,hide_findings," +
                          "save_result_to_var,save_result_to_file,report_text,save_success_to,save_error_to,require_bookmarks",
             LicKey = "PDF"
            )]
        public void CheckBookmarkState(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // The same index is passed to every HandleError and FindingPDF call below, so they all
            // refer to this implementation's parameters.
            int implIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[implIndex].ActionParameters;
            string file = Extension.GetParamResolved(P_PDF, actionParams, modParams, false);
            string ignorefilelist = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            // The default is the text "false", which is not numeric, so bmLevel stays 0 unless a
            // number is supplied.
            string bm_level = Extension.GetParam("bookmark_level", actionParams, modParams, "false");
            string expectedstate = Extension.GetParam("expected_state", actionParams, modParams, "false");
            bool showIgnoredFiles = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            bool includeEncrypted = Misc.BoolFromString(Extension.GetParam("include_encrypted", actionParams, modParams, "false"));
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", actionParams, modParams, false, "false"));
            string saveResultToVar = Extension.GetParamResolved("save_result_to_var", actionParams, modParams, false, "").Trim();
            string saveResultToFile = Extension.GetParamResolved("save_result_to_file", actionParams, modParams, false, "").Trim();
            string setvarSuccess = Extension.GetParamResolved("save_success_to", actionParams, modParams, false, "").Trim();
            string setvarError = Extension.GetParamResolved("save_error_to", actionParams, modParams, false, "").Trim();
            string reportText = Extension.GetParamResolved("report_text", actionParams, modParams, false, "").Trim();
            bool requireBookmarks = Misc.BoolFromString(Extension.GetParamResolved("require_bookmarks", actionParams, modParams, false, "false"));
            bool processMultiActions = Misc.BoolFromString(Extension.GetParamResolved("process_multi_actions", actionParams, modParams, false, "false"));
            string caseSensitive = Extension.GetParamResolved("case_sensitive", actionParams, modParams, false, "");

            // Clearing the result variable first means any early return below leaves it empty
            // instead of holding an earlier value.
            if (!string.IsNullOrEmpty(saveResultToVar)) Extension.SetVariable(saveResultToVar, "");

            int bmLevel = 0;
            // Example: "2" gives bmLevel 2 and "-1" gives -1, which checks all levels; "abc" or
            // the default leaves 0.
            if (Misc.IsNumeric(bm_level)) bmLevel = int.Parse(bm_level);

            // The comparison ignores case, so "Expanded" is accepted; any other value, including
            // the default "false", stops with an error.
            if (!expectedstate.Equals("expanded", StringComparison.InvariantCultureIgnoreCase) &&
                !expectedstate.Equals("collapsed", StringComparison.InvariantCultureIgnoreCase))
            {
                Extension.HandleError(activity, implIndex, setvarSuccess, setvarError, !hideFindings, "Please specify the expected_state", null);
                return;
            }

            // Ignored files and names without a .pdf extension end silently: no finding is raised
            // and no success value is written.
            if (IgnoreThisDocument(activity, implIndex, file, ignorefilelist, showIgnoredFiles) ||
                !file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)) return;

            // Test runs end here, after expected_state has been validated but before any document
            // is opened.
            if (activity.IsTest)
            {
                return;
            }

            List<LinkInfo> listBookmarks;
            bool opendoc = false;
            PDIDocument PDFDocument = null;

            listBookmarks = new List<LinkInfo>();

            // analyse document
            object docOrErr = LoadPDFDocument(file, modParams, ref opendoc, true);
            // The loader's result is told apart by type: null means it could not be opened, the
            // text "file not found" means the file is missing, a PDFEx sends the whole check to
            // the pdfium extension, and anything else is cast to PDIDocument. opendoc comes back
            // by ref and decides whether the document is closed at the end.
            if (docOrErr == null)
            {
                // The error variable is left out of this call and is then set to a fixed text.
                Extension.HandleError(activity, implIndex, setvarSuccess, "", !hideFindings,
                    I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), file, null);
                if (!string.IsNullOrEmpty(setvarError)) Extension.SetVariable(setvarError, "Could not open document");
            }
            else if (docOrErr is string && (docOrErr as string).Equals("file not found"))
            {
                // A missing file only sets the error variable. No finding and no success value are
                // written on this path.
                if (!string.IsNullOrEmpty(setvarError)) Extension.SetVariable(setvarError, "Could not open document");
            }
            else if (docOrErr is PDFEx)
            {
                // The pdfium extension receives the original activity and parameters and runs the
                // whole check itself. None of the report, variable or closing steps below runs for
                // it.
                _pdfiumExtension.pdfium_CheckBookmarkState(activity, modParams);
            }
            else
            {
                PDFDocument = (PDIDocument)docOrErr;

                // _listBookmarks caches entries per file path, so a file seen before is not walked
                // again. The check below reads the cached list, not the local one.
                if (!_listBookmarks.ContainsKey(file))
                {
                    GetBookmarks(file, PDFDocument, LinkType.unknown, false, false, ref listBookmarks, processMultiActions, includeEncrypted, caseSensitive);
                    // The file key must exist before UpdateCachedBookmarkList adds the entries one
                    // at a time.
                    AddFileToCachedBookmarkList(file);
                    foreach (LinkInfo bm in listBookmarks)
                    {
                        UpdateCachedBookmarkList(file, bm);
                    }
                }
                // Success starts as "true" here and is overwritten with "false" by each failed
                // check below, so its final value tells whether any issue was seen.
                if (!string.IsNullOrEmpty(setvarSuccess)) Extension.SetVariable(setvarSuccess, "true");

                // create report xml
                XmlDocument xmldocReport = new XmlDocument();
                // The report has one root element with one bookmark child per distinct ID, holding
                // its level, signed child count and full slash-joined title.
                xmldocReport.AppendChild(XmlHelper.Child(xmldocReport, "root", ""));

                string issueText = "";
                if (PDFDocument != null)
                {
                    if (PDFDocument.HasOutline())
                    {
                        List<int> ids = new List<int>();

                        // Entries that share an ID come from the follow-up actions of one
                        // multi-action bookmark, because ProcessBookmarkAction appends them with
                        // the same id. Only the first entry for each ID is reported and checked.
                        foreach (LinkInfo linfo in _listBookmarks[file])
                        {
                            if (ids.Contains(linfo.ID)) continue;
                            ids.Add(linfo.ID);

                            XmlNode xmlnodeBookmark = xmldocReport.DocumentElement.AppendChild(XmlHelper.Child(xmldocReport, "bookmark", ""));
                            xmlnodeBookmark.Attributes.Append(XmlHelper.Attr(xmldocReport, "level", linfo.BookmarkLevel.ToString()));
                            xmlnodeBookmark.Attributes.Append(XmlHelper.Attr(xmldocReport, "childs", linfo.BookmarkChilds.ToString()));
                            // Name is the path of titles from the top level down, for example
                            // "Chapter 1/Intro" for a child of "Chapter 1".
                            xmlnodeBookmark.Attributes.Append(XmlHelper.Attr(xmldocReport, "Name", linfo.Name));

                            // Top-level bookmarks are recorded at level 1, their children at level
                            // 2, and so on. Math.Abs lets a negative level match its positive
                            // value, and bmLevel -1 selects every entry.
                            if (Math.Abs(linfo.BookmarkLevel) == bmLevel || bmLevel == -1)
                            {
                                // The count follows the PDF outline /Count rule: it is negative
                                // for a closed item with descendants and positive for an open one,
                                // and it is 0 for a leaf or when /Count is missing. A zero count
                                // never raises an issue in either mode. Example: expected
                                // "expanded", bmLevel 2, and an entry at level 2 with count -3
                                // gives "not expanded".
                                if (linfo.BookmarkChilds < 0 && expectedstate.Equals("expanded", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (!string.IsNullOrEmpty(setvarSuccess)) Extension.SetVariable(setvarSuccess, "false");
                                    // Each offending bookmark overwrites issueText, so a document
                                    // yields at most one finding, while the loop still adds every
                                    // distinct bookmark to the report.
                                    issueText = "not expanded";
                                }
                                else if (linfo.BookmarkChilds > 0 && expectedstate.Equals("collapsed", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (!string.IsNullOrEmpty(setvarSuccess)) Extension.SetVariable(setvarSuccess, "false");
                                    issueText = "not collapsed";
                                }
                            }
                        }
                    }
                    else
                    {
                        // A document without an outline counts as an issue only when
                        // require_bookmarks is true; otherwise the check passes with an empty
                        // report.
                        if (requireBookmarks)
                        {
                            if (!string.IsNullOrEmpty(setvarSuccess)) Extension.SetVariable(setvarSuccess, "false");
                            issueText = "no bookmarks";
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(setvarSuccess)) Extension.SetVariable(setvarSuccess, "false");
                    issueText = "error loading file";
                }

                // hide_findings suppresses only the findings. The success variable and the XML
                // report are still written.
                if (!hideFindings && !string.IsNullOrEmpty(issueText))
                {
                    if (issueText.Equals("error loading file"))
                    {
                        Extension.FindingPDF(activity, implIndex, file, null, false, new[] { "Could not load file" });
                    }
                    else if (issueText.Equals("no bookmarks"))
                    {
                        Extension.FindingPDF(activity, implIndex, file, null, false, new[] { "No bookmarks" });
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(reportText))
                        {
                            // The text quotes the raw bookmark_level string, for example "Level 2
                            // not collapsed". For -1 it is replaced by wording that names no
                            // level.
                            string txt = "Level " + bm_level + " " + (issueText.Equals("not expanded") ? "not expanded" : "not collapsed");
                            if (bmLevel == -1)
                            {
                                txt = "Bookmarks are " + (issueText.Equals("not expanded") ? "not expanded" : "not collapsed");
                            }
                            Extension.FindingPDF(activity, implIndex, file, "Incorrect bookmarks expansion state", false, new[] { txt });
                        }
                        else
                        {
                            // A custom report_text replaces both the generated text and the title.
                            Extension.FindingPDF(activity, implIndex, file, null, false, new[] { reportText });
                        }
                    }
                }

                if (!string.IsNullOrEmpty(saveResultToVar))
                {
                    // The result variable receives the name of a second variable, and that second
                    // variable holds the XML. Example: "res" sets res to "res_" and res_ to the
                    // report.
                    Extension.SetVariable(saveResultToVar, saveResultToVar + "_");
                    Extension.SetVariable(saveResultToVar + "_", xmldocReport.OuterXml);
                }
                if (!string.IsNullOrEmpty(saveResultToFile))
                {
                    try
                    {
                        // A failed save is reported through HandleError with the exception. The
                        // success value and the findings already written stay as they are.
                        xmldocReport.Save(saveResultToFile);
                    }
                    catch (Exception ex)
                    {
                        Extension.HandleError(activity, implIndex, setvarSuccess, setvarError, !hideFindings,
                            "Could not save file " + saveResultToFile, ex);
                    }
                }

                try
                {
                    // Only a document that the loader reports as opened by this call is closed,
                    // and errors from Close are ignored.
                    if (opendoc) PDFDocument.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Starts the outline walk. It reads /Catalog/Outlines and passes the root to GetBookmarks2
        /// at level 0, with an empty title prefix and an id counter starting at 0, so the first
        /// bookmark gets ID 1. Encrypted documents are logged and skipped unless includeEncrypted
        /// is set, and a document without an outline leaves the list unchanged.
        /// </summary>
        private void GetBookmarks(string strFile, PDIDocument inputPDF, LinkType typesToLookFor, bool totalsOnly, bool deepTreeScan, ref List<LinkInfo> listBookmarks, bool processMultiAction, bool includeEncrypted, string caseSensitive)
        {
            if (inputPDF.Encrypted)
            {
                Logger.Info(handler => handler("GetBookmarks(): Document is encrypted:{0}", new Object[] { strFile }));
                if (!includeEncrypted) return;
            }
            PDObject tree = inputPDF.Navigator.GetObject("/Catalog/Outlines");
            if (!tree.IsNull())
            {
                if (!tree.IsNull())
                {
                    String LevelPrefix = "";
                    int id = 0;
                    GetBookmarks2(strFile, inputPDF, tree, typesToLookFor, totalsOnly, deepTreeScan, LevelPrefix, ref listBookmarks, 0, processMultiAction, ref id, caseSensitive);
                }
            }
        }


        /// <summary>
        /// Walks the outline recursively, depth first. The level-0 root adds no entry. Each titled
        /// dictionary below it adds its entries through ProcessBookmark before its children are
        /// visited, so a parent always comes before its descendants in the list. id is shared by
        /// ref across the whole recursion, so numbering runs on through the tree. fullTitle is
        /// passed by value, so each branch extends its own copy.
        /// </summary>
        private void GetBookmarks2(string strFile, PDIDocument inputPDF, PDObject item, LinkType typesToLookFor, bool totalsOnly, bool deepTreeScan,
           string fullTitle, ref List<LinkInfo> listBookmarks, int bookmarkLevel, bool processMultiAction, ref int id, string caseSensitive)
        {
            if (!item.IsDict()) return;

            PDObject Title = item.GetDict().Lookup("Title");

            // Level 0 is the Outlines dictionary itself; its children are traversed, but it is
            // never recorded.
            if (bookmarkLevel != 0)
            {
                // An item whose Title is not a string is neither counted nor numbered, yet its
                // children are still walked with the prefix unchanged.
                if (Title.IsString())
                {
                    string s = "";
                    try
                    {
                        s = Title.GetUnicodeString();
                    }
                    catch
                    {
                    }
                    // An unreadable title becomes empty, so a child of "Chapter 1" with no
                    // readable title gets the path "Chapter 1/".
                    if (s == null) s = "";
                    fullTitle = fullTitle + (string.IsNullOrEmpty(fullTitle) ? "" : "/") + s;

                    // The totals counter is updated even when totalsOnly skips the detailed
                    // processing.
                    UpdateLinkTotals(strFile, 1, 0);
                    id++;
                    if (!totalsOnly)
                    {
                        try
                        {
                            // A missing or non-integer /Count is passed as 0, which
                            // CheckBookmarkState never treats as expanded or collapsed.
                            PDObject temp4 = item.GetDict().Lookup("Count");
                            ProcessBookmark(strFile, inputPDF, item, fullTitle, typesToLookFor, deepTreeScan, ref listBookmarks, bookmarkLevel, (temp4.IsInt() ? temp4.GetInt() : 0), id, processMultiAction, caseSensitive);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Error processing boookmark in " + strFile, ex);
                            // On failure the bookmark is processed again with level 0 and count 0,
                            // so it can still appear in the list. It then never matches a level check
                            // in CheckBookmarkState, except when checking all levels, where a
                            // count of 0 still raises no issue.
                            try
                            {
                                ProcessBookmark(strFile, inputPDF, item, fullTitle, typesToLookFor, deepTreeScan, ref listBookmarks, 0, 0, id, processMultiAction, caseSensitive);
                            }
                            catch (Exception ex2)
                            {
                                // If the second attempt also fails, it is only logged and this
                                // bookmark gets no entry; its children are still walked below.
                                Logger.Error("Error processing boookmark in " + strFile, ex2);
                            }
                        }
                    }
                }
            }

            //traverse the tree of outlines items
            PDObject First = item.GetDict().LookupNF("First");
            // LookupNF keeps indirect references unresolved, so their object and generation
            // numbers are available to the loop's end and repeat checks.
            PDObject Last = item.GetDict().LookupNF("Last");
            // Children are one level deeper; the increment happens after this item's own entry has
            // been recorded at its level.
            bookmarkLevel++;
            // An item needs both First and Last to have children walked; with only one of them it
            // is treated as a leaf.
            if (!First.IsNull() && !Last.IsNull())
            {
                PDObject objOutlines = First;
                // Follows the sibling chain through /Next. The walk ends when a link is not an
                // indirect reference, when its target is not a dictionary, when Last is reached,
                // or when Next points to an object already recorded.
                while (objOutlines.IsRef())
                {
                    PDObject outlinesItem = inputPDF.Navigator.GetObject(objOutlines.GetRef().Num, objOutlines.GetRef().Gen);
                    if (!outlinesItem.IsDict())
                    {
                        break;
                    }

                    // The recursive call appends this sibling's entries and all of its
                    // descendants' entries before it returns.
                    GetBookmarks2(strFile, inputPDF, outlinesItem, typesToLookFor, totalsOnly, deepTreeScan, fullTitle, ref listBookmarks, bookmarkLevel, processMultiAction, ref id, caseSensitive);

                    try
                    {
                        // Stamps the most recently appended entry with this sibling's object
                        // number; the repeat check below reads these numbers. The try absorbs an
                        // empty list, which is the case when totalsOnly adds no entries.
                        listBookmarks.Last().ObjectNumber = objOutlines.GetRef().Num;
                    }
                    catch
                    {
                    }

                    // Last is matched by both object and generation number, so the walk stops
                    // after the final child.
                    if (objOutlines.GetRef().Num == Last.GetRef().Num && objOutlines.GetRef().Gen == Last.GetRef().Gen)
                    {
                        break;
                    }

                    objOutlines = outlinesItem.GetDict().LookupNF("Next");
                    // A Next reference whose object number is already stamped in the list ends the
                    // walk, so a chain that loops back to an earlier item stops instead of
                    // repeating.
                    if (objOutlines != null && objOutlines.IsRef())
                    {
                        bool found = false;
                        foreach (LinkInfo inf in listBookmarks)
                        {
                            if (inf.ObjectNumber.Equals(objOutlines.GetRef().Num))
                            {
                                found = true;
                                break;
                            }
                        }
                        if (found)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up /ActionEx and /A through the navigator, relative to the outline item.
        /// ProcessBookmarkAction reads the parsed fields from ActionEx and runs its text tests on
        /// the raw /A object.
        /// </summary>
        private void ProcessBookmark(string file, PDIDocument inputPDF, PDObject link, String strTitle, LinkType typesToLookFor, bool deepTreeScan,
                                     ref List<LinkInfo> listBookmarks, int bookmarkLevel, int count, int id, bool processMultiAction, string caseSensitive)
        {
            PDObject objActionEx = inputPDF.Navigator.GetObject("/ActionEx", link);
            PDObject objActionRaw = inputPDF.Navigator.GetObject("/A", link);

            ProcessBookmarkAction(file, inputPDF, objActionEx, objActionRaw, strTitle, typesToLookFor, deepTreeScan, ref listBookmarks, bookmarkLevel, count, id, processMultiAction, caseSensitive);
        }

        /// <summary>
        /// Builds one LinkInfo for an action, marks its kind with LinkType flags and appends it to
        /// the list. Every path appends exactly one entry for the current action, including the
        /// early return for an invalid file name. With multi-action processing on, it then recurses
        /// for each /Next action, passing the same title, level, count and id, so several entries
        /// can share one ID.
        /// </summary>
        private void ProcessBookmarkAction(string file, PDIDocument inputPDF, PDObject objActionEx, PDObject objActionRaw, String strTitle, LinkType typesToLookFor, bool deepTreeScan,
                                           ref List<LinkInfo> listBookmarks, int bookmarkLevel, int count, int id, bool processMultiAction, string caseSensitive)
        {
            PDObject objDestfile = inputPDF.Navigator.GetObject("/Destfile", objActionEx); // string
            PDObject objActionkind = inputPDF.Navigator.GetObject("/Actionkind", objActionEx); // string
            PDObject objURI = inputPDF.Navigator.GetObject("/URI", objActionEx);
            PDObject objDestination = inputPDF.Navigator.GetObject("/Destination", objActionEx);
            PDObject objDestName = inputPDF.Navigator.GetObject("/Destname", objActionEx); // string
            PDObject objDestpage = inputPDF.Navigator.GetObject("/Destpage", objActionEx); // integer (starts counting with 0)
            PDObject objDestfileRaw = inputPDF.Navigator.GetObject("/DestfileRaw", objActionEx);

            // Initialize variables
            String targetFile = "";

            bool linkToInternalPage = objDestination.IsArray(5); //indicates GoTo and internal position: 0 - PageObject, 1 - Type of Magnification, 2-5 Positioning
            if (linkToInternalPage)
            {
                PDObject objTemp = objDestination.GetArray().Get(4); //zoom factor
                // A zoom that is null or not positive means the destination keeps the viewer's
                // zoom, and such a destination counts as an internal page link.
                linkToInternalPage = objTemp.IsNull() || (objTemp.IsNum() && objTemp.GetNum() <= 0);
            }
            // Remote go-to actions with a named destination, and any Launch action, also count, so
            // they never receive noinheritzoom.
            linkToInternalPage |= (objDestName.IsName() || objDestName.IsString()) && objActionkind.GetName().Equals("GoToR");
            if (!objActionkind.IsNull()) linkToInternalPage |= objActionkind.GetName().Equals("Launch");

            // The entry starts as notset and gains flags by OR. Level and count are copied here so
            // CheckBookmarkState can compare them later.
            LinkInfo link = new LinkInfo(0, "", LinkType.notset, 0, "", "", false, "", "", "", "");
            link.BookmarkLevel = bookmarkLevel;
            link.BookmarkChilds = count;

            // noinheritzoom is set now and removed again on each branch where the action is not a
            // page destination.
            if (!linkToInternalPage) link.LinkType |= LinkType.noinheritzoom;

            try
            {
                // A missing or unreadable DestfileRaw leaves DestRaw as the constructor set it; it
                // is filled later from TargetFile or Target.
                link.DestRaw = objDestfileRaw.GetUnicodeString();
            }
            catch
            {
            }

            if (!objActionkind.IsNull())
            {
                //check if this is a multi-action
                try
                {
                    // A multi-action needs "/Next" in the raw text and no empty array once spaces
                    // are removed. For example, "/Next [ ]" becomes "/Next[]" and is not flagged.
                    string strA = objActionRaw.ToString();
                    if (strA.Contains("/Next"))
                    {
                        string strA2 = strA.Replace(" ", "");
                        if (!strA2.Contains("/Next[]"))
                        {
                            link.LinkType |= LinkType.multiaction;
                        }
                    }
                    // A new window is detected only by the exact text "/NewWindow true".
                    if (strA.Contains("/NewWindow true"))
                    {
                        link.LinkType |= LinkType.newwindow;
                    }
                }
                catch
                {
                }

                //extract action type
                try
                {
                    link.Action = objActionkind.GetName();
                }
                catch
                {
                }

                // An action kind with an ActionEx of none is marked inactive, and its target is
                // not classified.
                if (objActionEx.IsNone())
                {
                    link.LinkType |= LinkType.inactive; //inactive Action
                }
                else
                {
                    // A relative Destfile is resolved against the folder of the scanned document.
                    // For example, "sub\b.pdf" inside "C:\docs\a.pdf" is passed to BuildFullPath
                    // together with "C:\docs".
                    if (objDestfile.IsString())
                    {
                        link.Target = objDestfile.GetUnicodeString();
                        if (link.Target == null) link.Target = "";
                        link.TargetFile = link.Target;
                        try
                        {
                            if (Path.IsPathRooted(link.Target))
                            {
                                link.LinkType |= LinkType.rooted;
                                targetFile = link.Target;
                            }
                            else
                            {
                                targetFile = Extension.BuildFullPath(new FileInfo(file).DirectoryName, link.Target, false);
                            }
                        }
                        catch
                        {
                            // A target that Path cannot parse drops rooted and noinheritzoom and
                            // becomes unknown. The entry is appended and the method returns before
                            // the name, ID and full target path are set and before any
                            // multi-action processing. Testing a flag before subtracting it keeps
                            // the subtraction from changing other bits.
                            if ((link.LinkType & LinkType.rooted) == LinkType.rooted) link.LinkType -= LinkType.rooted;
                            link.LinkType |= LinkType.unknown;

                            if ((link.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom) link.LinkType -= LinkType.noinheritzoom;
                            listBookmarks.Add(link);
                            return; //not valid filename
                        }
                    }

                    //determine internal/external link: is absolute or relative path, refers to app/seq folder+subfolder (both correct/incorrect case),  if it is a weblink
                    switch (objActionkind.GetName())
                    {
                        // Internal jumps get idoc. Destpage counts from 0, and an unreadable value
                        // leaves DestPage as the constructor set it.
                        case "GoTo":
                            link.LinkType |= LinkType.idoc;
                            try
                            {
                                link.DestPage = objDestpage.GetInt();
                            }
                            catch
                            {
                            }
                            break;
                        case "Launch":
                        case "GoToR":
                            try
                            {
                                link.DestPage = objDestpage.GetInt();
                            }
                            catch
                            {
                            }

                            // A missing target is broken unless it looks like a web or mail
                            // address. An existing file can still be marked broken by the
                            // case-sensitive path comparison when case_sensitive is given, and
                            // marked corrupt when IsCorruptedPDF reports it.
                            if (!Extension.FileExists(targetFile))
                            {
                                if (!IsWebLinkOrEMail(targetFile))
                                    link.LinkType |= LinkType.broken;
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(caseSensitive) && !IO.ComparePathCaseSensitive(targetFile, caseSensitive))
                                {
                                    link.LinkType |= LinkType.broken;
                                }
                                if (IsCorruptedPDF(targetFile, true))
                                    link.LinkType |= LinkType.corrupt;
                            }

                            // The location is classified in order: sequence folder, application
                            // folder, the application folder's parent, and then web address or
                            // other. The first match wins, and "???" is used when a path variable
                            // is not set.
                            if (Extension.IsFileInContextFolder(targetFile, Extension.GetVariable<string>("r_sequence_path_backslash", "???"), false))
                            {
                                link.LinkType |= LinkType.iseq;
                            }
                            else if (Extension.IsFileInContextFolder(targetFile, Extension.GetVariable<string>("r_app_path", "???"), false))
                            {
                                link.LinkType |= LinkType.iapp;
                            }
                            else
                            {
                                string appDir = Extension.GetVariable<string>("r_app_path", "???");
                                try
                                {
                                    // Example: "C:\work\app\" is trimmed to "C:\work\app", and its
                                    // parent "C:\work" becomes appDir. A failure leaves appDir as
                                    // read.
                                    if (appDir.EndsWith("\\")) appDir = appDir.Substring(0, appDir.Length - 1); //trim trailing backslash
                                    appDir = Directory.GetParent(appDir).ToString(); //go up one dir
                                }
                                catch
                                {
                                }
                                if (Extension.IsFileInContextFolder(targetFile, appDir, false))
                                {
                                    link.LinkType |= LinkType.xapp;
                                }
                                else
                                {
                                    if (IsWebLinkOrEMail(targetFile))
                                    {
                                        link.LinkType |= LinkType.extwww;
                                    }
                                    else if (targetFile != null)
                                    {
                                        link.LinkType |= LinkType.extother;
                                    }
                                }
                            }
                            break;
                        case "URI":
                        case "Movie":
                            // The target comes from /URI. A value that parses as a rooted local
                            // path also gets rooted, and every URI or Movie action is marked
                            // extwww without noinheritzoom.
                            link.Target = objURI.GetUnicodeString();
                            try
                            {
                                if (link.Target != null)
                                {
                                    try
                                    {
                                        if (Path.IsPathRooted(link.Target))
                                            link.LinkType |= LinkType.rooted;
                                    }
                                    catch
                                    {
                                    }
                                }

                                link.LinkType |= LinkType.extwww;

                                if ((link.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom) link.LinkType -= LinkType.noinheritzoom;
                            }
                            catch
                            {
                                link.LinkType |= LinkType.unknown;
                                if ((link.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom) link.LinkType -= LinkType.noinheritzoom;
                            }
                            break;
                        case "JavaScript":
                            // The whole raw /A text is kept as the code, and the link is treated
                            // as unknown.
                            string strA2 = objActionRaw.ToString();
                            link.Action = "JavaScript";
                            link.JSCode = strA2;
                            link.LinkType |= LinkType.unknown;
                            if ((link.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom) link.LinkType -= LinkType.noinheritzoom;
                            break;
                        case "Sound":
                        case "GoTo3DView":
                            // Sound and 3D-view actions keep the raw text as both Action and
                            // JSCode and are marked as media.
                            link.Action = objActionRaw.ToString();
                            link.JSCode = objActionRaw.ToString();
                            link.LinkType |= LinkType.media;
                            if ((link.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom) link.LinkType -= LinkType.noinheritzoom;
                            break;
                        default:
                            // Any other action kind is unknown, and its raw text is kept when
                            // present.
                            if (objActionRaw != null && !objActionRaw.IsNull()) link.Action = objActionRaw.ToString();
                            link.LinkType |= LinkType.unknown;
                            if ((link.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom) link.LinkType -= LinkType.noinheritzoom;
                            break;
                    }
                }
            }
            else
            {
                // Without an action kind, the raw /A text is searched instead. bva records whether
                // any action was recognized; empty text, the text "null" or an exception from
                // ToString leaves it false, and the link becomes inactive.
                bool bva = false;
                try
                {
                    string strA = objActionRaw.ToString();
                    if (strA.Contains("JavaScript"))
                    {
                        link.Action = "JavaScript";
                        bva = true;
                        link.JSCode = strA;
                        link.LinkType |= LinkType.unknown;
                        if ((link.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom) link.LinkType -= LinkType.noinheritzoom;
                    }
                    else if (strA.Contains("Sound"))
                    {
                        bva = true;
                        link.Action = strA;
                        link.LinkType |= LinkType.media;
                        if ((link.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom) link.LinkType -= LinkType.noinheritzoom;
                    }
                    else if (strA.Contains("GoTo3DView"))
                    {
                        bva = true;
                        link.Action = strA;
                        link.LinkType |= LinkType.media;
                        if ((link.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom) link.LinkType -= LinkType.noinheritzoom;
                    }
                    else if (!string.IsNullOrEmpty(strA) && !strA.Equals("null"))
                    {
                        bva = true;
                        link.Action = strA;
                        link.LinkType |= LinkType.unknown;
                        if ((link.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom) link.LinkType -= LinkType.noinheritzoom;
                    }
                }
                catch
                {
                }
                if (!bva)
                {
                    link.LinkType |= LinkType.inactive;
                    if ((link.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom) link.LinkType -= LinkType.noinheritzoom;
                }
            }

            if (!objActionkind.IsNull())
            {
                // For a GoTo command the target is replaced by "(internal)" when Destpage is an
                // integer; otherwise it is "(broken)" and the broken flag is added.
                if (objActionkind.GetCmd().Equals("GoTo"))
                {
                    objDestination = inputPDF.Navigator.GetObject("/Destpage", objActionEx);
                    if (objDestination.IsInt())
                    {
                        link.Target = "(internal)";
                    }
                    else
                    {
                        link.Target = "(broken)";
                        link.LinkType |= LinkType.broken;
                    }
                }
            }

            // Remarks for the next sections:
            // Destpage not always set for GoToR and Launch (erroneous actions)

            //////////////////////////////////////////////
            //Handle Named Destinations for External PDFs
            //////////////////////////////////////////////
            link.Name = strTitle;

            try
            {
                // DestRaw is filled in order from DestfileRaw, then TargetFile, then Target. A
                // GoTo without a file therefore ends with "(internal)" or "(broken)".
                if (link.DestRaw == null || link.DestRaw == "") link.DestRaw = link.TargetFile;
            }
            catch
            {
            }
            try
            {
                if (link.DestRaw == null || link.DestRaw == "") link.DestRaw = link.Target;
            }
            catch
            {
            }

            // A link is internal when it has no action kind or when the kind is GoTo; remote,
            // launch and URI actions are external. A null objActionkind short-circuits before
            // GetName is called.
            if ((objActionkind == null || objActionkind.GetName() == null) || objActionkind.GetName().Equals("GoTo")) link.IsInternalLink = true;
            // Only name or string destinations set DestName; TestLinkDestination prefers it over
            // the page number.
            if (objDestName != null && (objDestName.IsName() || objDestName.IsString())) link.DestName = objDestName.ToString();
            link.FullTargetPath = targetFile;
            link.ID = id;
            // The entry is appended before the /Next actions are handled, so a bookmark's own
            // entry precedes its follow-up actions.
            listBookmarks.Add(link);


            //handle multi-action
            PDObject objAnext = inputPDF.Navigator.GetObject("/Next", objActionEx);
            // The single & evaluates both operands, and the follow-up actions run only when the
            // flag is set. Each /Next element is paired with the raw /Next element at the same
            // index, or with the whole raw value when that is not an array. Nested calls pass
            // true, so chains below the first level are followed too.
            if (!objAnext.IsNull() & processMultiAction)
            {
                objActionRaw = inputPDF.Navigator.GetObject("/Next", objActionRaw);
                for (int i = 0; i < objAnext.GetArray().Length; i++)
                {
                    ProcessBookmarkAction(file, inputPDF, objAnext.GetArray()[i], objActionRaw.IsArray() ? objActionRaw.GetArray()[i] : objActionRaw, strTitle, typesToLookFor, deepTreeScan, ref listBookmarks, bookmarkLevel, count, id, true, caseSensitive);
                }
            }

        }

        /// <summary>
        /// Tests an address against the r_weblink_pattern variable or the built-in default, which
        /// accepts http, https and file prefixes and mail-style addresses. The regex is built on
        /// each call under ThisLock. An invalid pattern or a null address throws inside the try, so
        /// the method returns false.
        /// </summary>
        private bool IsWebLinkOrEMail(string address)
        {
            lock (ThisLock)
            {
                try
                {
                    Regex r = new Regex(Extension.GetVariable<string>("r_weblink_pattern", "^(?i)https://|^(?i)http://|[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\\.(?:[a-zA-Z]{2}|(?i)com|org|net|edu|gov|mil|biz|info|mobi|name|aero|asia|jobs|museum)$|^(?i)file://"));
                    Match m = r.Match(address);
                    if (m.Success)
                    {
                        return true;
                    }
                    return false;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns false only when the target document cannot be obtained, or when its named
        /// destination or page cannot be found. Links it does not examine return true: already
        /// broken links, links without idoc, iapp or iseq, non-PDF targets and missing files.
        /// </summary>
        private bool TestLinkDestination(string docFullName, LinkInfo inf, PDIDocument inputPDF, bool deepTreeScan)
        {
            // filter out non-pdf, or bad links
            if ((inf.LinkType & LinkType.broken) == LinkType.broken) return true; //is already broken
            if ((inf.LinkType & LinkType.iapp) != LinkType.iapp && (inf.LinkType & LinkType.iseq) != LinkType.iseq && (inf.LinkType & LinkType.idoc) != LinkType.idoc) return true;
            if (!string.IsNullOrEmpty(inf.FullTargetPath) && !inf.FullTargetPath.EndsWith(".pdf", StringComparison.InvariantCultureIgnoreCase)) return true; //external links to any non pdf type documents return true anyway
            if (!string.IsNullOrEmpty(inf.FullTargetPath) || !inf.IsInternalLink)
            {
                // The file must exist when a target path is set or the link is external; an
                // internal link with no path skips this test.
                if (!Extension.FileExists(inf.FullTargetPath))
                {
                    return true;
                }
            }

            PDIDocument appDoc = null;


            try
            {
                if (inf.IsInternalLink)
                {
                    // Internal links are checked against the document being scanned, so no other
                    // file is opened.
                    appDoc = inputPDF;
                }
                else
                {
                    try
                    {
                        // With r_pdf_use_pdfium_fallback off, or when pdfium has no cached copy,
                        // the PDI cache is tried first. A PDI miss switches to pdfium when the
                        // fallback is on and returns false when it is off. A cached pdfium copy
                        // with the fallback on goes straight to pdfium. Each switch removes the
                        // target from the corrupted list first, and the dest text is used only for
                        // the log.
                        if (_pdfiumExtension.pdfium_GetDocumenFromCache(inf.FullTargetPath, false) == null || !Extension.GetVariable<bool>("r_pdf_use_pdfium_fallback", false))
                        {
                            appDoc = GetPDIDocumenFromCache(inf.FullTargetPath);
                            if (appDoc == null && Extension.GetVariable<bool>("r_pdf_use_pdfium_fallback", false))
                            {
                                PDFEx newPDFEx = new PDFEx();
                                newPDFEx.File = "---";
                                string dest = inf.FullTargetPath + "/" + inf.DestName + "/" + inf.DestPage;
                                Logger.Info(handler => handler("Now switching to pdfiumExtension.TestLinkDestination for destination '{0}' in {1}", new Object[] { dest, docFullName }));
                                RemoveFromListOfCorruptedPDFs(inf.FullTargetPath);
                                return _pdfiumExtension.pdfium_TestLinkDestination(docFullName, inf, newPDFEx, true);
                            }
                            else if (appDoc == null)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            if (Extension.GetVariable<bool>("r_pdf_use_pdfium_fallback", false))
                            {
                                RemoveFromListOfCorruptedPDFs(inf.FullTargetPath);
                                PDFEx newPDFEx = new PDFEx();
                                newPDFEx.File = "---";
                                string dest = inf.FullTargetPath + "/" + inf.DestName + "/" + inf.DestPage;
                                Logger.Info(handler => handler("Switching to pdfiumExtension.TestLinkDestination for destination '{0}' in {1}", new Object[] { dest, docFullName }));
                                return _pdfiumExtension.pdfium_TestLinkDestination(docFullName, inf, newPDFEx, true);
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                    catch
                    {
                        return false;
                    }

                }

                //check page
                if (!string.IsNullOrEmpty(inf.DestName))
                {
                    // check for destname
                    if (appDoc.GetPageFromNamedDestination(inf.DestName) == -1) throw new ArgumentOutOfRangeException();
                }
                else
                {
                    // or page number
                    if (deepTreeScan) appDoc.GetPage(inf.DestPage); //this throws an exception if the page doesn't exist
                    else if (appDoc.PageCount < inf.DestPage + 1) return false;
                }

                // Reached only when the named destination resolved or the page exists. DestPage
                // counts from 0, so with PageCount 3 a DestPage of 3 fails (3 < 4) and a DestPage
                // of 2 passes.
                return true;
            }
            catch
            {
                // A named destination that resolves to -1 throws on purpose, and GetPage throws
                // for a missing page in a deep scan. Both end here as false.
                return false;
            }

        }
    }
}
