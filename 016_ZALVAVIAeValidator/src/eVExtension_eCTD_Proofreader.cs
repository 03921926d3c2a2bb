/*
 * Corrects checksums in an eCTD index XML file, using the findings of an earlier validation
 * report. FixMD5 resolves its parameters through the shared Extension object, finds the index file
 * and hands it to FixChecksums. FixChecksums loads the report and the index, and for each finding
 * of the named check writes the calculated checksum through FixChecksums_Standard or
 * FixChecksums_JP_Regional. It then blanks checksums on entries marked for delete, and for an
 * index.xml it also refreshes the m1 leaf checksum and index-md5.txt. Initialize must run first,
 * because every other method works through the Extension it creates.
 */
using System;
using System.Collections.Generic;
using ZALVAVIA.Automator.Globals;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using ZALVAVIA.Automator;
using System.IO;
using System.Xml;


namespace ZALVAVIA.eValidator
{
    /// <summary>
    /// The MEF container fills the [Import] fields; Initialize then builds Extension from the
    /// imported profile and runtime data, and the exported methods work through it.
    /// </summary>
    public class eVExtension_eCTD_Proofreader
    {

        #region application variables and imports
        //automator application variables

        // this will import the ZALVAVIA.eValidator execution engine
        [Import]
        CompositionContainer _myCC;

        // this will import BIND profile data which are required by IWorkflowActivity objects to determine the current application path
        [Import]
        IProfileData _profileData;

        // this will import BIND runtime data of the current run. It is required by IWorkflowActivity objects to record findings
        [Import]
        IWorkflowRuntimeData _runtimeData;

        // this will import the ZALVAVIA.eValidator license, detailing the modules for which this automator application is licensed
        [Import]
        ILicenseData _licenseData;

        /// <summary>
        /// Contains execution specific scripting variables and scripting functions that can be called from within the code of each WorkflowExtension
        /// </summary>
        Extension Extension;

        #endregion application variables and imports

        #region Constants
        /// <summary>
        /// WorkflowExtensionExport attribute Category for these implementations
        /// </summary>
        const string CATEGORY = "eCTD";

        /// <summary>
        /// WorkflowExtensionExport attribute Subject for these implementations
        /// </summary>
        const string SUBJECT = "General";

        const string P_XML_FILE = "xml_file";

        const string P_PARSE_DTD = "parse_dtd";
        #endregion Constants

        /// <summary>
        /// This method is called to initialize all variables which can then be referenced by other extension methods as well as by lors scripting
        /// </summary>
        /// <param name="context"></param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "", Category = CATEGORY, Subject = SUBJECT, Check = "", Parameters = "", LicKey = "eCTD")]
        public void Initialize(string context = null)
        {

            // Empties the combined sequence-folder collection reachable through Extension before
            // the field is replaced below.
            if (Extension.ApplicationSequenceFoldersCombined != null)
                Extension.ApplicationSequenceFoldersCombined.Clear();

            // Every other method here calls through this object, so Initialize has to run before
            // them.
            Extension = new Extension(_profileData, _runtimeData);
        }

        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{B84FEA4C-0A5E-4677-AE73-1A464BC00F24}", Category = CATEGORY, Subject = "Corrective Actions", Check = "MD5 Correction",
            Parameters = "backbone_id,report_snapshot,rule_with_findings,ignore_dtd", LicKey = "eCTD")]
        public void FixMD5(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // Finds which of the rule's implementations holds the action parameters; both that
            // dictionary and modParams are passed to each lookup below.
            int implementationIndex = Extension.GetActionParamsIndex(rule, modParams);

            Dictionary<string, ActionParam> parameters = rule.Implementations[implementationIndex].ActionParameters;

            string report_snapshot = Extension.GetParamResolved("report_snapshot", parameters, modParams, false, "");
            string backbone_id = Extension.GetParamResolved("backbone_id", parameters, modParams, false);
            string rule_with_findings = Extension.GetParamResolved("rule_with_findings", parameters, modParams, false);
            // The "false" default gives ignore_dtd false, so FixChecksums passes true as the
            // second argument of GetXmlDocument and GetXmlNameSpaceManager.
            bool ignore_dtd = Misc.BoolFromString(Extension.GetParamResolved("ignore_dtd", parameters, modParams, false, "false"));

            // An empty result ends the action with nothing changed and nothing reported here.
            string indexFile = Extension.GetIndexFileFromBackboneKeyOrFile(rule, implementationIndex, backbone_id, true);

            if (string.IsNullOrEmpty(indexFile))
                return;

            FixChecksums(rule, implementationIndex, indexFile, report_snapshot, rule_with_findings, ignore_dtd);
        }

        private void FixChecksums(IWorkflowActivity rule, int implementationIndex, string file, string report, string ruleWithFindings, bool ignoreDTD)
        {
            // The report is read only for the check whose id equals ruleWithFindings; the index is
            // the file that gets rewritten.
            XmlDocument r = new XmlDocument();
            r.Load(report);

            XmlDocument xDoc = Extension.GetXmlDocument(file, ignoreDTD == false, rule, null);
            XmlNamespaceManager nsmgr = Extension.GetXmlNameSpaceManager(file, ignoreDTD == false, null);

            // Only the namespace manager is tested; when it is missing, one cannot-load finding is
            // raised and nothing is changed.
            if (nsmgr == null)
            {
                Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, new string[] { file });
                return;
            }

            // The id sits inside single quotes in the XPath, so "E01" selects
            // //check[id='E01']/findings/subject/details.
            foreach (XmlNode finding_details in r.SelectNodes("//check[id='" + ruleWithFindings + "']/findings/subject/details"))
            {
                bool is_modified = false;

                // Details with neither marker are skipped. Text containing "ID=[" takes the
                // standard path even if it also has "Title="; text with only "Title=" takes the JP
                // regional path.
                if (finding_details.InnerText.IndexOf("ID=[") >= 0 || finding_details.InnerText.IndexOf("Title=") >= 0)
                {
                    if (finding_details.InnerText.IndexOf("ID=[") < 0)
                        is_modified = FixChecksums_JP_Regional(finding_details, xDoc, nsmgr, file);
                    else
                        is_modified = FixChecksums_Standard(finding_details, xDoc, nsmgr, file);

                    // The whole document is saved after each modified finding. A failed save is
                    // reported and the loop goes on with the next finding.
                    if (is_modified)
                    {
                        //save changes back to index file!
                        try
                        {
                            xDoc.Save(file);
                            Extension.Finding(rule, implementationIndex, "Fixed Checksums", false, new string[] { finding_details.InnerText });
                        }
                        catch (Exception ex)
                        {
                            Extension.Finding(rule, implementationIndex, "Error updating index file", false, new string[] { file.Replace(Extension.GetVariable<string>("r_app_path", "?"), "") + ": " + ex.Message });
                        }
                    }
                }
            }

            // Leaves marked for delete must carry no checksum; each non-empty one is blanked and
            // the file is saved at once, and the leaf's text goes into the finding.
            foreach (XmlNode checksumNode in xDoc.SelectNodes("//jw:leaf[@operation='delete']", nsmgr))
            {
                if (!string.IsNullOrEmpty(checksumNode.Attributes["checksum"].Value))
                {
                    checksumNode.Attributes["checksum"].Value = "";

                    try
                    {
                        xDoc.Save(file);
                        Extension.Finding(rule, implementationIndex, "Removed Checksums", false, new string[] { file.Replace(Extension.GetVariable<string>("r_app_path", "?"), "") + ": " + checksumNode.InnerText });
                    }
                    catch (Exception ex)
                    {
                        Extension.Finding(rule, implementationIndex, "Error updating index file", false, new string[] { file.Replace(Extension.GetVariable<string>("r_app_path", "?"), "") + ": " + ex.Message });
                    }
                }
            }

            // The same rule applies to the jp doc-content form, where the checksum is a property
            // element and a sibling property names the delete operation.
            foreach (XmlNode nddChecksumNode in xDoc.SelectNodes("//jp:doc-content[jp:property[@name='operation']='delete']/jp:property[@name='checksum']", nsmgr))
            {
                if (!string.IsNullOrEmpty(nddChecksumNode.InnerText))
                {
                    nddChecksumNode.InnerText = "";

                    try
                    {
                        xDoc.Save(file);
                        // The title is looked up only for the finding text; a missing title gives
                        // a placeholder instead.
                        XmlNode nodeTitle = nddChecksumNode.ParentNode.SelectSingleNode("jp:title", nsmgr);

                        Extension.Finding(rule, implementationIndex, "Removed Checksums", false, new string[] { file.Replace(Extension.GetVariable<string>("r_app_path", "?"), "") + " : " + (nodeTitle != null ? nodeTitle.InnerText : "Title is missing?") });
                    }
                    catch (Exception ex)
                    {
                        Extension.Finding(rule, implementationIndex, "Error updating index file", false, new string[] { file.Replace(Extension.GetVariable<string>("r_app_path", "?"), "") + ": " + ex.Message });
                    }
                }
            }

            // Only a path ending in a backslash and index.xml also gets the m1 leaf and
            // index-md5.txt updates.
            if (file.EndsWith("\\index.xml"))
            {
                //fix m1.xml checksum stored in index.xml
                XmlNode leafNode = xDoc.SelectSingleNode("//m1-administrative-information-and-prescribing-information/leaf", nsmgr);
                string lookFor = leafNode.Attributes["xlink:href"].Value;
                lookFor = lookFor.Replace("/", "\\");
                lookFor = Path.Combine(Path.GetDirectoryName(file), lookFor);

                string m1Md5 = Misc.GetHashFromFile(lookFor, new System.Security.Cryptography.MD5CryptoServiceProvider());
                string checksum = leafNode.Attributes["checksum"].Value;
                // The comparison is an exact, case-sensitive string Equals, so a stored hash that
                // differs only in letter case is also rewritten.
                if (!m1Md5.Equals(checksum))
                {
                    leafNode.Attributes["checksum"].Value = m1Md5;

                    // This finding is raised before the save, so it appears even if the save
                    // fails; a failed save adds its own error finding.
                    Extension.Finding(rule, implementationIndex, "Fixed Checksums", false, new string[] { file.Replace(Extension.GetVariable<string>("r_app_path", "?"), "") + ": " + Extension.GetLeafDescription(leafNode, nsmgr) });

                    try
                    {
                        xDoc.Save(file);
                    }
                    catch (Exception ex)
                    {
                        Extension.Finding(rule, implementationIndex, "Error updating index file", false, new string[] { file.Replace(Extension.GetVariable<string>("r_app_path", "?"), "") + ": " + ex.Message });
                    }
                }

                //fix index.xml checksum stored index-md5.txt
                string indexMd5 = Misc.GetHashFromFile(file, new System.Security.Cryptography.MD5CryptoServiceProvider());
                // indexMd5 is computed after every save above, so it covers the corrected
                // index.xml.
                string fIndexMd5 = Path.Combine(Path.GetDirectoryName(file), "index-md5.txt");
                StreamReader streamReader = new StreamReader(fIndexMd5);
                string txt = streamReader.ReadToEnd();
                streamReader.Close();
                streamReader.Dispose();
                // The whole file text is compared, so anything beyond the bare hash, such as a
                // trailing newline, counts as a mismatch and the file is overwritten with the hash
                // alone.
                if (!txt.Equals(indexMd5))
                {
                    try
                    {
                        File.WriteAllText(fIndexMd5, indexMd5);

                        Extension.Finding(rule, implementationIndex, "Fixed Checksums", false, new string[] { fIndexMd5.Replace(Extension.GetVariable<string>("r_app_path", "?"), "") });
                    }
                    catch (Exception ex)
                    {
                        Extension.Finding(rule, implementationIndex, "Error updating index-md5.txt", false, new string[] { ex.Message });
                    }
                }
            }
        }

        private bool FixChecksums_Standard(XmlNode finding, XmlDocument xDoc, XmlNamespaceManager nsmgr, string indexFileName)
        {
            // Cuts out the text between "ID=[" and "] xlink" and between "xlink:href=[" and "]
            // operation". For "ID=[a1] xlink:href=[m2/x.pdf] operation=[new]" this gives lmId "a1"
            // and lmRef "m2/x.pdf".
            string lmId = finding.InnerText.Substring(finding.InnerText.IndexOf("ID=[") + 4, finding.InnerText.IndexOf("] xlink") - finding.InnerText.IndexOf("ID=[") - 4);
            string lmRef = finding.InnerText.Substring(finding.InnerText.IndexOf("xlink:href=[") + 12, finding.InnerText.IndexOf("] operation") - finding.InnerText.IndexOf("xlink:href=[") - 12);

            // A finding that names a different file from the one being fixed returns false, so the
            // caller saves nothing for it.
            if (finding.InnerText.Contains("-regional.xml:") && indexFileName.Contains("-regional.xml") == false)
                return false;
            if (finding.InnerText.Contains("\\index.xml:") && indexFileName.Contains("\\index.xml") == false)
                return false;

            // The sibling finding node holds "Correct (calculated) checksum: " followed by the
            // hash. After the prefix is removed, the first 32 characters are kept, which is the
            // length of a hex MD5.
            string newChecksum = finding.SelectSingleNode("../finding").InnerText.Replace("Correct (calculated) checksum: ", "").Substring(0, 32);

            XmlNode child = xDoc.SelectSingleNode("//jw:leaf[@ID='" + lmId + "'][@xlink:href='" + lmRef + "']", nsmgr);
            // The method returns true even when no leaf matched both ID and href, so the caller
            // still saves and reports the finding.
            if (child != null)
                child.Attributes["checksum"].Value = newChecksum;

            return true;
        }

        private bool FixChecksums_JP_Regional(XmlNode finding, XmlDocument xDoc, XmlNamespaceManager nsmgr, string indexFileName)
        {
            // Same file-match test as the standard path, with "-regional-" as the marker for
            // regional files.
            if (finding.InnerText.Contains("-regional-") && indexFileName.Contains("-regional-") == false)
                return false;
            if (finding.InnerText.Contains("\\index.xml:") && indexFileName.Contains("\\index.xml") == false)
                return false;

            // The title runs from after "Title=[" to the end of the text, minus its last
            // character, so the details must end with the closing bracket. For "xlink:href=[a.pdf]
            // Title=[Label]" this gives title "Label" and href "a.pdf".
            string title = finding.InnerText.Substring(finding.InnerText.IndexOf("Title=[") + 7);
            title = title.Substring(0, title.Length - 1);

            string href = finding.InnerText.Substring(finding.InnerText.IndexOf("xlink:href=[") + 12, finding.InnerText.IndexOf("] Title") - finding.InnerText.IndexOf("xlink:href=[") - 12);

            string newChecksum = finding.SelectSingleNode("../finding").InnerText.Replace("Correct (calculated) checksum: ", "").Substring(0, 32);

            // Only content blocks whose param starts with "m" are searched. If no property
            // matches, nothing is changed.
            XmlNode child = xDoc.SelectSingleNode("//jp:content-block[substring(@param,1,1)='m']/jp:doc-content[@xlink:href='" + href + "'][jp:title='" + title + "']/jp:property[@name='checksum']", nsmgr);
            if (child == null)
                return false;
            child.InnerText = newChecksum;

            return true;
        }
    }
}
