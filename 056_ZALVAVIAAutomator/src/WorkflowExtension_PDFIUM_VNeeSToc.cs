/*
 * Checks that table-of-contents PDFs reach every file in a folder tree through a link or a
 * bookmark, and raises a finding for each file that none of them reaches. The two exported actions
 * read their parameters first. They then either scan the whole sequence folder against a fixed set
 * of TOC PDFs plus the TOC list kept in runtime data, or read one TOC's hyperlinks and bookmarks
 * and compare every file below that TOC's folder with the resolved targets. Link lists are shared
 * across calls through the _listHyperlinks and _listBookmarks caches, keyed by TOC path. The CTD
 * action appends every TOC it finds to "r_m2_m3_tocsies", which the first action reads when
 * toc_file is empty. pdfium_IgnoreFile applies the ignore list, and IsOtherThanHandedInPdf decides
 * whether a TOC is loaded here or taken from modParams.
 */
using ZALVAVIA.Automator.Globals;
using Zalvavia.YAPP;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Common.Logging;
using Patagames.Pdf.Net;

namespace ZALVAVIA.Automator {
  /// <summary>
  /// Workflow extension with PDFIUM onboard engine support
  /// </summary>
  public partial class WorkflowExtension_PDFIUM {

    #region ref Checks
    /// <summary>
    /// The Parameters string lists the visible parameters, but process_multi_actions and
    /// case_sensitive are also read below and are passed on to the link readers.
    /// </summary>
    [Export("MethodExport")]
    [WorkflowExtensionExportAttribute(Id = "{81CFF407-799C-4842-8134-39BD5D92BC76}", Category = "PDFIUM", Subject = "Tables of Contents", Check = "Module TOC references (VNeeS_011)", Parameters = "toc_file,ignore_file_list,forbid_links_to_add_info,save_success_to,save_error_to,hide_findings", LicKey = "PDF")]
    public void pdfium_Check_VNeeS_011(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams) {
      // ai selects the entry of activity.Implementations whose ActionParameters are read, and it
      // is passed to every finding and error report.
      var ai = Extension.GetActionParamsIndex(activity, modParams);

      var action_params = activity.Implementations[ai].ActionParameters;
      var tocFile = Extension.GetParamResolved("toc_file", action_params, modParams, false);
      var ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, action_params, modParams, "");
      // Defaults to "false". It gates the add-info findings in both modes, and in TOC mode it
      // decides whether backslash add-info targets count.
      var forbidlinksToAddInfoFolder = Misc.BoolFromString(Extension.GetParamResolved("forbid_links_to_add_info", action_params, modParams, false, "false"));
      var processMultiActions = Misc.BoolFromString(Extension.GetParam("process_multi_actions", action_params, modParams, "false"));
      // The case_sensitive value is passed on unchanged as the pattern argument of
      // pdfium_ProcessHyperlinks and pdfium_ProcessBookmarks.
      var pattern = Extension.GetParamResolved("case_sensitive", action_params, modParams, false, "");
      // The success and error tags are only used by HandleError when a TOC PDF cannot be opened.
      var fileNameTagDocTypeLogStatus_True = Extension.GetParamResolved("save_success_to", action_params, modParams, false, "").Trim();
      var fileNameTagDocTypeLogStatus_False = Extension.GetParamResolved("save_error_to", action_params, modParams, false, "").Trim();
      // hide_findings suppresses FindingPDF calls, but link reading and cache filling still run,
      // so a hidden run still fills the caches for later checks.
      var hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", action_params, modParams, false, "false"));

      string afolder;
      string myDocSource;
      bool bTocFileExists;
      string tocM3file;
      List<LinkInfo> listHyperlinks;
      // These two lists collect the entries of the 3e-gmo TOC. Sequence mode leaves them empty.
      List<LinkInfo> listTargetHyperlinks = new List<LinkInfo>();
      List<LinkInfo> listBookmarks;
      List<LinkInfo> listTargetBookmarks = new List<LinkInfo>();

      // An empty toc_file switches to sequence mode, where every file under
      // r_sequence_path_backslash must be linked from one of the known TOCs.
      if (string.IsNullOrEmpty(tocFile)) {
        // grab all the files under r_sequence_path_backslash
        var dinfo = new DirectoryInfo(Extension.GetVariable<string>("r_sequence_path_backslash"));
        foreach (var file in IO.EnumerateFiles(dinfo.FullName, "*.*", SearchOption.AllDirectories, null)) {
          var fileFolder = new FileInfo(file).DirectoryName;
          // Only the gtoc.pdf directly in the sequence root is skipped, compared
          // case-insensitively. A gtoc.pdf in a subfolder goes on to the checks below.
          if (file.Equals(Path.Combine(dinfo.FullName, "gtoc.pdf"), StringComparison.InvariantCultureIgnoreCase)) {//don't check gtoc.pdf
            continue;
          }

          // Any path with an add-info folder segment is never reported as missing. Example:
          // "c:\seq\m1\add-info\x.pdf" contains "\add-info\" after lowercasing and slash
          // normalising. It is only reported when gtoc.pdf links to it, forbid_links_to_add_info
          // is set and findings are not hidden.
          if (file.ToLower().Replace('/', '\\').Contains("\\add-info\\")) {
            if ((!hideFindings) && IsLinked(Path.Combine(dinfo.FullName, "gtoc.pdf"), file) && forbidlinksToAddInfoFolder) {
              Extension.FindingPDF(activity, ai, Path.GetFileName(tocFile), "gtoc.pdf should not have a link or bookmark to files in add-info", true, new string[] { file });
            }
            continue;
          }

          if (string.IsNullOrEmpty(ignoreFileList)) {
            if (file.ToLower().Replace('/', '\\').Contains("\\add-info\\"))
              continue;
          }
          else {
            // The path is lowercased before the ignore check, so regex entries in the list are
            // matched against a lowercase path.
            if (pdfium_IgnoreFile(file.ToLower(), ignoreFileList))
              continue;
          }


          // A file counts as reached once any fixed TOC links to it. The checks run in this order
          // and stop at the first hit. Paths are built from the sequence root, so a TOC missing
          // there is simply passed to IsLinked.
          if (IsLinked(Path.Combine(dinfo.FullName, "gtoc.pdf"), file)) continue;
          if (IsLinked(Path.Combine(dinfo.FullName, "p1\\p1-toc.pdf"), file)) continue;
          if (IsLinked(Path.Combine(dinfo.FullName, "p2\\p2-toc.pdf"), file)) continue;
          if (IsLinked(Path.Combine(dinfo.FullName, "p3\\p3-toc.pdf"), file)) continue;
          if (IsLinked(Path.Combine(dinfo.FullName, "p3\\3e-gmo\\p3e-toc.pdf"), file)) continue;
          if (IsLinked(Path.Combine(dinfo.FullName, "p4\\p4-toc.pdf"), file)) continue;
          if (IsLinked(Path.Combine(dinfo.FullName, "p5\\p5-toc.pdf"), file)) continue;
          if (IsLinked(Path.Combine(dinfo.FullName, "p6\\p6-toc.pdf"), file)) continue;

          bool found = false;
          // The runtime value is a '|'-joined list of TOC paths written by
          // pdfium_Check_VNeeS_011_CTD. Empty pieces are skipped, e.g. "a.pdf||b.pdf" yields a.pdf
          // and b.pdf. If the CTD action has not run, only the fixed TOCs apply.
          foreach (var f in this._runtimeData.Get("r_m2_m3_tocsies", "").Split('|')) {
            if (string.IsNullOrEmpty(f)) continue;
            if (IsLinked(f, file)) {
              found = true;
              break;
            }
          }
          if (found) continue;

          // One finding per file that no TOC reaches, naming the file after the localized
          // missing-link text.
          if (!hideFindings) Extension.FindingPDF(activity, ai, tocFile, tocFile, false, new string[] { I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + file });
        }
      }
      else {
        // afolder stays the folder given by toc_file and bounds the file scan. myDocSource is the
        // base for resolving hyperlink targets and moves along when the TOC is replaced below.
        afolder = Path.GetDirectoryName(tocFile);
        myDocSource = Path.GetDirectoryName(tocFile);

        // A missing folder ends the check silently, with no finding and no error.
        if (!Directory.Exists(afolder))
          return;
        bTocFileExists = true;
        // If the TOC file is absent, gtoc.pdf under r_app_path is read instead.
        // bTocFileExists=false then suppresses all missing-link findings, but the add-info
        // findings still run.
        if (!File.Exists(tocFile)) {
          tocFile = Path.Combine(Extension.GetVariable<string>("r_app_path"), "gtoc.pdf");

          myDocSource = Path.GetDirectoryName(tocFile);
          bTocFileExists = false;
        }
        // The 3e-gmo TOC is only merged in when the TOC path contains "p3-toc", e.g.
        // "...\p3\p3-toc.pdf" merges "...\p3\3e-gmo\p3e-toc.pdf".
        tocM3file = Path.Combine(Path.GetDirectoryName(tocFile), "3e-gmo\\p3e-toc.pdf");
        listTargetHyperlinks = new List<LinkInfo>();
        // On a cache hit, the list is copied so that merging p3e entries does not grow the cached
        // list. Cached p3e entries are added only if no entry has the same ID, Page, TargetFile
        // and FullTargetPath.
        if (_listHyperlinks.ContainsKey(tocFile)) {
          listHyperlinks = new List<LinkInfo>(_listHyperlinks[tocFile]);
          if (_listHyperlinks.ContainsKey(tocM3file) && tocFile.Contains("p3-toc")) {
            foreach (var o in _listHyperlinks[tocM3file]) {
              try {
                // This duplicate test matters because a cache miss stores the p3e entries under
                // tocFile as well, so a later hit already holds them. Without it they would appear
                // twice.
                if (!listHyperlinks.Any(l => l.ID == o.ID && l.Page == o.Page && l.TargetFile == o.TargetFile && l.FullTargetPath == o.FullTargetPath)) listHyperlinks.Add(o);
              }
              catch {
              }
            }
          }
        }
        else {
          listHyperlinks = new List<LinkInfo>();
          PDFEx pdf;
          // A PDFEx handed in through modParams is used when it holds this TOC. Any other TOC is
          // loaded here and closed again without touching modParams.
          bool ownPdf = IsOtherThanHandedInPdf(modParams, tocFile);
          if (ownPdf)
            pdf = pdfium_TryLoadPDF(tocFile, null, true, false);
          else
            pdf = (PDFEx)modParams[P_PDFEX].Value;

          // A failed open reports through HandleError and returns, which skips bookmarks, add-info
          // findings and the file scan.
          if (pdf.PdfiumDoc == null) {
            Extension.HandleError(activity, ai, fileNameTagDocTypeLogStatus_True, fileNameTagDocTypeLogStatus_False, !hideFindings, "Document could not be opened: " + pdf.File);
            return;
          }
          try {
            var index = 0;
            // The running index starts at 0 for each document, and the hyperlinks are appended to
            // listHyperlinks.
            pdfium_ProcessHyperlinks(tocFile, pdf, false, ref listHyperlinks, ref index, processMultiActions, pattern);
            if (tocFile.Contains("p3-toc") && File.Exists(tocM3file)) {
              // The 3e-gmo TOC is loaded with modParams and closed with modParams in the finally
              // block. Close failures are swallowed so the main document still gets closed.
              var pdf2 = pdfium_TryLoadPDF(tocM3file, modParams, true, false);
              try {
                var index2 = 0;
                pdfium_ProcessHyperlinks(tocM3file, pdf2, false, ref listTargetHyperlinks, ref index2, processMultiActions, pattern);
              }
              finally {
                try {
                  pdf2.Close(modParams);
                }
                catch {
                }
              }
              // On this cache-miss path, p3e entries are appended without the duplicate test used
              // on the cache-hit path.
              foreach (var o in listTargetHyperlinks) {
                try {
                  listHyperlinks.Add(o);
                }
                catch {
                }
              }
            }
          }
          catch (Exception e2) {
            if (!hideFindings) Extension.FindingPDF(activity, ai, tocFile, I18N.AddWrapper("i18n_txt_rpt_pdf_could_not_get_hyperlinks"), true, new string[] { tocFile });
            // After an exception, the run goes on with whatever entries were collected before it,
            // so later files may be reported missing.
            Logger.Error(handler => handler("Could not process hyperlinks from {0}", tocFile), e2);
          }
          try {
            // Own PDFs are closed with null; the handed-in one is closed with modParams. Close
            // errors are ignored.
            pdf.Close(ownPdf ? null : modParams);
          }
          catch {
          }

          // The merged list, p3e entries included, is cached under tocFile, and the p3e entries
          // are cached again under tocM3file.
          if (listHyperlinks != null) {
            foreach (var info in listHyperlinks) {
              UpdateCachedHyperlinkList(tocFile, info);
            }
          }
          if (listTargetHyperlinks != null) {
            foreach (var info in listTargetHyperlinks) {
              UpdateCachedHyperlinkList(tocM3file, info);
            }
          }
        }
        // process bookmarks
        listTargetBookmarks = new List<LinkInfo>();
        // Bookmarks follow the same load, merge and cache steps as the hyperlinks above, with
        // their own cache and a separate open attempt.
        if (_listBookmarks.ContainsKey(tocFile)) {
          listBookmarks = new List<LinkInfo>(_listBookmarks[tocFile]);
          if (_listBookmarks.ContainsKey(tocM3file) && tocFile.Contains("p3-toc")) {
            foreach (var o in _listBookmarks[tocM3file]) {
              try {
                if (!listBookmarks.Any(l => l.ID == o.ID && l.Page == o.Page && l.TargetFile == o.TargetFile && l.FullTargetPath == o.FullTargetPath)) listBookmarks.Add(o);
              }
              catch {
              }
            }
          }
        }
        else {
          listBookmarks = new List<LinkInfo>();
          PDFEx pdf;
          bool ownPdf = IsOtherThanHandedInPdf(modParams, tocFile);
          if (ownPdf)
            pdf = pdfium_TryLoadPDF(tocFile, null, true, false);
          else
            pdf = (PDFEx)modParams[P_PDFEX].Value;

          if (pdf.PdfiumDoc == null) {
            Extension.HandleError(activity, ai, fileNameTagDocTypeLogStatus_True, fileNameTagDocTypeLogStatus_False, !hideFindings, "Document could not be opened: " + pdf.File);
            return;
          }
          try {
            var index = 0;
            // The bookmark reader gets the extra arguments 0 and an empty string, and its own
            // index starting at 0.
            pdfium_ProcessBookmarks(tocFile, pdf, false, ref listBookmarks, 0, ref index, processMultiActions, "", pattern);
            if (tocFile.Contains("p3-toc") && File.Exists(tocM3file)) {
              var pdf2 = pdfium_TryLoadPDF(tocM3file, modParams, true, false);
              try {
                var index2 = 0;
                pdfium_ProcessBookmarks(tocM3file, pdf2, false, ref listTargetBookmarks, 0, ref index2, processMultiActions, "", pattern);
              }
              finally {
                try {
                  pdf2.Close(modParams);
                }
                catch {
                }
              }
              foreach (var o in listTargetBookmarks) {
                try {
                  listBookmarks.Add(o);
                }
                catch {
                }
              }
            }
          }
          catch (Exception e2) {
            if (!hideFindings) Extension.FindingPDF(activity, ai, tocFile, I18N.AddWrapper("i18n_txt_rpt_pdf_could_not_get_bookmarks"), true, new string[] { tocFile });
            Logger.Error(handler => handler("Could not process bookmarks from {0}", tocFile), e2);
          }
          try {
            pdf.Close(ownPdf ? null : modParams);
          }
          catch {
          }

          if (listBookmarks != null) {
            foreach (var info in listBookmarks) {
              UpdateCachedBookmarkList(tocFile, info);
            }
          }
          if (listTargetBookmarks != null) {
            foreach (var info in listTargetBookmarks) {
              UpdateCachedBookmarkList(tocM3file, info);
            }
          }
        }

        // A target containing "/add-info/" is always reported. One containing "\add-info\" is only
        // reported when forbid_links_to_add_info is set. Example: "../add-info/a.pdf" is reported
        // with the flag off, "..\add-info\a.pdf" is not.
        if (!hideFindings) {
          foreach (var info in listHyperlinks) {
            if (info.TargetFile.ToLower().Contains("/add-info/".ToLower()) || (info.TargetFile.ToLower().Contains("\\add-info\\".ToLower()) && forbidlinksToAddInfoFolder))
              Extension.FindingPDF(activity, ai, tocFile, Path.GetFileName(tocFile) + " - should not have a link or bookmark to files in add-info", true, new string[] { info.TargetFile });
          }
          foreach (var info in listBookmarks) {
            if (info.TargetFile.ToLower().Contains("/add-info/".ToLower()) || (info.TargetFile.ToLower().Contains("\\add-info\\".ToLower()) && forbidlinksToAddInfoFolder))
              Extension.FindingPDF(activity, ai, tocFile, Path.GetFileName(tocFile) + " - should not have a link or bookmark to files in add-info", true, new string[] { info.TargetFile });
          }
        }

        DirectoryInfo diSourceDir = new DirectoryInfo(afolder);
        int j = 0;
        var allFiles = new List<string>();
        // The files are collected into a list first so that Count is known as the progress total.
        allFiles.AddRange(IO.EnumerateFiles(afolder, "*.*", SearchOption.AllDirectories, null));

        foreach (var f in allFiles) {
          try {
            // The progress label is the TOC path with afolder removed, then ":" and the file name.
            // Example: afolder "c:\s\p1" and TOC "c:\s\p1\p1-toc.pdf" give "\p1-toc.pdf:x.pdf".
            // Errors from reporting are ignored.
            activity.ReportProgress((tocFile.Replace(afolder, "") + ":" + Path.GetFileName(f)), (double)j++, (double)allFiles.Count);
          }
          catch {
          }
          // The file path is normalised to backslashes, and both sides are lowercased before
          // comparison with the BuildFullPath results.
          var fBackslash = f.Replace('/', '\\');
          bool found = false;
          foreach (var info in listHyperlinks) {
            // Only entries with the iseq flag set, neither idoc nor rooted set, and a non-empty
            // TargetFile can mark a file as reached.
            if ((info.LinkType & LinkType.iseq) != LinkType.iseq) continue;
            if ((info.LinkType & LinkType.idoc) == LinkType.idoc) continue;
            if ((info.LinkType & LinkType.rooted) == LinkType.rooted) continue;
            if (string.IsNullOrEmpty(info.TargetFile)) continue;
            // Each hyperlink target is resolved twice: against the TOC folder, and against its
            // 3e-gmo subfolder. This lets merged p3e links relative to their own folder match too.
            var file1 = Extension.BuildFullPath(myDocSource, info.TargetFile).ToLower();
            var file2 = Extension.BuildFullPath(System.IO.Path.Combine(myDocSource, "3e-gmo"), info.TargetFile).ToLower();
            if (file1.Equals(fBackslash.ToLower()) || file2.Equals(fBackslash.ToLower()))
              found = true;
          }
          // Bookmarks are only tried when no hyperlink matched. They resolve against afolder,
          // which differs from myDocSource only when the TOC was replaced by gtoc.pdf.
          if (!found) {
            foreach (var info in listBookmarks) {
              if ((info.LinkType & LinkType.iseq) != LinkType.iseq) continue;
              if ((info.LinkType & LinkType.idoc) == LinkType.idoc) continue;
              if ((info.LinkType & LinkType.rooted) == LinkType.rooted) continue;
              if (string.IsNullOrEmpty(info.TargetFile)) continue;
              var file1 = Extension.BuildFullPath(afolder, info.TargetFile).ToLower();
              var file2 = Extension.BuildFullPath(Path.Combine(myDocSource, "3e-gmo"), info.TargetFile).ToLower();
              if (file1.Equals(fBackslash.ToLower()) || file2.Equals(fBackslash.ToLower()))
                found = true;
            }
          }
          // Missing-link findings need an existing TOC. The TOC PDFs themselves, matched by
          // case-insensitive path suffix, are never reported.
          if ((!hideFindings) && (!found) && (bTocFileExists)) {
            if (!fBackslash.EndsWith("\\gtoc.pdf", StringComparison.InvariantCultureIgnoreCase) &&
                !fBackslash.EndsWith("p1\\p1-toc.pdf", StringComparison.InvariantCultureIgnoreCase) &&
                !fBackslash.EndsWith("p2\\p2-toc.pdf", StringComparison.InvariantCultureIgnoreCase) &&
                !fBackslash.EndsWith("p3\\p3-toc.pdf", StringComparison.InvariantCultureIgnoreCase) &&
                !fBackslash.EndsWith("p3\\3e-gmo\\p3e-toc.pdf", StringComparison.InvariantCultureIgnoreCase) &&
                !fBackslash.EndsWith("p4\\p4-toc.pdf", StringComparison.InvariantCultureIgnoreCase) &&
                !fBackslash.EndsWith("p5\\p5-toc.pdf", StringComparison.InvariantCultureIgnoreCase) &&
                !fBackslash.EndsWith("\\m2-toc.pdf", StringComparison.InvariantCultureIgnoreCase) &&
                !fBackslash.EndsWith("\\m3-toc.pdf", StringComparison.InvariantCultureIgnoreCase) &&
                !fBackslash.EndsWith("p6\\p6-toc.pdf", StringComparison.InvariantCultureIgnoreCase)
                ) {
              Extension.FindingPDF(activity, ai, tocFile, tocFile, false, new string[] { I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + f });
            }
          }
        }
      }
    }

    /// <summary>
    /// The Parameters string lists the visible parameters; process_multi_actions and case_sensitive
    /// are read as well.
    /// </summary>
    [Export("MethodExport")]
    [WorkflowExtensionExportAttribute(Id = "{A4E24B06-7AE0-4D87-94F6-89F11A7B5C3F}", Category = "PDFIUM", Subject = "Tables of Contents", Check = "Module TOC references (VNeeS_011 2.4, CTD sections)", Parameters = "toc_file,ignore_file_list,forbid_links_to_add_info,save_success_to,save_error_to,hide_findings", LicKey = "PDF")]
    public void pdfium_Check_VNeeS_011_CTD(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams) {
      var ai = Extension.GetActionParamsIndex(activity, modParams);

      var action_params = activity.Implementations[ai].ActionParameters;
      var tocFile = Extension.GetParamResolved("toc_file", action_params, modParams, false);
      var ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, action_params, modParams, "");
      var forbidlinksToAddInfoFolder = Misc.BoolFromString(Extension.GetParamResolved("forbid_links_to_add_info", action_params, modParams, false, "false"));
      var processMultiActions = Misc.BoolFromString(Extension.GetParam("process_multi_actions", action_params, modParams, "false"));
      var pattern = Extension.GetParamResolved("case_sensitive", action_params, modParams, false, "");
      var fileNameTagDocTypeLogStatus_True = Extension.GetParamResolved("save_success_to", action_params, modParams, false, "").Trim();
      var fileNameTagDocTypeLogStatus_False = Extension.GetParamResolved("save_error_to", action_params, modParams, false, "").Trim();
      var hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", action_params, modParams, false, "false"));

      // toc_file is used as a file-name search pattern under r_app_path, including subfolders.
      // Each match, e.g. every "m2-toc.pdf" found, is checked in turn.
      var countries = Directory.GetFiles(_runtimeData.Get<string>("r_app_path"), tocFile, SearchOption.AllDirectories);
      for (var i = 0; i < countries.Length; i++) {
        tocFile = countries[i];
        string afolder;
        string myDocSource;
        List<LinkInfo> listHyperlinks;
        List<LinkInfo> listBookmarks;
        afolder = Path.GetDirectoryName(tocFile);
        myDocSource = Path.GetDirectoryName(tocFile);
        // Each matched TOC is appended to the runtime list before its folder check and load, so
        // even a TOC that fails to open is listed. Example: "" becomes "c:\a\m2-toc.pdf", then
        // "c:\a\m2-toc.pdf|c:\b\m3-toc.pdf". Repeated runs append the same paths again.
        var m2m3tocs = _runtimeData.Get<string>("r_m2_m3_tocsies", "");
        if (!string.IsNullOrEmpty(m2m3tocs))
          m2m3tocs += "|";
        m2m3tocs += tocFile;
        _runtimeData.Set<string>("r_m2_m3_tocsies", m2m3tocs);

        // break stops all remaining matches, not only this one.
        if (!Directory.Exists(afolder)) {
          break;
        }

        // On a cache hit, the cached list itself is used, since nothing is merged into it here.
        if (_listHyperlinks.ContainsKey(tocFile)) {
          listHyperlinks = _listHyperlinks[tocFile];
        }
        else {
          listHyperlinks = new List<LinkInfo>();
          PDFEx pdf;
          bool ownPdf = IsOtherThanHandedInPdf(modParams, tocFile);
          if (ownPdf)
            pdf = pdfium_TryLoadPDF(tocFile, null, true, false);
          else
            pdf = (PDFEx)modParams[P_PDFEX].Value;

          if (pdf.PdfiumDoc == null) {
            Extension.HandleError(activity, ai, fileNameTagDocTypeLogStatus_True, fileNameTagDocTypeLogStatus_False, !hideFindings, "Document could not be opened: " + pdf.File);
            // A TOC that cannot be opened ends the loop, so later matches are neither loaded nor
            // checked.
            break;
          }
          try {
            var index = 0;
            pdfium_ProcessHyperlinks(tocFile, pdf, false, ref listHyperlinks, ref index, processMultiActions, pattern);
          }
          catch (Exception e2) {
            if (!hideFindings) Extension.FindingPDF(activity, ai, tocFile, I18N.AddWrapper("i18n_txt_rpt_pdf_could_not_get_hyperlinks"), true, new string[] { tocFile });
            Logger.Error(handler => handler("Could not process hyperlinks from {0}", tocFile), e2);
          }
          try {
            pdf.Close(ownPdf ? null : modParams);
          }
          catch {
          }

          if (listHyperlinks != null) {
            foreach (var info in listHyperlinks) {
              UpdateCachedHyperlinkList(tocFile, info);
            }
          }
        }
        // process bookmarks
        if (_listBookmarks.ContainsKey(tocFile)) {
          listBookmarks = _listBookmarks[tocFile];
        }
        else {
          listBookmarks = new List<LinkInfo>();
          PDFEx pdf;
          bool ownPdf = IsOtherThanHandedInPdf(modParams, tocFile);
          if (ownPdf)
            pdf = pdfium_TryLoadPDF(tocFile, null, true, false);
          else
            pdf = (PDFEx)modParams[P_PDFEX].Value;

          if (pdf.PdfiumDoc == null) {
            Extension.HandleError(activity, ai, fileNameTagDocTypeLogStatus_True, fileNameTagDocTypeLogStatus_False, !hideFindings, "Document could not be opened: " + pdf.File);
            break;
          }
          try {
            var index = 0;
            pdfium_ProcessBookmarks(tocFile, pdf, false, ref listBookmarks, 0, ref index, processMultiActions, "", pattern);
          }
          catch (Exception e2) {
            if (!hideFindings) Extension.FindingPDF(activity, ai, tocFile, I18N.AddWrapper("i18n_txt_rpt_pdf_could_not_get_bookmarks"), true, new string[] { tocFile });
            Logger.Error(handler => handler("Could not process bookmarks from {0}", tocFile), e2);
          }
          try {
            pdf.Close(ownPdf ? null : modParams);
          }
          catch {
          }

          if (listBookmarks != null) {
            foreach (var info in listBookmarks) {
              UpdateCachedBookmarkList(tocFile, info);
            }
          }
        }

        // The same add-info rule as in pdfium_Check_VNeeS_011 applies, per matched TOC.
        if (!hideFindings) {
          foreach (var info in listHyperlinks) {
            if (info.TargetFile.ToLower().Contains("/add-info/".ToLower()) || (info.TargetFile.ToLower().Contains("\\add-info\\".ToLower()) && forbidlinksToAddInfoFolder))
              Extension.FindingPDF(activity, ai, tocFile, Path.GetFileName(tocFile) + " - should not have a link or bookmark to files in add-info", true, new string[] { info.TargetFile });
          }
          foreach (var info in listBookmarks) {
            if (info.TargetFile.ToLower().Contains("/add-info/".ToLower()) || (info.TargetFile.ToLower().Contains("\\add-info\\".ToLower()) && forbidlinksToAddInfoFolder))
              Extension.FindingPDF(activity, ai, tocFile, Path.GetFileName(tocFile) + " - should not have a link or bookmark to files in add-info", true, new string[] { info.TargetFile });
          }
        }

        DirectoryInfo diSourceDir = new DirectoryInfo(afolder);
        int j = 0;
        var allFiles = new List<string>();
        allFiles.AddRange(IO.EnumerateFiles(afolder, "*.*", SearchOption.AllDirectories, null));

        foreach (var f in allFiles) {
          try {
            // The progress total is per TOC, so the counter restarts for each match.
            activity.ReportProgress((tocFile.Replace(afolder, "") + ":" + Path.GetFileName(f)), (double)j++, (double)allFiles.Count);
          }
          catch {
          }
          var fBackslash = f.Replace('/', '\\');
          bool found = false;
          foreach (var info in listHyperlinks) {
            if ((info.LinkType & LinkType.iseq) != LinkType.iseq) continue;
            if ((info.LinkType & LinkType.idoc) == LinkType.idoc) continue;
            if ((info.LinkType & LinkType.rooted) == LinkType.rooted) continue;
            if (string.IsNullOrEmpty(info.TargetFile)) continue;
            // Targets are resolved only against the TOC's own folder; there is no 3e-gmo
            // alternative in this variant.
            var file1 = Extension.BuildFullPath(myDocSource, info.TargetFile).ToLower();
            if (file1.Equals(fBackslash.ToLower()))
              found = true;
          }
          if (!found) {
            foreach (var info in listBookmarks) {
              if ((info.LinkType & LinkType.iseq) != LinkType.iseq) continue;
              if ((info.LinkType & LinkType.idoc) == LinkType.idoc) continue;
              if ((info.LinkType & LinkType.rooted) == LinkType.rooted) continue;
              if (string.IsNullOrEmpty(info.TargetFile)) continue;
              var file1 = Extension.BuildFullPath(afolder, info.TargetFile).ToLower();
              if (file1.Equals(fBackslash.ToLower()))
                found = true;
            }
          }
          // Here the TOC is never replaced, so there is no existence gate. Only m2-toc.pdf and
          // m3-toc.pdf files are exempt from findings.
          if ((!hideFindings) && (!found)) {
            if (!fBackslash.EndsWith("\\m2-toc.pdf", StringComparison.InvariantCultureIgnoreCase) &&
                !fBackslash.EndsWith("\\m3-toc.pdf", StringComparison.InvariantCultureIgnoreCase)
                ) {
              Extension.FindingPDF(activity, ai, tocFile, tocFile, false, new string[] { I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + f });
            }
          }
        }
      }
    }
    #endregion

    #region message
    /// <summary>
    /// The ignore list is comma-separated. Entries starting with "RegEx:" or "[regex]" have
    /// variables resolved and every copy of the prefix removed, then become regexes. Any other
    /// entry matches as a case-insensitive substring. Entries are not trimmed, so " tmp" only
    /// matches paths containing " tmp". Example: "tmp,RegEx:\.bak$" ignores "c:\x\a.bak" through
    /// its second entry.
    /// </summary>
    bool pdfium_IgnoreFile(string file, string ignoreList) {
      bool found = false;
      if (!string.IsNullOrEmpty(ignoreList)) {
        // Any exception, such as an invalid regex, ends the scan, and the method returns false
        // unless an earlier entry already matched.
        try {
          foreach (var ig in ignoreList.Split(',')) {
            if (ig.StartsWith("RegEx:")) {
              var reg = new System.Text.RegularExpressions.Regex(_profileData.ResolveVariables(ig, true).Replace("RegEx:", ""));
              if (reg.IsMatch(file)) {
                found = true;
                break;
              }
            }
            else if (ig.StartsWith("[regex]")) {
              var reg = new System.Text.RegularExpressions.Regex(_profileData.ResolveVariables(ig, true).Replace("[regex]", ""));
              if (reg.IsMatch(file)) {
                found = true;
                break;
              }
            }
            else {
              if (file.ToLower().Contains(ig.ToLower())) {
                found = true;
                break;
              }
            }
          }
        }
        catch {
        }
      }
      // An empty or null list returns false, so no file is ignored.
      return found;
    }

    /// <summary>
    /// True when tocFile is not the PDFEx that modParams hands in, so the caller loads and closes it itself.
    /// </summary>
    private static bool IsOtherThanHandedInPdf(Dictionary<string, ActionParam> modParams, string tocFile) {
      // The value stored under P_PDFEX must be a PDFEx, because it is cast before its File is
      // compared.
      return modParams == null || !modParams.ContainsKey(P_PDFEX) || !string.Equals(((PDFEx)modParams[P_PDFEX].Value).File, tocFile, StringComparison.InvariantCultureIgnoreCase);
    }
    #endregion

  }
}
