/*
 * Base for submission caches: it holds the current submission unit and an aggregated
 * `_currentView` that the public query methods read, and it provides helpers that find, load and
 * merge submission units of other sequences from numbered sequence folders on disk. The loading
 * path starts by working out which sequence numbers are wanted (previous or following ones). It
 * then probes each candidate folder for a submission XML file, loads and filters the units, and
 * prefers primary units over alternative ones for the same sequence. Finally it shrinks a shared
 * set of still-missing sequences until it is empty or every search root is exhausted. The helpers
 * read `_currentSubmissionUnit` and the protected folder, id and sequence fields directly. Only
 * `SetApplicationScopeException` and `_legacySubmissionRootId` are assigned here, so a scope must
 * be set before the helpers run. It also filters units by regulatory activity and builds a
 * code-list mapping used to name alternative application folders.
 */
using Common.Logging;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.eValidator.SubmissionCache.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace ZALVAVIA.eValidator.SubmissionCache
{
    public abstract class BaseSubmissionCache : ISubmissionCache
    {
        /// <summary>
        /// One logger, named after the base class, is shared by every derived cache and created
        /// only when first used.
        /// </summary>
        protected static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<BaseSubmissionCache>);
        protected static ILog Logger => LoggerLazy.Value;

        protected SubmissionUnit[] _submissionUnits;

        #region SubmissionCache

        private SubmissionUnit _currentSubmissionUnit;
        public SubmissionUnit CurrentSubmissionUnit
        {
            get
            {
                // Unset means no scope has been established, or it was reset; the message joins
                // the localized text with the stored scope exception's message, if there is one.
                if (_currentSubmissionUnit == null)
                    throw new InvalidOperationException(string.Join(" / ", I18N.L10N("i18n_txt_rpt_application_scope_not_set"), SetApplicationScopeException?.Message));
                return _currentSubmissionUnit;
            }
            protected set
            {
                _currentSubmissionUnit = value;
            }
        }

        /// <summary>
        /// Captures why setting the scope failed, so that a later read of `CurrentSubmissionUnit`
        /// can report the cause instead of only saying the scope is missing.
        /// </summary>
        protected Exception SetApplicationScopeException;

        protected string _applicationFolder;
        protected string _alternativeRootPath;
        protected bool _enforceAlternativePath;
        /// <summary>
        /// Root id passed into every unit loaded from folders; it is also compared against each
        /// unit's submission id root when the legacy id is derived.
        /// </summary>
        protected string _submissionRootId;
        /// <summary>
        /// Starts as whatever the scope supplied; if null, it is filled from the first loaded unit
        /// that yields a legacy id, and every later loaded unit receives that value.
        /// </summary>
        protected string _legacySubmissionRootId;
        /// <summary>
        /// The current sequence number: the loading helpers treat smaller numbers as previous
        /// sequences and larger ones as following sequences.
        /// </summary>
        protected int _sequenceNumberInt;
        /// <summary>
        /// Null means every number below the current one is acceptable. Otherwise only the keys
        /// count, and non-empty values are relative paths of the form folder/sequence that point to
        /// the unit in another application folder.
        /// </summary>
        protected Dictionary<int, string> _validSequences;

        /// <summary>
        /// Aggregated view queried by the Get methods below; it starts empty, so queries return
        /// nothing until it is filled.
        /// </summary>
        protected SubmissionUnit _currentView = new SubmissionUnit();

        #endregion SubmissionCache

        /// <summary>
        /// Built once per instance on first request and then returned as is, even when it came out
        /// empty.
        /// </summary>
        private Dictionary<string, string> _applicationTypeMapping;

        public void ResetCurrentSubmissionUnit()
        {
            // After this, reading `CurrentSubmissionUnit` throws, and helpers that read the
            // backing field directly get null.
            CurrentSubmissionUnit = null;
        }

        public ContextOfUse GetContextOfUseReplacement(string replacedCouId)
        {
            // Returns the first context of use that lists `replacedCouId` as a replaced root id,
            // or null when none does.
            return _currentView.ContextOfUses.FirstOrDefault(cou => cou.Replaces.Any(r => r.ReplaceIdRoot == replacedCouId));
        }

        public ContextOfUse[] GetContextOfUses()
        {
            return _currentView.ContextOfUses.ToArray();
        }
        public Keyword GetKeyword(string valueCodeSystem, string valueCode)
        {
            // Both the code system and the code must match exactly, case-sensitively; the result
            // is null when nothing matches.
            return _currentView.Keywords.FirstOrDefault(keyword => keyword.ValueCodeSystem == valueCodeSystem && keyword.ValueCode == valueCode);
        }

        public Keyword[] GetKeywords(string valueCodeSystem)
        {
            return _currentView.Keywords.Where(keyword => keyword.ValueCodeSystem == valueCodeSystem).ToArray();
        }

        public Document GetDocumentFromApplicationScope(string id)
        {
            return _currentView.Documents.FirstOrDefault(document => document.IdRoot == id);
        }

        public Contact[] GetActiveContacts()
        {
            // Goes through the property, so it throws when no scope is set; only contacts whose
            // status code is exactly "active" are returned.
            SubmissionUnit su = new SubmissionUnit(_currentView, CurrentSubmissionUnit);
            return su.Contacts.Where(contact => contact.StatusCode == "active").ToArray();
        }

        public Leaf[] GetLeafs()
        {
            return _currentView.Leafs.ToArray();
        }

        /// <summary>
        /// Reads the sequence from the name of the folder that contains the file:
        /// `.../0003/index.xml` parses "0003" as 3. A non-numeric folder name logs a warning and
        /// yields false, with the out value 0.
        /// </summary>
        protected bool GetSequenceNumberFromPath(string xmlPath, out int sequenceFolderNameInt)
        {
            // try to get the sequence number from the folder name
            if (int.TryParse(Path.GetFileName(Path.GetDirectoryName(xmlPath)), out sequenceFolderNameInt))
            {
                return true;
            }

            Logger.WarnFormat("Unable to get folder sequence number of current submission unit '{0}'.", xmlPath);
            return false;
        }

        /// <summary>
        /// Two modes. With no following path, it returns the range from 0 up to, but not including,
        /// the current folder's number: folder 0005 gives {0,1,2,3,4}. Otherwise it returns the
        /// immediate numeric subfolders of that path that are above the current number: current 5
        /// with subfolders 0003, 0007 and abc gives {7}. A non-numeric current folder gives an
        /// empty set.
        /// </summary>
        protected HashSet<int> GetSequenceNumbersToProcess(string xmlPath, string getFollowingPath)
        {
            int sequenceFolderNameInt;
            if (!GetSequenceNumberFromPath(xmlPath, out sequenceFolderNameInt))
                return new HashSet<int>();

            // get all sequence numbers, starting at beginning, either until -sequence or until currentSequence number

            // diff. between [0..currentSeq. number]; works only of all sequences are on the path
            if (string.IsNullOrEmpty(getFollowingPath))
                return Enumerable.Range(0, sequenceFolderNameInt).ToHashSet();

            // diff. between [currentSeq..N] + [currentSeq. number], N is unknown and can be any number > currentSeq. number
            var sequenceNumbers = new List<int>();
            // Only direct children are scanned; non-numeric folder names are ignored.
            var subDirectories = Directory.GetDirectories(getFollowingPath);
            foreach (string subDirectory in subDirectories)
            {
                if (int.TryParse(Path.GetFileName(subDirectory), out int subDirectoryInt) &&
                    subDirectoryInt > sequenceFolderNameInt)
                {
                    sequenceNumbers.Add(subDirectoryInt);
                }
            }

            return sequenceNumbers.ToHashSet();
        }

        protected bool SubmissionUnitOrIndexXmlPathExist(int currentSequenceNumber, string rootPath, out string currentSubmissionUnitPath)
        {
            // For a non-zero sequence it first tries the unpadded folder with submissionunit.xml,
            // then falls back to the four-digit padded folder with index.xml. For 12, it tries
            // "12/submissionunit.xml" and then "0012/index.xml". The out path always holds the
            // last path probed, even when that file does not exist.
            if (currentSequenceNumber != 0) // sequence 0 will always use leading zeros
            {
                currentSubmissionUnitPath = Path.Combine(rootPath, currentSequenceNumber.ToString(), "submissionunit.xml");
                if (File.Exists(currentSubmissionUnitPath))
                    return true;
            }
            currentSubmissionUnitPath = Path.Combine(rootPath, currentSequenceNumber.ToString("D4"), "index.xml");
            return File.Exists(currentSubmissionUnitPath);
        }

        /// <summary>
        /// For each candidate number under `rootFolder` it loads the unit, filters it, and merges
        /// it into the list. At the end it rebuilds `missingSequences` without the numbers counted
        /// as found. The list is passed by reference because replacing a duplicate builds a new
        /// list. The set is reassigned rather than mutated, so callers may pass the same set as the
        /// candidates without it changing while it is enumerated.
        /// </summary>
        protected void AddSubmissionUnitsFromFolder(ref List<SubmissionUnit> submissionUnits, HashSet<int> sequenceNumbersToProcess,
            string rootFolder, ref HashSet<int> missingSequences, bool sequenceShouldMatch = true, bool followingSequencesOnly = false)
        {
            // remember additionally found sequences
            var foundSequences = new List<int>();
            // A missing root leaves both the list and the missing set untouched.
            if (!Directory.Exists(rootFolder))
                return;

            foreach (int sequenceNumber in sequenceNumbersToProcess)
            {
                if (!SubmissionUnitOrIndexXmlPathExist(sequenceNumber, rootFolder, out string currentSubmissionUnitPath))
                    continue;

                // In matching mode a number counts as found as soon as its file exists, even when
                // the unit is later skipped; the count is withdrawn again below if the loaded unit
                // is not primary.
                if (sequenceShouldMatch)
                    foundSequences.Add(sequenceNumber);

                try
                {
                    // Region and application identity are taken from the current unit, so this
                    // needs the current unit to be set; the scope's root ids are passed along to
                    // the new unit.
                    var otherSubmissionUnit = new SubmissionUnit(_currentSubmissionUnit.Region, _currentSubmissionUnit.ApplicationIdExtension, _currentSubmissionUnit.ApplicationCode, _currentSubmissionUnit.ApplicationIdRoot, _submissionRootId, _legacySubmissionRootId, currentSubmissionUnitPath);

                    _legacySubmissionRootId = _legacySubmissionRootId ?? GetLegacySubmissionIdRoot(otherSubmissionUnit, _submissionRootId);

                    // Filtering from here on uses the number stored in the loaded unit, which can
                    // differ from the folder it was found in.
                    var currentSequence = int.Parse(otherSubmissionUnit.SequenceNumber);
                    if (!otherSubmissionUnit.IsPrimary)
                        foundSequences.Remove(currentSequence);
                    // Previous-sequence loading keeps only numbers below the current one;
                    // following-sequence loading keeps only numbers above it. Numbers no longer
                    // missing are skipped as well.
                    if (!followingSequencesOnly && currentSequence >= _sequenceNumberInt)
                        continue;
                    if (followingSequencesOnly && currentSequence <= _sequenceNumberInt)
                        continue;
                    if (!missingSequences.Contains(currentSequence))
                        continue;
                    // In non-matching mode only alternative (non-primary) units that pass the
                    // filters are counted as found.
                    if (!sequenceShouldMatch && !otherSubmissionUnit.IsPrimary)
                    {
                        foundSequences.Add(currentSequence);
                    }

                    // it is possible that a submission contains the sequence folder and the opposite (physically not possible in Windows).
                    // in such a case we need to ensure that we use the right folder
                    if (otherSubmissionUnit.IsPrimary)
                    {
                        // A primary unit is used only when its folder number equals its own
                        // sequence number, so a folder holding another sequence's file is not
                        // taken for that sequence.
                        if (!GetSequenceNumberFromPath(currentSubmissionUnitPath, out int folderSequence))
                            continue;

                        if (currentSequence != folderSequence)
                            continue;
                    }

                    var existingSubmissionUnit = submissionUnits.SingleOrDefault(s => s.SequenceNumber == currentSequence.ToString());
                    if (existingSubmissionUnit != null)
                    {
                        // A primary unit already in the list wins over an alternative one. In
                        // every other case the new unit replaces all entries with that number.
                        if (existingSubmissionUnit.IsPrimary && !otherSubmissionUnit.IsPrimary)
                            continue; // ignore alternative sequence because it does not have priority
                        submissionUnits = submissionUnits.Where(s => s.SequenceNumber != currentSequence.ToString()).ToList(); // remove all submission units with same sequence number
                        Logger.WarnFormat("Overwrite already loaded sequence from '{0}'.", existingSubmissionUnit.Path);
                    }
                    submissionUnits.Add(otherSubmissionUnit);
                }
                catch (Exception e)
                {
                    // A file that cannot be loaded is logged and skipped; its number, if already
                    // counted as found, stays counted.
                    Logger.WarnFormat("Unable to get sequence submission unit from '{0}'.", e, currentSubmissionUnitPath);
                }
            }
            missingSequences = missingSequences.Except(foundSequences).ToHashSet();
        }

        /// <summary>
        /// Yields the unit's submission id extension only for units of the US region,
        /// case-insensitively, that have a non-empty extension and whose submission id root equals
        /// `submissionRootId`, ignoring case; it returns null in every other case.
        /// </summary>
        public string GetLegacySubmissionIdRoot(SubmissionUnit submissionUnit, string submissionRootId)
        {
            if (submissionUnit.Region.Equals(SubmissionRegion.US.ToString(), StringComparison.InvariantCultureIgnoreCase))
                if (!string.IsNullOrEmpty(submissionUnit.SubmissionIdExtension))
                    if (submissionUnit.SubmissionIdRoot?.Equals(submissionRootId, StringComparison.InvariantCultureIgnoreCase) ?? false)
                        return submissionUnit.SubmissionIdExtension;

            return null;
        }

        /// <summary>
        /// Searches in three passes: the explicit paths of `_validSequences`, then the adjusted
        /// application and alternative roots, then the raw application folder for a non-primary
        /// current unit. `missingSequences` shrinks along the way. `processedFolders` lists the
        /// roots searched in the last two passes. The result is sorted by ascending sequence
        /// number.
        /// </summary>
        protected List<SubmissionUnit> GetMissingSubmissionUnitsFromFolders(ref HashSet<int> missingSequences, out List<string> processedFolders, bool followingOnly = false)
        {

            var submissionUnits = new List<SubmissionUnit>();
            if (missingSequences.Count == 0)
            {
                processedFolders = new List<string>();
                return submissionUnits;
            }
            processedFolders = new List<string>();

            // check folders for entries in _validSequences
            if (_validSequences != null)
            {
                foreach (var validSequenceKVP in _validSequences.Where(kvp => !string.IsNullOrEmpty(kvp.Value)))
                {
                    // split path
                    string[] splitted = validSequenceKVP.Value.Split(new[] { '\\', '/' });
                    // "X/0004" yields folder X and expected sequence 4; a missing or non-numeric
                    // second part gives -1.
                    int expectedSequence = int.TryParse(splitted.ElementAtOrDefault(1), out int parsedSequence) ? parsedSequence : -1;

                    // use parent path to path, because there is app type
                    var containDir = new DirectoryInfo(_applicationFolder).Parent?.FullName ?? string.Empty;
                    var fullPath = Path.Combine(containDir, splitted.ElementAtOrDefault(0) ?? string.Empty);
                    var beforCount = submissionUnits.Count;
                    // Non-matching mode is used, so only alternative units count inside the call;
                    // the map key is then removed from the missing set whenever any unit was
                    // added.
                    AddSubmissionUnitsFromFolder(ref submissionUnits, new HashSet<int> { expectedSequence }, fullPath, ref missingSequences, false, followingOnly);
                    if (submissionUnits.Count > beforCount)
                        missingSequences.Remove(validSequenceKVP.Key);
                }
            }

            foreach (string path in GetAdjustedPaths(_currentSubmissionUnit.IsPrimary))
            {
                // The same set serves as both candidates and missing set; because the call
                // reassigns it, each later root only looks for what is still missing.
                AddSubmissionUnitsFromFolder(ref submissionUnits, missingSequences, path, ref missingSequences, true, followingOnly);

                if (path != null) processedFolders.Add(path.TrimEnd(Path.PathSeparator));

                if (missingSequences.Count == 0) // all missing sequences where found
                    break;
            }

            // if point to alternative application folder directory and there are still missing sequences, we try with a report directory as a fallback
            if (!_currentSubmissionUnit.IsPrimary && missingSequences.Count > 0)
            {
                var sequenceNumbersToProcess = GetSequenceNumbersToProcess(_currentSubmissionUnit.Path, followingOnly ? _applicationFolder : null);
                AddSubmissionUnitsFromFolder(ref submissionUnits, sequenceNumbersToProcess, _applicationFolder, ref missingSequences, false, followingOnly);

                if (_applicationFolder != null) processedFolders.Add(_applicationFolder.TrimEnd(Path.PathSeparator));
            }

            // Every added unit's number was already parsed successfully while it was loaded, so
            // sorting by it cannot fail here.
            return submissionUnits.OrderBy(s => int.Parse(s.SequenceNumber)).ToList();
        }

        /// <summary>
        /// Current 5 with map keys {1,3}: 3 is valid, 2 is not, and 5 is not because it is not
        /// below the current number. With no map, any number below 5 is valid.
        /// </summary>
        protected bool IsSequenceValid(int sequence)
        {
            // is the number smaller than our sequence number
            if (sequence >= _sequenceNumberInt)
                return false;
            // is fallback enabled
            if (_validSequences == null)
                return true;
            // does the sequence number exist in the mapping
            return _validSequences.ContainsKey(sequence);
        }

        protected bool IsSequenceValid(string sequence)
        {
            // A non-numeric string throws from `int.Parse` rather than returning false.
            return IsSequenceValid(int.Parse(sequence));
        }

        /// <summary>
        /// Primary paths come back unchanged. For an alternative unit the last segment is replaced
        /// by an application folder name: either the id extension, or, with
        /// `includeTypeInApplicationFolderName`, the mapped type prefix plus the extension. With a
        /// mapping to X and extension 123, "root/ABC123" becomes "root/X123" or "root/123". It
        /// returns null when there is no parent or an error occurs.
        /// </summary>
        private string AdjustPathForChild(string path, bool isPrimary, bool includeTypeInApplicationFolderName)
        {
            if (isPrimary)
                return path;
            if (string.IsNullOrEmpty(path))
                return path;
            try
            {
                var applicationFolderOfPath = new DirectoryInfo(path).Parent?.FullName;
                if (string.IsNullOrEmpty(applicationFolderOfPath))
                    return null;
                var applicationFolderName = _currentSubmissionUnit.ApplicationIdExtension;
                if (includeTypeInApplicationFolderName)
                    if (GetApplicationTypeAndNumberFolderName(path, _currentSubmissionUnit.IsPrimary, _currentSubmissionUnit.ApplicationCode,
                        _currentSubmissionUnit.ApplicationIdExtension, out string appFolderName))
                        applicationFolderName = appFolderName;

                return Path.Combine(applicationFolderOfPath, applicationFolderName);
            }
            catch (Exception e)
            {
                Logger.WarnFormat("Path '{0}' could not be adjusted for secondary submission.", e, path);
                return null;
            }
        }

        /// <summary>
        /// For a primary unit the name is the folder two levels above the given path: for
        /// ".../APP/0003/index.xml" that is APP. Otherwise it is the mapped value for the
        /// application code followed by the extension; an unmapped code leaves only the extension.
        /// It returns true only for a non-empty name.
        /// </summary>
        public bool GetApplicationTypeAndNumberFolderName(string path, bool isPrimary, string applicationCode, string applicationIdExtension, out string applicationFolderName)
        {
            applicationFolderName = null;
            if (string.IsNullOrEmpty(path))
                return false;
            if (isPrimary)
                // we can copy the folder name from the current path
                applicationFolderName = Directory.GetParent(path)?.Parent?.Name;
            else
            {
                // we have to look for the folder type
                // mapping: Show old, get new
                var mapping = GetApplicationTypeMappingNewToOld();
                var newApplicationCode = mapping.TryGetValue(applicationCode, out string newAc) ? newAc : string.Empty;
                applicationFolderName = newApplicationCode + applicationIdExtension;
            }

            return !string.IsNullOrEmpty(applicationFolderName);
        }

        private List<string> GetAdjustedPaths(bool isPrimary)
        {
            var pathList = new List<string>();
            // The application folder is searched first unless the alternative path is enforced.
            var paths = _enforceAlternativePath ?
                new[] { _alternativeRootPath, _applicationFolder } :
                new[] { _applicationFolder, _alternativeRootPath };

            foreach (var path in paths)
            {
                // For each root the type-prefixed variant is listed before the plain one; for a
                // primary unit both variants equal the root itself.
                pathList.Add(AdjustPathForChild(path, isPrimary, true));
                pathList.Add(AdjustPathForChild(path, isPrimary, false));
            }
            // Nulls from failed adjustments, empty roots and duplicates are dropped so that no
            // folder is searched twice.
            return pathList
                    .Where(path => !string.IsNullOrEmpty(path))
                    .Distinct()
                    .ToList(); // get rid of duplicates and remove null entries
        }

        public Dictionary<string, string> GetApplicationTypeMappingNewToOld()
        {
            if (_applicationTypeMapping != null)
                return _applicationTypeMapping;
            _applicationTypeMapping = new Dictionary<string, string>();
            // Code lists are read from a fixed folder under the configuration path; a missing
            // folder leaves the mapping empty, and that empty mapping is cached.
            var codeListFolder = Path.Combine(new[] { Config.ConfigPath, "DTD", "ectd-4.0", "cv", "us", "USFDA_eCTD_v4_0_CV" });
            if (!Directory.Exists(codeListFolder))
                return _applicationTypeMapping;

            int? codeListMaxVersion = null;
            var codeListPattern = "USFDA CL1-application-type.gc*.xml";
            foreach (string codeFile in Directory.GetFiles(codeListFolder, codeListPattern))
            {
                // The version is the digit run directly before ".xml": among gc3 and gc12, 12
                // wins. A version of 0 never beats the default of 0, so it is not chosen.
                if (int.TryParse(Regex.Match(codeFile, @"\d+(?=\.xml)").ToString(), out int parsed) &&
                    parsed > codeListMaxVersion.GetValueOrDefault())
                {
                    codeListMaxVersion = parsed;
                }
            }

            // With no versioned file found, the name contains "unknown", which does not exist, so
            // the mapping stays empty.
            var codeListPath = Path.Combine(codeListFolder, codeListPattern.Replace("*", codeListMaxVersion?.ToString() ?? "unknown"));
            if (File.Exists(codeListPath))
            {
                var doc = new XmlDocument();
                doc.Load(codeListPath);
                var rowNodes = doc.SelectNodes("//Row");
                if (rowNodes == null)
                    return _applicationTypeMapping;
                foreach (XmlNode node in rowNodes)
                {
                    var applicationCode = node.SelectSingleNode("Value[@ColumnRef='code']/SimpleValue")?.InnerText;
                    if (!string.IsNullOrEmpty(applicationCode))
                    {
                        // The key is the row's code; the value is the text between the first "("
                        // and the following ")" of its description, so "Name (ABC)" maps to "ABC".
                        _applicationTypeMapping.Add(applicationCode, node.SelectSingleNode("Value[@ColumnRef='description']/SimpleValue")?.InnerText.Split('(', ')')[1] ?? "");
                    }
                }
            }

            return _applicationTypeMapping;
        }

        protected HashSet<int> GetSequencesToLoad()
        {
            // With a map, it takes the keys below the current number; with none, every number from
            // 0 to the current minus one. Current 4 with no map gives 3, 2, 1 and 0.
            var localFallback = _validSequences?.Keys.Where(s => s < _sequenceNumberInt);
            return (localFallback ?? Enumerable.Range(0, _sequenceNumberInt)).OrderByDescending(s => s).ToHashSet();
        }

        protected HashSet<int> GetFollowingSequencesToLoad()
        {
            // When present, the map restricts following sequences to its keys above the current
            // number.
            var localFallback = _validSequences?.Keys.Where(s => s > _sequenceNumberInt).OrderBy(s => s).ToList();

            var sequenceNumbers = new HashSet<int>();
            var foldersWithOffset = GetAdjustedPaths(_currentSubmissionUnit.IsPrimary).Select(path => (path, 0)).ToList();
            if (!_currentSubmissionUnit.IsPrimary)
            {
                if (GetSequenceNumberFromPath(_currentSubmissionUnit.Path, out int sequenceFolderNameInt))
                {
                    // The raw application folder is numbered relative to the current unit's
                    // folder: a current sequence of 7 stored in folder 0002 gives offset 5, so
                    // subfolder 0003 counts as sequence 8.
                    var offset = _sequenceNumberInt - sequenceFolderNameInt;
                    foldersWithOffset.Add((_applicationFolder, offset));
                }
            }

            foreach (var (path, offset) in foldersWithOffset)
            {
                if (Directory.Exists(path))
                {
                    var subDirectories = Directory.GetDirectories(path);
                    foreach (string subDirectory in subDirectories)
                    {
                        if (int.TryParse(Path.GetFileName(subDirectory), out int subDirectoryInt))
                        {
                            var num = subDirectoryInt + offset;
                            // With a map the number must be one of its following keys; without one
                            // it only has to be above the current number.
                            if (localFallback?.Contains(num) ?? num > _sequenceNumberInt)
                                sequenceNumbers.Add(num);
                        }
                    }
                }
            }
            return sequenceNumbers.OrderBy(s => s).ToHashSet();
        }

        protected int[] CheckStillMissingSequences(List<SubmissionUnit> relevantSubmissionUnits, bool writeLogMessage = true)
        {
            // Sequence 0 is added to the loaded numbers, so it is never reported as missing.
            var sequenceNumbers = relevantSubmissionUnits.Select(s => int.Parse(s.SequenceNumber)).Append(0);
            // Expected {0..4} with loaded {1,3} leaves 2 and 4 missing.
            var stillMissingSequences = GetSequencesToLoad()
                .Except(sequenceNumbers)
                .ToArray();

            if (writeLogMessage && stillMissingSequences.Any())
                Logger.Warn(handler => handler("Unable to find submission unit(s) for previous sequence(s) '{0}'.", IntegerListToRangeString(stillMissingSequences)));

            return stillMissingSequences;
        }

        /// <summary>
        /// With neither id given, it returns every unit. Otherwise it keeps previous units that
        /// match and then appends matching following units. Previous units come highest sequence
        /// first; following units keep the order they were given in.
        /// </summary>
        protected SubmissionUnit[] FilterSubmissionUnitsRelevantForRegulatoryActivity(List<SubmissionUnit> submissionUnits,
            List<SubmissionUnit> followingSubmissionUnits,
            string regulatoryActivityId,
            string legacyRegulatoryActivityId)
        {
            // If no regulatory activity is selected we can return all submission units without any filtering
            if (regulatoryActivityId == null && legacyRegulatoryActivityId == null)
                return submissionUnits.ToArray();

            // Get all sub. units belonging to the reg. activity
            var matchedSubmissionUnits = new List<SubmissionUnit>();
            // Walking from the highest sequence down lets a legacy id found on a later unit be
            // used when matching earlier ones.
            foreach (var submissionUnit in submissionUnits.OrderByDescending(submissionUnit => int.Parse(submissionUnit.SequenceNumber)))
            {
                if (RelevantForRegulatoryActivity(submissionUnit, regulatoryActivityId, legacyRegulatoryActivityId))
                {
                    matchedSubmissionUnits.Add(submissionUnit);
                    // We might not have a legacy app num id, when the first sequence that was added (from a sequence search) is not the first sequence of the app.
                    // So we set the legacy app num id as soon as we find any legacy app num.
                    if (legacyRegulatoryActivityId == null)
                        legacyRegulatoryActivityId = submissionUnit.SubmissionIdExtension;
                }
            }

            // Also include the following sub. units for this reg. activity that we did not load initially because they were not on the path.
            matchedSubmissionUnits.AddRange(followingSubmissionUnits.Where(submissionUnit =>
                RelevantForRegulatoryActivity(submissionUnit, regulatoryActivityId, null)));

            return matchedSubmissionUnits.ToArray();
        }

        /// <summary>
        /// A unit matches when its submission id root equals either id, or when its submission id
        /// extension equals the legacy id.
        /// </summary>
        protected bool RelevantForRegulatoryActivity(SubmissionUnit submissionUnit, string regulatoryActivityId, string legacyRegulatoryActivityId)
        {
            if ((regulatoryActivityId != null) && (regulatoryActivityId == submissionUnit.SubmissionIdRoot))
                return true;

            if (legacyRegulatoryActivityId != null)
            {
                if (legacyRegulatoryActivityId == submissionUnit.SubmissionIdRoot)
                    return true;
                // Also include all sub. units using an extension in the sub. id root field (which actually belongs to the legacy sub. id root)
                // Such sub. unit are typically sequence 0.
                if (submissionUnit.SubmissionIdExtension != null && submissionUnit.SubmissionIdExtension == legacyRegulatoryActivityId)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a string, replacing long ranges with "-" (Example: Input is [1,2,3,80,81,82,83], Output would be "1-3, 80-83")
        /// </summary>
        protected static string IntegerListToRangeString(IReadOnlyList<int> intList)
        {
            // Only runs of three or more consecutive numbers collapse: [1,2,3,80,81,82,83] gives
            // "1-3, 80-83", while [1,2] gives "1, 2" and [5] gives "5".
            string rangeString = string.Empty;
            if (intList == null || !intList.Any())
                return string.Empty;

            // Sorting first means the input order does not matter; duplicates are kept and printed
            // separately.
            intList = intList.OrderBy(p => p).ToList();
            rangeString += intList[0].ToString();
            bool rangeFlag = false;

            // Only interior elements are inspected; an element becomes part of a hyphen only when
            // both of its neighbours are consecutive with it.
            for (int i = 1; i < intList.Count - 1; i++)
            {
                if ((intList[i] + 1 == intList[i + 1]) && (intList[i] - 1 == intList[i - 1]))
                {
                    if (!rangeFlag)
                        rangeString += "-";
                    rangeFlag = true;
                }
                else
                {
                    // Right after a range the closing number follows the hyphen directly, so no
                    // comma is written before it.
                    if (!rangeFlag)
                        rangeString += ", ";
                    rangeString += intList[i];
                    rangeFlag = false;
                }
            }

            // The last element closes an open range or is appended after a comma; with a single
            // element nothing more is written.
            if (intList.Count > 1)
            {
                if (!rangeFlag)
                    rangeString += ", ";
                rangeString += intList[intList.Count - 1];
            }

            return rangeString;
        }

        /// <summary>
        /// Takes the same kinds of values the protected folder, id and sequence fields hold, which
        /// the loading helpers above depend on.
        /// </summary>
        public abstract void SetApplicationScope(string overwriteSequenceBasedOn, bool isStagingContext, bool enforceAlternativePath,
            SubmissionUnit currentSubmissionUnit, string applicationFolder, string alternativeRootPath,
            string submissionRootId, string legacySubmissionRootId, Dictionary<int, string> validSequences = null);
        public abstract void DeleteSubmissionUnit(string region, string applicationNumber, string applicationType, string applicationRootId,
            string submissionRootId, string sequenceNumber);
        public abstract void PersistCurrentSubmissionUnit();
        public abstract SubmissionUnit GetSubmissionUnit(long id);
        public abstract SubmissionUnit GetSubmissionUnitWithSameSubmissionUnitIdRoot(bool useGlobalScope);
        public abstract SubmissionUnit GetSubmissionUnitWithSameSubmissionIdRoot();
        public abstract SubmissionUnit GetSubmissionUnitByApplicationIdRoot();
        public abstract SubmissionUnit GetSubmissionUnitBySubmissionIdExtension(string submissionIdExtension);
        public abstract SubmissionUnit GetSameSequenceSubmissionUnit();
        /// <summary>
        /// The filter helper above returns every unit when both ids are null.
        /// </summary>
        public abstract SubmissionUnit[] GetSubmissionUnits(string regulatoryActivityId = null, string legacyRegulatoryActivityId = null, bool includeFollowingSequences = false);
        public abstract ContextOfUse GetContextOfUse(string id, bool useGlobalScope = false);
        public abstract Document GetDocument(string id);
        public abstract Leaf GetLeaf(string applicationNumber, string applicationType, string sequenceNumber, string leafId, string sectionPrefix, string indexXmlPath);
    }
}
