/*
 * Implements six PDF check actions that the workflow engine finds through the export attributes:
 * version, initial view, layout and magnification details, fast web view, corruption and
 * non-standard fonts. Each action reads its parameters from the activity implementation at the
 * resolved action index. It then skips ignored paths and paths not ending in ".pdf", and returns
 * in test mode before opening anything. Next it calls LoadPDFDocument, whose result can be null,
 * the string "file not found", a PDFEx that hands the whole action to the matching
 * _pdfiumExtension method, or a PDIDocument that is checked here. Results go to workflow variables
 * named by the save_*_to parameters, and findings go through Extension.FindingPDF with either
 * default arguments or the user's report_text. A document that LoadPDFDocument marks as standalone
 * is closed by the action, and the font check shares the path-keyed _listFonts cache with other
 * font actions.
 */
using Zalvavia.YAPP;
using Zalvavia.YAPP.Tools;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

using ZALVAVIA.Automator.Globals;
using OCP = ZALVAVIA.Automator.Globals.I18N;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDF
    {
        #region Action implementation methods

        /// <summary>
        /// Works out one effective PDF version from the file header and the catalog /Version entry,
        /// stores it in save_result_to, and reports a finding when it is not one of the
        /// comma-separated values in version_list.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{5697A3A8-B613-4244-8D74-96C0102B4921}",
            Category = "PDF",
            Subject = "Misc",
            Check = "Version Check",
            Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + ",version_list,show_ignored,hide_findings,save_result_to,report_text,save_success_to,save_error_to",
            LicKey = "PDF")]
        public void CheckVersion(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            //read parameters
            int actionIndex = Extension.GetActionParamsIndex(activity, modParams);
            // Parameters stored on the matching implementation are read alongside modParams by
            // every Extension.GetParam* call below, so actionIndex must be resolved first.
            Dictionary<string, ActionParam> parameters = activity.Implementations[actionIndex].ActionParameters;

            string pdf = Extension.GetParamResolved(P_PDF, parameters, modParams);
            string ignoreList = Extension.GetParam(P_IGNORE_FILE_LIST, parameters, modParams, ""); //don't parse this, not needed
            string version = Extension.GetParamResolved("version_list", parameters, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", parameters, modParams, "false"));
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", parameters, modParams, false, "false"));
            string saveResultToX = Extension.GetParamResolved("save_result_to", parameters, modParams, false).Trim();
            string saveSuccessToX = Extension.GetParamResolved("save_success_to", parameters, modParams, false).Trim();
            string saveErrorToX = Extension.GetParamResolved("save_error_to", parameters, modParams, false).Trim();
            string reportText = Extension.GetParamResolved("report_text", parameters, modParams, false).Trim(); //*asterisk

            // spec_versions is read even though the export attribute does not list it. It defaults
            // to a pattern that accepts only "major.minor" strings such as "1.7", and it decides
            // whether the header and catalog values count as usable versions.
            string specificationVersions = Extension.GetParamResolved("spec_versions", parameters, modParams, false, "^[0-9]+\\.[0-9]+$").Trim(); //text mode
            // fallback_version is used only when neither the header value nor the catalog value
            // matches spec_versions.
            string fallbackVersion = Extension.GetParamResolved("fallback_version", parameters, modParams, false).Trim(); //text mode
            //initialize custom variables
            if (!string.IsNullOrEmpty(saveResultToX)) Extension.SetVariable(saveResultToX, "");
            // Success starts as "true" and is turned to "false" for ignored documents, non-.pdf
            // paths and version mismatches; the error branches set it through HandleError or
            // explicitly.
            if (!string.IsNullOrEmpty(saveSuccessToX)) Extension.SetVariable(saveSuccessToX, "true");
            if (!string.IsNullOrEmpty(saveErrorToX)) Extension.SetVariable(saveErrorToX, "");

            //start logic
            if (IgnoreThisDocument(activity, actionIndex, pdf, ignoreList, showIgnored))
            {
                // move on to next PDF document and skip the rest of the loop
                if (!string.IsNullOrEmpty(saveSuccessToX)) Extension.SetVariable(saveSuccessToX, "false"); //initialized with success
            }
            else if (!pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                // A path without the ".pdf" extension gives no finding but still counts as not
                // successful.
                if (!string.IsNullOrEmpty(saveSuccessToX)) Extension.SetVariable(saveSuccessToX, "false"); //initialized with success
            }
            else
            {
                // The empty-pattern check comes before the test-mode return, so a misconfigured
                // action is reported even in test runs.
                if (string.IsNullOrEmpty(specificationVersions))
                {
                    Extension.HandleError(activity, actionIndex, saveSuccessToX, saveErrorToX, !hideFindings, "Missing value for spec_versions", null);
                    return;
                }

                // Test mode stops here, after parameter validation and before any file access.
                if (activity.IsTest)
                    return;

                PDIDocument document;
                bool standalonePDIdocument = false;
                // standalonePDIdocument is set through ref and tells the code whether it must
                // close the document itself at the end.
                var oPDFDoc = LoadPDFDocument(pdf, modParams, ref standalonePDIdocument, true);
                if (null == oPDFDoc)
                {
                    // HandleError gets an empty error variable name here, and the error variable
                    // is then set to its own fixed text on the next line.
                    Extension.HandleError(activity, actionIndex, saveSuccessToX, "", !hideFindings, OCP.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdf);
                    if (!string.IsNullOrEmpty(saveErrorToX)) Extension.SetVariable(saveErrorToX, "Could not open document");
                    return;
                }
                else if (oPDFDoc is string && (oPDFDoc as string).Equals("file not found"))
                {
                    // A missing file gives no finding; it only marks the variables as failed.
                    if (!string.IsNullOrEmpty(saveSuccessToX)) Extension.SetVariable(saveSuccessToX, "false");
                    if (!string.IsNullOrEmpty(saveErrorToX)) Extension.SetVariable(saveErrorToX, "Could not open document");
                    return;
                }
                else if (oPDFDoc is PDFEx)
                {
                    // The pdfium-based method reruns the whole action with the same activity and
                    // modParams, so nothing computed here is passed on.
                    _pdfiumExtension.pdfium_CheckVersion(activity, modParams);
                    return; // done
                }

                document = (PDIDocument)oPDFDoc;

                string versionM = "";
                string versionN = "";
                try
                {
                    using (StreamReader reader = File.OpenText(pdf))
                    {
                        // Takes the header version as the text after the first five characters of
                        // the first line, so "%PDF-1.7" gives "1.7". If reading fails or the line
                        // is too short, the exception leads to the document's own Version
                        // property, and if that also throws, versionN stays "".
                        versionN = reader.ReadLine().Substring(5);
                    }
                }
                catch
                {
                    try
                    {
                        versionN = document.Version;
                    }
                    catch { }
                }
                // Stays "" until one of the branches below picks a value.
                string version_info = "";
                // The catalog /Version entry can declare a newer version than the header. A
                // missing or null entry leaves versionM as "", and a null name is also turned into
                // "" so Regex.IsMatch always gets a string.
                if (null != document.Navigator.GetObject("/Catalog/Version") && !document.Navigator.GetObject("/Catalog/Version").IsNull())
                {
                    versionM = document.Navigator.GetObject("/Catalog/Version").GetName();
                    if (null == versionM)
                        versionM = "";
                }

                // Neither value matches: the fallback is used if it is set, otherwise the raw
                // header text. For example, header "" and catalog "" with fallback "1.4" give
                // "1.4", and with no fallback they give "".
                if (!Regex.IsMatch(versionN, specificationVersions) && !Regex.IsMatch(versionM, specificationVersions))
                {
                    if (!string.IsNullOrEmpty(fallbackVersion))
                    {
                        version_info = fallbackVersion;
                    }
                    else
                    {
                        version_info = versionN;
                    }
                }
                else if (!Regex.IsMatch(versionN, specificationVersions) && Regex.IsMatch(versionM, specificationVersions))
                {
                    // Only the catalog value is a valid version, so it wins over a header that
                    // does not match the pattern.
                    version_info = versionM;
                }
                else if (Regex.IsMatch(versionN, specificationVersions) && !Regex.IsMatch(versionM, specificationVersions))
                {
                    // Only the header matches, for example header "1.6" with no catalog entry, so
                    // "1.6" is used.
                    version_info = versionN;
                }
                else
                {
                    // Both values match, so they are compared as System.Version. For example,
                    // header "1.4" and catalog "1.7" give "1.7", and on a tie the catalog string
                    // is used.
                    Version v1 = new Version(versionN);
                    Version v2 = new Version(versionM);
                    if (v1.CompareTo(v2) == 1)
                    {
                        version_info = versionN;
                    }
                    else
                    {
                        version_info = versionM;
                    }
                }

                // The document is closed before variables and findings are written, because those
                // steps only need version_info. Close errors are ignored.
                try { if (standalonePDIdocument) document.Close(); } catch { }

                if (!string.IsNullOrEmpty(saveResultToX))
                {
                    Extension.SetVariable(saveResultToX, version_info);
                    // report_text is resolved again after the variable is set, so variable
                    // references inside it see the version just stored.
                    reportText = Extension.GetParamResolved("report_text", parameters, modParams, false).Trim(); //*asterisk
                }

                // version_list is split on commas with no trimming and must match exactly. With
                // "1.4,1.7" the value "1.7" passes, but with "1.4, 1.7" it would not, because the
                // entry is " 1.7".
                if (!version.Split(',').Contains(version_info))
                {
                    if (!hideFindings && string.IsNullOrEmpty(reportText))
                        Extension.FindingPDF(activity, actionIndex, pdf, null, false, new string[] { pdf, version_info });
                    if (!hideFindings && !string.IsNullOrEmpty(reportText))
                        Extension.FindingPDF(activity, actionIndex, pdf, null, false, new string[] { reportText });

                    // A mismatch only clears the success flag; the error variable keeps its
                    // initial "".
                    if (!string.IsNullOrEmpty(saveSuccessToX)) Extension.SetVariable(saveSuccessToX, "false"); //suceeded with false result now hard error but just report it
                }
            }
        }

        /// <summary>
        /// Checks the initial view settings with CheckMagnificationAndPageLayout, which returns a
        /// string of markers, and reports the markers selected by the "options" text. Both strings
        /// are matched by substring.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{7BAF1E69-2E61-4770-8A88-838E8C555ECC}",
            Category = "PDF",
            Subject = "Misc",
            Check = "Initial view",
            Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + ",options,allow_single_page_layout,show_ignored,check_for_document_level_javascript,hide_findings,save_result_to,report_text",
            LicKey = "PDF")]
        public void CheckInitialView(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            //read parameters
            int actionIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> parameters = activity.Implementations[actionIndex].ActionParameters;

            string pdf = Extension.GetParamResolved(P_PDF, parameters, modParams);
            string ignoreList = Extension.GetParam(P_IGNORE_FILE_LIST, parameters, modParams); //don't parse this, not needed
            string options = Extension.GetParam("options", parameters, modParams);
            // allow_single_page_layout and check_for_document_level_javascript are passed on to
            // CheckMagnificationAndPageLayout and are not used here.
            bool allowSinglePageLayout = Misc.BoolFromString(Extension.GetParamResolved("allow_single_page_layout", parameters, modParams, true, "false"));
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", parameters, modParams, "false"));
            bool checkForDocumentLevelJavaScript = Misc.BoolFromString(Extension.GetParam("check_for_document_level_javascript", parameters, modParams, "false"));
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", parameters, modParams, false, "false"));
            string saveResultToX = Extension.GetParamResolved("save_result_to", parameters, modParams, false).Trim();
            string reportText = Extension.GetParamResolved("report_text", parameters, modParams, false).Trim(); //*asterisk

            //initialize custom variables
            if (!string.IsNullOrEmpty(saveResultToX)) Extension.SetVariable(saveResultToX, "");

            //start logic

            if (IgnoreThisDocument(activity, actionIndex, pdf, ignoreList, showIgnored))
            {
                // move on to next PDF document and skip the rest of the loop
            }
            else if (!pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
            }
            else
            {
                // Test mode returns before the file is opened, so in test runs the result variable
                // keeps its empty value.
                if (activity.IsTest)
                    return;

                PDIDocument document;
                bool standalonePDIdocument = false;
                var oPDFDoc = LoadPDFDocument(pdf, modParams, ref standalonePDIdocument, true);
                if (null == oPDFDoc)
                {
                    // This action sets no success or error variables, so HandleError gets empty
                    // names and only a finding is reported, unless findings are hidden.
                    Extension.HandleError(activity, actionIndex, "", "", !hideFindings, OCP.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdf);
                    return;
                }
                else if (oPDFDoc is string && (oPDFDoc as string).Equals("file not found"))
                {
                    return;
                }
                else if (oPDFDoc is PDFEx)
                {
                    _pdfiumExtension.pdfium_CheckInitialView(activity, modParams);
                    return; // done
                }

                document = (PDIDocument)oPDFDoc;

                // The markers returned here, such as "layout", "[no_bookmarks_but_pane_visible]"
                // and "[bookmarks_but_pane_not_visible]", are stored in save_result_to as one
                // string before any finding is written.
                string items = CheckMagnificationAndPageLayout(document, pdf, allowSinglePageLayout, checkForDocumentLevelJavaScript);
                if (!string.IsNullOrEmpty(saveResultToX))
                {
                    Extension.SetVariable(saveResultToX, items);
                    reportText = Extension.GetParamResolved("report_text", parameters, modParams, false).Trim(); //*asterisk
                }

                // A layout or magnification finding needs the marker in the result and "layout" in
                // the options text; either one alone reports nothing.
                if (items.Contains("layout") && options.Contains("layout"))
                {
                    if (!hideFindings && string.IsNullOrEmpty(reportText))
                        Extension.FindingPDF(activity, actionIndex, pdf, null, false, new string[] { pdf, OCP.AddWrapper("i18n_txt_rpt_pdf_invalid_layout_or_magnification") });
                    if (!hideFindings && !string.IsNullOrEmpty(reportText))
                        Extension.FindingPDF(activity, actionIndex, pdf, null, false, new string[] { reportText });
                }

                // "no_bookmarks_pane" must be tested before "bookmarks_pane" because it contains
                // that text as a substring. Only one of the three bookmark branches runs.
                if (options.Contains("no_bookmarks_pane"))
                {
                    if (items.Contains("[no_bookmarks_but_pane_visible]"))
                    {
                        if (!hideFindings && string.IsNullOrEmpty(reportText))
                            Extension.FindingPDF(activity, actionIndex, pdf, null, false, new string[] { pdf, OCP.AddWrapper("i18n_txt_rpt_pdf_bookmarks_panel_visible_but_should_not") });
                        if (!hideFindings && !string.IsNullOrEmpty(reportText))
                            Extension.FindingPDF(activity, actionIndex, pdf, null, false, new string[] { reportText });
                    }
                }
                else if (options.Contains("bookmarks_pane"))
                {
                    // Requires a document that has bookmarks while the pane is not set to show.
                    if (items.Contains("[bookmarks_but_pane_not_visible]"))
                    {
                        if (!hideFindings && string.IsNullOrEmpty(reportText))
                            Extension.FindingPDF(activity, actionIndex, pdf, null, false, new string[] { pdf, OCP.AddWrapper("i18n_txt_rpt_pdf_bookmarks_panel_not_visible") });
                        if (!hideFindings && !string.IsNullOrEmpty(reportText))
                            Extension.FindingPDF(activity, actionIndex, pdf, null, false, new string[] { reportText });
                    }
                }
                else if (options.Contains("bookmarks_pane_always")) //alternative name for same as just bookmarks_pane...seems to simply copy the existing option to ease users
                {
                    if (items.Contains("[bookmarks_but_pane_not_visible]"))
                    {
                        if (!hideFindings && string.IsNullOrEmpty(reportText))
                            Extension.FindingPDF(activity, actionIndex, pdf, null, false, new string[] { pdf, OCP.AddWrapper("i18n_txt_rpt_pdf_bookmarks_panel_not_visible") });
                        if (!hideFindings && !string.IsNullOrEmpty(reportText))
                            Extension.FindingPDF(activity, actionIndex, pdf, null, false, new string[] { reportText });
                    }
                }

                // Close runs after all findings. The early returns above happen before a
                // PDIDocument exists, so there is nothing to close on those paths.
                try { if (standalonePDIdocument) document.Close(); } catch { }
            }
        }

        /// <summary>
        /// Copies the page layout, the open action magnification and the navigation mode from
        /// GetMagnificationAndPageLayout into three optional variables. Success is "true" only when
        /// all three values are non-empty.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{2FB0B0F4-C350-43DF-B051-2926B905CB71}",
            Category = "PDF",
            Subject = "Misc",
            Check = "Get Layout and Magnification details",
            Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + ",save_layout_to,save_magnification_to,show_ignored,save_navigationmode_to,save_success_to",
            LicKey = "PDF")]
        public void GetLayoutAndMagnification(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            //read parameters
            int actionIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> parameters = activity.Implementations[actionIndex].ActionParameters;

            string pdf = Extension.GetParamResolved(P_PDF, parameters, modParams);
            string ignoreList = Extension.GetParam(P_IGNORE_FILE_LIST, parameters, modParams); //don't parse this, not needed
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", parameters, modParams, "false"));
            string saveLayoutToX = Extension.GetParamResolved("save_layout_to", parameters, modParams, false).Trim();
            string saveMagnificationToX = Extension.GetParamResolved("save_magnification_to", parameters, modParams, false).Trim();
            string saveNavigationModeToX = Extension.GetParamResolved("save_navigationmode_to", parameters, modParams, false).Trim();
            // save_success_to is read with GetParam and is not resolved, unlike the other variable
            // names of this action.
            string saveSuccessToX = Extension.GetParam("save_success_to", parameters, modParams).Trim();

            //initialize custom variables
            if (!string.IsNullOrEmpty(saveSuccessToX)) Extension.SetVariable(saveSuccessToX, "false");

            //start logic

            if (IgnoreThisDocument(activity, actionIndex, pdf, ignoreList, showIgnored))
            {
                // move on to next PDF document and skip the rest of the loop
            }
            else if (!pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
            }
            else
            {
                if (activity.IsTest)
                    return;

                PDIDocument document;
                bool standalonePDIdocument = false;
                var oPDFDoc = LoadPDFDocument(pdf, modParams, ref standalonePDIdocument, true);
                if (null == oPDFDoc)
                {
                    // Passes the success variable but false for the display flag, so a load
                    // failure here updates the variable without showing the error.
                    Extension.HandleError(activity, actionIndex, saveSuccessToX, "", false, OCP.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdf);
                    return;
                }
                else if (oPDFDoc is string && (oPDFDoc as string).Equals("file not found"))
                {
                    return;
                }
                else if (oPDFDoc is PDFEx)
                {
                    _pdfiumExtension.pdfium_GetLayoutAndMagnification(activity, modParams);
                    return; // done
                }

                document = (PDIDocument)oPDFDoc;

                if (null != document)
                {
                    // The dictionary is indexed directly by "layout", "openaction" and
                    // "navigationtab", so all three keys must be present or the indexer throws.
                    Dictionary<string, string> items = GetMagnificationAndPageLayout(document);

                    if (!string.IsNullOrEmpty(saveLayoutToX)) Extension.SetVariable(saveLayoutToX, items["layout"]);
                    if (!string.IsNullOrEmpty(saveMagnificationToX)) Extension.SetVariable(saveMagnificationToX, items["openaction"]);
                    if (!string.IsNullOrEmpty(saveNavigationModeToX)) Extension.SetVariable(saveNavigationModeToX, items["navigationtab"]);

                    // Each variable is written even when its value is empty, but success needs all
                    // three values to be filled.
                    if (!string.IsNullOrEmpty(items["layout"]) && !string.IsNullOrEmpty(items["openaction"]) && !string.IsNullOrEmpty(items["navigationtab"]))
                    {
                        if (!string.IsNullOrEmpty(saveSuccessToX)) Extension.SetVariable(saveSuccessToX, "true");
                    }
                }

                // Runs only on the PDIDocument path; the early returns above never reach it.
                try { if (standalonePDIdocument) document.Close(); } catch { }
            }
        }
        
        /// <summary>
        /// Reports a document that is not linearized (fast web view) and stores "not linearized" in
        /// the result variable. A linearized document leaves the result variable empty.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{7272BAF7-5101-4075-801D-2C292EDB23C1}",
            Category = "PDF",
            Subject = "Misc",
            Check = "Fast web view",
            Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + ",show_ignored,hide_findings,save_result_to,report_text",
            LicKey = "PDF")]
        public void CheckFastWebView(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            //read parameters
            int actionIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> parameters = activity.Implementations[actionIndex].ActionParameters;

            string pdf = Extension.GetParamResolved(P_PDF, parameters, modParams);
            string ignoreList = Extension.GetParam(P_IGNORE_FILE_LIST, parameters, modParams); //don't parse this, not needed
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", parameters, modParams, "false"));
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", parameters, modParams, false, "false"));
            string saveResultToX = Extension.GetParamResolved("save_result_to", parameters, modParams, false).Trim();
            string reportText = Extension.GetParamResolved("report_text", parameters, modParams, false).Trim(); //*asterisk

            //initialize custom variables
            if (!string.IsNullOrEmpty(saveResultToX)) Extension.SetVariable(saveResultToX, "");

            //start logic

            if (IgnoreThisDocument(activity, actionIndex, pdf, ignoreList, showIgnored))
            {
                // move on to next PDF document and skip the rest of the loop
            }
            else if (!pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
            }
            else
            {
                if (activity.IsTest)
                    return;

                PDIDocument document;
                bool standalonePDIdocument = false;
                var oPDFDoc = LoadPDFDocument(pdf, modParams, ref standalonePDIdocument, true);
                // A load failure is shown as a finding unless hide_findings is set, and no
                // variable is written.
                if (null == oPDFDoc)
                {
                    Extension.HandleError(activity, actionIndex, "", "", !hideFindings, OCP.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdf);
                    return;
                }
                else if (oPDFDoc is string && (oPDFDoc as string).Equals("file not found"))
                {
                    return;
                }
                else if (oPDFDoc is PDFEx)
                {
                    _pdfiumExtension.pdfium_CheckFastWebView(activity, modParams);
                    return; // done
                }

                document = (PDIDocument)oPDFDoc;

                // Defaults to false, so a document whose Linearized property throws is reported as
                // not linearized.
                bool linearized = false;
                try
                {
                    linearized = document.Linearized;
                }
                catch { }

                if (!linearized)
                {
                    if (!hideFindings && string.IsNullOrEmpty(reportText))
                        Extension.FindingPDF(activity, actionIndex, pdf, null, false, new string[] { pdf });
                    if (!hideFindings && !string.IsNullOrEmpty(reportText))
                        Extension.FindingPDF(activity, actionIndex, pdf, null, false, new string[] { reportText });

                    // Only the failing case writes a value, so a linearized document keeps the
                    // empty value set at the start.
                    if (!string.IsNullOrEmpty(saveResultToX)) Extension.SetVariable(saveResultToX, "not linearized");
                }

                try { if (standalonePDIdocument) document.Close(); } catch { }
            }
        }

        /// <summary>
        /// Decides whether a PDF is corrupted from its validity flag, page count, page contents and
        /// XFA placeholder text. It records corrupted paths, reports a finding and stores
        /// "corrupted" or "corrupted:&lt;page&gt;" in save_result_to.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{86C375A8-D9A9-45B2-8922-C03D76DDA0E6}",
            Category = "PDF",
            Subject = "Misc",
            Check = "Corrupted",
            Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + ",show_ignored,hide_findings,save_result_to,report_text",
            LicKey = "PDF")]
        public void FindCorrupted(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            //read parameters
            int actionIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> parameters = activity.Implementations[actionIndex].ActionParameters;
            string pdf = Extension.GetParamResolved(P_PDF, parameters, modParams);
            string ignoreList = Extension.GetParam(P_IGNORE_FILE_LIST, parameters, modParams); //don't parse this, not needed
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", parameters, modParams, "false"));
            // skip_page_check is read even though the export attribute does not list it; when
            // true, it turns off the per-page content scan.
            bool skipPageCheck = Misc.BoolFromString(Extension.GetParam("skip_page_check", parameters, modParams, "false"));
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", parameters, modParams, false, "false"));
            string saveResultToX = Extension.GetParamResolved("save_result_to", parameters, modParams, false).Trim();
            string reportText = Extension.GetParamResolved("report_text", parameters, modParams, false).Trim(); //*asterisk
            // xfa_corruption holds phrases separated by '|'. An empty resolved value is replaced
            // by the same two-phrase default.
            string xfaCorruption = Extension.GetParamResolved("xfa_corruption", parameters, modParams, false, "Please wait...|viewer may not be able to display this type of document");
            if (string.IsNullOrEmpty(xfaCorruption)) xfaCorruption = "Please wait...|viewer may not be able to display this type of document";

            //initialize custom variables
            if (!string.IsNullOrEmpty(saveResultToX)) Extension.SetVariable(saveResultToX, "");

            //start logic

            if (IgnoreThisDocumentEx(activity, actionIndex, pdf, ignoreList, false, showIgnored))
            {
                // move on to next PDF document and skip the rest of the loop
            }
            else if (!pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
            }
            else
            {
                if (activity.IsTest)
                    return;

                bool failureFound = false;
                PDIDocument document = null;
                bool standalonePDIdocument = false;
                int foundOnPage = 0;
                try
                {
                    // The load runs inside the outer try, so an exception while loading is logged
                    // and counted as corruption.
                    var oPDFDoc = LoadPDFDocument(pdf, modParams, ref standalonePDIdocument, true);
                    if (null == oPDFDoc)
                    {
                        Extension.HandleError(activity, actionIndex, "", "", !hideFindings, OCP.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdf);
                        // An unopenable file gets "corrupted" in the result but is not added to
                        // the corrupted list and gets no page suffix.
                        if (!string.IsNullOrEmpty(saveResultToX)) Extension.SetVariable(saveResultToX, "corrupted");
                        return;
                    }
                    else if (oPDFDoc is string && (oPDFDoc as string).Equals("file not found"))
                    {
                        return;
                    }
                    else if (oPDFDoc is PDFEx)
                    {
                        _pdfiumExtension.pdfium_FindCorrupted(activity, modParams);
                        return; // done
                    }

                    document = (PDIDocument)oPDFDoc;

                    try
                    {
                        if (null == document)
                        {
                            failureFound = true;
                        }
                        // An invalid document counts as corrupted only when it is neither
                        // encrypted nor protected by a user password. Otherwise the flag is set to
                        // false explicitly, because such a file cannot be judged.
                        if (!document.Valid)
                        {
                            if (!document.IsUserPasswordSet && !document.Encrypted)
                            {
                                failureFound = true;
                            }
                            else
                            {
                                failureFound = false;
                            }
                        }
                        // An empty page tree counts as corruption unless the document is
                        // encrypted, for example a clear file with PageCount 0.
                        failureFound = failureFound || (document.PageCount <= 0 && !document.Encrypted);
                        if (!skipPageCheck)
                        {
                            // CheckInvalidPageContent returns the page of the first problem or 0.
                            // For example, 3 gives "corrupted:3" in the result and a page-specific
                            // finding.
                            foundOnPage = CheckInvalidPageContent(activity, document);
                            failureFound = failureFound || foundOnPage != 0;
                        }

                        try
                        {
                            // The XFA check is costlier and runs only when nothing else has
                            // failed. The default setting gives two phrases to search for.
                            if (!failureFound) failureFound = IsCorrruptedXFA(document, xfaCorruption.Split(new[] { '|' }).ToList());
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(handler => handler("Error checking for being a corrupted XFA document: {0}", pdf), ex);

                            // An XFA check error is logged and noted in the result, but
                            // failureFound is unchanged, so the document is not reported as
                            // corrupted.
                            if (!string.IsNullOrEmpty(saveResultToX)) Extension.SetVariable(saveResultToX, "Error checking document.");
                        }
                    }
                    catch
                    {
                        // Any exception from reading document properties or scanning pages counts
                        // as corruption.
                        failureFound = true;
                    }
                }
                catch (Exception ex)
                {
                    failureFound = true;
                    Logger.Error(handler => handler("Error in PDF analysis: {0}", pdf), ex);
                }

                if (failureFound)
                {
                    // The path is recorded before any finding, even when findings are hidden.
                    AddToListOfCorruptedPDFs(pdf);
                    if (!hideFindings && string.IsNullOrEmpty(reportText))
                    {
                        // The page-specific message is used only when the page scan found a page;
                        // other failures report just the path.
                        if (foundOnPage > 0)
                            Extension.FindingPDF(activity, actionIndex, pdf, null, false, new string[] { pdf + OCP.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid_page", foundOnPage.ToString()) });
                        else
                            Extension.FindingPDF(activity, actionIndex, pdf, null, false, new string[] { pdf });
                    }
                    if (!hideFindings && !string.IsNullOrEmpty(reportText))
                        Extension.FindingPDF(activity, actionIndex, pdf, null, false, new string[] { reportText });

                    // For example, no failing page gives "corrupted", and a problem on page 5
                    // gives "corrupted:5".
                    if (!string.IsNullOrEmpty(saveResultToX)) Extension.SetVariable(saveResultToX, "corrupted" + (foundOnPage > 0 ? ":" + foundOnPage.ToString() : ""));
                }

                // This runs on every path that reaches the end, including the exception paths.
                // Only standalone documents are closed, and close errors are ignored.
                try { if (standalonePDIdocument) document.Close(); } catch { }
            }
        }

        /// <summary>
        /// Lists or reports fonts from the per-path _listFonts cache, based on check_type.
        /// "no_fonts" reports a document without fonts, "list_all" lists every font, and
        /// "embedded", "not_embedded" or "both" report non-standard fonts that are not in
        /// valid_fonts_list.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{DEA0466F-8FA5-40C4-ADC6-588D331BC56B}",
            Category = "PDF",
            Subject = "Misc",
            Check = "Fonts, non standard",
            Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + ",valid_fonts_list,check_type,show_ignored,pdf_a_compliance,hide_findings,save_result_to,report_text",
            LicKey = "PDF")]
        public void FindNonStandardFonts(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            //read parameters
            int actionIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> parameters = activity.Implementations[actionIndex].ActionParameters;
            string pdf = Extension.GetParamResolved(P_PDF, parameters, modParams);
            string ignoreList = Extension.GetParam(P_IGNORE_FILE_LIST, parameters, modParams); //don't parse this, not needed
            // valid_fonts_list is matched by substring against the lowercased font name and is not
            // lowercased itself. "arial,helvetica" accepts "Arial", but an entry "Arial" would
            // accept nothing.
            string valid_fonts_list = Extension.GetParamResolved("valid_fonts_list", parameters, modParams);
            // When pdf_a_compliance is true, standard fonts are checked like any other font.
            bool pdf_a_compliance = Misc.BoolFromString(Extension.GetParamResolved("pdf_a_compliance", parameters, modParams, false, "false"));
            string check_type = Extension.GetParamResolved("check_type", parameters, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", parameters, modParams, "false"));
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", parameters, modParams, false, "false"));
            string saveResultToX = Extension.GetParamResolved("save_result_to", parameters, modParams, false).Trim();
            string reportText = Extension.GetParamResolved("report_text", parameters, modParams, false).Trim(); //*asterisk

            //initialize custom variables
            if (!string.IsNullOrEmpty(saveResultToX)) Extension.SetVariable(saveResultToX, "");

            //start logic

            if (IgnoreThisDocument(activity, actionIndex, pdf, ignoreList, showIgnored))
            {
                // move on to next PDF document and skip the rest of the loop
            }
            else if (!pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
            }
            else
            {
                if (activity.IsTest)
                    return;

                PDIDocument document;
                bool standalonePDIdocument = false;
                var oPDFDoc = LoadPDFDocument(pdf, modParams, ref standalonePDIdocument, true);
                if (null == oPDFDoc)
                {
                    Extension.HandleError(activity, actionIndex, "", "", !hideFindings, OCP.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdf);
                    return;
                }
                else if (oPDFDoc is string && (oPDFDoc as string).Equals("file not found"))
                {
                    return;
                }
                else if (oPDFDoc is PDFEx)
                {
                    _pdfiumExtension.pdfium_FindNonStandardFonts(activity, modParams);
                    return; // done
                }

                document = (PDIDocument)oPDFDoc;

                bool quitEarly = false; //experience tells us PDF.net crashed only on these when IsUserPasswordSet is true...extract text might also crash just this action...let's skip it for .net
                // Fonts are cached per file path, so later font actions on the same file reuse the
                // list. The document is read only when no cache entry exists yet, and closed either way.
                if (!_listFonts.ContainsKey(pdf))
                {
                    try
                    {
                        foreach (var f in FontsAnalyzer.GetFonts(document))
                            UpdateCachedFontsList(pdf, f);
                    }
                    catch
                    {
                        // A failed font enumeration sets quitEarly, which blocks the "no_fonts"
                        // report below; fonts added before the exception stay in the cache.
                        quitEarly = true;
                    }
                    try { if (standalonePDIdocument) document.Close(); } catch { }
                }
                else
                {
                    try { if (standalonePDIdocument) document.Close(); } catch { }
                }

                // With a user password or a failed enumeration, a "no_fonts" check falls to the
                // else branch. No other check type matches there, so nothing is reported.
                if (check_type.Equals("no_fonts") && !document.IsUserPasswordSet && !quitEarly)
                {
                    if (!_listFonts.ContainsKey(pdf) || _listFonts[pdf].Count == 0)
                    {
                        try
                        {
                            // An empty font list is checked again by the pdfium-based
                            // implementation, which reports on its own and ends the action. Only
                            // an exception from that call leads to the report below.
                            _pdfiumExtension.pdfium_FindNonStandardFonts(activity, modParams);
                            return; // done
                        }
                        catch
                        {
                            // fall back to reporting the document without fonts below
                        }
                    }

                    // The cache is checked again after the pdfium call, so only a path still
                    // without fonts is reported.
                    if (!_listFonts.ContainsKey(pdf) || _listFonts[pdf].Count == 0)
                    {
                        if (!hideFindings && string.IsNullOrEmpty(reportText))
                            Extension.FindingPDF(activity, actionIndex, pdf, OCP.AddWrapper("i18n_txt_rpt_pdf_without_text"), false, new string[] { pdf }); // original message
                        if (!hideFindings && !string.IsNullOrEmpty(reportText))
                            Extension.FindingPDF(activity, actionIndex, pdf, null, false, new string[] { reportText });

                        // "[no fonts]" is a fixed marker in the result variable, set whether or
                        // not findings are hidden.
                        if (!string.IsNullOrEmpty(saveResultToX)) Extension.SetVariable(saveResultToX, "[no fonts]");
                    }
                }
                else
                {
                    // Every other check type does nothing when the cache has no fonts for this
                    // path.
                    if (!_listFonts.ContainsKey(pdf) || _listFonts[pdf].Count == 0)
                        return;

                    string items_embedded = "";
                    string items_not_embedded = "";
                    string items_all = "";
                    foreach (FontsAnalyzer.FontInfo font in _listFonts[pdf])
                    {
                        if (check_type.Equals("list_all"))
                        {
                            // Each font becomes a bracketed entry with optional flags. For
                            // example, an embedded subset of Arial gives "[Arial,Subset,Embedded]
                            // ".
                            items_all += "[" + font.Name + (font.IsSubset ? ",Subset" : "") + (font.IsEmbedded ? ",Embedded" : "") + "] ";
                        }
                        else if (!font.IsStandard || pdf_a_compliance)
                        {

                            if (font.IsEmbedded)
                            {
                                // An embedded font is reported only for "embedded" or "both", and
                                // only when its lowercased name is not found in valid_fonts_list.
                                if (!valid_fonts_list.Contains(font.Name.ToLower()) && (check_type.Equals("embedded") || check_type.Equals("both")))
                                {
                                    items_embedded += "[" + font.Name + (font.IsSubset ? ",Subset" : "") + "] ";
                                }
                            }
                            else
                            {

                                // A font that is not embedded is reported only for "not_embedded"
                                // or "both", with the same allow-list test.
                                if (!valid_fonts_list.Contains(font.Name.ToLower()) && (check_type.Equals("not_embedded") || check_type.Equals("both")))
                                {
                                    items_not_embedded += "[" + font.Name + (font.IsSubset ? ",Subset" : "") + "] ";
                                }
                            }

                        }
                    }

                    if (check_type.Equals("list_all"))
                    {
                        if (!string.IsNullOrEmpty(saveResultToX)) Extension.SetVariable(saveResultToX, items_all);
                        // "list_all" always gives a finding unless hidden, even when the list is
                        // empty, and it ignores report_text.
                        if (!hideFindings) Extension.FindingPDF(activity, actionIndex, pdf, null, false, new string[] { pdf, items_all });
                    }
                    else
                    {

                        // With "both", embedded and non-embedded lists each give their own
                        // finding. The result variable is overwritten, so embedded "[A] " followed
                        // by non-embedded "[B] " leaves "[B] ".
                        if (!string.IsNullOrEmpty(items_embedded))
                        {
                            if (!string.IsNullOrEmpty(saveResultToX))
                            {
                                Extension.SetVariable(saveResultToX, items_embedded);
                                // report_text is resolved again after each variable write, so
                                // references to the result variable see the list just stored.
                                reportText = Extension.GetParamResolved("report_text", parameters, modParams, false).Trim(); //update in case
                            }
                            if (!hideFindings && string.IsNullOrEmpty(reportText))
                                Extension.FindingPDF(activity, actionIndex, pdf, null, false, new string[] { pdf, items_embedded });
                            if (!hideFindings && !string.IsNullOrEmpty(reportText))
                                Extension.FindingPDF(activity, actionIndex, pdf, null, false, new string[] { reportText });
                        }

                        // This block runs after the embedded block, so when both lists are set,
                        // its list is the one left in the result variable.
                        if (!string.IsNullOrEmpty(items_not_embedded))
                        {
                            if (!string.IsNullOrEmpty(saveResultToX))
                            {
                                Extension.SetVariable(saveResultToX, items_not_embedded);
                                reportText = Extension.GetParamResolved("report_text", parameters, modParams, false).Trim(); //update in case
                            }
                            if (!hideFindings && string.IsNullOrEmpty(reportText))
                                Extension.FindingPDF(activity, actionIndex, pdf, null, false, new string[] { pdf, items_not_embedded });
                            if (!hideFindings && !string.IsNullOrEmpty(reportText))
                                Extension.FindingPDF(activity, actionIndex, pdf, null, false, new string[] { reportText });
                        }
                    }
                }
            }
        }
        #endregion
    }
}
