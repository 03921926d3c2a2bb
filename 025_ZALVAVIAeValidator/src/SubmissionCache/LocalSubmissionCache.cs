/*
 * Serves submission units for a validation run from folders alone, with no database.
 * SetApplicationScope loads the needed sequences, numbers them from a counter shared by the whole
 * process, and merges them in array order into _currentView. The lookups then search that array or
 * view, queries that need a wider store return null, and delete and persist only log a warning.
 * SetApplicationScope must run before any lookup, because the lookups read the fields it fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVAVIA.eValidator.SubmissionCache.DAL;
using ZALVAVIA.eValidator.SubmissionCache.DAL.Repositories;
using ZALVAVIA.eValidator.SubmissionCache.Models;
using System.Data.SqlClient;

namespace ZALVAVIA.eValidator.SubmissionCache
{
	public class LocalSubmissionCache : BaseSubmissionCache
	{
		/// <summary>
		/// Static, so ids keep rising across every instance and every call to SetApplicationScope
		/// in the process, starting at 1.
		/// </summary>
		private static int _currentId = 1;

		public override void SetApplicationScope(string overwriteSequenceBasedOn, bool isStagingContext, bool enforceAlternativePath, SubmissionUnit currentSubmissionUnit, string applicationFolder, string alternativeRootPath, string submissionRootId, string legacySubmissionRootId, Dictionary<int, string> validSequences = null)
		{
			// Cleared first, so a value from an earlier call does not stay visible after this one.
			SetApplicationScopeException = null;

			_applicationFolder = applicationFolder;
			_alternativeRootPath = alternativeRootPath;
			_submissionRootId = submissionRootId;
			_legacySubmissionRootId = legacySubmissionRootId;
			// int.Parse throws FormatException for a sequence number that is not an integer;
			// "0003" parses to 3.
			_sequenceNumberInt = int.Parse(currentSubmissionUnit.SequenceNumber);
			_validSequences = validSequences; 
			// A fresh view, so merged content from an earlier scope is not carried into this one.
			_currentView = new SubmissionUnit();

			CurrentSubmissionUnit = currentSubmissionUnit;
			_enforceAlternativePath = enforceAlternativePath;

			var sequencesToLoad = GetSequencesToLoad();
			// sequencesToLoad is passed by ref so the helper may change the list, and the out
			// value is discarded.
			List<SubmissionUnit> submissionUnitsFromFolder = GetMissingSubmissionUnitsFromFolders(ref sequencesToLoad, out var _, false);

			foreach (SubmissionUnit newSubmissionUnit in submissionUnitsFromFolder)
			{
				// Ids follow load order: if one call loads three units and a later call loads two
				// more, the later units get 4 and 5.
				newSubmissionUnit.SetId(_currentId++);
			}

			CheckStillMissingSequences(submissionUnitsFromFolder, true);

			_submissionUnits = submissionUnitsFromFolder.ToArray();

			foreach (var curSubUnit in _submissionUnits)
			{
				// The view is built by chaining the merge constructor over the units in array
				// order, each step starting from the result of the one before.
				_currentView = new SubmissionUnit(_currentView, curSubUnit);
			}
		}

		public override void DeleteSubmissionUnit(string region, string applicationNumber, string applicationType, string applicationRootId, string submissionRootId, string sequence)
		{
			Logger.Warn("Local submission cache does not support deleting");
		}

		public override void PersistCurrentSubmissionUnit()
		{
			Logger.Warn("Local submission cache does not support persisting");
		}

		public override SubmissionUnit GetSubmissionUnit(long id)
		{
			// Null when no loaded unit has that id.
			return _submissionUnits.FirstOrDefault(submissionUnit => id == submissionUnit.Id);
		}

		public override SubmissionUnit GetSubmissionUnitWithSameSubmissionUnitIdRoot(bool useGlobalScope)
		{
			// useGlobalScope is not read; the first loaded unit whose SubmissionUnitIdRoot equals
			// the current unit's wins.
			return _submissionUnits.FirstOrDefault(submissionUnit => CurrentSubmissionUnit.SubmissionUnitIdRoot == submissionUnit.SubmissionUnitIdRoot);
		}

		public override SubmissionUnit GetSubmissionUnitWithSameSubmissionIdRoot()
		{
			// not applicable for local queries => null
			return null;
		}
		 
		public override SubmissionUnit GetSubmissionUnitByApplicationIdRoot()
		{
			// not applicable for local queries => null
			return null;
		}

		public override SubmissionUnit GetSubmissionUnitBySubmissionIdExtension(string submissionIdExtension)
		{
			// not applicable for local queries => null
			return null;
		}

		public override SubmissionUnit GetSameSequenceSubmissionUnit()
		{
			// not applicable for local queries => null
			return null;
		}

		public override SubmissionUnit[] GetSubmissionUnits(string regulatoryActivityId = null, string legacyRegulatoryActivityId = null, bool includeFollowingSequences = false)
		{
			var retrievedSubmissionUnits = _submissionUnits.ToList();
			var followingSubmissionUnits = new List<SubmissionUnit>();

			// Following sequences are read from the folders on every call and are neither numbered
			// nor kept in _submissionUnits.
			if (includeFollowingSequences)
			{
				var followingSequencesToLoad = GetFollowingSequencesToLoad();
				followingSubmissionUnits = GetMissingSubmissionUnitsFromFolders(ref followingSequencesToLoad, out var _, true);
			}

			return FilterSubmissionUnitsRelevantForRegulatoryActivity(retrievedSubmissionUnits, followingSubmissionUnits, regulatoryActivityId: regulatoryActivityId, legacyRegulatoryActivityId: legacyRegulatoryActivityId);
		}

		public override ContextOfUse GetContextOfUse(string id, bool useGlobalScope = false)
		{
			// Searches the merged view, not the single units, and matches only on IdRoot;
			// useGlobalScope is not read.
			return _currentView.ContextOfUses.FirstOrDefault(context => context.IdRoot == id);
		}

		public override Document GetDocument(string id)
		{
			Document[] documentRetrieved = _submissionUnits.SelectMany(s => s.Documents).Where(d => d.IdRoot == id).ToArray();
			// With exactly one match, that document is returned. With none or several, the first
			// one that is not an update is returned: among three matches where only the first is a
			// title update, the second comes back. If every match is an update, the result is
			// null.
			if (documentRetrieved.Length != 1)
			{
				return documentRetrieved.FirstOrDefault(d => !d.IsUpdate);
			}

			return documentRetrieved[0];
		}

		public override Leaf GetLeaf(string applicationNumber, string applicationType, string sequenceNumber, string leafId, string sectionPrefix, string indexXmlPath)
		{
			//submission root id and legacysubmission root id are not relevant for local-scope approach, so they are left out here...
			SubmissionUnit currentSubmissionUnit = _submissionUnits.SingleOrDefault(s => s.SequenceNumber == sequenceNumber);
			// SingleOrDefault above throws if two loaded units share the sequence number. A leaf
			// matches only when its Section starts with sectionPrefix, so a null Section never
			// matches.
			return currentSubmissionUnit?.Leafs.FirstOrDefault(leaf => leaf.LeafId == leafId && leaf.Section?.StartsWith(sectionPrefix) == true);
		}
	}
}
