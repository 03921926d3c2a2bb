/*
 * Checks that every file in a submission folder is reached by a hyperlink or bookmark in its
 * table-of-contents PDFs, and reports each file that is not. Check_VNeeS_011 has two paths. With
 * no toc_file, it walks the whole sequence folder and tests each file against a fixed set of TOC
 * paths plus the TOC list that Check_VNeeS_011_CTD writes to runtime data, so the CTD check must
 * run first for those TOCs to count. With a toc_file, it reads that TOC's hyperlinks and
 * bookmarks, merges in p3e-toc.pdf entries when the TOC is a p3-toc, and compares every file under
 * the TOC's folder against the resolved targets. Link lists are taken from the shared
 * _listHyperlinks and _listBookmarks caches when present, and fed back to them otherwise; a
 * document that loads as PDFEx hands the whole check to _pdfiumExtension.
 */
using ZALVAVIA.Automator.Globals;
using Zalvavia.YAPP;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Text.RegularExpressions;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDF
    {
        /// <summary>
        /// Entry point of the module TOC check. An empty toc_file selects the sequence-wide scan
        /// below; otherwise only the folder of the given TOC is scanned. Every problem is reported
        /// through Extension.FindingPDF and never thrown, and a missing TOC folder or an unloadable
        /// TOC ends the check silently.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{5DA3C4F4-7376-40DE-9261-C8C779D6372B}", Category = "PDF", Subject = "Tables of Contents", Check = "Module TOC references (VNeeS_011)", Parameters = "toc_file,ignore_file_list,forbid_links_to_add_info,include_encrypted", LicKey = "PDF")]
        public void Check_VNeeS_011(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // The index selects which implementation of the activity holds this action's
            // parameters; the same index is passed to every FindingPDF call so findings land on
            // that implementation.
            int actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> action_params = activity.Implementations[actionParamsIndex].ActionParameters;

            string tocFile = Extension.GetParamResolved("toc_file", action_params, modParams);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, action_params, modParams, "");
            // The flag defaults to false, so links into add-info are only reported when the
            // profile turns this on.
            bool forbidLinksToAddinfo = Misc.BoolFromString(Extension.GetParamResolved("forbid_links_to_add_info", action_params, modParams, false, "false"));
            bool includeEncrypted = Misc.BoolFromString(Extension.GetParam("include_encrypted", action_params, modParams, "false"));
            // process_multi_actions and case_sensitive are not in the exported Parameters list,
            // but they are still read and passed on to every link and bookmark reader below.
            bool processMultiActions = Misc.BoolFromString(Extension.GetParam("process_multi_actions", action_params, modParams, "false"));
            string sCaseSensitive = Extension.GetParamResolved("case_sensitive", action_params, modParams, false, "");


            // Sequence-wide mode: a file passes if any of the fixed TOCs, or any TOC recorded
            // earlier in r_m2_m3_tocsies, links to it. Files under add-info never need a link.
            if (string.IsNullOrEmpty(tocFile))
            {
                DirectoryInfo seqDir = new DirectoryInfo(Extension.GetVariable<string>("r_sequence_path_backslash"));
                string gtocPath = Path.Combine(seqDir.FullName, "gtoc.pdf");
                // Paths are relative to the sequence folder and use backslashes, so Path.Combine
                // yields for example seq\p3\3e-gmo\p3e-toc.pdf.
                string[] tocList = new string[] { "gtoc.pdf", "p1\\p1-toc.pdf", "p2\\p2-toc.pdf", "p3\\p3-toc.pdf", "p3\\3e-gmo\\p3e-toc.pdf", "p4\\p4-toc.pdf", "p5\\p5-toc.pdf", "p6\\p6-toc.pdf" };

                foreach (string file in IO.EnumerateFiles(seqDir.FullName, "*.*", SearchOption.AllDirectories))
                {
                    // The global TOC is not required to link to itself.
                    if (file.Equals(gtocPath, StringComparison.InvariantCultureIgnoreCase)) continue;

                    // Lower-casing and turning '/' into '\' lets one Contains test catch add-info
                    // folders with either separator or any casing, for example
                    // seq/M1/Add-Info/x.pdf.
                    if (file.ToLower().Replace('/', '\\').Contains("\\add-info\\"))
                    {
                        // Files under add-info are only ever reported, never required; the
                        // continue below skips them whether or not the flag is set.
                        if (IsLinked(gtocPath, file) & forbidLinksToAddinfo)
                            Extension.FindingPDF(activity, actionParamsIndex, Path.GetFileName(tocFile), "gtoc.pdf should not have a link or bookmark to files in add-info", true, file);
                        continue;
                    }

                    // The path is lower-cased before IgnoreFile sees it, so regex entries in the
                    // ignore list are matched against a lower-case path.
                    if (!string.IsNullOrEmpty(ignoreFileList) && IgnoreFile(file.ToLower(), ignoreFileList)) continue;

                    bool linked = false;
                    // The loop stops at the first TOC that links to the file; the order of tocList
                    // only affects how soon that happens.
                    foreach (string toc in tocList)
                    {
                        if (IsLinked(Path.Combine(seqDir.FullName, toc), file))
                        {
                            linked = true;
                            break;
                        }
                    }

                    if (!linked)
                    {
                        // tables of contents of the CTD sections found before
                        foreach (string toc in _runtimeData.Get<string>("r_m2_m3_tocsies", "").Split('|'))
                        {
                            if (!string.IsNullOrEmpty(toc) && IsLinked(toc, file))
                            {
                                linked = true;
                                break;
                            }
                        }
                    }

                    if (!linked)
                        Extension.FindingPDF(activity, actionParamsIndex, tocFile, tocFile, false, I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + file);
                }
            }
            else
            {
                // refDir is the folder whose files must all be linked. It keeps the original TOC
                // folder even when tocFile is replaced below.
                string refDir = Path.GetDirectoryName(tocFile); // c:\data\submissions\08461\...\index.pdf=> c:\data\submissions
                string gtocDir = Path.GetDirectoryName(tocFile); // c:\data\submissions\index.pdf => c:\data\submissions

                // A missing TOC folder ends the check without any finding.
                if (!Directory.Exists(refDir)) return;

                bool isCTD = true;
                // When the named TOC does not exist, r_app_path\gtoc.pdf is checked instead and
                // isCTD is cleared. That switches off the missing-link findings at the end, so
                // only the add-info findings can still be raised.
                if (!File.Exists(tocFile))
                {
                    tocFile = Path.Combine(Extension.GetVariable<string>("r_app_path"), "gtoc.pdf"); // c:\data\submissions\index.pdf
                    gtocDir = Path.GetDirectoryName(tocFile); // c:\data\submissions\index.pdf => c:\data\submissions

                    isCTD = false;
                }
                // p3e-toc.pdf is looked for in a 3e-gmo folder beside the TOC. It is only read
                // when tocFile contains "p3-toc"; this test is case-sensitive, so P3-TOC.pdf does
                // not qualify.
                string gtocp3df = Path.Combine(Path.GetDirectoryName(tocFile), "3e-gmo\\p3e-toc.pdf"); // c:\data\submission\3e-gmo\p3e-tol.pdf

                List<LinkInfo> listHyperlinksP3E = new List<LinkInfo>();

                // Get the hyperlink list
                List<LinkInfo> listHyperlinks;
                // A cached list means the TOC was read by an earlier run. The cached p3e-toc
                // entries are appended so that links from either document count for a p3-toc.
                if (_listHyperlinks.ContainsKey(tocFile))
                {
                    listHyperlinks = _listHyperlinks[tocFile];
                    if (_listHyperlinks.ContainsKey(gtocp3df) && tocFile.Contains("p3-toc"))
                    {
                        foreach(LinkInfo linkInfo in _listHyperlinks[gtocp3df])
                        {
                            try { listHyperlinks.Add(linkInfo); }
                            catch { }
                        }
                    }
                }
                else
                {
                    listHyperlinks = new List<LinkInfo>();
                    bool usePDFium = true;
                    try
                    {
                        // LoadPDFDocument returns null, the string "file not found", a PDFEx or a
                        // PDIDocument. The first two end the whole check with no finding, and a
                        // PDFEx passes the entire check to the PDFium extension.
                        object pdfDoc = LoadPDFDocument(tocFile, modParams, ref usePDFium, true);
                        if (pdfDoc == null) return;

                        if (pdfDoc is string && ((string)pdfDoc).Equals("file not found")) return;

                        if (pdfDoc is PDFEx)
                        {
                            // The PDFium path repeats the whole check, so this method returns at
                            // once rather than also reading bookmarks or scanning files.
                            _pdfiumExtension.pdfium_Check_VNeeS_011(activity, modParams);
                            return;
                        }

                        PDIDocument _pdfDoc = (PDIDocument)pdfDoc;
                        try
                        {
                            // LinkType.notset and the two false flags are passed unchanged to
                            // every reader call in this file; the gathered links are added to
                            // listHyperlinks through the ref argument.
                            GetHyperlinks(_pdfDoc, tocFile, LinkType.notset, false, false, ref listHyperlinks, processMultiActions, includeEncrypted, sCaseSensitive);
                            if (tocFile.Contains("p3-toc") && File.Exists(gtocp3df))
                            {
                                try
                                {
                                    // p3e-toc.pdf is opened with TryLoadPDF and never closed here.
                                    // A failure there is retried with PDFium only when
                                    // r_pdf_use_pdfium_fallback is set.
                                    PDIDocument p3edoc = TryLoadPDF(gtocp3df);
                                    GetHyperlinks(p3edoc, gtocp3df, LinkType.notset, false, false, ref listHyperlinksP3E, processMultiActions, includeEncrypted, sCaseSensitive);
                                } catch (Exception exx)
                                {
                                    if (Extension.GetVariable<bool>("r_pdf_use_pdfium_fallback"))
                                    {
                                        PDFEx p3edocPdfium = pdfium_TryLoadPDF(gtocp3df, modParams);

                                        // The xref error count is discarded.
                                        int errorInXref = 0;
                                        _pdfiumExtension.pdfium_ProcessHyperlinks(gtocp3df, p3edocPdfium, false, ref listHyperlinksP3E, ref errorInXref, processMultiActions, sCaseSensitive);
                                    }
                                    else
                                        throw exx;
                                }
                                // Entries are copied one by one so the p3e-toc links can also be
                                // cached separately under their own path further down.
                                foreach (LinkInfo hl in listHyperlinksP3E) {
                                    try { listHyperlinks.Add(hl); } 
                                    catch { }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The check goes on after this finding with whatever listHyperlinks
                            // holds at that point.
                            Extension.FindingPDF(activity, actionParamsIndex, tocFile, I18N.AddWrapper("i18n_txt_rpt_pdf_could_not_get_hyperlinks"), true, tocFile);
                            Logger.Error((handler) => handler("Could not process hyperlinks from {0}", tocFile), ex);
                        }

                        // The main document is closed only while usePDFium is still true after
                        // LoadPDFDocument, and a failing Close is ignored.
                        try { if (usePDFium) _pdfDoc.Close(); }
                        catch { }

                    }
                    catch (Exception _ex)
                    {
                        // After a load failure the hyperlink list stays empty, so with isCTD set
                        // the file loop reports every file that no bookmark reaches.
                        Extension.FindingPDF(activity, actionParamsIndex, tocFile, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, tocFile);
                        Logger.Error(string.Format("Could not load {0}", tocFile), _ex);
                    }
                    // Items are handed over under the key tocFile, the same key the ContainsKey
                    // test above looks up. This list already includes the merged p3e-toc links,
                    // and those links are also stored under gtocp3df.
                    if (listHyperlinks != null)
                    {
                        foreach (LinkInfo item in listHyperlinks)
                            UpdateCachedHyperlinkList(tocFile, item);
                    }
                    if (listHyperlinksP3E != null)
                    {
                        foreach (LinkInfo item in listHyperlinksP3E)
                            UpdateCachedHyperlinkList(gtocp3df, item);
                    }
                }

                // Get the bookmark list
                List<LinkInfo> listBookmarksP3E = new List<LinkInfo>();
                // Bookmarks follow the same cache, load, fallback and merge steps as the
                // hyperlinks above. On a cache miss the TOC is opened a second time for this.
                List<LinkInfo> listBookmarks;
                if (_listBookmarks.ContainsKey(tocFile))
                {
                    listBookmarks = _listBookmarks[tocFile];
                    if (_listBookmarks.ContainsKey(gtocp3df) && tocFile.Contains("p3-toc"))
                    {
                        foreach (LinkInfo linkInfo in _listBookmarks[gtocp3df])
                        {
                            try { listBookmarks.Add(linkInfo); }
                            catch { }
                        }
                    }

                }
                else
                {
                    listBookmarks = new List<LinkInfo>();
                    bool usePDFium = true;
                    try
                    {
                        // Reloading here can still end the check or pass it to PDFium even after
                        // the hyperlinks were gathered, and in that case nothing more is reported
                        // here.
                        object pdfDoc = LoadPDFDocument(tocFile, modParams, ref usePDFium, true);
                        if (pdfDoc == null) return;

                        if (pdfDoc is string && ((string)pdfDoc).Equals("file not found")) return;

                        if (pdfDoc is PDFEx)
                        {
                            _pdfiumExtension.pdfium_Check_VNeeS_011(activity, modParams);
                            return;
                        }

                        PDIDocument _pdfDoc = (PDIDocument)pdfDoc;
                        try
                        {
                            GetBookmarks(tocFile, _pdfDoc, LinkType.notset, false, false, ref listBookmarks, processMultiActions, includeEncrypted, sCaseSensitive);
                            if (tocFile.Contains("p3-toc") && File.Exists(gtocp3df))
                            {
                                try { 
                                    PDIDocument p3edoc = TryLoadPDF(gtocp3df);
                                    GetBookmarks(gtocp3df, p3edoc, LinkType.notset, false, false, ref listBookmarksP3E, processMultiActions, includeEncrypted, sCaseSensitive);
                                } catch (Exception exx)
                                {
                                    if (Extension.GetVariable<bool>("r_pdf_use_pdfium_fallback"))
                                    {
                                        PDFEx p3edocPdfium = pdfium_TryLoadPDF(gtocp3df, modParams);

                                        int errorInXref = 0;
                                        // The 0 and "" arguments are passed as they stand to the
                                        // PDFium bookmark reader.
                                        _pdfiumExtension.pdfium_ProcessBookmarks(gtocp3df, p3edocPdfium, false, ref listBookmarksP3E, 0, ref errorInXref, processMultiActions, "", sCaseSensitive);
                                    }
                                    else
                                        throw exx;
                                }

                                foreach (LinkInfo bm in listBookmarksP3E) {
                                    try { listBookmarks.Add(bm); }
                                    catch { }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Here too, the check goes on with whatever bookmarks were gathered
                            // before the failure.
                            Extension.FindingPDF(activity, actionParamsIndex, tocFile, I18N.AddWrapper("i18n_txt_rpt_pdf_could_not_get_bookmarks"), true, tocFile);
                            Logger.Error((handler) => handler("Could not process bookmarks from {0}", tocFile), ex);
                        }
                        try { if (usePDFium) _pdfDoc.Close(); }
                        catch { }
                    }
                    catch (Exception _ex)
                    {
                        Extension.FindingPDF(activity, actionParamsIndex, tocFile, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, tocFile);
                        Logger.Error((handler) => handler("Could not load {0}", tocFile), _ex);
                    }

                    // Caching mirrors the hyperlink lists: the merged list goes under tocFile and
                    // the p3e-toc bookmarks go under gtocp3df.
                    if (listBookmarks != null)
                    {
                        foreach (LinkInfo item in listBookmarks)
                            UpdateCachedBookmarkList(tocFile, item);
                    }
                    if (listBookmarksP3E != null)
                    {
                        foreach (LinkInfo item in listBookmarksP3E)
                            UpdateCachedBookmarkList(gtocp3df, item);
                    }
                }

                // Each hyperlink target inside an add-info folder gives its own finding, written
                // with either '/' or '\'. The single '&' means the path test runs even when the
                // flag is off, but a finding needs both conditions.
                foreach (LinkInfo hlNc in listHyperlinks)
                {
                    if ((hlNc.TargetFile.ToLower().Contains("/add-info/".ToLower()) || hlNc.TargetFile.ToLower().Contains("\\add-info\\".ToLower())) & forbidLinksToAddinfo)
                        Extension.FindingPDF(activity, actionParamsIndex, tocFile, Path.GetFileName(tocFile) + " - should not have a link or bookmark to files in add-info", true, hlNc.TargetFile);
                }

                // Bookmarks get the same add-info test, with the same message text as the
                // hyperlinks.
                foreach (LinkInfo bmNc in listBookmarks)
                {
                    if ((bmNc.TargetFile.ToLower().Contains("/add-info/".ToLower()) || bmNc.TargetFile.ToLower().Contains("\\add-info\\".ToLower())) & forbidLinksToAddinfo)
                        Extension.FindingPDF(activity, actionParamsIndex, tocFile, Path.GetFileName(tocFile) + " - should not have a link or bookmark to files in add-info", true, bmNc.TargetFile);
                }

                DirectoryInfo di = new DirectoryInfo(refDir);

                int enumerated = 0;

                List<string> enumerateFiles = new List<string>();
                // The files are collected into a list first, so the total count is known for the
                // progress report.
                enumerateFiles.AddRange(IO.EnumerateFiles(refDir, "*.*", SearchOption.AllDirectories));
                foreach (string file in enumerateFiles)
                {
                    // The label is the TOC path with refDir cut off, then ':' and the file name;
                    // for example refDir C:\s\m2 and tocFile C:\s\m2\m2-toc.pdf give
                    // \m2-toc.pdf:a.pdf. A failing progress report does not stop the scan.
                    try { activity.ReportProgress(tocFile.Replace(refDir, "") + ":" + Path.GetFileName(file), enumerated++, enumerateFiles.Count); }
                    catch { }

                    // Targets are resolved with backslashes, so the enumerated path is normalized
                    // the same way before the case-insensitive comparison.
                    string fileBackslash = file.Replace('/', '\\');
                    bool hasLink = false;
                    foreach (LinkInfo mf in listHyperlinks)
                    {
                        // A link only counts if its flags include iseq and include neither idoc
                        // nor rooted. Each test masks LinkType as a bit set.
                        if (!((mf.LinkType & LinkType.iseq) == LinkType.iseq)) continue; // link must be within the sequence

                        if ((mf.LinkType & LinkType.idoc) == LinkType.idoc) continue; // link cant be document

                        if ((mf.LinkType & LinkType.rooted) == LinkType.rooted) continue; // rooted link in an M 2.4 document

                        if (string.IsNullOrEmpty(mf.TargetFile)) continue;

                        // Hyperlinks resolve against gtocDir and bookmarks against refDir. The two
                        // differ only after the fallback above: toc_file C:\s\m2\m2-toc.pdf is
                        // missing, so gtocDir becomes r_app_path while refDir stays C:\s\m2.
                        string full_path = Extension.BuildFullPath(gtocDir, mf.TargetFile, false).ToLower(); // referenz would be c:\data\submissions\...\m5\...\a.pdf
                        // The second resolution lets merged p3e-toc links match: a target
                        // doc\a.pdf counts for gtocDir\3e-gmo\doc\a.pdf as well as for
                        // gtocDir\doc\a.pdf.
                        string full_path2 = Extension.BuildFullPath(Path.Combine(gtocDir, "3e-gmo"), mf.TargetFile, false).ToLower(); // gtoc-3e<rest of the path> 

                        // Both sides are lower-cased, so the match ignores case. The loop does not
                        // stop at the first match, but the result is the same.
                        if (full_path.Equals(fileBackslash.ToLower()) || full_path2.Equals(fileBackslash.ToLower()))
                            hasLink = true;
                    }

                    // Bookmarks are only searched when no hyperlink matched.
                    if (!hasLink)
                    {
                        foreach (LinkInfo bm in listBookmarks)
                        {
                            if (!((bm.LinkType & LinkType.iseq) == LinkType.iseq)) continue; // link must be within the sequence

                            if ((bm.LinkType & LinkType.idoc) == LinkType.idoc) continue; // link cant be document

                            if ((bm.LinkType & LinkType.rooted) == LinkType.rooted) continue; // rooted link in an M 2.4 document

                            if (string.IsNullOrEmpty(bm.TargetFile)) continue;

                            string full_path = Extension.BuildFullPath(refDir, bm.TargetFile, false).ToLower(); // referenz would be c:\data\submissions\...\m5\...\a.pdf
                            string full_path2 = Extension.BuildFullPath(Path.Combine(gtocDir, "3e-gmo"), bm.TargetFile, false).ToLower(); // gtoc-3e <rest of the path>

                            if (full_path.Equals(fileBackslash.ToLower()) || full_path2.Equals(fileBackslash.ToLower()))
                                hasLink = true;
                        }
                    }

                    // Findings need !hasLink and isCTD, so the gtoc.pdf fallback never raises
                    // them. The known TOC files are exempt by path suffix and case-insensitively;
                    // the p-TOCs must sit in their own folder, while m2-toc.pdf and m3-toc.pdf may
                    // sit anywhere.
                    if (!hasLink & isCTD && !fileBackslash.EndsWith("\\gtoc.pdf", StringComparison.InvariantCultureIgnoreCase) && !fileBackslash.EndsWith("p1\\p1-toc.pdf", StringComparison.InvariantCultureIgnoreCase) && !fileBackslash.EndsWith("p2\\p2-toc.pdf", StringComparison.InvariantCultureIgnoreCase) && !fileBackslash.EndsWith("p3\\p3-toc.pdf", StringComparison.InvariantCultureIgnoreCase) && !fileBackslash.EndsWith("p3\\3e-gmo\\p3e-toc.pdf", StringComparison.InvariantCultureIgnoreCase) && !fileBackslash.EndsWith("p4\\p4-toc.pdf", StringComparison.InvariantCultureIgnoreCase) && !fileBackslash.EndsWith("p5\\p5-toc.pdf", StringComparison.InvariantCultureIgnoreCase) && !fileBackslash.EndsWith("\\m2-toc.pdf", StringComparison.InvariantCultureIgnoreCase) && !fileBackslash.EndsWith("\\m3-toc.pdf", StringComparison.InvariantCultureIgnoreCase) && !fileBackslash.EndsWith("p6\\p6-toc.pdf", StringComparison.InvariantCultureIgnoreCase))
                        Extension.FindingPDF(activity, actionParamsIndex, tocFile, tocFile, false, I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + file);
                }
            }
        }

        /// <summary>
        /// CTD-section variant. toc_file is used as a file-name pattern searched recursively under
        /// r_app_path, and each match is checked on its own. Every match is also appended to
        /// r_m2_m3_tocsies, which the sequence-wide mode of Check_VNeeS_011 reads. There is no
        /// p3e-toc merge here, and only m2-toc.pdf and m3-toc.pdf are exempt from needing a link.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{131A78DC-9044-4DE7-99F3-3453001ED189}", Category = "PDF", Subject = "Tables of Contents", Check = "Module TOC references (VNeeS_011 2.4, CTD sections)", Parameters = "toc_file,ignore_file_list,forbid_links_to_add_info,include_encrypted", LicKey = "PDF")]
        public void Check_VNeeS_011_CTD(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> action_params = activity.Implementations[actionParamsIndex].ActionParameters;

            string tocFile = Extension.GetParamResolved("toc_file", action_params, modParams);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, action_params, modParams, "");
            bool forbidLinksToAddinfo = Misc.BoolFromString(Extension.GetParamResolved("forbid_links_to_add_info", action_params, modParams, false, "false"));
            bool includeEncrypted = Misc.BoolFromString(Extension.GetParam("include_encrypted", action_params, modParams, "false"));
            bool processMultiActions = Misc.BoolFromString(Extension.GetParam("process_multi_actions", action_params, modParams, "false"));
            string sCaseSensitive = Extension.GetParamResolved("case_sensitive", action_params, modParams, false, "");

            // Directory.GetFiles takes toc_file as a search pattern, so m2-toc.pdf finds every
            // file of that name at any depth, and wildcards such as m*-toc.pdf also work.
            string[] tocfiles = Directory.GetFiles(_runtimeData.Get<string>("r_app_path"), tocFile, SearchOption.AllDirectories);
            foreach (string toc in tocfiles)
            {
                string gtocDir = Path.GetDirectoryName(toc); // c:\data\submissions\index.pdf => c:\data\submissions;
                string refDir = Path.GetDirectoryName(toc); // c:\data\submissions\08461\...\index.pdf => c:\data\submissions

                // save time when doing recursive actions same folder
                string current = _runtimeData.Get<string>("r_m2_m3_tocsies", "");
                if (!string.IsNullOrEmpty(current))
                    current += "|";
                current += toc;
                _runtimeData.Set<string>("r_m2_m3_tocsies", current);

                if (!Directory.Exists(refDir))
                {
                    // break ends the whole loop, so TOCs found after this one are not checked
                    // either.
                    break;
                }

                // found toc(m2 and m3 are ctd type)
                // Get the hyperlink list
                List<LinkInfo> listHyperlinks;
                if (_listHyperlinks.ContainsKey(toc))
                {
                    listHyperlinks = _listHyperlinks[toc];
                }
                else
                {
                    listHyperlinks = new List<LinkInfo>();
                    bool usePDFium = true;
                    try
                    {
                        object pdfDoc = LoadPDFDocument(toc, modParams, ref usePDFium, true);
                        // A load failure skips only this file, and the loop goes on with the
                        // remaining TOCs.
                        if (pdfDoc == null) continue;

                        if (pdfDoc is string && ((string)pdfDoc).Equals("file not found")) continue;

                        if (pdfDoc is PDFEx)
                        {
                            _pdfiumExtension.pdfium_Check_VNeeS_011_CTD(activity, modParams);
                            // The PDFium extension runs the CTD check itself, and break skips
                            // every remaining TOC here.
                            break;
                        }

                        PDIDocument _pdfDoc = (PDIDocument)pdfDoc;
                        try
                        {
                            GetHyperlinks(_pdfDoc, toc, LinkType.notset, false, false, ref listHyperlinks, processMultiActions, includeEncrypted, sCaseSensitive);
                        }
                        catch (Exception ex)
                        {
                            Extension.FindingPDF(activity, actionParamsIndex, toc, I18N.AddWrapper("i18n_txt_rpt_pdf_could_not_get_hyperlinks"), true, toc);
                            Logger.Error((handler) => handler("Could not process hyperlinks from {0}", toc), ex);
                        }
                        try { if (usePDFium) _pdfDoc.Close(); }
                        catch { }

                    }
                    catch (Exception _ex)
                    {
                        Extension.FindingPDF(activity, actionParamsIndex, toc, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, toc);
                        Logger.Error((handler) => handler("Could not load {0}", toc), _ex);
                    }

                    if (listHyperlinks != null)
                    {
                        foreach (LinkInfo item in listHyperlinks)
                            UpdateCachedHyperlinkList(toc, item);
                    }
                }

                // Get the bookmark list
                List<LinkInfo> listBookmarks;
                if (_listBookmarks.ContainsKey(toc))
                {
                    listBookmarks = _listBookmarks[toc];
                }
                else
                {
                    listBookmarks = new List<LinkInfo>();
                    bool usePDFium = true;
                    try
                    {
                        object pdfDoc = LoadPDFDocument(toc, modParams, ref usePDFium, true);
                        // A failed second load skips only this TOC's add-info and file checks,
                        // even if its hyperlinks were already gathered and cached.
                        if (pdfDoc == null) continue;

                        if (pdfDoc is string && ((string)pdfDoc).Equals("file not found")) continue;

                        if (pdfDoc is PDFEx)
                        {
                            _pdfiumExtension.pdfium_Check_VNeeS_011_CTD(activity, modParams);
                            break;
                        }

                        PDIDocument _pdfDoc = (PDIDocument)pdfDoc;
                        try
                        {
                            GetBookmarks(toc, _pdfDoc, LinkType.notset, false, false, ref listBookmarks, processMultiActions, includeEncrypted, sCaseSensitive);
                        }
                        catch (Exception ex)
                        {
                            Extension.FindingPDF(activity, actionParamsIndex, toc, I18N.AddWrapper("i18n_txt_rpt_pdf_could_not_get_bookmarks"), true, toc);
                            Logger.Error((handler) => handler("Could not process bookmarks from {0}", toc), ex);
                        }
                        try { if (usePDFium) _pdfDoc.Close(); }
                        catch { }
                    }
                    catch (Exception _ex)
                    {
                        Extension.FindingPDF(activity, actionParamsIndex, toc, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, toc);
                        Logger.Error((handler) => handler("Could not load {0}", toc), _ex);
                    }

                    if (listBookmarks != null)
                    {
                        foreach (LinkInfo item in listBookmarks)
                            UpdateCachedBookmarkList(toc, item);
                    }
                }

                // Add-info targets are reported against the TOC being scanned, in the same way as
                // in Check_VNeeS_011.
                foreach (LinkInfo hlNc in listHyperlinks)
                {
                    if ((hlNc.TargetFile.ToLower().Contains("/add-info/".ToLower()) || hlNc.TargetFile.ToLower().Contains("\\add-info\\".ToLower())) & forbidLinksToAddinfo)
                        Extension.FindingPDF(activity, actionParamsIndex, toc, Path.GetFileName(toc) + " - should not have a link or bookmark to files in add-info", true, hlNc.TargetFile);
                }

                foreach (LinkInfo bmNc in listBookmarks)
                {
                    if ((bmNc.TargetFile.ToLower().Contains("/add-info/".ToLower()) || bmNc.TargetFile.ToLower().Contains("\\add-info\\".ToLower())) & forbidLinksToAddinfo)
                        Extension.FindingPDF(activity, actionParamsIndex, toc, Path.GetFileName(toc) + " - should not have a link or bookmark to files in add-info", true, bmNc.TargetFile);
                }

                DirectoryInfo di = new DirectoryInfo(refDir);

                int enumerated = 0;
                List<string> enumerateFiles = new List<string>();
                // Each TOC scans every file under its own folder and subfolders. Nested TOC
                // folders are therefore scanned again by each outer TOC.
                enumerateFiles.AddRange(IO.EnumerateFiles(refDir, "*.*", SearchOption.AllDirectories));
                foreach (string file in enumerateFiles)
                {
                    try { activity.ReportProgress(toc.Replace(refDir, "") + ":" + Path.GetFileName(file), enumerated++, enumerateFiles.Count); }
                    catch { }

                    string fileBackslash = file.Replace('/', '\\');
                    bool hasLink = false;

                    foreach (LinkInfo mf in listHyperlinks)
                    {
                        if (!((mf.LinkType & LinkType.iseq) == LinkType.iseq)) continue; // link must be within the sequence

                        if ((mf.LinkType & LinkType.idoc) == LinkType.idoc) continue; // link cant be document

                        if ((mf.LinkType & LinkType.rooted) == LinkType.rooted) continue; // rooted link in an M 2.4 document

                        if (string.IsNullOrEmpty(mf.TargetFile)) continue;

                        // gtocDir and refDir are equal in this method, so hyperlinks and bookmarks
                        // resolve against the same folder.
                        string full_path = Extension.BuildFullPath(gtocDir, mf.TargetFile, false).ToLower(); // referenz would be c:\data\submissions\...\m5\...\a.pdf

                        if (full_path.Equals(fileBackslash.ToLower()))
                            hasLink = true;
                    }

                    if (!hasLink)
                    {
                        foreach (LinkInfo bm in listBookmarks)
                        {
                            if (!((bm.LinkType & LinkType.iseq) == LinkType.iseq)) continue; // link must be within the sequence

                            if ((bm.LinkType & LinkType.idoc) == LinkType.idoc) continue; // link cant be document

                            if ((bm.LinkType & LinkType.rooted) == LinkType.rooted) continue; // rooted link in an M 2.4 document

                            if (string.IsNullOrEmpty(bm.TargetFile)) continue;

                            string full_path = Extension.BuildFullPath(refDir, bm.TargetFile, false).ToLower(); // referenz would be c:\data\submissions\...\m5\...\a.pdf

                            if (full_path.Equals(fileBackslash.ToLower()))
                                hasLink = true;
                        }
                    }

                    // Each missing link is reported against the TOC that should have held it, with
                    // that TOC's path in both file fields.
                    if (!hasLink && !fileBackslash.EndsWith("\\m2-toc.pdf", StringComparison.InvariantCultureIgnoreCase) && !fileBackslash.EndsWith("\\m3-toc.pdf", StringComparison.InvariantCultureIgnoreCase))
                        Extension.FindingPDF(activity, actionParamsIndex, toc, toc, false, I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + file);
                }
            }
        }

        /// <summary>
        /// Returns true when the file matches any entry of a comma-separated list. Entries starting
        /// with "RegEx:" or "[regex]" (case-sensitive prefixes) have their profile variables
        /// resolved, the prefix removed, and are used as a regex. Any other entry is a
        /// case-insensitive substring test. Entries are not trimmed, so in "a.pdf, b.pdf" the
        /// second entry is " b.pdf". An empty entry, as from a trailing comma, matches every file,
        /// because Contains("") is true.
        /// </summary>
        private bool IgnoreFile(string file, string ignoreList)
        {
            // check the file to ignore

            bool this_ignore = false;
            if (!string.IsNullOrEmpty(ignoreList))
            {
                try
                {
                    Regex reg;

                    foreach (string i in ignoreList.Split(','))
                    {
                        if (i.StartsWith("RegEx:"))
                        {
                            // The caller passes a lower-case path and the regex is case-sensitive,
                            // so a pattern such as M5\\.* never matches; patterns must be written
                            // in lower case.
                            reg = new Regex(_profileData.ResolveVariables(i, true).Replace("RegEx:", ""));
                            if (reg.IsMatch(file))
                            {
                                this_ignore = true;
                                break;
                            }
                        }
                        else if (i.StartsWith("[regex]"))
                        {
                            reg = new Regex(_profileData.ResolveVariables(i, true).Replace("[regex]", ""));
                            if (reg.IsMatch(file))
                            {
                                this_ignore = true;
                                break;
                            }
                        }
                        else
                        {
                            if (file.ToLower().Contains(i.ToLower()))
                            {
                                this_ignore = true;
                                break;
                            }
                        }
                    }


                }
                catch
                {
                }
            }

            return this_ignore;
        }

    }
}
