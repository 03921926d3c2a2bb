/*
 * Validates link targets in PDF documents, sorts address strings into web or mail links, rewrites
 * slash-style file specs as Windows paths, and provides three exported workflow actions that
 * report document-level JavaScript, any JavaScript object, and non-standard fonts. Each action
 * reads its parameters, clears its output variables, and returns early for ignored, non-.pdf or
 * test runs. It then either reuses a PDFEx passed in through modParams under P_PDFEX, or opens one
 * itself and closes only what it opened. The font action fills the per-path cache _listFontsPDFIUM
 * once through GetFonts, which walks pages lazily and asks GetFontsFromPage for each page's
 * resource fonts; later calls for the same path read only that cache. Link checks read
 * NamedDestinations from PDFEx, filling it on demand, and fall back to the YappDoc lookup when
 * PDFium is flagged as unable to resolve named destinations.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows;
using ZALVAVIA.Automator.Globals;
using Common.Logging;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using Patagames.Pdf.Net.Annotations;
using PdfDocument = Patagames.Pdf.Net.PdfDocument;
using Zalvavia.YAPP;


namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDFIUM
    {
        /// <summary>
        /// Returns true when the link needs no destination check or its destination resolves, and
        /// false when the target cannot be opened, the named destination is missing or out of
        /// range, or the page number lies beyond the page count. Internal links are tested against
        /// pex itself. External links are tested against a PDFEx for FullTargetPath, reused when it
        /// names the same file and otherwise taken from the document cache. With isDeepCheck false,
        /// only the existence of an external file is tested.
        /// </summary>
        internal bool pdfium_TestLinkDestination(string docFullName, LinkInfo inf, PDFEx pex, bool isDeepCheck = true)
        {
            // LinkType is a flag set. A broken link, or a link with none of the iapp, iseq and
            // idoc bits, is outside this check and counts as passing. So does any target path not
            // ending in .pdf, compared case-insensitively.
            if ((inf.LinkType & LinkType.broken) == LinkType.broken)
                return true;
            else if ((inf.LinkType & LinkType.iapp) != LinkType.iapp &&
                (inf.LinkType & LinkType.iseq) != LinkType.iseq &&
                (inf.LinkType & LinkType.idoc) != LinkType.idoc)
            return true;

            // this check on actionjavascript returns true but fails latch below and reports 
            // a broken goto remote link devide to zero error making a non-existant finding
            else if (!string.IsNullOrEmpty(inf.FullTargetPath) && !inf.FullTargetPath.EndsWith(".pdf", StringComparison.InvariantCultureIgnoreCase))
                return true;

            // external file reference check
            if (!string.IsNullOrEmpty(inf.FullTargetPath) || !inf.IsInternalLink)
            {
                // A missing external file passes a deep check, as it is reported as broken
                // elsewhere; a shallow check, which only tests existence, fails it.
                if (!this.Extension.FileExists(inf.FullTargetPath))
                    return isDeepCheck;
            }
            // external file deep check
            if (!isDeepCheck) return true;

            // Both stay null until a branch below picks the document; on an internal link they
            // become the caller's own pex and its PDFium document.
            PdfDocument documentToTest = null;
            PDFEx pexToTest = null;

            try
            {
                if (inf.IsInternalLink)
                {
                    documentToTest = pex.PdfiumDoc;
                    pexToTest = pex;

                    // Named destinations are collected lazily: an empty map is taken to mean not
                    // yet read, so a document with no named destinations is read again on each
                    // internal link.
                    if (pexToTest.NamedDestinations.Count == 0)
                    {
                        GetNamedDestinations(pexToTest);
                    }
                }
                else
                {
                    // take the same pex or try to open in cache if its a new one
                    if (pex.File.ToLower().Equals(inf.FullTargetPath.ToLower()))
                        pexToTest = pex;
                    else
                        pexToTest = pdfium_GetDocumenFromCache(inf.FullTargetPath, loadIfNecessary: true);

                    // A cached or freshly loaded target that PDFium could not open yields false
                    // without throwing.
                    if (pexToTest.PdfiumDoc == null) return false;
                    documentToTest = pexToTest.PdfiumDoc;
                }

                // external file/ page/ dest exists?
                if (!string.IsNullOrEmpty(inf.DestName))
                {
                    // When PDFium is flagged as unable to read named destinations, the name is
                    // resolved through YappDoc instead, where -1 means not found and leads to the
                    // throw and so to false.
                    if (!pexToTest.IsNamedDestinationIssueWithPDFIUM)
                    {
                        if (pexToTest.NamedDestinations.ContainsKey(inf.DestName))
                        {
                            // The map gives a zero-based page index that is valid only in
                            // 0..Count-1. In a 10-page file, index 9 passes and returns true,
                            // while index 10 falls through to the throw and so to false.
                            if (pexToTest.NamedDestinations[inf.DestName] < documentToTest.Pages.Count
                                && pexToTest.NamedDestinations[inf.DestName] >= 0)
                            {
                                return true;
                            }

                        }
                        // if not found throw OOR to make non-existant finding
                        throw new ArgumentOutOfRangeException();
                    }
                    else
                    {
                        // use yappdoc logic if pdfium can't  
                        if (pexToTest.YappDoc.GetPageFromNamedDestination(inf.DestName) == -1)
                            throw new ArgumentOutOfRangeException();
                    }
                }
                else
                {
                    // DestPage is zero-based. With 5 pages, DestPage 4 needs 5 pages and passes,
                    // while DestPage 5 needs 6 pages and returns false.
                    if (documentToTest.Pages.Count < inf.DestPage + 1 )
                    {
                        return false;
                    }
                }

                // Reached when a named destination was confirmed through YappDoc or the page
                // number lies inside the document.
                return true;
            }
            catch
            {
                // Every failure turns into false. This includes the ArgumentOutOfRangeException
                // thrown above for a missing destination and any error while opening or reading
                // the target.
                return false;
            }

        }



        /// <summary>
        /// Check if string matches weblink or email
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        private bool pdfium_IsWebLinkOrEMail(string address)
        {
            // The pattern is read from the r_weblink_pattern variable and compiled anew on each
            // call, all under ThisLock.
            lock (ThisLock)
            {
                try
                {
                    // weblink pattern taken as it is from PDFLinkChecker
                    Regex isWebLinkOrEMailRx = new Regex(Extension.GetVariable<string>("r_weblink_pattern",
                        @"^(?i)https://|^(?i)http://|[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.(?:[a-zA-Z]{2}|(?i)com|org|net|edu|gov|mil|biz|info|mobi|name|aero|asia|jobs|museum)$|^(?i)file://"));
                    if (isWebLinkOrEMailRx.Match(address).Success)
                    {
                        return true;
                    }
                    return false;
                }
                catch
                {
                    // A configured pattern that fails to compile, or any other error, classifies
                    // the address as not a link.
                    return false;
                }

            }
        }




        /// <summary>
        /// Formats the file spec.
        /// </summary>
        internal static string FormatFileSpecForWin(string name)
        {
            // Rewrites a slash-style file spec as a Windows path; null and empty input come back
            // unchanged.
            if (string.IsNullOrEmpty(name)) return name;

            // start is the first index the slash-replacing loop at the end touches, so a prefix
            // built below, such as a drive colon or a leading double backslash, is left alone.
            int start = 0;

            // check for mac style path and convert to universal
            if (name[0] == '/')
            {
                // handle UNC path
                if (name.Length >= 2 && name[1] == '/')
                {
                    name.Remove(0, 1);
                    // With a leading double slash, start stays 0 and the loop at the end turns
                    // every slash into a backslash: "//srv/share" becomes "\\srv\share".
                    start = 0;
                }
                    
                    // check for /c/ or /x/ Mac network path style
                else if ( name.Length >= 2 &&  (name[1] >= 'a' && name[1] <= 'z' || name[1] >= 'A' && name[1] <= 'Z') && (name.Length == 2 || name[2] == '/'))
                {
                    // A one-letter first segment becomes a drive. "/c/dir/a.pdf" becomes
                    // "c:/dir/a.pdf" here and "c:\dir\a.pdf" after the loop; "/c" alone becomes
                    // "c:".
                    name = name[1] + ":" + name.Substring(2);
                    start = 2;

                }
                else
                {
                    // convert to UNC path
                    int i;
                    // Looks from index 2 for a further slash not preceded by a backslash; for
                    // "/server/share/a.pdf" it stops at index 7.
                    for (i = 2; i < name.Length; i++)
                    {
                        // we can break out as soon as / is found
                        if (name[i - 1] != '\\' && name[i] == '/')
                        {
                            break;
                        }
                    }
                    // Only a spec with a second separator becomes UNC: "/server/share/a.pdf"
                    // becomes "\\server/share/a.pdf" and then "\\server\share\a.pdf". "/server"
                    // alone keeps start 0, so its single slash simply becomes a backslash.
                    if (i<name.Length)
                    {
                        // convert to double backslash
                        name = "\\\\" + name.Substring(1);
                        start = 2;
                    }
                }
            }

            // replace all forward slash with backslash
            for (int i = start;i<name.Length;i++)
            {
                // Swapping one character for one keeps the length unchanged, so the loop index
                // stays valid while the string is rebuilt.
                if (name[i] == '/')
                {
                    name = name.Remove(i, 1);
                    name = name.Insert(i, @"\");
                }
                else if (name[i] == '\\' && i+1<name.Length && name[i + 1] == '/')
                {
                    name.Remove(i, 1);
                }
            }
            return name;
        }







        #region WorkflowExtensionExport: PDFIUM check JavaScript

        /// <summary>
        /// Find Javascript
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="modParams"></param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{14313B60-F0FB-42D7-A6E0-454D290E8A7F}", Category = "PDFIUM", Subject = "Misc", Check = "Check for document level Javascript", Parameters = "pdf,ignore_file_list,show_ignored,hide_findings,save_result_to,report_text,exclude_document_action_scripts,save_details_to,save_success_to,save_error_to", LicKey = "PDF")]
        public void pdfium_FindDocumentLevelJavaScript(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // iParams picks which implementation's ActionParameters are read, and every later
            // report and error call passes the same index.
            int iParams = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> Params = activity.Implementations[iParams].ActionParameters;
            string strPath = Extension.GetParamResolved(P_PDF, Params, modParams, false);
            string strIgnorelist = Extension.GetParam(P_IGNORE_FILE_LIST, Params, modParams);
            bool bShowIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", Params, modParams, "false"));
            bool bHideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", Params, modParams, false, "false"));
            string strSaveResultTo = Extension.GetParamResolved("save_result_to", Params, modParams, false, "").Trim();
            string strReportText = Extension.GetParamResolved("report_text", Params, modParams, false, "").Trim();
            bool bExcludeDocumentActionJScript = Misc.BoolFromString(Extension.GetParamResolved("exclude_document_action_scripts", Params, modParams, false, "false"));
            string strSaveDetailsTo = Extension.GetParamResolved("save_details_to", Params, modParams, false, "").Trim();
            string strSaveSuccessTo = Extension.GetParamResolved("save_success_to", Params, modParams, false, "").Trim();
            string strSaveErrorTo = Extension.GetParamResolved("save_error_to", Params, modParams, false, "").Trim();

            // The error and result variables are cleared before any early exit, and success starts
            // as "true". A skip below turns success into "false".
            if (!string.IsNullOrEmpty(strSaveErrorTo)) Extension.SetVariable<string>(strSaveErrorTo, "");
            if (!string.IsNullOrEmpty(strSaveResultTo)) Extension.SetVariable<string>(strSaveResultTo, "");
            if (!string.IsNullOrEmpty(strSaveSuccessTo)) Extension.SetVariable<string>(strSaveSuccessTo, "true");

            // Documents that pdfium_IgnoreThisDocument rejects, here with skipWhenUserPasswordSet
            // set, and paths not ending in .pdf are skipped with success set to "false".
            if (pdfium_IgnoreThisDocument(activity, iParams, skipWhenUserPasswordSet: true, strPath, strIgnorelist, showIgnored: bShowIgnored)
                || !strPath.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)
                )
            {
                if (!string.IsNullOrEmpty(strSaveSuccessTo)) Extension.SetVariable<string>(strSaveSuccessTo, "false");
                return;
            }

            // In test mode the parameters are read and the outputs reset, but no document is
            // opened.
            if (activity.IsTest) return;

            // Find JavaScripts
            PDFEx pex;
            bool localPdfExOpened = false;
            // A PDFEx passed under P_PDFEX is used as is and left open for its owner. Otherwise
            // one is loaded here, and localPdfExOpened makes the finally block close it.
            if (modParams == null || modParams.ContainsKey(P_PDFEX) == false)
            {
                pex = pdfium_TryLoadPDF(strPath, modParams, true, false);
                localPdfExOpened = true;
            }
            else
            {
                pex = (PDFEx)modParams[P_PDFEX].Value;
            }

            // open document failed?
            if (pex.PdfiumDoc == null)
            {
                // A PDFium document that failed to load is reported through HandleError, the error
                // variable gets a fixed message, and nothing is scanned.
                Extension.HandleError(activity, iParams, strSaveSuccessTo, strSaveErrorTo, !bHideFindings, "Document could not be opened: " + strPath);
                if (!string.IsNullOrEmpty(strSaveErrorTo)) Extension.SetVariable<string>(strSaveErrorTo, "Could not open document");
                return;
            }

            string strSaveResultToValue = "";
            string strSaveDetailsToValue = "";

            try
            {
                string strScript;
                // The catalog's /Names/JavaScript entry is checked first; it sets the result and
                // details only when it resolves to a non-empty dictionary.
                if (CheckForDocumentLevelJavaScript(pex, out strScript))
                {
                    strSaveResultToValue = "JavaScript";
                    strSaveDetailsToValue = "Document Level JavaScript found.";
                    if (!bHideFindings && string.IsNullOrEmpty(strReportText)) Extension.Finding(activity, iParams, "Documents with Javascript in the document level catalog", false, strPath);
                    if (!bHideFindings && !string.IsNullOrEmpty(strReportText)) Extension.Finding(activity, iParams, "Documents with Javascript in the document level catalog", false, strReportText);
                }

                // Each document additional action present in the catalog adds its own finding and
                // appends to the pipe-separated details. A file with catalog JavaScript plus WS
                // and DP actions yields "Document Level JavaScript found.|WS Action|DP Action",
                // with the result "JavaScript".
                if (!bExcludeDocumentActionJScript)
                {
                    // check WC for WillClose event to notify of when closing a document
                    if (CheckForDocumentActionJavaScript(pex, "WS"))
                    {
                        if (!bHideFindings && string.IsNullOrEmpty(strReportText)) Extension.Finding(activity, iParams, "Documents with Javascript for the document scope WS action", false, strPath);
                        if (!bHideFindings && !string.IsNullOrEmpty(strReportText)) Extension.Finding(activity, iParams, "Documents with Javascript for the document scope WS action", false, strReportText);
                        strSaveResultToValue = "JavaScript";
                        strSaveDetailsToValue = strSaveDetailsToValue + (string.IsNullOrEmpty(strSaveDetailsToValue)?"":"|") + "WS Action";
                    }
                    if (CheckForDocumentActionJavaScript(pex, "WC"))
                    {
                        if (!bHideFindings && string.IsNullOrEmpty(strReportText)) Extension.Finding(activity, iParams, "Documents with Javascript for the document scope WC action", false, strPath);
                        if (!bHideFindings && !string.IsNullOrEmpty(strReportText)) Extension.Finding(activity, iParams, "Documents with Javascript for the document scope WC action", false, strReportText);
                        strSaveResultToValue = "JavaScript";
                        strSaveDetailsToValue = strSaveDetailsToValue + (string.IsNullOrEmpty(strSaveDetailsToValue) ? "" : "|") + "WC Action";
                    }
                    if (CheckForDocumentActionJavaScript(pex, "DS"))
                    {
                        if (!bHideFindings && string.IsNullOrEmpty(strReportText)) Extension.Finding(activity, iParams, "Documents with Javascript for the document scope DS action", false, strPath);
                        if (!bHideFindings && !string.IsNullOrEmpty(strReportText)) Extension.Finding(activity, iParams, "Documents with Javascript for the document scope DS action", false, strReportText);
                        strSaveResultToValue = "JavaScript";
                        strSaveDetailsToValue = strSaveDetailsToValue + (string.IsNullOrEmpty(strSaveDetailsToValue) ? "" : "|") + "DS Action";
                    }
                    if (CheckForDocumentActionJavaScript(pex, "WP"))
                    {
                        if (!bHideFindings && string.IsNullOrEmpty(strReportText)) Extension.Finding(activity, iParams, "Documents with Javascript for the document scope WP action", false, strPath);
                        if (!bHideFindings && !string.IsNullOrEmpty(strReportText)) Extension.Finding(activity, iParams, "Documents with Javascript for the document scope WP action", false, strReportText);
                        strSaveResultToValue = "JavaScript";
                        strSaveDetailsToValue = strSaveDetailsToValue + (string.IsNullOrEmpty(strSaveDetailsToValue) ? "" : "|") + "WP Action";
                    }
                    if (CheckForDocumentActionJavaScript(pex, "DP"))
                    {
                        if (!bHideFindings && string.IsNullOrEmpty(strReportText)) Extension.Finding(activity, iParams, "Documents with Javascript for the document scope DP action", false, strPath);
                        if (!bHideFindings && !string.IsNullOrEmpty(strReportText)) Extension.Finding(activity, iParams, "Documents with Javascript for the document scope DP action", false, strReportText);
                        strSaveResultToValue = "JavaScript";
                        strSaveDetailsToValue = strSaveDetailsToValue + (string.IsNullOrEmpty(strSaveDetailsToValue) ? "" : "|") + "DP Action";
                    }
                }

                // Both variables are written even when nothing was found, and then each receives
                // "".
                if (!string.IsNullOrEmpty(strSaveResultTo)) Extension.SetVariable<string>(strSaveResultTo, strSaveResultToValue);
                if (!string.IsNullOrEmpty(strSaveDetailsTo)) Extension.SetVariable<string>(strSaveDetailsTo, strSaveDetailsToValue);
            }
            catch
            {

            }

            finally
            {
                // Only a PDFEx opened by this method is closed, and errors while closing are
                // dropped.
                try
                {
                    if (localPdfExOpened)
                        pex.Close(modParams);
                }
                catch { }
            }

        }



        /// <summary>
        /// Find Javascript
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="modParams"></param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{9E2F22D6-8128-45FB-83E8-CCD536767968}", Category = "PDFIUM", Subject = "Misc", Check = "Check for any Javascript", Parameters = "pdf,ignore_file_list,show_ignored,hide_findings,save_result_to,report_text,save_details_to_file,save_details_to_var,save_success_to,save_error_to,ignore_js_leftovers", LicKey = "PDF")]
        public void pdfium_FindAllJavaScript(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Scans every in-use object of the cross-reference table for /JS and /JavaScript
            // entries and builds a text listing object numbers and script bodies. A finding is
            // reported when anything counts as JavaScript. Reading parameters, resetting outputs,
            // skipping documents and handling the PDFEx follow the same steps as
            // pdfium_FindDocumentLevelJavaScript.
            int iParams = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> Params = activity.Implementations[iParams].ActionParameters;
            string strPath = Extension.GetParamResolved(P_PDF, Params, modParams, false);
            string strIgnorelist = Extension.GetParam(P_IGNORE_FILE_LIST, Params, modParams);
            bool bShowIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", Params, modParams, "false"));
            bool bHideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", Params, modParams, false, "false"));
            string strSaveResultTo = Extension.GetParamResolved("save_result_to", Params, modParams, false, "").Trim();
            string strReportText = Extension.GetParamResolved("report_text", Params, modParams, false, "").Trim();
            string strSaveDetailsToFile = Extension.GetParamResolved("save_details_to_file", Params, modParams, false, "").Trim();
            string strSaveDetailsToVar = Extension.GetParamResolved("save_details_to_var", Params, modParams, false, "").Trim();
            string strSaveSuccessTo = Extension.GetParamResolved("save_success_to", Params, modParams, false, "").Trim();
            string strSaveErrorTo = Extension.GetParamResolved("save_error_to", Params, modParams, false, "").Trim();
            // With ignore_js_leftovers false, any /JS key or dictionary-valued /JavaScript key
            // counts. With it true, only a /JS entry whose string or stream text is non-empty
            // counts, and /JavaScript keys are not examined.
            bool bIgnoreJSleftovers = Misc.BoolFromString(Extension.GetParamResolved("ignore_js_leftovers", Params, modParams, false, "false"));

            if (!string.IsNullOrEmpty(strSaveErrorTo)) Extension.SetVariable<string>(strSaveErrorTo, "");
            if (!string.IsNullOrEmpty(strSaveResultTo)) Extension.SetVariable<string>(strSaveResultTo, "");
            if (!string.IsNullOrEmpty(strSaveSuccessTo)) Extension.SetVariable<string>(strSaveSuccessTo, "true");

            if (pdfium_IgnoreThisDocument(activity, iParams, skipWhenUserPasswordSet: true, strPath, strIgnorelist, showIgnored: bShowIgnored)
                || !strPath.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)
                )
            {
                if (!string.IsNullOrEmpty(strSaveSuccessTo)) Extension.SetVariable<string>(strSaveSuccessTo, "false");
                return;
            }

            if (activity.IsTest) return;

            // Find JavaScripts
            PDFEx pex;
            bool localPdfExOpened = false;
            if (modParams == null || modParams.ContainsKey(P_PDFEX) == false)
            {
                pex = pdfium_TryLoadPDF(strPath, modParams, true, false);
                localPdfExOpened = true;
            }
            else
            {
                pex = (PDFEx)modParams[P_PDFEX].Value;
            }

            // open document failed?
            if (pex.PdfiumDoc == null)
            {
                Extension.HandleError(activity, iParams, strSaveSuccessTo, strSaveErrorTo, !bHideFindings, "Document could not be opened: " + strPath);
                if (!string.IsNullOrEmpty(strSaveErrorTo)) Extension.SetVariable<string>(strSaveErrorTo, "Could not open document");
                return;
            }

            try
            {
                bool bFoundJs = false;
                string strScript = "";

                // https://forums.adobe.com/thread/257176?tstart=0
                // http://stackoverflow.com/questions/34830802/how-to-get-the-objects-in-a-xref-section
                var xRefTable = PdfCrossReferenceTable.FromPdfDocument(pex.PdfiumDoc);
                // Objects are fetched by number from the indirect list, so each cross-reference
                // entry can be matched to its object.
                var indirects = PdfIndirectList.FromPdfDocument(pex.PdfiumDoc);

                foreach (PdfCrossRefItem xRefItem in xRefTable)
                {
                    if (xRefItem.ObjectType == CrossRefObjectType.Free)
                        continue;  // Object is not used
                    var obj = indirects[xRefItem.ObjectNumber];
                    if (obj == null)
                        continue;  // Error: cannot get object by number
                    var handle = obj.Handle;

                    if (obj.Is<PdfTypeDictionary>())
                    {
                        PdfTypeBase val;

                        // Every /JS key is noted in the details with its object number even when
                        // its text turns out empty, so the details can list an entry with no
                        // script text after it.
                        if (obj.As<PdfTypeDictionary>().TryGetValue("JS", out val))
                        {
                            if (!bIgnoreJSleftovers) bFoundJs = true;
                            strScript = strScript + Environment.NewLine + "/JS at object number " + obj.ObjectNumber.ToString();
                            val = val.Resolve();
                            // The value may be a reference, so it is resolved first. A string is
                            // then read as Unicode text and a stream through its decoded text.
                            // Either kind of non-empty text sets the flag whatever
                            // ignore_js_leftovers says.
                            if (val.Is<PdfTypeString>())
                            {
                                string str = val.As<PdfTypeString>().UnicodeString;
                                if (!string.IsNullOrEmpty(str))
                                {
                                    bFoundJs = true;
                                    strScript = strScript + Environment.NewLine + str;
                                }
                            }
                            else if (val.Is<PdfTypeStream>())
                            {
                                string str = val.As<PdfTypeStream>().DecodedText;
                                if (!string.IsNullOrEmpty(str))
                                {
                                    bFoundJs = true;
                                    strScript = strScript + Environment.NewLine + str;
                                }
                            }
                            // Each resolved value and each fetched object is released inside the
                            // loop as soon as it has been read.
                            val.Dispose();
                        }
                        if (!bIgnoreJSleftovers && obj.As<PdfTypeDictionary>().TryGetValue("JavaScript", out val))
                        {
                            val = val.Resolve();
                            if (val is PdfTypeDictionary)
                            {
                                // A /JavaScript entry counts only when it resolves to a
                                // dictionary; any other value type adds nothing to the details.
                                if ((val as PdfTypeDictionary).Keys.Count > 0 || !bIgnoreJSleftovers)
                                {
                                    strScript = strScript + Environment.NewLine + "/JavaScript at object number " + val.ObjectNumber.ToString();
                                    bFoundJs = true;
                                }
                                val.Dispose();
                            }
                        }
                    }
                    obj.Dispose();
                }

                // All outputs depend on bFoundJs. When nothing counts, the result variable keeps
                // the "" set at the start and the details variable is not written.
                if (bFoundJs && !string.IsNullOrEmpty(strSaveResultTo)) Extension.SetVariable<string>(strSaveResultTo, "JavaScript");
                if (bFoundJs && !string.IsNullOrEmpty(strSaveDetailsToVar)) Extension.SetVariable<string>(strSaveDetailsToVar, strScript);
                if (bFoundJs && !bHideFindings && string.IsNullOrEmpty(strReportText)) Extension.Finding(activity, iParams, "Documents with Javascript", false, strPath);
                if (bFoundJs && !bHideFindings && !string.IsNullOrEmpty(strReportText)) Extension.Finding(activity, iParams, "Documents with Javascript", false, strReportText);

                if (bFoundJs && !string.IsNullOrEmpty(strSaveDetailsToFile))
                {
                    try
                    {
                        // Details are appended rather than overwritten, so one file can gather the
                        // scripts of several documents. A write failure is reported through
                        // HandleError, but the findings already made stand.
                        File.AppendAllText(strSaveDetailsToFile, strScript);
                    }
                    catch (Exception e)
                    {
                        Extension.HandleError(activity, iParams, strSaveSuccessTo, strSaveErrorTo, !bHideFindings, "Could not write JavaScript results to file " + strSaveDetailsToFile, e);
                    }
                }

            }
            catch (Exception e)
            {
                // Any other failure is logged and reported through HandleError; the finding calls
                // above may already have run by then.
                Logger.Error("Error checking for JavaScript", e);
                Extension.HandleError(activity, iParams, strSaveSuccessTo, strSaveErrorTo, !bHideFindings, "Error checking for JavaScript");
            }
            finally
            {
                try
                {
                    if (localPdfExOpened) pex.Close(modParams);
                }
                catch { }
                // A full garbage collection runs at the end of every scan, whether or not the
                // document was opened here.
                GC.Collect();
            }
        }

        /// <summary>
        /// Checks if Document Level JavaScript is part of the document catalog
        /// </summary>
        /// <param name="pex"></param>
        /// <param name="script"></param>
        /// <returns></returns>
        private bool CheckForDocumentLevelJavaScript(PDFEx pex, out string script)
        {
            script = "";
            PdfTypeBase val;
            // The answer depends only on whether the catalog's /Names/JavaScript entry resolves to
            // a dictionary with at least one key; the resolved value is disposed before returning.
            if (pex.PdfiumDoc.Root.TryGetValueEx("Names/JavaScript", out val))
            {
                val = val.Resolve();
                if (val is PdfTypeDictionary)
                {
                    if ((val as PdfTypeDictionary).Keys.Count > 0)
                    {
                        val.Dispose();
                        return true;
                    }
                    val.Dispose();
                }
            }
            return false;
        }


        /// <summary>
        /// Checks for document action level javascript e.g. WillSave etc
        /// </summary>
        /// <param name="pex"></param>
        /// <returns></returns>
        private bool CheckForDocumentActionJavaScript(PDFEx pex,string action)
        {
            // Each call looks up all five catalog /AA entries (WC, WS, DS, WP, DP) and returns the
            // presence of the one named by action, compared case-insensitively. The five calls in
            // pdfium_FindDocumentLevelJavaScript therefore make 25 lookups. Only the presence of a
            // non-null entry is tested; the action's type and content are not read. An unknown
            // action name gives false.
            PdfTypeBase valWC;
            bool bHasWC = pex.PdfiumDoc.Root.TryGetValueEx("AA/WC", out valWC);

            PdfTypeBase valWS;
            bool bHasWS = pex.PdfiumDoc.Root.TryGetValueEx("AA/WS", out valWS);

            PdfTypeBase valDS;
            bool bHasDS = pex.PdfiumDoc.Root.TryGetValueEx("AA/DS", out valDS);

            PdfTypeBase valWP;
            bool bHasWP = pex.PdfiumDoc.Root.TryGetValueEx("AA/WP", out valWP);

            PdfTypeBase valDP;
            bool bHasDP = pex.PdfiumDoc.Root.TryGetValueEx("AA/DP", out valDP);

            if (action.Equals("WC", StringComparison.CurrentCultureIgnoreCase))
                return bHasWC && valWC != null;
            else if (action.Equals("WS", StringComparison.CurrentCultureIgnoreCase))
                return bHasWS && valWS != null;
            else if (action.Equals("DS", StringComparison.CurrentCultureIgnoreCase))
                return bHasDS && valDS != null;
            else if (action.Equals("WP", StringComparison.CurrentCultureIgnoreCase))
                return bHasWP && valWP != null;
            else if (action.Equals("DP", StringComparison.CurrentCultureIgnoreCase))
                return bHasDP && valDP != null;
            else return false;
        }


        #endregion

        #region WorkflowExtensionExport: PDFIUM check fonts (non-standard fonts)

        /// <summary>
        /// Find non standard fonts using PDFium
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="modParams"></param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{68A9D9E6-48C3-486F-8331-A3E28C96C08A}", Category = "PDFIUM", Subject = "Misc", Check = "Fonts, non standard", Parameters = "pdf,ignore_file_list,valid_fonts_list,check_type,show_ignored,pdf_a_compliance,hide_findings,save_result_to,report_text,save_success_to,save_error_to", LicKey = "PDF")]
        public void pdfium_FindNonStandardFonts(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Lists a document's fonts and, according to check_type, reports those outside
            // valid_fonts_list, or reports a document without fonts. Fonts are gathered once per
            // path into _listFontsPDFIUM, and all checks below read that cache, so a later call
            // for a cached path does no page scanning.
            int iParams = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> Params = activity.Implementations[iParams].ActionParameters;
            string strPath = Extension.GetParamResolved(P_PDF, Params, modParams, false);
            string strIgnorelist = Extension.GetParam(P_IGNORE_FILE_LIST, Params, modParams);
            // valid_fonts_list is searched as one string for each lowercased font name, so a list
            // "arial;courier" accepts a font named "Arial".
            string strValidFonts = Extension.GetParamResolved("valid_fonts_list", Params, modParams, false);
            bool bCheckPDFAcompliance = Misc.BoolFromString(Extension.GetParamResolved("pdf_a_compliance", Params, modParams, false, "false"));
            // check_type is compared exactly, case included, against "no_fonts", "list_all",
            // "embedded", "not_embedded" and "both". Any other value reaches the loop but reports
            // nothing.
            string strCheckType = Extension.GetParamResolved("check_type", Params, modParams, false);
            bool bShowIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", Params, modParams, "false"));
            bool bHideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", Params, modParams, false, "false"));
            string strSaveResultTo = Extension.GetParamResolved("save_result_to", Params, modParams, false, "").Trim();
            string strReportText = Extension.GetParamResolved("report_text", Params, modParams, false, "").Trim();
            string strSaveSuccessTo = Extension.GetParamResolved("save_success_to", Params, modParams, false, "");
            string strSaveErrorTo = Extension.GetParamResolved("save_error_to", Params, modParams, false, "");

            if (!string.IsNullOrEmpty(strSaveResultTo)) Extension.SetVariable<string>(strSaveResultTo, "");

            // Skipped documents return without writing the success variable.
            if (pdfium_IgnoreThisDocument(activity, iParams, skipWhenUserPasswordSet: true, strPath, strIgnorelist, showIgnored: bShowIgnored)
                || !strPath.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)
                )
            {
                return;
            }

            if (activity.IsTest) return;


            // Find fonts
            bool localPdfExOpened = false;
            PDFEx pex = null;
            if (modParams == null || modParams.ContainsKey(P_PDFEX) == false)
            {
                pex = pdfium_TryLoadPDF(strPath, modParams, true, false);
                localPdfExOpened = true;
            }
            else
            {
                pex = (PDFEx)modParams[P_PDFEX].Value;
            }

            // open document failed?
            if (pex.PdfiumDoc == null)
            {
                Extension.HandleError(activity, iParams, strSaveSuccessTo, strSaveErrorTo, !bHideFindings, "Document could not be opened: " + strPath);
                if (!string.IsNullOrEmpty(strSaveErrorTo)) Extension.SetVariable<string>(strSaveErrorTo, "Could not open document");
                return;
            }


            // load fonts to cache
            if (_listFontsPDFIUM == null)
                _listFontsPDFIUM = new Dictionary<string, List<FontInfo>>();
            // When the cache already holds this path, a document opened just for this call is
            // closed at once, since the fonts come from the cache.
            if (_listFontsPDFIUM.ContainsKey(strPath) && localPdfExOpened)
            {
                try { pex.Close(modParams); } catch { }
            }
            // The cache entry is built from the fonts GetFonts yields. An error ends the scan
            // without a report, and the finally block closes a locally opened document.
            if (!_listFontsPDFIUM.ContainsKey(strPath))
            {
                try
                {
                    foreach (FontInfo fi in GetFonts(activity,pex))
                    {
                        pdfium_UpdateCachedFontsList(strPath, fi);
                    }
                }
                catch { }
                finally
                {
                    try
                    {
                        if (localPdfExOpened)
                            pex.Close(modParams);
                    }
                    catch { }
                }
            } 


            // full fonts list
            if (strCheckType.Equals("no_fonts") && !pex.IsUserPasswordSet)
            {
                // no_fonts reports a document whose cache entry is missing or empty and writes
                // "[no fonts]" to the result. A document with a user password is not reported, and
                // this mode never goes on to the font checks.
                if (!_listFontsPDFIUM.ContainsKey(strPath) || _listFontsPDFIUM[strPath].Count == 0)
                {
                    if (!bHideFindings && string.IsNullOrEmpty(strReportText)) Extension.FindingPDF(activity, iParams, strPath, I18N.AddWrapper("i18n_txt_rpt_pdf_without_text"), false, strPath);
                    if (!bHideFindings && !string.IsNullOrEmpty(strReportText)) Extension.FindingPDF(activity, iParams, strPath, null, false, strReportText);
                    if (!string.IsNullOrEmpty(strSaveResultTo)) Extension.SetVariable<string>(strSaveResultTo, "[no fonts]");
                }
                return;
            }


            // For every other mode, a document without cached fonts ends here with no report and
            // an empty result.
            if (!_listFontsPDFIUM.ContainsKey(strPath) || _listFontsPDFIUM[strPath].Count == 0) return;


            // strReport gathers embedded fonts not on the valid list, strReportEmbedded gathers
            // fonts that are not embedded, and strReportAll holds the full list for list_all.
            string strReport = "";
            string strReportEmbedded = "";
            string strReportAll = "";

            foreach (FontInfo _fi in _listFontsPDFIUM[strPath])
            {
                // full font list?
                if (strCheckType.Equals("list_all"))
                {
                    // Each font becomes "[Name,Subset,Embedded,page] " with Page plus one; for
                    // example, an embedded subset font with Page 0 reads "[Font,Subset,Embedded,1]
                    // ".
                    strReportAll = strReportAll + "[" + _fi.Name + (_fi.IsSubset ? ",Subset" : "") + (_fi.IsEmbedded ? ",Embedded" : "") + "," + (_fi.Page + 1).ToString() + "] ";
                    continue;
                }

                // default
                if (_fi.IsStandard && !bCheckPDFAcompliance)
                    continue;


                // check non-embedded and embedded
                if (_fi.IsEmbedded)
                {
                    // Standard fonts are passed over unless pdf_a_compliance is set. The rest are
                    // reported only when their lowercased name is not found inside the valid list
                    // string and check_type asks for their embedding state.
                    if (!strValidFonts.Contains(_fi.Name.ToLower()) && (strCheckType.Equals("embedded") || strCheckType.Equals("both")))
                    {
                        strReport = strReport + "[" + _fi.Name + (_fi.IsSubset ? ",Subset" : "") + "] ";
                    }
                }
                else
                {
                    if (!strValidFonts.Contains(_fi.Name.ToLower()) && (strCheckType.Equals("not_embedded") || strCheckType.Equals("both")))
                    {
                        strReportEmbedded = strReportEmbedded + "[" + _fi.Name + (_fi.IsSubset ? ",Subset" : "") + "] ";
                    }
                }

            }

            // list_all writes the whole list to the result, makes one finding, and skips the
            // embedded and not-embedded reports.
            if (strCheckType.Equals("list_all"))
            {
                if (!string.IsNullOrEmpty(strSaveResultTo)) Extension.SetVariable<string>(strSaveResultTo, strReportAll);
                if (!bHideFindings) Extension.FindingPDF(activity, iParams, strPath, null, false, strPath, strReportAll);
                return;
            }

            // When both lists are non-empty, each gives its own finding, and the result variable
            // ends up holding the not-embedded list, which is written second.
            if (!string.IsNullOrEmpty(strReport))
            {
                if (!string.IsNullOrEmpty(strSaveResultTo))
                {
                    Extension.SetVariable<string>(strSaveResultTo, strReport);
                    // report_text is resolved again after the result variable is written, so the
                    // value used for the finding can differ from the one read at the start.
                    strReportText = Extension.GetParamResolved("report_text", Params, modParams, false, "").Trim();
                }
                if (!bHideFindings && string.IsNullOrEmpty(strReportText)) Extension.FindingPDF(activity, iParams, strPath, null, false, strPath, strReport);
                if (!bHideFindings && !string.IsNullOrEmpty(strReportText)) Extension.FindingPDF(activity, iParams, strPath, null, false, strReportText);
            }

            if (!string.IsNullOrEmpty(strReportEmbedded))
            {
                if (!string.IsNullOrEmpty(strSaveResultTo))
                {
                    Extension.SetVariable<string>(strSaveResultTo, strReportEmbedded);
                    strReportText = Extension.GetParamResolved("report_text", Params, modParams, false, "").Trim();
                }
                if (!bHideFindings && string.IsNullOrEmpty(strReportText)) Extension.FindingPDF(activity, iParams, strPath, null, false, strPath, strReportEmbedded);
                if (!bHideFindings && !string.IsNullOrEmpty(strReportText)) Extension.FindingPDF(activity, iParams, strPath, null, false, strReportText);
            }
        }

        /// <summary>
        /// Yields each distinct font, keyed by FontInfo.ToString(), lazily and in page order. Pages
        /// are read only as the caller iterates, so the caller's try block covers the whole scan.
        /// </summary>
        private IEnumerable<FontInfo> GetFonts(IWorkflowActivity activity, PDFEx pex)
        {
            // use Dictionary to avoid duplicates
            var fonts = new Dictionary<string, FontInfo>();
            int iCount = 0;
            int iCountTotal = 0;

            foreach (PdfPage p in pex.PdfiumDoc.Pages)
            {
                iCount++; iCountTotal++;
                // Progress is reported every 100 pages: a 250-page file reports "(100/250)" and
                // "(200/250)" after its file name, and nothing for the last 50 pages.
                if (iCount == 100 && activity != null)
                {
                    iCount = 0;
                    activity.ReportProgress(Path.GetFileName(pex.File) + " (" + iCountTotal.ToString() + "/" + pex.PdfiumDoc.Pages.Count.ToString() + ")");
                }
                foreach (var fi in GetFontsFromPage(p))
                {
                    // use Dictionary to avoid duplicates
                    string key = fi.ToString();
                    // A key already yielded from an earlier page is skipped, so the first
                    // occurrence in page order is the one kept.
                    if (!fonts.ContainsKey(key))
                    {
                        fonts.Add(key,fi);
                        yield return fi;
                    }
                }

                // The page is disposed only after all its fonts have been handed to the caller,
                // because yield suspends the method between fonts.
                p.Dispose();
            }
        }

        /// <summary>
        /// Collects the fonts named in a page's /Resources dictionary through ProcessResources.
        /// After an error it returns whatever the list holds, and the error is logged with the
        /// one-based page number.
        /// </summary>
        private IEnumerable<FontInfo> GetFontsFromPage(PdfPage p)
        {
            List<FontInfo> fonts = new List<FontInfo>();

            try
            {
                // find resources first
                PdfTypeBase res;
                // A page without /Resources yields an empty list. So does a /Resources value that
                // does not resolve to a dictionary, after the value and the page dictionary are
                // released.
                if (p.Dictionary.TryGetValue("Resources", out res))
                {
                    // resolve reference 
                    res = res.Resolve();

                    // check if dictionary
                    if (!res.Is<PdfTypeDictionary>())
                    {
                        res.Dispose();
                        p.Dictionary.Dispose();
                        return fonts;
                    }
                    int typeIndex = 0;
                    // typeIndex starts at 0 for each page and is passed to ProcessResources by
                    // reference.
                    ProcessResources(fonts, p.PageIndex, res.As<PdfTypeDictionary>(), ref typeIndex);
                }

                // cleanup
                p.Dictionary.Dispose();
                res?.Dispose();

            }
            catch (Exception e)
            {
                Logger.Error("Error checking fonts on page " + (p.PageIndex + 1).ToString(), e);
            }

            return fonts;
        }
        #endregion
    }       // class WorkflowExtension
}
