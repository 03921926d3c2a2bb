/*
 * Plain data shapes, with no behavior, that carry pool, index-file, import, publishing,
 * replication and bulk-update data to and from the submission service. A PoolDTO names a location
 * and its type, IndexFileDTO and SubmissionImportPreviewDTO describe what a pool holds and what
 * importing it would give, and the request types pair ids or sequence numbers with the data to
 * apply. The last five types declare no members.
 */
using System.Collections.Generic;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;

    /// <summary>
    /// A file-system pool the submission service imports from, publishes to or exchanges through.
    /// </summary>
    public class PoolDTO
    {
        public string Name { get; set; }
        public string Path { get; set; }
        /// <summary>
        /// Paired with MaxApplicationFolderLevel to give a range of folder depths as plain ints.
        /// </summary>
        public int MinApplicationFolderLevel { get; set; }
        public int MaxApplicationFolderLevel { get; set; }
        public PoolTypeDto Type { get; set; }
    }

    /// <summary>
    /// An index file (backbone) found in a pool location; Licensed tells whether its format may be
    /// imported.
    /// </summary>
    public class IndexFileDTO
    {
        public string Path { get; set; }
        public string Format { get; set; }
        /// <summary>
        /// Kept as a string, so its encoding is whatever the sender writes.
        /// </summary>
        public string MD5 { get; set; }
        public bool Licensed { get; set; }
    }

    /// <summary>
    /// What an import of the index file at Path would do; ErrorMessage is set when it cannot.
    /// </summary>
    public class SubmissionImportPreviewDTO
    {
        public string Path { get; set; }
        public string EnforceVersionNo { get; set; }
        public string GeneralFormat { get; set; }
        public string GeneralVersion { get; set; }
        public string RegionalFormat { get; set; }
        public string RegionalVersion { get; set; }
        public string ErrorMessage { get; set; }
        public List<AttributeDTO> AttributePresets { get; set; }
    }

    public class ImportSubmissionDTO
    {
        public string Path { get; set; }
        public List<AttributeDTO> AttributePresets { get; set; }
        public bool IncludeBookmarks { get; set; }
        public bool IncludeHyperlinks { get; set; }
        public bool SetAsCurrentVersion { get; set; }
        /// <summary>
        /// Both are plain strings, so no parent application or sequence is typed here.
        /// </summary>
        public string AsChildApplication { get; set; }
        public string AsChildSequence { get; set; }
    }

    public class PublishingFormatDTO
    {
        public string FormatName { get; set; }
        /// <summary>
        /// Keyed by parameter name, so each parameter can appear only once per format.
        /// </summary>
        public Dictionary<string, string> Parameters { get; set; }
    }

    public class PublishRequestDTO
    {
        /// <summary>
        /// The property shares its type's name, which C# allows; in this class the name can mean
        /// either, depending on context.
        /// </summary>
        public PoolTypeDto PoolTypeDto { get; set; }
        public string PoolName { get; set; }
        public string ApplicationName { get; set; }
        public string ContainerId { get; set; }
        public int[] Sequence { get; set; }
        /// <summary>
        /// Uses the same int[] form as Sequence, so the two sequences can be compared directly.
        /// </summary>
        public int[] CompareToSequence { get; set; }
        public PublishingFormatDTO Format { get; set; }
    }

    public class GetImportLocationsRequestDTO
    {
        public string[] RelativePaths { get; set; }
        public string[] DelimitToPools { get; set; }
    }

    public class ReplicateRequestDTO
    {
        public int[] Sequence { get; set; }
        public ReplicationTargetDTO[] Targets { get; set; }
    }

    public class BatchUpdateAnnotationsRequestDTO
    {
        /// <summary>
        /// All the listed ids share the single Data object; this type carries no per-id data.
        /// </summary>
        public string[] Ids { get; set; }
        public AnnotationUpdateDataDTO Data { get; set; }
    }

    public class UpdateNodesRequestDTO
    {
        /// <summary>
        /// As with annotations, one NodeUpdateDTO is paired with every id listed.
        /// </summary>
        public string[] Ids { get; set; }
        public NodeUpdateDTO Update { get; set; }
    }

    public class ExchangeApplicationInfoDTO
    {
    }

    public class LocationDTO
    {
    }

    public class PublishingLicenseResultDTO
    {
    }

    public class ReplicationResultDTO
    {
    }

    public class ReplicationTargetDTO
    {
    }
}
