/*
 * Builds XML reports in memory from a series of workflow actions and turns them into HTML with an
 * XSLT stylesheet. Each public action resolves its parameters through Extension, returns early for
 * test activities, and sets its success variable. It then passes the values to an internal method
 * that edits the XmlDocument stored in CustomReports under the report id. CreateCustomReport opens
 * a report with a root, a stylesheet instruction and a context element; context items, panels,
 * sections and rows are added next, and CloseCustomReport saves the XML, writes the HTML beside it
 * and forgets the id. When p_max_panels_per_page is positive, adding a panel past that count
 * flushes the current page to disk and starts a new one, counted in _splitCount.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using Common.Logging;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Keeps per-report state in two dictionaries keyed by report id. The [Import] fields are set
    /// only when an instance is composed by a MEF container.
    /// </summary>
    public class WorkflowExtension_CustomReports
    {
        [Import]
        private CompositionContainer _myCC;
        /// <summary>
        /// _profileData and _runtimeData are filled by composition and handed to Extension in
        /// Initialize.
        /// </summary>
        [Import]
        private IProfileData _profileData;
        [Import]
        private IWorkflowRuntimeData _runtimeData;
        [Import]
        private ILicenseData _licenseData;

        /// <summary>
        /// Null until Initialize runs. Every action method uses it on its first line, so Initialize
        /// has to be called before any action.
        /// </summary>
        private Extension Extension;
        /// <summary>
        /// Resolves the shared logger from LoggerLazy on first use.
        /// </summary>
        private static ILog Logger { get { return LoggerLazy.Value; } }

        private const String P_PATH = "path";
        private const String P_FILE = "file";
        private const String P_SAVE_RESULT_TO = "save_result_to";
        private const String CATEGORY = "Internal";
        private const String CUSTOM_REPORTING = "Custom Reports";

        /// <summary>
        /// Counts the pages already flushed to disk for each report id. CreateCustomReport starts
        /// it at 0, CreateNewPanelsReport increments it, and CloseCustomReport removes it together
        /// with the report.
        /// </summary>
        private Dictionary<string, int> _splitCount = new Dictionary<string, int>();

        /// <summary>
        /// Open reports by id: Item1 is the XML file path, Item2 the XSLT stylesheet path and Item3
        /// the in-memory document. It stays null until the first CreateCustomReport call, so the
        /// other internal methods need that call first.
        /// </summary>
        internal Dictionary<string, Tuple<string, string, XmlDocument>> CustomReports { get; set; }

        // Initialization
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "", Category = CATEGORY, Subject = "", Check = "", Parameters = "", LicKey = "General")]
        public void Initialize(string context = null)
        {
            // Builds the helper every action uses to resolve parameters, set variables and handle
            // errors. It depends on the profile and runtime data having already been composed.
            Extension = new Extension(this._profileData, this._runtimeData);
        }

        // Workflow action
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{D98DFEB4-AE47-4394-9132-7268C8437861}", Category = CATEGORY, Subject = CUSTOM_REPORTING,
            Check = "Add custom Report Context", Parameters = "report_id,i18n,name,value,save_errors_to,report_errors,save_success_to", LicKey = "General")]
        public void AddCustomReportContext(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Picks the implementation of the activity that supplies the parameters; the same
            // index is later passed to HandleError.
            var implIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[implIndex].ActionParameters;

            // Every parameter resolves to an empty string when absent, so an empty report_id
            // targets whatever report is registered under the empty key.
            string reportId = Extension.GetParamResolved(WEParam.REPORT_ID, actionParams, modParams, false, "");
            string elementNameI18N = Extension.GetParamResolved(WEParam.I18N, actionParams, modParams, false, "");
            string name = Extension.GetParamResolved(WEParam.NAME, actionParams, modParams, false, "");
            string value = Extension.GetParamResolved(WEParam.VALUE, actionParams, modParams, false, "");
            string errorKey = Extension.GetParamResolved(WEParam.SAVE_ERRORS_TO, actionParams, modParams, false, "");
            string successKey = Extension.GetParamResolved(WEParam.SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved(WEParam.REPORT_ERRORS, actionParams, modParams, false, "false"));
			// Test activities stop here, after parameter resolution but before any variable is set
			// or any report is changed.
			if (activity.IsTest) { return; }

            // The success variable is set to "true" before the work runs; on an exception, the
            // same key is passed to HandleError along with errorKey.
            if (!string.IsNullOrEmpty(successKey))
                Extension.SetVariable<string>(successKey, "true");

            try
            {
				// Always replaces an existing context value, because the replace argument keeps
				// its default of true.
				AddCustomContext(elementNameI18N, name, value, reportId);
            }
            catch (Exception ex)
            {
                // Failures such as an unknown report id are routed here instead of propagating to
                // the workflow.
                Extension.HandleError(activity, implIndex, successKey, errorKey, reportErrors, "Error adding context item " + elementNameI18N, ex);
            }
		}


        // Workflow action
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{6CB28F76-8826-45BC-BCC5-40C1D7267372}", Category = CATEGORY, Subject = CUSTOM_REPORTING,
            Check = "Create custom Report", Parameters = "file_path,file_path_stylesheet,report_id,save_success_to,save_errors_to,report_errors", LicKey = "General")]
        public void CreateCustomReport(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            var implIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[implIndex].ActionParameters;

            string reportFilePath = Extension.GetParamResolved(WEParam.FILE_PATH, actionParams, modParams, false, "");
            string reportFilePathTemplate = Extension.GetParamResolved(WEParam.FILE_PATH_STYLESHEET, actionParams, modParams, false, "");
            string reportId = Extension.GetParamResolved(WEParam.REPORT_ID, actionParams, modParams, false, "");
            string errorKey = Extension.GetParamResolved(WEParam.SAVE_ERRORS_TO, actionParams, modParams, false, "");
            string successKey = Extension.GetParamResolved(WEParam.SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved(WEParam.REPORT_ERRORS, actionParams, modParams, false, "false"));
            if (activity.IsTest) { return; }

            if (!string.IsNullOrEmpty(successKey))
                Extension.SetVariable<string>(successKey, "true");

            try
            {
                // An empty id is rejected before registration; the exception is routed to
                // HandleError like any other failure.
                if (string.IsNullOrEmpty(reportId))
                {
                    throw new Exception("Report Id must not be empty");
                }
                // Only registers the report and builds its skeleton in memory. Nothing is written
                // to reportFilePath until a page split or CloseCustomReport.
                CreateCustomReport(reportFilePath, reportId, reportFilePathTemplate);
            }
            catch (Exception ex)
            {
                Extension.HandleError(activity, implIndex, successKey, errorKey, reportErrors, "Error creating custom report " + reportId, ex);
            }
        }


        // Workflow action
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{5DEE0C94-7BC1-4842-89E5-046D43EFF2A4}", Category = CATEGORY, Subject = CUSTOM_REPORTING,
            Check = "Close custom Report", Parameters = "report_id,save_success_to,save_errors_to,report_errors", LicKey = "General")]
        public void CloseCustomReport(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            var implIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[implIndex].ActionParameters;

            string reportId = Extension.GetParamResolved(WEParam.REPORT_ID, actionParams, modParams, false, "");
            string errorKey = Extension.GetParamResolved(WEParam.SAVE_ERRORS_TO, actionParams, modParams, false, "");
            string successKey = Extension.GetParamResolved(WEParam.SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved(WEParam.REPORT_ERRORS, actionParams, modParams, false, "false"));
			if (activity.IsTest) { return; }

            if (!string.IsNullOrEmpty(successKey))
                Extension.SetVariable<string>(successKey, "true");

            try
            {
                if (string.IsNullOrEmpty(reportId))
                {
                    throw new Exception("Report Id must not be empty");
                }
                // Saves, transforms and unregisters the report, after which the same id can be
                // opened again.
                CloseCustomReport(reportId);
            }
            catch (Exception ex)
            {
                Extension.HandleError(activity, implIndex, successKey, errorKey, reportErrors, "Error saving custom report " + reportId, ex);
            }
        }


        // Workflow action
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{9C71CFA6-6188-4206-B448-060219A257B5}", Category = CATEGORY, Subject = CUSTOM_REPORTING,
            Check = "Add custom Report Panel", Parameters = "report_id,panel_id,title,save_errors_to,report_errors,save_success_to,parent_panel_id,is_expanded,from_xml", LicKey = "General")]
        public void AddCustomReportPanel(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            var implIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[implIndex].ActionParameters;

            string reportId = Extension.GetParamResolved(WEParam.REPORT_ID, actionParams, modParams, false, "");
            string panelId = Extension.GetParamResolved(WEParam.PANEL_ID, actionParams, modParams, false, "");
            string parentPanelId = Extension.GetParamResolved(WEParam.PARENT_PANEL_ID, actionParams, modParams, false, "");
            string title = Extension.GetParamResolved(WEParam.TITLE, actionParams, modParams, false, "");
            bool isExpanded = Misc.BoolFromString(Extension.GetParamResolved(WEParam.IS_EXPANDED, actionParams, modParams, false, "false"));
            // from_xml is trimmed. A non-empty value is parsed as an XML fragment whose root
            // element becomes the panel.
            string fromXml = Extension.GetParamResolved(WEParam.FROM_XML, actionParams, modParams, false, "").Trim();
            string errorKey = Extension.GetParamResolved(WEParam.SAVE_ERRORS_TO, actionParams, modParams, false, "");
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved(WEParam.REPORT_ERRORS, actionParams, modParams, false, "false"));
            string successKey = Extension.GetParamResolved(WEParam.SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();
            if (activity.IsTest) { return; }

            if (!string.IsNullOrEmpty(successKey))
                Extension.SetVariable<string>(successKey, "true");

            // are there more than the given params? then assume these are some values
            List<String> values = new List<String>();
            foreach (KeyValuePair<string, ActionParam> kvp in actionParams)
            {
                if (!kvp.Key.Equals(WEParam.REPORT_ID)
                            && !kvp.Key.Equals(WEParam.PANEL_ID)
                            && !kvp.Key.Equals(WEParam.SAVE_SUCCESS_TO)
                            && !kvp.Key.Equals(WEParam.TITLE)
                            && !kvp.Key.Equals(WEParam.FROM_XML))
                {
                    String v = Extension.GetParamResolved(kvp.Key, actionParams, modParams, false, "");
                    values.Add(v);
                }
            }
            try
            {
				// Parent panel, expansion state and from_xml decide where and how the panel is
				// placed, as worked out in AddPanel.
				AddPanel(reportId, panelId, parentPanelId, title, isExpanded, fromXml);
            }
            catch (Exception ex)
            {
				Extension.HandleError(activity, implIndex, successKey, errorKey, reportErrors,
					"Error adding report panel " + panelId + " to report " + reportId, ex);
			}
        }


        // Workflow action
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{834D6AF3-D988-4BEC-8C41-043A94EC1AE6}", Category = CATEGORY, Subject = CUSTOM_REPORTING,
            Check = "Add custom Report Section", Parameters = "report_id,panel_id,section_id,title,header,save_errors_to,report_errors,save_success_to,from_xml", LicKey = "General")]
        public void AddCustomReportSection(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            var implIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[implIndex].ActionParameters;

            string reportId = Extension.GetParamResolved(WEParam.REPORT_ID, actionParams, modParams, false, "");
            string panelId = Extension.GetParamResolved(WEParam.PANEL_ID, actionParams, modParams, false, "");
            string sectionId = Extension.GetParamResolved(WEParam.SECTION_ID, actionParams, modParams, false, "");
            string title = Extension.GetParamResolved(WEParam.TITLE, actionParams, modParams, false, "");
            // A non-empty from_xml replaces the generated section markup with the parsed
            // fragment's root element.
            string fromXml = Extension.GetParamResolved(WEParam.FROM_XML, actionParams, modParams, false, "").Trim();
            string errorKey = Extension.GetParamResolved(WEParam.SAVE_ERRORS_TO, actionParams, modParams, false, "");
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved(WEParam.REPORT_ERRORS, actionParams, modParams, false, "false"));
            string successKey = Extension.GetParamResolved(WEParam.SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();
            if (activity.IsTest) { return; }

            if (!string.IsNullOrEmpty(successKey))
                Extension.SetVariable<string>(successKey, "true");

            //a bit of double hacking, convert string to string array
            List<String> values = new List<String>();
            // Each parameter outside the excluded keys becomes one column header, in the order the
            // parameter dictionary enumerates them. A header may start with a [style=...] prefix.
            foreach (KeyValuePair<string, ActionParam> kvp in actionParams)
            {
                if (!kvp.Key.Equals(WEParam.REPORT_ID)
                            && !kvp.Key.Equals(WEParam.PANEL_ID)
                            && !kvp.Key.Equals(WEParam.REPORT_ERRORS)
                            && !kvp.Key.Equals(WEParam.SAVE_ERRORS_TO)
                            && !kvp.Key.Equals(WEParam.SECTION_ID)
                            && !kvp.Key.Equals(WEParam.SAVE_SUCCESS_TO)
                            && !kvp.Key.Equals(WEParam.TITLE)
                            && !kvp.Key.Equals(WEParam.FROM_XML))
                {
                    String v = Extension.GetParamResolved(kvp.Key, actionParams, modParams, false, "");
                    values.Add(v);
                }
            }
            try
            {
                // Headers are used only when from_xml is empty; an imported section keeps whatever
                // table it brings.
                AddSection(reportId, panelId, sectionId, title, fromXml, values.ToArray());
            }
            catch (Exception ex)
            {
                Extension.HandleError(activity, implIndex, successKey, errorKey, reportErrors,
                    "Error adding report section " + sectionId + " to report " + reportId, ex);
            }
        }


        // Workflow action
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{77A04C71-D685-43DE-BE0A-20E35F93D4A7}", Category = CATEGORY, Subject = CUSTOM_REPORTING,
            Check = "Add custom Report Section Items", Parameters = "report_id,section_id,save_success_to,save_errors_to,report_errors,item,border_top", LicKey = "General")]
        public void AddCustomReportSectionItems(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            var implIndex = Extension.GetActionParamsIndex(activity, modParams);
            var actionParams = activity.Implementations[implIndex].ActionParameters;

            string reportId = Extension.GetParamResolved(WEParam.REPORT_ID, actionParams, modParams, false, "");
            string sectionId = Extension.GetParamResolved(WEParam.SECTION_ID, actionParams, modParams, false, "");
            // When true, the new row gets a border_top="true" attribute.
            bool borderTop = Misc.BoolFromString(Extension.GetParamResolved(WEParam.BORDER_TOP, actionParams, modParams, false, "false"));
            string errorKey = Extension.GetParamResolved(WEParam.SAVE_ERRORS_TO, actionParams, modParams, false, "");
            bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved(WEParam.REPORT_ERRORS, actionParams, modParams, false, "false"));
            string successKey = Extension.GetParamResolved(WEParam.SAVE_SUCCESS_TO, actionParams, modParams, false, "").Trim();
            if (activity.IsTest) { return; }

            if (!string.IsNullOrEmpty(successKey))
                Extension.SetVariable<string>(successKey, "true");

            List<String> items = new List<String>();
            // Ends up in the success variable. It turns false as soon as one [file] reference
            // cannot be resolved to a file name.
            bool bXPATH = true;
           // Every parameter other than the six control keys becomes one cell of the new row, in
           // enumeration order, whatever its name.
           foreach (KeyValuePair<string, ActionParam> kvp in actionParams)
            {
                string result = "";
                try
                {
                    // These checks sit inside the try, so continue skips the parameter without
                    // reaching items.Add.
                    if (kvp.Key.Equals(WEParam.REPORT_ID)) continue;
                    if (kvp.Key.Equals(WEParam.REPORT_ERRORS)) continue;
                    if (kvp.Key.Equals(WEParam.SAVE_ERRORS_TO)) continue;
                    if (kvp.Key.Equals(WEParam.SECTION_ID)) continue;
                    if (kvp.Key.Equals(WEParam.SAVE_SUCCESS_TO)) continue;
                    if (kvp.Key.Equals(WEParam.BORDER_TOP)) continue;

                    result = Extension.GetParamResolved(kvp.Key, actionParams, modParams, false, "");
                    // A value counts as an XML lookup only when it contains both [xpath] and
                    // [file]; anything else is added as it stands. Example: "[text]Total:
                    // [xpath]//sum[file]resp1[text] EUR" gives preText "Total: ", postText " EUR",
                    // XPath "//sum" and file key "resp1". The cell then becomes "Total: " plus the
                    // node text plus " EUR".
                    if (result.Contains("[xpath]") && result.Contains("[file]"))
                    {
                        String preText = "";
                        String postText = "";
                        // Leading text is recognised only when the value starts with [text]. That
                        // marker is cut off and the part before [xpath] is kept as preText.
                        if (result.StartsWith("[text]"))
                        {
                            result = result.Substring(result.IndexOf("[text]") + 6);
                            preText = result.Substring(0, result.IndexOf("[xpath]"));
                        }
                        // Any [text] still present marks trailing text, which is kept as postText
                        // and removed so it does not end up in the file name.
                        if (result.Contains("[text]"))
                        {
                            postText = result.Substring(result.IndexOf("[text]") + 6);
                            result = result.Replace("[text]" + postText, "");
                        } 
                        // The XPath runs from just after [xpath] to the last [file], so the split
                        // is taken at the final [file] marker.
                        String strXPATH = result.Substring(result.IndexOf("[xpath]") + "[xpath]".Length);
                        strXPATH = strXPATH.Substring(0, strXPATH.LastIndexOf("[file]"));
                        // The remainder after the last [file] is either a file path or, when
                        // shorter than 10 characters, a key.
                        string strXMLFile = result.Substring(result.LastIndexOf("[file]") + "[file]".Length);
                        if (strXMLFile.Length < 10)  // means key --> get name of XML file with latest respData or postIndex
                        {
                            strXMLFile = Extension.GetIndexFileFromBackboneKeyOrFile(activity, implIndex, strXMLFile, false);
                        }
                        // An unresolvable reference drops this cell entirely and later makes the
                        // success variable false.
                        if (string.IsNullOrEmpty(strXMLFile))
                        {
                            // reset key to false, because something went wrong
                            bXPATH = false;
                            continue;
                        }
                        else
                        {
                            try
                            {
                                XmlDocument oXmlDoc = new XmlDocument();
                                oXmlDoc = Extension.GetXmlDocument(strXMLFile);
                                // The namespace manager is built from the same file, so prefixed
                                // XPath expressions can be evaluated against this document.
                                XmlNamespaceManager oNameSpaceManager = Extension.GetXmlNameSpaceManager(strXMLFile);
                                try
                                {
                                    // A missing node makes SelectSingleNode return null and
                                    // InnerText throw. That case, like an invalid expression, is
                                    // logged and leaves the lookup empty.
                                    result = oXmlDoc.SelectSingleNode(strXPATH, oNameSpaceManager).InnerText;
                                }
                                catch (Exception ex) {
                                    result = "";
                                    Logger.Error(strXPATH, ex);
                                }
                            }
                            catch
                            {
                                // A file that cannot be loaded also yields an empty lookup,
                                // without logging, but preText and postText are still kept.
                                result = "";
                            }
                            result = preText + result + postText;
                        }
                    }
                    items.Add(result);
                }
                catch (Exception ex)
				{
					// A failing parameter is reported and skipped, and the loop continues with the
					// rest.
					Extension.HandleError(activity, implIndex, successKey, errorKey, reportErrors,
                        "Error (A) adding report item + " + result + 
                        " to section " + sectionId + " in report " + reportId, ex);
				}
			}
            try
            {
                // All collected cells go into one new table row. A missing report or section
                // throws and is handled below.
                AddSectionItems(reportId, sectionId, borderTop, items.ToArray());
                if (!string.IsNullOrEmpty(successKey)) { 
                    // Overwrites the earlier "true" with bXPATH as bool.ToString() renders it,
                    // "True" or "False".
                    Extension.SetVariable<string>(successKey, bXPATH.ToString()); 
                }
            }
            catch (Exception ex)
            {
                Extension.HandleError(activity, implIndex, successKey, errorKey, reportErrors,
                             "Error (B) adding report items to section " + sectionId + " in report " + reportId, ex);
            }
        }

        /* Following function calls the XSLT during reporting */
        internal static void CreateHtmlReport(string xmlFile, string stylesheet)
        {
            // The XML is loaded outside the try, so a missing or malformed file throws to the
            // caller. Only stylesheet and output failures are logged here.
            XPathDocument xPathDocument = new XPathDocument(xmlFile);
            XmlUrlResolver urlResolver = new XmlUrlResolver();
            // The resolver is used to fetch the stylesheet and any files it imports or includes,
            // sending the current user's default credentials.
            urlResolver.Credentials = CredentialCache.DefaultCredentials;
            XslCompiledTransform xsltTransformer = new XslCompiledTransform();
            try
            {
                xsltTransformer.Load(stylesheet, null, urlResolver);
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                // The HTML path is the XML path up to its last ".xml" plus ".html", so
                // reports\run.xml becomes reports\run.html. A path without ".xml" makes Substring
                // throw, and that error is logged below.
                int nLenName = xmlFile.LastIndexOf(".xml");
                string strReportFile = xmlFile.Substring(0, nLenName) + ".html";
                XmlWriter writer = XmlWriter.Create(strReportFile, settings);
                xsltTransformer.Transform(xPathDocument, null, writer);
                writer.Close();
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, so callers such as CloseCustomReport continue
                // even when no HTML is written.
                Logger.Error(I18N.L10N("__I18N_REPORT_EXCEPTION"));
                Logger.Error(l => l("CreateHtmlReport for {0}:{1}", xmlFile, ex.Message ));
            }
        }


        /// <summary>
        /// Sets the context item whose i18n attribute equals strElementNameI18N, creating it under
        /// &lt;context&gt; when none matches. Requires a registered report id; a null value is
        /// stored as empty.
        /// </summary>
        internal void AddCustomContext(string strElementNameI18N, string name, string  strValue, string reportId = "", bool replace = true)
        {
    		if (!CustomReports.ContainsKey(reportId)) { throw new Exception("Report not found"); }
           
            if (strValue == null) { strValue = ""; }

            // allow additional profile specific texts to be added by profile (must be ended with "_profile_specific")
            string returntextI18N = I18N.L10NEx(strElementNameI18N, "");
            // The profile-specific key is looked up with the plain translation as its fallback
            // argument, and a non-empty name overrides both. The result is used only as the name
            // attribute of a newly created item.
            returntextI18N = I18N.L10NEx(strElementNameI18N + "_profile_specific", returntextI18N);
            if (!string.IsNullOrEmpty(name))
            {
                returntextI18N = name;
            }

            XmlDocument oXMLDoc = CustomReports[reportId].Item3;
            // Only direct context/item children of the root are searched.
            XmlNode contextRow = oXMLDoc.DocumentElement.SelectSingleNode(string.Format("context/item[@i18n='{0}']", strElementNameI18N));
            // An item with non-empty text is kept when replace is false. With replace true, or
            // when the existing text is empty, it is overwritten.
            if ((contextRow != null) && (!string.IsNullOrEmpty(contextRow.InnerText) && !replace))
            {
                return;     // if a context row already exists do not add another one
            }
            else if (contextRow != null)
            {
                contextRow.InnerText = strValue;
                // A value starting with "<" after trimming is parsed as markup and replaces the
                // plain text just set; malformed markup throws.
                if (strValue.Trim().StartsWith("<")) contextRow.InnerXml = strValue;
            }
            else
            {
                // The new item goes under the root's <context> element, which CreateCustomReport
                // always creates, and gets the i18n key and display name as attributes.
                XmlNode node = XmlHelper.Append(oXMLDoc, oXMLDoc.DocumentElement.SelectSingleNode("context"), "item", strValue);
                node.Attributes.Append(XmlHelper.Attr(oXMLDoc, "i18n", strElementNameI18N));
                node.Attributes.Append(XmlHelper.Attr(oXMLDoc, "name", returntextI18N));
                if (strValue.Trim().StartsWith("<")) node.InnerXml = strValue;
            }
        }

        /// <summary>
        /// Creates or updates the panel with the given id anywhere in the report, keeping sibling
        /// panels sorted by id. An existing panel only gets its title and is_expanded updated,
        /// whatever the parent or from_xml arguments are.
        /// </summary>
        internal void AddPanel(string reportId, string panelId, string parentPanelId, string title, bool isExpanded, string fromXml = null)
        {
            if (!CustomReports.ContainsKey(reportId)) { throw new Exception("Report not found"); }

            XmlDocument oXMLDoc = CustomReports[reportId].Item3;
            // Panel ids are looked up across the whole document, so one id names one panel
            // regardless of nesting.
            XmlNode panel = oXMLDoc.DocumentElement.SelectSingleNode("//panel[@id='" + panelId + "']");
            if (panel == null)
            {
                XmlNodeList panelList = null;
                XmlNode parentNode = oXMLDoc.DocumentElement;
                // Without a parent id the panel goes directly under the root; an unknown parent id
                // also falls back to the root further down.
                if (!string.IsNullOrEmpty(parentPanelId))
                {
                    parentNode = oXMLDoc.SelectSingleNode("//panel[@id='" + parentPanelId + "']");
                }

                // count panels, per page
                int nPerPage = Extension.GetVariable<int>("p_max_panels_per_page", 0);
                if (nPerPage > 0)
                {
                    int nPanels = oXMLDoc.DocumentElement.SelectNodes("//panel").Count;
                    if (nPanels >= nPerPage)
                    {
                        // The split removes all panels and recreates the parent chain, so the
                        // parent must be looked up again by id; the old node is no longer in the
                        // document.
                        CreateNewPanelsReport(parentNode, reportId);
                        parentNode = oXMLDoc.SelectSingleNode("//panel[@id='" + parentPanelId + "']");
                        
                    }
                }
                // What do we do, if parentnode not found
                if (parentNode == null)
                {
                    parentNode = oXMLDoc.DocumentElement;
                }

                // Only direct panel children of the parent take part in the ordering.
                panelList = parentNode.SelectNodes("panel");
                if (panelList == null || panelList.Count == 0)
                {
                    if (string.IsNullOrEmpty(fromXml))
                    {
                        // The first panel under a parent goes after that parent's first child,
                        // such as the root's <context> or <pages> element or a panel's <title>.
                        // XmlNode.InsertAfter with a null reference puts it at the start.
                        panel = parentNode.InsertAfter(oXMLDoc.CreateElement("panel"), parentNode.FirstChild);
                    }
                    else
                    {
                        XmlDocument xmlFromString = new XmlDocument();
                        xmlFromString.LoadXml(fromXml);
                        panel = parentNode.InsertAfter(oXMLDoc.ImportNode(xmlFromString.DocumentElement, true), parentNode.FirstChild);
                    }
                }
                else
                {
                    XmlNode lastNode = null;
                    XmlNode tempNode = null;
                    // The new panel goes before the first sibling whose id compares greater,
                    // otherwise after the last sibling. string.CompareTo is culture-sensitive.
                    // Example: new id "b" among siblings "a" and "c" lands between them. Every
                    // sibling needs an id attribute.
                    foreach (XmlNode node in panelList)
                    {
                        if (panelId.CompareTo(node.Attributes["id"].Value) < 0)
                        {
                            tempNode = node;
                            break;
                        }
                        else if (panelId.CompareTo(node.Attributes["id"].Value) >= 0)
                        {
                            lastNode = node;
                        }
                    }
                    if (tempNode != null)
                    {
                        if (string.IsNullOrEmpty(fromXml))
                        {
                            panel = parentNode.InsertBefore(oXMLDoc.CreateElement("panel"), tempNode);
                        }
                        else
                        {
                            XmlDocument xmlFromString = new XmlDocument();
                            xmlFromString.LoadXml(fromXml);
                            panel = parentNode.InsertBefore(oXMLDoc.ImportNode(xmlFromString.DocumentElement, true), tempNode);
                        }
                    }
                    else if (lastNode != null)
                    {
                        if (string.IsNullOrEmpty(fromXml))
                        {
                            panel = parentNode.InsertAfter(oXMLDoc.CreateElement("panel"), lastNode);
                        }
                        else
                        {
                            XmlDocument xmlFromString = new XmlDocument();
                            xmlFromString.LoadXml(fromXml);
                            panel = parentNode.InsertAfter(oXMLDoc.ImportNode(xmlFromString.DocumentElement, true), lastNode);
                        }
                    }
                }
                // A generated panel gets an id, a title child (parsed as markup when it starts
                // with "<") and is_expanded as lower-case "true" or "false".
                if (string.IsNullOrEmpty(fromXml))
                {
                    panel.Attributes.Append(XmlHelper.Attr(oXMLDoc, "id", panelId));
                    XmlNode tempNode = panel.AppendChild(XmlHelper.Child(oXMLDoc, "title", title));
                    if (title.Trim().StartsWith("<")) tempNode.InnerXml = title;
                    panel.Attributes.Append(XmlHelper.Attr(oXMLDoc, "is_expanded", isExpanded.ToString().ToLower()));
                }
                else
                {
                    // For an imported panel, a non-empty id and title override the fragment's own.
                    // The fragment must already contain an id attribute, a title child and an
                    // is_expanded attribute for these assignments.
                    if (!string.IsNullOrEmpty(panelId))
                    {
                        panel.Attributes["id"].Value = panelId;
                    }
                    if (!string.IsNullOrEmpty(title))
                    {
                        XmlNode tempNode = panel.SelectSingleNode("title");
                        if (title.Trim().StartsWith("<")) tempNode.InnerXml = title;
                        else tempNode.InnerText = title;
                    }
                    panel.Attributes["is_expanded"].Value = isExpanded.ToString().ToLower();
                }
            }
            else
            {
                // Updating an existing panel always overwrites its title, even with an empty
                // string, and requires that panel to have a title child.
                XmlNode tempNode = panel.SelectSingleNode("title");
                if (title.Trim().StartsWith("<")) tempNode.InnerXml = title;
                else tempNode.InnerText = title;
                panel.Attributes["is_expanded"].Value = isExpanded.ToString().ToLower();
            }
        }


        /// <summary>
        /// Adds a section with a header row to the panel with the given id, creating that panel at
        /// top level when it is missing.
        /// </summary>
        internal void AddSection(string reportId, string panelId, string sectionId, string title, string fromXml, string[] headers)
        {
            if (!CustomReports.ContainsKey(reportId)) { throw new Exception("Report not found"); }

            XmlDocument oXMLDoc = CustomReports[reportId].Item3;
            XmlNode section = oXMLDoc.SelectSingleNode("//section[@id='" + sectionId + "']");
            // An existing section only has its title updated here; no further section element is
            // inserted into the panel.
            if (section != null)
            {
                if (!string.IsNullOrEmpty(title))
                    section.SelectSingleNode("title").InnerText = title;
                return;
            }
            XmlNode panel = oXMLDoc.SelectSingleNode("//panel[@id='" + panelId + "']");
            if (panel == null)
            {
                // A missing panel is created under the root, using the section's title as the
                // panel title and starting collapsed. This call can also trigger a page split.
                AddPanel(reportId, panelId, null, title, false);
                panel = oXMLDoc.SelectSingleNode("//panel[@id='" + panelId + "']");
            }
            XmlNodeList sectionList = panel.SelectNodes("section");
            // The first section is appended at the end of the panel, after its title; later
            // sections are kept sorted by id the same way as panels.
            if (sectionList == null || sectionList.Count == 0)
            {
                if (string.IsNullOrEmpty(fromXml))
                {
                    section = panel.AppendChild(oXMLDoc.CreateElement("section"));
                }
                else
                {
                    XmlDocument xmlFromString = new XmlDocument();
                    xmlFromString.LoadXml(fromXml);
                    section = panel.AppendChild(oXMLDoc.ImportNode(xmlFromString.DocumentElement, true));
                }
            }
            else
            {
                XmlNode lastNode = null;
                XmlNode tempNode = null;
                foreach (XmlNode node in sectionList)
                {
                    if (sectionId.CompareTo(node.Attributes["id"].Value) < 0)
                    {
                        tempNode = node;
                        break;
                    }
                    else if (sectionId.CompareTo(node.Attributes["id"].Value) >= 0)
                    {
                        lastNode = node;
                    }
                }
                if (tempNode != null)
                {
                    if (string.IsNullOrEmpty(fromXml))
                    {
                        section = panel.InsertBefore(oXMLDoc.CreateElement("section"), tempNode);
                    }
                    else
                    {
                        XmlDocument xmlFromString = new XmlDocument();
                        xmlFromString.LoadXml(fromXml);
                        section = panel.InsertBefore(oXMLDoc.ImportNode(xmlFromString.DocumentElement, true), tempNode);
                    }
                }
                else if (lastNode != null)
                {
                    if (string.IsNullOrEmpty(fromXml))
                    {
                        section = panel.InsertAfter(oXMLDoc.CreateElement("section"), lastNode);
                    }
                    else
                    {
                        XmlDocument xmlFromString = new XmlDocument();
                        xmlFromString.LoadXml(fromXml);
                        section = panel.InsertAfter(oXMLDoc.ImportNode(xmlFromString.DocumentElement, true), lastNode);
                    }

                }
            }
            if (string.IsNullOrEmpty(fromXml))
            {
                section.Attributes.Append(XmlHelper.Attr(oXMLDoc, "id", sectionId));
                XmlNode sectionTitle = section.AppendChild(XmlHelper.Child(oXMLDoc, "title", title));
                if (title.Trim().StartsWith("<")) sectionTitle.InnerXml = title;
                // Generated sections get a <table> whose first <tr> holds one <th> per header.
                // AddSectionItems appends data rows to this table.
                XmlNode sectionTable = section.AppendChild(XmlHelper.Child(oXMLDoc, "table"));
                XmlNode sectionTableTR = sectionTable.AppendChild(XmlHelper.Child(oXMLDoc, "tr"));
                foreach (string strHeader in headers)
                {
                    string header = strHeader;
                    string strStyle = "";
                    // A leading [style=...] prefix becomes the style attribute. For example,
                    // "[style=width:20%]col_a" yields style "width:20%" and header text
                    // L10N("col_a"). A prefix without "]" makes Substring throw.
                    if (header.StartsWith("[style="))
                    {
                        strStyle = header.Substring(7);
                        strStyle = strStyle.Substring(0, strStyle.IndexOf("]"));
                        header = header.Replace("[style=" + strStyle + "]", "");
                    }
                    XmlNode xTemp = XmlHelper.Child(oXMLDoc, "th", I18N.L10N(header));
                    if (!string.IsNullOrEmpty(strStyle))
                    {
                        xTemp.Attributes.Append(XmlHelper.Attr(oXMLDoc, "style", strStyle));
                    }
                    sectionTableTR.AppendChild(xTemp);
                }
            }
            else
            {
                // An imported section must already have an id attribute and a title child. No
                // table is generated, and the headers are ignored.
                if (!string.IsNullOrEmpty(sectionId))
                {
                    section.Attributes["id"].Value = sectionId;
                }
                if (!string.IsNullOrEmpty(title))
                {
                    section.SelectSingleNode("title").InnerText = title;
                }
            }
        }


        /// <summary>
        /// Appends one data row to the table of the section found by id anywhere in the report. The
        /// section needs a table child, which generated sections have and imported ones must bring.
        /// </summary>
        internal void AddSectionItems(string reportId, string sectionId, bool borderTop, string[] items)
        {
            if (!CustomReports.ContainsKey(reportId)) { throw new Exception("Report not found"); }

            XmlDocument oXMLDoc = CustomReports[reportId].Item3;
            XmlNode section = oXMLDoc.SelectSingleNode("//section[@id='" + sectionId + "']");
            if (section == null) { throw new Exception("Section not found in report"); }

            XmlNode sectionTable = section.SelectSingleNode("table");
            XmlNode sectionTableTR = sectionTable.AppendChild(XmlHelper.Child(oXMLDoc, "tr"));
            if (borderTop)
            {
                sectionTableTR.Attributes.Append(XmlHelper.Attr(oXMLDoc, "border_top", "true"));
            }
            foreach (string strItem in items)
            {
                // Cells follow the same [style=...] rule as headers but are not localized. Text
                // starting with "<" is parsed as markup; anything else is stored as text.
                if (strItem.StartsWith("[style="))
                {
                    string strStyle = strItem.Substring(7);
                    strStyle = strStyle.Substring(0, strStyle.IndexOf("]"));
                    XmlNode tempNode = sectionTableTR.AppendChild(XmlHelper.Child(oXMLDoc, "td", ""));
                    tempNode.Attributes.Append(XmlHelper.Attr(oXMLDoc, "style", strStyle));
                    string text = strItem.Replace("[style=" + strStyle + "]", "");
                    if (text.Trim().StartsWith("<")) tempNode.InnerXml = text;
                    else tempNode.InnerText = text;
                }
                else
                {
                    XmlNode tempNode = sectionTableTR.AppendChild(XmlHelper.Child(oXMLDoc, "td", ""));
                    if (strItem.Trim().StartsWith("<")) tempNode.InnerXml = strItem;
                    else tempNode.InnerText = strItem;
                }
            }
        }


        /// <summary>
        /// Flushes the current page of a report and leaves the in-memory document as the next page.
        /// It writes page links to &lt;pages&gt;, saves and transforms the document, then removes
        /// every panel and re-creates only nParent's chain of panels, empty. reportId must name a
        /// registered report.
        /// </summary>
        internal void CreateNewPanelsReport(XmlNode nParent, string reportId = null)
        {
            XmlDocument oXMLDoc = CustomReports[reportId].Item3;
            
            // On the first split, any file left at the report path is deleted first, with errors
            // ignored.
            if (_splitCount[reportId] == 0)
            {
                try
                {
                    if (File.Exists(CustomReports[reportId].Item1))
                        File.Delete(CustomReports[reportId].Item1);
                }
                catch { }
            }

            XmlNode pages = oXMLDoc.DocumentElement.SelectSingleNode("pages");
            if (pages == null)
            {
                // <pages> is kept as the root's first child, ahead of <context>.
                pages = XmlHelper.Child(oXMLDoc, "pages");
                oXMLDoc.DocumentElement.InsertBefore(pages, oXMLDoc.DocumentElement.FirstChild);
            }
            // Page links are built from the report file name including its extension: report.xml
            // gives report.xml_1.html, report.xml_2.html and the main link report.xml.html.
            string strXMLpage = Path.GetFileName(CustomReports[reportId].Item1);

            if (_splitCount[reportId] > 0)
            {
                // From the second split on, the current page gets a "next" link numbered count+1.
                // The copy already saved at the report path is loaded, given a link numbered
                // count+2, saved and transformed.
                pages.AppendChild(XmlHelper.Child(oXMLDoc, "page", strXMLpage + "_" + (_splitCount[reportId] + 1).ToString() + ".html", XmlHelper.Attr(oXMLDoc, "page", "next")));
                // Change the file that has been saved already
                // Load XML
                XmlDocument oXmlDoc = new XmlDocument();
                oXmlDoc.Load(CustomReports[reportId].Item1);
                XmlNode pagesX = oXmlDoc.DocumentElement.SelectSingleNode("pages");
                pagesX.AppendChild(XmlHelper.Child(oXmlDoc, "page", strXMLpage + "_" + (_splitCount[reportId] + 1).ToString() + ".html", XmlHelper.Attr(oXmlDoc, "page", (_splitCount[reportId] + 2).ToString())));
                // Save XML and build HTML
                oXmlDoc.Save(CustomReports[reportId].Item1);
                CreateHtmlReport(CustomReports[reportId].Item1, CustomReports[reportId].Item2);

            }
            else
            {
                // On the first split the current page gets a single link to report.xml_1.html with
                // page number 2.
                pages.AppendChild(XmlHelper.Child(oXMLDoc,
                    "page",
                    strXMLpage + "_" + (_splitCount[reportId] + 1).ToString() + ".html",
                    XmlHelper.Attr(oXMLDoc, "page", (_splitCount[reportId] + 2).ToString())));
            }
            // Save XML and build HTML
            CustomReports[reportId].Item3.Save(CustomReports[reportId].Item1);
            // The current page is saved to the report path and transformed to HTML, replacing
            // whatever the earlier steps saved there.
            CreateHtmlReport(CustomReports[reportId].Item1, CustomReports[reportId].Item2);
            // Incremented only after saving, so the counts used above refer to the pages before
            // this split.
            _splitCount[reportId]++;
         
            // RemoveAll also strips attributes. The new page gets a "previous" link from the
            // second split on, for example report.xml_1.html when the count is 2, and always a
            // "main" link.
            pages.RemoveAll();
            if (_splitCount[reportId] > 1)
            {
                pages.AppendChild(XmlHelper.Child(oXMLDoc, "page", strXMLpage + "_" + (_splitCount[reportId] - 1).ToString() + ".html", XmlHelper.Attr(oXMLDoc, "page", "previous")));
            }

            pages.AppendChild(XmlHelper.Child(oXMLDoc, "page", strXMLpage + ".html", XmlHelper.Attr(oXMLDoc, "page", "main")));

            Dictionary<string, string> panelsIdsTitle = new Dictionary<string, string>();
            Dictionary<string, bool> panelsIdsExpanded = new Dictionary<string, bool>();
            XmlNode nPanelInReportParent = nParent;
            // Collects nParent and its panel ancestors, innermost first, stopping at the root or
            // at the first parent that is not a panel. Nothing is collected when nParent is the
            // root. Each panel needs an id, a title and an is_expanded attribute.
            while (nPanelInReportParent != null && nPanelInReportParent != oXMLDoc.DocumentElement)
            {
                panelsIdsTitle.Add(nPanelInReportParent.Attributes["id"].Value, nPanelInReportParent.SelectSingleNode("title").InnerText);
                panelsIdsExpanded.Add(nPanelInReportParent.Attributes["id"].Value, Misc.BoolFromString(nPanelInReportParent.Attributes["is_expanded"].Value));
                nPanelInReportParent = nPanelInReportParent.ParentNode;
                if (!nPanelInReportParent.LocalName.Equals("panel"))
                {
                    break;
                }
            }

            // Removes every panel, outermost first. Nested panels disappear with their parent, so
            // no sections carry over to the new page.
            while (true)
            {
                XmlNode nPanel = oXMLDoc.SelectSingleNode("//panel");
                if (nPanel == null)
                {
                    break;
                }
                nPanel.ParentNode.RemoveChild(nPanel);
            }
            string sParentId = null;
            // Replays the collected panels in reverse, each under the one added before it, so the
            // parent of the pending new panel exists again by its id.
            foreach (KeyValuePair<string, string> v in panelsIdsTitle.Reverse())
            {
                // Add the panels again

                AddPanel(reportId, v.Key, sParentId, v.Value, panelsIdsExpanded[v.Key], null);
                sParentId = v.Key;
            }
        }


        /// <summary>
        /// Registers a new report under reportId and builds its skeleton in memory; a reused id
        /// throws and leaves the existing report untouched.
        /// </summary>
        internal void CreateCustomReport(string reportFilePath, string reportId, string styleSheetFilePath)
        {
            if (CustomReports == null)
            {
                CustomReports = new Dictionary<string, Tuple<string, string, XmlDocument>>();
            }
			if (!CustomReports.ContainsKey(reportId))
			{
                // The page counter is registered together with the report and removed with it in
                // CloseCustomReport.
                _splitCount.Add(reportId, 0);
				CustomReports.Add(reportId, new Tuple<string, string, XmlDocument>(reportFilePath, styleSheetFilePath, new XmlDocument()));
				XmlDocument newXMLDoc = CustomReports[reportId].Item3;
				// add the root node

				newXMLDoc.AppendChild(newXMLDoc.CreateElement("eValidatorReport"));
				// The final order is the XML declaration (UTF-8, standalone yes), then the
				// xml-stylesheet instruction, then the root, because both are inserted before the
				// root element.
				newXMLDoc.InsertBefore(newXMLDoc.CreateXmlDeclaration("1.0", System.Text.Encoding.UTF8.HeaderName, "yes"), newXMLDoc.DocumentElement);
				// add the declaration for the stylesheet
				XmlProcessingInstruction p = newXMLDoc.CreateProcessingInstruction("xml-stylesheet", "type=\"text/xsl\" href=\"" + styleSheetFilePath + "\"");
				// The instruction carries the stylesheet path exactly as given, so the saved XML
				// names the stylesheet it was built for.
				newXMLDoc.InsertBefore(p, newXMLDoc.DocumentElement);
				// add the root <context> element that CAN BE USED to add context items (= which CAN OVERRIDE the values for the predefined context items)
				XmlElement contextCollection = newXMLDoc.CreateElement("context");
				newXMLDoc.DocumentElement.AppendChild(contextCollection);
			}
			else
			{
				throw new Exception("Report Id already in use");
			}
        }


        /// <summary>
        /// Saves the report to its XML path, writes the HTML beside it, then removes the id from
        /// both dictionaries. An unknown id throws, and CustomReports must already exist.
        /// </summary>
        internal void CloseCustomReport(string reportId)
        {
            if (CustomReports.ContainsKey(reportId))
            {
                CustomReports[reportId].Item3.Save(CustomReports[reportId].Item1);  
                CreateHtmlReport(CustomReports[reportId].Item1, CustomReports[reportId].Item2);
                CustomReports.Remove(reportId);
                _splitCount.Remove(reportId);
            }
            else
            {
                throw new Exception("Report Id not found");
            }
        }

        public static CompositionContainer _debugCC = null;
        /// <summary>
        /// Logger creation is deferred to first use; Lazy&lt;T&gt; in its default mode creates it
        /// only once even under concurrent access.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<WorkflowExtension_CustomReports>);
    }
}
