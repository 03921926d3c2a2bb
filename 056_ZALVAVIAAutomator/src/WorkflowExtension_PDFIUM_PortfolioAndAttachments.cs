/*
 * Implements five exported PDF workflow actions: a corruption check, portfolio and attachment
 * detection, a subtype check against the XMP metadata, a per-page check for reference XObjects,
 * and removal of all attachments. Every action resolves its parameters from the activity
 * implementation and modParams, returns early for ignored or non-.pdf files and in test mode, then
 * either reuses the PDFEx the caller placed in modParams under P_PDFEX or loads one itself. Only a
 * document loaded by the action itself is closed at the end, tracked by shouldClose. Results go
 * out as findings and as workflow variables named by the save_* parameters.
 */
using Common.Logging;
using ZALVAVIA.Automator.Globals;
using Patagames.Pdf;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDFIUM
    {
        #region Corruption Detection
        /// <summary>
        /// Flags a PDF as corrupted when the file-level check, the per-page content check or the
        /// XFA check reports a problem. A clean document instead adds its page count to the shared
        /// r_pdf_total_pages total. Any exception during loading or checking is treated as
        /// corruption: the file goes into the corrupted list, a finding is reported, and the result
        /// becomes "corrupt".
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id =	"{13322026-B06D-49B8-BD7A-3029C7098A86}",
                                Category =	"PDFIUM",
                                Subject =	"Misc",
                                Check = 	"Corrupted",
                                Parameters =	"pdf,"+P_IGNORE_FILE_LIST + "," +
                                                "show_ignored," +
                                                "hide_findings,"+
                                                "save_result_to,"+
                                                "report_text,"+
                                                "save_success_to,"+
                                                "save_error_to", 
                                LicKey = "PDF")]
        public void pdfium_FindCorrupted(IWorkflowActivity activity, Dictionary<string,ActionParam> modParams)
        {

            ////// Helper function variables//////
            int actionIndex = Extension.GetActionParamsIndex(activity,modParams);
            ///========================///

            var actionParams = activity.Implementations[actionIndex].ActionParameters;
            // Resolved path of the document to check; the later extension test runs on this
            // string.
            string file = Extension.GetParamResolved(P_PDF, actionParams,modParams);

            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams,modParams);

            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            // When true, pdfium_CheckInvalidPageContent is not called, so no page number can
            // appear in the result.
            bool skipPageCheck = Misc.BoolFromString(Extension.GetParam("skip_page_check", actionParams, modParams, "false"));
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", actionParams,modParams,false,"false"));

            string saveResultTo = Extension.GetParamResolved("save_result_to", actionParams,modParams,false,"").Trim();
            string reportText = Extension.GetParamResolved("report_text", actionParams, modParams,false,"").Trim();
            string resultsOK = Extension.GetParamResolved("save_success_to", actionParams, modParams,false,"").Trim();
            string resultsError = Extension.GetParamResolved("save_error_to", actionParams, modParams,false,"").Trim();
            // Pipe-separated marker texts; the whole string goes to the file-level check, and the
            // XFA check gets it split on '|'.
            string corrData = Extension.GetParamResolved("xfa_corruption", actionParams, modParams,false,"Please wait...|viewer may not be able to display this type of document");
            // GetParamResolved can still return an empty string when the parameter is set but
            // blank, so the same default is applied again here.
            if (string.IsNullOrEmpty(corrData)) corrData = "Please wait...|viewer may not be able to display this type of document";

            // The result variable is cleared before any early return, so a value left over from a
            // previous document never survives a skipped or test run.
            if (!String.IsNullOrEmpty(saveResultTo))
                Extension.SetVariable<string>(saveResultTo, "");

            // The extension test is case-insensitive, so "Scan.PDF" passes, while "scan.pdf.bak"
            // returns here without any finding.
            if (pdfium_IgnoreThisDocumentEx(activity, actionIndex, false, file, ignoreFileList, false,showIgnored) || !file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            //====================================================================================================//

            if (activity.IsTest)
            {
                // Test runs stop before the file is opened, so no finding and no page total is
                // produced.
                return;
            }
            // pex stays null if loading throws, and the catch below then tries to close it inside
            // its own swallowed try.
            PDFEx pex = null;
            // True only when this method loaded the document; a PDFEx taken from modParams is left
            // open for the caller.
            bool shouldClose = false;
            try
            {
                //try to open the PDF file and check if it is corrupted or an attempts has been made to corrupt the PDF
                if (modParams == null || !modParams.ContainsKey(P_PDFEX))
                {
                    // get the reference to PdfDocument
                    pex = pdfium_TryLoadPDF( file, modParams, false, false, null);
                    // Ownership flag set right after a successful load, so the close at the end
                    // applies only to this instance.
                    shouldClose = true;
                } else {
                    // Reuse of a document already opened by the caller; this method must not close
                    // it.
                    pex = (PDFEx)modParams[P_PDFEX].Value;
                }

                // The file-level check gets the path and the raw marker string, not the loaded
                // PDFEx; its result is the starting value of found.
                var found = pdfium_IsCorruptedPDF(activity, file, corrData, false);

                int pageWithXFATroubles = 0;
                // Page and XFA checks run only when the document is neither user-password
                // protected nor blocked by a security exception; otherwise only the file-level
                // result decides.
                if (!pex.IsUserPasswordSet && !pex.IsSecurityException)
                {
                    if(!skipPageCheck)
                    {
                        // A nonzero return marks the document as corrupted; only a positive value
                        // is later shown as a page number.
                        pageWithXFATroubles = pdfium_CheckInvalidPageContent(activity, pex);
                        found = found || pageWithXFATroubles != 0;
                    }

                    // Because of the short-circuit, the XFA check runs only when nothing was found
                    // so far, with corrData split into a list such as ["Please wait...", "viewer
                    // may not be able to display this type of document"].
                    found = found || pdfium_IsCorrruptedXFA(pex, string.IsNullOrEmpty(corrData) ? null : corrData.Split('|').ToList());
                }

                if (found)
                {
                    // The default detail text names the file, plus the page when one is known; a
                    // non-empty report_text replaces it in the next branch. hide_findings
                    // suppresses both.
                    if (!hideFindings && String.IsNullOrEmpty(reportText))
                    {
                        if (pageWithXFATroubles > 0)
                        {
                            Extension.FindingPDF(activity, actionIndex, file, I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"), false,
                                file + I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid_page",
                                        pageWithXFATroubles.ToString()));
                        } else
                        {
                            Extension.FindingPDF(activity, actionIndex, file, I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"), false,
                                file);
                        }
                    }

                    // Custom report_text replaces the default detail text entirely, so no page
                    // number is shown in this case.
                    if (!hideFindings && !String.IsNullOrEmpty(reportText))
                        Extension.FindingPDF(activity, actionIndex, file, I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"), false,
                            reportText);

                    if (!String.IsNullOrEmpty(saveResultTo))
                    {
                        // Example: page 3 flagged gives "corrupted:3"; a problem found only by the
                        // file-level or XFA check gives "corrupted".
                        Extension.SetVariable<string>(saveResultTo, "corrupted" + (pageWithXFATroubles > 0 ? ":" + pageWithXFATroubles : ""));
                    }
                }
                else
                {
                    // Read, add and write on the shared total must not interleave with another
                    // action doing the same, or one page count would be lost; the lock keeps the
                    // three steps together.
                    lock (ThisLock)
                    {
                        double pwc = Extension.GetVariable<double>("r_pdf_total_pages", 0);
                        // Example: a stored total of 10 and a 4-page document leave 14. Only
                        // documents judged clean are counted.
                        pwc += pex.GetPageCount();
                        Extension.SetVariable<double>("r_pdf_total_pages", pwc);
                    }
                }

                // Close errors are swallowed here so they cannot reach the outer catch and get the
                // document reported as corrupted.
                try
                {
                    if(shouldClose)
                        pex.Close(modParams);
                } catch
                {

                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failed load, adds the file to the corrupted-PDF list.
                AddToListOfCorruptedPDFs(file);

                // Same two reporting branches as the normal path, but without a page number.
                if (!hideFindings && String.IsNullOrEmpty(reportText))
                    Extension.FindingPDF(activity, actionIndex, file, I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"), false,
                        file);

                if (!hideFindings && !String.IsNullOrEmpty(reportText))
                    Extension.FindingPDF(activity, actionIndex, file, I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"), false,
                        reportText);
                // The full exception goes to the log; the report shows only the file name or the
                // custom text.
                Logger.Error(m => m("Error in PDF analysis: {0}", file), ex);

                // The "!" prefix marks the stored text as an error message.
                if (!String.IsNullOrEmpty(resultsError))
                    Extension.SetVariable<string>(resultsError, "!" + ex.Message);

                // "corrupt" in this path, as opposed to "corrupted" when the checks themselves
                // find a problem.
                if (!String.IsNullOrEmpty(saveResultTo))
                    Extension.SetVariable<string>(saveResultTo, "corrupt");

                // Closing a document loaded here is still tried; any failure, including when
                // loading never produced a document, is swallowed.
                try
                {
                    if (shouldClose)
                        pex.Close(modParams);
                }
                catch
                {

                }
            }
        }



        #endregion

        #region Portfolio detection
        /// <summary>
        /// Detects PDF portfolios and attached files. A document whose catalog has a developer
        /// extension with BaseVersion 1.7 and an ExtensionLevel, plus a Collection entry, is
        /// reported as a portfolio, and the method stops there. Otherwise, unless only portfolios
        /// are wanted, file names in the EmbeddedFiles name tree that match a regex are collected
        /// and reported.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id =	"{739C6325-B57F-402A-A641-67AF15E4F430}",
                                Category =	"PDFIUM",
                                Subject =	"Misc",
                                Check = 	"Portfolio and attachment detection",
                                Parameters =	"pdf,"+P_IGNORE_FILE_LIST + "," +
                                                "show_ignored," +
                                                "find_portfolios_only,"+
                                                "invalid_embedded_file_types,"+
                                                "hide_findings,"+
                                                "save_result_to,"+
                                                "report_text,"+
                                                "save_success_to,"+
                                                "save_error_to", 
                                LicKey = "PDF")]
        public void pdfium_FindPortfolioPDF(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            ////// Helper function variables//////
            int actionIndex = Extension.GetActionParamsIndex(activity, modParams);
            ///========================///

            PDFEx pex;
            // Parameters of the implementation selected for this call; every later lookup reads
            // from them.
            var actionParams = activity.Implementations[actionIndex].ActionParameters;
            // Resolved path of the document to inspect; the extension test below runs on this
            // string.
            string file = Extension.GetParamResolved(P_PDF, actionParams, modParams);

            // Raw list of files to skip, passed unresolved to the ignore check.
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            // Passed to the ignore check only; it has no effect once the document is processed.
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            // When true, the embedded-file scan is skipped and only the portfolio marker is
            // checked.
            bool showPortFolioOnly= Misc.BoolFromString(Extension.GetParam("find_portfolios_only", actionParams, modParams, "false"));
            // The default ".+" matches any non-empty name, so by default every named attachment
            // counts as invalid.
            string invalidFileExtensions = Extension.GetParam("invalid_embedded_file_types", actionParams, modParams, ".+");
            // A blank parameter would make an empty pattern that matches every name, including
            // empty ones; the default is restored instead.
            if(String.IsNullOrEmpty(invalidFileExtensions)) invalidFileExtensions = ".+";
            // When true, no findings are written; the result variables are still set.
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", actionParams, modParams,false,"false"));
            // Cleared below, before any early return.
            string saveResultTo = Extension.GetParamResolved("save_result_to", actionParams, modParams,false,"").Trim();
            string reportText = Extension.GetParamResolved("report_text", actionParams, modParams, false, "").Trim();
            string resultsOK = Extension.GetParamResolved("save_success_to", actionParams, modParams,false,"").Trim();
            // Written only when the document cannot be opened.
            string resultsError = Extension.GetParamResolved("save_error_to", actionParams, modParams,false,"").Trim();

            // Cleared first so an early return or a clean document leaves an empty result instead
            // of a value from a previous document.
            if (!String.IsNullOrEmpty(saveResultTo))
                Extension.SetVariable<string>(saveResultTo, "");

            // The extension test is case-insensitive; ignored or non-PDF files return here with
            // the result still empty.
            if (pdfium_IgnoreThisDocument(activity, actionIndex, true, file, ignoreFileList, showIgnored) || !file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                // Nothing has been opened at this point, so there is nothing to close.
                return;
            }
            //====================================================================================================//

            if (activity.IsTest)
            {
                // Test runs stop before the document is loaded.
                return;
            }

            // get the reference to PdfDocument

            bool shouldClose= false;
            // Same ownership rule as in the other actions: only a document loaded here is closed
            // by this method.
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                // get the reference to PdfDocument
                pex = pdfium_TryLoadPDF(file, modParams, true, false, null);
                // Set only on this branch, so the closes below never touch a document from
                // modParams.
                shouldClose = true;
            }
            else
            {
                // A PDFEx supplied by the caller stays owned by the caller.
                pex = (PDFEx)modParams[P_PDFEX].Value;
            }

            // A failed load shows up as a null PdfiumDoc rather than as an exception, so it is
            // handled before the catalog is read.
            if (pex.PdfiumDoc == null)
            {
                // Whether HandleError reports a finding follows hide_findings here.
                Extension.HandleError(activity, actionIndex, resultsOK, resultsError, !hideFindings,
                       "Document could not be opened: " + file);
                // resultsError ends up holding the fixed text "Could not open document".
                if (!String.IsNullOrEmpty(resultsError)) Extension.SetVariable<string>(resultsError, "Could not open document");
                // Returns without closing, even when the document was loaded here.
                return;
            }
            // The outer catch logs the error and writes "!" plus the file and message into
            // save_result_to.
            try
            {
                // Check if this document has portfolio flag set
                if (pex.PdfiumDoc.Root.TryGetValue("Extensions", out PdfTypeBase extensions))
                {
                    // Entries can be indirect references, so each value is resolved before its
                    // type is tested or it is cast.
                    extensions = extensions.Resolve();
                    // An Extensions entry that is not a dictionary is skipped without error.
                    if (extensions.Is<PdfTypeDictionary>() )
                    {
                        // Each key names one developer extension; all of them are searched for a
                        // matching one.
                        var keys = ((PdfTypeDictionary)extensions).Keys;
                        foreach (var key in keys)
                        {
                            // The entry is cast to a dictionary without a check; a non-dictionary
                            // entry throws and ends in the outer catch.
                            var typebase = ((PdfTypeDictionary)extensions)[key].Resolve();
                            // BaseVersion is cast to a name directly; a different type throws and
                            // ends in the outer catch.
                            if (((PdfTypeDictionary)typebase).TryGetValue("BaseVersion", out PdfTypeBase baseVersion))
                            {
                                // Only an exact "1.7" qualifies, for example "1.7" but not "1.70"
                                // or "2.0".
                                if (((PdfTypeName)baseVersion).Value.Equals("1.7"))
                                {
                                    // The ExtensionLevel value is resolved but never compared; its
                                    // presence alone is enough.
                                    if (((PdfTypeDictionary)typebase).TryGetValue("ExtensionLevel", out PdfTypeBase extensionLevel))
                                    {
                                        extensionLevel = extensionLevel.Resolve();

                                        // The Collection entry is looked up on the document
                                        // catalog, not on the extension dictionary.
                                        if (pex.PdfiumDoc.Root.TryGetValue("Collection", out PdfTypeBase PortfolioDoc))
                                        {
                                            // Collection is resolved, but none of its contents are
                                            // read.
                                            PortfolioDoc = PortfolioDoc.Resolve();

                                            // Stores "portfolio" as the result; the attachment
                                            // scan below does not run for this document.
                                            if (!String.IsNullOrEmpty(saveResultTo)) {
                                                Extension.SetVariable<string>(saveResultTo, "portfolio");
                                            }

                                            // The default finding names the file; a non-empty
                                            // report_text replaces it in the next branch.
                                            if (!hideFindings && String.IsNullOrEmpty(reportText))
                                                Extension.FindingPDF(activity, actionIndex, file, I18N.AddWrapper("i18n_txt_rpt_pdf_portfolio_found"), false,
                                                    pex.File);

                                            // Custom report_text replaces the default file name in
                                            // the finding.
                                            if (!hideFindings && !String.IsNullOrEmpty(reportText))
                                                Extension.FindingPDF(activity, actionIndex, file, I18N.AddWrapper("i18n_txt_rpt_pdf_portfolio_found"), false,
                                                    reportText);

                                            // This early exit must close the document itself,
                                            // because the close at the end of the method is never
                                            // reached from here.
                                            try
                                            {
                                                if(shouldClose)
                                                    pex.Close(modParams);
                                            }
                                            catch
                                            {

                                            }
                                            // A portfolio ends the method; later extension keys
                                            // and the attachment scan are skipped.
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                        // Reached only when no extension entry marked a portfolio.
                        extensions.Dispose();
                    }
                }


                // Check if this document contains portfolio embedded/attached files

                if (!showPortFolioOnly)
                {
                    // Errors in the attachment scan are logged under their own message and do not
                    // reach the outer catch.
                    try
                    {
                        // The EmbeddedFiles name tree is reached through the catalog's Names
                        // dictionary.
                        if (pex.PdfiumDoc.Root.TryGetValue("Names", out PdfTypeBase names))
                        {
                            // Resolved before the cast to a dictionary; a different type throws
                            // into this inner catch.
                            names = names.Resolve();
                            // Without an EmbeddedFiles entry, no result is written and the scan
                            // ends.
                            if (((PdfTypeDictionary)names).TryGetValue("EmbeddedFiles", out PdfTypeBase embfilesRoot))
                            {
                                // The name tree root may be an indirect reference and is resolved
                                // first.
                                embfilesRoot = embfilesRoot.Resolve();
                                // A name tree node holds its entries either directly in Names or
                                // spread over child nodes in Kids.
                                bool foundContent = ((PdfTypeDictionary)embfilesRoot).TryGetValue("Names", out PdfTypeBase embfiles);
                                // Only when the root has no Names array of its own is a child node
                                // tried.
                                if (!foundContent)
                                {
                                    // Only the first kid is read, and only when it has Names
                                    // directly; entries in other kids or deeper levels are not
                                    // seen.
                                    if (((PdfTypeDictionary)embfilesRoot).TryGetValue("Kids", out PdfTypeBase embfilesKids))
                                    {
                                        // Kids is resolved and cast to an array; a different type
                                        // throws into this inner catch.
                                        embfilesKids = embfilesKids.Resolve();
                                        // Index 0 without a length check: an empty Kids array
                                        // throws into this inner catch.
                                        embfilesKids = ((PdfTypeArray)embfilesKids)[0];
                                        // The first kid may itself be a reference and is resolved
                                        // before its Names array is read.
                                        embfilesKids = embfilesKids.Resolve();
                                        // foundContent is true only if that first kid has its own
                                        // Names array.
                                        foundContent = ((PdfTypeDictionary)embfilesKids).TryGetValue("Names", out embfiles);
                                    }
                                }
                                // The Names dictionary is disposed once the embedded-file array
                                // has been located.
                                names.Dispose();
                                // No Names array at either level means no attachments are reported
                                // and the result stays empty.
                                if (foundContent)
                                {
                                    // The Names array may be an indirect reference and is resolved
                                    // before the type test.
                                    embfiles = embfiles.Resolve();
                                    // Holds the name tree's Names array; the name PortfolioDoc is
                                    // unrelated to the portfolio check above.
                                    PdfTypeArray PortfolioDoc = null;

                                    // A Names value that is not an array is skipped without any
                                    // result.
                                    if (embfiles is PdfTypeArray)
                                    {
                                        // The array cast cannot fail here because of the type test
                                        // just above.
                                        PortfolioDoc = embfiles as PdfTypeArray;

                                        // Names are collected first so a single finding and result
                                        // can list them all.
                                        List<string> invalidFiles = new List<string>();
                                        // A name tree's Names array alternates key strings and
                                        // file specification values, so the loop visits both
                                        // kinds.
                                        for (int i = 0; i < PortfolioDoc.Count; i++)
                                        {

                                            // Each entry is resolved before its type is tested.
                                            PdfTypeBase file_dict = PortfolioDoc[i].Resolve();
                                            // The key strings, and any other non-dictionary
                                            // entries, are skipped here, so only file
                                            // specifications are examined.
                                            if (!file_dict.Is<PdfTypeDictionary>()) continue;

                                            // The cast cannot fail because of the dictionary test
                                            // above.
                                            PdfTypeDictionary fdict = file_dict as PdfTypeDictionary;

                                            // Empty until a name string is found for one of the EF
                                            // keys.
                                            string file_name = "";

                                            // Only file specifications with an EF dictionary of
                                            // embedded streams are checked; others are ignored.
                                            if (fdict.TryGetValue("EF", out PdfTypeBase EF_))
                                            {
                                                // EF may be an indirect reference and is resolved
                                                // before its keys are read.
                                                EF_ = EF_.Resolve();


                                                // A non-dictionary EF would make this null and the
                                                // next line throw into this inner catch.
                                                PdfTypeDictionary sd = EF_ as PdfTypeDictionary;
                                                // Each key present in EF, for example F or UF, is
                                                // looked up in the file specification to get the
                                                // matching file name, so a specification with both
                                                // keys can add its name twice.
                                                foreach (var key in sd.Keys)
                                                {
                                                    if (fdict.TryGetValue(key, out PdfTypeBase att_))
                                                    {
                                                        // The name value is cast to a string without a
                                                        // check; another type throws into this inner catch.
                                                        file_name = ((PdfTypeString)att_).UnicodeString;
                                                        // The match is not anchored, so "\.exe" matches both
                                                        // "tool.exe" and "tool.exe.txt".
                                                        if (Regex.IsMatch(file_name, invalidFileExtensions))
                                                        {
                                                            try
                                                            {
                                                                invalidFiles.Add(file_name);
                                                            }
                                                            catch
                                                            {

                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                        // An empty list leaves the result variable empty and
                                        // reports nothing.
                                        if (invalidFiles.Count > 0)
                                        {
                                            if (!String.IsNullOrEmpty(saveResultTo))
                                            {
                                                // Example: two matches give "setup.exe,run.js".
                                                Extension.SetVariable<string>(saveResultTo, String.Join(",", invalidFiles.ToArray()));
                                            }

                                            // The default finding lists the file and the matching
                                            // names; this call passes true where the portfolio
                                            // finding passes false.
                                            if (!hideFindings && String.IsNullOrEmpty(reportText))
                                                Extension.FindingPDF(activity, actionIndex, file, I18N.AddWrapper("i18n_txt_rpt_pdf_invalid_attachments_found"), true,
                                                    pex.File, String.Join(",", invalidFiles.ToArray()));

                                            // Custom report_text replaces the default text and the
                                            // name list.
                                            if (!hideFindings && !String.IsNullOrEmpty(reportText))
                                                Extension.FindingPDF(activity, actionIndex, file, I18N.AddWrapper("i18n_txt_rpt_pdf_invalid_attachments_found"), true,
                                                    reportText);
                                        }
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception exe)
                    {
                        // The attachment error goes to the log, and "!" plus the file and message
                        // goes into save_result_to.
                        Logger.Error(m => m("Error checking for attachments (legacy): {0}", pex.File), exe);
                        // Written even when save_result_to is empty.
                        Extension.SetVariable<string>(saveResultTo, "!" + pex.File + " - " + exe.Message);
                    }
                }
                
            }
            catch (Exception ex)
            {
                // Errors from the portfolio part end here and are logged under the portfolio
                // message.
                Logger.Error(m => m("Error in PDF portfolio detection: {0}", pex.File), ex);
                // Stored as "!" plus the file and message, written even when save_result_to is
                // empty.
                Extension.SetVariable<string>(saveResultTo, "!" + pex.File + " - " + ex.Message);
            }


            // Reached on every path except the portfolio exit, which closes on its own.
            try
            {
                if(shouldClose)
                    pex.Close(modParams);
            }
            catch
            {

            }
        }

        #endregion

        #region PDF/A detection (and other subtypes)
        /// <summary>
        /// Matches a regex, by default "pdfaid", against the decoded text of the catalog's Metadata
        /// stream. Stores "true" on a match, and "false" otherwise because the result is set to
        /// "false" before any check.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id =	"{DF2DF5ED-F40C-472B-A943-B8237B9723A1}",
                                Category =	"PDFIUM",
                                Subject =	"Misc",
                                Check = 	"PDF/A detection (and other subtypes)",
                                Parameters =	"pdf,"+P_IGNORE_FILE_LIST + "," +
                                                "show_ignored," +
                                                "regex_pdf_subtype,"+
                                                "hide_findings,"+
                                                "save_result_to,"+
                                                "report_text,"+
                                                "save_success_to,"+
                                                "save_error_to", 
                                LicKey = "PDF")]
        public void pdfium_FindPDFSubType(IWorkflowActivity activity, Dictionary<string,ActionParam> modParams)
        {
            ////// Helper function variables//////
            int actionIndex = Extension.GetActionParamsIndex(activity,modParams);
            ///========================///
            PDFEx pex;

            // Parameters of the implementation selected for this call.
            var actionParams = activity.Implementations[actionIndex].ActionParameters;
            // Resolved path of the document to inspect; the extension test below runs on this
            // string.
            string file = Extension.GetParamResolved(P_PDF, actionParams,modParams);

            // Raw list of files to skip, passed unresolved to the ignore check.
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams,modParams);

            // Passed to the ignore check only.
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            // Resolved pattern; a blank value is replaced by the default "pdfaid" below.
            string regexPDFSubType = Extension.GetParamResolved("regex_pdf_subtype",actionParams, modParams,false,"");
            // When true, no findings are written; the result variable is still set.
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", actionParams,modParams,false,"false"));
            // Set to "false" below before any early return.
            string saveResultTo = Extension.GetParamResolved("save_result_to",actionParams, modParams,false,"").Trim();
            string reportText = Extension.GetParamResolved("report_text", actionParams, modParams,false,"").Trim();
            // Passed to HandleError only.
            string resultsOK = Extension.GetParamResolved("save_success_to", actionParams, modParams,false,"").Trim();
            // Written only when the document cannot be opened.
            string resultsError = Extension.GetParamResolved("save_error_to", actionParams, modParams,false,"").Trim();

            // Preset to "false", so ignored files, test runs, documents without metadata and
            // non-matching ones all leave "false".
            if(!String.IsNullOrEmpty(saveResultTo))
                Extension.SetVariable<string>(saveResultTo,"false");

            // The default finds the text "pdfaid" anywhere in the metadata.
            if(String.IsNullOrEmpty(regexPDFSubType))
                regexPDFSubType = "pdfaid";

            // Same skip rule as the other actions; the result stays "false".
            if ( pdfium_IgnoreThisDocument(activity,actionIndex,true, file, ignoreFileList,showIgnored) || !file.EndsWith(".pdf",StringComparison.CurrentCultureIgnoreCase))
            {
                // Nothing has been opened at this point, so there is nothing to close.
                return;
            }
            //====================================================================================================//

            if (activity.IsTest)
            {
                // Test runs stop before the document is loaded.
                return;
            }

            // Same ownership rule as the other actions: only a document loaded here is closed
            // here.
            bool shouldClose= false;
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                // get the reference to PdfDocument
                pex = pdfium_TryLoadPDF(file, modParams, true, false, null);
                // Set only on this branch, so the close at the end never touches a document from
                // modParams.
                shouldClose = true;
            }
            else
            {
                // A PDFEx supplied by the caller stays owned by the caller.
                pex = (PDFEx)modParams[P_PDFEX].Value;
            }

            // A failed load shows up as a null PdfiumDoc and is reported before any metadata is
            // read.
            if (pex.PdfiumDoc == null)
            {
                // Whether HandleError reports a finding follows hide_findings here.
                Extension.HandleError(activity, actionIndex, resultsOK, resultsError, !hideFindings,
                        "Document could not be opened: " + file);
                // resultsError ends up holding the fixed text "Could not open document".
                if (!String.IsNullOrEmpty(resultsError)) Extension.SetVariable<string>(resultsError, "Could not open document");
                // Returns without closing, even when the document was loaded here.
                return;
            }

            // Any exception is logged and written into save_result_to as "!" plus the message.
            try
            {


                // Only the document-level Metadata entry in the catalog is searched, not metadata
                // attached to pages or objects.
                if (pex.PdfiumDoc.Root.TryGetValue("Metadata", out PdfTypeBase meta))
                {
                    // The Metadata entry may be an indirect reference and is resolved before the
                    // type test.
                    meta = meta.Resolve();


                    // Metadata that is not a stream is ignored, and the result stays "false".
                    if (meta is PdfTypeStream)
                    {
                        // The cast cannot fail because of the type test just above.
                        var stream = (PdfTypeStream) meta;
                        
                        // The stream is decoded first, so a compressed metadata stream is matched
                        // on its plain text.
                        string doc_id_string = stream.DecodedText;

                        // The match is case-sensitive and not anchored, so "pdfaid" also matches
                        // "pdfaid:part" in the XMP.
                        if (System.Text.RegularExpressions.Regex.IsMatch(doc_id_string, regexPDFSubType))
                        {
                            if (!String.IsNullOrEmpty(saveResultTo)) { 
                                // A match sets the result to "true"; without a match it keeps the
                                // "false" preset above.
                                Extension.SetVariable<string>(saveResultTo, "true");
                                // report_text is resolved a second time, after the result variable
                                // has been written; this happens only when save_result_to is set.
                                reportText = Extension.GetParamResolved("report_text", actionParams, modParams, false, "").Trim();
                            }
                            // The default finding names the file; a non-empty report_text replaces
                            // it in the next branch.
                            if (!hideFindings && String.IsNullOrEmpty(reportText))
                                Extension.FindingPDF(activity, actionIndex, file, I18N.AddWrapper("i18n_txt_rpt_pdf_is_pdfa"), false,
                                    pex.File);

                            // Custom report_text replaces the default file name in the finding.
                            if (!hideFindings && !String.IsNullOrEmpty(reportText))
                                Extension.FindingPDF(activity, actionIndex, file, I18N.AddWrapper("i18n_txt_rpt_pdf_is_pdfa"), false,
                                    reportText);
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                // The full exception goes to the log, naming the file being checked.
                Logger.Error(m => m("Error in PDF/A detection: {0}", pex.File), ex);
                // Stored as "!" plus the message, written even when save_result_to is empty.
                Extension.SetVariable<string>(saveResultTo, "!" + ex.Message);
            }

            // Close errors are swallowed so they do not change the result already stored.
            try
            {
                // Closes only a document loaded by this method.
                if(shouldClose)
                    pex.Close(modParams);
            }
            catch
            {

            }
        }
        #endregion

        #region  Reference XObjects
        /// <summary>
        /// Checks every page with pdfium_CheckForXRef and collects the 1-based numbers of the pages
        /// that match. The page list goes into save_result_to, and a finding is reported unless
        /// hidden. save_success_to starts as "true" and is set to "false" only for ignored or
        /// non-PDF files.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(   Id = "{15EA3DE0-0F25-472E-B6D0-154CEA38519C}",
                                    Category = "PDFIUM",
                                    Subject = "Misc",
                                    Check = "Check for Reference XObjects (aka Form XObjects)",
                                    Parameters = "pdf," + P_IGNORE_FILE_LIST + "," +
                                                    "show_ignored," +
                                                    "hide_findings," +
                                                    "save_result_to," +
                                                    "report_text," +
                                                    "save_success_to," +
                                                    "save_error_to",
                                    LicKey = "PDF")]
        public void pdfium_CheckForReferenceXObjects(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {

            ////// Helper function variables//////
            int actionIndex = Extension.GetActionParamsIndex(activity, modParams);
            ///========================///

            var actionParams = activity.Implementations[actionIndex].ActionParameters;
            // Resolved path of the document to check; the extension test below runs on this
            // string.
            string file = Extension.GetParamResolved(P_PDF, actionParams, modParams);

            // Raw list of files to skip, passed unresolved to the ignore check.
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);

            // Passed to the ignore check only.
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            // When true, no findings are written; the result variables are still set.
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", actionParams, modParams, false, "false"));
            string resultsOK = Extension.GetParamResolved("save_success_to", actionParams, modParams, false, "").Trim();
            string resultsError = Extension.GetParamResolved("save_error_to", actionParams, modParams, false, "").Trim();
            string saveResultTo = Extension.GetParamResolved("save_result_to", actionParams, modParams, false, "").Trim();
            // Replaced later by a fresh resolve when pages are found and save_result_to is set.
            string reportText = Extension.GetParamResolved("report_text", actionParams, modParams, false, "").Trim();


            // All three output variables are reset first, so values from a previous document
            // cannot survive an early return.
            if (!string.IsNullOrEmpty(resultsError)) Extension.SetVariable<string>(resultsError, "");
            if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable<string>(saveResultTo, "");
            // Success is preset to "true" and changed only on the skip path below.
            if (!string.IsNullOrEmpty(resultsOK)) Extension.SetVariable<string>(resultsOK, "true");


            // Same skip rule as the other actions, checked case-insensitively on the extension.
            if (pdfium_IgnoreThisDocument(activity, actionIndex, true, file, ignoreFileList, showIgnored) || !file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                // Ignored or non-PDF files report "false" as success.
                if (!string.IsNullOrEmpty(resultsOK)) Extension.SetVariable<string>(resultsOK, "false");
                return;
            }
            //====================================================================================================//

            if (activity.IsTest)
            {
                // Test runs stop before the document is loaded; success stays "true".
                return;
            }

            // Assigned on one of the two branches below.
            PDFEx pex;
            // True only when this method loads the document.
            bool shouldClose = false;
            // Same ownership rule as the other actions: only a document loaded here is closed
            // here.
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                // get the reference to PdfDocument
                pex = pdfium_TryLoadPDF(file, modParams, true, false, null);
                // Set only on this branch, so the close at the end never touches a document from
                // modParams.
                shouldClose = true;
            }
            else
            {
                // A PDFEx supplied by the caller stays owned by the caller.
                pex = (PDFEx)modParams[P_PDFEX].Value;
            }

            // A failed load shows up as a null PdfiumDoc and is reported before any page is read.
            if (pex.PdfiumDoc == null)
            {
                // Whether HandleError reports a finding follows hide_findings here.
                Extension.HandleError(activity, actionIndex, resultsOK, resultsError, !hideFindings,
                        "Document could not be opened: " + file);
                // resultsError ends up holding the fixed text "Could not open document".
                if (!String.IsNullOrEmpty(resultsError)) Extension.SetVariable<string>(resultsError, "Could not open document");
                // Returns without closing, even when the document was loaded here.
                return;
            }

            // Page numbers are kept as strings so they can be joined straight into the result.
            List<string> pages_with_xref = new List<string>();

            // A failure on one page is logged and the loop goes on with the next page; that page
            // is then not disposed.
            foreach (PdfPage page in pex.PdfiumDoc.Pages)
            {
                try
                {
                    // The per-page test itself is done by pdfium_CheckForXRef; only its boolean
                    // result is used here.
                    bool pwxref = pdfium_CheckForXRef(page);
                    if (pwxref)
                    {
                        // Stored 1-based: PageIndex 0 is recorded as "1".
                        pages_with_xref.Add((page.PageIndex + 1).ToString());
                    }
                    // Each page is released right after its check.
                    page.Dispose();

                }
                catch (Exception ex)
                {
                    // The log uses the 0-based PageIndex, unlike the 1-based numbers in the
                    // result.
                    Logger.Error("Error checking page " + page.PageIndex, ex);
                }
            }

            // With no matching pages, the result stays empty and no finding is written.
            if (pages_with_xref.Count > 0)
            {
                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    // Example: matches on the first and fourth pages give "1,4".
                    Extension.SetVariable<string>(saveResultTo, string.Join(",", pages_with_xref));
                    // report_text is resolved again after the result is written, only when
                    // save_result_to is set.
                    reportText = Extension.GetParamResolved("report_text", actionParams, modParams, false, "").Trim();
                }
                // This uses Extension.Finding with a fixed English title, unlike the localized
                // FindingPDF calls in the other actions.
                if (!hideFindings && String.IsNullOrEmpty(reportText))
                    Extension.Finding(activity, actionIndex, "Reference XObjects found", false,
                        file, string.Join(",", pages_with_xref));

                // Custom report_text replaces the file name and page list.
                if (!hideFindings && !String.IsNullOrEmpty(reportText))
                    Extension.Finding(activity, actionIndex, "Reference XObjects found", false,
                        reportText);
            }

            // Close errors are swallowed.
            try
            {
                // Closes only a document loaded by this method.
                if (shouldClose)
                    pex.Close(modParams);
            }
            catch
            {

            }
        }
        #endregion

        #region Remove attachments
        /// <summary>
        /// Removes every attachment from the document, optionally reporting each file name first.
        /// The document is marked as needing a save only when there was something to remove. For a
        /// document loaded here, a false return from Close is reported as a save error.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{AFF88C1D-5928-4DCB-A1E1-9FBF52F64F07}",
                                 Category = "PDFIUM",
                                 Subject = "Misc",
                                 Check = "Remove attachments",
                                 Parameters = "pdf," + P_IGNORE_FILE_LIST + "," +
                                                 "show_ignored," +
                                                 "report_error," +
                                                 "show_in_report," +
                                                 "save_success_to," +
                                                 "save_error_to",
                                 LicKey = "PDF")]
        public void pdfium_RemoveAttachments(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {

            ////// Helper function variables//////
            int actionIndex = Extension.GetActionParamsIndex(activity, modParams);
            ///========================///

            var actionParams = activity.Implementations[actionIndex].ActionParameters;
            // Resolved path of the document to modify; the extension test below runs on this
            // string.
            string file = Extension.GetParamResolved(P_PDF, actionParams, modParams);

            // Raw list of files to skip, passed unresolved to the ignore check.
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);

            // Passed to the ignore check only.
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            // report_error takes the place of !hide_findings in deciding whether HandleError
            // writes a finding.
            bool report_error = Misc.BoolFromString(Extension.GetParam("report_error", actionParams, modParams, "false"));

            // Passed to HandleError only.
            string resultsOK = Extension.GetParamResolved("save_success_to", actionParams, modParams, false, "").Trim();
            // Written directly only when the document cannot be opened.
            string resultsError = Extension.GetParamResolved("save_error_to", actionParams, modParams, false, "").Trim();
            // When true, each attachment's file name is reported before removal.
            bool showInReport = Misc.BoolFromString(Extension.GetParam("show_in_report", actionParams, modParams, "false"));

            // Same skip rule as the other actions; nothing is removed from ignored or non-PDF
            // files.
            if (pdfium_IgnoreThisDocument(activity, actionIndex, true, file, ignoreFileList, showIgnored) || !file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                // Nothing has been opened at this point, so there is nothing to close.
                return;
            }
            //====================================================================================================//

            if (activity.IsTest)
            {
                // Test runs stop before the document is loaded, so nothing is removed.
                return;
            }

            // Assigned on one of the two branches below.
            PDFEx pex;
            // True only when this method loads the document.
            bool shouldClose = false;

            // Same ownership rule as the other actions: only a document loaded here is closed
            // here.
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                // get the reference to PdfDocument
                pex = pdfium_TryLoadPDF(file, modParams, true, false, null);
                // Set only on this branch, so the close at the end never touches a document from
                // modParams.
                shouldClose = true;
            }
            else
            {
                // A PDFEx supplied by the caller stays owned by the caller.
                pex = (PDFEx)modParams[P_PDFEX].Value;
            }

            // A failed load shows up as a null PdfiumDoc and is reported before any attachment is
            // touched.
            if (pex.PdfiumDoc == null)
            {
                // report_error decides whether this failure also appears as a finding.
                Extension.HandleError(activity, actionIndex, resultsOK, resultsError, report_error,
                       "Document could not be opened: " + file);
                // resultsError ends up holding the fixed text "Could not open document".
                if (!String.IsNullOrEmpty(resultsError)) Extension.SetVariable<string>(resultsError, "Could not open document");
                // Returns without closing, even when the document was loaded here.
                return;
            }
            // An error while listing or clearing goes to HandleError, and the close below is still
            // attempted.
            try
            {
                // The attachments are listed before Clear, because none are left to report
                // afterwards.
                if (showInReport)
                {
                    // One finding per attachment, each naming its file.
                    foreach (PdfAttachment att in pex.PdfiumDoc.Attachments)
                    {
                        // Each finding names the document and the attachment's FileSpecification
                        // file name.
                        Extension.Finding(activity, actionIndex, "Attachments removed", false,
                            pex.File, att.FileSpecification.FileName);
                    }
                }
                // The count is taken before clearing, since it decides whether a save is needed.
                var att_count = pex.PdfiumDoc.Attachments.Count;
                // Removes all attachments in one call; there is no filter by name or type.
                pex.PdfiumDoc.Attachments.Clear();
                // Documents that had no attachments are not marked for saving.
                if (att_count > 0) pex.IsSaveRequired = true;

            }
            catch (Exception ex)
            {
                // Passes the exception to HandleError; report_error decides whether it becomes a
                // finding.
                Extension.HandleError(activity, actionIndex, resultsOK, resultsError, report_error,
                           "Error removing attachments: " + file, ex);
            }

            // The close is attempted whether or not the removal succeeded.
            try
            {
                // Because of the short-circuit, Close runs only for a document loaded here; a
                // false return is reported as a save error, while exceptions from it are
                // swallowed.
                if (shouldClose && !pex.Close(modParams))
                    Extension.HandleError(activity, actionIndex, resultsOK, resultsError, report_error,
                           "Error when saving modified PDF", file);
            }
            catch
            {

            }

        }
        #endregion
    }
}
