/*
 * Builds the XML tree a web navigation view shows for an automation session: its profile's groups,
 * loops and rules, each with its enabled state, its latest report outcome and an editable form.
 * GetNavigation drives the process. It loads the session's last report and the profile, or the
 * profile copy saved with that report. It merges globally overridden severities into the session's
 * rule nodes and then walks the profile recursively through RecursiveGroup, GetFormFromNode and
 * the report lookups. Severity lists and total counts are built so that level -1 means disabled or
 * not completed and level 0 means passed. Separate helpers add downloadable report formats to a
 * session, split a profile path into application and sequence, and load or create a profile's
 * global parameter file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Newtonsoft.Json;
using Path = System.IO.Path;

namespace ZALVAVIA.Automator.Globals;

public static class WebAccessHelper
{
    public static XElement GetNavigation(XElement xSession, out string totalResults, XElement xSessionNodes = null)
    {
        var sessionId = (string)xSession.Element("sessionId");
        var profileFile = (string)xSession.Element("profileFile");
        var isProtected = ProfileHelper.IsProtected(profileFile);
        var profilePath = Path.Combine(Config.ConfigPath, "Profiles", profileFile);
        Dictionary<string, string> originalEnabledGuidDict = null;

        // When a usable report exists, the enabled flags of the profile as it is now are kept by
        // guid, because the profile may be swapped below for the copy stored with the report.
        // Every rule, group and loop guid must be unique, since ToDictionary throws on a duplicate
        // key.
        var xReport = GetLastReport(xSession, out var reportFolder);
        if (xReport != null)
        {
            var xOriginalProfile = XElement.Load(profilePath);
            var nodeList = new List<string> { "rule", "group", "loop" };
            originalEnabledGuidDict = xOriginalProfile.Descendants()
                .Where(node => nodeList.Contains(node.Name.LocalName))
                .ToDictionary(node => (string)node.Attribute("guid"), node => (string)node.Attribute("enabled"));
            var reportProfilePath = Path.Combine(reportFolder, "files", "profile.xml");
            if (File.Exists(reportProfilePath))
            {
                // The report's profile copy is used only when the report XML itself loaded. If the
                // report file was missing, xReport is null and the current profile is used even
                // though reportFolder was set.
                profileFile = "profile.xml";
                profilePath = reportProfilePath;
            }
        }

        var xProfile = XElement.Load(profilePath);

        // Get custom profile settings
        xSessionNodes = MergeSessionAndGlobalSettings(xSessionNodes, GetOrCreateGlobalProfileSettings((string)xSession.Element("profileFile"), out _), xProfile);

        // Only the help and short-text resources are kept; RecursiveGroup then matches them to
        // each rule by guid.
        var xResx = new XElement("root", xProfile.Element("resx")?.Element("root")?.Elements("data").Where(el => (el.Attribute("name")?.Value.Contains("_help") ?? false) || (el.Attribute("name")?.Value.Contains("_shorttext") ?? false)));
        var xSeverities = GetSeverities(xProfile.Element("severities"), xProfile.Element("resx"));
        // A protected profile gets no severity area, so its rules get no severity selector. A rule
        // with no form of its own then gets no form at all.
        var xSeverityArea = isProtected ? null : GetSeverityArea(xSeverities);

        var xNavigation = new XElement("root",
            new XAttribute("session", sessionId),
            xProfile.Attribute("name"), xProfile.Attribute("version"), new XAttribute("file", profileFile),
            xSeverities,
            xProfile.Elements().Where(el => el.Attribute("visible")?.Value == "true" && (el.Name.LocalName == "group" || el.Name.LocalName == "loop"))
                .Select(el => RecursiveGroup(el, xResx, xSeverityArea, originalEnabledGuidDict, xSessionNodes, xReport))
        );

        var xTotalResults = GetTotalResults(xReport, xNavigation);
        // Without a report, the profile's own severities stand in for the totals.
        totalResults = (xTotalResults.IsEmpty ? ProfileHelper.GetSeverities(xProfile) : xTotalResults).ToString();

        return xNavigation;
    }

    /// <summary>
    /// Merges the session and global profile settings.
    /// </summary>
    /// <param name="xSessionNodes">The session nodes.</param>
    /// <param name="xGlobalSettings">The global settings.</param>
    /// <param name="xProfile">The x profile.</param>
    /// <returns></returns>
    public static XElement MergeSessionAndGlobalSettings(XElement xSessionNodes, XNode xGlobalSettings, XNode xProfile)
    {
        // With no activity that carries a severity, the session nodes are returned as they are,
        // even when null. Otherwise a null xSessionNodes is replaced by a new element.
        var overriddenRules = xGlobalSettings.XPathSelectElements("activity[severity]").ToArray();
        if (!overriddenRules.Any())
        {
            return xSessionNodes;
        }

        xSessionNodes ??= new XElement("root");

        foreach (var node in overriddenRules)
        {
            // The rule name is quoted as an XPath literal, while the guid is put into the XPath
            // unescaped, so a single quote in the guid makes the query invalid. Only the first rule
            // with that name anywhere in the profile is used.
            var ruleFromProfile = xProfile.XPathSelectElement($"//rule[@name={ToXPathLiteral((string)node.Attribute("name"))}]");
            if (ruleFromProfile == null)
            {
                continue;
            }

            var guid = (string)ruleFromProfile.Attribute("guid");
            var sessionNode = xSessionNodes.XPathSelectElement($"rule[@guid='{guid}']");
            if (sessionNode == null)
            {
                // A new session node takes the enabled flag from the profile, so it matches the
                // rule's current state when the override is added.
                sessionNode = new XElement("rule", new XAttribute("guid", guid), new XAttribute("enabled", (string)ruleFromProfile.Attribute("enabled")));
                xSessionNodes.Add(sessionNode);
            }
            else
            {
                // If there already is the severity element, it means the user already set the severity at the web-navigation, i.e. don't override it here again...
                if (sessionNode.Element("custom_severity_level") != null)
                {
                    continue;
                }
            }

            // If the activity has no severity child, the custom severity element is added empty.
            // Its name matches the id of the severity control, so GetFormFromNode later writes it
            // into that rule's form.
            sessionNode.Add(new XElement("custom_severity_level", node.Element("severity")?.Value));
        }

        return xSessionNodes;
    }

    /// <summary>
    /// XPath 1.0 has no escape character, so the quote kind is chosen to fit the value. A value
    /// holding both kinds is split up with concat. For example, a'b"c becomes concat('a', "'",
    /// 'b"c'). A null value becomes ''.
    /// </summary>
    private static string ToXPathLiteral(string value)
    {
        value ??= string.Empty;
        if (!value.Contains('\''))
        {
            return "'" + value + "'";
        }
        if (!value.Contains('"'))
        {
            return "\"" + value + "\"";
        }
        return "concat('" + value.Replace("'", "', \"'\", '") + "')";
    }

    public static XElement GetSeverityAreaFromProfile(XElement xProfile)
    {
        return WebAccessHelper.GetSeverityArea(ProfileHelper.GetSeverities(xProfile));
    }

    /// <summary>
    /// Builds a required select control whose value stays empty here and is filled per rule in
    /// GetFormFromNode. Levels -1 and 0 are skipped, because they stand for disabled and passed and
    /// cannot be chosen.
    /// </summary>
    public static XElement GetSeverityArea(XElement xSeverities)
    {
        var areaControls = new XElement("controls",
            new XElement("id", "custom_severity_level"),
            new XElement("type", "SELECT"),
            new XElement("caption", "Severity"),
            new XElement("isRequired", "true"),
            new XElement("value", null)); // Default value

        foreach (var sev in xSeverities.Descendants("severity"))
        {
            var level = (string)sev.Attribute("level");
            if (level == "-1" || level == "0")
            {
                continue;
            }

            areaControls.Add(new XElement("options", new XElement("text", (string)sev.Attribute("name")), new XElement("value", level)));
        }

        return new XElement("areas", new XElement("caption", "Severity"), new XElement("description", ""), areaControls);
    }
    public static XElement GetLastReport(XElement xSession, out string reportFolder)
    {
        // Only the last report element counts, and only when the session has isResultVisible set.
        // The non-short-circuit & evaluates both sides either way.
        var xLastReport = xSession.Elements("report").LastOrDefault();
        var doGenerateReport = Misc.BoolFromString(xSession.Element("isResultVisible")?.Value);
        if (xLastReport != null & doGenerateReport)
        {
            reportFolder = (string)xLastReport.Attribute("folder");
            // The report file name is mapped to the main report name, so a summary entry still
            // loads the main report XML from the same folder.
            var filename = GetMainReportFileName((string)xLastReport.Attribute("file"));
            var reportFile = Path.Combine(reportFolder, filename + ".xml");
            if (!File.Exists(reportFile))
            {
                return null;
            }

            return XElement.Load(reportFile);
        }
        else
        {
            reportFolder = null;
            return null;
        }
    }

    public static string GetMainReportFileName(string filename)
    {
        // If the name contains the configured summary prefix, the whole name is replaced by the
        // report prefix and not just that part. Otherwise it is returned unchanged. Both prefixes
        // come from the app settings, falling back to localized texts.
        var reportSummaryPrefix = Config.GetAppSetting("report_summary_prefix", I18N.L10N("__I18N_REPORT_REPORT_PREFIX").Trim() + I18N.L10N("__I18N_REPORT_REPORTSUMMARY_PREFIX"));
        if (filename.Contains(reportSummaryPrefix))
        {
            filename = Config.GetAppSetting("report_prefix", I18N.L10N("__I18N_REPORT_REPORT_PREFIX").Trim());
        }
        return filename;
    }

    /// <summary>
    /// Converts one profile node and its children into navigation elements. A loop is emitted as a
    /// "group". Unknown node kinds give null, which the parent's XElement constructor ignores.
    /// </summary>
    private static XElement RecursiveGroup(XElement xNode, XContainer xResx, XElement xSeverityArea, Dictionary<string, string> originalEnabledGuidDict, XNode xSessionNodes = null, XContainer xReport = null)
    {
        var nodeAttributes = new[] { "guid", "name", "enabled", "visible" };
        var xNodeGuid = (string)xNode.Attribute("guid");
        var xRelevantResourceElements = xResx.Elements("data").Where(data => ((string)data.Attribute("name")).Contains(xNodeGuid)).ToList();

        // The session node is found by guid. The guid is put into the XPath unescaped.
        var xSessionNode = xSessionNodes?.XPathSelectElement($"/*[@guid='{xNodeGuid}']");

        switch (xNode.Name.LocalName)
        {
            case "group":
            case "loop":
                // Groups and loops are both looked up as "group" elements in the report, matched
                // by their id child.
                var xGroup = GetElementFromReport("group", xNodeGuid, xReport);

                var xGroupResult = new XElement("group",
                    xNode.Attributes().Where(att => nodeAttributes.Contains(att.Name.LocalName)),
                    xGroup?.Attribute("completed"),
                    xGroup?.Element("results"),
                    xNode.Elements().Where(xInnerNode => new[] { "group", "loop", "rule" }.Contains(xInnerNode.Name.LocalName)).Select(xInnerNode => RecursiveGroup(xInnerNode, xResx, xSeverityArea, originalEnabledGuidDict, xSessionNodes, xReport)));
                // Enabled state follows this order: the session's own choice, then the flag from
                // the current profile when a report profile replaced it, and otherwise the
                // attribute copied from the profile node.
                var enabledGroupResultValue = xSessionNode?.Attribute("enabled")?.Value;

                if (enabledGroupResultValue != null)
                {
                    xGroupResult.SetAttributeValue("enabled", enabledGroupResultValue);
                }
                else if (originalEnabledGuidDict != null && originalEnabledGuidDict.TryGetValue(xNodeGuid, out var enabledGroupValue))
                {
                    xGroupResult.SetAttributeValue("enabled", enabledGroupValue);
                }
                return xGroupResult;
            case "rule":
                var xRule = GetElementFromReport("check", xNodeGuid, xReport);

                var enabledRuleResultValue = xSessionNode?.Attribute("enabled")?.Value;

                var xRuleResult = new XElement("rule",
                    xNode.Attributes().Where(att => nodeAttributes.Contains(att.Name.LocalName) || att.Name.LocalName == "severity"),
                    xRule?.Attribute("completed"),
                    new XAttribute("short_text", xRelevantResourceElements.FirstOrDefault(el => ((string)el.Attribute("name")).Contains(xNodeGuid + "_shorttext"))?.Element("value")?.Value ?? string.Empty),
                    new XAttribute("help", xRelevantResourceElements.FirstOrDefault(el => ((string)el.Attribute("name")).Contains(xNodeGuid + "_help"))?.Element("value")?.Value ?? string.Empty),
                    new XAttribute("result-severity", GetResultSeverity(xNodeGuid, xReport) ?? (string)xNode.Attribute("severity")),
                    GetFormFromNode(xNode, xSeverityArea, xSessionNode),
                    xRule?.Element("result"),
                    xRule?.Element("findings")
                );

                if (enabledRuleResultValue != null)
                {
                    xRuleResult.SetAttributeValue("enabled", enabledRuleResultValue);
                }
                else if (originalEnabledGuidDict != null && originalEnabledGuidDict.TryGetValue(xNodeGuid, out var enabledRuleValue))
                {
                    xRuleResult.SetAttributeValue("enabled", enabledRuleValue);
                }
                return xRuleResult;
            default:
                return null;
        }
    }

    /// <summary>
    /// Returns the first descendant of the given kind whose id child equals the guid, or null when
    /// there is no report or no match.
    /// </summary>
    private static XElement GetElementFromReport(string elementType, string guid, XContainer xReport)
    {
        return xReport?.Descendants(elementType).Where(d => (string)d.Element("id") == guid).FirstOrDefault();
    }

    /// <summary>
    /// Maps a rule's report entry to a severity level. A missing entry or completed="false" gives
    /// "-1". completed="true" with an empty or missing result level gives "0", meaning passed.
    /// Otherwise the result's level is returned. For example, a check with completed="true" and
    /// result level "3" gives "3".
    /// </summary>
    private static string GetResultSeverity(string guid, XContainer xReport)
    {
        if (xReport == null)
        {
            return null;
        }
        var xReportRule = GetElementFromReport("check", guid, xReport);
        var isCompleted = xReportRule?.Attribute("completed")?.Value;
        if (isCompleted == "false")
        {
            return "-1";
        }
        else if (isCompleted == "true")
        {
            if (string.IsNullOrEmpty(xReportRule.Element("result")?.Attribute("level")?.Value))
            {
                return "0";
            }
        }
        return xReportRule != null ? (string)xReportRule.Element("result")?.Attribute("level") : "-1";
    }

    public static XElement GetFormFromNode(XElement xNode, XElement xSeverityArea, XNode xChangeElement = null)
    {
        if (xNode.Name.LocalName != "rule")
        {
            return null;
        }
        // Only a form_json parameter of the implementation whose meta id equals the fixed
        // identifier is used.
        var form = ((IEnumerable)xNode.XPathEvaluate("./implementation[./meta[@name='id']/text()='{485E982C-622F-499D-A8F5-393A97A65B7A}']/param[@name='form_json']")).Cast<XElement>().FirstOrDefault()?.Value;
        XElement xForm;
        if (form == null)
        {
            if (xSeverityArea == null)
            {
                return null;
            }
            // A rule without its own form still gets a page, so that the severity selector has a
            // place to go.
            xForm = new XElement("pages",
                new XElement("caption", "Severity"),
                new XElement("description", ""));
        }
        else
        {
            // The form JSON is stored entity-escaped, so it is unescaped before parsing. "&amp;"
            // is replaced last so that "&amp;lt;" becomes "&lt;" and not "<".
            form = form.Replace("&lt;", "<");
            form = form.Replace("&gt;", ">");
            form = form.Replace("&apos;", "'");
            form = form.Replace("&quot;", "\"");
            form = form.Replace("&amp;", "&");
            // DeserializeXNode needs JSON whose root object has a single property, which becomes
            // the root element. Other shapes throw instead of returning null.
            xForm = Newtonsoft.Json.JsonConvert.DeserializeXNode(form)?.Root;
            if (xForm == null)
            {
                return null;
            }
        }
        if (xSeverityArea != null)
        {
            var xSeverityAreaControls = xSeverityArea.Element("controls");
            var xSeverityAreaControlsValue = xSeverityAreaControls?.Element("value");
            if (xSeverityAreaControlsValue != null)
            {
                // The shared severity area is changed in place for each rule before it is added.
                // A copy is added, so each form keeps the severity of its own rule.
                xSeverityAreaControlsValue.Value = (string)xNode.Attribute("severity");
            }
            xForm.Add(new XElement(xSeverityArea));
        }
        if (xChangeElement != null)
        {
            // Each control whose id matches an element name under the session node gets its values
            // replaced. SetElementValue with null removes the first value child, and one value is
            // then added per match, which supports multi-select controls.
            foreach (var elControls in xForm.Descendants("controls"))
            {
                var xReplacementControls = xChangeElement.XPathSelectElements(".//*[local-name()='" + (string)elControls.Element("id") + "']").ToList();

                if (!xReplacementControls.Any())
                {
                    continue;
                }

                elControls.SetElementValue("value", null);

                foreach (var xReplacementControl in xReplacementControls)
                {
                    elControls.Add(new XElement("value", xReplacementControl.Value));
                }
            }
        }
        // The wrapper marks the configuration valid and ties the inner form to the rule by its
        // guid.
        return new XElement("form",
            new XElement("currentConfigurationIsValid", "True"),
            new XElement("form", new XAttribute("id", (string)xNode.Attribute("guid")), xForm));
    }

    private static XElement GetTotalResults(XElement xReport, XElement xNavigation)
    {
        var xResults = xReport?.Element("results");
        if (xResults == null)
        {
            return new XElement("result");
        }
        // The report was loaded fresh from file in GetLastReport, so renaming and extending its
        // results element here changes no other data.
        xResults.Name = "result";

        // Passed rules are visible, have no not-completed ancestor or self, and have a result
        // element whose level is empty. A rule without a result element is not counted. XPath
        // count returns a double, which is written as the count attribute.
        var numberOfRulesPassed = (double)xNavigation.XPathEvaluate("count(//rule[not(ancestor-or-self::*[@visible='false']) and not(ancestor-or-self::*[@completed='false']) and ./result/@level=''])");
        var numberOfRulesNotCompleted = (double)xNavigation.XPathEvaluate("count(//rule[not(ancestor-or-self::*[@visible='false']) and @completed='false'])");
        xResults.Add(new XElement("severity",
            new XAttribute("level", "0"),
            new XAttribute("i18n", I18N.L10N("i18n_lbl_rules_passed_ok")),
            new XAttribute("name", "Ok"),
            new XAttribute("reportcolor", xResults.Attribute("report_result_ok_color")?.Value ?? "#00AA00"),
            new XAttribute("count", numberOfRulesPassed)));
        xResults.Add(new XElement("severity",
            new XAttribute("level", "-1"),
            new XAttribute("i18n", I18N.L10N("i18n_lbl_rules_disabled")),
            new XAttribute("name", string.Empty),
            new XAttribute("reportcolor", "#CCCCCC"),
            new XAttribute("count", numberOfRulesNotCompleted)));
        return xResults;
    }

    private static XElement GetSeverities(XElement xSeverities, XContainer xResx)
    {
        // Keys lose the "i18n_severity_" prefix, so "i18n_severity_High" becomes "High". With no
        // resx the dictionary is empty.
        var collectedTranslations = xResx?.Element("root")?.Elements("data").Where(el => el.Attribute("name")?.Value.StartsWith("i18n_severity_") ?? false)
            .Select(el => new KeyValuePair<string, string>((string)el.Attribute("name"), (string)el.Element("value")))
            .ToDictionary(x => x.Key.Replace("i18n_severity_", ""), x => x.Value) ?? new Dictionary<string, string>();
        var defaultSuccessColor = Config.GetAppSetting<string>("override_success_color", string.Empty);
        if (string.IsNullOrEmpty(defaultSuccessColor))
        {
            // An override_success_color app setting takes priority over the profile's default
            // colour for passed rules.
            defaultSuccessColor = (string)xSeverities.Attribute("default_color");
        }

        var newSeverities = new XElement("severities");
        // The two fixed levels come first, so that -1 and 0 are present even when the profile
        // defines none.
        newSeverities.Add(new XElement("severity",
                                       new XAttribute("level", "-1"),
                                       new XAttribute("i18n", I18N.L10N("i18n_lbl_rules_disabled")),
                                       new XAttribute("name", string.Empty),
                                       new XAttribute("reportcolor", "#CCCCCC")));
        newSeverities.Add(new XElement("severity",
                                       new XAttribute("level", "0"),
                                       new XAttribute("i18n", I18N.L10N("i18n_lbl_rules_passed_ok")),
                                       new XAttribute("name", "Ok"),
                                       new XAttribute("reportcolor", defaultSuccessColor)));
        foreach (var se in xSeverities.Elements())
        {
            // A profile severity with no translation gets an empty i18n text and name. Its level
            // and colour are copied as they are.
            var collectedResourceTranslation = collectedTranslations.TryGetValue((string)se.Attribute("name"), out var value) ? value : string.Empty;

            newSeverities.Add(new XElement("severity",
                                           se.Attribute("level"),
                                           new XAttribute("i18n", collectedResourceTranslation),
                                           new XAttribute("name", collectedResourceTranslation),
                                           se.Attribute("reportcolor")));
        }
        return newSeverities;
    }

    /// <summary>
    /// <para>Scans report folder for generated report files (xml, pdf) and adds the possible download formats to the session.</para>
    /// <para>This needs to be performed at webserver application level, because the lablib can only scan the report folder read-local (It is not able to know what files are present on the webserver, or may differ on client side navigation).</para>
    /// <para>If pdf rendering is not allowed, the pdf download option will not be added.</para>
    /// </summary>
    /// <param name="xSession">Session xml</param>
    /// <param name="isPdfRenderAllowed">wether pdf rendering is allowed</param>
    /// <returns>a copy of the given session with additional formats entries</returns>
    public static XElement ProcessSessionReports(XElement xSession, bool isPdfRenderAllowed)
    {
        // Formats are added to the report elements of the session passed in, and that same element
        // is returned.
        foreach (var xReport in xSession.Elements("report"))
        {
            var relevantFolderFiles = Array.Empty<string>();
            var reportFolder = (string)xReport.Attribute("folder");

            var filename = GetMainReportFileName((string)xReport.Attribute("file"));

            if (!string.IsNullOrEmpty(reportFolder) && !string.IsNullOrEmpty(filename))
            {
                // Only files named like the main report, with any extension, are collected.
                // Directory.GetFiles throws when the folder does not exist.
                relevantFolderFiles = Directory.GetFiles(reportFolder, $"{filename}.*");
            }
            // Extensions are lowercased without the dot.
            var hashsetExtensions = relevantFolderFiles.Select(path => Path.GetExtension(path).Substring(1).ToLower()).ToHashSet();

            // An XML report without a PDF means a PDF can still be rendered. The XML and any FO
            // file are not offered as downloads themselves.
            if (hashsetExtensions.Contains("xml"))
            {
                hashsetExtensions.Remove("xml");
                if (!hashsetExtensions.Contains("pdf"))
                {
                    hashsetExtensions.Add("pdf_possible");
                }
            }
            hashsetExtensions.Remove("fo");
            if (hashsetExtensions.Count > 0)
            {
                // A zip is offered whenever at least one format remains. For example, r.xml and
                // r.fo give pdf_possible and zip.
                hashsetExtensions.Add("zip");
            }

            foreach (var e in hashsetExtensions)
            {
                var format = e;
                XElement xMeta = null;
                if (e == "pdf" || e == "pdf_possible")
                {
                    // Only add pdf_possible if render pdf is allowed
                    if (e == "pdf_possible" && !isPdfRenderAllowed)
                    {
                        continue;
                    }

                    format = "pdf";
                    var isEmbedded = !string.IsNullOrEmpty(reportFolder) && File.Exists(Path.Combine(reportFolder, "embedded.xml"));
                    // isGenerated is empty when an embedded.xml exists in the folder, otherwise
                    // "True" for an existing PDF and "False" for one still to be rendered.
                    xMeta = new XElement("isGenerated", isEmbedded ? string.Empty : (e == "pdf").ToString());
                }
                xReport.Add(new XElement("formats", new XElement("format", format), xMeta));
            }
        }
        return xSession;
    }

    public static void ExtractApplicationAndSequenceName(string path, out string application, out string sequence)
    {
        application = string.Empty;
        sequence = string.Empty;

        // File.GetAttributes throws when the path does not exist. A plain file path leaves both
        // outputs empty.
        var attr = File.GetAttributes(path);

        if (!attr.HasFlag(FileAttributes.Directory))
        {
            // Only files without path info, no profile info
            return;
        }

        // Possibly profile info
        var dirInfo = new DirectoryInfo(path);
        // NumberStyles.Any also accepts forms such as thousands separators or a leading sign. For
        // example, .../App1/12 gives application "App1" and sequence "12", while .../App1 gives
        // application "App1" and an empty sequence.
        if (int.TryParse(dirInfo.Name, System.Globalization.NumberStyles.Any, NumberFormatInfo.InvariantInfo, out _) && dirInfo.Parent != null)
        {
            // last directory is numeric id pattern: application is sub directory: {..}/Application1/12/profile.xml
            sequence = dirInfo.Name;
            application = dirInfo.Parent.Name;
        }
        else
        {
            // non-numeric last directory is only valid application name: {..}/Application/profile.xml
            application = dirInfo.Name;
        }
    }

    /// <summary>
    /// Creates the global profile settings XElement.
    /// When the settings file not exists, a new element with version information and filename is created.
    /// The parameter "parametersFilePath" can than be used to fill the element.
    /// </summary>
    /// <param name="profileFile">The profile file.</param>
    /// <param name="parametersFilePath">The parameters file path.</param>
    /// <returns>XElement with global profile settings</returns>
    public static XElement GetOrCreateGlobalProfileSettings(string profileFile, out string parametersFilePath)
    {
        // Every "expired\" part and every ".xml" is replaced, ignoring case. For example,
        // "expired\Audit.xml" becomes "Audit_parameters.xml" in the ProfileParameters repository.
        var parametersFileName = profileFile.Replace(@"expired\", "", StringComparison.InvariantCultureIgnoreCase).Replace(".xml", "_parameters.xml", StringComparison.InvariantCultureIgnoreCase);
        parametersFilePath = Path.Combine(Config.ConfigPath, "Repositories", "ProfileParameters", parametersFileName);

        XElement xGlobalSettings;
        if (!File.Exists(parametersFilePath))
        {
            // A missing file is not created on disk. The new element only records its version and
            // target path, which callers can use through parametersFilePath.
            xGlobalSettings = new XElement("custom_profile_settings", new XAttribute("version", "0.1"), new XAttribute("file", parametersFilePath));
        }
        else
        {
            xGlobalSettings = XElement.Load(parametersFilePath);
        }

        return xGlobalSettings;
    }
}
