/*
 * Checks whether a PDF's bookmark outline is expanded or collapsed at a chosen nesting level.
 * Along the way it gathers a LinkInfo for each bookmark that describes its action or destination.
 * The workflow action reads its parameters, then opens the document or reuses one passed in
 * modParams. It fills the per-file _listBookmarks cache once through pdfium_ProcessBookmarks, then
 * reads the cache back to build an XML report and raise findings. pdfium_ProcessBookmarks walks
 * the outline tree depth first and hands each bookmark to pdfium_ProcessBookmarkActions, which
 * classifies its destination or action; for actions it calls GetDestinationFile and
 * pdfium_ProcessActionType to resolve targets and set LinkType flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Xml;
using ZALVAVIA.Automator.Globals;
using Zalvavia.YAPP;
using Patagames.Pdf;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using Patagames.Pdf.Enums;


namespace ZALVAVIA.Automator {
    #region Bookmarks

    public partial class WorkflowExtension_PDFIUM {
        /// <summary>
        /// The outcome reaches the caller through variables and findings, not a return value.
        /// save_success_to starts at "true" and drops to "false" on any mismatch,
        /// save_result_to_var receives the XML report and save_result_to_file writes it to disk.
        /// Returning early for ignored, non-.pdf or test activities leaves these untouched, except
        /// for the result variable, which is cleared first.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id  = "{030680B7-E55D-4B9F-8E71-39031C7B2177}"
            , Category    = "PDFIUM"
            , Subject     = "Bookmarks"
            , Check       = "Bookmarks collapsed/expanded"
            , Parameters  = "pdf,ignore_file_list,expected_state,bookmark_level,show_ignored,hide_findings,save_result_to_var,save_result_to_file,report_text,save_success_to,save_error_to,require_bookmarks"
            , LicKey      = "PDF"
        )]
        public void pdfium_CheckBookmarkState(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams) {
            int actionIndex                                  = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParameters = activity.Implementations[actionIndex].ActionParameters;
            string pdf                                       = Extension.GetParamResolved(P_PDF, actionParameters, modParams, false);
            string ignorelist                                = Extension.GetParam(P_IGNORE_FILE_LIST, actionParameters, modParams);
            // The "false" default is not numeric, so limitForBookmarkLevel stays 0 below; recorded
            // levels start at 1, so then no bookmark matches the level test.
            string bookmarkLevel                             = Extension.GetParam("bookmark_level", actionParameters, modParams, "false");
            string expectedState                             = Extension.GetParam("expected_state", actionParameters, modParams, "false");

            bool showIgnored                              = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParameters, modParams, "false"));
            bool hideFindings                             = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", actionParameters, modParams, false, "false"));
            string saveResultToVar                        = Extension.GetParamResolved("save_result_to_var"     , actionParameters, modParams, false, "").Trim();
            string saveResultToFile                       = Extension.GetParamResolved("save_result_to_file"    , actionParameters, modParams, false, "").Trim();
            string successValue                           = Extension.GetParamResolved("save_success_to"        , actionParameters, modParams, false, "").Trim();
            string errorValue                             = Extension.GetParamResolved("save_error_to"          , actionParameters, modParams, false, "").Trim();
            string reportAs                               = Extension.GetParamResolved("report_text"            , actionParameters, modParams, false, "").Trim();
            bool requireBookmarks                         = Misc.BoolFromString(Extension.GetParamResolved("require_bookmarks", actionParameters, modParams, false, "false"));


            // Cleared before any early return, so a report from an earlier run does not stay in
            // the variable.
            if (!String.IsNullOrEmpty(saveResultToVar))       Extension.SetVariable(saveResultToVar, "");

            int limitForBookmarkLevel                         = 0;
            // -1 selects every level in the test below; any other number is compared with the
            // absolute bookmark level, so 2 checks only the direct children of top-level entries.
            if (Misc.IsNumeric(bookmarkLevel))                limitForBookmarkLevel = Int32.Parse(bookmarkLevel);

            // The comparison ignores case, so "Expanded" is accepted; any other value reports an
            // error and skips the whole check.
            if (!expectedState.Equals("expanded", StringComparison.InvariantCultureIgnoreCase) &&
                !expectedState.Equals("collapsed", StringComparison.InvariantCultureIgnoreCase)) {
                Extension.HandleError(activity, actionIndex, successValue, errorValue, !hideFindings, "Please specify the expected_state");
            }
            else {
                // Ignored documents and paths not ending in .pdf (in any case) end the action
                // here, before the document is opened.
                if (pdfium_IgnoreThisDocument(activity, actionIndex, true, pdf, ignorelist, showIgnored)       ||
                    !pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)) {
                    return;
                }

                if (activity.IsTest) return; // Can't see links during test

                List<LinkInfo> links                          = new List<LinkInfo>();
                bool closePDFEx                               = false;
                PDFEx pex                                     = null;

                // Does PDF exist?
                if (modParams  == null || !modParams.ContainsKey(P_PDFEX)) {
                    // Opened here because the caller supplied no PDFEx, so closePDFEx makes the
                    // end of the method close it; a PDFEx taken from modParams is left open for
                    // its owner.
                    pex                                       = pdfium_TryLoadPDF(pdf, modParams, true);
                    closePDFEx                                = true;
                }
                else {
                    pex                                       = (PDFEx)modParams[P_PDFEX].Value;
                }

                // With no loaded document the error is reported, the error variable is set and no
                // report is built.
                if (pex.PdfiumDoc == null) { // PDFs not available, just look for errors
                    Extension.HandleError(activity, actionIndex, successValue, errorValue, !hideFindings, "Document could not be opened: " + pdf);
                    if (!String.IsNullOrEmpty(errorValue))    Extension.SetVariable(errorValue, "Could not open document");
                }
                else {
                    // _listBookmarks caches the bookmark LinkInfos by file path, so the outline is
                    // walked only on the first check of a file; later calls reuse the stored
                    // entries, even with another expected_state or level.
                    if (!_listBookmarks.ContainsKey(pdf)) {
                        int linkID                            = 0;
                        // totalsOnly false records every bookmark, and processMultiAction false
                        // keeps only the first action of each. Level 0 and an empty fullTitle make
                        // top-level entries level 1, named by their bare title.
                        pdfium_ProcessBookmarks(pdf, pex, false, ref links, 0, ref linkID, false, "", "");

                        AddFileToCachedBookmarkList(pdf);
                        foreach (LinkInfo link in links) {
                            UpdateCachedBookmarkList(pdf, link);
                        }
                    }

                    // Nothing to report
                    if (!String.IsNullOrEmpty(successValue))      Extension.SetVariable(successValue, "true");

                    // Build bookmark report result
                    var xmlDoc                                = new XmlDocument();
                    // Each distinct bookmark becomes a bookmark child of root with level, childs
                    // and Name attributes, whether or not its level is checked.
                    xmlDoc.AppendChild(XmlHelper.Child(xmlDoc, "root"));

                    string error                              = "";
                    if (pex.PdfiumDoc != null) {
                        // Bookmarks is the document's top-level collection; an outline with no
                        // entries goes to the require_bookmarks branch.
                        if (pex.PdfiumDoc.Bookmarks != null && pex.PdfiumDoc.Bookmarks.Count > 0) {
                            List<int> ids                         = new List<int>();
                            // Reads the cache rather than links, because links stays empty when an
                            // earlier call already filled the cache.
                            foreach (LinkInfo link in _listBookmarks[pdf]) {
                                if (ids.Contains(link.ID)) continue; // Don't add duplicates because of multiactions bookmarks

                                ids.Add(link.ID);
                                XmlNode node                           = xmlDoc.DocumentElement.AppendChild(XmlHelper.Child(xmlDoc, "bookmark"));
                                node.Attributes.Append(XmlHelper.Attr(xmlDoc, "level", link.BookmarkLevel.ToString()));
                                node.Attributes.Append(XmlHelper.Attr(xmlDoc, "childs", link.BookmarkChilds.ToString()));
                                node.Attributes.Append(XmlHelper.Attr(xmlDoc, "Name", link.Name));

                                // childs holds the bookmark's Count: negative means the entry
                                // shows closed, positive means open, 0 means no children. For
                                // example, level 2 with Count -3 and expected_state expanded gives
                                // "not expanded"; Count 0 never fails either state.
                                if (Math.Abs(link.BookmarkLevel) == limitForBookmarkLevel || limitForBookmarkLevel == -1) {
                                    if (link.BookmarkChilds < 0 && expectedState.Equals("expanded", StringComparison.InvariantCultureIgnoreCase)) {
                                        if (!String.IsNullOrEmpty(successValue))  Extension.SetVariable(successValue, "false");
                                        // Once success is set to "false", later bookmarks that
                                        // match do not set it back.
                                        error                 = "not expanded";
                                    }
                                    else if (link.BookmarkChilds > 0 && expectedState.Equals("collapsed", StringComparison.InvariantCultureIgnoreCase)) {
                                        if (!String.IsNullOrEmpty(successValue))  Extension.SetVariable(successValue, "false");
                                        error                 = "not collapsed";
                                    }
                                }
                            }
                        }
                        else {
                            // Without require_bookmarks, a document with no outline passes and
                            // success stays "true".
                            if (requireBookmarks) {
                                if (!String.IsNullOrEmpty(successValue)) Extension.SetVariable(successValue, "false");
                                error                         = "no bookmarks";
                            }
                        }
                    }
                    else {
                        if (!String.IsNullOrEmpty(successValue)) Extension.SetVariable(successValue, "false");
                        error                                 = "error loading file";
                    }

                    // Findings are raised once per document, not once per mismatched bookmark.
                    if (!hideFindings && !String.IsNullOrEmpty(error)) {
                        if (error.Equals("error loading file")) {
                            Extension.FindingPDF(activity, actionIndex, pdf, null, false, "Could not load file");
                        }
                        else if (error.Equals("no bookmarks")) {
                            Extension.FindingPDF(activity, actionIndex, pdf, null, false, "No bookmarks");
                        }
                        else {
                            if (String.IsNullOrEmpty(reportAs)) {
                                // Uses the raw bookmark_level text, so level 3 reads "Level 3 not
                                // expanded"; with -1 the level is dropped from the message.
                                string prefix             = "Level " + bookmarkLevel + " " + (error.Equals("not expanded") ? "not expanded" : "not collapsed");
                                if (limitForBookmarkLevel == -1) {
                                    prefix                = "Bookmarks are " + (error.Equals("not expanded") ? "not expanded" : "not collapsed");
                                }
                                Extension.FindingPDF(activity, actionIndex, pdf, "Incorrect bookmarks expansion state", false, prefix);
                            }
                            else {
                                // A custom report_text replaces the built message for state
                                // mismatches only; the load and no-bookmarks cases keep their
                                // fixed texts because they are tested first.
                                Extension.FindingPDF(activity, actionIndex, pdf, null, false, reportAs);
                            }
                        }
                    }

                    if (!String.IsNullOrEmpty(saveResultToVar)) {
                        // The named variable holds the name of a second variable that holds the
                        // XML: with save_result_to_var "res", res becomes "res_" and res_ receives
                        // the report.
                        Extension.SetVariable(saveResultToVar            , saveResultToVar + "_");
                        Extension.SetVariable(saveResultToVar + "_"      , xmlDoc.OuterXml);
                    }

                    if (!String.IsNullOrEmpty(saveResultToFile)) {
                        try {
                            // A failed save is reported through HandleError but does not stop the
                            // closing step below.
                            xmlDoc.Save(saveResultToFile);
                        }
                        catch (Exception ex) {
                            Extension.HandleError(activity, actionIndex, successValue, errorValue, !hideFindings, "Could not save file " + saveResultToFile, ex);
                        }
                    }

                    try {
                        // Exceptions from closing are swallowed so they cannot replace the check's
                        // result.
                        if (closePDFEx)           pex.Close(modParams);
                    }
                    catch {
                    }
                }
            }
        }

        /// <summary>
        /// Each call handles one sibling list, the top level when startWith is null, one level
        /// below its caller. It records each bookmark and recurses into that bookmark's children
        /// before moving to the next sibling. id is shared by ref, so IDs follow document order:
        /// A=1, its child A1=2, then sibling B=3. With totalsOnly only link totals are updated and
        /// listBookmarks gets no entries.
        /// </summary>
        internal void pdfium_ProcessBookmarks(string file, PDFEx pex, bool totalsOnly, ref List<LinkInfo> listBookmarks, int bookmarkLevel, ref int id, bool processMultiAction, string fullTitle, string caseSensitive, PdfBookmark startWith = null) {
            PdfBookmarkCollections collection          = null;
            if (startWith != null)
                collection                            = startWith.Childs;
            else
                collection                            = pex.PdfiumDoc.Bookmarks;

            // A missing or empty collection ends the recursion at leaf bookmarks.
            if (collection == null || collection.Count == 0) return;

            // Gives access to objects by object number; it is used below to read raw outline
            // dictionary entries.
            var list                                   = PdfIndirectList.FromPdfDocument(pex.PdfiumDoc);

            // Top-level bookmarks become level 1 because the first call passes 0.
            bookmarkLevel++;
            foreach (PdfBookmark bookmark in collection) {
                // Determine if bookmark already scanned
                bool duplicateBookmark                = false;
                try {
                    // A bookmark whose object number is already in the list has been seen before;
                    // the try covers entries whose dictionary cannot be read.
                    foreach (LinkInfo info in listBookmarks) {
                        if (info.ObjectNumber.Equals(bookmark.Dictionary.ObjectNumber)) {
                            duplicateBookmark         = true;
                            break;
                        }
                    }
                }
                catch {
                }

                // Uses break, not continue, so the remaining siblings in this collection are
                // skipped as well.
                if (duplicateBookmark) break; // Circular reference

                id                                    = id + 1; // Generate ID
                // Counted for every bookmark, also in totalsOnly mode.
                UpdateLinkTotals(file, 1, 0);
                if (!totalsOnly) {
                    // Falls back to the number of direct children when the dictionary has no Count
                    // entry or reading it fails. That fallback is never negative, so such
                    // bookmarks read as open.
                    int count = bookmark.Childs.Count;
                    try {
                        PdfTypeBase bm                                       = list[bookmark.Dictionary.ObjectNumber];
                        // Count is read from the raw dictionary because its sign carries the open
                        // or closed state that the check relies on.
                        if (bm.As<PdfTypeDictionary>().TryGetValue("Count", out PdfTypeBase children)) {
                            children                                         = children.Resolve();
                            count                                            = children.As<PdfTypeNumber>().IntValue;
                            children.Dispose();
                        }
                    }
                    catch {
                    }

                    // Titles are joined with "/" down the tree, so child "Intro" under "Part 1" is
                    // named "Part 1/Intro"; a bookmark without Action passes a null action.
                    pdfium_ProcessBookmarkActions(file, pex, bookmark, bookmark.Action ==null ? null : bookmark.Action.Dictionary, (string.IsNullOrEmpty(fullTitle) ? "" : fullTitle + "/") + bookmark.Title, ref listBookmarks, bookmarkLevel, count, id, processMultiAction, caseSensitive);

                }
                // The recursion also runs in totalsOnly mode, so totals include nested bookmarks.
                pdfium_ProcessBookmarks(file, pex, totalsOnly, ref listBookmarks, bookmarkLevel, ref id, processMultiAction, (string.IsNullOrEmpty(fullTitle) ? "" : fullTitle + "/") + bookmark.Title, caseSensitive, bookmark);
            }
        }

        /// <summary>
        /// Builds one LinkInfo per action, or one for a plain destination or neither, and appends
        /// it to listBookmarks. action is a single action dictionary, an array of actions, or null.
        /// Arrays and Next chains call this method again with the same id, level and title, so all
        /// resulting entries belong to one bookmark.
        /// </summary>
        private void pdfium_ProcessBookmarkActions(string file, PDFEx pex, PdfBookmark bookmark, PdfTypeBase action, string strTitle, ref List<LinkInfo> listBookmarks, int bookmarkLevel, int count, int id, bool processMultiAction, string caseSensitive) {
            // On bookmarks without actions, process destinations
            PdfTypeBase destination                  = null;
            // The raw Dest entry is read alongside bookmark.Destination because its name or string
            // form supplies the destination name.
            if (bookmark != null)                     bookmark.Dictionary.TryGetValue("Dest", out destination);

            // Array elements are handled one by one through recursion; without processMultiAction
            // only the first element is recorded.
            if (action != null && action.Is<PdfTypeArray>()) {
                foreach (PdfTypeBase dict in action.As<PdfTypeArray>()) {
                    pdfium_ProcessBookmarkActions(file, pex, bookmark, dict, strTitle, ref listBookmarks, bookmarkLevel, count, id, processMultiAction, caseSensitive);
                    if (!processMultiAction) return; // We only process the first parameter for the bookmark
                }
            }
            else if ((action == null || !action.Is<PdfTypeDictionary>()) && bookmark.Destination == null) {
                // A bookmark with neither action nor destination is recorded as inactive, with
                // level, child count and ID set, and the method ends.
                if (bookmark.Dictionary != null && destination == null) {
                    LinkInfo info                     = new LinkInfo(0, "", LinkType.notset, 0, "", "", false, "", "", "", "");
                    info.BookmarkLevel                = bookmarkLevel;
                    info.BookmarkChilds               = count;
                    info.Action                       = "";
                    info.LinkType                    |= LinkType.inactive;
                    info.Name                         = strTitle;
                    info.ID                           = id;
                    listBookmarks.Add(info);
                    return;
                }
            }

            // Level and child count of this entry are set only in the action branch further down.
            LinkInfo inf                              = new LinkInfo(0, "", LinkType.notset, -1, "", "", false, "", "", "", "");
            if (action == null && bookmark.Destination != null) {
                inf.LinkType                         |= LinkType.idoc;
                inf.Action                            = "GoTo";
                inf.IsInternalLink                    = true;

                // Flagged when the explicit destination has a known fit type or a non-zero zoom,
                // meaning it does not keep the viewer's current zoom.
                if (!bookmark.Destination.DestinationType.Equals(DestinationTypes.Unknown) || (bookmark.Destination.Zoom != null && bookmark.Destination.Zoom != 0)) {
                    inf.LinkType                     |= LinkType.noinheritzoom;
                }

                inf.DestName                          = bookmark.Destination.Name;
                // A raw Dest name or string overrides the name from bookmark.Destination and also
                // becomes the Target.
                if (destination != null && destination.Is<PdfTypeName>())   {
                    inf.DestName                      = destination.As<PdfTypeName>().Value;
                    inf.Target                       = inf.DestName;
                }
                else if (destination.Is<PdfTypeString>()) {
                    inf.DestName                      = destination.As<PdfTypeString>().UnicodeString;
                    inf.Target                       = inf.DestName;
                }

                // Destinations rejected by pdfium_TestLinkDestination are flagged broken and their
                // Target becomes "(broken)".
                if (!pdfium_TestLinkDestination(file, inf, pex)) {
                    inf.LinkType                     |= LinkType.broken;
                    inf.Target                        = "(broken)";
                }
            }
            else if (action == null && destination != null) {
                // Reached when bookmark.Destination is null but a raw Dest entry exists; the
                // handling is the same as above, without the zoom test.
                inf.LinkType                         |= LinkType.idoc;
                inf.Action                            = "GoTo";
                inf.IsInternalLink                    = true;

                if (destination.Is<PdfTypeName>()) {
                    inf.DestName                      = destination.As<PdfTypeName>().Value;
                    inf.Target                        = inf.DestName;
                }
                else if (destination.Is<PdfTypeString>()) {
                    inf.DestName                      = destination.As<PdfTypeString>().UnicodeString;
                    inf.Target                        = inf.DestName;
                }

                if (!pdfium_TestLinkDestination(file, inf, pex)) {
                    inf.LinkType                     |= LinkType.broken;
                    inf.Target                        = "(broken)";
                }
            }

            // The raw Dest object is not needed past this point; the variable is reused below for
            // the action's D entry.
            if (destination != null) destination.Dispose();

            PdfTypeDictionary dictAction              = null;
            if (action != null ) {
                // An action that is not a dictionary leaves dictAction null, so no action type is
                // found and the entry is marked inactive below.
                dictAction                           = action.Is<PdfTypeDictionary>() ? action.As<PdfTypeDictionary>() : null;
                PdfTypeBase dictActionType            = null;
                PdfTypeName actionType                = null;
                if (dictAction != null && dictAction.TryGetValue("S", out dictActionType)) {
                    if (dictActionType.Is<PdfTypeName>()) {
                        actionType                    = (PdfTypeName)dictActionType;
                    }
                    // An S entry that is not a name is disposed at once; a name is kept as
                    // actionType.
                    if (actionType == null) dictActionType.Dispose();
                }

                inf.BookmarkLevel                     = bookmarkLevel;
                inf.BookmarkChilds                    = count;

                //ACTION
                try { // Can be wrapped into an Array with another action
                    if (actionType != null ) { // We have a valid action type
                        // For destination we need to look first at the action and then at the bookmark for destination 
                        // because destination fields are different for each action type
                        // External destination!
                        inf.Action                    = actionType.Value.ToString();

                        destination                   = null;
                        // The action's D entry sets DestName and Target when it is a name or
                        // string; array destinations are read later by pdfium_GetActionDestPage.
                        if (action.As<PdfTypeDictionary>().TryGetValue("D", out destination)) {
                            if (destination != null && destination.Is<PdfTypeName>()) {
                                inf.DestName              = destination.As<PdfTypeName>().Value;
                                inf.Target                = inf.DestName;
                            }
                            else if (destination.Is<PdfTypeString>()) {
                                inf.DestName              = destination.As<PdfTypeString>().UnicodeString;
                                inf.Target                = inf.DestName;
                            }
                        }

                        // Associated file with the current bookmark
                        string targetFile                 = "";
                        if (destination != null) destination.Dispose();
                        try {
                            // On an exception the entry is recorded as unknown without rooted or
                            // noinheritzoom, and the method returns, so any Next chain is not
                            // followed for it.
                            targetFile                    = GetDestinationFile(file, dictAction, inf);
                        }
                        catch {
                            if ((inf.LinkType & LinkType.rooted) == LinkType.rooted) inf.LinkType = inf.LinkType - (int)LinkType.rooted;
                            inf.LinkType                 |= LinkType.unknown;
                            if ((inf.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom) inf.LinkType = inf.LinkType - (int)LinkType.noinheritzoom;
                            listBookmarks.Add(inf);
                            return;
                        }

                        // Get Destination Page
                        try {
                            // DestPage comes from the bookmark's own destination when there is
                            // one; for GoTo actions, pdfium_ProcessActionType fills it from the
                            // action while it is still -1.
                            if (bookmark.Destination!=null) inf.DestPage = bookmark.Destination.PageIndex;
                        }
                        catch {
                        }

                        pdfium_ProcessActionType(file, pex, dictAction, targetFile, actionType, inf, caseSensitive);

                        // Internal links keep an empty FullTargetPath; external ones get the path
                        // returned by GetDestinationFile.
                        inf.FullTargetPath            = targetFile;
                        if (inf.IsInternalLink)       inf.FullTargetPath = "";
                    }
                    else {
                        // No readable action type, so the entry is recorded as inactive.
                        inf.Action                    = "";
                        inf.LinkType                 |= LinkType.inactive;
                        if ((inf.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom) inf.LinkType = inf.LinkType - (int)LinkType.noinheritzoom;
                    }
                }
                catch (Exception ex) {
                    // Exceptions in action handling are logged, and the entry is still added
                    // below.
                    Logger.Error(ex);
                }
            }

            // Add link info in every case, even if we don't have an Action
            inf.Name                                  = strTitle;
            inf.ID                                    = id;
            // The ObjectNumber set here is what pdfium_ProcessBookmarks compares to detect a
            // bookmark it has already seen.
            try {
            inf.ObjectNumber                          = bookmark.Dictionary.ObjectNumber;
            }
            catch {
            }
            listBookmarks.Add(inf);

            // Look for more actions if needed
            PdfTypeBase nextActionO                   = null;
            // A non-empty Next dictionary or array marks this entry multiaction. The chained
            // actions are recorded only when processMultiAction is set; an array goes through the
            // array branch at the top.
            if (dictAction != null && dictAction.TryGetValue("Next", out nextActionO)) { // got an action to follow? is it a collection of actions?
                nextActionO                           = nextActionO.Resolve();
                if ((nextActionO.Is<PdfTypeDictionary>()      && nextActionO.As<PdfTypeDictionary>().Count > 0)      ||
                    (nextActionO.Is<PdfTypeArray>()      && nextActionO.As<PdfTypeArray>().Count > 0)) {
                    inf.LinkType                     |= LinkType.multiaction;

                    if (processMultiAction) {
                        pdfium_ProcessBookmarkActions(file, pex, bookmark, nextActionO, strTitle, ref listBookmarks, bookmarkLevel, count, id, processMultiAction, caseSensitive);
                    }
                }
            }
        }

        /// <summary>
        /// Sets LinkType flags, Target and related fields on inf from the action type.
        /// fullTargetPath is the path resolved by GetDestinationFile and matters only for Launch
        /// and GoToR. Types not listed reach the last branch, which marks them unknown and stores
        /// their name as Action.
        /// </summary>
        private void pdfium_ProcessActionType(string file, PDFEx pex, PdfTypeDictionary dictAction, string fullTargetPath, PdfTypeName actionType, LinkInfo inf, string caseSensitive) {
            if (actionType.Value.Equals("Launch") || actionType.Value.Equals("GoToR")) {
                // Check for External File existence
                if (!Extension.FileExists(fullTargetPath)) {
                    // A missing file counts as broken unless the target is a web link or e-mail
                    // address. An existing file can still be flagged broken when caseSensitive is
                    // given and the path's case differs, and corrupt when the PDF check fails.
                    if (!pdfium_IsWebLinkOrEMail(fullTargetPath))
                        inf.LinkType |= LinkType.broken;
                }
                else {
                    if (!String.IsNullOrEmpty(caseSensitive) && !IO.ComparePathCaseSensitive(fullTargetPath, caseSensitive)) {
                        inf.LinkType |= LinkType.broken;
                    }

                    if (pdfium_IsCorruptedPDF(null,fullTargetPath, null, true)) 
                        inf.LinkType |= LinkType.corrupt;
                }

                // Location classes are tried in order: inside the sequence folder, the application
                // folder, the application folder's parent, a web target, then any other non-null
                // path. Only the first match is set.
                if (Extension.IsFileInContextFolder(fullTargetPath, Extension.GetVariable<string>("r_sequence_path_backslash", "???"))) {
                    inf.LinkType                     |= LinkType.iseq;
                }
                else if (Extension.IsFileInContextFolder(fullTargetPath, Extension.GetVariable<string>("r_app_path","???"))) {
                    inf.LinkType                     |= LinkType.iapp;
                }
                else {
                    string appFolder                  = Extension.GetVariable<string>("r_app_path", "???");
                    try {
                        // The trailing backslash is cut so GetParent returns the real parent:
                        // C:\Apps\Tool\ becomes C:\Apps. An exception leaves appFolder as it
                        // stood.
                        if (appFolder.EndsWith("\\")) appFolder    = appFolder.Substring(0, appFolder.Length - 1);
                        appFolder                     = Directory.GetParent(appFolder).ToString();
                    }
                    catch {
                    }

                    if (Extension.IsFileInContextFolder(fullTargetPath, appFolder)) {
                        inf.LinkType                 |= LinkType.xapp;
                    }
                    else if (pdfium_IsWebLinkOrEMail(fullTargetPath)) {
                        inf.LinkType                 |= LinkType.extwww;
                    }
                    else if (fullTargetPath != null) {
                        inf.LinkType                 |= LinkType.extother;
                    }
                }
                if (dictAction.TryGetValue("NewWindow", out PdfTypeBase dictWin) ) {
                    // NewWindow true adds newwindow; false adds nothing.
                    if (dictWin.As<PdfTypeBoolean>().Value)
                        inf.LinkType                 |= LinkType.newwindow;
                }

                if (actionType.Value.Equals("GoToR")) {
                    // GoToR entries whose D does not keep the current zoom get noinheritzoom;
                    // Launch entries never get it here.
                    if (!pdfium_IsInheritZoom(dictAction, actionType))   inf.LinkType |= LinkType.noinheritzoom;
                }
            }
            else if (actionType.Value.Equals("GoTo")) {
                inf.LinkType                         |= LinkType.idoc;
                inf.IsInternalLink                   = true;

                try {
                    // -1 means no page came from the bookmark's destination, so the action's D
                    // array is read. Target then shows the page counted from 1, so DestPage 4
                    // gives "5".
                    if (inf.DestPage==-1) inf.DestPage             = pdfium_GetActionDestPage(pex.PdfiumDoc, dictAction);
                    if (!pdfium_TestLinkDestination(file, inf, pex)) {
                        inf.LinkType                 |= LinkType.broken;
                        inf.Target                   = "(broken)";
                    }
                    else {
                        inf.Target                   = (inf.DestPage + 1).ToString();
                    }
                }
                catch {
                    // Any exception while resolving or testing the page marks the link broken.
                    inf.Target                       = "(broken)";
                    inf.LinkType                     |= LinkType.broken;
                }
                if (!pdfium_IsInheritZoom(dictAction, actionType))    inf.LinkType |= LinkType.noinheritzoom;
            }
            else if (actionType.Value.Equals("URI")) {
                if (dictAction.TryGetValue("URI", out PdfTypeBase URI)) {
                    try {
                        // A URI that is not a string leaves Target as it was; DestRaw copies
                        // Target either way.
                        inf.Target                    = URI.As<PdfTypeString>().UnicodeString;
                    }
                    catch {
                    }
                    URI.Dispose();
                }
                inf.LinkType                         |= LinkType.extwww;
                inf.DestRaw                           = inf.Target;
            }
            else if (actionType.Value.Equals("JavaScript")) {
                if (dictAction.TryGetValue("JS", out PdfTypeBase javascript)) {
                    // The script text reaches JSCode only when JS resolves to a string; in any
                    // other form JSCode stays unset, and the entry is flagged unknown in both
                    // cases.
                    javascript                  = javascript.Resolve();
                }
                inf.Action                            = "JavaScript";
                try {
                    inf.JSCode = javascript.As<PdfTypeString>().UnicodeString;
                }
                catch {
                }

                if (javascript != null) javascript.Dispose();

                inf.LinkType                         |= LinkType.unknown;
            }
            else if (actionType.Value.Equals("Movie")) {
                // Movie, Sound, GoTo3DView, Rendition and RichMediaExecute all map to media.
                inf.LinkType                         |= LinkType.media;
            }
            else if (actionType.Value.Equals("Sound")) {
                inf.LinkType                         |= LinkType.media;
            }
            else if (actionType.Value.Equals("GoTo3DView")) {
                inf.LinkType                         |= LinkType.media;
            }
            else if (actionType.Value.Equals("Rendition")) {
                inf.LinkType                         |= LinkType.media;
            }
            else if (actionType.Value.Equals("RichMediaExecute")) {
                inf.LinkType                         |= LinkType.media;
            }
            else {
                inf.Action                           = actionType.Value;
                inf.LinkType                         |= LinkType.unknown;
            }
        }

        /// <summary>
        /// Finds the file specification of an action and returns its full path. The lookup order is
        /// F as a string; F as a file-specification dictionary, trying its F and then its UF; the
        /// action's UF; and otherwise F inside the Win dictionary. On inf, DestRaw gets the raw
        /// string, Target and TargetFile get the unresolved path, and absolute paths set rooted.
        /// </summary>
        private string GetDestinationFile(string file, PdfTypeDictionary dictAction, LinkInfo inf) {
            // The PdfTypeDictionary contains the action and PdfTypeName the action type (GoTo, Launch, URI, etc)
            string targetFile                          = "";
            if (dictAction.TryGetValue("F", out PdfTypeBase destO)) {
                destO                                = destO.Resolve();
                if (destO.Is<PdfTypeString>()) {
                    targetFile                      = ResolveDestinationPath(destO, dictAction);
                    inf.DestRaw                      = destO.As<PdfTypeString>().UnicodeString;
                }
                else if (destO.As<PdfTypeDictionary>().TryGetValue("F", out destO)) {
                    destO                            = destO.Resolve();
                    if (destO.Is<PdfTypeString>()) {
                        targetFile                  = ResolveDestinationPath(destO, dictAction);
                        inf.DestRaw                  = destO.As<PdfTypeString>().UnicodeString;
                    }
                }
                else if (destO.As<PdfTypeDictionary>().TryGetValue("UF", out destO)) {
                    destO                            = destO.Resolve();
                    if (destO.Is<PdfTypeString>()) {
                        targetFile                   = ResolveDestinationPath(destO, dictAction);
                        inf.DestRaw                  = destO.As<PdfTypeString>().UnicodeString;
                    }
                }
            }
            else if (dictAction.TryGetValue("UF", out destO)) {
                destO                          = destO.Resolve();
                if (destO.Is<PdfTypeString>()) {
                    targetFile                      = ResolveDestinationPath(destO, dictAction);
                    inf.DestRaw                      = destO.As<PdfTypeString>().UnicodeString;
                }
            }
            else {
                // Win is the Windows-specific launch dictionary, whose F names the file.
                if (dictAction.TryGetValue("Win", out PdfTypeBase PdfTypeWin)) {
                    if (PdfTypeWin.Is<PdfTypeDictionary>()) {
                        PdfTypeWin                      = PdfTypeWin.Resolve();
                        if (PdfTypeWin.As<PdfTypeDictionary>().TryGetValue("F", out PdfTypeBase dictWin)) {
                            targetFile                   = ResolveDestinationPath(dictWin, dictAction);
                            inf.DestRaw                  = dictWin.As<PdfTypeString>().UnicodeString;
                        }
                    }
                }
            }

            if (destO != null) destO.Dispose();

            inf.Target = targetFile;
            if (inf.Target == null) inf.Target = "";
            inf.TargetFile                           = inf.Target;
            // Absolute paths are returned as they are and flagged rooted. Relative ones are
            // resolved against the folder of the PDF, so "docs\a.pdf" in a PDF stored in folder D
            // becomes BuildFullPath(D, "docs\a.pdf"), while Target keeps the relative text.
            if (!String.IsNullOrEmpty(targetFile) && Path.IsPathRooted(targetFile)) {
                inf.LinkType                        |= LinkType.rooted;
            }
            else {
                if (!String.IsNullOrEmpty(targetFile))  targetFile = Extension.BuildFullPath(new FileInfo(file).DirectoryName, inf.Target);
            }

            return targetFile;
        }

        /// <summary>
        /// Turns a file-specification value into a path string. A string is taken as it is; a
        /// dictionary contributes its DOS entry, either a string or a dictionary's F; anything else
        /// gives an empty path. The result always goes through FormatFileSpecForWin.
        /// </summary>
        private string ResolveDestinationPath(PdfTypeBase destO, PdfTypeDictionary dictAction) {
            string targetFile                     = "";
            destO                                 = destO.Resolve();
            if (destO.Is<PdfTypeString>()) {
                targetFile                        = destO.As<PdfTypeString>().UnicodeString;
            }
            else if (destO.Is<PdfTypeDictionary>()) {
                if (destO.As<PdfTypeDictionary>().TryGetValue("DOS", out PdfTypeBase PdfTypeDOS)) {
                    PdfTypeDOS                        = PdfTypeDOS.Resolve();
                    if (PdfTypeDOS.Is<PdfTypeDictionary>()) {
                        if (PdfTypeDOS.As<PdfTypeDictionary>().TryGetValue("F", out PdfTypeBase PdfTypeF)) {
                            PdfTypeF                  = PdfTypeF.Resolve();
                            targetFile                = PdfTypeF.As<PdfTypeString>().UnicodeString;

                            PdfTypeF.Dispose();
                        }
                    }
                    else if (PdfTypeDOS.Is<PdfTypeString>()) {
                        targetFile                    = PdfTypeDOS.As<PdfTypeString>().UnicodeString;
                    }

                    PdfTypeDOS.Dispose();
                }
            }

            return FormatFileSpecForWin(targetFile);
        }

        /// <summary>
        /// Returns a page index for an action's D array. When the first element is a number it is
        /// returned as written, the page-number form used by remote destinations; otherwise Pdfium
        /// resolves the page from the destination array. A D that is missing or not an array gives
        /// -1.
        /// </summary>
        private int pdfium_GetActionDestPage(PdfDocument doc, PdfTypeDictionary dictAction) {
            // Term "Dest" will cause an exception on this call
            if (dictAction.TryGetValue("D", out PdfTypeBase destO)) { // Search for Destination Name
                if (destO.Is<PdfTypeArray>()) { 
                    if (destO.As<PdfTypeArray>()[0].Is<PdfTypeNumber>()) {
                        // If the first syntax for destination is used (page number) then we need another code
                        try {
                            int iDestPage             = destO.As<PdfTypeArray>()[0].As<PdfTypeNumber>().IntValue;
                            destO.Dispose();
                            return iDestPage;
                        }
                        catch {
                            // A first element that fails to convert gives page 0.
                            return 0;
                        }
                    }

                    // Here the first element is a page reference, so Pdfium maps it to a
                    // zero-based page index.
                    uint iDest                        = Pdfium.FPDFDest_GetPageIndex(doc.Handle, destO.Handle);
                    return (int) iDest;
                }
            }

            return -1;
        }

        /// <summary>
        /// True when the D destination keeps the viewer's current zoom; only the fifth array
        /// element is examined. [page /XYZ 0 792 0] or a null zoom gives true, [page /XYZ 0 792
        /// 1.5] gives false, and a shorter array such as [page /Fit] gives false. A missing D gives
        /// false.
        /// </summary>
        private bool pdfium_IsInheritZoom(PdfTypeDictionary dictAction, PdfTypeName actionType) {
            // Term "Dest" will cause an exception on this call
            // D entries can be: Dest, F, WIN
            if (dictAction.TryGetValue("D", out PdfTypeBase destO)) { // Search for Destination Name!
                if (destO.Is<PdfTypeArray>()) {
                    if (destO.As<PdfTypeArray>().Count < 5) return false;
                    bool bZoom                    = destO.As<PdfTypeArray>()[4] == null || destO.As<PdfTypeArray>()[4].Is<PdfTypeNull>() || (destO.As<PdfTypeArray>()[4].Is<PdfTypeNumber>() && destO.As<PdfTypeArray>()[4].As<PdfTypeNumber>().FloatValue <= 0); // Use current view
                    
                    destO.Dispose();
                    return bZoom;
                }
                // Named destinations count as inheriting for any action type containing "GoTo",
                // which covers both GoTo and GoToR callers.
                if (destO.Is<PdfTypeName>() || destO.Is<PdfTypeString>()) { // Named Destination
                    
                    destO.Dispose();
                    return actionType.Value.Contains("GoTo");
                }
            }

            return false;
        }
    }
    #endregion
}
