/*
 * Runs four PDF workflow actions: list the form fields, find pages whose images use a given
 * compression filter, report each image's pixels per inch, and report page sizes. Each action
 * reads its parameters from the activity's stored implementation parameters together with
 * modParams, skips ignored, non-.pdf and test runs, then loads the document. When the loader
 * returns a PDFEx, the whole action is handed to the pdfium extension instead. Results go to
 * workflow variables or XML files, and the document is closed at the end only when the loading
 * step reports that this call opened it.
 */
using ZALVAVIA.Automator.Globals;
using Zalvavia.YAPP;
using Zalvavia.YAPP.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.ComponentModel.Composition;
using Common.Logging;
using System.Globalization;
using System.Threading;
using static Zalvavia.YAPP.Tools.FontsAnalyzer;
using Patagames.Pdf.Net;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDF
    {
        #region Methods

        #region ExportMethods

        /// <summary>
        /// Collects every form field of every page into XML of the form root/field with page, name
        /// and value children. The XML is only built when a target variable or file is given. The
        /// success variable is cleared to "False" only after a document has loaded, and set to
        /// "True" once a requested output has been written.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{0C7C7880-42AA-460D-A5FA-FCB8D7AB3ABD}", Category = "PDF", Subject = "Misc", Check = "Get all PDF form fields", Parameters = "pdf,ignore_file_list,show_ignored,save_to_var,save_to_file,save_success_to,error_message,hide_findings", LicKey = "PDF")]
        public void GetAllPDFFormFields(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Get parameters
            int index = Extension.GetActionParamsIndex(activity, modParams);
            // The implementation at index supplies the stored parameters; each GetParam call below
            // looks a name up in these together with modParams.
            Dictionary<string, ActionParam> mgmtParams = activity.Implementations[index].ActionParameters;

            string fileName = Extension.GetParamResolved(P_PDF, mgmtParams, modParams, false);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, mgmtParams, modParams);
            // Defaults to "false" when the parameter is absent, so ignored files are handled
            // silently unless asked for.
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", mgmtParams, modParams, "false"));
            // Trimmed, so a name made only of spaces counts as empty and turns that output off.
            string saveResultToVar = Extension.GetParamResolved("save_to_var", mgmtParams, modParams, false, "").Trim();
            string saveResultToFile = Extension.GetParamResolved("save_to_file", mgmtParams, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", mgmtParams, modParams, false, "").Trim();
            // Read here but not used by the steps below; error reporting goes through HandleError
            // with its own fixed message.
            string error_message = Extension.GetParamResolved("error_message", mgmtParams, modParams, false, "");
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", mgmtParams, modParams, false, "false"));
            
            // Check for ignored documents
            if (IgnoreThisDocument(activity, index, fileName, ignoreFileList, showIgnored)
                || !fileName.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
                return;

            // Check for test only
            if (activity.IsTest) return;

            // Load document
            PDIDocument pdf = null;
            // LoadPDFDocument sets this through ref; the close step at the end acts only when it
            // is true.
            bool closePDF = false;
            // Four results are handled below: null for a load failure, the string "file not
            // found", a PDFEx for the pdfium route, or a PDIDocument.
            object objLoad = LoadPDFDocument(fileName, modParams, ref closePDF, true);

            // Error check
            if (objLoad == null)
            {
                // The empty string passed as the error variable means no error text is stored
                // anywhere; a finding is shown unless hide_findings is set.
                Extension.HandleError(activity, index, saveSuccessTo, "", !hideFindings, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), fileName, null);
                // A missing file ends the action with no finding. Because the success variable is
                // reset only further down, it keeps its previous value on this return and on the
                // ignore and test returns above.
                return;
            }
            else if (objLoad is string && (objLoad as string).Equals("file not found"))
                return;
            else if (objLoad is PDFEx)
            {
                // The pdfium extension receives the same activity and modParams and carries out
                // the whole action itself; nothing below runs in this case.
                this._pdfiumExtension.pdfium_GetAllPDFFormFields(activity, modParams);
                return;
            }
            // Reached only for a result that is none of the cases above; a type other than
            // PDIDocument would throw here.
            pdf = (PDIDocument)objLoad;

            // Reset success
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable<string>(saveSuccessTo, Boolean.FalseString);

            // Check if form fields are present
            if (pdf == null)
            {
                // The lambda form defers building the message until the logger has decided to
                // write an error entry.
                Logger.Error(handler => handler("Could not load document {0}", fileName));
                if (!hideFindings)
                    Extension.Finding(activity, index, fileName, false, I18N.AddWrapper("i18n_txt_rpt_pdf_form_not_readable"));
                return;
            }

            // Get form fields
            if (pdf != null)
            {
                // One root element holds the fields of all pages, so a single XML document covers
                // the whole file.
                XmlDocument xmlResult = new XmlDocument();
                xmlResult.AppendChild(xmlResult.CreateElement("root"));
                // Pages are walked by zero-based index; the page number written to the XML is
                // index plus one.
                for (int a = 0; a < pdf.PageCount; a++)
                {
                    var page = pdf.GetPage(a);
                    // Pages whose field list is null or empty add nothing to the result.
                    if (page.GetFieldInfo() != null
                            && page.GetFieldInfo().Length > 0)
                    {
                        // A fresh GUID is used as each key, so fields that share a name on the
                        // same page are all kept; the dictionary serves only as a per-page list.
                        Dictionary<string, Tuple<string, int, string>> dictFields = new Dictionary<string, Tuple<string, int, string>>();
                        foreach (var field in page.GetFieldInfo())
                        {
                            // A field is dropped only when it has neither a name nor a value.
                            if (!string.IsNullOrEmpty(field.Name) || !field.Value.IsNull())
                            {
                                // Starts empty so a value that cannot be read still yields a field
                                // entry with an empty value.
                                string value = "";
                                try
                                {
                                    // Reading the value as Unicode can throw; the empty catch
                                    // below leaves value as "" in that case.
                                    value = field.Value.IsNull() ? "" : field.Value.GetUnicodeString();
                                }
                                catch { }
                                // Guards against a null coming back from the Unicode conversion,
                                // so the XML never gets a null text.
                                value = value ?? "";
                                // Unnamed fields are listed under "?" so the name element is never
                                // empty.
                                string key = string.IsNullOrEmpty(field.Name) ? "?" : field.Name;
                                // Example: a field "City" on the first page holding "Paris" is
                                // stored as ("City", 1, "Paris").
                                dictFields.Add(Guid.NewGuid().ToString(), new Tuple<string, int, string>(key, a + 1, value));
                            }
                        }

                        // Runs once per page, right after that page's fields are collected, so the
                        // XML lists fields page by page.
                        foreach (var field in dictFields)
                        {
                            // With neither a file nor a variable requested the XML would never be
                            // used, so building it is skipped; fields are still read above.
                            if (string.IsNullOrEmpty(saveResultToFile) && string.IsNullOrEmpty(saveResultToVar))
                                break;
                            // Each field gets its own field element appended under root.
                            var fieldXml = xmlResult.DocumentElement.AppendChild(XmlHelper.Child(xmlResult, "field", ""));
                            fieldXml.AppendChild(XmlHelper.Child(xmlResult, "page", field.Value.Item2.ToString()));
                            // Name and value come from the document and are passed through
                            // ReplaceNonXmlChars before going into the XML; the page number is
                            // digits only.
                            fieldXml.AppendChild(XmlHelper.Child(xmlResult, "name", XmlHelper.ReplaceNonXmlChars(field.Value.Item1)));
                            fieldXml.AppendChild(XmlHelper.Child(xmlResult, "value", XmlHelper.ReplaceNonXmlChars(field.Value.Item3)));
                        }
                    }
                }

                // The file is written before the variable, and success is set only if the save
                // completes.
                if (!string.IsNullOrEmpty(saveResultToFile))
                {
                    try
                    {
                        // XmlDocument.Save overwrites an existing file at this path.
                        xmlResult.Save(saveResultToFile);
                        if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable<string>(saveSuccessTo, Boolean.TrueString);
                    }
                    catch (Exception exp)
                    {
                        // A failed save is only logged: no finding is raised and the success
                        // variable stays "False" unless the variable output below sets it.
                        Logger.Error("Error saving form fields", exp);
                    }
                }

                if (!string.IsNullOrEmpty(saveResultToVar))
                {
                    // The named variable receives the name of a second variable, and that second
                    // variable receives the XML. Example: save_to_var "fields" gives fields =
                    // "fields_" and fields_ = "<root>…</root>".
                    Extension.SetVariable<string>(saveResultToVar, saveResultToVar + "_");
                    Extension.SetVariable<string>(saveResultToVar + "_", xmlResult.OuterXml);
                    // Success is set whenever the variable output is written, even if a file save
                    // above failed.
                    if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable<string>(saveSuccessTo, Boolean.TrueString);
                }
            }

            //Completed
            try { if (closePDF) pdf.Close(); }
            catch { }
        }

        /// <summary>
        /// Reports the one-based numbers of pages holding an image whose Filter matches
        /// compression_name. With full_search (default "true") every page is checked; otherwise the
        /// search stops at the first match. The page list is stored as a comma-separated string and
        /// a finding is raised unless hide_findings is set. When no page matches, there is no
        /// finding and success stays "true".
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{E7B42B18-DB96-4B1B-A268-1F57EC8C7222}", Category = "PDF", Subject = "Misc", Check = "Check for image compression", Parameters = "pdf,ignore_file_list,show_ignored,hide_findings,save_result_to,report_text,compression_name,full_search,save_success_to,save_error_to", LicKey = "PDF")]
        public void CheckForImageCompression(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> mgmtParams = activity.Implementations[index].ActionParameters;
            string fileName = Extension.GetParamResolved(P_PDF, mgmtParams, modParams, false);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, mgmtParams, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", mgmtParams, modParams, "false"));
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", mgmtParams, modParams, false, "false"));
            // Defaults to "true", so all pages are searched unless this is turned off.
            bool fullSearch = Misc.BoolFromString(Extension.GetParamResolved("full_search", mgmtParams, modParams, false, "true"));
            string saveResult = Extension.GetParamResolved("save_result_to", mgmtParams, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", mgmtParams, modParams, false, "").Trim();
            string saveErrorTo = Extension.GetParamResolved("save_error_to", mgmtParams, modParams, false, "").Trim();
            string reportText = Extension.GetParamResolved("report_text", mgmtParams, modParams, false, "").Trim();
            // Compared as a PDF name against each image's Filter entry in ContainsCompression.
            string name = Extension.GetParamResolved("compression_name", mgmtParams, modParams, false, "").Trim();

            // All outputs are reset before any early return, so values from an earlier run never
            // remain. Success starts as "true" and is only turned to "false" for ignored, missing
            // or non-PDF files.
            if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable<string>(saveErrorTo, "");
            if (!string.IsNullOrEmpty(saveResult)) Extension.SetVariable<string>(saveResult, "");
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable<string>(saveSuccessTo, "true");

            // Check for ignored documents
            if (IgnoreThisDocument(activity, index, fileName, ignoreFileList, showIgnored)
                || !fileName.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                // Ignored or non-.pdf files turn success to "false" after the reset above set it
                // to "true".
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable<string>(saveSuccessTo, "false");
                return;
            }

            // Check for test only
            if (activity.IsTest) return;

            // Load document
            bool closePDF = false;
            // Same loader and return cases as in GetAllPDFFormFields.
            object objLoad = LoadPDFDocument(fileName, modParams, ref closePDF, true);

            // Error check
            if (objLoad == null)
            {
                // HandleError is given the success variable but no error variable, so the error
                // text is stored separately on the next line.
                Extension.HandleError(activity, index, saveSuccessTo, "", !hideFindings, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), fileName, null);
                if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable<string>(saveErrorTo, "Could not open document");
                return;
            }
            else if (objLoad != null && objLoad is string && (objLoad as string).Equals("file not found"))
            {
                // A missing file sets success to "false" and stores an error text but raises no
                // finding.
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable<string>(saveSuccessTo, "false");
                if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable<string>(saveErrorTo, "Could not open document");
                return;
            }
            else if (objLoad is PDFEx)
            {
                // The pdfium extension runs the whole check; the outputs reset above stay as they
                // are for it to overwrite.
                this._pdfiumExtension.pdfium_CheckForImageCompression(activity, modParams);
                return;
            }
            PDIDocument pdf = (PDIDocument)objLoad;

            try
            {

                // An empty list means no matching image was found, or the document has no pages.
                List<int> pages = ContainsCompression(pdf, name, fullSearch);
                if (pages.Count > 0)
                {
                    if (!string.IsNullOrEmpty(saveResult))
                    {
                        // Example: matches on pages 2, 5 and 9 store "2, 5, 9".
                        Extension.SetVariable<string>(saveResult, string.Join(", ", pages));
                        // report_text is resolved again after the result variable is written, so a
                        // report text that refers to that variable picks up the new page list.
                        reportText = Extension.GetParamResolved("report_text", mgmtParams, modParams, false, "").Trim();
                    }

                    // Three finding forms are used: no report text and no report style gives a
                    // generic message with the page list; a report style gives a file-prefixed
                    // message with the file name and the list as separate values; a report text
                    // gives a file-prefixed message with that text. hide_findings suppresses all
                    // three.
                    if (!hideFindings && string.IsNullOrEmpty(reportText) && string.IsNullOrEmpty(activity.ReportStyle))
                        Extension.FindingPDF(activity, index, fileName, "Images with invalid compression found (page list)", false, string.Join(", ", pages));
                    else if (!hideFindings && string.IsNullOrEmpty(reportText) && !string.IsNullOrEmpty(activity.ReportStyle))
                        Extension.FindingPDF(activity, index, fileName, fileName + ": Images with invalid compression found (page list)", false, fileName, string.Join(", ", pages));
                    else if (!hideFindings && !string.IsNullOrEmpty(reportText))
                        Extension.FindingPDF(activity, index, fileName, fileName + ": Images with invalid compression found", false, reportText);
                }
            }
            catch (Exception exp)
            {
                // Any exception while scanning pages is passed to HandleError with both the
                // success and error variables.
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, !hideFindings, "Error checking for compression. ", exp);
            }

            // Close failures are ignored so they cannot replace the result already stored.
            try { if (closePDF) pdf.Close(); }
            catch { }
        }

        /// <summary>
        /// Writes one XML element per image on each page, giving pixel size, pixels per inch
        /// against the page crop box, mask flag and the last seen Matrix. With scanned_only set, a
        /// document for which cached fonts exist is rejected. Unlike the other actions, this one
        /// loads the document itself instead of going through LoadPDFDocument.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{7002BDA0-478B-49FC-BA4B-0B0D568DFAFF}", Category = "PDF", Subject = "Misc", Check = "Get image resolution (BETA)", Parameters = "pdf,ignore_file_list,show_ignored,hide_findings,save_result_to_var,save_result_to_file,save_success_to,save_error_to,scanned_only", LicKey = "PDF")]
        public void GetImageResolution(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> mgmtParams = activity.Implementations[index].ActionParameters;
            string fileName = Extension.GetParamResolved(P_PDF, mgmtParams, modParams, false);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, mgmtParams, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", mgmtParams, modParams, "false"));
            // Read without variable resolution, and defaults to "false".
            bool scannedOnly = Misc.BoolFromString(Extension.GetParam("scanned_only", mgmtParams, modParams, "false"));
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", mgmtParams, modParams, false, "false"));
            string saveResultToVar = Extension.GetParamResolved("save_result_to_var", mgmtParams, modParams, false, "").Trim();
            string saveResultToFile = Extension.GetParamResolved("save_result_to_file", mgmtParams, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", mgmtParams, modParams, false, "").Trim();
            string saveErrorTo = Extension.GetParamResolved("save_error_to", mgmtParams, modParams, false, "").Trim();

            // Outputs are reset before any early return; success starts as "true" and is changed
            // to "false" by HandleError or by the ignore check.
            if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable<string>(saveErrorTo, "");
            // Only the variable named here is cleared; the second variable holding the XML keeps
            // its old content until it is written below.
            if (!string.IsNullOrEmpty(saveResultToVar)) Extension.SetVariable<string>(saveResultToVar, "");
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable<string>(saveSuccessTo, "true");

            // Check for ignored documents
            if (IgnoreThisDocument(activity, index, fileName, ignoreFileList, showIgnored)
                || !fileName.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                if (!string.IsNullOrEmpty(saveSuccessTo))
                    Extension.SetVariable<string>(saveSuccessTo, "false");
                return;
            }

            // Check for test only
            if (activity.IsTest) return;

            // Check for scanned only and cached fonts
            if (_listFonts.ContainsKey(fileName) && _listFonts[fileName].Count > 0 && scannedOnly)
            {
                // Uses fonts already cached for this file by earlier actions, so a text document
                // can be rejected without loading it.
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, !hideFindings, "Document contains text and cannot be processed. Documents must contain scanned content only.");
                return;
            }

            // Load document
            PDIDocument pdf;
            bool closePDF = false;
            // A document passed in through modParams is used as is and not closed; otherwise it is
            // loaded from disk and closed at the end.
            if (modParams == null || !modParams.ContainsKey(P_PDIDOCUMENT))
            {
                pdf = TryLoadPDF(fileName);
                if (pdf == null)
                {
                    Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, !hideFindings, "Could not open document");
                    return;
                }
                // Marks the document as opened here, so every exit path below closes it.
                closePDF = true;
            }
            else pdf = (PDIDocument)modParams[P_PDIDOCUMENT].Value;

            try
            {

                // Check for cached fonts
                if (!_listFonts.ContainsKey(fileName))
                {
                    try
                    {
                        // Each font GetFonts finds is recorded through UpdateCachedFontsList under
                        // this file name.
                        foreach (var font in FontsAnalyzer.GetFonts(pdf))
                            UpdateCachedFontsList(fileName, font);
                    }
                    catch (Exception exp)
                    {
                        // When the font scan fails the action ends here; the document is closed
                        // first because the common close at the end is skipped.
                        Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, !hideFindings, "Could not check document for scanned content", exp);
                        try { if (closePDF) pdf.Close(); }
                        catch { }
                        return;
                    }
                }

                // Check test for scanned only and cached fonts
                if (_listFonts.ContainsKey(fileName) && _listFonts[fileName].Count > 0 && scannedOnly)
                {
                    // Second scanned-only check, now against the cache filled just above.
                    Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, !hideFindings, "Document contains text and cannot be processed, documents must contain scanned content only.");
                    try { if (closePDF) pdf.Close(); }
                    catch { }
                    return;
                }

                // Get list of image information
                XmlDocument xmlResult = new XmlDocument();
                xmlResult.AppendChild(xmlResult.CreateElement("root"));
                // The thread culture is switched to en-US so that numbers formatted in GetPPI use
                // "." as the decimal mark; in a culture such as de-DE, 1.5 would otherwise be
                // written "1,5". The original culture is restored right after the loop.
                CultureInfo originalCulture = new CultureInfo(Thread.CurrentThread.CurrentCulture.ToString());
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                for (int pageIndex = 0; pageIndex < pdf.PageCount; pageIndex++)
                {
                    PDIPage iPage = pdf.GetPage(pageIndex);
                    // Appending to InnerXml parses the fragment from GetPPI into elements under
                    // root; an empty fragment adds nothing.
                    xmlResult.DocumentElement.InnerXml += GetPPI(pdf, iPage);
                }
                Thread.CurrentThread.CurrentCulture = new CultureInfo(originalCulture.ToString());

                // Save image information
                if (!string.IsNullOrEmpty(saveResultToVar))
                {
                    // Same indirection as in GetAllPDFFormFields: the variable holds the name of a
                    // second variable ending in "_" that holds the XML.
                    Extension.SetVariable<string>(saveResultToVar, saveResultToVar + "_");
                    Extension.SetVariable<string>(saveResultToVar + "_", xmlResult.OuterXml);
                }

                if (!string.IsNullOrEmpty(saveResultToFile))
                {
                    try
                    {
                        // The file is written after the variable, so a failed save still leaves
                        // the variable output in place.
                        xmlResult.Save(saveResultToFile);
                    }
                    catch (Exception exp)
                    {
                        Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, !hideFindings, "Error saving image resolution to file. ", exp);
                    }
                }
            }
            catch (Exception exp)
            {
                // Catches failures while reading pages or building the XML, including XML that
                // cannot be parsed at the InnerXml step.
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, !hideFindings, "Error checking for image resolution. ", exp);
            }

            try { if (closePDF) pdf.Close(); }
            catch { }
        }

        /// <summary>
        /// Returns one-based page numbers, in page order, of pages where the per-page check
        /// succeeds. With fullSearch false the loop stops after the first hit, so the list holds at
        /// most one entry.
        /// </summary>
        private List<int> ContainsCompression(PDIDocument pdf, string compressionName, bool fullSearch)
        {
            List<int> result = new List<int>();

            for (int i = 0; i < pdf.PageCount; i++)
            {
                if (ContainsCompression(pdf.GetPage(i), compressionName))
                {
                    result.Add(i + 1);
                    if (!fullSearch) break;
                }
            }

            return result;
        }

        /// <summary>
        /// Looks in the page's Resources dictionary under XObject and takes the stream objects
        /// GetDepending returns for that entry. It returns true at the first stream whose
        /// dictionary is an XObject with Subtype Image and a Filter matching compressionName.
        /// </summary>
        private bool ContainsCompression(PDIPage page, string compressionName)
        {
            PDObject resources = page.GetDict().Lookup("Resources");
            PDDictionary dict = resources.GetDict();
            // A page without a Resources dictionary cannot hold images, so it does not match.
            if (dict == null) return false;
            PDObject xobject = dict.Lookup("XObject");

            // Only stream objects are kept, because image data is stored as streams with their own
            // dictionary.
            PDObject[] graphic_objects = xobject.GetDepending().Where(o => o.IsStream()).ToArray();

            foreach (PDObject image in graphic_objects)
            {
                PDObject image_dict = image.GetStream().GetDict();
                // All three tests must hold, so a matching Filter on a stream that is not an image
                // does not count.
                bool isImage = image_dict.DictIs("XObject") && image_dict.GetDict().Lookup("Subtype").IsName("Image") && image_dict.GetDict().Lookup("Filter").IsName(compressionName);
                if (isImage) return true;
            }

            return false;
        }

        /// <summary>
        /// Builds an XML fragment with one page element per image stream on the page. Pixels per
        /// inch is the image's pixel size divided by the crop box size in inches, where 72 points
        /// make an inch. Example: a 2550-pixel-wide image on a 612-point-wide box gives 612 / 72 =
        /// 8.5 inches and 2550 / 8.5 = 300.
        /// </summary>
        private string GetPPI(PDIDocument pdf, PDIPage page)
        {
            string output = "";

            // Every image on the page is measured against this one box, not against the area where
            // the image is drawn.
            PDRectangle _bbox = page.GetBBox("CropBox");
            PDObject resources = page.GetDict().Lookup("Resources");
            PDDictionary dict = resources.GetDict();
            if (dict == null) return output;
            PDObject xobject = dict.Lookup("XObject");
            // Declared outside the loop, so it keeps the Matrix of the latest stream that had one,
            // including non-image streams, and later images without a Matrix carry that value.
            string ctm = "";

            PDObject[] graphic_objects = xobject.GetDepending().Where(o => o.IsStream()).ToArray();
            // Also declared outside the loop: once an image mask is seen, this and every later
            // image on the page are written with is_mask True.
            bool isMask = false;
            // Each image is handled inside its own try, so a failure drops only that image from
            // the output.
            foreach (PDObject image in graphic_objects)
                try
                {
                    PDObject image_dict = image.GetStream().GetDict();
                    try
                    {
                        // A missing or unreadable Matrix is ignored and leaves ctm unchanged.
                        PDObject matrix = image_dict.GetDict().Lookup("Matrix");
                        if (!matrix.IsNull())
                            ctm = matrix.ToString();
                    }
                    catch { }

                    // Non-image streams are skipped only after their Matrix has been read above.
                    if (!image_dict.GetDict().Lookup("Subtype").IsName("Image"))
                        continue;

                    try
                    {
                        // An ImageMask entry that is absent or not a boolean leaves isMask
                        // unchanged.
                        if (image_dict.GetDict().Lookup("ImageMask").GetBool())
                            isMask = true;
                    }
                    catch { }

                    // Width and Height are the image's size in pixels as stored in its dictionary.
                    float width = image_dict.GetDict().Lookup("Width").GetNum();
                    float height = image_dict.GetDict().Lookup("Height").GetNum();

                    // Math.Round uses round-half-to-even by default, so 300.5 becomes 300 and
                    // 301.5 becomes 302.
                    double xppi = Math.Round(width / (_bbox.Width / 72), 0);
                    double yppi = Math.Round(height / (_bbox.Height / 72), 0);

                    // Attributes are written in single quotes; bool values appear as "True" or
                    // "False", and the page number is PageNumber plus one.
                    output += "<page pageno='" + (page.PageNumber + 1).ToString() + "' is_mask='" + isMask.ToString() + "' width='" + width.ToString() + "' height='" + height.ToString() + "' x_ppi='" + xppi.ToString() + "' y_ppi='" + yppi.ToString() + "' ctm='" + ctm + "' box_width='" + _bbox.Width.ToString() + "' box_height='" + _bbox.Height.ToString() + "' />";
                }
                catch { }

            return output;
        }

        #endregion ExportMethods

        /// <summary>
        /// Writes width, height and rotation of one page or of all pages in points, inches and
        /// millimetres, with optional scaled sizes. page_number "*" selects every page; a number
        /// selects that zero-based page; anything else selects page 0. Example: 612 × 792 points
        /// gives 8.5 × 11 inches and 215.9 × 279.4 mm.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{7004F634-4220-4FE6-982F-7CC2B8F844A7}", Category = "PDF", Subject = "Pages", Check = "Get Page Size", Parameters = "pdf,ignore_file_list,save_result_to_var,save_result_to_file,show_ignored,page_number,save_success_to,save_error_to,report_error", LicKey = "PDF")]
        public void GetPageDimensions(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Get parameters
            int index = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> mgmtParams = activity.Implementations[index].ActionParameters;

            string fileName = Extension.GetParamResolved(P_PDF, mgmtParams, modParams, false);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, mgmtParams, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", mgmtParams, modParams, "false"));
            // save_result_to_var falls back to save_result_to when it is not given.
            string saveResultToVar = Extension.GetParamResolved("save_result_to_var", mgmtParams, modParams, false, Extension.GetParamResolved("save_result_to", mgmtParams, modParams, false, "")).Trim();
            string saveResultToFile = Extension.GetParamResolved("save_result_to_file", mgmtParams, modParams, false, "").Trim();
            string page_number = Extension.GetParamResolved("page_number", mgmtParams, modParams, false, "").Trim();
            // Read without variable resolution, unlike the result targets above.
            string saveSuccessTo = Extension.GetParam("save_success_to", mgmtParams, modParams, "").Trim();
            bool includeScaled = Misc.BoolFromString(Extension.GetParam("include_scaled_size", mgmtParams, modParams, "false"));
            // Defaults to "false", so failures are not shown as findings unless report_error is
            // set.
            bool reportError = Misc.BoolFromString(Extension.GetParam("report_error", mgmtParams, modParams, "false"));
            string errorTo = Extension.GetParam("save_error_to", mgmtParams, modParams, "");

            // Success starts as "false" and is turned to "true" only once a document has loaded.
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable<string>(saveSuccessTo, "false");

            // Check for ignored documents
            if (IgnoreThisDocument(activity, index, fileName, ignoreFileList, showIgnored)
                || !fileName.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
                return;

            // Check for test only
            if (activity.IsTest) return;

            // Load document
            bool closePdf = false;
            // Same loader and return cases as in the other actions.
            object objLoad = LoadPDFDocument(fileName, modParams, ref closePdf, true);

            // Error check
            if (objLoad == null)
            {
                // A finding is shown only when report_error is set; the error text goes to
                // save_error_to on the next line.
                Extension.HandleError(activity, index, saveSuccessTo, "", reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), fileName, null);
                if (!string.IsNullOrEmpty(errorTo)) Extension.SetVariable<string>(errorTo, "Could not open document");
                return;
            }
            else if (objLoad != null && objLoad is string && (objLoad as string).Equals("file not found"))
            {
                // A missing file stores an error text but leaves success at "false" without a
                // finding.
                if (!string.IsNullOrEmpty(errorTo)) Extension.SetVariable<string>(errorTo, "Could not open document");
                return;
            }
            else if (objLoad is PDFEx)
            {
                // The pdfium extension carries out the whole action; success stays "false" until
                // it sets it.
                this._pdfiumExtension.pdfium_GetPageDimensions(activity, modParams);
                return;
            }

            PDIDocument pdf = (PDIDocument)objLoad;

            // The culture is switched to en-US so the ToString and Convert.ToDecimal pairs below
            // format and parse numbers with "."; it is restored at the end of the method.
            System.Globalization.CultureInfo origCulture = new System.Globalization.CultureInfo(System.Threading.Thread.CurrentThread.CurrentCulture.ToString());
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            if (pdf != null)
            {
                int pNum = 0;
                // Empty or non-numeric input, including "*", leaves pNum at 0.
                if (Misc.IsNumeric(page_number)) pNum = Convert.ToInt32(page_number);

                // Set before the pages are read; HandleError receives this variable when a page
                // fails.
                if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable<string>(saveSuccessTo, "true");
                XmlDocument xmlResult = new XmlDocument();
                xmlResult.AppendChild(XmlHelper.Child(xmlResult, "root", ""));
                // "*" must match exactly; any other text uses the single page pNum.
                if (page_number.Equals("*"))
                {
                    for (int i = 0; i < pdf.PageCount; i++)
                    {
                        try
                        {
                            var page = pdf.GetPage(i);

                            // Width and height are turned into decimal through their string form
                            // so the unit conversions below use decimal arithmetic.
                            decimal w = Convert.ToDecimal(page.Width.ToString());
                            decimal h = Convert.ToDecimal(page.Height.ToString());
                            // 254 / 720 equals 25.4 / 72, the millimetres per point. Example: 595
                            // points gives 254 × 595 / 720 ≈ 209.9 mm.
                            decimal mm_w = new decimal(254) * w / new decimal(720);
                            decimal mm_h = new decimal(254) * h / new decimal(720);

                            // The number attribute is the zero-based index i, not a one-based page
                            // number.
                            var pageXml = xmlResult.DocumentElement.AppendChild(XmlHelper.Child(xmlResult, "page", "", XmlHelper.Attr(xmlResult, "number", i.ToString())));
                            pageXml.Attributes.Append(XmlHelper.Attr(xmlResult, "width", page.Width.ToString()));
                            pageXml.Attributes.Append(XmlHelper.Attr(xmlResult, "width_inches", (w / new decimal(72)).ToString()));
                            pageXml.Attributes.Append(XmlHelper.Attr(xmlResult, "width_mm", mm_w.ToString()));
                            pageXml.Attributes.Append(XmlHelper.Attr(xmlResult, "height", page.Height.ToString()));
                            pageXml.Attributes.Append(XmlHelper.Attr(xmlResult, "height_inches", (h / new decimal(72)).ToString()));
                            pageXml.Attributes.Append(XmlHelper.Attr(xmlResult, "height_mm", mm_h.ToString()));

                            // Scaled sizes are added only when include_scaled_size is set, and use
                            // the same conversions as the plain sizes.
                            if (includeScaled)
                            {
                                w = Convert.ToDecimal(page.ScaledWidth.ToString());
                                h = Convert.ToDecimal(page.ScaledHeight.ToString());
                                mm_w = new decimal(254) * w / new decimal(720);
                                mm_h = new decimal(254) * h / new decimal(720);

                                pageXml.Attributes.Append(XmlHelper.Attr(xmlResult, "scaled_width", page.ScaledWidth.ToString()));
                                pageXml.Attributes.Append(XmlHelper.Attr(xmlResult, "scaled_width_inches", (w / new decimal(72)).ToString()));
                                pageXml.Attributes.Append(XmlHelper.Attr(xmlResult, "scaled_width_mm", mm_w.ToString()));
                                pageXml.Attributes.Append(XmlHelper.Attr(xmlResult, "scaled_height", page.ScaledHeight.ToString()));
                                pageXml.Attributes.Append(XmlHelper.Attr(xmlResult, "scaled_height_inches", (h / new decimal(72)).ToString()));
                                pageXml.Attributes.Append(XmlHelper.Attr(xmlResult, "scaled_height_mm", mm_h.ToString()));
                            }
                            // Rotate is written as the page reports it, with no conversion.
                            pageXml.Attributes.Append(XmlHelper.Attr(xmlResult, "rotate", page.Rotate.ToString()));
                        }
                        catch (Exception exp)
                        {
                            // A failing page is reported and the loop goes on with the next one,
                            // so the XML can list fewer pages than the document has.
                            Extension.HandleError(activity, index, saveSuccessTo, errorTo, reportError, String.Format("Error getting page size for page {0}", i), exp);
                        }
                    }
                }
                else
                {
                    try
                    {
                        // pNum goes straight to GetPage, which the all-pages loop indexes from 0,
                        // so page_number "0" selects the first page.
                        var page = pdf.GetPage(pNum);
                        decimal w = Convert.ToDecimal(page.Width.ToString());
                        decimal h = Convert.ToDecimal(page.Height.ToString());
                        decimal mm_w = new decimal(254) * w / new decimal(720);
                        decimal mm_h = new decimal(254) * h / new decimal(720);

                        var pageXml = xmlResult.DocumentElement.AppendChild(XmlHelper.Child(xmlResult, "page", "", XmlHelper.Attr(xmlResult, "number", pNum.ToString())));
                        pageXml.Attributes.Append(XmlHelper.Attr(xmlResult, "width", page.Width.ToString()));
                        pageXml.Attributes.Append(XmlHelper.Attr(xmlResult, "width_inches", (w / new decimal(72)).ToString()));
                        pageXml.Attributes.Append(XmlHelper.Attr(xmlResult, "width_mm", mm_w.ToString()));
                        pageXml.Attributes.Append(XmlHelper.Attr(xmlResult, "height", page.Height.ToString()));
                        pageXml.Attributes.Append(XmlHelper.Attr(xmlResult, "height_inches", (h / new decimal(72)).ToString()));
                        pageXml.Attributes.Append(XmlHelper.Attr(xmlResult, "height_mm", mm_h.ToString()));

                        if (includeScaled)
                        {
                            w = Convert.ToDecimal(page.ScaledWidth.ToString());
                            h = Convert.ToDecimal(page.ScaledHeight.ToString());
                            mm_w = new decimal(254) * w / new decimal(720);
                            mm_h = new decimal(254) * h / new decimal(720);

                            pageXml.Attributes.Append(XmlHelper.Attr(xmlResult, "scaled_width", page.ScaledWidth.ToString()));
                            pageXml.Attributes.Append(XmlHelper.Attr(xmlResult, "scaled_width_inches", (w / new decimal(72)).ToString()));
                            pageXml.Attributes.Append(XmlHelper.Attr(xmlResult, "scaled_width_mm", mm_w.ToString()));
                            pageXml.Attributes.Append(XmlHelper.Attr(xmlResult, "scaled_height", page.ScaledHeight.ToString()));
                            pageXml.Attributes.Append(XmlHelper.Attr(xmlResult, "scaled_height_inches", (h / new decimal(72)).ToString()));
                            pageXml.Attributes.Append(XmlHelper.Attr(xmlResult, "scaled_height_mm", mm_h.ToString()));
                        }
                        pageXml.Attributes.Append(XmlHelper.Attr(xmlResult, "rotate", page.Rotate.ToString()));
                    }
                    catch (Exception exp)
                    {
                        Extension.HandleError(activity, index, saveSuccessTo, errorTo, reportError, String.Format("Error getting page size for page {0}", pNum), exp);
                    }
                }

                // Every comma is removed from the serialized XML before it is stored in the
                // variable or the file.
                string result = xmlResult.OuterXml.Replace(",", "");
                if (!string.IsNullOrEmpty(saveResultToVar))
                {
                    // Same indirection as the other actions: the variable holds the name of a
                    // second variable ending in "_" that holds the XML.
                    Extension.SetVariable<string>(saveResultToVar, saveResultToVar + "_");
                    Extension.SetVariable<string>(saveResultToVar + "_", result);
                }
                if (!string.IsNullOrEmpty(saveResultToFile))
                {
                    try
                    {
                        // The file is built from the comma-free string, so it holds the same
                        // content as the variable.
                        var xmlFile = new XmlDocument();
                        xmlFile.LoadXml(result);
                        xmlFile.Save(saveResultToFile);
                    }
                    catch (Exception exp)
                    {
                        // A failed save is passed to HandleError with both the success and error
                        // variables.
                        Extension.HandleError(activity, index, saveSuccessTo, errorTo, reportError, String.Format("Error saving result to file", saveResultToFile), exp);
                    }
                }
            }

            //Completed
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(origCulture.ToString());
            // Close failures are ignored; the culture has already been restored on the line above.
            try { if (closePdf) pdf.Close(); }
            catch { }
        }
        #endregion Methods
    }
}
