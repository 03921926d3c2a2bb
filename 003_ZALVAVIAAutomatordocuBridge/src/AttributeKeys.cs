/*
 * Defines the short attribute codes used to address attributes of documents, versions, objects,
 * folders and nodes, and builds a list of every code through reflection. Each code is three
 * characters, and the first one marks the group: "1" document, "2" version, "3" object or folder,
 * "Y" miscellaneous keys, "X" node properties. GetKeys builds the list on its first call and keeps
 * it in _keys for all later calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ZALVAVIA.Automator.docuBridge
{
    /// <summary>
    /// Holds a list of all attribute short names.
    /// </summary>
    public static class AttributeKeys
    {
        /// <summary>
        /// Null until the first GetKeys call. Two threads calling GetKeys at once may each build a
        /// list, but both lists hold the same codes.
        /// </summary>
        private static List<string> _keys;

        /// <summary>
        /// Provides a list of all attribute short names.
        /// </summary>
        /// <returns>List of attribute short names</returns>
        public static IEnumerable<string> GetKeys()
        {
            // GetFields with Public and Static also returns const fields, and GetValue(null) reads
            // their literal values. "as string" turns any non-string field into null, which the
            // Where step then drops. Any new public static string field added here joins the list
            // without further changes. No two codes in this class share a value, so the list holds
            // no repeats.
            return _keys ?? (_keys = typeof(AttributeKeys).GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => f.GetValue(null) as string).Where(k => !string.IsNullOrEmpty(k)).ToList());
        }

        // document attribute keys
        public const string DocumentId = "1ID";
        /// <summary>
        /// Document codes share their two-letter suffixes with the version and object groups. For
        /// example, "1LB", "2LB" and "3LB" are the locked-by keys at each level. Extensions maps
        /// most of these codes to Document properties.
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

        // version attribute keys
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
        /// <summary>
        /// "2PI" here and "3PI" for ObjectVersionId both hold the id of the owner one level up: a
        /// version points to its document, and an object points to its version.
        /// </summary>
        public const string VersionDocumentId = "2PI";
        public const string VersionIsCurrent = "2CU";

        // info object and inherited (simple object, folder) attribute keys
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
        public const string ObjectIsCheckedOut = "3CO";
        public const string ObjectFileType = "3WT";
        public const string ObjectPageCount = "3PC";
        public const string ObjectRefFile = "3RF";
        public const string ObjectMD5 = "3MD";
        public const string ObjectFormatVersion = "3FV";
        public const string ObjectSize = "3SZ";
        public const string ObjectProtected = "3PT";

        /// <summary>
        /// Folder codes reuse the "3" prefix because Folder derives from InfoObject. Extensions
        /// builds its folder map by copying the info object map and adding these five codes.
        /// </summary>
        public const string FolderFormat = "3FT";
        public const string FolderGeneration = "3GN";
        public const string FolderContainerId = "3CI";
        public const string FolderIsImported = "3IP";
        public const string FolderExcludeFromSequencing = "3EX";

        // misc keys
        public const string DocumentKey = "YCI";
        /// <summary>
        /// No alias map covers the "Y" or "X" codes. For these codes, Extensions.AttributeValueOf
        /// falls back to searching Attributes with ==, which compares case-sensitively, so "ycI"
        /// would not match "YCI".
        /// </summary>
        public const string VersionNumber = "YVN";
        public const string VersionKey = "YOI";
        public const string ObjectKey = "YCT";
        public const string PageId = "YPN";
        public const string ConfigurationId = "YCU";
        public const string DocTypeId = "YDU";

        // node properties
        public const string IncludeBookmarkOption = "XBK";
        public const string NodeTitleDisplayOption = "XDF";
        /// <summary>
        /// The third characters here are the digits zero and one, not letters.
        /// </summary>
        public const string PaginationBy = "XP0";
        public const string DefPageOption = "XP1";
        public const string PrintConfiguration = "XPC";
        public const string PartLevelDefinition = "XPT";
        public const string StructureNoDefinition = "XST";
        public const string NodeAutomateTocFlag = "XTC";
        public const string VolumeSetting = "XVL";
        public const string VersionUpdateOption = "XVR";
        public const string GenerateTocOption = "XTO";
        public const string HeaderSetting = "XHD";
        public const string FooterSetting = "XFT";
        public const string StructureNoExtension = "XSE";
        public const string TabSheetDefinition = "XTS";
        public const string EctdId = "XID";
        public const string EctdAncestorId = "XMF";
        public const string ReferencedNode = "XRF";
        public const string ImportApplicationFolder = "XAF";
        public const string ImportSubmissionFolder = "XSF";
        /// <summary>
        /// Separate from ObjectMD5 "3MD". This code belongs to the node group, not to an object's
        /// own hash.
        /// </summary>
        public const string ImportIndexFileMD5 = "XM5";
        public const string PublishingSubmissionFolder = "XPF";
    }
}
