/*
 * Implements PDF workflow actions for forms and XFA on top of the Pdfium bindings: checking
 * whether a document is an AcroForm, reading one field value, testing for and extracting XFA data,
 * and dumping all fields to XML. Each action reads its parameters and presets its result
 * variables. It returns early for ignored files, non-.pdf paths or test runs. Otherwise it reuses
 * a document passed in modParams under P_PDFEX, or loads one itself and closes only that one at
 * the end. Shared helpers inspect the catalog's AcroForm entry for fields and XFA data. A
 * recursive resource walker collects font names, subset flags and embedding flags per page, and a
 * locked per-file cache stores FontInfo entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Xml;
using System.IO;
using System.ComponentModel.Composition;
using Common.Logging;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.Automator;
using System.Windows;

using Patagames.Pdf;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.Annotations;
using Patagames.Pdf;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using Patagames.Pdf.Net.Exceptions;
using Zalvavia.YAPP;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDFIUM
    {
        /// <summary>
        /// Collects FontInfo for each font in a resource dictionary, first recursing into the
        /// Resources of each stream XObject. counter is shared by reference across the whole walk.
        /// The limit read from r_pdfium_max_resource_depth (default 300) therefore caps the total
        /// number of recursive calls, not only the nesting depth, so XObjects that refer to each
        /// other cannot recurse without end.
        /// </summary>
        private void ProcessResources(List<FontInfo> fonts, int pageIndex, PdfTypeDictionary dictRes, ref int counter)
        {
            // Only a direct XObject dictionary is walked here; each value that is a stream
            // contributes its own dictionary, and entries of other types are skipped.
            if (dictRes.TryGetValue("XObject", out var pdfBase))
            {
                if (pdfBase.Is<PdfTypeDictionary>())
                {
                    var dictXObjects = pdfBase.As<PdfTypeDictionary>();
                    foreach (PdfTypeBase pdfTypeBase in dictXObjects.Values)
                    {
                        if (pdfTypeBase.Is<PdfTypeStream>())
                        {
                            PdfTypeDictionary dictXObject = pdfTypeBase.As<PdfTypeStream>().Dictionary;
                            if (dictXObject.TryGetValue("Resources", out var pResources))
                            {
                                pResources = pResources.Resolve();
                                if (pResources.Is<PdfTypeDictionary>())
                                {
                                    // The post-increment compares the old count. With a limit of
                                    // 300, calls made while counter is 0 through 299 recurse, and
                                    // every later candidate is skipped. The variable is read again
                                    // for each candidate.
                                    if(counter++ < Extension.GetVariable<int>("r_pdfium_max_resource_depth", 300)) ProcessResources(fonts, pageIndex, pResources.As<PdfTypeDictionary>(), ref counter);
                                }
                                pResources.Dispose();
                            }
                            dictXObject.Dispose();
                        }
                        pdfTypeBase.Dispose();
                    }
                }
                pdfBase.Dispose();
            }
            // If the dictionary holds a nested Resources entry, the font lookup below uses that
            // dictionary instead of the one passed in.
            if (dictRes.TryGetValue("Resources", out var oResources))
            {
                oResources = oResources.Resolve();
                dictRes = oResources.As<PdfTypeDictionary>();
                oResources.Dispose();
            }

            // A Font entry that does not resolve to a dictionary ends the method, and no fonts are
            // added for this level.
            if (dictRes.TryGetValue("Font", out var oFonts))
            {
                oFonts = oFonts.Resolve();
                if (!oFonts.Is<PdfTypeDictionary>())
                {
                    oFonts.Dispose();
                    return;
                }
                foreach (string key in oFonts.As<PdfTypeDictionary>().Keys)
                {
                    PdfTypeDictionary df = null;
                    // A font entry whose lookup or conversion to a dictionary throws is skipped,
                    // and the rest of the list is still processed.
                    try
                    {
                        df = oFonts.As<PdfTypeDictionary>()[key].As<PdfTypeDictionary>();
                    }
                    catch
                    {
                        continue;
                    }

                    FontInfo fi = new FontInfo();
                    string name = "";
                    if (df.TryGetValue("BaseFont", out var pPontNameBase))
                    {
                        name = pPontNameBase.As<PdfTypeName>().Value;
                        // Subset fonts carry a six-character tag and a plus sign before the real
                        // name. "ABCDEF+Helvetica" has '+' at index 6, so it becomes "Helvetica"
                        // and is marked as a subset. A name of seven characters or fewer is kept
                        // as it is.
                        if (name.Length > 7 && name[6] == '+')
                        {
                            name = name.Substring(7);
                            fi.IsSubset = true;
                        }
                        fi.Name = name;
                        pPontNameBase.Dispose();
                    }
                    else if (df.TryGetValue("Name", out var pFontName))
                    {
                        fi.Name = pFontName.As<PdfTypeName>().Value;
                        pFontName.Dispose();
                    }
                    else
                    {
                        fi.Name = "";
                    }
                    PdfTypeDictionary pdfFont = df;
                    // For composite fonts the descriptor sits on the first descendant font.
                    // pdfFont moves to that dictionary only when the array is non-empty and its
                    // first element is a dictionary; otherwise the top-level font dictionary is
                    // kept.
                    if (df.TryGetValue("DescendantFonts", out var pDescendantFonts))
                    {
                        pDescendantFonts = pDescendantFonts.Resolve();
                        if (pDescendantFonts.Is<PdfTypeArray>() && pDescendantFonts.As<PdfTypeArray>().Count > 0 && pDescendantFonts.As<PdfTypeArray>()[0].Is<PdfTypeDictionary>())
                        {
                            pdfFont = pDescendantFonts.As<PdfTypeArray>()[0].As<PdfTypeDictionary>();
                        }
                        pDescendantFonts.Dispose();
                    }
                    if (pdfFont != null)
                    {
                        if (pdfFont.TryGetValue("FontDescriptor", out var pFontDescriptor))
                        {
                            pFontDescriptor = pFontDescriptor.Resolve();
                            if (pFontDescriptor.Is<PdfTypeDictionary>())
                            {
                                // Embedding is detected by the presence of any of the three PDF
                                // font file entries (FontFile, FontFile2, FontFile3) in the
                                // descriptor; their contents are never read.
                                if (pFontDescriptor.As<PdfTypeDictionary>().TryGetValue("FontFile", out var p))
                                {
                                    fi.IsEmbedded = true;
                                    p.Dispose();
                                }
                                if (pFontDescriptor.As<PdfTypeDictionary>().TryGetValue("FontFile2", out p))
                                {
                                    fi.IsEmbedded = true;
                                    p.Dispose();
                                }
                                if (pFontDescriptor.As<PdfTypeDictionary>().TryGetValue("FontFile3", out p))
                                {
                                    fi.IsEmbedded = true;
                                    p.Dispose();
                                }
                            }
                            pFontDescriptor.Dispose();
                        }
                    }
                    // pageIndex is stored exactly as the caller passed it; this method does no
                    // conversion to a 1-based number.
                    fi.Page = pageIndex;
                    pdfFont.Dispose();
                    df.Dispose();
                    fonts.Add(fi);
                    dictRes.Dispose();
                }
                oFonts.Dispose();
            }
        }

        /// <summary>
        /// Appends a FontInfo to the cached list for a file under ThisLock, creating the list on
        /// first use. Repeated entries for the same font are not filtered.
        /// </summary>
        private void pdfium_UpdateCachedFontsList(string file, FontInfo fontInfo)
        {
            lock (ThisLock)
            {
                if(!_listFontsPDFIUM.ContainsKey(file)) _listFontsPDFIUM.Add(file, new List<FontInfo>());
                _listFontsPDFIUM[file].Add(fontInfo);
            }
        }

        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{B292AEE2-DE53-4275-B227-E501E5818C6E}",
            Category = "PDFIUM",
            Subject = "Misc",
            Check = "Check if document is AcroForm",
            Parameters = "pdf,ignore_file_list,show_ignored,save_result_to,save_success_to,report_error,save_error_to,without_fields",
            LicKey = "PDF")]
        public void pdfium_IsAcroForm(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int indexAction = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[indexAction].ActionParameters;

            string file = Extension.GetParamResolved(P_PDF, actionParams, modParams, false);
            // without_fields makes a document whose catalog has an AcroForm entry count as a form
            // even when it lists no fields.
            bool without_fields = Misc.BoolFromString(Extension.GetParamResolved("without_fields", actionParams, modParams, false, "false"));

            string ignoreThisDocument = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));

            string saveResultTo = Extension.GetParamResolved("save_result_to", actionParams, modParams, false, "").Trim();
            string successTo = Extension.GetParamResolved("save_success_to", actionParams, modParams, false, "").Trim();
            string errorTo = Extension.GetParamResolved("save_error_to", actionParams, modParams, false, "").Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", actionParams, modParams, false, "false"));

            // The result is preset to False and success to True before any check, so ignored
            // files, non-.pdf paths and test runs leave these values as they are.
            if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo, bool.FalseString);
            if (!string.IsNullOrEmpty(successTo)) Extension.SetVariable(successTo, bool.TrueString);

            // The extension test is case-insensitive, so "Form.PDF" passes, while a path without a
            // .pdf ending returns silently.
            if (pdfium_IgnoreThisDocument(activity, indexAction, true, file, ignoreThisDocument, showIgnored)
                || !file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }


            // Test runs stop after the parameter checks without opening the document.
            if (activity.IsTest)   // test run
            {
                return;
            }

            PDFEx pex;
            bool autoClose = false;
            // A document passed in modParams under P_PDFEX is reused and left open for the caller.
            // Only a document loaded here sets autoClose, so it is closed at the end.
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                pex = pdfium_TryLoadPDF(file, modParams, true);
                autoClose = true;
            }
            else
            {
                pex = (PDFEx)modParams[P_PDFEX].Value;
            }
            // When loading fails, the error variable gets a fixed message in addition to the
            // HandleError call, and the result stays False.
            if (pex.PdfiumDoc == null)
            {
                Extension.HandleError(activity, indexAction, successTo, errorTo, reportError,
                    I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"),
                    file);
                if(!string.IsNullOrEmpty(errorTo)) Extension.SetVariable(errorTo, "Could not open document");
                return;
            }

            try
            {
                // Only the result variable is written on success. An exception from the check is
                // passed to HandleError together with the success and error variable names.
                if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo, pdfium_IsAcroForm(pex, without_fields).ToString());
            }
            catch (Exception ex)
            {
                Extension.HandleError(activity, indexAction, successTo, errorTo, reportError,
                    I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"), ex);
            }

            try
            {
                // Errors raised while closing are swallowed so they never surface as action
                // failures.
                if (autoClose) pex.Close(modParams);
            }
            catch { }
        }


        #region Form fields

        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{50BA4D80-9213-4396-94BC-69773C85AFF9}",
            Category = "PDFIUM",
            Subject = "Misc",
            Check = "Read value from specific PDF form field",
            Parameters = "pdf,ignore_file_list,show_ignored,field_name,save_value_to,save_success_to,error_message,hide_findings,save_error_to",
            LicKey = "PDF")]
        public void pdfium_GetPDFFormFieldValue(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int indexAction = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[indexAction].ActionParameters;

            string file = Extension.GetParamResolved(P_PDF, actionParams, modParams, false);
            string ignoreThisDocument = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            //
            string fieldName = Extension.GetParam("field_name", actionParams, modParams, "");
            // value holds the name of the variable that receives the field value, not the value
            // itself.
            string value = Extension.GetParam("save_value_to", actionParams, modParams, "").Trim();
            string successTo = Extension.GetParam("save_success_to", actionParams, modParams, "").Trim();
            string errorMessage = Extension.GetParamResolved("error_message", actionParams, modParams, false, "");
            bool hidefindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", actionParams, modParams, false, "false"));
            string errorTo = Extension.GetParamResolved("save_error_to", actionParams, modParams, false, "");
            //
            if (pdfium_IgnoreThisDocument(activity, indexAction, true, file, ignoreThisDocument, showIgnored)
                || !file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            if (activity.IsTest)   // test run
            {
                return;
            }

            // An empty field name ends the action with success False. A finding is raised only
            // when a custom error message is set and findings are not hidden.
            if (string.IsNullOrEmpty(fieldName))
            {
                if(!string.IsNullOrEmpty(successTo)) Extension.SetVariable(successTo, bool.FalseString);
                if(!string.IsNullOrEmpty(errorMessage) && !hidefindings) Extension.Finding(activity, indexAction, I18N.AddWrapper("i18n_txt_rpt_pdf_error_reading_form_field"), false, errorMessage);
                return;
            }

            PDFEx pex;
            bool autoClose = false;
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                pex = pdfium_TryLoadPDF(file, modParams, true);
                autoClose = true;
            }
            else
            {
                pex = (PDFEx)modParams[P_PDFEX].Value;
            }
            if (pex.PdfiumDoc == null)
            {
                Extension.HandleError(activity, indexAction, successTo, errorTo, !hidefindings, "Document could not be opened: " + file);
                if(!string.IsNullOrEmpty(errorTo)) Extension.SetVariable(errorTo, "Could not open document");
                return;
            }
            // Success is preset to False, so every path below that does not find the field leaves
            // it False.
            if(!string.IsNullOrEmpty(successTo)) Extension.SetVariable(successTo, bool.FalseString);
            bool bValue = false;
            bool hasForm = false;

            if (pex.PdfiumDoc != null)
            {
                // XFA takes precedence. A document with XFA data is searched in its XFA dataset
                // XML even if it also has AcroForm fields.
                if (pdfium_HasXfaData(pex))
                {
                    try
                    {
                        string xdpContent = pdfium_XfaDataSet(pex);
                        XmlDocument xdpDoc = new XmlDocument();
                        // A null resolver keeps XML loading from fetching external entities or
                        // DTDs.
                        xdpDoc.XmlResolver = null;
                        xdpDoc.LoadXml(xdpContent);
                        hasForm = true;
                        XmlNode formField = null;
                        try
                        {
                            // The field name is used as an element name anywhere in the tree:
                            // "Total" becomes "//Total", and the first match in document order
                            // wins. A name that is not valid XPath throws, is swallowed and counts
                            // as not found.
                            formField = xdpDoc.SelectSingleNode("//" + fieldName);
                        }
                        catch { }
                        string fieldval = formField != null ? formField.InnerText : "";
                        // The value variable is written only on a match, so a missing field keeps
                        // the variable's previous content.
                        if (!string.IsNullOrEmpty(value) && formField != null) Extension.SetVariable(value, fieldval);
                        if (!string.IsNullOrEmpty(successTo)) Extension.SetVariable(successTo, formField != null ? "true" : "false");
                        if (formField != null) bValue = true;
                    }
                    catch { hasForm = false; }
                }
                else if (pdfium_IsAcroForm(pex, false))
                {
                    hasForm = true;
                    foreach (PdfField m_Field in pex.Forms.InterForm.Fields)
                    {
                        // Matching is an exact, case-sensitive comparison of the fully qualified
                        // name. The first matching field stops the loop.
                        if (m_Field.FullName != null && m_Field.FullName.Equals(fieldName))
                        {
                            string strVal = "";
                            // If reading the value throws, the value falls back to empty, but the
                            // field still counts as found.
                            try
                            {
                                strVal = m_Field.Value == null ? "" : m_Field.Value;
                            }
                            catch { }
                            if (!string.IsNullOrEmpty(value)) Extension.SetVariable(value, strVal);
                            if (!string.IsNullOrEmpty(successTo)) Extension.SetVariable(successTo, bool.TrueString);
                            bValue = true;
                            break;
                        }
                    }
                }
                // hasForm is false when there is neither XFA nor an AcroForm with fields, or when
                // the XFA dataset failed to load. The permissive AcroForm check then chooses
                // between the "no fields" and "not a form" messages.
                if (!hasForm)
                {
                    if (pdfium_IsAcroForm(pex, true))
                    {
                        if(!hidefindings) Extension.Finding(activity, indexAction, file, false, string.IsNullOrEmpty(errorMessage) ? I18N.AddWrapper("i18n_txt_rpt_pdf_form_has_no_fields") : errorMessage);
                    }
                    else
                    {
                        if(!hidefindings) Extension.Finding(activity, indexAction, file, false, string.IsNullOrEmpty(errorMessage) ? I18N.AddWrapper("i18n_txt_rpt_pdf_not_a_form") : errorMessage);
                    }
                }
                else if (!bValue)
                {
                    // A form was found but not the field. The default message appends the field
                    // name directly to the localized text.
                    if (!hidefindings) Extension.Finding(activity, indexAction, file, false, string.IsNullOrEmpty(errorMessage) ? I18N.AddWrapper("i18n_txt_rpt_pdf_form_field_not_found") + fieldName : errorMessage);
                }
            }

            try
            {
                if (autoClose) pex.Close(modParams);
            }
            catch { }
        }

        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{66AF9EF5-84D5-434F-9C85-4897AC255110}",
           Category = "PDFIUM",
           Subject = "Misc",
           Check = "Checks if a document contains XFA data",
           Parameters = "pdf,ignore_file_list,show_ignored,save_success_to,save_result_to,report_error,save_error_to",
           LicKey = "PDF")]
        public void pdfium_HasXFAData(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int indexAction = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[indexAction].ActionParameters;

            string file = Extension.GetParamResolved(P_PDF, actionParams, modParams, false);

            string ignoreThisDocument = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParamResolved("show_ignored", actionParams, modParams, false, "false"));
            //
            string value = Extension.GetParamResolved("save_success_to", actionParams, modParams, false, "").Trim();
            string saveResultTo = Extension.GetParamResolved("save_result_to", actionParams, modParams, false, "").Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", actionParams, modParams, false, "false"));
            string errorTo = Extension.GetParamResolved("save_error_to", actionParams, modParams, false, "");
            //
            if (pdfium_IgnoreThisDocument(activity, indexAction, true, file, ignoreThisDocument, showIgnored)
                || !file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            if (activity.IsTest)   // test run
            {
                return;
            }

            // value holds the save_success_to variable name. Here both it and the result are
            // preset to False only after the ignore and test checks.
            if (!string.IsNullOrEmpty(value)) Extension.SetVariable(value, bool.FalseString);
            if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo, bool.FalseString);
            PDFEx pex;
            bool autoClose = false;
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                pex = pdfium_TryLoadPDF(file, modParams, true);
                autoClose = true;
            }
            else
            {
                pex = (PDFEx)modParams[P_PDFEX].Value;
            }
            if (pex.PdfiumDoc == null)
            {
                Extension.HandleError(activity, indexAction, value, errorTo, reportError,
                    I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"),
                    file);
                if (!string.IsNullOrEmpty(errorTo)) Extension.SetVariable(errorTo, "Could not open document");
                return;
            }
            try
            {
                // Success becomes True only once the check has run without throwing. If the check
                // throws, both variables keep False and the error goes to HandleError.
                if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo, pdfium_HasXfaData(pex).ToString());
                if (!string.IsNullOrEmpty(value)) Extension.SetVariable(value, bool.TrueString);
            }
            catch (Exception ex)
            {
                Extension.HandleError(activity, indexAction, value, errorTo, reportError, "Document could not be checked for XFA data: " + file, ex);
            }

            try
            {
                if (autoClose) pex.Close(modParams);
            }
            catch { }
        }

        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{3C696842-2343-472E-B123-7C640349EC6B}",
          Category = "PDFIUM",
          Subject = "Misc",
          Check = "Retrieve XFA data (xml)",
          Parameters = "pdf,ignore_file_list,show_ignored,save_value_to_variable,save_value_to_file,save_success_to,save_value_as_memory_xml,report_error,save_error_to",
          LicKey = "PDF")]
        public void pdfium_GetPDFXFAData(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int indexAction = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[indexAction].ActionParameters;

            string file = Extension.GetParamResolved(P_PDF, actionParams, modParams, false);

            string ignoreThisDocument = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParamResolved("show_ignored", actionParams, modParams, false, "false"));
            //
            string value = Extension.GetParamResolved("save_value_to_variable", actionParams, modParams, false, "").Trim();
            string saveValueToFile = Extension.GetParamResolved("save_value_to_file", actionParams, modParams, false, "");
            string successTo = Extension.GetParamResolved("save_success_to", actionParams, modParams, false, "").Trim();
            bool memoryXml = Misc.BoolFromString(Extension.GetParamResolved("save_value_as_memory_xml", actionParams, modParams, false, "false"));
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", actionParams, modParams, false, "false"));
            string errorTo = Extension.GetParamResolved("save_error_to", actionParams, modParams, false, "");
            //
            if (pdfium_IgnoreThisDocument(activity, indexAction, true, file, ignoreThisDocument, showIgnored)
                || !file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            if (activity.IsTest)   // test run
            {
                return;
            }

            // Success and the value variable are reset before loading, so every early exit below
            // leaves them False and empty.
            if (!string.IsNullOrEmpty(successTo)) Extension.SetVariable(successTo, bool.FalseString);
            if (!string.IsNullOrEmpty(value)) Extension.SetVariable(value, "");

            PDFEx pex;
            bool autoClose = false;
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                pex = pdfium_TryLoadPDF(file, modParams, true);
                autoClose = true;
            }
            else
            {
                pex = (PDFEx)modParams[P_PDFEX].Value;
            }
            if(pex.PdfiumDoc == null)
            {
                Extension.HandleError(activity, indexAction, successTo, errorTo, reportError,
                    I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"),
                    file);
                if (!string.IsNullOrEmpty(errorTo)) Extension.SetVariable(errorTo, "Could not open document");
                return;
            }

            // A document without XFA returns early, after closing a document this action
            // opened itself. Success stays False and the value variable
            // stays empty.
            if (!pdfium_HasXfaData(pex))
            {
                try
                {
                    if (autoClose) pex.Close(modParams);
                }
                catch { }
                return;
            }
            // A failure to read the dataset is only logged. xfaData stays null, and the action
            // ends with success False and the value variable empty.
            string xfaData = null;
            try
            {
                xfaData = pdfium_XfaDataSet(pex);
            }
            catch (Exception ccc)
            {
                Logger.Error(_ => _("Could not retrieve XFA data from document {0}", file), ccc);
            }
            if (!string.IsNullOrEmpty(xfaData))
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // With memory XML and value "xfa", three variables are set: "xfa_pointer" and
                    // "xfa_" both hold the XML, and "xfa" holds the name "xfa_pointer".
                    if (memoryXml)
                    {
                        Extension.SetVariable(value + "_pointer", xfaData);
                        Extension.SetVariable(value, value + "_pointer");
                        Extension.SetVariable(value + "_", xfaData);
                    }
                    else
                    {
                        Extension.SetVariable(value, xfaData);
                    }
                }
                // Success is set before the file write, so a failed write is only logged and does
                // not undo it.
                if (!string.IsNullOrEmpty(successTo)) Extension.SetVariable(successTo, bool.TrueString);

                if (!string.IsNullOrEmpty(saveValueToFile))
                {
                    try
                    {
                        // A StreamWriter built from a path overwrites any existing file and writes
                        // UTF-8.
                        StreamWriter sw = new StreamWriter(saveValueToFile);
                        sw.Write(xfaData);
                        sw.Flush();
                        sw.Close();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(_ => _("Error writing to file {0}", saveValueToFile), ex);
                    }
                }
            }

            try
            {
                if (autoClose) pex.Close(modParams);
            }
            catch { }
        }

        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{8794EDD7-889B-46BB-B516-CFFAF610AC4B}",
            Category = "PDFIUM",
            Subject = "Misc",
            Check = "Get all PDF form fields",
            Parameters = "pdf,ignore_file_list,show_ignored,save_to_var,save_to_file,save_success_to,error_message,report_error,save_error_to",
            LicKey = "PDF")]
        public void pdfium_GetAllPDFFormFields(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int indexAction = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[indexAction].ActionParameters;

            string file = Extension.GetParamResolved(P_PDF, actionParams, modParams, false);

            string ignoreThisDocument = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            //
            string saveToVar = Extension.GetParamResolved("save_to_var", actionParams, modParams, false, "").Trim();
            string saveToFile = Extension.GetParamResolved("save_to_file", actionParams, modParams, false, "").Trim();
            // errorMessage receives the save_success_to parameter and serves as the success
            // variable. It is preset to False once the document opens and set True after a
            // successful save to a file or a variable.
            string errorMessage = Extension.GetParamResolved("save_success_to", actionParams, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved("error_message", actionParams, modParams, false, "");
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", actionParams, modParams, false, "false"));
            string errorTo = Extension.GetParamResolved("save_error_to", actionParams, modParams, false, "");
            //
            if (pdfium_IgnoreThisDocument(activity, indexAction, true, file, ignoreThisDocument, showIgnored)
                || !file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }


            if (activity.IsTest)   // test run
            {
                return;
            }

            PDFEx pex;
            bool autoClose = false;
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                pex = pdfium_TryLoadPDF(file, modParams, true);
                autoClose = true;
            }
            else
            {
                pex = (PDFEx)modParams[P_PDFEX].Value;
            }

            if(pex.PdfiumDoc == null)
            {
                Extension.HandleError(activity, indexAction, errorMessage, errorTo, reportError,
                    I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"),
                    file);
                if (!string.IsNullOrEmpty(errorTo)) Extension.SetVariable(errorTo, "Could not open document");
                return;
            }

            if (!string.IsNullOrEmpty(errorMessage)) Extension.SetVariable(errorMessage, bool.FalseString);


            // The output XML starts as an empty root element. For AcroForms it is filled with
            // field entries, for XFA documents it is replaced by the dataset, and for documents
            // with neither it is written out empty.
            XmlDocument xdpDoc = new XmlDocument();
            xdpDoc.XmlResolver = null;
            xdpDoc.AppendChild(xdpDoc.CreateElement("root"));
            // Unlike the single-field reader, which checks XFA first, this action takes the
            // AcroForm path whenever fields exist.
            if (pdfium_IsAcroForm(pex, false))
            {
                Dictionary<string, Tuple<string, int, string>> dictionary = new Dictionary<string, Tuple<string, int, string>>();
                foreach (var pdfPage in pex.PdfiumDoc.Pages)
                {
                    // Fields are gathered through page controls, so a field with several widgets
                    // appears once per widget, each entry carrying its own page.
                    foreach (var pdfControl in pex.Forms.InterForm.GetPageControls(pdfPage))
                    {
                        if (pdfControl.Field != null)
                        {
                            PdfField m_Field = pdfControl.Field;
                            string sVal = "";
                            try
                            {
                                sVal = m_Field.Value == null ? "" : m_Field.Value;
                            }
                            catch { }
                            string partName = string.IsNullOrEmpty(m_Field.FullName) ? "?" : m_Field.FullName;
                            // A fresh GUID key for each entry means duplicate field names never
                            // collide. Pages are stored 1-based, so PageIndex 0 is written as page
                            // 1, and an empty full name is written as "?".
                            dictionary.Add(Guid.NewGuid().ToString(), new Tuple<string, int, string>(partName, pdfPage.PageIndex + 1, sVal));
                        }

                    }
                    pdfPage.Dispose();
                }

                foreach (var pair in dictionary)
                {
                    // Entries become XML only when a file or variable target is set. The shape is
                    // root, then field elements with page, name and value children, and characters
                    // not allowed in XML are replaced in the name and value.
                    if (!string.IsNullOrEmpty(saveToFile) || !string.IsNullOrEmpty(saveToVar))
                    {
                        var node = xdpDoc.DocumentElement.AppendChild(XmlHelper.Child(xdpDoc, "field", ""));
                        node.AppendChild(XmlHelper.Child(xdpDoc, "page", pair.Value.Item2.ToString()));
                        node.AppendChild(XmlHelper.Child(xdpDoc, "name", XmlHelper.ReplaceNonXmlChars(pair.Value.Item1)));
                        node.AppendChild(XmlHelper.Child(xdpDoc, "value", XmlHelper.ReplaceNonXmlChars(pair.Value.Item3)));
                    }
                }
            }
            else
            {
                if (pdfium_HasXfaData(pex))
                {
                    try
                    {
                        // LoadXml replaces the whole document, including the empty root, with the
                        // XFA dataset.
                        xdpDoc.LoadXml(pdfium_XfaDataSet(pex));
                    }
                    catch (Exception ex)
                    {
                        // If retrieval or parsing fails, HandleError is called and the action
                        // returns at once.
                        Extension.HandleError(activity, indexAction, errorMessage, errorTo, reportError, "XFA data could not be retrieved: " + file, ex);
                        return;
                    }
                }
            }

            if (!string.IsNullOrEmpty(saveToFile))
            {
                try
                {
                    // A failed save is only logged. Success then stays False unless the variable
                    // target below is set.
                    xdpDoc.Save(saveToFile);
                    if (!string.IsNullOrEmpty(errorMessage)) Extension.SetVariable(errorMessage, bool.TrueString);
                }
                catch(Exception ex) {
                    Logger.Error("Error saving form fields", ex);
                }
            }

            if (!string.IsNullOrEmpty(saveToVar))
            {
                // The variable gets the name of a second variable, saveToVar+"_", which holds the
                // XML text. For "fields", "fields" is set to "fields_" and "fields_" to the XML.
                Extension.SetVariable(saveToVar, saveToVar+"_");
                Extension.SetVariable(saveToVar+"_", xdpDoc.OuterXml);
                if (!string.IsNullOrEmpty(errorMessage)) Extension.SetVariable(errorMessage, bool.TrueString);
            }

            try
            {
                if (autoClose) pex.Close(modParams);
            }
            catch { }
        }


        #endregion



        #region Helper functions


        /// <summary>
        /// Reports XFA first from the form environment's HasXFAForm flag and, failing that, from
        /// the catalog: an AcroForm dictionary whose XFA entry resolves to an array or a stream,
        /// the two forms the PDF standard allows. A missing or non-dictionary AcroForm, or a
        /// missing XFA entry, yields false.
        /// </summary>
        private bool pdfium_HasXfaData(PDFEx pex)
        {
            if (pex.Forms != null && pex.Forms.InterForm != null && pex.Forms.InterForm.HasXFAForm) return true;
            if (pex.PdfiumDoc.Root.TryGetValue("AcroForm", out var pdfBase))
            {
                pdfBase = pdfBase.Resolve();
                if (!pdfBase.Is<PdfTypeDictionary>()) return false;
                if (pdfBase.As<PdfTypeDictionary>().TryGetValueEx("XFA", out var pdfBase2))
                {
                    pdfBase2 = pdfBase2.Resolve();
                    return pdfBase2.Is<PdfTypeArray>() || pdfBase2.Is<PdfTypeStream>();
                }
            }
            return false;
        }

        /// <summary>
        /// With allowWithoutFields true, the presence of an AcroForm entry in the catalog is
        /// enough. Otherwise the loaded form environment must list at least one field, so a
        /// document with an empty AcroForm counts as a form only in the permissive mode.
        /// </summary>
        private bool pdfium_IsAcroForm(PDFEx pex, bool allowWithoutFields)
        {
            if (pex.PdfiumDoc.Root.TryGetValue("AcroForm", out var pdfBase))
            {
                if(allowWithoutFields) return true;
                if (pex.Forms != null && pex.Forms.InterForm != null)
                {
                    if (pex.Forms.InterForm.Fields != null && pex.Forms.InterForm.Fields.Count > 0) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true only for an opened single-page document without detectable XFA for which
        /// IsCorrruptedXFA, applied to a second load of pex.File, returns true. When the caller
        /// passes null, a default identification list of two phrases is used. Any exception during
        /// the load or the check yields false.
        /// </summary>
        public bool pdfium_IsCorrruptedXFA(PDFEx pex, List<string> identificationXFA = null)
        {
            if (pex.PdfiumDoc == null) return false;
            if (pex.PdfiumDoc.Pages == null) return false;
            if (pex.PdfiumDoc.Pages.Count != 1) return false;
            if (pdfium_HasXfaData(pex)) return false;
            if (identificationXFA == null)
            {
                identificationXFA = new List<string>();
                identificationXFA.Add("Please wait...");
                identificationXFA.Add("viewer may not be able to display this type of document");
            }
            try
            {
                // The document is loaded again from its file path as a PDIDocument rather than
                // reusing the Pdfium document.
                PDIDocument d = PDIDocument.Load(pex.File, false, true);
                return IsCorrruptedXFA(d, identificationXFA);
            } catch { }
            return false;
        }

        #endregion
    }
}
