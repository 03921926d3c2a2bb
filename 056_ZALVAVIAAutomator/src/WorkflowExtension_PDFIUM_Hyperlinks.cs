/*
 * Finds hyperlinks in PDF documents through Pdfium, keeps each file's links in the shared
 * _listHyperlinks cache, and reports findings, counts and XML results to the workflow. It also
 * includes helpers that read the XFA datasets packet and use PDI objects to spot single-page XFA
 * placeholder documents. pdfium_FindHyperlinks and pdfium_GetHyperlinksByAction load a document
 * only when its links are not cached yet. They fill the cache through pdfium_ProcessHyperlinks,
 * which also bumps _linkTotals once per link. pdfium_CheckLinkTotalThresholds opens no document:
 * it only reads the caches and totals that earlier calls built, in this class and in
 * _yappExtension, so it must run after them.
 */
using System;
using ZALVAVIA.Automator.Globals;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Drawing.Imaging;
using Zalvavia.YAPP;
using Common.Logging;
using System.Collections;
using System.Linq;
using System.Text;
using System.Xml;

using Patagames.Pdf;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using Patagames.Pdf.Net.Exceptions;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDFIUM
    {
        /// <summary>
        /// Returns the XFA datasets XML from the AcroForm's XFA entry, or null. The entry takes one
        /// of two shapes: an array of packet names and streams, or a single stream holding the
        /// whole XFA package, which is parsed and searched for the datasets element.
        /// </summary>
        public static string pdfium_XfaDataSet(PDFEx pex)
        {
            string xmlData;

            PdfTypeBase af;
            PdfTypeBase xfaObj;
            // Both lookups must succeed and AcroForm must be a dictionary; otherwise the method
            // goes straight to returning null.
            if ((pex.PdfiumDoc.Root.TryGetValue("AcroForm", out af) && af.Is<PdfTypeDictionary>()) &&
                af.As<PdfTypeDictionary>().TryGetValue("XFA", out xfaObj))
            {
                // Resolve follows an indirect reference, so the Is<> checks below see the real
                // array or stream rather than a reference object.
                xfaObj = xfaObj.Resolve(); //Extender

                // Array form alternates names and streams, for example ["preamble", s1,
                // "datasets", s2, ...]; the element right after the "datasets" string is the one
                // returned.
                if (xfaObj.Is<PdfTypeArray>())
                {
                    for (int i = 0; i < xfaObj.As<PdfTypeArray>().Count; i++)
                    {
                        PdfTypeBase p = xfaObj.As<PdfTypeArray>()[i];

                        // The name comparison is exact and case-sensitive.
                        if (p.Is<PdfTypeString>() && p.As<PdfTypeString>().UnicodeString.Equals("datasets"))
                        {
                            PdfTypeBase xmlStream = xfaObj.As<PdfTypeArray>()[i + 1];

                            // If the element after "datasets" is not a stream, the loop carries on
                            // scanning the rest of the array.
                            if (xmlStream.Is<PdfTypeStream>())
                            {
                                xmlData = xmlStream.As<PdfTypeStream>().DecodedText;
                                return xmlData;
                            }
                        }
                    }
                }
                else if(xfaObj.Is<PdfTypeStream>())
                {
                    // Single-stream form: DecodedText gives the stream after its filters are
                    // applied, which is then parsed as one XML document.
                    string xml = xfaObj.As<PdfTypeStream>().DecodedText;

                    try
                    {
                        XmlDocument xdoc = new XmlDocument();
                        xdoc.LoadXml(xml);

                        XmlNamespaceManager xnames = new XmlNamespaceManager(xdoc.NameTable);
                        XmlHelper.SetNamespaces(xnames, xdoc);
                        // just in case
                        try
                        {
                            // The XPath below needs the xfa prefix, so it is mapped only when the
                            // document did not already bind it; any error here is swallowed so the
                            // select still runs.
                            if (xnames.LookupNamespace("xfa") == null)
                                xnames.AddNamespace("xfa", "http://www.xfa.org/schema/xfa-data/1.0/");
                        }
                        catch { }
                        // If no datasets element exists, SelectSingleNode returns null and reading
                        // OuterXml throws, which lands in the catch and ends in a null result.
                        return xdoc.SelectSingleNode("//xfa:datasets", xnames).OuterXml;
                    }
                    catch (Exception e)
                    {
                        // Parse or select errors are only logged; the method falls through to
                        // return null.
                        Logger.Error("Error getting XFA content stream", e);
                    }
                }
            }
            // Also reached when there is no XFA entry, or when the array has no datasets stream.
            return null;
        }

        /// <summary>
        /// Reports true only for a single-page document without an XFA entry whose non-image page
        /// streams contain every identification string; by default these are two placeholder texts
        /// such viewers show.
        /// </summary>
        internal bool IsCorrruptedXFA(PDIDocument pdi, List<string> identificationStrings = null)
        {
            //single page
            if (pdi.PageCount != 1)
                return false;

            // A document that still carries XFA data is not treated as this case.
            if (HasXfaData(pdi))
                return false;
            // Null means use the defaults; an empty list passed in makes the final loop check
            // nothing, so every single-page document without XFA returns true.
            if (identificationStrings == null)
            {
                identificationStrings = new List<string>();
                identificationStrings.Add("Please wait...");
                identificationStrings.Add("viewer may not be able to display this type of document");
            }

            //extract all content streams on page
            string uncompressedStreams = "";
            int counter = 0;
            // All streams are joined into one string, so each identification string may come from
            // any of them.
            foreach (var at in DumpStreams(pdi, 0))
            {
                uncompressedStreams += at;
                //quick escape
                if (counter++ > 100)
                {
                    break;
                }
            }
            // Every string must be present; the first missing one returns false.
            foreach (var eo in identificationStrings)
            {
                if (!uncompressedStreams.Contains(eo))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Lazily yields the text of each stream object the page depends on, skipping images;
        /// IsCorrruptedXFA passes index 0 for its only page.
        /// </summary>
        internal IEnumerable<string> DumpStreams(PDIDocument pdi, int page)
        {
            foreach (PDObject stream in pdi.GetPage(page).GetDepending().Where((n) => n.IsStream()))
            {
                PDObject streamDict = stream.GetStream().GetDict();
                // Image XObjects hold pixel data rather than text, so they are skipped: the
                // dictionary must pass DictIs("XObject") and have Subtype /Image.
                if (streamDict.DictIs("XObject") && streamDict.GetDict().Lookup("Subtype").IsName("Image"))
                    continue;
                // Because of yield return, a stream is read only when the caller asks for the next
                // item, so the caller's early break avoids reading the rest.
                yield return InflateStream(stream);
            }
        }

        /// <summary>
        /// Returns null for a non-stream object, otherwise the stream's bytes as ASCII text.
        /// </summary>
        internal string InflateStream(PDObject stream)
        {
            if (!stream.IsStream())
                return null;
            byte[] data = new byte[0];
            // The array is passed by ref so GetData can hand back the filled buffer in place of
            // the empty one.
            stream.GetStream().GetData(ref data, 0);
            // ASCII decoding turns bytes above 127 into '?', so only plain ASCII text in the
            // stream stays searchable.
            return Encoding.ASCII.GetString(data, 0, data.Length);
        }

        /// <summary>
        /// True when /Catalog/AcroForm is a dictionary whose XFA entry is an array or a stream, the
        /// same two shapes pdfium_XfaDataSet reads.
        /// </summary>
        internal bool HasXfaData(PDIDocument pdf)
        {
            PDObject acroForm = pdf.Navigator.GetObject("/Catalog/AcroForm");
            if (!acroForm.IsDict())
                return false;
            PDObject xfa = acroForm.GetDict().Lookup("XFA");
            if (xfa.IsArray() || xfa.IsStream())
                return true;
            return false;
        }


        /// <summary>
        /// Loads or reuses a file's links and, when asked, flags links with bad destinations. It
        /// then either filters the links by type list, destination pattern and syntax pattern,
        /// reporting each link ID once, or in "excessiveusage" mode reports link-count thresholds.
        /// Finally it writes the total and matching counts and the XML result variables.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{40CA4DE3-8F98-4DAC-BBBA-6350A3CC1830}", Category = "PDFIUM", Subject = "Hyperlinks",
            Check = "Find Hyperlinks",
            Parameters = "pdf,ignore_file_list,type_list,threshold,weblink_pattern,show_ignored,invalid_link_syntax"
           + ",save_count_to,destination_pattern,save_matching_count_to,hide_findings,save_result_to,save_error_to,save_success_to,process_multi_actions",
            LicKey = "PDF")]
        public void pdfium_FindHyperlinks(IWorkflowActivity activity
            , Dictionary<string, ActionParam> modParams)
        {
            int action_id = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> ___ap = activity.Implementations[action_id].ActionParameters;

            string file = Extension.GetParamResolved(P_PDF, ___ap, modParams);
            // Read without resolving and handed unchanged to pdfium_IgnoreThisDocument.
            string exclusion_list = Extension.GetParam(P_IGNORE_FILE_LIST, ___ap, modParams); //single file, or list of files


            string type_list = Extension.GetParamResolved(P_TYPE_LIST, ___ap, modParams);

            bool showIgnoredFiles = Misc.BoolFromString(Extension.GetParam("show_ignored", ___ap, modParams, "false"));
            bool processMultiActions = Misc.BoolFromString(Extension.GetParam("process_multi_actions", ___ap, modParams, "false"));

            string max_links_per_document = Extension.GetParamResolved(P_THRESHOLD, ___ap, modParams, false, "30000");
            // An empty value falls back to 30000, the same cap used when the threshold mode runs.
            if (string.IsNullOrEmpty(max_links_per_document)) max_links_per_document = "30000"; //default to MAX for Acrobat

            string var_name_count = Extension.GetParamResolved("save_count_to", ___ap, modParams, false, "");

            string var_name_matching_count = Extension.GetParamResolved("save_matching_count_to", ___ap, modParams, false, "");

            string weblink_pattern = "";
            weblink_pattern = Extension.GetParamResolved("weblink_pattern"
                , ___ap, modParams,true, weblink_pattern);
            // With no weblink_pattern parameter, the r_weblink_pattern variable is used, or else a
            // built-in pattern for http, https and file URLs and e-mail-like addresses.
            if (string.IsNullOrEmpty(weblink_pattern)) //if still nothing
                weblink_pattern = Extension.GetVariable("r_weblink_pattern",
                    @"^(?i)https://|^(?i)http://"
                    + @"|[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.(?:[a-zA-Z]{2}|(?i)com|org|net|edu|gov|mil|biz|info|mobi|name|aero|asia|jobs|museum)$"
                    + @"|^(?i)file://"
                    );

            string invalid_link_syntax = Extension.GetParamResolved("invalid_link_syntax", ___ap, modParams, true);
            string destination_pattern = Extension.GetParamResolved("destination_pattern", ___ap, modParams, true);

            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", ___ap, modParams, false, "false"));

            string var_result = Extension.GetParamResolved("save_result_to", ___ap, modParams).Trim();

            string var_name_success = Extension.GetParamResolved("save_success_to", ___ap, modParams);
            string var_name_error = Extension.GetParamResolved("save_error_to", ___ap, modParams);

            string caseSensitive = Extension.GetParamResolved("case_sensitive", ___ap, modParams, false, "");

            // Cleared before the ignore and extension checks, so a skipped document leaves an
            // empty result instead of an earlier file's XML.
            if (!string.IsNullOrEmpty(var_result))
                Extension.SetVariable(var_result, ""); //clear previous results

            // The shared ThisLock is held while the variable is written, so concurrent actions do
            // not interleave this update.
            lock (ThisLock)
            {
                // Stored back so that a later call without weblink_pattern falls back to this same
                // pattern.
                Extension.SetVariable("r_weblink_pattern", weblink_pattern);
            }

            // Ignored documents stop here, before any loading or counting.
            if (pdfium_IgnoreThisDocument(activity, action_id, true, file, exclusion_list, showIgnoredFiles))
                return;

            // Only files ending in .pdf, in any letter case, are processed; other files return
            // silently, with no finding.
            if (!file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
                return;

            LinkType linkType = LinkType.notset, linkTypeIncl = LinkType.notset, linkTypeExcl = LinkType.notset;

            // "excessiveusage" anywhere in the list switches to threshold mode: the type filters
            // are not parsed and per-link filtering is skipped.
            bool excessiveUsage = type_list.Contains("excessiveusage");

            // Comma-separated LinkType names. A plain or "+" name is ORed into linkType (match
            // any), a "+" name also goes into linkTypeIncl (all required), and a "-" name into
            // linkTypeExcl (none allowed). For example, "+destproblem" sets linkType and
            // linkTypeIncl, while "-destproblem" sets only linkTypeExcl. Enum.Parse throws on a
            // name the enum does not define.
            if (!excessiveUsage && !string.IsNullOrEmpty(type_list) && !type_list.Equals("*"))
            {
                string[] linkTypeArray = type_list.Split(',');
                foreach (string linkTypeFilter in linkTypeArray)
                {
                    if (!linkTypeFilter.StartsWith("-"))
                    {
                        if (linkTypeFilter.StartsWith("+"))
                            linkType |= (LinkType)Enum.Parse(typeof(LinkType), linkTypeFilter.Substring(1)); //1|2
                        else
                            linkType |= (LinkType)Enum.Parse(typeof(LinkType), linkTypeFilter); //1|2
                    }
                        
                    if (linkTypeFilter.StartsWith("+"))
                        linkTypeIncl |= (LinkType)Enum.Parse(typeof(LinkType), linkTypeFilter.Substring(1)); //1&2
                    if (linkTypeFilter.StartsWith("-"))
                        linkTypeExcl |= (LinkType)Enum.Parse(typeof(LinkType), linkTypeFilter.Substring(1)); //%2 == 0
                }
            }

            // Test runs stop after parameter parsing, so a bad type list still fails without
            // opening the document.
            if (activity.IsTest)
            {
                return;
            }

            PDFEx pex = null;
            // pexh records that this method loaded the document and must close it; a PDFEx taken
            // from modParams belongs to the caller and is left open.
            bool pexh = false;

            List<LinkInfo> hyperlinks;
            // On a cache hit pex stays null, and the document is opened only if the destproblem
            // check needs it.
            if (_listHyperlinks.ContainsKey(file)) //file already processed and linkcount already passed thru 'up the line'
            {
                hyperlinks = _listHyperlinks[file];
            }
            else
            {
                hyperlinks = new List<LinkInfo>();//hyperlink totals based on page/annotation/action(type)

                // A document already loaded by the caller under P_PDFEX is reused instead of
                // opening the file again.
                if (modParams == null || !modParams.ContainsKey(P_PDFEX))
                {
                    pex = pdfium_TryLoadPDF(file, modParams, true);
                    pexh = true;
                }
                else
                    pex = (PDFEx)modParams[P_PDFEX].Value;

                // Pdfium could not open the file: the error is reported, the error variable is set
                // and no links are cached.
                if (pex.PdfiumDoc == null)
                {
                    Extension.HandleError(activity, action_id, var_name_success, var_name_error, !hideFindings, "Document could not be opened: " + file);
                    if (!string.IsNullOrEmpty(var_name_error))
                        Extension.SetVariable(var_name_error, "Could not open document");
                    return;
                }

                // id starts at 0 and is incremented before each link, so the first link gets ID 1;
                // entries with the same ID come from one link, which is why the counting and
                // reporting steps below group by ID.
                int id = 0;
                // Every link is extracted, also for a threshold check, so the cached list serves
                // any later call.
                pdfium_ProcessHyperlinks(file, pex, false, ref hyperlinks, ref id, processMultiActions, caseSensitive);
                // Registering the file and each entry makes later calls for the same file take the
                // cache branch.
                AddFileToCachedHyperlinkList(file);
                foreach (LinkInfo hyperlink in hyperlinks)
                {
                    UpdateCachedHyperlinkList(file, hyperlink);
                }
            }


            // Runs only when destproblem is requested and not excluded; "+destproblem" also passes
            // the Contains test.
            if (type_list.Contains("destproblem") && !type_list.Contains("-destproblem"))
            {
                Logger.Info(handler => handler(String.Format("PDFIUM hyperlink destproblem check begin: {0}", file)));

                // pex is null when the links came from the cache, so the document has to be opened
                // here.
                if (pex == null)
                {
                    pexh = false;

                    if (modParams == null || !modParams.ContainsKey(P_PDFEX))
                    {
                        pex = pdfium_TryLoadPDF(file, modParams, true);
                        pexh = true;
                    }
                    else
                        pex = (PDFEx)modParams[P_PDFEX].Value;
                }
                if (pex.PdfiumDoc == null)
                {
                    Extension.HandleError(activity, action_id, var_name_success, var_name_error, !hideFindings, "Document could not be opened: " + file);
                    if (!string.IsNullOrEmpty(var_name_error))
                        Extension.SetVariable(var_name_error, "Could not open document");

                    try { if (pexh) pex.Close(modParams); } catch { }

                    return;
                }

                // A copy is sorted, so the order of hyperlinks, which the ID counting and the
                // reporting loop rely on, is not changed; the LinkInfo objects themselves are
                // shared.
                List<LinkInfo> hyperlinkList = new List<LinkInfo>();
                foreach (var h in hyperlinks)
                    hyperlinkList.Add(h);
                // Sorting before the destination test is on unless the variable is set to false.
                if (Extension.GetVariable("r_bool_sort_links_before_destination_check", true))
                {
                    hyperlinkList.Sort(Sort_LinkInfo);
                }
                
                foreach (LinkInfo hyperlink in hyperlinkList)
                {
                    if (!pdfium_TestLinkDestination(file, hyperlink, pex, true))
                    {
                        // The flag is set on the shared LinkInfo, so the filtering loop below sees
                        // destproblem in its LinkType.
                        hyperlink.LinkType |= LinkType.destproblem; //add '256'
                    }
                }
                pdfium_RemoveCacheForThread();
                Logger.Info(handler => handler(String.Format("Hyperlink destproblem check end: {0}", file)));
            }

            // Closes the document only if this method loaded it; close errors are ignored.
            try { if (pexh) pex.Close(modParams); } catch { }

            int match = 0;
            var resultDoc = new XmlDocument();
            resultDoc.AppendChild(XmlHelper.Child(resultDoc, "root"));

            // Counts distinct links by counting ID changes between neighbouring entries, which
            // assumes one link's entries are adjacent; IDs 1,1,2,3,3 give 3.
            int hyperlinkCount = 0, previous = -1;
            foreach (LinkInfo hyperlink in hyperlinks)
            {
                if (hyperlink.ID != previous)
                    hyperlinkCount++;
                previous = hyperlink.ID;
            }

            if (!excessiveUsage)
            {
                int j = 0; int i = 0;
                List<int> found = new List<int>();
                List<int> found2 = new List<int>();
                foreach (LinkInfo hyperlink in hyperlinks)
                {
                    j++;
                    i++;
                    // Progress is reported every 100 entries; i counts entries, not distinct
                    // links.
                    if (j == 100)
                    {
                        j = 0;
                        activity.ReportProgress(Path.GetFileName(file) + " (" + i + "/" + hyperlinkCount + ")", -1, -1);
                    }

                    // filter starts true only when a type list was given, and each set mask
                    // narrows it. With linkType A|B and linkTypeIncl destproblem, an entry of type
                    // B|destproblem passes; adding linkTypeExcl destproblem would reject it.
                    bool filter = !string.IsNullOrEmpty(type_list);
                    if (linkType != LinkType.notset)
                        filter &= ((linkType & hyperlink.LinkType) != 0);
                    if (linkTypeIncl != LinkType.notset)
                        filter &= ((linkTypeIncl & hyperlink.LinkType) == linkTypeIncl);
                    if (linkTypeExcl != LinkType.notset)
                        filter &= ((linkTypeExcl & hyperlink.LinkType) == 0);

                    // When a syntax pattern is given, type findings are switched off entirely and
                    // only the syntax check below reports.
                    filter &= string.IsNullOrEmpty(invalid_link_syntax);

                    // Entries without a FullTargetPath are not narrowed by the destination
                    // pattern.
                    if (!string.IsNullOrEmpty(destination_pattern))
                    {
                        if (!string.IsNullOrEmpty(hyperlink.FullTargetPath))
                        {
                            bool regExMatch = Regex.IsMatch(hyperlink.FullTargetPath, destination_pattern);
                            filter &= regExMatch;
                        }
                    }

                    // "*" reports every entry whatever the filter says.
                    if (filter || type_list.Equals("*"))
                    {
                        // found keeps one finding per link ID, so match counts links rather than
                        // entries.
                        if (!found.Contains(hyperlink.ID)) //multiple findings per hyperlink
                        {
                            if (!hideFindings)
                                Extension.FindingPDF(activity, action_id, file, null, false, new string[] {
                            file, hyperlink.Page.ToString("000000"), hyperlink.Target });
                            if (!string.IsNullOrEmpty(var_result))
                                AddLinkToVar(resultDoc, hyperlink, false);
                            match++;
                            found.Add(hyperlink.ID);
                        }
                    }
                    if (!string.IsNullOrEmpty(invalid_link_syntax))
                    {
                        if (!string.IsNullOrEmpty(hyperlink.DestRaw))
                        {
                            string destRaw = hyperlink.DestRaw;
                            // DestRaw is cut at its first NUL character, so the pattern sees only
                            // the text before it.
                            if (destRaw.Contains("\0")) destRaw = destRaw.Substring(0, destRaw.IndexOf("\0"));

                            if (Regex.IsMatch(destRaw, invalid_link_syntax))
                            {
                                // A separate set, found2, lets a link be reported once for its
                                // type and once for its syntax; syntax findings do not add to
                                // match.
                                if (!found2.Contains(hyperlink.ID))
                                {
                                    if (!hideFindings)
                                        Extension.FindingPDF(activity, action_id, file, I18N.AddWrapper("i18n_txt_rpt_pdf_hyperlink_format_problem"), false, new string[] {
                                            file, hyperlink.Page.ToString("000000"), destRaw});
                                    if (!string.IsNullOrEmpty(var_result))
                                        AddLinkToVar(resultDoc, hyperlink, false);
                                    found2.Add(hyperlink.ID);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Threshold mode: 30000 unless the threshold parameter is numeric.
                int max_links = 30000;//Acrobat MAX links
                if (Misc.IsNumeric(max_links_per_document))
                    max_links = Convert.ToInt32(max_links_per_document);
                if (!hideFindings)
                {
                    // Reported only when the distinct link count exceeds the cap and _linkTotals
                    // holds an entry for the file; the number shown is that entry's index 1, not
                    // hyperlinkCount. A cap of 0 or less uses a different message.
                    if (hyperlinkCount > max_links && _linkTotals.ContainsKey(file) && _linkTotals[file].Length > 1)
                    {
                        string linkThreshold = max_links > 0 ? I18N.AddWrapper("i18n_txt_rpt_pdf_link_threshold", max_links.ToString()) : I18N.AddWrapper("i18n_txt_rpt_pdf_with_links");
                        Extension.FindingPDF(activity, action_id, file, linkThreshold, false, new string[] {
                                    file, _linkTotals[file][1].ToString()});
                    }

                    // The grand total adds the "#" entry of this extension to that of
                    // _yappExtension, when present.
                    long ltot = 0;
                    if (_linkTotals.ContainsKey("#") && _linkTotals["#"].Length > 1)
                    ltot = _linkTotals["#"][1];
                    if (_yappExtension != null && _yappExtension._linkTotals != null)
                    {
                        if (_yappExtension._linkTotals.ContainsKey("#") && _yappExtension._linkTotals["#"].Length > 1)
                            ltot += _yappExtension._linkTotals["#"][1];

                    }

                    // The grand total goes into the activity's report info, not into a finding.
                    _runtimeData.Reporting.UpdateInfo(activity.GUID, I18N.L10N("i18n_txt_rpt_pdf_links_total"), ltot.ToString());
                }
            }
            
            // Counts are written in both modes; in threshold mode match stays 0.
            if (!string.IsNullOrEmpty(var_name_count))
                Extension.SetVariable(var_name_count, hyperlinkCount.ToString());
            if (!string.IsNullOrEmpty(var_name_matching_count))
                Extension.SetVariable(var_name_matching_count, match.ToString());
            if (!string.IsNullOrEmpty(var_result))
            {
                // The result variable holds the name of a second variable that carries the XML;
                // with var_result "links", links becomes "links_" and links_ holds
                // "<root>…</root>".
                Extension.SetVariable(var_result, var_result + "_");
                Extension.SetVariable(var_result + "_", resultDoc.OuterXml);
            }
        }




        /// <summary>
        /// Checks link totals already gathered by earlier calls in this class and in _yappExtension
        /// against a threshold; it opens no document. Without a link type it uses the "#" grand
        /// totals; with one it counts distinct cached links of that type.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{12FC8A9A-8281-4CF8-9A5D-6CE9454B1B96}", Category = "PDFIUM", Subject = "Hyperlinks",
            Check = "Hyperlink totals", Parameters = "link_type,threshold,save_result_to,hide_findings,save_success_to,save_error_to",
            LicKey = "PDF")]
        public void pdfium_CheckLinkTotalThresholds(IWorkflowActivity activity
            , Dictionary<string, ActionParam> modParams)
        {
            int action_id = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> ___ap = activity.Implementations[action_id].ActionParameters;


            string type = Extension.GetParamResolved(P_LINK_TYPE, ___ap, modParams);

            string threshold = Extension.GetParamResolved(P_THRESHOLD, ___ap, modParams);
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", ___ap, modParams, false, "false"));

            string var_result = Extension.GetParamResolved("save_result_to", ___ap, modParams);

            if (!string.IsNullOrEmpty(var_result))
                Extension.SetVariable(var_result, "0"); //clear previous results

            string save_success_to = Extension.GetParamResolved("save_success_to", ___ap, modParams);
            string save_error_to = Extension.GetParamResolved("save_error_to", ___ap, modParams);

            // A non-numeric threshold leaves -1, so any total of 0 or more exceeds it.
            int thr = -1;
            if (Misc.IsNumeric(threshold))
                thr = int.Parse(threshold);

            LinkType link_type = LinkType.notset;
            // TryParse overwrites the initial value; a name it cannot parse leaves LinkType's zero
            // value.
            Enum.TryParse(type, out link_type);

            // With baseline optimization on and a previous cache present, an informational note is
            // shown, not a finding.
            if (_runtimeData.Get("r_baseline_optimization_enabled", false)
                && _runtimeData.Get("r_baseline_optimization_previous_cache", (XmlDocument)null) != null)
            {
                if (!hideFindings)
                    Extension.Info(activity, action_id, null, "Attention!", true
                    , I18N.AddWrapper("i18n_txt_rpt_baseline_note")
                    );
            }

            long cnt = 0;
            // No type given: the index-1 values of both "#" entries are summed and compared; the
            // success variable is set even when the total stays at or below the threshold, and the
            // method returns.
            if (link_type.Equals(LinkType.notset))
            {
                try //ACROBAT total, including media options
                {
                    long tot = 0;
                    if (_linkTotals != null && _linkTotals != null && _linkTotals.ContainsKey("#"))
                        tot = _linkTotals["#"][1];
                    if (_yappExtension != null)
                    {
                        if (_yappExtension._linkTotals != null && _yappExtension._linkTotals.ContainsKey("#"))
                        tot+= _yappExtension._linkTotals["#"][1];
                    }
                    // Strictly greater: a total equal to the threshold gives no finding, and the
                    // result variable stays "0".
                    if (tot > thr)
                    {
                        if (!hideFindings)
                            Extension.Finding(activity, action_id,
                            I18N.AddWrapper("i18n_txt_rpt_pdf_total"), false,
                            new string[] { tot.ToString() });
                        if (!string.IsNullOrEmpty(var_result))
                            Extension.SetVariable(var_result, tot.ToString());
                    }
                    if (!string.IsNullOrEmpty(save_success_to))
                        Extension.SetVariable(save_success_to, "true");
                }
                catch (Exception e)
                {
                    // Any error while reading the totals is passed to HandleError with the success
                    // and error variables.
                    Extension.HandleError(activity, action_id, save_success_to, save_error_to, !hideFindings, "Error getting hyperlink totals", e);
                }
                return;
            }

            // Counts, per cached file, the distinct link IDs with at least one entry of the
            // requested type; entries (1,A),(1,A),(2,B) give 1 for type A. IDs are deduplicated
            // within each file only, because numbering restarts at 0 whenever a file is processed.
            cnt = 0;
            foreach (var __ in _listHyperlinks)
            {
                List<int> hpids = new List<int>();
                foreach (LinkInfo linfo in __.Value) //list of links for file
                    if ((linfo.LinkType & link_type) != 0)
                    {
                        if (!hpids.Contains(linfo.ID))
                        {
                            cnt++;
                            hpids.Add(linfo.ID);
                        }
                    }
            }
            // The other extension's cache is counted the same way and added to the same total.
            if (_yappExtension != null && _yappExtension._listHyperlinks != null)
            {
                foreach (var __ in _yappExtension._listHyperlinks)
                {
                    List<int> hpids = new List<int>();
                    foreach (LinkInfo linfo in __.Value) //list of links for file
                        if ((linfo.LinkType & link_type) != 0)
                        {
                            if (!hpids.Contains(linfo.ID))
                            {
                                cnt++;
                                hpids.Add(linfo.ID);
                            }
                        }
                }

            }


            // Unlike the untyped path, this path never writes save_success_to.
            if (cnt > thr)
            {
                if (!hideFindings)
                    Extension.Finding(activity, action_id,
                    I18N.AddWrapper("i18n_txt_rpt_pdf_total"), false,
                    new string[] { cnt.ToString() });
                if (!string.IsNullOrEmpty(var_result))
                    Extension.SetVariable(var_result, cnt.ToString());
            }
        }




        /// <summary>
        /// Loads or reuses a file's links, then reports entries whose action type matches a
        /// case-insensitive pattern, or any action for "*", optionally requiring JavaScript code
        /// containing given text. Matching entries are written as findings and into an XML result
        /// variable.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{53E3D88D-D026-449E-B7BD-5A533EC59DD4}", Category = "PDFIUM", Subject = "Hyperlinks",
            Check = "Hyperlinks, by Action type", Parameters = "pdf,ignore_file_list,show_ignored,action_types,search_javascript_for,hide_findings,save_result_to,save_error_to,save_success_to"
            + ",process_multi_actions",
            LicKey = "PDF")]
        public void pdfium_GetHyperlinksByAction(IWorkflowActivity activity
            , Dictionary<string, ActionParam> modParams)
        {
            int action_id = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> ___ap = activity.Implementations[action_id].ActionParameters;

            string file = Extension.GetParamResolved(P_PDF, ___ap, modParams);
            string exclusion_list = Extension.GetParam(P_IGNORE_FILE_LIST, ___ap, modParams,""); //single file, or list of files

            // Used as a case-insensitive regex on each entry's Action; an empty pattern matches
            // every entry that has a non-empty Action.
            string action_types = Extension.GetParamResolved("action_types", ___ap, modParams,false,"");
            // Plain, case-sensitive substring test on the entry's JSCode; empty means no
            // JavaScript filter.
            string javascript = Extension.GetParamResolved("search_javascript_for", ___ap, modParams, false,"");

            bool showIgnoredFiles = Misc.BoolFromString(Extension.GetParam("show_ignored", ___ap, modParams, "false"));
            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", ___ap, modParams,false,"false"));

            string var_result = Extension.GetParamResolved("save_result_to", ___ap, modParams,false,"").Trim();

            bool processMultiActions = Misc.BoolFromString(Extension.GetParam("process_multi_actions", ___ap, modParams, "false"));

            string var_name_success = Extension.GetParamResolved("save_success_to", ___ap, modParams);
            string var_name_error = Extension.GetParamResolved("save_error_to", ___ap, modParams);

            string caseSensitive = Extension.GetParamResolved("case_sensitive", ___ap, modParams,false,"");

            if (!string.IsNullOrEmpty(var_result))
                Extension.SetVariable(var_result, ""); //clear previous results

            if (pdfium_IgnoreThisDocument(activity, action_id, true, file, exclusion_list, showIgnoredFiles))
                return;

            if (!file.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
                return;

            List<LinkInfo> hyperlinks;
            PDFEx pex = null; bool pexh = false;
            // Same cache and loading steps as pdfium_FindHyperlinks, so whichever method runs
            // first fills the cache for the other.
            if (_listHyperlinks.ContainsKey(file)) //file already processed and linkcount already passed thru 'up the line'
            {
                hyperlinks = _listHyperlinks[file];
            }
            else
            {
                hyperlinks = new List<LinkInfo>();//hyperlink totals based on page/annotation/action(type)

                if (modParams == null || !modParams.ContainsKey(P_PDFEX))
                {
                    pex = pdfium_TryLoadPDF(file, modParams, true);
                    pexh = true;
                }
                else
                    pex = (PDFEx)modParams[P_PDFEX].Value;
               

                if (pex.PdfiumDoc == null)
                {
                    Extension.HandleError(activity, action_id, var_name_success, var_name_error, !hideFindings, "Document could not be opened: " + file);
                    if (!string.IsNullOrEmpty(var_name_error))
                        Extension.SetVariable(var_name_error, "Could not open document");
                    return;
                }

                int id = 0;
                pdfium_ProcessHyperlinks(file, pex, false, ref hyperlinks, ref id, processMultiActions,caseSensitive); //4.32 processMulti
                AddFileToCachedHyperlinkList(file);
                foreach (LinkInfo hyperlink in hyperlinks)
                {
                    UpdateCachedHyperlinkList(file, hyperlink);
                }
            }

            XmlDocument resultDoc = new XmlDocument();
            resultDoc.AppendChild(XmlHelper.Child(resultDoc, "root"));

            // Entries are not grouped by ID here, so a link with several matching actions yields
            // several findings.
            foreach (LinkInfo hyperlink in hyperlinks)
            {
                bool actionTypeMatch = false;
                if (!string.IsNullOrEmpty(hyperlink.Action))
                {
                    // An invalid pattern throws; the error is logged and the entry counts as no
                    // match.
                    try
                    {
                        if (action_types.Equals("*"))
                        {
                            actionTypeMatch = true;
                        }
                        else if (Regex.IsMatch(hyperlink.Action, action_types, RegexOptions.IgnoreCase))
                        {
                            actionTypeMatch = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message, ex);
                    }
                }
                if (actionTypeMatch)
                {
                    // With a JavaScript filter, entries without JSCode never match.
                    if (string.IsNullOrEmpty(javascript) || (!string.IsNullOrEmpty(hyperlink.JSCode) && hyperlink.JSCode.Contains(javascript)))
                    {
                        if (!hideFindings)
                            Extension.Finding(activity, action_id, "Hyperlinks with specified action type(s)", false, new string[] {
                        file, hyperlink.Page.ToString("000000"), hyperlink.Action});
                        if (!string.IsNullOrEmpty(var_result))
                            AddLinkToVar(resultDoc, hyperlink, false);//cannot re-order anyway
                    }
                }
            }
            if (!string.IsNullOrEmpty(var_result))
            {
                Extension.SetVariable(var_result, var_result + "_");
                Extension.SetVariable(var_result + "_", resultDoc.OuterXml);
            }
            // Closes the document only when it was loaded here; after a cache hit pex is null and
            // pexh is false.
            try { if (pexh) pex.Close(modParams); } catch { }
        }

        /// <summary>
        /// Walks every page's links, giving each the next ID and adding 1 to the file's totals
        /// through UpdateLinkTotals. Unless totalsOnly is set, it passes the link's action
        /// dictionary, or null, to pdfium_ProcessHyperlinkActions, which adds entries to
        /// hyperlinks. id is by ref so numbering carries on across calls.
        /// </summary>
        internal void pdfium_ProcessHyperlinks(string file, PDFEx pex, bool totalsOnly, ref List<LinkInfo> hyperlinks, ref int id, bool processMultiActions, string caseSensitive)
        {
            int pageCount = 0;
            // A failing page count is only logged; pageCount is not used by the loop below.
            try
            {
                pageCount = pex.PdfiumDoc.Pages.Count;
            }
            catch (Exception e)
            {
                Logger.Error(handler => handler("Error getting page count: {0}", file), e);
            }

            foreach (PdfPage page in pex.PdfiumDoc.Pages)
            {
                PdfLinkCollections links = page.Links;
                for (int i = 0; i < links.Count; i++)
                {
                    PdfLink link = links[i];
                    id = id + 1;
                    UpdateLinkTotals(file, 0, 1);
                    if (!totalsOnly)
                    {
                        // A link without an action passes a null dictionary; PageIndex is the
                        // zero-based page position.
                        pdfium_ProcessHyperlinkActions(file, pex, link, link.Action != null ? link.Action.Dictionary : null, page.PageIndex, ref hyperlinks, id, processMultiActions, caseSensitive);
                    }
                }
                // Each page is disposed once its links have been handled.
                page.Dispose();
            }
        }
    }
}
