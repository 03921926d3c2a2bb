/*
 * Checks the text and hyperlink colours on the chosen pages of a PDF against the allowed colours
 * given in the action parameters. Where rectify_text_color or rectify_hyperlink_color is set, it
 * can also rewrite page content and mark the document for saving. Each page result from
 * CheckFontColor is recorded twice: its page number goes into a text list or a hyperlink list,
 * and, when output or details are requested, a page element in an XML log. After the pages are
 * scanned, the thread culture is restored and a PDF opened here is closed. The XML is then written
 * to a file or a variable, and the findings are reported either line by line or as a compact
 * page-range summary.
 */
using ZALVAVIA.Automator.Globals;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Patagames.Pdf;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDFIUM
    {
        #region PDFIUM

        /// <summary>
        /// Each name in Parameters is read below by exact name, except color_for_text and
        /// color_for_hyperlinks, which are matched by prefix, so every key that starts with one of
        /// those names adds another allowed colour.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id="{53B98860-6114-4E3D-9771-1F68D5F2E04C}",
            Category = "PDFIUM",
            Subject = "Pages",
            Check = "Find pages with incorrect font colors",
            Parameters = P_PDF + "," +
            P_IGNORE_FILE_LIST + "," +
            "pages,show_ignored,save_result_to_var,save_result_to_file,show_in_report,save_error_to,save_success_to,report_error,color_for_text,color_for_hyperlinks,color_tolerance,min_text_length,rectify_hyperlink_color,rectify_text_color,include_details",
            LicKey = "PDF")]
        public void pdfium_FindPagesWithIncorrectFontColors(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // id picks the implementation whose ActionParameters become Actions, the dictionary
            // every parameter lookup below reads from.
            int id = Extension.GetActionParamsIndex(activity, modParams);

            Dictionary<string, ActionParam> Actions = activity.Implementations[id].ActionParameters;
            string file = Extension.GetParamResolved(P_PDF, Actions, modParams, false);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, Actions, modParams);
            string pages = Extension.GetParamResolved("pages", Actions, modParams, false, "");
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", Actions, modParams, "false"));
            string resultVariable = Extension.GetParam("save_result_to_var", Actions, modParams, "");
            string resultFile = Extension.GetParamResolved("save_result_to_file", Actions, modParams, false, "");
            bool showInReport = Misc.BoolFromString(Extension.GetParam("show_in_report", Actions, modParams, "false"));
            string saveErrorTo = Extension.GetParamResolved("save_error_to", Actions, modParams, false, "");
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", Actions, modParams, false, "");
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", Actions, modParams, false, "false"));
            string colorTolerance = Extension.GetParamResolved("color_tolerance", Actions, modParams, false, "");
            string minTextLength = Extension.GetParamResolved("min_text_length", Actions, modParams, false, "");
            bool rectifyTextColor = Misc.BoolFromString(Extension.GetParamResolved("rectify_text_color", Actions, modParams, false, "false"));
            bool rectifyHyperlinkColor = Misc.BoolFromString(Extension.GetParamResolved("rectify_hyperlink_color", Actions, modParams, false, "false"));
            bool includeDetails = Misc.BoolFromString(Extension.GetParamResolved("include_details", Actions, modParams, false, "false"));

            // Ignored documents and files not ending in ".pdf" return here, before save_error_to
            // and save_success_to are reset, so those variables keep whatever values they held
            // before.
            if (pdfium_IgnoreThisDocument(activity, id, true, file, ignoreFileList, showIgnored) || !file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
                return;

            // In test mode the parameters are read but no document is opened and no variable is
            // changed.
            if (activity.IsTest) return;

            // The current culture is copied by name, and en-US is set so that numbers are parsed
            // and printed with a '.' decimal point; every return after this point restores the
            // saved culture first.
            var culture_old = new System.Globalization.CultureInfo(System.Threading.Thread.CurrentThread.CurrentCulture.ToString());
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");

            // The error variable starts empty and the success variable starts as "true";
            // HandleError calls below receive both names.
            if (!string.IsNullOrEmpty(saveErrorTo))
                Extension.SetVariable(saveErrorTo, "");

            if (!string.IsNullOrEmpty(saveSuccessTo))
                Extension.SetVariable(saveSuccessTo, "true");

            // An empty or non-numeric min_text_length becomes 5, and the value is passed to
            // CheckFontColor as it stands.
            int minTextLengthInt = -1;
            if (!int.TryParse(minTextLength, out minTextLengthInt))
                minTextLengthInt = 5;

            List<FS_COLOR> colorsForText = new List<FS_COLOR>();
            List<FS_COLOR> colorsForHyperlinks = new List<FS_COLOR>();
            try
            {
                // Every action parameter is scanned, so the allowed colours can be spread over any
                // number of keys; empty values are skipped.
                foreach (var kvp in Actions)
                {
                    if (kvp.Key.StartsWith("color_for_hyperlinks"))
                    {
                        var color = Extension.GetParamResolved(kvp.Key, Actions, modParams, false, "");
                        if (!string.IsNullOrEmpty(color)) colorsForHyperlinks.Add(Get_FS_COLOR(color));
                    }
                    else if (kvp.Key.StartsWith("color_for_text"))
                    {
                        var color = Extension.GetParamResolved(kvp.Key, Actions, modParams, false, "");
                        if (!string.IsNullOrEmpty(color)) colorsForText.Add(Get_FS_COLOR(color));
                    }
                }
            }
            catch
            {
                // Any exception while converting a colour value aborts the whole action with
                // "Invalid color value". No PDF has been opened yet, so only the culture needs
                // restoring.
                Extension.HandleError(activity, id, saveSuccessTo, saveErrorTo, reportError, "", I18N.AddWrapperWithDefault("i18n_txt_color_parameter_error", "Invalid color value"));
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture_old.ToString());
                return;
            }

            // bMustClose records ownership: a PDF loaded here is closed after the scan, while one
            // passed in through modParams under P_PDFEX is left open for its owner.
            bool bMustClose = false;
            PDFEx pdf;
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                pdf = pdfium_TryLoadPDF(file, modParams, true, false);
                bMustClose = true;
            }
            else
            {
                pdf = (PDFEx)modParams[P_PDFEX].Value;
            }
            // A document that failed to load is reported, and save_error_to is then overwritten
            // with a fixed message.
            if (pdf.PdfiumDoc == null)
            {
                Extension.HandleError(activity, id, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), file);
                if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, "Could not open document");
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture_old.ToString());
                return;
            }

            // The log holds one page element per page with findings, each containing text and
            // hyperlink children.
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("root"));

            // Page numbers are stored as strings, each at most once per list, ready for
            // OptimizeSummary at the end.
            List<string> pagesWithIncorrectTextColors = new List<string>();
            List<string> pagesWithIncorrectHyperlinkColors = new List<string>();



            try
            {
                // "*" or an empty value leaves the list empty, which means every page. Otherwise
                // the comma-separated entries go through ResolvePages, and a "last" anywhere in
                // the value adds the page count, e.g. "1,last" on a 12-page file also adds "12",
                // which matches pageNo = PageIndex + 1 of the final page.
                List<string> pagesToProcess = new List<string>();
                if (!pages.Equals("*") && !string.IsNullOrEmpty(pages))
                {
                    pagesToProcess.AddRange(pages.Split(','));
                }
                pagesToProcess = ResolvePages(pagesToProcess);
                if (pages.ToLower().Contains("last"))
                {
                    pagesToProcess.Add(pdf.PdfiumDoc.Pages.Count.ToString());
                }

                // Each entry in failedPages is reported on its own and joined as "Page n:
                // message;" into the text that replaces save_error_to once the loop ends.
                Dictionary<int, string> failedPages = new Dictionary<int, string>();
                int currPage = 0;
                int page = 0;
                foreach (PdfPage pg in pdf.PdfiumDoc.Pages)
                {
                    // Both counters also advance on skipped pages; currPage resets every 100 pages
                    // to trigger a progress message, while page keeps the running position, e.g.
                    // "(200/350)".
                    currPage++;
                    page++;

                    // this is processing heavy, so update progress status generously
                    if (currPage == 100 && activity != null)
                    {
                        currPage = 0;
                        activity.ReportProgress(Path.GetFileName(pdf.File) + " (" + page.ToString() + "/" + pdf.PdfiumDoc.Pages.Count.ToString() + ")");
                    }

                    //get BazPdfFile PageNo, which is PageIndex+1
                    int pageNo = pg.PageIndex + 1;

                    //if there are pages specified, only work on those...
                    if (pagesToProcess.Count > 0 && !pagesToProcess.Contains(pageNo.ToString()))
                    {
                        // Pages not selected are passed over before the colour check.
                        continue;
                    }

                    // Parsed on every processed page with the en-US culture; an empty tolerance
                    // means 0 (exact colour), a non-numeric one throws and goes to the outer
                    // catch, ending the loop.
                    double tolerance = string.IsNullOrEmpty(colorTolerance) ? 0 : Convert.ToDouble(colorTolerance);

                    // pageNode is looked up again for every result, because several results on one
                    // page must share one page element.
                    XmlNode pageNode = null;

                    // only build the detailed log if a result target or the details are requested
                    bool requiresDetailedLog = (!string.IsNullOrEmpty(resultFile) || !string.IsNullOrEmpty(resultVariable)) || includeDetails;

                    // Each tuple carries the found colour (Item1), whether the text is a hyperlink
                    // (Item2) and the text itself (Item3); the rectify flags are handed on with
                    // the colour lists.
                    foreach (var result in CheckFontColor(pg, colorsForText, colorsForHyperlinks, tolerance, minTextLengthInt, rectifyTextColor, rectifyHyperlinkColor))
                    {
                        // A false Item2 counts the page as having a wrong text colour, and a true
                        // Item2 counts it as having a wrong hyperlink colour.
                        if (!result.Item2 && !pagesWithIncorrectTextColors.Contains(pageNo.ToString()))
                            pagesWithIncorrectTextColors.Add(pageNo.ToString());

                        if (result.Item2 && !pagesWithIncorrectHyperlinkColors.Contains(pageNo.ToString()))
                            pagesWithIncorrectHyperlinkColors.Add(pageNo.ToString());

                        if (requiresDetailedLog)
                        {
                            // The XPath looks for an existing element for this page number and
                            // creates one only on the first result for the page.
                            pageNode = doc.SelectSingleNode("//page[@number='" + pageNo.ToString() + "']");
                            if (pageNode == null)
                            {
                                pageNode = doc.DocumentElement.AppendChild(
                                                    XmlHelper.Child(doc, "page", "",
                                                        XmlHelper.Attr(doc, "number", pageNo.ToString())
                                                    ));
                            }

                            // The colour is written as "R,G,B", e.g. "255,0,0", and the text is
                            // passed through MakeStringXmlCompliant before it becomes element
                            // content.
                            if (!result.Item2)
                            {
                                pageNode.AppendChild(XmlHelper.Child(doc, "text", MakeStringXmlCompliant(result.Item3), 
                                    XmlHelper.Attr(doc, "color", result.Item1.R.ToString() + "," + result.Item1.G.ToString() + "," + result.Item1.B.ToString())));
                            }
                            else
                            {
                                pageNode.AppendChild(XmlHelper.Child(doc, "hyperlink", MakeStringXmlCompliant(result.Item3),
                                                    XmlHelper.Attr(doc, "color", result.Item1.R.ToString() + "," + result.Item1.G.ToString() + "," + result.Item1.B.ToString())
                                                ));
                            }
                        }
                    }

                    // The lists count pages across the whole run, so once any page has a match for
                    // an enabled rectify option, every later processed page also regenerates its
                    // content. Any failure here is ignored and does not stop the loop.
                    try
                    {
                        // only need to regenerate content if we are modifying the color
                        if ((rectifyTextColor && pagesWithIncorrectTextColors.Count > 0)
                           || rectifyHyperlinkColor && pagesWithIncorrectHyperlinkColors.Count > 0)
                        {
                            pg.GenerateContent(false);
                        }
                    }
                    catch
                    {

                    }

                    // The page object is disposed once it has been checked and possibly
                    // regenerated.
                    pg.Dispose();
                }

                string errors = "";
                if (failedPages.Count > 0)
                {
                    foreach (int key in failedPages.Keys)
                    {
                        Extension.HandleError(activity, id, saveSuccessTo, null, reportError, file, string.Format("Page {0}: {1}", key.ToString(), failedPages[key]));
                        errors = errors + string.Format("Page {0}: {1}", key.ToString(), failedPages[key]) + ";";
                    }
                }
                // After a full scan the error variable holds the joined page errors, or an empty
                // string when there are none.
                if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, errors);
            }
            catch (Exception ex)
            {
                // An exception on any page ends the scan there; the pages already logged still
                // reach the output steps below.
                Extension.HandleError(activity, id, saveSuccessTo, saveErrorTo, reportError, "Error processing: " + file, ex);
            }

            // The culture is restored before saving and output. The next statement keeps any
            // earlier save request and adds one when rectification was enabled and matching pages
            // were found, so a caller-owned PDFEx carries the flag back to its owner.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture_old.ToString());

            // if we need to rectify unwanted colors (and there are pages needing rectifications) -- pdfex required to be modified
            pdf.IsSaveRequired = pdf.IsSaveRequired
                           || (rectifyTextColor && pagesWithIncorrectTextColors.Count > 0)
                           || (rectifyHyperlinkColor && pagesWithIncorrectHyperlinkColors.Count > 0);

            // Only a PDF opened here is closed; a false result from Close is reported as a save
            // error, and exceptions are swallowed so that result output still runs.
            try
            {
                // A failed save is reported through HandleError, and result output below still
                // happens.
                if (bMustClose && !pdf.Close(modParams))
                    Extension.HandleError(activity, id, saveSuccessTo, saveErrorTo, reportError, "Error when saving modified PDF", file);
            }
            catch
            {
               
            }

          
            // The XML is written even when nothing was found, in which case it holds only the
            // empty root.
            if (!string.IsNullOrEmpty(resultFile))
            {
                try
                {
                    doc.Save(resultFile);
                }
                catch (Exception ex)
                {
                    Extension.HandleError(activity, id, saveSuccessTo, saveErrorTo, reportError, "Error saving text to : " + resultFile, ex);
                }
            }

            // The named variable receives the name of a second variable, its own name plus "_",
            // and that second variable holds the XML text.
            if (!string.IsNullOrEmpty(resultVariable))
            {
                Extension.SetVariable(resultVariable, resultVariable + "_");
                Extension.SetVariable(resultVariable + "_", doc.OuterXml);
            }

            // Per-item findings take precedence, so show_in_report has an effect only when
            // include_details is off.
            if (includeDetails)
            {
                foreach (XmlNode page in doc.SelectNodes("//page"))
                {
                    foreach (XmlNode node in page.SelectNodes("text"))
                    {
                        // With more than three report columns, the file name is added as an extra
                        // first value.
                        if (activity.ReportColumns.Length > 3)
                        {
                            Extension.Finding(activity, id, I18N.AddWrapperWithDefault("i18n_txt_font_color_text_error", "Pages with incorrect text font colors"), false,
                             file,
                             page.Attributes["number"].Value,
                             node.Attributes["color"].Value,
                             node.InnerText);
                        }
                        else
                        {
                            Extension.Finding(activity, id, I18N.AddWrapperWithDefault("i18n_txt_font_color_text_error", "Pages with incorrect text font colors"), false,
                                page.Attributes["number"].Value,
                                node.Attributes["color"].Value,
                                node.InnerText);
                        }
                    }

                    foreach (XmlNode node in page.SelectNodes("hyperlink"))
                    {
                        if (activity.ReportColumns.Length > 3)
                        {
                            Extension.Finding(activity, id, I18N.AddWrapperWithDefault("i18n_txt_font_color_text_error", "Pages with incorrect hyperlink font colors"), false,
                             file,
                             page.Attributes["number"].Value,
                             node.Attributes["color"].Value,
                             node.InnerText);
                        }
                        else
                        {
                            Extension.Finding(activity, id, I18N.AddWrapperWithDefault("i18n_txt_font_color_text_error", "Pages with incorrect hyperlink font colors"), false,
                                page.Attributes["number"].Value,
                                node.Attributes["color"].Value,
                                node.InnerText);
                        }
                    }                   
                }
            }
            else if (showInReport)
            {                
                // OptimizeSummary returns a list in which "-1" joins the numbers around it into a
                // range. For a list such as 1, -1, 4, 7 the loop builds "1, -4, 7, ", the trailing
                // ", " is trimmed, and the ", -" replacement gives "1-4, 7".
                if (pagesWithIncorrectTextColors.Count > 0)
                {
                    string sPages = "";
                    pagesWithIncorrectTextColors = OptimizeSummary(pagesWithIncorrectTextColors);
                    sPages = "";
                    foreach (string val in pagesWithIncorrectTextColors)
                    {
                        sPages += (val.Equals("-1") ? (!sPages.EndsWith("-") ? "-" : "") : val + ", ");
                    }
                    if (sPages.EndsWith(", ")) sPages = sPages.Remove(sPages.Length - 2);
                    sPages = sPages.Replace(",-", "-");
                    sPages = sPages.Replace(", -", "-");

                    Extension.Finding(activity, id, I18N.AddWrapperWithDefault("i18n_txt_font_color_text_error", "Pages with incorrect text font colors"), false,
                        file, sPages);                    
                }

                // The hyperlink pages are summarised in the same way under their own message key.
                if (pagesWithIncorrectHyperlinkColors.Count > 0)
                {
                    string sPages = "";
                    pagesWithIncorrectHyperlinkColors = OptimizeSummary(pagesWithIncorrectHyperlinkColors);
                    sPages = "";
                    foreach (string val in pagesWithIncorrectHyperlinkColors)
                    {
                        sPages += (val.Equals("-1") ? (!sPages.EndsWith("-") ? "-" : "") : val + ", ");
                    }
                    if (sPages.EndsWith(", ")) sPages = sPages.Remove(sPages.Length - 2);
                    sPages = sPages.Replace(",-", "-");
                    sPages = sPages.Replace(", -", "-");

                    Extension.Finding(activity, id, I18N.AddWrapperWithDefault("i18n_txt_font_color_hyperlink_error", "Pages with incorrect hyperlink font colors"), false,
                       file, sPages);
                }
            }
        }
        #endregion        
    }
}
