/*
 * Implements the submission cache on top of SubmissionUnitRepository and keeps the units of the
 * current application in memory once SetApplicationScope has run. That method takes earlier
 * sequences from stored rows, or from the folders where a stored unit needs a refresh. It writes
 * folder copies back, sorts the units by sequence number and folds them into _currentView. Lookups
 * within the application then use _submissionUnits or _currentView. Most lookups across
 * applications or in global scope query the database on every call and skip rows of the current
 * application or the current unit.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using ZALVAVIA.eValidator.SubmissionCache.DAL;
using ZALVAVIA.eValidator.SubmissionCache.DAL.Repositories;
using ZALVAVIA.eValidator.SubmissionCache.Models;

namespace ZALVAVIA.eValidator.SubmissionCache
{
    /// <summary>
    /// Submission cache kept in a database: earlier sequences are taken from the database while
    /// their checksum file is unchanged and otherwise read from the folders and stored again;
    /// the current unit is stored by PersistCurrentSubmissionUnit. Lookups "beyond the
    /// application" (global scope, other applications) search every stored unit.
    /// </summary>
    public class DatabaseSubmissionCache : BaseSubmissionCache
    {
        private readonly SubmissionCacheDatabase _database;
        private readonly SubmissionUnitRepository _repository;
        private readonly bool _resetApplication;
        /// <summary>
        /// Taken from the last SetApplicationScope call; PersistCurrentSubmissionUnit refuses to
        /// write while it is true.
        /// </summary>
        private bool _isStagingContext;

        /// <param name="resetApplication">Deletes the stored units of the application each time a scope is set, so all are read again.</param>
        public DatabaseSubmissionCache(ConnectionStringSettings connectionStringSettings, bool resetApplication)
        {
            // The connection opens inside SubmissionCacheDatabase's constructor, and CreateTables
            // runs right after it, so the tables exist before any scope is set.
            _database = new SubmissionCacheDatabase(connectionStringSettings, new ZalvaviaDataLoggingInterceptor());
            _repository = new SubmissionUnitRepository(_database);
            _repository.CreateTables();
            _resetApplication = resetApplication;
        }

        public override void SetApplicationScope(string overwriteSequenceBasedOn, bool isStagingContext, bool enforceAlternativePath, SubmissionUnit currentSubmissionUnit, string applicationFolder, string alternativeRootPath, string submissionRootId, string legacySubmissionRootId, Dictionary<int, string> validSequences = null)
        {
            // Cleared first and set only on failure, so after each call it holds that call's error
            // or null; the exception is still rethrown to the caller.
            SetApplicationScopeException = null;
            try
            {
                _applicationFolder = applicationFolder;
                _alternativeRootPath = alternativeRootPath;
                _submissionRootId = submissionRootId;
                _legacySubmissionRootId = legacySubmissionRootId;
                // Parsed as a number, so "0003" gives 3; a non-numeric sequence throws and is
                // recorded in the catch.
                _sequenceNumberInt = int.Parse(currentSubmissionUnit.SequenceNumber);
                _validSequences = validSequences;
                _isStagingContext = isStagingContext;
                // Reset to an empty unit so that the view from an earlier scope does not carry
                // over.
                _currentView = new SubmissionUnit();

                CurrentSubmissionUnit = currentSubmissionUnit;
                _enforceAlternativePath = enforceAlternativePath;

                // Read once up front; the same array is used to pick reusable units and to find
                // the rows to replace.
                var storedSubmissionUnits = GetStoredApplicationSubmissionUnits();
                // With reset on, every stored unit of the application is deleted and none is
                // reused, so every needed sequence is read from the folders.
                if (_resetApplication)
                {
                    foreach (var storedSubmissionUnit in storedSubmissionUnits)
                        _repository.Delete(storedSubmissionUnit.Id);
                    storedSubmissionUnits = new SubmissionUnit[0];
                }

                // stored units whose checksum file did not change are used as they are
                var sequencesToLoad = GetSequencesToLoad();
                var submissionUnits = new List<SubmissionUnit>();
                // Only sequences that are still wanted count, compared as numbers so that "01"
                // matches 1; a stored row carrying the current unit's own id is skipped.
                foreach (var storedSubmissionUnit in storedSubmissionUnits.Where(s => s.Id != currentSubmissionUnit.Id && sequencesToLoad.Contains(int.Parse(s.SequenceNumber))))
                {
                    // A unit that needs a refresh stays in sequencesToLoad and is read from the
                    // folders in the next loop.
                    if (storedSubmissionUnit.IsCacheRefreshNeeded(_submissionRootId, _legacySubmissionRootId, new string[0], out _))
                        continue;
                    submissionUnits.Add(storedSubmissionUnit);
                    // Removing the sequence keeps the folder read below from loading it a second
                    // time.
                    sequencesToLoad.Remove(int.Parse(storedSubmissionUnit.SequenceNumber));
                }

                // the others are read from the folders and stored in place of the old entries
                foreach (var newSubmissionUnit in GetMissingSubmissionUnitsFromFolders(ref sequencesToLoad, out var _, false))
                {
                    // Stored rows with the same sequence text are deleted before the fresh copy is
                    // inserted and given its new ids.
                    foreach (var outdated in storedSubmissionUnits.Where(s => s.SequenceNumber == newSubmissionUnit.SequenceNumber))
                        _repository.Delete(outdated.Id);
                    _repository.Insert(newSubmissionUnit);
                    submissionUnits.Add(newSubmissionUnit);
                }

                CheckStillMissingSequences(submissionUnits, true);

                // Sorted by number, so sequences "2", "10", "9" come out as 2, 9, 10 rather than
                // the text order 10, 2, 9.
                _submissionUnits = submissionUnits.OrderBy(s => int.Parse(s.SequenceNumber)).ToArray();
                foreach (var curSubUnit in _submissionUnits)
                {
                    // Each step passes the view built so far and the next unit, in ascending
                    // sequence order.
                    _currentView = new SubmissionUnit(_currentView, curSubUnit);
                }
            }
            catch (Exception e)
            {
                SetApplicationScopeException = e;
                throw;
            }
        }

        public override void DeleteSubmissionUnit(string region, string applicationNumber, string applicationType, string applicationRootId, string submissionRootId, string sequenceNumber)
        {
            var sequence = int.Parse(sequenceNumber);
            // applicationType is used as the application code and applicationNumber as the id
            // extension. Empty root ids match any stored root, and the sequence is compared as a
            // number.
            foreach (var submissionUnit in _repository.FindByApplication(region, applicationType, applicationNumber)
                         .Where(s => int.Parse(s.SequenceNumber) == sequence
                                     && (string.IsNullOrEmpty(applicationRootId) || s.ApplicationIdRoot == applicationRootId)
                                     && (string.IsNullOrEmpty(submissionRootId) || s.SubmissionIdRoot == submissionRootId)))
            {
                _repository.Delete(submissionUnit.Id);
            }
        }

        /// <summary>
        /// Stores the current unit in place of the stored unit of the same application and
        /// sequence; not in a staging context.
        /// </summary>
        public override void PersistCurrentSubmissionUnit()
        {
            // Throws before any database work is done.
            if (_isStagingContext)
                throw new StagingModeViolationException("The current submission unit is not persisted in a staging context.");

            // The transaction opened inside Insert joins this one, so the deletions and the insert
            // commit together or not at all.
            _database.InTransaction(() =>
            {
                // Stored rows are matched to the current unit by sequence text.
                foreach (var stored in GetStoredApplicationSubmissionUnits().Where(s => s.SequenceNumber == CurrentSubmissionUnit.SequenceNumber))
                    _repository.Delete(stored.Id);
                _repository.Insert(CurrentSubmissionUnit);
            });
        }

        public override SubmissionUnit GetSubmissionUnit(long id)
        {
            // Units in scope are checked first; otherwise any stored unit with this id, from any
            // application, is loaded.
            return _submissionUnits.FirstOrDefault(submissionUnit => id == submissionUnit.Id)
                   ?? _repository.Find("id = @p0", id).FirstOrDefault();
        }

        public override SubmissionUnit GetSubmissionUnitWithSameSubmissionUnitIdRoot(bool useGlobalScope)
        {
            // Without global scope, only the units loaded by SetApplicationScope are searched.
            if (!useGlobalScope)
                return _submissionUnits.FirstOrDefault(submissionUnit => CurrentSubmissionUnit.SubmissionUnitIdRoot == submissionUnit.SubmissionUnitIdRoot);

            // Global scope searches every stored unit and skips the rows with the current
            // application and sequence.
            return _repository.Find("submission_unit_id_root = @p0", CurrentSubmissionUnit.SubmissionUnitIdRoot).FirstOrDefault(s => !IsCurrentSubmissionUnit(s));
        }

        /// <summary>
        /// A stored unit of another application with the same submission id root.
        /// </summary>
        public override SubmissionUnit GetSubmissionUnitWithSameSubmissionIdRoot()
        {
            return _repository.Find("submission_id_root = @p0", CurrentSubmissionUnit.SubmissionIdRoot).FirstOrDefault(s => !IsCurrentApplication(s));
        }

        /// <summary>
        /// A stored unit of another application with the same application id root.
        /// </summary>
        public override SubmissionUnit GetSubmissionUnitByApplicationIdRoot()
        {
            return _repository.Find("application_id_root = @p0", CurrentSubmissionUnit.ApplicationIdRoot).FirstOrDefault(s => !IsCurrentApplication(s));
        }

        public override SubmissionUnit GetSubmissionUnitBySubmissionIdExtension(string submissionIdExtension)
        {
            // No filter is applied, so a stored unit of the current application can be returned as
            // well.
            return _repository.Find("submission_id_extension = @p0", submissionIdExtension).FirstOrDefault();
        }

        /// <summary>
        /// A stored unit of the application with the current sequence number but from another
        /// folder.
        /// </summary>
        public override SubmissionUnit GetSameSequenceSubmissionUnit()
        {
            // Sequences are compared as numbers and paths as exact strings, so the same folder
            // written differently counts as another folder.
            var sequence = int.Parse(CurrentSubmissionUnit.SequenceNumber);
            return GetStoredApplicationSubmissionUnits().FirstOrDefault(s => int.Parse(s.SequenceNumber) == sequence && s.Path != CurrentSubmissionUnit.Path);
        }

        public override SubmissionUnit[] GetSubmissionUnits(string regulatoryActivityId = null, string legacyRegulatoryActivityId = null, bool includeFollowingSequences = false)
        {
            var followingSubmissionUnits = new List<SubmissionUnit>();
            if (includeFollowingSequences)
            {
                // Stored following sequences are used without the IsCacheRefreshNeeded check that
                // SetApplicationScope applies, and only the rest are read from the folders.
                // Nothing read here is stored back.
                var followingSequencesToLoad = GetFollowingSequencesToLoad();
                foreach (var stored in GetStoredApplicationSubmissionUnits().Where(s => followingSequencesToLoad.Contains(int.Parse(s.SequenceNumber))))
                {
                    followingSubmissionUnits.Add(stored);
                    followingSequencesToLoad.Remove(int.Parse(stored.SequenceNumber));
                }
                followingSubmissionUnits.AddRange(GetMissingSubmissionUnitsFromFolders(ref followingSequencesToLoad, out var _, true));
            }

            return FilterSubmissionUnitsRelevantForRegulatoryActivity(_submissionUnits.ToList(), followingSubmissionUnits, regulatoryActivityId: regulatoryActivityId, legacyRegulatoryActivityId: legacyRegulatoryActivityId);
        }

        public override ContextOfUse GetContextOfUse(string id, bool useGlobalScope = false)
        {
            // The folded view is searched first; a miss without global scope returns null.
            var contextOfUse = _currentView.ContextOfUses.FirstOrDefault(context => context.IdRoot == id);
            if (contextOfUse != null || !useGlobalScope)
                return contextOfUse;

            // Collects the ids of the stored rows for the current application and sequence, so a
            // stored copy of the current unit is not returned as another unit's context.
            var currentIds = GetStoredApplicationSubmissionUnits().Where(IsCurrentSubmissionUnit).Select(s => s.Id).ToList();
            return _repository.FindContextOfUses(id).FirstOrDefault(c => !currentIds.Contains(c.SubmissionUnitIdFk));
        }

        /// <summary>
        /// A stored document with this id from any unit but the current one, preferring one that
        /// is not an update.
        /// </summary>
        public override Document GetDocument(string id)
        {
            var currentIds = GetStoredApplicationSubmissionUnits().Where(IsCurrentSubmissionUnit).Select(s => s.Id).ToList();
            // Excludes the current unit's stored rows, the same way GetContextOfUse does.
            var documentRetrieved = _repository.FindDocuments(id).Where(d => !currentIds.Contains(d.SubmissionUnitIdFk)).ToArray();
            // A single match is returned even if it is an update. With none or several matches,
            // the first non-update wins, or null if all are updates. For example, an update plus a
            // non-update copy gives the non-update one, and a lone update gives that update.
            if (documentRetrieved.Length != 1)
            {
                return documentRetrieved.FirstOrDefault(d => !d.IsUpdate);
            }

            return documentRetrieved[0];
        }

        public override Leaf GetLeaf(string applicationNumber, string applicationType, string sequenceNumber, string leafId, string sectionPrefix, string indexXmlPath)
        {
            // Units in scope are matched by sequence text and application number; otherwise the
            // stored units of the current region with the given type and number are searched.
            var submissionUnit = _submissionUnits.FirstOrDefault(s => s.SequenceNumber == sequenceNumber && s.ApplicationIdExtension == applicationNumber)
                                 ?? _repository.FindByApplication(CurrentSubmissionUnit.Region, applicationType, applicationNumber).FirstOrDefault(s => s.SequenceNumber == sequenceNumber);
            // A leaf with a null Section never matches; the section must begin with sectionPrefix.
            return submissionUnit?.Leafs.FirstOrDefault(leaf => leaf.LeafId == leafId && leaf.Section?.StartsWith(sectionPrefix) == true);
        }

        private SubmissionUnit[] GetStoredApplicationSubmissionUnits()
        {
            // Each call queries the database again and loads every child of each unit.
            return _repository.FindByApplication(CurrentSubmissionUnit.Region, CurrentSubmissionUnit.ApplicationCode, CurrentSubmissionUnit.ApplicationIdExtension);
        }

        private bool IsCurrentApplication(SubmissionUnit submissionUnit)
        {
            return submissionUnit.Region == CurrentSubmissionUnit.Region && submissionUnit.ApplicationCode == CurrentSubmissionUnit.ApplicationCode
                   && submissionUnit.ApplicationIdExtension == CurrentSubmissionUnit.ApplicationIdExtension;
        }

        private bool IsCurrentSubmissionUnit(SubmissionUnit submissionUnit)
        {
            // Sequences are compared as text here, whereas several lookups above compare them as
            // numbers.
            return IsCurrentApplication(submissionUnit) && submissionUnit.SequenceNumber == CurrentSubmissionUnit.SequenceNumber;
        }
    }
}
