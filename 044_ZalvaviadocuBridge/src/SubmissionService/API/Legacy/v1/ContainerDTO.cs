/*
 * A container is a document extended with title, application name, snapshot infos, snapshot and
 * container revisions, and VersionMap, a dictionary from integer keys to strings.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
    using System.Collections.Generic;

    public class ContainerDTO : DocumentDTO
    {
        public string Title { get; set; }
        public string ApplicationName { get; set; }

        public SnapshotInfoDTO[] SnapshotInfos { get; set; }

        public int SnapshotRevision { get; set; }

        public int ContainerRevision { get; set; }

        public Dictionary<int, string> VersionMap { get; set; }
    }
}
