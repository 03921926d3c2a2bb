/*
 * Three workflow actions on the PDFIUM extension check a PDF page by page and record their results
 * in an XML document whose root holds one page element per flagged page: blank pages, pages with
 * content inside the margin strips, and pages with text below a minimum font size. Each action
 * follows the same sequence: read its parameters, return early for ignored or non-PDF files or in
 * test mode, switch the thread culture to en-US, use the document already open in modParams or
 * load one, and walk the pages chosen by the pages parameter. After the walk each action restores
 * the culture and closes only a document it loaded itself. It then writes the XML to a file or a
 * variable if asked and adds a summary finding, in which runs of page numbers are shortened with
 * OptimizeSummary.
 */
using System;
using System.IO;
using System.Windows;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using Zalvavia.YAPP;
using System.Linq;
using System.Xml;
using ZALVAVIA.Automator.Globals;
using System.Threading;
using System.Globalization;
using System.Drawing;
using Patagames.Pdf.Net;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDFIUM
    {
        /// <summary>
        /// Finds pages that are empty inside the area left after removing the given margins, and
        /// marks each one with is_blank="true" in the result XML.
        /// </summary>
        [Export("MethodExport"),
        WorkflowExtensionExport(Category = "PDFIUM", 
            Subject = "Pages", 
            Check = "Find blank pages", 
            Id = "{856F7C1A-48C6-4955-811C-471B7A96ED25}", 
            Parameters = P_PDF+","
            + P_IGNORE_FILE_LIST + ","
            + "pages,"
            + "show_ignored,"
            + "save_result_to_var,"
            + "save_result_to_file,"
            + "show_in_report,"
            + "save_error_to,"
            + "save_success_to,"
            + "report_error,"
            + "margin_top,"
            + "margin_left,"
            + "margin_right,"
            + "margin_bottom"
            , LicKey = "PDF")]
        public void pdfium_FindBlankPages(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // The index of the implementation being run, used to pick its parameters and passed to
            // every HandleError and Finding call.
            int Child_Pos_i = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[Child_Pos_i].ActionParameters;
            // The resolved path of the PDF. It must end in .pdf, checked without regard to case,
            // or the action does nothing.
            string pdfParam = Extension.GetParamResolved(P_PDF, actionParams, modParams, false);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            // An empty value or "*" means every page. Anything else is a comma-separated list that
            // ResolvePages expands, and the word "last" adds the final page.
            string pagesParam = Extension.GetParamResolved("pages", actionParams, modParams, false, "");
            bool showIgnoredParam = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            string saveResultVar = Extension.GetParam("save_result_to_var", actionParams, modParams, "");
            string saveResultFile = Extension.GetParamResolved("save_result_to_file", actionParams, modParams, false, "");
            bool showInReport = Misc.BoolFromString(Extension.GetParam("show_in_report", actionParams, modParams, "false"));
            string saveResultVarError = Extension.GetParamResolved("save_error_to", actionParams, modParams, false, "");
            string saveResultVarSuccess = Extension.GetParamResolved("save_success_to", actionParams, modParams, false, "");
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", actionParams, modParams, false, "false"));
            // Margins arrive as text in millimetres. Empty or unparsable values fall back to 0
            // below, so a missing margin checks the page right up to its edge.
            string strMarginTop = Extension.GetParamResolved("margin_top", actionParams, modParams, false, "");
            string strMarginLeft = Extension.GetParamResolved("margin_left", actionParams, modParams, false, "");
            string strMarginRight = Extension.GetParamResolved("margin_right", actionParams, modParams, false, "");
            string strMarginBottom = Extension.GetParamResolved("margin_bottom", actionParams, modParams, false, "");

            // These early returns happen before the culture is switched, so they need no restore.
            if (pdfium_IgnoreThisDocument(activity, Child_Pos_i, true, pdfParam, ignoreFileList, showIgnoredParam) ||
                !pdfParam.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
                return;

            //No further processing in report generation mode!
            if (activity.IsTest)
                return;

            // The current culture is saved so it can be restored on every exit that follows. Under
            // en-US, margin text such as "12.5" parses with a dot, and the doubles joined into the
            // rectangle strings below print with a dot. A comma decimal would clash with the comma
            // separators that Rect.Parse expects.
            CultureInfo cul = new CultureInfo(Thread.CurrentThread.CurrentCulture.ToString());
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

            double dMarginLeft = 0d;
            if (!double.TryParse(strMarginLeft, out dMarginLeft)) dMarginLeft = 0d; //mm
            double dMarginRight = 0d;
            if (!double.TryParse(strMarginRight, out dMarginRight)) dMarginRight = 0d; //mm
            double dMarginTop = 0d;
            if (!double.TryParse(strMarginTop, out dMarginTop)) dMarginTop = 0d; //mm
            double dMarginBottom = 0d;
            if (!double.TryParse(strMarginBottom, out dMarginBottom)) dMarginBottom = 0d; //mm

            // The success variable is set before any page is read. Every later error path passes
            // its name to HandleError.
            if (!String.IsNullOrEmpty(saveResultVarSuccess))
                Extension.SetVariable(saveResultVarSuccess, "true");
            
            PDFEx pdf;
            // localFile records that this method opened the document itself, so only then is it
            // closed at the end.
            bool localFile = false; //An opened pdf is saved to modParams, and should not be closed by this extension
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                pdf = pdfium_TryLoadPDF(pdfParam, modParams);
                localFile = true;
            }
            else
            {
                pdf = (PDFEx)modParams[P_PDFEX].Value;
            }
            // A null PdfiumDoc is treated as a document that could not be opened. The action
            // reports it, restores the culture and returns without writing any XML output.
            if (pdf.PdfiumDoc == null)
            {
                Extension.HandleError(activity, Child_Pos_i, saveResultVarSuccess, saveResultVarError, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdfParam);
                if (!string.IsNullOrEmpty(saveResultVarError))
                    Extension.SetVariable(saveResultVarError, "Could not open document");
                Thread.CurrentThread.CurrentCulture = new CultureInfo(cul.ToString());
                return;
            }

            // The result XML starts as a bare root. Page elements are appended only for flagged
            // pages, so an empty root means nothing was found.
            XmlDocument xml = new XmlDocument();
            xml.AppendChild(xml.CreateElement("root"));
            
            try
            {
                // An empty list means no page filter. ResolvePages turns the raw comma-separated
                // entries into page-number strings, which are compared as text with page_index
                // later.
                List<string> pages = new List<string>();
                if (!pagesParam.Equals("*") && !string.IsNullOrEmpty(pagesParam))
                {
                    pages.AddRange(pagesParam.Split(','));
                }
                pages = ResolvePages(pages);
                // "last" is matched case-insensitively anywhere in the parameter. It appends the
                // page count, so for a 12-page file with pages "1,last" the filter holds page 1
                // plus "12".
                if (pagesParam.ToLower().Contains("last"))
                {
                    pages.Add(pdf.PdfiumDoc.Pages.Count.ToString());
                }

                //Convert to units
                dMarginTop = MMToUnits(dMarginTop);
                // All four margins are converted from millimetres into the page's units before
                // building rectangles, because page.Width and page.Height are in those units.
                dMarginLeft = MMToUnits(dMarginLeft);
                dMarginRight = MMToUnits(dMarginRight);
                dMarginBottom = MMToUnits(dMarginBottom);
                
                // Each key is a page number and each value is its text. Every entry is added to
                // the error output below as "Page n: text".
                Dictionary<int, string> dicIsBlank = new Dictionary<int, string>();

                // progressCounter resets every 100 pages to pace progress reports, while
                // progressCounterTotal keeps the running page count shown in the message.
                int progressCounter = 0;
                int progressCounterTotal = 0;
                foreach (PdfPage page in pdf.PdfiumDoc.Pages)
                {
                    progressCounter++;
                    progressCounterTotal++;
                    if (progressCounter == 100 && activity != null)
                    {
                        progressCounter = 0;
                        activity.ReportProgress(Path.GetFileName(pdf.File) + " (" + progressCounterTotal + "/" + pdf.PdfiumDoc.Pages.Count + ")", -1, -1);
                    }

                    // PageIndex is zero-based, and the filter and the XML use 1-based numbers.
                    int page_index = page.PageIndex + 1;
                    if ((pages.Count > 0) && (!pages.Contains(page_index.ToString())))
                        continue;

                    string isBlankInfo = "";
                    // The inner rectangle is x=left, y=top, width=page width minus left and right,
                    // height=page height minus top and bottom. Math.Max clamps it at 0, because
                    // Rect rejects a negative size. For example, a 595 by 842 page with every
                    // margin at 30 units gives "30,30,535,782". A margin sum of 600 on the same
                    // page gives a width of 0.
                    string rect = dMarginLeft + "," + dMarginTop + "," + (Math.Max(0d, page.Width - dMarginRight - dMarginLeft)) + "," + (Math.Max(0d, page.Height - dMarginBottom - dMarginTop));
                    System.Windows.Rect bounds = System.Windows.Rect.Parse(rect);

                    //Empty region?
                    if (page.PageObjects == null || page.PageObjects.Count == 0 || IsEmptyRegion(page, bounds, false)) 
                    {
                        // A page counts as blank when it has no page objects at all or when
                        // IsEmptyRegion reports nothing inside the inner rectangle. Images are not
                        // ignored in this check, because the last argument is false.
                        var nodeIsBlank = xml.DocumentElement.AppendChild(XmlHelper.Child(xml, "page", "", XmlHelper.Attr(xml, "number", page_index.ToString())));
                        nodeIsBlank.Attributes.Append(XmlHelper.Attr(xml, "is_blank", "true"));
                    }

                    if (!String.IsNullOrEmpty(isBlankInfo))  
                        dicIsBlank.Add(page_index, isBlankInfo);

                    // Each page that was checked is disposed once it is done.
                    page.Dispose();
                }

                string strError = "";
                if (dicIsBlank.Count>0) {
                    foreach (int pageID in dicIsBlank.Keys)
                    {
                        // Each entry is reported through HandleError with no error variable, and
                        // it is also appended to strError as "Page n: text;".
                        Extension.HandleError(activity, Child_Pos_i, saveResultVarSuccess, null, reportError, pdfParam, string.Format("Page {0}: {1}", pageID, dicIsBlank[pageID]));
                        strError += string.Format("Page {0}: {1}", pageID, dicIsBlank[pageID]) + ";";
                    }
                }
                // The error variable is overwritten with the joined entries, so it is empty when
                // the dictionary has none.
                if (!string.IsNullOrEmpty(saveResultVarError))
                    Extension.SetVariable(saveResultVarError, strError);


            }
            catch (Exception ex)
            {
                // Any exception during page processing is reported once and ends the loop. Pages
                // already added to the XML stay in it and are still written out below.
                Extension.HandleError(activity, Child_Pos_i, saveResultVarSuccess, saveResultVarError, reportError, "Error processing: " + pdfParam, ex);
            }

            // The culture is restored before the output steps, whether or not the loop threw.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(cul.ToString());

            try
            {
                // A document taken from modParams belongs to the caller and stays open. Errors
                // while closing are swallowed so the result outputs are still produced.
                if (localFile)
                    pdf.Close(modParams);
            }
            catch { }

            //Some extra actions: Save the result into an XML file or variable for processing by other actions 
            if (!String.IsNullOrEmpty(saveResultFile))
            {
                try
                {
                    // XmlDocument.Save writes to the given path. A failure is reported but does
                    // not stop the variable and report steps.
                    xml.Save(saveResultFile);
                }
                catch (Exception ex)
                {
                    Extension.HandleError(activity, Child_Pos_i, saveResultVarSuccess, saveResultVarError, reportError, "Error saving text to : " + saveResultFile, ex);
                }
            }

            if (!String.IsNullOrEmpty(saveResultVar))
            {
                // The XML is stored indirectly. The named variable receives the name of a second
                // variable, the same name followed by "_", and that second variable holds the XML
                // text.
                Extension.SetVariable(saveResultVar, saveResultVar + "_");
                Extension.SetVariable(saveResultVar + "_", xml.OuterXml);
            }
            
            if (showInReport)
            {
                // Collects the page numbers of the blank-page elements in document order, which is
                // ascending page order.
                List<string> pageNumbers = new List<string>();
                foreach (XmlNode node in xml.SelectNodes("//page[@is_blank='true']"))
                {
                    pageNumbers.Add(node.Attributes["number"].Value);
                }
                if (pageNumbers.Count > 0)
                {
                        string sPages = "";
                        // OptimizeSummary returns the numbers with "-1" entries marking where a
                        // range is collapsed. Each "-1" adds one dash, and a run of them adds only
                        // one.
                        pageNumbers = OptimizeSummary(pageNumbers);
                        foreach (string page in pageNumbers)
                        {
                            // Tracing ["1","-1","4","7"] gives "1, " then "1, -", then "1, -4, ",
                            // then "1, -4, 7, ". The trim and the two replacements below turn this
                            // into "1-4, 7".
                            sPages += (page.Equals("-1")) ? (!sPages.EndsWith("-") ? "-" : "") : page + ", ";
                        }
                        if (sPages.EndsWith(", ")) sPages = sPages.Remove(sPages.Length - 2);
                        sPages = sPages.Replace(",-", "-");
                        sPages = sPages.Replace(", -", "-");
                        // One finding per document lists the file path and the compressed page
                        // list.
                        Extension.Finding(activity, Child_Pos_i, "Blank Pages", false, new[] { pdfParam, sPages });    
                }
            }
        } //eof pdfium_FindBlankPages




        /// <summary>
        /// Checks the four margin strips of each page and flags any strip that IsEmptyRegion
        /// reports as not empty. Images can be excluded with ignore_images.
        /// </summary>
        [Export("MethodExport"),
        WorkflowExtensionExport(Category = "PDFIUM",
            Subject = "Pages",
            Check = "Find pages with incorrect margins",
            Id = "{20DD695D-9964-4FCD-A7E0-DE256712FFE6}",
            Parameters = P_PDF + ","
            + P_IGNORE_FILE_LIST + ","
            + "pages,"
            + "show_ignored,"
            + "save_result_to_var,"
            + "save_result_to_file,"
            + "show_in_report,"
            + "save_error_to,"
            + "save_success_to,"
            + "report_error,"

            + "margin_top,"
            + "margin_left,"
            + "margin_right,"
            + "margin_bottom,"
            + "ignore_images"
            , LicKey = "PDF")]
        public void pdfium_FindPagesWithIncorrectMargins(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int Child_Pos_i = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[Child_Pos_i].ActionParameters;
            string pdfParam = Extension.GetParamResolved(P_PDF, actionParams, modParams, false);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            string pagesParam = Extension.GetParamResolved("pages", actionParams, modParams, false, "");
            bool showIgnoredParam = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            string saveResultVar = Extension.GetParam("save_result_to_var", actionParams, modParams, "");
            string saveResultFile = Extension.GetParamResolved("save_result_to_file", actionParams, modParams, false, "");
            bool showInReport = Misc.BoolFromString(Extension.GetParam("show_in_report", actionParams, modParams, "false"));
            string saveResultVarError = Extension.GetParamResolved("save_error_to", actionParams, modParams, false, "");
            string saveResultVarSuccess = Extension.GetParamResolved("save_success_to", actionParams, modParams, false, "");
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", actionParams, modParams, false, "false"));
            string strMarginTop = Extension.GetParamResolved("margin_top", actionParams, modParams, false, "");
            string strMarginLeft = Extension.GetParamResolved("margin_left", actionParams, modParams, false, "");
            string strMarginRight = Extension.GetParamResolved("margin_right", actionParams, modParams, false, "");
            string strMarginBottom = Extension.GetParamResolved("margin_bottom", actionParams, modParams, false, "");
            // When true, images are passed on to IsEmptyRegion as ignorable, so only other content
            // inside a strip can flag a margin.
            bool ignoreImages = Misc.BoolFromString(Extension.GetParamResolved("ignore_images", actionParams, modParams, false, "false"));

            // These early returns happen before the culture is switched and before any variable is
            // written.
            if (pdfium_IgnoreThisDocument(activity, Child_Pos_i, true, pdfParam, ignoreFileList, showIgnoredParam) ||
                !pdfParam.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
                return;

            //No further processing in report generation mode!
            if (activity.IsTest)
                return;

            // The error variable is cleared up front, so a leftover value from an earlier run does
            // not remain after a clean pass.
            if (!string.IsNullOrEmpty(saveResultVarError))
                Extension.SetVariable(saveResultVarError, "");

            CultureInfo cul = new CultureInfo(Thread.CurrentThread.CurrentCulture.ToString());
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

            if (!String.IsNullOrEmpty(saveResultVarSuccess))
                Extension.SetVariable(saveResultVarSuccess, "true");

            // Unlike the blank-page check, every margin is required here. A value that does not
            // parse becomes the sentinel -1, which aborts the action below.
            double dMarginLeft = 0d;
            if (!double.TryParse(strMarginLeft, out dMarginLeft)) dMarginLeft = -1d;
            double dMarginRight = 0d;
            if (!double.TryParse(strMarginRight, out dMarginRight)) dMarginRight = -1d;
            double dMarginTop = 0d;
            if (!double.TryParse(strMarginTop, out dMarginTop)) dMarginTop = -1d;
            double dMarginBottom = 0d;
            if (!double.TryParse(strMarginBottom, out dMarginBottom)) dMarginBottom = -1d;

            // Any missing or unparsable margin reports a parameter error, restores the culture and
            // returns before the PDF is opened. A margin typed literally as "-1" is rejected too,
            // because it equals the sentinel.
            if (dMarginBottom == -1d || dMarginRight == -1d || dMarginLeft == -1d || dMarginTop == -1d)
            {
                Extension.HandleError(activity, Child_Pos_i, saveResultVarSuccess, saveResultVarError, reportError, "", I18N.AddWrapperWithDefault("i18n_txt_margin_parameter_error", "Incorrect margin values"));
                Thread.CurrentThread.CurrentCulture = new CultureInfo(cul.ToString());
                return;
            }


            PDFEx pdf;
            bool localFile = false; //An opened pdf is saved to modParams, and should not be closed by this extension
            // Uses the caller's open document when modParams holds one under P_PDFEX, and
            // otherwise loads the file and takes ownership of it.
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                pdf = pdfium_TryLoadPDF(pdfParam, modParams);
                localFile = true;
            }
            else
            {
                pdf = (PDFEx)modParams[P_PDFEX].Value;
            }
            if (pdf.PdfiumDoc == null)
            {
                Extension.HandleError(activity, Child_Pos_i, saveResultVarSuccess, saveResultVarError, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdfParam);
                if (!string.IsNullOrEmpty(saveResultVarError))
                    Extension.SetVariable(saveResultVarError, "Could not open document");
                Thread.CurrentThread.CurrentCulture = new CultureInfo(cul.ToString());
                return;
            }

            // Each flagged page gets one page element, carrying a margin_left, margin_top,
            // margin_right or margin_bottom attribute set to "false" for each strip that has
            // content.
            XmlDocument xml = new XmlDocument();
            xml.AppendChild(xml.CreateElement("root"));

            try
            {
                List<string> pages = new List<string>();
                if (!pagesParam.Equals("*") && !string.IsNullOrEmpty(pagesParam))
                {
                    pages.AddRange(pagesParam.Split(','));
                }
                // The page filter is built the same way as in the blank-page check: empty or "*"
                // means all pages, and "last" appends the page count.
                pages = ResolvePages(pages);
                if (pagesParam.ToLower().Contains("last"))
                {
                    pages.Add(pdf.PdfiumDoc.Pages.Count.ToString());
                }

                //Convert to units
                dMarginTop = MMToUnits(dMarginTop);
                // The strip widths below are in the converted units, so they line up with
                // page.Width and page.Height.
                dMarginLeft = MMToUnits(dMarginLeft);
                dMarginRight = MMToUnits(dMarginRight);
                dMarginBottom = MMToUnits(dMarginBottom);

                // A progress message is sent every 100 pages, showing the running total against
                // the page count.
                int progressCounter = 0;
                int progressCounterTotal = 0;
                foreach (PdfPage page in pdf.PdfiumDoc.Pages)
                {
                    progressCounter++;
                    progressCounterTotal++;
                    if (progressCounter == 100 && activity != null)
                    {
                        progressCounter = 0;
                        activity.ReportProgress(Path.GetFileName(pdf.File) + " (" + progressCounterTotal + "/" + pdf.PdfiumDoc.Pages.Count + ")", -1, -1);
                    }

                    // Page numbers are 1-based and are compared as text against the resolved
                    // filter list.
                    int page_index = page.PageIndex + 1;
                    if ((pages.Count > 0) && (!pages.Contains(page_index.ToString())))
                        continue;

                    // The page element is created lazily on the first failing strip, so a page
                    // with several bad margins gets one element carrying several attributes.
                    bool nodeCreated = false;
                    XmlNode nodeMarginError = null;
                    string rect;
                    System.Windows.Rect bounds; 

                    ///XMargin check
                    rect = "0,0," + dMarginLeft + "," + page.Height;
                    // The left strip starts at the origin and spans the full page height with the
                    // left-margin width. With a left margin of 30 units on an 842-high page, this
                    // gives "0,0,30,842".
                    bounds = System.Windows.Rect.Parse(rect);
                    // Content inside the strip counts as a margin error for that side.
                    if (!IsEmptyRegion(page, bounds, ignoreImages))
                    {
                        if (!nodeCreated)
                        {
                            nodeMarginError = xml.DocumentElement.AppendChild(XmlHelper.Child(xml, "page", "", XmlHelper.Attr(xml, "number", page_index.ToString())));
                            nodeCreated = true;
                        }
                        nodeMarginError.Attributes.Append(XmlHelper.Attr(xml, "margin_left", "false"));
                    }

                    ///YMargin check
                    rect = "0,0," + page.Width + "," + dMarginTop;
                    // The top strip starts at the origin and spans the full page width with the
                    // top-margin height.
                    bounds = System.Windows.Rect.Parse(rect);
                    if (!IsEmptyRegion(page, bounds, ignoreImages))
                    {
                        if (!nodeCreated)
                        {
                            nodeMarginError = xml.DocumentElement.AppendChild(XmlHelper.Child(xml, "page", "", XmlHelper.Attr(xml, "number", page_index.ToString())));
                            nodeCreated = true;
                        }
                        nodeMarginError.Attributes.Append(XmlHelper.Attr(xml, "margin_top", "false"));
                    }

                    ///RightMargin check
                    rect = (page.Width - dMarginRight) + ",0," + dMarginRight + "," + page.Height;
                    // The right strip starts at the page width minus the right margin. For a
                    // 595-wide page and a 30-unit margin, this gives "565,0,30,842".
                    bounds = System.Windows.Rect.Parse(rect);
                    if (!IsEmptyRegion(page, bounds, ignoreImages))
                    {
                        if (!nodeCreated)
                        {
                            nodeMarginError = xml.DocumentElement.AppendChild(XmlHelper.Child(xml, "page", "", XmlHelper.Attr(xml, "number", page_index.ToString())));
                            nodeCreated = true;
                        }
                        nodeMarginError.Attributes.Append(XmlHelper.Attr(xml, "margin_right", "false"));
                    }

                    ///BottomMargin check
                    rect = "0," + (page.Height - dMarginBottom) + "," + page.Width + "," + dMarginBottom;
                    // The bottom strip starts at the page height minus the bottom margin and spans
                    // the full width.
                    bounds = System.Windows.Rect.Parse(rect);
                    if (!IsEmptyRegion(page, bounds, ignoreImages))
                    {
                        if (!nodeCreated)
                        {
                            nodeMarginError = xml.DocumentElement.AppendChild(XmlHelper.Child(xml, "page", "", XmlHelper.Attr(xml, "number", page_index.ToString())));
                            nodeCreated = true;
                        }
                        nodeMarginError.Attributes.Append(XmlHelper.Attr(xml, "margin_bottom", "false"));
                    }

                    // The page is disposed after all four strip checks.
                    page.Dispose();
                }
            }
            catch (Exception ex)
            {
                // An exception stops the page loop. Pages flagged so far stay in the XML and are
                // still saved and reported.
                Extension.HandleError(activity, Child_Pos_i, saveResultVarSuccess, saveResultVarError, reportError, "Error processing: " + pdfParam, ex);
            }

            // The culture is restored before closing the document and writing the outputs.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(cul.ToString());

            try
            {
                // Only a document opened here is closed, and any error from Close is ignored.
                if (localFile)
                    pdf.Close(modParams);
            }
            catch { }

            //Some extra actions: Save the result into an XML file or variable for processing by other actions 
            if (!String.IsNullOrEmpty(saveResultFile))
            {
                try
                {
                    xml.Save(saveResultFile);
                }
                catch (Exception ex)
                {
                    Extension.HandleError(activity, Child_Pos_i, saveResultVarSuccess, saveResultVarError, reportError, "Error saving text to : " + saveResultFile, ex);
                }
            }

            // The named variable points to a second variable, the same name followed by "_", which
            // holds the XML text.
            if (!String.IsNullOrEmpty(saveResultVar))
            {
                Extension.SetVariable(saveResultVar, saveResultVar + "_");
                Extension.SetVariable(saveResultVar + "_", xml.OuterXml);
            }
            
            if (showInReport)
            {
                // The report groups consecutive flagged pages that share the same set of failing
                // sides into one segment, such as "1-3 (left, top)". Segments are joined with ";
                // ".
                string findinfoMessage = "";

                string strGroupBy = "";
                List<string> pageNumbers = new List<string>();
                string sPreSummary = "";

                // The XPath selects every page element with at least one margin attribute, in
                // document order.
                XmlNodeList nodeList = xml.SelectNodes("//page[@margin_top or @margin_left  or @margin_right or @margin_bottom]");
                foreach (XmlNode node in nodeList)
                {
                    // The label begins as " (" with length 2. The first side is added without a
                    // comma and the rest with ", ", so left plus bottom gives " (left, bottom)".
                    string groupBy = " (";
                    if (node.Attributes["margin_left"] != null) groupBy += ((groupBy.Length == 2) ? "" : ", ") + I18N.L10NEx("i18n_txt_margin_left", "left");
                    if (node.Attributes["margin_top"] != null) groupBy += ((groupBy.Length == 2) ? "" : ", ") + I18N.L10NEx("i18n_txt_margin_ltop", "top");
                    if (node.Attributes["margin_right"] != null) groupBy += ((groupBy.Length == 2) ? "" : ", ") + I18N.L10NEx("i18n_txt_margin_right", "right");
                    if (node.Attributes["margin_bottom"] != null) groupBy += ((groupBy.Length == 2) ? "" : ", ") + I18N.L10NEx("i18n_txt_margin_bottom", "bottom");
                    groupBy += ")";
                    // These replacements remove a trailing comma before the closing parenthesis.
                    groupBy = groupBy.Replace(",)", ")");
                    groupBy = groupBy.Replace(", )", ")");

                    // When the side set changes from the previous page, the pages gathered so far
                    // are flushed as one segment under the previous label. On the first page
                    // strGroupBy is empty, so nothing is flushed.
                    if (!groupBy.Equals(strGroupBy)
                        && !string.IsNullOrEmpty(strGroupBy)
                        )
                    {
                        string pages = "";
                        // Collapses the gathered numbers into ranges. A "-1" entry becomes a
                        // single dash, and the replacements turn "1, -3" into "1-3".
                        pageNumbers = OptimizeSummary(pageNumbers);
                        foreach (string page in pageNumbers)
                        {
                            pages += (page.Equals("-1")) ? (!pages.EndsWith("-") ? "-" : "") : page + ", ";
                        }
                        if (pages.EndsWith(", ")) pages = pages.Remove(pages.Length - 2);
                        pages = pages.Replace(",-", "-");
                        pages = pages.Replace(", -", "-");
                        // The segment is written with the label of the group it belongs to before
                        // the list is cleared for the next group. The same side set appearing
                        // again after another set starts a new segment.
                        sPreSummary += pages + " " + strGroupBy + "; ";
                        pageNumbers.Clear();
                    }

                    // The current label becomes the running group, and this page joins its list.
                    strGroupBy = groupBy;
                    pageNumbers.Add(node.Attributes["number"].Value);
                }

                // The last group is flushed after the loop, because only a change of label
                // triggers a flush inside it.
                string sPages = "";
                pageNumbers = OptimizeSummary(pageNumbers);
                foreach (string page in pageNumbers)
                {
                    sPages += (page.Equals("-1")) ? (!sPages.EndsWith("-") ? "-" : "") : page + ", ";
                }
                if (sPages.EndsWith(", ")) sPages = sPages.Remove(sPages.Length - 2);
                sPages = sPages.Replace(",-", "-");
                sPages = sPages.Replace(", -", "-");
                // With no flagged pages both parts are empty and the summary is just a space,
                // which the Trim check below catches.
                sPreSummary += sPages + " " + strGroupBy;

                // A finding is added only when at least one page was flagged.
                if (!String.IsNullOrEmpty(sPreSummary.Trim()))
                    Extension.Finding(activity, Child_Pos_i, I18N.AddWrapperWithDefault("i18n_txt_margin_error", "Incorrect Page Margins"), false, new[] { pdfParam, sPreSummary });
            }
        } //eof pdfium_FindPagesWithIncorrectMargins


        /// <summary>
        /// Reports text drawn in a font smaller than min_font_size. It lists the affected pages, or
        /// with include_details, every small text piece with its size.
        /// </summary>
        [Export("MethodExport"),
        WorkflowExtensionExport(Category = "PDFIUM",
            Subject = "Pages",
            Check = "Find pages with small fonts",
            Id = "{3B9E26F1-22BB-4E4C-A07D-30D95B381F66}",
            Parameters = P_PDF + ","
            + P_IGNORE_FILE_LIST + ","
            + "pages,"
            + "show_ignored,"
            + "save_result_to_var,"
            + "save_result_to_file,"
            + "show_in_report,"
            + "save_error_to,"
            + "save_success_to,"
            + "report_error,"

            + "min_font_size,"
            + "min_text_length,"
            + "include_details"
            , LicKey = "PDF")]
        public void pdfium_FindPagesWithSmallFonts(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int Child_Pos_i = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[Child_Pos_i].ActionParameters;
            string pdfParam = Extension.GetParamResolved(P_PDF, actionParams, modParams, false);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams);
            string pagesParam = Extension.GetParamResolved("pages", actionParams, modParams, false, "");
            bool showIgnoredParam = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false"));
            string saveResultVar = Extension.GetParam("save_result_to_var", actionParams, modParams, "");
            string saveResultFile = Extension.GetParamResolved("save_result_to_file", actionParams, modParams, false, "");
            bool showInReport = Misc.BoolFromString(Extension.GetParam("show_in_report", actionParams, modParams, "false"));
            string saveResultVarError = Extension.GetParamResolved("save_error_to", actionParams, modParams, false, "");
            string saveResultVarSuccess = Extension.GetParamResolved("save_success_to", actionParams, modParams, false, "");
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", actionParams, modParams, false, "false"));

            // min_font_size is required and must parse as an integer. min_text_length is passed to
            // CheckFontSize and defaults to 5 when it does not parse.
            string strSize = Extension.GetParamResolved("min_font_size", actionParams, modParams, false, "");
            string strSignificance = Extension.GetParamResolved("min_text_length", actionParams, modParams, false, "");
            // When true, one finding is added per small text piece, and the page-summary finding
            // is skipped.
            bool reportDetails = Misc.BoolFromString(Extension.GetParamResolved("include_details", actionParams, modParams, false, "false"));

            if (pdfium_IgnoreThisDocument(activity, Child_Pos_i, true, pdfParam, ignoreFileList, showIgnoredParam) ||
                !pdfParam.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
                return;

            //No further processing in report generation mode!
            if (activity.IsTest)
                return;

            // Parameter checks and early returns come before this switch. From here on, every exit
            // restores the saved culture.
            CultureInfo cul = new CultureInfo(Thread.CurrentThread.CurrentCulture.ToString());
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

            // The error variable is cleared so a result from an earlier run is not left behind.
            if (!string.IsNullOrEmpty(saveResultVarError))
                Extension.SetVariable(saveResultVarError, "");
            
            // -1 marks a missing size. min_text_length is parsed only when a size was given, so an
            // empty size leaves both values at -1 and triggers the error below.
            int fSize = -1;
            int fMinLength = -1;
            if (!string.IsNullOrEmpty(strSize))
            {
                if (!int.TryParse(strSignificance, out fMinLength)) 
                    fMinLength = 5; 
                // A decimal size such as "8.5" fails int.TryParse and is treated as missing.
                if (!int.TryParse(strSize, out fSize)) 
                    fSize = -1; 
            }
            // Without a valid size the action reports a parameter error and returns before opening
            // the PDF.
            if (fSize == -1)
            {
                Extension.HandleError(activity, Child_Pos_i, saveResultVarSuccess, saveResultVarError, reportError, "", I18N.AddWrapperWithDefault("i18n_txt_font_size_parameter_error", "Font size value missing or invalid"));
                Thread.CurrentThread.CurrentCulture = new CultureInfo(cul.ToString());
                return;
            }

            // The success variable is set only after the size check has passed.
            if (!String.IsNullOrEmpty(saveResultVarSuccess))
                Extension.SetVariable(saveResultVarSuccess, "true");

            PDFEx pdf;
            bool localFile = false; //An opened pdf is saved to modParams, and should not be closed by this extension
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                pdf = pdfium_TryLoadPDF(pdfParam, modParams);
                localFile = true;
            }
            else
            {
                pdf = (PDFEx)modParams[P_PDFEX].Value;
            }
            // A null PdfiumDoc means the document could not be opened. The error is reported, the
            // culture restored, and no output is written.
            if (pdf.PdfiumDoc == null)
            {
                Extension.HandleError(activity, Child_Pos_i, saveResultVarSuccess, saveResultVarError, reportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdfParam);
                if (!string.IsNullOrEmpty(saveResultVarError))
                    Extension.SetVariable(saveResultVarError, "Could not open document");
                Thread.CurrentThread.CurrentCulture = new CultureInfo(cul.ToString());
                return;
            }

            XmlDocument xml = new XmlDocument();
            xml.AppendChild(xml.CreateElement("root"));

            // Holds the 1-based numbers of pages where at least one small font was found, each
            // added once. It is declared outside the try block so the report step can use it after
            // an exception.
            List<string> fsPages = new List<string>(); //page where a small font found

            try
            {
                List<string> pages = new List<string>();
                if (!pagesParam.Equals("*") && !string.IsNullOrEmpty(pagesParam))
                {
                    pages.AddRange(pagesParam.Split(','));
                }
                pages = ResolvePages(pages);
                if (pagesParam.ToLower().Contains("last"))
                {
                    pages.Add(pdf.PdfiumDoc.Pages.Count.ToString());
                }

                // Maps page numbers to text but is never filled in this method.
                Dictionary<int, string> dicIsBlank = new Dictionary<int, string>();

                int progressCounter = 0;
                int progressCounterTotal = 0;
                foreach (PdfPage page in pdf.PdfiumDoc.Pages)
                {
                    progressCounter++;
                    progressCounterTotal++;
                    if (progressCounter == 100 && activity != null)
                    {
                        progressCounter = 0;
                        activity.ReportProgress(Path.GetFileName(pdf.File) + " (" + progressCounterTotal + "/" + pdf.PdfiumDoc.Pages.Count + ")", -1, -1);
                    }

                    int page_index = page.PageIndex + 1;
                    if ((pages.Count > 0) && (!pages.Contains(page_index.ToString())))
                        continue;

                    bool nodeCreated = false;
                    XmlNode nodePage = null;
                    // CheckFontSize returns pairs of font size (Item1) and text (Item2) for the
                    // page. fSize and fMinLength go in as its limits.
                    var fsList = CheckFontSize(page, fSize, fMinLength);
                    foreach (var item in fsList)
                    {
                        // Only sizes strictly between 0 and the minimum count, so a size of 0 or
                        // less is skipped. With a minimum of 8, a size of 7 is flagged and a size
                        // of 8 is not.
                        if (item.Item1 < fSize && item.Item1 > 0)
                        {
                            if (!fsPages.Contains(page_index.ToString()))
                                fsPages.Add(page_index.ToString());

                            // XML elements are built only when something will read them: the
                            // result file, the result variable or the detailed report.
                            if (!String.IsNullOrEmpty(saveResultFile) || !String.IsNullOrEmpty(saveResultVar) || reportDetails)
                            {
                                if (!nodeCreated)
                                {
                                    nodePage = xml.DocumentElement.AppendChild(XmlHelper.Child(xml, "page", "", XmlHelper.Attr(xml, "number", page_index.ToString())));
                                    nodeCreated = true;
                                }
                                // Each small text piece becomes a text child holding the text made
                                // XML-compliant, with its size in font_size. The page element is
                                // created once per page, on its first hit.
                                nodePage.AppendChild(XmlHelper.Child(xml, "text", MakeStringXmlCompliant(item.Item2), XmlHelper.Attr(xml, "font_size", item.Item1.ToString())));
                            }
                        }
                    }

                    page.Dispose();
                }
            }
            catch (Exception ex)
            {
                Extension.HandleError(activity, Child_Pos_i, saveResultVarSuccess, saveResultVarError, reportError, "Error processing: " + pdfParam, ex);
            }

            // The culture is restored before the document is closed and the outputs are written.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(cul.ToString());
            try
            {
                // A document supplied through modParams is left open for the caller. Close
                // failures are ignored.
                if (localFile)
                    pdf.Close(modParams);
            }
            catch { }

            //Some extra actions: Save the result into an XML file or variable for processing by other actions 
            if (!String.IsNullOrEmpty(saveResultFile))
            {
                // Save errors are reported without skipping the variable and report steps.
                try
                {
                    xml.Save(saveResultFile);
                }
                catch (Exception ex)
                {
                    Extension.HandleError(activity, Child_Pos_i, saveResultVarSuccess, saveResultVarError, reportError, "Error saving text to : " + saveResultFile, ex);
                }
            }

            if (!String.IsNullOrEmpty(saveResultVar))
            {
                // The named variable receives the name of a second variable, the same name
                // followed by "_", and that one holds the XML text.
                Extension.SetVariable(saveResultVar, saveResultVar + "_");
                Extension.SetVariable(saveResultVar + "_", xml.OuterXml);
            }
            
            // The detailed report takes precedence. When include_details is true, show_in_report
            // is not consulted.
            if (reportDetails)
            {
                // Walks every page element and then its text children, so the findings follow page
                // order and then the order CheckFontSize returned.
                XmlNodeList nodeList = xml.SelectNodes("//page");
                foreach (XmlNode node in nodeList)
                {
                    foreach (XmlNode thenode in node.SelectNodes("text"))
                    {
                        // Each finding's title is the localized prefix followed by the raw
                        // min_font_size text. Its values are the page number, the measured size
                        // and the text.
                        Extension.Finding(
                         activity, Child_Pos_i, I18N.AddWrapperWithDefault("i18n_txt_font_size_error", "Font size smaller than ") + strSize,
                            false,
                            new[] { node.Attributes["number"].Value, thenode.Attributes["font_size"].Value, thenode.InnerText });
                    }
                }
            }
            else if (showInReport)
            {
                // The summary needs at least one flagged page. fsPages is in ascending page order
                // because pages are visited in order and each number is added once.
                if (fsPages.Count > 0)
                {
                    string pages = "";
                    // OptimizeSummary marks collapsed ranges with "-1". The loop turns
                    // ["2","-1","5"] into "2, -5, ", and the trim and replacements below give
                    // "2-5".
                    fsPages = OptimizeSummary(fsPages);
                    pages = "";
                    foreach (string page in fsPages)
                    {
                        pages += (page.Equals("-1")) ? (!pages.EndsWith("-") ? "-" : "") : page + ", ";
                    }
                    if (pages.EndsWith(", ")) pages = pages.Remove(pages.Length - 2);
                    pages = pages.Replace(",-", "-");
                    pages = pages.Replace(", -", "-");
                    // One finding per document lists the file path and the compressed page list
                    // under a title that includes the minimum size.
                    Extension.Finding(activity, Child_Pos_i, I18N.AddWrapperWithDefault("i18n_txt_font_size_error", "Pages with Font size smaller than ") + strSize, false, new[] { pdfParam, pages });
                }
            }
        } //eof pdfium_FindPagesWithSmallFonts
    } //eoc WorkflowExtension_PDFIUM
} //eof namespace
