/*
 * Implements an HTML reporting extension that MEF supplies with profile, runtime and license data,
 * and that records findings, infos, panels and context values in two places: the XML report kept
 * by ReportBuilder and, when one is configured, a report storage backed by a database or held
 * locally. Initialize must run before any other member, because it creates the Extension, the
 * builder and the storage and registers every workflow group and check as a finding group. Each
 * finding method takes the runtime's ThisLock, stores the unlocalized values first, then localizes
 * them and passes them to the builder. Save writes the builder's files, persists the collected
 * context and, for new-style reporting, renders the stored report to HTML through XSLT.
 * FinalizeReport, SaveReportSnapshot and RestoreReport then handle PDF output, XML cleanup,
 * zipping and reloading a saved report folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Xml.XPath;
using Common.Logging;
using ZALVAVIA.Automator.docuBridge;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.Automator.Models;
using ZALVAVIA.Automator.ReportStorage;
using Zalvavia.JobManagementServices.Report.Contracts.v1;
using Zalvavia.JobManagementServices.Report.Contracts.v1.XmlReport;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// NonShared creation gives every importer its own instance, so all instance fields below,
    /// including the cached report context and the last admin attribute key, belong to one report
    /// run.
    /// </summary>
    [Export(typeof(IReportingExtensionWithDetails))]
    [ReportingExport(Format = "HTML")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class WorkflowExtension_Reporting : IReportingExtensionWithDetails
    {
        #region import

        /// <summary>
        /// MEF sets these field imports after the constructor returns, so they are still null
        /// there; Initialize reads them and has to be called afterwards.
        /// </summary>
        [Import]
        private IProfileData _profileData;

        [Import]
        private IWorkflowRuntimeData _runtimeData;

        [Import]
        private ILicenseData _licenseData;

        #endregion

        /// <summary>
        /// The logger is created on first use and shared by all instances of the class.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<WorkflowExtension_Reporting>);
        private static ILog Logger => LoggerLazy.Value;

        /// <summary>
        /// Built once and reused by RestoreNewReport for every restore, so the serializer for
        /// Report is not rebuilt on each call.
        /// </summary>
        private static readonly XmlSerializer ReportSerializer = new XmlSerializer(typeof(Report));

        /// <summary>
        /// Owns the XML report documents and the report folder and file names; every finding, panel
        /// and context value also goes through it.
        /// </summary>
        private ReportBuilder _reportBuilder;
        /// <summary>
        /// Gives typed access to profile and runtime variables, with defaults, for the rest of the
        /// class.
        /// </summary>
        private Extension Extension;
        /// <summary>
        /// Null means nothing is stored beyond the builder's files; each storing method checks this
        /// first and returns early.
        /// </summary>
        private IReportStorage _reportStorage;
        /// <summary>
        /// True keeps the builder's own report as the final output; false lets Save regenerate the
        /// XML and HTML from the report context.
        /// </summary>
        private bool _useClassicReporting;

        /// <summary>
        /// Does nothing, because the imported fields are only set after construction; all setup
        /// happens in Initialize.
        /// </summary>
        [ImportingConstructor]
        public WorkflowExtension_Reporting()
        {
            // Left here for paritcal initializer, since we're using constructors
        }

        /// <summary>
        /// Order matters: the builder needs the Extension, the storage choice needs the reporting
        /// mode, and the finding groups are registered last, after the builder is initialized.
        /// </summary>
        public void Initialize(string context = null)
        {
            Extension = new Extension(_profileData, _runtimeData);

            _reportBuilder = new ReportBuilder(_profileData, _runtimeData, Extension, _licenseData);

            // Read once and passed to the builder as the sequence of the checked application.
            var app_sequence = Extension.GetVariable<string>("r_app_sequence");

            // Clears any context cached by an earlier Initialize on this instance, so it does not
            // leak into the new run if storage setup fails.
            _reportContext = null;

            // Classic reporting is used if new reporting is off, if the old stylesheet is forced,
            // or if the main stylesheet's file name starts with the checked prefix. Example:
            // r_use_new_reporting "true", r_report_use_old_stylesheet "false" and stylesheet
            // "Custom.xslt" give false, so new reporting is used.
            _useClassicReporting = !Misc.BoolFromString(Extension.GetVariable<string>("r_use_new_reporting", bool.FalseString)) || Misc.BoolFromString(Extension.GetVariable<string>("r_report_use_old_stylesheet", bool.FalseString)) || Path.GetFileName(Extension.GetVariable<string>("p_report_stylesheet_main", "eValidator5MainReport.xslt")).StartsWith("eValidator5Main");

            var jobId = _runtimeData.Get<string>("r_job_id", "");
            // Database storage needs all three: a job id, the application setting, and the profile
            // flag. If any one is missing, the choice falls to the local branch below.
            if (!string.IsNullOrEmpty(jobId) && Misc.BoolFromString(Config.GetAppSetting("jobhandler_svc_save_results_in_database", "")) && _profileData.Get<bool>("p_save_results_in_database", false))
            {        
                // ConnectToDatabase returns null after a failure, and then the run continues with
                // no storage at all, not even local storage.
                _reportStorage = ConnectToDatabase();
            }
            else
            {
                // Without database storage, a report context is kept locally only for new
                // reporting, because Save builds the final report from it; classic reporting gets
                // no storage.
                _reportStorage = _useClassicReporting
                    ? null
                    : new LocalReportStorage();
            }

            int? userId = null;
            string userIdVariableName = Extension.GetVariable<string>("r_user_id", ""); // the property taht gets properly translated in splited systems. this information is neccessary for the user who has logged in (statistics, etc)
            // An empty or non-numeric r_user_id leaves userId null, and the time zone lookup then
            // has only the user name to go on.
            if (int.TryParse(userIdVariableName, out int tempUserId)) userId = tempUserId;

            // The resolved time zone goes to the builder, and GenerateReport resolves it again for
            // the stored report's user.
            var userTimeZoneInfo = GetUserTimeZoneInfo(userId);

            // The builder gets the opposite of the classic flag, which means true when new
            // reporting is active.
            _reportBuilder.Initialize(Extension.GetVariable<string>("r_app_path"), app_sequence, Extension.GetVariable<string>("r_report_path"), Extension.GetVariable<string>("p_name"), !_useClassicReporting, userTimeZoneInfo);

            // no report storage
            if (_reportStorage == null) return;

            // Any failure here only drops the storage; the builder's own report keeps working.
            try
            {
                var findingGroups = new List<FindingGroup>();

                var index = 0;
                // Each root group gets its position among the roots as its index; groups and
                // checks below it are numbered inside GetReportStructures.
                foreach (var rootGroup in _profileData.GetRootGroups())
                {
                    GetReportStructures(ref findingGroups, rootGroup, index++);
                }

                // The translation context decides which translation set and revision the stored
                // report uses when it is rendered later.
                var translationContext = Misc.IsAutomatorContext() ? "Automator" : "EValidator";

                // The created context is cached in _reportContext; StoreAsAttribute,
                // RestoreNewReport and Save's JobId lookup and cleanup all rely on it.
                _reportContext = _reportStorage?.Create(new ReportContext
                {
                    JobId = jobId,
                    TranslationContext = translationContext,
                    TranslationRevision = _reportStorage.GetCurrentRevision(translationContext),
                    UserId = userId,
                    ResultOkColor = _profileData.DefaultColor,
                    FindingGroups = findingGroups
                });
            }
            catch (Exception e)
            {
                // Clearing the storage makes every later store, save and complete call skip the
                // database instead of failing again.
                _reportStorage = null;
                Logger.Error("Could not add report to database.", e);
            }
        }

        /// <summary>
        /// Takes the user name from the r_user_name variable and passes it with the optional id to
        /// the helper, which picks the time zone.
        /// </summary>
        private TimeZoneInfo GetUserTimeZoneInfo(int? userId)
        {
            string userName = Extension.GetVariable<string>("r_user_name", "");

            return FoundationClientHelper.GetUserTimeZoneInfo(_profileData, userId, userName);
        }

        /// <summary>
        /// Prefers connection settings handed in as a variable. Otherwise it asks the foundation
        /// connector for them, but only if the service hosts file exists. Any exception is logged
        /// as a warning and null is returned, so callers must handle a missing storage.
        /// </summary>
        private BaseReportStorage ConnectToDatabase()
        {
            try
            {
                ConnectionStringSettings connectionStringSettings = Extension.GetVariable<ConnectionStringSettings>("r_reporting_db_connection_string_settings", null);

                if (connectionStringSettings == null)
                {
                    // The connector version comes from the profile, then the application setting,
                    // then the literal default; the connector's files are looked up in a folder
                    // next to this assembly's folder.
                    _connector = new Connector(_profileData.Get<string>("p_docubridge_connector_version", Config.GetAppSetting("jobhandler_svc_docubridge_connector_version", "22.2")), Misc.IsAutomatorContext(), Path.Combine(Path.GetDirectoryName(typeof(WorkflowExtension_Reporting).Assembly.Location), "..", "WorkflowExtensions", "docuBridge"));
                    var zalvaviaConfigPath = _connector.GetZalvaviaConfigPath();
                    var servicehostsPath = Path.Combine(zalvaviaConfigPath, "Foundation", "CurrentConfig", "servicehosts.xml");

                    // If the service hosts file is missing, connectionStringSettings stays null
                    // and the storage below is built with null settings.
                    if (File.Exists(servicehostsPath))
                    {
                        // Reporting service initialization (no instance available)
                        // Use forced local connection mode - if connection mode is from deployment services, then service
                        // server might not be available
                        var connectionSettings = new ConnectionSettings
                        {
                            Mode = ConnectMode.ForcedLocal
                        };

                        // The connection lives only as long as it takes to read the database
                        // settings, and is disposed when the using block ends.
                        using (IDocuBridge docuBridge = _connector.Connect(connectionSettings))
                        {
                            connectionStringSettings = ((IFoundationConnector)docuBridge).GetDbConnectionStringSettings();
                        }
                    }
                }

                return new ZalvaviaDataReportStorage(connectionStringSettings);
            }
            catch (Exception exception)
            {
                Logger.Warn("Error connecting to database for reporting.", exception);
            }

            return null;
        }

        /// <summary>
        /// Delivers structures of a workflow
        /// </summary>
        /// <param name="findingGroups">Found structures</param>
        /// <param name="group"></param>
        /// <param name="index"></param>
        /// <param name="selectOnlyInvisible"></param>
        private static void GetReportStructures(ref List<FindingGroup> findingGroups, IWorkflowCompositeItem group, int index, bool selectOnlyInvisible = false)
        {
            // In invisible-only mode, an invisible group switches the mode off, so it and its
            // whole subtree are collected. Visible groups are skipped themselves but still
            // searched for invisible children. Save collects this list and removes the matching
            // finding groups from storage.
            if(selectOnlyInvisible && !group.IsVisible) selectOnlyInvisible = false;

            if (!selectOnlyInvisible)
            {
                // Groups start as not completed; MarkAsCompleted later flips this through the
                // storage's Complete. ParentId is null for a root group.
                findingGroups.Add(new FindingGroup
                {
                    Type = StructureType.Group,
                    FindingId = group.GUID,
                    FindingName = group.Name,
                    ParentId = group.Parent?.GUID,
                    Index = index,
                    Completed = false,
                    ShowInSummary = group.ShowInSummary
                });
            }

            // One counter numbers checks and subgroups together, so the children [check, group,
            // check] get the indexes 0, 1 and 2.
            var activityIndex = 0;

            // Children are sorted by the number after the last dot of their Id. An Id that does
            // not parse gets -1, so those children come first, and LINQ's stable OrderBy keeps
            // their original order among them.
            foreach (var child in group.Children.OrderBy(TryParseId))
            {
                switch (child)
                {
                    case IWorkflowActivity activity:
                        // In invisible-only mode a visible check is not collected, so its findings
                        // stay in storage.
                        if (selectOnlyInvisible && activity.IsVisible)
                        {
                            continue;
                        }

                        findingGroups.Add(new FindingGroup
                        {
                            Type = StructureType.Check,
                            FindingId = activity.GUID,
                            FindingName = activity.Name,
                            ParentId = group.GUID,
                            Index = activityIndex++,
                            Completed = false,
                            Severity = activity.Severity,
                        });
                        break;
                    case IWorkflowCompositeItem compositeItem:
                        // The recursion passes the current mode on, so an invisible ancestor has
                        // already turned full collection on for this subtree.
                        GetReportStructures(ref findingGroups, compositeItem, activityIndex++, selectOnlyInvisible);
                        break;
                }
            }
        }

        private static int TryParseId(IWorkflowItem item)
        {
            // Example: Id "3.2.10" sorts by 10, and Id "3.x" logs a debug message and sorts by -1.
            if (int.TryParse(item.Id.Split('.').Last(), out int id)) return id;
            else
            {
                Logger.Debug("Could not parse ID '" + item.Id + "' for workflow item with GUID '" + item.GUID + "' and name '" + item.Name + "'");
                return -1;
            }
        }

        #region IReportingExtensionWithDetails Members

        /// <summary>
        /// Storage gets the raw value while the builder gets the localized one, so the stored
        /// context can be translated again later.
        /// </summary>
        public void AddContext(string i18n, string value)
        {
            lock (_runtimeData.ThisLock)
            {
                // Filled only if there is a report storage.
                _reportStorage?.GetCurrentReportContext().SetAttribute(i18n, new[] { value });
                
                value = I18N.L10NWrapper(value);

                _reportBuilder.AddContext(i18n, value, true);
            }
        }

        /// <summary>
        /// Merges attribute values into the current storage context. A key that already exists gets
        /// the new values appended, so ["a"] plus ["b","c"] becomes ["a","b","c"]. An empty value
        /// array is skipped and creates no key. Nothing happens when there is no storage.
        /// </summary>
        public void AddAttributes(Dictionary<string, string[]> attributes)
        {
            lock (_runtimeData.ThisLock)
            {
                if(_reportStorage == null) return;

                var context = _reportStorage.GetCurrentReportContext();

                foreach (var item in attributes)
                {
                    var values = item.Value
                        .ToArray();
                    
                    if(!values.Any()) continue;
                    
                    string[] mergedValues;
                    if (context.TryGetAttribute(item.Key, out var originalValues))
                    {
                        mergedValues = originalValues
                            .Concat(values)
                            .ToArray();
                    }
                    else 
                    {
                        mergedValues = values;
                    }
                    
                    context.SetAttribute(item.Key, mergedValues);
                }
            }
        }

        /// <summary>
        /// Records one call's data as findings in the storage's finding group for the rule. It
        /// skips the call when there is no storage or when the activity is invisible, and it
        /// catches every exception, so the caller always goes on to update the builder.
        /// </summary>
        private void StoreFindingInDatabase(
            string ruleId,
            FindingDto detail,
            string subjectTitle,
            IEnumerable<string> data,
            bool omitDuplicates = true,
            bool overwrite = false,
            bool ignoreEmptySubject = false,
            bool isInfo = false,
            bool isRaw = false,
            int findingCount = 1)
        {
            try
            {
                if (_reportStorage == null) return; // Not storing in database in this case.

                var activity = _profileData.GetActivity(ruleId);

                if (IsInvisible(activity)) return; // Do not store data in database in the this case.

                var findings = new List<Finding>();

                // With the default ignoreEmptySubject of false, findings are built even when the
                // subject is empty; no method shown passes true.
                if (!ignoreEmptySubject || !string.IsNullOrEmpty(subjectTitle))
                {
                    // An activity without a ReportName gets one finding per data item. An activity
                    // with a ReportName gets a single finding whose Detail joins all items as
                    // column elements.
                    if (string.IsNullOrEmpty(activity.ReportName))
                    {
                        // parsedFindings is a deferred query, so the Sum below and the later
                        // AddRange each build their own Finding objects. Info entries count 0;
                        // real findings count findingCount each.
                        var parsedFindings = data.Select(item => new Finding
                        {
                            Subject = _reportBuilder.CutOffPathInfo(subjectTitle),
                            SubjectCode = detail?.SubjectCode,
                            Detail = XmlHelper.MakeStringXmlCompliant(AddRawStyle(_reportBuilder.CutOffPathInfo(item), isRaw)),
                            ItemId = detail?.ItemId,
                            ItemType = detail?.ItemType,
                            Count = isInfo ? 0 : findingCount
                        });

                        // In case there are more than 1 findings (that are stored in a single subject)
                        // and the detail (= the sum) messed for some reason, add another finding to the
                        // database to match it with the counter of the group.
                        if (!isInfo && findingCount == 1)
                        {
                            // Makes a single-count call add up to exactly 1 for the group. With 3
                            // data items each counts 1, so missingCount is -2 and a finding with
                            // Count -2 is appended. With no items missingCount is 1. With one item
                            // nothing is appended.
                            var missingCount = 1 - parsedFindings.Sum(f => f.Count);
                            if (missingCount != 0)
                            {
                                parsedFindings = parsedFindings.Append(new Finding
                                {
                                    Subject = string.Empty,
                                    Detail = string.Empty,
                                    Count = missingCount
                                });
                            }
                        }

                        findings.AddRange(parsedFindings);
                    }
                    else
                    {
                        // Each item is wrapped in a column element and parsed. If the text does
                        // not parse as XML, the exception goes to the catch below and nothing is
                        // stored for this call.
                        findings.Add(new Finding
                        {
                            Subject = subjectTitle,
                            SubjectCode = detail?.SubjectCode,
                            Detail = string.Concat(data.Select(d => XElement.Parse("<column>" + XmlHelper.ReplaceNonXmlChars(XmlHelper.MakeStringXmlCompliant(_reportBuilder.MakeURL(d))) + "</column>").ToString())),
                            ItemId = detail?.ItemId,
                            ItemType = detail?.ItemType,
                            Count = isInfo ? 0 : findingCount
                        });
                    }
                }

                // The group is looked up only after the findings are built; a rule that was not
                // registered in Initialize is logged and its findings are dropped.
                var group = _reportStorage.GetFindingGroup(ruleId);
                if (group == null)
                {
                    Logger.WarnFormat("Activity '{0}' not found in the database", ruleId);
                    return;
                }

                // Duplicates are only detected for findings stored one item each. A new finding is
                // dropped when the same subject already holds the Details of its items together, in
                // order (the count correction added after them is not one of them).
                if (omitDuplicates && string.IsNullOrEmpty(activity.ReportName))
                {
                    // The comparison uses the stored subject as passed in, before localization,
                    // and takes only the Details of existing findings with exactly that subject.
                    var newFindings = findings.Take(data.Count()).ToList();
                    if (newFindings.Count > 0 && ReportBuilder.StandTogether(group.Findings.Where(f => f.Subject == subjectTitle).Select(f => f.Detail).ToList(), newFindings.Select(f => f.Detail).ToList()))
                    {
                        return;
                    }
                }

                // Overwrite removes every earlier finding with the same subject before the new
                // ones are added. UpdateFinding uses it when a subject is given, and UpdateInfo
                // always uses it.
                if (overwrite)
                {
                    group.Findings = group.Findings
                        .Where(finding => finding.Subject != subjectTitle)
                        .ToList();
                }

                // The findings are added only to the in-memory group; they reach the database when
                // Save persists the current report context.
                group.Findings.AddRange(findings);
            }
            catch (Exception e)
            {
                // The rule, the title and the data joined with '|' are logged with the exception,
                // and the exception is not passed on.
                Logger.WarnFormat("Could not store finding for rule '{0}' with title '{1}' and data '{2}' in database", e, ruleId, subjectTitle, string.Join("|", data));
            }
        }

        /// <summary>
        /// Finding styles are defined on report level and applied in the finding detail viewer:
        /// See _Common.js .. eval
        /// See _Base.js .. script.onload
        /// </summary>
        /// <param name="text"></param>
        /// <param name="isRaw"></param>
        /// <returns></returns>
        private static string AddRawStyle(string text, bool isRaw)
        {
            // Example: "<fx>color=red</fx>text" becomes "<fx>raw=true,color=red</fx>text", and
            // "text" becomes "<fx>raw=true</fx>text". Text that is not raw comes back unchanged.
            if (!isRaw) return text;
            else if (text.StartsWith("<fx>"))
            {
                return "<fx>raw=true," + text.Substring(4);
            }

            return "<fx>raw=true</fx>" + text;
        }

        /// <summary>
        /// Same as the detailed overload, with no FindingDto, so SubjectCode, ItemId and ItemType
        /// stay null in storage.
        /// </summary>
        public void AddFinding(string ruleId, string subjectTitle, params string[] data)
        {
            AddFinding(ruleId, null, subjectTitle, data);
        }

        /// <summary>
        /// Storage gets the unlocalized strings first. Then the data array is localized in place,
        /// which also changes an array the caller passed directly, and finally it goes to the
        /// builder as a finding with duplicate removal on.
        /// </summary>
        public void AddFinding(string ruleId, FindingDto detail, string subjectTitle, params string[] data)
        {
            lock (_runtimeData.ThisLock)
            {
                StoreFindingInDatabase(ruleId, detail, subjectTitle, data);

                subjectTitle = I18N.L10NWrapper(subjectTitle);

                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = I18N.L10NWrapper(data[i]);
                }

                _reportBuilder.AddFinding(ruleId, subjectTitle, data, false);
            }
        }

        public void AddFindingRawText(string ruleId, string subjectTitle, params string[] data)
        {
            AddFindingRawText(ruleId, null, subjectTitle, data);
        }

        /// <summary>
        /// Raw text is stored with the raw style marker. Only the subject is localized; the data
        /// goes to the builder as it came in.
        /// </summary>
        public void AddFindingRawText(string ruleId, FindingDto detail, string subjectTitle, params string[] data)
        {
            lock (_runtimeData.ThisLock)
            {
                StoreFindingInDatabase(ruleId, detail, subjectTitle, data, isRaw: true);

                subjectTitle = I18N.L10NWrapper(subjectTitle);

                _reportBuilder.AddFinding(ruleId, subjectTitle, data, false, true, true);
            }
        }

        public void AddFindingWithDuplicates(string ruleId, string subjectTitle, params string[] data)
        {
            AddFindingWithDuplicates(ruleId, null, subjectTitle, data);
        }

        /// <summary>
        /// Duplicate removal is off in both the storage and the builder, so repeating the same data
        /// adds it again.
        /// </summary>
        public void AddFindingWithDuplicates(string ruleId, FindingDto detail, string subjectTitle, params string[] data)
        {
            lock (_runtimeData.ThisLock)
            {
                StoreFindingInDatabase(ruleId, detail, subjectTitle, data, omitDuplicates: false);

                subjectTitle = I18N.L10NWrapper(subjectTitle);

                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = I18N.L10NWrapper(data[i]);
                }

                _reportBuilder.AddFinding(ruleId, subjectTitle, data, false, false, false);
            }
        }

        /// <summary>
        /// The counter update becomes the Count of each stored finding, and the count correction
        /// only applies when it equals 1. Example: an update of 3 with two items stores two
        /// findings counting 3 each, replacing earlier findings with that subject if one is given.
        /// </summary>
        public void UpdateFinding(string ruleId, string subjectTitle, int findingsCounterUpdate, params string[] data)
        {
            lock (_runtimeData.ThisLock)
            {
                StoreFindingInDatabase(ruleId, null, subjectTitle, data, false, !string.IsNullOrEmpty(subjectTitle), false, false, false, findingsCounterUpdate);

                subjectTitle = I18N.L10NWrapper(subjectTitle);

                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = I18N.L10NWrapper(data[i]);
                }

                _reportBuilder.UpdateFinding(ruleId, subjectTitle, findingsCounterUpdate, data);
            }
        }

        /// <summary>
        /// Info entries count 0 and always replace earlier entries with the same subject, so
        /// calling this again with the same subject leaves only the latest data.
        /// </summary>
        public void UpdateInfo(string ruleId, string subjectTitle, params string[] data)
        {
            lock (_runtimeData.ThisLock)
            {
                StoreFindingInDatabase(ruleId, null, subjectTitle, data, omitDuplicates: false, isInfo: true, overwrite: true);

                subjectTitle = I18N.L10NWrapper(subjectTitle);

                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = I18N.L10NWrapper(data[i]);
                }

                _reportBuilder.UpdateInfo(ruleId, subjectTitle, data);
            }
        }

        /// <summary>
        /// The main XML file name is set first, because the PDF rendering and the later Save both
        /// use it.
        /// </summary>
        public void FinalizeReport(string[] options)
        {
            // get full path to report
            _reportBuilder.MainReportFileName = Path.Combine(_reportBuilder.ReportFolder, _reportBuilder.ReportPrefix + ".xml");

            // PDF output is requested by the option or by the variable. Profiles that do not allow
            // PDF rendering are skipped, and rendering errors are only logged.
            if (options.Contains("r_report_generate_pdf") || Extension.GetVariable<bool>("r_report_generate_pdf", false))
            {
                try
                {
                    if (ProfileHelper.IsPdfRenderingAllowed(Path.GetFileName(_reportBuilder.ProfileData.FullName), null))
                    {
                        IPDFHelper pdfHelper = Extension.GetVariable<IPDFHelper>("r_pdf_helper");
                        pdfHelper.GeneratePDFReport(_reportBuilder._mainStylesheet, _reportBuilder.MainReportFileName, Extension.GetVariable<bool>("r_delete_xslfo_temp_files", true));
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("Could not create PDF rendition for report", e);
                }
            }

            // XML files are deleted unless raw reports are kept: by the option together with the
            // licensed feature, by the variable, or because the profile is suspended. Example: the
            // option is given but the license value is false, so the files are still deleted
            // unless the variable is true or the profile is suspended.
            if ((!options.Contains("r_keep_raw_xml_reports") || !Misc.BoolFromString(_licenseData.GetLicenseValue("lickey_feature_xml_reports"))) && !_profileData.IsSuspended && !Extension.GetVariable<bool>("r_keep_raw_xml_reports", false))
            {
                // delete all XML files 
                foreach (string s in Directory.EnumerateFiles(GetReportPath(), "*.xml", SearchOption.AllDirectories))
                {
                    // Paths ending in profile.xml, in any letter case, are kept, so a saved
                    // profile in the files folder survives the cleanup.
                    if (s.EndsWith("profile.xml", StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }
                    
                    try
                    {
                        File.Delete(s);
                    }
                    catch (Exception exc)
                    {
                        Logger.Error("Could not delete xml report files", exc);
                    }
                }
            }

            // Zipping runs after the XML cleanup, so deleted XML files are not in the archive.
            if (options.Contains("r_compress_to_zip") || Extension.GetVariable<bool>("r_compress_to_zip", false))
            {
                string zipFileName = ZipReports();

                if (options.Contains("r_report_copy_to_zip_application"))
                {
                    try
                    {
                        // The copy overwrites an existing file of that name in the application
                        // folder. If zipping failed and returned an empty name, the copy throws
                        // and only an error is logged.
                        File.Copy(zipFileName, Path.Combine(Extension.GetVariable<string>("r_app_path"), Path.GetFileName(zipFileName)), true);
                    }
                    catch (Exception exc)
                    {
                        Logger.Error("Could not copy zipped report to application folder", exc);
                    }
                }
            }
        }

        /// <summary>
        /// Zips the whole report folder into an archive inside that same folder, stores the archive
        /// path in r_report_zip_file and returns it, or returns an empty string after logging a
        /// failure.
        /// </summary>
        private string ZipReports()
        {
            // Before zipping, each file must open and give up its first bytes; the method retries
            // every 100 ms until the read succeeds, so files still being written are waited for.
            foreach (string f in Directory.EnumerateFiles(GetReportPath(), "*.*", SearchOption.AllDirectories))
            {
                var success = false;
                while (!success)
                {
                    try
                    {
                        var fs = File.OpenRead(f);
                        var b = new byte[10];
                        fs.Read(b, 0, b.Length);
                        success = true;
                        fs.Close();
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e.Message, e);
                        Thread.Sleep(100);
                    }
                }
            }

            try
            {
                string appS = "";
                string s = "";
                // The suffix is "-name" then "-sequence", each only when its variable is
                // non-empty. Example: name "App" and sequence "0001" give "-App-0001", which goes
                // through IO.MakeValidFileOrFolderNameForURL with "_" and is trimmed before ".zip"
                // is added.
                if (!string.IsNullOrEmpty(Extension.GetVariable<string>("r_app_sequence", ""))) s = "-" + Extension.GetVariable<string>("r_app_sequence");
                if (!string.IsNullOrEmpty(Extension.GetVariable<string>("r_app_name", ""))) appS = "-" + Extension.GetVariable<string>("r_app_name");

                string zipFileName = Path.Combine(GetReportPath(), _reportBuilder.ReportPrefix + IO.MakeValidFileOrFolderNameForURL(appS + s, "_").Trim() + ".zip");
                try
                {
                    // An earlier archive of the same name is removed first; errors, such as the
                    // file not existing, are ignored.
                    File.Delete(zipFileName);
                }
                catch
                {
                }

                ZipUnzip.ZipFiles(GetReportPath(), zipFileName, "", ".*");

                bool zipFileRemainsLocked = true;
                while (zipFileRemainsLocked)
                {
                    try
                    {
                        zipFileRemainsLocked = false;
                        new FileInfo(zipFileName);
                    }
                    catch
                    {
                        Thread.Sleep(100);
                        zipFileRemainsLocked = true;
                    }
                }

                // Later steps can find the archive through this variable.
                Extension.SetVariable<string>("r_report_zip_file", zipFileName);

                return zipFileName;
            }
            catch (Exception e)
            {
                Logger.Error("Error compressing report files", e);
                return "";
            }
        }

        /// <summary>
        /// Missing count elements, or a rule with no findings block, give a FindingsCounter of 0
        /// through the catch. An unknown activity gets null for both ParametersUsed and
        /// ActivityReport.
        /// </summary>
        public ActivityResults GetActivityResults(string ruleId)
        {
            XmlNode xmlNode = _reportBuilder.LocateFindingsBlock(ruleId);

            ActivityResults ar = new ActivityResults();
            ar.ActivityReport = new XmlDocument();

            try
            {
                ar.FindingsCounter = Convert.ToInt32(xmlNode.SelectSingleNode("count").InnerText);
            }
            catch
            {
                ar.FindingsCounter = 0;
            }

            var activity = _profileData.GetActivity(ruleId);

            if (activity != null)
            {
                ar.ParametersUsed = activity.Implementations;

                // A rule that did not run (disabled) has no findings block: its report stays empty.
                if (xmlNode != null)
                    ar.ActivityReport.AppendChild(ar.ActivityReport.ImportNode(xmlNode, true));
            }
            else
            {
                ar.ParametersUsed = null;
                ar.ActivityReport = null;
            }

            return ar;
        }

        public void AddInfo(string ruleId, string subjectTitle, params string[] data)
        {
            AddInfo(ruleId, null, subjectTitle, data);
        }

        public void AddInfo(string ruleId, FindingDto detail, string subjectTitle, params string[] data)
        {
            lock (_runtimeData.ThisLock)
            {
                StoreFindingInDatabase(ruleId, detail, subjectTitle, data, isInfo: true);

                subjectTitle = I18N.L10NWrapper(subjectTitle);

                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = I18N.L10NWrapper(data[i]);
                }

                _reportBuilder.AddFinding(ruleId, subjectTitle, data, true);
            }
        }

        public void AddInfoRawText(string ruleId, string subjectTitle, params string[] data)
        {
            AddInfoRawText(ruleId, null, subjectTitle, data);
        }

        public void AddInfoRawText(string ruleId, FindingDto detail, string subjectTitle, params string[] data)
        {
            lock (_runtimeData.ThisLock)
            {
                StoreFindingInDatabase(ruleId, detail, subjectTitle, data, omitDuplicates: false, isInfo: true, isRaw: true);

                subjectTitle = I18N.L10NWrapper(subjectTitle);

                _reportBuilder.AddFinding(ruleId, subjectTitle, data, true, false, true);
            }
        }

        public void AddInfoWithDuplicates(string ruleId, string subjectTitle, params string[] data)
        {
            AddInfoWithDuplicates(ruleId, null, subjectTitle, data);
        }

        public void AddInfoWithDuplicates(string ruleId, FindingDto detail, string subjectTitle, params string[] data)
        {
            lock (_runtimeData.ThisLock)
            {
                StoreFindingInDatabase(ruleId, detail, subjectTitle, data, omitDuplicates: false, isInfo: true);

                subjectTitle = I18N.L10NWrapper(subjectTitle);

                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = I18N.L10NWrapper(data[i]);
                }

                _reportBuilder.AddFinding(ruleId, subjectTitle, data, true, false, false);
            }
        }

        #region extender functions

        /// <summary>
        /// Opens a new storage connection on each call instead of using the run's storage, so this
        /// works even when Initialize chose no database storage.
        /// </summary>
        public string GetAppSequencesFromDatabase(string application)
        {
            lock (_runtimeData.ThisLock)
            {
                BaseReportStorage reportStorage = ConnectToDatabase();

                return reportStorage.GetAppSequencesFromDatabase(application);
            }
        }

        public string GetReportFromDatabase(string jobId, string application, string sequence,
            string reportName)
        {
            lock (_runtimeData.ThisLock)
            {
                BaseReportStorage reportStorage = ConnectToDatabase();

                var reportContext = reportStorage.GetReportContext(jobId, reportName, application, sequence);

                // The language is the first two letters of the default culture; for example,
                // "de-DE" gives "de", and every i18n key is translated in that language from the
                // context's own translation revision.
                var language = I18N.DefaultCulture.Substring(0, 2);
                var xmlReport = GenerateReport(reportContext, i18N => reportStorage.GetTranslation(reportContext.TranslationContext, reportContext.TranslationRevision, i18N, language));

                return xmlReport.ToString();
            }
        }

        /// <summary>
        /// When no user name is passed in, it is fetched from the service for the context's user
        /// id. The logo is read from the root/logo element of logo.sd7 in the Styles folder; if
        /// that fails, the report is built without a logo.
        /// </summary>
        private XDocument GenerateReport(ReportContext reportContext, Func<string, string> localize, string userName = null)
        {
            userName ??= FoundationClientHelper.GetServiceConnection().GetUserName(reportContext.UserId.ToString());

            string logoBase64 = null;
            try
            {
                var xDocument = XDocument.Load(Path.Combine(Config.ConfigPath, "Styles", "logo.sd7"));
                logoBase64 = xDocument.Element("root")?.Element("logo")?.Value;
            }
            catch (Exception)
            {
                Logger.Warn("Could not get the logo for the report generation.");
            }

            return reportContext.GenerateXmlReport(null, userName, localize, logoBase64, GetUserTimeZoneInfo(reportContext.UserId)).Serialize();
        }

        /// <summary>
        /// Stored as a single-item info with duplicates allowed. Builder errors are caught and
        /// logged, so a failed hyperlink does not stop the workflow.
        /// </summary>
        public void AddInfoHyperlink(
            string ruleId,
            string subjectTitle,
            string href,
            string data,
            string target
        )
        {
            lock (_runtimeData.ThisLock)
            {
                StoreFindingInDatabase(ruleId, null, subjectTitle, new[] { data }, omitDuplicates: false, isInfo: true);

                try
                {
                    subjectTitle = I18N.L10NWrapper(subjectTitle);
                    data = I18N.L10NWrapper(data);
                    _reportBuilder.AddHyperlink(ruleId, subjectTitle, href, data, true, target);
                }
                catch (Exception ex)
                {
                    Logger.Error("Error AddInfoHyperlink", ex);
                }
            }
        }

        /// <summary>
        /// Same as AddInfoHyperlink, but counted as a finding in both storage and builder.
        /// </summary>
        public void AddFindingHyperlink(string ruleId, string subjectTitle, string href, string data, string target)
        {
            lock (_runtimeData.ThisLock)
            {
                StoreFindingInDatabase(ruleId, null, subjectTitle, new[] { data }, omitDuplicates: false);

                try
                {
                    subjectTitle = I18N.L10NWrapper(subjectTitle);
                    data = I18N.L10NWrapper(data);
                    _reportBuilder.AddHyperlink(ruleId, subjectTitle, href, data, false, target);
                }
                catch (Exception ex)
                {
                    Logger.Error("Error AddFindingHyperlink", ex);
                }
            }
        }

        public object GetReport(string reportName)
        {
            lock (_runtimeData.ThisLock)
            {
                // An empty name and the main report key both return the main report, the summary
                // key returns the summary, and any other name is looked up as a sub-report.
                if (String.IsNullOrEmpty(reportName)) return _reportBuilder.Report;

                if (reportName.Equals("__I18N_REPORTNAME_MAIN"))
                    return _reportBuilder.Report;
                if (reportName.Equals("__I18N_REPORTNAME_SUMMARY"))
                    return _reportBuilder.SummaryReport;

                return _reportBuilder.GetSubReport(reportName);
            }
        }

        /// <summary>
        /// The builder always writes its files first. With a storage, the trimmed report structure
        /// and the run's metadata are persisted. For new reporting, the XML and HTML files are then
        /// rebuilt from the stored context. Any failure there deletes the context from storage.
        /// </summary>
        public void Save()
        {
            lock (_runtimeData.ThisLock)
            {
                _reportBuilder.Save();

                // Report storage is optional.
                if (_reportStorage == null) return;

                try
                {
                    // The report is copied into an XDocument, so the trimming below never touches
                    // the builder's live XmlDocument.
                    var originalReport = XDocument.Parse(_reportBuilder.Report.OuterXml);

                    #region cut out trivial info

                    // Don't save all the stuff when not configured in the profile.
                    if (!Misc.BoolFromString(_profileData.Get<bool>("p_save_full_report_in_database", false)))
                    {
                        // Remove gropus or checks that are defined as non visible. This can happen when configuration filter are used in the profile.
                        originalReport.XPathSelectElements("//*[(local-name()='group' or local-name()='check') and @visible='false']").Remove();

                        // Remove all findings, result lists and results, because of meassures against redunancy.
                        originalReport.XPathSelectElements("//*[local-name()='findings' or local-name()='result' or (local-name()='results' and parent::group)]").Remove();
                    }

                    #endregion

                    // All roots get index 0 here, because only the finding ids of this
                    // invisible-only collection are used.
                    var findingGroups = new List<FindingGroup>();

                    foreach (var rootGroup in _profileData.GetRootGroups())
                    {
                        GetReportStructures(ref findingGroups, rootGroup, 0, true);
                    }

                    // Remove all finding groups that are not contained in the upper hierarchy tress
                    // to avoid redundancy. For example it can happen that some finding groups are in
                    // the database that were skipped due to configuration filter defined in the profile.
                    var generatedFindingGroups = findingGroups
                        .Select(group => group.FindingId)
                        .ToArray();

                    // The JobId comes from the context created in Initialize.
                    _reportStorage.RemoveFindingGroups(_reportContext.JobId, generatedFindingGroups);

                    var currentReportContext = _reportStorage.GetCurrentReportContext();

                    // For the "None" format, the application name becomes the job description;
                    // other formats store the application and sequence context values.
                    if (_reportBuilder.ProfileData.Format.Equals("None"))
                    {
                        currentReportContext.JobDescription = _reportBuilder.AppName;
                    }
                    else
                    {
                        currentReportContext.Application = _reportBuilder.GetContext("__I18N_RPT_APPLICATION");
                        currentReportContext.Sequence = _reportBuilder.GetContext("__I18N_RPT_SEQUENCE");
                    }

                    currentReportContext.ReportDescription = _reportBuilder.GetContext("__I18N_RPT_HEADER_DESCRIPTION");
                    currentReportContext.BasePath = Extension.GetVariable<string>("r_app_path");
                    currentReportContext.ReportPath = _reportBuilder.ReportFolder;
                    currentReportContext.Profile = Path.GetFileName(_reportBuilder.GetContext("__I18N_RPT_PROFILE_PATH"));
                    // The UTC time text is parsed with the default date format in the current
                    // culture and marked UTC. If the text does not match, the exception reaches
                    // the catch and the stored report is deleted.
                    currentReportContext.Created = DateTime.SpecifyKind(
                        DateTime.ParseExact(
                            _reportBuilder.GetContext("__I18N_RPT_DATETIME_UTC"),
                            Extension.GetDefaultDateTimeFormat(),
                            CultureInfo.CurrentCulture
                        ),
                        DateTimeKind.Utc
                    );
                    // Example: a runtime of "01:02:03" becomes 3,723,000 milliseconds.
                    currentReportContext.Runtime = (int)TimeSpan
                        .ParseExact(
                            _reportBuilder.GetContext("__I18N_RPT_RUNTIME"),
                            "hh\\:mm\\:ss",
                            CultureInfo.CurrentCulture.DateTimeFormat
                        )
                        .TotalMilliseconds;
                    currentReportContext.ReportStructure = originalReport.ToString();

                    // Adds up FindingCount for each result severity; for example, two groups with
                    // severity 2 and counts 3 and 4 give 7.
                    var severityCountMapping = currentReportContext.FindingGroups
                        .GroupBy(group => group.ResultSeverity)
                        .ToDictionary(
                            group => group.Key,
                            group => group.Sum(g => g.FindingCount)
                        );
                    // Every profile severity is listed in profile order, and a level that no group
                    // reached gets a count of 0.
                    currentReportContext.Severities = _profileData.Severities
                        .Select(s => new ReportSeverity
                        {
                            Level = s.Level,
                            Name = s.I18N,
                            Color = s.Color,
                            Count = severityCountMapping.TryGetValue(s.Level, out int count) ? count : 0
                        })
                        .ToList();

                    // Empty context values are left out. With the "," separator, a list such as
                    // "0001,,0002" is stored as ["0001","0002"].
                    AddAttributeIfNotEmpty(currentReportContext, "__I18N_RPT_TOTAL_FILES", _reportBuilder.GetContext("__I18N_RPT_TOTAL_FILES"));
                    AddAttributeIfNotEmpty(currentReportContext, "__I18N_RPT_TOTAL_FOLDERS", _reportBuilder.GetContext("__I18N_RPT_TOTAL_FOLDERS"));
                    AddAttributeIfNotEmpty(currentReportContext, "__I18N_RPT_TOTAL_SIZE", _reportBuilder.GetContext("__I18N_RPT_TOTAL_SIZE"));
                    AddAttributeIfNotEmpty(currentReportContext, "__I18N_RPT_TOTAL_PDF_FILES", _reportBuilder.GetContext("__I18N_RPT_TOTAL_PDF_FILES"));
                    AddAttributeIfNotEmpty(currentReportContext, "__I18N_RPT_TOTAL_PDF_PAGES", _reportBuilder.GetContext("__I18N_RPT_TOTAL_PDF_PAGES"));
                    AddAttributeIfNotEmpty(currentReportContext, "config_package_version", _reportBuilder.ConfigPackageVersion);
                    AddAttributeIfNotEmpty(currentReportContext, "system_version", _runtimeData.Get<string>("r_systemversion"));
                    AddAttributeIfNotEmpty(currentReportContext, "profile_version", _reportBuilder.ProfileData.ProfileVersion);
                    AddAttributeIfNotEmpty(currentReportContext, "profile_status", _reportBuilder.I18NProfileStatus);
                    AddAttributeIfNotEmpty(currentReportContext, "__I18N_RPT_LINK_URL_CUT_OFF", _reportBuilder.GetContext("__I18N_RPT_LINK_URL_CUT_OFF"));
                    AddAttributeIfNotEmpty(currentReportContext, "__I18N_REPORT_PRECEDINGSEQS", _reportBuilder.GetContext("__I18N_REPORT_PRECEDINGSEQS"), ",");
                    AddAttributeIfNotEmpty(currentReportContext, "__I18N_REPORT_REFERENCEDSEQS", _reportBuilder.GetContext("__I18N_REPORT_REFERENCEDSEQS"), ",");
                    AddAttributeIfNotEmpty(currentReportContext, "__I18N_REPORT_MISSINGSEQS", _reportBuilder.GetContext("__I18N_REPORT_MISSINGSEQS"), ",");
                    AddAttributeIfNotEmpty(currentReportContext, "__I18N_RPT_BRANDINGTEXT", _reportBuilder.GetContext("__I18N_RPT_BRANDINGTEXT"));
                    AddAttributeIfNotEmpty(currentReportContext, "__I18N_RPT_LICENSETEXT", _reportBuilder.GetContext("__I18N_RPT_LICENSETEXT"));
                    AddAttributeIfNotEmpty(currentReportContext, "__I18N_RPT_HEADER_TITLE", _reportBuilder.GetContext("__I18N_RPT_HEADER_TITLE"));
                    AddAttributeIfNotEmpty(currentReportContext, "__I18N_RPT_PROFILE_PATH", _reportBuilder.GetContext("__I18N_RPT_PROFILE_PATH"));
                    AddAttributeIfNotEmpty(currentReportContext, "main_report_file", Path.GetFileName(_reportBuilder.MainReportFileName));
                    AddAttributeIfNotEmpty(currentReportContext, "__I18N_RPT_STYLESHEET_MAIN", _reportBuilder._mainStylesheet);
                    // Each panel is stored as its XML string, which is the same form
                    // RestoreNewReport rebuilds when it restores a report.
                    currentReportContext.SetAttribute("panels", originalReport.XPathSelectElements("//panel").Select(xPanel => xPanel.ToString()).ToArray());
                    _reportStorage.Persist(currentReportContext, false);

                    // Classic reporting stops here and keeps the builder's files; the regenerated
                    // XML and HTML below exist only for new reporting.
                    if (_useClassicReporting) return;

                    // Severity names are taken from the profile in memory: saving the profile
                    // (files/profile.xml) rekeys its severities to new keys that only the saved
                    // file's resources hold, so the loaded resources would not know them.
                    XDocument xml = GenerateReport(currentReportContext, i18N => _profileData.Severities.FirstOrDefault(s => "i18n_severity_" + s.I18N == i18N)?.Name ?? I18N.L10N(i18N), _reportBuilder.GetContext("__I18N_RPT_USERNAME"));
                    // This overwrites the main XML file that the builder saved at the start of
                    // Save.
                    xml.Save(_reportBuilder.MainReportFileName);

                    // The main stylesheet is loaded from the Styles folder, with a resolver that
                    // uses the default credentials for anything the stylesheet includes, and the
                    // HTML is written with the stylesheet's own output settings.
                    var xmlUrlResolver = new XmlUrlResolver { Credentials = System.Net.CredentialCache.DefaultCredentials };
                    var xslTransform = new XslCompiledTransform();
                    var xsltPath = Path.Combine(Path.Combine(Config.ConfigPath, "Styles"), _reportBuilder._mainStylesheet);
                    xslTransform.Load(xsltPath, null, xmlUrlResolver);
                    using (XmlWriter writer = System.Xml.XmlWriter.Create(_reportBuilder.MainReportFileNameHtml, xslTransform.OutputSettings))
                    {
                        xslTransform.Transform(xml.CreateNavigator(), null, writer);
                    }
                }
                catch (Exception e)
                {
                    // The files the builder already saved stay on disk; only the stored report
                    // context is removed.
                    Logger.Warn("Error storing final results", e);
                    _reportStorage.Delete(_reportContext);
                }
            }
        }

        private void AddAttributeIfNotEmpty(ReportContext reportContext, string key, string value, string separator = null)
        {
            // Null or empty values never create an attribute, so missing context values leave no
            // empty keys in storage.
            if (string.IsNullOrEmpty(value)) return;

            string[] values = separator == null
                ? new[] { value }
                : value.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);

            reportContext.SetAttribute(key, values);
        }

        public string GetReportPath()
        {
            return _reportBuilder.ReportFolder;
        }

        public string GetMainXmlReportFileName()
        {
            return _reportBuilder.ReportPrefix + ".xml";
        }

        public string GetMainReportFilePath()
        {
            // The summary HTML is returned when its file exists; otherwise the path of the main
            // HTML built from the report prefix is returned.
            if (!string.IsNullOrEmpty(_reportBuilder.SummaryReportFileNameHtml) && File.Exists(_reportBuilder.SummaryReportFileNameHtml))
                return _reportBuilder.SummaryReportFileNameHtml;
            else
                return Path.Combine(_reportBuilder.ReportFolder, _reportBuilder.ReportPrefix + ".html");
        }
        #endregion

        public bool AddPanel(string panelId, string parentPanelId, string title, bool isExpanded, string fromXml = null)
        {
            title = I18N.L10NWrapper(title);
            // Only the title is localized; the panel ids and the XML passed along are forwarded
            // unchanged.
            return _reportBuilder.AddPanel(panelId, parentPanelId, title, isExpanded, fromXml);
        }

        public bool AddSection(string panelId, string sectionId, string title, string fromXml, string[] headers)
        {
            title = I18N.L10NWrapper(title);

            // Headers are localized in place, so a headers array passed by the caller is changed
            // too.
            for (int i = 0; i < headers.Length; i++)
            {
                headers[i] = I18N.L10NWrapper(headers[i]);
            }

            return _reportBuilder.AddSection(panelId, sectionId, title, fromXml, headers);
        }

        public bool AddSectionItems(string sectionId, bool borderTop, string[] items)
        {
            // The raw items are stored before localization, so storage gets the text as the
            // workflow wrote it.
            StoreAsAttribute(sectionId, items);

            for (int i = 0; i < items.Length; i++)
            {
                items[i] = I18N.L10NWrapper(items[i]);
            }

            return _reportBuilder.AddSectionItems(sectionId, borderTop, items);
        }

        /// <summary>
        /// Remembers the last non-empty admin key across calls, so a row with an empty key adds its
        /// value to the key above it.
        /// </summary>
        private string _tempLastAttributeKey;

        private void StoreAsAttribute(string sectionId, string[] items)
        {
            // Only two-column rows of the admin1 and admin2 sections, with a storage present,
            // become context attributes. Example: rows ["Application","X"] and then ["","Y"] store
            // Application as ["X","Y"] on top of any earlier values.
            if (_reportStorage != null && items.Length == 2 && (sectionId == "admin1" || sectionId == "admin2"))
            {
                // Strip styles (for example: [style=x]Application).
                var key = items[0].StartsWith("[style=") ? items[0].Substring(items[0].IndexOf(']') + 1) : items[0];
                // A value such as "[style=b]X" is stored as "X", the same way as the key.
                var value = items[1].StartsWith("[style=") ? items[1].Substring(items[1].IndexOf(']') + 1) : items[1];

                if (!string.IsNullOrEmpty(key)) _tempLastAttributeKey = key;

                // An empty value still updates the remembered key but adds nothing.
                if (string.IsNullOrEmpty(value)) return;

                _reportContext.TryGetAttribute(_tempLastAttributeKey, out var originalValues);

                _reportContext.SetAttribute(_tempLastAttributeKey, originalValues.Append(value).ToArray());
            }
        }

        public void EvaluateResults()
        {
            _reportBuilder.SetGroupResults(null); // (group) null: all groups
        }

        /// <summary>
        /// Collects the profile's severities by asking for levels 1, 2, 3 and so on until one is
        /// null, keyed by the level as text. It then adds the counts from the group's results
        /// element. Example: a severity with level "2" and count "5" adds 5 to level 2's Counter.
        /// </summary>
        public List<Severity> GetGroupResults(string groupId)
        {
            lock (_runtimeData.ThisLock)
            {
                // Init severity counters.
                Dictionary<string, Severity> severityCounters = new Dictionary<string, Severity>();
                Severity severity;
                int i = 1;
                while ((severity = _profileData.GetSeverity(i++)) != null)
                {
                    severityCounters.Add(severity.Level.ToString(), severity);
                }

                // If the group id is valid we try to locate the group in the report.
                // Otherwise we can return a default-completed list.
                XmlNode xmlNode = _reportBuilder.Report.SelectSingleNode(string.Format("//group[id='{0}']/results", groupId));
                // Unknown groups return the severity list without adding any counts.
                if (xmlNode == null)
                {
                    return severityCounters.Values.ToList();
                }

                foreach (XmlNode severityNode in xmlNode.SelectNodes("severity"))
                {
                    // A level in the report that the profile does not define throws
                    // KeyNotFoundException, because the dictionary only holds the profile's
                    // levels.
                    severityCounters[severityNode.Attributes["level"].Value].Counter += Convert.ToInt32(severityNode.Attributes["count"].Value);
                }

                return severityCounters.Values.ToList();
            }
        }

        /// <summary>
        /// Looks for a check with the id first and then for a group. The storage is told the item
        /// is complete even when neither is found in the XML report.
        /// </summary>
        public void MarkAsCompleted(string guid)
        {
            lock (_runtimeData.ThisLock)
            {
                var xn = _reportBuilder.Report.SelectSingleNode(String.Format("//check[id='{0}']", guid));

                if (xn != null)
                {
                    // Mark as completed
                    xn.Attributes["completed"].Value = "true";

                    // The neutral color #CCCCCC means no finding changed the result. It is
                    // replaced by the profile's default color, and checks also get the localized
                    // OK text.
                    if (xn.SelectSingleNode("result").Attributes["reportcolor"].Value.Equals("#CCCCCC"))
                    {
                        // Set result text for color 'green'
                        xn.SelectSingleNode("result").Attributes["reportcolor"].Value = _profileData.DefaultColor;
                        (xn as XmlElement).SetAttribute("ok_text", I18N.L10N("__I18N_RPT_TEXT_OK"));
                    }
                }
                else
                {
                    xn = _reportBuilder.Report.SelectSingleNode(String.Format("//group[id='{0}']", guid));

                    if (xn != null)
                    {
                        xn.Attributes["completed"].Value = "true";

                        if (xn.SelectSingleNode("results").Attributes["reportcolor"].Value.Equals("#CCCCCC"))
                        {
                            // Set result text for color 'green'
                            xn.SelectSingleNode("results").Attributes["reportcolor"].Value = _profileData.DefaultColor;
                        }
                    }

                }

                _reportStorage?.Complete(guid);
            }
        }

        /// <summary>
        /// Set in Initialize and replaced by RestoreReport; this is the context that
        /// StoreAsAttribute and RestoreNewReport write attributes to.
        /// </summary>
        private ReportContext _reportContext; // cache for added attributes
        /// <summary>
        /// Kept after ConnectToDatabase builds it to read the configuration path and database
        /// settings.
        /// </summary>
        private Connector _connector;

        /// <summary>
        /// Points the builder at the given folder for the time of the snapshot. It saves an
        /// unencrypted profile to files\profile.xml, saves the reporting, copies the original files
        /// folder, zips if asked, and then points the builder back unless keepNewLocation is set.
        /// </summary>
        public void SaveReportSnapshot(string path, bool keepXml, bool zipContent, bool keepNewLocation = false)
        {
            string reportFolder = _reportBuilder.ReportFolder;
            string reportSubFolder = _reportBuilder.ReportSubFolder;

            string profileSubFolder = "";
            // With no path, the snapshot is written into the current report folder and nothing is
            // copied.
            if (!string.IsNullOrEmpty(path))
            {
                profileSubFolder = Path.Combine(path, "files");
                if (!Directory.Exists(profileSubFolder)) Directory.CreateDirectory(profileSubFolder);

                _reportBuilder.ReportFolder = path;
                _reportBuilder.ReportSubFolder = Path.Combine(_reportBuilder.ReportFolder, "files");
            }

            try
            {
                // Encrypted profiles are never written into the snapshot, and a failed profile
                // save is ignored.
                if (!_profileData.IsEncrypted)
                {
                    _profileData.SaveProfile(Path.Combine(_reportBuilder.ReportFolder, "files\\profile.xml"), true, true, false);
                }
            }
            catch
            {
            }

            // The runtime's reporting entry saves the report, which at this point writes to the
            // redirected folder.
            _runtimeData.Reporting.Save();

            if (!string.IsNullOrEmpty(path))
            {
                DirectoryInfo reportDirInfo = new DirectoryInfo(reportSubFolder);

                if (reportDirInfo.Exists)
                {
                    if (!Directory.Exists(profileSubFolder)) Directory.CreateDirectory(profileSubFolder);
                    // Only files directly inside the original files folder are copied, and
                    // existing copies are overwritten.
                    foreach (var filePath in Directory.EnumerateFiles(reportDirInfo.FullName, "*", SearchOption.TopDirectoryOnly))
                    {
                        File.Copy(filePath, Path.Combine(profileSubFolder, new FileInfo(filePath).Name), true);
                    }
                }
            }

            if (zipContent)
            {
                // The archive is created inside whichever report folder is current, so with a path
                // it lands in the snapshot folder.
                ZipReports();
            }

            if (!string.IsNullOrEmpty(path) && !keepNewLocation)
            {
                // Both folders are set back, so later saves go to the original report location
                // again.
                _reportBuilder.ReportFolder = reportFolder;
                _reportBuilder.ReportSubFolder = reportSubFolder;
            }
        }

        /// <summary>
        /// Reloads a report folder written by SaveReportSnapshot into the current run: it
        /// reconnects or falls back to local storage, copies the folder into the report path, loads
        /// the main and summary XML, rebuilds the storage context for local storage, and deletes
        /// the source folder.
        /// </summary>
        public void RestoreReport(string path)
        {
            if (string.IsNullOrEmpty(path)) return;

            if (_reportStorage is ZalvaviaDataReportStorage)
            {
                try
                {
                    // For database storage, the job's saved context is loaded again. If that
                    // fails, an empty local storage takes its place and the context is rebuilt
                    // from the XML below.
                    _reportContext = _reportStorage.GetReportContext(_runtimeData.Get<string>("r_job_id", ""));
                }
                catch (Exception)
                {
                    _reportStorage = new LocalReportStorage();
                }
            }

            try
            {
                string selfReportPath = GetReportPath();
                // A trailing backslash on both paths makes the case-insensitive folder comparison
                // match, for example "C:\r" and "C:\r\".
                if (!path.EndsWith("\\")) path += "\\";
                if (!selfReportPath.EndsWith("\\")) selfReportPath += "\\";

                DirectoryInfo diSource = new DirectoryInfo(path);
                DirectoryInfo diDestination = new DirectoryInfo(selfReportPath);

                if (!diSource.FullName.ToLower().Equals(diDestination.FullName.ToLower()))
                {
                    // The folder is copied only when source and destination differ, so restoring
                    // in place leaves the files alone.
                    IO.CopyAll(diSource, diDestination);
                }
                string filepath = Path.Combine(_reportBuilder.ReportFolder, _reportBuilder.ReportPrefix + ".xml");
                _reportBuilder.Report.Load(filepath);

                // Only a local storage is filled from the XML; database storage already got its
                // context back from the database.
                if (_reportStorage is LocalReportStorage)
                {
                    RestoreNewReport(filepath);
                }

                var summaryReportXmlPath = Path.Combine(_reportBuilder.ReportFolder, _reportBuilder.ReportSummaryPrefix + ".xml");
                if (File.Exists(summaryReportXmlPath))
                {
                    _reportBuilder.SummaryReport.Load(summaryReportXmlPath);
                }

                try
                {
                    if (!diSource.FullName.ToLower().Equals(diDestination.FullName.ToLower())) // just delete the folder
                    {
                        // The source folder is removed only after a copy, so restoring in place
                        // never deletes the report itself.
                        Directory.Delete(path, true);
                    }
                }
                catch (Exception e)
                {
                    Logger.Info(GetReportPath());
                    Logger.Error(h => h("Could not delete old report folder (after restoring a snapshot) {0}", path), e);
                }
            }
            catch (Exception e)
            {
                Logger.Info(GetReportPath());
                Logger.Error(h => h("Could not restore report for suspended job:{0}", path), e);
            }
        }

        /// <summary>
        /// Rebuilds the local report context from the saved main XML: it copies context values
        /// except the listed run-specific ones, splitting them on commas so "a,b" becomes
        /// ["a","b"], stores the panels from the loaded report, and replays the findings of every
        /// group.
        /// </summary>
        private void RestoreNewReport(string fullReportFilePath)
        {
            using (var xmlReader = XmlReader.Create(fullReportFilePath))
            {
                var xmlReport = (Report)ReportSerializer.Deserialize(xmlReader);

                var attributesToSkip = new[]
                {
                    "__I18N_RPT_JOB_ID",
                    "__I18N_RPT_DATETIME_UTC",
                    "__I18N_RPT_DATETIME",
                    "__I18N_RPT_PROFILESTATUS",
                    "__I18N_RPT_PROFILE",
                    "__I18N_RPT_USERNAME",
                    "__I18N_RPT_SEQUENCE",
                    "__I18N_RPT_APP_PATH",
                    "__I18N_RPT_APPLICATION",
                    "__I18N_RPT_RUNTIME",
                    "__I18N_RPT_COPYRIGHT",
                    "__I18N_RPT_LOGO_BASE64",
                    "__I18N_RPT_FOLD_ALL",
                    "__I18N_RPT_UNFOLD_ALL",
                    "__I18N_RPT_TABLE_OF_CONTENT",
                    "__I18N_RPT_ADMINISTRATIVE_INFORMATION",
                    "__I18N_RPT_GROUPED_APPLICATION",
                    "__I18N_RPT_GENERAL_INFORMATION",
                    "__I18N_RPT_STRUCTURED_OVERVIEW",
                    "__I18N_RPT_DETAILS",
                    "__I18N_RPT_ADDITIONAL_INFORMATION",
                    "__I18N_RPT_OVERVIEW_START",
                    "__I18N_RPT_OVERVIEW_END",
                    "__I18N_RPT_SKIPPED",
                    "__I18N_RPT_APPENDIX"
                };

                // Skipped keys and empty values are not restored; the skipped keys are values the
                // new run fills in again itself.
                foreach (var item in xmlReport.Context.Where(i => !attributesToSkip.Contains(i.I18N) && !string.IsNullOrEmpty(i.Value)))
                {
                    _reportContext.SetAttribute(item.I18N, item.Value.Split(','));
                }

                // The panels come from the builder's already loaded report, not from the
                // deserialized one.
                XmlNodeList restoredPanels = _reportBuilder.Report.SelectNodes("//panel");
                if (restoredPanels != null)
                {
                    var restoredPanel = new List<string>();

                    for (int i = 0; i < restoredPanels.Count; i++)
                    {
                        restoredPanel.Add(restoredPanels.Item(i)?.OuterXml);
                    }

                    _reportContext.SetAttribute("panels", restoredPanel.ToArray());
                }

                foreach (ReportGroup child in xmlReport.Groups)
                {
                    ReadXmlReportGroup(child);
                }
            }
        }

        /// <summary>
        /// Completion is replayed through MarkAsCompleted, so the XML flags and the storage's
        /// completion state match again.
        /// </summary>
        private void ReadXmlReportGroup(ReportGroup xmlReportGroup)
        {
            if (xmlReportGroup.Completed) MarkAsCompleted(xmlReportGroup.Id);

            foreach (var xmlReportElement in xmlReportGroup.Elements)
            {
                switch (xmlReportElement)
                {
                    case ReportCheck check:
                        if (check.Completed) MarkAsCompleted(check.Id);

                        // Count the already restored findings to check if we forgot some findings.
                        var restoredFindingsCount = check.Findings.Subjects.Sum(reportSubject => RestoreReportFinding(check.Id, reportSubject));

                        // Checks if all findings have been stored. If not we add a finding with the delta
                        // to the overall count to give it a counter.
                        // All findings, that are already inserted do have counters but that are just few
                        // and we add this finding to provide the counter the last missing parts for the
                        // counter.
                        if (restoredFindingsCount != check.Findings.DeserializedCount)
                        {
                            var findingGroup = _reportStorage.GetFindingGroup(check.Id);
                            if (findingGroup == null)
                            {
                                Logger.WarnFormat("Activity '{0}' not found in the report context", check.Id);
                                // The break leaves the switch for this check only; the loop goes
                                // on with the next element.
                                break;
                            }

                            findingGroup.Findings.Add(new Finding
                            {
                                Subject = string.Empty,
                                Detail = string.Empty,
                                Count = check.Findings.DeserializedCount - restoredFindingsCount
                            });
                        }

                        break;
                    case ReportGroup group:
                        ReadXmlReportGroup(group);
                        break;
                }
            }
        }

        /// <summary>
        /// Turns each stored finding element into a Detail string. Its attributes become an
        /// "&lt;fx&gt;name=value,...&lt;/fx&gt;" prefix, so an element with raw="true" and the text
        /// "x" becomes "&lt;fx&gt;raw=true&lt;/fx&gt;x". It returns the total count added, or 0 on
        /// any failure.
        /// </summary>
        private int RestoreReportFinding(string ruleId, ReportSubject reportSubject)
        {
            try
            {
                if (_reportStorage == null) return 0;

                var findings = new List<Finding>();
                var findingDetails = new List<string>();

                foreach (var xelement in reportSubject.SerializableFindings)
                {
                    var attributes = string.Join(",", xelement.Attributes().Select(a => a.Name?.ToString() + "=" + a.Value));

                    if (!string.IsNullOrEmpty(attributes))
                    {
                        attributes = "<fx>" + attributes + "</fx>";
                    }

                    var reader = xelement.CreateReader();
                    reader.MoveToContent();

                    findingDetails.Add(attributes + reader.ReadInnerXml().Trim());
                }

                // Each finding counts 1, or 0 when the subject's count is 0, so info subjects add
                // nothing to the total.
                findings.AddRange(findingDetails.Select(findingDetail => new Finding
                {
                    Subject = reportSubject.Details,
                    Detail = findingDetail,
                    Count = reportSubject.Count == 0 ? 0 : 1
                }));

                var group = _reportStorage.GetFindingGroup(ruleId);
                if (group == null)
                {
                    Logger.WarnFormat("Activity '{0}' not found in the report context", ruleId);
                    return 0;
                }

                group.Findings.AddRange(findings);

                return findings.Sum(f => f.Count);
            }
            catch (Exception e)
            {
                Logger.WarnFormat("Could not restore finding for rule '{0}' with title '{1}' and data '{2}' in report context", e, ruleId, reportSubject.Details, string.Join("|", reportSubject.SerializableFindings));
            }

            return 0;
        }

        public void UpdateSeverity(string guid)
        {
            // The builder is updated even without a storage; the storage is changed only when the
            // activity exists and has a severity.
            _reportBuilder.UpdateSeverity(guid);

            if (_reportStorage == null) return;

            var severity = _profileData.GetActivity(guid)?.Severity;
            if (!severity.HasValue) return;

            _reportStorage.UpdateFindingGroupSeverity(guid, severity.Value);
        }

        /// <summary>
        /// Uses the builder's visibility rule, the same one StoreFindingInDatabase uses to skip
        /// invisible activities.
        /// </summary>
        public bool IsInvisible(IWorkflowItem item)
        {
            return _reportBuilder.IsInvisible(item);
        }

        private string ResolveVariables(string input)
        {
            return _runtimeData.ResolveVariables(input, false /*caseSensitive*/, 0/*depth*/);
        }
        #endregion
    }
}
