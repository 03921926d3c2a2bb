using Common.Logging;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Xml;

namespace ZALVAVIA.eValidator
{
    /// <summary>
    /// Custom workflow extension
    /// </summary>
    public class eVExtension_eCTD_CA
    {
        #region Properties and Variables
        /// <summary>
        /// Lazy creation defers resolving the logger until the first message is written.
        /// </summary>
        private static Lazy<ILog> LoggerLazy { get; } = new Lazy<ILog>(LogManager.GetLogger<eVExtension_eCTD_CA>);

        private static ILog Logger => LoggerLazy.Value;

        //External services that are available via Dependency Injection (MEF)
        /// <summary>
        /// The instance of CompositionContainer that is managing (instantiating) the objects available for DI
        /// </summary>
        [Import]
        private CompositionContainer _myCC;

        /// <summary>
        /// <see cref="IProfileData"/> instance expored by Validator Engine managed {MEF} and available for Dependency Injection
        /// </summary>
        [Import]
        private IProfileData _profileData;

        /// <summary>
        /// <see cref="IWorkflowRuntimeData"/> instance expored by Validator Engine managed {MEF} and available for Dependency Injection
        /// </summary>
        [Import]
        private IWorkflowRuntimeData _runtimeData;

        /// <summary>
        /// <see cref="ILicenseData"/> instance expored by Validator Engine managed {MEF} and available for Dependency Injection
        /// </summary>
        [Import]
        private ILicenseData _licenseData;

        private Extension Extension;

        //Variables local to the extension DLL
        const string CATEGORY = "eCTD";
        const string SUBJECT = "CA";
        const string P_XML_FILE = "xml_file";
        const string P_BACKBONE_KEY = "backbone_key";

        #endregion

        #region Export Methods (appear as extension methods in Workflow editor)
        /// <summary>
        /// This is a special method that should be implemented in every extension class
        /// Use initialize method to set up information that can be exported to Validator Engine that
        /// can be used later by other methods
        /// </summary>
        /// <param name="context">Context information that can be passed by Validator Engine</param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "", Category = CATEGORY, Subject = SUBJECT, Check = "", Parameters = "", LicKey = CATEGORY)]
        public void Initialize(string context = null)
        {
            // Every exported check uses this instance, so Initialize must run before them, after
            // the MEF imports above have been satisfied.
            Extension = new Extension(_profileData, _runtimeData);
        }

        /// <summary>
        /// Checks all sequences up to the current one for node extensions and STF files
        /// in the sections of modules 4 and 5.
        /// With the appropriate Attribute, this methods appears in Workflow editor
        /// </summary>
        /// <param name="rule"><see cref="IWorkflowActivity"/> instance that represents the extension in the Workflow</param>
        /// <param name="modParams">additional optional parameters</param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{A055E318-97CD-4218-B02D-A3CA08437CD1}",
            Category = CATEGORY,
            Subject = SUBJECT, 
            Check = "Check Node Extensions vs. STF",
            Parameters = "save_application_scope_to,save_result_to_file,parse_dtd",
            LicKey = CATEGORY
            )]
        public void CheckHistoryOfNodeExtensionAndSTF(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            //Find the active implementation
            var implIdx = Extension.GetActionParamsIndex(rule, modParams);
            //local cache variable to reference the current set of Action Parameters
            var pars = rule.Implementations[implIdx].ActionParameters;
            // An empty value disables storing the scope; the other two parameters are optional as
            // well.
            var saveApplicationScopeToStr = Extension.GetParamResolved("save_application_scope_to", pars, modParams, false, "");
            var saveResultToFileStr = Extension.GetParamResolved("save_result_to_file", pars, modParams, _required: false, "");
            // Controls whether the DTD named by each index.xml is parsed or ignored while it is
            // loaded.
            var parseDTD = Misc.BoolFromString(Extension.GetParamResolved("parse_dtd", pars, modParams, _required: false));
            // The result is discarded; the call only reads the variable with "0000" as a fallback.
            // The comparison below reads "r_app_sequence" again without that fallback.
            Extension.GetVariable("r_app_sequence", "0000");

            var resultDoc = new XmlDocument();
            resultDoc.AppendChild(XmlHelper.Child(resultDoc, "root"));
            // Matches any element on the leaf's ancestor path whose local name contains one of the
            // listed study section codes, so prefixes and version suffixes on element names still
            // match. Because contains() is used, 'm4-2-3-6' would also match a longer name such as
            // 'm4-2-3-6-1'.
            const string fullScopeFilter =
                "ancestor-or-self::*[" +
                "contains(local-name(),'m4-2-1-1') or contains(local-name(),'m4-2-1-2') or contains(local-name(),'m4-2-1-3') or contains(local-name(),'m4-2-1-4') or " +
                "contains(local-name(),'m4-2-2-1') or contains(local-name(),'m4-2-2-2') or contains(local-name(),'m4-2-2-3') or contains(local-name(),'m4-2-2-4') or " +
                "contains(local-name(),'m4-2-2-5') or contains(local-name(),'m4-2-2-6') or contains(local-name(),'m4-2-2-7') or contains(local-name(),'m4-2-2-8') or " +
                "contains(local-name(),'m4-2-3-1') or contains(local-name(),'m4-2-3-2') or contains(local-name(),'m4-2-3-3-1') or contains(local-name(),'m4-2-3-3-2') or " +
                "contains(local-name(),'m4-2-3-4-1') or contains(local-name(),'m4-2-3-4-2') or contains(local-name(),'m4-2-3-4-3') or " +
                "contains(local-name(),'m4-2-3-5-1') or contains(local-name(),'m4-2-3-5-2') or contains(local-name(),'m4-2-3-5-3') or contains(local-name(),'m4-2-3-5-4') or " +
                "contains(local-name(),'m4-2-3-6') or " +
                "contains(local-name(),'m4-2-3-7-1') or contains(local-name(),'m4-2-3-7-2') or contains(local-name(),'m4-2-3-7-3') or contains(local-name(),'m4-2-3-7-4') or " +
                "contains(local-name(),'m4-2-3-7-5') or contains(local-name(),'m4-2-3-7-6') or contains(local-name(),'m4-2-3-7-7') or " +
                "contains(local-name(),'m5-3-1-1') or contains(local-name(),'m5-3-1-2') or contains(local-name(),'m5-3-1-3') or contains(local-name(),'m5-3-1-4') or " +
                "contains(local-name(),'m5-3-2-1') or contains(local-name(),'m5-3-2-2') or contains(local-name(),'m5-3-2-3') or " +
                "contains(local-name(),'m5-3-3-1') or contains(local-name(),'m5-3-3-2') or contains(local-name(),'m5-3-3-3') or contains(local-name(),'m5-3-3-4') or contains(local-name(),'m5-3-3-5') or " +
                "contains(local-name(),'m5-3-4-1') or contains(local-name(),'m5-3-4-2') or " +
                "contains(local-name(),'m5-3-5-1') or contains(local-name(),'m5-3-5-2') or contains(local-name(),'m5-3-5-3') or contains(local-name(),'m5-3-5-4') or " +
                "contains(local-name(),'m5-3-6') or contains(local-name(),'m5-3-7')]";

            var dicSeqFolder = Extension.GetListOfAllSequenceFolders(Extension.GetVariable<string>("r_app_path"));
            // The variable is reset to "none" up front so it keeps that value when no sequence up
            // to the current one has either kind.
            if (!string.IsNullOrEmpty(saveApplicationScopeToStr))
                Extension.SetVariable(saveApplicationScopeToStr, "none");

            bool node_extensions_found;
            bool stf_found;

            var appSavedsScope = false;
            foreach (var seqFolder in dicSeqFolder)
            {
                // Sequence keys are compared as ordinal-style strings, so this relies on
                // four-digit zero-padded names ("0003" vs "0010") and on the folders arriving in
                // ascending order; the loop stops at the first folder past the current sequence.
                if (seqFolder.Key.CompareTo(Extension.GetVariable<string>("r_app_sequence")) > 0) { break; }
                stf_found = false;
                node_extensions_found = false;
                XmlDocument xDoc = new XmlDocument();
                XmlNamespaceManager ns = null;
                try
                {
                    //Open index.xml file 
                    xDoc = XmlHelper.LoadXmlFile(Path.Combine(seqFolder.Value, @"index.xml"),
                        parseDTD ? DtdProcessing.Parse : DtdProcessing.Ignore);
                    // The xlink prefix in the STF query resolves only if the document declares it
                    // and SetNamespaces registers it here.
                    ns = new XmlNamespaceManager(xDoc.NameTable);
                    //Get all namespaces from XML document and add them to XmlNamespaceManager
                    XmlHelper.SetNamespaces(ns, xDoc);
                }
                catch (Exception ex)
                {
                    // A sequence whose index.xml fails to load or parse is logged and skipped, so
                    // it gets no sequence element in the result file.
                    Logger.Error(ex.Message, ex);
                    continue;
                }

                //Search for Node Extension
                var searchEq = "//leaf[ancestor-or-self::node-extension][" + fullScopeFilter + "]";
                
                //Search for STF
                var searchStf = "//leaf[contains(@xlink:href,'/stf-') and contains(@xlink:href,'.xml')][" + fullScopeFilter + "]";
                
                // Only the presence of matches matters; the count itself is not stored.
                if (xDoc.SelectNodes(searchEq, ns).Count > 0)
                {
                    node_extensions_found = true;
                }
                if (xDoc.SelectNodes(searchStf, ns).Count > 0)
                {
                    stf_found = true;
                }
                // Only the first sequence that contains either kind writes the application element
                // and the scope variable; later sequences are still recorded below but never
                // change the scope.
                if (!appSavedsScope && (node_extensions_found || stf_found))
                {
                    XmlNode an = resultDoc.DocumentElement.AppendChild(XmlHelper.Child(resultDoc, "application"));
                    // This attribute keeps the default "True"/"False" casing, unlike the
                    // lower-cased values written next to it and in the sequence elements.
                    an.Attributes.Append(XmlHelper.Attr(resultDoc, "stf", stf_found.ToString()));
                    an.Attributes.Append(XmlHelper.Attr(resultDoc, "node-extensions", node_extensions_found.ToString().ToLower()));

                    if (!string.IsNullOrEmpty(saveApplicationScopeToStr))
                    {
                        if (node_extensions_found)
                        {
                            Extension.SetVariable(saveApplicationScopeToStr, "node-extensions");
                        }
                        // When both kinds appear in that same first sequence, this runs second and
                        // overwrites the value, so "stf" wins over "node-extensions".
                        if (stf_found)
                        {
                            Extension.SetVariable(saveApplicationScopeToStr, "stf");
                        }
                    }
                    appSavedsScope = true;
                }
                
                //Add the result to result doc
                XmlNode seq = resultDoc.DocumentElement.AppendChild(XmlHelper.Child(resultDoc, "sequence"));
                // Each processed sequence gets one element, including sequences with neither kind,
                // where both flags are "false".
                seq.Attributes.Append(XmlHelper.Attr(resultDoc, "seq", seqFolder.Key));
                seq.Attributes.Append(XmlHelper.Attr(resultDoc, "stf", stf_found.ToString().ToLower()));
                seq.Attributes.Append(XmlHelper.Attr(resultDoc, "node-extensions", node_extensions_found.ToString().ToLower()));
            }
            //Save the result doc
            try
            {
                // Without an explicit target the result goes to StudySections.xml in the report
                // folder. A save failure is logged and not rethrown, so the workflow step still
                // completes.
                if (!string.IsNullOrEmpty(saveResultToFileStr))
                {
                    resultDoc.Save(saveResultToFileStr);
                }
                else
                {
                    resultDoc.Save(Path.Combine(_runtimeData.Reporting.GetReportPath(), "StudySections.xml"));
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error saving file", ex);
            }
        }
        #endregion Export Methods (appear as extension methods in Workflow editor)

    }

}
