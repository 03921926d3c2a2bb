/*
 * Defines short string codes for the system attributes of documents, versions, objects, folders
 * and search, grouped by a leading digit: 1 for document keys, 2 for version keys and 3 for
 * object, folder and search keys. GetKeys gathers every public static string field by reflection
 * into one list. It builds the list on the first call and returns the cached list after that, so a
 * new constant joins the list with no other change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zalvavia.docuBridge
{
	public static class SystemAttributeKey
	{

		//====== Document
		public const string DocumentId = "1ID";
		/// <summary>
		/// The leading 1 matches the numeric value of AttributeLevel.Document, just as the 2 and 3
		/// prefixes below match AttributeLevel.Version and AttributeLevel.Object.
		/// </summary>
		public const string DocumentPermission = "1PM";
		public const string DocumentCreatedBy = "1CB";
		public const string DocumentCreateDate = "1CD";
		public const string DocumentUpdatedBy = "1UB";
		public const string DocumentUpdateDate = "1UD";
		public const string DocumentLastModified = "1LM";
		public const string DocumentLockedBy = "1LB";
		public const string DocumentLockDate = "1LD";
		public const string DocumentIsLocked = "1LC";
		public const string DocumentIsVisible = "1VS";
		public const string DocumentIsInternal = "1IT";
		public const string DocumentACLIds = "1AC";
		public const string DocumentDescription = "1DS";
		public const string DocumentType = "1DT";
		public const string DocumentOwner = "1OW";
		public const string DocumentCurrentVersionId = "1CV";

		//====== Version
		public const string VersionId = "2ID";
		public const string VersionPermission = "2PM";
		public const string VersionCreatedBy = "2CB";
		public const string VersionCreateDate = "2CD";
		public const string VersionUpdatedBy = "2UB";
		public const string VersionUpdateDate = "2UD";
		public const string VersionLastModified = "2LM";
		public const string VersionLockedBy = "2LB";
		public const string VersionLockDate = "2LD";
		public const string VersionIsLocked = "2LC";
		public const string VersionIsVisible = "2VS";
		public const string VersionIsInternal = "2IT";
		public const string VersionACLIds = "2AC";
		public const string VersionNo = "2VN";
		public const string VersionCurrentObjectId = "2CO";
		public const string VersionDocumentId = "2PI";
		public const string VersionIsCurrent = "2CU";

		//====== Object
		public const string ObjectId = "3ID";
		public const string ObjectPermission = "3PM";
		public const string ObjectCreatedBy = "3CB";
		public const string ObjectCreateDate = "3CD";
		public const string ObjectUpdatedBy = "3UB";
		public const string ObjectUpdateDate = "3UD";
		public const string ObjectLastModified = "3LM";
		public const string ObjectLockedBy = "3LB";
		public const string ObjectLockDate = "3LD";
		public const string ObjectIsLocked = "3LC";
		public const string ObjectIsVisible = "3VS";
		public const string ObjectVersionId = "3PI";
		public const string ObjectIsInternal = "3IT";
		public const string ObjectACLIds = "3AC";
		public const string ObjectIsValidEx = "3VX";
		public const string ObjectCheckedOutBy = "3OB";
		public const string ObjectCheckOutDate = "3OD";
		/// <summary>
		/// 3CO differs from VersionCurrentObjectId's 2CO only in its first digit, so keys must be
		/// compared as whole strings.
		/// </summary>
		public const string ObjectIsCheckedOut = "3CO";
		public const string ObjectFileType = "3WT";
		public const string ObjectPageCount = "3PC";
		public const string ObjectRefFile = "3RF";
		public const string ObjectMD5 = "3MD";
		public const string ObjectFormatVersion = "3FV";
		public const string ObjectSize = "3SZ";
		public const string ObjectProtected = "3PT";
		public const string ObjectFastWebview = "3FW";
		public const string ObjectFileExtension = "3XT";
		public const string ObjectFileName = "3FN";
		public const string ObjectRenditionIdentifier = "3RE";

		//====== Folder
		public const string FolderFormat = "3FT";
		/// <summary>
		/// Folder keys reuse the 3 prefix of object keys, so each folder suffix must differ from
		/// every object suffix; the current ones do not clash.
		/// </summary>
		public const string FolderGeneration = "3GN";
		public const string FolderContainerId = "3CI";
		public const string FolderIsImported = "3IP";
		public const string FolderExcludeFromSequencing = "3EX";
		public const string FolderDefinedPage = "3DP";
		public const string FolderUseNodeExtensions = "3NX";
		public const string FolderPaginatiion = "3PG";
		public const string FolderIsActivity = "3RA";
		public const string FolderActivityId = "3RI";
		public const string FolderIsGroupMaster = "3GM";
		public const string FolderIsAccepted = "3AT";
		public const string FolderPublishStructureNo = "3PS";
		public const string FolderUsePdfDestinations = "3PD";

		//====== Search
		public const string SearchIsRoot = "3RT";

		/// <summary>
		/// Stays null until the first GetKeys call fills it.
		/// </summary>
		private static List<string> _keys;
		/// <summary>
		/// Returns the values of all public static string fields. Const fields count as static, and
		/// GetValue(null) reads them without an instance. The 'as string' cast turns any non-string
		/// field into null, and the Where then drops nulls and empty strings. The private _keys
		/// field is left out by BindingFlags.Public. Duplicates are not removed, so a new constant
		/// needs an unused code.
		/// </summary>
		public static IEnumerable<string> GetKeys()
		{
			// The ?? operator runs the reflection only while _keys is null, so later calls return
			// the same list instance.
			return _keys ?? (_keys = typeof(SystemAttributeKey).GetFields(BindingFlags.Public | BindingFlags.Static)
				.Select(f => f.GetValue(null) as string)
				.Where(k => !string.IsNullOrEmpty(k))
				.ToList());
		}
	}
}
