/*
 * Builds a job's report model from stored job data: attribute values, a flat list of finding
 * groups linked by parent ids, and the severity levels in use. ReportContext holds that data, and
 * GenerateXmlReport turns it into an XmlReport.Report. It localizes every label through a
 * caller-supplied localize function. It can optionally read rule help texts from a criteria XML
 * file. ProcessFindingGroupChildren walks the finding groups recursively from the root and totals
 * finding counts per severity up to the top level, which decides the overall Passed, Warnings or
 * Failed verdict.
 */
using Zalvavia.JobManagementServices.Report.Contracts.v1.Utils;
using Zalvavia.JobManagementServices.Report.Contracts.v1.XmlReport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Zalvavia.JobManagementServices.Report.Contracts.v1
{
    public class ReportContext
    {
        public string JobId { get; set; }
        public string TranslationContext { get; set; }
        public int TranslationRevision { get; set; }
        public string Application { get; set; }
        public string Sequence { get; set; }
        public string JobDescription { get; set; }
        public string ReportDescription { get; set; }
        public string BasePath { get; set; }
        public string ReportPath { get; set; }
        public DateTimeOffset? Created { get; set; }
        /// <summary>
        /// Reads Created converted to UTC. The setter keeps only the ticks of the given value and
        /// labels them as UTC whatever its Kind was, so a value set here always gets a zero offset.
        /// </summary>
        public DateTime? CreatedUtc
        {
            get { return Created?.UtcDateTime; }
            set
            {
                Created = value.HasValue
                    ? new DateTimeOffset(new DateTime(value.Value.Ticks, DateTimeKind.Utc))
                    : default(DateTimeOffset?);
            }
        }
        public int Runtime { get; set; }
        public string Profile { get; set; }
        public int? UserId { get; set; }
        public string ResultOkColor { get; set; }
        public string ReportStructure { get; set; }
        public List<FindingGroup> FindingGroups { get; set; } = new List<FindingGroup>();
        public List<ReportAttributeValue> AttributeValues { get; set; } = new List<ReportAttributeValue>();
        public List<ReportSeverity> Severities { get; set; } = new List<ReportSeverity>();

        /// <summary>
        /// Rebuilt on every access, grouping AttributeValues by key with each key's values ordered
        /// by Index. For example, entries (k,1,"b") and (k,0,"a") give k → ["a","b"].
        /// </summary>
        public IReadOnlyDictionary<string, string[]> Attributes
            => AttributeValues.GroupBy(attribute => attribute.Key)
                .ToDictionary(
                    group => group.Key,
                    group => group
                        .OrderBy(attribute => attribute.Index)
                        .Select(attribute => attribute.Value)
                        .ToArray()
                );

        /// <summary>
        /// On a missing key, values is an empty array rather than null and the method returns
        /// false.
        /// </summary>
        public bool TryGetAttribute(string key, out string[] values)
        {
            values = AttributeValues
                .Where(attribute => attribute.Key == key)
                .OrderBy(attribute => attribute.Index)
                .Select(attribute => attribute.Value)
                .ToArray();

            return values.Any();
        }

        /// <summary>
        /// Replaces every value stored for the key. New entries get indexes 0..n-1 and the JobId
        /// current at call time, and an empty array simply removes the key.
        /// </summary>
        public void SetAttribute(string key, string[] values)
        {
            AttributeValues.RemoveAll(attribute => attribute.Key == key);

            for (int i = 0; i < values.Length; i++)
            {
                AttributeValues.Add(new ReportAttributeValue
                {
                    JobId = JobId,
                    Key = key,
                    Index = i,
                    Value = values[i]
                });
            }
        }

        /// <summary>
        /// Returns true only if at least one value existed for the key.
        /// </summary>
        public bool RemoveAttribute(string key)
            => AttributeValues.RemoveAll(attribute => attribute.Key == key) > 0;

        /// <summary>
        /// localize is expected to return its key unchanged when no translation exists; the helpers
        /// below treat that echo as "missing". The result verdict is set after the group tree has
        /// been processed.
        /// </summary>
        public XmlReport.Report GenerateXmlReport(string criteriaFilePath, string userName, Func<string, string> localize, string base64Logo = null, TimeZoneInfo userTimeZoneInfo = null)
        {
            // Per-severity template with zero counts. Name and I18N both hold the localized name.
            var reportSeverities = Severities.Select(s => new XmlReportSeverity
            {
                Level = s.Level,
                I18N = localize("i18n_severity_" + s.Name),
                Name = localize("i18n_severity_" + s.Name),
                Color = s.Color,
                Count = 0
            }).ToList();

            // Each group level deep-clones this template, so counting in one group never touches
            // another group's totals.
            var emptyGroupResults = new GroupResults
            {
                DefaultColor = ResultOkColor,
                Severities = reportSeverities
            };

            XDocument rules = null;
            var infoTypes = new Dictionary<string, string>();
            if (criteriaFilePath != null)
            {
                // ToDictionary throws if two infoType elements share the same type value. Their
                // texts later label the problem and action sections of rule help.
                rules = XDocument.Load(criteriaFilePath);
                infoTypes = rules
                    .XPathSelectElements("//infoType")
                    .ToDictionary(
                        infoType => infoType.Attribute("type")?.Value,
                        infoType => infoType.Value
                    );
            }

            // Builds "status - vversion", e.g. status "released" and version "3" give "released -
            // v3". With only a version present it starts with " - v". Only the first value of each
            // attribute is used.
            var profileVersionLabel = string.Empty;
            if (Attributes.TryGetValue("profile_status", out var profileStatuses))
            {
                profileVersionLabel = profileStatuses.First();
            }

            if (Attributes.TryGetValue("profile_version", out var profileVersions))
            {
                profileVersionLabel += " - v" + profileVersions.First();
            }

            var configPackageVersion = string.Empty;
            if (Attributes.TryGetValue("config_package_version", out var configPackageVersions))
            {
                configPackageVersion = configPackageVersions.First();
            }

            var systemVersion = string.Empty;
            if (Attributes.TryGetValue("system_version", out var systemVersions))
            {
                systemVersion = systemVersions.First();
            }

            // Fixed context entries appended after the stored attributes. Items with a null Value
            // only carry a localized heading label.
            var predefinedContext = new[]
            {
                new ReportContextItem { I18N = "__I18N_RPT_JOB_ID", Name = localize("__I18N_RPT_JOB_ID"), Value = JobId },
                new ReportContextItem { I18N = "__I18N_RPT_DATETIME_UTC", Name = localize("__I18N_RPT_DATETIME_UTC"), Value = CreatedUtc?.ToString() },
                new ReportContextItem { I18N = "__I18N_RPT_DATETIME", Name = localize("__I18N_RPT_DATETIME"), Value = CreatedUtc.HasValue ? TimeZoneInfo.ConvertTimeFromUtc(CreatedUtc.Value, userTimeZoneInfo ?? TimeZoneInfo.Local).ToString("G") : null },
                new ReportContextItem { I18N = "__I18N_RPT_PROFILESTATUS", Name = localize("__I18N_RPT_PROFILESTATUS"), Value = LocalizationHelper.Localize(profileVersionLabel, localize) },
                new ReportContextItem { I18N = "__I18N_RPT_PROFILE", Name = localize("__I18N_RPT_PROFILE"), Value = localize(Profile) },
                new ReportContextItem { I18N = "__I18N_RPT_USERNAME", Name = localize("__I18N_RPT_USERNAME"), Value = userName },
                new ReportContextItem { I18N = "__I18N_RPT_SEQUENCE", Name = localize("__I18N_RPT_SEQUENCE"), Value = Sequence },
                new ReportContextItem { I18N = "__I18N_RPT_APP_PATH", Name = localize("__I18N_RPT_APP_PATH"), Value = BasePath },
                new ReportContextItem { I18N = "__I18N_RPT_APPLICATION", Name = localize("__I18N_RPT_APPLICATION"), Value = string.IsNullOrEmpty(JobDescription) ? Application : JobDescription },
                new ReportContextItem { I18N = "__I18N_RPT_RUNTIME", Name = localize("__I18N_RPT_RUNTIME"), Value = new TimeSpan(0, 0, 0, 0, Runtime).ToString(@"hh\:mm\:ss") },
                new ReportContextItem { I18N = "__I18N_RPT_COPYRIGHT", Name = localize("__I18N_RPT_COPYRIGHT"), Value = $"{localize("__i18n_copyright")} ({systemVersion}{(string.IsNullOrEmpty(configPackageVersion) ? "" : "/Configuration:" + configPackageVersion)})" },
                new ReportContextItem { I18N = "__I18N_RPT_LOGO_BASE64", Name = localize("__I18N_RPT_LOGO_BASE64"), Value = base64Logo },
                new ReportContextItem { I18N = "__I18N_RPT_FOLD_ALL", Name = localize("__I18N_RPT_FOLD_ALL"), Value = LocalizationHelper.LocalizeWithDefault("__I18N_RPT_FOLD_ALL", localize, "Fold") },
                new ReportContextItem { I18N = "__I18N_RPT_UNFOLD_ALL", Name = localize("__I18N_RPT_UNFOLD_ALL"), Value = LocalizationHelper.LocalizeWithDefault("__I18N_RPT_UNFOLD_ALL", localize, "Unfold") },
                new ReportContextItem { I18N = "__I18N_RPT_TABLE_OF_CONTENT", Name = localize("__I18N_RPT_TABLE_OF_CONTENT"), Value = null },
                new ReportContextItem { I18N = "__I18N_RPT_ADMINISTRATIVE_INFORMATION", Name = localize("__I18N_RPT_ADMINISTRATIVE_INFORMATION"), Value = null },
                new ReportContextItem { I18N = "__I18N_RPT_GROUPED_APPLICATION", Name = localize("__I18N_RPT_GROUPED_APPLICATION"), Value = null },
                new ReportContextItem { I18N = "__I18N_RPT_GENERAL_INFORMATION", Name = localize("__I18N_RPT_GENERAL_INFORMATION"), Value = null },
                new ReportContextItem { I18N = "__I18N_RPT_STRUCTURED_OVERVIEW", Name = localize("__I18N_RPT_STRUCTURED_OVERVIEW"), Value = null },
                new ReportContextItem { I18N = "__I18N_RPT_DETAILS", Name = localize("__I18N_RPT_DETAILS"), Value = null },
                new ReportContextItem { I18N = "__I18N_RPT_ADDITIONAL_INFORMATION", Name = localize("__I18N_RPT_ADDITIONAL_INFORMATION"), Value = null },
                new ReportContextItem { I18N = "__I18N_RPT_OVERVIEW_START", Name = localize("__I18N_RPT_OVERVIEW_START"), Value = null },
                new ReportContextItem { I18N = "__I18N_RPT_OVERVIEW_END", Name = localize("__I18N_RPT_OVERVIEW_END"), Value = null },
                new ReportContextItem { I18N = "__I18N_RPT_SKIPPED", Name = localize("__I18N_RPT_SKIPPED"), Value = null },
                new ReportContextItem { I18N = "__I18N_RPT_APPENDIX", Name = localize("__I18N_RPT_APPENDIX"), Value = null },

            };

            var attributesThatAreNotDisplayedInAdministrativeInformationSection = new List<string> {
                "config_package_version",
                "profile_version",
                "profile_status",
                "main_report_file",
                "system_version",
                "panels"
            };

            // Each remaining attribute becomes one context item, its values joined with commas and
            // localized. Each panels value must be well-formed XML, since XElement.Parse throws
            // otherwise.
            var report = new XmlReport.Report
            {
                Context = Attributes
                    .Where(kvp => !attributesThatAreNotDisplayedInAdministrativeInformationSection.Contains(kvp.Key))
                    .Select(kvp => new ReportContextItem { I18N = kvp.Key, Name = localize(kvp.Key), Value = LocalizationHelper.Localize(string.Join(",", kvp.Value), localize) })
                    .Concat(predefinedContext)
                    .ToList(),
                Panels = Attributes.TryGetValue("panels", out var panels)
                    ? panels.Select(XElement.Parse).ToArray()
                    : Array.Empty<XElement>(),
                Groups = ProcessFindingGroupChildren(out var rootGroupResults, emptyGroupResults.DeepClone(), localize, rules, infoTypes, new List<string>()).Cast<ReportGroup>().ToList(),
                Results = new TopResults
                {
                    ReportColorTopLevel = rootGroupResults.ReportColor,
                    ReportResultText = LocalizationHelper.LocalizeWithDefault("__I18N_RPT_RESULT_TEXT_PASSED", localize, "Passed"),
                    ReportResultOk = false,
                    ReportResultOkColor = ResultOkColor,
                    Severities = rootGroupResults.Severities
                }
            };

            // Failed when no severity levels are defined, or when the worst severity found matches
            // the highest defined level. With levels 1–3, a worst of 3 fails, a worst of 2 gives
            // Warnings, and a worst of 1 or no findings keeps "Passed" with ReportResultOk true.
            if (!rootGroupResults.Severities.Any() || rootGroupResults.MaxSeverity()?.Level == rootGroupResults.Severities.Max(s => s.Level))
            {
                report.Results.ReportResultText = LocalizationHelper.LocalizeWithDefault("__I18N_RPT_RESULT_TEXT_FAILED", localize, "Failed");
            }
            else if (rootGroupResults.MaxSeverity()?.Level > 1)
            {
                report.Results.ReportResultText = LocalizationHelper.LocalizeWithDefault("__I18N_RPT_RESULT_TEXT_WARNINGS", localize, "Warnings");
            }
            else
            {
                report.Results.ReportResultOk = true;
            }

            return report;
        }

        /// <summary>
        /// Emits the children of parentFindingId, or the roots when it is null, as report elements
        /// in Index order. groupResults returns this level's severity totals, including all
        /// descendants. breadcrumbs is one list shared across the whole recursion.
        /// </summary>
        private List<ReportElement> ProcessFindingGroupChildren(out GroupResults groupResults, GroupResults emptyGroupResults, Func<string, string> localize, XNode validationCriteria, Dictionary<string, string> infoTypes, IList<string> breadcrumbs, string parentFindingId = null)
        {
            var findingGroupChildren = FindingGroups
                .Where(group => parentFindingId != null ? group.ParentId?.Equals(parentFindingId) == true : string.IsNullOrEmpty(group.ParentId))
                .OrderBy(group => group.Index);

            var reportElements = new List<ReportElement>();
            // Cloned so the caller's template stays at zero for sibling groups.
            groupResults = emptyGroupResults.DeepClone();

            foreach (var findingGroup in findingGroupChildren)
            {
                // The localized item name falls back to FindingName when no translation exists.
                var ruleName = LocalizationHelper.LocalizeWithDefault($"i18n_item_{findingGroup.FindingId}_name", localize, findingGroup.FindingName);

                switch (findingGroup.Type)
                {
                    case StructureType.Check:
                        string helpInfo;
                        string helpMoreInfo;
                        if (validationCriteria != null)
                        {
                            // The criteria rule is matched by its id attribute against
                            // FindingName, not FindingId.
                            var ruleNode = validationCriteria
                                .XPathSelectElements("//rule")
                                .FirstOrDefault(rule => rule.Attribute("id")?.Value == findingGroup.FindingName);
                            var problem = ruleNode?.XPathSelectElement("info[@type='prb']")?.Value;
                            var action = ruleNode?.XPathSelectElement("info[@type='act']")?.Value;
                            helpInfo = ruleNode?.XPathSelectElement("description")?.Value ?? string.Empty;

                            // When both texts exist they are combined under the infoTypes labels,
                            // which then must contain "prb" and "act". Otherwise the action text
                            // is used if present, else the problem text, which may be null.
                            helpMoreInfo = !string.IsNullOrEmpty(problem) && !string.IsNullOrEmpty(action)
                                ? $"{infoTypes["prb"]}:\n{problem}\n\n{infoTypes["act"]}:\n{action}"
                                : string.IsNullOrEmpty(action) ? problem : action;
                        }
                        else
                        {
                            // Without a criteria file, help comes from localized resources keyed
                            // by FindingId.
                            helpInfo = LocalizationHelper.LocalizeWithDefault($"i18n_rule_{findingGroup.FindingId}_shorttext", localize);
                            helpMoreInfo = LocalizationHelper.LocalizeWithDefault($"i18n_rule_{findingGroup.FindingId}_help", localize);
                        }

                        var reportCheck = new ReportCheck
                        {
                            Completed = findingGroup.Completed,
                            Visible = true,
                            Description = ruleName,
                            Id = findingGroup.FindingId,
                            Help = helpInfo,
                            HelpMore = helpMoreInfo,
                            HelpReferences = "",
                        };

                        // Each distinct subject is localized once, then reused as the grouping key
                        // below.
                        var subjectLocalizationMapping = findingGroup.Findings.Select(f => f.Subject).Distinct()
                            .ToDictionary(subject => subject, subject => LocalizationHelper.Localize(subject, localize));

                        // Findings are grouped by localized subject text and by whether their
                        // Count is zero. So subjects that translate to the same text merge, while
                        // uncounted findings stay apart from counted ones.
                        foreach (var findings in findingGroup
                            .Findings
                            .GroupBy(f => new
                            {
                                Details = subjectLocalizationMapping[f.Subject],
                                IsUnknown = f.Count == 0
                            })
                        )
                        {
                            var reportSubject = new ReportSubject
                            {
                                Details = findings.Key.Details,
                                Findings = findings.Select(f => LocalizationHelper.Localize(f.Detail, localize)).ToList(),
                                Count = findings.Sum(f => f.Count)
                            };

                            reportCheck.Findings.Subjects.Add(reportSubject);
                        }

                        if (IsReportTitleDefined(reportCheck.Id, localize))
                        {
                            // DefaultIfEmpty yields a single null when there are no subjects, so
                            // Max returns null and the column count falls to 0.
                            var reportsColumns = reportCheck.Findings.Subjects.DefaultIfEmpty()?.Max(reportSubject => reportSubject?.ColumnCount) ?? 0;
                            for (var columnIndex = 1; columnIndex <= reportsColumns; columnIndex++)
                            {
                                var resourceIdentifier = $"i18n_rule_{reportCheck.Id}_report_column__{columnIndex}";
                                var columnName = localize(resourceIdentifier);
                                // An untranslated column resource gives an empty header, keeping
                                // column positions aligned.
                                if (columnName == resourceIdentifier) columnName = string.Empty;
                                reportCheck.Findings.Columns.Add(columnName);
                            }
                        }

                        // Only checks with findings add to the severity totals. Uncompleted checks
                        // without findings are shown as skipped, and completed ones show the OK
                        // text.
                        if (findingGroup.FindingCount > 0)
                        {
                            reportCheck.Result = groupResults.CreateCheckResult(findingGroup.Severity);
                            // Adds this check's findings to the count of its severity in this
                            // level's totals.
                            groupResults[findingGroup.Severity] += findingGroup.FindingCount;
                        }
                        else if (!findingGroup.Completed)
                        {
                            // Grey color for skipped elements
                            reportCheck.Result.Color = "#CCCCCC";
                        }
                        else
                        {
                            reportCheck.OkText = localize("__I18N_RPT_TEXT_OK");
                        }

                        reportElements.Add(reportCheck);
                        break;
                    case StructureType.Group:
                        // Pushed before recursing so that nested groups get full path names such
                        // as "Security / Passwords".
                        breadcrumbs.Add(ruleName);
                        var reportGroup = new ReportGroup
                        {
                            Visible = true,
                            Completed = findingGroup.Completed,
                            ShowInSummary = findingGroup.ShowInSummary,
                            LocalName = ruleName,
                            Name = string.Join(" / ", breadcrumbs),
                            Id = findingGroup.FindingId,
                            Elements = ProcessFindingGroupChildren(out var childGroupResults, emptyGroupResults, localize, validationCriteria, infoTypes, breadcrumbs, findingGroup.FindingId),
                            Results = childGroupResults.DeepClone()
                        };

                        // Popped after the recursive call. Without this, sibling groups would
                        // inherit this group's name in their path.
                        breadcrumbs.RemoveAt(breadcrumbs.Count - 1);

                        // Only the color changes for skipped groups. Their child counts still roll
                        // up below.
                        if (!reportGroup.Completed)
                        {
                            // Grey color for skipped elements
                            reportGroup.Results.DefaultColor = "#CCCCCC";
                        }

                        // Rolls child totals into this level's totals, so a child with 2 findings
                        // at level 3 adds 2 to this level's level-3 count and so on up to the
                        // root.
                        foreach (var severity in childGroupResults.Severities)
                        {
                            groupResults[severity.Level] += severity.Count;
                        }

                        reportElements.Add(reportGroup);
                        break;
                }
            }

            return reportElements;
        }

        /// <summary>
        /// A report title counts as defined only when localize returns something other than the key
        /// itself and not an empty string.
        /// </summary>
        private static bool IsReportTitleDefined(string checkId, Func<string, string> localize)
        {
            var resourceIdentifier = $"i18n_rule_{checkId}_report";
            var result = localize(resourceIdentifier);
            return resourceIdentifier != result && !string.IsNullOrEmpty(result);
        }
    }
}
