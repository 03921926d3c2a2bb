using System.Collections.Generic;
using ZALVAVIA.eValidator.SubmissionCache.Models;

namespace ZALVAVIA.eValidator.SubmissionCache
{
    /// <summary>
    /// Provides access to parsed submission data.
    /// </summary>
    public interface ISubmissionCache
    {
        /// <summary>
        /// The submission unit being validated now; other lookups are relative to it and to the
        /// scope set through SetApplicationScope.
        /// </summary>
        SubmissionUnit CurrentSubmissionUnit { get; }

        /// <summary>
        /// For unit test purposes only!
        /// </summary>
        void ResetCurrentSubmissionUnit();

        /// <param name="overwriteSequenceBasedOn">
        /// (optional) If set (eg. ../m1/us/app_form/index.html), replaces any sequence in path with corresponding sequence used in this path. (If not present).
        /// </param>
        /// <param name="validSequences">(optional) A collection of valid sequences in an application scope. Typically empty. Useful for unit testing. [] means no valid sequences defined, not even the current submission unit</param>
        void SetApplicationScope(string overwriteSequenceBasedOn, bool isStagingContext, bool enforceAlternativePath, SubmissionUnit currentSubmissionUnit, string applicationFolder, string alternativeRootPath, string submissionRootId, string legacySubmissionRootId, Dictionary<int, string> validSequences = null);

        /// <summary>
        /// A submission unit is identified by region, application number and type, application
        /// root, submission root and sequence number together.
        /// </summary>
        void DeleteSubmissionUnit(string region, string applicationNumber, string applicationType, string applicationRootId, string submissionRootId, string sequenceNumber);

        /// <summary>
        /// Stores the current submission unit so later validations can compare against it.
        /// </summary>
        void PersistCurrentSubmissionUnit();

        SubmissionUnit GetSubmissionUnit(long id);
        /// <summary>
        /// With useGlobalScope false, the search is limited to the application scope.
        /// </summary>
        SubmissionUnit GetSubmissionUnitWithSameSubmissionUnitIdRoot(bool useGlobalScope);
        /// <summary>
        /// Matches on the submission identifier root rather than the submission unit identifier
        /// root.
        /// </summary>
        SubmissionUnit GetSubmissionUnitWithSameSubmissionIdRoot();

        /// <summary>
        /// Returns the submission unit with Same ApplicationIdRoots.
        /// Returns NULL if nome is found.
        /// </summary>
        /// <returns>The submission unit with same ApplicationIdRoot</returns>
        SubmissionUnit GetSubmissionUnitByApplicationIdRoot();
        /// <summary>
        /// Returns the submission unit by SubmissionIdExtension.
        /// Returns NULL if not found.
        /// </summary>
        SubmissionUnit GetSubmissionUnitBySubmissionIdExtension(string submissionIdExtension);
        /// <summary>
        /// Looks up a unit in scope using the same sequence as the current unit.
        /// </summary>
        SubmissionUnit GetSameSequenceSubmissionUnit();
        /// <summary>
        /// Leaving both activity identifiers null removes that filter; includeFollowingSequences
        /// widens the result to later sequences as well.
        /// </summary>
        SubmissionUnit[] GetSubmissionUnits(string regulatoryActivityId = null, string legacyRegulatoryActivityId = null, bool includeFollowingSequences = false);

        /// <summary>
        /// The default scope is the application; set useGlobalScope to search beyond it.
        /// </summary>
        ContextOfUse GetContextOfUse(string id, bool useGlobalScope = false);
        /// <summary>
        /// Looks up the context of use that replaces the given identifier, not the replaced item
        /// itself.
        /// </summary>
        ContextOfUse GetContextOfUseReplacement(string replacedCouId);
        ContextOfUse[] GetContextOfUses();

        /// <summary>
        /// A keyword is found by code system and code together; the same code may occur in other
        /// systems.
        /// </summary>
        Keyword GetKeyword(string valueCodeSystem, string valueCode);
        Keyword[] GetKeywords(string valueCodeSystem);

        /// <summary>
        /// Document lookup has a separate application-scope variant in
        /// GetDocumentFromApplicationScope.
        /// </summary>
        Document GetDocument(string id);
        Document GetDocumentFromApplicationScope(string id);

        Contact[] GetActiveContacts();

        /// <summary>
        /// A leaf is found by application, sequence, leaf identifier, section prefix and index xml
        /// path together.
        /// </summary>
        Leaf GetLeaf(string applicationNumber, string applicationType, string sequenceNumber, string leafId, string sectionPrefix, string indexXmlPath);
        Leaf[] GetLeafs();

        /// <summary>
        /// Maps new application type names to old ones, keyed by the new name.
        /// </summary>
        Dictionary<string, string> GetApplicationTypeMappingNewToOld();
        
        /// <param name="path">Full path to an xml file - find its application type and application number. </param>
        /// <param name="isPrimary">Reference to control flow</param>
        /// <param name="applicationCode">applicationCode - eg: NDA/ANDA/BLA/IND...</param>
        /// <param name="applicationIdExtension">applicationNumber - eg: 123456 </param>
        bool GetApplicationTypeAndNumberFolderName(string path, bool isPrimary, string applicationCode, string applicationIdExtension, out string applicationFolderName);

        /// <summary>
        /// Returns the legacyId from given Legacy-Submission-Root solution
        /// Returns empty string if submissionUnit is not valid
        /// </summary>        
        string GetLegacySubmissionIdRoot(SubmissionUnit submissionUnit, string submissionRootId);
    }
}
