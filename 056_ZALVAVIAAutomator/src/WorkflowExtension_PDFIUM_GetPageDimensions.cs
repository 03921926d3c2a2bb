/*
 * Reads the size and rotation of one page, or of every page when page_number is "*", and builds an
 * XML document with one page element for each page read. Widths and heights are given in points
 * and also converted to inches (points / 72) and millimetres (points × 25.4 / 72). The XML has its
 * commas removed and is then stored in a variable and/or saved to a file. The thread culture is
 * switched to en-US only after the document has opened and is restored before a PDF loaded here is
 * closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using System.Xml;
using Patagames.Pdf.Net;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDFIUM
    {
        /// <summary>
        /// This action has no pages or show_in_report parameters; the result goes only to variables
        /// or a file.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{6A60259D-2838-4673-80E1-F7C9B4647C96}",
            Category = "PDFIUM",
            Subject = "Pages",
            Check = "Get page size",
            Parameters = P_PDF + "," +
                P_IGNORE_FILE_LIST + ",save_result_to_var,save_result_to_file,show_ignored,page_number,save_success_to,save_error_to,report_error",
            LicKey = "PDF")]
        public void pdfium_GetPageDimensions(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int id = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> Actions = activity.Implementations[id].ActionParameters;

            string fileName = Extension.GetParamResolved(P_PDF, Actions, modParams, false);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, Actions, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", Actions, modParams, "false"));
            // When save_result_to_var is not given, the value of save_result_to is used instead;
            // the result is trimmed.
            string resultVariable = Extension.GetParamResolved("save_result_to_var", Actions, modParams, false, Extension.GetParamResolved("save_result_to", Actions, modParams, false, "")).Trim();
            string resultFile = Extension.GetParamResolved("save_result_to_file", Actions, modParams, false, "").Trim();
            string page = Extension.GetParamResolved("page_number", Actions, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParam("save_success_to", Actions, modParams, "").Trim();
            bool reportError = Misc.BoolFromString(Extension.GetParam("report_error", Actions, modParams, "false"));
            string saveErrorTo = Extension.GetParam("save_error_to", Actions, modParams, "");

            // Success starts as "false" and is set to "true" only after the PDF has opened, so
            // ignored files, test runs and failed loads leave it "false".
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "false");

            if (pdfium_IgnoreThisDocument(activity, id, true, fileName, ignoreFileList, showIgnored) || !fileName.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)) return;
            if (activity.IsTest) return;
            
            // bMustClose is set only when the PDF is loaded here; a PDFEx passed in through
            // modParams is not closed.
            bool bMustClose = false;
            PDFEx pdf;
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                pdf = pdfium_TryLoadPDF(fileName, modParams, true, false);
                bMustClose = true;
            }
            else
            {
                pdf = (PDFEx)modParams[P_PDFEX].Value;
            }
            // This return happens before the culture is switched, so nothing needs restoring.
            if (pdf.PdfiumDoc == null)
            {
                Extension.HandleError(activity, id, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), fileName);
                if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, "Could not open document");
                return;
            }

            // en-US makes Convert.ToDecimal read the printed float sizes with a '.' decimal point
            // and makes the output use '.' as well.
            var culture_old = new System.Globalization.CultureInfo(System.Threading.Thread.CurrentThread.CurrentCulture.ToString());
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");

            int pageNo = 0;
            // An empty or non-numeric page_number leaves pageNo at 0, so Pages[0] is read in the
            // single-page case.
            if (Misc.IsNumeric(page)) pageNo = Convert.ToInt32(page);

            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");
            
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(XmlHelper.Child(doc, "root", ""));
            // Only the exact value "*" selects all pages; every other value goes down the
            // single-page path.
            if (page.Equals("*"))
            {
                // all pages
                foreach (PdfPage pg in pdf.PdfiumDoc.Pages)
                {
                    try
                    {
                        // Example: a width of 612 pt gives 612 / 72 = 8.5 inches and 254 × 612 /
                        // 720 = 215.9 mm.
                        decimal widthPt = Convert.ToDecimal(pg.Width.ToString());
                        decimal heightPt = Convert.ToDecimal(pg.Height.ToString());
                        decimal widthMm = 254m * widthPt / 720m;
                        decimal heightMm = 254m * heightPt / 720m;

                        XmlNode pageNode = doc.DocumentElement.AppendChild(
                                                XmlHelper.Child(doc, "page", "",
                                                    XmlHelper.Attr(doc, "number", (pg.PageIndex + 1).ToString())
                                                ));
                        pageNode.Attributes.Append(XmlHelper.Attr(doc, "width", pg.Width.ToString()));
                        pageNode.Attributes.Append(XmlHelper.Attr(doc, "width_inches", (widthPt / 72m).ToString()));
                        pageNode.Attributes.Append(XmlHelper.Attr(doc, "width_mm", widthMm.ToString()));
                        pageNode.Attributes.Append(XmlHelper.Attr(doc, "height", pg.Height.ToString()));
                        pageNode.Attributes.Append(XmlHelper.Attr(doc, "height_inches", (heightPt / 72m).ToString()));
                        pageNode.Attributes.Append(XmlHelper.Attr(doc, "height_mm", heightMm.ToString()));
                        pageNode.Attributes.Append(XmlHelper.Attr(doc, "rotate", pg.Rotation.ToString()));
                        pg.Dispose();
                    }
                    catch (Exception ex)
                    {
                        // The try is per page, so a failing page is reported with its zero-based
                        // index and the loop goes on with the next page.
                        Extension.HandleError(activity, id, saveSuccessTo, saveErrorTo, reportError, string.Format("Error getting page size for page {0}", pg.PageIndex), ex);
                    }
                }
            }
            else
            {
                // single page       
                try
                {
                    // The page's number attribute is pageNo as given, while the all-pages path
                    // writes PageIndex + 1.
                    using (PdfPage pg = pdf.PdfiumDoc.Pages[pageNo])
                    {
                        decimal widthPt = Convert.ToDecimal(pg.Width.ToString());
                        decimal heightPt = Convert.ToDecimal(pg.Height.ToString());
                        decimal widthMm = 254m * widthPt / 720m;
                        decimal heightMm = 254m * heightPt / 720m;

                        XmlNode pageNode = doc.DocumentElement.AppendChild(
                                                XmlHelper.Child(doc, "page", "",
                                                    XmlHelper.Attr(doc, "number", pageNo.ToString())
                                                ));
                        pageNode.Attributes.Append(XmlHelper.Attr(doc, "width", pg.Width.ToString()));
                        pageNode.Attributes.Append(XmlHelper.Attr(doc, "width_inches", (widthPt / 72m).ToString()));
                        pageNode.Attributes.Append(XmlHelper.Attr(doc, "width_mm", widthMm.ToString()));
                        pageNode.Attributes.Append(XmlHelper.Attr(doc, "height", pg.Height.ToString()));
                        pageNode.Attributes.Append(XmlHelper.Attr(doc, "height_inches", (heightPt / 72m).ToString()));
                        pageNode.Attributes.Append(XmlHelper.Attr(doc, "height_mm", heightMm.ToString()));
                        pageNode.Attributes.Append(XmlHelper.Attr(doc, "rotate", pg.Rotation.ToString()));
                    }
                }
                catch (Exception ex)
                {
                    Extension.HandleError(activity, id, saveSuccessTo, saveErrorTo, reportError, string.Format("Error getting page size for page {0}", pageNo), ex);
                }
            }

            // Under en-US the decimals contain no commas, so the removal leaves the numeric values
            // unchanged.
            string sOutput = doc.OuterXml.Replace(",", ""); // remove comma to not mess up csv saving
            if (!string.IsNullOrEmpty(resultVariable))
            {
                // The named variable receives the name of a second variable, its own name plus
                // "_", which holds the comma-free XML.
                Extension.SetVariable(resultVariable, resultVariable + "_");
                Extension.SetVariable(resultVariable + "_", sOutput);
            }

            if (!string.IsNullOrEmpty(resultFile))
            {
                try
                {
                    // The comma-free text is parsed again before saving, so the file content
                    // matches what the variable holds.
                    XmlDocument d = new XmlDocument();
                    d.LoadXml(sOutput);
                    d.Save(resultFile);
                }
                catch (Exception ex)
                {
                    Extension.HandleError(activity, id, saveSuccessTo, saveErrorTo, reportError, string.Format("Error saving result to file {0}", resultFile), ex);
                }
            }

            // The culture is restored only after both outputs have been formatted.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture_old.ToString());

            // Exceptions from Close are swallowed, and its result is not checked.
            try
            {
                if (bMustClose) pdf.Close(modParams);
            }
            catch
            {
                
            }
        }
    }
}
