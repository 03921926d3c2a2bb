/*
 * Exposes PDF inspection steps to a workflow engine as MEF exports: reading the XMP metadata,
 * reading one Info dictionary item, testing for an AcroForm, reading a form field, testing for XFA
 * data and extracting the XFA dataset. Every export follows the same path. It resolves its
 * parameters from the activity's chosen implementation and writes defaults into its output
 * variables. It returns early for ignored files, names not ending in ".pdf" and test runs, then
 * opens the file through LoadPDFDocument. The loader's result picks the branch: null is a document
 * that could not be opened, the string "file not found" ends the step quietly, a PDFEx hands the
 * whole step to the PDFium extension, and anything else is cast to a PDIDocument and inspected.
 * The document is closed at the end only when the loader set doDispose to true. The Extension
 * helper and the PDFium fallback are the state shared by all of these methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml;
using Common.Logging;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.Automator
{
    /// <summary>
	/// Extension method for the YAPPPDI workflow
	/// </summary>
    public partial class WorkflowExtension_PDF
    {
        /// <summary>
        /// MEF fills the fields marked Import when this part is composed; the null initializers
        /// only hold until then.
        /// </summary>
        [Import]
        private System.ComponentModel.Composition.Hosting.CompositionContainer _myCC = null;
        [Import]
        private IProfileData _profileData = null;
        [Import]
        private IWorkflowRuntimeData _runtimeData = null;
        [Import]
        private ILicenseData _licenseData = null;

        /// <summary>
        /// Helper every export uses to read parameters, set workflow variables, raise findings and
        /// report errors; it is dereferenced without a null check, so it must be assigned before
        /// any export runs.
        /// </summary>
        private Globals.Extension Extension;

        /// <summary>
        /// CATEGORY is the Category value in each export attribute, and the P_ constants are
        /// parameter keys that appear both in the attribute Parameters lists and in the GetParam
        /// calls.
        /// </summary>
        private const string CATEGORY = "PDF";
        private const string P_PDF = "pdf";
        private const string P_PDIDOCUMENT = "pdidocument";
        private const string P_IGNORE_FILE_LIST = "ignore_file_list";
        private const string P_THRESHOLD = "threshold";
        private const string P_TYPE_LIST = "type_list";
        private const string P_LINK_TYPE = "link_type";

        /// <summary>
        /// Cache
        /// </summary>
        private Dictionary<int, Queue<PDICache>> _cachedPDIDocuments = null;

        /// <summary>
        /// Save totals of checks
        /// </summary>
        internal Dictionary<string, long[]> _linkTotals = null;

        /// <summary>
        /// List of documents not supported by PDFLib
        /// </summary>
        internal List<string> _corruptedOrInvalidPDFs = null;

        /// <summary>
        /// List to format additional hyperlink information
        /// </summary>
        internal Dictionary<string, List<LinkInfo>> _listHyperlinks = null;

        /// <summary>
        /// List to format additional bookmark information
        /// </summary>
        internal Dictionary<string, List<LinkInfo>> _listBookmarks = null;

        /// <summary>
        /// List to format additional annotation information
        /// </summary>
        internal Dictionary<string, List<LinkInfo>> _listAnnotations = null;

        /// <summary>
        /// Counter for ignored files
        /// </summary>
        internal Dictionary<string, int> _ignoredFilesCounters = null;

        /// <summary>
        /// Filter for ignored files
        /// </summary>
        internal Dictionary<string, string> _ignoredFilesFilters = null;

        /// <summary>
        /// List of list by config ev5_549 (for example 8_receipts_or_labels)
        /// </summary>
        internal List<string> _examinedFiles_ev5_549 = null;

        /// <summary>
        /// bookmark
        /// </summary>
        internal int _maxBookmarkCount = 0;

        /// <summary>
        /// job
        /// </summary>
        private static IFilterTextReader.Job _job = null;

        /// <summary>
        /// Fallback handling for documents opened by the PDFium engine
        /// </summary>
        private WorkflowExtension_PDFIUM _pdfiumExtension;

        /// <summary>
        /// List of fonts per document
        /// </summary>
        private Dictionary<string, List<Zalvavia.YAPP.Tools.FontsAnalyzer.FontInfo>> _listFonts;
    
          /// <summary>
        /// Method export PDF
        /// </summary>  
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{19003AB9-0390-46EF-8372-092683924DE4}",
            Category = CATEGORY,
            Subject = "Misc",
            Check = "Retrieve Metadata XMP from PDF document",
            Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + "," + "show_ignored" + "," + "save_value_to",
            LicKey = "PDF"
        )]
        public void GetPDFMetaData(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // The index picks which of the activity's implementations supplies the
            // ActionParameters list that every parameter lookup below reads from.
            int actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[actionParamsIndex].ActionParameters;
            string pdf = Extension.GetParamResolved(P_PDF, actionParams, modParams);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            string saveValueTo = Extension.GetParamResolved("save_value_to", actionParams, modParams).Trim();

            // The ignore check runs first and the || short-circuits, so an ignored file is handled
            // by IgnoreThisDocument even when it is not a PDF; the extension test ignores case, so
            // "A.PDF" passes and "a.pdfa" does not.
            if (IgnoreThisDocument(activity, actionParamsIndex, pdf, ignoreFileList, showIgnored) || !pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
                return;

            // Test activities stop here, after the parameters and the ignore list have been
            // evaluated but before any file is opened.
            if (activity.IsTest == true) return;

            bool doDispose = false;
            // doDispose is set by the loader; when it comes back false the document is not closed
            // by this method.
            object PDIDocument = LoadPDFDocument(pdf, modParams, ref doDispose, true);
            if (PDIDocument == null)
            {
                // Could not open this PDF document. PDFLib can't handle it properly
                Extension.HandleError(activity, actionParamsIndex, "", "", true, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdf);
                return;
            }
            else
            {
                // The loader returns this exact string for a missing file, and the step then ends
                // without any report.
                if ((PDIDocument is string) && (PDIDocument as string).Equals("file not found"))
                    return;

                if (PDIDocument is PDFEx)
                {
                    // The PDFium variant receives only the activity and parameters and reads
                    // everything again itself; the object loaded here is not passed on.
                    _pdfiumExtension.pdfium_GetPDFMetaData(activity, modParams);
                    return;
                }

                Zalvavia.YAPP.PDIDocument pdi = (Zalvavia.YAPP.PDIDocument)PDIDocument;

                // MetaData detection
                try
                {
                    // Looks up the Metadata entry of the document catalog, which in PDF holds the
                    // XMP packet as a stream.
                    Zalvavia.YAPP.PDObject cXmp = pdi.Navigator.GetObject("/Catalog").GetDict().Lookup("Metadata");
                    if (!cXmp.IsNull())
                    {
                        byte[] data = new byte[0];
                        int size = 0;
                        // The stream bytes are read into data by reference starting at offset 0.
                        size += cXmp.GetStream().GetData(ref data, size);

                        // XMP packets are XML text, so the bytes are decoded as UTF-8 into one
                        // string.
                        string xmp = System.Text.Encoding.UTF8.GetString(data);
                        // save_value_to is not cleared beforehand, so a document without a
                        // Metadata entry leaves the variable's earlier value untouched.
                        if (!string.IsNullOrEmpty(saveValueTo)) Extension.SetVariable<string>(saveValueTo, xmp);
                    }
                }
                catch (System.Exception ex)
                {
                    // Read errors are only logged, so the workflow sees no finding and the
                    // variable keeps its earlier value.
                    Logger.Error(handler => handler("Error in MetaData detection: {0}", pdi.Filename), ex);
                }
                try
                {
                    // A failure while closing is swallowed so it cannot turn a finished read into
                    // an error.
                    if (doDispose) pdi.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Method export PDF
        /// </summary> 
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{B2AB86CF-54A8-44A1-91C0-D7CA6F971010}",
            Category = CATEGORY,
            Subject = "Misc",
            Check = "Retrieve Info dictionary item from PDF document",
            Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + "," +
                "show_ignored" + "," +
                "save_value_to" + "," +
                "metadata_item_name" + "," +
                "save_success_to" + "," +
                "save_error_to" + "," +
                "report_error",
            LicKey = "PDF"
        )]
        public void GetPDFInfoItem(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[actionParamsIndex].ActionParameters;
            string pdf = Extension.GetParamResolved(P_PDF, actionParams, modParams);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            string saveValueTo = Extension.GetParamResolved("save_value_to", actionParams, modParams).Trim();
            string metadataItemName = Extension.GetParamResolved("metadata_item_name", actionParams, modParams).Trim();
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", actionParams, modParams).Trim();
            string saveErrorTo = Extension.GetParamResolved("save_error_to", actionParams, modParams).Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParam("report_error", actionParams, modParams, "false"));
            // Outputs are reset before the ignore and test checks, so even a skipped document
            // leaves success "false" and an empty value rather than results from an earlier run.
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "false");
            if (!string.IsNullOrEmpty(saveValueTo)) Extension.SetVariable(saveValueTo, "");

            if (IgnoreThisDocument(activity, actionParamsIndex, pdf, ignoreFileList, showIgnored) || !pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
                return;

            if (activity.IsTest == true) return;

            // A missing item name is reported through HandleError, which receives the success and
            // error variable names along with the report flag.
            if (string.IsNullOrEmpty(metadataItemName))
            {
                Extension.HandleError(activity, actionParamsIndex, saveSuccessTo, saveErrorTo, reportError, "Missing metadata item name");
                return;
            }

            // Load document
            bool doDispose = false;
            object PDIDocument = LoadPDFDocument(pdf, modParams, ref doDispose, true);
            if (PDIDocument == null)
            {
                // The error variable is passed empty here and written just below with a fixed
                // text, so it holds "Could not open document" rather than the reported message.
                Extension.HandleError(activity, actionParamsIndex, saveSuccessTo, "",
                    reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdf);
                if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, "Could not open document");
                return;
            }
            else
            {
                if ((PDIDocument is string) && (PDIDocument as string).Equals("file not found"))
                {
                    if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, "Could not open document");
                    return;
                }

                if (PDIDocument is PDFEx)
                {
                    _pdfiumExtension.pdfium_GetPDFInfoItem(activity, modParams);
                    return;
                }

                Zalvavia.YAPP.PDIDocument pdi = (Zalvavia.YAPP.PDIDocument)PDIDocument;

                string infoItem = "";

                // Success is written before the item is chosen, so for an unknown item name
                // HandleError runs after success has already been set to "true".
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");

                // Matching is exact and case-sensitive against the eight standard Info keys;
                // "author", for example, falls to the default branch and is reported as unknown.
                switch (metadataItemName)
                {
                    case "Author":
                        infoItem = pdi.Author;
                        break;
                    case "CreationDate":
                        infoItem = pdi.CreationDate;
                        break;
                    case "Creator":
                        infoItem = pdi.Creator;
                        break;
                    case "Keywords":
                        infoItem = pdi.Keywords;
                        break;
                    case "ModifyDate":
                        infoItem = pdi.ModifyDate;
                        break;
                    case "Producer":
                        infoItem = pdi.Producer;
                        break;
                    case "Subject":
                        infoItem = pdi.Subject;
                        break;
                    case "Title":
                        infoItem = pdi.Title;
                        break;
                    default:
                        infoItem = "";
                        Extension.HandleError(activity, actionParamsIndex, saveSuccessTo, saveErrorTo, reportError, "Unknown metadata item name");
                        break;
                }
                // An empty Info value is not written, so the variable keeps the empty string set
                // during the reset.
                if (!string.IsNullOrEmpty(saveValueTo) && !string.IsNullOrEmpty(infoItem)) Extension.SetVariable(saveValueTo, infoItem);

                try
                {
                    if (doDispose) pdi.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Method export PDF
        /// </summary>   
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{98BC3100-5602-478F-9863-766D9759BBCE}",
            Category = CATEGORY,
            Subject = "Misc",
            Check = "Check if document is AcroForm",
            Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + "," + "show_ignored" + "," + "save_result_to" + "," + "save_success_to" + "," + "report_errors" + "," + "save_errors_to" + "," + "without_fields",
            LicKey = "PDF"
        )]
        public void IsAcroForm(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[actionParamsIndex].ActionParameters;
            string pdf = Extension.GetParamResolved(P_PDF, actionParams, modParams);
            // When without_fields is true, an AcroForm entry in the catalog is enough for a
            // positive result; otherwise at least one page must also carry a field.
            bool without_fields = Misc.BoolFromString(Extension.GetParamResolved("without_fields", actionParams, modParams, false, "false"));
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            string saveResultTo = Extension.GetParamResolved("save_result_to", actionParams, modParams).Trim();
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", actionParams, modParams).Trim();
            string saveErrorsTo = Extension.GetParamResolved("save_errors_to", actionParams, modParams).Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved("report_errors", actionParams, modParams, false, "false"));
            // Both outputs start as "False"; the code below only ever raises them to "True", so
            // any early return leaves them false.
            if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo, bool.FalseString);
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);

            if (IgnoreThisDocument(activity, actionParamsIndex, pdf, ignoreFileList, showIgnored) || !pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
                return;

            if (activity.IsTest == true) return;

            Zalvavia.YAPP.PDIDocument pdi = null;
            bool doDispose = false;
            object PDIDocument = LoadPDFDocument(pdf, modParams, ref doDispose, true);
            if (PDIDocument == null)
            {
                Extension.HandleError(activity, actionParamsIndex, saveSuccessTo, "",
                    reportErrors, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdf);
                if (!string.IsNullOrEmpty(saveErrorsTo)) Extension.SetVariable(saveErrorsTo, "Could not open document");
                return;
            }
            else
            {
                if ((PDIDocument is string) && (PDIDocument as string).Equals("file not found"))
                {
                    if (!string.IsNullOrEmpty(saveErrorsTo)) Extension.SetVariable(saveErrorsTo, "Could not open document");
                    return;
                }

                if (PDIDocument is PDFEx)
                {
                    _pdfiumExtension.pdfium_IsAcroForm(activity, modParams);
                    return;
                }

                pdi = (Zalvavia.YAPP.PDIDocument)PDIDocument;

                try
                {

                    // The AcroForm entry is looked up on the catalog; without it the result stays
                    // "False", yet success is still set to "True" below.
                    if (!pdi.Navigator.GetObject("/Catalog/AcroForm").IsNull())
                    {
                        bool res = true;

                        if (!without_fields)
                        {
                            // With fields required, the result starts false and the page scan
                            // decides it.
                            res = false;
                            // Pages are scanned in order and the scan stops at the first page that
                            // has any field info; with three pages and fields first on page index
                            // 1, page index 2 is never read.
                            for (int page = 0; page < pdi.PageCount; page++)
                            {
                                Zalvavia.YAPP.PDIPage aPage = pdi.GetPage(page);

                                if (aPage.GetFieldInfo() != null && aPage.GetFieldInfo().Length > 0)
                                {
                                    // The loop body runs at most once: reaching the first element
                                    // is enough to prove the page has a field.
                                    foreach (Zalvavia.YAPP.PDFieldInfo anInfo in aPage.GetFieldInfo())
                                    {
                                        res = true;
                                        break;
                                    }
                                }

                                if (res)
                                    break;
                            }
                        }
                        if (res && !string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo, bool.TrueString);
                    }

                    if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
                }
                catch (System.Exception ex)
                {
                    // Any exception while navigating the document or its pages goes through
                    // HandleError, so success is not set to "True" for that document.
                    Extension.HandleError(activity, actionParamsIndex, saveSuccessTo, saveErrorsTo, reportErrors,
                        I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"),
                        ex
                    );
                }

                try
                {
                    // pdi is non-null at this point because the cast above succeeded, so the close
                    // is reached only for documents opened here.
                    if (doDispose) pdi.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Method export PDF
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{A8D38EAF-16BF-4529-8829-641EF22F0B2F}",
            Category = CATEGORY,
            Subject = "Misc",
            Check = "Read value from specific PDF form field",
            Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + "," + "show_ignored" + "," + "field_name" + "," + "save_value_to" + "," + "save_success_to" + "," + "error_message" + "," + "hide_findings",
            LicKey = "PDF"
        )]
        public void GetPDFFormFieldValue(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[actionParamsIndex].ActionParameters;
            string file = Extension.GetParamResolved(P_PDF, actionParams, modParams);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            // The field name and the two variable names are read with GetParam rather than
            // GetParamResolved.
            string fieldName = Extension.GetParam("field_name", actionParams, modParams, "");
            string saveValueTo = Extension.GetParam("save_value_to", actionParams, modParams, "").Trim();
            string saveSuccessTo = Extension.GetParam("save_success_to", actionParams, modParams, "").Trim();
            string errorMessage = Extension.GetParamResolved("error_message", actionParams, modParams, false, "");
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", actionParams, modParams, false, "false"));

            if (IgnoreThisDocument(activity, actionParamsIndex, file, ignoreFileList, showIgnored) || (!file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)))
                return;

            if (activity.IsTest == true) return;

            // An empty field name ends the step; a finding is raised only when a custom
            // error_message exists and findings are not hidden, with the translated read-error
            // label first and the custom text after it.
            if (string.IsNullOrEmpty(fieldName))
            {
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);
                if (!string.IsNullOrEmpty(errorMessage) && !hideFindings) Extension.Finding(activity, actionParamsIndex, I18N.AddWrapper("i18n_txt_rpt_pdf_error_reading_form_field"), false, errorMessage);
                return;
            }

            // Open PDF file

            Zalvavia.YAPP.PDIDocument pdi = null;
            bool doDispose = false;
            // Success is set to "False" before loading, so every early exit below leaves it false.
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);
            object PDIDocument = LoadPDFDocument(file, modParams, ref doDispose, true);
            if (PDIDocument == null)
            {
                // The failure is logged in every case, but the finding depends on hide_findings.
                Logger.Error(handler => handler.Invoke("Could not load document {0}", file));

                if (!hideFindings)
                    Extension.Finding(activity, actionParamsIndex, file, false,
                                I18N.AddWrapper("i18n_txt_rpt_pdf_form_not_readable"));

                return;
            }
            else
            {
                if ((PDIDocument is string) && (PDIDocument as string).Equals("file not found"))
                {
                    if (!hideFindings)
                        Extension.Finding(activity, actionParamsIndex, file, false,
                                    I18N.AddWrapper("i18n_txt_rpt_pdf_form_not_readable"));
                    return;
                }

                if (PDIDocument is PDFEx)
                {
                    _pdfiumExtension.pdfium_GetPDFFormFieldValue(activity, modParams);
                    return;
                }

                pdi = (Zalvavia.YAPP.PDIDocument)PDIDocument;

                // Search form field

                bool bFound = false;
                bool bHasFields = false;
                if (pdi != null)
                {
                    // When the document carries XFA data, the field is looked up only in the XFA
                    // dataset XML and the AcroForm page fields are not searched.
                    if (HasXfaData(pdi))
                    {
                        try
                        {
                            string xfaDataSetXml = XfaDataSet(pdi);
                            XmlDocument dataSetXml = new XmlDocument();
                            dataSetXml.LoadXml(xfaDataSetXml);
                            // Parsing succeeded, so the document counts as having fields even if
                            // the name is not found, which leads to the field-not-found finding
                            // rather than the no-fields one.
                            bHasFields = true;
                            XmlNode node = null;
                            try
                            {
                                // The XPath "//" plus the name selects the first element with that
                                // name anywhere in the dataset, e.g. "//Name" for field Name; a
                                // name that is not valid XPath throws, is swallowed, and leaves
                                // node null.
                                node = dataSetXml.SelectSingleNode("//" + fieldName);
                            }
                            catch
                            {
                            }

                            string val = node != null ? node.InnerText : "";
                            if (!string.IsNullOrEmpty(saveValueTo) && node != null) Extension.SetVariable(saveValueTo, val);
                            // Success mirrors whether an element was found, and the value variable
                            // is written only on a match.
                            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, node != null ? "true" : "false");

                            if (node != null) bFound = true;
                        }
                        catch
                        {
                            // Any failure getting or parsing the dataset makes the document count
                            // as having no fields, which routes it to the no-fields or not-a-form
                            // finding.
                            bHasFields = false;
                        }
                    }
                    else
                    {
                        // Pages are searched in order and the search stops at the first field
                        // whose name equals the requested one exactly (case-sensitive), so a later
                        // duplicate name is never read.
                        for (int page = 0; page < pdi.PageCount; page++)
                        {
                            Zalvavia.YAPP.PDIPage aPage = pdi.GetPage(page);

                            if (aPage.GetFieldInfo() != null && aPage.GetFieldInfo().Length > 0)
                            {
                                bHasFields = true;
                                foreach (Zalvavia.YAPP.PDFieldInfo aField in aPage.GetFieldInfo())
                                {
                                    if (!string.IsNullOrEmpty(aField.Name))
                                        if (aField.Name.Equals(fieldName))
                                        {
                                            string val = "";
                                            try
                                            {
                                                // A null field value, or any error while reading it
                                                // as Unicode, yields an empty string, which is still
                                                // written and still counts as found.
                                                val = aField.Value.IsNull() ? "" : aField.Value.GetUnicodeString();
                                            }
                                            catch
                                            {
                                            }
                                            if (val == null) val = "";
                                            if (!string.IsNullOrEmpty(saveValueTo)) Extension.SetVariable(saveValueTo, val);
                                            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
                                            bFound = true;
                                            break;
                                        }
                                }
                            }

                            if (bFound)
                                break;
                        }
                    }

                    // With no fields at all, the finding tells a form that has an AcroForm entry
                    // but no fields apart from a document that is not a form; a custom
                    // error_message replaces either text.
                    if (!bHasFields)
                    {
                        if (!pdi.Navigator.GetObject("/Catalog/AcroForm").IsNull())
                        {
                            if (!hideFindings)
                                Extension.Finding(activity, actionParamsIndex, file, false,
                                    string.IsNullOrEmpty(errorMessage) ? I18N.AddWrapper("i18n_txt_rpt_pdf_form_has_no_fields") : errorMessage);
                        }
                        else
                        {
                            if (!hideFindings)
                                Extension.Finding(activity, actionParamsIndex, file, false,
                                    string.IsNullOrEmpty(errorMessage) ? I18N.AddWrapper("i18n_txt_rpt_pdf_not_a_form") : errorMessage);
                        }
                    }
                    else
                    {
                        // The field name is appended directly to the translated not-found text; a
                        // custom error_message replaces the whole text.
                        if (!bFound && !hideFindings)
                            Extension.Finding(activity, actionParamsIndex, file, false,
                                string.IsNullOrEmpty(errorMessage) ? I18N.AddWrapper("i18n_txt_rpt_pdf_form_field_not_found") + fieldName : errorMessage);
                    }
                }

                try
                {
                    if (doDispose) pdi.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Method export PDF
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{A745D3BC-0583-4AAA-88CE-14B8D8B1FD38}",
            Category = CATEGORY,
            Subject = "Misc",
            Check = "Checks if a document contains XFA data",
            Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + "," + "show_ignored" + "," + "save_success_to" + "," + "save_result_to",
            LicKey = "PDF"
        )]
        public void HasXFAData(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[actionParamsIndex].ActionParameters;
            string file = Extension.GetParamResolved(P_PDF, actionParams, modParams);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            // This step resolves show_ignored, while the earlier steps read it with GetParam.
            bool showIgnored = Misc.BoolFromString(Extension.GetParamResolved("show_ignored", actionParams, modParams, false, "false"));
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", actionParams, modParams, false).Trim();
            string saveResultTo = Extension.GetParamResolved("save_result_to", actionParams, modParams, false).Trim();

            if (IgnoreThisDocument(activity, actionParamsIndex, file, ignoreFileList, showIgnored) || !file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
                return;

            if (activity.IsTest == true) return;

            // Unlike GetPDFInfoItem, the outputs are reset only after the ignore and test checks,
            // so skipped documents and test runs leave earlier values in place.
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);
            if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo, bool.FalseString);

            Zalvavia.YAPP.PDIDocument pdi;
            bool doDispose = false;
            object PDIDocument = LoadPDFDocument(file, modParams, ref doDispose, true);
            if (PDIDocument == null)
            {
                // Could not open this PDF document. PDFLib can't handle it properly
                Extension.HandleError(activity, actionParamsIndex, saveSuccessTo, "", false, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), file);
                return;
            }
            else
            {
                if ((PDIDocument is string) && (PDIDocument as string).Equals("file not found"))
                    return;

                if (PDIDocument is PDFEx)
                {
                    _pdfiumExtension.pdfium_HasXFAData(activity, modParams);
                    return;
                }

                pdi = (Zalvavia.YAPP.PDIDocument)PDIDocument;
                try
                {
                    // The result is written as bool.ToString, giving "True" or "False", and
                    // success is set only after that check returns.
                    if (!string.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo, HasXfaData(pdi).ToString());
                    if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
                }
                catch (System.Exception ex)
                {
                    // A failure is only logged, so success stays "False" from the reset and the
                    // result keeps its reset value.
                    Logger.Error(handler => handler.Invoke("Could not check for XFA data in document {0}", file), ex);
                }
                try
                {
                    if (doDispose) pdi.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Method export PDF
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{ADDEA975-3F7D-456C-8E9F-62697BE3EFFD}",
            Category = CATEGORY,
            Subject = "Misc",
            Check = "Retrieve XFA data (xml)",
            Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + "," + "show_ignored" + "," + "save_value_to_variable" + "," + "save_value_to_file" + "," + "save_success_to" + "," + "save_value_as_memory_xml",
            LicKey = "PDF"
        )]
        public void GetPDFXFAData(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[actionParamsIndex].ActionParameters;
            string file = Extension.GetParamResolved(P_PDF, actionParams, modParams);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParamResolved("show_ignored", actionParams, modParams, false, "false"));
            string saveValueTo = Extension.GetParamResolved("save_value_to_variable", actionParams, modParams, false).Trim();
            // The output file path is not trimmed, unlike the variable names.
            string saveValueToFile = Extension.GetParamResolved("save_value_to_file", actionParams, modParams, false);
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", actionParams, modParams, false).Trim();
            bool saveValueAsMemoryXml = Misc.BoolFromString(Extension.GetParamResolved("save_value_as_memory_xml", actionParams, modParams, false, "false"));

            if (IgnoreThisDocument(activity, actionParamsIndex, file, ignoreFileList, showIgnored) || !file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
                return;

            if (activity.IsTest == true) return;

            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.FalseString);
            if (!string.IsNullOrEmpty(saveValueTo)) Extension.SetVariable(saveValueTo, "");

            Zalvavia.YAPP.PDIDocument pdi;
            bool doDispose = false;
            object PDIDocument = LoadPDFDocument(file, modParams, ref doDispose, true);
            if (PDIDocument == null)
            {
                // Could not open this PDF document. PDFLib can't handle it properly
                Extension.HandleError(activity, actionParamsIndex, saveSuccessTo, "", false, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), file);
                return;
            }
            else
            {
                if ((PDIDocument is string) && (PDIDocument as string).Equals("file not found"))
                    return;

                if (PDIDocument is PDFEx)
                {
                    _pdfiumExtension.pdfium_GetPDFXFAData(activity, modParams);
                    return;
                }

                pdi = (Zalvavia.YAPP.PDIDocument)PDIDocument;

                string sXfaDataSetXml = null;
                try
                {
                    // A failure here leaves the XML null, so no output is written and success
                    // stays "False" from the reset.
                    sXfaDataSetXml = XfaDataSet(pdi);
                }
                catch (System.Exception ex)
                {
                    Logger.Error(handler => handler.Invoke("Could not retrieve XFA data from document {0}", file), ex);
                }

                // An empty dataset is treated the same as a failed read: nothing is written and
                // success stays false.
                if (!string.IsNullOrEmpty(sXfaDataSetXml))
                {
                    if (!string.IsNullOrEmpty(saveValueTo))
                    {
                        // In memory-XML mode three variables are written: for save_value_to "xfa",
                        // "xfa_pointer" and "xfa_" both hold the XML and "xfa" holds the text
                        // "xfa_pointer".
                        if (saveValueAsMemoryXml)
                        {
                            Extension.SetVariable(saveValueTo + "_pointer", sXfaDataSetXml);
                            Extension.SetVariable(saveValueTo, saveValueTo + "_pointer");
                            Extension.SetVariable(saveValueTo + "_", sXfaDataSetXml);
                        }
                        else Extension.SetVariable(saveValueTo, sXfaDataSetXml);
                    }

                    // Success is set before the file write, so a failed write still leaves it
                    // "True" and is only logged.
                    if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, bool.TrueString);
                    if (!string.IsNullOrEmpty(saveValueToFile))
                    {
                        try
                        {
                            // Save as XML file
                            StreamWriter writer = new StreamWriter(saveValueToFile);
                            writer.Write(sXfaDataSetXml);
                            writer.Flush();
                            writer.Close();
                        }
                        catch (System.Exception ex)
                        {
                            Logger.Error(handler => handler.Invoke("Error wrting to file {0}", saveValueToFile), ex);
                        }
                    }
                }
                try
                {
                    // The document is closed only when the loader reported that this call should
                    // dispose it, and close errors are swallowed.
                    if (doDispose) pdi.Close();
                }
                catch
                {
                }
            }
        }
    }
}
