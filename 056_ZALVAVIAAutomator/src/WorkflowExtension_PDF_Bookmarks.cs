/*
 * Implements four exported PDF bookmark checks: find bookmarks by link type, find bookmarks by
 * action type, compare bookmark totals against a threshold, and check whether long documents have
 * bookmarks at all. The per-file checks share one pattern. They read their parameters, skip
 * ignored or non-".pdf" files, and call LoadPDFDocument, which yields null, the string "file not
 * found", a PDFEx (the whole check is then handed to the matching _pdfiumExtension method) or a
 * PDIDocument. Scanned bookmark entries are cached per file path in _listBookmarks, so a later
 * check on the same file reuses them without rescanning. CheckBookmarkTotalThresholds opens no
 * file and only sums what earlier checks left in _linkTotals and _listBookmarks of this class and
 * of _pdfiumExtension.
 */
namespace ZALVAVIA.Automator
{
    using Zalvavia.YAPP;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Xml;
    using Common.Logging;
    using ZALVAVIA.Automator.Globals;
    using ZALVAVIA.Automator.Models;

    public partial class WorkflowExtension_PDF
    {
        #region Export methods

        #region FindBookmarks

        /// <summary>
        /// Reports bookmarks whose LinkType flags match type_list, a comma list of LinkType names.
        /// Plain and "+" names form typesets, where any one flag suffices. "+" names also form a
        /// plus mask, all of which are required, and "-" names form a minus mask, none of which may
        /// be present. "*" matches every bookmark, and "excessiveusage" switches to a per-file
        /// count check instead. For example "internal,+action,-destproblem" matches entries that
        /// carry internal or action, do carry action, and do not carry destproblem. Each matching
        /// bookmark ID is reported once.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{E1F07B6A-F183-4EAD-AEBA-ED22832BB42B}", Category = "PDF", Subject = "Bookmarks", Check = "Find Bookmarks", Parameters = "pdf,ignore_file_list,type_list,threshold,weblink_pattern,deep_tree_scan,show_ignored,invalid_link_syntax,save_count_to,include_encrypted,destination_pattern,hide_findings,save_result_to,save_matching_count_to", LicKey = "PDF")]
        public void FindBookmarks(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            #region Get parameter values

            // The index selects which of the activity's implementations supplies the parameter
            // list that all the following lookups read from.
            var actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[actionParamsIndex].ActionParameters;
            var file = Extension.GetParamResolved(P_PDF, actionParams, modParams);
            var ignore_file_list = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            var type_list = Extension.GetParamResolved(P_TYPE_LIST, actionParams, modParams);

            var param_show_ignored = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            var report_file_encrypted = Misc.BoolFromString(Extension.GetParam("include_encrypted", actionParams, modParams, "false"));
            
            var param_process_multi_actions = Misc.BoolFromString(Extension.GetParamResolved("process_multi_actions", actionParams, modParams, onDemandPullOnly: false, "false"));

            // An empty resolved threshold falls back to "30000" here; a non-numeric one is also
            // replaced by 30000 later, when it is parsed in the excessive-usage branch.
            var thresholdStr = Extension.GetParamResolved(P_THRESHOLD, actionParams, modParams, onDemandPullOnly: false, "30000");
            if (string.IsNullOrEmpty(thresholdStr))
                thresholdStr = "30000";
            var save_count_to = Extension.GetParamResolved("save_count_to", actionParams, modParams, onDemandPullOnly: false, "");
            var save_matching_count_to = Extension.GetParamResolved("save_matching_count_to", actionParams, modParams, onDemandPullOnly: false, "");

            var deep_tree_scan = Misc.BoolFromString(Extension.GetParamResolved("deep_tree_scan", actionParams, modParams, onDemandPullOnly: false, "false"));
            // When set, this regex turns off normal type matching (see the match computation
            // below), and only the raw destination syntax check can then produce findings, apart
            // from type_list "*".
            var invalid_link_syntax = Extension.GetParamResolved("invalid_link_syntax", actionParams, modParams, onDemandPullOnly: true, "");
            var weblink_pattern = "";
            // The empty default makes an unset parameter fall through to the stored
            // r_weblink_pattern variable, and then to the built-in pattern.
            weblink_pattern = Extension.GetParamResolved("weblink_pattern", actionParams, modParams, onDemandPullOnly: true, weblink_pattern);
            
            // unable to use double-quote in regular expression...
            if (string.IsNullOrEmpty(weblink_pattern))
                weblink_pattern = Extension.GetVariable<string>("r_weblink_pattern", @"^(?i)https://|^(?i)http://|[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.(?:[a-zA-Z]{2}|(?i)com|org|net|edu|gov|mil|biz|info|mobi|name|aero|asia|jobs|museum)$|^(?i)file://");

            var destination_pattern = Extension.GetParamResolved("destination_pattern", actionParams, modParams, onDemandPullOnly: true, "");
            var param_hide_findings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", actionParams, modParams, onDemandPullOnly: false, "false"));
            // Trimming makes a value consisting only of whitespace count as "not set" in every
            // later IsNullOrEmpty test.
            var param_save_result_to = Extension.GetParamResolved("save_result_to", actionParams, modParams, onDemandPullOnly: false, "").Trim();

            var param_case_sensitive = Extension.GetParamResolved("case_sensitive", actionParams, modParams, onDemandPullOnly: false, "");

            // The result variable is cleared first, so every early return below leaves it empty
            // instead of holding the value from a previous document.
            if (!string.IsNullOrEmpty(param_save_result_to))
                Extension.SetVariable(param_save_result_to, "");
            #endregion

            // The chosen pattern is written back to the shared variable under ThisLock, so this
            // write is serialized with any other code that locks ThisLock.
            lock (ThisLock)
                Extension.SetVariable("r_weblink_pattern", weblink_pattern);

            if (IgnoreThisDocument(activity, actionParamsIndex, file, ignore_file_list, param_show_ignored))
                return;

            // Non-PDF files are left without any finding or error.
            if(!file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            #region Determine bookmark types/conditions
            LinkType typesets = LinkType.notset;
            LinkType link_type_plus_mask = LinkType.notset;
            LinkType link_type_minus_mask = LinkType.notset;

            // The comparison is exact and case-sensitive, so "ExcessiveUsage" is instead parsed as
            // a type name in the loop below.
            var isExcessiveUsage = type_list.Equals("excessiveusage");
            
            if (!isExcessiveUsage && !string.IsNullOrEmpty(type_list) && !type_list.Equals("*"))
            {
                string[] splitarray = type_list.Split(',');
                
                foreach (var ltype in splitarray)
                {
                    // A name without a sign goes only into typesets. A "+" name goes into both
                    // typesets and the plus mask, and a "-" name goes only into the minus mask.
                    // Enum.Parse is case-sensitive and is given the name with its sign removed.
                    if (!ltype.StartsWith("-"))
                    {
                        if (ltype.StartsWith("+"))
                            typesets |= (LinkType)Enum.Parse(typeof(LinkType), ltype.Substring(1));
                        else
                            typesets |= (LinkType)Enum.Parse(typeof(LinkType), ltype);
                    }
                    if (ltype.StartsWith("+"))
                        link_type_plus_mask |= (LinkType)Enum.Parse(typeof(LinkType), ltype.Substring(1));
                    if (ltype.StartsWith("-"))
                        link_type_minus_mask |= (LinkType)Enum.Parse(typeof(LinkType), ltype.Substring(1));
                }
            }
            #endregion

            // Test runs stop after the parameters and the type list have been parsed, so no
            // document is opened.
            if (activity.IsTest)
                return;

            PDIDocument pdidoc = null;
            var documentHasBeenOpened = false;
            List<LinkInfo> listBookmarks;

            // already scanned bookmarks?
            // (uniqueness of 'file' is guaranteed before, so the file-name is a valid identifier of a PDF document)
            if (_listBookmarks.ContainsKey(file))
            {
                listBookmarks = _listBookmarks[file];
            }
            else
            {
                listBookmarks = new List<LinkInfo>();
                // documentHasBeenOpened is set by reference and later decides whether this method
                // closes the document it received.
                var docObj = LoadPDFDocument(file, modParams, ref documentHasBeenOpened);

                if (docObj == null)
                {
                    Extension.HandleError(activity, actionParamsIndex, "", "", !param_hide_findings, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), file, null);
                    return;
                }

                if(docObj is string && (docObj as string).Equals("file not found"))
                {
                    // "file not found" - error has been reported there
                    return;
                }

                // The pdfium path re-reads every parameter from the same activity and modParams
                // and does its own reporting, so nothing more happens here.
                if(docObj is PDFEx)
                {
                    // IFilter-does-not-work workaround!
                    _pdfiumExtension.pdfium_FindBookmarks(activity, modParams);
                    return;
                }

                pdidoc = (PDIDocument)docObj;

                #region Scan bookmarks

                // Only the flags named in typesets or the plus mask are passed as the scan mask.
                // The entries are appended to listBookmarks through the ref parameter.
                GetBookmarks(file, pdidoc, typesets | link_type_plus_mask, isExcessiveUsage, deep_tree_scan, ref listBookmarks, param_process_multi_actions, report_file_encrypted, param_case_sensitive);

                // The file key is registered before the entries are added, so every later call for
                // the same path takes the cached branch above.
                AddFileToCachedBookmarkList(file);
                foreach (var bookmark in listBookmarks)
                {
                    UpdateCachedBookmarkList(file, bookmark);
                }
                #endregion
            }

            #region "Destination check"

            // must be done separated from Bookmark scanning - bookmarks that had skipped destination check, might be required here for this check
            if (type_list.Contains("destproblem"))
            {
                Logger.Info(handler => handler("destproblem check begin: {0}", file));

                if (pdidoc == null)
                {
                    // file-/library-bookmarking approach may not have cached a document handle, so that we have to load it here again
                    documentHasBeenOpened = false;

                    // A document supplied in modParams under P_PDIDOCUMENT is used but never
                    // closed here. Only a document loaded by TryLoadPDF is marked as opened. If
                    // that load fails, the method ends without reporting anything.
                    if (modParams == null || !modParams.ContainsKey(P_PDIDOCUMENT))
                    {
                        pdidoc = TryLoadPDF(file);

                        if (pdidoc == null)
                            return;

                        documentHasBeenOpened = true;
                    }
                    else
                        pdidoc = (PDIDocument)modParams[P_PDIDOCUMENT].Value;
                }

                // The list is copied so that sorting leaves the cached order intact. The
                // distinct-bookmark count further down depends on entries of one bookmark staying
                // next to each other.
                List<LinkInfo> listSortedLinks = new List<LinkInfo>();
                foreach (var item in listBookmarks)
                    listSortedLinks.Add(item);

                // Sorting is on by default and can be switched off through the variable.
                if(Extension.GetVariable("r_bool_sort_links_before_destination_check", true))
                {
                    // sort by destination page number
                    // .. to support docs with a lot of internal/AP links
                    listSortedLinks.Sort(Sort_LinkInfo);
                }

                foreach (var item in listSortedLinks)
                {
                    // LinkInfo is a class, since its property is assigned through the foreach
                    // variable. The destproblem flag is therefore set on the cached objects and
                    // persists in _listBookmarks for later checks on this file.
                    if (!TestLinkDestination(file, item, pdidoc, deep_tree_scan))
                    {
                        item.LinkType |= LinkType.destproblem;
                    }
                }
                RemovePDICacheForThread();

                Logger.Info(handler => handler("destproblem check end: {0}", file));
            }
            #endregion

            // The XML root is built even when save_result_to is empty; entries are only added to
            // it when that parameter is set.
            XmlDocument xml = new XmlDocument();
            xml.AppendChild(Automator.Globals.XmlHelper.Child(xml, "root"));

            // The document is closed before reporting because everything needed from it is already
            // in listBookmarks. Exceptions from Close are discarded.
            try
            {
                if (documentHasBeenOpened)
                    pdidoc.Close();
            }
            catch
            {
            }

            // Bookmarks are counted by changes of ID between neighbouring entries. For IDs
            // 1,1,2,3,3 the count is 3, while IDs 1,2,1 would count 3 as well.
            int totalFileBookmarks = 0;
            int lastBookmarkID = -1;
            foreach (var item in listBookmarks)
            {
                if (item.ID != lastBookmarkID)
                    totalFileBookmarks++;

                lastBookmarkID = item.ID;
            }

            int totalMatches = 0;
            if (!isExcessiveUsage)
            {
                // progressCount resets every 100 entries to throttle progress reports.
                // totalBookmarkCount counts entries while totalFileBookmarks counts distinct IDs,
                // so the two numbers in the message measure different things.
                int progressCount = 0, totalBookmarkCount = 0;
                // ID-list for recording already found top-level Bookmarks for the case of multiple matching child bookmarks
                List<int> listIDsForMatch = new List<int>();
                // ID-list for recording already found top-level Bookmarks for the case of multiple matching child bookmarks (invalid destination syntax)
                List<int> listIDsForMatch_destinationSyntaxCheck = new List<int>();
                foreach (var item in listBookmarks)
                {
                    ++progressCount;
                    ++totalBookmarkCount;
                    // Report about current progress
                    if (progressCount == 100)
                    {
                        progressCount = 0;
                        activity.ReportProgress(System.IO.Path.GetFileName(file) + " (" + totalBookmarkCount + "/"+ totalFileBookmarks + ")");
                    }

                    // An empty type_list can never match, and an empty list also skips the "*"
                    // shortcut below.
                    var match = (!string.IsNullOrEmpty(type_list));
                    if (typesets != LinkType.notset)
                        match = match && (typesets & item.LinkType) != 0;
                    if (link_type_plus_mask != LinkType.notset)
                        match = match && (link_type_plus_mask & item.LinkType) == link_type_plus_mask;
                    if (link_type_minus_mask != LinkType.notset)
                        match = match && (link_type_minus_mask & item.LinkType) == 0; // match only bookmakrs that DON'T have the minus-type flags

                    // Any invalid_link_syntax pattern forces match to false here.
                    match = match && string.IsNullOrEmpty(invalid_link_syntax);

                    // Entries without a FullTargetPath are not filtered by destination_pattern and
                    // keep the match result they already had.
                    if (!string.IsNullOrEmpty(destination_pattern))
                    {
                        if (!string.IsNullOrEmpty(item.FullTargetPath))
                        {
                            match = match && Regex.IsMatch(item.FullTargetPath, destination_pattern);
                        }
                    }

                    // "*" reports every entry regardless of the masks, invalid_link_syntax and
                    // destination_pattern, although each ID is still reported only once.
                    if (match || type_list.Equals("*"))
                    {
                        // A bookmark can have several entries with the same ID; only the first
                        // matching entry is reported, written to the XML and counted in
                        // totalMatches.
                        if (!listIDsForMatch.Contains(item.ID))
                        {
                            if(!param_hide_findings)
                                Extension.FindingPDF(activity, actionParamsIndex, file, null, actionFailed: false, file, item.Name, item.Target);
                            if (!string.IsNullOrEmpty(param_save_result_to))
                                AddLinkToVar(xml, item, true);
                            totalMatches++;
                            listIDsForMatch.Add(item.ID);
                        }
                    }

                    // check for invalid destination syntax
                    if(!string.IsNullOrEmpty(invalid_link_syntax))
                    {
                        if (!string.IsNullOrEmpty(item.DestRaw))
                        {
                            string itemDest = item.DestRaw;

                            // Text from the first NUL character onwards is cut off before
                            // matching, so "abc\0xyz" is tested as "abc".
                            if (itemDest.Contains("\0"))
                                itemDest = itemDest.Substring(0, itemDest.IndexOf("\0"));

                            if (Regex.IsMatch(itemDest, invalid_link_syntax))
                            {
                                // The syntax check keeps its own ID list, so one bookmark can be
                                // reported once by type and once for its syntax.
                                if(!listIDsForMatch_destinationSyntaxCheck.Contains(item.ID))
                                {
                                    if (!param_hide_findings)
                                        Extension.FindingPDF(activity, actionParamsIndex, file, I18N.AddWrapper("i18n_txt_rpt_pdf_bookmark_format_problem"), actionFailed: false, file, item.Name, itemDest);
                                    if (!string.IsNullOrEmpty(param_save_result_to))
                                        AddLinkToVar(xml, item, true);
                                    listIDsForMatch_destinationSyntaxCheck.Add(item.ID);
                                }
                            }
                        }
                    }
                }
            }
            else // handle 'excessive usage' case 
            {
                // If thresholdStr is not numeric, the 30000 default stays in place.
                int threshold = 30000;
                if (Misc.IsNumeric(thresholdStr))
                    threshold = Convert.ToInt32(thresholdStr);

                if (!param_hide_findings)
                {
                    // A finding needs more distinct bookmarks than the threshold and an entry for
                    // this file in _linkTotals. The reported number is _linkTotals[file][0], not
                    // totalFileBookmarks. With threshold 0 the message wording without a number is
                    // chosen.
                    if (totalFileBookmarks > threshold && _linkTotals.ContainsKey(file) && _linkTotals[file].Length > 0)
                    {
                        var wrkFileBookmarkThresholdHit = threshold > 0 ? I18N.AddWrapper("i18n_txt_rpt_pdf_bookmark_threshold", threshold + "") : I18N.AddWrapper("i18n_txt_rpt_pdf_with_bookmarks");
                        Extension.FindingPDF(activity, actionParamsIndex, file, wrkFileBookmarkThresholdHit, actionFailed: false, file, _linkTotals[file][0] + "");
                    }

                    // The "#" entries of this class and of the pdfium extension are added together
                    // into one running total for the report info.
                    long lt = 0L;
                    if (_linkTotals.ContainsKey("#") && _linkTotals["#"].Length > 0)
                        lt = _linkTotals["#"][0];
                    if (_pdfiumExtension._linkTotals != null && _pdfiumExtension._linkTotals.ContainsKey("#") && _pdfiumExtension._linkTotals["#"].Length > 0)
                        lt += _pdfiumExtension._linkTotals["#"][0];

                    _runtimeData.Reporting.UpdateInfo(activity.GUID, I18N.AddWrapper("i18n_txt_rpt_pdf_bookmarks_total"), new string[] { lt + "" });
                }
            }

            // file bookmark threshold saving
            if (!string.IsNullOrEmpty(save_count_to))
                Extension.SetVariable(save_count_to, totalFileBookmarks + "");

            if (!string.IsNullOrEmpty(save_matching_count_to))
                Extension.SetVariable(save_matching_count_to, totalMatches + "");

            if (!string.IsNullOrEmpty(param_save_result_to))
            {
                // The result is stored indirectly: with save_result_to "res", variable res
                // receives "res_" and variable res_ receives the XML text.
                Extension.SetVariable(param_save_result_to, param_save_result_to + "_");
                Extension.SetVariable(param_save_result_to + "_", xml.OuterXml);
            }
        }
        #endregion

        #region GetBookmarksByAction

        /// <summary>
        /// Reports bookmarks whose action string matches action_types, a regex tested
        /// case-insensitively, or every entry with a non-empty action when action_types is "*". If
        /// search_javascript_for is set, the entry's JSCode must also contain that text, compared
        /// case-sensitively. There are no ID-based duplicate checks here, so a bookmark with
        /// several matching entries is reported once per entry. Unlike FindBookmarks, this method
        /// has no IsTest early return.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{92DBAFD4-E47E-4924-89B0-E44D74111918}", Category = "PDF", Subject = "Bookmarks", Check = "Bookmarks, by Action type", Parameters = "pdf,ignore_file_list,show_ignored,action_types,include_encrypted,search_javascript_for,hide_findings,save_result_to", LicKey = "PDF")]
        public void GetBookmarksByAction(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            #region Get parameter values

            var actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[actionParamsIndex].ActionParameters;
            var file = Extension.GetParamResolved(P_PDF, actionParams, modParams);
            var ignore_file_list = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            var action_types = Extension.GetParamResolved("action_types", actionParams, modParams);
            var search_javascript_for = Extension.GetParamResolved("search_javascript_for", actionParams, modParams, onDemandPullOnly: false, "");

            var param_show_ignored = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            var report_file_encrypted = Misc.BoolFromString(Extension.GetParam("include_encrypted", actionParams, modParams, "false"));

            var param_hide_findings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", actionParams, modParams, onDemandPullOnly: false, "false"));
            var param_save_result_to = Extension.GetParamResolved("save_result_to", actionParams, modParams, onDemandPullOnly: false, "").Trim();

            var param_process_multi_actions = Misc.BoolFromString(Extension.GetParamResolved("process_multi_actions", actionParams, modParams, onDemandPullOnly: false, "false"));

            var param_case_sensitive = Extension.GetParamResolved("case_sensitive", actionParams, modParams, onDemandPullOnly: false, "");

            if (!string.IsNullOrEmpty(param_save_result_to))
                Extension.SetVariable(param_save_result_to, "");
            #endregion

            if (IgnoreThisDocument(activity, actionParamsIndex, file, ignore_file_list, param_show_ignored))
                return;

            if (!file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            List<LinkInfo> listBookmarks;
            bool documentHasBeenOpened = false;
            PDIDocument pdidoc = null;

            // already scanned bookmarks?
            // (uniqueness of 'file' is guaranteed before, so the file-name is a valid identifier of a PDF document)
            if (_listBookmarks.ContainsKey(file))
            {
                listBookmarks = _listBookmarks[file];
            }
            else
            {
                listBookmarks = new List<LinkInfo>();

                var docObj = LoadPDFDocument(file, modParams, ref documentHasBeenOpened);

                if (docObj == null)
                {
                    Extension.HandleError(activity, actionParamsIndex, "", "", !param_hide_findings, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), file, null);
                    return;
                }

                if (docObj is string && (docObj as string).Equals("file not found"))
                {
                    return;
                }

                if (docObj is PDFEx)
                {
                    // IFilter-does-not-work workaround!
                    _pdfiumExtension.pdfium_GetBookmarksByAction(activity, modParams);
                    return;
                }

                pdidoc = (PDIDocument)docObj;

                #region Scan bookmarks
                // The scan uses the unknown flag as its mask with no excessive-usage or deep scan.
                // The entries are cached, so a later FindBookmarks call on the same file reuses
                // this list.
                GetBookmarks(file, pdidoc, LinkType.unknown, false, false, ref listBookmarks, param_process_multi_actions, report_file_encrypted, param_case_sensitive);
                try
                {
                    if (documentHasBeenOpened)
                        pdidoc.Close();
                }
                catch
                {
                }

                AddFileToCachedBookmarkList(file);
                foreach (var item in listBookmarks)
                {
                    UpdateCachedBookmarkList(file, item);
                }
                #endregion
            }

            XmlDocument xml = new XmlDocument();
            xml.AppendChild(Automator.Globals.XmlHelper.Child(xml, "root"));

            foreach (var item in listBookmarks)
            {
                bool match = false;
                // Entries with an empty action never match, even with "*".
                if (!string.IsNullOrEmpty(item.Action))
                {
                    try
                    {
                        if (action_types.Equals("*"))
                        {
                            match = true;
                        }
                        else if(Regex.IsMatch(item.Action, action_types, RegexOptions.IgnoreCase))
                        {
                            match = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An invalid action_types regex throws on every entry; each exception is
                        // logged and the entry counts as a non-match.
                        Logger.Error(ex.Message, ex);
                    }
                }

                if (match)
                {
                    if (string.IsNullOrEmpty(search_javascript_for) || (!string.IsNullOrEmpty(item.JSCode) && item.JSCode.Contains(search_javascript_for)))
                    {
                        if (!param_hide_findings)
                            Extension.Finding(activity, actionParamsIndex, "Bookmarks with specified action type(s)", false, file, item.Name, item.Action);
                        if (!string.IsNullOrEmpty(param_save_result_to))
                            AddLinkToVar(xml, item, true);
                    }
                }
            }

            if(!string.IsNullOrEmpty(param_save_result_to))
            {
                Extension.SetVariable(param_save_result_to, param_save_result_to + "_");
                Extension.SetVariable(param_save_result_to + "_", xml.OuterXml);
            }


            // On cache hits documentHasBeenOpened is still false and pdidoc is null, so Close is
            // skipped.
            try
            {
                if (documentHasBeenOpened)
                    pdidoc.Close();
            }
            catch
            {
            }
        }
        #endregion

        #region CheckBookmarkTotalThresholds

        /// <summary>
        /// Opens no document; it compares a total collected from earlier scans against threshold.
        /// If link_type does not parse, Enum.TryParse leaves the enum's default value in lt. When
        /// lt is notset, the "#" totals of both extensions are summed. Otherwise distinct bookmark
        /// IDs carrying any flag of lt are counted per file in both caches. A non-numeric threshold
        /// stays -1, so any count of 0 or more is reported.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{5701F5F3-62D1-4B95-BB2A-2D6DE7B6BB12}", Category = "PDF", Subject = "Bookmarks", Check = "Bookmark totals", Parameters = "link_type,threshold,save_result_to,hide_findings", LicKey = "PDF")]
        public void CheckBookmarkTotalThresholds(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            #region Get parameter values

            var actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[actionParamsIndex].ActionParameters;
            var link_type = Extension.GetParamResolved(P_LINK_TYPE, actionParams, modParams);
            var total_threshold = Extension.GetParamResolved(P_THRESHOLD, actionParams, modParams);

            var param_hide_findings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", actionParams, modParams, onDemandPullOnly: false, "false"));
            var param_save_result_to = Extension.GetParamResolved("save_result_to", actionParams, modParams, onDemandPullOnly: false, "");

            // The variable is preset to "0", so it reads "0" whenever the total does not exceed
            // the threshold.
            if (!string.IsNullOrEmpty(param_save_result_to))
                Extension.SetVariable(param_save_result_to, "0");

            int nTotalThreshold = -1;

            if (Misc.IsNumeric(total_threshold))
                nTotalThreshold = int.Parse(total_threshold);

            LinkType lt = LinkType.notset;
            Enum.TryParse(link_type, out lt);
            #endregion

            // The note is shown when baseline optimization is on and a previous cache exists.
            if(_runtimeData.Get<bool>("r_baseline_optimization_enabled", false) && _runtimeData.Get<XmlDocument>("r_baseline_optimization_previous_cache", null) != null)
            {
                if(!param_hide_findings)
                    Extension.Info(activity, actionParamsIndex, null, "Attention!", true, I18N.AddWrapper("i18n_txt_rpt_baseline_note"));
            }
            long count = 0;
            if(lt.Equals(LinkType.notset))
            {
                try
                {
                    long totalBookmarks = 0L;
                    if (_linkTotals != null && _linkTotals.ContainsKey("#"))
                        totalBookmarks = _linkTotals["#"][0];
                    if (_pdfiumExtension != null && _pdfiumExtension._linkTotals != null && _pdfiumExtension._linkTotals.ContainsKey("#"))
                        totalBookmarks += _pdfiumExtension._linkTotals["#"][0];

                    // For example, with threshold 100, a "#" total of 80 here and 30 in the pdfium
                    // extension gives 110, which exceeds 100 and is reported as "110".
                    if (totalBookmarks > nTotalThreshold)
                    {
                        if (!param_hide_findings)
                            Extension.Finding(activity, actionParamsIndex, I18N.AddWrapper("i18n_txt_rpt_pdf_total"), false, totalBookmarks + "");

                        if (!string.IsNullOrEmpty(param_save_result_to))
                            Extension.SetVariable(param_save_result_to, totalBookmarks + "");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Error getting bookmark totals", ex);
                }
                return;
            }
            else
            {
                count = 0;
                foreach (var item in _listBookmarks)
                {
                    // The ID list starts fresh for each file, so ID 5 in two different files
                    // counts twice, while two entries with ID 5 in one file count once.
                    List<int> listIDsForMatch = new List<int>();
                    foreach (var link in item.Value)
                    {
                        if((link.LinkType & lt) != 0 && !listIDsForMatch.Contains(link.ID))
                        {
                            ++count;
                            listIDsForMatch.Add(link.ID);
                        }
                    }
                }

                if(_pdfiumExtension._listBookmarks != null)
                {
                    foreach (var item in _pdfiumExtension._listBookmarks)
                    {
                        List<int> listIDsForMatch = new List<int>();
                        foreach (var link in item.Value)
                        {
                            if ((link.LinkType & lt) != 0 && !listIDsForMatch.Contains(link.ID))
                            {
                                ++count;
                                listIDsForMatch.Add(link.ID);
                            }
                        }
                    }
                }
                if (count > nTotalThreshold)
                {
                    if (!param_hide_findings)
                        Extension.Finding(activity, actionParamsIndex, I18N.AddWrapper("i18n_txt_rpt_pdf_total"), false, count + "");

                    if (!string.IsNullOrEmpty(param_save_result_to))
                        Extension.SetVariable(param_save_result_to, count + "");
                }
            }
        }
        #endregion

        #region CheckBookmarkExistence

        /// <summary>
        /// Only looks at documents with more pages than page_threshold (default 10), and reports at
        /// most one of three cases. The document has no outline, or its bookmark entries are all
        /// external links, or it has fewer distinct bookmarks than bookmarks_min_count (default 1).
        /// Unlike the other checks, the document is always loaded, because HasOutline and PageCount
        /// come from it even when the bookmarks are already cached.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{90D72EC9-7EB9-4E91-89CE-D7FED2AD36C7}", Category = "PDF", Subject = "Bookmarks", Check = "Bookmarks existence", Parameters = "pdf,ignore_file_list,page_threshold,bookmarks_min_count,show_ignored,include_encrypted,hide_findings,save_result_to,report_text", LicKey = "PDF")]
        public void CheckBookmarkExistence(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            #region Get parameter values

            var actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[actionParamsIndex].ActionParameters;
            var file = Extension.GetParamResolved(P_PDF, actionParams, modParams);
            var ignore_file_list = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            var page_threshold = Extension.GetParamResolved("page_threshold", actionParams, modParams);
            var count_threshold = Extension.GetParamResolved("bookmarks_min_count", actionParams, modParams);

            var param_show_ignored = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            var report_file_encrypted = Misc.BoolFromString(Extension.GetParam("include_encrypted", actionParams, modParams, "false"));

            var param_hide_findings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", actionParams, modParams, onDemandPullOnly: false, "false"));
            var param_save_result_to = Extension.GetParamResolved("save_result_to", actionParams, modParams, onDemandPullOnly: false, "").Trim();
            var param_report_text = Extension.GetParamResolved("report_text", actionParams, modParams, onDemandPullOnly: false, "").Trim();

            var param_process_multi_actions = Misc.BoolFromString(Extension.GetParamResolved("process_multi_actions", actionParams, modParams, onDemandPullOnly: false, "false"));

            var param_case_sensitive = Extension.GetParamResolved("case_sensitive", actionParams, modParams, onDemandPullOnly: false, "");

            if (!string.IsNullOrEmpty(param_save_result_to))
                Extension.SetVariable(param_save_result_to, "");
            #endregion

            // Non-numeric page and count values leave the defaults of 10 pages and 1 bookmark.
            int pageLimit = 10;
            if (Misc.IsNumeric(page_threshold))
                pageLimit = int.Parse(page_threshold);

            int bookmark_min_count = 1;
            if (Misc.IsNumeric(count_threshold))
                bookmark_min_count = int.Parse(count_threshold);

            if (IgnoreThisDocument(activity, actionParamsIndex, file, ignore_file_list, param_show_ignored))
                return;

            if (!file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            if (activity.IsTest)
                return;
            List<LinkInfo> listBookmarks;
            listBookmarks = new List<LinkInfo>();

            var documentHasBeenOpened = false;
            PDIDocument pdidoc = null;

            // This call passes an extra true argument that the other checks do not pass.
            var docObj = LoadPDFDocument(file, modParams, ref documentHasBeenOpened, true);

            if (docObj == null)
            {
                Extension.HandleError(activity, actionParamsIndex, "", "", !param_hide_findings, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), file, null);
                // A leading "!" marks the saved value as a load failure rather than a finding.
                if(!string.IsNullOrEmpty(param_save_result_to))
                    Extension.SetVariable(param_save_result_to, "!File could not be loaded.");
                return;
            }

            if (docObj is string && (docObj as string).Equals("file not found"))
            {
                if (!string.IsNullOrEmpty(param_save_result_to))
                    Extension.SetVariable(param_save_result_to, "!File could not be loaded.");

                return;
            }

            if (docObj is PDFEx)
            {
                // IFilter-does-not-work workaround!
                _pdfiumExtension.pdfium_CheckBookmarkExistence(activity, modParams);
                return;
            }

            pdidoc = (PDIDocument)docObj;
            #region Scan bookmarks
            // Scanning happens only on a cache miss. The checks below read _listBookmarks[file],
            // not the local listBookmarks.
            if (!_listBookmarks.ContainsKey(file))
            {
                GetBookmarks(file, pdidoc, LinkType.unknown, false, false, ref listBookmarks, param_process_multi_actions, report_file_encrypted, param_case_sensitive);

                AddFileToCachedBookmarkList(file);
                foreach (var item in listBookmarks)
                {
                    UpdateCachedBookmarkList(file, item);
                }
            }

            #endregion

            if (pdidoc != null)
            {
                // Documents with pageLimit pages or fewer produce no finding. With pageLimit 10,
                // an 11-page document without an outline saves "no bookmarks|11".
                if (!pdidoc.HasOutline() && pdidoc.PageCount > pageLimit)
                {
                    {
                        if (!string.IsNullOrEmpty(param_save_result_to))
                        {
                            Extension.SetVariable(param_save_result_to, "no bookmarks" + "|" + pdidoc.PageCount);
                        }

                        if (!param_hide_findings && string.IsNullOrEmpty(param_report_text))
                            Extension.FindingPDF(activity, actionParamsIndex, file, null, actionFailed: false, file, pdidoc.PageCount + "");
                        if (!param_hide_findings && !string.IsNullOrEmpty(param_report_text))
                            Extension.FindingPDF(activity, actionParamsIndex, file, null, actionFailed: false, file, param_report_text);
                    }
                }
                else if (pdidoc.HasOutline() && pdidoc.PageCount > pageLimit)
                {
                    // The external-only test runs before the minimum count test, so a document
                    // whose entries are all external is reported as such even if it also has too
                    // few bookmarks.
                    bool hasInternalLink = false;
                    // Entries of one bookmark share an ID, so bookmarks are counted by distinct ID.
                    int bookmarkCount = _listBookmarks[file].Select(l => l.ID).Distinct().Count();
                    foreach (var item in _listBookmarks[file])
                    {
                        if (item.IsInternalLink)
                        {
                            hasInternalLink = true;
                            break;
                        }
                    }

                    // With no internal link, the finding is reported with actionFailed true and a
                    // fixed message, unless report_text replaces the message.
                    if(!hasInternalLink)
                    {
                        if (!string.IsNullOrEmpty(param_save_result_to))
                        {
                            Extension.SetVariable(param_save_result_to, "only external bookmarks");
                        }

                        if (!param_hide_findings && string.IsNullOrEmpty(param_report_text))
                            Extension.FindingPDF(activity, actionParamsIndex, file, "Bookmarks exist, but all of them are external ones", actionFailed: true, file, pdidoc.PageCount + "");
                        if (!param_hide_findings && !string.IsNullOrEmpty(param_report_text))
                            Extension.FindingPDF(activity, actionParamsIndex, file, null, actionFailed: false, file, param_report_text);
                    }
                    else if (bookmarkCount < bookmark_min_count)
                    {
                        if (!string.IsNullOrEmpty(param_save_result_to))
                        {
                            Extension.SetVariable(param_save_result_to, "too few bookmarks" + "|" + bookmarkCount);
                        }

                        if (!param_hide_findings && string.IsNullOrEmpty(param_report_text))
                            Extension.FindingPDF(activity, actionParamsIndex, file, null, actionFailed: false, file, bookmarkCount + "");
                        if (!param_hide_findings && !string.IsNullOrEmpty(param_report_text))
                            Extension.FindingPDF(activity, actionParamsIndex, file, null, actionFailed: false, file, param_report_text);
                    }
                }
            }

            // documentHasBeenOpened decides whether this method closes the document; exceptions
            // from Close are discarded.
            try
            {
                if (documentHasBeenOpened)
                    pdidoc.Close();
            }
            catch
            {
            }
        }
        #endregion
        #endregion
    }
}
