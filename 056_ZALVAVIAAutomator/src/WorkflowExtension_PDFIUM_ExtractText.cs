/*
 * Two workflow actions pull the text of chosen pages out of a PDF with Pdfium. They give it back
 * either as plain text joined page after page or as XML with one page element per page. Each
 * action reads its parameters and returns quietly for ignored files, names not ending in .pdf, and
 * test runs. It then uses a document handed in under "pdfex" or loads one itself, and walks every
 * page, skipping those outside the resolved page list. Per-page failures are collected and
 * reported after the loop, and the result then goes to a file, a variable and the report as asked.
 * The two actions differ only in the text area: the older one passes one "position" string to
 * Pdfium unconverted, and the newer one builds it from four rect_* values sent through MMToUnits.
 */
using Common.Logging;
using ZALVAVIA.Automator.Globals;
using Patagames.Pdf;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDFIUM
    {
        #region Actions - PDF Extract Text from Page
        /// <summary>
        /// <category>PDFIUM</category>
        /// <subject>Text</subject>
        /// <check>Extract Text from Pages (deprecated)</check>
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{E50F4ED9-BDF8-4671-BC57-D1CE54B2B46D}",
            Category = "PDFIUM",
            Subject = "Text",
            Check = "Extract Text from Pages (deprecated)",
            Parameters = "pdf,ignore_file_list,show_ignored,pages,position,save_result_to_var,save_result_to_file,show_in_report,save_error_to,save_success_to,report_error,save_as_xml,replace_invalid_xml_chars_with",
            LicKey = "PDF")]

        public void pdfium_ExtractTextOld(
            IWorkflowActivity activity,
            Dictionary<string, ActionParam> modParams
            )
        {
            // Index of the implementation whose ActionParameters apdic holds. The same i goes to
            // every HandleError and Finding call below, so messages attach to this implementation.
            int i = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> apdic =
                activity.Implementations[i].ActionParameters;

            // Get parameter
            string pdf = Extension.GetParamResolved(P_PDF, apdic, modParams, false);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, apdic, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", apdic, modParams, "false"));
            // Either "*" or empty for every page, or a comma list of numbers and ranges such as
            // "1,3-5,last", which is expanded below.
            string pages = Extension.GetParamResolved("pages", apdic, modParams, false, "");
            // Comma-separated x,y,width,height, which GetText parses with Rect.Parse. Empty means
            // the whole page text.
            string position = Extension.GetParamResolved("position", apdic, modParams, false, "");
            string saveResultToVar = Extension.GetParam("save_result_to_var", apdic, modParams, "");
            string saveResultToFile = Extension.GetParamResolved("save_result_to_file", apdic, modParams, false, "");
            bool showInReport = Misc.BoolFromString(Extension.GetParam("show_in_report", apdic, modParams, "false"));
            string saveErrorTo = Extension.GetParamResolved("save_error_to", apdic, modParams, false, "");
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", apdic, modParams, false, "");
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", apdic, modParams, false, "false"));
            bool saveAsXML = Misc.BoolFromString(Extension.GetParamResolved("save_as_xml", apdic, modParams, false, "false"));
            string replaceInvalidXmlCharsWith = Extension.GetParamResolved("replace_invalid_xml_chars_with", apdic, modParams, false, "");


            // Ignored documents end the action before any check or variable write.
            if (pdfium_IgnoreThisDocument(activity, i, true, pdf, ignoreFileList, showIgnored))
            {
                return;
            }

            // Files whose name does not end in .pdf, in any letter case, return silently with no
            // variable set.
            if (!pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            // Test runs stop here, after the parameter and file checks but before any document is
            // opened.
            if (activity.IsTest)
            {
                return;
            }




            // The success flag is set before loading. Every error path below also passes
            // saveSuccessTo to HandleError.
            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");

            PDFEx pe;
            bool loaded = false;
            // An enclosing action may already have opened the document and passed it in modParams
            // under "pdfex". loaded records that this method opened it itself, so only such a
            // document is closed at the end.
            if (modParams == null ||
                !modParams.ContainsKey("pdfex"))
            {
                pe = pdfium_TryLoadPDF(pdf, modParams, true, false);
                loaded = true;
            }
            else
            {
                pe = (PDFEx)modParams["pdfex"].Value;
            }

            // A document Pdfium could not open ends the action here. The error is reported,
            // saveErrorTo gets a fixed message, and no result is written.
            if (pe.PdfiumDoc == null)
            {
                Extension.HandleError(
                    activity,
                    i,
                    saveSuccessTo,
                    saveErrorTo,
                    reportError,
                    I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid",
                    "Document(s) could not be opened"),
                    pdf);

                if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, "Could not open document");
                return;
            }

            // The root element exists even in text mode but is read only when saveAsXML is true.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.AppendChild(xmlDoc.CreateElement("root"));

            // Grows by string concatenation, page after page, with no separator between pages.
            String buf = "";
            try
            {
                //Pages to read settings
                List<string> pageList = new List<string>();
                // Example: pages "2, 4-6,last" on a 10-page file splits to "2", " 4-6" and "last".
                // ResolvePages turns these into "2", "4", "5", "6", "last", and the step below
                // appends "10". An empty list means every page is read.
                if (!pages.Equals("*") && !string.IsNullOrEmpty(pages))
                {
                    pageList.AddRange(pages.Split(','));
                }
                pageList = ResolvePages(pageList);

                // The entry "last" stays in the list but never equals a page number, so this
                // appended page count is what selects the final page. The test is on the raw
                // parameter, so any entry containing "last" in any letter case triggers it.
                if (pages.ToLower().Contains("last"))
                {
                    pageList.Add(pe.PdfiumDoc.Pages.Count.ToString());
                }

                Dictionary<int, string> _errors2 = new Dictionary<int, string>();
                string eText;
                // Walks all pages. PageIndex is zero-based, so tt is the one-based number that the
                // page list holds.
                foreach (PdfPage pdfPage in pe.PdfiumDoc.Pages)
                {
                    int tt = pdfPage.PageIndex + 1;
                    // Pages are compared as strings, so an entry like "03" never matches page 3.
                    if (pageList.Count > 0 && !pageList.Contains(tt.ToString()))
                    {
                        continue;
                    }
                    string eT = "";

                    if (saveAsXML)
                    {
                        // Each selected page becomes a page element with a number attribute. Its
                        // text is cleaned of characters XmlHelper rejects before it becomes the
                        // element's content.
                        XmlNode z = xmlDoc.DocumentElement.AppendChild
                        (XmlHelper.Child(
                            xmlDoc,
                            "page",
                            "",
                            XmlHelper.Attr(xmlDoc, "number", tt.ToString())));
                        z.InnerText = MakeStringXmlCompliant(GetText(pdfPage, position, ref eT), replaceInvalidXmlCharsWith);
                    }
                    else
                    {
                        buf += GetText(pdfPage, position, ref eT);
                    }
                    // Keyed by page number, which is unique per pass, so Add never meets a
                    // duplicate key. A page whose extraction set no error adds nothing.
                    if (!string.IsNullOrEmpty(eT)) _errors2.Add(tt, eT);

                    // The page is disposed right after its text is read.
                    pdfPage.Dispose();
                }

                eText = "";
                // Each page error is reported on its own, with null in place of saveErrorTo. The
                // joined text then goes to saveErrorTo in one assignment. Example: one failure on
                // page 2 gives "Page 2: <message>;".
                if (_errors2.Count > 0)
                {
                    foreach (int ptt in _errors2.Keys)
                    {
                        Extension.HandleError(
                            activity,
                            i,
                            saveSuccessTo,
                            null,
                            reportError,
                            pdf,
                            string.Format("Page {0}: {1}", ptt.ToString(), _errors2[ptt]));

                        eText += string.Format("Page {0}: {1}", ptt.ToString(), _errors2[ptt]) + ";";
                    }
                }

                // Set even with no page errors, which leaves the variable as an empty string.
                if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, eText);
            }
            catch (Exception ex)
            {
                // An exception escaping the page loop lands here. The text gathered up to that
                // point is still written out below.
                Extension.HandleError(
                    activity,
                    i,
                    saveSuccessTo,
                    saveErrorTo,
                    reportError,
                    "Error processing: " + pdf, ex);
            }

            try
            {
                // Only a document this method loaded is closed. When that document is marked
                // save-required, Close also writes it back to disk. Failures are swallowed so the
                // output steps still run.
                if (loaded) pe.Close(modParams);
            }
            catch
            { }

            // The result comes from memory, after the document is closed. A failed write goes
            // through HandleError but does not stop the variable and report steps.
            if (!string.IsNullOrEmpty(saveResultToFile))
            {
                try
                {
                    if (saveAsXML) xmlDoc.Save(saveResultToFile);
                    else File.WriteAllText(saveResultToFile, buf);
                }
                catch (Exception ex)
                {
                    Extension.HandleError(
                        activity,
                        i,
                        saveSuccessTo,
                        saveErrorTo,
                        reportError,
                        "Error saving text to : " + saveResultToFile, ex);
                }
            }

            if (!string.IsNullOrEmpty(saveResultToVar))
            {
                if (saveAsXML)
                {
                    // In XML mode the named variable holds the name of a second variable, and that
                    // second variable holds the XML. Example: "res" is set to "res_", and "res_"
                    // gets the XML string.
                    Extension.SetVariable(saveResultToVar, saveResultToVar + "_");
                    Extension.SetVariable(saveResultToVar + "_", xmlDoc.OuterXml);
                }
                else
                {
                    Extension.SetVariable(saveResultToVar, buf);
                }
            }

            if (showInReport)
            {
                // Adds the whole result, XML or text, as one non-warning finding with subject
                // "Text".
                Extension.Finding(
                    activity,
                    i,
                    subject: "Text",
                    warn: false,
                    text: new string[] { saveAsXML ? xmlDoc.OuterXml : buf });
            }
        }
        #endregion

        #region Actions - PDF Extract Text from Page
        /// <summary>
        /// <category>PDFIUM</category>
        /// <subject>Text</subject>
        /// <check>Extract Text from Pages</check>
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{22C90949-9939-4497-860D-2C83838A52C7}",
            Category = "PDFIUM",
            Subject = "Text",
            Check = "Extract Text from Pages",
            Parameters = "pdf,ignore_file_list,show_ignored,pages,save_result_to_var,save_result_to_file,show_in_report,save_error_to,save_success_to,report_error,save_as_xml,replace_invalid_xml_chars_with,rect_top,rect_left,rect_width,rect_height",
            LicKey = "PDF")]

        public void pdfium_ExtractText(
            IWorkflowActivity activity,
            Dictionary<string, ActionParam> modParams
            )
        {
            // Same parameter index and ownership rules as the older action above.
            int i = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> apdic =
                activity.Implementations[i].ActionParameters;

            // Get parameter
            string pdf = Extension.GetParamResolved(P_PDF, apdic, modParams, false);
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, apdic, modParams);
            bool showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", apdic, modParams, "false"));
            string pages = Extension.GetParamResolved("pages", apdic, modParams, false, "");
            string saveResultToVar = Extension.GetParam("save_result_to_var", apdic, modParams, "");
            string saveResultToFile = Extension.GetParamResolved("save_result_to_file", apdic, modParams, false, "");
            bool showInReport = Misc.BoolFromString(Extension.GetParam("show_in_report", apdic, modParams, "false"));
            string saveErrorTo = Extension.GetParamResolved("save_error_to", apdic, modParams, false, "");
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", apdic, modParams, false, "");
            bool reportError = Misc.BoolFromString(Extension.GetParamResolved("report_error", apdic, modParams, false, "false"));
            bool saveAsXML = Misc.BoolFromString(Extension.GetParamResolved("save_as_xml", apdic, modParams, false, "false"));
            string replaceInvalidXmlCharsWith = Extension.GetParamResolved("replace_invalid_xml_chars_with", apdic, modParams, false, "");
            // The four rectangle values are read as strings, and blanks are allowed. They are only
            // joined into a position string inside the page loop.
            string top = Extension.GetParamResolved("rect_top", apdic, modParams, false, "");
            string left = Extension.GetParamResolved("rect_left", apdic, modParams, false, "");
            string width = Extension.GetParamResolved("rect_width", apdic, modParams, false, "");
            string height = Extension.GetParamResolved("rect_height", apdic, modParams, false, "");

            if (pdfium_IgnoreThisDocument(activity, i, true, pdf, ignoreFileList, showIgnored))
            {
                return;
            }

            if (!pdf.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            // As above, test runs return before any document is touched.
            if (activity.IsTest)
            {
                return;
            }


            if (!string.IsNullOrEmpty(saveSuccessTo)) Extension.SetVariable(saveSuccessTo, "true");

            PDFEx pe;
            bool loaded = false;
            // A document from "pdfex" belongs to the caller, so loaded stays false and it is left
            // open.
            if (modParams == null ||
                !modParams.ContainsKey("pdfex"))
            {
                pe = pdfium_TryLoadPDF(pdf, modParams, true, false);
                loaded = true;
            }
            else
            {
                pe = (PDFEx)modParams["pdfex"].Value;
            }

            if (pe.PdfiumDoc == null)
            {
                Extension.HandleError(
                    activity,
                    i,
                    saveSuccessTo,
                    saveErrorTo,
                    reportError,
                    I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid",
                    "Document(s) could not be opened"),
                    pdf);

                if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, "Could not open document");

                return;
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.AppendChild(xmlDoc.CreateElement("root"));
            String buf = "";
            try
            {
                //Pages to read settings
                List<string> pageList = new List<string>();
                if (!pages.Equals("*") && !string.IsNullOrEmpty(pages))
                {
                    pageList.AddRange(pages.Split(','));
                }
                // Same page selection as the older action, so "3-5,last" on a 7-page file selects
                // pages 3, 4, 5 and 7.
                pageList = ResolvePages(pageList);

                if (pages.ToLower().Contains("last"))
                {
                    pageList.Add(pe.PdfiumDoc.Pages.Count.ToString());
                }

                Dictionary<int, string> _errors2 = new Dictionary<int, string>();
                string eText;
                foreach (PdfPage pdfPage in pe.PdfiumDoc.Pages)
                {
                    int tt = pdfPage.PageIndex + 1;
                    if (pageList.Count > 0 && !pageList.Contains(tt.ToString()))
                    {
                        continue;
                    }
                    string eT = "";
                    string position = "";
                    // Example: left 10, top 20, width 30, height 40 gives "10,20,30,40". When all
                    // four are blank, position stays empty and GetTextByMillimeters reads the
                    // whole MediaBox. When only some are blank, Rect.Parse fails and its message
                    // becomes that page's error.
                    if (!string.IsNullOrEmpty(left.Trim() + top.Trim() + width.Trim() + height.Trim()))
                    {
                        position = left + "," + top + "," + width + "," + height;
                    }

                    if (saveAsXML)
                    {
                        XmlNode z = xmlDoc.DocumentElement.AppendChild
                        (XmlHelper.Child(
                            xmlDoc,
                            "page",
                            "",
                            XmlHelper.Attr(xmlDoc, "number", tt.ToString())));
                        // Only the extraction helper differs from the older action. Here the
                        // rectangle is taken in millimetres and converted.
                        z.InnerText = MakeStringXmlCompliant(GetTextByMillimeters(pdfPage, position, ref eT), replaceInvalidXmlCharsWith);
                    }
                    else
                    {
                        buf += GetTextByMillimeters(pdfPage, position, ref eT);
                    }
                    if (!string.IsNullOrEmpty(eT)) _errors2.Add(tt, eT);

                    pdfPage.Dispose();

                }
                // Per-page errors are reported one by one and then joined as "Page n: message;"
                // into saveErrorTo.
                eText = "";
                if (_errors2.Count > 0)
                {
                    foreach (int ptt in _errors2.Keys)
                    {
                        Extension.HandleError(
                            activity,
                            i,
                            saveSuccessTo,
                            null,
                            reportError,
                            pdf,
                            string.Format("Page {0}: {1}", ptt.ToString(), _errors2[ptt]));

                        eText += string.Format("Page {0}: {1}", ptt.ToString(), _errors2[ptt]) + ";";
                    }
                }

                if (!string.IsNullOrEmpty(saveErrorTo)) Extension.SetVariable(saveErrorTo, eText);
            }
            catch (Exception ex)
            {
                Extension.HandleError(
                    activity,
                    i,
                    saveSuccessTo,
                    saveErrorTo,
                    reportError,
                    "Error processing: " + pdf, ex);
            }

            try
            {
                // Close failures are ignored so that the results below are still written.
                if (loaded) pe.Close(modParams);
            }
            catch
            { }

            if (!string.IsNullOrEmpty(saveResultToFile))
            {
                try
                {
                    if (saveAsXML) xmlDoc.Save(saveResultToFile);
                    else File.WriteAllText(saveResultToFile, buf);
                }
                catch (Exception ex)
                {
                    Extension.HandleError(
                        activity,
                        i,
                        saveSuccessTo,
                        saveErrorTo,
                        reportError,
                        "Error saving text to : " + saveResultToFile, ex);

                }
            }

            if (!string.IsNullOrEmpty(saveResultToVar))
            {
                if (saveAsXML)
                {
                    // XML mode stores the XML under the name plus "_", and the named variable gets
                    // that second name.
                    Extension.SetVariable(saveResultToVar, saveResultToVar + "_");
                    Extension.SetVariable(saveResultToVar + "_", xmlDoc.OuterXml);
                }
                else
                {
                    Extension.SetVariable(saveResultToVar, buf);
                }

            }

            if (showInReport)
            {
                Extension.Finding(
                    activity,
                    i,
                    subject: "Text",
                    warn: false,
                    text: new string[] { saveAsXML ? xmlDoc.OuterXml : buf });
            }
        }
        #endregion

        /// <summary>
        /// Walks the string one UTF-16 char at a time and replaces each char that
        /// XmlHelper.IsLegalXmlChar rejects with replaceWith, which may be empty or longer than one
        /// char. Null or empty input is returned as is. Example: "a", a rejected char, then "b"
        /// gives "a?b" with "?" and "ab" with the default.
        /// </summary>
        public static string MakeStringXmlCompliant(string s, string replaceWith = "")
        {
            if (string.IsNullOrEmpty(s)) return s;

            // The capacity is only a starting size; the builder grows if replaceWith is longer
            // than one char.
            StringBuilder sb = new StringBuilder(s.Length);

            foreach ( var c in s)
            {
                if (XmlHelper.IsLegalXmlChar(c))
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append(replaceWith);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// An empty position returns the text bounded by the page's MediaBox. Otherwise
        /// System.Windows.Rect.Parse reads "x,y,width,height", so "10,20,30,40" gives Left 10, Top
        /// 20, Right 40, Bottom 60, and each edge then passes through MMToUnits. Any exception,
        /// including a parse failure or a negative width, goes into error and yields an empty
        /// string, so the calling loop carries on with the next page.
        /// </summary>
        private string GetTextByMillimeters(PdfPage page, string position, ref string error)
        {
            try
            {
                if (string.IsNullOrEmpty(position))
                {
                    return page.Text.GetBoundedText(page.MediaBox);
                }
                Rect r = Rect.Parse(position);

                FS_RECTF rect = new FS_RECTF(
                    (float)MMToUnits(r.Left),
                    (float)MMToUnits(r.Top),
                    (float)MMToUnits(r.Right),
                    (float)MMToUnits(r.Bottom));

                return page.Text.GetBoundedText(rect);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return "";
            }
        }

        /// <summary>
        /// Takes an already built Rect and hands its edges to Pdfium as given, with no conversion.
        /// Failures are returned through error as an empty string.
        /// </summary>
        private string GetTextByUnits(PdfPage page, Rect r, ref string error)
        {
            try
            {
                FS_RECTF rect = new FS_RECTF(
                    (float)r.Left,
                    (float)r.Top,
                    (float)r.Right,
                    (float)r.Bottom);

                return page.Text.GetBoundedText(rect);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return "";
            }
        }

        /// <summary>
        /// Unlike GetTextByMillimeters, an empty position returns every character through
        /// GetText(0, CountChars) rather than text bounded by the MediaBox. A given position is
        /// still parsed and sent through MMToUnits.
        /// </summary>
        private string GetTextByUnits(PdfPage page, string position, ref string error)
        {
            try
            {
                if (string.IsNullOrEmpty(position))
                {
                    return page.Text.GetText(0, page.Text.CountChars);
                }
                Rect r = Rect.Parse(position);

                FS_RECTF rect = new FS_RECTF(
                    (float)MMToUnits(r.Left),
                    (float)MMToUnits(r.Top),
                    (float)MMToUnits(r.Right),
                    (float)MMToUnits(r.Bottom));

                return page.Text.GetBoundedText(rect);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return "";
            }
        }

        /// <summary>
        /// Used by the older action. An empty position returns every character on the page.
        /// Otherwise the parsed rectangle's Left, Top, Right and Bottom go to GetBoundedText
        /// unconverted. Errors come back through error as an empty string.
        /// </summary>
        private string GetText(PdfPage page, string position, ref string error)
        {
            try
            {
                if (string.IsNullOrEmpty(position))
                {
                    return page.Text.GetText(0, page.Text.CountChars);
                }

                Rect r = Rect.Parse(position);
                return page.Text.GetBoundedText((float)r.Left, (float)r.Top, (float)r.Right, (float)r.Bottom);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return "";
            }
        }

        /// <summary>
        /// Entries are trimmed, then those without "-" are kept as given, including text like
        /// "last". Ranges where either side is not numeric are dropped, and a reversed range like
        /// "5-2" adds nothing.
        /// </summary>
        private List<string> ResolvePages(List<string> list)
        {
            List<string> ol = new List<string>();
            // Example: "1", "3-5", "3" resolves to "1", "3", "4", "5". The last "3" is already
            // present and is dropped, and first-seen order is kept.
            foreach (string page in list.Select(p => p.Trim()))
            {
                if (!page.Contains("-"))
                {
                    if (!ol.Contains(page)) ol.Add(page);
                    continue;
                }

                // The split is at the first "-", so "3-5" gives r "3" and to "5".
                string r = page.Substring(0, page.IndexOf("-"));
                string to = page.Substring(page.IndexOf("-") + 1);

                if (!Misc.IsNumeric(r) || !Misc.IsNumeric(to))
                {
                    continue;
                }

                int from, ato;

                // Both sides must also parse as int, or the entry is skipped. The loop is
                // inclusive, so "4-4" adds just "4".
                if (int.TryParse(r, out from) && int.TryParse(to, out ato))
                {
                    for (int i = from; i <= ato; i++)
                    {
                        if (!ol.Contains(i.ToString())) ol.Add(i.ToString());
                    }
                }
            }
            return ol;
        }




        /// <summary>
        /// The logger is created on first use and is keyed on the WorkflowExtension_PDF type.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<WorkflowExtension_PDF>);

        /// <summary>
        /// Static, so one dictionary is shared by every instance of the class.
        /// </summary>
        internal static Dictionary<string, DateTime> _duration = new Dictionary<string, DateTime>();

        /// <summary>
        /// The values are single bits, so modes combine with bitwise OR. Example: no_print |
        /// encrypted is 129.
        /// </summary>
        [Flags]
        private enum CheckMode
        {
            notset = 0,
            no_print = 1,
            no_modify_content = 2,
            no_copy_content = 4,
            no_commenting = 8,
            no_accessibility = 16,
            no_field_fill_and_sign = 32,
            no_assembly = 64,
            encrypted = 128,
            owner_password = 256,
            cannot_open = 4096
        }
    }

}
