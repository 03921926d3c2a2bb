/*
 * Runs workflow checks on STF XML files and on the eCTD index leaves that point to them; the
 * workflow host calls each check through MEF with a rule and its parameter overrides. Initialize
 * must run first, because it builds the shared Extension helper that every check uses. Through it,
 * each check resolves parameters, loads XML documents and namespace managers, builds paths, reads
 * and sets workflow variables, and records findings. Backbone-driven checks walk the
 * r_backbones_found variable. Index-driven checks resolve one index file and select leaves by
 * XPath, optionally narrowed by the r_stf_leaf_ids list through GetStfSpecificXPath.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Common.Logging;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.eValidator
{
  /// <summary>
  /// Apart from the MEF imports and constants, the only instance state is the Extension helper.
  /// Every exported check reads its parameters again from the rule on each call.
  /// </summary>
  public class eVExtension_eCTD_STF
  {
    [Import] private CompositionContainer _myCC;
    /// <summary>
    /// _profileData and _runtimeData are handed to the Extension helper in Initialize, and
    /// _profileData is also read directly for BackboneDefinitions in several checks.
    /// </summary>
    [Import] private IProfileData _profileData;
    [Import] private IWorkflowRuntimeData _runtimeData;
    [Import] private ILicenseData _licenseData;

    /// <summary>
    /// The logger is created on first use rather than at type load; several checks write load
    /// failures here instead of raising a finding.
    /// </summary>
    private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<eVExtension_eCTD_STF>);

    private static ILog Logger => LoggerLazy.Value;

    /// <summary>
    ///   Initialize the extension
    /// </summary>
    [Export("MethodExport")]
    [WorkflowExtensionExport(
      Id = "",
      Category = "eCTD",
      Subject = "STF Analysis",
      Check = "",
      Parameters = "",
      LicKey = "eCTD")]
    public void Initialize(string context = null)
    {
      // Every check dereferences Extension, so this must have run before any exported check is
      // invoked; the optional context argument is not read.
      Extension = new Extension(_profileData, _runtimeData);
    }

    /// <summary>
    /// Shared helper built once in Initialize and used by all checks and both private helpers below
    /// for parameters, XML loading, paths, variables and findings.
    /// </summary>
    private Extension Extension;

    /// <summary>
    /// Category and subject are repeated in every export attribute below. The P_ constants are the
    /// action parameter names passed to GetParamResolved, and the same names appear in each
    /// attribute's Parameters list.
    /// </summary>
    private const string CATEGORY = "eCTD";
    private const string SUBJECT = "STF Analysis";
    private const string P_INDEX_FILE = "index_file";
    private const string P_XML_FILE = "xml_file";
    private const string P_BACKBONES = "backbones";
    private const string P_PARSE_DTD = "parse_dtd";
    private const string P_XPATH = "xpath";
    private const string P_XPATH_VV = "xpath_valid_values";
    private const string P_FILEPATH_VV = "filepath_valid_values";


    /// <summary>
    ///   STF: References to other sequences are not allowed in a cumulative sequence
    /// </summary>
    [Export("MethodExport")]
    [WorkflowExtensionExport(
      Id = "{55466C11-1CEC-4115-A881-21240BB8C094}",
      Category = CATEGORY,
      Subject = SUBJECT,
      Check = "Cumulative not allowed",
      Parameters = P_BACKBONES + "," + P_XPATH + "," + P_PARSE_DTD,
      LicKey = "eCTD")]
    public void STFCheck_Cumulative(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
    {
      // ai selects which of the rule's implementations applies given the overrides; parms comes
      // from that implementation, and the same index is later passed to every Finding call of this
      // check.
      int ai = Extension.GetActionParamsIndex(rule, modParams);
      Dictionary<string, ActionParam> parms = rule.Implementations[ai].ActionParameters;

      // An empty backbones value selects every backbone; otherwise the test below is a substring
      // test on the whole string, so "stf_1,stf_2.0" selects Ids "stf_1" and "stf_2.0" and also
      // any Id that is a substring of that text.
      string backbones = Extension.GetParamResolved(P_BACKBONES, parms, modParams);
      string xPath = Extension.GetParamResolved(P_XPATH, parms, modParams);
      // parse_dtd is passed to every document and namespace manager load in this check, so both
      // are always built with the same setting.
      bool parseDTD = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parms, modParams));

      var macroDefs = _profileData.BackboneDefinitions;

      // Read idenfied backbones list
      var backbonesFound = Extension.GetVariable<List<IdentifiedBackbone>>("r_backbones_found");
      // 	if r_backbones_found empty ==> fatal error "Unable to find a matching backbone file to check. Please ensure that a backbone has been properly defined in the profile and that the supplied index file or other specified file is a backbone file and that it matches a file within the sequence being checked.", finish
      if(backbonesFound == null)
      {
        // A null variable ends the whole check with one error finding; an empty list instead
        // passes through the loop and produces no findings at all.
        Extension.Finding(rule, ai, I18N.AddWrapper("i18n_rule_error_processing"), true,
          I18N.AddWrapper("i18n_rpt_no_backbones_found"));
        return;
      }

      // For each backbone
      foreach(var backbone in backbonesFound)
      {
        //           if r_current backbone id in backbone id list
        if(backbones.Contains(backbone.Id) || backbones.Length == 0)
        {
          // An empty Sequence marks a backbone belonging to the sequence being checked; backbones
          // tagged with another sequence are skipped here and in every other backbone-driven check
          // below.
          if(string.IsNullOrEmpty(backbone.Sequence))
          {
            XmlDocument doc = Extension.GetXmlDocument(backbone.FileName, parseDTD, rule);
            XmlNamespaceManager nsMgr = Extension.GetXmlNameSpaceManager(backbone.FileName, parseDTD);
            // Only the namespace manager is tested here; when it is missing, a cannot-load finding
            // names the STF and the loop moves on to the next backbone.
            if(nsMgr == null)
            {
              Extension.Finding(rule, ai, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, backbone.FileName);
              continue;
            }

            // The rule's xPath is run against the STF, and each selected node's inner text is
            // handled as an href of the form file#fragment.
            XmlNodeList stfs = doc.SelectNodes(xPath, nsMgr);
            foreach(XmlNode node in stfs)
            {
              // A '#' at position 0 or no '#' at all leaves posSeqMarker at 0 or -1, so only
              // references with both a file part and a fragment are checked. For
              // "../0002/index.xml#leaf12" the file part is "../0002/index.xml" and the fragment
              // "leaf12".
              int posSeqMarker = node.InnerText.IndexOf('#');
              if(posSeqMarker > 0)
              {
                string fileName = node.InnerText.Substring(0, posSeqMarker);
                string fragmentId = node.InnerText.Substring(posSeqMarker + 1);
                // The file part is resolved against the STF's own folder, not the sequence root; a
                // null result fails the test below, so that reference is skipped without a
                // finding.
                fileName = Extension.BuildFullPath(new FileInfo(backbone.FileName).DirectoryName, fileName);
                //                 if file is found and not within the current sequence then
                //                     error "STF-Referencing other sequence"
                if(fileName != null && !Extension.IsFileInContextFolder(fileName, Extension.GetVariable<string>("r_sequence_path_backslash", "")))
                {
                  // The finding shows the STF path with the r_app_path prefix removed, then " ==>
                  // " and the raw href, for example "\0003\m5\stf-a.xml ==>
                  // ../0002/index.xml#leaf12".
                  Extension.Finding(rule, ai, I18N.AddWrapper("i18n_txt_rpt_stf_referencing_other_sequence"), false,
                    backbone.FileName.Replace(Extension.GetVariable<string>("r_app_path", "?"), "") + " ==> " +
                    node.InnerText);
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    ///   STF vs. DTD Version - Individual STF v dtd version within STF
    /// </summary>
    [Export("MethodExport")]
    [WorkflowExtensionExport(
      Id = "{DEE395E7-1BFF-48D6-972D-0A026FE966FE}",
      Category = CATEGORY,
      Subject = SUBJECT,
      Check = "STF DTD version in leaves",
      Parameters = P_XML_FILE + "," + P_XPATH + "," + P_PARSE_DTD,
      LicKey = "eCTD")]
    public void STFCheck_DTDVersionInLeaf(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
    {
      int ai = Extension.GetActionParamsIndex(rule, modParams);
      Dictionary<string, ActionParam> parms = rule.Implementations[ai].ActionParameters;

      string xmlSource = Extension.GetParamResolved(P_XML_FILE, parms, modParams);
      string xPath = Extension.GetParamResolved(P_XPATH, parms, modParams);
      var parseDTD = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parms, modParams));

      // ?Key or File?
      xmlSource = Extension.GetIndexFileFromBackboneKeyOrFile(rule, ai, xmlSource);
      // xml_file may be a backbone key or a file path; the helper turns it into a path, and an
      // empty result ends the check here.
      if(string.IsNullOrEmpty(xmlSource))
        return;

      var doc = Extension.GetXmlDocument(xmlSource, parseDTD, rule);

      XmlNamespaceManager nsMgr = Extension.GetXmlNameSpaceManager(xmlSource, parseDTD);

      // Unlike the backbone checks, both the document and the namespace manager are tested, and
      // either failure raises one finding naming the index file.
      if(nsMgr == null || doc == null)
      {
        Extension.Finding(rule, ai, I18N.AddWrapper("i18n_rpt_cannot_load_index_file"), true, xmlSource);
        return;
      }
      var STFIds = new List<string>();
      // The returned value decides which selected nodes are kept: 0 keeps all, 1 keeps only leaves
      // whose ID is in r_stf_leaf_ids, -1 drops those; with a prefix, xPath has been rewritten to
      // start with //leaf.
      int ad = GetStfSpecificXPath(ref xPath, ref STFIds);
      var nodes = doc.SelectNodes(xPath, nsMgr);
      foreach(XmlNode node in nodes)
      {
        // While filtering is active, each selected node must carry an ID attribute, because its
        // Value is read without a null test.
        if(ad == 0 || (ad == 1 && STFIds.Contains(node.SelectSingleNode("@ID").Value)) ||
           (ad == -1 && !STFIds.Contains(node.SelectSingleNode("@ID").Value)))
        {
          string sdtdVerStfInIndex = "";
          // The leaf's version stays empty when the attribute is absent, and then no number can be
          // extracted, so the leaf is always reported below.
          if(node.SelectSingleNode("@version") != null)
          {
            sdtdVerStfInIndex = node.SelectSingleNode("@version", nsMgr).InnerText;
          }
          // The STF href is resolved against r_sequence_path rather than the index file's folder,
          // and each kept leaf needs an xlink:href attribute for InnerText to be read.
          string stfFile = Extension.BuildFullPath(Extension.GetVariable<string>("r_sequence_path"),
            node.SelectSingleNode("@xlink:href", nsMgr).InnerText);
          if(stfFile != null)
          {
            XmlDocument stfDoc = Extension.GetXmlDocument(stfFile, parseDTD, rule);
            XmlNamespaceManager stfNsMgr = Extension.GetXmlNameSpaceManager(stfFile, parseDTD);
            if(stfNsMgr != null && stfDoc != null)
            {
              // The first dtd-version attribute anywhere in the STF is used; when none exists, the
              // finding shows an empty STF version after the leaf's version.
              XmlNode stfDtdVerNode = stfDoc.SelectSingleNode("//@dtd-version", stfNsMgr);
              if(stfDtdVerNode == null)
              {
                Extension.Finding(rule, ai, stfFile.Replace(Extension.GetVariable<string>("r_app_path"), ""),
                  true, "Version in STF leaf in index.xml:" + sdtdVerStfInIndex + " / Version in STF:");
              }
              else
              {
                // Only a trailing dotted number is compared: "ICH STF 2.2 " yields "2.2 ", trimmed
                // to "2.2", which matches an STF dtd-version of exactly "2.2". A leaf version of
                // "2" or "2.2a" yields an empty string and is reported.
                string leafDTD = System.Text.RegularExpressions.Regex.Match(sdtdVerStfInIndex, "[0-9]+\\.[0-9]+[ ]*$").Value;
                if(leafDTD != null)
                  leafDTD = leafDTD.Trim();
                string stfDTD = stfDtdVerNode.InnerText;
                // The comparison is ordinal and exact, so "2.2" against "2.20" or " 2.2" counts as
                // a mismatch.
                if(string.IsNullOrEmpty(leafDTD) || !leafDTD.Equals(stfDTD))
                {
                  Extension.Finding(rule, ai, stfFile.Replace(Extension.GetVariable<string>("r_app_path"), ""),
                    true, "Version in STF leaf in index.xml:" + sdtdVerStfInIndex + " / Version in STF:" + stfDTD);
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    ///   STF: Check for complete reference coverage (eCTD v3.2.2)
    /// </summary>
    [Export("MethodExport")]
    [WorkflowExtensionExport(
      Id = "{486A1528-6BB6-4888-99F0-E92208556EEF}",
      Category = CATEGORY,
      Subject = SUBJECT,
      Check = "STF completeness",
      Parameters = P_INDEX_FILE + "," + P_BACKBONES + "," + "xpath_stf_leaf" + "," + P_PARSE_DTD,
      LicKey = "eCTD")]
    public void STFCheck_ReferenceCompleteness(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
    {
      int ai = Extension.GetActionParamsIndex(rule, modParams);
      Dictionary<string, ActionParam> parms = rule.Implementations[ai].ActionParameters;

      string indexFile = Extension.GetParamResolved(P_INDEX_FILE, parms, modParams);
      string backbones = Extension.GetParamResolved(P_BACKBONES, parms, modParams);
      string xPath = Extension.GetParamResolved("xpath_stf_leaf", parms, modParams);
      var parseDTD = Misc.BoolFromString(Extension.GetParamResolved("parse_dtd", parms, modParams));

      // xPath example = "//leaf"; // "//leaf[not(@modified-file)]"

      // ?Key or File?
      indexFile = Extension.GetIndexFileFromBackboneKeyOrFile(rule, ai, indexFile);
      if(string.IsNullOrEmpty(indexFile))
        return;

      var macroDefs = _profileData.BackboneDefinitions;

      // Read idenfied backbones list
      var backbonesFound = Extension.GetVariable<List<IdentifiedBackbone>>("r_backbones_found");
      // Two passes follow. First, every selected STF of the current sequence adds the leaf IDs it
      // references to toMatchLeafIds. Then each index leaf selected by xpath_stf_leaf is reported
      // when its ID is missing from that combined list, so a reference from any one STF is enough.
      var toMatchLeafIds = new List<string>();
      //           if r_backbones_found empty ==> fatal error "Unable to find a matching backbone file to check. Please ensure that a backbone has been properly defined in the profile and that the supplied index file or other specified file is a backbone file and that it matches a file within the sequence being checked.", finish
      if(backbonesFound == null)
      {
        Extension.Finding(rule, ai, I18N.AddWrapper("i18n_rule_error_processing"), true,
          I18N.AddWrapper("i18n_rpt_no_backbones_found"));
        return;
      }

      // nProgress counts only backbones that pass both filters, while the total given to
      // ReportProgress is the full list count, filtered entries included.
      int nProgress = 0;
      // For each backbone
      foreach(var backbone in backbonesFound)
      {
        //           if r_current backbone id in backbone id list
        if(backbones.Contains(backbone.Id) || backbones.Length == 0)
        {
          if(string.IsNullOrEmpty(backbone.Sequence))
          {
            rule.ReportProgress(backbone.FileName, nProgress++, backbonesFound.Count);
            XmlDocument doc = Extension.GetXmlDocument(backbone.FileName, parseDTD, rule);
            XmlNamespaceManager nsMgr = Extension.GetXmlNameSpaceManager(backbone.FileName, parseDTD);
            if(nsMgr == null)
            {
              // A backbone that cannot be loaded is only logged, so its references are missing
              // from toMatchLeafIds, and leaves that only it referenced are reported below.
              Logger.Error(_ => _("Could not load xml file {0}", backbone.FileName));
              continue;
            }
            // collect the leaf ids referenced by the STF
            string xpath = "//doc-content/@xlink:href";
            // For Id "stf_2.0" the IDs are read from property elements named leaf-id rather than
            // from the doc-content xlink:href attribute; this test is exact equality, unlike the
            // substring filter above.
            if( backbone.Id.Equals( "stf_2.0"))
                 xpath= "//doc-content/property[@name='leaf-id']";

            foreach(XmlNode node in doc.SelectNodes(xpath, nsMgr))
            {
              // IndexOf gives -1 when there is no '#', so Substring starts at 0 and keeps the
              // whole text: "index.xml#leaf7" and a bare "leaf7" both add "leaf7", and a text
              // ending in '#' adds an empty ID.
              toMatchLeafIds.Add(node.InnerText.Substring(node.InnerText.IndexOf('#') + 1));
            }
          }
        }
      }

      // select STF leaf nodes in the index file using the STF leaf xpath
      var xpathNav = Extension.GetXPathNavigator(indexFile, parseDTD, rule);
      // The index is scanned through an XPath navigator, and the namespace manager for the same
      // file resolves any prefixes in xPath.
      XmlNamespaceManager stfNsMgr = Extension.GetXmlNameSpaceManager(indexFile, parseDTD);

      var toMatchLeafIdsIndex = new List<string>();
      // The filter is prepared before the load test, so xPath is already rewritten:
      // "r_stf_leaf_ids:[not(@modified-file)]" becomes "//leaf[not(@modified-file)]" and the
      // return value is 1.
      int ad = GetStfSpecificXPath(ref xPath, ref toMatchLeafIdsIndex);
      if(stfNsMgr == null || xpathNav == null)
      {
        Extension.Finding(rule, ai, I18N.AddWrapper("i18n_rpt_cannot_load_index_file"), true, indexFile);
        return;
      }
      XPathNodeIterator xmlIterator = xpathNav.Select(xPath, stfNsMgr);

      // progress bar
      nProgress = 0;
      //       for each STF node from the iterator
      while(xmlIterator.MoveNext())
      {
        // With a filter, the ID is taken from the leaf element: if xPath selected an attribute or
        // a child node, ".." moves to its parent first, which must then carry the ID attribute.
        if(ad != 0)
        {
          var nd = xmlIterator.Current;
          if( xmlIterator.Current.Name != "leaf" )
          {
            nd = xmlIterator.Current.SelectSingleNode( "..");
          }
            if( ( ad == 1 && !toMatchLeafIdsIndex.Contains(nd.SelectSingleNode("@ID").Value)) ||
          (ad == -1 && toMatchLeafIdsIndex.Contains(nd.SelectSingleNode("@ID").Value)))
          {
            continue;
          }
        }
        //         progress(++)
        rule.ReportProgress(xmlIterator.Current.GetAttribute("ID", ""), nProgress++, xmlIterator.Count);
        //         if no STF references the current leaf then issue a finding
        if(!toMatchLeafIds.Contains(xmlIterator.Current.GetAttribute("ID", "")))
        {
          // The finding text is the attribute value returned by this GetAttribute call, followed
          // by the leaf ID in square brackets.
          Extension.Finding(rule, ai, I18N.AddWrapper("i18n_txt_rpt_issues_found"), false,
            xmlIterator.Current.GetAttribute("href", "http://www.w3c.org/1999/xlink") + " [" +
            xmlIterator.Current.GetAttribute("ID", "") + "]");
        }
      }
    }

    /// <summary>
    ///   STF: An STF must not reference another STF
    /// </summary>
    [Export("MethodExport")]
    [WorkflowExtensionExport(
      Id = "{57EB9E1A-BD3D-458A-864D-EB428A4475F8}",
      Category = CATEGORY,
      Subject = SUBJECT,
      Check = "STF cannot reference STF",
      Parameters = P_BACKBONES + "," + P_PARSE_DTD,
      LicKey = "eCTD")]
    public void STFCheck_ReferenceToOtherSTF(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
    {
      int ai = Extension.GetActionParamsIndex(rule, modParams);
      Dictionary<string, ActionParam> parms = rule.Implementations[ai].ActionParameters;

      string backbones = Extension.GetParamResolved(P_BACKBONES, parms, modParams);
      var parseDTD = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parms, modParams));
      // variable_with_stf_leaf_ids names the workflow variable that holds the colon-separated STF
      // leaf IDs; when the parameter is empty, r_stf_leaf_ids is used.
      string varLeafIds = Extension.GetParamResolved("variable_with_stf_leaf_ids", parms, modParams, false, "");
      if(string.IsNullOrEmpty(varLeafIds))
      {
        varLeafIds = "r_stf_leaf_ids";
      }

      var macroDefs = _profileData.BackboneDefinitions;

      // Read idenfied backbones list
      var backbonesFound = Extension.GetVariable<List<IdentifiedBackbone>>("r_backbones_found");
      // 	if r_backbones_found empty ==> fatal error "Unable to find a matching backbone file to check. Please ensure that a backbone has been properly defined in the profile and that the supplied index file or other specified file is a backbone file and that it matches a file within the sequence being checked.", finish
      if(backbonesFound == null)
      {
        Extension.Finding(rule, ai, I18N.AddWrapper("i18n_rule_error_processing"), true,
          I18N.AddWrapper("i18n_rpt_no_backbones_found"));
        return;
      }

      // This pattern matches hrefs whose last segment starts with "stf-" and ends in ".xml".
      // "m5/53/stf-abc.xml" matches; "stf-abc.xml" with no slash and "m5/stf-x/doc.pdf" do not.
      Regex stfLeafFile = new Regex( @"/stf-[^/]+\.xml$");
      // r_stf_leaf_ids = r_sequence_path + r_sequence_leaf_ids_list
      List<string> stfLeafIds = new List<string>();
      // Empty entries are dropped, so an empty or missing variable leaves the list empty, which
      // sends every reference through the file-loading branch below.
      stfLeafIds.AddRange(Extension.GetVariable<string>(varLeafIds, "").Split(new char[] {':'}, StringSplitOptions.RemoveEmptyEntries));

      int nProgress = 0;
      {
        //               for each backbone
        foreach(var backbone in backbonesFound)
        {
          //                   if r_current backbone id in backbone id list
          if(backbones.Contains(backbone.Id) || backbones.Length == 0)
          {
            if(string.IsNullOrEmpty(backbone.Sequence))
            {
              //           load backbone file
              XmlDocument doc = Extension.GetXmlDocument(backbone.FileName, parseDTD, rule);
              XmlNamespaceManager nsMgr = Extension.GetXmlNameSpaceManager(backbone.FileName, parseDTD);
              if(nsMgr == null)
              {
                Logger.Error(_ => _("Could not load xml file {0}", backbone.FileName));
                continue;
              }

              //         progress
              rule.ReportProgress(Path.GetFileName(backbone.FileName), nProgress++, backbonesFound.Count);
              // The href list is selected twice: once for the count used in progress messages and
              // once for the loop itself.
              int nAllHrefs = doc.SelectNodes("//doc-content/@xlink:href", nsMgr).Count;
              int nProgress2 = 0; // make it move more frequently
              int nFound = 0;
              foreach(XmlNode node in doc.SelectNodes("//doc-content/@xlink:href", nsMgr))
              {
                // Only STFs with more than 100 hrefs report inner progress, and then once every 31
                // hrefs: nFound reaches 31, exceeds 30, reports and resets. So 200 hrefs report at
                // 31, 62, 93, 124, 155 and 186.
                if(nAllHrefs > 100)
                {
                  nProgress2++;
                  nFound++;
                  if(nFound > 30)
                  {
                    rule.ReportProgress(Path.GetFileName(backbone.FileName) + " " + nProgress2 + "/" + nAllHrefs,
                      nProgress2, nAllHrefs);
                    nFound = 0;
                  }
                }

                string fileName = "";
                string fragmentId = "";
                int posSeqMarker = node.InnerText.IndexOf('#');
                // Hrefs with no '#' or a leading '#' are skipped entirely, as in the other
                // reference checks.
                if(posSeqMarker > 0)
                {
                  fileName = node.InnerText.Substring(0, posSeqMarker);
                  // pathToIndexFile holds the file part of the href resolved against the STF's
                  // folder, and it may be null.
                  string pathToIndexFile = Extension.BuildFullPath(new FileInfo(backbone.FileName).DirectoryName, fileName);
                  // The target is judged in one of two ways. When no STF leaf IDs are known, or
                  // the target lies outside the current sequence folder, the target index is
                  // loaded and the referenced leaf's href is tested against stfLeafFile. Otherwise
                  // the fragment is only looked up in stfLeafIds.
                  if(stfLeafIds.Count == 0 ||
                     !Extension.IsFileInContextFolder(pathToIndexFile, Extension.GetVariable<string>("r_sequence_path_backslash", "")))
                  {
                    fragmentId = node.InnerText.Substring(posSeqMarker + 1);

                    // A null path reaches this branch only after the folder test, and is then
                    // skipped without a finding.
                    if(pathToIndexFile != null)
                    {
                      XmlDocument indexDocument = Extension.GetXmlDocument(pathToIndexFile, parseDTD, rule);
                      XmlNamespaceManager indexNsMgr = Extension.GetXmlNameSpaceManager(pathToIndexFile, parseDTD);
                      if(indexNsMgr == null || indexDocument == null)
                      {
                        Logger.Error(_ => _("Could not load xml file {0}", pathToIndexFile));
                        // A target that fails to load is logged, and the loop continues with the
                        // next href of the same STF.
                        continue;
                      }

                      // the referenced leaf must not point to an STF file
                      XmlNode indexLeafNode = indexDocument.SelectSingleNode(string.Format(@"//xxx:leaf[@ID='{0}']", fragmentId), indexNsMgr);
                      if(indexLeafNode != null)
                      {
                        string leafHref = XmlHelper.GetXmlValue(indexLeafNode, "@xlink:href", indexNsMgr, "");
                        // An empty or missing leaf href never matches, so such a leaf is not
                        // reported.
                        if(!string.IsNullOrEmpty(leafHref) && stfLeafFile.IsMatch(leafHref))
                        {
                          // The finding carries the STF path without the r_app_path prefix and the
                          // raw href that leads to an STF leaf.
                          Extension.Finding(rule, ai, backbone.FileName.Replace(Extension.GetVariable<string>("r_app_path", "?"), ""), false,
                            node.InnerText);
                        }
                      }
                    }
                  }
                  else
                  {
                    fragmentId = node.InnerText.Substring(posSeqMarker + 1);
                    //                     	else if fragmentId in r_stf_leaf_ids then
                    if(stfLeafIds.Contains(fragmentId))
                    {
                      Extension.Finding(rule, ai, backbone.FileName.Replace(Extension.GetVariable<string>("r_app_path", "?"), ""), false,
                        node.InnerText);
                    }
                  }
                }
              }
            }
          }
        }
      }
    }


    /// <summary>
    ///   STF: Reference to all leaves (eCTD v3.2.2)
    /// </summary>
    [Export("MethodExport")]
    [WorkflowExtensionExport(
      Id = "{10F2733C-EB53-4A0D-958E-9B0B3C157063}",
      Category = CATEGORY,
      Subject = SUBJECT,
      Check = "STF must reference leaves",
      Parameters = P_BACKBONES + "," + "check_target_exists" + "," + P_PARSE_DTD,
      LicKey = "eCTD")]
    public void STFCheck_ReferenceToLeaves(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
    {
      int ai = Extension.GetActionParamsIndex(rule, modParams);
      Dictionary<string, ActionParam> parms = rule.Implementations[ai].ActionParameters;

      string backbones = Extension.GetParamResolved(P_BACKBONES, parms, modParams);
      // check_target_exists selects the mode. When false, only STFs with no links at all that are
      // new in this sequence are reported; when true, every link is resolved and checked against
      // its target index.
      var checkTargetExists = Misc.BoolFromString(Extension.GetParamResolved("check_target_exists", parms, modParams));
      var parseDTD = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parms, modParams));

      var macroDefs = _profileData.BackboneDefinitions;

      // Read idenfied backbones list
      var backbonesFound = Extension.GetVariable<List<IdentifiedBackbone>>("r_backbones_found");
      // 	if r_backbones_found empty ==> fatal error "Unable to find a matching backbone file to check. Please ensure that a backbone has been properly defined in the profile and that the supplied index file or other specified file is a backbone file and that it matches a file within the sequence being checked.", finish
      if(backbonesFound == null)
      {
        Extension.Finding(rule, ai, I18N.AddWrapper("i18n_rule_error_processing"), true,
          I18N.AddWrapper("i18n_rpt_no_backbones_found"));
        return;
      }

      // fullPathToIndexFile and stfLeafIds form a one-entry cache shared across all backbones: the
      // leaf ID list is rebuilt only when a reference names a different index than the previous
      // one. References to A, A, B, A therefore load A twice and B once.
      string fullPathToIndexFile = "";
      List<string> stfLeafIds = new List<string>();
      // For each backbone
      foreach(var backbone in backbonesFound)
      {
        //           if r_current backbone id in backbone id list
        if(backbones.Contains(backbone.Id) || backbones.Length == 0)
        {
          if(string.IsNullOrEmpty(backbone.Sequence))
          {
            XmlDocument doc = Extension.GetXmlDocument(backbone.FileName, parseDTD, rule);
            XmlNamespaceManager nsMgr = Extension.GetXmlNameSpaceManager(backbone.FileName, parseDTD);

            if(nsMgr == null)
            {
              Logger.Error(_ => _("Could not load xml file {0}", backbone.FileName));
              continue;
            }

            string xpath = "//doc-content/@xlink:href";
            if( backbone.Id.Equals( "stf_2.0"))
                xpath = "//doc-content/property[@name='leaf-id']";
                
            XmlNodeList nl = doc.SelectNodes(xpath, nsMgr);
            if(checkTargetExists == false)
            {
              if(nl.Count == 0)
              {
                //         if no links in file and the STF is new in the index.xml then report it
                string sequenceIndexFile = Path.Combine(Extension.GetVariable<string>("r_sequence_path"), "index.xml");
                XmlDocument sequenceIndexDoc = Extension.GetXmlDocument(sequenceIndexFile, parseDTD, rule);
                XmlNamespaceManager sequenceIndexNsMgr = Extension.GetXmlNameSpaceManager(sequenceIndexFile, parseDTD);
                // If the sequence index cannot be loaded, nothing is reported for this STF.
                if(sequenceIndexNsMgr != null)
                {
                  XmlNode stfLeafNode = sequenceIndexDoc.SelectSingleNode(
                    string.Format(@"//leaf[contains(@xlink:href,'{0}')]", Path.GetFileName(backbone.FileName)), sequenceIndexNsMgr);
                  if(stfLeafNode != null)
                  {
                    stfLeafNode = stfLeafNode.SelectSingleNode("@operation");
                  }
                  if(stfLeafNode != null && stfLeafNode.InnerText.Equals("new"))
                  {
                    Extension.Finding(rule, ai, I18N.AddWrapper("i18n_txt_rpt_issues_found"), false, backbone.FileName);
                  }
                }
              }
            }
            else
            {
              int nHrefs = nl.Count;
              int nProgress = 0;
              int nFound = 0;
              foreach(XmlNode node in nl)
              {
                if(nHrefs > 100)
                {
                  nProgress++;
                  nFound++;
                  if(nFound > 30)
                  {
                    rule.ReportProgress(Path.GetFileName(backbone.FileName) + " " + nProgress + "/" + nHrefs, nProgress,
                      nHrefs);
                    nFound = 0;
                  }
                }
                string indexFile = "";
                string fragmentId = "";
                int posSeqMarker = node.InnerText.IndexOf('#');
                if(posSeqMarker > 0)
                {
                  indexFile = node.InnerText.Substring(0, posSeqMarker);
                  fragmentId = node.InnerText.Substring(posSeqMarker + 1);
                  //                 if file not found then 
                  //                   ==> Error "STF-Reference Completeness"
                  indexFile = Extension.BuildFullPath(new FileInfo(backbone.FileName).DirectoryName, indexFile);
                  // A null resolved path is reported with the STF path and the raw reference, and
                  // the loop continues with the next node.
                  if(indexFile == null)
                  {
                    Extension.Finding(rule, ai, backbone.FileName.Replace(Extension.GetVariable<string>("r_app_path", "?"), ""), false,
                      node.InnerText);
                    continue;
                  }

                  XmlDocument indexFileXML = null;
                  if(fullPathToIndexFile.Equals(indexFile) == false)
                  {
                    indexFileXML = Extension.GetXmlDocument(indexFile, parseDTD, rule);
                    XmlNamespaceManager nsMgrIndex = Extension.GetXmlNameSpaceManager(indexFile, parseDTD);

                    // A failed load is logged and the reference skipped; the cache key stays
                    // unchanged, so the next reference to the same file tries the load again.
                    if(nsMgrIndex == null || indexFileXML == null)
                    {
                      Logger.Error(_ => _("Could not load xml file {0}", indexFile));
                      continue;
                    }

                    stfLeafIds.Clear();
                    stfLeafIds = new List<string>();

                    // IDs come from unprefixed leaf elements. A leaf without an ID attribute
                    // throws on Value, and the empty catch leaves it out of the list.
                    foreach(XmlNode leafNode in indexFileXML.SelectNodes("//leaf"))
                    {
                      try
                      {
                        stfLeafIds.Add(leafNode.Attributes["ID"].Value);
                      }
                      catch
                      {
                      }
                    }
                    // The cache key is set only once the list has been fully built.
                    fullPathToIndexFile = indexFile;
                    Logger.Info("Built leaf list with " + stfLeafIds.Count + " for " + fullPathToIndexFile);
                  }
                  //           if the referenced leaf does not exist in the index file
                  //             ==> Error "STF-Reference Completeness"

                  if(stfLeafIds.Contains(fragmentId) == false)
                  {
                    // Reported when the fragment matches no leaf ID in the target index file.
                    Extension.Finding(rule, ai, backbone.FileName.Replace(Extension.GetVariable<string>("r_app_path", "?"), ""), false,
                      node.InnerText);
                    Logger.Info(backbone.FileName + " 1833 Error found " + fragmentId);
                  }
                  else if( backbone.Id.Equals( "stf_2.0"))
                  {
                    // For stf_2.0 the parent doc-content must also have an xlink:href that
                    // resolves from the STF folder. An unresolvable href is reported with the raw
                    // reference; a missing href is reported with the missing-href text as a
                    // prefix.
                    XmlNode xn = node.SelectSingleNode( "../@xlink:href", nsMgr);
                    if( xn != null)
                    {
                        if (Extension.BuildFullPath(new FileInfo(backbone.FileName).DirectoryName, xn.InnerText) == null)
                        {
                            Extension.Finding(rule, ai, backbone.FileName.Replace(Extension.GetVariable<string>("r_app_path", "?"), ""), false,
                            node.InnerText);
                        }
                    }
                    else
                    {
                      Extension.Finding(rule, ai, backbone.FileName.Replace(Extension.GetVariable<string>("r_app_path", "?"), ""), false,
                        I18N.AddWrapper("i18n_txt_rpt_stf_missing_href") + node.InnerText);
                    }
                  }
                }
              }
            }
          }
        }
      }
    }


    /// <summary>
    ///   STF: Study ids must not change against the previous sequence
    /// </summary>
    [Export("MethodExport")]
    [WorkflowExtensionExport(
      Id = "{54660E00-FFE2-4527-8780-477747E50D3E}",
      Category = CATEGORY,
      Subject = SUBJECT,
      Check = "STF Study Ids must remain constant",
      Parameters = P_XML_FILE + "," + P_XPATH + "," + "check_all_sequences" + "," + P_PARSE_DTD,
      LicKey = "eCTD")]
    public void STFCheck_StudyIdsMustNotChange(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
    {
      int ai = Extension.GetActionParamsIndex(rule, modParams);
      Dictionary<string, ActionParam> parms = rule.Implementations[ai].ActionParameters;

      string xmlSource = Extension.GetParamResolved(P_XML_FILE, parms, modParams);
      string xPath = Extension.GetParamResolved(P_XPATH, parms, modParams);
      var checkAllSequences = Misc.BoolFromString(Extension.GetParamResolved("check_all_sequences", parms, modParams));
      var parseDTD = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parms, modParams));

      // ?Key or File?
      xmlSource = Extension.GetIndexFileFromBackboneKeyOrFile(rule, ai, xmlSource, false);
      if(string.IsNullOrEmpty(xmlSource))
        return;

      // Process current xmlsource/backbone


      var sequence = Extension.GetVariable<string>("r_app_sequence");
      // Only the current sequence is compared, and the r_app_sequence value only appears in the
      // finding text.
      CheckStudyIdHistory(rule, ai, xmlSource, xPath, sequence, parseDTD);

      // With check_all_sequences set, the current-sequence check above still runs, and any
      // findings have already been passed to Finding before this exception ends the rule.
      if(checkAllSequences)
      {
        throw new Exception("Checking all sequences is no longer supported!");
      }
    }

    /// <summary>
    /// Compares each replacing STF with the STF it replaces. For every selected index leaf that has
    /// both xlink:href and modified-file, the new STF is resolved from the index folder and the old
    /// one through ResolveIndexReference, and their study identifiers are compared. Load failures
    /// of the new STF are only logged; those of the old STF are reported.
    /// </summary>
    private void CheckStudyIdHistory(IWorkflowActivity rule, int implementationIndex, string file, string xPath, string sequence, bool parseDTD)
    {
      XmlDocument doc = Extension.GetXmlDocument(file, parseDTD, rule);
      XmlNamespaceManager nsMgr = Extension.GetXmlNameSpaceManager(file, parseDTD);
      if(nsMgr == null || doc == null)
      {
        Logger.Error(_ => _("Could not load xml file {0}", file));
        return;
      }
      var toMatchInIndex = new List<string>();
      int ad = GetStfSpecificXPath(ref xPath, ref toMatchInIndex);


      // BasePath is the index file's folder; it resolves the new STF and is stripped from the path
      // shown in findings.
      string BasePath = new FileInfo(file).DirectoryName;
      foreach(XmlNode xn in doc.SelectNodes(xPath, nsMgr))
      {
        if(ad == 0 || (ad == 1 && toMatchInIndex.Contains(xn.SelectSingleNode("@ID").Value)) ||
           (ad == -1 && !toMatchInIndex.Contains(xn.SelectSingleNode("@ID").Value)))
        {
          string stfPath = XmlHelper.ValueFromNode(xn.SelectSingleNode("@xlink:href", nsMgr), "");
          string modifiedFileRelPath = XmlHelper.ValueFromNode(xn.SelectSingleNode("@modified-file", nsMgr), "");
          // Leaves lacking either attribute are skipped, so only leaves that name both a current
          // file and a modified file are compared.
          if(!String.IsNullOrEmpty(stfPath) && !String.IsNullOrEmpty(modifiedFileRelPath))
          {
            string pathToNewSTF = Extension.BuildFullPath(BasePath, stfPath);
            string pathToOldSTF;

            if(pathToNewSTF != null)
            {
              XmlDocument subDoc = Extension.GetXmlDocument(pathToNewSTF, parseDTD, rule);
              XmlNamespaceManager nsMgrSubDoc = Extension.GetXmlNameSpaceManager(pathToNewSTF, parseDTD);
              if(subDoc == null || nsMgrSubDoc == null)
              {
                Logger.Error(_ => _("Could not load xml file {0}", pathToNewSTF));
                continue;
              }

              // The modified-file reference is resolved relative to the index file; an empty
              // result skips the leaf without a finding.
              pathToOldSTF = Extension.ResolveIndexReference(rule, modifiedFileRelPath, file, true);

              if(!String.IsNullOrEmpty(pathToOldSTF))
              {
                XmlDocument subDoc2 = Extension.GetXmlDocument(pathToOldSTF, parseDTD, rule);
                XmlNamespaceManager nsMgrSubDoc2 = Extension.GetXmlNameSpaceManager(pathToOldSTF, parseDTD);
                // If the old STF cannot be loaded, the finding names both the modified-file
                // reference and the resolved path, and the same path is logged.
                if(subDoc2 == null || nsMgrSubDoc2 == null)
                {
                  Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_issues_found"), false,
                    I18N.AddWrapper("i18n_rpt_cannot_process_file") + " " + modifiedFileRelPath + " (" + pathToOldSTF +
                    ")");
                  Logger.Error(_ => _("Could not load xml file {0}", pathToOldSTF));
                }
                else
                {
                  string sNewStudyId = XmlHelper.ValueFromNode(subDoc.SelectSingleNode(@"//study-identifier/study-id",
                    nsMgrSubDoc), "");
                  // "???" marks an old STF without study-identifier/study-id and triggers a
                  // fallback to document-identifier/doc-id. The new STF has no fallback and
                  // defaults to "", so an old doc-id "X1" matches a new study-id "X1", but a new
                  // STF with only a doc-id gives "" and is reported.
                  string sOldStudyId = XmlHelper.ValueFromNode(subDoc2.SelectSingleNode(@"//study-identifier/study-id",
                    nsMgrSubDoc2), "???");
                  if(sOldStudyId.Equals("???"))
                  {
                    sOldStudyId = XmlHelper.ValueFromNode(subDoc2.SelectSingleNode(@"//document-identifier/doc-id",
                      nsMgrSubDoc2), "");
                  }
                  // For sequence "0004", old "S-01" and new "S-02", the text is "0004: [S-01] ===>
                  // [S-02] (\m5\stf-s.xml)", where the path is the new STF relative to BasePath;
                  // the comparison is ordinal and exact.
                  if(!sNewStudyId.Equals(sOldStudyId))
                  {
                    //$(sequence): current stf study id is different than the stf study id in the same file of a previous sequence | $(currentstf_subpath) | $(pastfile_subpath) | $(studyid_current) | $(studyid_past)"
                    Extension.Finding(rule, implementationIndex, I18N.AddWrapper("i18n_txt_rpt_stf_study_id_changed"), false,
                      string.Format("{0}: [{1}] ===> [{2}] ({3})", sequence, sOldStudyId, sNewStudyId,
                        pathToNewSTF.Replace(BasePath, "")));
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    ///   STF: File name must match the configured pattern
    /// </summary>
    [Export("MethodExport")]
    [WorkflowExtensionExport(
      Id = "{349020AA-2164-4B6E-B22C-5C71EBE34BE3}",
      Category = CATEGORY,
      Subject = SUBJECT,
      Check = "STF File Names",
      Parameters = P_BACKBONES + "," + "regex" + "," + "save_results_to",
      LicKey = "eCTD")]
    public void STFCheck_STFFileName(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
    {
      int ai = Extension.GetActionParamsIndex(rule, modParams);
      Dictionary<string, ActionParam> parms = rule.Implementations[ai].ActionParameters;

      string backbones = Extension.GetParamResolved(P_BACKBONES, parms, modParams);
      // The regex is matched against the full backbone file path, folders included, so a pattern
      // anchored with ^ must account for the whole path.
      var regex = Extension.GetParamResolved("regex", parms, modParams, true);
      // hide_findings only suppresses findings; non-matching files are still collected for
      // save_results_to.
      var hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", parms, modParams, true,"false"));
      string saveResultsToVariable = Extension.GetParamResolved("save_results_to", parms, modParams, true);

      Regex STFRegex = new Regex(regex);
      var macroDefs = _profileData.BackboneDefinitions;

      // Read idenfied backbones list
      var backbonesFound = Extension.GetVariable<List<IdentifiedBackbone>>("r_backbones_found");
      // 	if r_backbones_found empty ==> fatal error "Unable to find a matching backbone file to check. Please ensure that a backbone has been properly defined in the profile and that the supplied index file or other specified file is a backbone file and that it matches a file within the sequence being checked.", finish
      if(backbonesFound == null)
      {
        Extension.Finding(rule, ai, I18N.AddWrapper("i18n_rule_error_processing"), true,
          I18N.AddWrapper("i18n_rpt_no_backbones_found"));
        return;
      }

      List<string> fileList = new List<string>();
      // For each backbone
      foreach(var backbone in backbonesFound)
      {
        //           if r_current backbone id in backbone id list
        if(backbones.Contains(backbone.Id) || backbones.Length == 0)
        {
          if(string.IsNullOrEmpty(backbone.Sequence))
          {
            if(STFRegex.IsMatch(backbone.FileName) == false)
            {
              if(hideFindings == false)
              {
                Extension.Finding(rule, ai, I18N.AddWrapper("i18n_txt_rpt_stf_file_name_incorrect"), false,
                  backbone.FileName.Replace(Extension.GetVariable<string>("r_app_path", "?"), ""));
              }
              fileList.Add(backbone.FileName);
            }
          }
        }
      }
      // The variable receives the full paths of non-matching files joined by "|", such as
      // "a.xml|b.xml"; with no mismatches it is still set, to an empty string.
      if(!string.IsNullOrEmpty(saveResultsToVariable))
      {
        Extension.SetVariable<string>(saveResultsToVariable, String.Join("|", fileList));
      }
    }


    /// <summary>
    ///   STF: Meta Data title versus referenced target element title
    /// </summary>
    [Export("MethodExport")]
    [WorkflowExtensionExport(
      Id = "{CE9FA8AC-8E87-4468-9080-F4B2CC85E317}",
      Category = CATEGORY,
      Subject = SUBJECT,
      Check = "STF XML title and leaf element title should match",
      Parameters = P_XML_FILE + "," + P_XPATH + "," + P_PARSE_DTD,
      LicKey = "eCTD")]
    public void STFCheck_TitleMatch(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
    {
      int ai = Extension.GetActionParamsIndex(rule, modParams);
      Dictionary<string, ActionParam> parms = rule.Implementations[ai].ActionParameters;

      string xmlSource = Extension.GetParamResolved(P_XML_FILE, parms, modParams);
      string xPath = Extension.GetParamResolved(P_XPATH, parms, modParams);
      var parseDTD = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parms, modParams));

      // ?Key or File?
      xmlSource = Extension.GetIndexFileFromBackboneKeyOrFile(rule, ai, xmlSource);
      if(string.IsNullOrEmpty(xmlSource))
        return;

      var doc = Extension.GetXmlDocument(xmlSource, parseDTD, rule);
      XmlNamespaceManager nsMgr = Extension.GetXmlNameSpaceManager(xmlSource, parseDTD);

      if(nsMgr == null || doc == null)
      {
        Logger.Error(_ => _("Could not load xml file {0}", xmlSource));
        return;
      }

      var toMatchInIndex = new List<string>();
      int ad = GetStfSpecificXPath(ref xPath, ref toMatchInIndex);

      // Each selected leaf's STF is found through its xlink:href, resolved relative to the index
      // file's folder.
      var nodes = doc.SelectNodes(xPath, nsMgr);

      foreach(XmlNode node in nodes)
      {
        if(ad == 0 || (ad == 1 && toMatchInIndex.Contains(node.SelectSingleNode("@ID").Value)) ||
           (ad == -1 && !toMatchInIndex.Contains(node.SelectSingleNode("@ID").Value)))
        {
          string stfPath = XmlHelper.ValueFromNode(node.SelectSingleNode("@xlink:href", nsMgr), "");
          if(!String.IsNullOrEmpty(stfPath))
          {
            string pathToSTF = Extension.BuildFullPath(new FileInfo(xmlSource).DirectoryName, stfPath);

            if(pathToSTF != null)
            {
              XmlDocument subDoc = Extension.GetXmlDocument(pathToSTF, parseDTD, rule);
              XmlNamespaceManager nsMgrSubDoc = Extension.GetXmlNameSpaceManager(pathToSTF, parseDTD);
              if(subDoc == null || nsMgrSubDoc == null)
              {
                Logger.Error(_ => _("Could not load xml file {0}", pathToSTF));
                continue;
              }
              // The union XPath returns whichever title comes first in document order, under
              // study-identifier or document-identifier; with neither, the STF title is "".
              string titleTargetElem = XmlHelper.ValueFromNode(
                subDoc.SelectSingleNode(@"//study-identifier/title|//document-identifier/title", nsMgrSubDoc), "");
              // The leaf's title child is read without the namespace manager, so only a title in
              // no namespace is found; a missing title gives "" and differs from any non-empty STF
              // title.
              string titleMetaBlock = XmlHelper.ValueFromNode(node.SelectSingleNode(@"title"), "");
              if(!titleTargetElem.Equals(titleMetaBlock))
              {
                // The finding text is "ID: [STF title] / [leaf title]", using "?" when the leaf
                // has no ID attribute.
                string nodeValue = XmlHelper.ValueFromNode(node.SelectSingleNode(@"@ID"), "?");
                //          if title differs then
                //            Error 17.3 "STF-Consistency": "STF node title differs from targetted STF node title | (stf file)(node id)(currenttitle)(target stf title) 
                Extension.Finding(rule, ai, I18N.AddWrapper("i18n_txt_rpt_stf_study_title_mismatch"), false,
                  string.Format("{0}: [{1}] / [{2}]", nodeValue, titleTargetElem, titleMetaBlock));
              }
            }
          }
        }
      }
    }

    /// <summary>
    ///   STF: Meta Data title versus referenced target STF doc-content title
    /// </summary>
    [Export("MethodExport")]
    [WorkflowExtensionExport(
      Id = "{BB289749-05E5-4A81-8F4E-AD3411F9C6A3}",
      Category = CATEGORY,
      Subject = SUBJECT,
      Check = "STF doc-content title and leaf element title should match",
      Parameters = P_BACKBONES + "," + "xpath_to_href" + "," + P_PARSE_DTD,
      LicKey = "eCTD")]
    public void STFCheck_TitleMatchDocContent(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
    {
      int ai = Extension.GetActionParamsIndex(rule, modParams);
      Dictionary<string, ActionParam> parms = rule.Implementations[ai].ActionParameters;

      // Unlike the other backbone checks, this one selects backbones whose Id starts with the
      // parameter, ignoring case: "stf" selects "stf_2.0" and "STF_1", and an empty value selects
      // all.
      string doSelectThisBackbone = Extension.GetParamResolved(P_BACKBONES, parms, modParams);
      string xPath = Extension.GetParamResolved("xpath_to_href", parms, modParams);
      var parseDTD = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parms, modParams));

      var macroDefs = _profileData.BackboneDefinitions;

      // Read idenfied backbones list
      var backbonesFound = Extension.GetVariable<List<IdentifiedBackbone>>("r_backbones_found");
      // 	if r_backbones_found empty ==> fatal error "Unable to find a matching backbone file to check. Please ensure that a backbone has been properly defined in the profile and that the supplied index file or other specified file is a backbone file and that it matches a file within the sequence being checked.", finish
      if(backbonesFound == null)
      {
        Extension.Finding(rule, ai, I18N.AddWrapper("i18n_rule_error_processing"), true,
          I18N.AddWrapper("i18n_rpt_no_backbones_found"));
        return;
      }

      // For each backbone
      foreach(var backbone in backbonesFound)
      {
        //           if r_current backbone id starts with the selected backbone id
        if(backbone.Id.StartsWith(doSelectThisBackbone, StringComparison.InvariantCultureIgnoreCase) ||
           doSelectThisBackbone.Length == 0)
        {
          if(string.IsNullOrEmpty(backbone.Sequence))
          {
            XmlDocument doc = Extension.GetXmlDocument(backbone.FileName, parseDTD, rule);
            XmlNamespaceManager nsMgr = Extension.GetXmlNameSpaceManager(backbone.FileName, parseDTD);
            if(nsMgr == null || doc == null)
            {
              Logger.Error(_ => _("Could not load xml file {0}", backbone.FileName));
              continue;
            }
            // Inner progress uses the same throttle as the other loops: only above 100 doc-content
            // elements, and then once every 31 of them.
            int nHrefs = doc.SelectNodes("//doc-content").Count;
            int nProgress = 0;
            int nFound = 0;
            foreach(XmlNode node in doc.SelectNodes("//doc-content"))
            {
              if(nHrefs > 100)
              {
                nProgress++;
                nFound++;
                if(nFound > 30)
                {
                  rule.ReportProgress(Path.GetFileName(backbone.FileName) + " " + nProgress + "/" + nHrefs, nProgress,
                    nHrefs);
                  nFound = 0;
                }
              }

              // xpath_to_href is evaluated relative to each doc-content and should yield its
              // file#fragment reference. With no match the value is "", no '#' is found, and the
              // doc-content is skipped.
              string sApproachToTarget = XmlHelper.ValueFromNode(node.SelectSingleNode(xPath, nsMgr), "");
              string titleMetaBlockNode = XmlHelper.ValueFromNode(node.SelectSingleNode(@"title", nsMgr), "");
              // doc-content elements without a title, or with an empty one, are skipped entirely.
              if(!String.IsNullOrEmpty(titleMetaBlockNode))
              {
                //         if the index file exists then
                //           if not exists leaf[ @ID = fragmentId ] or its title differs then
                //             Output "STF-Consistency": "STF meta data element content does not equal the target STF node for title element"
                string indexFile = "";
                string fragmentId = "";
                int posSeqMarker = sApproachToTarget.IndexOf('#');
                if(posSeqMarker > 0)
                {
                  indexFile = sApproachToTarget.Substring(0, posSeqMarker);
                  fragmentId = sApproachToTarget.Substring(posSeqMarker + 1);

                  indexFile = Extension.BuildFullPath(new FileInfo(backbone.FileName).DirectoryName, indexFile);
                  // An unresolvable index path is reported with the index-not-found text appended
                  // to the reference.
                  if(indexFile == null)
                  {
                    Extension.Finding(rule, ai, backbone.FileName.Replace(Extension.GetVariable<string>("r_app_path", "?"), ""), false,
                      sApproachToTarget + " ===> " + I18N.AddWrapper("i18n_txt_rpt_stf_ich_index_file_not_found"));
                  }
                  else
                  {
                    XmlDocument indexFileXML = Extension.GetXmlDocument(indexFile, parseDTD, rule);
                    XmlNamespaceManager nsMgrIndex = Extension.GetXmlNameSpaceManager(indexFile, parseDTD);
                    if(nsMgrIndex == null || indexFileXML == null)
                    {
                      Logger.Error(_ => _("Could not load xml file {0}", indexFile));
                      // An index that fails to load is logged, and the loop continues with the
                      // next doc-content.
                      continue;
                    }
                    XmlNode indexEleNode = indexFileXML.SelectSingleNode(
                      string.Format(@"//xxx:leaf[@ID='{0}']", fragmentId), nsMgrIndex);
                    // A fragment with no matching leaf is reported with its own text, separately
                    // from a title mismatch.
                    if(indexEleNode == null)
                    {
                      Extension.Finding(rule, ai, backbone.FileName.Replace(Extension.GetVariable<string>("r_app_path", "?"), ""), false,
                        sApproachToTarget + " ===> " + I18N.AddWrapper("i18n_txt_rpt_stf_missing_leaf_in_index_for_href_in_stf"));
                    }
                    else
                    {
                      // check the chapter/leaf title
                      string chapterLeafTitlenNode = XmlHelper.ValueFromNode(indexEleNode.SelectSingleNode(@"title"), "");
                      // The comparison is exact: a leaf title "Study 1 report" against a
                      // doc-content title "Study 1 Report" is reported as "ref: [Study 1 report] /
                      // [Study 1 Report]".
                      if(!chapterLeafTitlenNode.Equals(titleMetaBlockNode))
                      {
                        Extension.Finding(rule, ai, backbone.FileName.Replace(Extension.GetVariable<string>("r_app_path", "?"), ""), false,
                        sApproachToTarget + ": " + string.Format( "[{0}] / [{1}]", chapterLeafTitlenNode, titleMetaBlockNode));
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    ///   STF: Check STFs referenced in the index XML for non existent files.
    /// </summary>
    [Export("MethodExport")]
    [WorkflowExtensionExport(
      Id = "{63800C27-8E48-4A09-9F08-F73BB8FA0BEA}",
      Category = CATEGORY,
      Subject = SUBJECT,
      Check = "STF file not found",
      Parameters = P_XML_FILE + "," + P_XPATH + "," + P_PARSE_DTD,
      LicKey = "eCTD")]
    public void STFCheck_STFFileExistence(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
    {
      int ai = Extension.GetActionParamsIndex(rule, modParams);
      Dictionary<string, ActionParam> parms = rule.Implementations[ai].ActionParameters;

      string xmlSource = Extension.GetParamResolved(P_XML_FILE, parms, modParams);
      string xpath = Extension.GetParamResolved(P_XPATH, parms, modParams);
      var parseDTD = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parms, modParams));

      // ?Key or File?
      xmlSource = Extension.GetIndexFileFromBackboneKeyOrFile(rule, ai, xmlSource);
      if(string.IsNullOrEmpty(xmlSource))
        return;

      var doc = Extension.GetXmlDocument(xmlSource, parseDTD, rule);
      var nsMgr = Extension.GetXmlNameSpaceManager(xmlSource, parseDTD);

      if(nsMgr == null || doc == null)
      {
        Extension.Finding(rule, ai, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, xmlSource);
        return;
      }

      var stfList = new List<string>();
      int ad = GetStfSpecificXPath(ref xpath, ref stfList);
      var nodes = doc.SelectNodes(xpath, nsMgr);
      foreach(XmlNode node in nodes)
      {
        XmlNode xn = node;
        // Without a filter, xpath must select the href nodes themselves, since their inner text is
        // used as the path. With a filter it selects //leaf elements, and the href is read from
        // each kept leaf.
        if(ad != 0)
        {
          if((ad == 1 && !stfList.Contains(node.SelectSingleNode("@ID").Value)) ||
             (ad == -1 && stfList.Contains(node.SelectSingleNode("@ID").Value)))
            continue;
          xn = node.SelectSingleNode("@xlink:href", nsMgr);
        }
        // Paths are resolved from the index file's folder, while the finding shows the raw href
        // text rather than the resolved path.
        if(!Extension.FileExists(Extension.BuildFullPath(new FileInfo(xmlSource).DirectoryName, xn.InnerText)))
        {
          Extension.Finding(rule, ai, I18N.AddWrapper("i18n_rpt_cannot_find_file"), false, xn.InnerText);
        }
      }
    }
    /// <summary>
    ///   STF: Check number of references to STFs
    /// </summary>
    [Export("MethodExport")]
    [WorkflowExtensionExport(
      Id = "{5E1CDD04-B2F5-4012-843D-4FF22016AA90}",
      Category = CATEGORY,
      Subject = SUBJECT,
      Check = "STF must not be referenced more than once",
      Parameters = P_XML_FILE + "," + P_XPATH + "," + P_PARSE_DTD,
      LicKey = "eCTD")]
    public void STFCheck_STFReferenceCount(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
    {
      int ai = Extension.GetActionParamsIndex(rule, modParams);
      Dictionary<string, ActionParam> parms = rule.Implementations[ai].ActionParameters;

      string xmlSource = Extension.GetParamResolved(P_XML_FILE, parms, modParams);
      string xpath = Extension.GetParamResolved(P_XPATH, parms, modParams);
      var parseDTD = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parms, modParams));

      // ?Key or File?
      xmlSource = Extension.GetIndexFileFromBackboneKeyOrFile(rule, ai, xmlSource);
      if(string.IsNullOrEmpty(xmlSource))
        return;

      var doc = Extension.GetXmlDocument(xmlSource, parseDTD, rule);
      XmlNamespaceManager nsMgr = Extension.GetXmlNameSpaceManager(xmlSource, parseDTD);

      if(nsMgr == null || doc == null)
      {
        Extension.Finding(rule, ai, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, xmlSource);
        return;
      }
      var toMatchInIndex = new List<string>();
      int ad = GetStfSpecificXPath(ref xpath, ref toMatchInIndex);
      // refFrequency records hrefs already seen, and reported prevents repeat findings, so each
      // duplicated href yields exactly one finding.
      List<string> refFrequency = new List<string>();
      List<string> reported = new List<string>();
      XmlNodeList xnl = doc.SelectNodes(xpath, nsMgr);
      foreach(XmlNode node in xnl)
      {
        XmlNode xn = node;
        if(ad != 0)
        {
          if((ad == 1 && !toMatchInIndex.Contains(node.SelectSingleNode("@ID").Value)) ||
             (ad == -1 && toMatchInIndex.Contains(node.SelectSingleNode("@ID").Value)))
            continue;
          xn = node.SelectSingleNode("@xlink:href", nsMgr);
        }
        // For hrefs A, B, A, A: A and B are recorded, the second A is reported and marked, and the
        // third A falls to the else branch and is recorded again, giving one finding. Texts are
        // compared raw, so "a.xml" and "./a.xml" count as different.
        if(refFrequency.Contains(xn.InnerText) && reported.Contains(xn.InnerText) == false)
        {
          Extension.Finding(rule, ai, I18N.AddWrapper("i18n_txt_rpt_issues_found"), false, xn.InnerText);
          reported.Add(xn.InnerText);
        }
        else
        {
          refFrequency.Add(xn.InnerText);
        }
      }
    }

    /// <summary>
    ///   STF: Report STFs in which the configured doc-content title xpath matches
    /// </summary>
    [Export("MethodExport")]
    [WorkflowExtensionExport(
      Id = "{B7EF7626-347B-488D-B25C-0A39B487EF5F}",
      Category = CATEGORY,
      Subject = SUBJECT,
      Check = "STF doc-content title used",
      Parameters = P_BACKBONES + "," + P_XPATH + "," +  P_PARSE_DTD,
      LicKey = "eCTD")]
    public void STFCheck_DocContentTitleUsed(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
    {
      int ai = Extension.GetActionParamsIndex(rule, modParams);
      Dictionary<string, ActionParam> parms = rule.Implementations[ai].ActionParameters;

      string backbones = Extension.GetParamResolved(P_BACKBONES, parms, modParams);
      string xPath = Extension.GetParamResolved(P_XPATH, parms, modParams);
      var parseDTD = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parms, modParams));

      var macroDefs = _profileData.BackboneDefinitions;

      // Read idenfied backbones list
      var backbonesFound = Extension.GetVariable<List<IdentifiedBackbone>>("r_backbones_found");
      // 	if r_backbones_found empty ==> fatal error "Unable to find a matching backbone file to check. Please ensure that a backbone has been properly defined in the profile and that the supplied index file or other specified file is a backbone file and that it matches a file within the sequence being checked.", finish
      if(backbonesFound == null)
      {
        Extension.Finding(rule, ai, I18N.AddWrapper("i18n_rule_error_processing"), true,
          I18N.AddWrapper("i18n_rpt_no_backbones_found"));
        return;
      }

      // For each backbone
      foreach(var backbone in backbonesFound)
      {
        //           if r_current backbone id in backbone id list
        if(backbones.Contains(backbone.Id) || backbones.Length == 0)
        {
          if(string.IsNullOrEmpty(backbone.Sequence))
          {
            XmlDocument doc = Extension.GetXmlDocument(backbone.FileName, parseDTD, rule);
            XmlNamespaceManager nsMgr = Extension.GetXmlNameSpaceManager(backbone.FileName, parseDTD);
            if(nsMgr == null)
            {
              Logger.Error(_ => _("Could not load xml file {0}", backbone.FileName));
              continue;
            }
            // One finding per STF in which xPath selects at least one node, however many match.
            if(doc.SelectNodes(xPath, nsMgr).Count > 0)
            {
              Extension.Finding(rule, ai, I18N.AddWrapper("i18n_txt_rpt_issues_found"), false,
                backbone.FileName.Replace(Extension.GetVariable<string>("r_app_path", "?"), ""));
            }
          }
        }
      }
    }

    /// <summary>
    ///   STF: leaf meta data needs metadata
    /// </summary>
    [Export("MethodExport")]
    [WorkflowExtensionExport(
      Id = "{990E6FFB-D55C-4D43-ABE9-25E1CEB46400}",
      Category = CATEGORY,
      Subject = SUBJECT,
      Check = "STF Meta Data Existence",
      Parameters = P_XML_FILE + "," + P_XPATH + "," + "xpath_metadata" + "," + P_PARSE_DTD,
      LicKey = "eCTD")]
    public void STFCheck_MetaDataExistence(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
    {
      int ai = Extension.GetActionParamsIndex(rule, modParams);
      Dictionary<string, ActionParam> parms = rule.Implementations[ai].ActionParameters;

      string xmlSource = Extension.GetParamResolved(P_XML_FILE, parms, modParams);
      string xPath = Extension.GetParamResolved(P_XPATH, parms, modParams);
      string xPathMetadata = Extension.GetParamResolved("xpath_metadata", parms, modParams);
      var parseDTD = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parms, modParams));

      // ?Key or File?
      xmlSource = Extension.GetIndexFileFromBackboneKeyOrFile(rule, ai, xmlSource);
      if(string.IsNullOrEmpty(xmlSource))
        return;

      // Process current xmlsource/backbone
      var doc = Extension.GetXmlDocument(xmlSource, parseDTD, rule);
      XmlNamespaceManager nsMgr = Extension.GetXmlNameSpaceManager(xmlSource, parseDTD);
      if(nsMgr == null || doc == null)
      {
        Extension.Finding(rule, ai, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, xmlSource);
        return;
      }
      var STFIds = new List<string>();
      bool foundSeparator = false;
      if(xPath.StartsWith("r_stf_leaf_ids:"))
      {
        // Split keeps empty entries here, so an empty variable yields one empty ID.
        STFIds.AddRange(Extension.GetVariable<string>("r_stf_leaf_ids", "").Split(new char[] {':'}));
        xPath = xPath.Replace("r_stf_leaf_ids:", "");
        foundSeparator = true;
      }
      var nodes = doc.SelectNodes(xPath, nsMgr);
      foreach(XmlNode node in nodes)
      {
        // Without the prefix, xPath must select href nodes directly; with it, each leaf whose ID
        // is listed supplies its xlink:href.
        XmlNode xn = node;
        if(foundSeparator)
        {
          if(!STFIds.Contains(node.SelectSingleNode("@ID").Value))
            continue;
          xn = node.SelectSingleNode("@xlink:href", nsMgr);
        }
        // Only STF files that exist are inspected; a missing file produces no finding in this
        // check.
        var newStuff = Extension.BuildFullPath(new FileInfo(xmlSource).DirectoryName, xn.InnerText);
        if(Extension.FileExists(newStuff))
        {
          var subdoc = Extension.GetXmlDocument(newStuff, parseDTD, rule);
          XmlNamespaceManager subnsMgr = Extension.GetXmlNameSpaceManager(newStuff, parseDTD);
          if(subdoc != null && subnsMgr != null)
          {
            // xpath_metadata runs without a namespace manager, so it can only use unprefixed
            // names. A missing node, or one with empty text, is reported with the STF path
            // relative to r_app_path.
            XmlNode xn2 = subdoc.SelectSingleNode(xPathMetadata);
            if(xn2 == null || string.IsNullOrEmpty(xn2.InnerText))
            {
              Extension.Finding(rule, ai, I18N.AddWrapper("i18n_txt_rpt_stf_missing_metadata"), false,
                newStuff.Replace(Extension.GetVariable<string>("r_app_path", "?"), ""));
            }
          }
        }
      }
    }

    /// <summary>
    ///   Check PI's for existing stylesheets
    /// </summary>
    [Export( "MethodExport")]
    [WorkflowExtensionExport(
       Id = "{6C762EC0-FF44-4138-B47A-17FC66102BB7}",
       Category = CATEGORY,
       Subject = SUBJECT,
       Check = "STF stylesheet version used",
       Parameters = P_BACKBONES + ","+ P_PARSE_DTD + ",expected_version,save_errors_to,report_errors,error_text,save_success_to",
       LicKey = "eCTD")]
    public void STFCheck_StylesheetVersion( IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
    {
      int implementationIndex = Extension.GetActionParamsIndex( rule, modParams);
      Dictionary<string, ActionParam> parms = rule.Implementations[implementationIndex].ActionParameters;
 
      var backbones = Extension.GetParamResolved( P_BACKBONES, parms, modParams, false, "");
      var boolReportErrors = Misc.BoolFromString( Extension.GetParamResolved( "report_errors", parms, modParams, false, "false"));
      var errorText = Extension.GetParamResolved( "error_text", parms, modParams, false, "");
      var varErrors = Extension.GetParamResolved( "save_errors_to", parms, modParams, false, "");
      var varSuccess = Extension.GetParamResolved( "save_success_to", parms, modParams, false, "");
      var expectedSeqVersion = Extension.GetParamResolved( "expected_version", parms, modParams, false, "");

      var macroDefs = _profileData.BackboneDefinitions;

      // Read idenfied backbones list
      var backbonesFound = Extension.GetVariable<List<IdentifiedBackbone>>( "r_backbones_found");
      // 	if r_backbones_found empty ==> fatal error "Unable to find a matching backbone file to check. Please ensure that a backbone has been properly defined in the profile and that the supplied index file or other specified file is a backbone file and that it matches a file within the sequence being checked.", finish
      if( backbonesFound == null)
      {
        Extension.Finding( rule, implementationIndex, I18N.AddWrapper("i18n_rule_error_processing"), true, I18N.AddWrapper("i18n_rpt_no_backbones_found"));
        return;
      }

      // For each backbone
      foreach( var backbone in backbonesFound)
      {
        //           if r_current backbone id in backbone id list
        if( backbones.Contains(backbone.Id) || backbones.Length == 0)
        {
          //           if it's the current sequence
          if( string.IsNullOrEmpty(backbone.Sequence))
          {
            // Any failure while loading the STF, finding the stylesheet instruction or reading its
            // href lands in the catch and is handed to HandleError as a missing-stylesheet error
            // together with the exception.
            try
            {
              // The file is loaded with XDocument directly instead of through the helper, and only
              // top-level nodes are scanned. First throws when there is no xml-stylesheet
              // instruction.
              var xProcessingInstruction = (XProcessingInstruction)XDocument.Load( IO.RemoveLongPathPrefix(backbone.FileName)).Nodes().First( node => node.NodeType == XmlNodeType.ProcessingInstruction && ((XProcessingInstruction)node).Target == "xml-stylesheet");
              // The instruction's data is a list of pseudo-attributes, so it is parsed as the
              // attribute list of an element named n: data type="text/xsl" href="stf.xsl" yields
              // href "stf.xsl". Without an href, Attribute returns null and reading Value throws
              // into the catch.
              string href = XDocument.Parse("<n "+xProcessingInstruction.Data + " />").Root.Attribute("href").Value;
              // Forward slashes in the href become backslashes before the href and the STF's
              // folder are passed to IO.BuildFullPath1 and the result is tested with File.Exists.
              if( !File.Exists( IO.BuildFullPath1( Path.GetDirectoryName( backbone.FileName), href.Replace( "/", @"\"))))
              {
                // The message is the STF path relative to r_sequence_path plus the href;
                // HandleError also receives the success and error variable names and the report
                // flag.
                Extension.HandleError( rule, implementationIndex, varSuccess, varErrors, boolReportErrors, backbone.FileName.Replace( Extension.GetVariable<string>( "r_sequence_path", "?"), "")+": "+href, null);
              }
            } 
            catch( Exception ex)
            {
              Extension.HandleError( rule, implementationIndex, varSuccess, varErrors, boolReportErrors, backbone.FileName.Replace( Extension.GetVariable<string>( "r_sequence_path", "?"), "")+": Missing stylesheet?", ex);
            }
          }
        }
      }
    }

    /// <summary>
    /// Searches for Data elements in an individual STF ei file and checks the value against an STF valid values file
    /// </summary>
    [Export( "MethodExport")]
    [WorkflowExtensionExport(
       Id = "{66D740CC-3B40-4EB4-A021-BA088FB4E064}",
       Category = CATEGORY,
       Subject = SUBJECT,
       Check = "STF Valid Values",
       Parameters = P_BACKBONES + ","+P_XPATH+","+P_FILEPATH_VV+","+P_XPATH_VV+"," + P_PARSE_DTD,
       LicKey = "eCTD")]
    public void STFCheck_ValidValues( IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
    {
      int implementationIndex = Extension.GetActionParamsIndex( rule, modParams);
      Dictionary<string, ActionParam> parms = rule.Implementations[implementationIndex].ActionParameters;
      
      string backbones = Extension.GetParamResolved( P_BACKBONES, parms, modParams);
      string xPath = Extension.GetParamResolved( P_XPATH, parms, modParams);
      string valuesFilePath = Extension.GetParamResolved( P_FILEPATH_VV, parms, modParams);
      string valuesXpath = Extension.GetParamResolved( P_XPATH_VV, parms, modParams);
      var parseDTD = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, parms, modParams));

      var macroDefs = _profileData.BackboneDefinitions;

      // Read idenfied backbones list
      var backbonesFound = Extension.GetVariable<List<IdentifiedBackbone>>( "r_backbones_found");
      // 	if r_backbones_found empty ==> fatal error "Unable to find a matching backbone file to check. Please ensure that a backbone has been properly defined in the profile and that the supplied index file or other specified file is a backbone file and that it matches a file within the sequence being checked.", finish
      if( backbonesFound == null)
      {
        Extension.Finding( rule, implementationIndex, I18N.AddWrapper("i18n_rule_error_processing"), true, I18N.AddWrapper("i18n_rpt_no_backbones_found"));
        return;
      }

      // For each backbone
      foreach( var backbone in backbonesFound)
      {
        // 	if r_current backbone id in backbone id list
        if( backbones.Contains(backbone.Id) || backbones.Length == 0)
        {          
          // 	if it's the current sequence
          if( string.IsNullOrEmpty(backbone.Sequence))
          {
            // with load backbone document r_doc
            Extension.GetXmlDocument(backbone.FileName, parseDTD, rule);
            var xPathNav = Extension.GetXPathNavigator(backbone.FileName, parseDTD, rule);
            // create name space manager - r_doc
            XmlNamespaceManager nsMgr = Extension.GetXmlNameSpaceManager(backbone.FileName, parseDTD);

            if(nsMgr == null)
            {
              Logger.Error(_ => _("Could not load xml file {0}", backbone.FileName));
              continue;
            }

            // select STF nodes in r_doc using r_stf_leaf_xpath. create iterator ( all )
            xPathNav.Compile( xPath);
            
            // Each node matched by xPath is checked on its own, and the valid values file and its
            // XPath template are passed through unchanged.
            XPathNodeIterator xmlIterator = xPathNav.Select( xPath, nsMgr);

            while( xmlIterator.MoveNext())
            {
              //         check each STF node against the valid values document
              CheckValidValues( rule, implementationIndex, backbone.FileName.Replace(Extension.GetVariable<string>("r_app_path", "?"), ""), xmlIterator.Current, valuesFilePath, valuesXpath);
            }
          }
        }
      }
    }

    /// <summary>
    /// Checks one STF node against the valid values file. The template xPathVV is filled with the
    /// node's name attribute as {0}, its info-type attribute as {1} and its string value as {2},
    /// and any match means valid. It returns true only on a match; a miss reports the node's outer
    /// XML, and a missing file reports the file path, both returning false.
    /// </summary>
    internal bool CheckValidValues( IWorkflowActivity rule, int implementationIndex, string stfFile, XPathNavigator xn, string vvFile, string xPathVV)
    {
      // get_attribute name as nodeValue
      var nodeValue = xn.ToString();
      // get_attribute info-type as infoTypeValue
      var infoTypeAttribute = XmlHelper.GetAttributeFromXPathNavigator( xn, "name", "", "");
      var infoTypeValue = XmlHelper.GetAttributeFromXPathNavigator( xn, "info-type", "", "");
      
      // open valid value doc into xdoc
      var XmlDoc = Extension.FileExists(vvFile) ? new XmlDocument() : null;
      if(XmlDoc != null)
        XmlDoc.Load(IO.RemoveLongPathPrefix(vvFile));
      
      if(XmlDoc != null)
      {
        // The template "//v[@n='{0}' and @t='{1}' and .='{2}']" with name "phase", info-type "x"
        // and value "II" becomes "//v[@n='phase' and @t='x' and .='II']". Values are inserted
        // verbatim, and the query runs without a namespace manager.
        if(XmlDoc.SelectSingleNode(string.Format(xPathVV, infoTypeAttribute, infoTypeValue, nodeValue)) != null)
        {
          return true;
        }
        else
        {
          Extension.Finding(rule, implementationIndex, stfFile, false,
            I18N.AddWrapper("I18N_TXT_RPT_XMLANALYSIS_INVALID_VALUE") + ": " + xn.OuterXml.ToString());
          return false;
        }
      }
      Extension.Finding( rule, implementationIndex, I18N.AddWrapper("i18n_rpt_cannot_find_file"), false, vvFile);
      return false;
    }

    private int GetStfSpecificXPath(ref string xPath, ref List<string> STFIds)
    {
      if(xPath.StartsWith("r_stf_leaf_ids:"))
      {
        xPath = "//leaf" + xPath.Substring("r_stf_leaf_ids:".Length);
        // IDs come from r_stf_leaf_ids split on ':', so "a:b" gives a and b, and an empty variable
        // gives one empty entry. The list is appended to, not replaced, so each caller passes a
        // fresh list.
        STFIds.AddRange(Extension.GetVariable<string>("r_stf_leaf_ids", "").Split(new char[] { ':' }));
        return 1;
      } else if(xPath.StartsWith("!r_stf_leaf_ids:"))
      {
        xPath = "//leaf" + xPath.Substring("!r_stf_leaf_ids:".Length);
        STFIds.AddRange(Extension.GetVariable<string>("r_stf_leaf_ids", "").Split(new char[] { ':' }));
        return -1;
      }
      return 0;
    }
  }
}
