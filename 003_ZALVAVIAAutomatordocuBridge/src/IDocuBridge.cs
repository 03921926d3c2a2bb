using System;
using System.Collections.Generic;
using System.Xml;

namespace ZALVAVIA.Automator.docuBridge
{
    /// <summary>
    /// Interface through which the methods of the remote docuBridge can be accessed.
    /// </summary>
    public interface IDocuBridge : IFoundationConnector, IDisposable
    {
        /// <summary>
        /// Perform a call the docuBridge backend, this will refresh the session.
        /// </summary>
        void CheckConnection();

        /// <summary>
        /// Gets all docuBridge objects with given ids.
        /// </summary>
        /// <param name="dvoIds">DVO ids.</param>
        /// <returns>The List of DVO objects.</returns>
        IEnumerable<DVOBase> Get(IEnumerable<string> dvoIds);

        /// <summary>
        /// Sets the specified attribute of the specified DVO.
        /// </summary>
        /// <param name="dvoId">DVO id.</param>
        /// <param name="attKey">Attribute Key.</param>
        /// <param name="value">Attribute Value.</param>
        void SetAttribute(string dvoId, string attKey, IEnumerable<object> value);

        /// <summary>
        /// Gets all related docuBridge Document objects with a given application name.
        /// </summary>
        /// <param name="app">Application name.</param>
        /// <returns>The List containing the Document object.</returns>
        IEnumerable<Document> GetRelatedApplications(string app);

        /// <summary>
        /// Gets all related docuBridge Folder objects with a given application name and sequence number.
        /// </summary>
        /// <param name="app">Application name.</param>
        /// <param name="seq">Sequence number.</param>
        /// <returns>Folder objects list.</returns>
        IEnumerable<Folder> GetRelatedSequences(string app, string seq);

        /// <summary>
        /// Get a list of dictionary entries for a given key.
        /// </summary>
        /// <param name="key">
        /// Key of the dictionary list to load or null to retrieve all entries.
        /// The key should be at least one character long and end with an asterisk (*), which serves as a wildcard character.
        /// </param>
        /// <returns>A collection of unique entries in the dictionary list.</returns>
        IEnumerable<DictionaryItem> GetDictionary(string key);

        /// <summary>
        /// Imports an exchange package.
        /// </summary>
        /// <param name="poolName">Name of the pool to import the package into.</param>
        /// <param name="packageName">Name (relative path) of the package to import.</param>
        /// <returns>Id of the queued job which executes import.</returns>
        string ExchangeImport(string poolName, string packageName);

        /// <summary>
        /// Creates an exchange package in a given pool.
        /// </summary>
        /// <param name="poolName">Name of the pool.</param>
        /// <param name="packageName">Name (relative path) of the package to export.</param>
        /// <param name="folderIds">Id's of the folders which shall be exported.</param>
        /// <param name="recursive">If true the folders will be exported with all children, otherwise just the folders themselves will be exported.</param>
        /// <returns>Id of the queued job which executes import.</returns>
        string ExchangeExport(string poolName, string packageName, IEnumerable<string> folderIds, bool recursive);

        /// <summary>
        /// Gets a small preview of the submission to get information on what terminology can be expected and what is required.
        /// </summary>
        /// <param name="poolName">Name of the pool.</param>
        /// <param name="indexFiles">The index files which should be checked.</param>
        /// <returns>A preview of an import.</returns>
        IEnumerable<SubmissionImportPreview> GetSubmissionImportPreview(string poolName, IEnumerable<string> indexFiles);

        /// <summary>
        /// Imports a set of submissions.
        /// </summary>
        /// <param name="poolName">Name of the pool which will be used for import.</param>
        /// <param name="containerId">Application folder in which these submissions will be imported.</param>
        /// <param name="submissions">Paths and pre-set attributes of the  submissions that should be imported.</param>
        /// <returns>Id of the queued job which executes import.</returns>
        string ImportSubmissions(string poolName, string containerId, IEnumerable<ImportSubmission> submissions);

        /// <summary>
        /// Gets a list of all publishing pools.
        /// </summary>
        /// <param name="type">The types of the pools.</param>
        /// <returns>A list of available pools.</returns>
        IEnumerable<Pool> GetPools(PoolType type);

        /// <summary>
        /// Provides a list of possible index files at the specific location.
        /// </summary>
        /// <param name="poolName">Name of the pool.</param>
        /// <param name="relativePath">Relative path to scanning location.</param>
        /// <param name="calculateMD5">Optionally also calculate MD5 hashes, ignored if a pool is not a import pool.</param>
        /// <returns>A list of available pools.</returns>
        IEnumerable<IndexFile> GetImportLocationInfo(string poolName, string relativePath, bool calculateMD5);

        /// <summary>
        /// executes a procedure asynchronously.
        /// </summary>
        /// <param name="dvoIds">Objects for which the procedure shall be executed</param>
        /// <param name="procedureName">Name of the procedure</param>
        /// <param name="procedureParameters">
        /// procedure parameters provided by procedure context.
        /// provides access to all parameters and variables but parameters cannot be used
        /// </param>
        /// <returns>True with incorrect ticket information exception with any other exception type</returns>
        bool ExecuteProcedure(IEnumerable<string> dvoIds, string procedureName, Dictionary<string, object> procedureParameters);

        /// <summary>
        /// Gets job log entries.
        /// </summary>
        /// <param name="jobId">Id of the job.</param>
        /// <param name="language">Language of the job.</param>
        /// <param name="skip">Number of entries to skip when paginating.</param>
        /// <param name="take">Number of entries to retrieve at a time when paginating.</param>
        /// <returns>Log entries which match the requested <paramref name="jobId" /> starting from the given <paramref name="skip" /> with a maximum number of elements given by <paramref name="take" />.</returns>
        IEnumerable<JobLogEntry> GetJobLog(string jobId, string language, int skip, int take);

        /// <summary>
        /// Gets the id of results of the given job.
        /// </summary>
        /// <param name="jobId">Job identifier.</param>
        /// <returns>The output ids.</returns>
        IDictionary<string, ICollection<string>> GetJobResults(string jobId);

        /// <summary>
        /// Publishes the given object to a specific format.
        /// </summary>
        /// <param name="poolType">The type of the pool used for publish.</param>
        /// <param name="poolName">Name of the pool the publishing should be done in.</param>
        /// <param name="applicationName">Name of the application the publishing should be done in.</param>
        /// <param name="containerId">Id boundaries of the containing folder (SU/Module) from which sequences will be used.</param>
        /// <param name="sequence">Array of sequence numbers that specify the rows to be published.</param>
        /// <param name="compareToSequence">Array of sequence numbers that specify the rows to be compared to.</param>
        /// <param name="format">The requested compound document format.</param>
        /// <returns>Job Id</returns>
        string Publish(PoolType poolType, string poolName, string applicationName, string containerId, IEnumerable<int> sequence, IEnumerable<int> compareToSequence, PublishingFormat format);

        /// <summary>
        /// Searches documents with specified criteria.
        /// </summary>
        /// <param name="criteria">Criteria which should be searched by.</param>
        /// <param name="parameters">Contains values to replace parameters in the <paramref name="criteria"/> string.</param>
        /// <returns>Returns the found documents.</returns>
        IEnumerable<Document> Search(string criteria, Dictionary<string, object> parameters);

        /// <summary>
        /// Retrieves the user info for a user.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <returns>The user information.</returns>
        UserInfo GetUserInfo(string userName);

        /// <summary>
        /// Retrieves the user information (user id) for a user.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <returns>The user information.</returns>
        string GetUser(string userName);

        /// <summary>
        /// Obsolete. Retrieves a formatted list of users.
        /// </summary>
        /// <param name="search">
        ///     Flag indicating whether to limit the search to specific users and groups. The available options are:
        ///     <list type="bullet">
        ///         <item>
        ///             <term>0</term>
        ///             <description>all users and groups</description>
        ///         </item>
        ///         <item>
        ///             <term>1</term>
        ///             <description>all users and groups starting with <paramref name="searchItem"/></description>
        ///         </item>
        ///     </list>
        /// </param>
        /// <param name="searchItem">String to search against.</param>
        /// <returns>The requested list in a readable format or <see cref="string.Empty"/> if there is no data in the list type and/or search item.</returns>
        string GetUsers(string search, string searchItem);

        /// <summary>
        /// Retrieves the user name of a user based on its id.
        /// </summary>
        /// <param name="userId">User id of the user.</param>
        /// <returns>The user name.</returns>
        string GetUserName(string userId);

        /// <summary>
        /// Retrieves the user information (group name) for a group.
        /// </summary>
        /// <param name="groupName">Name of the group.</param>
        /// <returns>The group information.</returns>
        string GetGroup(string groupName);

        /// <summary>
        /// Gets a list of versions of the major components.
        /// </summary>
        /// <returns>The version information of docuBridge and components.</returns>
        IEnumerable<ComponentVersion> GetVersionInformation();

        /// <summary>
        /// Imports a single document.
        /// </summary>
        /// <param name="path">Path and name of file to import.</param>
        /// <param name="setCurrentVersion">if set to true, sets the document version as current.</param>
        /// <param name="docType">The document type.</param>
        /// <param name="version">The document version.</param>
        /// <param name="description">The description of the document.</param>
        /// <returns>List with all document, version, object keys.</returns>
        List<string> ImportSingleDocument(string path, bool setCurrentVersion, string docType, string version, string description);

        /// <summary>
        /// Adds a single document as a new version to an existing document.
        /// </summary>
        /// <param name="path">Path and name of the file to be added.</param>
        /// <param name="documentId">The id of the document.</param>
        /// <param name="versionId">The id of the version.</param>
        /// <param name="setCurrentVersion">if set to true, sets the document version as current.</param>
        /// <param name="version">The document version.</param>
        /// <returns>List with document, version, object keys.</returns>
        List<string> AddSingleDocumentAsNewVersion(string path, string documentId, string versionId, bool setCurrentVersion, string version);

        /// <summary>
        /// Adds a single document as a new object to an existing version.
        /// </summary>
        /// <param name="path">Path and name of the file to be added.</param>
        /// <param name="documentId">The id of the document.</param>
        /// <param name="versionId">The id of the version.</param>
        /// <param name="setCurrentVersion">if set to true, sets the document version as current.</param>
        /// <returns>List with document, version and object keys.</returns>
        List<string> AddSingleDocumentAsNewObjectToExistingVersion(string path, string documentId, string versionId, bool setCurrentVersion);
        
        /// <summary>
        /// Deletes document.
        /// </summary>
        /// <param name="id">Document id.</param>
        /// <returns>List with document, version, object keys.</returns>
        List<int> Delete(string id);

        /// <summary>
        /// Gets content from objectid.
        /// </summary>
        /// <param name="objectid">The id of the object to copy.</param>
        /// <param name="destFile">The name of the destination file.</param>
        /// <param name="isAutoType">if true file type is determined from the name of the file extension.</param>
        /// <returns><c>true</c> if the stream was successfully retrieved, otherwise <c>false</c>.</returns>
        bool GetContent(string objectid, string destFile, bool isAutoType);

        /// <summary>
        /// Copies a document, version or object.
        /// </summary>
        /// <param name="sourceObjectId">The id of the object to copy.</param>
        /// <param name="version">The document version.</param>
        /// <param name="description">The description of the document.</param>
        /// <param name="documentTypeKey">The document type.</param>
        /// <param name="createAsTemplate">if set to true creates a copy of as a template.</param>
        /// <param name="createAsPlan">if set to true creates a copy of as a plan.</param>
        /// <param name="createAsNewVersion">if set to true creates a copy of as a new version.</param>
        /// <returns>The copy of the new created object.</returns>
        string Copy(string sourceObjectId, string version, string description, string documentTypeKey, bool createAsTemplate, bool createAsPlan, bool createAsNewVersion);

        /// <summary>
        /// Given a folder ID and sequence return the folder content
        /// </summary>
        /// <param name="folderId">Parent</param>
        /// <param name="sequence">Sequence No.</param>
        /// <param name="studySTFLeafIDs">IDs of Study STF Leaf nodes</param>
        /// <returns>Folder content as an xml document.</returns>
        XmlDocument GetCurrentView(string folderId, string sequence, IEnumerable<string> studySTFLeafIDs);
        
        /// <summary>
        /// Gets previous sequence and folder ids.
        /// </summary>
        /// <param name="appNo">The app folder number.</param>
        /// <param name="sequence">The sequence number.</param>
        /// <param name="searchAttribute">Custom attributes to be searched on </param>
        /// <returns>Tuple where Item1 is the folder id, Item2 is sequence.</returns>
        Tuple<string, string> GetPreviousSequenceAndFolderId(string appNo, string sequence, string searchAttribute);

        /// <summary>
        /// Gets the sequences of application stored within docuBridge repository
        /// </summary>
        /// <param name="appFolder">Application folder number.</param>
        /// <returns>Xml Doc containing columns of the Sequences</returns>
        XmlDocument GetApplicationSequencesFromRepository(string appFolder);

        /// <summary>
        /// Sets the classic user permission.
        /// </summary>
        /// <param name="dvoIds">List of DVO Ids for change permission.</param>
        /// <param name="userIds">List of user Ids to be assigned the permission.</param>
        /// <param name="permission">The permission value to be used.</param>
        /// <param name="userIDType">Type of the user id.</param>
        /// <param name="clearExisting">
        /// if set to <c>true</c> permission is removed for the supplied <paramref name="userIds"/>
        /// else the permission is granted.
        /// </param>
        void SetClassicUserPermission(string[] dvoIds, int[] userIds, int permission, string userIDType, bool clearExisting = false);

        /// <summary>
        /// calls Update attributes implementation code of a module
        /// </summary>
        /// <param name="objectId">object repository object id</param>
        /// <returns>true, if update is successful or false, if not permitted</returns>
        bool UpdateAttributes(string objectId);

        /// <summary>
        /// Auto-assign CMS and DoB attributes using ADD parameters from a predefined mapping.
        /// </summary>
        /// <param name="folderId">folder identifier</param>
        /// <param name="cmsType">CMS Type to use</param>
        /// <param name="operation">Operation to Run</param>
        /// <param name="xParamsCMS">CMS Parameters to use/override</param>
        /// <param name="xParamsDoB">DOB Parameters to use/override</param>
        XmlDocument AutoAssign(string folderId, string cmsType, string operation, XmlDocument xParamsCMS, XmlDocument xParamsDoB);

        /// <summary>
        /// gets the fds license properties.
        /// </summary>
        /// <returns>license properties as string.</returns>
        /// <remarks> Contact the develop CE for license properties.
        /// Known key Values for Regional/Renewal
        /// submissionfiles.Name
        /// submissionfiles.Authorization
        /// submissionfiles.IssuedFor
        /// submissionfiles.Issued
        /// submissionfiles.MajorRelease
        /// submissionfiles.MinorRelease
        /// submissionfiles.UpdateRelease
        /// submissionfiles.Copyright
        /// generalfiles.Name
        /// generalfiles.Authorization
        /// generalfiles.IssuedFor
        /// generalfiles.Issued
        /// generalfiles.MajorRelease
        /// generalfiles.MinorRelease
        /// generalfiles.UpdateRelease
        /// generalfiles.Copyright
        /// fdsEnv.LicenseType
        /// fdsEnv. LicenseCore
        /// fdsEnv. LicenseModuleCompareToApplication
        /// fdsEnv. LicenseModuleCompareToCurrent
        /// fdsEnv. LicenseModuleCompareToPrevious
        /// fdsEnv. LicenseModuleConversion
        /// fdsEnv. LicenseModuleConversionPDF
        /// fdsEnv. LicenseModuleConversionWord
        /// fdsEnv. LicenseModuleConversionExcel
        /// fdsEnv. LicenseModuleConversionPowerPoint
        /// fdsEnv. LicenseModuleConversionExtra
        /// fdsEnv. LicenseModuleConversionConfiguration
        /// fdsEnv. LicenseModuleConversionInterface
        /// fdsEnv. LicenseModuleExchange
        /// fdsEnv. LicenseModuleExchangeVersioning
        /// fdsEnv. LicenseModuleExchangeEncryption
        /// fdsEnv. LicenseModuleExchangeApplicationMerge
        /// fdsEnv. LicenseModuleExchangeApplicationVerify
        /// fdsEnv. LicenseModuleExchange1to1Format
        /// fdsEnv. LicenseModuleExchange1to1FDS
        /// fdsEnv. LicenseModuleExchangeuApprove
        /// fdsEnv. LicenseModuleExchangeuApproveMails
        /// fdsEnv. LicenseModuleExchangeuApproveFDA
        /// fdsEnv. LicenseModuleExchangeuApproveInterfaceFDA
        /// fdsEnv. LicenseModuleExchangeuApproveInterfaceAdobe
        /// fdsEnv. LicenseModuleFormatConversionMailPublishing
        /// fdsEnv. LicenseModuleFormatConversionMailPublishingCD
        /// fdsEnv. LicenseModuleFormatConversionMailPublishingFTP
        /// fdsEnv. LicenseModuleFormatConversionMailPublishingWWW
        /// fdsEnv. LicenseModuleMasterFile
        /// fdsEnv. LicenseModuleMasterFileMedicine
        /// fdsEnv. LicenseModuleMasterFileMedicalEquipment
        /// fdsEnv. LicenseModuleMasterFileMedicalDevice
        /// fdsEnv. LicenseModuleMasterFileEvreg
        /// fdsEnv. LicenseModuleMasterFileBasicProduct
        /// fdsEnv. LicenseModuleMasterFileVaccinations
        /// fdsEnv. LicenseModuleVPD
        /// fdsEnv. LicenseModuleArchiving
        /// fdsEnv. LicenseModuleArchivingSnapshot
        /// fdsEnv. LicenseModuleArchivingReportSigning
        /// fdsEnv. LicenseModuleArchivingIntegratedReports
        /// fdsEnv. LicenseModuleArchivingSnapshotRawData
        /// fdsEnv. LicenseModuleArchivingLicensingOption
        /// fdsEnv. LicenseModuleMerge
        /// fdsEnv. LicenseModuleMergeVirtualDocument
        /// fdsEnv. LicenseModuleMergeAttributeValue
        /// fdsEnv. LicenseModuleMergeLink
        /// fdsEnv. LicenseModuleMergeHeaderFooter
        /// fdsEnv. LicenseModuleMergeBookmarks
        /// fdsEnv. LicenseModuleMergeIndexPages
        /// fdsEnv. LicenseModuleMergeMasterViewMerge
        /// fdsEnv. LicenseModuleMergeWordMerge
        /// fdsEnv. LicenseModuleMergePaletteMerge
        /// fdsEnv. LicenseModuleMergePaletteMergeStyleSheet
        /// fdsEnv. LicenseModuleMergePaletteMergeClearView
        /// fdsEnv. LicenseModuleMergePaletteMergeLabelLayout
        /// fdsEnv. LicenseModuleMergePaletteMergeEF
        /// fdsEnv. LicenseModuleMergePaletteMergeTableLayout
        /// fdsEnv. LicenseModuleMergePaletteMergeAnnotation
        /// fdsEnv. LicenseModuleMergeCrossCheckValidation
        /// fdsEnv. LicenseModuleAnnotations
        /// fdsEnv. LicenseModuleAnnotationsAP
        /// fdsEnv. LicenseModuleAnnotationsPDF
        /// fdsEnv. LicenseModuleAnnotationsPDFA
        /// fdsEnv. LicenseModuleAnnotationsPDFSigning
        /// fdsEnv. LicenseModuleMonitoring
        /// fdsEnv. LicenseModuleMonitoringQueues
        /// fdsEnv. LicenseModuleMonitoringServers
        /// fdsEnv. LicenseModuleMonitoringJob
        /// fdsEnv. LicenseModuleMonitoringClustering
        /// fdsEnv. LicenseModuleMonitoringAlerting
        /// fdsEnv. LicenseModuleValidationSubmissionFormatSyntax
        /// fdsEnv. LicenseModuleValidationSubmissionFormatSemantic
        /// fdsEnv. LicenseModuleValidationRegionalFormat
        /// fdsEnv. LicenseModuleValidationRegionalFormatSyntax
        /// fdsEnv. LicenseModuleValidationRegionalFormatSemantic
        /// fdsEnv. LicenseModuleValidationRegionalFormatRegionalRule
        /// fdsEnv. LicenseModuleValidationRegionalFormatGeneralRule
        /// fdsEnv. LicenseModuleValidationRegionalFormatCharacterRule
        /// fdsEnv. LicenseModuleValidationRegionalFormatValidationAPI
        /// fdsEnv. LicenseModuleValidationServicingFormat
        /// fdsEnv. LicenseModuleValidationServicingFormatValidationAPI
        /// </remarks>
        IDictionary<string, string> GetLicense();
    }

    /// <summary>
    /// Interface through which the docuBridge connector can be accessed.
    /// </summary>
    public interface IDocuBridgeConnector
    {
        /// <summary>
        /// Initializes the connector instance.
        /// </summary>
        /// <param name="isAutomatorContext">Whether this connector is created in Automator's context or a workflow context.</param>
        void Initialize(bool isAutomatorContext);

        /// <summary>
        /// Provides a connection to the docuBridge backend.
        /// </summary>
        /// <param name="settings">Connection settings.</param>
        /// <returns>Connection</returns>
        IDocuBridge Connect(ConnectionSettings settings);

        /// <summary>
        /// Provides the current configuration file path.
        /// </summary>
        string GetZalvaviaConfigPath();
    }

    /// <summary>
    /// Provides information about a docuBridge folder.
    /// </summary>
    public class Folder : InfoObject
    {
        /// <summary>
        /// Container id.
        /// </summary>
        public string ContainerId { get; set; }

        /// <summary>
        /// Folder generation.
        /// </summary>
        public int Generation { get; set; }

        /// <summary>
        /// Format of the folder.
        /// </summary>
        public string Format { get; set; }

        /// <summary>
        /// Foldert type.
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// Indicates whether the folders have been imported.
        /// </summary>
        public bool IsImported { get; set; }

        /// <summary>
        /// Indicates whether the folders have been excluded from sequencing.
        /// </summary>
        public bool ExcludeFromSequencing { get; set; }

        /// <summary>
        /// Indicates whether the folders should be converted with specific settings.
        /// </summary>
        public bool UseNodeExtensions { get; set; }

        /// <summary>
        /// Indicates whether the folders a plan folder.
        /// </summary>
        public bool IsPlan { get; set; }
    }

    /// <summary>
    /// Pre Defined Filter Query
    /// </summary>
    public class Search : InfoObject
    {
        /// <summary>
        /// Filter type.
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// Filter criteria.
        /// </summary>
        public string Criteria { get; set; }
    }
    /// <summary>
    /// Provides additional information about a simple information object.
    /// </summary>
    public class SimpleObject : InfoObject
    {
        /// <summary>
        /// Gets the id of the user who has checked out the document.
        /// </summary>
        public int? CheckedOutBy { get; set; }

        /// <summary>
        /// Gets the time at which the document was checked out.
        /// </summary>
        public DateTime? CheckedOutDate { get; set; }

        /// <summary>
        /// Gets the reference file of the document (path relative to the document server).
        /// </summary>
        public string RefFile { get; set; }

        /// <summary>
        /// Gets the pages of the document.
        /// </summary>
        public int Pages { get; set; }

        /// <summary>
        /// Gets the MD5 hash of the document.
        /// </summary>
        public string MD5 { get; set; }

        /// <summary>
        /// Gets the format version of the document.
        /// </summary>
        public string FormatVersion { get; set; }

        /// <summary>
        /// Gets the file size of the document.
        /// </summary>
        public long? Size { get; set; }

        /// <summary>
        /// Gets whether the document is protected or not.
        /// </summary>
        public bool? Protected { get; set; }

        /// <summary>
        /// Fast webview flag for specific PDF object
        /// </summary>
        public bool? FastWebview { get; set; }
    }
}
