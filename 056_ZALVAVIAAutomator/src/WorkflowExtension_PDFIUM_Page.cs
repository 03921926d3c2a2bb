/*
 * Implements three workflow actions on PDF pages, plus private helpers for unit conversion, text
 * size and colour checks, region emptiness and page-range formatting. Each action reads its
 * parameters and sets its success variable to "false". It returns early for ignored files,
 * non-.pdf files or test runs. Otherwise it either reuses a document passed in through modParams
 * or loads its own and closes it at the end. The page size check converts each page from PDF units
 * to millimetres and matches it, in either orientation, against A4 and Letter sizes widened by a
 * percentage tolerance; mismatches go into XML and into a compact page list built by
 * OptimizeSummary. Annotation removal edits each selected page's Annots array in place and marks
 * the document for saving.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Xml;

using ZALVAVIA.Automator.Globals;

// Specific
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using Patagames.Pdf.Net.Annotations;
using Patagames.Pdf;
using System.Linq;
using System.Drawing;
using System.Windows;
using System.Collections;
using System.Threading;
using System.Globalization;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDFIUM

    {
        /// <summary>
        /// Checks one page (page_number) or every page ("*") against A4 and Letter sizes. For a
        /// single page the result variable gets "A4", "Letter" or "Invalid". For all pages,
        /// mismatching pages go into an XML summary that can be saved to a variable or file and
        /// shown as a finding, and the success variable ends "false" when any page was listed.
        /// </summary>
        [Export("MethodExport"),
        WorkflowExtensionExport(Id = "{D2E28108-A399-48DD-9F40-B18DFBD56DA5}", Category = "PDFIUM", Subject = "Pages", Check = "Check page size", Parameters = "pdf,ignore_file_list,save_result_to_var,save_result_to_file,show_ignored,page_number,save_success_to,save_error_to,report_error,tolerance,allow_mix,width_a4,width_letter,height_a4,height_letter,hide_findings", LicKey = "PDF")]
        public void pdfium_CheckPageDimensions(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {

            // Index of the implementation whose parameters apply to this run; actionParams and
            // modParams are both passed to every parameter lookup below.
            int i = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[i].ActionParameters;

            string file = Extension.GetParamResolved(P_PDF, actionParams, modParams, replaceVars: false);
            string ignore_file_list = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            // When save_result_to_var is not set, the value of save_result_to is used as the
            // fallback.
            string resultVar = Extension.GetParamResolved("save_result_to_var", actionParams, modParams, replaceVars: false, Extension.GetParamResolved("save_result_to", actionParams, modParams, replaceVars: false)).Trim();
            string resultFile = Extension.GetParamResolved("save_result_to_file", actionParams, modParams, replaceVars: false).Trim();
            string pageToCheck = Extension.GetParamResolved("page_number", actionParams, modParams, replaceVars: false).Trim();
            string tolerance = Extension.GetParamResolved("tolerance", actionParams, modParams, replaceVars: false).Trim();
            string width_A4 = Extension.GetParamResolved("width_a4", actionParams, modParams, replaceVars: false).Trim();
            string height_A4 = Extension.GetParamResolved("height_a4", actionParams, modParams, replaceVars: false).Trim();
            string width_letter = Extension.GetParamResolved("width_letter", actionParams, modParams, replaceVars: false).Trim();
            string height_letter = Extension.GetParamResolved("height_letter", actionParams, modParams, replaceVars: false).Trim();
            bool allowMix = Misc.BoolFromString(Extension.GetParamResolved("allow_mix", actionParams, modParams, replaceVars: false, "false"));
            string successVar = Extension.GetParam("save_success_to", actionParams, modParams, "").Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParam("report_error", actionParams, modParams, "false"));
            bool hideFindings = Misc.BoolFromString(Extension.GetParam("hide_findings", actionParams, modParams, "false"));
            string errMessageVar = Extension.GetParam("save_error_to", actionParams, modParams, "");

            // Success starts as "false" so every early return below leaves it that way; it is set
            // to "true" only once the document has been opened.
            if (!string.IsNullOrEmpty(successVar)) Extension.SetVariable<string>(successVar, "false");

            // Check if ignored
            if (pdfium_IgnoreThisDocument(activity, i, true, file, ignore_file_list, showIgnored) || !file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)) return;

            // If on test mode, exit now
            if (activity.IsTest) return;

            // Open the document
            PDFEx doc;
            bool closeDocument = false;
            // A PDFEx stored under P_PDFEX in modParams is a document the caller already opened;
            // it is used as is and not closed here. Otherwise the file is loaded, and
            // closeDocument marks it as owned by this method, to be closed at the end.
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                doc = pdfium_TryLoadPDF(file, modParams, true, false);
                closeDocument = true;
            }
            else
            {
                doc = (PDFEx)modParams[P_PDFEX].Value;
            }
            // A failed load leaves PdfiumDoc null; the error is reported and nothing else runs, so
            // the success variable stays "false".
            if (doc.PdfiumDoc == null)
            {
                Extension.HandleError(activity, i, successVar, errMessageVar, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), file);
                if (!string.IsNullOrEmpty(errMessageVar)) Extension.SetVariable<string>(errMessageVar, "Could not open document");
            }
            else
            {
                // The current culture is saved and en-US is set for the whole check. Decimal
                // parsing of the tolerance and size parameters, and the ToString/ToDecimal round
                // trip of page sizes, then use '.' as the decimal separator whatever the machine's
                // settings. The saved culture is restored afterwards.
                CultureInfo currentCulture = new CultureInfo(Thread.CurrentThread.CurrentCulture.ToString());
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

                // A non-numeric page_number that is not "*" leaves page at 0. The number is used
                // directly as the Pages index, unlike the reports, which add 1 to PageIndex.
                int page = 0;
                if (Misc.IsNumeric(pageToCheck)) page = Convert.ToInt32(pageToCheck);
                if (!string.IsNullOrEmpty(successVar)) Extension.SetVariable<string>(successVar, "true");

                // -1 marks the all-pages mode, which the branch below selects by testing
                // pageToCheck again.
                if (pageToCheck.Equals("*"))
                    page = -1;

                // Default sizes are in millimetres, portrait, and each can be replaced by a
                // numeric width_/height_ parameter. The Letter defaults are 8.5 × 11 inches times
                // 25.4.
                decimal h_A4 = new decimal(297);        // 29.7
                decimal w_A4 = new decimal(210);        // 21.0
                decimal h_Letter = new decimal(279.4);  // 11 inch
                decimal w_Letter = new decimal(215.9);  // 8.5 inch

                if (!string.IsNullOrEmpty(height_A4) && Misc.IsDouble(height_A4)) h_A4 = Convert.ToDecimal(height_A4);
                if (!string.IsNullOrEmpty(width_A4) && Misc.IsDouble(width_A4)) w_A4 = Convert.ToDecimal(width_A4);
                if (!string.IsNullOrEmpty(height_letter) && Misc.IsDouble(height_letter)) h_Letter = Convert.ToDecimal(height_letter);
                if (!string.IsNullOrEmpty(width_letter) && Misc.IsDouble(width_letter)) w_Letter = Convert.ToDecimal(width_letter);

                // Tolerance is a percentage of each dimension and defaults to 1 when the parameter
                // is not numeric.
                decimal dTolerance = 1;
                if (Misc.IsDouble(tolerance))
                    dTolerance = Convert.ToDecimal(tolerance);

                // Each dimension gets a band of plus or minus the tolerance. With the defaults, A4
                // height runs 294.03 to 299.97 and A4 width 207.9 to 212.1, while Letter width
                // runs 213.741 to 218.059. At 1% no page can therefore match both sizes; larger
                // tolerances can make the bands overlap.
                decimal hLimitDown_A4 = h_A4 - (h_A4 * dTolerance) / 100;
                decimal hLimitUp_A4 = h_A4 + (h_A4 * dTolerance) / 100;
                decimal wLimitDown_A4 = w_A4 - (w_A4 * dTolerance) / 100;
                decimal wLimitUp_A4 = w_A4 + (w_A4 * dTolerance) / 100;

                decimal hLimitDown_Letter = h_Letter - (h_Letter * dTolerance) / 100;
                decimal hLimitUp_Letter = h_Letter + (h_Letter * dTolerance) / 100;
                decimal wLimitDown_Letter = w_Letter - (w_Letter * dTolerance) / 100;
                decimal wLimitUp_Letter = w_Letter + (w_Letter * dTolerance) / 100;

                // Create report xml
                XmlDocument summary = new XmlDocument();
                // The summary root collects one "page" element per flagged page; their count later
                // decides success.
                summary.AppendChild(XmlHelper.Child(summary, "root", ""));

                // Check page size
                if (pageToCheck.Equals("*"))
                {
                    // check holds the size of the first page that matched A4 or Letter (A4 wins if
                    // both match) and is never changed afterwards. When mixing is not allowed,
                    // later pages are judged against it.
                    string check = "";

                    if (!string.IsNullOrEmpty(successVar)) Extension.SetVariable<string>(successVar, "true");

                    int numPages = 0;
                    int nTotPages = 0;

                    foreach (PdfPage pageDoc in doc.PdfiumDoc.Pages)
                    {
                        numPages++;
                        nTotPages++;
                        // Progress is reported once per 100 pages, with the running total and the
                        // page count.
                        if (numPages == 100)
                        {
                            numPages = 0;
                            activity?.ReportProgress(Path.GetFileName(doc.File) + " (" + nTotPages + "/" + doc.PdfiumDoc.Pages.Count + ")");
                        }

                        try
                        {
                            // Width and height go through ToString and back under en-US so they
                            // become decimals for exact band comparisons.
                            decimal dw = Convert.ToDecimal(pageDoc.Width.ToString());
                            decimal dh = Convert.ToDecimal(pageDoc.Height.ToString());

                            // PDF units are 1/72 inch, so millimetres = units × 25.4 / 72. A 595 ×
                            // 842 page gives 209.90 × 297.04 mm, inside the A4 bands; 612 × 792
                            // gives 215.9 × 279.4, exactly Letter.
                            decimal mm_w = (new decimal(254) * dw) / new decimal(720);
                            decimal mm_h = (new decimal(254) * dh) / new decimal(720);

                            bool isA4 = true;
                            bool isLetter = true;

                            // A page fails A4 only if it is outside the bands in portrait (first
                            // group) and also in landscape (second group, height against the width
                            // band and width against the height band). An 842 × 595 page fails
                            // portrait but passes landscape, so it stays A4.
                            if (
                                (mm_h > hLimitUp_A4 || mm_w > wLimitUp_A4 || mm_h < hLimitDown_A4 || mm_w < wLimitDown_A4)
                                &&
                                ((mm_h > wLimitUp_A4 || mm_w > hLimitUp_A4) || (mm_h < wLimitDown_A4 || mm_w < hLimitDown_A4))
                               )
                            {
                                isA4 = false;
                            }


                            // Same two-orientation test against the Letter bands.
                            if (
                                (mm_h > hLimitUp_Letter || mm_w > wLimitUp_Letter || mm_h < hLimitDown_Letter || mm_w < wLimitDown_Letter)
                                &&
                                ((mm_h > wLimitUp_Letter || mm_w > hLimitUp_Letter) || (mm_h < wLimitDown_Letter || mm_w < hLimitDown_Letter))
                               )
                            {
                                isLetter = false;
                            }

                            if (isA4 && String.IsNullOrEmpty(check)) check = "A4";
                            if (isLetter && String.IsNullOrEmpty(check)) check = "Letter";

                            // A page matching neither size is recorded with its one-based number
                            // and its millimetre width and height, and the loop moves on.
                            if (!isA4 && !isLetter)
                            {
                                XmlNode XpageDoc = summary.DocumentElement.AppendChild(XmlHelper.Child(summary, "page", "", XmlHelper.Attr(summary, "page", (pageDoc.PageIndex + 1).ToString())));
                                XpageDoc.Attributes.Append(XmlHelper.Attr(summary, "width", mm_w.ToString()));
                                XpageDoc.Attributes.Append(XmlHelper.Attr(summary, "height", mm_h.ToString()));
                                continue;
                            }
                            else
                            {
                                // Without allow_mix, a page whose size differs from check is
                                // flagged. When the first matching page was A4 and this one is
                                // only Letter, the note reads "A4 to Letter?"; in the opposite
                                // case it reads "Letter to A4?". With allow_mix both sizes pass.
                                if (!check.Equals("Letter") && !isA4 && !allowMix)
                                {
                                    XmlNode XpageDoc = summary.DocumentElement.AppendChild(XmlHelper.Child(summary, "page", "", XmlHelper.Attr(summary, "page", (pageDoc.PageIndex + 1).ToString())));
                                    XpageDoc.Attributes.Append(XmlHelper.Attr(summary, "width", mm_w.ToString()));
                                    XpageDoc.Attributes.Append(XmlHelper.Attr(summary, "height", mm_h.ToString()));
                                    XpageDoc.Attributes.Append(XmlHelper.Attr(summary, "Note", "A4 to Letter?"));
                                    continue;
                                }
                                if (!check.Equals("A4") && !isLetter && !allowMix)
                                {
                                    XmlNode XpageDoc = summary.DocumentElement.AppendChild(XmlHelper.Child(summary, "page", "", XmlHelper.Attr(summary, "page", (pageDoc.PageIndex + 1).ToString())));
                                    XpageDoc.Attributes.Append(XmlHelper.Attr(summary, "width", mm_w.ToString()));
                                    XpageDoc.Attributes.Append(XmlHelper.Attr(summary, "height", mm_h.ToString()));
                                    XpageDoc.Attributes.Append(XmlHelper.Attr(summary, "Note", "Letter to A4?"));
                                }
                            }

                            pageDoc.Dispose();

                        }
                        catch (Exception e)
                        {
                            // A failure on one page is reported with its zero-based PageIndex, and
                            // the loop continues with the next page.
                            Extension.HandleError(activity, i, successVar, errMessageVar, reportError, string.Format("Error getting page size for page {0}", pageDoc.PageIndex), e);
                        }
                    }
                    // Any flagged page turns success to "false". An empty summary leaves it "true"
                    // and produces no output.
                    if (summary.SelectNodes("//page").Count > 0)
                    {
                        if (!string.IsNullOrEmpty(successVar)) Extension.SetVariable<string>(successVar, "false");
                        // Save in var
                        if (!string.IsNullOrEmpty(resultVar))
                        {
                            // The result variable receives the name of a second variable, its own
                            // name plus "_", and that second variable holds the XML summary.
                            Extension.SetVariable<string>(resultVar, resultVar + "_");
                            Extension.SetVariable<string>(resultVar + "_", summary.OuterXml);
                        }

                        // Save in file
                        if (!string.IsNullOrEmpty(resultFile))
                        {
                            try
                            {
                                // A save failure is reported through HandleError and does not stop
                                // the finding below.
                                summary.Save(resultFile);
                            }
                            catch (Exception e)
                            {
                                Extension.HandleError(activity, i, successVar, errMessageVar, reportError, string.Format("Error saving result to file {0}", resultFile), e);
                            }
                        }


                        if (!hideFindings)
                        {
                            // Flagged page numbers are collected in document order, already
                            // one-based, for the compact finding text.
                            List<string> pagesFilter = new List<string>();
                            foreach (XmlNode p in summary.SelectNodes("//page"))
                            {
                                pagesFilter.Add(p.Attributes["page"].Value);
                            }

                            if (pagesFilter.Count > 0)
                            {
                                string pages = "";
                                // OptimizeSummary replaces the inner pages of a run with "-1". The
                                // loop prints "-" for the first marker of a run and nothing for
                                // the markers after it, and prints real numbers followed by ", ".
                                // For 1,2,3,5 the list becomes 1,-1,3,5 and the string "1, -3, 5,
                                // ". After trimming and replacing ", -", the finding shows "1-3,
                                // 5".
                                pagesFilter = OptimizeSummary(pagesFilter);
                                pages = "";
                                foreach (string page_ in pagesFilter)
                                {
                                    pages += (page_.Equals("-1") ? (!pages.EndsWith("-") ? "-" : "") : page_ + ", ");
                                }
                                if (pages.EndsWith(", ")) pages = pages.Remove(pages.Length - 2);
                                pages = pages.Replace(",-", "-");
                                pages = pages.Replace(", -", "-");
                                Extension.Finding(activity, i, "Incorrect Page Size", false, file, pages);
                            }
                        }

                    }
                }
                else
                {


                    // Check page size of single page

                    try
                    {
                        // Single-page mode: an index beyond the page count throws and ends in the
                        // catch below, which reports the error.
                        using (PdfPage pageDoc = doc.PdfiumDoc.Pages[page])
                        {
                            // Convert  unidades PDF to mm          
                            decimal dw = Convert.ToDecimal(pageDoc.Width.ToString());
                            decimal dh = Convert.ToDecimal(pageDoc.Height.ToString());

                            decimal mm_w = (new decimal(254) * dw) / new decimal(720);
                            decimal mm_h = (new decimal(254) * dh) / new decimal(720);

                            bool isA4 = true;
                            bool isLetter = true;

                            if (
                                (mm_h > hLimitUp_A4 || mm_w > wLimitUp_A4 || mm_h < hLimitDown_A4 || mm_w < wLimitDown_A4)
                                &&
                                ((mm_h > wLimitUp_A4 || mm_w > hLimitUp_A4) || (mm_h < wLimitDown_A4 || mm_w < hLimitDown_A4))
                               )
                            {
                                isA4 = false;
                            }
                            if (
                                (mm_h > hLimitUp_Letter || mm_w > wLimitUp_Letter || mm_h < hLimitDown_Letter || mm_w < wLimitDown_Letter)
                                &&
                                ((mm_h > wLimitUp_Letter || mm_w > hLimitUp_Letter) || (mm_h < wLimitDown_Letter || mm_w < hLimitDown_Letter))
                               )
                            {
                                isLetter = false;
                            }

                            // Success is set to "true" after the size test and turned back to
                            // "false" only when the page is neither size. The result variable gets
                            // "Invalid", "A4" (preferred when both match) or "Letter".
                            if (!string.IsNullOrEmpty(successVar)) Extension.SetVariable<string>(successVar, "true");

                            if (!isA4 && !isLetter)
                            {
                                if (!string.IsNullOrEmpty(resultVar)) Extension.SetVariable<string>(resultVar, "Invalid");
                                if (!string.IsNullOrEmpty(successVar)) Extension.SetVariable<string>(successVar, "false");
                            }
                            else
                            {
                                if (isA4 && !string.IsNullOrEmpty(resultVar)) Extension.SetVariable<string>(resultVar, "A4");
                                else if (isLetter && !string.IsNullOrEmpty(resultVar)) Extension.SetVariable<string>(resultVar, "Letter");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Extension.HandleError(activity, i, successVar, errMessageVar, reportError, string.Format("Error getting page size for page {0}", page), e);
                    }
                }



                // The culture saved at the start is restored before the document is closed.
                Thread.CurrentThread.CurrentCulture = new CultureInfo(currentCulture.ToString());
                GC.Collect();

                try
                {
                    // Only a document loaded by this method is closed. An exception from Close is
                    // swallowed, so the results already stored stay in place.
                    if (closeDocument) doc.Close(modParams);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Stores the document's page count as a string in save_result_to. Success becomes "true"
        /// only when a result variable is named and the count was stored; with no result variable
        /// it stays "false" even for a readable document.
        /// </summary>
        [Export("MethodExport"),
        WorkflowExtensionExport(Id = "{D6677F21-6FEE-4C99-8DD6-60FCA39EB05F}", Category = "PDFIUM", Subject = "Pages", Check = "Get page count", Parameters = "pdf,ignore_file_list,save_result_to,show_ignored,save_success_to,report_error,save_error_to", LicKey = "PDF")]
        public void pdfium_GetPageCount(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {

            int i = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[i].ActionParameters;

            string file = Extension.GetParamResolved(P_PDF, actionParams, modParams, replaceVars: false);
            string ignore_file_list = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            string resultVar = Extension.GetParamResolved("save_result_to", actionParams, modParams, replaceVars: false, "").Trim();
            string successVar = Extension.GetParam("save_success_to", actionParams, modParams, "").Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParam("report_error", actionParams, modParams, "false"));
            string errMessageVar = Extension.GetParam("save_error_to", actionParams, modParams, "");

            if (!string.IsNullOrEmpty(successVar)) Extension.SetVariable<string>(successVar, "false");

            // Check if ignored
            if (pdfium_IgnoreThisDocument(activity, i, true, file, ignore_file_list, showIgnored) || !file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)) return;

            // If on test mode, exit now
            if (activity.IsTest) return;

            // Open the document
            PDFEx doc;
            bool closeDocument = false;
            // Same ownership rule as the size check: a document passed under P_PDFEX is reused and
            // left open, otherwise it is loaded here and closed at the end.
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                doc = pdfium_TryLoadPDF(file, modParams, true, false);
                closeDocument = true;
            }
            else
            {
                doc = (PDFEx)modParams[P_PDFEX].Value;
            }

            if (doc.PdfiumDoc == null)
            {
                Extension.HandleError(activity, i, successVar, errMessageVar, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), file);
                if (!string.IsNullOrEmpty(errMessageVar)) Extension.SetVariable<string>(errMessageVar, "Could not open document");
            }
            else
            {
                if (!string.IsNullOrEmpty(resultVar))
                {
                    // Any failure while reading the count or setting the variable is swallowed,
                    // leaving success "false".
                    try
                    {
                        Extension.SetVariable<string>(resultVar, doc.PdfiumDoc.Pages.Count.ToString());
                        if (!string.IsNullOrEmpty(successVar)) Extension.SetVariable<string>(successVar, "true");

                    }
                    catch
                    {
                    }
                }

                try
                {
                    if (closeDocument) doc.Close(modParams);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Removes annotations whose Subtype names are listed in annotation_types, or all of them
        /// for "*". It works on the pages listed in pages: all pages for "*" or empty, and "last"
        /// adds the final page. Each page with removals can add a finding, and the document is
        /// marked for saving when anything was removed.
        /// </summary>
        [Export("MethodExport"),
        WorkflowExtensionExport(Id = "{FF08D609-480E-4D05-9F66-02B815CF18E4}", Category = "PDFIUM", Subject = "Pages", Check = "Remove Annotations", Parameters = "pdf,ignore_file_list,pages,show_ignored,save_success_to,report_error,save_error_to,annotation_types,show_in_report", LicKey = "PDF")]
        public void pdfium_RemoveAnnotations(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int i = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[i].ActionParameters;

            string file = Extension.GetParamResolved(P_PDF, actionParams, modParams, replaceVars: false);
            string ignore_file_list = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            string pages = Extension.GetParamResolved("pages", actionParams, modParams, replaceVars: false, "").Trim();
            string successVar = Extension.GetParam("save_success_to", actionParams, modParams, "").Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParam("report_error", actionParams, modParams, "false"));
            string errMessageVar = Extension.GetParam("save_error_to", actionParams, modParams, "");
            string annotation = Extension.GetParamResolved("annotation_types", actionParams, modParams, replaceVars: false, "");
            bool show_in_report = Misc.BoolFromString(Extension.GetParam("show_in_report", actionParams, modParams, "false"));

            // The list is wrapped in commas so the test below matches whole names. "Link,Text"
            // becomes ",Link,Text,", and a subtype matches only as ",Link," or ",Text,". An empty
            // list is left empty and matches no subtype, so nothing is removed.
            if (!string.IsNullOrEmpty(annotation) && !annotation.Equals("*")) annotation = "," + annotation + ",";

            if (!string.IsNullOrEmpty(successVar)) Extension.SetVariable<string>(successVar, "false");

            // Check if ignored
            if (pdfium_IgnoreThisDocument(activity, i, true, file, ignore_file_list, showIgnored) || !file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)) return;

            // If on test mode, exit now
            if (activity.IsTest) return;

            // Open the document
            PDFEx doc;
            bool closeDocument = false;
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                doc = pdfium_TryLoadPDF(file, modParams, true, false);
                closeDocument = true;
            }
            else
            {
                doc = (PDFEx)modParams[P_PDFEX].Value;
            }

            if (doc.PdfiumDoc == null)
            {
                Extension.HandleError(activity, i, successVar, errMessageVar, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), file);
                if (!string.IsNullOrEmpty(errMessageVar)) Extension.SetVariable<string>(errMessageVar, "Could not open document");
            }
            else
            {
                List<string> page2select = new List<string>();
                // Page selections are split on commas and passed through ResolvePages; an empty
                // result means every page is processed. Entries are compared as strings with
                // one-based page numbers.
                if (!pages.Equals("*") && !String.IsNullOrEmpty(pages))
                {
                    page2select.AddRange(pages.Split(new char[] { ',' }));
                }
                page2select = ResolvePages(page2select);

                // When "last" appears anywhere in pages, the page count is added, which is the
                // one-based number of the final page.
                if (pages.ToLower().Contains("last"))
                {
                    page2select.Add(doc.PdfiumDoc.Pages.Count.ToString());
                }

                List<string> pagesFilter = new List<string>();

                int numPages = 0;
                int nTotPages = 0;
                foreach (PdfPage pageDoc in doc.PdfiumDoc.Pages)
                {
                    numPages++;
                    nTotPages++;
                    if (numPages == 100)
                    {
                        numPages = 0;
                        activity?.ReportProgress(Path.GetFileName(doc.File) + " (" + nTotPages + "/" + doc.PdfiumDoc.Pages.Count + ")");
                    }

                    // p is the one-based page number, used both for selection and in the finding.
                    int p = pageDoc.PageIndex + 1;
                    if (page2select.Count == 0 || page2select.Contains(p.ToString()))
                    {
                        PdfTypeBase v_page;
                        // Pages without an Annots entry are skipped. The entry may be an indirect
                        // reference, so it is resolved to reach the array that gets edited.
                        if (pageDoc.Dictionary.TryGetValue("Annots", out v_page))
                        {
                            PdfTypeBase v_annots_org = v_page.Resolve();
                            if (v_annots_org.Is<PdfTypeArray>())
                            {
                                List<PdfTypeBase> lToDelete = new List<PdfTypeBase>();

                                // Matching entries are only collected here and removed after the
                                // loop, so removing does not shift the indexes being walked.
                                for (int ix = 0; ix < (v_annots_org as PdfTypeArray).Count; ix++)
                                {
                                    PdfTypeBase v_annot = (v_annots_org as PdfTypeArray)[ix];
                                    // Each entry is resolved to its annotation dictionary to read
                                    // Subtype. The unresolved entry is kept for removal because
                                    // that is the object stored in the array.
                                    PdfTypeBase v_annot_resolved = v_annot.Resolve();

                                    if (v_annot_resolved.Is<PdfTypeDictionary>())
                                    {
                                        PdfTypeBase v_subtype;
                                        if (v_annot_resolved.As<PdfTypeDictionary>().TryGetValue("Subtype", out v_subtype))
                                        {
                                            if (v_subtype.Is<PdfTypeName>())
                                            {
                                                string annot_subtype = (v_subtype as PdfTypeName).Value;
                                                // The subtype name is copied before the object is
                                                // disposed; a null name becomes empty and cannot
                                                // match a comma-wrapped list.
                                                v_subtype.Dispose();
                                                if (annot_subtype == null) annot_subtype = "";

                                                if (annotation.Equals("*") || annotation.Contains("," + annot_subtype + ","))
                                                {
                                                    lToDelete.Add(v_annot);
                                                }

                                            }
                                        }
                                    }
                                }
                                foreach (PdfTypeBase todelete in lToDelete)
                                {
                                    (v_annots_org as PdfTypeArray).Remove(todelete);
                                }
                                // Marks the document as needing to be saved; for a document passed
                                // in through modParams, the mark stays on that shared object.
                                if (lToDelete.Count > 0) doc.IsSaveRequired = true;

                                if (show_in_report && lToDelete.Count>0)
                                {
                                    // The finding records the file, the one-based page and how
                                    // many annotations were removed from it.
                                    Extension.Finding(activity, i, "Annotations removed", false, doc.File, p.ToString(), lToDelete.Count.ToString());          
                                }
                            }
                            v_annots_org.Dispose();
                            v_page.Dispose();
                        }
                        pageDoc.Dispose();
                    }
                }
                // Success is "true" once every page was visited, whether or not anything was
                // removed.
                if (!string.IsNullOrEmpty(successVar)) Extension.SetVariable<string>(successVar, "true");
                try
                {
                    // For a document opened here, a false return from Close is reported as a
                    // failed save of the modified PDF; exceptions from Close are swallowed.
                    if (closeDocument && !doc.Close(modParams))
                        Extension.HandleError(activity, i, successVar, errMessageVar, reportError, "Error when saving modified PDF", file);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Converts PDF units (1/72 inch) to millimetres: 72 units give 25.4 mm, and 595 units give
        /// about 209.9 mm.
        /// </summary>
        private decimal UnitsToMM(float units)
        {
            return Convert.ToDecimal((254f * units) / 720f);
        }

        /// <summary>
        /// Inverse of UnitsToMM: 25.4 mm gives 72 units, and 210 mm gives about 595.3 units.
        /// </summary>
        private double MMToUnits(double mm)
        {
            return (720.0 * mm) / 254.0;
        }
        /// <summary>
        /// Lazily yields the size and text of each text object whose effective size is below
        /// iMinFontSize and whose trimmed text has at least iFontCheckWindow characters. An
        /// iMinFontSize of -1 or less yields nothing. Nothing is examined until the result is
        /// enumerated.
        /// </summary>
        private IEnumerable<Tuple<float, string>> CheckFontSize(PdfPage page, int iMinFontSize, int iFontCheckWindow)
        {

            if (iMinFontSize > -1)
                foreach (PdfPageObject po in page.PageObjects)
                {
                    if (!(po is PdfTextObject))
                    {
                        continue;
                    }
                    PdfTextObject pto = po as PdfTextObject;
                    float fSize = pto.FontSize;
                    // The font size is scaled by the matrix's d entry, its vertical scale: a
                    // 10-point font with d = 0.5 counts as 5. A failure while reading the matrix
                    // keeps the unscaled size.
                    if (pto.Matrix != null)
                    {
                        try { fSize = fSize * pto.Matrix.d; } catch { }
                    }
                    if (fSize < iMinFontSize && !string.IsNullOrEmpty(pto.TextUnicode.Trim()))
                    {
                        if (pto.TextUnicode.Trim().Length >= iFontCheckWindow)
                        {
                            yield return new Tuple<float, string>(fSize, pto.TextUnicode);
                        }
                    }
                }
        }

        /// <summary>
        /// Lazily yields the original fill colour, a hyperlink flag and the text for each text
        /// object whose colour is not within tolerance of any allowed colour. Text overlapping a
        /// link annotation is judged against colorHyperlinks, other text against colorText, and an
        /// empty list accepts every colour. When the matching correction flag is set, a failing
        /// object's colour becomes the first allowed colour, but the yielded colour is the one read
        /// before the change.
        /// </summary>
        private IEnumerable<Tuple<FS_COLOR, bool, string>> CheckFontColor(PdfPage page, List<FS_COLOR> colorText, List<FS_COLOR> colorHyperlinks, double tolerance, int iFontCheckWindow, bool makeCorrectionsText, bool makeCorrectionsHyperlinks)
        {
            foreach (PdfPageObject po in page.PageObjects)
            {
                if (!(po is PdfTextObject))
                {
                    continue;
                }
                PdfTextObject pto = po as PdfTextObject;
                FS_COLOR fsFColor = pto.FillColor;
                if (!string.IsNullOrEmpty(pto.TextUnicode.Trim()) && pto.TextUnicode.Trim().Length >= iFontCheckWindow)
                {
                    bool isOk = false;
                    bool IsLink = false;
                    // The bounding box is turned into a top-down rectangle: PDF y grows upwards,
                    // so top becomes page height minus top. This matches the rectangles built in
                    // IntersectsWithAnnotation.
                    Rectangle r = new Rectangle(Convert.ToInt32(po.BoundingBox.left), Convert.ToInt32(page.Height - po.BoundingBox.top), Convert.ToInt32(po.BoundingBox.Width), Convert.ToInt32(po.BoundingBox.Height));

                    if (IntersectsWithAnnotation(page, r, true))
                    {
                        IsLink = true;
                    }

                    if (IsLink)
                    {
                        if (colorHyperlinks.Count == 0) isOk = true;
                        foreach (FS_COLOR c in colorHyperlinks)
                        {
                            if (ColourDistance(fsFColor, c) <= tolerance)
                            {
                                isOk = true;
                                break;
                            }
                        }
                        if (!isOk & makeCorrectionsHyperlinks)
                        {
                            try
                            {
                                // Reached only when the list is non-empty, since an empty list
                                // makes isOk true; any exception from setting the colour is
                                // swallowed.
                                pto.FillColor = colorHyperlinks[0];
                            }
                            catch { }
                        }
                    }
                    else
                    {
                        if (colorText.Count == 0) isOk = true;
                        foreach (FS_COLOR c in colorText)
                        {
                            if (ColourDistance(fsFColor, c) <= tolerance)
                            {
                                isOk = true;
                                break;
                            }
                        }
                        if (!isOk & makeCorrectionsText)
                        {
                            try
                            {
                                pto.FillColor = colorText[0];
                            }
                            catch { }
                        }
                    }
                    // Corrections above happen only as the sequence is enumerated, so a caller
                    // that stops early leaves later objects unchanged.
                    if (!isOk)
                    {
                        yield return new Tuple<FS_COLOR, bool, string>(fsFColor, IsLink, pto.TextUnicode);
                    }
                }
            }
        }

        /// <summary>
        /// Weighted RGB distance: red and blue differences are weighted by the mean red value
        /// (shifted right by 8, that is, divided by 256), green by 4, and the sum is square-rooted.
        /// Identical colours give 0. Black against white gives rmean 127 and terms 162308 + 260100
        /// + 162562 = 584970, so the distance is about 764.8. Tolerances passed to CheckFontColor
        /// use this scale.
        /// </summary>
        public static double ColourDistance(FS_COLOR e1, FS_COLOR e2)
        {
            long rmean = ((long)e1.R + (long)e2.R) / 2;
            long r = (long)e1.R - (long)e2.R;
            long g = (long)e1.G - (long)e2.G;
            long b = (long)e1.B - (long)e2.B;
            return Math.Sqrt((((512 + rmean) * r * r) >> 8) + 4 * g * g + (((767 - rmean) * b * b) >> 8));
        }

        /// <summary>
        /// Accepts three forms: "#RRGGBB" through ColorTranslator.FromHtml, a colour name through
        /// Color.FromName, or "r,g,b" decimal components, so "255,0,0" gives red. Only R, G and B
        /// are carried into the FS_COLOR; alpha is dropped.
        /// </summary>
        private FS_COLOR Get_FS_COLOR(string color)
        {
            Color cColor;
            if (!color.Contains(","))
            {
                if (color.StartsWith("#"))
                    cColor = ColorTranslator.FromHtml(color);
                else
                    cColor = Color.FromName(color);
            }
            else
            {
                string[] colores = color.Split(new char[] { ',' });
                // Fewer than three comma-separated parts, or non-numeric ones, throw here to the
                // caller.
                cColor = Color.FromArgb(Convert.ToInt32(colores[0]), Convert.ToInt32(colores[1]), Convert.ToInt32(colores[2]));
            }
            return new FS_COLOR((int)cColor.R, (int)cColor.G, (int)cColor.B);
        }

        /// <summary>
        /// Returns true when nothing on the page overlaps r. A null page or a null page object list
        /// counts as empty. r is used in top-down coordinates as given, while object boxes are
        /// flipped as in CheckFontColor.
        /// </summary>
        private bool IsEmptyRegion(PdfPage page, Rect r, bool checkOnlyTextAndAnnots = false)
        {
            if (page == null) return true;
            if (page.PageObjects == null) return true;

            Rectangle rr = new Rectangle(Convert.ToInt32(r.Left), Convert.ToInt32(r.Top), Convert.ToInt32(r.Width), Convert.ToInt32(r.Height));
            foreach (PdfPageObject po in page.PageObjects)
            {
                // Any annotation overlapping the region makes it non-empty; with
                // checkOnlyTextAndAnnots, only text objects are compared after that.
                if (IntersectsWithAnnotation(page, rr))
                    return false;

                if (checkOnlyTextAndAnnots && !(po is PdfTextObject)) continue;

                Rectangle ro = new Rectangle(Convert.ToInt32(po.BoundingBox.left), Convert.ToInt32(page.Height - po.BoundingBox.top), Convert.ToInt32(po.BoundingBox.Width), Convert.ToInt32(po.BoundingBox.Height));
                // Objects with zero width or height are ignored, and IntersectsWith needs real
                // overlap, so touching edges do not count.
                if (ro.IntersectsWith(rr) && ro.Width > 0 && ro.Height > 0) return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when any annotation overlaps rr with a non-zero area; checkHyperlinksOnly
        /// limits the test to link annotations. Each annotation is disposed right after its
        /// rectangle is read, including the one that produced a match.
        /// </summary>
        private bool IntersectsWithAnnotation(PdfPage page, Rectangle rr, bool checkHyperlinksOnly = false)
        {
            if (page.Annots == null) return false;
            foreach (PdfAnnotation a in page.Annots)
            {
                if (checkHyperlinksOnly && !(a is PdfLinkAnnotation)) continue;

                Rectangle ro = new Rectangle(Convert.ToInt32(a.Rectangle.left), Convert.ToInt32(page.Height - a.Rectangle.top), Convert.ToInt32(a.Rectangle.Width), Convert.ToInt32(a.Rectangle.Height));
                a.Dispose();
                if (ro.IntersectsWith(rr) && ro.Width > 0 && ro.Height > 0) return true;
            }
            return false;
        }

        /// <summary>
        /// Compresses a list of page numbers by replacing pages inside a consecutive run with "-1"
        /// markers, keeping the first and last entries. For 1,2,3,4 the result is 1,-1,-1,4, and
        /// for 1,2,3,5 it is 1,-1,3,5; a single entry comes back unchanged. Entries must parse as
        /// integers. Any exception is written to the console and the part built so far is returned,
        /// which for an empty input is an empty list.
        /// </summary>
        private List<string> OptimizeSummary(List<string> list)
        {
            List<string> hotList = new List<string>();
            int hotSpot = 1;
            try
            {
                hotList.Add(list[0]);
                // The loop skips the first and last entries. An inner entry becomes "-1" when it
                // is one less than the next entry and the entries at hotSpot-1 and hotSpot are
                // consecutive or the first of them is -1. Otherwise it is copied.
                for (int i = 1; i < list.Count - 1; i++)
                {
                    if (int.Parse(list[i]) == int.Parse(list[i + 1]) - 1 && (int.Parse(list[hotSpot - 1]) == -1 || int.Parse(list[hotSpot - 1]) == int.Parse(list[hotSpot]) - 1))
                    {
                        hotSpot = i + 1;
                        hotList.Add("-1");
                    }
                    else
                    {
                        hotList.Add(list[i]);
                        hotSpot = i + 1;
                    }
                }
                // The last entry is added separately because the loop stops before it; with one
                // entry it was already added as the first.
                if (list.Count > 1)
                    hotList.Add(list[list.Count - 1]);
            }
            catch (Exception e) { Console.WriteLine(e); }

            return hotList;
        }
    }
}
