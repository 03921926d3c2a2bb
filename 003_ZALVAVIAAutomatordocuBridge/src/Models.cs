using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
// ReSharper disable UnusedMember.Global

namespace ZALVAVIA.Automator.docuBridge
{
    /// <summary>
    /// Represents the available permission settings that are assigned to certain elements in the docuBridge.
    /// </summary>
    [Flags]
    public enum Permissions
    {
        /// <summary>
        /// No permission is granted.
        /// </summary>
        None = 0,

        /// <summary>
        /// View permission (documents, versions, objects).
        /// </summary>
        View = 1,

        /// <summary>
        /// Edit Attributes permission (documents, versions, objects).
        /// </summary>
        EditAttributes = 2,

        /// <summary>
        /// 'Set as current Version' permission (documents, versions, objects).
        /// </summary>
        SetCurrentVersion = 4,

        /// <summary>
        /// 'Create new Version' permission (documents, versions, objects).
        /// </summary>
        CreateNewVersion = 8,

        /// <summary>
        /// 'Change Version Number' permission (documents, versions, objects).
        /// </summary>
        ChangeVersionNo = 16,

        /// <summary>
        /// 'Generate new rendition' permission(documents, versions, objects).
        /// </summary>
        CreateNewRendition = 32,

        /// <summary>
        /// 'Approve' permission (documents, versions, objects).
        /// </summary>
        Approve = 64,

        /// <summary>
        /// 'Release' permission (documents, versions, objects).
        /// </summary>
        Release = 128,

        /// <summary>
        /// 'Lock' permission (documents, versions, objects).
        /// </summary>
        Lock = 256,

        /// <summary>
        /// 'Change Document Type' permission (documents).
        /// </summary>
        ChangeDocumentType = 512,

        /// <summary>
        /// 'Change Owner' permission (documents).
        /// </summary>
        ChangeOwner = 1024,

        /// <summary>
        /// 'Set Permission' permission (documents).
        /// </summary>
        SetPermission = 2048,

        /// <summary>
        /// 'Delete' permission (documents, versions, objects).
        /// </summary>
        Delete = 4096,

        /// <summary>
        /// 'Set Annotation' permission (documents, versions, objects).
        /// </summary>
        SetAnnotation = 8192,

        /// <summary>
        /// 'Set Hyperlink' permission (documents, versions, objects).
        /// </summary>
        SetHyperlink = 16384,

        /// <summary>
        /// 'Edit Content' permission (objects).
        /// </summary>
        EditContent = 32768,

        /// <summary>
        /// 'Check out' permission (objects).
        /// </summary>
        CheckOut = 65536,

        /// <summary>
        /// 'Set Annotation' permission (objects).
        /// </summary>
        ProcessAnnotation = 131072,

        /// <summary>
        /// 'Set Annotation' permission (objects).
        /// </summary>
        Process = 262144,

        /// <summary>
        /// 'Set Hyperlink' permission (objects).
        /// </summary>
        ProcessHyperlink = 524288,

        /// <summary>
        /// All permissions.
        /// </summary>
        All = int.MaxValue
    }

    /// <summary>
    /// Defines the types subjects that are able to be assigned capabilities to the system entities, such as tool instances and documents.
    /// </summary>
    public enum PermissionSubjectType
    {
        /// <summary>
        /// The world user or rather all users, the lowest security level.
        /// </summary>
        World = 0,

        /// <summary>
        /// The user level, where capabilities are assigned to a single user, the second lowest security level.
        /// </summary>
        User = 1,

        /// <summary>
        /// The group level, where capabilities are assigned to a certain user group, the third lowest security level.
        /// </summary>
        Group = 2,

        /// <summary>
        /// The role level, where capabilities are assigned to a certain user group, the highest security level.
        /// </summary>
        Role = 3,

        /// <summary>
        /// Restricts the usage of functions.
        /// </summary>
        Function = 4,

        /// <summary>
        /// Used to indicate for a ACL entry that the subject type is not known, e.g. when the user should be random (-1).
        /// </summary>
        Unknown = -1
    }

    /// <summary>
    /// Provides information about a document information attribute.
    /// </summary>
    public class Attribute
    {
        /// <summary>
        /// Stored as an array so the given sequence is enumerated once when set, not lazily on each
        /// read.
        /// </summary>
        private object[] _value;

        /// <summary>
        /// The key of an document information attribute.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// A container of values of an attribute.
        /// </summary>
        public IEnumerable<object> Value
        {
            // Never returns null, so callers may enumerate without a null check.
            get => _value ?? Enumerable.Empty<object>();
            // Setting null resets to empty on the next read.
            set => _value = value?.ToArray();
        }
    }

    /// <summary>
    /// Provides entries for the io dictionary.
    /// </summary>
    public class DictionaryItem
    {
        /// <summary>
        /// Gets the dictionary key.
        /// </summary>
        public object Key { get; set; }
        
        /// <summary>
        /// Gets the dictionary value for the key specified.
        /// </summary>
        public object Value { get; set; }
    }

    /// <summary>
    /// Provides information about a document.
    /// </summary>
    public class Document : DVOBase
    {
        /// <summary>
        /// Same materialize-on-set, empty-on-null pattern as Attribute.Value.
        /// </summary>
        private Version[] _versions;

        /// <summary>
        /// Gets the owning Id.
        /// </summary>
        public int Owner { get; set; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets the type key.
        /// </summary>
        public string TypeKey { get; set; }

        /// <summary>
        /// Gets the current Id.
        /// </summary>
        public string CurrentVersionId { get; set; }

        /// <summary>
        /// Gets a list of versions.
        /// </summary>
        public IEnumerable<Version> Versions
        {
            get => _versions ?? Enumerable.Empty<Version>();
            set => _versions = value?.ToArray();
        }
    }

    /// <summary>
    /// Provides information on an document information object.
    /// </summary>
    public abstract class DVOBase
    {
        /// <summary>
        /// Each collection below is copied to an array on set and read back as empty when null.
        /// </summary>
        private string[] _accessControlListIds;

        private Attribute[] _attributes;

        private Permission[] _permissions;

        /// <summary>
        /// Gets the id.
        /// </summary>
        public string Id { get; set; }


        /// <summary>
        /// Gets the Id of the user who created the instance.
        /// </summary>
        public int CreatedBy { get; set; }

        /// <summary>
        /// Gets the Id of the user who performed the last update on the instance.
        /// </summary>
        public int? UpdatedBy { get; set; }

        /// <summary>
        /// Gets the Id of the user, who locked the instance.
        /// </summary>
        public int? LockedBy { get; set; }
        
        /// <summary>
        /// Gets the time the instance was created.
        /// </summary>
        public DateTime CreateDate { get; set; }
        
        /// <summary>
        /// Gets the time of the last update on the instance.
        /// </summary>
        public DateTime? UpdateDate { get; set; }
        
        /// <summary>
        /// Gets the time the instance was locked at.
        /// </summary>
        public DateTime? LockDate { get; set; }
        
        /// <summary>
        /// Gets if the instance is visible taking into account workflow permissions of the current user.
        /// </summary>
        public bool IsVisible { get; set; }
        
        /// <summary>
        /// Gets if the instance is locked.
        /// </summary>
        public bool IsLocked { get; set; }

        /// <summary>
        /// Gets all document information attributes of this document.
        /// </summary>
        public IEnumerable<Attribute> Attributes
        {
            get => _attributes ?? Enumerable.Empty<Attribute>();
            set => _attributes = value?.ToArray();
        }
        
        /// <summary>
        /// Gets the permissions of the current user.
        /// </summary>
        public IEnumerable<Permission> Permissions
        {
            get => _permissions ?? Enumerable.Empty<Permission>();
            set => _permissions = value?.ToArray();
        }

        /// <summary>
        /// Gets a list of Id of access control lists, which are associated with this instance.
        /// </summary>
        public IEnumerable<string> AccessControlListIds
        {
            get => _accessControlListIds ?? Enumerable.Empty<string>();
            set => _accessControlListIds = value?.ToArray();
        }
    }

    /// <summary>
    /// Holds the information to perform an import.
    /// </summary>
    public class ImportSubmission
    {
        /// <summary>
        /// The getter creates and keeps a list on first read, so adding to AttributePresets always
        /// works and persists.
        /// </summary>
        private List<Attribute> _attributePresets;

        /// <summary>
        /// Gets or sets the path to the import.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the attribute presets that should be applied to the import.
        /// </summary>
        public List<Attribute> AttributePresets
        {
            // Reading the property has the side effect of storing a new empty list.
            get => _attributePresets ?? (_attributePresets = new List<Attribute>());
            set => _attributePresets = value;
        }

        /// <summary>
        /// Whether bookmarks should be included in the import.
        /// </summary>
        public bool IncludeBookmarks { get; set; }

        /// <summary>
        /// Whether hyperlinks should be included in the import. Defaults to <c>true</c>.
        /// </summary>
        public bool IncludeHyperlinks { get; set; } = true;

        /// <summary>
        /// Whether this should be set as the applications current version after import.
        /// </summary>
        public bool SetAsCurrentVersion { get; set; }

        /// <summary>
        /// Gets or sets the Name of the Grouped Child Application from the corresponding Import Utility - Grouped Child Column of the IHU file.
        /// The type of Application created for these Submissions will be 'Grouped Child" and are attached to a parent 'HA IHU' folder in docuBridge.
        /// </summary>
        public string GroupedChildApp { get; set; }

        /// <summary>
        /// Gets or sets the Name of the Sequence corresponding to the Grouped Child Application from the Import Utility - Grouped Child Column of the IHU file.
        /// The type of Sequence created for these Submission Units will be 'Grouped Child'.
        /// </summary>
        public string GroupedChildSeq { get; set; }
    }

    /// <summary>
    /// Provides information about an index file.
    /// </summary>
    public class IndexFile
    {
        /// <summary>
        /// The relative path to the index file.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Name of the file format (e.g. esub, ectd or submission).
        /// </summary>
        public string Format { get; set; }

        /// <summary>
        /// Flag indicating whether the corresponding producer module is licensed to set/produce the respective outputs or not.
        /// </summary>
        public bool Licensed { get; set; }

        /// <summary>
        /// Gets the value of the MD5 hash algorithm.
        /// </summary>
        public string MD5 { get; set; }
    }

    /// <summary>
    /// Provides information about a information about a information object.
    /// </summary>
    public abstract class InfoObject : DVOBase
    {
        /// <summary>
        /// Gets the version id.
        /// </summary>
        public string VersionId { get; set; }
    }

    /// <summary>
    /// Provides a base for log entries.
    /// </summary>
    public abstract class JobMessage
    {
        /// <summary>
        /// Gets or sets the time stamp of the message.
        /// </summary>
        public DateTimeOffset TimeStamp { get; set; }
    }

    /// <summary>
    /// Represents a log entry for a job.
    /// </summary>
    public class JobLogEntry : JobMessage
    {
        /// <summary>
        /// Gets or sets the log level.
        /// </summary>
        public LogInfoType InfoType { get; set; }

        /// <summary>
        /// Gets or sets the activity id.
        /// </summary>
        public string ActivityId { get; set; }

        /// <summary>
        /// Gets or sets the log activity catalog.
        /// </summary>
        public string ActivityCatalog { get; set; }

        /// <summary>
        /// Gets or sets the activity type.
        /// </summary>
        public string ActivityType { get; set; }

        /// <summary>
        /// Gets or sets the log message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets a link to the associated object.
        /// </summary>
        public string Link { get; set; }

        /// <summary>
        /// Gets or sets the error.
        /// </summary>
        public string Error { get; set; }
    }

    /// <summary>
    /// Defines the level on which information are recorded.
    /// </summary>
    public enum LogInfoType
    {
        /// <summary>
        /// 'Error' messages.
        /// </summary>
        Error,

        /// <summary>
        /// 'Warning' messages.
        /// </summary>
        Warning,

        /// <summary>
        /// 'Information' messages.
        /// </summary>
        Info,

        /// <summary>
        /// 'Trace' messages.
        /// </summary>
        Trace
    }
    /// <summary>
    /// Represents a docuBridge permission.
    /// </summary>
    public class Permission
    {
        /// <summary>
        /// Gets the identifier.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets the subject type.
        /// </summary>
        public PermissionSubjectType SubjectType { get; set; }

        /// <summary>
        /// Gets the subject identifier.
        /// </summary>
        public int SubjectId { get; set; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public Permissions Value { get; set; }
    }

    /// <summary>
    /// Provides information about a publishing pool.
    /// </summary>
    public class Pool
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the path.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Minimum allowed hierarchy level of an application folder during a folder based import.
        /// </summary>
        public int MinApplicationFolderLevel { get; set; }

        /// <summary>
        /// Maximum allowed hierarchy level of an application folder during a folder based import.
        /// </summary>
        public int MaxApplicationFolderLevel { get; set; }

        /// <summary>
        /// Gets the type of a pool.
        /// </summary>
        public PoolType Type { get; set; }
    }

    /// <summary>
    /// Represents the kind of a pool defining the capabilities. Test pools may not be synchronized back.
    /// </summary>
    public enum PoolType
    {
        /// <summary>
        /// A pool were all information (i.e. folders and documents) will go through the producer and vault for scanning and post-import processes. Publishing is typically disabled.
        /// </summary>
        Import,

        /// <summary>
        /// A pool that is for output (publishing) only. Typically no documents are imported.
        /// </summary>
        Publishing,

        /// <summary>
        /// A pool that is used only for test publishing. Test publishing pools do not count against the license and publishings are not recorded for tracking.
        /// </summary>
        TestPublishing,

        /// <summary>
        /// A pool for folder like exchanges. No publishings or imports will be allowed in this kind of pool.
        /// </summary>
        Exchange
    }

    /// <summary>
    /// Specifies publishing parameters.
    /// </summary>
    public class PublishingFormat
    {
        /// <summary>
        /// Publishing format/converter.
        /// </summary>
        public string FormatName { get; set; }

        /// <summary>
        /// Publishing configuration name.
        /// </summary>
        public Dictionary<string, string> Parameters { get; set; }
    }

    /// <summary>
    /// Provides information about a submission import.
    /// </summary>
    public class SubmissionImportPreview
    {
        /// <summary>
        /// Same create-on-first-read list as ImportSubmission; ToImportDTO shares this list, not a
        /// copy.
        /// </summary>
        private List<Attribute> _attributePresets;

        /// <summary>
        /// Path of the submission that is going to be imported.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the attribute pre-sets.
        /// </summary>
        public List<Attribute> AttributePresets
        {
            get => _attributePresets ?? (_attributePresets = new List<Attribute>());
            set => _attributePresets = value;
        }

        /// <summary>
        /// The submission goes into this version number, if the submission has another version number an error will be produced.
        /// </summary>
        public string EnforceVersionNo { get; set; }

        /// <summary>
        /// Name of the general format.
        /// </summary>
        public string GeneralFormat { get; set; }

        /// <summary>
        /// Version of the general format.
        /// </summary>
        public string GeneralVersion { get; set; }

        /// <summary>
        /// Name of the regional format.
        /// </summary>
        public string RegionalFormat { get; set; }

        /// <summary>
        /// Version of the regional format.
        /// </summary>
        public string RegionalVersion { get; set; }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the Name of the Grouped Child Application from the corresponding Import Utility - Grouped Child Column of the IHU file.
        /// The type of Application created for these Submissions will be 'Grouped Child" and are attached to a parent 'HA IHU' folder in docuBridge.
        /// </summary>
        public string GroupedChildApp { get; set; }

        /// <summary>
        /// Gets or sets the Name of the Sequence corresponding to the Grouped Child Application from the Import Utility - Grouped Child Column of the IHU file.
        /// The type of Sequence created for these Submission Units will be 'Grouped Child'.
        /// </summary>
        public string GroupedChildSeq { get; set; }
    }

    /// <summary>
    /// Holds information about the current user.
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the user id of the user.
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// Gets or sets the user email address.
        /// </summary>
        public string EMail { get; set; }

        /// <summary>
        /// Gets or sets the user description.
        /// </summary>
        public string Description { get; set; }
    }

    /// <summary>
    /// Provides information about a component version.
    /// </summary>
    public class ComponentVersion
    {
        /// <summary>
        /// Gets the component name.
        /// </summary>
        public string ComponentName { get; set; }

        /// <summary>
        /// Gets the version of the component.
        /// </summary>
        public string VersionActual { get; set; }
    }

    /// <summary>
    /// Provides several static utilities.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Tries to get the value of a property of an object. Does not throw exceptions.
        /// </summary>
        /// <param name="o">The object from which the value of a property should be retrieved.</param>
        /// <param name="propertyPath">The search pattern of the requested property (e.g. Name, XmlTagName.Format).</param>
        /// <returns>Returns the current value of the property when successful or null if the property could not be determined.</returns>
        public static object TryGetPropertyValue(object o, string propertyPath)
        {
            // Stays null whenever GetPropertyValue throws, for example on a null object or path.
            object value = null;
            try
            {
                // Any exception, including from a property getter, is hidden here and reported as
                // null.
                value = GetPropertyValue(o, propertyPath);
            }
            catch
            {
                // this is intended, the method must not throw
            }

            return value;
        }

        /// <summary>
        /// Gets the current value of the property of an object.
        /// </summary>
        /// <param name="o">The object from which the value of a property should be retrieved.</param>
        /// <param name="propertyPath">The search pattern of the requested property (e.g. Name, XmlTagName.Format).</param>
        /// <returns>Returns the current value of the property.</returns>
        public static object GetPropertyValue(object o, string propertyPath)
        {
            // Interpret the path; Individual property names pass on '.'
            string[] properties = propertyPath.Split('.');

            // Read the entire property path; Access the internal property recursively from left to right until all properties have been processed
            for (int index = 0; index < properties.Length; index++)
            {
                // Each path segment is resolved against the value of the previous one, e.g.
                // XmlTagName.Format reads XmlTagName, then its Format.
                string property = properties[index];

                // extracts indexer
                object[] indexers = null;
                // A segment like Items[2] splits into the property Items and the indexer argument.
                int startIndex = property.IndexOf("[");
                if (startIndex >= 0)
                {
                    // The indexer is passed as a string, so only string-keyed indexers match;
                    // Items[2] passes "2", not the number 2.
                    string indexer = property.Substring(startIndex).Replace("[", "").Replace("]", "");
                    indexers = new object[1] { indexer };
                    // Without the bracket part, the property name is what GetPropertyInfo looks
                    // up.
                    property = property.Substring(0, startIndex);
                }

                // get the property information; Use reflection to extract type information about the property
                var pi = GetPropertyInfo(o, property);
                // An unknown name ends the walk with null instead of throwing.
                if (pi == null) // property information could not be determined; check the debugger for the reason why, e.g. wrong spelling
                {
                    return null; // abort
                }

                // access the current object value corresponding to the current property; Get the object assigned to the property
                o = pi.GetValue(o, indexers);
                // A null value mid-path ends the walk with null, so later segments are never read.
                if (o == null) // the object might be null while the property was not known yet
                {
                    return null; // abort
                }

                // return the object when the last property has been extracted
                if (index == properties.Length - 1)
                {
                    return o;
                }
            }

            // the property path specified is not valid that cannot be anything other than null
            return null;
        }

        /// <summary>
        /// Gets the <see cref="PropertyInfo"/> for a specific property.
        /// </summary>
        /// <param name="o">The object from which the type of a property should be retrieved.</param>
        /// <param name="propertyName">The name of the property the type should be retrieved for.</param>
        /// <returns>Returns the <see cref="PropertyInfo"/> for a specific property.</returns>
        public static PropertyInfo GetPropertyInfo(object o, string propertyName)
        {
            // Throws on a null object; the callers above rely on TryGetPropertyValue to catch
            // that.
            Type t = o.GetType();
            PropertyInfo pi = null;

            // Walks up the base types; with an IgnoreCase lookup, two properties differing only in
            // case on one type make GetProperty throw an ambiguity error.
            while (t != null && pi == null)
            {
                // Non-public properties are found too, so private state is reachable by name.
                pi = t.GetProperty(propertyName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                t = t.BaseType;
            }

            return pi;
        }
    }

    /// <summary>
    /// Contains information about a version of an application.
    /// </summary>
    public class Version : DVOBase
    {
        /// <summary>
        /// Stored as an array on set; reading a never-set list gives an empty sequence.
        /// </summary>
        private InfoObject[] _infoObjects;

        /// <summary>
        /// Gets the document id.
        /// </summary>
        public string DocumentId { get; set; }

        /// <summary>
        /// The version number (will not change once set).
        /// </summary>
        public string VersionNo { get; set; }

        /// <summary>
        /// The id of the info object associated as the current.
        /// </summary>
        public string CurrentObjectId { get; set; }

        /// <summary>
        /// Gets a list of all information objects associated with this version.
        /// </summary>
        public IEnumerable<InfoObject> InfoObjects
        {
            // Never null when read.
            get => _infoObjects ?? Enumerable.Empty<InfoObject>();
            set => _infoObjects = value?.ToArray();
        }
    }
}
