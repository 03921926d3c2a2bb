/*
 * Reconstructs which study-related leaves and context-of-use entries are still in effect across
 * all cached submission units, and parses the references that link them. BuildStudyLookups walks
 * every submission unit in ascending sequence order, so later replace, delete,
 * replace-by-extension and suspension records remove earlier entries from working dictionaries. It
 * then groups the surviving active study entries by section and study identifier.
 * GetDataFromModifiedFilePath and GetDataFromLegacyReference turn relative paths and dotted
 * extension strings into folder, sequence and leaf id, which the lookup builder,
 * IsReferencedLeafFound and IsLeafAlreadyModified rely on. Other helpers open a docuBridge service
 * connection, fetch sequence XML over HTTP and build study XML elements.
 */
using Common.Logging;
using ZALVAVIA.Automator.docuBridge;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.eValidator.SubmissionCache.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Xml;
using System.Xml.Linq;

namespace ZALVAVIA.eValidator
{
  public partial class eVExtension_RPS
  {
    /// <summary>
    /// The logger is created on first use, not when the type loads, and is then shared by all
    /// instances.
    /// </summary>
    private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<eVExtension_RPS>);
    private static ILog Logger => LoggerLazy.Value;

    /// <summary>
    /// Each named value is a distinct bit, so several relations can be combined in one value and
    /// tested with bitwise AND; notset has no bits set.
    /// </summary>
    [Flags]
    private enum CustomRelation
    {
      notset = 0,
      eq = 0x01,
      eqic = 0x02,
      ne = 0x04,
      ge = 0x08,
      le = 0x10,
      gt = 0x20,
      lt = 0x40,
      match = 0x80,
      nomatch = 0x100,
      concat = 0x200,
      unique = 0x400,
    }

    /// <summary>
    /// Both outputs are keyed by a section or context-of-use code plus a study group identifier
    /// from GetStudyKeywordGroupIdentifier, and each key maps to every entry sharing it.
    /// </summary>
    private void BuildStudyLookups(out Dictionary<(string, string), List<(string SequenceNumber, string SubmissionFolder, ContextOfUse contextOfUse, Keyword keyword)>> contextOfUseLookup, out Dictionary<(string, string), List<(string SequenceNumber, string SubmissionFolder, Leaf leaf)>> leafLookup, bool useStudyIdentifierOnly)
    {
      // Context-of-use entries are keyed by IdRoot with the default case-sensitive comparer, while
      // leaves are keyed case-insensitively by "parentFolder|folder|LeafId".
      var newContextOfUses = new Dictionary<string, (string SequenceNumber, string SubmissionFolder, ContextOfUse contextOfUse)>();
      var newLeafs = new Dictionary<string, (string SequenceNumber, string SubmissionFolder, Leaf leaf)>(StringComparer.InvariantCultureIgnoreCase);

      // Removals driven by legacy extension references happen only when the current unit needs the
      // eCTD 3 check; otherwise those references are ignored.
      var loadUnmodifiedEntries = _submissionCache.CurrentSubmissionUnit.IsECtd3CheckNeeded();

      // The current unit is appended and everything is sorted numerically, so "0002" is replayed
      // after "0001" and its modifications find the earlier entries. int.Parse throws on a
      // non-numeric sequence number.
      foreach (var submissionunit in _submissionCache.GetSubmissionUnits().Append(_submissionCache.CurrentSubmissionUnit).OrderBy(submissionUnit => int.Parse(submissionUnit.SequenceNumber)))
      {
        foreach (var leaf in submissionunit.Leafs)
        {
          // For a unit path like ".../ABC/0001/index.xml" the directory name is "0001" and its
          // parent "ABC", giving keys such as "ABC|0001|L1".
          var applicationNumberPath = new FileInfo(submissionunit.Path).Directory;
          var applicationFolder = applicationNumberPath?.Name;
          var applicationCode = applicationNumberPath?.Parent?.Name;

          switch (leaf.Operation)
          {
            case "replace":
              // A replace drops the leaf it points to and registers itself under its own key, so
              // only the newest version of a document survives. Dictionary.Add throws if that key
              // is already present.
              if (GetDataFromModifiedFilePath(leaf.ModifiedFile, out var originLeafId, out var originApplicationFolder, out var originSequence))
              {
                // When the modified path has no folder before the sequence, the current unit's
                // parent folder name is used as the first key part.
                newLeafs.Remove((originApplicationFolder ?? applicationCode) + "|" + originSequence + "|" + originLeafId); // remove entry of original DTD leaf
                newLeafs.Add((applicationCode + "|" + applicationFolder + "|" + leaf.LeafId), (submissionunit.SequenceNumber, applicationNumberPath?.FullName, leaf));
              }
              break;
            // A delete only removes its target and is never added itself.
            case "delete":
              if (GetDataFromModifiedFilePath(leaf.ModifiedFile, out originLeafId, out originApplicationFolder, out originSequence))
              {
                newLeafs.Remove((originApplicationFolder ?? applicationCode) + "|" + originSequence + "|" + originLeafId);
              }
              break;
            // New leaves, and any other operation value, are registered under the unit's own key.
            default:
              newLeafs.Add((applicationCode + "|" + applicationFolder + "|" + leaf.LeafId), (submissionunit.SequenceNumber, applicationNumberPath?.FullName, leaf));
              break;
          }
        }

        //
        // take all ContextOfUse tags and parent folders for cou's equal the currents sequence (no modified for them!)
        //
        foreach (var contextOfUse in submissionunit.ContextOfUses)
        {
          // A replace with no extension retires an earlier context of use by its root id. One with
          // an extension points at a legacy leaf and removes that leaf instead.
          foreach (var contextOfUseReplace in contextOfUse.Replaces)
          {
            if (string.IsNullOrEmpty(contextOfUseReplace.ReplaceIdExtension))
            {
              newContextOfUses.Remove(contextOfUseReplace.ReplaceIdRoot);
            }
            else if (loadUnmodifiedEntries && GetDataFromLegacyReference(contextOfUseReplace.ReplaceIdExtension, submissionunit.Path, out var originLeafId, out var separatedApplicationFolder, out var separatedApplicationCode, out var separatedApplicationNumber, out var originSequence, out var separatedXmlType, out var separatedXmlFilePath))
            {
              // The first key part here is the application folder resolved by
              // GetDataFromLegacyReference, and the second is the sequence parsed from the
              // reference.
              newLeafs.Remove(separatedApplicationFolder + "|" + originSequence + "|" + originLeafId);
            }
          }
          // A suspended entry works like a replace of itself: it removes the earlier entry with
          // the same root, or the legacy leaf its extension names.
          if (contextOfUse.StatusCode == COU_STATUS_SUSPENDED)
          {
            if (string.IsNullOrEmpty(contextOfUse.IdExtension))
            {
              if (!string.IsNullOrEmpty(contextOfUse.IdRoot))
              {
                newContextOfUses.Remove(contextOfUse.IdRoot);
              }
            }
            else if (loadUnmodifiedEntries && GetDataFromLegacyReference(contextOfUse.IdExtension, submissionunit.Path, out var originLeafId, out var separatedApplicationFolder, out _, out _, out var separatedSequence, out var separatedXmlType, out var separatedXmlFilePath))
            {
              newLeafs.Remove(separatedApplicationFolder + "|" + separatedSequence + "|" + originLeafId);
            }
          }
          else if (_submissionCache.CurrentSubmissionUnit.SequenceNumber != submissionunit.SequenceNumber && !string.IsNullOrEmpty(contextOfUse.IdRoot) && !newContextOfUses.ContainsKey(contextOfUse.IdRoot))
          {
            // The current unit's own entries are not collected, and for each root id only the
            // first one seen, which is the lowest sequence, is kept.
            newContextOfUses.Add(contextOfUse.IdRoot, (submissionunit.SequenceNumber, Path.GetDirectoryName(submissionunit.Path), contextOfUse));
          }
        }
      }

      contextOfUseLookup = new Dictionary<(string, string), List<(string, string, ContextOfUse, Keyword)>>();
      // Only entries whose status is active end up in the lookup, even though suspended ones were
      // already used above to remove earlier entries.
      foreach (var (sequenceNumber, submissionFolder, contextOfUse) in newContextOfUses.Values.Where(couElement => couElement.contextOfUse.StatusCode == COU_STATUS_ACTIVE))
      {
        foreach (var contextOfUseKeyword in contextOfUse.Keywords)
        {
          // The keyword is resolved through the cache from code system and code; an unresolved
          // keyword yields null and is skipped.
          var keyword = _submissionCache.GetKeyword(contextOfUseKeyword.CodeSystem, contextOfUseKeyword.Code);
          if (keyword?.Code == "ich_keyword_type_8") // only include study
          {
            var couTupleKey = (contextOfUse.Code, GetStudyKeywordGroupIdentifier(keyword.ValueDisplayNameValue, useStudyIdentifierOnly));
            if (!contextOfUseLookup.ContainsKey(couTupleKey))
            {
              contextOfUseLookup[couTupleKey] = new List<(string, string, ContextOfUse, Keyword)>();
            }
            contextOfUseLookup[couTupleKey].Add((sequenceNumber, submissionFolder, contextOfUse, keyword));
            // Only the first study keyword of a context of use is used, so each one lands under at
            // most one key.
            break;
          }
        }
      }

      leafLookup = new Dictionary<(string, string), List<(string, string, Leaf)>>();
      // Leaves whose operation is delete are left out of the lookup.
      foreach (var (sequenceNumber, submissionFolder, leaf) in newLeafs.Values.Where(leafElement => leafElement.leaf.Operation != "delete"))
      {
        foreach (var leafKeyword in leaf.Keywords)
        {
          // There is no break here, unlike the context-of-use loop, so a leaf with several study
          // keywords is listed under each resulting key.
          if (leafKeyword?.KeywordType == "ich_keyword_type_8") // only include study
          {
            var leafTupleKey = (leaf.Section, GetStudyKeywordGroupIdentifier(leafKeyword.Value, useStudyIdentifierOnly));
            if (!leafLookup.ContainsKey(leafTupleKey))
            {
              leafLookup[leafTupleKey] = new List<(string, string, Leaf)>();
            }
            leafLookup[leafTupleKey].Add((sequenceNumber, submissionFolder, leaf));
          }
        }
      }
    }

    /// <summary>
    /// extract "Bezeichner für ein Set aus Studienmetadaten"/"identifier for a set of study metadata" from keyword.value
    /// </summary>
    /// <param name="keywordDisplayNameValue">keywordValue of the study keyword element containing both study_id and study title ('study_id_$_study_title')</param>
    /// <param name="useStudyIdentifierOnly">should study Identifier or whole study keyword be used</param>
    /// <returns>study identifier if useStudyIdentifierOnly is true else keywordValue</returns>
    private static string GetStudyKeywordGroupIdentifier(string keywordDisplayNameValue, bool useStudyIdentifierOnly)
    {
      // Example: "S1_$_Title" splits on "_$" into "S1" and "_Title", so "S1" is returned. A value
      // without the separator yields an empty string, so all such entries share one group.
      if (!useStudyIdentifierOnly)
      {
        return keywordDisplayNameValue;
      }
      var separatedKeywordValue = keywordDisplayNameValue?.Split(new[] { "_$" }, StringSplitOptions.None) ?? new string[0];
      if (separatedKeywordValue.Length < 2)
      {
        return string.Empty;
      }
      return separatedKeywordValue[0];
    }

    private static XElement CreateStudyContainer(ContextOfUse contextOfUse, Keyword keyword)
    {
      // With the same split, "S1_$_Title" gives study_id "S1" and study_title "_Title". Parts
      // after a second separator are dropped, and a value without the separator leaves both
      // elements empty.
      var separatedKeywordValue = keyword.ValueDisplayNameValue?.Split(new[] { "_$" }, StringSplitOptions.None) ?? new string[0];
      return new XElement("study",
        new XElement("section", contextOfUse.Code),
        new XElement(P_CODE, keyword.ValueCode),
        new XElement(P_CODE_SYSTEM, keyword.ValueCodeSystem),
        new XElement("display_name", keyword.ValueDisplayNameValue),
        new XElement("study_id", separatedKeywordValue.Length >= 2 ? separatedKeywordValue[0] : string.Empty),
        new XElement("study_title", separatedKeywordValue.Length >= 2 ? separatedKeywordValue[1] : string.Empty)
      );
    }

    /// <summary>
    /// Every call asks the connector for a new connection in service mode; the caller owns it and
    /// must dispose it.
    /// </summary>
    private IDocuBridge Connect()
    {
      var connectionSettings = new ConnectionSettings
      {
        Mode = ConnectMode.Service
      };
      return this._connector.Connect(connectionSettings);
    }

    private ConnectionStringSettings GetDbConnection()
    {
      // The connection exists only long enough to read the database connection settings and is
      // disposed before they are returned.
      using (var docuBridge = Connect())
      {
        return docuBridge.GetDbConnectionStringSettings();
      }
    }

    private XmlDocument GetApplicationSequencesFromCustomRepository(string applicationFolder)
    {
      // The configured endpoint may contain the "{{application_folder}}" placeholder, which is
      // filled in per call. If no endpoint is configured, the default empty string makes the
      // method return null.
      var applicationSequencesRepositoryEndpoint = Extension.GetVariable(R_APPLICATION_SEQUENCES_REPOSITORY_ENDPOINT, "");
      applicationSequencesRepositoryEndpoint = applicationSequencesRepositoryEndpoint.Replace("{{application_folder}}", applicationFolder);
      if (string.IsNullOrEmpty(applicationSequencesRepositoryEndpoint))
      {
        return null;
      }

      Logger.Trace(x => x($"Loading sequences from: {applicationSequencesRepositoryEndpoint}"));
      try
      {
        using (var httpClient = new HttpClient())
        {
          // Blocking on Result turns the async call into a synchronous one, and any HTTP failure
          // surfaces as an exception caught below.
          var content = httpClient.GetStringAsync(applicationSequencesRepositoryEndpoint).Result;
          // With no resolver, external entities and DTDs referenced by the downloaded XML are not
          // fetched.
          var xml = new XmlDocument { XmlResolver = null };
          xml.LoadXml(content);
          return xml;
        }
      }
      catch (System.Exception ex)
      {
        // Network and XML parse failures are only logged as a warning, so callers get the same
        // null as when no endpoint is configured.
        Logger.Warn(x => x($"Error loading sequences from: {applicationSequencesRepositoryEndpoint}"), ex);
        return null;
      }
    }


    private bool IsReferencedLeafFound(string couReplaceReplaceIdExtension, out Leaf leaf)
    {
      leaf = null;
      
      // The reference is parsed against the current unit's path, so two-part references resolve
      // inside the current application.
      if (!GetDataFromLegacyReference(couReplaceReplaceIdExtension, _submissionCache.CurrentSubmissionUnit.Path, out var leafId,
            out var applicationFolder, out var applicationCode, out var applicationNumber, out var sequence, out var xmlType, out var xmlFilePath))
      {
        return false;
      }

      // The sequence's index.xml path is passed to the cache lookup even when the leaf lives in a
      // regional file.
      var originIndexFilePath = Path.Combine(xmlFilePath, "index.xml");
      var region = "ich";
      switch (xmlType)
      {
        case "ich":
          xmlFilePath = originIndexFilePath;
          break;
        case "us-regional":
        case "eu-regional":
        case "ca-regional":
        case "ch-regional":
          // Example: "eu-regional" gives region "eu" and the file "<sequence
          // folder>/m1/eu/eu-regional.xml"; any other type is rejected.
          var regionType = xmlType.Substring(0, 2);
          xmlFilePath = Path.Combine(xmlFilePath, "m1", regionType, xmlType + ".xml");
          region = regionType;
          break;
        default:
          return false;
      }

      // The cache is queried only if the expected XML file exists on disk.
      if (!File.Exists(xmlFilePath))
      {
        return false;
      }

      leaf = _submissionCache.GetLeaf(applicationNumber, applicationCode, sequence, leafId, region, originIndexFilePath);

      return leaf != null;
    }

    private static bool IsKeywordUniquenessFinding(bool sameDisplayName, bool isUpdateFlagSet, bool reportSameDisplayName, bool reportDifferentDisplayName)
    {
      // Truth table: same display name reports only if reportSameDisplayName is set. A different
      // name reports only if the update flag is not set and reportDifferentDisplayName is set.
      var Ergebnis_0155 = false;
      if (sameDisplayName)
      {
        if (reportSameDisplayName)
        {
          Ergebnis_0155 = true;
        }
      }
      else if (!isUpdateFlagSet)
      {
        if (reportDifferentDisplayName)
        {
          Ergebnis_0155 = true;
        }
      }
      return Ergebnis_0155;
    }


    /// <summary>
    /// read application folder and application sequence from folder names
    /// </summary>
    /// <param name="modifiedFilePath">modified path relative to current index.xml ('../1/m1/...xml#ID')</param>
    /// <param name="leafId">out - target leaf id</param>
    /// <param name="applicationFolder">out - folder of the containing application </param>
    /// <param name="sequence">out - sequence/identifier of the target leaf (old dtd id)</param>
    /// <returns>true if all parameters could be gathered</returns>
    private static bool GetDataFromModifiedFilePath(string modifiedFilePath, out string leafId, out string applicationFolder, out string sequence)
    {
      try
      {
        // Example: "../0001/m1/eu/eu-regional.xml#L1" becomes "0001/m1/eu/eu-regional.xml#L1",
        // split into four parts, giving leaf "L1", sequence "0001" and no folder.
        var pathParts = modifiedFilePath.TrimStart('.', '/').Split('/');
        // A last part without "#" makes the index out of range; the catch below turns that into
        // false.
        leafId = pathParts.Last().Split('#')[1];
        // Regional paths have three parts after the sequence ("m1/eu/file"), and index paths have
        // one. Example: "APP/0001/index.xml#L1" gives sequence "0001" and folder "APP".
        var xmlTypeIndex = pathParts.Contains("m1") ? pathParts.Length - 4 : pathParts.Length - 2;
        sequence = pathParts[xmlTypeIndex];
        applicationFolder = xmlTypeIndex > 0 ? pathParts[xmlTypeIndex - 1] : null;
        return true;
      }
      catch (Exception)
      {
        // On any parsing failure every output is reset so callers never see partial data.
        leafId = null;
        applicationFolder = null;
        sequence = null;
        return false;
      }
    }

    /// <summary>
    /// read application folder and application sequence from (multi part?) legacy dtd extension string
    /// </summary>
    /// <param name="legacyReferenceIdentifier">origin reference (application_number.sequenceNr.application_type(.application_sequence_number)#leafId) </param>
    /// <param name="submissionUnitPath">path to index.xml directory of current submission unit</param>
    /// <param name="leafId">the target leaf id</param>
    /// <param name="applicationFolder">the according application folder containing the (original) leaf</param>
    /// <param name="applicationCode">the application code according to automator</param>
    /// <param name="applicationNumber">the application number</param>
    /// <param name="sequence">the sequence/identifier of the leaf (old dtd id)</param>
    /// <param name="xmlType">the type of the file (index (ich), module (-regional) or region additional)</param>
    /// <param name="xmlFilePath">path to the xml file containing the leaf</param>
    /// <returns>true if all parameters could be gathered</returns>
    private bool GetDataFromLegacyReference(string legacyReferenceIdentifier, string submissionUnitPath, out string leafId, out string applicationFolder, out string applicationCode, out string applicationNumber, out string sequence, out string xmlType, out string xmlFilePath)
    {
      sequence = null;
      xmlType = null;
      xmlFilePath = null;
      leafId = null;
      applicationFolder = null;
      applicationCode = null;
      applicationNumber = null;

      if (!legacyReferenceIdentifier.Contains("#")) return false;

      // Splitting into at most two parts keeps any further "#" inside the leaf id.
      var referenceData = legacyReferenceIdentifier.Split(new[] { '#' }, 2);
      leafId = referenceData[1];

      var leafReference = referenceData[0].Split('.');
      // The application folder is taken two levels above the path, and its parent is the base
      // under which the target sequence folder is built.
      var applicationNumberFolder = new FileInfo(submissionUnitPath).Directory?.Parent;
      var applicationCodeFolder = applicationNumberFolder?.Parent;

      applicationFolder = applicationNumberFolder?.Name;
      // These values stay in place for two-part references and are overwritten only when a
      // three-part reference names its own application.
      applicationCode = _submissionCache.CurrentSubmissionUnit.ApplicationCode; // fallback since application codes are not always added
      applicationNumber = _submissionCache.CurrentSubmissionUnit.ApplicationIdExtension; // fallback since application numbers are not always added

      if (applicationNumberFolder == null || applicationCodeFolder == null) return false;

      string application;
      switch (leafReference.Length)
      {
        // Example: "0001.ich#L1" gives sequence "0001" and type "ich", keeping the folder, code
        // and number derived above.
        case 2: // <sequenceNr>.<xmlFilenamePostfix>
          sequence = leafReference.ElementAtOrDefault(0);
          xmlType = leafReference.ElementAtOrDefault(1);
          break;
        case 3: // <application folder>.<sequenceNr>.<xmlFilenamePostfix>
          application = leafReference.ElementAtOrDefault(0);
          // The mapping's values are folder prefixes; the first one that starts the application
          // name picks the code. No match yields a default pair with a null value, and the
          // reference is rejected.
          var applicationTypeMap = _submissionCache.GetApplicationTypeMappingNewToOld().FirstOrDefault(m => application?.StartsWith(m.Value, StringComparison.InvariantCultureIgnoreCase) ?? false);
          if (applicationTypeMap.Value == null) return false;

          applicationCode = applicationTypeMap.Key;
          applicationFolder = application;
          // Example: with prefix "APP", "APP123" gives application number "123"; every
          // case-insensitive occurrence of the prefix is removed.
          applicationNumber = application?.Replace(applicationTypeMap.Value, "", StringComparison.InvariantCultureIgnoreCase);
          sequence = leafReference.ElementAtOrDefault(1);
          xmlType = leafReference.ElementAtOrDefault(2);
          break;
        default: // can't find application parts
          return false;
      }

      // Any missing part makes the reference unusable, and xmlFilePath is then left null.
      if (applicationNumber == null || applicationCode == null || applicationFolder == null || sequence == null || xmlType == null) return false;

      // The result is the target sequence folder, "<parent of application
      // folder>/<application>/<sequence>", not a file.
      xmlFilePath = Path.Combine(applicationCodeFolder.FullName, applicationFolder, sequence);

      return true;
    }

    private bool IsLeafAlreadyModified(Leaf leaf, ContextOfUse[] legacyRelevantContextOfUses, Leaf[] legacyRelevantLeaves, out SubmissionUnit problemSubmissionUnit, out string problemId, bool checkDeleteNotReplaceOperation)
    {
      var boundLeafSubmissionUnit = _submissionCache.GetSubmissionUnit(leaf.SubmissionUnitIdFk);

      // In delete mode a leaf that is itself a delete counts as already modified, and its own unit
      // and id are reported.
      if (checkDeleteNotReplaceOperation && (leaf.Operation?.Equals("delete", StringComparison.InvariantCultureIgnoreCase) ?? false))
      {
        problemSubmissionUnit = boundLeafSubmissionUnit;
        problemId = leaf.LeafId;
        return true;
      }

      // A null or "ich"-prefixed section maps to "ich"; otherwise the first two characters are
      // used, so a section starting "eu" maps to "eu-regional".
      var region = (leaf.Section?.StartsWith("ich", StringComparison.InvariantCultureIgnoreCase) ?? true) ? "ich" : leaf.Section.Substring(0,2) + "-regional";

      // Example: sequence "0003", region "ich", leaf "L7" gives "0003.ich#L7", and with
      // application id "123" the full form is "123.0003.ich#L7".
      var relativeExtensionEnding = boundLeafSubmissionUnit.SequenceNumber + "." + region + "#" + leaf.LeafId;
      var fullExtensionEnding = boundLeafSubmissionUnit.ApplicationIdExtension + "." + relativeExtensionEnding;

      ContextOfUse foundRelevantCou;
      if (checkDeleteNotReplaceOperation)
      {
        // The fully qualified suffix is tried first, and the bare relative form only if nothing
        // matches, so a qualified reference wins.
        foundRelevantCou = legacyRelevantContextOfUses.FirstOrDefault(c => c.IdExtension.EndsWith(fullExtensionEnding, StringComparison.InvariantCultureIgnoreCase)) ?? legacyRelevantContextOfUses.FirstOrDefault(c => c.IdExtension.Equals(relativeExtensionEnding, StringComparison.InvariantCultureIgnoreCase));
      }
      else
      {
        // In replace mode the same two-step match runs against each context of use's replace
        // extensions instead of its own id extension.
        foundRelevantCou = legacyRelevantContextOfUses.FirstOrDefault(c => c.Replaces.Any(r => r.ReplaceIdExtension?.EndsWith(fullExtensionEnding, StringComparison.InvariantCultureIgnoreCase) ?? false)) ?? legacyRelevantContextOfUses.FirstOrDefault(c => c.Replaces.Any(r => r.ReplaceIdExtension?.Equals(relativeExtensionEnding, StringComparison.InvariantCultureIgnoreCase) ?? false));
      }

      if (foundRelevantCou != null)
      {
        problemSubmissionUnit = _submissionCache.GetSubmissionUnit(foundRelevantCou.SubmissionUnitIdFk);
        problemId = foundRelevantCou.IdRoot;
        return true;
      }

      // If no context of use matched, legacy leaves whose modified-file target ends in this leaf
      // id are checked next.
      var foundRelevantLeaves = legacyRelevantLeaves.Where(l => l.ModifiedFile?.EndsWith(".xml#" + leaf.LeafId, StringComparison.InvariantCultureIgnoreCase) ?? false).ToList();
      // A path naming both application id and sequence is preferred; a relative "../<sequence>/"
      // path is the fallback.
      var foundRootLeaf = foundRelevantLeaves.FirstOrDefault(l => l.ModifiedFile?.Contains("/" + boundLeafSubmissionUnit.ApplicationIdExtension + "/" + boundLeafSubmissionUnit.SequenceNumber + "/") ?? false) ?? foundRelevantLeaves.FirstOrDefault(l => l.ModifiedFile?.Contains("../" + boundLeafSubmissionUnit.SequenceNumber + "/") ?? false);
      if (foundRootLeaf != null)
      {
        problemSubmissionUnit = _submissionCache.GetSubmissionUnit(foundRootLeaf.SubmissionUnitIdFk);
        problemId = foundRootLeaf.LeafId;
        return true;
      }

      // Both out values are null whenever nothing is found.
      problemSubmissionUnit = null;
      problemId = null;
      return false;
    }

    /// <summary>
    /// Maps telecom use codes to readable labels; each instance holds its own copy.
    /// </summary>
    private Dictionary<string, string> _telecomUses = new Dictionary<string, string>
    {
      {"AS", "Answering Service"},
      {"BAD", "Bad Address"},
      {"DIR", "Direct"},
      {"EC", "Emergency Contact"},
      {"H", "Home Address"},
      {"HP", "Primary Home"},
      {"HV", "Vacation Home"},
      {"MC", "Mobile Contact"},
      {"PG", "Pager"},
      {"PUB", "Public"},
      {"TMP", "Temporary Address"},
      {"WP", "Workplace"}
    };

    /// <summary>
    /// The path is relative, so any file access with it depends on the base directory it is
    /// resolved against.
    /// </summary>
    private string PATH_TO_CV_FOLDER = Path.Combine("DTD", "ectd-4.0", "cv"); //assuming that the extension is used in its expected environment
  }
}
