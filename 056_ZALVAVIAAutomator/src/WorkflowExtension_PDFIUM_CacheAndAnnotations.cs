/*
 * Reuses findings from a previous run's XML reports, keeps a per-thread cache of loaded PDF
 * documents, collects named destinations, and reports PDF annotations. The two annotation checks
 * either use a PDFEx handed in through modParams or load one themselves. GetAnnotations walks the
 * pages and builds an AnnotationInfo per annotation, then passes it to
 * pdfium_ProcessAnnotationActions, which fills in action details and calls
 * UpdateCachedAnnotationList. Afterwards the checks read _listAnnotations under the pdf parameter
 * and filter, report and store the results. The document cache is shared state guarded by
 * ThisLock, and pdfium_GetDocumenFromCache must create the calling thread's queue before
 * pdfium_AddDocumentToCache indexes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Reflection;
using System.Xml;
using Common.Logging;
using ZALVAVIA.Automator.Globals;
using Zalvavia.YAPP;
using Patagames.Pdf;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDFIUM
    {
        /// <summary>
        /// Reuses the findings of a previous report for the given file.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="file">The file.</param>
        public void pdfium_ReusePreviousResults(IWorkflowItem item, string file)
        {
            // Composite items recurse into each child so that only leaf activities reach the
            // report lookup; the return keeps the composite itself from being treated as an
            // activity.
            if (item is IWorkflowCompositeItem)
            {
                foreach (var child in _profileData.GetCompositeChildren(item as IWorkflowCompositeItem))
                {
                    pdfium_ReusePreviousResults(child, file);
                }
                return;
            }
            var activity = item as IWorkflowActivity;

            // Only the parent directory of this path is used, as the folder holding the previous
            // main XML report and its sub-reports. An empty value means there is no baseline, so
            // the method logs and stops.
            string previousPath = _runtimeData.Get<string>("r_baseline_optimization_previous_cache_path", "");
            if (string.IsNullOrEmpty(previousPath))
            {
                Logger.Error("Could not access previous report location.");
                return;
            }
            // If the previous main report can't be loaded, a finding naming the missing file is
            // recorded against the activity instead of throwing.
            XmlDocument doc = Extension.GetXmlDocument(Path.Combine(Directory.GetParent(previousPath).FullName, _runtimeData.Reporting.GetMainXmlReportFileName()), false, activity);
            if (doc == null)
            {
                _runtimeData.Reporting.UpdateFinding(activity.GUID, "Error in Baseline Optimization", 0, "Missing: " + Path.Combine(Directory.GetParent(previousPath).FullName, _runtimeData.Reporting.GetMainXmlReportFileName()));
                return;

            }
            // Selects the check element whose id child equals the activity GUID; that element's
            // subject links lead to the sub-reports holding its findings.
            XmlNode node_checks = doc.SelectSingleNode("//check[id='" + activity.GUID + "']");
            // If any implementation of the activity has either of these two meta ids, nothing is
            // reused for it; the method returns on the first match.
            foreach (WorkflowAction action in activity.Implementations.Values)
            {
                if (action.MetaId.Equals("{DF390977-E759-43B4-AF24-2972EBADA845}") | action.MetaId.Equals("{5701F5F3-62D1-4B95-BB2A-2D6DE7B6BB12}"))//"Check for incorrect missing field display"
                    return;
            }

            // A missing check element or one without subject links means the previous run has no
            // findings to reuse.
            if (node_checks == null)
                return;
            if (node_checks.SelectNodes("findings/subject/link").Count == 0)
                return;
            // Each link names an HTML sub-report. Slashes become backslashes and ".html" becomes
            // ".xml", so "sub/a.html" loads "sub\a.xml" from the report directory. A missing
            // sub-report records an error finding and moves on to the next link.
            foreach (XmlNode n in node_checks.SelectNodes("findings/subject/link"))
            {
                doc = Extension.GetXmlDocument(Path.Combine(Directory.GetParent(previousPath).FullName, n.InnerText.Replace("/", "\\").Replace(".html", ".xml")), false, activity);
                if (doc == null)
                {
                    _runtimeData.Reporting.UpdateFinding(activity.GUID, "Error in Baseline Optimization", 0, "Missing: " + Path.Combine(Directory.GetParent(previousPath).FullName, n.InnerText.Replace("/", "\\").Replace(".html", ".xml")));
                    continue;
                }
                // Every finding in the sub-report is compared against the current file: findings
                // with column children use their columns, the others use their whole text.
                foreach (XmlNode n2 in doc.SelectNodes("//finding"))
                {
                    bool reuseIt = false;
                    if (n2.SelectSingleNode("column") != null)
                    {
                        // Every column's text is collected, not only the matching one, so a reused
                        // finding is reported again with its full column set.
                        List<string> columnText = new List<string>();

                        foreach (XmlNode node_column in n2.SelectNodes("column"))
                        {
                            columnText.Add(node_column.InnerText);
                            // An exact case-insensitive match of the full path marks the finding
                            // for reuse.
                            if (node_column.InnerText.ToLower().Equals(file.ToLower()))
                            {
                                reuseIt = true;
                            }
                            // For texts containing "//", the current file is cut to a relative
                            // path by removing r_app_path and then searched for. Example: file
                            // "C:\App\docs\a.pdf" with r_app_path "C:\App" looks for "\docs\a.pdf"
                            // in the lowercased, backslashed column.
                            if (node_column.InnerText.Contains("//"))
                            {
                                string tmpFilename = node_column.InnerText.ToLower().Replace("/", "\\");
                                if (tmpFilename.Contains(file.ToLower().Replace(_runtimeData.Get<string>("r_app_path", "").ToLower(), "").ToLower()))
                                    reuseIt = true;
                            }
                        }
                        // The details text comes from the finding's parent node, and the finding
                        // is reported again with action index 0.
                        if (reuseIt)
                            Extension.FindingPDF(activity, 0, file, n2.ParentNode.SelectSingleNode("details").InnerText, false, columnText.ToArray());
                    }
                    else
                    {
                        // The equality test and the relative-path test run independently, so a
                        // text that passes both produces two reused findings.
                        if (n2.InnerText != null && n2.InnerText.ToLower().Equals(file.ToLower()))
                        {
                            Extension.FindingPDF(activity, 0, file, n2.ParentNode.SelectSingleNode("details").InnerText, false, n2.InnerText);
                        }
                        if (n2.InnerText != null && n2.InnerText.Contains("//"))
                        {
                            string tmpFilename = n2.InnerText.ToLower().Replace("/", "\\");
                            if (tmpFilename.Contains(file.ToLower().Replace(_runtimeData.Get<string>("r_app_path", "").ToLower(), "").ToLower()))
                            {
                                Extension.FindingPDF(activity, 0, file, n2.ParentNode.SelectSingleNode("details").InnerText, false, n2.InnerText);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads a file and appends it to the calling thread's queue, which must already exist;
        /// pdfium_GetDocumenFromCache creates it. Returns null when the file can't be located or
        /// loaded. ThisLock is re-entered when called from pdfium_GetDocumenFromCache, which C#
        /// lock allows on the same thread.
        /// </summary>
        private PDFEx pdfium_AddDocumentToCache(string file, int thid)
        {
            lock (ThisLock)
            {
                try
                {
                    // Dispose old documents if cache is full
                    if (_cachedPDFExDocuments[thid].Count >= Extension.GetVariable("r_int_max_cached_pdf", 5))
                    {
                        try
                        {
                            // Only one entry is removed per add, which keeps the queue at the
                            // limit. With the default of 5 and five cached, the oldest is closed
                            // and the new document makes five again. A failed close is logged and
                            // the load still goes ahead.
                            PDFExCache cached_doc = _cachedPDFExDocuments[thid].Dequeue();
                            cached_doc.pex.Close();
                        }
                        catch (System.Exception ex)
                        {
                            Logger.Error("Error dequeueing/closing pdi", ex);
                        }
                    }
                    PDFEx doc = null;
                    try
                    {
                        // The resolved path, not the argument, is stored as the cache key for this
                        // entry.
                        file = Extension.LocateFile(file);
                        if (file == null) return null;
                        doc = pdfium_TryLoadPDF(file, null, false, true, null);
                        // A null result or one without a PDFium document becomes an exception, so
                        // the catch marks the file as corrupted and returns null without caching
                        // anything.
                        if (doc == null || doc.PdfiumDoc == null)
                            throw new Exception("Could not load document");
                    }
                    catch (System.Exception e)
                    {
                        AddToListOfCorruptedPDFs(file);
                        Logger.Error(handler => handler("Error adding to cache (inner catch): {0}", file), e);
                        return null;
                    }
                    _cachedPDFExDocuments[thid].Enqueue(new PDFExCache(file, doc));
                    return doc;
                }
                catch (System.Exception e)
                {
                    Logger.Error(handler => handler("Error adding to cache (outer catch): {0}", file), e);
                }
                return null;
            }
        }

        /// <summary>
        /// Gets a document from the cache of the current thread, loading it if necessary.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>PDFEx</returns>
        internal PDFEx pdfium_GetDocumenFromCache(string file, bool loadIfNecessary = true)
        {
            lock (ThisLock)
            {
                // The cache is keyed by managed thread id, so each thread sees and evicts only
                // documents it loaded itself.
                int thid = System.Threading.Thread.CurrentThread.ManagedThreadId;
                if (_cachedPDFExDocuments == null)
                {
                    _cachedPDFExDocuments = new Dictionary<int, Queue<PDFExCache>>();
                }
                // The thread's queue is created lazily, with the configured limit as its initial
                // capacity.
                if (!_cachedPDFExDocuments.ContainsKey(thid))
                {
                    _cachedPDFExDocuments.Add(thid, new Queue<PDFExCache>(Extension.GetVariable("r_int_max_cached_pdf", 5)));
                }
                // A hit is a case-insensitive comparison of the stored path. A miss loads and
                // caches the file unless loadIfNecessary is false, in which case null is returned.
                foreach (PDFExCache pdf in _cachedPDFExDocuments[thid])
                {
                    if (pdf.file.ToLower().Equals(file.ToLower()))
                        return pdf.pex;
                }
                return loadIfNecessary ? pdfium_AddDocumentToCache(file, thid) : null;
            }
        }

        /// <summary>
        /// Closes every document the current thread cached and removes its queue. Close errors are
        /// swallowed per document so the rest are still closed, and nothing happens if the cache
        /// was never created.
        /// </summary>
        private void pdfium_RemoveCacheForThread()
        {
            lock (ThisLock)
            {
                try
                {
                    int thid = System.Threading.Thread.CurrentThread.ManagedThreadId;
                    if (_cachedPDFExDocuments == null)
                        return;
                    if (_cachedPDFExDocuments.ContainsKey(thid))
                    {
                        foreach (PDFExCache dcp in _cachedPDFExDocuments[thid])
                        {
                            try
                            {
                                dcp.pex.Close();
                            }
                            catch
                            {
                            }
                        }
                        _cachedPDFExDocuments.Remove(thid);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Copies PDFium's named destinations into pdfEx.NamedDestinations as name and zero-based
        /// page index. Documents already flagged with a named-destination problem are skipped.
        /// </summary>
        private void GetNamedDestinations(PDFEx pdfEx)
        {
            if (pdfEx.IsNamedDestinationIssueWithPDFIUM) return;

            int count = pdfEx.PdfiumDoc.NamedDestinations.Count;
            try
            {
                // The indirect object list gives access to objects by object number, which is used
                // to look up the parent of a destination that reports page 0.
                PdfIndirectList list = PdfIndirectList.FromPdfDocument(pdfEx.PdfiumDoc);

                if (pdfEx.PdfiumDoc.NamedDestinations != null)
                {
                    try
                    {
                        for (int i = 0; i < count; i++)
                        {

                            // A destination reporting page 0 is checked first: if its parent
                            // dictionary has a D array whose first element, the page reference, is
                            // null, the entry is left out because it names no real page.
                            if (pdfEx.PdfiumDoc.NamedDestinations[i].PageIndex == 0)
                            {
                                IntPtr parentObject = Pdfium.FPDFOBJ_GetParentObj(pdfEx.PdfiumDoc.NamedDestinations[i].Handle);
                                int parent = Pdfium.FPDFOBJ_GetObjNum(parentObject);

                                if (list[parent] is PdfTypeDictionary
                                    && (list[parent] as PdfTypeDictionary).TryGetValue("D", out PdfTypeBase x)
                                    && x is PdfTypeArray
                                    && (x as PdfTypeArray)[0] is PdfTypeNull)
                                {
                                    // Do not add
                                }
                                else
                                {
                                    try
                                    {
                                        // Any exception from Add is swallowed so that one bad
                                        // entry doesn't stop the rest.
                                        pdfEx.NamedDestinations.Add(pdfEx.PdfiumDoc.NamedDestinations[i].Name, pdfEx.PdfiumDoc.NamedDestinations[i].PageIndex);
                                    }
                                    catch
                                    { }
                                }
                            }
                            else
                            {
                                try
                                {
                                    // Same tolerant add for destinations on pages other than the
                                    // first.
                                    pdfEx.NamedDestinations.Add(pdfEx.PdfiumDoc.NamedDestinations[i].Name, pdfEx.PdfiumDoc.NamedDestinations[i].PageIndex);
                                }
                                catch
                                { }
                            }
                        }
                    }
                    catch
                    {
                        // A failure while iterating sets the flag checked at the top of this
                        // method, so later calls don't retry. The YAPP document is then reloaded
                        // from the file.
                        pdfEx.IsNamedDestinationIssueWithPDFIUM = true;
                        pdfEx.YappDoc = PDIDocument.Load(pdfEx.File, false, false); //override YAPP Document to verify pages
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors outside the loop, such as building the indirect list, are only logged
                // with the file name.
                Logger.Error(delegate (FormatMessageHandler handler)
                { handler("Error in NamedDestination list (pdfium): {0}", pdfEx.File); }, ex);
            }
        }

        #region PDFium - Utils - Misc
        /// <summary>
        /// Analyzes all annotations in a PDF document.
        /// </summary>
        /// <param name="activity">WorkflowActivity</param>
        /// <param name="modParams">Parameters</param>
        /// pdf: The PDF file
        /// ignore_file_list: The list of files to ignore
        /// show_ignored: If True, also shows ignored files
        /// ignore_annotation_types: 'Link' is the most common annotation type to ignore
        /// reload_list: Will reload stored info about links when True
        /// save_error_to: The variable to put information about an error during checking
        /// save_success_to: The variable to put True when the action was run successfully
        /// save_result_to: The variable to save results
        /// report_error: If there is an error (eg. can't open doc), it will report it in the report
        /// hide_findings: Controls if the finding is reported. Can be used to store results without reporting then.
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{C5DE0E3D-777D-46BE-A1C5-0B045E213912}",
            Category = "PDFIUM",
            Subject = "Misc",
            Check = "Annotations",
            Parameters = "pdf,ignore_file_list,show_ignored,ignore_annotation_types,reload_list,save_error_to,save_success_to,report_error,hide_findings,save_result_to",
            LicKey = "PDF")]
        public void pdfium_FindAnnotations(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Parameters come from the implementation selected by GetActionParamsIndex, and
            // modParams can override them.
            int actionParams = Extension.GetActionParamsIndex(activity, modParams);
            var paramTable = activity.Implementations[actionParams].ActionParameters;
            // required parameters
            string pdf = Extension.GetParamResolved(P_PDF, paramTable, modParams, false);//mandatory
            string ignore_file_list = Extension.GetParam<string>(P_IGNORE_FILE_LIST, paramTable, modParams);
            bool show_ignored = Misc.BoolFromString(Extension.GetParam<string>("show_ignored", paramTable, modParams, "false"));
            // An empty value falls back to "Link,Widget" again, so these two types stay excluded
            // unless other types are given instead.
            string ignore_annotation_type = Extension.GetParam<string>("ignore_annotation_types", paramTable, modParams, "Link,Widget");
            if (string.IsNullOrEmpty(ignore_annotation_type))
                ignore_annotation_type = "Link,Widget";
            bool reload_list = Misc.BoolFromString(Extension.GetParam<string>("reload_list", paramTable, modParams, "false"));
            string save_result_to = Extension.GetParamResolved("save_result_to", paramTable, modParams, false, "");
            // optional parameters
            string save_error_to = Extension.GetParamResolved("save_error_to", paramTable, modParams, false, "");
            string save_success_to = Extension.GetParamResolved("save_success_to", paramTable, modParams, false, "");
            bool report_error = Misc.BoolFromString(Extension.GetParamResolved("report_error", paramTable, modParams, false, "false"));
            bool hide_findings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", paramTable, modParams, false, "false"));

            // Ignored documents, names not ending in ".pdf" (case-insensitive) and test runs end
            // the action before anything is loaded.
            if (pdfium_IgnoreThisDocument(activity, actionParams, true, pdf, ignore_file_list, show_ignored) || !pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
                return;
            if (activity.IsTest)
            {
                return;
            }

            // The success variable is set before the document is opened; the failure paths below
            // pass its name to HandleError.
            if (!string.IsNullOrEmpty(save_success_to))
            {
                Extension.SetVariable(save_success_to, "true");
            }

            PDFEx pex;
            bool fromHere = false;
            // A PDFEx supplied under P_PDFEX is used and left open. Otherwise it is loaded here,
            // and fromHere marks it for closing once annotations have been collected.
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                pex = pdfium_TryLoadPDF(pdf, modParams);
                fromHere = true;
            }
            else
            {
                pex = (PDFEx)modParams[P_PDFEX].Value;
            }
            if (pex.PdfiumDoc == null)
            {
                Extension.HandleError(activity, actionParams, save_success_to, save_error_to, report_error,
                    I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdf);
                if (!String.IsNullOrEmpty(save_error_to))
                    Extension.SetVariable(save_error_to, "Could not open document");
                return;
            }

            List<LinkInfo> hyperlinks = new List<LinkInfo>();

            // With reload_list, cached results for this pdf are dropped and collected again.
            // Otherwise annotations from an earlier call are reused without reading the pages.
            if (reload_list && _listAnnotations.ContainsKey(pdf))
                _listAnnotations.Remove(pdf);

            if (!_listAnnotations.ContainsKey(pdf) | reload_list)
            {
                try
                {
                    GetAnnotations(pex, ignore_annotation_type, true, false);
                }
                catch (Exception e)
                {
                    Extension.HandleError(activity, actionParams, save_success_to, save_error_to, report_error, "Annotations could not be checked: " + pdf, e);
                }
            }
            try
            {
                // Closing happens after collection, because the loop below reads only the cached
                // AnnotationInfo entries, not the document.
                if (fromHere)
                    pex.Close(modParams);
            }
            catch
            {
            }//Ignore if something goes wrong

            // If collection failed and nothing was cached for this pdf, nothing is reported.
            if (!_listAnnotations.ContainsKey(pdf))
                return;
            if (_listAnnotations[pdf] == null)
                return;

            List<string> annotationTypeIgnoreExclude = new List<string>();
            // The exclusion list is lowercased and split on comma or pipe with empty entries
            // removed. For example, "Link|Widget," gives "link" and "widget", and annotations
            // whose lowercased type matches one of them are skipped.
            annotationTypeIgnoreExclude.AddRange(ignore_annotation_type.ToLower().Split(new char[] { ',', '|' },
                StringSplitOptions.RemoveEmptyEntries));

            string annotationStore = "";
            foreach (AnnotationInfo info in _listAnnotations[pdf])
            {
                if (annotationTypeIgnoreExclude.Count > 0 && annotationTypeIgnoreExclude.Contains(info.AnnotationType.ToLower()))
                {
                    continue;
                }

                string txt = info.Content;
                // Empty content or the localized no-text placeholder gets " / " and the type
                // appended, e.g. "" becomes " / Text".
                if (string.IsNullOrEmpty(txt) || txt.Equals(I18N.L10N("i18n_txt_rpt_pdf_no_text_annotation")))
                {
                    txt = txt + " / " + info.AnnotationType;
                }
                // Pages are stored zero-based, so the reported page is one higher.
                if (!hide_findings)
                    Extension.FindingPDF(activity, actionParams, pdf, null, false, pdf, (info.Page + 1).ToString(), txt);

                // Every annotation that isn't excluded is stored even when findings are hidden, as
                // a pipe-terminated list such as "a|b|".
                annotationStore = annotationStore + txt + "|";

            }

            if (!string.IsNullOrEmpty(save_result_to))
                Extension.SetVariable(save_result_to, annotationStore);
        }

        /// <summary>
        /// Reports annotations selected by annotation type and action type, as findings, as an XML
        /// file or as XML in a variable.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{07978E97-6400-4104-8598-C1FF842E62D6}",
            Category = "PDFIUM",
            Subject = "Misc",
            Check = "Annotations, selected",
            Parameters = "pdf,ignore_file_list,show_ignored,annotation_types,reload_list,save_result_to_var,save_result_to_file,show_in_report,save_error_to,save_success_to,report_error,use_subreport_output,action_types,process_multi_actions",
            LicKey = "PDF")]
        public void pdfium_FindAnnotations2(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int actionParams = Extension.GetActionParamsIndex(activity, modParams);
            var paramTable = activity.Implementations[actionParams].ActionParameters;
            // required parameters
            string pdf = Extension.GetParamResolved(P_PDF, paramTable, modParams, false);//mandatory
            string ignore_file_list = Extension.GetParam<string>(P_IGNORE_FILE_LIST, paramTable, modParams);
            bool show_ignored = Misc.BoolFromString(Extension.GetParam<string>("show_ignored", paramTable, modParams, "false"));
            // Unlike the exclusion list in pdfium_FindAnnotations, annotation_types and
            // action_types here are inclusion lists. Empty and "*" behave differently in the
            // filters below.
            string annotationsToCheck = Extension.GetParamResolved("annotation_types", paramTable, modParams, false, "");
            string actionsToCheck = Extension.GetParamResolved("action_types", paramTable, modParams, false, "");
            bool reload_list = Misc.BoolFromString(Extension.GetParam<string>("reload_list", paramTable, modParams, "false"));
            string save_result_to_var = Extension.GetParam<string>("save_result_to_var", paramTable, modParams, "");
            string save_result_to_file = Extension.GetParamResolved("save_result_to_file", paramTable, modParams, false, "");
            bool show_in_report = Misc.BoolFromString(Extension.GetParam<string>("show_in_report", paramTable, modParams, "false"));
            bool use_subreport_output = Misc.BoolFromString(Extension.GetParam<string>("use_subreport_output", paramTable, modParams, "false"));

            // optional parameters
            string save_error_to = Extension.GetParamResolved("save_error_to", paramTable, modParams, false, "");
            string save_success_to = Extension.GetParamResolved("save_success_to", paramTable, modParams, false, "");
            bool report_error = Misc.BoolFromString(Extension.GetParamResolved("report_error", paramTable, modParams, false, "false"));
            bool process_multi_actions = Misc.BoolFromString(Extension.GetParam<string>("process_multi_actions", paramTable, modParams, "false"));

            if (pdfium_IgnoreThisDocument(activity, actionParams, true, pdf, ignore_file_list, show_ignored) || !pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
                return;
            if (activity.IsTest)
            {
                return;
            }

            if (!string.IsNullOrEmpty(save_success_to))
            {
                Extension.SetVariable(save_success_to, "true");
            }

            PDFEx pex;
            bool fromHere = false;
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                pex = pdfium_TryLoadPDF(pdf, modParams);
                fromHere = true;
            }
            else
            {
                pex = (PDFEx)modParams[P_PDFEX].Value;
            }
            if (pex.PdfiumDoc == null)
            {
                Extension.HandleError(activity, actionParams, save_success_to, save_error_to, report_error,
                    I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdf);
                if (!String.IsNullOrEmpty(save_error_to))
                    Extension.SetVariable(save_error_to, "Could not open document");
                return;
            }

            List<LinkInfo> hyperlinks = new List<LinkInfo>();

            if (reload_list && _listAnnotations.ContainsKey(pdf))
                _listAnnotations.Remove(pdf);

            if (!_listAnnotations.ContainsKey(pdf) | reload_list)
            {
                try
                {
                    // The raw type list and process_multi_actions are passed on;
                    // process_multi_actions decides whether each action in an array or Next chain
                    // is processed.
                    GetAnnotations(pex, annotationsToCheck, false, process_multi_actions);
                }
                catch (Exception e)
                {
                    Extension.HandleError(activity, actionParams, save_success_to, save_error_to, report_error, "Annotations could not be checked: " + pdf, e);
                }
            }
            // Wrapping in commas makes Contains match whole entries: "Link,Text" becomes
            // ",Link,Text,", so ",Text," can't match inside a longer name. Entries are not trimmed
            // or lowercased, so they must match PDF names exactly.
            if (!string.IsNullOrEmpty(annotationsToCheck) && !annotationsToCheck.Equals("*"))
                annotationsToCheck = "," + annotationsToCheck + ",";
            if (!string.IsNullOrEmpty(actionsToCheck) && !actionsToCheck.Equals("*"))
                actionsToCheck = "," + actionsToCheck + ",";

            try
            {
                if (fromHere)
                    pex.Close(modParams);
            }
            catch
            {
            }//Ignore if something goes wrong

            if (!_listAnnotations.ContainsKey(pdf))
                return;
            if (_listAnnotations[pdf] == null)
                return;

            var store = new XmlDocument();
            store.AppendChild(store.CreateElement("root"));

            foreach (AnnotationInfo info in _listAnnotations[pdf])
            {
                // First filter: with a specific action list, an annotation that has an action type
                // must appear in it. Annotations without an action pass this filter.
                if (!string.IsNullOrEmpty(actionsToCheck) && !actionsToCheck.Equals("*") &&  !string.IsNullOrEmpty(info.ActionType))
                {
                    if (!actionsToCheck.Contains("," + info.ActionType + ","))
                        continue;
                }

                // Second filter: when no annotation types are given (empty or "*"), only the
                // action list can select, so an annotation is kept only if action_types is "*" or
                // lists its action. Both lists empty therefore report nothing; annotation_types ""
                // with action_types "URI" keeps only URI actions.
                if (( string.IsNullOrEmpty(annotationsToCheck) || annotationsToCheck.Equals("*") ) && ( !actionsToCheck.Equals("*") && !actionsToCheck.Contains("," + info.ActionType + ",") ))
                    continue;

                // Third filter: a specific annotation list requires the subtype to be listed. So
                // "Link" with action_types "URI" keeps Link annotations with URI actions or with
                // no action.
                if (!string.IsNullOrEmpty(annotationsToCheck) && !annotationsToCheck.Equals("*") && !annotationsToCheck.Contains("," + info.AnnotationType + ","))
                    continue;

                // Subreport output passes page, content and type as separate columns; otherwise
                // they are combined into one string that also includes the Rect text.
                if (show_in_report)
                {
                    if (use_subreport_output)
                        Extension.FindingPDF(activity, actionParams, pdf, null, false, 
                            pdf, (info.Page + 1).ToString(), info.Content, info.AnnotationType);
                    else
                    {
                        Extension.FindingPDF(activity, actionParams, pdf, null, false, 
                            String.Format("{0} / Page:{1} / Type: {2} / Content: {3} / Position: {4}", 
                            pdf, 
                            (info.Page + 1).ToString(), 
                            info.AnnotationType, 
                            info.Content, 
                            info.Rect));
                    }
                }

                // An XML node is built only when there is a file or variable target; it holds the
                // one-based page, content and type.
                if (!String.IsNullOrEmpty(save_result_to_file) || !String.IsNullOrEmpty(save_result_to_var))
                {
                    var node = store.DocumentElement.AppendChild(XmlHelper.Child(store, "annotation", ""));
                    // some telltell informatinos
                    node.AppendChild(XmlHelper.Child(store, "page", (info.Page + 1).ToString()));
                    node.AppendChild(XmlHelper.Child(store, "text", info.Content));
                    node.AppendChild(XmlHelper.Child(store, "type", info.AnnotationType));
                }
            }

            if (!String.IsNullOrEmpty(save_result_to_file))
            {
                //// Store in XML file
                try
                {
                    // A failed save is only logged; the variable below is still set.
                    store.Save(save_result_to_file);

                }
                catch (Exception e)
                {
                    Logger.Error("Error saving annotation info", e);
                }
            }

            if (!String.IsNullOrEmpty(save_result_to_var))
            {
                // The named variable receives the name of a second variable, and that second one
                // holds the XML. For example, "res" sets res to "res_" and res_ to
                // "<root>…</root>".
                Extension.SetVariable(save_result_to_var, save_result_to_var + "_");
                Extension.SetVariable( save_result_to_var + "_", store.OuterXml);
            }
        }


        /// <summary>
        /// Walks each page's Annots array, resolving indirect references, and builds an
        /// AnnotationInfo for every dictionary entry with a name Subtype. Each one, with its A
        /// action, goes to pdfium_ProcessAnnotationActions, which records it in the annotation
        /// cache. Page objects are disposed after each page.
        /// </summary>
        private void GetAnnotations(PDFEx pex, String annotationTypes, bool isExclusionList, bool processMultiActions)
        {
            List<string> annotationTypeIgnoreExclude = new List<string>();
            if (annotationTypes != null)
                annotationTypeIgnoreExclude.AddRange(annotationTypes.Split(new char[] { ',' }));

            foreach (PdfPage page in pex.PdfiumDoc.Pages)
            {
                PdfTypeBase pdfPageOut;
                if (page.Dictionary.TryGetValue("Annots", out pdfPageOut) == true)
                {
                    PdfTypeBase obj = pdfPageOut.Resolve();
                    if (obj.Is<PdfTypeArray>() == true)
                    {
                        for (int i = 0; i < ((PdfTypeArray)obj).Count; i++)
                        {
                            PdfTypeBase pdfArr2 = ((PdfTypeArray)obj)[i];
                            PdfTypeBase pdfArr2Dict = pdfArr2.Resolve();
                            if (pdfArr2Dict.Is<PdfTypeDictionary>() == true)
                            {
                                PdfTypeBase pdfSubType;
                                if (pdfArr2Dict.As<PdfTypeDictionary>().TryGetValue("Subtype", out pdfSubType) == true)
                                {
                                    if (pdfSubType.Is<PdfTypeName>())
                                    {
                                        // The subtype is copied out before the PDF object is
                                        // disposed, and a null name becomes "".
                                        string subtype = ((PdfTypeName)pdfSubType).Value;
                                        pdfSubType.Dispose();
                                        if (subtype == null)
                                            subtype = "";

                                        AnnotationInfo info = new AnnotationInfo(page.PageIndex, "","","","", "","");
                                        info.Page = page.PageIndex;
                                        info.AnnotationType = subtype;


                                        // Get rect
                                        try
                                        {
                                            PdfTypeBase pdfRect;

                                            try
                                            {
                                                // Rect is written as its four entries in brackets,
                                                // e.g. "[10][20][110][40]". A malformed Rect is
                                                // skipped by the inner catch, so Contents is still
                                                // read.
                                                if (pdfArr2Dict.As<PdfTypeDictionary>().TryGetValue("Rect", out pdfRect) == true)
                                                {
                                                    info.Rect = "[" + ((PdfTypeArray)pdfRect).GetStringAt(0) + "][" + ((PdfTypeArray)pdfRect).GetStringAt(1)
                                                     + "][" + ((PdfTypeArray)pdfRect).GetStringAt(2) + "][" + ((PdfTypeArray)pdfRect).GetStringAt(3) + "]";
                                                    pdfRect.Dispose();
                                                }
                                            }
                                            catch
                                            {

                                            }

                                            PdfTypeBase pdfContents;
                                            if (pdfArr2Dict.As<PdfTypeDictionary>().TryGetValue("Contents", out pdfContents) == true)
                                            {
                                                // For non-widget annotations, Contents is read as
                                                // Unicode text. Non-string or empty contents become
                                                // the localized no-text placeholder, which
                                                // pdfium_FindAnnotations recognizes later.
                                                if (!subtype.Equals("Widget"))
                                                {
                                                    string contentStr = "";
                                                    try
                                                    {
                                                        contentStr = ((PdfTypeString)pdfContents).UnicodeString;
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    info.Content = !string.IsNullOrEmpty(contentStr) ? contentStr : I18N.L10N("i18n_txt_rpt_pdf_no_text_annotation");
                                                    pdfContents.Dispose();
                                                }
                                                else
                                                {
                                                    // Widget contents are not read; the existing Content
                                                    // is only cut to at most 100 characters.
                                                    info.Content = info.Content.Substring(0, Math.Min(info.Content.Length, 100));
                                                }
                                            }
                                        }
                                        catch
                                        {
                                        }

                                        PdfTypeBase pdfA;
                                        // A missing A entry leaves pdfA null. The annotation is
                                        // still recorded, just with no action type.
                                        pdfArr2Dict.As<PdfTypeDictionary>().TryGetValue("A", out pdfA);
                                        pdfium_ProcessAnnotationActions(pex, pdfA, info, 0, processMultiActions);


                                    }
                                }
                            }
                        }
                    }
                    obj.Dispose();
                    pdfPageOut.Dispose();
                }
                page.Dispose();
            }
        }

        /// <summary>
        /// Entry point that starts the recursion with id 0 from the caller and an empty visited
        /// set.
        /// </summary>
        private void pdfium_ProcessAnnotationActions(PDFEx pex, PdfTypeBase action, AnnotationInfo inf, int id, bool processMultiActions)
        {
            pdfium_ProcessAnnotationActions(pex, action, inf, id, processMultiActions, new HashSet<IntPtr>());
        }

        private void pdfium_ProcessAnnotationActions(PDFEx pex, PdfTypeBase action, AnnotationInfo inf, int id, bool processMultiActions, HashSet<IntPtr> visited)
        {
            // visited holds the native handles of actions already processed, so a Next chain or
            // array that refers back to an earlier action stops instead of recursing forever.
            if (action != null && action.Handle != IntPtr.Zero && !visited.Add(action.Handle))
                return;

            // For an array of actions, each element is processed with the next id (1, 2, …).
            // Without processMultiActions, only the first element is handled before returning.
            if (action != null && action.Is<PdfTypeArray>())
            {
                foreach (var post in action.As<PdfTypeArray>())
                {
                    pdfium_ProcessAnnotationActions(pex, post, inf, ++id, processMultiActions, visited);
                    if (!processMultiActions)
                        return;
                }
            }
            PdfTypeDictionary dict = null;
            if (action != null)
            {
                dict = action.Is<PdfTypeDictionary>()
                ? action.As<PdfTypeDictionary>()
                : null;

                PdfTypeBase obj = null;
                if (dict != null && dict.TryGetValue("S", out obj))
                {
                    if (obj.Is<PdfTypeName>())
                    {
                        // The S name becomes the action type. For JavaScript, JS is resolved and
                        // read as Unicode; if it is missing or not a string, the read fails inside
                        // the try and JSCode is left unchanged.
                        inf.ActionType = ((PdfTypeName)obj).Value;
                        if (inf.ActionType.Equals("JavaScript"))
                        {
                            PdfTypeBase jsObj;
                            if (dict.TryGetValue("JS", out jsObj))
                            {
                                jsObj = jsObj.Resolve();
                            }
                            try
                            {
                                inf.JSCode = jsObj.As<PdfTypeString>().UnicodeString;
                            }
                            catch
                            {
                            }
                            if (jsObj != null)
                                jsObj.Dispose();
                        }
                    }
                    obj.Dispose();
                }
            }

            // The same AnnotationInfo instance is passed at every step of a chain, with ID and
            // action type overwritten before each UpdateCachedAnnotationList call.
            inf.ID = id;

            UpdateCachedAnnotationList(pex.File, inf);

            PdfTypeBase pdfNext = null;
            // Next is followed only if processMultiActions is set and it is a non-empty dictionary
            // or array. For example, A followed by B records id 0 for A and id 1 for B.
            if (dict != null && dict.TryGetValue("Next", out pdfNext))
            {
                pdfNext = pdfNext.Resolve();

                if ((pdfNext.Is<PdfTypeDictionary>() && pdfNext.As<PdfTypeDictionary>().Count > 0) ||
                    (pdfNext.Is<PdfTypeArray>() && pdfNext.As<PdfTypeArray>().Count > 0))
                {
                    if( processMultiActions )
                        pdfium_ProcessAnnotationActions(pex, pdfNext, inf, ++id, processMultiActions, visited);
                }
            }
        }
        #endregion PDFium - Utils - Misc
    }
}
