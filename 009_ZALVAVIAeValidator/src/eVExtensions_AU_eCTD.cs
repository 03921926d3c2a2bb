/*
 * Exposes AU eCTD checks and reports as workflow extensions that MEF discovers through the
 * MethodExport contract. Initialize must run first, because it builds the shared Extension helper
 * from the imported profile and runtime data. Every action then uses that helper to resolve its
 * parameters, turn a backbone key or path into an index file, load XML with a namespace manager,
 * and report findings or store results. One action checks envelope data values against regex
 * formats taken from a code-list file. The others walk sequence folders numbered from 0000 upward
 * and collect XPath matches into a result document, which is saved to a file, a workflow variable,
 * or both.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

using Common.Logging;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.eValidator
{
    /// <summary>
    /// Keys for localized report messages; CheckEnvelopeCodes passes them to I18N.AddWrapper
    /// together with the values inserted into the message.
    /// </summary>
    public static class LocalDef
    {
        public const string I18N_TXT_RPT_ERROR_IN_ENVELOPE_ELEMENT = "i18n_txt_rpt_error_in_envelope_element";
        public const string I18N_TXT_RPT_ERROR_CHECKING_ENVELOPE_ELEMENT = "i18n_txt_rpt_error_checking_envelope_element";
        public const string I18N_TXT_RPT_MISSING_VALUE_FOR_ENVELOPE_ELEMENT = "i18n_txt_rpt_missing_value_for_envelope_element";
        public const string I18N_TXT_RPT_INVALID_VALUE_FORMAT_FOR_ENVELOPE_ELEMENT = "i18n_txt_rpt_invalid_value_format_for_envelope_element";
    }

    /// <summary>
    /// Holds no state between calls apart from the imported services and the Extension helper that
    /// Initialize sets, so each exported action reads everything it needs from its own parameters.
    /// </summary>
    public class eVExtension_eCTD_AU
    {
        /// <summary>
        /// Filled in by MEF composition before any exported method is called; _profileData and
        /// _runtimeData are what Initialize hands to the Extension helper.
        /// </summary>
        [Import] private CompositionContainer _myCC;
        [Import] private IProfileData _profileData;
        [Import] private IWorkflowRuntimeData _runtimeData;
        [Import] private ILicenseData _licenseData;
        /// <summary>
        /// Stays null until Initialize runs, and every action dereferences it on its first line, so
        /// calling an action before Initialize throws a NullReferenceException.
        /// </summary>
        private Extension Extension;
        /// <summary>
        /// The logger is created on first use, so loading the class does not touch Common.Logging
        /// configuration.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<eVExtension_eCTD_AU>);
        private static ILog Logger => LoggerLazy.Value;

        #region Constants

        /// <summary>
        /// Used as Category on every export and also as LicKey.
        /// </summary>
        private const string CATEGORY = "eCTD";
        private const string SUBJECT = "AU";

        // Parameters
        private const string P_XML_FILE = "xml_file";
        private const string P_BACKBONE_KEY = "backbone_key";

        #endregion

        #region Level 0 (Automator)

        /// <summary>
        /// This export has an empty Id and Check, unlike the actions below; the context argument is
        /// ignored.
        /// </summary>
        [WorkflowExtensionExport(Id = "", Category = CATEGORY, Subject = SUBJECT, Check = "", Parameters = "", LicKey = CATEGORY)]
        [Export("MethodExport")]
        public void Initialize(string context = null)
        {
            Extension = new Extension(_profileData, _runtimeData);
        }

        #endregion

        /// <summary>
        /// Kept as a constant because the export attribute below needs a compile-time Id.
        /// </summary>
        private const String GUID_CheckEnvelopeCodes = "{4D47FB9A-849E-4D4D-970F-82380C8B6FB7}";
        /// <summary>
        /// Reads the code and code-version attributes of the envelope element. It finds the
        /// matching item in the code-list XML and checks each {name:format} placeholder in that
        /// item's text. A placeholder passes when a jw:data child with that use value exists and
        /// matches the named regex. Each failure is reported as a finding on the element's local
        /// name.
        /// </summary>
        [WorkflowExtensionExport(Id = GUID_CheckEnvelopeCodes, Category = CATEGORY, Subject = SUBJECT, Check = "Check Envelope Element Codes", Parameters = P_XML_FILE + "," + "code_file" + "," + "element" + "," + "parse_dtd", LicKey = CATEGORY)]
        [Export("MethodExport")]
        public void CheckEnvelopeCodes(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // Selects which implementation of the rule supplies ActionParameters; modParams is
            // passed again to GetParamResolved for every parameter.
            int indexActionParams = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ActionParam> p = rule.Implementations[indexActionParams].ActionParameters;
            string xmlFileOrBackboneKey = Extension.GetParamResolved(P_XML_FILE, p, modParams);
            // Despite the name, this parameter is the code-list file that gets loaded and read;
            // nothing is written to it.
            string saveResultToFile = Extension.GetParamResolved("code_file", p, modParams);
            string element = Extension.GetParamResolved("element", p, modParams);
            bool parseDTD = Misc.BoolFromString(Extension.GetParamResolved("parse_dtd", p, modParams));

            // The value may be a backbone key or a file path; from here on it is the resolved
            // index file path.
            xmlFileOrBackboneKey = Extension.GetIndexFileFromBackboneKeyOrFile(rule, indexActionParams, xmlFileOrBackboneKey, true);

            // Any missing input ends the check silently, with no finding reported.
            if (String.IsNullOrEmpty(xmlFileOrBackboneKey)) return;
            if (String.IsNullOrEmpty(element)) return;
            if (String.IsNullOrEmpty(saveResultToFile)) return;
            if (!File.Exists(saveResultToFile)) return;
            var xDoc = Extension.GetXmlDocument(xmlFileOrBackboneKey, parseDTD, rule);
            var nsmgr = Extension.GetXmlNameSpaceManager(xmlFileOrBackboneKey, parseDTD);
            if (nsmgr == null || xDoc == null) return;

            var xCodeFile = Extension.GetXmlDocument(saveResultToFile, parseDTD, rule);
            if (xCodeFile == null) return;

            // The element parameter is an XPath, so with element "/a/b" the query is "/a/b/@code";
            // a missing code or code-version attribute ends the check with no finding.
            var codeNode = xDoc.SelectSingleNode(element + "/@code", nsmgr);
            if (codeNode == null) return;
            var code = codeNode.Value;
            codeNode = xDoc.SelectSingleNode(element + "/@code-version", nsmgr);
            if (codeNode == null) return;
            var codeVersion = codeNode.Value;
            // The item is matched at any depth by its code attribute; no item means no rules apply
            // and nothing is reported.
            XmlNode item = xCodeFile.SelectSingleNode("//item[@code='" + code + "']");
            if (item == null) return;
            // The version only has to exist somewhere in the code file as a version element with
            // that number; the check does not tie it to the matched item.
            if (xCodeFile.SelectSingleNode("//version[@number='" + codeVersion + "']") == null) return;


            // Each brace-delimited placeholder without nested braces is one rule; for example,
            // item text "Name {applicant:text}" yields val "applicant" and format "text".
            foreach (var match in Regex.Matches(item.InnerText, @"\{[^\{\}]*\}"))
            {

                //#1 look for the meta data value
                var data = match.ToString().Replace("{", "");
                data = data.Replace("}", "");
                // A placeholder without a colon makes IndexOf return -1, and Substring(0, -1)
                // throws outside any try, which ends the whole method.
                var val = data.Substring(0, data.IndexOf(":"));

                // Everything after the first colon is the format name, so any further colons
                // remain part of it.
                var format = data.Substring(data.IndexOf(":") + 1);


                // The value is a jw:data child of the envelope element whose use attribute equals
                // the placeholder name; the jw prefix must be known to nsmgr.
                var node = xDoc.SelectSingleNode(element + "/jw:data[@use='" + val + "']", nsmgr);
                if (node == null)
                {
                    // A missing value is reported with the element's local name as context and the
                    // placeholder name in the detail.
                    Extension.Finding(rule, indexActionParams, I18N.AddWrapper(LocalDef.I18N_TXT_RPT_ERROR_IN_ENVELOPE_ELEMENT, new[] { xDoc.SelectSingleNode(element, nsmgr).LocalName }), false, new[] { I18N.AddWrapper(LocalDef.I18N_TXT_RPT_MISSING_VALUE_FOR_ENVELOPE_ELEMENT, new[] { val }) });
                }
                else
                {
                    try
                    {
                        // When no format has that name, SelectSingleNode returns null and
                        // .InnerText throws; the catch below reports that as a checking error
                        // carrying the exception message.
                        var xformat = xCodeFile.SelectSingleNode("//formats/format[@name='" + format + "']").InnerText;
                        //check for format

                        if (!Regex.IsMatch(node.InnerText, xformat))
                        {
                            // Regex.IsMatch succeeds on a match anywhere in the text, so a format
                            // that is not anchored with ^ and $ accepts values that only contain a
                            // matching part.
                            Extension.Finding(rule, indexActionParams, I18N.AddWrapper(LocalDef.I18N_TXT_RPT_ERROR_IN_ENVELOPE_ELEMENT, new[] { xDoc.SelectSingleNode(element, nsmgr).LocalName }), false, new[] { I18N.AddWrapper(LocalDef.I18N_TXT_RPT_INVALID_VALUE_FORMAT_FOR_ENVELOPE_ELEMENT, new[] { node.InnerText, val }) });
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure while checking one placeholder is reported and logged, and
                        // the loop moves on to the next placeholder.
                        Extension.Finding(rule, indexActionParams, I18N.AddWrapper(LocalDef.I18N_TXT_RPT_ERROR_CHECKING_ENVELOPE_ELEMENT, new[] { xDoc.SelectSingleNode(element, nsmgr).LocalName }), false, new[] { ex.Message });
                        Logger.Error(handler => handler("Error checking envelope element {0}", xDoc.SelectSingleNode(element, nsmgr).LocalName), ex);
                    }
                }
            }
        }

        [WorkflowExtensionExport(Id = "{052F8812-D0E5-4DEA-81E5-9CCAC89F87F8}", Category = CATEGORY, Subject = SUBJECT, Check = "Get Operation History per Node", Parameters = P_XML_FILE + "," + "xpath" + "," + "parse_dtd" + "," + "save_result_to_variable" + "," + "save_result_to_file", LicKey = CATEGORY)]
        [Export("MethodExport")]
        public void GetOperationHistoryPerNode(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int indexActionParams = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ActionParam> p = rule.Implementations[indexActionParams].ActionParameters;
            string xmlFileOrBackboneKey = Extension.GetParamResolved(P_XML_FILE, p, modParams);
            string xpath = Extension.GetParamResolved("xpath", p, modParams);
            bool parseDTD = Misc.BoolFromString(Extension.GetParamResolved("parse_dtd", p, modParams));
            string saveResultToVariable = Extension.GetParamResolved("save_result_to_variable", p, modParams);
            string saveResultToFile = Extension.GetParamResolved("save_result_to_file", p, modParams);

            xmlFileOrBackboneKey = Extension.GetIndexFileFromBackboneKeyOrFile(rule, indexActionParams, xmlFileOrBackboneKey, true);

            if (String.IsNullOrEmpty(xmlFileOrBackboneKey)) return;
            XmlDocument xDoc = Extension.GetXmlDocument(xmlFileOrBackboneKey, parseDTD, rule);
            XmlNamespaceManager nsmgr = Extension.GetXmlNameSpaceManager(xmlFileOrBackboneKey, parseDTD);
            if (nsmgr == null || xDoc == null) return;

            // get current sequence number
            var r_app_path = Extension.GetVariable<String>("r_app_path");
            // Only r_app_sequence affects the loop; it sets the highest sequence number visited.
            var r_app_sequence = Extension.GetVariable<String>("r_app_sequence");
            var r_app_sequence_initial = Extension.GetVariable<String>("r_app_sequence_initial");

            string localIndexFile = "";
            int loop = 0;
            int stopLoop = 0;


            // A missing or non-numeric value leaves stopLoop at 0, so only sequence 0000 is
            // examined; "0003" gives 3 and visits 0000 through 0003.
            if (Misc.IsNumeric(r_app_sequence))
                stopLoop = System.Convert.ToInt32(r_app_sequence);

            var xInputDoc = new XmlDocument();
            var xResultDoc = new XmlDocument();
            xResultDoc.AppendChild(xResultDoc.CreateElement("results"));

            // The bound is inclusive, and progress is reported as the current and the final
            // sequence number.
            while (loop <= stopLoop)
            {
                // update progress
                rule.ReportProgress(loop.ToString("0000"), loop, stopLoop);

                // Sequence numbers are zero-padded to four digits, so 7 becomes "0007".
                localIndexFile = Extension.GetSpecifiedIndexFile(loop.ToString("0000"), xmlFileOrBackboneKey);

                // A sequence without an .xml index file is skipped and gets no seq element in the
                // result.
                if ((localIndexFile.Length == 0) || (!localIndexFile.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase)))
                {
                    loop++;
                    continue;
                }

                try
                {

                    // The seq element is added before the file is loaded, so a sequence whose file
                    // fails to load or has no matches still appears as an empty seq.
                    var seqNode = xResultDoc.DocumentElement.AppendChild(XmlHelper.Child(xResultDoc, "seq", "", XmlHelper.Attr(xResultDoc, "no", loop.ToString("0000"))));

                    xInputDoc = Extension.GetXmlDocument(localIndexFile, parseDTD, rule);
                    nsmgr = Extension.GetXmlNameSpaceManager(localIndexFile, parseDTD);

                    // find node(s)
                    try
                    {
                        // An invalid xpath or a document that failed to load throws here; the
                        // inner catch swallows it and leaves this seq empty.
                        var nodes = xInputDoc.SelectNodes(xpath, nsmgr);
                        foreach (XmlNode node in nodes)
                        {
                            XmlNode parentNode = node.SelectSingleNode("..");
                            // The value element holds the matched node's InnerText, which for an
                            // attribute match is the attribute value.
                            XmlNode vNode = seqNode.AppendChild(XmlHelper.Child(xResultDoc, "value", node.InnerText));
                            // Name.Contains matches any qualified name that contains "leaf",
                            // prefixed names included.
                            if (parentNode != null && parentNode.Name.Contains("leaf"))
                            {
                                try
                                {
                                    // A parent without an ID throws here, before href is added, so
                                    // that value keeps no attributes; a missing xlink:href gives
                                    // an empty href instead.
                                    vNode.Attributes.Append(XmlHelper.Attr(xResultDoc, "ID", parentNode.Attributes["ID"].Value));
                                    vNode.Attributes.Append(XmlHelper.Attr(xResultDoc, "href", parentNode.Attributes["xlink:href"] == null ? "" : parentNode.Attributes["xlink:href"].Value));
                                }
                                catch { }
                            }
                        }
                    }
                    catch
                    {
                        // xpath not found
                    }
                }
                catch (Exception ex)
                {
                    // A failure outside the XPath step is logged and the loop continues with the
                    // next sequence.
                    Logger.Error(handler => handler("(GeckOperationHistoryPerNode) Error loading file {0}", localIndexFile), ex);
                    xInputDoc = null;
                }

                loop++;
            }

            if (!String.IsNullOrEmpty(saveResultToVariable))
            {
                // The XML itself is stored under the name plus "_"; for example, "hist" puts the
                // XML in "hist_".
                Extension.SetVariable(saveResultToVariable + "_", xResultDoc.OuterXml);
            }

            if (!String.IsNullOrEmpty(saveResultToVariable))
            {
                // The requested variable then holds the name of the variable that carries the XML,
                // so "hist" holds the text "hist_".
                Extension.SetVariable(saveResultToVariable, saveResultToVariable + "_");
            }

            if (!String.IsNullOrEmpty(saveResultToFile))
            {
                try
                {
                    // A failed save is only logged; the variables above have already been set by
                    // then.
                    xResultDoc.Save(saveResultToFile);
                }
                catch (Exception ex)
                {
                    Logger.Error(handler => handler("Error saving file {0}", saveResultToFile), ex);
                }
            }
        }

        /// <summary>
        /// Builds the same results/seq/value document as GetOperationHistoryPerNode from sequences
        /// 0000 through r_app_sequence, with the same leaf ID and href handling; no constraint is
        /// evaluated in this method itself.
        /// </summary>
        [WorkflowExtensionExport(Id = "{6C7D01AC-EDD4-48AB-B659-58C0AEDD82C8}", Category = CATEGORY, Subject = SUBJECT, Check = "Check constrints for Reg Act Withdrawal", Parameters = P_XML_FILE + "," + "xpath" + "," + "parse_dtd" + "," + "save_result_to_variable" + "," + "save_result_to_file", LicKey = CATEGORY)]
        [Export("MethodExport")]
        public void CheckWithdrawalConstraints(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int indexActionParams = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ActionParam> p = rule.Implementations[indexActionParams].ActionParameters;
            string xmlFileOrBackboneKey = Extension.GetParamResolved(P_XML_FILE, p, modParams);
            string xpath = Extension.GetParamResolved("xpath", p, modParams);
            bool parseDTD = Misc.BoolFromString(Extension.GetParamResolved("parse_dtd", p, modParams));
            string saveResultToVariable = Extension.GetParamResolved("save_result_to_variable", p, modParams);
            string saveResultToFile = Extension.GetParamResolved("save_result_to_file", p, modParams);

            xmlFileOrBackboneKey = Extension.GetIndexFileFromBackboneKeyOrFile(rule, indexActionParams, xmlFileOrBackboneKey, true);

            if (String.IsNullOrEmpty(xmlFileOrBackboneKey)) return;
            XmlDocument xDoc = Extension.GetXmlDocument(xmlFileOrBackboneKey, parseDTD, rule);
            XmlNamespaceManager nsmgr = Extension.GetXmlNameSpaceManager(xmlFileOrBackboneKey, parseDTD);
            if (nsmgr == null || xDoc == null) return;

            // get current sequence number
            var r_app_path = Extension.GetVariable<String>("r_app_path");
            var r_app_sequence = Extension.GetVariable<String>("r_app_sequence");
            var r_app_sequence_initial = Extension.GetVariable<String>("r_app_sequence_initial");

            string localIndexFile = "";
            int loop = 0;
            int stopLoop = 0;


            // A missing or non-numeric sequence number limits the walk to 0000.
            if (Misc.IsNumeric(r_app_sequence))
                stopLoop = System.Convert.ToInt32(r_app_sequence);

            var xInputDoc = new XmlDocument();
            var xResultDoc = new XmlDocument();
            xResultDoc.AppendChild(xResultDoc.CreateElement("results"));

            while (loop <= stopLoop)
            {
                // update progress
                rule.ReportProgress(loop.ToString("0000"), loop, stopLoop);

                localIndexFile = Extension.GetSpecifiedIndexFile(loop.ToString("0000"), xmlFileOrBackboneKey);

                // A sequence without an .xml index file gets no seq element.
                if ((localIndexFile.Length == 0) || (!localIndexFile.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase)))
                {
                    loop++;
                    continue;
                }

                try
                {

                    // Adding seq before loading keeps empty seq elements for sequences that fail.
                    var seqNode = xResultDoc.DocumentElement.AppendChild(XmlHelper.Child(xResultDoc, "seq", "", XmlHelper.Attr(xResultDoc, "no", loop.ToString("0000"))));

                    xInputDoc = Extension.GetXmlDocument(localIndexFile, parseDTD, rule);
                    nsmgr = Extension.GetXmlNameSpaceManager(localIndexFile, parseDTD);

                    // find node(s)
                    try
                    {
                        // An invalid xpath or a null document is swallowed by the inner catch
                        // below.
                        var nodes = xInputDoc.SelectNodes(xpath, nsmgr);
                        foreach (XmlNode node in nodes)
                        {
                            XmlNode parentNode = node.SelectSingleNode("..");
                            XmlNode vNode = seqNode.AppendChild(XmlHelper.Child(xResultDoc, "value", node.InnerText));
                            // A parent whose name contains "leaf" contributes ID and href; a
                            // missing ID skips both.
                            if (parentNode != null && parentNode.Name.Contains("leaf"))
                            {
                                try
                                {
                                    vNode.Attributes.Append(XmlHelper.Attr(xResultDoc, "ID", parentNode.Attributes["ID"].Value));
                                    vNode.Attributes.Append(XmlHelper.Attr(xResultDoc, "href", parentNode.Attributes["xlink:href"] == null ? "" : parentNode.Attributes["xlink:href"].Value));
                                }
                                catch { }
                            }
                        }
                    }
                    catch
                    {
                        // xpath not found
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged with this method's name, and the walk continues.
                    Logger.Error(handler => handler("(CheckWithdrawalConstraints) Error loading file {0}", localIndexFile), ex);
                    xInputDoc = null;
                }

                loop++;
            }

            if (!String.IsNullOrEmpty(saveResultToVariable))
            {
                // The XML goes into name + "_", and the named variable then stores that holder's
                // name.
                Extension.SetVariable(saveResultToVariable + "_", xResultDoc.OuterXml);
            }

            if (!String.IsNullOrEmpty(saveResultToVariable))
            {
                Extension.SetVariable(saveResultToVariable, saveResultToVariable + "_");
            }

            if (!String.IsNullOrEmpty(saveResultToFile))
            {
                try
                {
                    // A failed save is only logged.
                    xResultDoc.Save(saveResultToFile);
                }
                catch (Exception ex)
                {
                    Logger.Error(handler => handler("Error saving file {0}", saveResultToFile), ex);

                }
            }
        }

        [WorkflowExtensionExport(Id = "{072BB7FE-2181-45F2-BF47-B37D06637AB7}", Category = CATEGORY, Subject = SUBJECT, Check = "Get Regulatory Activity Details", Parameters = P_XML_FILE + "," + "xpath" + "," + "parse_dtd" + "," + "save_result_to_variable" + "," + "save_result_to_file" + "," + "current_sequence" + "," + "related_sequence", LicKey = CATEGORY)]
        [Export("MethodExport")]
        public void GetRegulatoryActivityOperations(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            int indexActionParams = Extension.GetActionParamsIndex(rule, modParams);
            Dictionary<string, ActionParam> p = rule.Implementations[indexActionParams].ActionParameters;
            string xmlFileOrBackboneKey = Extension.GetParamResolved(P_XML_FILE, p, modParams);
            string xpath = Extension.GetParamResolved("xpath", p, modParams);
            bool parseDTD = Misc.BoolFromString(Extension.GetParamResolved("parse_dtd", p, modParams));
            string currentSequenceNumber = Extension.GetParamResolved("current_sequence", p, modParams);
            string relatedSequenceNumber = Extension.GetParamResolved("related_sequence", p, modParams);
            string saveResultToVariable = Extension.GetParamResolved("save_result_to_variable", p, modParams);
            string saveResultToFile = Extension.GetParamResolved("save_result_to_file", p, modParams);

            xmlFileOrBackboneKey = Extension.GetIndexFileFromBackboneKeyOrFile(rule, indexActionParams, xmlFileOrBackboneKey, true);

            if (String.IsNullOrEmpty(xmlFileOrBackboneKey)) return;

            XmlDocument xIndexDoc = Extension.GetXmlDocument(xmlFileOrBackboneKey, parseDTD, rule);
            XmlNamespaceManager nsmgrIndex = Extension.GetXmlNameSpaceManager(xmlFileOrBackboneKey, parseDTD);
            if (nsmgrIndex == null || xIndexDoc == null) return;

            // sourceFile stays fixed as the base for each sequence lookup, while xmlFileBuilder is
            // rewritten on every iteration.
            var sourceFile = xmlFileOrBackboneKey;
            var xmlFileBuilder = new StringBuilder(xmlFileOrBackboneKey);


            // Both numbers must pass Misc.IsNumeric, and the related one is checked first; a
            // failure is logged and nothing is saved.
            if (Misc.IsNumeric(relatedSequenceNumber) == false)
            {
                Logger.Error(relatedSequenceNumber + " is not numeric");
                return;
            }
            if (Misc.IsNumeric(currentSequenceNumber) == false)
            {
                Logger.Error(currentSequenceNumber + " is not numeric");
                return;
            }

            // With related "0002" and current "0005" the loop visits 0002 through 0005; a related
            // number above the current one leaves only the empty root.
            var lProgressRelated = Convert.ToInt32(relatedSequenceNumber);
            var lProgressSequence = Convert.ToInt32(currentSequenceNumber);

            XmlDocument xResult = new XmlDocument();
            xResult.AppendChild(xResult.CreateElement("root"));




            for (; lProgressRelated <= lProgressSequence; lProgressRelated++)
            {
                // When the resolved file is not the regional XML, every "index.xml" in the path
                // becomes "m1\au\au-regional.xml", for example ...\0003\index.xml becomes
                // ...\0003\m1\au\au-regional.xml.
                xmlFileBuilder.Clear().Append(Extension.GetSpecifiedIndexFile(lProgressRelated.ToString("0000"), sourceFile));
                if (!xmlFileBuilder.ToString().EndsWith("au-regional.xml"))
                    xmlFileBuilder.Replace("index.xml", "m1\\au\\au-regional.xml");

                XmlDocument xDoc = Extension.GetXmlDocument(xmlFileBuilder.ToString(), parseDTD, rule);


                XmlNamespaceManager nsmgr = Extension.GetXmlNameSpaceManager(xmlFileBuilder.ToString(), parseDTD);
                // A sequence whose regional file cannot be loaded is skipped.
                if (nsmgr == null || xDoc == null) continue;

                string rSeqNmuber = xDoc.SelectSingleNode("//jw:au-envelope/jw:related-sequence-number", nsmgr)?.InnerText;
                // The comparison is an ordinal string match, so the parameter must be written as
                // the envelope writes it; "2" does not equal "0002".
                string cSeqNmuber = xDoc.SelectSingleNode("//jw:au-envelope/jw:sequence-number", nsmgr)?.InnerText;

                // reset the reading file
                if (relatedSequenceNumber.Equals(rSeqNmuber) || relatedSequenceNumber.Equals(cSeqNmuber))
                {
                    //reset source file
                    xmlFileBuilder.Clear().Append(Extension.GetSpecifiedIndexFile(lProgressRelated.ToString("0000"), sourceFile));

                    // The XPath search runs on the sequence's own index file, so that file is
                    // reloaded here; when the resolved path already is the regional file, the
                    // envelope document loaded above is used.
                    if (!xmlFileBuilder.ToString().EndsWith("au-regional.xml"))
                    {
                        xDoc = Extension.GetXmlDocument(xmlFileBuilder.ToString(), parseDTD, rule);
                        nsmgr = Extension.GetXmlNameSpaceManager(xmlFileBuilder.ToString(), parseDTD);
                        if (nsmgr == null || xDoc == null) continue;
                    }

                    // One sequence element is added for each qualifying sequence, even when xpath
                    // matches nothing in it.
                    var sNode = xResult.DocumentElement.AppendChild(XmlHelper.Child(xResult, "sequence", "", XmlHelper.Attr(xResult, "number", lProgressRelated.ToString("0000"))));

                    // find node(s)
                    var nodes = xDoc.SelectNodes(xpath, nsmgr);

                    // Only operation, xlink:href, modified-file and ID are copied, and ID is
                    // renamed to lowercase "id".
                    foreach (XmlNode node in nodes)
                    {
                        XmlNode leafNode = XmlHelper.Child(xResult, "leaf", "");
                        if (node.Attributes["operation"] != null)
                            leafNode.Attributes.Append(XmlHelper.Attr(xResult, "operation", node.Attributes["operation"].Value));
                        if (node.Attributes["xlink:href"] != null)
                            leafNode.Attributes.Append(XmlHelper.Attr(xResult, "href", node.Attributes["xlink:href"].Value));
                        if (node.Attributes["modified-file"] != null)
                            leafNode.Attributes.Append(XmlHelper.Attr(xResult, "modified-file", node.Attributes["modified-file"].Value));
                        if (node.Attributes["ID"] != null)
                            leafNode.Attributes.Append(XmlHelper.Attr(xResult, "id", node.Attributes["ID"].Value));

                        // find original checksum
                        if (node.Attributes["modified-file"] != null)
                        {
                            // modified-file is expected as "path#ID"; "../0001/index.xml#n12"
                            // gives file "../0001/index.xml" and id "n12", and a value without "#"
                            // is not followed.
                            int findPointer = node.Attributes["modified-file"].Value.IndexOf("#");
                            if (findPointer >= 0)
                            {
                                string m_file = node.Attributes["modified-file"].Value.Substring(0, findPointer);
                                string m_id = node.Attributes["modified-file"].Value.Substring(findPointer + 1);
                                // The referenced path is resolved against the directory of the
                                // file currently being read.
                                m_file = Extension.BuildFullPath(new FileInfo(xmlFileBuilder.ToString()).DirectoryName, m_file, true);
                                XmlDocument x_org = Extension.GetXmlDocument(m_file, parseDTD, rule);
                                XmlNamespaceManager nsmg_org = Extension.GetXmlNameSpaceManager(m_file, parseDTD);
                                // continue skips the rest of this node, so its leaf is never
                                // appended to the result.
                                if (nsmg_org == null) continue;
                                // find node(s)
                                XmlNode m_node = x_org.SelectSingleNode(xpath + "[@ID='" + m_id + "']", nsmg_org);
                                // The original node is found by appending an ID predicate to the
                                // same xpath, so the referenced node must be one that xpath can
                                // select; its checksum is stored as checksum_org.
                                if (m_node != null && m_node.Attributes["checksum"] != null)
                                    leafNode.Attributes.Append(XmlHelper.Attr(xResult, "checksum_org", m_node.Attributes["checksum"].Value));
                            }
                        }
                        // append path
                        leafNode.Attributes.Append(XmlHelper.Attr(xResult, "xpath", XmlHelper.GetAbsoluteNodePath(node, false)));

                        // The leaf is appended only here, after all of its attributes have been
                        // set.
                        sNode.AppendChild(leafNode);
                    }
                }
            }

            // save result
            if (!String.IsNullOrEmpty(saveResultToFile))
                xResult.Save(saveResultToFile);

            // The save above is not wrapped in a try, so a write failure throws before either
            // variable is set; otherwise the XML goes to name + "_" and the named variable holds
            // that holder's name.
            if (!String.IsNullOrEmpty(saveResultToVariable))
            {
                Extension.SetVariable(saveResultToVariable + "_", xResult.OuterXml);
                Extension.SetVariable(saveResultToVariable, saveResultToVariable + "_");
            }
        }

    }
}
