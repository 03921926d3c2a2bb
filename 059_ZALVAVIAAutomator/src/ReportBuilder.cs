/*
 * Builds the validation report in an in-memory XmlDocument during a run. Initialize must come
 * first: it fixes the report folder and file names and writes the context. It also writes an empty
 * tree of the profile's enabled groups and checks. The finding, panel and section methods then
 * find their nodes by XPath on id values and change them in place. Each check's finding count
 * lives in a count element under its findings. SetCheckResult colours the check and
 * SetGroupResults rolls the counts up per severity level. Save recomputes these totals and writes
 * the XML, the HTML, the sub reports and the summary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Common.Logging;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Builds the XML validation report while a profile runs: root eValidatorReport with the
    /// context items, panels, the top results and the groups and checks of the profile, each check
    /// with its result and its findings (subjects with finding rows). Save writes the XML and its
    /// HTML rendition (Styles\&lt;main stylesheet&gt;), the sub reports and the summary.
    /// </summary>
    public class ReportBuilder
    {
        /// <summary>
        /// The Lazy wrapper fetches the logger on first use, not when the type loads.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<ReportBuilder>);
        private static ILog Logger => LoggerLazy.Value;

        /// <summary>
        /// Every group's results and every check's result start with this grey. A check keeps it
        /// until SetCheckResult runs, and a group keeps it until SumGroupResults finds a level hit.
        /// </summary>
        private const string NotCompletedColor = "#CCCCCC";

        private readonly IWorkflowRuntimeData _runtimeData;
        private readonly Extension _extension;
        private readonly ILicenseData _licenseData;
        /// <summary>
        /// Holds one document per activity ReportName, built by AddToSubReport. Initialize clears
        /// it and Save writes each entry.
        /// </summary>
        private readonly Dictionary<string, XmlDocument> _subReports = new Dictionary<string, XmlDocument>();
        /// <summary>
        /// Null is stored as "", which makes CutOffPathInfo return every text unchanged.
        /// </summary>
        private string _appPath;
        /// <summary>
        /// Start of the run, used for the two date contexts and for the runtime that Save adds.
        /// </summary>
        private DateTime _startUtc;

        /// <summary>
        /// File name of the main stylesheet in Config.ConfigPath\Styles; the PDF rendition uses
        /// XSLFO_ followed by the same name.
        /// </summary>
        public string _mainStylesheet;

        /// <summary>
        /// Only stores its arguments. Report stays null until Initialize, and every report method
        /// dereferences it, so Initialize must run first.
        /// </summary>
        public ReportBuilder(IProfileData profileData, IWorkflowRuntimeData runtimeData, Extension extension, ILicenseData licenseData)
        {
            ProfileData = profileData;
            _runtimeData = runtimeData;
            _extension = extension;
            _licenseData = licenseData;
        }

        public IProfileData ProfileData { get; }
        public XmlDocument Report { get; private set; }
        public XmlDocument SummaryReport { get; private set; }
        public string ReportFolder { get; set; }
        public string ReportSubFolder { get; set; }
        public string ReportPrefix { get; private set; }
        public string ReportSummaryPrefix { get; private set; }
        /// <summary>
        /// Save rebuilds this path from ReportFolder and ReportPrefix, so a value set from outside
        /// is overwritten on saving.
        /// </summary>
        public string MainReportFileName { get; set; }
        public string MainReportFileNameHtml { get; private set; }
        public string SummaryReportFileNameHtml { get; private set; }
        public string AppName { get; private set; }
        public string ConfigPackageVersion { get; private set; }
        public string I18NProfileStatus { get; private set; }

        /// <summary>
        /// Sets up the report folder and an empty report holding the profile's enabled groups and
        /// checks, all not completed (grey).
        /// </summary>
        public void Initialize(string appPath, string sequence, string reportPath, string profileName, bool newReporting, TimeZoneInfo userTimeZoneInfo)
        {
            _startUtc = DateTime.UtcNow;
            // A null appPath becomes "", which turns off path cutting in CutOffPathInfo.
            _appPath = appPath ?? "";
            // Drops sub reports left over from an earlier run on the same builder.
            _subReports.Clear();

            ReportFolder = reportPath;
            // With r_create_datetime_folder each run reports into its own date-time subfolder,
            // which becomes r_report_path: the engine looks for earlier runs beside it and
            // removes it after a trigger run.
            if (_extension.GetVariable<bool>("r_create_datetime_folder", false))
            {
                // The folder name uses local time, while _startUtc is UTC.
                var folderName = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
                ReportFolder = Path.Combine(reportPath, folderName);
                // Finds a free name: if the folder exists, tries name_2, name_3 and so on, until
                // Directory.Exists is false.
                for (int i = 2; Directory.Exists(ReportFolder); i++)
                {
                    ReportFolder = Path.Combine(reportPath, folderName + "_" + i);
                }

                _extension.SetVariable("r_report_path", ReportFolder);
                // A second variable gives the same path with a trailing backslash.
                _extension.SetVariable("r_report_path_backslash", ReportFolder + "\\");
            }

            ReportSubFolder = Path.Combine(ReportFolder, "files");
            // CreateDirectory also creates ReportFolder and does nothing when the folders already
            // exist.
            Directory.CreateDirectory(ReportSubFolder);

            ReportPrefix = "__I18N_REPORT_REPORT_PREFIX".L10NEx("Report");
            ReportSummaryPrefix = "__I18N_REPORT_REPORTSUMMARY_PREFIX".L10NEx("ReportSummary");
            // The XML and HTML of the main report share the prefix as their base name. Save builds
            // the same two paths again.
            MainReportFileName = Path.Combine(ReportFolder, ReportPrefix + ".xml");
            MainReportFileNameHtml = Path.Combine(ReportFolder, ReportPrefix + ".html");
            // Stays null until Save actually writes a summary.
            SummaryReportFileNameHtml = null;
            // This one name goes both into the xml-stylesheet instruction and into
            // TransformToHtml, which reads it from Config.ConfigPath\Styles.
            _mainStylesheet = _extension.GetVariable<string>("p_report_stylesheet_main", "eValidator5MainReport.xslt");
            AppName = _extension.GetVariable<string>("r_app_name", "");
            ConfigPackageVersion = Config.GetAppSetting("config_package_version", "");
            // IsProtected_ZALVAVIA is tested before IsProtected_Custom, so a profile with both
            // flags gets the first key.
            I18NProfileStatus = ProfileData.IsProtected_ZALVAVIA ? "__I18N_PROFILE_PROTECTED" : ProfileData.IsProtected_Custom ? "__I18N_PROFILE_PROTECTED_CUSTOMER" : "__I18N_PROFILE_NOT_PROTECTED";

            SummaryReport = new XmlDocument();
            Report = new XmlDocument();
            Report.AppendChild(Report.CreateXmlDeclaration("1.0", Encoding.UTF8.HeaderName, "yes"));
            // The href is relative, so a viewer that opens the XML directly resolves the
            // stylesheet against the XML's own folder.
            Report.AppendChild(Report.CreateProcessingInstruction("xml-stylesheet", "type=\"text/xsl\" href=\"" + _mainStylesheet + "\""));
            Report.AppendChild(Report.CreateElement("eValidatorReport"));
            // The context is the first child of the root, and AddPanel relies on that: top-level
            // panels go after parent.FirstChild when no panel exists yet.
            Report.DocumentElement.AppendChild(Report.CreateElement("context"));

            var userName = _extension.GetVariable<string>("r_user_name", "");
            AddContext("__I18N_RPT_JOB_ID", _extension.GetVariable<string>("r_job_id", ""), true);
            // The UTC time uses the extension's default format in the current culture. The next
            // line uses the "G" pattern in the user's zone, or the machine's zone when none is
            // given.
            AddContext("__I18N_RPT_DATETIME_UTC", _startUtc.ToString(_extension.GetDefaultDateTimeFormat(), CultureInfo.CurrentCulture), true);
            AddContext("__I18N_RPT_DATETIME", TimeZoneInfo.ConvertTimeFromUtc(_startUtc, userTimeZoneInfo ?? TimeZoneInfo.Local).ToString("G"), true);
            AddContext("__I18N_RPT_PROFILE", profileName, true);
            AddContext("__I18N_RPT_PROFILE_PATH", ProfileData.FullName, true);
            AddContext("__I18N_RPT_PROFILESTATUS", I18N.L10N(I18NProfileStatus) + " - v" + ProfileData.ProfileVersion, true);
            // An empty r_user_name falls back to the Windows account name of the process.
            AddContext("__I18N_RPT_USERNAME", string.IsNullOrEmpty(userName) ? Environment.UserName : userName, true);
            AddContext("__I18N_RPT_APPLICATION", AppName, true);
            AddContext("__I18N_RPT_SEQUENCE", sequence, true);
            AddContext("__I18N_RPT_APP_PATH", _appPath, true);
            AddContext("__I18N_RPT_STYLESHEET_MAIN", _mainStylesheet, true);

            // These top results receive the totals over all top-level groups in SetGroupResults.
            var results = (XmlElement)Report.DocumentElement.AppendChild(Report.CreateElement("results"));
            AppendSeverities(results);

            foreach (var rootGroup in ProfileData.GetRootGroups())
            {
                // AppendGroup skips a disabled root group together with its whole subtree.
                AppendGroup(Report.DocumentElement, rootGroup);
            }

            // Fills the zero counts and a first verdict. With at least one severity configured and
            // no findings yet, this reads Passed. With no severities configured, it reads Failed.
            SetGroupResults(null);
        }

        /// <summary>
        /// Appends one severity element per configured level with count 0. It is used for the top
        /// results and for each group's results, so WriteCounts can later match counts by level.
        /// </summary>
        private void AppendSeverities(XmlElement results)
        {
            int i = 1;
            Severity severity;
            // Levels are read from 1 upward until the first missing one, as everywhere else.
            while ((severity = ProfileData.GetSeverity(i++)) != null)
            {
                var xSeverity = results.AppendChild(Report.CreateElement("severity"));
                xSeverity.Attributes.Append(Report.Attr("level", severity.Level.ToString()));
                xSeverity.Attributes.Append(Report.Attr("i18n", severity.Name));
                xSeverity.Attributes.Append(Report.Attr("name", I18N.L10N(severity.Name)));
                xSeverity.Attributes.Append(Report.Attr("reportcolor", severity.Color));
                xSeverity.Attributes.Append(Report.Attr("count", "0"));
            }
        }

        /// <summary>
        /// Recursive: composite children become nested group elements. Every other enabled child is
        /// cast to IWorkflowActivity, and the cast throws for any other type. A disabled item is
        /// left out together with everything under it.
        /// </summary>
        private void AppendGroup(XmlNode parent, IWorkflowCompositeItem group)
        {
            if (!group.IsEnabled) return;

            var xGroup = (XmlElement)parent.AppendChild(Report.CreateElement("group"));
            // Visibility is inherited: an item counts as invisible when it or any ancestor is, as
            // IsInvisible checks.
            xGroup.SetAttribute("visible", IsInvisible(group) ? "false" : "true");
            xGroup.SetAttribute("completed", "false");
            xGroup.SetAttribute("show_in_summary", group.ShowInSummary ? "true" : "false");
            xGroup.AppendChild(Report.Child("local_name", group.Name));
            xGroup.AppendChild(Report.Child("name", GetFullGroupName(group)));
            // Lookups such as //group[id=...] match this child element, not an attribute.
            xGroup.AppendChild(Report.Child("id", group.GUID));
            var results = (XmlElement)xGroup.AppendChild(Report.CreateElement("results"));
            results.SetAttribute("reportcolor", NotCompletedColor);
            AppendSeverities(results);

            foreach (var item in ProfileData.GetCompositeChildren(group))
            {
                if (!item.IsEnabled) continue;

                if (item is IWorkflowCompositeItem composite)
                {
                    AppendGroup(xGroup, composite);
                    continue;
                }

                var check = (IWorkflowActivity)item;
                var xCheck = (XmlElement)xGroup.AppendChild(Report.CreateElement("check"));
                xCheck.SetAttribute("visible", IsInvisible(check) ? "false" : "true");
                xCheck.SetAttribute("completed", "false");
                xCheck.AppendChild(Report.Child("description", check.Name));
                // LocateFindingsBlock and SetCheckResult find the check through this id element.
                xCheck.AppendChild(Report.Child("id", check.GUID));
                xCheck.AppendChild(Report.Child("help", I18N.L10N(check.ShortText)));
                xCheck.AppendChild(Report.Child("help_more", I18N.L10N(check.Help)));
                xCheck.AppendChild(Report.Child("help_references"));
                var result = (XmlElement)xCheck.AppendChild(Report.CreateElement("result"));
                result.SetAttribute("name", "");
                result.SetAttribute("i18n", "");
                result.SetAttribute("reportcolor", NotCompletedColor);
                // An empty level makes int.TryParse fail in SumGroupResults, so the check counts
                // toward no level until SetCheckResult sets one.
                result.SetAttribute("level", "");
                // Starts without a count element; AddToCount prepends one on the first finding.
                xCheck.AppendChild(Report.CreateElement("findings"));
            }
        }

        /// <summary>
        /// Joins the ancestor names, outermost first. Example: root "A", child "B", group "C" gives
        /// "A / B / C".
        /// </summary>
        private static string GetFullGroupName(IWorkflowItem group)
        {
            var name = group.Name;
            for (var parent = group.Parent; parent != null; parent = parent.Parent)
            {
                name = parent.Name + " / " + name;
            }

            return name;
        }

        /// <summary>
        /// An item is invisible when it or one of its parents is.
        /// </summary>
        public bool IsInvisible(IWorkflowItem item)
        {
            for (; item != null; item = item.Parent)
            {
                if (!item.IsVisible) return true;
            }

            return false;
        }

        #region context

        /// <summary>
        /// Sets a context item; with replace false an item that already has text is kept.
        /// </summary>
        public void AddContext(string i18n, string value, bool replace)
        {
            var context = Report.DocumentElement.SelectSingleNode("context");
            // An existing item is found by its i18n attribute. Its localized name is written only
            // when the item is created.
            var item = (XmlElement)context.SelectSingleNode(string.Format("item[@i18n='{0}']", i18n));
            if (item == null)
            {
                item = (XmlElement)context.AppendChild(Report.CreateElement("item"));
                item.SetAttribute("i18n", i18n);
                item.SetAttribute("name", I18N.L10N(i18n));
            }
            else if (!replace && !string.IsNullOrEmpty(item.InnerText))
            {
                return;
            }

            // Null becomes "", so a later call with replace false still fills the item, because
            // empty text is not kept.
            item.InnerText = value ?? "";
        }

        public string GetContext(string i18n)
        {
            // Returns "" both for a missing item and for an empty one.
            return Report.DocumentElement.SelectSingleNode(string.Format("context/item[@i18n='{0}']", i18n))?.InnerText ?? "";
        }

        #endregion

        #region findings

        public XmlNode LocateFindingsBlock(string ruleId)
        {
            // Searches the whole document and returns the findings of the first check with this
            // id, or null.
            return Report.SelectSingleNode(string.Format("//check[id='{0}']/findings", ruleId));
        }

        /// <summary>
        /// Removes the application path, also in its '\' form, from a text, so findings show paths
        /// relative to the application given in the context.
        /// </summary>
        public string CutOffPathInfo(string text)
        {
            // Example: _appPath "C:/App/" is trimmed to "C:/App" and gives the prefixes "C:/App\",
            // "C:/App/" and "C:\App\". The text "C:\App\docs\a.doc" becomes "docs\a.doc". Matching
            // ignores case, and the inner loop removes every occurrence.
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(_appPath)) return text;

            var appPath = _appPath.TrimEnd('\\', '/');
            foreach (var prefix in new[] { appPath + "\\", appPath + "/", appPath.Replace('/', '\\') + "\\" })
            {
                int index;
                while ((index = text.IndexOf(prefix, StringComparison.OrdinalIgnoreCase)) >= 0)
                {
                    text = text.Remove(index, prefix.Length);
                }
            }

            return text;
        }

        public string MakeURL(string text)
        {
            // Passes the text to the extension's MakeURL.
            return _extension.MakeURL(text);
        }

        /// <summary>
        /// Adds one subject row set to a check. An info subject carries an infoonly marker and does
        /// not count; a finding adds 1 to the check's count. With omitDuplicates, a call whose rows
        /// stand together, in order, under the same subject already is dropped. For a rule with a
        /// report name the data become the columns of one row, which also goes to that sub report.
        /// </summary>
        public void AddFinding(string ruleId, string subjectTitle, string[] data, bool isInfo, bool omitDuplicates = true, bool isRaw = false)
        {
            // A rule id that is not in the report is only logged, so the finding is lost without
            // an exception.
            var findings = LocateFindingsBlock(ruleId);
            if (findings == null)
            {
                Logger.WarnFormat("Activity '{0}' not found in the report", ruleId);
                return;
            }

            var activity = ProfileData.GetActivity(ruleId);
            var rows = new List<XmlElement>();
            // For a rule with a report name, the items become the columns of a single row, run
            // through MakeURL. Neither the items nor the subject title are path-cut here.
            // Otherwise each item becomes its own row after path cutting.
            if (!string.IsNullOrEmpty(activity?.ReportName))
            {
                var row = Report.CreateElement("finding");
                foreach (var item in data)
                {
                    row.AppendChild(Report.Child("column", MakeURL(item)));
                }

                rows.Add(row);
            }
            else
            {
                subjectTitle = CutOffPathInfo(subjectTitle);
                rows.AddRange(data.Select(item => CreateFindingRow(CutOffPathInfo(item), isRaw)));
            }

            // Subjects match on both title and info flag, so an info subject and a finding subject
            // with the same title stay separate.
            var subject = FindSubject(findings, subjectTitle, isInfo);
            // Example: existing rows a, b, c; new rows b, c stand together, so the call is dropped
            // and the count is unchanged. New rows a, c are not adjacent, so they are added. When
            // data is empty, no check is made.
            if (omitDuplicates && subject != null && rows.Count > 0 && StandTogether(subject.SelectNodes("finding").Cast<XmlNode>().Select(f => f.OuterXml).ToList(), rows.Select(row => row.OuterXml).ToList()))
            {
                return;
            }

            subject = subject ?? AppendSubject(findings, subjectTitle, isInfo);
            foreach (var row in rows)
            {
                subject.AppendChild(row);
                // Only the report-name branch feeds the sub report, and that branch holds exactly
                // one row.
                if (!string.IsNullOrEmpty(activity?.ReportName)) AddToSubReport(activity.ReportName, subjectTitle, row);
            }

            if (!isInfo)
            {
                // Adds 1 per call, not per row. Three data items give three rows but raise the
                // count by 1. Empty data still creates the subject and adds 1.
                AddToCount(findings, 1);
                SetCheckResult(ruleId);
            }
        }

        /// <summary>
        /// True when the rows stand in the standing rows together, one after the other.
        /// </summary>
        internal static bool StandTogether(List<string> standing, List<string> rows)
        {
            // Tries every start where the new rows fit: 3 standing rows and 2 new rows give starts
            // 0 and 1. If there are more new rows than standing ones, the range is empty and the
            // result is false. With no new rows, All is true for any start, which is why
            // AddFinding checks rows.Count first.
            return Enumerable.Range(0, Math.Max(0, standing.Count - rows.Count + 1)).Any(start => rows.Select((row, i) => row == standing[start + i]).All(same => same));
        }

        /// <summary>
        /// Appends one finding holding a link element, with no duplicate check and no path cutting.
        /// A null target is written as "".
        /// </summary>
        public void AddHyperlink(string ruleId, string subjectTitle, string href, string data, bool isInfo, string target)
        {
            var findings = LocateFindingsBlock(ruleId);
            if (findings == null)
            {
                Logger.WarnFormat("Activity '{0}' not found in the report", ruleId);
                return;
            }

            var subject = FindSubject(findings, subjectTitle, isInfo) ?? AppendSubject(findings, subjectTitle, isInfo);
            var link = Report.Child("link", data, Report.Attr("href", href), Report.Attr("target", target ?? ""));
            subject.AppendChild(Report.CreateElement("finding")).AppendChild(link);

            if (!isInfo)
            {
                AddToCount(findings, 1);
                SetCheckResult(ruleId);
            }
        }

        /// <summary>
        /// Replaces the rows of the finding subject and changes the check's count by
        /// findingsCounterUpdate.
        /// </summary>
        public void UpdateFinding(string ruleId, string subjectTitle, int findingsCounterUpdate, string[] data)
        {
            var findings = LocateFindingsBlock(ruleId);
            if (findings == null) return;

            // Only the non-info subject is replaced. The new one is appended at the end of the
            // findings, after any other subjects.
            var subject = FindSubject(findings, subjectTitle, false);
            subject?.ParentNode.RemoveChild(subject);
            subject = AppendSubject(findings, subjectTitle, false);
            foreach (var item in data)
            {
                subject.AppendChild(CreateFindingRow(CutOffPathInfo(item), false));
            }

            // The change may be negative and nothing clamps it. When the count drops to 0 or
            // below, SetCheckResult leaves the earlier result colour as it is.
            AddToCount(findings, findingsCounterUpdate);
            SetCheckResult(ruleId);
        }

        /// <summary>
        /// Like UpdateFinding for the info subject with this title, but no count changes and no
        /// result changes.
        /// </summary>
        public void UpdateInfo(string ruleId, string subjectTitle, string[] data)
        {
            var findings = LocateFindingsBlock(ruleId);
            if (findings == null) return;

            var subject = FindSubject(findings, subjectTitle, true);
            subject?.ParentNode.RemoveChild(subject);
            subject = AppendSubject(findings, subjectTitle, true);
            foreach (var item in data)
            {
                subject.AppendChild(CreateFindingRow(CutOffPathInfo(item), false));
            }
        }

        /// <summary>
        /// Gives the check the result of its rule's current severity once it has findings.
        /// </summary>
        public void UpdateSeverity(string guid)
        {
            SetCheckResult(guid);
        }

        /// <summary>
        /// Takes the severity of the rule's activity. Nothing changes while the check is missing,
        /// the severity is unknown or the check has no counted findings. So a check with only info
        /// subjects stays grey and counts toward no level.
        /// </summary>
        private void SetCheckResult(string ruleId)
        {
            var check = Report.SelectSingleNode(string.Format("//check[id='{0}']", ruleId));
            var severity = ProfileData.GetSeverity(ProfileData.GetActivity(ruleId)?.Severity ?? 0);
            if (check == null || severity == null || GetCount(check.SelectSingleNode("findings")) <= 0) return;

            var result = (XmlElement)check.SelectSingleNode("result");
            result.SetAttribute("level", severity.Level.ToString());
            result.SetAttribute("i18n", severity.Name);
            result.SetAttribute("name", I18N.L10N(severity.Name));
            result.SetAttribute("reportcolor", severity.Color);
        }

        private XmlElement FindSubject(XmlNode findings, string subjectTitle, bool isInfo)
        {
            // A null title is compared as "", as AppendSubject stores it.
            return findings.SelectNodes("subject").Cast<XmlElement>()
                .FirstOrDefault(s => (s.SelectSingleNode("details")?.InnerText ?? "") == (subjectTitle ?? "") && (s.SelectSingleNode("infoonly") != null) == isInfo);
        }

        private XmlElement AppendSubject(XmlNode findings, string subjectTitle, bool isInfo)
        {
            var subject = (XmlElement)findings.AppendChild(Report.CreateElement("subject"));
            subject.AppendChild(Report.Child("details", subjectTitle ?? ""));
            // The empty infoonly element is the marker that FindSubject tests for.
            if (isInfo) subject.AppendChild(Report.CreateElement("infoonly"));
            return subject;
        }

        /// <summary>
        /// A row as the report format has it: raw text is parsed as markup (raw="true"), a leading
        /// &lt;fx&gt;name=value,...&lt;/fx&gt; becomes attributes, &lt;column&gt; markup is kept.
        /// </summary>
        private XmlElement CreateFindingRow(string item, bool isRaw)
        {
            var row = Report.CreateElement("finding");
            item = item ?? "";

            if (item.StartsWith("<fx>") && item.Contains("</fx>"))
            {
                var end = item.IndexOf("</fx>", StringComparison.Ordinal);
                foreach (var pair in item.Substring(4, end - 4).Split(','))
                {
                    var nameValue = pair.Split('=');
                    if (nameValue.Length < 2) continue;
                    if (nameValue[0] == "raw" && nameValue[1] == "true") isRaw = true;
                    row.SetAttribute(nameValue[0], nameValue[1]);
                }

                item = item.Substring(end + 5);
            }

            // Text that will not parse as markup, even after MakeStringXmlCompliant, falls through
            // to plain text. A raw row keeps raw="true" in that case.
            if (isRaw || item.StartsWith("<column>"))
            {
                if (isRaw) row.SetAttribute("raw", "true");
                try
                {
                    row.InnerXml = XmlHelper.MakeStringXmlCompliant(item);
                    return row;
                }
                catch (XmlException)
                {
                    // not markup after all: kept as text
                }
            }

            row.InnerText = item;
            return row;
        }

        private int GetCount(XmlNode findings)
        {
            // A missing findings node, a missing count or non-numeric text all give 0.
            int.TryParse(findings?.SelectSingleNode("count")?.InnerText, out int count);
            return count;
        }

        private void AddToCount(XmlNode findings, int delta)
        {
            // Prepending keeps the count in front of all subjects.
            var count = findings.SelectSingleNode("count") ?? findings.PrependChild(Report.CreateElement("count"));
            count.InnerText = (GetCount(findings) + delta).ToString();
        }

        /// <summary>
        /// Creates the sub report the first time a name is used. Rows are grouped under a subject
        /// by title, and ImportNode copies each row into the other document, so the main report
        /// keeps its own node.
        /// </summary>
        private void AddToSubReport(string reportName, string subjectTitle, XmlElement row)
        {
            if (!_subReports.TryGetValue(reportName, out var subReport))
            {
                subReport = new XmlDocument();
                subReport.AppendChild(subReport.CreateXmlDeclaration("1.0", Encoding.UTF8.HeaderName, "yes"));
                var root = subReport.AppendChild(subReport.CreateElement("auxrpt"));
                root.Attributes.Append(subReport.Attr("type", "report"));
                root.Attributes.Append(subReport.Attr("title", I18N.L10N(reportName)));
                _subReports.Add(reportName, subReport);
            }

            var subject = subReport.DocumentElement.SelectNodes("subject").Cast<XmlNode>().FirstOrDefault(s => s.SelectSingleNode("details")?.InnerText == (subjectTitle ?? ""));
            if (subject == null)
            {
                subject = subReport.DocumentElement.AppendChild(subReport.CreateElement("subject"));
                subject.AppendChild(subReport.Child("details", subjectTitle ?? ""));
            }

            subject.AppendChild(subReport.ImportNode(row, true));
        }

        public object GetSubReport(string reportName)
        {
            // Returns the XmlDocument typed as object, or null for an unknown name.
            return _subReports.TryGetValue(reportName, out var subReport) ? subReport : null;
        }

        #endregion

        #region panels

        public bool AddPanel(string panelId, string parentPanelId, string title, bool isExpanded, string fromXml = null)
        {
            // The panel is searched across the whole report. An existing panel is never moved or
            // rebuilt; only its title and expanded state change.
            var panel = (XmlElement)Report.SelectSingleNode(string.Format("//panel[@id='{0}']", panelId));
            if (panel == null)
            {
                XmlNode parent = string.IsNullOrEmpty(parentPanelId) ? null : Report.SelectSingleNode(string.Format("//panel[@id='{0}']", parentPanelId));
                // An unknown or empty parent id puts the panel at the top level.
                parent = parent ?? Report.DocumentElement;

                if (string.IsNullOrEmpty(fromXml))
                {
                    panel = Report.CreateElement("panel");
                    panel.SetAttribute("id", panelId);
                    panel.AppendChild(Report.CreateElement("title"));
                }
                else
                {
                    var xmlFromString = new XmlDocument();
                    xmlFromString.LoadXml(fromXml);
                    // The root of fromXml becomes the panel. panelId overrides its id only when
                    // given, and a title is added in first place when the markup has none.
                    panel = (XmlElement)Report.ImportNode(xmlFromString.DocumentElement, true);
                    if (!string.IsNullOrEmpty(panelId)) panel.SetAttribute("id", panelId);
                    if (panel.SelectSingleNode("title") == null) panel.PrependChild(Report.CreateElement("title"));
                }

                // Sibling panels are kept in id order, after the context (or the parent's title).
                var next = parent.SelectNodes("panel").Cast<XmlElement>().FirstOrDefault(p => string.CompareOrdinal(panelId, p.GetAttribute("id")) < 0);
                // Example: with sibling ids "a" and "c", "b" goes before "c", and "d" goes after
                // the last panel. With no sibling it goes after parent.FirstChild, which is the
                // context at the top level.
                var last = parent.SelectNodes("panel").Cast<XmlNode>().LastOrDefault() ?? parent.FirstChild;
                if (next != null) parent.InsertBefore(panel, next);
                else parent.InsertAfter(panel, last);
            }

            // The title is written when one is given, or when the panel is not from XML, where
            // null gives "". So a call without a title clears the title of a panel that was not
            // built from XML, but keeps the title in fromXml markup.
            if (!string.IsNullOrEmpty(title) || string.IsNullOrEmpty(fromXml))
            {
                panel.SelectSingleNode("title").InnerText = title ?? "";
            }

            // Written as "true" or "false" in lower case.
            panel.SetAttribute("is_expanded", isExpanded.ToString().ToLower());
            return true;
        }

        public bool AddSection(string panelId, string sectionId, string title, string fromXml, string[] headers)
        {
            var panel = Report.SelectSingleNode(string.Format("//panel[@id='{0}']", panelId));
            if (panel == null)
            {
                // A missing panel is created at the top level, collapsed, with the section's title
                // as its title.
                AddPanel(panelId, null, title, false);
                panel = Report.SelectSingleNode(string.Format("//panel[@id='{0}']", panelId));
            }

            // The section id is looked up in the whole report, so an existing section elsewhere is
            // only retitled, and only with a non-empty title.
            var section = (XmlElement)Report.SelectSingleNode(string.Format("//section[@id='{0}']", sectionId));
            if (section != null)
            {
                if (!string.IsNullOrEmpty(title)) section.SelectSingleNode("title").InnerText = title;
                return true;
            }

            if (string.IsNullOrEmpty(fromXml))
            {
                section = Report.CreateElement("section");
                section.SetAttribute("id", sectionId);
                section.AppendChild(Report.Child("title", title ?? ""));
                // The first table row holds the header cells. AddSectionItems appends the data
                // rows after it.
                var tr = section.AppendChild(Report.CreateElement("table")).AppendChild(Report.CreateElement("tr"));
                foreach (var header in headers ?? new string[0])
                {
                    tr.AppendChild(CreateCell("th", header));
                }
            }
            else
            {
                var xmlFromString = new XmlDocument();
                xmlFromString.LoadXml(fromXml);
                section = (XmlElement)Report.ImportNode(xmlFromString.DocumentElement, true);
                if (!string.IsNullOrEmpty(sectionId)) section.SetAttribute("id", sectionId);
            }

            // Sections are kept in ordinal id order inside the panel, like panels among their
            // siblings. A section with no larger id after it goes at the end.
            var next = panel.SelectNodes("section").Cast<XmlElement>().FirstOrDefault(s => string.CompareOrdinal(sectionId, s.GetAttribute("id")) < 0);
            if (next != null) panel.InsertBefore(section, next);
            else panel.AppendChild(section);
            return true;
        }

        /// <summary>
        /// Appends one row to the section's table; false when there is no such section.
        /// </summary>
        public bool AddSectionItems(string sectionId, bool borderTop, string[] items)
        {
            // Looks for the table directly under the section, which a fromXml section might not
            // have.
            var table = Report.SelectSingleNode(string.Format("//section[@id='{0}']/table", sectionId));
            if (table == null) return false;

            var tr = (XmlElement)table.AppendChild(Report.CreateElement("tr"));
            // The attribute is set only when true, never as "false".
            if (borderTop) tr.SetAttribute("border_top", "true");
            foreach (var item in items)
            {
                tr.AppendChild(CreateCell("td", item));
            }

            return true;
        }

        /// <summary>
        /// A "[style=...]" prefix becomes the cell's style attribute.
        /// </summary>
        private XmlElement CreateCell(string name, string text)
        {
            // Example: "[style=color:red]Text" gives style "color:red" and the text "Text"; 7 is
            // the length of "[style=".
            var cell = Report.CreateElement(name);
            text = text ?? "";
            if (text.StartsWith("[style=") && text.Contains("]"))
            {
                cell.SetAttribute("style", text.Substring(7, text.IndexOf(']') - 7));
                text = text.Substring(text.IndexOf(']') + 1);
            }

            cell.InnerText = text;
            return cell;
        }

        #endregion

        #region results

        /// <summary>
        /// Sums the finding counts per severity level into each group's results (the colour of the
        /// highest level hit), and with groupId null also the top results and the verdict.
        /// </summary>
        public void SetGroupResults(string groupId)
        {
            // With no id, the top-level groups are summed. With an id, every group with that id
            // anywhere is summed, its nested groups included, but its ancestors and the top
            // results are not rewritten.
            var groups = string.IsNullOrEmpty(groupId)
                ? Report.DocumentElement.SelectNodes("group")
                : Report.SelectNodes(string.Format("//group[id='{0}']", groupId));

            var totals = new Dictionary<int, int>();
            foreach (XmlElement group in groups)
            {
                foreach (var count in SumGroupResults(group))
                {
                    // The totals are only used on the path with no id, below.
                    totals[count.Key] = (totals.TryGetValue(count.Key, out int total) ? total : 0) + count.Value;
                }
            }

            if (!string.IsNullOrEmpty(groupId)) return;

            var results = (XmlElement)Report.DocumentElement.SelectSingleNode("results");
            var hit = WriteCounts(results, totals);
            var levels = results.SelectNodes("severity").Cast<XmlElement>().Select(s => int.Parse(s.GetAttribute("level"))).ToList();

            // The top colour comes from the highest level hit, or the profile's default colour
            // when nothing was hit.
            results.SetAttribute("reportcolor_toplevel", hit?.GetAttribute("reportcolor") ?? ProfileData.DefaultColor);
            results.SetAttribute("report_result_ok_color", ProfileData.DefaultColor);
            results.SetAttribute("report_result_ok", "false");
            // Failed when the highest configured level was hit (or none is configured), warnings
            // for any other level above 1, else passed.
            if (!levels.Any() || (hit != null && int.Parse(hit.GetAttribute("level")) == levels.Max()))
            {
                results.SetAttribute("report_result_text", "__I18N_RPT_RESULT_TEXT_FAILED".L10NEx("Failed"));
            }
            else if (hit != null && int.Parse(hit.GetAttribute("level")) > 1)
            {
                results.SetAttribute("report_result_text", "__I18N_RPT_RESULT_TEXT_WARNINGS".L10NEx("Warnings"));
            }
            else
            {
                results.SetAttribute("report_result_text", "__I18N_RPT_RESULT_TEXT_PASSED".L10NEx("Passed"));
                results.SetAttribute("report_result_ok", "true");
            }
        }

        /// <summary>
        /// Depth first: each nested group writes its own results before its counts are added into
        /// the parent's. Checks count only after SetCheckResult has given them a level.
        /// </summary>
        private Dictionary<int, int> SumGroupResults(XmlElement group)
        {
            var counts = new Dictionary<int, int>();
            foreach (XmlElement child in group.ChildNodes.OfType<XmlElement>())
            {
                if (child.Name == "group")
                {
                    foreach (var count in SumGroupResults(child))
                    {
                        counts[count.Key] = (counts.TryGetValue(count.Key, out int c) ? c : 0) + count.Value;
                    }
                }
                else if (child.Name == "check" && int.TryParse(((XmlElement)child.SelectSingleNode("result")).GetAttribute("level"), out int level))
                {
                    counts[level] = (counts.TryGetValue(level, out int c) ? c : 0) + GetCount(child.SelectSingleNode("findings"));
                }
            }

            var results = (XmlElement)group.SelectSingleNode("results");
            var hit = WriteCounts(results, counts);
            // A group with no level hit keeps its earlier colour, which is grey after Initialize.
            if (hit != null) results.SetAttribute("reportcolor", hit.GetAttribute("reportcolor"));
            return counts;
        }

        /// <summary>
        /// Writes the counts into the severity elements; returns the highest level with a count.
        /// </summary>
        private static XmlElement WriteCounts(XmlElement results, Dictionary<int, int> counts)
        {
            XmlElement hit = null;
            foreach (XmlElement severity in results.SelectNodes("severity"))
            {
                // A level with no entry in counts is written as 0.
                counts.TryGetValue(int.Parse(severity.GetAttribute("level")), out int count);
                severity.SetAttribute("count", count.ToString());
                // The comparison uses the level value, not the element order, so the highest level
                // with a count wins wherever it stands.
                if (count > 0 && (hit == null || int.Parse(severity.GetAttribute("level")) >= int.Parse(hit.GetAttribute("level")))) hit = severity;
            }

            return hit;
        }

        #endregion

        #region save

        /// <summary>
        /// Writes the report into the current report folder: the main XML and HTML, the sub
        /// reports into the files folder and, when groups are shown in the summary, the summary
        /// report.
        /// </summary>
        public void Save()
        {
            // The runtime is measured from Initialize, and replace true overwrites the value of an
            // earlier Save.
            AddContext("__I18N_RPT_RUNTIME", (DateTime.UtcNow - _startUtc).ToString(@"hh\:mm\:ss"), true);
            SetGroupResults(null);

            // ReportFolder can be set from outside, so the folders and file paths are built again
            // from its current value.
            Directory.CreateDirectory(ReportSubFolder);
            MainReportFileName = Path.Combine(ReportFolder, ReportPrefix + ".xml");
            MainReportFileNameHtml = Path.Combine(ReportFolder, ReportPrefix + ".html");
            Report.Save(MainReportFileName);
            // A failed HTML transform is only logged and the save goes on.
            TransformToHtml(Report, MainReportFileNameHtml);

            foreach (var subReport in _subReports)
            {
                // Each sub report is named after its report name, passed through
                // IO.MakeValidFileOrFolderName, in the files subfolder.
                subReport.Value.Save(Path.Combine(ReportSubFolder, IO.MakeValidFileOrFolderName(subReport.Key) + ".xml"));
            }

            SummaryReport = (XmlDocument)Report.CloneNode(true);
            // Only direct children of the root are filtered. Nested groups stay inside a shown
            // parent, and the copied top results still hold the totals of the full report.
            foreach (XmlNode group in SummaryReport.DocumentElement.SelectNodes("group[not(@show_in_summary='true')]"))
            {
                SummaryReport.DocumentElement.RemoveChild(group);
            }

            // With no group left, no summary file is written, and SummaryReportFileNameHtml keeps
            // its earlier value.
            if (SummaryReport.DocumentElement.SelectSingleNode("group") != null)
            {
                SummaryReport.Save(Path.Combine(ReportFolder, ReportSummaryPrefix + ".xml"));
                SummaryReportFileNameHtml = Path.Combine(ReportFolder, ReportSummaryPrefix + ".html");
                TransformToHtml(SummaryReport, SummaryReportFileNameHtml);
            }
        }

        private void TransformToHtml(XmlDocument report, string htmlFile)
        {
            try
            {
                // The main stylesheet is used for the summary too, read from the configuration's
                // Styles folder rather than from the report folder.
                report.TransformToHtml(htmlFile, Path.Combine(Config.ConfigPath, "Styles", _mainStylesheet));
            }
            catch (Exception e)
            {
                Logger.Error(I18N.L10N("__I18N_REPORT_EXCEPTION") + " " + htmlFile, e);
            }
        }

        #endregion
    }
}
