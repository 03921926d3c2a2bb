/*
 * Manages the PDF workflow extension's shared state and the per-file loop that opens, checks and
 * closes PDF documents. Initialize finds the PDFium companion extension, takes the runtime's
 * shared lock object and creates or empties every cache. The cache helpers that follow take that
 * same lock before touching any collection. InitializeLoop opens the loop's file as a PDIDocument,
 * or falls back to PDFium, and checks it for corruption. It passes the open document to the
 * following actions through modParams, or sets INIT_ABORT to stop them. Cleanup records external
 * links for baseline optimization, drops the file's cache entries, closes whichever document was
 * opened and logs how long the file was open. Initialize must run before the other members,
 * because they depend on ThisLock and _pdfiumExtension.
 */
#region Used namespaces

using Common.Logging;
using Zalvavia.YAPP;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;
using System.Threading;
using IFilterTextReader;
using Patagames.Pdf;
using ZALVAVIA.Automator.Globals;
#endregion

/** \addtogroup YAPPWorkflowExtensions
*  \brief Workflow Extensions for YAPP/PDF/Images
*  @{
*/

#region Public classes

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Workflow Extensions for YAPP/PDF/Images
    /// </summary>
    public partial class WorkflowExtension_PDF
    {
        /// <summary>
        /// The GUID in this export is the same GUID the loop below searches for when it scans the
        /// MethodExport exports.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{F3891667-FAC9-4AE5-85AA-A7FDDE976F71}", Category = "PDF", Subject = "", Check = "", Parameters = "", LicKey = "PDF")]
        public void Initialize(string context = null)
        {
            // The Extension helper is created on the first call only and is reused by every later
            // call.
            if (Extension == null)
                Extension = new Globals.Extension(_profileData, _runtimeData);

            // The full reset runs in two cases: when the caller passes "PDF/Initialization", or on
            // the first call, which is detected by _corruptedOrInvalidPDFs still being null. A
            // call with any other context after the first one only makes sure that Extension
            // exists.
            if ((context != null && context.Equals("PDF/Initialization")) || _corruptedOrInvalidPDFs == null)
            {
                Logger.Info("PDF initialization ---->");
                // PdfCommon is process-wide, so it is initialized only when IsInitialize reports
                // that no earlier call has done so.
                if (!PdfCommon.IsInitialize)
                    PdfCommon.Initialize("YOUR-PDFIUM-LICENSE-KEY", null, null);

                //pdfium fallback init
                foreach (var item in _myCC.GetExports<Action<IWorkflowActivity, Dictionary<string, ActionParam>>, IWorkflowExtensionMetadata>("MethodExport"))
                {
                    // Metadata Id is an array because export attributes can be stacked. The whole
                    // array is searched for the Initialize GUID.
                    var meta = item.Metadata;
                    for (int i = 0; i < meta.Id.Length; i++)
                        if (meta.Id[i].Equals("{F3891667-FAC9-4AE5-85AA-A7FDDE976F71}")) //Initialize
                        {
                            // The loop never breaks, so the last matching export wins. Its
                            // delegate Target is cast to WorkflowExtension_PDFIUM, which throws if
                            // the target is of another type.
                            _pdfiumExtension = (WorkflowExtension_PDFIUM)item.Value.Target;
                        }
                }
                // This call requires the loop above to have set _pdfiumExtension. If no export
                // matched, this dereferences null.
                _pdfiumExtension.Initialize("From YAPP");

                // The lock object comes from the runtime data, so every lock in this file
                // serializes with any other code that locks the same runtime object.
                ThisLock = _runtimeData.ThisLock;

                // Each collection is created on the first run and emptied on later runs, so a new
                // run starts without entries left over from the previous one.
                if (_listAnnotations == null)
                {
                    _listAnnotations = new Dictionary<string, List<LinkInfo>>();
                }
                else
                {
                    _listAnnotations.Clear();
                }

                if (_listFonts == null)
                {
                    // Holds the fonts found in each file, keyed by file path. Entries are appended
                    // by UpdateCachedFontsList.
                    _listFonts = new Dictionary<string, List<Zalvavia.YAPP.Tools.FontsAnalyzer.FontInfo>>();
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

                if (_cachedPDIDocuments == null)
                {
                    // Keyed by managed thread id, so each worker thread has its own queue of open
                    // documents.
                    _cachedPDIDocuments = new Dictionary<int, Queue<PDICache>>();
                }
                else
                {
                    _cachedPDIDocuments.Clear();
                }

                if (_linkTotals == null)
                {
                    // Each value holds two counters, bookmarks first and hyperlinks second.
                    // UpdateLinkTotals adds a "#" key that keeps the grand total.
                    _linkTotals = new Dictionary<string, long[]>();
                }
                else
                {
                    _linkTotals.Clear();
                }

                // This list also serves as the first-run marker tested above. Once it exists,
                // later calls without the initialization context skip the reset.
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
                    // Files that IsCorruptedPDF has already opened as a probe, so that a probe is
                    // never repeated for the same path.
                    _examinedFiles_ev5_549 = new List<string>();
                }
                else
                {
                    _examinedFiles_ev5_549.Clear();
                }

                if (_ignoredFilesFilters == null)
                {
                    // Keyed by a caller-chosen id string. InitializeLoop uses "INIT".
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
            }
        }

        /// <summary>
        /// Appends without checking for duplicates and creates the list on the first font of a
        /// file. Keys use the dictionary's default ordinal comparer, so paths that differ only in
        /// case are kept as separate entries.
        /// </summary>
        private void UpdateCachedFontsList(string file, Zalvavia.YAPP.Tools.FontsAnalyzer.FontInfo fontInfo)
        {
            lock (ThisLock)
            {
                if (!_listFonts.ContainsKey(file))
                    _listFonts.Add(file, new List<Zalvavia.YAPP.Tools.FontsAnalyzer.FontInfo>());
                _listFonts[file].Add(fontInfo);
            }
        }

        /// <summary>
        /// Adds the counts both to the file's own totals and to the "#" grand total. For example,
        /// calls with A(2,3), then A(1,0), then B(0,4) leave A=[3,3], B=[0,4] and "#"=[3,7].
        /// </summary>
        private void UpdateLinkTotals(string file, int countBookmarks, int countHyperlinks)
        {
            lock (ThisLock)
            {
                // When the dictionary is missing, it is rebuilt here with the "#" total already
                // seeded.
                if (_linkTotals == null)
                {
                    _linkTotals = new Dictionary<string, long[]>();
                    _linkTotals.Add("#", new long[] { 0, 0 });
                }

                if (!_linkTotals.ContainsKey(file))
                    _linkTotals.Add(file, new long[] { 0, 0 });
                // Initialize creates the dictionary without a "#" entry, so the grand total is
                // added here on first use.
                if (!_linkTotals.ContainsKey("#"))
                    _linkTotals.Add("#", new long[] { 0, 0 });
                _linkTotals[file][0] = _linkTotals[file][0] + countBookmarks;
                _linkTotals[file][1] = _linkTotals[file][1] + countHyperlinks;
                _linkTotals["#"][0] = _linkTotals["#"][0] + countBookmarks;
                _linkTotals["#"][1] = _linkTotals["#"][1] + countHyperlinks;
            }
        }

        /// <summary>
        /// This is reached from GetPDIDocumenFromCache while its lock is held; Monitor locks are
        /// re-entrant, so locking again here is allowed. The current thread's queue must already
        /// exist. If it does not, the indexer throws, the outer catch logs the error and null is
        /// returned.
        /// </summary>
        private PDIDocument AddPDIDocumentToCache(string file, int thid)
        {
            lock (ThisLock)
            {
                try
                {
                    // The limit comes from r_int_max_cached_pdf and defaults to 5. At most one
                    // entry is evicted per call. For example, with a limit of 5 and 5 entries
                    // queued, the oldest is closed and the queue is back at 5 after the enqueue
                    // below.
                    if (_cachedPDIDocuments[thid].Count >= Extension.GetVariable<int>("r_int_max_cached_pdf", 5))
                    {
                        // maximum number of cached pdf's is defined by user - to close at
                        // least one, we dequeue the oldest one to be able to add another
                        try
                        {
                            // Eviction is first-in-first-out. A cache hit in
                            // GetPDIDocumenFromCache does not move the entry, so a document that
                            // is used often can still be closed first.
                            PDICache pdi_cache = _cachedPDIDocuments[thid].Dequeue();
                            pdi_cache.pdi.Close();
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Error dequeueing/closing pdi", ex);
                        }
                    }

                    // open file for pdi handling
                    PDIDocument pdi;
                    try
                    {
                        // When LocateFile returns null, the method returns null without marking
                        // the file as corrupted. Only a failure while loading marks the file.
                        file = Extension.LocateFile(file);
                        if (file == null)
                            return null;
                        // If loading throws, the catch below adds the file to the corrupted list.
                        // It adds the resolved path when LocateFile succeeded, and the original
                        // path when LocateFile itself threw.
                        pdi = PDIDocument.Load(file, false, true);
                    }
                    catch (Exception ex1)
                    {
                        AddToListOfCorruptedPDFs(file);
                        Logger.Error(handler => handler("Error adding to cache (inner catch): {0}", file), ex1);
                        return null;
                    }
                    // The queue entry stores the resolved path, and later cache lookups compare
                    // against that stored path. From here on the queue owns the document and
                    // closes it when the entry is evicted.
                    _cachedPDIDocuments[thid].Enqueue(new PDICache(file, pdi));

                    return pdi;
                }
                catch (Exception ex)
                {
                    Logger.Error(handler => handler("Error adding to cache (outer catch): {0}", file), ex);
                }
                return null;
            }
        }

        /// <summary>
        /// Looks up the current thread's queue and creates it on first use. Matching is a
        /// case-insensitive linear scan, so "C:\A.pdf" finds an entry stored as "c:\a.pdf". A miss
        /// loads the document into the cache, and null means it could not be found or loaded.
        /// </summary>
        private PDIDocument GetPDIDocumenFromCache(string file)
        {
            lock (ThisLock)
            {
                int thid = System.Threading.Thread.CurrentThread.ManagedThreadId;
                if (_cachedPDIDocuments == null)
                    _cachedPDIDocuments = new Dictionary<int, Queue<PDICache>>();
                if (!_cachedPDIDocuments.ContainsKey(thid))
                    _cachedPDIDocuments.Add(thid, new Queue<PDICache>(Extension.GetVariable<int>("r_int_max_cached_pdf", 5)));

                foreach (PDICache pdi_cache in _cachedPDIDocuments[thid])
                {
                    if (pdi_cache.file.ToLower().Equals(file.ToLower()))
                        return pdi_cache.pdi;
                }

                // AddPDIDocumentToCache is called while this lock is still held, so the check and
                // the insert happen as one step for this thread.
                return AddPDIDocumentToCache(file, thid);
            }
        }

        /// <summary>
        /// The cache is keyed by thread id, so this must run on the thread that filled the queue;
        /// otherwise it removes another thread's queue or nothing. Any exception is swallowed.
        /// </summary>
        private void RemovePDICacheForThread()
        {
            lock (ThisLock)
            {
                try
                {
                    int thid = System.Threading.Thread.CurrentThread.ManagedThreadId;
                    if (_cachedPDIDocuments == null)
                        return;
                    if (_cachedPDIDocuments.ContainsKey(thid))
                        _cachedPDIDocuments.Remove(thid);
                }
                catch { }
            }
        }

        /// <summary>
        /// Paths are stored in lower case and duplicates are skipped. Every membership test on this
        /// list therefore lowercases its argument first.
        /// </summary>
        private void AddToListOfCorruptedPDFs(string file)
        {
            lock (ThisLock)
            {
                if (_corruptedOrInvalidPDFs == null)
                    _corruptedOrInvalidPDFs = new List<string>();
                if (!_corruptedOrInvalidPDFs.Contains(file.ToLower()))
                    _corruptedOrInvalidPDFs.Add(file.ToLower());
            }
        }

        /// <summary>
        /// Internal, so other classes in the assembly can clear a file's corrupted status, for
        /// example before it is checked again.
        /// </summary>
        internal void RemoveFromListOfCorruptedPDFs(string file)
        {
            lock (ThisLock)
            {
                if (_corruptedOrInvalidPDFs != null)
                {
                    if (_corruptedOrInvalidPDFs.Contains(file.ToLower()))
                        _corruptedOrInvalidPDFs.Remove(file.ToLower());
                }
            }
        }

        /// <summary>
        /// Returns true when the file is already listed as corrupted. With openFileIfNecessary set,
        /// it may also open the file once as a probe. Any exception outside the probe makes it
        /// return false.
        /// </summary>
        private bool IsCorruptedPDF(string file, bool openFileIfNecessary = false)
        {
            lock (ThisLock)
            {
                try
                {
                    if (_corruptedOrInvalidPDFs.Contains(file.ToLower()))
                        return true;

                    if (openFileIfNecessary)
                    {
                        // A probe runs only when four conditions hold. The file has no hyperlink
                        // entry and has not been examined, in either extension. It lies inside the
                        // folder given by r_sequence_path_backslash. Its name ends in ".pdf",
                        // compared case-insensitively. The cache and examined-list checks use the
                        // path with its original case.
                        if ((!_listHyperlinks.ContainsKey(file) && !_pdfiumExtension._listHyperlinks.ContainsKey(file)
                            && !_examinedFiles_ev5_549.Contains(file) && !_pdfiumExtension._examinedFiles_ev5_549.Contains(file)) // don't open the file of it's already in the list, i.e.
                           && Extension.IsFileInContextFolder(file, Extension.GetVariable<string>("r_sequence_path_backslash", "???"), false) // like some other extensions, we must consider this info
                           && file.ToLower().EndsWith(".pdf"))  // so that we don't open refs outside the context path
                        {
                            // The file is marked as examined before it is opened, so a failing
                            // open is not retried on later calls.
                            _examinedFiles_ev5_549.Add(file);
                            PDIDocument pdi = null;
                            try
                            {
                                bool corruptionFound = false;

                                pdi = PDIDocument.Load(file, false, false);
                                Logger.Info("Opened:: " + file);

                                if (pdi == null)
                                {
                                    corruptionFound = true;
                                }

                                // An invalid document is accepted when a user password is set or
                                // it is encrypted, and is counted as corrupted otherwise.
                                if (!pdi.Valid) // the user password is set and the $PageCount$ parameter is not determined.
                                {
                                    if (!pdi.IsUserPasswordSet && !pdi.Encrypted)
                                    {
                                        corruptionFound = true;
                                    }
                                    else
                                    {
                                        corruptionFound = false;
                                    }
                                }

                                // This applies after the Valid check: an unencrypted document with
                                // zero or fewer pages is corrupted. Traced: Valid false and
                                // Encrypted true gives false, and stays false even with PageCount
                                // 0. Valid true, PageCount 0 and not encrypted gives true.
                                corruptionFound = corruptionFound || (pdi.PageCount <= 0 && !pdi.Encrypted); // the $PageCount$ parameter is less than or equal to zero and no authorization is set

                                if (corruptionFound)
                                {
                                    AddToListOfCorruptedPDFs(file);
                                    return true; // this causes the following IsCorruptedPDF() to return true, too
                                }
                            }
                            catch
                            {
                                // When the load throws, the PDFium extension decides. If PDFium
                                // does not confirm corruption, the method returns false and the
                                // file is not listed.
                                if (!_pdfiumExtension.pdfium_IsCorruptedPDF(null, file, null, true))  //the pdf can not be opened and we are not sure if the file is not ok
                                {
                                    return false;
                                }
                                AddToListOfCorruptedPDFs(file);
                                return true; // this causes the following IsCorruptedPDF() to return true, too
                            }
                            finally
                            {
                                // The finally block closes the probe document on every path,
                                // including the returns above. Errors while closing are only
                                // logged.
                                try
                                {
                                    if (pdi != null)
                                        pdi.Close();
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error(handler => handler("Error closing PDI: {0}", file), ex);
                                }
                            }

                        }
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
        /// Returns 0 instead of failing when the list has not been created yet.
        /// </summary>
        private int GetCorruptedPDFCounter()
        {
            lock (ThisLock)
            {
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

        /// <summary>
        /// Only the first filter stored under an id is kept. Later calls with a different filter
        /// for the same id are ignored.
        /// </summary>
        private void AddToIgnoredFilesFilters(string GUID, string filter)
        {
            lock (ThisLock)
            {
                if (!_ignoredFilesFilters.ContainsKey(GUID))
                    _ignoredFilesFilters.Add(GUID, filter);
            }
        }

        /// <summary>
        /// Returns an empty string when no filter was stored under the id.
        /// </summary>
        private string GetIgnoredFilesFilter(string GUID)
        {
            lock (ThisLock)
            {
                if (_ignoredFilesFilters.ContainsKey(GUID))
                    return _ignoredFilesFilters[GUID];
                return "";
            }
        }

        private int GetIgnoredFilesCounter(string GUID)
        {
            lock (ThisLock)
            {
                if (_ignoredFilesCounters.ContainsKey(GUID))
                    return _ignoredFilesCounters[GUID];
                return 0;
            }
        }

        /// <summary>
        /// The first call for an id leaves the counter at 1, and each later call adds 1.
        /// </summary>
        private void UpdateIgnoredFilesCounters(string GUID)
        {
            lock (ThisLock)
            {
                if (!_ignoredFilesCounters.ContainsKey(GUID))
                    _ignoredFilesCounters.Add(GUID, 0);
                _ignoredFilesCounters[GUID] = _ignoredFilesCounters[GUID] + 1;
            }
        }

        /// <summary>
        ///     Opens the PDF file of the loop and provides the PDIDocument object to the following
        ///     actions as long as the file is open. Corrupted or invalid documents are reported.
        ///     <div rendering="table">
        ///          <table>
        ///             <thead>
        ///                 <tr>
        ///                     <th>Parameter</th>
        ///                     <th>Description</th>
        ///                     <th>Default value</th>
        ///                     <th>Blankable</th>
        ///                 </tr>
        ///             </thead>
        ///             <tbody>
        ///                 <tr>
        ///                     <td>pdf</td>
        ///                     <td>PDF file that should be opened</td>
        ///                     <td>current output, i.e. $PDF$</td>
        ///                     <td>no</td>
        ///                 </tr>
        ///                 <tr>
        ///                     <td>ignore_file_list</td>
        ///                     <td><p>Filter for files that are left unopened.</p></td>
        ///                     <td><code class="highlighter-rouge">""</code></td>
        ///                     <td>yes</td>
        ///                 </tr>
        ///                 <tr>
        ///                     <td>fast_skipping_mode</td>
        ///                     <td><p>if <code>true</code>, the processing of files that are excluded by
        ///                                                     ignore_file_list is aborted for the following actions.</p></td>
        ///                     <td><code class="highlighter-rouge">false</code></td>
        ///                     <td>no</td>
        ///                 </tr>
        ///                 <tr>
        ///                     <td>show_ignored</td>
        ///                     <td><p>Determines whether to show ignored files or not</p></td>
        ///                     <td><code class="highlighter-rouge">true</code></td>
        ///                     <td>no</td>
        ///                 </tr>
        ///                 <tr>
        ///                     <td>xfa_corruption</td>
        ///                     <td>Texts separated by '|' whose presence in the document's JavaScript marks a corrupted XFA document</td>
        ///                     <td><code class="highlighter-rouge">"Please
        ///                                 wait...|viewer may not be able to display this type of document"</code></td>
        ///                     <td>yes</td>
        ///                 </tr>
        ///                 <tr>
        ///                     <td>skip_page_check</td>
        ///                     <td><p>If true, the pages of the document are not checked for invalid content.</p></td>
        ///                     <td><code class="highlighter-rouge">false</code></td>
        ///                     <td>yes</td>
        ///                 </tr>
        ///                 <tr>
        ///                     <td>hide_findings</td>
        ///                     <td><p>If true, the findings for documents that are corrupted or could not be loaded are suppressed.</p></td>
        ///                     <td><code class="highlighter-rouge">false</code></td>
        ///                     <td>yes</td>
        ///                 </tr>
        ///                 <tr>
        ///                     <td>save_result_to</td>
        ///                     <td><p>Name of the workflow variable that receives "corrupted" (followed by the number of the
        ///                                                     invalid page, if any) for a corrupted document.</p></td>
        ///                     <td><code class="highlighter-rouge">""</code></td>
        ///                     <td>yes</td>
        ///                 </tr>
        ///                 <tr>
        ///                     <td>report_text</td>
        ///                     <td><p>If defined, the finding shows this text instead of the file name.</p></td>
        ///                     <td><code class="highlighter-rouge">""</code></td>
        ///                     <td>yes</td>
        ///                 </tr>
        ///                 <tr>
        ///                     <td>save_docs_with_yapp_errors_to</td>
        ///                     <td><p>Name of the workflow variable to which files that could only be opened with the PDFium
        ///                                                     fallback are appended, separated by '|'.</p></td>
        ///                     <td><code class="highlighter-rouge">""</code></td>
        ///                     <td>yes</td>
        ///                 </tr>
        ///                 <tr>
        ///                     <td>save_trailer_error_to</td>
        ///                     <td><p>Name of the workflow variable that indicates trailer errors; it is reset at the start</p></td>
        ///                     <td><code class="highlighter-rouge">""</code></td>
        ///                     <td>yes</td>
        ///                 </tr>
        ///              </tbody>
        ///         </table>
        ///     </div>
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{4A96F0F7-C0B6-46ED-84FD-E4484E6068F6}", Category = "PDF", Subject = "Initialization", Check = "PDF loading with loop", Parameters = "pdf,ignore_file_list,fast_skipping_mode,show_ignored,hide_findings,save_result_to,report_text,save_docs_with_yapp_errors_to,save_trailer_error_to", LicKey = "PDF")]
        public void InitializeLoop(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // pos selects which of the activity's implementations supplies the parameters. Index 0
            // is also used below to register and report the ignore filter once.
            int pos = Extension.GetActionParamsIndex(activity, modParams);
            var ap = activity.Implementations[pos].ActionParameters;

            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, ap, modParams, "");
            bool fastSkippingMode = Misc.BoolFromString(Extension.GetParam("fast_skipping_mode", ap, modParams, "false"));
            string show_ignored = Extension.GetParam("show_ignored", ap, modParams, "true");
            // A show_ignored value that was set but left empty is treated as true.
            if (string.IsNullOrEmpty(show_ignored))
                show_ignored = "true";  //Backward compatibility
            bool bshow_ignored = Misc.BoolFromString(show_ignored);
            bool skip_page_check = Misc.BoolFromString(Extension.GetParam("skip_page_check", ap, modParams, "false"));
            // An empty xfa_corruption value falls back to the same default texts, so the XFA check
            // always has patterns to search for.
            string xfa_corruption = Extension.GetParamResolved("xfa_corruption", ap, modParams, false, "Please wait...|viewer may not be able to display this type of document");
            if (string.IsNullOrEmpty(xfa_corruption))
                xfa_corruption = "Please wait...|viewer may not be able to display this type of document";
            bool hide_findings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", ap, modParams, false, "false"));
            // The variable names read here are trimmed. An empty name means that result is not
            // stored.
            string result = Extension.GetParamResolved("save_result_to", ap, modParams, false, "").Trim();
            string save_report_text = Extension.GetParamResolved("report_text", ap, modParams, false, "").Trim();
            string save_docs_with_yapp_errors_to = Extension.GetParamResolved("save_docs_with_yapp_errors_to", ap, modParams, false, "").Trim();
            string save_trailer_error_to = Extension.GetParamResolved("save_trailer_error_to", ap, modParams, false, "").Trim();

            // reset the result variables
            if (!string.IsNullOrEmpty(result))
                Extension.SetVariable<string>(result, "");
            // The trailer-error variable is also cleared for every file, before the dry-run
            // return, so a value from an earlier file does not remain.
            if (!string.IsNullOrEmpty(save_trailer_error_to))
                Extension.SetVariable<string>(save_trailer_error_to, "");

            // Dry run?
            if (activity.IsTest)
                return;

            // The filter is registered under "INIT" only for implementation 0. The first filter
            // ever stored is the one used for reporting.
            if (!string.IsNullOrEmpty(ignoreFileList) && pos == 0)
            {
                AddToIgnoredFilesFilters("INIT", ignoreFileList);
                if(bshow_ignored)
                    _runtimeData.Reporting.UpdateInfo(activity.GUID, I18N.L10N("i18n_txt_rpt_pdf_ignore_list_applies_to_all"), String.Format(I18N.L10N("i18n_txt_rpt_pdf_ignored_files_filter"), ignoreFileList),
                                             String.Format(I18N.L10N("i18n_txt_rpt_pdf_ignored_files"), GetIgnoredFilesCounter("INIT").ToString()));
            }

            // Without a pdf parameter there is nothing to open. This check comes after the
            // ignore-filter reporting, so that reporting still happens.
            if (modParams == null || !modParams.ContainsKey(P_PDF))
                return;

            // A flag left over from the previous file is removed first. Dictionary.Add below would
            // throw if the key were still present.
            if (modParams.ContainsKey("INIT_ABORT"))
                modParams.Remove("INIT_ABORT");
            // From here on, the file path comes from modParams, not from the activity's
            // parameters.
            string file = modParams[P_PDF].Value.ToString();
            try
            {
                Extension.OutBaselinOptimizationCache("overwrite", file + "/PDF",
                                                      new FileInfo(file).LastWriteTime.ToString("s"));

                // When earlier validation results still apply, INIT_ABORT stops the following
                // actions for this file. Each sibling item in the parent composite then reuses its
                // previous results instead.
                if (CheckPreviousPDFValidationResults(activity, file))
                {
                    try
                    {
                        ActionParam ap_a = new ActionParam();
                        ap_a.Value = "true";
                        modParams.Add("INIT_ABORT", ap_a);

                        string app_url = Extension.GetVariable<string>("r_app_pool_url", "");
                        string path_in_app_pool = Extension.GetVariable<string>("r_app_pool_path", "");
                        bool load_valid_results_from_app_pool = !string.IsNullOrEmpty(app_url) &&
                                                                !string.IsNullOrEmpty(path_in_app_pool);

                        IWorkflowCompositeItem compositeParent = activity.Parent as IWorkflowCompositeItem;
                        foreach (IWorkflowItem somebody in _profileData.GetCompositeChildren(compositeParent))
                        {
                            // The sibling results are looked up with the URL form of the file
                            // path.
                            file = Extension.MakeURL(file);
                            ReusePreviousResults(somebody, file);
                        }
                    }
                    catch { }
                    return;
                }
            }
            catch (Exception e)
            {
                // An error while preparing baseline optimization is only logged. The method then
                // goes on to open the file in full.
                Logger.Error("Error in InitializeLoop - BOV preparation. File cannot be skipped.", e);
            }

            try
            {
                // for the PDF/Initialize action, we have to open the file and apply actions on it
                if (IgnoreThisDocumentEx(activity, pos, file, ignoreFileList, false, false))
                {
                    // Without fast skipping, INIT_ABORT is not set, so the following actions still
                    // run for an ignored file.
                    if (fastSkippingMode)
                    {
                        // abort the following actions for this file
                        try
                        {
                            ActionParam ap_a = new ActionParam();
                            ap_a.Value = "true";
                            modParams.Add("INIT_ABORT", ap_a);
                        }
                        catch { }
                    }

                    // The counter is increased for each ignored file, and the report is refreshed
                    // with the new total.
                    UpdateIgnoredFilesCounters("INIT");
                    if(bshow_ignored)
                        _runtimeData.Reporting.UpdateInfo(activity.GUID, I18N.L10N("i18n_txt_rpt_pdf_ignore_list_applies_to_all"), String.Format(I18N.L10N("i18n_txt_rpt_pdf_ignored_files_filter"), ignoreFileList), String.Format(I18N.L10N("i18n_txt_rpt_pdf_ignored_files"), GetIgnoredFilesCounter("INIT").ToString()));

                    Logger.Info(handler => handler("Rule {0} - Ignored file: {1}", activity.Name, file));
                    return;
                }

                ActionParam ap_pdi = new ActionParam();
                try
                {
                    // If loading fails and r_pdf_use_pdfium_fallback is true, the PDFium extension
                    // initializes the loop itself. Otherwise the exception reaches the outer
                    // catch.
                    ap_pdi.Value = PDIDocument.Load(file, false, false);
                }
                catch (Exception e)
                {
                    Logger.Info(file, e);
                    if (Extension.GetVariable<bool>("r_pdf_use_pdfium_fallback", false))
                    {
                        try
                        {
                            _pdfiumExtension.pdfium_InitializeLoop(activity, modParams);
                        }
                        catch (Exception e2)
                        {
                            // hide_findings is set before rethrowing. The outer catch then marks
                            // the file as corrupted, sets the result and sets INIT_ABORT, but
                            // emits no finding.
                            hide_findings = true;
                            throw e2;
                        }
                        // The fallback counts as successful when "pdfex" exists and either holds a
                        // PDFium document or reports a user password.
                        if (!modParams.ContainsKey("pdfex") || (((PDFEx)modParams["pdfex"].Value).PdfiumDoc == null && !((PDFEx)modParams["pdfex"].Value).IsUserPasswordSet))
                        {
                            hide_findings = true;
                            throw new Exception("Document could not be loaded.");
                        }

                        // The append is a read-modify-write of a shared variable, so it is done
                        // under the lock. For example, "" becomes "a.pdf|", and then
                        // "a.pdf|b.pdf|".
                        lock (ThisLock)
                        {
                            if (!String.IsNullOrEmpty(save_docs_with_yapp_errors_to))
                            {
                                string tmp_val = Extension.GetVariable<string>(save_docs_with_yapp_errors_to, "");
                                tmp_val = tmp_val + file + "|";
                                Extension.SetVariable<string>(save_docs_with_yapp_errors_to, tmp_val);
                            }
                        }
                        Logger.Info(handler => handler("Rule {0} - File that could not be opened with YAPP: {1} (file will be processed with PDFIUM)", activity.Name, file));
                        // Returns without adding P_PDIDOCUMENT. The following actions work through
                        // "pdfex" instead, and Cleanup closes it.
                        return;
                    }
                    else
                        throw e;
                }

                // The following actions take the open document from this entry, and Cleanup closes
                // it.
                modParams.Add(P_PDIDOCUMENT, ap_pdi);
                Logger.Info(handler => handler("Opened: {0}", file));
                // Records the open time that Cleanup uses for its duration log. An older entry for
                // the same file is replaced.
                lock (ThisLock)
                {
                    if (_duration.ContainsKey(file))
                        _duration.Remove(file);
                    _duration.Add(file, System.DateTime.Now);
                }
                PDIDocument pdi = (PDIDocument)ap_pdi.Value;

                bool corruptionFound = false;
                int corruptedPage = 0;
                // Applies the same validity rules as IsCorruptedPDF and adds a page-content check.
                // Any exception in this block counts as corruption.
                try
                {
                    if (pdi == null)
                    {
                        corruptionFound = true;
                    }
                    if (!pdi.Valid) // the user password is set and the $PageCount$ parameter is not determined.
                    {
                        if (!pdi.IsUserPasswordSet && !pdi.Encrypted)
                        {
                            corruptionFound = true;
                        }
                        else
                        {
                            corruptionFound = false;
                        }
                    }

                    corruptionFound = corruptionFound || (pdi.PageCount <= 0 && !pdi.Encrypted); // the $PageCount$ parameter is less than or equal to zero and no authorization is set
                    
                    if(!skip_page_check)
                    {
                        // CheckInvalidPageContent returns 0 when no invalid page is found. Any
                        // other value marks the document as corrupted, and a positive value is
                        // reported as the page number.
                        corruptedPage = CheckInvalidPageContent(activity, pdi);
                        corruptionFound = corruptionFound || (corruptedPage != 0);
                    }
                }
                catch
                {
                    // we probably get an error if the PDF is corrupted somehow
                    corruptionFound = true;
                }

                // The XFA check runs only when no other corruption was found. Its errors are
                // logged and leave the document counted as valid.
                try
                {
                    if (!corruptionFound)
                        corruptionFound = IsCorrruptedXFA(pdi, xfa_corruption.Split('|').ToList());
                }
                catch (Exception exif1)
                {
                    Logger.Error(handler => handler("Error checking for being a corrupted XFA document: {0}", file), exif1);
                }

                // A corrupted document is still left in modParams and INIT_ABORT is not set here,
                // so the following actions still run for it.
                if (corruptionFound)
                {
                    AddToListOfCorruptedPDFs(file);

                    // The page detail appears only when the finding shows the file name. When
                    // report_text is set, it replaces the whole text. The result becomes
                    // "corrupted", or "corrupted:7" when page 7 is invalid.
                    if (!hide_findings && string.IsNullOrEmpty(save_report_text))
                    {
                        if (corruptedPage > 0)
                        {
                            Extension.FindingPDF(activity, pos, file, I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"), false, new[] { file + I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid_page", new[] { corruptedPage.ToString() }) });
                        }
                        else
                        {
                            Extension.FindingPDF(activity, pos, file, I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"), false, new[] { file });
                        }
                    }
                    else if (!hide_findings && !string.IsNullOrEmpty(save_report_text))
                        Extension.FindingPDF(activity, pos, file, I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"), false, new[] { save_report_text });

                    if (!String.IsNullOrEmpty(result))
                        Extension.SetVariable<string>(result, "corrupted" + (corruptedPage > 0 ? ":" + corruptedPage.ToString(): ""));
                }
                else
                {
                    // Page counts of valid documents are summed across threads under the lock. For
                    // example, 0 becomes 12 after a 12-page file, then 15 after a 3-page file.
                    double r_pdf_total_pages;
                    lock (ThisLock)
                    {
                        r_pdf_total_pages = Extension.GetVariable<double>("r_pdf_total_pages", 0);
                        r_pdf_total_pages += pdi.PageCount;
                        Extension.SetVariable<double>("r_pdf_total_pages", r_pdf_total_pages);
                    }
                }
            }
            catch (Exception e)
            {
                // Any other failure is reported in the same way. The result is set to "corrupted"
                // without a page number, and INIT_ABORT stops the following actions.
                AddToListOfCorruptedPDFs(file);
                if (!hide_findings && string.IsNullOrEmpty(save_report_text))
                    Extension.FindingPDF(activity, pos, file, I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"), false, new[] { file });
                if (!hide_findings && !string.IsNullOrEmpty(save_report_text))
                    Extension.FindingPDF(activity, pos, file, I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"), false, new[] { save_report_text });

                Logger.Error(handler => handler("Error in PDF analysis (initializing loop): {0}", file), e);

                if (!String.IsNullOrEmpty(result))
                    Extension.SetVariable<string>(result, "corrupted");

                ActionParam ap_a = new ActionParam();
                ap_a.Value = "true";
                modParams.Add("INIT_ABORT", ap_a);
            }
        }

        /// <summary>
        /// Called by the dispatcher after a document operation was finished: records external links for the
        /// baseline optimization cache, clears the document's caches and closes the document.
        ///     <div rendering="table">
        ///          <table>
        ///             <thead>
        ///                 <tr>
        ///                     <th>Parameter</th>
        ///                     <th>Description</th>
        ///                     <th>Default value</th>
        ///                     <th>Blankable</th>
        ///                 </tr>
        ///             </thead>
        ///             <tbody>
        ///                 <tr>
        ///                     <td>pdf</td>
        ///                     <td>PDF file that was opened</td>
        ///                     <td>current output, i.e. $PDF$</td>
        ///                     <td>no</td>
        ///                 </tr>
        ///                 <tr>
        ///                     <td>keep_cache</td>
        ///                     <td><p>Normally, hyperlink, bookmark, annotation and font cache info will be immediately erased from internal caches after cleanup.
        ///                                                     Using this setting to 'true', the caches of the document are kept.</p></td>
        ///                     <td><code class="highlighter-rouge">false</code></td>
        ///                     <td>yes</td>
        ///                 </tr>
        ///             </tbody>
        ///         </table>
        ///     </div>
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{BE786795-5DC5-4F95-BD28-A17C8ACB44EC}", Category = "PDF", Subject = "Hyperlinks/Bookmarks caches", Check = "Cleanup", Parameters = "pdf", LicKey = "PDF")]
        public void Cleanup(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Reads its parameters from the implementation selected by pos, as InitializeLoop
            // does.
            int pos = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> ap = activity.Implementations[pos].ActionParameters;

            // The resolved path is the key into every cache below. Those keys are case-sensitive,
            // so the path must match how the caches were filled.
            string file = Extension.GetParamResolved(P_PDF, ap, modParams, false);
            // for hyperlink cache purposes
            bool keepCache = Misc.BoolFromString(Extension.GetParamResolved("keep_cache", ap, modParams, false, "false"));
            // With keep_cache true, the file's cache entries are neither written to the
            // optimization cache nor removed. The documents are still closed below.
            if (!keepCache)
            {
                // do not overwrite existing optimization caches
                if (!_runtimeData.Get<bool>("r_baseline_optimization_do_not_write_cache", false))
                {
                    // A target is external when it is not empty and differs from the file itself,
                    // ignoring case. A hyperlink hit skips the bookmark scan of the same list set.
                    // The PDFium lists are scanned either way, and each hit overwrites the value
                    // that was written before it.
                    bool pdfHasExternalReference = false;

                    if (_listHyperlinks != null && _listHyperlinks.ContainsKey(file))
                    {
                        //check for external hyperlinks
                        foreach (var item in _listHyperlinks[file])
                        {
                            if (!string.IsNullOrEmpty(item.FullTargetPath) && !item.FullTargetPath.Equals(file, StringComparison.InvariantCultureIgnoreCase))
                            {
                                Extension.OutBaselinOptimizationCache("overwrite", file + "/PDF$", "PDF issue: external hyperlinks");
                                pdfHasExternalReference = true;
                                break;
                            }
                        }
                    }

                    if (_listBookmarks != null && _listBookmarks.ContainsKey(file) && !pdfHasExternalReference)
                    {
                        //check for external bookmarks
                        foreach (var item in _listBookmarks[file])
                        {
                            if (!string.IsNullOrEmpty(item.FullTargetPath) && !item.FullTargetPath.Equals(file, StringComparison.InvariantCultureIgnoreCase))
                            {
                                Extension.OutBaselinOptimizationCache("overwrite", file + "/PDF$", "PDF issue: external bookmarks");
                                break;
                            }
                        }
                    }

                    if (_pdfiumExtension._listHyperlinks != null && _pdfiumExtension._listHyperlinks.ContainsKey(file))
                    {
                        //check for external hyperlinks
                        foreach (var item in _pdfiumExtension._listHyperlinks[file])
                        {
                            if (!string.IsNullOrEmpty(item.FullTargetPath) && !item.FullTargetPath.Equals(file, StringComparison.InvariantCultureIgnoreCase))
                            {
                                Extension.OutBaselinOptimizationCache("overwrite", file + "/PDF$", "PDF issue: external hyperlinks");
                                pdfHasExternalReference = true;
                                break;
                            }
                        }
                    }

                    if (_pdfiumExtension._listBookmarks != null && _pdfiumExtension._listBookmarks.ContainsKey(file) && !pdfHasExternalReference)
                    {
                        //check for external bookmarks
                        foreach (var item in _pdfiumExtension._listBookmarks[file])
                        {
                            if (!string.IsNullOrEmpty(item.FullTargetPath) && !item.FullTargetPath.Equals(file, StringComparison.InvariantCultureIgnoreCase))
                            {
                                Extension.OutBaselinOptimizationCache("overwrite", file + "/PDF$", "PDF issue: external bookmarks");
                                break;
                            }
                        }
                    }
                }
                // Removes the file's entries from both this extension's caches and the PDFium
                // extension's caches, under the shared lock.
                lock (ThisLock)
                {
                    if (_listHyperlinks != null && _listHyperlinks.ContainsKey(file))
                        _listHyperlinks.Remove(file);
                    if (_listBookmarks != null && _listBookmarks.ContainsKey(file))
                        _listBookmarks.Remove(file);
                    if (_listAnnotations != null && _listAnnotations.ContainsKey(file))
                        _listAnnotations.Remove(file);
                    if (_listFonts != null && _listFonts.ContainsKey(file))
                        _listFonts.Remove(file);
                    
                    if (_pdfiumExtension._listHyperlinks != null && _pdfiumExtension._listHyperlinks.ContainsKey(file))
                        _pdfiumExtension._listHyperlinks.Remove(file);
                    if (_pdfiumExtension._listBookmarks != null && _pdfiumExtension._listBookmarks.ContainsKey(file))
                        _pdfiumExtension._listBookmarks.Remove(file);
                    if (_pdfiumExtension._listAnnotations != null && _pdfiumExtension._listAnnotations.ContainsKey(file))
                        _pdfiumExtension._listAnnotations.Remove(file);
                    if (_pdfiumExtension._listFonts != null && _pdfiumExtension._listFonts.ContainsKey(file))
                        _pdfiumExtension._listFonts.Remove(file);
                }
            }

            // for ref check purposes
            if (modParams != null && modParams.ContainsKey(P_PDIDOCUMENT))
            {
                // Each close is tried separately, so a failure closing the PDIDocument does not
                // stop the PDFEx from being closed.
                try
                {
                    ((PDIDocument)modParams[P_PDIDOCUMENT].Value).Close();
                }
                catch (Exception e)
                {
                    Logger.Error(handler => handler("Error closing PDI: {0}", file), e);
                }
            }

            // Present only when InitializeLoop used the PDFium fallback or PDFium opened the file
            // itself.
            if (modParams != null && modParams.ContainsKey("pdfex"))
            {
                try
                {
                    ((PDFEx)modParams["pdfex"].Value).Close(modParams);
                }
                catch (Exception e)
                {
                    Logger.Error(handler => handler("Error closing PDFEx: {0}", file), e);
                }
            }

            // Logs the open time from this extension's start entry if there is one. Otherwise it
            // uses PDFium's static start entry, and if neither exists it logs a plain close
            // message. Each start entry is removed after use.
            if (_duration != null && _duration.ContainsKey(file))
            {
                Logger.Info(handler => handler("Closed: {0};Duration;{1}", file, (DateTime.Now - _duration[file])));
                lock (ThisLock)
                {
                    _duration.Remove(file);
                }
            }
            else if (WorkflowExtension_PDFIUM._duration != null && WorkflowExtension_PDFIUM._duration.ContainsKey(file))
            {
                Logger.Info(handler => handler("Closed: {0};Duration;{1}", file, (DateTime.Now - WorkflowExtension_PDFIUM._duration[file])));
                lock (ThisLock)
                {
                    WorkflowExtension_PDFIUM._duration.Remove(file);
                }
            }
            else
            {
                Logger.Info(handler => handler("Closed: {0}", file));
            }
        }
    }
}
#endregion

/*! @} End of Doxygen Groups*/
