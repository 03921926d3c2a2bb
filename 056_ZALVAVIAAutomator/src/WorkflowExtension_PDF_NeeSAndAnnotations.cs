/*
 * Runs NeeS table-of-contents link checks and annotation listings on PDF files for workflow
 * activities, and reports each problem through Extension.FindingPDF. Each public check reads its
 * parameters and loads the PDF with LoadPDFDocument. When a PDFEx comes back, the whole check is
 * handed to _pdfiumExtension; otherwise links and annotations are read from a PDIDocument here.
 * Links and annotations are kept in the shared caches _listHyperlinks and _listAnnotations, keyed
 * by file path, so a later check on the same file reads the cache instead of reopening the
 * document. Writes to those caches go through the Update/AddFileTo helpers at the end, which hold
 * the static ThisLock while changing a dictionary.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Runtime.CompilerServices;

using ZALVAVIA.Automator.Globals;
using Zalvavia.YAPP;

using Common.Logging;

namespace ZALVAVIA.Automator
{
    #region "WorkflowExtensions"
    public partial class WorkflowExtension_PDF
    {
        /// <summary>
        /// Checks the main TOC. When any m1..m5 module TOC exists beside it, every existing module
        /// TOC needs a link and any other non-web link is reported as unexpected. When none exist,
        /// every file under the TOC's folder needs a direct link. A TOC path that does not exist,
        /// or one that cannot be loaded, ends the check early.
        /// </summary>
        [Export("MethodExport"),
        WorkflowExtensionExport(Id = "{5510210A-D093-4213-926B-01372E47F4A7}", Category = "PDF", Subject = "Tables of Contents", Check = "Main CTD TOC references (crit. #1.5)", Parameters = "toc_file,include_encrypted", LicKey = "PDF")]
        public void Check_NeeS_Criterion_1_5(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Index of the activity implementation whose ActionParameters hold this check's
            // settings; the same index is passed to every finding raised below.
            int implIDontNeedThis = Extension.GetActionParamsIndex(activity, modParams);

            var Parameters = activity.Implementations[implIDontNeedThis].ActionParameters;
            var tocFile = Extension.GetParamResolved("toc_file", Parameters, modParams);
            // include_encrypted and process_multi_actions default to "false" when absent; both are
            // passed on to GetHyperlinks.
            bool includeEncrypted = Misc.BoolFromString(Extension.GetParam("include_encrypted", Parameters, modParams, "false"));
            bool processMultiActions = Misc.BoolFromString(Extension.GetParam("process_multi_actions", Parameters, modParams, "false"));

            // case_sensitive is passed through to GetHyperlinks unchanged as a string, and is
            // empty when not set.
            string caseSensitive = Extension.GetParamResolved("case_sensitive", Parameters, modParams, false, "");

            // A TOC path that does not exist is not a finding here; the check just ends.
            if (!File.Exists(tocFile))
            {
                return;
            }

            // All link targets and expected module TOC paths are resolved against this folder, the
            // one that holds the TOC.
            var directory = new FileInfo(tocFile).DirectoryName;

            // Module TOCs are looked for at fixed relative paths, e.g. seq\ctd-toc.pdf gives
            // seq\m1\m1-toc.pdf. Together these five flags choose which of the two checks below
            // runs.
            bool m1Exists = File.Exists(Path.Combine(directory, "m1\\m1-toc.pdf"));
            bool m2Exists = File.Exists(Path.Combine(directory, "m2\\m2-toc.pdf"));
            bool m3Exists = File.Exists(Path.Combine(directory, "m3\\m3-toc.pdf"));
            bool m4Exists = File.Exists(Path.Combine(directory, "m4\\m4-toc.pdf"));
            bool m5Exists = File.Exists(Path.Combine(directory, "m5\\m5-toc.pdf"));

            List<LinkInfo> listHyperlinks;

            // Links cached for the same TOC path by an earlier run are reused, so the document is
            // only opened when nothing was cached for it.
            if (_listHyperlinks.ContainsKey(tocFile))
            {
                listHyperlinks = _listHyperlinks[tocFile];
            }
            else
            {
                // A fresh list is filled by GetHyperlinks below.
                listHyperlinks = new List<LinkInfo>();
                {
                    bool wasCreated = true;
                    // LoadPDFDocument can give null on failure, the string "file not found", a
                    // PDFEx or a PDIDocument, and each case is handled below. wasCreated is passed
                    // by ref, and the document is closed only when it is true afterwards.
                    object doc = LoadPDFDocument(tocFile, modParams, ref wasCreated, true);

                    if (doc == null)
                    {
                        //There was an error, and we were unable to arrive at a document object to parse.
                        Extension.FindingPDF(activity, implIDontNeedThis, tocFile, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, tocFile);
                        Logger.Error(m => m("Could not load {0}", tocFile), null);
                        return;
                    }
                    else if ((doc is String) && ((doc as string).Equals("file not found")))
                    {
                        //just skip now.
                        return;
                    }
                    else if (doc is PDFEx)
                    {
                        // In the PDFEx case the pdfium implementation does the entire check,
                        // including reading parameters, so none of the code below runs.
                        _pdfiumExtension.pdfium_Check_NeeS_Criterion_1_5(activity, modParams);
                        return;
                    }
                    else
                    {
                        // Only a PDIDocument reaches this cast, because the null, string and PDFEx
                        // cases have already returned.
                        var document = (PDIDocument)doc;


                        try
                        {
                            // Links are gathered into listHyperlinks by ref. A document this
                            // call loaded is closed on both the success and the failure path, and
                            // close errors are ignored.
                            GetHyperlinks(document, tocFile, LinkType.notset, false, false, ref listHyperlinks, processMultiActions, includeEncrypted, caseSensitive);

                            try
                            {
                                if (wasCreated)
                                    document.Close();
                            }
                            catch
                            {
                            }
                        }
                        catch (Exception e)
                        {
                            // On failure the TOC is reported as unreadable and the method returns
                            // before caching, so a later run tries to load it again.
                            Extension.FindingPDF(activity, implIDontNeedThis, tocFile, I18N.AddWrapper("i18n_txt_rpt_pdf_could_not_get_hyperlinks"), true, tocFile);
                            Logger.Error(m => m("Could not process hyperlinks from {0}", tocFile), e);

                            try
                            {
                                if (wasCreated)
                                    document.Close();
                            }
                            catch
                            {
                            }
                            return;
                        }

                    }


                    //clear any cached values for this document and add docs links to cache
                    foreach (var link in listHyperlinks)
                    {
                        // Each gathered link is appended to the shared cache under the TOC path.
                        // If no links were found, no cache entry is made and the next run reopens
                        // the document.
                        UpdateCachedHyperlinkList(tocFile, link);
                    }
                }

            }

            // The non-short-circuit OR behaves the same as || here, since all five flags are
            // already computed.
            if (m1Exists | m2Exists | m3Exists | m4Exists | m5Exists)
            {
                // A flag starts true for each module whose TOC is absent, so only existing module
                // TOCs can be reported as missing. E.g. with only m1 and m3 present, matchM2,
                // matchM4 and matchM5 start true.
                var matchM1 = !m1Exists;
                var matchM2 = !m2Exists;
                var matchM3 = !m3Exists;
                var matchM4 = !m4Exists;
                var matchM5 = !m5Exists;

                foreach (var link in listHyperlinks)
                {
                    // Links to web addresses are neither expected nor unexpected here and are
                    // skipped.
                    if ((link.LinkType & LinkType.extwww) == LinkType.extwww)
                    {
                        continue;
                    }

                    // The target is resolved against the TOC's folder and lowercased. It is then
                    // compared with each expected module TOC path, which is also lowercased and
                    // has its forward slashes turned into backslashes.
                    string target = Extension.BuildFullPath(directory, link.TargetFile).ToLower();

                    if (m1Exists && target.Equals(Path.Combine(directory, "m1\\m1-toc.pdf").Replace('/', '\\').ToLower()))
                    {
                        matchM1 = true;
                        // A link that reaches a module TOC is also handed to ReportBrokenLink
                        // along with the TOC file.
                        ReportBrokenLink(activity, implIDontNeedThis, link, tocFile);
                    }
                    else if (m2Exists && target.Equals(Path.Combine(directory, "m2\\m2-toc.pdf").Replace('/', '\\').ToLower()))
                    {
                        matchM2 = true;
                        ReportBrokenLink(activity, implIDontNeedThis, link, tocFile);
                    }
                    else if (m3Exists && target.Equals(Path.Combine(directory, "m3\\m3-toc.pdf").Replace('/', '\\').ToLower()))
                    {
                        matchM3 = true;
                        ReportBrokenLink(activity, implIDontNeedThis, link, tocFile);
                    }
                    else if (m4Exists && target.Equals(Path.Combine(directory, "m4\\m4-toc.pdf").Replace('/', '\\').ToLower()))
                    {
                        matchM4 = true;
                        ReportBrokenLink(activity, implIDontNeedThis, link, tocFile);
                    }
                    else if (m5Exists && target.Equals(Path.Combine(directory, "m5\\m5-toc.pdf").Replace('/', '\\').ToLower()))
                    {
                        matchM5 = true;
                        ReportBrokenLink(activity, implIDontNeedThis, link, tocFile);
                    }
                    else
                    {
                        // Any other non-web link, including one with no target file, is reported
                        // as unexpected. The finding names the target file, or the TOC itself when
                        // the target is empty.
                        Extension.FindingPDF(activity, implIDontNeedThis, tocFile, tocFile, false, I18N.AddWrapper("i18n_txt_rpt_pdf_unexpected_link_in_nees_main_toc") + (String.IsNullOrEmpty(link.TargetFile) ? tocFile : link.TargetFile));
                    }
                }

                // One finding is raised for each existing module TOC that no link pointed at, with
                // the module name appended to the localized message.
                if (!matchM1) Extension.FindingPDF(activity, implIDontNeedThis, tocFile, tocFile, false, I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_in_nees_main_toc") + "m1");
                if (!matchM2) Extension.FindingPDF(activity, implIDontNeedThis, tocFile, tocFile, false, I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_in_nees_main_toc") + "m2");
                if (!matchM3) Extension.FindingPDF(activity, implIDontNeedThis, tocFile, tocFile, false, I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_in_nees_main_toc") + "m3");
                if (!matchM4) Extension.FindingPDF(activity, implIDontNeedThis, tocFile, tocFile, false, I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_in_nees_main_toc") + "m4");
                if (!matchM5) Extension.FindingPDF(activity, implIDontNeedThis, tocFile, tocFile, false, I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_in_nees_main_toc") + "m5");
            }
            else
            {
                // no actual "h" section.. no MXX folders exist yet, need to look for direct h links

                foreach (string fpath in Globals.IO.EnumerateFiles(directory, "*.*", SearchOption.AllDirectories, null))
                {
                    // Files in every subfolder are enumerated. Only ctd-toc.pdf at the top of the
                    // folder is skipped, compared without regard to case.
                    if (fpath.Equals(Path.Combine(directory, "ctd-toc.pdf"), StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }

                    bool hasLink = false;
                    foreach (var linkInfo in listHyperlinks)
                    {
                        // Only links flagged iseq count. Those also flagged idoc or rooted, or
                        // with no target file, are skipped. The remaining targets are resolved
                        // against the TOC folder and compared to the file path in lowercase.
                        if (!((linkInfo.LinkType & LinkType.iseq) == LinkType.iseq))
                        {
                            continue;
                        }

                        if ((linkInfo.LinkType & LinkType.idoc) == LinkType.idoc)
                        {
                            continue;
                        }

                        if ((linkInfo.LinkType & LinkType.rooted) == LinkType.rooted)
                        {
                            continue;
                        }

                        if (String.IsNullOrEmpty(linkInfo.TargetFile))
                        {
                            continue;
                        }

                        if (Extension.BuildFullPath(directory, linkInfo.TargetFile).ToLower().Equals(fpath.Replace('/', '\\').ToLower()))
                        {
                            // A file can be matched by several links. Each matching link goes to
                            // ReportBrokenLink, while hasLink needs only one.
                            hasLink = true;
                            ReportBrokenLink(activity, implIDontNeedThis, linkInfo, tocFile);
                        }
                    }

                    if (!hasLink)
                    {
                        // A file that no qualifying link reaches gets one missing-link finding
                        // naming its full path.
                        Extension.FindingPDF(activity, implIDontNeedThis, tocFile, I18N.AddWrapper("i18n_txt_rpt_pdf_nees_missing_link"), false, I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + fpath);
                    }
                }
            }
        }


        /// <summary>
        /// Checks module TOCs: every file under a module TOC's folder needs a link from that TOC,
        /// and links whose target leaves the folder are reported as incorrect. When toc_file is
        /// empty, it instead scans the whole sequence and reports files that neither the main TOC
        /// nor any module TOC links to.
        /// </summary>
        [Export("MethodExport"),
        WorkflowExtensionExport(Id = "{227B7EA2-06A1-49E5-9C91-E9077FED5311}", Category = "PDF", Subject = "Tables of Contents", Check = "Module TOC references (crit. #1.6)", Parameters = "toc_file,ignore_file_list,include_encrypted", LicKey = "PDF")]
        public void Check_NeeS_Criteria_1_6_and_1_7(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int implIDontNeedThis = Extension.GetActionParamsIndex(activity, modParams);

            var Parameters = activity.Implementations[implIDontNeedThis].ActionParameters;
            var tocFile = Extension.GetParamResolved("toc_file", Parameters, modParams);
            // The resolved ignore list is checked by IgnoreThisDocument for each enumerated file,
            // and is empty when unset.
            var ignoreList = Extension.GetParamResolved(P_IGNORE_FILE_LIST, Parameters, modParams, false, "");
            bool includeEncrypted = Misc.BoolFromString(Extension.GetParam("include_encrypted", Parameters, modParams, "false"));
            bool processMultiActions = Misc.BoolFromString(Extension.GetParam("process_multi_actions", Parameters, modParams, "false"));
            string caseSensitive = Extension.GetParamResolved("case_sensitive", Parameters, modParams, false, "");

            // An empty toc_file switches to the sequence-wide scan; a non-empty path that does not
            // exist ends the check further down.
            if (String.IsNullOrEmpty(tocFile))
            {
                // The sequence root comes from the workflow variable r_sequence_path_backslash,
                // and all of its subfolders are scanned.
                var sequence = new DirectoryInfo(Extension.GetVariable<string>("r_sequence_path_backslash"));

                foreach (string fpath in Globals.IO.EnumerateFiles(sequence.FullName, "*.*", SearchOption.AllDirectories, null))
                {
                    if (fpath.Equals(Path.Combine(sequence.FullName, "ctd-toc.pdf"), StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }

                    if (IgnoreThisDocument(activity, implIDontNeedThis, fpath, ignoreList, false))
                    {
                        continue;
                    }

                    // A file is accepted as soon as one of the six TOCs links to it. IsLinked gets
                    // the TOC path and the file path, and the TOCs are tried in the order ctd, m1
                    // to m5.
                    if (IsLinked(Path.Combine(sequence.FullName, "ctd-toc.pdf"), fpath))
                    {
                        continue;
                    }

                    if (IsLinked(Path.Combine(sequence.FullName, "m1\\m1-toc.pdf"), fpath))
                    {
                        continue;
                    }

                    if (IsLinked(Path.Combine(sequence.FullName, "m2\\m2-toc.pdf"), fpath))
                    {
                        continue;
                    }

                    if (IsLinked(Path.Combine(sequence.FullName, "m3\\m3-toc.pdf"), fpath))
                    {
                        continue;
                    }

                    if (IsLinked(Path.Combine(sequence.FullName, "m4\\m4-toc.pdf"), fpath))
                    {
                        continue;
                    }

                    if (IsLinked(Path.Combine(sequence.FullName, "m5\\m5-toc.pdf"), fpath))
                    {
                        continue;
                    }

                    // Reached only when none of the six TOCs links to the file; tocFile is empty
                    // on this path.
                    Extension.FindingPDF(activity, implIDontNeedThis, tocFile, I18N.AddWrapper("i18n_txt_rpt_pdf_nees_missing_link"), false, I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + fpath);
                }
                // In this mode the sequence-wide scan is all that runs.
                return;
            }

            if (!File.Exists(tocFile))
            {
                return;
            }

            var directory = new FileInfo(tocFile).DirectoryName;
            List<LinkInfo> hyperlinkList;
            // Uses the same cache-then-load steps as the main TOC check: cached links for this
            // path are reused, otherwise the document is loaded and read.
            if (_listHyperlinks.ContainsKey(tocFile))
            {
                hyperlinkList = _listHyperlinks[tocFile];
            }
            else
            {
                hyperlinkList = new List<LinkInfo>();
                {
                    bool wasCreated = true;
                    object doc = LoadPDFDocument(tocFile, modParams, ref wasCreated, true);

                    if (doc == null)
                    {
                        //There was an error, and we were unable to arrive at a document object to parse.
                        Extension.FindingPDF(activity, implIDontNeedThis, tocFile, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, tocFile);
                        Logger.Error(m => m("Could not load {0}", tocFile), null);
                        return;
                    }
                    else if ((doc is String) && ((doc as string).Equals("file not found")))
                    {
                        //just skip now.
                        return;
                    }
                    else if (doc is PDFEx)
                    {
                        // In the PDFEx case the pdfium implementation runs the whole check itself.
                        _pdfiumExtension.pdfium_Check_NeeS_Criteria_1_6_and_1_7(activity, modParams);
                        return;
                    }
                    else
                    {
                        var document = (PDIDocument)doc;


                        try
                        {
                            GetHyperlinks(document, tocFile, LinkType.notset, false, false, ref hyperlinkList, processMultiActions, includeEncrypted, caseSensitive);

                            try
                            {
                                if (wasCreated)
                                    document.Close();
                            }
                            catch
                            {
                            }
                        }
                        catch (Exception e)
                        {
                            // The TOC is reported as unreadable and nothing is cached, so a later
                            // run retries the load.
                            Extension.FindingPDF(activity, implIDontNeedThis, tocFile, I18N.AddWrapper("i18n_txt_rpt_pdf_could_not_get_hyperlinks"), true, tocFile);
                            Logger.Error(m => m("Could not process hyperlinks from {0}", tocFile), e);

                            try
                            {
                                if (wasCreated)
                                    document.Close();
                            }
                            catch
                            {
                            }
                            return;
                        }

                    }

                    //clear any cached values for this document and add docs links to cache
                    foreach (var link in hyperlinkList)
                    {
                        // Each link is appended to the shared cache. A TOC with no links leaves no
                        // cache entry.
                        UpdateCachedHyperlinkList(tocFile, link);
                    }
                }


            }
            // dir is used only to find the parent folder's ctd-toc.pdf, which a module TOC may
            // link to without a finding.
            var dir = new DirectoryInfo(directory);
            // progress counts only files that pass the ignore check, while the total given is
            // files.Count, which includes ignored files.
            int progress = 0;

            var files = new List<string>();
            // Every file under the module TOC's folder, the TOC itself included, is a candidate
            // that needs a link.
            files.AddRange(Globals.IO.EnumerateFiles(directory, "*.*", SearchOption.AllDirectories, null));
            //to prevent crazy "incorrect" link reporting on earlier modules where relative paths are legitimately linking into mutliple m# folders..
            //when this happens, it is the next module link re: current module that needs reporting.
            var reportedIncorrectLinks = new List<string>();
            // Broken and corrupt links are reported during the first pass over the links only.
            bool brokenLinksReported = false;

            // The whole link list is walked again for each file, so the cost grows with files
            // times links.
            foreach (var filePath in files)
            {
                if (IgnoreThisDocument(activity, implIDontNeedThis, filePath, ignoreList, false))
                {
                    continue;
                }
                try
                {
                    // The progress text is the TOC path with its folder removed, followed by the
                    // file name. E.g. folder seq\m2 and TOC seq\m2\m2-toc.pdf give
                    // "\m2-toc.pdf:x.pdf".
                    activity.ReportProgress(tocFile.Replace(directory, "") + ":" + Path.GetFileName(filePath), progress++, files.Count);
                }
                catch
                {
                    //ignore if the task is no longer running
                }

                var targetMatched = false;

                foreach (var linkInfo in hyperlinkList)
                {
                    // During the pass for the first non-ignored file only, every link flagged
                    // broken or corrupt goes to ReportBrokenLink, whatever its other flags. A link
                    // carrying both flags is passed twice.
                    if (!brokenLinksReported && (linkInfo.LinkType & LinkType.broken) == LinkType.broken)
                    {
                        ReportBrokenLink(activity, implIDontNeedThis, linkInfo, tocFile);
                    }

                    if (!brokenLinksReported && (linkInfo.LinkType & LinkType.corrupt) == LinkType.corrupt)
                    {
                        ReportBrokenLink(activity, implIDontNeedThis, linkInfo, tocFile);
                    }

                    // Same filter as the main TOC check: the link must be iseq, must not be idoc
                    // or rooted, and must have a target file.
                    if (!((linkInfo.LinkType & LinkType.iseq) == LinkType.iseq))
                    {
                        continue;
                    }

                    if ((linkInfo.LinkType & LinkType.idoc) == LinkType.idoc)
                    {
                        continue;
                    }

                    if ((linkInfo.LinkType & LinkType.rooted) == LinkType.rooted)
                    {
                        continue;
                    }

                    if (String.IsNullOrEmpty(linkInfo.TargetFile))
                    {
                        continue;
                    }

                    // The resolved target is lowercased and its backslashes become the platform's
                    // separator, so it can be compared with the lowercased enumerated path below.
                    string target = Extension.BuildFullPath(directory, linkInfo.TargetFile).ToLower().Replace('\\', Path.DirectorySeparatorChar);

                    // A target whose folder does not begin with the module TOC's folder leaves the
                    // module. E.g. from seq\m2\m2-toc.pdf, a link to seq\m3\x.pdf has folder
                    // seq\m3, which does not start with seq\m2.
                    if (!Path.GetDirectoryName(target).StartsWith(Path.GetDirectoryName(tocFile), StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Each such target is reported once per run through
                        // reportedIncorrectLinks. A link to ctd-toc.pdf in the parent folder is
                        // allowed and never reported.
                        if (!reportedIncorrectLinks.Contains(target) && !target.Equals(Path.Combine(dir.Parent.FullName, "ctd-toc.pdf"), StringComparison.InvariantCultureIgnoreCase))
                        {
                            Extension.FindingPDF(activity, implIDontNeedThis, tocFile, tocFile, false, I18N.AddWrapper("i18n_txt_rpt_pdf_incorrect_link_to", linkInfo.TargetFile));
                            reportedIncorrectLinks.Add(target);
                        }
                    }

                    // Both sides are lowercased, and any link equal to the file marks it as
                    // linked.
                    if (target.Equals(filePath.ToLower()))
                    {
                        targetMatched = true;
                    }
                }
                // Set after the first file that passes the ignore check, so broken and corrupt
                // links are not reported again for later files.
                brokenLinksReported = true;

                // The module TOCs m1..m5, including the one being checked, are never reported as
                // missing. Path.Combine builds each suffix with the platform's separator.
                if (!targetMatched && !filePath.EndsWith(Path.Combine("m1", "m1-toc.pdf")) && !filePath.EndsWith(Path.Combine("m2", "m2-toc.pdf")) && !filePath.EndsWith(Path.Combine("m3", "m3-toc.pdf")) && !filePath.EndsWith(Path.Combine("m4", "m4-toc.pdf")) && !filePath.EndsWith(Path.Combine("m5", "m5-toc.pdf")))
                {
                    Extension.FindingPDF(activity, implIDontNeedThis, tocFile, tocFile, false, I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + filePath);
                }
            }
        }


        /// <summary>
        /// Lists the annotations of one PDF as findings and skips the types in
        /// ignore_annotation_types, which are Link and Widget by default. Ignored files, test runs
        /// and files not ending in .pdf are skipped without a finding.
        /// </summary>
        [Export("MethodExport"),
        WorkflowExtensionExport(Id = "{AB9A5E77-33DB-4D02-8AC6-32C5C547FA3F}", Category = "PDF", Subject = "Misc", Check = "Annotations", Parameters = "pdf,ignore_file_list,show_ignored,ignore_annotation_types,reload_list", LicKey = "PDF")]
        public void FindAnnotations(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int implIDontNeedThis = Extension.GetActionParamsIndex(activity, modParams);

            var Parameters = activity.Implementations[implIDontNeedThis].ActionParameters;
            var file = Extension.GetParamResolved(P_PDF, Parameters, modParams);
            var ignoreList = Extension.GetParam(P_IGNORE_FILE_LIST, Parameters, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", Parameters, modParams, "false"));
            // An explicitly empty value falls back to the same default, so Link and Widget
            // annotations are listed only when some other type list is given here.
            string annotationTypesIgnoreList = Extension.GetParam("ignore_annotation_types", Parameters, modParams, "Link,Widget");
            if (string.IsNullOrEmpty(annotationTypesIgnoreList)) annotationTypesIgnoreList = "Link,Widget";
            bool reloadList = Misc.BoolFromString(Extension.GetParam("reload_list", Parameters, modParams, "false"));

            // showIgnored is passed to IgnoreThisDocument along with the file and the ignore list.
            if (IgnoreThisDocument(activity, implIDontNeedThis, file, ignoreList, showIgnored))
            {
                return;
            }

            //this is a function that can run in test mode
            if (activity.IsTest)
            {
                return;
            }


            // The extension check ignores case, so ".PDF" passes.
            if (!file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            // Starts false and is passed by ref to LoadPDFDocument; the close below runs only when
            // it is true afterwards.
            bool wasCreated = false;

            object doc = LoadPDFDocument(file, modParams, ref wasCreated, true);

            if (doc == null)
            {
                // A file that cannot be loaded is reported through HandleError, not FindingPDF.
                Extension.HandleError(activity, implIDontNeedThis, "", "", false, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), file);
                return;
            }
            else if ((doc is String) && ((doc as string).Equals("file not found")))
            {
                //just skip now.
                return;
            }
            else if (doc is PDFEx)
            {
                _pdfiumExtension.pdfium_FindAnnotations(activity, modParams);
                return;
            }

            var document = (PDIDocument)doc;

            // reload_list drops any cached annotations for this file so they are read again from
            // the document.
            if (reloadList && _listAnnotations.ContainsKey(file)) _listAnnotations.Remove(file);

            // Annotations are read when nothing is cached for this file or reload_list is set. An
            // entry cached earlier, including one made by FindAnnotations2 with its own type
            // filter, is reused as it is.
            if (!_listAnnotations.ContainsKey(file) | reloadList)
            {
                GetAnnotations(document, file, annotationTypesIgnoreList);
            }

            try
            {
                if (wasCreated)
                {
                    document.Close();
                }
            }
            catch
            {
            }

            // No cache entry means no annotation was kept, or GetAnnotations returned early for an
            // encrypted document.
            if (!_listAnnotations.ContainsKey(file)) return;

            if (_listAnnotations[file] == null) return;

            foreach (var annot in _listAnnotations[file])
            {
                string Text = annot.Target;
                // An annotation with no text gets its type appended. E.g. a Text annotation
                // without contents shows the localized no-text message followed by " / Text".
                if (String.IsNullOrEmpty(Text) || Text.Equals(I18N.L10N("i18n_txt_rpt_pdf_no_text_annotation")))
                {
                    Text += " / " + annot.Action;
                }
                // Page is zero-based in the cache; it is reported one-based and padded to six
                // digits, so page 0 becomes "000001".
                Extension.FindingPDF(activity, implIDontNeedThis, file, null, false, file, (annot.Page + 1).ToString("000000"), Text);
            }
        }


        /// <summary>
        /// Collects the annotations of the types selected by annotation_types. It can list them in
        /// the report, save them as XML to a file, store the XML in a workflow variable, or any mix
        /// of these.
        /// </summary>
        [Export("MethodExport"),
        WorkflowExtensionExport(Id = "{DE1A694B-D908-47DA-A0C5-B2A3F49E98AB}", Category = "PDF", Subject = "Misc", Check = "Annotations, selected", Parameters = "pdf,ignore_file_list,show_ignored,annotation_types,reload_list,save_result_to_var,save_result_to_file,show_in_report,include_details", LicKey = "PDF")]
        public void FindAnnotations2(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int implIDontNeedThis = Extension.GetActionParamsIndex(activity, modParams);

            var Parameters = activity.Implementations[implIDontNeedThis].ActionParameters;
            var file = Extension.GetParamResolved(P_PDF, Parameters, modParams);
            var ignoreList = Extension.GetParam(P_IGNORE_FILE_LIST, Parameters, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", Parameters, modParams, "false"));
            // A comma-separated list of type names; GetAnnotations2 explains how "*", exact names
            // and the first entry as a pattern select types.
            string annotationTypes = Extension.GetParamResolved("annotation_types", Parameters, modParams, false, "");
            bool reloadList = Misc.BoolFromString(Extension.GetParam("reload_list", Parameters, modParams, "false"));
            string varOut = Extension.GetParam("save_result_to_var", Parameters, modParams, "");
            string fileOut = Extension.GetParamResolved("save_result_to_file", Parameters, modParams, false, "");
            bool report = Misc.BoolFromString(Extension.GetParam("show_in_report", Parameters, modParams, "false"));
            bool includeDetails = Misc.BoolFromString(Extension.GetParamResolved("include_details", Parameters, modParams, false, "false"));

            if (IgnoreThisDocument(activity, implIDontNeedThis, file, ignoreList, showIgnored))
            {
                return;
            }

            //this is a function that can run in test mode
            if (activity.IsTest)
            {
                return;
            }


            if (!file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            bool wasCreated = false;
            object doc = LoadPDFDocument(file, modParams, ref wasCreated, true);

            if (doc == null)
            {
                // report decides whether the load error shows up in the report.
                Extension.HandleError(activity, implIDontNeedThis, "", "", report, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), file);
                return;
            }
            else if ((doc is String) && ((doc as string).Equals("file not found")))
            {
                //just skip now.
                return;
            }
            else if (doc is PDFEx)
            {
                _pdfiumExtension.pdfium_FindAnnotations2(activity, modParams);
                return;
            }

            var document = (PDIDocument)doc;

            if (reloadList && _listAnnotations.ContainsKey(file)) _listAnnotations.Remove(file);

            // Same cache rule as FindAnnotations; entries cached by either method are shared under
            // the file path.
            if (!_listAnnotations.ContainsKey(file) | reloadList)
            {
                GetAnnotations2(document, file, annotationTypes);
            }

            try
            {
                if (wasCreated)
                {
                    document.Close();
                }
            }
            catch
            {
            }
            IEnumerable<LinkInfo> annotations = null;
            if (_listAnnotations.ContainsKey(file)) annotations = _listAnnotations[file];

            // With nothing cached, an empty list leaves an XML document holding only the root
            // element.
            if (annotations == null) annotations = new List<LinkInfo>();
            var xmlResult = new System.Xml.XmlDocument();
            xmlResult.AppendChild(xmlResult.CreateElement("root"));

            foreach (var annot in annotations)
            {
                // Findings are created only when show_in_report is true.
                if (report) Extension.FindingPDF(activity, implIDontNeedThis, file, null, false, file, (annot.Page + 1).ToString("000000"), annot.Target, annot.Action);

                // annotation elements are built only when file or variable output is requested.
                if (!string.IsNullOrEmpty(fileOut) || !string.IsNullOrEmpty(varOut))
                {
                    var xmlAnnot = xmlResult.DocumentElement.AppendChild(XmlHelper.Child(xmlResult, "annotation", ""));

                    // The XML shape is root/annotation with page (one-based, not padded), text and
                    // type, plus raw when include_details is true.
                    xmlAnnot.AppendChild(XmlHelper.Child(xmlResult, "page", (annot.Page + 1).ToString()));
                    xmlAnnot.AppendChild(XmlHelper.Child(xmlResult, "text", annot.Target));
                    xmlAnnot.AppendChild(XmlHelper.Child(xmlResult, "type", annot.Action));
                    if (includeDetails) {
                        xmlAnnot.AppendChild(XmlHelper.Child(xmlResult, "raw", annot.DestRaw));
                    }
                }
            }

            if (!string.IsNullOrEmpty(fileOut))
            {
                try
                {
                    // A save failure is logged and does not stop the variable from being set.
                    xmlResult.Save(fileOut);
                }
                catch (Exception e)
                {
                    Logger.Error("Error saving annotation info", e);
                }
            }

            if (!string.IsNullOrEmpty(varOut))
            {
                // The variable named by save_result_to_var receives the name of a second variable,
                // which holds the XML. E.g. "annots" is set to "annots_", and "annots_" holds the
                // XML text.
                Extension.SetVariable(varOut, varOut + "_");
                Extension.SetVariable(varOut + "_", xmlResult.OuterXml);
            }

        }


        /// <summary>
        /// Reads every page's annotation array and caches one entry per annotation whose Subtype
        /// name is not in the comma-separated ignore list. Encrypted documents are logged and
        /// skipped, which leaves no cache entry.
        /// </summary>
        private void GetAnnotations(PDIDocument inputPDF, string file, string annotationTypesIgnoreList)
        {

            if (inputPDF.Encrypted)
            {
                Logger.Info(m => m("GetAnnotations(): Document is encrypted:{0}", file));
                return;
            }

            var ignoreList = new List<string>();
            // The list is split without trimming, so entries must match Subtype names exactly.
            // "Link, Widget" keeps " Widget" with its leading space, which does not match Widget.
            if (annotationTypesIgnoreList != null) ignoreList.AddRange(annotationTypesIgnoreList.Split(','));

            var numPages = inputPDF.PageCount;
            // Pages are addressed zero-based in the navigator path, e.g. "/Page[0]/Annots" for the
            // first page.
            for (int p = 0; p < numPages; p++)
            {
                var PageAnnots = inputPDF.Navigator.GetObject("/Page[" + p.ToString() + "]/Annots");
                // Pages without an Annots array are passed over, as are array entries that are not
                // dictionaries or have no Name Subtype.
                if (PageAnnots.IsArray())
                {
                    for (int i = 0; i < PageAnnots.GetArray().Length; i++)
                    {
                        var annot = PageAnnots.GetArray().Get(i);
                        if (annot.IsDict())
                        {
                            var subtype = annot.GetDict().Lookup("Subtype");
                            if (subtype.IsName())
                            {
                                string s = subtype.GetName();
                                if (s == null) s = "";

                                if (!ignoreList.Contains(s))
                                {
                                    // The constructor gets the one-based page, but Page is then
                                    // set to the zero-based index, to which the callers add one.
                                    LinkInfo li = new LinkInfo(p + 1, "", LinkType.extother, 0, "", "", false, "", "", "", "");
                                    li.Page = p;
                                    // Target starts as the Subtype name, with " (Form Field)"
                                    // added for Widget, and keeps that value if reading the
                                    // contents fails.
                                    li.Target = s + (s.Equals("Widget") ? " (Form Field)" : "");
                                    li.Action = s;
                                    try
                                    {
                                        // Contents is looked up on the annotation. Non-widget
                                        // annotations take its text, or the localized no-text
                                        // message when it is empty or cannot be read.
                                        var PageText = inputPDF.Navigator.GetObject("/Contents", annot);

                                        if (!s.Equals("Widget"))
                                        {
                                            string thename = "";
                                            try
                                            {
                                                thename += PageText.GetUnicodeString();
                                            }
                                            catch
                                            {
                                            }
                                            li.Target = (!String.IsNullOrEmpty(thename)) ? thename : I18N.L10N("i18n_txt_rpt_pdf_no_text_annotation");
                                        }
                                        else
                                        {
                                            //limit size 
                                            li.Target = li.Target.Substring(0, Math.Min(li.Target.Length, 100));
                                        }
                                    }
                                    catch
                                    {
                                    }


                                    // Each kept annotation is appended to the shared cache under
                                    // the file path.
                                    UpdateCachedAnnotationList(file, li);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Works like GetAnnotations, but it selects types instead of ignoring them, does not skip
        /// encrypted documents, and also records the annotation's raw text in DestRaw.
        /// </summary>
        private void GetAnnotations2(PDIDocument inputPDF, string file, string annotationTypes)
        {
            var listTypes = new List<string>();
            if (annotationTypes != null) listTypes.AddRange(annotationTypes.Split(','));

            var numPages = inputPDF.PageCount;
            for (int p = 0; p < numPages; p++)
            {
                var PageAnnots = inputPDF.Navigator.GetObject("/Page[" + p.ToString() + "]/Annots");
                if (PageAnnots.IsArray())
                {
                    for (int i = 0; i < PageAnnots.GetArray().Length; i++)
                    {
                        var annot = PageAnnots.GetArray().Get(i);
                        if (annot.IsDict())
                        {
                            var subtype = annot.GetDict().Lookup("Subtype");
                            if (subtype.IsName())
                            {
                                string s = subtype.GetName();
                                if (s == null) s = "";

                                // A type is kept when the list holds "*", holds the exact name, or
                                // when the first entry, used as a regular expression, matches
                                // anywhere in the name. E.g. "Text,Highlight" keeps Text and
                                // Highlight, and also FreeText. An empty parameter splits to one
                                // empty entry, whose pattern matches every name.
                                if (listTypes.Contains("*") || listTypes.Contains(s) || Regex.IsMatch(s, listTypes[0]))
                                {
                                    LinkInfo li = new LinkInfo(p + 1, "", LinkType.extother, 0, "", "", false, "", "", "", "");
                                    li.Page = p;
                                    // Widgets keep their bare Subtype name here, without the
                                    // form-field suffix.
                                    li.Target = s;
                                    li.Action = s;

                                    try
                                    {
                                        var PageText = inputPDF.Navigator.GetObject("/Contents", annot);

                                        if (!s.Equals("Widget"))
                                        {
                                            string thename = "";
                                            try
                                            {
                                                thename += PageText.GetUnicodeString();
                                            }
                                            catch { }

                                            li.Target = (!String.IsNullOrEmpty(thename)) ? thename : I18N.L10N("i18n_txt_rpt_pdf_no_text_annotation");
                                        }
                                        else
                                        {
                                            //limit size 
                                            li.Target = li.Target.Substring(0, Math.Min(li.Target.Length, 100));
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    try
                                    {
                                        // The annotation object's text form goes into DestRaw,
                                        // which FindAnnotations2 writes as the raw element; a
                                        // failure here is ignored.
                                        li.DestRaw = annot.ToString();
                                    }
                                    catch
                                    {
                                    }


                                    UpdateCachedAnnotationList(file, li);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns LoggerLazy.Value on each access; being static, it is shared by every instance.
        /// </summary>
        private static ILog Logger { get { return LoggerLazy.Value; } }

        /// <summary>
        /// Static lock object shared by all instances; every cache helper below locks on it, so it
        /// must be set before any of them runs.
        /// </summary>
        private static Object ThisLock { get; set; }

        #region cached PDF references

        /// <summary>
        /// Appends a new LinkInfo built from li to the file's hyperlink list, creating the list on
        /// first use. Both TOC checks call it once per gathered link.
        /// </summary>
        private void UpdateCachedHyperlinkList(string file, LinkInfo li)
        {
            lock (ThisLock)
            {
                if (!_listHyperlinks.ContainsKey(file)) _listHyperlinks.Add(file, new List<LinkInfo>());
                _listHyperlinks[file].Add(new LinkInfo(li));
            }
        }

        /// <summary>
        /// Does the same for the bookmark cache: creates the file's list on first use, then appends
        /// a LinkInfo built from li.
        /// </summary>
        private void UpdateCachedBookmarkList(string file, LinkInfo li)
        {
            lock (ThisLock)
            {
                if (!_listBookmarks.ContainsKey(file)) _listBookmarks.Add(file, new List<LinkInfo>());
                _listBookmarks[file].Add(new LinkInfo(li));
            }
        }

        /// <summary>
        /// Ensures an empty bookmark list exists for the file without adding entries, so
        /// ContainsKey becomes true even when no bookmark is added.
        /// </summary>
        private void AddFileToCachedBookmarkList(string file)
        {
            lock (ThisLock)
            {
                if (!_listBookmarks.ContainsKey(file)) _listBookmarks.Add(file, new List<LinkInfo>());
            }
        }

        /// <summary>
        /// Ensures an empty hyperlink list exists for the file, so the TOC checks above would take
        /// it from the cache instead of loading the document.
        /// </summary>
        private void AddFileToCachedHyperlinkList(string file)
        {
            lock (ThisLock)
            {
                if (!_listHyperlinks.ContainsKey(file)) _listHyperlinks.Add(file, new List<LinkInfo>());
            }
        }

        /// <summary>
        /// Appends to the annotation cache under the ThisLock lock. Both GetAnnotations methods
        /// call it, so an entry exists only after at least one annotation is kept.
        /// </summary>
        private void UpdateCachedAnnotationList(string file, LinkInfo li)
        {
            lock (ThisLock)
            {
                if (!_listAnnotations.ContainsKey(file)) _listAnnotations.Add(file, new List<LinkInfo>());
                _listAnnotations[file].Add(new LinkInfo(li));
            }
        }
        #endregion cached PDF references

    } //class
    #endregion
} //namespace
