/*
 * Implements four PDF checks that run as workflow actions: detecting portfolios and matching
 * attachments, detecting PDF/A or another subtype from XMP metadata, finding document-level
 * JavaScript, and scanning every object for JavaScript. Each action resolves its parameters from
 * the activity's implementation plus the overrides, presets its output variables, and returns
 * early for ignored files, non-.pdf paths or test runs before opening the file with
 * LoadPDFDocument. The load result decides what happens next: null reports an error, the string
 * "file not found" ends quietly, a PDFEx hands the whole action to the matching _pdfiumExtension
 * method, and anything else is read as a PDIDocument through Navigator object paths. Findings are
 * raised unless hide_findings is set, and report_text replaces the file name in them. The document
 * is closed at the end only when LoadPDFDocument set the Close flag.
 */
using Common.Logging;
using ZALVAVIA.Automator.Globals;
using Zalvavia.YAPP;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDF
    {
        /// <summary>
        /// Detects if an PDF document is portfolio, alas a carrier of (possibly) other embedded documents with a different type.
        /// </summary>
        /// <param name="activity">The current workflow activity.</param>
        /// <param name="modParams">Parameter overrides for the action.</param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{139AB9A0-A60D-4BC3-9723-FD4B70B3D997}", Category = "PDF", Subject = "Misc", Check = "Portfolio detection", Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + ",show_ignored,find_portfolios_only,invalid_embedded_file_types,hide_findings,save_result_to,report_text", LicKey = "PDF")]
        public void FindPortfolioPDF(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // The index picks which implementation's ActionParameters to read; modParams values
            // are passed alongside to every GetParam call below as overrides.
            int implIndex = Extension.GetActionParamsIndex(activity, modParams);
            var parameters = activity.Implementations[implIndex].ActionParameters;

            // The PDF path is resolved and later passed to the ignore check, the extension check
            // and the loader.
            string pdfcmd = Extension.GetParamResolved(P_PDF, parameters, modParams);
            string ignoreList = Extension.GetParam(P_IGNORE_FILE_LIST, parameters, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", parameters, modParams, "false"));

            bool findPortfoliosOnly = Misc.BoolFromString(Extension.GetParam("find_portfolios_only", parameters, modParams, "false"));
            // The pattern is matched against each embedded file name. The default ".+" matches any
            // non-empty name, so every attachment counts unless a narrower pattern is given.
            string invalid_embedded_file_types = Extension.GetParam("invalid_embedded_file_types", parameters, modParams, ".+");
            // An explicitly empty parameter falls back to the same ".+" default, because an empty
            // pattern would match every name.
            if (string.IsNullOrEmpty(invalid_embedded_file_types)) invalid_embedded_file_types = ".+";
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", parameters, modParams, false, "false"));
            var save_result_to = Extension.GetParamResolved("save_result_to", parameters, modParams, false, "").Trim();
            string report_text = Extension.GetParamResolved("report_text", parameters, modParams, false, "").Trim();
            // The output variable is cleared before any early return, so ignored, non-PDF, test or
            // unreadable documents leave it empty instead of keeping the previous document's
            // result.
            if (!string.IsNullOrEmpty(save_result_to)) Extension.SetVariable(save_result_to, "");

            // Ignored documents end here; showIgnored is passed through to IgnoreThisDocument,
            // which decides whether anything is reported for them.
            if (IgnoreThisDocument(activity, implIndex, pdfcmd, ignoreList, showIgnored)) return;
            // Only paths ending in ".pdf" (case-insensitive) are examined; any other file returns
            // silently with the result left empty.
            if (!pdfcmd.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)) return;

            // In test mode the parameters are resolved and the output cleared, but the file is
            // never opened.
            if (activity.IsTest) return;

            // LoadPDFDocument sets Close by reference; only when it comes back true does this
            // method close the document at the end.
            bool Close = false;
            var doc = LoadPDFDocument(pdfcmd, modParams, ref Close, true);
            // A null load result means the file could not be opened; HandleError reports it as a
            // finding unless hide_findings is set.
            if (doc == null)
            {
                Extension.HandleError(activity, implIndex, "", "", !hideFindings, "i18n_txt_rpt_pdf_corrupted_or_invalid".AddWrapperWithDefault("Document(s) could not be opened"), pdfcmd);
                return;
            }
            else if (doc is string && (doc as string).Equals("file not found"))
            {
                // A missing file is not reported as an error here; the action just ends with the
                // result variable still empty.
                return;
            }
            else if (doc is PDFEx)
            {
                // A PDFEx result hands the whole action, including parameter handling and
                // reporting, to the pdfium implementation with the same activity and overrides.
                // Control then falls past the PDIDocument branch to the end of the method.
                _pdfiumExtension.pdfium_FindPortfolioPDF(activity, modParams);
            }
            else
            {
                // Any load result that is not null, the "file not found" string or a PDFEx is
                // treated as a PDIDocument from here on.
                var pdi = doc as PDIDocument;

                try
                {

                    // When this flag stays false and find_portfolios_only is off, the attachment
                    // scan below runs instead.
                    bool isPortfolio = false;
                    // The portfolio test has two steps: the catalog must have an Extensions entry
                    // whose text mentions "1.7" and "ExtensionLevel", and then the catalog itself
                    // must mention "/Collection".
                    PDObject extensions = pdi.Navigator.GetObject("/Catalog/Extensions");
                    if (extensions != null && !extensions.IsNull())
                    {
                        // Both checks are plain substring tests on the object's string form, not
                        // parsed values, so any Extensions text containing both fragments passes
                        // this step.
                        if (extensions.ToString().Contains("1.7") && extensions.ToString().Contains("ExtensionLevel"))
                        {
                            // The variable is reused to hold the whole catalog. In the PDF
                            // standard, a Collection entry in the catalog is what marks a portable
                            // collection (portfolio).
                            extensions = pdi.Navigator.GetObject("/Catalog");
                            if (extensions.ToString().Contains("/Collection"))
                            {
                                isPortfolio = true;
                                if (!string.IsNullOrEmpty(save_result_to))
                                {
                                    Extension.SetVariable(save_result_to, "portfolio");
                                }
                                // When no report_text is given the finding names the document
                                // file; otherwise report_text takes its place. The two conditions
                                // are mutually exclusive, so at most one finding is raised.
                                if (!hideFindings && string.IsNullOrEmpty(report_text)) Extension.FindingPDF(activity, implIndex, pdfcmd, "i18n_txt_rpt_pdf_portfolio_found".AddWrapper(), false, pdi.Filename);
                                if (!hideFindings && !string.IsNullOrEmpty(report_text)) Extension.FindingPDF(activity, implIndex, pdfcmd, "i18n_txt_rpt_pdf_portfolio_found".AddWrapper(), false, report_text);
                            }
                        }
                    }
                    // Attachment checking runs only for documents that did not qualify as
                    // portfolios, so a portfolio never also gets an attachment list in
                    // save_result_to.
                    if (!isPortfolio)
                    {
                        // With find_portfolios_only set, a non-portfolio document finishes with no
                        // finding and an empty result.
                        if (!findPortfoliosOnly)
                        {
                            try
                            {
                                // The navigator path is only an existence test; the same entries
                                // are then walked step by step as dictionaries to reach the name
                                // tree.
                                extensions = pdi.Navigator.GetObject("/Catalog/Names/EmbeddedFiles");
                                if (extensions != null && !extensions.IsNull())
                                {
                                    PDDictionary catalog = null;
                                    // This walk goes Catalog, then Names, then EmbeddedFiles, and
                                    // each step is checked for null before the next one.
                                    catalog = pdi.Navigator.GetObject("/Catalog").GetDict();
                                    PDDictionary names = catalog.Lookup("Names").GetDict();

                                    if (names != null)
                                    {
                                        PDDictionary embeddedfiles = names.Lookup("EmbeddedFiles").GetDict();

                                        if (embeddedfiles != null)
                                        {
                                            // The embedded-files name tree is read either from its
                                            // own Names array or, if that lookup fails, from the
                                            // Names array of its first Kids node. A failure at
                                            // either step just leaves the array null.
                                            PDArray embeddedfilesArr = null;
                                            try
                                            {
                                                embeddedfilesArr = embeddedfiles.Lookup("Names").GetArray();
                                            }
                                            catch { }
                                            if (embeddedfilesArr == null)
                                            {
                                                try
                                                {
                                                    // Only the first child node of the tree is read, so
                                                    // names held in any other Kids entries are not
                                                    // collected.
                                                    embeddedfilesArr = embeddedfiles.Lookup("Kids").GetArray();
                                                    embeddedfilesArr = embeddedfilesArr[0].GetDict().Lookup("Names").GetArray();
                                                }
                                                catch { }
                                            }
                                            if (embeddedfilesArr != null)
                                            {
                                                // Collects every file name that matches
                                                // invalid_embedded_file_types, in tree order. A file
                                                // whose EF dictionary has several keys can add more
                                                // than one name.
                                                var attachements = new List<string>();
                                                // A name tree Names array alternates key and value
                                                // ([key0, value0, key1, value1, ...]). The extra
                                                // increment inside the loop makes it read only the
                                                // values: for a 6-element array, i is 1, 3, then 5.
                                                for (int i = 0; i < embeddedfilesArr.Length; i++)
                                                {
                                                    i++;
                                                    var embededFileDict = embeddedfilesArr[i].GetDict();
                                                    // EF lists the embedded streams by key. Each of
                                                    // those keys is then looked up in the file
                                                    // specification dictionary itself to get the file
                                                    // name stored under the same key.
                                                    var fileDict = embededFileDict.Lookup("EF").GetDict();
                                                    foreach (var dictKey in fileDict.Keys)
                                                    {
                                                        // The name comes from the file specification under
                                                        // the same key as the stream in EF, so a spec with
                                                        // both F and UF streams adds two names.
                                                        var fileName = embededFileDict.Lookup(dictKey).GetUnicodeString();
                                                        // An unanchored regex search is used, so a pattern
                                                        // such as "\.exe" matches anywhere in the name.
                                                        if (Regex.IsMatch(fileName, invalid_embedded_file_types))
                                                        {
                                                            try
                                                            {
                                                                attachements.Add(fileName);
                                                            }
                                                            catch { }
                                                        }
                                                    }
                                                }
                                                // Nothing is reported or stored when no name
                                                // matched, and the result variable stays empty.
                                                if (attachements.Count > 0)
                                                {
                                                    if (!string.IsNullOrEmpty(save_result_to))
                                                    {
                                                        // Matching names are stored comma-separated, for
                                                        // example "a.exe,b.js".
                                                        Extension.SetVariable(save_result_to, string.Join(",", attachements.ToArray()));
                                                    }
                                                    // Without report_text the finding includes both the
                                                    // document name and the list of matching
                                                    // attachments.
                                                    if (!hideFindings && string.IsNullOrEmpty(report_text)) Extension.FindingPDF(activity, implIndex, pdfcmd, "i18n_txt_rpt_pdf_invalid_attachments_found".AddWrapper(), true, pdi.Filename, string.Join(",", attachements.ToArray()));
                                                    if (!hideFindings && !string.IsNullOrEmpty(report_text)) Extension.FindingPDF(activity, implIndex, pdfcmd, "i18n_txt_rpt_pdf_portfolio_found".AddWrapper(), false, report_text);
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                            catch (Exception e)
                            {
                                // Errors during the attachment walk are logged and stored in the
                                // result as "!" followed by the file name, " - " and the exception
                                // message, so callers can tell a failure from an empty result.
                                Logger.ErrorFormat("Error checking for attachments (legacy): {0}", e, pdi.Filename);
                                Extension.SetVariable(save_result_to, "!" + pdi.Filename + " - " + e.Message);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // The outer handler covers the portfolio test and writes the same "!"-prefixed
                    // error format as the attachment scan.
                    Logger.ErrorFormat("Error in PDF portfolio detection: {0}", e, pdi.Filename);
                    Extension.SetVariable(save_result_to, "!" + pdi.Filename + " - " + e.Message);
                }

                // Closing happens after both handlers have run and any exception from Close is
                // swallowed, so the action itself never throws from this point.
                try
                {
                    if (Close)
                        pdi.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// Characterizes a PDF document as PDF/A subtype.
        /// </summary>
        /// <param name="activity">The current workflow activity.</param>
        /// <param name="modParams">Parameter overrides for the action.</param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{782F26D9-B408-4163-86D7-FC4C4766C7B4}", Category = "PDF", Subject = "Misc", Check = "PDF/A detection (and other subtypes)", Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + ",show_ignored,regex_pdf_subtype,hide_findings,save_result_to,report_text", LicKey = "PDF")]
        public void FindPDFSubType(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Shares the same parameter resolution, early returns and loader dispatch as the
            // portfolio check; only the metadata test differs.
            int implIndex = Extension.GetActionParamsIndex(activity, modParams);
            var parameters = activity.Implementations[implIndex].ActionParameters;

            string pdfcmd = Extension.GetParamResolved(P_PDF, parameters, modParams);
            string ignoreList = Extension.GetParam(P_IGNORE_FILE_LIST, parameters, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", parameters, modParams, "false"));

            // Any regex can be given to test for another subtype marker in the metadata; an empty
            // value falls back to the default below.
            string regex_pdf_subtype = Extension.GetParamResolved("regex_pdf_subtype", parameters, modParams, false, "");
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", parameters, modParams, false, "false"));
            var save_result_to = Extension.GetParamResolved("save_result_to", parameters, modParams, false, "").Trim();
            string report_text = Extension.GetParamResolved("report_text", parameters, modParams, false, "").Trim();
            // The result is preset to "false", so every path that returns without a match,
            // including ignored and unopenable files, reports "false".
            if (!string.IsNullOrEmpty(save_result_to)) Extension.SetVariable(save_result_to, "false");
            // "pdfaid" is the namespace prefix that PDF/A identification uses in XMP metadata, so
            // by default any metadata mentioning it counts as PDF/A.
            if (string.IsNullOrEmpty(regex_pdf_subtype)) regex_pdf_subtype = "pdfaid";

            if (IgnoreThisDocument(activity, implIndex, pdfcmd, ignoreList, showIgnored)) return;
            if (!pdfcmd.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)) return;

            if (activity.IsTest) return;

            bool Close = false;
            var doc = LoadPDFDocument(pdfcmd, modParams, ref Close, true);
            if (doc == null)
            {
                Extension.HandleError(activity, implIndex, "", "", !hideFindings, "i18n_txt_rpt_pdf_corrupted_or_invalid".AddWrapperWithDefault("Document(s) could not be opened"), pdfcmd);
                return;
            }
            else if (doc is string && (doc as string).Equals("file not found"))
            {
                return;
            }
            else if (doc is PDFEx)
            {
                // Unlike the JavaScript checks there is no return here, so control reaches the end
                // of the method without touching a PDIDocument.
                _pdfiumExtension.pdfium_FindPDFSubType(activity, modParams);
            }
            else
            {
                var pdi = doc as PDIDocument;

                try
                {
                    // Metadata is read from the catalog's Metadata entry; a document without one
                    // skips the test and keeps "false".
                    var metadataStream = pdi.Navigator.GetObject("/Catalog").GetDict().Lookup("Metadata");
                    if (!metadataStream.IsNull())
                    {
                        // The buffer starts empty and is passed by reference, so the text that
                        // gets decoded is whatever buffer holds after GetData returns.
                        byte[] buffer = new byte[0];
                        int nBytesTotal = 0;
                        // A single GetData call is made starting at offset zero; its return value
                        // is added to the running total.
                        nBytesTotal += metadataStream.GetStream().GetData(ref buffer, nBytesTotal);
                        // The metadata is decoded as UTF-8 and matched as plain text, not parsed
                        // as XML.
                        string metadata = Encoding.UTF8.GetString(buffer);
                        // Unanchored search: the default "pdfaid" matches wherever that text
                        // appears in the metadata.
                        if (Regex.IsMatch(metadata, regex_pdf_subtype))
                        {
                            if (!string.IsNullOrEmpty(save_result_to))
                            {
                                Extension.SetVariable(save_result_to, "true");
                                // report_text is resolved a second time after save_result_to has
                                // been set to "true"; this only happens when a result variable is
                                // configured.
                                report_text = Extension.GetParamResolved("report_text", parameters, modParams, false, "").Trim();
                            }

                            if (!hideFindings && string.IsNullOrEmpty(report_text)) Extension.FindingPDF(activity, implIndex, pdfcmd, "i18n_txt_rpt_pdf_is_pdfa".AddWrapper(), false, pdi.Filename);
                            if (!hideFindings && !string.IsNullOrEmpty(report_text)) Extension.FindingPDF(activity, implIndex, pdfcmd, "i18n_txt_rpt_pdf_is_pdfa".AddWrapper(), false, report_text);
                        }
                    }
                }
                catch (Exception e)
                {
                    // On failure the result becomes "!" plus the exception message, without the
                    // file name that the portfolio check includes.
                    Logger.ErrorFormat("Error in PDF/A detection: {0}", e, pdi.Filename);
                    Extension.SetVariable(save_result_to, "!" + e.Message);
                }

                try
                {
                    // The document is closed only when the loader asked for it, and a failing
                    // Close is ignored.
                    if (Close)
                        pdi.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// Detects if a document contains document scope Javascript.
        /// </summary>
        /// <param name="activity">The current workflow activity.</param>
        /// <param name="modParams">Parameter overrides for the action.</param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{ECFFEB3E-B0CB-455A-9795-DF39A9A88C1A}", Category = "PDF", Subject = "Misc", Check = "Check for document level Javascript", Parameters = P_PDF + "," + P_IGNORE_FILE_LIST+ ",show_ignored,hide_findings,save_result_to,report_text,exclude_document_action_scripts,save_details_to,save_success_to,save_error_to", LicKey = "PDF")]
        public void FindDocumentLevelJavaScript(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int implIndex = Extension.GetActionParamsIndex(activity, modParams);
            var parameters = activity.Implementations[implIndex].ActionParameters;

            string pdfcmd = Extension.GetParamResolved(P_PDF, parameters, modParams);
            string ignoreList = Extension.GetParam(P_IGNORE_FILE_LIST, parameters, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", parameters, modParams, "false"));
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", parameters, modParams, false, "false"));
            string save_result_to = Extension.GetParamResolved("save_result_to", parameters, modParams, false, "").Trim();
            string report_text = Extension.GetParamResolved("report_text", parameters, modParams, false, "").Trim();

            // When set, only the catalog's JavaScript name tree is checked and the
            // additional-actions (AA) entries are skipped.
            bool exclude_document_action_scripts = Misc.BoolFromString(Extension.GetParamResolved("exclude_document_action_scripts", parameters, modParams, false, "false"));
            // Receives a "|"-separated list of the kinds of JavaScript found, next to the
            // "JavaScript" or empty value in save_result_to.
            string save_details_to = Extension.GetParamResolved("save_details_to", parameters, modParams, false, "").Trim();

            string save_success_to = Extension.GetParamResolved("save_success_to", parameters, modParams, false, "").Trim();
            string save_error_to = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "").Trim();

            // Error and result variables are cleared before any early return, so a skipped
            // document never keeps the previous run's values.
            if (!string.IsNullOrEmpty(save_error_to)) Extension.SetVariable(save_error_to, "");
            if (!string.IsNullOrEmpty(save_result_to)) Extension.SetVariable(save_result_to, "");
            // Success is preset to "true" and only flipped to "false" for ignored, missing or
            // non-PDF files; a failed load reports through HandleError and save_error_to instead.
            if(!string.IsNullOrEmpty(save_success_to)) Extension.SetVariable(save_success_to, "true");
            if (IgnoreThisDocument(activity, implIndex, pdfcmd, ignoreList, showIgnored))
            {
                if (!string.IsNullOrEmpty(save_success_to))
                    Extension.SetVariable(save_success_to, "false");
                return;
            }
            if (!pdfcmd.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                if (!string.IsNullOrEmpty(save_success_to))
                    Extension.SetVariable(save_success_to, "false");
                return;
            }
            // Test runs end here, with save_success_to still "true" and no document opened.
            if (activity.IsTest) return;

            bool Close = false;
            var doc = LoadPDFDocument(pdfcmd, modParams, ref Close, true);
            if (doc == null)
            {
                // save_success_to is handed to HandleError, which owns that variable on this path;
                // only save_error_to is set here.
                Extension.HandleError(activity, implIndex, save_success_to, "", !hideFindings, "i18n_txt_rpt_pdf_corrupted_or_invalid".AddWrapperWithDefault("Document(s) could not be opened"), pdfcmd);
                if (!string.IsNullOrEmpty(save_error_to))
                    Extension.SetVariable(save_error_to, "Could not open document");
                return;
            }
            else if (doc is string && (doc as string).Equals("file not found"))
            {
                // A missing file counts as unsuccessful, and both the success flag and the error
                // text are set.
                if (!string.IsNullOrEmpty(save_success_to))
                    Extension.SetVariable(save_success_to, "false");
                if (!string.IsNullOrEmpty(save_error_to))
                    Extension.SetVariable(save_error_to, "Could not open document");
                return;
            }
            else if (doc is PDFEx)
            {
                // The pdfium implementation does the whole check, and this method returns without
                // touching the output variables again.
                _pdfiumExtension.pdfium_FindDocumentLevelJavaScript(activity, modParams);
                return;
            }
            else
            {
                var pdi = doc as PDIDocument;
                // searchType ends up either "" or "JavaScript"; searchDetails collects one
                // sentence per kind of JavaScript found.
                string searchType = "";
                string searchDetails = "";
                try
                {
                    // Document-level JavaScript is counted only when the catalog's
                    // Names/JavaScript entry exists, is a dictionary and is non-empty; an empty
                    // dictionary adds no finding.
                    if (!pdi.Navigator.GetObject("/Catalog/Names/JavaScript").IsNull())
                    {
                        if (pdi.Navigator.GetObject("/Catalog/Names/JavaScript").IsDict())
                        {
                            // These details are set whether or not save_result_to is configured,
                            // while the action entries below add details only when it is.
                            if (pdi.Navigator.GetObject("/Catalog/Names/JavaScript").GetDict().Length > 0)
                            {
                                searchType = "JavaScript";
                                searchDetails = "Document Level JavaScript found.";
                                if (!hideFindings && string.IsNullOrEmpty(report_text)) Extension.Finding(activity, implIndex, "Documents with Javascript in the document level catalog", false, pdfcmd);
                                if (!hideFindings && !string.IsNullOrEmpty(report_text)) Extension.Finding(activity, implIndex, "Documents with Javascript in the document level catalog", false, report_text);
                            }
                        }
                    }
                    // When document actions are excluded, only the document level JavaScript
                    // result is written to save_result_to and save_details_to.
                    if (!exclude_document_action_scripts)
                    {
                        // These are the document additional-action triggers from the PDF standard:
                        // will close (WC), will save (WS), did save (DS), will print (WP) and did
                        // print (DP). Each one present raises its own finding.
                        var wcCatalog = pdi.Navigator.GetObject("/Catalog/AA/WC");
                        var wsCatalog = pdi.Navigator.GetObject("/Catalog/AA/WS");
                        var dsCatalog = pdi.Navigator.GetObject("/Catalog/AA/DS");
                        var wpCatalog = pdi.Navigator.GetObject("/Catalog/AA/WP");
                        var dpCatalog = pdi.Navigator.GetObject("/Catalog/AA/DP");
                        // The mere presence of the trigger entry counts as a hit; the action's
                        // type and script are not inspected.
                        if (!wcCatalog.IsNull())
                        {
                            if (!string.IsNullOrEmpty(save_result_to))
                            {
                                searchType = "JavaScript";
                                // Entries are joined with "|"; with WC and DP present and no
                                // name-tree JavaScript, the details read "Document Action
                                // JavaScript found for WC.|Document Action JavaScript found for
                                // DP."
                                if (!string.IsNullOrEmpty(searchDetails)) searchDetails += "|";
                                searchDetails += "Document Action JavaScript found for WC.";
                            }
                            if (!hideFindings && string.IsNullOrEmpty(report_text)) Extension.Finding(activity, implIndex, "Documents with Javascript for the document scope WC action", false, pdfcmd);
                            if (!hideFindings && !string.IsNullOrEmpty(report_text)) Extension.Finding(activity, implIndex, "Documents with Javascript for the document scope WC action", false, report_text);
                        }
                        if (!wsCatalog.IsNull())
                        {
                            if (!string.IsNullOrEmpty(save_result_to))
                            {
                                searchType = "JavaScript";
                                if (!string.IsNullOrEmpty(searchDetails)) searchDetails += "|";
                                searchDetails += "Document Action JavaScript found for WS.";
                            }
                            if (!hideFindings && string.IsNullOrEmpty(report_text)) Extension.Finding(activity, implIndex, "Documents with Javascript for the document scope WS action", false, pdfcmd);
                            if (!hideFindings && !string.IsNullOrEmpty(report_text)) Extension.Finding(activity, implIndex, "Documents with Javascript for the document scope WS action", false, report_text);
                        }
                        if (!dsCatalog.IsNull())
                        {
                            if (!string.IsNullOrEmpty(save_result_to))
                            {
                                searchType = "JavaScript";
                                if (!string.IsNullOrEmpty(searchDetails)) searchDetails += "|";
                                searchDetails += "Document Action JavaScript found for DS.";
                            }
                            if (!hideFindings && string.IsNullOrEmpty(report_text)) Extension.Finding(activity, implIndex, "Documents with Javascript for the document scope DS action", false, pdfcmd);
                            if (!hideFindings && !string.IsNullOrEmpty(report_text)) Extension.Finding(activity, implIndex, "Documents with Javascript for the document scope DS action", false, report_text);
                        }
                        if (!wpCatalog.IsNull())
                        {
                            if (!string.IsNullOrEmpty(save_result_to))
                            {
                                searchType = "JavaScript";
                                if (!string.IsNullOrEmpty(searchDetails)) searchDetails += "|";
                                searchDetails += "Document Action JavaScript found for WP.";
                            }
                            if (!hideFindings && string.IsNullOrEmpty(report_text)) Extension.Finding(activity, implIndex, "Documents with Javascript for the document scope WP action", false, pdfcmd);
                            if (!hideFindings && !string.IsNullOrEmpty(report_text)) Extension.Finding(activity, implIndex, "Documents with Javascript for the document scope WP action", false, report_text);
                        }
                        if (!dpCatalog.IsNull())
                        {
                            if (!string.IsNullOrEmpty(save_result_to))
                            {
                                searchType = "JavaScript";
                                if (!string.IsNullOrEmpty(searchDetails)) searchDetails += "|";
                                searchDetails += "Document Action JavaScript found for DP.";
                            }
                            if (!hideFindings && string.IsNullOrEmpty(report_text)) Extension.Finding(activity, implIndex, "Documents with Javascript for the document scope DP action", false, pdfcmd);
                            if (!hideFindings && !string.IsNullOrEmpty(report_text)) Extension.Finding(activity, implIndex, "Documents with Javascript for the document scope DP action", false, report_text);
                        }
                    }
                    // Both variables are written only when the whole check completes; an exception
                    // skips them, leaving the result empty from the preset.
                    if (!string.IsNullOrEmpty(save_result_to)) Extension.SetVariable(save_result_to, searchType);
                    if (!string.IsNullOrEmpty(save_details_to)) Extension.SetVariable(save_details_to, searchDetails);
                }
                catch 
                {
                }

                // Closing is attempted after the check, even when the check threw, and close
                // errors are ignored.
                try
                {
                    if (Close)
                        pdi.Close();
                }
                catch { }
            }
        }


        /// <summary>
        /// Detects if a document contains any kind of Javascript.
        /// </summary>
        /// <param name="activity">The current workflow activity.</param>
        /// <param name="modParams">Parameter overrides for the action.</param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{A7085990-737A-4791-8A0B-A39FE692AC82}", Category = "PDF", Subject = "Misc", Check = "Check for any Javascript", Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + ",show_ignored,hide_findings,save_result_to,report_text,save_details_to_file,save_success_to,save_error_to,ignore_js_leftovers", LicKey = "PDF")]
        public void FindAllJavaScript(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int implIndex = Extension.GetActionParamsIndex(activity, modParams);
            var parameters = activity.Implementations[implIndex].ActionParameters;

            string pdfcmd = Extension.GetParamResolved(P_PDF, parameters, modParams);
            string ignoreList = Extension.GetParam(P_IGNORE_FILE_LIST, parameters, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", parameters, modParams, "false"));
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", parameters, modParams, false, "false"));
            // With this set, only dictionaries that have a JS key count; AA and JavaScript entries
            // alone are ignored.
            bool ignoreEmptyLeftovers = Misc.BoolFromString(Extension.GetParamResolved("ignore_js_leftovers", parameters, modParams, false, "false"));
            string save_result_to = Extension.GetParamResolved("save_result_to", parameters, modParams, false, "").Trim();
            string report_text = Extension.GetParamResolved("report_text", parameters, modParams, false, "").Trim();
            // A file path. Each matching object's text form is appended to it as one line, so
            // repeated runs keep adding to the same file.
            string save_details_to = Extension.GetParamResolved("save_details_to_file", parameters, modParams, false, "").Trim();
            string save_success_to = Extension.GetParamResolved("save_success_to", parameters, modParams, false, "").Trim();
            string save_error_to = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "").Trim();

            if (!string.IsNullOrEmpty(save_error_to)) Extension.SetVariable(save_error_to, "");
            if (!string.IsNullOrEmpty(save_result_to)) Extension.SetVariable(save_result_to, "");
            // The same success and error preset pattern as the document-level check: "true" is
            // replaced by "false" only on the early exits below.
            if (!string.IsNullOrEmpty(save_success_to)) Extension.SetVariable(save_success_to, "true");
            if (IgnoreThisDocument(activity, implIndex, pdfcmd, ignoreList, showIgnored))
            {
                if (!string.IsNullOrEmpty(save_success_to))
                    Extension.SetVariable(save_success_to, "false");
                return;
            }
            if (!pdfcmd.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                if (!string.IsNullOrEmpty(save_success_to))
                    Extension.SetVariable(save_success_to, "false");
                return;
            }
            if (activity.IsTest) return;

            bool Close = false;
            var doc = LoadPDFDocument(pdfcmd, modParams, ref Close, true);
            if (doc == null)
            {
                Extension.HandleError(activity, implIndex, save_success_to, "", !hideFindings, "i18n_txt_rpt_pdf_corrupted_or_invalid".AddWrapperWithDefault("Document(s) could not be opened"), pdfcmd);
                if (!string.IsNullOrEmpty(save_error_to))
                    Extension.SetVariable(save_error_to, "Could not open document");
                return;
            }
            else if (doc is string && (doc as string).Equals("file not found"))
            {
                if (!string.IsNullOrEmpty(save_success_to))
                    Extension.SetVariable(save_success_to, "false");
                if (!string.IsNullOrEmpty(save_error_to))
                    Extension.SetVariable(save_error_to, "Could not open document");
                return;
            }
            else if (doc is PDFEx)
            {
                _pdfiumExtension.pdfium_FindAllJavaScript(activity, modParams);
                return;
            }
            else
            {
                var pdi = doc as PDIDocument;

                try
                {
                    bool foundSomething = false;

                    // The trailer's Size entry sets how many object numbers are scanned; if it is
                    // missing or not an integer, numObjects is 0 and the scan loop does nothing.
                    PDObject trailer = pdi.Navigator.GetObject("/Trailer");
                    PDObject sizeObj = trailer.IsDict() ? trailer.GetDict().Lookup("Size") : null;
                    // In the PDF cross-reference model, Size is one more than the highest object
                    // number, so object numbers 1 to Size-1 cover every object.
                    int numObjects = (sizeObj != null && sizeObj.IsInt()) ? sizeObj.GetInt() : 0;
                    Logger.Trace("Ref Table size: " + numObjects + "-" + (pdi as PDIDocument).Filename);

                    // The scan runs on a thread-pool thread so the caller can limit how long it
                    // waits: _me signals that the work began, _waitHandle signals that it finished
                    // and cts lets a timeout stop it.
                    Thread _me = null;
                    AutoResetEvent _waitHandle = new AutoResetEvent(false);
                    CancellationTokenSource cts = new CancellationTokenSource();
                    WaitCallback callback = (object oo) =>
                    {
                        // _me is published so the waiting thread knows the work item started and
                        // can cancel it on timeout.
                        _me = Thread.CurrentThread;
                        try
                        {
                            // Object 0 is skipped because it is the head of the free list in the
                            // cross-reference table. The token is checked before every object so a
                            // cancellation takes effect between objects.
                            for (int i = 1; i < numObjects && !cts.IsCancellationRequested; i++)
                            {
                                // Only generation 0 of each object number is looked up.
                                var haspdf = pdi.Navigator.GetObject(i, 0);
                                if (!haspdf.IsNull())
                                {
                                    if (haspdf.Source != null)
                                    {
                                        PDDictionary refDict = null;
                                        try
                                        {
                                            // Objects that are not dictionaries make GetDict fail
                                            // or return null and are skipped.
                                            refDict = haspdf.GetDict();
                                        }
                                        catch { }
                                        if (refDict != null)
                                        {
                                            // By default a dictionary counts if it has any of AA,
                                            // JS or JavaScript. For example a dictionary with only
                                            // an AA entry counts, but with ignore_js_leftovers set
                                            // it does not.
                                            bool containsJS = !(refDict.Lookup("AA").IsNull() && refDict.Lookup("JS").IsNull()) || !refDict.Lookup("JavaScript").IsNull();
                                            if (ignoreEmptyLeftovers)
                                            {
                                                // This replaces the broader test instead of
                                                // narrowing it, so only the JS key decides.
                                                containsJS = !refDict.Lookup("JS").IsNull();
                                            }
                                            if (containsJS)
                                            {
                                                foundSomething = true;
                                                if (!string.IsNullOrEmpty(save_details_to))
                                                {
                                                    try
                                                    {
                                                        // The object's string form is written, one line per
                                                        // hit, so the file lists every dictionary that
                                                        // matched.
                                                        File.AppendAllLines(save_details_to, new string[] { haspdf.ToString() });
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        Logger.Error("Could not save details to file " + save_details_to, e);
                                                        // A write failure stops the whole scan, but
                                                        // foundSomething is already true, so the document is
                                                        // still reported.
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Any exception inside the scan ends it early but is logged rather
                            // than thrown, so _waitHandle.Set below still runs.
                            Logger.Error(((pdi as PDIDocument).Filename));
                            Logger.Error("Error checking for JavaScript", e);
                        }

                        // Signalled on every path out of the work item, including cancellation and
                        // errors, which the waits below depend on.
                        _waitHandle.Set();
                    };

                    // The work item only starts once a pool thread is free; the polling loop below
                    // covers that delay.
                    ThreadPool.QueueUserWorkItem(callback);

                    int threadWaitMonitor = 0;
                    // Polls every 200 ms for up to 1000 rounds, about 200 seconds. If the thread
                    // never starts, the counter ends at 1001 and the else branch logs the error.
                    while (_me == null && threadWaitMonitor++ < 1000)
                        Thread.Sleep(200);

                    // The timeout clock starts only after the work item has begun, so time spent
                    // waiting for a pool thread is not counted.
                    if (threadWaitMonitor < 1000)
                    {
                        // The timeout scales with object count: 5000 objects with the default
                        // factor 10 give 50000 ms. Math.Max keeps it at least 1 ms when numObjects
                        // is 0.
                        if (!_waitHandle.WaitOne(TimeSpan.FromMilliseconds(Math.Max(1, numObjects * Extension.GetVariable<double>("r_pdf_javascript_timeout_factor", 10d)))))
                        {
                            Logger.Error("Timeout in JavaScript check: " + (pdi as PDIDocument).Filename);
                            try
                            {//Thread is pool thread that will remain pooled, so no need to call Interrupt() here
                                // The scan stops at its next object; it is awaited below so the
                                // document is not closed while still in use.
                                cts.Cancel();
                            }
                            catch { }
                            // This second wait has no timeout; after a cancel the scan stops at
                            // its next loop check and then signals.
                            _waitHandle.WaitOne();
                        }
                    }
                    else
                    {
                        // On this path the result, details and findings are still written from
                        // foundSomething, which is false if the scan has not run.
                        Logger.Error("Error waiting for thread being assigned from ThreadPool for JavaScript analysis");
                    }

                    // foundSomething is read after the wait, so on timeout it reflects only the
                    // objects scanned before the cancellation.
                    if (foundSomething && !string.IsNullOrEmpty(save_result_to)) Extension.SetVariable(save_result_to, "JavaScript");
                    // As with the other checks, only one of the two findings can fire; without
                    // report_text the PDF path is named.
                    if (foundSomething && !hideFindings && string.IsNullOrEmpty(report_text)) Extension.Finding(activity, implIndex, "Documents with Javascript", false, pdfcmd);
                    if (foundSomething && !hideFindings && !string.IsNullOrEmpty(report_text)) Extension.Finding(activity, implIndex, "Documents with Javascript", false, report_text);
                }
                catch (Exception e)
                {
                    Logger.Error("Error in JavaScript check", e);
                }

                // The close runs after the scan has signalled or been awaited on the normal paths,
                // and any close error is ignored.
                try
                {
                    if (Close)
                        pdi.Close();
                }
                catch { }
            }
        }


    }
}
