using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ZALVAVIA.Automator.docuBridge
{
    /// <summary>
    /// Provides information that can be retrieved from the docuBridge connexion for connector usages.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Maps short attribute keys to Document property names; lookups ignore case, so 1id and
        /// 1ID both match.
        /// </summary>
        private static readonly Dictionary<string, string> DocumentAliasToProperty =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                {AttributeKeys.DocumentId, nameof(Document.Id)},
                {AttributeKeys.DocumentDescription, nameof(Document.Description)},
                {AttributeKeys.DocumentOwner, nameof(Document.Owner)},
                {AttributeKeys.DocumentCreatedBy, nameof(Document.CreatedBy)},
                {AttributeKeys.DocumentUpdatedBy, nameof(Document.UpdatedBy)},
                {AttributeKeys.DocumentLockedBy, nameof(Document.LockedBy)},
                {AttributeKeys.DocumentCreateDate, nameof(Document.CreateDate)},
                {AttributeKeys.DocumentUpdateDate, nameof(Document.UpdateDate)},
                {AttributeKeys.DocumentLockDate, nameof(Document.LockDate)},
                {AttributeKeys.DocumentIsLocked, nameof(Document.IsLocked)},
                {AttributeKeys.DocumentType, nameof(Document.TypeKey)},
                {AttributeKeys.DocumentCurrentVersionId, nameof(Document.CurrentVersionId)},
                {AttributeKeys.DocumentIsVisible, nameof(Document.IsVisible)},
                {AttributeKeys.DocumentACLIds, nameof(Document.AccessControlListIds)}
            };

        /// <summary>
        /// IsCurrent is a literal string because Version has no such property; GetProperty then
        /// finds nothing and the key yields an empty result.
        /// </summary>
        private static readonly Dictionary<string, string> VersionAliasToProperty =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { AttributeKeys.VersionId, nameof(Version.Id) },
                { AttributeKeys.VersionCreatedBy, nameof(Version.CreatedBy) },
                { AttributeKeys.VersionUpdatedBy, nameof(Version.UpdatedBy) },
                { AttributeKeys.VersionLockedBy, nameof(Version.LockedBy) },
                { AttributeKeys.VersionCreateDate, nameof(Version.CreateDate) },
                { AttributeKeys.VersionUpdateDate, nameof(Version.UpdateDate) },
                { AttributeKeys.VersionLockDate, nameof(Version.LockDate) },
                { AttributeKeys.VersionIsLocked, nameof(Version.IsLocked) },
                { AttributeKeys.VersionNo, nameof(Version.VersionNo) },
                { AttributeKeys.VersionCurrentObjectId, nameof(Version.CurrentObjectId) },
                { AttributeKeys.VersionDocumentId, nameof(Version.DocumentId) },
                { AttributeKeys.VersionIsCurrent, "IsCurrent" },
                { AttributeKeys.VersionIsVisible, nameof(Version.IsVisible) },
                { AttributeKeys.VersionACLIds, nameof(Version.AccessControlListIds) }
            };

        /// <summary>
        /// Base map shared by every InfoObject form; SimpleObject and Folder maps below copy it
        /// before adding their own keys.
        /// </summary>
        private static readonly Dictionary<string, string> InfoObjectAliasToProperty =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { AttributeKeys.ObjectId, nameof(InfoObject.Id) },
                { AttributeKeys.ObjectCreatedBy, nameof(InfoObject.CreatedBy) },
                { AttributeKeys.ObjectUpdatedBy, nameof(InfoObject.UpdatedBy) },
                { AttributeKeys.ObjectLockedBy, nameof(InfoObject.LockedBy) },
                { AttributeKeys.ObjectCreateDate, nameof(InfoObject.CreateDate) },
                { AttributeKeys.ObjectUpdateDate, nameof(InfoObject.UpdateDate) },
                { AttributeKeys.ObjectLockDate, nameof(InfoObject.LockDate) },
                { AttributeKeys.ObjectIsLocked, nameof(InfoObject.IsLocked) },
                { AttributeKeys.ObjectVersionId, nameof(InfoObject.VersionId) },
                { AttributeKeys.ObjectIsVisible, nameof(InfoObject.IsVisible) },
                { AttributeKeys.ObjectACLIds, nameof(InfoObject.AccessControlListIds)}
            };

        /// <summary>
        /// The copy constructor takes a snapshot of the info object entries; adding the same key
        /// twice in the initializer would throw on type load.
        /// </summary>
        private static readonly Dictionary<string, string> SimpleObjectAliasToProperty =
            new Dictionary<string, string>(InfoObjectAliasToProperty, StringComparer.OrdinalIgnoreCase)
            {
                { AttributeKeys.ObjectCheckedOutBy, nameof(SimpleObject.CheckedOutBy) },
                { AttributeKeys.ObjectCheckOutDate, nameof(SimpleObject.CheckedOutDate) },
                { AttributeKeys.ObjectRefFile, nameof(SimpleObject.RefFile) },
                { AttributeKeys.ObjectPageCount, nameof(SimpleObject.Pages) },
                { AttributeKeys.ObjectMD5, nameof(SimpleObject.MD5) },
                { AttributeKeys.ObjectIsCheckedOut, "IsCheckedOut" },
                { AttributeKeys.ObjectFormatVersion, nameof(SimpleObject.FormatVersion) },
                { AttributeKeys.ObjectSize, nameof(SimpleObject.Size) },
                { AttributeKeys.ObjectProtected, nameof(SimpleObject.Protected) }
            };

        /// <summary>
        /// Same copy of the info object map, extended with folder-only keys.
        /// </summary>
        private static readonly Dictionary<string, string> FolderAliasToProperty =
            new Dictionary<string, string>(InfoObjectAliasToProperty, StringComparer.OrdinalIgnoreCase)
            {
                { AttributeKeys.FolderFormat, nameof(Folder.Format) },
                { AttributeKeys.FolderGeneration, nameof(Folder.Generation) },
                {AttributeKeys.FolderContainerId, nameof(Folder.ContainerId)},
                { AttributeKeys.FolderIsImported, nameof(Folder.IsImported) },
                { AttributeKeys.FolderExcludeFromSequencing, nameof(Folder.ExcludeFromSequencing) },
            };

        /// <summary>
        /// Retrieves the value of an attribute of a docuBridge object data value object. (checks both the alias (short notation) and the actual name).
        /// </summary>
        /// <param name="dvo">The docuBridge object data value object for a docuBridge object.</param>
        /// <param name="key">The key of the dvos attribute whose value is desired (e.g. 3ID for an object ID, 3CO for the check out state).</param>
        /// <returns>Returns the value of a docuBridge object attribute. An empty collection is returned if the object has no attribute set to the specified attribute key.</returns>
        public static IEnumerable<object> AttributeValueOf(this DVOBase dvo, string key)
        {
            // Picks the map by runtime type; a null dvo makes this pattern switch return null, but
            // the Attributes access below then throws.
            Dictionary<string, string> properties = dvo.GetAliasMap();

            // A mapped key is answered only from the typed property, never from Attributes, even
            // if both hold a value.
            if (properties?.ContainsKey(key) == true)
            {
                // A property that is null or unknown gives an empty sequence, not a fall-through
                // to Attributes.
                return dvo.GetProperty(properties[key]);
            }

            // Unmapped keys are matched case-sensitively against Attributes, unlike the
            // case-insensitive maps; only the first match is used.
            Attribute att = dvo.Attributes.FirstOrDefault(a => a.Key == key);
            return att == null ? Enumerable.Empty<object>() : att.Value;
        }

        /// <summary>
        /// Retrieves the alias mapping of an attribute of a docuBridge Document Data View Object (DVO).
        /// </summary>
        /// <param name="dvo">The document data value view from which the alias mapping of an attribute shall be retrieved.</param>
        /// <returns>Returns a <see cref="Dictionary{TKey,TValue}"/> as an alias mapping of a docuBridge attribute. If there is no alias class this returns <c>null</c>.</returns>
        private static Dictionary<string, string> GetAliasMap(this DVOBase dvo)
        {
            // Order matters: SimpleObject and Folder must be tested before InfoObject, or their
            // extra keys would never map.
            switch (dvo)
            {
                case Document _:
                    return DocumentAliasToProperty;
                case Version _:
                    return VersionAliasToProperty;
                case SimpleObject _:
                    return SimpleObjectAliasToProperty;
                case Folder _:
                    return FolderAliasToProperty;
                case InfoObject _:
                    return InfoObjectAliasToProperty;
                // Any other DVOBase type, such as Search, has no map, so all its keys are read
                // from Attributes.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Retrieves properties of a docuBridge Document Data View Object (DVO).
        /// </summary>
        /// <param name="dvo">The document data value view from which the property shall be retrieved.</param>
        /// <param name="propertyName">The name of the requested property.</param>
        /// <returns>Returns the class property of a docuBridge document, version or object.</returns>
        private static IEnumerable<object> GetProperty(this DVOBase dvo, string propertyName)
        {
            // Swallows reflection errors, so a bad property name looks the same as a null value.
            object propertyValue = Utils.TryGetPropertyValue(dvo, propertyName);
            if (propertyValue == null)
            {
                return Enumerable.Empty<object>();
            }

            // Strings are IEnumerable of char, so they are excluded here to keep a string as one
            // value instead of its characters.
            if (!(propertyValue is string) && propertyValue is IEnumerable propertyValues)
            {
                // Collection properties such as AccessControlListIds are returned element by
                // element.
                return propertyValues.Cast<object>();
            }

            // Scalar values, including value types like bool and DateTime, come back as a
            // one-element sequence.
            return new[] {propertyValue};
        }

        /// <summary>
        /// Determines if the <see cref="SubmissionImportPreview"/> has an error.
        /// </summary>
        /// <param name="preview">The preview object.</param>
        /// <returns><c>true</c> if the <see cref="SubmissionImportPreview"/> has an error, otherwise <c>false</c>.</returns>
        public static bool HasError(this SubmissionImportPreview preview)
        {
            // An empty message counts as no error, the same as null.
            return !string.IsNullOrEmpty(preview.ErrorMessage);
        }

        /// <summary>
        /// Check if the imported submission can be imported into the document.
        /// </summary>
        /// <param name="preview">The preview object.</param>
        /// <param name="container">The document where the submission will be imported.</param>
        /// <returns><c>true</c> if the imported submission can be imported into the document, otherwise <c>false</c>.</returns>
        public static bool CanImportTo(this SubmissionImportPreview preview, Document container)
        {
            // Import is refused only when a container is given, a version number is enforced, and
            // that number already exists among its versions.
            return
                // no container -> document will be created new
                container == null ||
                // no enforced version number specified -> any submission will be fine
                string.IsNullOrEmpty(preview.EnforceVersionNo) ||
                // only import new submissions
                !container.Versions.Any(v => string.Equals(v.VersionNo, preview.EnforceVersionNo));
        }

        /// <summary>
        /// Converts the <see cref="SubmissionImportPreview"/> to a <see cref="ImportSubmission"/> object.
        /// </summary>
        /// <param name="preview">The <see cref="SubmissionImportPreview"/> object which is about to be converted.</param>
        /// <param name="includeHyperlinks">Add hyperlinks option</param>
        /// <param name="includeBookmarks">Set the bookmark option</param>
        /// <param name="setAsCurrentVersion">Set this version as the current version of the application</param>
        /// <returns>Returns an <see cref="ImportSubmission"/> object.</returns>
        public static ImportSubmission ToImportDTO(this SubmissionImportPreview preview, bool setAsCurrentVersion = true, bool includeHyperlinks = true, bool includeBookmarks = false)
        {
            // Only path and presets are taken from the preview; the preview's GroupedChildApp and
            // GroupedChildSeq are not copied here.
            return new ImportSubmission
            {
                AttributePresets = preview.AttributePresets,
                IncludeBookmarks = includeBookmarks,
                IncludeHyperlinks = includeHyperlinks,
                Path = preview.Path,
                SetAsCurrentVersion = setAsCurrentVersion
            };
        }

        /// <summary>
        /// Converts the <see cref="SubmissionImportPreview"/> to a <see cref="ImportSubmission"/> object.
        /// </summary>
        /// <param name="preview">The <see cref="SubmissionImportPreview"/> object which is about to be converted.</param>
        /// <param name="includeHyperlinks">Add hyperlinks option</param>
        /// <param name="includeBookmarks">Set the bookmark option</param>
        /// <param name="setAsCurrentVersion">Set this version as the current version of the application</param>
        /// <param name="groupedChildApp">Name of the Grouped Child Application corresponding to the parent IHU Folder.</param>
        /// <param name="groupedChildSeq">Name of the Sequence corresponding to the parent IHU Folder.</param>
        /// <returns>Returns an <see cref="ImportSubmission"/> object.</returns>
        public static ImportSubmission ToImportDTO(this SubmissionImportPreview preview, bool setAsCurrentVersion, bool includeHyperlinks, bool includeBookmarks, string groupedChildApp, string groupedChildSeq)
        {
            // The grouped child values come from the arguments, not from the preview's own
            // properties.
            return new ImportSubmission
            {
                AttributePresets = preview.AttributePresets,
                IncludeBookmarks = includeBookmarks,
                IncludeHyperlinks = includeHyperlinks,
                Path = preview.Path,
                SetAsCurrentVersion = setAsCurrentVersion,
                GroupedChildApp = groupedChildApp,
                GroupedChildSeq = groupedChildSeq
            };
        }
    }
}
