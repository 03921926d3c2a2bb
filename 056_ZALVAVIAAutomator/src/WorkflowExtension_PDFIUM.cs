/*
 * Wraps the PDFium library as exported workflow steps that open a PDF, judge whether it is
 * corrupted, and later release it along with the per-file data gathered in between. Initialize
 * starts the library if needed, builds the Extension helper, finds the companion YAPP extension
 * among the container's exports and resets the per-run caches, so it has to run before the loop
 * and cleanup steps. pdfium_InitializeLoop handles one file per loop pass. It may skip the file
 * through the baseline-optimization cache or the ignore list; otherwise it loads the file, runs
 * structural and trailer checks, reports findings and can signal an abort of the pass through an
 * INIT_ABORT entry in modParams. pdfium_Cleanup then records external-link issues for the file,
 * drops its entries from both extensions' caches and closes the document. The shared caches are
 * reached through helpers and blocks that lock ThisLock, the lock object taken from the runtime
 * data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.IO;
using System.Collections.Concurrent;
using System.Reflection;

using Common.Logging;


using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDFIUM
    {
        /// <summary>
        /// Container searched in Initialize for the exported method whose metadata identifies the
        /// YAPP extension.
        /// </summary>
        [Import]
        private CompositionContainer _myCC;

        /// <summary>
        /// Profile and runtime data are handed to the Extension helper in Initialize; the runtime
        /// data also supplies the shared lock object and the flag that Cleanup reads.
        /// </summary>
        [Import]
        private IProfileData _profileData;
        [Import]
        private IWorkflowRuntimeData _runtimeData;
        [Import]
        private ILicenseData _licenseData;

        /// <summary>
        /// Key in modParams whose value InitializeLoop converts to the path of the current PDF.
        /// </summary>
        private const string P_PDF = "pdf";
        /// <summary>
        /// Key in modParams holding the open PDFEx document that Cleanup closes.
        /// </summary>
        private const string P_PDFEX = "pdfex";
        private const string PDF_ISVALID = "isvalid";
        private const string PDF_ISUSERPASSWORD = "isuserpassword";
        private const string PDF_FILEPATH = "filepath";
        private const string CATEGORY = "PDFIUM";

        /// <summary>
        /// Per-file totals as [bookmarks, hyperlinks]; the "#" key holds the running grand total
        /// over all files.
        /// </summary>
        internal Dictionary<string, long[]> _linkTotals;
        /// <summary>
        /// Lower-cased paths of files judged corrupted or invalid, each stored once; Initialize
        /// also uses its null state as the marker that a reset has already happened.
        /// </summary>
        internal List<string> _corruptedOrInvalidPDFs;
        /// <summary>
        /// Per-file caches keyed by path: the Update helpers fill these three, and Cleanup removes
        /// a file's entries again.
        /// </summary>
        internal Dictionary<string, List<LinkInfo>> _listHyperlinks;
        internal Dictionary<string, List<LinkInfo>> _listBookmarks;
        internal Dictionary<string, List<AnnotationInfo>> _listAnnotations;
        /// <summary>
        /// Number of ignored files per key; InitializeLoop uses the key "INIT".
        /// </summary>
        internal Dictionary<string, int> _ignoredFilesCounters;
        /// <summary>
        /// Ignore filter text per key; only the first filter stored for a key is kept.
        /// </summary>
        internal Dictionary<string, string> _ignoredFilesFilters;
        internal List<string> _examinedFiles_ev5_549;
        internal Dictionary<string, List<FontInfo>> _listFonts;
        private List<string> _filesWithUserPassword;
        private List<string> _filesWithCertificateProtection;
        private ZALVAVIA.Automator.Globals.Extension Extension;
        private const string P_PDIDOCUMENT = "pdidocument";
        private const string P_IGNORE_FILE_LIST = "ignore_file_list";
        private const string P_THRESHOLD = "threshold";
        private const string P_TYPE_LIST = "type_list";
        private const string P_LINK_TYPE = "link_type";

        internal Dictionary<int, Queue<PDFExCache>> _cachedPDFExDocuments;

        /// <summary>
        /// Companion extension whose own hyperlink, bookmark and annotation caches Cleanup also
        /// inspects and prunes; set by the export lookup in Initialize.
        /// </summary>
        internal WorkflowExtension_PDF _yappExtension;

        private Dictionary<string, List<FontInfo>> _listFontsPDFIUM;

        private static ILog Logger
        {
            get { return LoggerLazy.Value; }
        }

        /// <summary>
        /// Static, so all instances share one lock object. It stays null until Initialize assigns
        /// it, and lock on null throws, so every helper below depends on Initialize having run.
        /// </summary>
        private static object ThisLock { get; set; }

        /// <summary>
        /// Creates the file's list on first use and appends a new LinkInfo constructed from li.
        /// </summary>
        private void UpdateCachedHyperlinkList(string file, LinkInfo li)
        {
            lock (ThisLock)
            {
                if (!this._listHyperlinks.ContainsKey(file)) this._listHyperlinks.Add(file, new List<LinkInfo>());
                this._listHyperlinks[file].Add(new LinkInfo(li));
            }
        }

        private void UpdateCachedBookmarkList(string file, LinkInfo li)
        {
            lock (ThisLock)
            {
                if (!this._listBookmarks.ContainsKey(file)) this._listBookmarks.Add(file, new List<LinkInfo>());
                this._listBookmarks[file].Add(new LinkInfo(li));
            }
        }

        /// <summary>
        /// Registers the file with an empty bookmark list when it is absent, so a file without
        /// bookmarks still has an entry; an existing list is left as it is.
        /// </summary>
        private void AddFileToCachedBookmarkList(string file)
        {
            lock (ThisLock)
            {
                if (!this._listBookmarks.ContainsKey(file)) this._listBookmarks.Add(file, new List<LinkInfo>());
            }
        }

        private void AddFileToCachedHyperlinkList(string file)
        {
            lock (ThisLock)
            {
                if (!this._listHyperlinks.ContainsKey(file)) this._listHyperlinks.Add(file, new List<LinkInfo>());
            }
        }

        private void UpdateCachedAnnotationList(string file, AnnotationInfo ai)
        {
            lock (ThisLock)
            {
                if (!this._listAnnotations.ContainsKey(file)) this._listAnnotations.Add(file, new List<AnnotationInfo>());
                this._listAnnotations[file].Add(new AnnotationInfo(ai));
            }
        }

        /// <summary>
        /// Adds the counts to both the file's entry and the "#" grand total. Example: file A with 3
        /// bookmarks and 2 hyperlinks, then file B with 1 and 4, leaves A=[3,2], B=[1,4] and
        /// "#"=[4,6]. A second call for the same file adds to its totals rather than replacing
        /// them.
        /// </summary>
        private void UpdateLinkTotals(string file, int countBookmarks, int countHyperlinks)
        {
            lock (ThisLock)
            {
                if (_linkTotals == null)
                {
                    this._linkTotals = new Dictionary<string, long[]>();
                    this._linkTotals.Add("#", new long[2]);
                }
                if (!this._linkTotals.ContainsKey(file)) this._linkTotals.Add(file, new long[2]);
                // Needed because Initialize clears the dictionary without re-adding "#", so the
                // grand-total entry is recreated on the first update after a reset.
                if (!this._linkTotals.ContainsKey("#")) this._linkTotals.Add("#", new long[2]);
                this._linkTotals[file][0] += countBookmarks;
                this._linkTotals[file][1] += countHyperlinks;
                this._linkTotals["#"][0] += countBookmarks;
                this._linkTotals["#"][1] += countHyperlinks;
            }
        }

        private void AddToListOfCorruptedPDFs(string file)
        {
            lock (ThisLock)
            {
                if (_corruptedOrInvalidPDFs == null) _corruptedOrInvalidPDFs = new List<string>();
                // Paths are lower-cased before the check, so "A.PDF" and "a.pdf" give one entry.
                if (!this._corruptedOrInvalidPDFs.Contains(file.ToLower()))
                {
                    this._corruptedOrInvalidPDFs.Add(file.ToLower());
                }
            }
        }

        private int GetCorruptedPDFCounter()
        {
            lock (ThisLock)
            {
                // If the list is null, LINQ's Count throws ArgumentNullException, which the catch
                // turns into zero.
                try
                {
                    return _corruptedOrInvalidPDFs.Count();
                }
                catch
                {
                    return 0;
                }
            }
        }

        private void AddToIgnoredFilesFilters(string GUID, string filter)
        {
            lock (ThisLock)
            {
                // A later filter for a key that already has one is ignored.
                if (!_ignoredFilesFilters.ContainsKey(GUID)) _ignoredFilesFilters.Add(GUID, filter);
            }
        }

        private string GetIgnoredFilesFilter(string GUID)
        {
            lock (ThisLock)
            {
                if (_ignoredFilesFilters.ContainsKey(GUID)) return _ignoredFilesFilters[GUID];
                // An absent key yields an empty string, not null.
                return "";
            }
        }

        private void UpdateIgnoredFilesCounters(string GUID)
        {
            lock (ThisLock)
            {
                // The counter starts at zero and is then incremented, so the first call for a key
                // yields 1.
                if (!_ignoredFilesCounters.ContainsKey(GUID)) _ignoredFilesCounters.Add(GUID, 0);
                _ignoredFilesCounters[GUID]++;
            }
        }

        private int GetIgnoredFilesCounter(string GUID)
        {
            lock (ThisLock)
            {
                if (_ignoredFilesCounters.ContainsKey(GUID)) return _ignoredFilesCounters[GUID];
                return 0;
            }
        }

        #region PDFIUM_InitializationOnly
        /// <summary>
        /// Exported entry point with an empty step Id that prepares the module. It first ensures
        /// that the library and the Extension helper exist. The YAPP lookup and the cache reset
        /// below run only when context is "PDFIUM/Initialization" or "From YAPP", or when no reset
        /// has happened yet. Any other context, including null, returns early once the caches exist
        /// and keeps the current data.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "", Category = CATEGORY, Subject = "",
                            Check = "", LicKey = "PDF",
                            Parameters = "")]
        public void Initialize(string context = null)
        {
            // The IsInitialize guard prevents the library from being initialized again once it
            // reports itself as initialized, however often this method runs.
            if (Patagames.Pdf.Net.PdfCommon.IsInitialize == false)
            {
                Patagames.Pdf.Net.PdfCommon.Initialize("YOUR-PDFIUM-LICENSE-KEY", null, null);
            }
            if (Extension == null) this.Extension = new ZALVAVIA.Automator.Globals.Extension(this._profileData, this._runtimeData);

            //if the methods is being initiated from YAPP then the main extension may not be initialized; see PDFIUM/Initialization
            if (context == null || !(context.Equals("PDFIUM/Initialization") || context.Equals("From YAPP")))
            {
                // A non-null _corruptedOrInvalidPDFs means a reset has already happened.
                if (_corruptedOrInvalidPDFs != null) return;
            }

            // find YAPP extension class so that data structures in YAPP can be called by YAPP library
            foreach (var export in _myCC.GetExports<Action<IWorkflowActivity, Dictionary<string, ActionParam>>, IWorkflowExtensionMetadata>("MethodExport")) // FOR EACH defined EXPORTED method
            {
                // Metadata Id is an array and every entry is compared; if several exports match,
                // the last one visited wins, and if none matches, _yappExtension keeps its
                // previous value.
                for (int i = 0; i < export.Metadata.Id.Length; i++) // check for YAPP metadata   
                {
                    if (export.Metadata.Id[i].Equals("{4A96F0F7-C0B6-46ED-84FD-E4484E6068F6}")) // ID YAPP extension metadata
                    {
                        // The delegate's Target is the instance behind the exported method;
                        // casting it gives direct access to that extension's caches.
                        _yappExtension = (WorkflowExtension_PDF)export.Value.Target;
                    }
                }
            }
            Logger.Info("pdfium initialization ---->");

            #region reset global variables
            // Every later lock in this class uses this object from the runtime data.
            ThisLock = this._runtimeData.ThisLock;
            // Each cache is created on the first run and only cleared afterwards, not replaced, so
            // any other holder of the same collection object sees it emptied.
            if (_filesWithUserPassword == null)
            {
                _filesWithUserPassword = new List<string>();
            }
            else
            {
                _filesWithUserPassword.Clear();
            }

            if (_filesWithCertificateProtection == null)
            {
                _filesWithCertificateProtection = new List<string>();
            }
            else
            {
                _filesWithCertificateProtection.Clear();
            }

            if (_listAnnotations == null)
            {
                _listAnnotations = new Dictionary<string, List<AnnotationInfo>>();
            }
            else
            {
                _listAnnotations.Clear();
            }

            if (_listFonts == null)
            {
                _listFonts = new Dictionary<string, List<FontInfo>>();
            }
            else
            {
                _listFonts.Clear();
            }

            if (_listHyperlinks == null)
            {
                _listHyperlinks = new Dictionary<string, List<LinkInfo>>();
            }
            else
            {
                _listHyperlinks.Clear();
            }

            if (_listBookmarks == null)
            {
                _listBookmarks = new Dictionary<string, List<LinkInfo>>();
            }
            else
            {
                _listBookmarks.Clear();
            }

            if (_linkTotals == null)
            {
                _linkTotals = new Dictionary<string, long[]>();
            }
            else
            {
                _linkTotals.Clear();
            }

            if (_corruptedOrInvalidPDFs == null)
            {
                _corruptedOrInvalidPDFs = new List<string>();
            }
            else
            {
                _corruptedOrInvalidPDFs.Clear();
            }


            if (_examinedFiles_ev5_549 == null)
            {
                _examinedFiles_ev5_549 = new List<string>();
            }
            else
            {
                _examinedFiles_ev5_549.Clear();
            }

            if (_ignoredFilesFilters == null)
            {
                _ignoredFilesFilters = new Dictionary<string, string>();
            }
            else
            {
                _ignoredFilesFilters.Clear();
            }

            if (_ignoredFilesCounters == null)
            {
                _ignoredFilesCounters = new Dictionary<string, int>();
            }
            else
            {
                _ignoredFilesCounters.Clear();
            }
            #endregion reset global variables
        }
        /// <summary>
        /// Exported step that forces a full reset by passing the context that bypasses Initialize's
        /// early return.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{F3891667-FAC9-4AE5-85AA-A7FDDE976F71}", Category = CATEGORY, Subject = "Initialization",
                            Check = "Init/Reset PDF extension module", LicKey = "PDF",
                            Parameters = "")]
        public void pdfium_InitializationOnly(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            Initialize("PDFIUM/Initialization");
        }
        #endregion PDFIUM_InitializationOnly

        #region PDFIUM_InitializeLoop
        /// <summary>
        /// This method is used to opening PDF in initialize loop state
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{B8F39579-E9F4-4E3C-B1F3-8E8589014981}", Category = CATEGORY, Subject = "Initialization",
                            Check = "PDF loading with loop", LicKey = "PDF",
                            Parameters = "pdf,ignore_file_list,fast_skipping_mode,show_ignored,hide_findings,save_result_to,report_text,save_success_to,save_trailer_error_to")]
        public void pdfium_InitializeLoop(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {

            // Runs once per loop pass for the file in modParams "pdf". The output variables are
            // preset to "", "true" and "" before anything else, so a test run, an ignored file or
            // a reused result leaves them at those values. An "INIT_ABORT" entry added to
            // modParams signals an abort of this single run.
            int _activityParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> activityParams = activity.Implementations[_activityParamsIndex].ActionParameters;

            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, activityParams, modParams, "");

            bool fast_skipping_mode = Misc.BoolFromString(Extension.GetParam("fast_skipping_mode", activityParams, modParams, "false"));

            string _show_ignored = Extension.GetParam("show_ignored", activityParams, modParams, "true");
            // An empty value falls back to "true", so ignored files are reported unless the
            // parameter holds a value that BoolFromString reads as false.
            if (string.IsNullOrEmpty(_show_ignored)) _show_ignored = "true";
            bool show_ignored = Misc.BoolFromString(_show_ignored);

            bool skip_page_check = Misc.BoolFromString(Extension.GetParam("skip_page_check", activityParams, modParams, "false"));

            // Pipe-separated text markers passed to the XFA check; an empty value is replaced by
            // the same default.
            string xfa_corruption = Extension.GetParamResolved("xfa_corruption", activityParams, modParams, false, "Please wait...|viewer may not be able to display this type of document");
            if (string.IsNullOrEmpty(xfa_corruption))
                xfa_corruption = "Please wait...|viewer may not be able to display this type of document";
            bool hide_findings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", activityParams, modParams, false, "false"));

            string save_result_to = Extension.GetParamResolved("save_result_to", activityParams, modParams, false, "").Trim();

            string report_text = Extension.GetParamResolved("report_text", activityParams, modParams, false, "").Trim();

            string save_success_to = Extension.GetParamResolved("save_success_to", activityParams, modParams, false, ""); //true/false if no integrity arros occured

            string save_trailer_error_to = Extension.GetParamResolved("save_trailer_error_to", activityParams, modParams, false, "").Trim();

            if (!string.IsNullOrEmpty(save_result_to)) { Extension.SetVariable<string>(save_result_to, ""); } else { };
            if (!string.IsNullOrEmpty(save_success_to)) { Extension.SetVariable<string>(save_success_to, "true"); } else { };
            if (!string.IsNullOrEmpty(save_trailer_error_to)) { Extension.SetVariable<string>(save_trailer_error_to, ""); } else { };
            // Test runs stop here, after the output variables are preset and before any file
            // access.
            if (activity.IsTest) { return; }

            // first run and ignore list is active give report users
            if (!string.IsNullOrEmpty(ignoreFileList) && _activityParamsIndex == 0)
            {
                // Only implementation index 0 registers the filter and reports it; the counter
                // shown is the value before any increment in this pass.
                AddToIgnoredFilesFilters("INIT", ignoreFileList);
                if (show_ignored)
                    _runtimeData.Reporting.UpdateInfo(((IWorkflowItem)activity).GUID, I18N.L10N("i18n_txt_rpt_pdf_ignore_list_applies_to_all"), new string[] { string.Format(I18N.L10N("i18n_txt_rpt_pdf_ignored_files_filter"), ignoreFileList), string.Format(I18N.L10N("i18n_txt_rpt_pdf_ignored_files"), GetIgnoredFilesCounter("INIT").ToString()) });
            }
            if (modParams != null && modParams.ContainsKey(P_PDF))
            {
                // Removes a leftover INIT_ABORT from an earlier pass, which also lets the Add
                // calls below succeed without a duplicate key.
                if (modParams.ContainsKey("INIT_ABORT"))
                    modParams.Remove("INIT_ABORT");
                string filename = (modParams[P_PDF].Value).ToString();


                // check Baseline optimization Validation cache
                try
                {
                    // Stores the file's last write time in the sortable "s" pattern under filename
                    // + "/PDF", before previous results are checked.
                    Extension.OutBaselinOptimizationCache("overwrite", filename + "/PDF", new FileInfo(filename).LastWriteTime.ToString("s"));

                    // When earlier validation results can be reused, the pass is aborted and each
                    // sibling rule under the activity's parent takes its previous results instead
                    // of rereading the PDF. Errors inside are swallowed, but the method still
                    // returns.
                    if (pdfium_CheckPreviousPDFValidationResults(activity, filename))
                    {
                        try
                        {
                            ActionParam param = new ActionParam();
                            param.Value = "true";
                            modParams.Add("INIT_ABORT", param);

                            string r_app_pool_url = this.Extension.GetVariable<string>("r_app_pool_url", "");
                            string r_app_pool_path = this.Extension.GetVariable<string>("r_app_pool_path", "");
                            bool remoteTest = !string.IsNullOrEmpty(r_app_pool_url) && !string.IsNullOrEmpty(r_app_pool_path);

                            foreach (IWorkflowItem rule in _profileData.GetCompositeChildren(((IWorkflowItem)activity).Parent as IWorkflowCompositeItem))
                            {
                                // MakeURL is applied again on each iteration, to the name it has
                                // already converted.
                                filename = this.Extension.MakeURL(filename);
                                this.pdfium_ReusePreviousResults(rule, filename);
                            }
                        }
                        catch { }

                        return; // all DATA are available in global variables, no need to reread 
                    }
                }
                catch (Exception e1)
                {
                    // A failure here is only logged, and the file then goes through the full check
                    // below.
                    Logger.Error("Error in InitializeLoop - BOV preparation. File cannot be skipped.", e1);
                }

                PDFEx pdfDoc = null;
                try
                {
                    // For an ignored file, fast_skipping_mode aborts the pass; without it only
                    // this step returns and the loop goes on. Either way the "INIT" counter is
                    // incremented and the report shows the new count.
                    if (pdfium_IgnoreThisDocumentEx(activity, _activityParamsIndex, true, filename, ignoreFileList, false, false))
                    {
                        if (fast_skipping_mode)
                        {
                            try
                            {
                                ActionParam param = new ActionParam();
                                param.Value = "true";
                                modParams.Add("INIT_ABORT", param);
                            }
                            catch { }
                        }
                        UpdateIgnoredFilesCounters("INIT");
                        if (show_ignored)
                            _runtimeData.Reporting.UpdateInfo(((IWorkflowItem)activity).GUID, I18N.L10N("i18n_txt_rpt_pdf_ignore_list_applies_to_all"), new string[] { string.Format(I18N.L10N("i18n_txt_rpt_pdf_ignored_files_filter"), ignoreFileList), string.Format(I18N.L10N("i18n_txt_rpt_pdf_ignored_files"), GetIgnoredFilesCounter("INIT").ToString()) });
                        Logger.Info(h => h("Rule {0} - Ignored file: {1}", ((IWorkflowItem)activity).Name, filename));
                        return;
                    }

                    pdfDoc = pdfium_TryLoadPDF(filename, modParams, false, false, null);
                    // Start time for the duration that Cleanup logs; an older entry for the same
                    // file is removed first so that Add cannot throw on a duplicate key.
                    lock (ThisLock) { if (_duration.ContainsKey(filename)) _duration.Remove(filename); _duration.Add(filename, DateTime.Now); }

                    bool isCorrupted = pdfium_IsCorruptedPDF(activity, filename, xfa_corruption, false);
                    int numPageTree = 0;

                    // The page-content and XFA checks are skipped when a user password is set or
                    // opening raised a security exception; such files are judged only by
                    // pdfium_IsCorruptedPDF and the trailer check.
                    if (!(pdfDoc.IsUserPasswordSet || pdfDoc.IsSecurityException))
                    {
                        // The page-content check runs only if the file is not already corrupted; a
                        // result above zero marks the file corrupted and is added to the finding
                        // text.
                        if (!isCorrupted) numPageTree = pdfium_CheckInvalidPageContent(activity, pdfDoc);
                        // The markers are split on '|', so the default value gives two entries.
                        isCorrupted = isCorrupted || numPageTree > 0 || pdfium_IsCorrruptedXFA(pdfDoc, (string.IsNullOrEmpty(xfa_corruption)) ? null : xfa_corruption.Split(new[] { '|' }).ToList());
                    }
                    if (!isCorrupted)
                    {
                        try
                        {
                            // check if any characters presend after trailer
                            using (var reader = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            using (var sr = new StreamReader(reader))
                            {
                                //searching last 1024 chars for trailer
                                string toBeChecked = "";
                                // Opened with FileShare.ReadWrite so the read does not fail while
                                // other handles have the file open. Only the last 1024 characters
                                // are scanned, and a file of 1024 bytes or less is read from its
                                // start. Both "startxref" and "%%EOF" must appear in that tail.
                                // Any exception in this block is only logged and leaves
                                // isCorrupted unchanged.
                                if (sr.BaseStream.Length > 1024) sr.BaseStream.Seek(-1024, SeekOrigin.End);
                                var cbuf1 = new char[1024];
                                // Read may return fewer characters than requested; only the
                                // characters actually read go into the string.
                                toBeChecked = new string(cbuf1, 0, sr.Read(cbuf1, 0, 1024));
                                bool startxref = toBeChecked.Contains("startxref");
                                bool eof = toBeChecked.Contains("%%EOF");
                                if (!startxref || !eof)
                                {
                                    Logger.Error(h => h("Unexpected characters after the trailer (pdfium): {0}", filename));
                                    isCorrupted = true;
                                    // The message names startxref only when %%EOF was found; if
                                    // both are absent it reports "Missing %%EOF".
                                    if (!string.IsNullOrEmpty(save_trailer_error_to)) { Extension.SetVariable<string>(save_trailer_error_to, eof ? "Missing startxref" : "Missing %%EOF"); }
                                }
                            } // using
                        }
                        catch (Exception e) { Logger.Error(h => h("{0}:" + e.Message, filename)); }
                    }

                    // Corrupted files are recorded, reported unless hide_findings is set, and
                    // closed. A non-empty report_text replaces the file name as finding text;
                    // without it, a positive numPageTree adds its count. save_result_to becomes
                    // "corrupted", or for example "corrupted:3" when numPageTree is 3.
                    // save_success_to keeps its preset "true" on this path.
                    if (isCorrupted)
                    {
                        AddToListOfCorruptedPDFs(filename);
                        if (!hide_findings && string.IsNullOrEmpty(report_text))
                        {
                            if (numPageTree > 0)
                            {
                                Extension.FindingPDF(activity, _activityParamsIndex, filename, I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"), false, filename + I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid_page", new string[] { numPageTree.ToString() }));
                            }
                            else
                            {
                                Extension.FindingPDF(activity, _activityParamsIndex, filename, I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"), false, filename);
                            }
                        }
                        if (!hide_findings && !string.IsNullOrEmpty(report_text))
                            Extension.FindingPDF(activity, _activityParamsIndex, filename, I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"), false, report_text);
                        if (!string.IsNullOrEmpty(save_result_to)) { Extension.SetVariable<string>(save_result_to, "corrupted" + ((numPageTree > 0) ? ":" + numPageTree.ToString() : "")); } else { };
                        try { pdfDoc.Close(modParams); } catch { }
                    }
                    else
                    {
                        // The read-modify-write of the shared page total is locked so that
                        // concurrent passes do not lose each other's additions. The document stays
                        // open on this path.
                        lock (ThisLock)
                        {
                            // Each file that passes adds its page count, so files of 10 and 25
                            // pages leave 35.
                            double totalPagesCounter = Extension.GetVariable<double>("r_pdf_total_pages", 0);
                            totalPagesCounter += pdfDoc.GetPageCount();
                            Extension.SetVariable<double>("r_pdf_total_pages", totalPagesCounter);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception in loading or checking marks the file corrupted, sets
                    // save_success_to to "false" and aborts this pass.
                    AddToListOfCorruptedPDFs(filename);

                    if (!hide_findings && string.IsNullOrEmpty(report_text)) Extension.FindingPDF(activity, _activityParamsIndex, filename, I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"), false, filename);
                    if (!hide_findings && !string.IsNullOrEmpty(report_text)) Extension.FindingPDF(activity, _activityParamsIndex, filename, I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"), false, report_text);
                    Logger.Error(h => h("Error in PDF analysis (initializing loop): {0}", filename), e);
                    if (!string.IsNullOrEmpty(save_result_to)) { Extension.SetVariable<string>(save_result_to, "corrupted"); } else { };
                    if (!string.IsNullOrEmpty(save_success_to)) { Extension.SetVariable<string>(save_success_to, "false"); } else { };
                    // try to abort this single run
                    ActionParam param = new ActionParam();
                    param.Value = "true";
                    modParams.Add("INIT_ABORT", param);
                    // pdfDoc is still null if loading threw; the empty catch absorbs the resulting
                    // exception.
                    try { pdfDoc.Close(modParams); } catch { }
                }
            }
        }
        #endregion PDFIUM_InitializeLoop

        #region PDFIUM_Cleanup
        /// <summary>
        /// Removes the cached link data of a PDF and closes it
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExportAttribute(Id = "{98AD5882-BFB4-4B55-AD79-C2B4C47942E1}", Category = CATEGORY, Subject = "Hyperlinks/Bookmarks caches",
                            Check = "Cleanup", LicKey = "PDF",
                            Parameters = "pdf")]
        public void pdfium_Cleanup(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Frees what InitializeLoop and later rules built for one file. Unless keep_cache is
            // set, it records external links in the baseline-optimization cache, skipped when
            // r_baseline_optimization_do_not_write_cache is true. It then removes the file's
            // entries from this class's caches and from the YAPP extension's caches. The document
            // in modParams "pdfex" is closed whether or not keep_cache is set. Because this method
            // reads _yappExtension's caches directly, Initialize must have set that reference.
            int _activityParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> activityParams = activity.Implementations[_activityParamsIndex].ActionParameters;

            string filename = Extension.GetParamResolved(P_PDF, activityParams, modParams, false);

            bool keep_cache = Misc.BoolFromString(Extension.GetParamResolved("keep_cache", activityParams, modParams, false, "false"));
            bool disable_save = Misc.BoolFromString(Extension.GetParamResolved("disable_save", activityParams, modParams, false, "false"));

            if (!keep_cache)
            {
                if (!_runtimeData.Get<bool>("r_baseline_optimization_do_not_write_cache", false))
                {
                    bool hps_exists = false;
                    // A link counts as external when its FullTargetPath is non-empty and differs
                    // from the file's own path, ignoring case. The first such link writes the
                    // issue under filename + "/PDF$" and ends the scan.
                    if (_listHyperlinks != null && _listHyperlinks.ContainsKey(filename))
                    {
                        foreach (var link in _listHyperlinks[filename])
                        {
                            if (!string.IsNullOrEmpty(link.FullTargetPath) && !link.FullTargetPath.Equals(filename, StringComparison.InvariantCultureIgnoreCase))
                            {
                                Extension.OutBaselinOptimizationCache("overwrite", filename + "/PDF$", "PDF issue: external hyperlinks");
                                hps_exists = true;
                                break;
                            }
                        }
                    }
                    // Bookmarks are scanned only when no external hyperlink was found, so within
                    // this class's caches a hyperlink issue takes precedence.
                    if (_listBookmarks != null && _listBookmarks.ContainsKey(filename) && !hps_exists)
                    {
                        foreach (var bookmark in _listBookmarks[filename])
                        {
                            if (!string.IsNullOrEmpty(bookmark.FullTargetPath) && !bookmark.FullTargetPath.Equals(filename, StringComparison.InvariantCultureIgnoreCase))
                            {
                                Extension.OutBaselinOptimizationCache("overwrite", filename + "/PDF$", "PDF issue: external bookmarks");
                                break;
                            }
                        }
                    }

                    // The same two scans repeat on the YAPP extension's caches. hps_exists carries
                    // over, so an external hyperlink found in either source skips the YAPP
                    // bookmark scan.
                    if (_yappExtension._listHyperlinks != null && _yappExtension._listHyperlinks.ContainsKey(filename))
                    {
                        foreach (var link in _yappExtension._listHyperlinks[filename])
                        {
                            if (!string.IsNullOrEmpty(link.FullTargetPath) && !link.FullTargetPath.Equals(filename, StringComparison.InvariantCultureIgnoreCase))
                            {
                                Extension.OutBaselinOptimizationCache("overwrite", filename + "/PDF$", "PDF issue: external hyperlinks");
                                hps_exists = true;
                                break;
                            }
                        }
                    }

                    if (_yappExtension._listBookmarks != null && _yappExtension._listBookmarks.ContainsKey(filename) && !hps_exists)
                    {
                        foreach (var bookmark in _yappExtension._listBookmarks[filename])
                        {
                            if (!string.IsNullOrEmpty(bookmark.FullTargetPath) && !bookmark.FullTargetPath.Equals(filename, StringComparison.InvariantCultureIgnoreCase))
                            {
                                Extension.OutBaselinOptimizationCache("overwrite", filename + "/PDF$", "PDF issue: external bookmarks");
                                break;
                            }
                        }
                    }
                }

                // This class's dictionaries use the default case-sensitive comparer, so only
                // entries stored under exactly this path string are removed.
                lock (ThisLock)
                {
                    if (_listHyperlinks != null && _listHyperlinks.ContainsKey(filename)) _listHyperlinks.Remove(filename);
                    if (_listBookmarks != null && _listBookmarks.ContainsKey(filename)) _listBookmarks.Remove(filename);
                    if (_listAnnotations != null && _listAnnotations.ContainsKey(filename)) _listAnnotations.Remove(filename);
                    if (_listFonts != null && _listFonts.ContainsKey(filename)) _listFonts.Remove(filename);

                    if (_listFontsPDFIUM != null && _listFontsPDFIUM.ContainsKey(filename)) _listFontsPDFIUM.Remove(filename);

                    if (_yappExtension._listHyperlinks != null && _yappExtension._listHyperlinks.ContainsKey(filename)) _yappExtension._listHyperlinks.Remove(filename);
                    if (_yappExtension._listBookmarks != null && _yappExtension._listBookmarks.ContainsKey(filename)) _yappExtension._listBookmarks.Remove(filename);
                    if (_yappExtension._listAnnotations != null && _yappExtension._listAnnotations.ContainsKey(filename)) _yappExtension._listAnnotations.Remove(filename);
                }
            }

            //close
            if (modParams != null && modParams.ContainsKey(P_PDFEX))
            {
                // When disable_save is set, IsSaveRequired is cleared before closing, so Close
                // sees no pending save.
                if (disable_save) ((PDFEx)modParams[P_PDFEX].Value).IsSaveRequired = false;
                ((PDFEx)modParams[P_PDFEX].Value).Close(modParams);
                // Forces a garbage collection right after the document is closed.
                GC.Collect();
            }

            // The logged duration is the time since InitializeLoop stored the start time for this
            // file.
            if (_duration != null && _duration.ContainsKey(filename))
            {
                Logger.Info(h => h("Closed PDFIUM (Cleanup): {0};Duration;{1}", filename, DateTime.Now - _duration[filename]));
            }
            else
            {
                Logger.Info(h => h("Closed PDFIUM (Cleanup): {0}", filename));
            }
            // Dictionary.Remove returns false for a missing key rather than throwing.
            lock (ThisLock) { _duration.Remove(filename); }
        }
        #endregion PDFIUM_Cleanup
    }
}
