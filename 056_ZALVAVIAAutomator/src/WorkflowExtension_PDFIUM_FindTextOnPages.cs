/*
 * Searches the chosen pages of a PDF for one or more text strings and records one XML page element
 * for each search term found. Each page element stores the term and the position of its first
 * matched rectangle. The XML can be saved to a file or a variable, and show_in_report turns the
 * page numbers that had hits into a range summary. The parameter reading, page selection, culture
 * handling, PDF ownership and output steps work the same way as in
 * pdfium_FindPagesWithIncorrectFontColors.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Threading;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDFIUM
    {
        /// <summary>
        /// Besides the listed names, every action key starting with "text" supplies search strings,
        /// and separator splits each of them into several terms.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{AC8A5CFB-2B9E-43B4-931B-757FD7A58A97}",
            Category = "PDFIUM",
            Subject = "Pages",
            Check = "Find text on pages",
            Parameters = P_PDF + "," +
                P_IGNORE_FILE_LIST + "," +
                "pages,show_ignored,save_result_to_var,save_result_to_file,show_in_report,save_error_to,save_success_to,report_error,text,separator",
            LicKey = "PDF")]
        public void pdfium_FindTextOnPages(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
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
            string separator = Extension.GetParamResolved("separator", Actions, modParams, false, "");

            // Skipped and non-PDF files return before the error and success variables are reset.
            if (pdfium_IgnoreThisDocument(activity, id, true, file, ignoreFileList, showIgnored) || !file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
                return;

            if (activity.IsTest) return;

            // en-US is set so that the rectangle coordinates are printed with a '.' decimal point;
            // the saved culture is restored on each later path.
            var culture_old = new System.Globalization.CultureInfo(System.Threading.Thread.CurrentThread.CurrentCulture.ToString());
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");

            if (!string.IsNullOrEmpty(saveErrorTo))
                Extension.SetVariable(saveErrorTo, "");

            if (!string.IsNullOrEmpty(saveSuccessTo))
                Extension.SetVariable(saveSuccessTo, "true");

            // A PDF loaded here is closed at the end; one taken from modParams stays open for its
            // owner.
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
            if (pdf.PdfiumDoc == null)
            {
                Extension.HandleError(activity, id, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), file);
                if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, "Could not open document");
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture_old.ToString());
                return;
            }

            // The collected strings are read in dictionary order, and empty values are dropped.
            List<string> textToFind = new List<string>();
            foreach (var kvp in Actions)
            {
                if (kvp.Key.StartsWith("text"))
                {
                    var text = Extension.GetParamResolved(kvp.Key, Actions, modParams, false, "");
                    if (!string.IsNullOrEmpty(text)) textToFind.Add(text);
                }
            }

            // The root receives a separate page element for each hit, so one page can appear
            // several times.
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("root"));

            try
            {
                // "*" or empty means every page; otherwise the entries go through ResolvePages,
                // and "last" adds the page count as a page number.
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

                Dictionary<int, string> failedPages = new Dictionary<int, string>();
                int currPage = 0;
                int page = 0;
                // Progress is reported every 100 pages, and the counters also advance on skipped
                // pages.
                foreach (PdfPage pg in pdf.PdfiumDoc.Pages)
                {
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
                        continue;
                    }

                    // Each search string is split into terms by the separator, with empty pieces
                    // dropped.
                    XmlNode pageNode = null;
                    foreach (string searchText in textToFind)
                    {
                        foreach (string search in searchText.Split(new string[] { separator }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            // The search uses FindFlags.None, and a non-null finder is taken as a
                            // hit.
                            PdfFind finder = pg.Text.Find(search, FindFlags.None);
                            if (finder != null)
                            {
                                // A new page element is added for each term found, and the term
                                // and position become its attributes.
                                pageNode = doc.DocumentElement.AppendChild(
                                                    XmlHelper.Child(doc, "page", "",
                                                        XmlHelper.Attr(doc, "number", pageNo.ToString())
                                                    ));
                                pageNode.Attributes.Append(XmlHelper.Attr(doc, "text_found", search));
                                // Only the first rectangle of the match is stored, as
                                // "left,top,width,height".
                                pageNode.Attributes.Append(XmlHelper.Attr(doc, "text_pos", finder.FoundText.Rects[0].left.ToString() + "," +
                                                                                             finder.FoundText.Rects[0].top.ToString() + "," +
                                                                                             finder.FoundText.Rects[0].Width.ToString() + "," +
                                                                                             finder.FoundText.Rects[0].Height.ToString()
                                                                ));
                            }
                        }
                    }
                    // The page is disposed after all terms have been searched.
                    pg.Dispose();
                }
            }
            catch (Exception ex)
            {
                // An exception ends the scan for the remaining pages, but the hits collected so
                // far are still written out.
                Extension.HandleError(activity, id, saveSuccessTo, saveErrorTo, reportError, "Error processing: " + file, ex);
            }

            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture_old.ToString());

            // The result of Close is ignored, and exceptions from it are swallowed.
            try
            {
                if (bMustClose) pdf.Close(modParams);
            }
            catch
            {
               
            }

            // The XML is saved even when there were no hits, in which case it holds only the root.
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
            // which holds the XML.
            if (!string.IsNullOrEmpty(resultVariable))
            {
                Extension.SetVariable(resultVariable, resultVariable + "_");
                Extension.SetVariable(resultVariable + "_", doc.OuterXml);
            }

            if (showInReport)
            {
                List<string> pagesWithText = new List<string>();

                // A page with several hits adds its number once for each hit before
                // OptimizeSummary runs.
                foreach (XmlNode node in doc.SelectNodes("//page[@text_found]"))
                {
                    pagesWithText.Add(node.Attributes["number"].Value);
                }
                if (pagesWithText.Count > 0)
                {
                    string sPages = "";
                    pagesWithText = OptimizeSummary(pagesWithText);
                    sPages = "";
                    // "-1" entries from OptimizeSummary become range dashes, e.g. 2, -1, 5 turns
                    // into "2-5".
                    foreach (string val in pagesWithText)
                    {
                        sPages += (val.Equals("-1") ? (!sPages.EndsWith("-") ? "-" : "") : val + ", ");
                    }
                    if (sPages.EndsWith(", ")) sPages = sPages.Remove(sPages.Length - 2);
                    sPages = sPages.Replace(",-", "-");
                    sPages = sPages.Replace(", -", "-");

                    // The finding is reported with an empty message text, followed by the file
                    // name and the page summary.
                    Extension.Finding(activity, id, "", false,
                       file, sPages);
                }
            }
        }
    }
}
