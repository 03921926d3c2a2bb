/*
 * Exposes three workflow actions that inspect link annotations in PDF documents. FindHyperlinks
 * reports the links of one file that pass type, destination and syntax filters, or only checks the
 * file's link count against a threshold. GetHyperlinksByAction reports the links of one file by
 * action type, and CheckLinkTotalThresholds compares totals across documents. The two per-file
 * actions share the _listHyperlinks cache: on a miss they load the document, walk each page's
 * annotations through GetHyperlinks and ProcessHyperlink, then store the list so later calls for
 * the same file skip loading. When loading returns a PDFEx object, the work goes to the pdfium
 * extension's matching method. CheckLinkTotalThresholds opens no document and reads only
 * _linkTotals and the cached lists of both extensions, so its counts cover documents already
 * scanned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml;
using System.Text.RegularExpressions;
using System.Dynamic;

using ZALVAVIA.Automator.Globals;
using ZALVAVIA.Automator.Models;
using Patagames.Pdf.Net;
using Zalvavia.YAPP;
using Patagames.Pdf.Net.Exceptions;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using Common.Logging;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDF
    {
        /// <summary>
        /// Reports each distinct link that passes the type filters, the destination regex and the
        /// invalid-syntax regex. When type_list contains "excessiveusage", it instead reports only
        /// whether the document's link count exceeds the threshold. Counts and an XML report can be
        /// stored in variables.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{CB5B5E4A-D1C0-4BFF-90ED-64E5C91D6F64}", Category = "PDF", Subject = "Hyperlinks",
            Check = "Find Hyperlinks", Parameters = "pdf,ignore_file_list,type_list,threshold,weblink_pattern,deep_tree_scan,show_ignored,invalid_link_syntax,save_count_to,include_encrypted,destination_pattern,save_matching_count_to,hide_findings,save_result_to", LicKey = "PDF")]
        public void FindHyperlinks(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int indProc = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> pars = activity.Implementations[indProc].ActionParameters;
            // external in
            string file = Extension.GetParamResolved(P_PDF, pars, modParams, false);  // file is required
            string ignoreFiles = Extension.GetParam(P_IGNORE_FILE_LIST, pars, modParams);
            string linkType = Extension.GetParamResolved(P_TYPE_LIST, pars, modParams, false);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", pars, modParams, "false"));
            bool includeEncrypted = Misc.BoolFromString(Extension.GetParam("include_encrypted", pars, modParams, "false"));
            bool processMultiActions = Misc.BoolFromString(Extension.GetParam("process_multi_actions", pars, modParams, "false"));
            
            string threshold = Extension.GetParamResolved(P_THRESHOLD, pars, modParams, false, "30000");
            // A parameter that resolves to an empty string still replaces the default, so the
            // default is restored here; the value is parsed only in the totals-only branch below.
            if (string.IsNullOrEmpty(threshold)) threshold = "30000";
            string saveCount = Extension.GetParamResolved("save_count_to", pars, modParams, false, "");
            string saveMatchingCount = Extension.GetParamResolved("save_matching_count_to", pars, modParams, false, "");

            bool deepTreeScan = Misc.BoolFromString(Extension.GetParamResolved("deep_tree_scan", pars, modParams, false, "false"));

            // internal use
            string linkWatch = "";
            linkWatch = Extension.GetParamResolved("weblink_pattern", pars, modParams, true, linkWatch);
            // With no pattern given, the shared r_weblink_pattern variable is used, falling back
            // to a built-in expression for http, https and file URLs and email-like addresses.
            if (string.IsNullOrEmpty(linkWatch)) linkWatch = Extension.GetVariable<string>("r_weblink_pattern", "^(?i)https://|^(?i)http://|[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\\.(?:[a-zA-Z]{2}|(?i)com|org|net|edu|gov|mil|biz|info|mobi|name|aero|asia|jobs|museum)$|^(?i)file://");

            string invalidLink = Extension.GetParamResolved("invalid_link_syntax", pars, modParams, true, "");
            string destPattern = Extension.GetParamResolved("destination_pattern", pars, modParams, true, "");

            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", pars, modParams, false, "false"));

            string saveResultTo = Extension.GetParamResolved("save_result_to", pars, modParams, false, "").Trim();
            string caseSensitive = Extension.GetParamResolved("case_sensitive", pars, modParams, false, "");

            if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo, ""); // clear the variable

            lock (ThisLock)
            {
                // The pattern is written back under ThisLock, and the variable persists, so a
                // pattern passed once becomes the fallback for later calls that give none.
                Extension.SetVariable<string>("r_weblink_pattern", linkWatch);
            }

            if (IgnoreThisDocument(activity, indProc, file, ignoreFiles, showIgnored)) return;

            // Ignored files and non-.pdf paths return before any parsing; the check ignores case,
            // so "Report.PDF" passes.
            if (!file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)) return;

            // Each filter collects LinkType flags: inclFilter needs any shared bit, reqFilter
            // needs all of its bits and exclFilter needs none; notset marks a filter as unused in
            // the checks of the reporting loop.
            LinkType inclFilter = LinkType.notset;
            LinkType reqFilter = LinkType.notset;
            LinkType exclFilter = LinkType.notset;

            bool totalsOnly = linkType.Contains("excessiveusage");

            // For a list "A,+B,-C", A and B go into inclFilter, B also into reqFilter, and C only
            // into exclFilter. Enum.Parse throws on a name that is not a LinkType member, so a bad
            // entry stops the action here. An empty list or "*" leaves all three filters unset.
            if (!totalsOnly && !string.IsNullOrEmpty(linkType) && !linkType.Equals("*"))
            {
                string[] types = linkType.Split(',');
                foreach (string lt in types)
                {
                    if (!lt.StartsWith("-"))
                    {
                        if (lt.StartsWith("+"))
                            inclFilter |= (LinkType)Enum.Parse(typeof(LinkType), lt.Substring(1));
                        else
                            inclFilter |= (LinkType)Enum.Parse(typeof(LinkType), lt);
                    }

                    if (lt.StartsWith("+")) reqFilter |= (LinkType)Enum.Parse(typeof(LinkType), lt.Substring(1));

                    if (lt.StartsWith("-")) exclFilter |= (LinkType)Enum.Parse(typeof(LinkType), lt.Substring(1));
                }
            }

            // Test runs stop after the filters are parsed, so type names are still checked but no
            // document is opened.
            if (activity.IsTest)
            {
                return;
            }

            bool createdDoc = false;
            PDIDocument doc = null;
            List<LinkInfo> hyperlinks;
            if (_listHyperlinks.ContainsKey(file))
            {
                // A cache hit reuses the cached list object itself, so the destproblem flags set
                // below on its entries stay in the cache for later calls.
                hyperlinks = _listHyperlinks[file];
            }
            else
            {
                hyperlinks = new List<LinkInfo>();

                // The result can be null (open failed), the string "file not found" (silent
                // return), a PDFEx (pdfium path) or a PDIDocument; createdDoc is set by ref to
                // show whether this call opened the document and must close it.
                var res = LoadPDFDocument(file, modParams, ref createdDoc, true);
                if (res == null)
                {
                    Extension.HandleError(activity, indProc, "", "", !hideFindings, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), file, null);
                    return;
                }

                if (res is string && (res as string).Equals("file not found")) return;

                if (res is PDFEx)
                {
                    // The pdfium method reads the parameters again from activity and modParams, so
                    // none of the values resolved above are passed on.
                    _pdfiumExtension.pdfium_FindHyperlinks(activity, modParams);
                    return;
                }

                doc = (PDIDocument)res;

                // Every link is extracted, so the cached list serves any later call; the type
                // filters are applied later, per link, in the reporting loop.
                this.GetHyperlinks(doc, file, LinkType.unknown, false, deepTreeScan, ref hyperlinks, processMultiActions, includeEncrypted, caseSensitive);

                try
                {
                    // When destination checks follow, the document stays open for
                    // TestLinkDestination and is closed after them.
                    if (createdDoc && !linkType.Contains("destproblem")) doc.Close();
                }
                catch { }

                // Every entry is written to the cache, so GetHyperlinksByAction and later calls
                // for this file reuse the same list.
                AddFileToCachedHyperlinkList(file);
                foreach (var link in hyperlinks)
                {
                    UpdateCachedHyperlinkList(file, link);
                }
            }

            // Destination checks run on every call whose type list names destproblem, cache hits
            // included; doc is then still null and has to be obtained here.
            if (linkType.Contains("destproblem"))
            {
                // this will check each individual link
                if (doc == null)
                {
                    // if doc within pdfmodel, use that instead of opening the document
                    createdDoc = false;
                    // A document passed in modParams under P_PDIDOCUMENT belongs to the caller, so
                    // createdDoc stays false and the close below skips it.
                    if (modParams == null || !modParams.ContainsKey(P_PDIDOCUMENT))
                    {
                        doc = TryLoadPDF(file);
                        if (doc == null) return;
                        createdDoc = true;
                    }
                    else
                    {
                        doc = (PDIDocument)(modParams[P_PDIDOCUMENT].Value);
                    }
                }
                // this is a time consuming step
                List<LinkInfo> tmpHyperlinks = new List<LinkInfo>();
                // Sorting a copy leaves the cached list in its original order, which the ID-run
                // count and the report order below rely on.
                foreach(var h in hyperlinks) tmpHyperlinks.Add(h); // tmpHyperlinks holds references to the same objects
                if (Extension.GetVariable<bool>("r_bool_sort_links_before_destination_check", true))
                {
                    tmpHyperlinks.Sort(Sort_LinkInfo);
                }
                foreach (var link in tmpHyperlinks)
                {
                    if (!TestLinkDestination(file, link, doc, deepTreeScan))
                    {
                        // The destproblem bit is added with OR, so the link keeps its other type
                        // bits and can be picked by a type list that names destproblem.
                        link.LinkType |= LinkType.destproblem;
                    }
                }
                RemovePDICacheForThread();
            }

            try
            {
                // Closes the document only if this call opened it; errors while closing are
                // ignored so that reporting still runs.
                if (createdDoc) doc.Close();
            }
            catch { }

            int findingCount = 0;
            XmlDocument xmlReport = new XmlDocument();
            xmlReport.AppendChild(XmlHelper.Child(xmlReport, "root"));

            // how many different links are there? A link can be contained more than once with different action types
            int linksCount = 0;
            // Counting a new link whenever the ID changes relies on entries for one link being
            // adjacent; IDs 1,1,2,3,3 give linksCount 3.
            int link_id = -1;
            foreach (var hyperlink in hyperlinks)
            {
                if (hyperlink.ID != link_id) linksCount++;
                link_id = hyperlink.ID;
            }

            if (!totalsOnly)
            {
                int iProgress = 0;
                int iDone = 0;
                // These lists hold IDs already reported, so each link yields at most one type
                // finding and one syntax finding, however many action entries share its ID.
                List<int> processed_ok = new List<int>();
                List<int> processed_destproblem = new List<int>();

                foreach (LinkInfo hyperlink in hyperlinks)
                {
                    iProgress++;
                    iDone++;
                    if (iProgress == 100)
                    {
                        iProgress = 0;
                        activity.ReportProgress(System.IO.Path.GetFileName(file) + " (" + iDone.ToString() + "/" + linksCount.ToString() + ")", -1, -1);
                    }

                    // Example: a link flagged A|C with type list "A,-C" passes inclFilter but
                    // fails exclFilter, so it is not reported. An empty type list blocks every
                    // link except through "*" below.
                    bool proceed = !string.IsNullOrEmpty(linkType);
                    if (inclFilter != LinkType.notset) proceed = proceed && ((inclFilter & hyperlink.LinkType) != 0);
                    if (reqFilter != LinkType.notset) proceed = proceed && ((reqFilter & hyperlink.LinkType) == reqFilter);
                    if (exclFilter != LinkType.notset) proceed = proceed && ((exclFilter & hyperlink.LinkType) == 0);

                    // When invalid_link_syntax is set, the type-based report is skipped unless the
                    // list is "*", and only the syntax check below reports.
                    proceed = proceed && string.IsNullOrEmpty(invalidLink);

                    if (!string.IsNullOrEmpty(destPattern))
                    {
                        // The destination pattern only filters links that have a FullTargetPath;
                        // links without a target path are not excluded by it.
                        if (!string.IsNullOrEmpty(hyperlink.FullTargetPath))
                        {
                            var isMatch = Regex.IsMatch(hyperlink.FullTargetPath, destPattern);
                            proceed &= isMatch;
                        }
                    }

                    // A type list of exactly "*" reports every link, whatever the other filters
                    // decided.
                    if (proceed || linkType.Equals("*"))
                    {
                        if (!processed_ok.Contains(hyperlink.ID))
                        {
                            // Page numbers are zero-padded to six digits, so page 12 becomes
                            // "000012" and text order matches page order.
                            if (!hideFindings) Extension.FindingPDF(activity, indProc, file, null, false, file, hyperlink.Page.ToString("000000"), hyperlink.Target);

                            if (!string.IsNullOrEmpty(saveResultTo)) AddLinkToVar(xmlReport, hyperlink, false);

                            findingCount++;
                            processed_ok.Add(hyperlink.ID);
                        }
                    }

                    if (!string.IsNullOrEmpty(invalidLink))
                    {
                        if (!string.IsNullOrEmpty(hyperlink.DestRaw))
                        {
                            string invalidLinkCheck = hyperlink.DestRaw;
                            // The raw destination is cut at its first NUL character, so "abc\0xyz"
                            // is matched as "abc".
                            if (invalidLinkCheck.Contains("\0"))
                                invalidLinkCheck = invalidLinkCheck.Substring(0, invalidLinkCheck.IndexOf("\0"));
                            if (Regex.IsMatch(invalidLinkCheck, invalidLink))
                            {
                                if (!processed_destproblem.Contains(hyperlink.ID)) // the link object may be processed in previous step, now, we will give it a pass and let it be "destproblem"
                                {
                                    if (!hideFindings) Extension.FindingPDF(activity, indProc, file, I18N.AddWrapper("i18n_txt_rpt_pdf_hyperlink_format_problem"), false, file, hyperlink.Page.ToString("000000"), invalidLinkCheck);

                                    if (!string.IsNullOrEmpty(saveResultTo)) AddLinkToVar(xmlReport, hyperlink, false);

                                    processed_destproblem.Add(hyperlink.ID);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // check document for excessive hyperlinks
                int threshold_value = 30000;
                // A non-numeric threshold keeps 30000.
                if (Misc.IsNumeric(threshold)) threshold_value = Convert.ToInt32(threshold);
                if (!hideFindings)
                {
                    // The finding needs the count above the threshold and at least two slots in
                    // the file's _linkTotals entry; slot 1 is the value reported.
                    if (linksCount > threshold_value && _linkTotals.ContainsKey(file) && _linkTotals[file].Length > 1)
                    {
                        // A threshold of 0 or less uses the plain "with links" wording instead of
                        // naming the limit.
                        string thresholdRule = (threshold_value > 0) ? I18N.AddWrapper("i18n_txt_rpt_pdf_link_threshold", threshold_value.ToString()) : I18N.AddWrapper("i18n_txt_rpt_pdf_with_links");
                        Extension.FindingPDF(activity, indProc, file, thresholdRule, false, file, _linkTotals[file][1].ToString());
                    }

                    long total_links = 0;
                    // The overall total adds the "#" entries of this extension and of the pdfium
                    // extension, so documents read by either loader are counted.
                    if (_linkTotals.ContainsKey("#") && _linkTotals["#"].Length > 1) total_links = _linkTotals["#"][1];
                    if (_pdfiumExtension._linkTotals != null && _pdfiumExtension._linkTotals.ContainsKey("#") && _pdfiumExtension._linkTotals["#"].Length > 1) total_links += _pdfiumExtension._linkTotals["#"][1];

                    _runtimeData.Reporting.UpdateInfo(activity.GUID, I18N.L10N("i18n_txt_rpt_pdf_links_total"), new string[] { total_links.ToString() });
                }
            }

            // saveCount receives the distinct link count; saveMatchingCount counts only
            // type-filter findings, not syntax findings, and stays 0 in totals-only mode.
            if (!string.IsNullOrEmpty(saveCount)) Extension.SetVariable<string>(saveCount, linksCount.ToString());
            if (!string.IsNullOrEmpty(saveMatchingCount)) Extension.SetVariable<string>(saveMatchingCount, findingCount.ToString());
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                // to reference, base variable is still kept, but in hidden format
                Extension.SetVariable<string>(saveResultTo, saveResultTo + "_");
                // For save_result_to "links", the variable links holds "links_" and links_ holds
                // the XML report rooted at "root".
                Extension.SetVariable<string>(saveResultTo + "_", xmlReport.OuterXml);
            }
        }

        /// <summary>
        /// action requires threshold, link_type
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="modParams"></param>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{DF390977-E759-43B4-AF24-2972EBADA845}", Category = "PDF", Subject = "Hyperlinks",
            Check = "Hyperlink totals", Parameters = "link_type,threshold,save_result_to,hide_findings", LicKey = "PDF")]
        public void CheckLinkTotalThresholds(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Finds the overall link total, or the number of distinct cached links having any bit
            // of link_type, and reports it when it exceeds the threshold, storing it in
            // save_result_to.
            int indProc = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> pars = activity.Implementations[indProc].ActionParameters;

            string thresholdType = Extension.GetParamResolved(P_LINK_TYPE, pars, modParams, false);
            string threshold = Extension.GetParamResolved(P_THRESHOLD, pars, modParams, false);
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", pars, modParams, false, "false"));

            string saveResultTo = Extension.GetParamResolved("save_result_to", pars, modParams, false, "");
            // The result variable starts at "0" and is replaced only when the threshold is
            // exceeded.
            if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable<string>(saveResultTo, "0"); // clear the variable

            int threshold_value = -1;
            // A non-numeric threshold leaves -1, so any total of 0 or more is reported.
            if (Misc.IsNumeric(threshold)) threshold_value = Int32.Parse(threshold);
            LinkType criteria = LinkType.notset;
            // Unlike the Enum.Parse calls in FindHyperlinks, an unknown type name does not throw
            // here; the return value of TryParse is not checked.
            Enum.TryParse<LinkType>(thresholdType, out criteria);

            if (_runtimeData.Get<bool>("r_baseline_optimization_enabled", false))
            {
                var _baseline_optimization_previous_link_totals = _runtimeData.Get<XmlDocument>("r_baseline_optimization_previous_cache", null);
                if (_baseline_optimization_previous_link_totals != null)
                {
                    // The baseline note is informational only and does not change how the totals
                    // below are computed.
                    if (!hideFindings) Extension.Info(activity, indProc, null, "Attention!", true, I18N.AddWrapper("i18n_txt_rpt_baseline_note"));
                }
            }

            long overallTotal = 0;
            if (criteria.Equals(LinkType.notset))
            {
                try
                {
                    long total = 0;
                    // Reading slot 1 throws when the "#" entry has fewer than two slots; the catch
                    // logs it and no finding is made.
                    if (_linkTotals != null && _linkTotals.ContainsKey("#")) total = _linkTotals["#"][1];
                    if (_pdfiumExtension != null && _pdfiumExtension._linkTotals != null && _pdfiumExtension._linkTotals.ContainsKey("#")) total += _pdfiumExtension._linkTotals["#"][1];
                    if (total > threshold_value)
                    {
                        if (!hideFindings) Extension.Finding(activity, indProc, I18N.AddWrapper("i18n_txt_rpt_pdf_total"), false, total.ToString());

                        if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable<string>(saveResultTo, total.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Error getting hyperlink totals", ex);
                }
            }
            else
            {
                overallTotal = 0;
                foreach (var linkset in _listHyperlinks)
                {
                    // processed is reset for each file, so one ID is counted once per file even if
                    // several entries share it; IDs in different files are counted separately.
                    List<int> processed = new List<int>();
                    foreach (var link in linkset.Value)
                    {
                        if ((link.LinkType & criteria) != 0 && !processed.Contains(link.ID))
                        {
                            overallTotal++;
                            processed.Add(link.ID);
                        }
                    }
                }

                // Cached lists from the pdfium extension are counted the same way and added to
                // overallTotal.
                if(_pdfiumExtension._listHyperlinks != null)
                {
                    foreach(var linkset in _pdfiumExtension._listHyperlinks)
                    {
                        List<int> processed = new List<int>();
                        foreach(var link in linkset.Value)
                        {
                            if((link.LinkType & criteria) != 0 && !processed.Contains(link.ID))
                            {
                                overallTotal++;
                                processed.Add(link.ID);
                            }
                        }
                    }
                }

                // The comparison is strictly greater, so a total equal to the threshold is not
                // reported.
                if (overallTotal > threshold_value)
                {
                    if (!hideFindings) Extension.Finding(activity, indProc, I18N.AddWrapper("i18n_txt_rpt_pdf_total"), false, overallTotal.ToString());

                    if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable<string>(saveResultTo, overallTotal.ToString());
                }
            }
        }


        /// <summary>
        /// reports hyperlinks whose action type matches the given pattern
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="modParams"></param>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{AA192E35-AE3B-4032-ABC5-BC2CE2E75C09}", Category = "PDF", Subject = "Hyperlinks",
            Check = "Hyperlinks, by Action type", Parameters = "pdf,ignore_file_list,show_ignored,action_types,include_encrypted,search_javascript_for,hide_findings,save_result_to", LicKey = "PDF")]
        public void GetHyperlinksByAction(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Reports each cached entry whose Action matches the action_types regex, ignoring
            // case, or any non-empty Action when the value is "*". When search_javascript_for is
            // set, the entry's JSCode must also contain it. Entries are not deduplicated by ID, so
            // a link with several matching actions is reported once per entry.
            int indProc = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> pars = activity.Implementations[indProc].ActionParameters;

            string file = Extension.GetParamResolved(P_PDF, pars, modParams, false);  // file is required
            string ignoreFiles = Extension.GetParam(P_IGNORE_FILE_LIST, pars, modParams, "");
            string actionTypes = Extension.GetParamResolved("action_types", pars, modParams, false, "");
            string javascriptFilter = Extension.GetParamResolved("search_javascript_for", pars, modParams, false, "");
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", pars, modParams, "false"));
            bool includeEncrypted = Misc.BoolFromString(Extension.GetParam("include_encrypted", pars, modParams, "false"));
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", pars, modParams, false, "false"));
            string saveResultTo = Extension.GetParamResolved("save_result_to", pars, modParams, false, "").Trim();
            bool processMultiActions = Misc.BoolFromString(Extension.GetParam("process_multi_actions", pars, modParams, "false"));
            string caseSensitive = Extension.GetParamResolved("case_sensitive", pars, modParams, false, "");

            if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo, ""); // clear the variable

            if (IgnoreThisDocument(activity, indProc, file, ignoreFiles, showIgnored)) return;
            if (!file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)) return;

            bool createDoc = false;
            PDIDocument doc = null;
            List<LinkInfo> hyperlinks;
            if (_listHyperlinks.ContainsKey(file))
            {
                hyperlinks = _listHyperlinks[file];
            }
            else
            {
                hyperlinks = new List<LinkInfo>();

                // As in FindHyperlinks, the result is null, "file not found", a PDFEx for the
                // pdfium path or a PDIDocument; createDoc shows whether this call must close it.
                var res = LoadPDFDocument(file, modParams, ref createDoc, true);
                if (res == null)
                {
                    Extension.HandleError(activity, indProc, "", "", !hideFindings, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), file, null);
                    return;
                }

                if (res is string && (res as string).Equals("file not found")) return;

                if (res is PDFEx)
                {
                    _pdfiumExtension.pdfium_GetHyperlinksByAction(activity, modParams);
                    return;
                }

                doc = (PDIDocument)res;

                // deepTreeScan is always false here, and the cache is shared with FindHyperlinks,
                // so whichever action reads a file first sets the scan depth of its cached list.
                this.GetHyperlinks(doc, file, LinkType.unknown, false, false, ref hyperlinks, processMultiActions, includeEncrypted, caseSensitive);

                try
                {
                    if (createDoc) doc.Close();
                }
                catch { }

                AddFileToCachedHyperlinkList(file);
                foreach (var link in hyperlinks)
                {
                    UpdateCachedHyperlinkList(file, link);
                }
            }

            XmlDocument xmlReport = new XmlDocument();
            xmlReport.AppendChild(XmlHelper.Child(xmlReport, "root"));
            foreach (var hyperlink in hyperlinks)
            {
                var hyperlinkFiltered = false;
                // Entries with an empty Action never match, even with "*".
                if (!string.IsNullOrEmpty(hyperlink.Action))
                {
                    try
                    {
                        // An invalid action_types regex throws, and the catch logs it and leaves
                        // the entry unmatched, so the loop goes on.
                        if (actionTypes.Equals("*"))
                        {
                            hyperlinkFiltered = true;
                        }
                        else if (Regex.IsMatch(hyperlink.Action, actionTypes, RegexOptions.IgnoreCase))
                        {
                            hyperlinkFiltered = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message, ex);
                    }
                }

                if (hyperlinkFiltered)
                {
                    // The JavaScript text check is an ordinal, case-sensitive substring test.
                    if (string.IsNullOrEmpty(javascriptFilter) || (!string.IsNullOrEmpty(hyperlink.JSCode) && hyperlink.JSCode.Contains(javascriptFilter)))
                    {
                        if (!hideFindings) Extension.Finding(activity, indProc, "Hyperlinks with specified action type(s)", false, file, hyperlink.Page.ToString("000000"), hyperlink.Action);

                        if (!string.IsNullOrEmpty(saveResultTo)) AddLinkToVar(xmlReport, hyperlink, false);
                    }
                }
            }


            if (!string.IsNullOrEmpty(saveResultTo))
            {
                // to reference, base variable is still kept, but in hidden format
                Extension.SetVariable<string>(saveResultTo, saveResultTo + "_");
                Extension.SetVariable<string>(saveResultTo + "_", xmlReport.OuterXml);
            }

            try
            {
                // On a cache hit doc is null and createDoc is false, so nothing is closed.
                if (createDoc) doc.Close();
            }
            catch { }
        }

        /// <summary>
        /// Walks pages through the navigator path "/Page[n]/Annots" and hands each annotation whose
        /// Subtype is Link to ProcessHyperlink. Encrypted documents are logged and skipped unless
        /// includeEncrypted is set.
        /// </summary>
        private void GetHyperlinks(PDIDocument inputPDF, string file, LinkType typesToLookFor, bool totalsOnly, bool deepTreeScan, ref List<LinkInfo> hyperlinks, bool processMultiActions, bool includeEncrypted, string caseSensitive)
        {

            if (inputPDF.Encrypted)
            {
                Logger.Info(handler => handler("GetHyperlinks(): Document is encrypted:{0}", file));
                if (!includeEncrypted) return;
            }

            int nDocPages = 0;
            try
            {
                // If the page count cannot be read, it stays 0, no page is scanned and the list is
                // left unchanged.
                nDocPages = inputPDF.PageCount;
            }
            catch (Exception ex)
            {
                Logger.Error(handler => handler("Error getting page count: {0}", file), ex);
            }

            // nLinkCount counts every annotation array entry, not only links, and becomes the
            // link's ID; a Widget followed by a Link on page 0 gives the link ID 2. The count runs
            // across pages, so IDs are unique within one document.
            int nLinkCount = 0;
            for (int PageNum = 0; PageNum < nDocPages; PageNum++)
            {
                PDObject objHyperlink = inputPDF.Navigator.GetObject("/Page[" + PageNum + "]/Annots");

                // Pages without an Annots array are skipped.
                if (objHyperlink.IsArray())
                {
                    for (int LinkNum = 0; LinkNum < objHyperlink.GetArray().Length; LinkNum++)
                    {
                        nLinkCount++;
                        PDObject link = objHyperlink.GetArray().Get(LinkNum);
                        if (link.IsDict())
                        {
                            PDObject linkdict = link.GetDict().Lookup("Subtype");
                            if (linkdict.IsName())
                            {
                                string subtype = linkdict.GetName();
                                if (subtype == "Link")
                                {
                                    // The totals are updated for every Link annotation, even when
                                    // totalsOnly skips the per-link processing.
                                    UpdateLinkTotals(file, 0, 1);
                                    if (!totalsOnly) ProcessHyperlink(file, inputPDF, link, PageNum, typesToLookFor, deepTreeScan, ref hyperlinks, nLinkCount, processMultiActions, caseSensitive);
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <param name="file"></param>
        /// <param name="inputPDF"></param>
        /// <param name="link"></param>
        /// <param name="iPage"></param>
        /// <param name="typesToLookFor"></param>
        /// <param name="deepTreeScan"></param>
        /// <param name="listHyperlinks"></param>
        internal void ProcessHyperlink(string file, PDIDocument inputPDF, PDObject link, int iPage, LinkType typesToLookFor, bool deepTreeScan, ref List<LinkInfo> listHyperlinks, int id, bool processMultiActions, string caseSensitive)
        {
            // Both action objects are looked up relative to the annotation and passed on together,
            // with the annotation's ID from GetHyperlinks unchanged.
            PDObject actionEx = inputPDF.Navigator.GetObject("/ActionEx", link);
            PDObject actionA = inputPDF.Navigator.GetObject("/A", link);

            this.ProcessHyperlinkAction(file, inputPDF, actionEx, actionA, iPage, typesToLookFor, deepTreeScan, ref listHyperlinks, id, processMultiActions, caseSensitive);

        }

    }
}
