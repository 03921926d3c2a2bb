/*
 * Runs six workflow actions, each exported with metadata for the host, that read or change a PDF
 * through the Pdfium library. Each action follows the same order: read its parameters from the
 * activity's implementation entry, set its output variables to starting values, then return early
 * for ignored files, paths not ending in .pdf, or test runs. Next it takes the document that
 * modParams holds under P_PDFEX, or loads one itself and closes it when it finishes. Two actions
 * write to or remove from the document Info dictionary and set IsSaveRequired before closing. The
 * other four inspect the version, initial view, layout or linearization and report through
 * FindingPDF or output variables.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.XPath;
using Patagames.Pdf;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.Annotations;
using Patagames.Pdf.Net.BasicTypes;
using Patagames.Pdf.Net.Exceptions;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDFIUM
    {
        /// <summary>
        /// Writes one Info dictionary entry. Standard keys go through the document's typed
        /// properties, and any other name is stored as a raw string entry under exactly the name
        /// given.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{1EFF9A90-FAED-40A5-9DBD-810EE56086C8}",
            Category = "PDFIUM",
            Subject = "Misc",
            Check = "Add or modify Info dictionary item in PDF document",
            Parameters = "pdf,ignore_file_list,show_ignored,item_name,item_value,save_success_to,save_error_to,report_error",
            LicKey = "PDF")]
        public void pdfium_SetPDFInfoItem(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // The index picks which implementation entry supplies ActionParameters. The same index
            // goes to the ignore check, to HandleError and to FindingPDF, so every report ties
            // back to this entry.
            int myDictionaryIndex = Extension.GetActionParamsIndex(activity, modParams);
            var parameters = activity.Implementations[myDictionaryIndex].ActionParameters;

            string pdf = Extension.GetParamResolved(P_PDF, parameters, modParams);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, parameters, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", parameters, modParams, "false"));

            // Missing parameters fall back to the empty string, so a missing item_name becomes ""
            // after Trim. The name check further down catches that case.
            string itemName = Extension.GetParamResolved("item_name", parameters, modParams, false, "").Trim();
            string itemValue = Extension.GetParamResolved("item_value", parameters, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", parameters, modParams, false, "").Trim();
            string saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "").Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParam("report_error", parameters, modParams, "false"));

            // Success starts as "false", so every early return below leaves it false. It turns
            // "true" only once the item name has passed validation.
            if (!String.IsNullOrEmpty(saveSuccessTo))
                Extension.SetVariable<string>(saveSuccessTo, "false");
            // Ignore
            if (pdfium_IgnoreThisDocument(activity, myDictionaryIndex,
                true, pdf, ignoreFileList, showIgnored))
            {
                return;
            }
            // The match ignores case under the current culture. "Report.PDF" passes, while
            // "report.pdf.bak" ends the action silently, with no error reported.
            if (!pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }
            // A test run stops after the ignore and extension checks but before the name check, so
            // a missing item_name is never reported during a test.
            if (activity.IsTest)
            {
                return;
            }

            if (String.IsNullOrEmpty(itemName))
            {
                Extension.HandleError(activity, myDictionaryIndex, saveSuccessTo, saveErrorTo,
                    reportError, "Missing metadata item name");
                return;
            }

            // Success is set to "true" before the document is loaded. Later failures are passed to
            // HandleError, which receives the same saveSuccessTo variable name.
            if (!String.IsNullOrEmpty(saveSuccessTo))
                Extension.SetVariable<string>(saveSuccessTo, "true");
            PDFEx pdfex;
            // Ownership rule: a document found under P_PDFEX belongs to an enclosing step and is
            // left open here. A document loaded here sets disposeAfterFinish so that this method
            // closes it.
            bool disposeAfterFinish = false;
            // Try to load
            if (modParams == null ||
                !modParams.ContainsKey(P_PDFEX))
            {
                pdfex = pdfium_TryLoadPDF(pdf, modParams);
                disposeAfterFinish = true;
            }
            else
            {
                pdfex = (PDFEx)modParams[P_PDFEX].Value;
            }
            // A failed load shows up as a PdfiumDoc of null, not as an exception. The action then
            // reports the localized "could not be opened" text and writes a short message to
            // saveErrorTo.
            if (pdfex.PdfiumDoc == null)
            {
                Extension.HandleError(activity, myDictionaryIndex, saveSuccessTo, saveErrorTo,
                    reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdf);
                if (!String.IsNullOrEmpty(saveErrorTo))
                    Extension.SetVariable<string>(saveErrorTo, "Could not open document");
                return;
            }

            // The switch compares names exactly and with case. "Author" sets the typed property,
            // but "author" falls to default and becomes a separate raw key. Both "ModifyDate" and
            // "ModDate" map to ModificationDate.
            switch (itemName)
            {
                case "Author":
                    pdfex.PdfiumDoc.Author = itemValue;
                    break;
                case "CreationDate":
                    pdfex.PdfiumDoc.CreationDate = itemValue;
                    break;
                case "Creator":
                    pdfex.PdfiumDoc.Creator = itemValue;
                    break;
                case "Keywords":
                    pdfex.PdfiumDoc.Keywords = itemValue;
                    break;
                case "ModifyDate":
                case "ModDate":
                    pdfex.PdfiumDoc.ModificationDate = itemValue;
                    break;
                case "Producer":
                    pdfex.PdfiumDoc.Producer = itemValue;
                    break;
                case "Subject":
                    pdfex.PdfiumDoc.Subject = itemValue;
                    break;
                case "Title":
                    pdfex.PdfiumDoc.Title = itemValue;
                    break;
                default:
                    // Any other name, for example "Department" with value "Sales", is wrapped as a
                    // PDF string object and set into Info under that exact key.
                    var pdfTypeString = PdfTypeString.Create(itemValue, false, false);
                    pdfex.PdfiumDoc.Info.SetAt(itemName, pdfTypeString);
                    break;
            }

            // The flag is set even when the document is shared and this method will not close it,
            // so the change is marked for whichever step closes it later.
            pdfex.IsSaveRequired = true;
            try
            {
                // A failed save or dispose is reported through HandleError and does not abort the
                // workflow.
                if (disposeAfterFinish && !pdfex.Close(modParams))
                    Extension.HandleError(activity, myDictionaryIndex, saveSuccessTo, saveErrorTo,
                        reportError, "Error when saving modified PDF", pdf);
            }
            catch { }
        }


        /// <summary>
        /// Removes one raw key from the Info dictionary. Validation, success handling and loading
        /// follow the same order as the set action above.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{260FC28F-9E17-4253-945D-0F1E5694F245}",
            Category = "PDFIUM",
            Subject = "Misc",
            Check = "Remove Info dictionary item from PDF document",
            Parameters = "pdf,ignore_file_list,show_ignored,item_name,save_success_to,save_error_to,report_error",
            LicKey = "PDF")]
        public void pdfium_RemoveInfoItem(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // The index selects the implementation entry whose parameters apply, and it is passed
            // on to every error report.
            int myDictionaryIndex = Extension.GetActionParamsIndex(activity, modParams);
            var parameters = activity.Implementations[myDictionaryIndex].ActionParameters;

            string pdf = Extension.GetParamResolved(P_PDF, parameters, modParams);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, parameters, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", parameters, modParams, "false"));

            string itemName = Extension.GetParamResolved("item_name", parameters, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", parameters, modParams, false, "").Trim();
            string saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "").Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParam("report_error", parameters, modParams, "false"));

            // The success variable is set to "false" up front, so the ignore, extension, test and
            // missing-name exits all leave it false.
            if (!String.IsNullOrEmpty(saveSuccessTo))
                Extension.SetVariable<string>(saveSuccessTo, "false");
            // Ignore
            if (pdfium_IgnoreThisDocument(activity, myDictionaryIndex,
                true, pdf, ignoreFileList, showIgnored))
            {
                return;
            }
            if (!pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }
            if (activity.IsTest)
            {
                return;
            }

            // An empty or whitespace-only item_name is reported and the action ends before any
            // document is opened.
            if (String.IsNullOrEmpty(itemName))
            {
                Extension.HandleError(activity, myDictionaryIndex, saveSuccessTo, saveErrorTo,
                    reportError, "Missing metadata item name");
                return;
            }

            // Success becomes "true" before loading. Failures from here on are passed to
            // HandleError along with saveSuccessTo.
            if (!String.IsNullOrEmpty(saveSuccessTo))
                Extension.SetVariable<string>(saveSuccessTo, "true");
            PDFEx pdfex;
            // Loaded here means closed here. A document taken from modParams under P_PDFEX stays
            // open for the step that supplied it.
            bool disposeAfterFinish = false;
            // Try to load
            if (modParams == null ||
                !modParams.ContainsKey(P_PDFEX))
            {
                pdfex = pdfium_TryLoadPDF(pdf, modParams);
                disposeAfterFinish = true;
            }
            else
            {
                pdfex = (PDFEx)modParams[P_PDFEX].Value;
            }
            // A null PdfiumDoc means the load failed. The action reports it and writes "Could not
            // open document" to saveErrorTo when that variable name is set.
            if (pdfex.PdfiumDoc == null)
            {
                Extension.HandleError(activity, myDictionaryIndex, saveSuccessTo, saveErrorTo,
                    reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdf);
                if (!String.IsNullOrEmpty(saveErrorTo))
                    Extension.SetVariable<string>(saveErrorTo, "Could not open document");
                return;
            }

            // The key is looked up exactly as given after Trim. IsSaveRequired is set only when an
            // entry was actually removed.
            if (pdfex.PdfiumDoc.Info.ContainsKey(itemName))
            {
                pdfex.PdfiumDoc.Info.Remove(itemName);
                pdfex.IsSaveRequired = true;
            }
            else
            {
                // A missing key is reported through HandleError, but the action still continues to
                // the close step below without marking the document for saving.
                Extension.HandleError(activity, myDictionaryIndex, saveSuccessTo, saveErrorTo,
                    reportError, "Item not found: " + itemName, pdf);
            }
            try
            {
                // Close is called only for a document loaded here. A false result is reported as a
                // save error, and any exception it throws is swallowed.
                if (disposeAfterFinish && !pdfex.Close(modParams))
                    Extension.HandleError(activity, myDictionaryIndex, saveSuccessTo, saveErrorTo,
                        reportError, "Error when saving modified PDF", pdf);
            }
            catch { }
        }


        /// <summary>
        /// Works out the document's effective PDF version from the file header and the catalog's
        /// Version entry. It then checks that version against a comma-separated list of supported
        /// versions.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{514087F8-E687-44A1-9C45-13A6050E16F0}",
            Category = "PDFIUM",
            Subject = "Misc",
            Check = "Version Check",
            Parameters = "pdf,ignore_file_list,version_list,show_ignored,hide_findings,save_result_to,report_text,save_success_to,save_error_to",
            LicKey = "PDF")]
        public void pdfium_CheckVersion(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // The index selects this entry's parameters and tags every finding raised below.
            int myDictionaryIndex = Extension.GetActionParamsIndex(activity, modParams);
            var parameters = activity.Implementations[myDictionaryIndex].ActionParameters;

            string pdf = Extension.GetParamResolved(P_PDF, parameters, modParams);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, parameters, modParams, "");

            // version_list is split on commas later without trimming, so its entries must be
            // written without spaces, for example "1.4,1.5,1.6,1.7".
            string versionList = Extension.GetParamResolved("version_list", parameters, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", parameters, modParams, "false"));
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", parameters, modParams, false, "false"));
            string saveResultTo = Extension.GetParamResolved("save_result_to", parameters, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", parameters, modParams, false, "").Trim();
            string saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "").Trim();
            string reportText = Extension.GetParamResolved("report_text", parameters, modParams, false, "").Trim();
            // spec_versions is not in the exported Parameters list but is still read. Its default
            // pattern accepts "1.7" but rejects "2" or "1.7a", and it decides which version
            // sources count as valid.
            string specVersions = Extension.GetParamResolved("spec_versions", parameters, modParams, false, "^[0-9]+\\.[0-9]+$").Trim();
            // fallback_version is used only when neither the header nor the catalog gives a value
            // that matches spec_versions.
            string fallbackVersion = Extension.GetParamResolved("fallback_version", parameters, modParams, false, "").Trim();

            // The result and error variables are cleared and success starts as "true". Success is
            // turned to "false" on ignore, on the extension check, or on an unsupported version.
            if (!String.IsNullOrEmpty(saveResultTo))
                Extension.SetVariable<string>(saveResultTo, "");
            if (!String.IsNullOrEmpty(saveSuccessTo))
                Extension.SetVariable<string>(saveSuccessTo, "true");
            if (!String.IsNullOrEmpty(saveErrorTo))
                Extension.SetVariable<string>(saveErrorTo, "");
            // Ignore
            if (pdfium_IgnoreThisDocument(activity, myDictionaryIndex,
                false, pdf, ignoreFileList, showIgnored) ||
                !pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                if (!String.IsNullOrEmpty(saveSuccessTo))
                    Extension.SetVariable<string>(saveSuccessTo, "false");
                return;
            }
            // This is reached when the resolved spec_versions trims to empty. Whether the error is
            // reported depends on hide_findings, not on a report_error flag.
            if (String.IsNullOrEmpty(specVersions))
            {
                Extension.HandleError(activity, myDictionaryIndex, saveSuccessTo, saveErrorTo,
                    !hideFindings, "Missing value for spec_versions");
                return;
            }

            // A test run ends after the parameter checks and before any file access.
            if (activity.IsTest)
            {
                return;
            }

            PDFEx pdfex;
            // A document loaded here sets disposeAfterFinish. A shared document taken from P_PDFEX
            // is left open.
            bool disposeAfterFinish = false;
            // Try to load
            if (modParams == null ||
                !modParams.ContainsKey(P_PDFEX))
            {
                pdfex = pdfium_TryLoadPDF(pdf, modParams);
                disposeAfterFinish = true;
            }
            else
            {
                pdfex = (PDFEx)modParams[P_PDFEX].Value;
            }


            // headerProduced will hold the catalog's Version entry, or stay empty when the catalog
            // has none.
            string headerProduced = "";
            
            string headerVersion = "";
            try
            {
                // The first line of the file is read as text. For "%PDF-1.7", Substring(5) gives
                // "1.7". A null line or one shorter than five characters throws, which sends
                // control to the fallback below.
                using (StreamReader reader = File.OpenText(pdf))
                {
                    headerVersion = reader.ReadLine().Substring(5);
                }
            }
            catch
            {
                try
                {
                    // The library reports the version as an integer such as 17. The line below
                    // turns it into "1" + "." + "7" = "1.7". If PdfiumDoc is null the call throws,
                    // the exception is swallowed, and headerVersion stays empty.
                    headerVersion = pdfex.PdfiumDoc.Version.ToString();
                    headerVersion = headerVersion.Substring(0, 1) + "." + headerVersion.Substring(1);
                }
                catch { }
            }
            string correctVersion = "";

            // Without a loaded document there is no catalog to consult, so the header value is
            // taken as it is, without checking it against spec_versions.
            if (pdfex.PdfiumDoc == null)
            {
                correctVersion = headerVersion;
            }
            else
            {
                headerProduced = "";
                  
                //Look for Version in PDF Catalog Dictionary
                PdfTypeBase vs;
                // In the PDF standard, the catalog's Version entry can declare a later version
                // than the file header. That is why it is read and weighed against the header
                // below.
                if (pdfex.PdfiumDoc.Root.TryGetValue("Version", out vs))
                {
                    if (vs != null)
                    {
                        bool notString = false;
                        // The entry is tried first as a string and then as a name object, which is
                        // the type the PDF standard uses. If both conversions fail, headerProduced
                        // stays empty.
                        try
                        {
                            headerProduced = vs.As<PdfTypeString>().UnicodeString;

                        }
                        catch
                        {
                            notString = true;
                        }

                        if (notString)
                        {
                            try
                            {
                                headerProduced = vs.As<PdfTypeName>().Value;
                            }
                            catch
                            {
                            }
                        }
                        // The catalog value is disposed as soon as its text has been copied into
                        // headerProduced.
                        vs.Dispose();
                    }
                }
                // Decision table: if neither value matches, use the fallback or else the header.
                // If only the catalog value matches, use it. If only the header matches, use the
                // header. If both match, use the higher one.
                if (!Regex.IsMatch(headerVersion, specVersions) && !Regex.IsMatch(headerProduced, specVersions))
                {
                    if (!String.IsNullOrEmpty(fallbackVersion))
                    {
                        correctVersion = fallbackVersion;
                    }
                    else
                    {
                        correctVersion = headerVersion;
                    }
                }
                else
                if (!Regex.IsMatch(headerVersion, specVersions) && (Regex.IsMatch(headerProduced, specVersions)))
                {
                    correctVersion = headerProduced;
                }
                else
                if ((Regex.IsMatch(headerVersion, specVersions)) && (!Regex.IsMatch(headerProduced, specVersions)))
                {
                    correctVersion = headerVersion;
                }
                else
                {
                    // Both strings matched spec_versions, so they are parsed as System.Version.
                    // With header "1.4" and catalog "1.7", CompareTo returns -1 and "1.7" is
                    // chosen. With equal values the catalog string is used.
                    Version headerVersionV = new Version(headerVersion);
                    Version headerProducedV = new Version(headerProduced);
                    if (headerVersionV.CompareTo(headerProducedV) == 1)
                    {
                        correctVersion = headerVersion;
                    }
                    else
                    {
                        correctVersion = headerProduced;
                    }
                    
                }
            }
            

            // The owned document is closed before reporting, because everything reported below
            // depends only on correctVersion.
            try
            {
                if (disposeAfterFinish)
                    pdfex.Close(modParams);
            }
            catch { }

            // report_text is resolved again after the result variable is written, so the resolved
            // text reflects the newly stored version.
            if (!String.IsNullOrEmpty(saveResultTo))
            {
                Extension.SetVariable<string>(saveResultTo, correctVersion);
                reportText = Extension.GetParamResolved("report_text", parameters, modParams, false, "").Trim();
            }

            // The version must equal a list entry exactly. "1.7" passes against "1.4,1.7". An
            // empty correctVersion matches only when the list holds an empty entry, as in "1.7,".
            var suppVersions = versionList.Split(',');
            if (!suppVersions.Contains(correctVersion))
            {
                // The two finding calls exclude each other through reportText. The default finding
                // carries the file path and the version found, while a custom report_text replaces
                // both.
                if (!hideFindings &&
                    String.IsNullOrEmpty(reportText))
                    Extension.FindingPDF(activity, myDictionaryIndex, pdf, null, false, pdf, correctVersion);
                if (!hideFindings &&
                    !String.IsNullOrEmpty(reportText))
                    Extension.FindingPDF(activity, myDictionaryIndex, pdf, null, false, reportText);
                // Success turns "false" for an unsupported version even when hide_findings
                // suppresses the finding.
                if (!String.IsNullOrEmpty(saveSuccessTo))
                    Extension.SetVariable<string>(saveSuccessTo, "false");
            }
        }


        /// <summary>
        /// Checks the document's initial-view settings against an options string. It reports layout
        /// or magnification problems and a mismatch between bookmarks and the visibility of the
        /// bookmarks pane.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{C7E8A9D2-2288-4B07-8510-2FC6EE8BCE36}",
            Category = "PDFIUM",
            Subject = "Misc",
            Check = "Initial view",
            Parameters = "pdf,ignore_file_list,options,allow_single_page_layout,show_ignored,check_for_document_level_javascript,hide_findings,save_result_to,report_text,save_success_to,save_error_to",
            LicKey = "PDF")]
        public void pdfium_CheckInitialView(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // The index selects this entry's parameters and ties each finding to it.
            int myDictionaryIndex = Extension.GetActionParamsIndex(activity, modParams);
            var parameters = activity.Implementations[myDictionaryIndex].ActionParameters;

            string pdf = Extension.GetParamResolved(P_PDF, parameters, modParams);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, parameters, modParams);

            // options is tested with substring Contains. "no_bookmarks_pane" also contains
            // "bookmarks_pane", so the order of the branches below decides which check runs.
            string options = Extension.GetParam("options", parameters, modParams);
            bool allowSinglePageLayout = Misc.BoolFromString(Extension.GetParamResolved("allow_single_page_layout", parameters, modParams, true, "false"));
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", parameters, modParams, "false"));
            bool checkDocJS = Misc.BoolFromString(Extension.GetParam("check_for_document_level_javascript", parameters, modParams, "false"));
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", parameters, modParams, false, "false"));
            string saveResultTo = Extension.GetParamResolved("save_result_to", parameters, modParams, false, "").Trim();
            string reportText = Extension.GetParamResolved("report_text", parameters, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", parameters, modParams, false, "").Trim();
            string saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "").Trim();

            // Only the result variable is cleared here. The success variable is written only on
            // the ignore or non-PDF exit.
            if (!String.IsNullOrEmpty(saveResultTo))
                Extension.SetVariable<string>(saveResultTo, "");
            // Ignore
            if (pdfium_IgnoreThisDocument(activity, myDictionaryIndex,
                true, pdf, ignoreFileList, showIgnored) ||
                !pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                if (!String.IsNullOrEmpty(saveSuccessTo))
                    Extension.SetVariable<string>(saveSuccessTo, "false");
                return;
            }

            // A test run returns before any document is loaded.
            if (activity.IsTest)
            {
                return;
            }

            PDFEx pdfex;
            // A document loaded here is closed at the end. One supplied under P_PDFEX is left to
            // its owner.
            bool disposeAfterFinish = false;
            // Try to load
            if (modParams == null ||
                !modParams.ContainsKey(P_PDFEX))
            {
                pdfex = pdfium_TryLoadPDF(pdf, modParams);
                disposeAfterFinish = true;
            }
            else
            {
                pdfex = (PDFEx)modParams[P_PDFEX].Value;
            }
            // On a failed load, hide_findings decides whether the error is reported, and
            // saveErrorTo receives a short message.
            if (pdfex.PdfiumDoc == null)
            {
                Extension.HandleError(activity, myDictionaryIndex, saveSuccessTo, saveErrorTo,
                    !hideFindings, "Document could not be opened: " + pdf);
                if (!String.IsNullOrEmpty(saveErrorTo))
                    Extension.SetVariable<string>(saveErrorTo, "Could not open document");
                return;
            }

            // The helper returns one status string that the checks below scan for the word
            // "layout" and for bracketed markers about bookmarks.
            string state = pdfium_CheckMagnificationAndPageLayout(pdfex.PdfiumDoc, pdf, allowSinglePageLayout, checkDocJS);
            if (!String.IsNullOrEmpty(saveResultTo))
            {
                Extension.SetVariable<string>(saveResultTo, state);
                // report_text is resolved again after the state is stored, so a text that refers
                // to the result variable picks up the new value.
                reportText = Extension.GetParamResolved("report_text", parameters, modParams, false, "").Trim();
            }
            // A layout finding needs "layout" in both the state and the options. For example,
            // options "no_bookmarks_pane" alone never raises it.
            if (state.Contains("layout") && options.Contains("layout"))
            {
                if (!hideFindings &&
                    String.IsNullOrEmpty(reportText))
                    Extension.FindingPDF(activity, myDictionaryIndex, pdf, null, false, pdf, I18N.AddWrapper("i18n_txt_rpt_pdf_invalid_layout_or_magnification"));
                if (!hideFindings &&
                    !String.IsNullOrEmpty(reportText))
                    Extension.FindingPDF(activity, myDictionaryIndex, pdf, null, false, reportText);
            }
            // Only one bookmarks branch runs. Any options value containing "bookmarks_pane_always"
            // already matches the "bookmarks_pane" test, which raises the same finding.
            if (options.Contains("no_bookmarks_pane"))
            {
                if (state.Contains("[no_bookmarks_but_pane_visible]"))
                {
                    if (!hideFindings &&
                        String.IsNullOrEmpty(reportText))
                        Extension.FindingPDF(activity, myDictionaryIndex, pdf, null, false, pdf, I18N.AddWrapper("i18n_txt_rpt_pdf_bookmarks_panel_visible_but_should_not"));
                    if (!hideFindings &&
                        !String.IsNullOrEmpty(reportText))
                        Extension.FindingPDF(activity, myDictionaryIndex, pdf, null, false, reportText);
                }
            }
            else
            if (options.Contains("bookmarks_pane"))
            {
                if (state.Contains("[bookmarks_but_pane_not_visible]"))
                {
                    if (!hideFindings &&
                        String.IsNullOrEmpty(reportText))
                        Extension.FindingPDF(activity, myDictionaryIndex, pdf, null, false, pdf, I18N.AddWrapper("i18n_txt_rpt_pdf_bookmarks_panel_not_visible"));
                    if (!hideFindings &&
                        !String.IsNullOrEmpty(reportText))
                        Extension.FindingPDF(activity, myDictionaryIndex, pdf, null, false, reportText);
                }
            }
            else
            if (options.Contains("bookmarks_pane_always"))
            {
                if (state.Contains("[bookmarks_but_pane_not_visible]"))
                {
                    if (!hideFindings &&
                        String.IsNullOrEmpty(reportText))
                        Extension.FindingPDF(activity, myDictionaryIndex, pdf, null, false, pdf, I18N.AddWrapper("i18n_txt_rpt_pdf_bookmarks_panel_not_visible"));
                    if (!hideFindings &&
                        !String.IsNullOrEmpty(reportText))
                        Extension.FindingPDF(activity, myDictionaryIndex, pdf, null, false, reportText);
                }
            }

            // Only a document loaded by this method is closed, and exceptions from Close are
            // swallowed.
            try
            {
                if (disposeAfterFinish)
                    pdfex.Close(modParams);
            }
            catch { }
        }


        /// <summary>
        /// Copies the document's page layout, opening action and navigation mode into the requested
        /// variables, as returned by pdfium_GetMagnificationAndPageLayout.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{E383C202-992F-42BD-AF88-765C46AA21A0}",
            Category = "PDFIUM",
            Subject = "Misc",
            Check = "Get Layout and Magnification details",
            Parameters = "pdf,ignore_file_list,save_layout_to,save_magnification_to,show_ignored,save_navigationmode_to,save_success_to,save_error_to,report_error",
            LicKey = "PDF")]
        public void pdfium_GetLayoutAndMagnification(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // The index selects this entry's parameters and is passed to HandleError.
            int myDictionaryIndex = Extension.GetActionParamsIndex(activity, modParams);
            var parameters = activity.Implementations[myDictionaryIndex].ActionParameters;

            string pdf = Extension.GetParamResolved(P_PDF, parameters, modParams);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, parameters, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", parameters, modParams, "false"));
            string saveLayoutTo = Extension.GetParamResolved("save_layout_to", parameters, modParams, false, "").Trim();
            string saveMagnificationTo = Extension.GetParamResolved("save_magnification_to", parameters, modParams, false, "").Trim();
            string saveNavigationModeTo = Extension.GetParamResolved("save_navigationmode_to", parameters, modParams, false, "").Trim();
            // Unlike the other output names, save_success_to is read with GetParam rather than
            // GetParamResolved.
            string saveSuccessTo = Extension.GetParam("save_success_to", parameters, modParams, "").Trim();
            string saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "").Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", parameters, modParams, false, "false"));

            // Success starts as "false" and turns "true" only when all three values come back
            // non-empty.
            if (!String.IsNullOrEmpty(saveSuccessTo))
                Extension.SetVariable<string>(saveSuccessTo, "false");
            // Ignore
            if (pdfium_IgnoreThisDocument(activity, myDictionaryIndex,
                true, pdf, ignoreFileList, showIgnored) ||
                !pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                
                return;
            }

            // A test run returns before loading, so the output variables keep their earlier
            // contents.
            if (activity.IsTest)
            {
                return;
            }

            PDFEx pdfex;
            // disposeAfterFinish marks a document this method loaded and must close. A document
            // from P_PDFEX stays open.
            bool disposeAfterFinish = false;
            // Try to load
            if (modParams == null ||
                !modParams.ContainsKey(P_PDFEX))
            {
                pdfex = pdfium_TryLoadPDF(pdf, modParams);
                disposeAfterFinish = true;
            }
            else
            {
                pdfex = (PDFEx)modParams[P_PDFEX].Value;
            }
            // A null PdfiumDoc means loading failed. The report is shown only when report_error is
            // true.
            if (pdfex.PdfiumDoc == null)
            {
                Extension.HandleError(activity, myDictionaryIndex, saveSuccessTo, saveErrorTo,
                    reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdf);
                if (!String.IsNullOrEmpty(saveErrorTo))
                    Extension.SetVariable<string>(saveErrorTo, "Could not open document");

                return;
            }

            // The dictionary is read through its indexer, so the helper must supply the keys
            // "layout", "openaction" and "navigationtab", or a KeyNotFoundException follows.
            Dictionary<string, string> state = pdfium_GetMagnificationAndPageLayout(pdfex);
            
            if (!String.IsNullOrEmpty(saveLayoutTo))
                Extension.SetVariable<string>(saveLayoutTo, state["layout"]);
            
            if (!String.IsNullOrEmpty(saveMagnificationTo))
                Extension.SetVariable<string>(saveMagnificationTo, state["openaction"]);
                
            if (!String.IsNullOrEmpty(saveNavigationModeTo))
                Extension.SetVariable<string>(saveNavigationModeTo, state["navigationtab"]);            

            // Each value is stored whether empty or not, but success needs all three non-empty. An
            // empty navigationtab leaves success "false" even though the other two variables were
            // written.
            if (!String.IsNullOrEmpty(state["layout"]) && !String.IsNullOrEmpty(state["openaction"]) && !String.IsNullOrEmpty(state["navigationtab"]))
            {
                if (!String.IsNullOrEmpty(saveSuccessTo))
                    Extension.SetVariable<string>(saveSuccessTo, "true");
            }

            // Only an owned document is closed, and exceptions from Close are swallowed.
            try
            {
                if (disposeAfterFinish)
                    pdfex.Close(modParams);
            }
            catch { }
        }


        /// <summary>
        /// Decides whether the PDF is linearized for fast web view. It reads the first object in
        /// the raw file and checks its Linearized and L entries against the actual file size.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{1DF9EEB8-A85B-4BCF-A70D-5E901557265A}",
            Category = "PDFIUM",
            Subject = "Misc",
            Check = "Fast web view",
            Parameters = "pdf,ignore_file_list,show_ignored,hide_findings,save_result_to,report_text,save_success_to,save_error_to",
            LicKey = "PDF")]
        public void pdfium_CheckFastWebView(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // The index selects this entry's parameters and tags the finding.
            int myDictionaryIndex = Extension.GetActionParamsIndex(activity, modParams);
            var parameters = activity.Implementations[myDictionaryIndex].ActionParameters;

            string pdf = Extension.GetParamResolved(P_PDF, parameters, modParams);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, parameters, modParams);

            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", parameters, modParams, "false"));
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", parameters, modParams, false, "false"));
            string saveResultTo = Extension.GetParamResolved("save_result_to", parameters, modParams, false, "").Trim();
            string reportText = Extension.GetParamResolved("report_text", parameters, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", parameters, modParams, false, "").Trim();
            string saveErrorTo = Extension.GetParamResolved("save_error_to", parameters, modParams, false, "").Trim();

            // The result variable is cleared first. It becomes "true" or "false" only after a
            // document has loaded and been examined.
            if (!String.IsNullOrEmpty(saveResultTo))
                Extension.SetVariable<string>(saveResultTo, "");
            // Ignore
            if (pdfium_IgnoreThisDocument(activity, myDictionaryIndex,
                true, pdf, ignoreFileList, showIgnored) ||
                !pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            if (activity.IsTest)
            {
                return;
            }

            PDFEx pdfex;
            // A document loaded here is closed at the end. A shared one from P_PDFEX is not.
            bool disposeAfterFinish = false;
            // Try to load
            if (modParams == null ||
                !modParams.ContainsKey(P_PDFEX))
            {
                pdfex = pdfium_TryLoadPDF(pdf, modParams);
                disposeAfterFinish = true;
            }
            else
            {
                pdfex = (PDFEx)modParams[P_PDFEX].Value;
            }
            // When loading fails, hide_findings decides whether the error is reported, and
            // saveErrorTo gets a short message.
            if (pdfex.PdfiumDoc == null)
            {
                Extension.HandleError(activity, myDictionaryIndex, saveSuccessTo, saveErrorTo,
                    !hideFindings, "Document could not be opened: " + pdf);
                if (!String.IsNullOrEmpty(saveErrorTo))
                    Extension.SetVariable<string>(saveErrorTo, "Could not open document");
                return;
            }

            Boolean fastWebViewEnabled = false;
            fastWebViewEnabled = false;
            // The raw file is read by path. In a linearized file, the linearization dictionary is
            // the first object, normally on the third line after the header and the binary comment
            // line.
            StreamReader inputFile = new StreamReader(pdf);
            inputFile.ReadLine();        // PDF file header version
            inputFile.ReadLine();        // Binary file sequence.
            var line = inputFile.ReadLine(); // This is the line we may want to look at.
            inputFile.Close();
            // Either a line ending in "obj" or one starting like "43 0 obj <</Linearized 1 ..." is
            // accepted. The object number is the text before the first space, 43 in this example.
            if (line.EndsWith("obj") || Regex.IsMatch(line, "^[0-9]+ [0-9]+ obj"))
            { //Right line
                int objNum = -1;
                if (int.TryParse(line.Substring(0, line.IndexOf(" ")), out objNum))
                {
                    // The number read from the file is looked up in the document's indirect object
                    // list to get the parsed dictionary.
                    PdfIndirectList lst = PdfIndirectList.FromPdfDocument(pdfex.PdfiumDoc);
                    PdfTypeBase obj = lst[objNum];
                    if (obj.Is<PdfTypeDictionary>())
                    {
                        PdfTypeBase val;
                        if (obj.As<PdfTypeDictionary>().TryGetValue("Linearized", out val))
                        {
                            // The Linearized entry must be a number greater than zero. A missing
                            // or zero value leaves fastWebViewEnabled false.
                            if (val.Is<PdfTypeNumber>() && val.As<PdfTypeNumber>().IntValue > 0)
                            {
                                // L records the file length at the time of linearization. For
                                // example, L 1048576 must equal a file size of 1048576. Bytes
                                // appended later by an incremental update make the lengths differ,
                                // so the check fails.
                                if (obj.As<PdfTypeDictionary>().TryGetValue("L", out val))
                                {
                                    using (var stream = new FileStream(pdfex.File, FileMode.Open, FileAccess.Read, FileShare.Read))
                                    {
                                        if (val.Is<PdfTypeNumber>() && val.As<PdfTypeNumber>().IntValue == stream.Length)
                                        {
                                            fastWebViewEnabled = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // When the file is not linearized, the finding carries either the file path or the
            // custom report_text, and the result is "false".
            if (!fastWebViewEnabled)
            {
                if (!hideFindings &&
                    String.IsNullOrEmpty(reportText))
                    Extension.FindingPDF(activity, myDictionaryIndex, pdf, null, false, pdf);
                if (!hideFindings &&
                    !String.IsNullOrEmpty(reportText))
                    Extension.FindingPDF(activity, myDictionaryIndex, pdf, null, false, reportText);
                if (!String.IsNullOrEmpty(saveResultTo))
                    Extension.SetVariable<string>(saveResultTo, "false");
            }
            else
            {
                if (!String.IsNullOrEmpty(saveResultTo))
                    Extension.SetVariable<string>(saveResultTo, "true");
            }

            // The close step runs for an owned document after the result has been stored, and
            // exceptions from Close are swallowed.
            try
            {
                if (disposeAfterFinish)
                    pdfex.Close(modParams);
            }
            catch { }
        }
    }
}
