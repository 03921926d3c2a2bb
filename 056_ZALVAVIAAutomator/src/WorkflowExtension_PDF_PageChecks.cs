/*
 * Checks PDF files for page size, page count, and whether a main table-of-contents PDF links to
 * the right files in its folder. The two page methods read their parameters through Extension for
 * the activity's action index and clear their success variable. They then return early for ignored
 * files, paths not ending in .pdf and test runs, and otherwise open the document with
 * LoadPDFDocument. The object the loader returns chooses the path. Null or the string "file not
 * found" ends the call, a PDFEx hands the whole check to the matching method on _pdfiumExtension,
 * and a PDIDocument is processed here and closed only if the load reported that this call opened
 * it. Results go to workflow variables, an optional XML file, or findings written through
 * Extension.FindingPDF and HandleError.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ZALVAVIA.Automator.Globals;
using System.Xml;
using Zalvavia.YAPP;
using System.ComponentModel.Composition;
using System.Drawing;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDF
    {
        /// <summary>
        /// Measures one page, or every page when page_number is "*", and decides whether it fits A4
        /// or Letter within a percentage tolerance in either orientation. save_success_to is set to
        /// "false" first and moved to "true" once a PDIDocument is open. It goes back to "false"
        /// when a single page fits neither size, or when "*" lists any page. A single page writes
        /// "A4", "Letter" or "Invalid" to the result variable, while "*" writes an XML list of
        /// flagged pages.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{19829920-C06B-4851-B1E8-DD493484CE69}", Category = "PDF", Subject = "Pages", Check = "Check Page Size", Parameters = "pdf,ignore_file_list,save_result_to_var,save_result_to_file,show_ignored,page_number,save_success_to,save_error_to,report_error,use_scaled_size,tolerance,allow_mix,width_a4,width_letter,height_a4,height_letter", LicKey = "PDF")]
        public void CheckPageDimensions(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int actionIndex = Extension.GetActionParamsIndex(activity, modParams);
            var aparams = activity.Implementations[actionIndex].ActionParameters;

            string pdfPath = Extension.GetParamResolved(P_PDF, aparams, modParams, false);
            string paramIgnores = Extension.GetParam(P_IGNORE_FILE_LIST, aparams, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", aparams, modParams, "false"));

            // get saveResultTo, save_result_to is deprecated
            string saveResultTo = Extension.GetParamResolved("save_result_to_var", aparams, modParams, false, Extension.GetParamResolved("save_result_to", aparams, modParams, false, "")).Trim();
            string saveResultToFile = Extension.GetParamResolved("save_result_to_file", aparams, modParams, false, "").Trim();
            string page = Extension.GetParamResolved("page_number", aparams, modParams, false, "").Trim();
            bool useScaled = Misc.BoolFromString(Extension.GetParam("use_scaled_size", aparams, modParams, "false"));
            string tolerance = Extension.GetParamResolved("tolerance", aparams, modParams, false, "").Trim();
            string width_A4 = Extension.GetParamResolved("width_a4", aparams, modParams, false, "").Trim();
            string height_A4 = Extension.GetParamResolved("height_a4", aparams, modParams, false, "").Trim();
            string width_Letter = Extension.GetParamResolved("width_letter", aparams, modParams, false, "").Trim();
            string height_Letter = Extension.GetParamResolved("height_letter", aparams, modParams, false, "").Trim();
            bool allowMix = Misc.BoolFromString(Extension.GetParamResolved("allow_mix", aparams, modParams, false, "false"));
            string pageSizeOk = Extension.GetParam("save_success_to", aparams, modParams, "").Trim();
            bool report_error = Misc.BoolFromString(Extension.GetParam("report_error", aparams, modParams, "false"));
            string error_msg = Extension.GetParam("save_error_to", aparams, modParams, "");
            // Set to "false" before any early return, so an ignored file, a path not ending in
            // .pdf or a test run leaves the variable false rather than unset.
            if (!String.IsNullOrEmpty(pageSizeOk)) Extension.SetVariable(pageSizeOk, "false");
            if (IgnoreThisDocument(activity, actionIndex, pdfPath, paramIgnores, showIgnored))
            {
                return;
            }
            // The extension test ignores case, so "REPORT.PDF" passes.
            if (!pdfPath.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)) return;
            if (activity.IsTest) return;
            bool loaded = false;
            // The returned object's type chooses the branch below: null, the string "file not
            // found", a PDFEx or a PDIDocument. loaded comes back through ref and decides whether
            // this method closes the document.
            var pdf = LoadPDFDocument(pdfPath, modParams, ref loaded, true);
            if (pdf == null)
            {
                // An unreadable document is passed to HandleError with the report_error flag, and
                // save_error_to gets a fixed text.
                Extension.HandleError(activity, actionIndex, pageSizeOk, "", report_error, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdfPath);
                if (!String.IsNullOrEmpty(error_msg)) Extension.SetVariable(error_msg, "Could not open document");
                return;
            }
            else if ((pdf as string) != null && (pdf as string).Equals("file not found"))
            {
                // A missing file ends the call without HandleError; only save_error_to is written.
                if (!String.IsNullOrEmpty(error_msg)) Extension.SetVariable(error_msg, "Could not open document");
                return;
            }
            else if ((pdf as PDFEx) != null)
            {
                // A PDFEx is not measured here: the pdfium extension's method receives the same
                // activity and parameters and does the whole check, so nothing below runs for it.
                _pdfiumExtension.pdfium_CheckPageDimensions(activity, modParams);
                return;
            }
            else
            {
                var doc = (PDIDocument)pdf;

                // The current culture is saved and replaced by en-US, so that parsing the
                // tolerance and size parameters, and the page sizes' ToString round trip, use '.'
                // as the decimal separator. The culture is put back after the checks, before the
                // document is closed.
                var cInfo = new System.Globalization.CultureInfo(System.Threading.Thread.CurrentThread.CurrentCulture.ToString());
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                if (doc != null)
                {
                    // A page_number that is not numeric, including an empty value, leaves pageNum
                    // at 0. "*" sets -1, but "*" is handled by the loop below and pageNum is then
                    // unused.
                    int pageNum = 0;
                    if (Misc.IsNumeric(page)) pageNum = Convert.ToInt32(page);
                    // Reaching this point means the document opened, so success becomes "true"
                    // here; the checks below set it back to "false" on a failing page.
                    if (!String.IsNullOrEmpty(pageSizeOk)) Extension.SetVariable(pageSizeOk, "true");
                    if (page.Equals("*")) pageNum = -1;

                    // Defaults are the A4 and Letter sizes in millimetres (210 × 297 and 215.9 ×
                    // 279.4). Each is replaced by its parameter only when that parses as a number;
                    // otherwise the default stays.
                    decimal defaultA4Height = 297, defaultA4Width = 210, defaultLtrHeight = 279.4m, defaultLtrWidth = 215.9m;
                    if (!String.IsNullOrEmpty(height_A4) && Misc.IsDouble(height_A4)) defaultA4Height = Convert.ToDecimal(height_A4);
                    if (!String.IsNullOrEmpty(width_A4) && Misc.IsDouble(width_A4)) defaultA4Width = Convert.ToDecimal(width_A4);
                    if (!String.IsNullOrEmpty(height_Letter) && Misc.IsDouble(height_Letter)) defaultLtrHeight = Convert.ToDecimal(height_Letter);
                    if (!String.IsNullOrEmpty(width_Letter) && Misc.IsDouble(width_Letter)) defaultLtrWidth = Convert.ToDecimal(width_Letter);

                    // The tolerance is a percentage of each nominal dimension, 1 when absent or
                    // not numeric. With 1, the A4 height range is 297 ± 2.97, that is 294.03 to
                    // 299.97, and the width range is 207.9 to 212.1.
                    decimal pcg = 1; //percentage
                    if (Misc.IsDouble(tolerance)) pcg = Convert.ToDecimal(tolerance);
                    // Int and Ext mark the lower and upper ends of each accepted range. A negative
                    // tolerance puts the lower end above the upper, so every value falls outside
                    // and no page matches.
                    decimal maxIntA4Height = defaultA4Height - (defaultA4Height * pcg / 100);
                    decimal maxExtA4Height = defaultA4Height + (defaultA4Height * pcg / 100);
                    decimal maxIntA4Width = defaultA4Width - (defaultA4Width * pcg / 100);
                    decimal maxExtA4Width = defaultA4Width + (defaultA4Width * pcg / 100);

                    // Letter uses the same tolerance; with 1, the height range is 276.606 to
                    // 282.194 and the width range 213.741 to 218.059.
                    decimal pcgRangeLtrH = defaultLtrHeight * pcg / 100;
                    decimal pcgRangeLtrW = defaultLtrWidth  * pcg / 100;
                    decimal maxIntLtrHeight = defaultLtrHeight - pcgRangeLtrH;
                    decimal maxExtLtrHeight = defaultLtrHeight + pcgRangeLtrH;
                    decimal maxIntLtrWidth = defaultLtrWidth - pcgRangeLtrW;
                    decimal maxExtLtrWidth = defaultLtrWidth + pcgRangeLtrW;

                    // One page child is appended under root for each flagged page; this document
                    // is used only in the "*" branch.
                    var outXML = new XmlDocument();
                    outXML.AppendChild(XmlHelper.Child(outXML, "root"));
                    if (page.Equals("*"))
                    {
                        // The first page that fits a size fixes detectedPageFormat, with A4 taking
                        // precedence when a page fits both. Later pages are judged against it to
                        // catch documents that switch size part way.
                        string detectedPageFormat = "";
                        if (!String.IsNullOrEmpty(pageSizeOk)) Extension.SetVariable(pageSizeOk, "true");
                        for (int i = 0; i < doc.PageCount; i++)
                        {
                            try
                            {
                                // Pages are fetched with indexes from 0, and the XML uses i + 1,
                                // so the first page is recorded as page 1.
                                var crtPage = doc.GetPage(i);
                                decimal unitWidth = Convert.ToDecimal(crtPage.Width.ToString() );
                                decimal unitHeight = Convert.ToDecimal(crtPage.Height.ToString() );
                                // The factor 254/720 equals 25.4/72, the factor that turns points
                                // into millimetres; a width of 595.28 gives about 210.0. pixHeight
                                // holds the converted width and pixWidth the converted height, and
                                // the range checks and the XML width and height attributes use
                                // them in that sense.
                                decimal pixHeight = new decimal(254) * unitWidth / 720;
                                decimal pixWidth = new decimal(254) * unitHeight / 720;
                                // use_scaled_size replaces both values with the page's scaled size
                                // before the same conversion.
                                if (useScaled)
                                {
                                    unitWidth = Convert.ToDecimal(crtPage.ScaledWidth.ToString());
                                    unitHeight = Convert.ToDecimal(crtPage.ScaledHeight.ToString() );
                                    pixHeight = new decimal(254) * unitWidth / 720;
                                    pixWidth = new decimal(254) * unitHeight / 720;
                                }
                                bool isValidA4 = true, isValidLetter = true;
                                // A page fails a size only if it fails in both orientations. The
                                // first group tests portrait: the converted width against the
                                // width range and the height against the height range. The second
                                // group tests the page turned by 90 degrees. A 297 × 210 landscape
                                // page fails the first group but passes the second, so it stays
                                // valid A4.
                                if ((pixHeight > maxExtA4Width || pixWidth > maxExtA4Height || pixHeight < maxIntA4Width || pixWidth < maxIntA4Height) && ((pixHeight > maxExtA4Height || pixWidth > maxExtA4Width || pixHeight < maxIntA4Height || pixWidth < maxIntA4Width))) 
                                {
                                    isValidA4 = false;
                                }
                                // The same two-orientation test against the Letter ranges. At 1 %
                                // an A4 page of 210 × 297 fails both orientations, since 210 is
                                // below 213.741 and 297 is above 282.194.
                                if ((pixHeight > maxExtLtrWidth || pixWidth > maxExtLtrHeight || pixHeight < maxIntLtrWidth || pixWidth < maxIntLtrHeight) && ((pixHeight > maxExtLtrHeight || pixWidth > maxExtLtrWidth || pixHeight < maxIntLtrHeight || pixWidth < maxIntLtrWidth))) 
                                {
                                    isValidLetter = false;
                                }
                                // Only the first fitting page sets the format. A page that fits
                                // both sizes, which a large tolerance allows, counts as A4.
                                if (isValidA4 && String.IsNullOrEmpty(detectedPageFormat)) detectedPageFormat = "A4";
                                if (isValidLetter && String.IsNullOrEmpty(detectedPageFormat)) detectedPageFormat = "Letter";
                                // A page that fits neither size is listed without a note, whatever
                                // allow_mix says.
                                if (!isValidA4 && !isValidLetter)
                                {
                                    var childNode = outXML.DocumentElement.AppendChild(XmlHelper.Child(outXML, "page", "", XmlHelper.Attr(outXML, "page", (i + 1).ToString())));
                                    childNode.Attributes.Append(XmlHelper.Attr(outXML, "width", pixHeight.ToString()));
                                    childNode.Attributes.Append(XmlHelper.Attr(outXML, "height", pixWidth.ToString()));
                                }
                                else if (!detectedPageFormat.Equals("Letter") && !isValidA4 && !allowMix)
                                {
                                    // This branch is reached when the page fits Letter but not A4
                                    // and the document was detected as A4. A fitting page would
                                    // already have set Letter if nothing had been detected yet.
                                    // With allow_mix such a page is accepted without a node.
                                    var childNode = outXML.DocumentElement.AppendChild(XmlHelper.Child(outXML, "page", "", XmlHelper.Attr(outXML, "page", (i + 1).ToString())));
                                    childNode.Attributes.Append(XmlHelper.Attr(outXML, "width", pixHeight.ToString()));
                                    childNode.Attributes.Append(XmlHelper.Attr(outXML, "height", pixWidth.ToString()));
                                    childNode.Attributes.Append(XmlHelper.Attr(outXML, "Note", "A4 to Letter?"));
                                }
                                else if (!detectedPageFormat.Equals("A4") && !isValidLetter && !allowMix)
                                {
                                    // The mirror case: the document was detected as Letter and
                                    // this page fits only A4.
                                    var childNode = outXML.DocumentElement.AppendChild(XmlHelper.Child(outXML, "page", "", XmlHelper.Attr(outXML, "page", (i + 1).ToString())));
                                    childNode.Attributes.Append(XmlHelper.Attr(outXML, "width", pixHeight.ToString()));
                                    childNode.Attributes.Append(XmlHelper.Attr(outXML, "height", pixWidth.ToString()));
                                    childNode.Attributes.Append(XmlHelper.Attr(outXML, "Note", "Letter to A4?"));
                                }
                            }
                            catch (Exception ex)
                            {
                                // A page whose size cannot be read goes to HandleError with its
                                // zero-based index, and the loop goes on with the next page.
                                Extension.HandleError(activity, actionIndex, pageSizeOk, error_msg, report_error, String.Format("Error getting page size for page {0}", i), ex);
                            }
                        }
                        // Any listed page turns the success variable to "false". With no listed
                        // page, nothing is written to the result variable or file.
                        if (outXML.SelectNodes("//page").Count > 0)
                        {
                            if (!String.IsNullOrEmpty(pageSizeOk)) Extension.SetVariable(pageSizeOk, "false");
                            if (!String.IsNullOrEmpty(saveResultTo))
                            {
                                // The result variable receives a variable name, its own name with
                                // "_" appended, and the XML text goes into that second variable.
                                // For a name "res", res holds "res_" and res_ holds the XML.
                                Extension.SetVariable(saveResultTo, saveResultTo + "_");
                                Extension.SetVariable(saveResultTo + "_", outXML.OuterXml);
                            }
                            if (!String.IsNullOrEmpty(saveResultToFile))
                            {
                                try
                                {
                                    // A save failure goes through HandleError and leaves the
                                    // variables already set as they are.
                                    outXML.Save(saveResultToFile);
                                }
                                catch (Exception e)
                                {
                                    Extension.HandleError(activity, actionIndex, pageSizeOk, error_msg, report_error, String.Format("Error saving result to file {0}", saveResultToFile), e);
                                }
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            // pageNum goes to GetPage unchanged; the loop above makes the same
                            // call with indexes starting at 0.
                            var crtPage = doc.GetPage(pageNum);
                            decimal unitWidth = Convert.ToDecimal(crtPage.Width.ToString());
                            decimal unitHeight = Convert.ToDecimal(crtPage.Height.ToString() );
                            decimal pixHeight = new decimal(254) * unitWidth / 720;
                            decimal pixWidth = new decimal(254) * unitHeight / 720;
                            if (useScaled)
                            {
                                unitWidth = Convert.ToDecimal(crtPage.ScaledWidth.ToString());
                                unitHeight = Convert.ToDecimal(crtPage.ScaledHeight.ToString() );
                                pixHeight = new decimal(254) * unitWidth / 720;
                                pixWidth = new decimal(254) * unitHeight / 720;
                            }
                            bool isValidA4 = true, isValidLetter = true;
                            // The same tolerance and two-orientation tests as in the loop, applied
                            // to the single page.
                            if ((pixHeight > maxExtA4Width || pixWidth > maxExtA4Height || pixHeight < maxIntA4Width || pixWidth < maxIntA4Height) && ((pixHeight > maxExtA4Height || pixWidth > maxExtA4Width || pixHeight < maxIntA4Height || pixWidth < maxIntA4Width))) 
                            {
                                isValidA4 = false;
                            }
                            if ((pixHeight > maxExtLtrWidth || pixWidth > maxExtLtrHeight || pixHeight < maxIntLtrWidth || pixWidth < maxIntLtrHeight) && ((pixHeight > maxExtLtrHeight || pixWidth > maxExtLtrWidth || pixHeight < maxIntLtrHeight || pixWidth < maxIntLtrWidth))) 
                            {
                                isValidLetter = false;
                            }
                            if (!String.IsNullOrEmpty(pageSizeOk)) Extension.SetVariable(pageSizeOk, "true");

                            // A page that fits neither size writes "Invalid" and sets success to
                            // "false". A page that fits both reports "A4", because that test comes
                            // first.
                            if (!isValidA4 && !isValidLetter)
                            {
                                if (!String.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo, "Invalid");
                                if (!String.IsNullOrEmpty(pageSizeOk)) Extension.SetVariable(pageSizeOk, "false");
                            }
                            else if (isValidA4 && !String.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo, "A4");
                            else if (isValidLetter && !String.IsNullOrEmpty(saveResultTo)) Extension.SetVariable(saveResultTo, "Letter");
                        }
                        catch (Exception ex)
                        {
                            // Any exception while reading the page, for example from GetPage,
                            // reaches HandleError with pageNum as given.
                            Extension.HandleError(activity, actionIndex, pageSizeOk, error_msg, report_error, String.Format("Error getting page size for page {0}", pageNum), ex);
                        }
                    }
                }

                // The culture is restored by name from the value saved before the switch. This
                // line is reached after either branch because their page exceptions are caught
                // inside.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(cInfo.ToString());

                try
                {
                    // Only a document this call opened is closed; errors while closing are caught
                    // and dropped.
                    if (loaded)
                        doc.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Writes the document's page count to save_result_to and sets save_success_to to "true"
        /// once that write succeeds. When save_result_to is empty, the document is still opened and
        /// closed but nothing is written, and success stays "false".
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{E6098ECF-B120-4618-80F0-21766D6E8C12}", Category = "PDF", Subject = "Pages", Check = "Get Page Count", Parameters = "pdf,ignore_file_list,save_result_to,show_ignored,save_success_to", LicKey = "PDF")]
        public void GetPageCount(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int actionIndex = Extension.GetActionParamsIndex(activity, modParams);
            var aparams = activity.Implementations[actionIndex].ActionParameters;

            string pdfPath = Extension.GetParamResolved(P_PDF, aparams, modParams, false);
            string paramIgnores = Extension.GetParam(P_IGNORE_FILE_LIST, aparams, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", aparams, modParams, "false"));
            string saveResultTo = Extension.GetParamResolved("save_result_to", aparams, modParams, false, "").Trim();
            string result_param = Extension.GetParam("save_success_to", aparams, modParams, "").Trim();
            // As in the size check, the success variable is cleared before any early return.
            if (!String.IsNullOrEmpty(result_param)) Extension.SetVariable(result_param, "false");
            if (IgnoreThisDocument(activity, actionIndex, pdfPath, paramIgnores, showIgnored))
            {
                return;
            }
            if (!pdfPath.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)) return;

            if (activity.IsTest) return;

            bool loaded = false;
            var pdf = LoadPDFDocument(pdfPath, modParams, ref loaded, true);
            if (pdf == null)
            {
                // Unlike the size check, the load failure goes to HandleError with the reporting
                // flag false and no error-message variable.
                Extension.HandleError(activity, actionIndex, result_param, "", false, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdfPath);
                return;
            }
            else if ((pdf as string) != null && (pdf as string).Equals("file not found"))
            {
                // A missing file ends the call with success still "false".
                return;
            }
            else if ((pdf as PDFEx) != null)
            {
                // PDFEx documents are counted by the pdfium extension's method, which reads the
                // same parameters.
                _pdfiumExtension.pdfium_GetPageCount(activity, modParams);
                return;
            }
            else
            {
                var doc = (PDIDocument)pdf; 
                if (doc != null)
                {
                    if (!String.IsNullOrEmpty(saveResultTo))
                    {
                        try
                        {
                            // An exception from reading PageCount or setting the variables is
                            // dropped, so success becomes "true" only after the count has been
                            // written.
                            Extension.SetVariable(saveResultTo, doc.PageCount.ToString());
                            if (!String.IsNullOrEmpty(result_param)) Extension.SetVariable(result_param, "true");
                        }
                        catch
                        {
                        }
                    }
                }
                try
                {
                    if (loaded)
                        doc.Close();
                }
                catch
                {
                }
                return;
            }
        }


        /// <summary>
        /// Verifies that the links inside NEES gtoc.pdf files are valid (only VNeeS 2.3)
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="modParams"></param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{16E269BF-6198-4698-8005-0A70ADF1A5E1}", Category = "PDF", Subject = "Tables of Contents", Check = "Main TOC references (VNeeS_010 2.3)", Parameters = "toc_file,strict_nees_mode,ignore_file_list,forbid_links_to_add_info,include_encrypted", LicKey = "PDF")]
        public void Check_VNeeS_010(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Compares the links and bookmarks of a main TOC file with the files under its folder.
            // When sub-TOC files exist at the expected places, each must be reached by a link or
            // bookmark, and in strict_nees_mode other targets are flagged. When none exist, every
            // file under the folder that is not skipped must be the target of a qualifying link or
            // bookmark. Broken links and bookmarks are reported along the way.
            int actionIndex = Extension.GetActionParamsIndex(activity, modParams);
            var aparams = activity.Implementations[actionIndex].ActionParameters;
            string tocFile = Extension.GetParamResolved("toc_file", aparams, modParams, false);
            bool nees = Misc.BoolFromString(Extension.GetParamResolved("strict_nees_mode", aparams, modParams, false, "false"));
            string paramIgnores = Extension.GetParam(P_IGNORE_FILE_LIST, aparams, modParams, "");
            bool forbidLinksToAddInfo = Misc.BoolFromString(Extension.GetParamResolved("forbid_links_to_add_info", aparams, modParams, false, "false"));
            bool include_encrypted = Misc.BoolFromString(Extension.GetParam("include_encrypted", aparams, modParams, "false"));
            // process_multi_actions and case_sensitive are not in the exported parameter list, but
            // they are read and passed on to the link and bookmark readers.
            bool doMultiActiveCount = Misc.BoolFromString(Extension.GetParamResolved("process_multi_actions", aparams, modParams, false, "false"));
            string caseSensitive = Extension.GetParamResolved("case_sensitive", aparams, modParams, false, "");
            // A toc_file that does not exist ends the check with no finding.
            if (!File.Exists(tocFile)) return;

            // docPath is the TOC's folder; every candidate and target path below is resolved
            // against it.
            var docPath = new FileInfo(tocFile).DirectoryName;
            List<string> missingFiles = new List<string>();

            #region Find main-toc files
            // The candidate sub-TOCs start out as "missing". Each one that a link or bookmark in
            // the main TOC reaches is removed later. Paths are lower-cased and written with '\', as
            // BuildFullPath writes the link targets, so that the comparisons later on ignore case.
            if (File.Exists(Path.Combine(docPath, "p1\\p1-toc.pdf"))) missingFiles.Add(Path.Combine(docPath, "p1\\p1-toc.pdf").ToLower());
            if (File.Exists(Path.Combine(docPath, "p2\\p2-toc.pdf"))) missingFiles.Add(Path.Combine(docPath, "p2\\p2-toc.pdf").ToLower());
            if (File.Exists(Path.Combine(docPath, "p3\\p3-toc.pdf"))) missingFiles.Add(Path.Combine(docPath, "p3\\p3-toc.pdf").ToLower());
            if (File.Exists(Path.Combine(docPath, "p3\\3e-gmo\\p3e-toc.pdf"))) missingFiles.Add(Path.Combine(docPath, "p3\\3e-gmo\\p3e-toc.pdf").ToLower());
            if (File.Exists(Path.Combine(docPath, "p4\\p4-toc.pdf"))) missingFiles.Add(Path.Combine(docPath, "p4\\p4-toc.pdf").ToLower());
            if (File.Exists(Path.Combine(docPath, "p5\\p5-toc.pdf"))) missingFiles.Add(Path.Combine(docPath, "p5\\p5-toc.pdf").ToLower());
            if (File.Exists(Path.Combine(docPath, "p6\\p6-toc.pdf"))) missingFiles.Add(Path.Combine(docPath, "p6\\p6-toc.pdf").ToLower());

            // Only the direct subfolders of docPath are searched for m2-toc.pdf and m3-toc.pdf. A
            // folder whose path ends in add-info, compared without case, is skipped.
            foreach (string dir in Directory.EnumerateDirectories(docPath))
            {
                if (dir.EndsWith("add-info", StringComparison.InvariantCultureIgnoreCase)) continue;
                string fpath = Path.Combine(dir, "m2-toc.pdf");
                if (File.Exists(fpath)) missingFiles.Add(fpath.ToLower());
                fpath = Path.Combine(dir, "m3-toc.pdf");
                if (File.Exists(fpath)) missingFiles.Add(fpath.ToLower());

            }
            // Turns any '/' in the candidate paths, for instance from docPath, into '\' so they
            // compare equal to the resolved link targets.
            missingFiles = missingFiles.ConvertAll(f => f.Replace('/', '\\'));
            #endregion

            #region hyperlinks
            List<LinkInfo> hyperlinks;
            // Hyperlinks are read from the document only when _listHyperlinks has no entry for
            // this tocFile; otherwise the stored list is reused without opening the file.
            if (_listHyperlinks.ContainsKey(tocFile))
            {
                hyperlinks = _listHyperlinks[tocFile];
            }
            else
            {
                hyperlinks = new List<LinkInfo>();

                // loaded starts as true and is passed by ref. The document is closed only when
                // this call loaded it; a document that was already open is left open.
                bool loaded = true;
                try
                {
                    var pdf = LoadPDFDocument(tocFile, modParams, ref loaded, true);
                    if (pdf == null)
                    {
                        // A load failure here ends the whole check with no finding, unlike a load
                        // exception, which the catch below reports.
                        return;
                    }
                    else if ((pdf as string) != null && (pdf as string).Equals("file not found"))
                    {
                        return;
                    }
                    else if ((pdf as PDFEx) != null)
                    {
                        // A PDFEx document hands the whole check to the pdfium extension and
                        // returns, so neither the bookmarks nor the comparisons below run.
                        _pdfiumExtension.pdfium_Check_VNeeS_010(activity, modParams);
                        return;
                    }
                    else
                    {
                        var doc = (PDIDocument)pdf;
                        try
                        {
                            // GetHyperlinks fills the list through ref. If it throws, a finding is
                            // written and whatever the list holds by then is still used below.
                            GetHyperlinks(doc, tocFile, LinkType.notset, false, false, ref hyperlinks, doMultiActiveCount, include_encrypted, caseSensitive);
                        }
                        catch (Exception ex)
                        {
                            Extension.FindingPDF(activity, actionIndex,
                                tocFile, I18N.AddWrapper("i18n_txt_rpt_pdf_could_not_get_hyperlinks"), false, tocFile);
                            Logger.Error(m => m("Could not process hyperlinks from {0}", tocFile), ex);
                        }
                        try
                        {
                            if (loaded)
                                doc.Close();
                        }
                        catch
                        {
                        }

                        if (hyperlinks != null)
                        {
                            foreach (var lnk in hyperlinks)
                            {
                                // Each link is passed to UpdateCachedHyperlinkList under tocFile,
                                // after the document has been closed.
                                UpdateCachedHyperlinkList(tocFile, lnk);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Extension.FindingPDF(activity, actionIndex,
                        tocFile, I18N.AddWrapper("i18n_rpt_cannot_load_file"), false, tocFile);
                    Logger.Error(m => m("Could not load {0}", tocFile), ex);
                }
            }
            #endregion hyperlinks

            #region bookmarks
            List<LinkInfo> bookmarks;
            // Bookmarks follow the same cached-or-load path with their own store, _listBookmarks.
            // The file can therefore be opened a second time when only the hyperlinks were stored.
            if (_listBookmarks.ContainsKey(tocFile))
            {
                bookmarks = _listBookmarks[tocFile];
            }
            else
            {
                bookmarks = new List<LinkInfo>();
                bool loaded = true;
                try
                {
                    var pdf = LoadPDFDocument(tocFile, modParams, ref loaded, true);
                    if (pdf == null)
                    {
                        return;
                    }
                    else if ((pdf as string) != null && (pdf as string).Equals("file not found"))
                    {
                        return;
                    }
                    else if ((pdf as PDFEx) != null)
                    {
                        _pdfiumExtension.pdfium_Check_VNeeS_010(activity, modParams);
                        return;
                    }
                    else
                    {
                        var doc = (PDIDocument)pdf;
                        try
                        {
                            // The argument order differs from GetHyperlinks: the file name comes
                            // before the document.
                            GetBookmarks(tocFile, doc, LinkType.notset, false, false, ref bookmarks, doMultiActiveCount, include_encrypted, caseSensitive);
                        }
                        catch (Exception ex)
                        {
                            Extension.FindingPDF(activity, actionIndex,
                                tocFile, I18N.AddWrapper("i18n_txt_rpt_pdf_could_not_get_bookmarks"), true, tocFile);
                            Logger.Error(m => m("Could not process bookmarks from {0}", tocFile), ex);
                        }

                        try
                        {
                            if (loaded)
                                doc.Close();
                        }
                        catch
                        {
                        }

                        if (bookmarks != null)
                        {
                            foreach (var lnk in bookmarks)
                            {
                                UpdateCachedBookmarkList(tocFile, lnk);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Extension.FindingPDF(activity, actionIndex,
                        tocFile, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, tocFile);
                    Logger.Error(m => m("Could not load {0}", tocFile), ex);
                }
            }
            #endregion bookmarks

            // A non-empty candidate list means the folder has sub-TOCs, so the check is whether
            // the main TOC reaches each of them. An empty list switches to checking that every
            // file is linked.
            if (missingFiles.Count > 0)
            {
                foreach (var link in hyperlinks)
                {
                    // Each target is resolved against docPath and lower-cased so it can be matched
                    // with the lower-cased candidates.
                    var aux = Extension.BuildFullPath(docPath, link.TargetFile, false).ToLower();
                    // The add-info finding is written only when forbid_links_to_add_info is set;
                    // the link is still matched and checked afterwards either way.
                    if ((aux.Contains("/add-info/") || aux.Contains("\\add-info\\")) & forbidLinksToAddInfo)
                    {
                        Extension.FindingPDF(activity, actionIndex, tocFile, Path.GetFileName(tocFile), false, "Found link pointing to document in add-info (which is not allowed): " + aux.Replace(docPath.Replace('/', '\\').ToLower() + "\\", ""));
                    }
                    // Each candidate is removed on its first match, so a second link to the same
                    // sub-TOC falls into the else branch, where the -toc.pdf test keeps it from
                    // being reported. Two links to p1/p1-toc.pdf remove the candidate once and
                    // raise no finding.
                    if (missingFiles.Contains(aux.ToLower()))
                    {
                        missingFiles.Remove(aux);
                    }
                    else
                    {
                        // In strict mode, a link to a file that is not among the remaining
                        // candidates is reported unless its target name ends with -toc.pdf. The
                        // message shows the path relative to docPath.
                        if (nees && !string.IsNullOrEmpty(link.TargetFile) && !link.TargetFile.ToLower().EndsWith("-toc.pdf")) Extension.FindingPDF(activity, actionIndex,
                            tocFile, I18N.AddWrapper("i18n_txt_rpt_issues_found"), false, I18N.AddWrapper("i18n_txt_rpt_pdf_unexpected_link_in_vnees_main_toc") + aux.Replace(docPath.Replace('/', '\\').ToLower() + "\\", ""));
                    }
                    // Every hyperlink is passed to ReportBrokenLink, whether it matched a
                    // candidate or not.
                    ReportBrokenLink(activity, actionIndex, link, tocFile);
                }

                // Bookmarks get the same treatment as hyperlinks and can also remove candidates,
                // so a sub-TOC reached only by a bookmark counts as linked.
                foreach (var link in bookmarks)
                {
                    var aux = Extension.BuildFullPath(docPath, link.TargetFile, false).ToLower();
                    if ((aux.Contains("/add-info/") || aux.Contains("\\add-info\\")) & forbidLinksToAddInfo)
                    {
                        Extension.FindingPDF(activity, actionIndex, tocFile, Path.GetFileName(tocFile), true, "Found bookmark pointing to document in add-info (which is not allowed): " + aux.Replace(docPath.Replace('/', '\\').ToLower() + "\\", ""));
                    }
                    if (missingFiles.Contains(aux.ToLower()))
                    {
                        missingFiles.Remove(aux);
                    }
                    else
                    {
                        if (nees && !string.IsNullOrEmpty(link.TargetFile) && !link.TargetFile.ToLower().EndsWith("-toc.pdf")) Extension.FindingPDF(activity, actionIndex,  
                            tocFile, tocFile, false, I18N.AddWrapper("i18n_txt_rpt_pdf_unexpected_bookmark_in_vnees_main_toc") + aux.Replace(docPath.Replace('/', '\\').ToLower() + "\\", ""));
                    }
                    ReportBrokenBookmark(activity, actionIndex, link, tocFile);
                }

                // Whatever is left was reached by neither a link nor a bookmark and is reported as
                // a missing link, with its path shown relative to docPath.
                foreach (var mf in missingFiles)
                {
                    Extension.FindingPDF(activity, actionIndex,
                        tocFile, tocFile, false, I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_in_vnees_main_toc") + mf.Replace(docPath.Replace('/', '\\').ToLower() + "\\", ""));
                }
            }
            else
            {
                // Without sub-TOCs, every file under docPath at any depth is checked for an
                // incoming link or bookmark.
                foreach (var file in IO.EnumerateFiles(docPath, "*.*", SearchOption.AllDirectories))
                {
                    // Only gtoc.pdf at the top of docPath is skipped by this name test; a TOC with
                    // another file name is not.
                    if (file.Equals(Path.Combine(docPath, "gtoc.pdf"), StringComparison.InvariantCultureIgnoreCase)) continue;

                    // reports a finding if a link in gtoc is not allowed
                    if (file.ToLower().Replace('/', '\\').Contains("\\add-info\\"))
                    {
                        // IsLinked is asked about gtoc.pdf in docPath, not about tocFile, and the
                        // finding is written only when forbid_links_to_add_info is set.
                        if (IsLinked(Path.Combine(docPath, "gtoc.pdf"), file) & forbidLinksToAddInfo)
                        {
                            Extension.FindingPDF(activity, actionIndex, Path.GetFileName(tocFile), "gtoc.pdf should not have a link or bookmark to files in add-info", true, file);
                        }
                    }
                    // With no ignore list, add-info files are skipped. With a list, IgnoreFile
                    // alone decides, so add-info files are checked unless the list covers them.
                    if (string.IsNullOrEmpty(paramIgnores))
                    {
                        if (file.ToLower().Replace('/', '\\').Contains("\\add-info\\"))
                        {
                            continue;
                        }

                    }
                    else
                    {
                        if (IgnoreFile(file.ToLower(), paramIgnores))
                        {
                            continue;
                        }

                    }
                    // A file counts as linked if a hyperlink, or failing that a bookmark, resolves
                    // to it. Matching entries are passed to ReportBrokenLink or
                    // ReportBrokenBookmark.
                    bool fileAlreadyReported = false;
                    foreach (var link in hyperlinks)
                    {
                        // Only entries that carry the iseq flag, carry neither idoc nor rooted,
                        // and have a non-empty target take part.
                        if (!((link.LinkType & LinkType.iseq) == LinkType.iseq)) continue;
                        if ((link.LinkType & LinkType.idoc) == LinkType.idoc) continue;
                        if ((link.LinkType & LinkType.rooted) == LinkType.rooted) continue;
                        if (string.IsNullOrEmpty(link.TargetFile)) continue;

                        // Both sides are lower-cased and the file path has '/' turned into '\', so
                        // the match ignores case and separator style.
                        if (Extension.BuildFullPath(docPath, link.TargetFile, false).ToLower().Equals(file.Replace('/', '\\').ToLower()))
                        {
                            fileAlreadyReported = true;
                            ReportBrokenLink(activity, actionIndex, link, tocFile);
                        }
                    }

                    // Bookmarks are searched only when no hyperlink matched, so a file reached by
                    // both gets only its hyperlinks checked for breakage.
                    if (!fileAlreadyReported)
                    {
                        foreach (var link in bookmarks)
                        {
                            if (!((link.LinkType & LinkType.iseq) == LinkType.iseq)) continue;
                            if ((link.LinkType & LinkType.idoc) == LinkType.idoc) continue;
                            if ((link.LinkType & LinkType.rooted) == LinkType.rooted) continue;
                            if (string.IsNullOrEmpty(link.TargetFile)) continue;


                            if (Extension.BuildFullPath(docPath, link.TargetFile, false).ToLower().Equals(file.Replace('/', '\\').ToLower()))
                            {
                                fileAlreadyReported = true;
                                ReportBrokenBookmark(activity, actionIndex, link, tocFile);
                            }
                        }
                    }

                    // reports a finding if a file in the document is not linked
                    if (!fileAlreadyReported)
                    {
                        // The message ends with the full path of the file as enumerated, not a
                        // path relative to docPath.
                        Extension.FindingPDF(activity, actionIndex, 
                            tocFile, tocFile, false, I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + file);
                    }
                }
            }
        }
    }
}
