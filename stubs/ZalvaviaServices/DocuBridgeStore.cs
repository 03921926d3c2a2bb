// Stand-in for the remote docuBridge services: the archive the Explorer, InfoBroker and Submission
// services share (documents with their versions and objects, content files, submission containers).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
using Zalvavia.docuBridge.InfoBroker.API.Legacy.v3;
using Zalvavia.docuBridge.SubmissionService.API.Legacy.v1;
using Zalvavia.JobManagementServices.API.v2;

namespace ZalvaviaServices
{
    /// <summary>
    /// The docuBridge archive, seeded from docuBridge.json in the data folder (an object with the members of
    /// <see cref="Data"/>) and the files under &lt;data&gt;/content (content named by their relative path).
    /// Ids start with D (documents), V (versions), O (objects), N (container nodes). All access goes
    /// through <see cref="Locked{T}"/>.
    /// </summary>
    public class DocuBridgeStore
    {
        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings();

        public class Data
        {
            public List<DocumentDTO> Documents { get; set; } = new List<DocumentDTO>();

            /// <summary>
            /// Dictionary key → items.
            /// </summary>
            public Dictionary<string, List<DictionaryItemDTO>> Dictionaries { get; set; } = new Dictionary<string, List<DictionaryItemDTO>>();

            public List<PoolDTO> Pools { get; set; } = new List<PoolDTO>();

            /// <summary>
            /// Container (application document) id → the nodes of its submission outline.
            /// </summary>
            public Dictionary<string, List<ContainerNode>> Containers { get; set; } = new Dictionary<string, List<ContainerNode>>();

            /// <summary>
            /// Documents of the connected content management systems.
            /// </summary>
            public List<CmsDocument> CmsDocuments { get; set; } = new List<CmsDocument>();

            /// <summary>
            /// "cmsConfigId/cmsSpecificId" → ids of the docuBridge document, version and object it was registered as.
            /// </summary>
            public Dictionary<string, Dictionary<ObjectLevelsEnumDTO, string>> CmsRegistrations { get; set; } = new Dictionary<string, Dictionary<ObjectLevelsEnumDTO, string>>();

            /// <summary>
            /// The procedures executed on objects, in order.
            /// </summary>
            public List<ExecuteProcedureDTO> ExecutedProcedures { get; set; } = new List<ExecuteProcedureDTO>();
        }

        /// <summary>
        /// A node of a submission outline: XId is the path of ids ("0000\m5\...\leaf"), ReferencedFile the
        /// content file (in the content store) of a leaf, ObjectId the archive object assigned to it.
        /// </summary>
        public class ContainerNode
        {
            public string Id { get; set; }

            public string ParentId { get; set; }

            public string XId { get; set; }

            public string CodePath { get; set; }

            public string Description { get; set; }

            public string ReferencedFile { get; set; }

            public string ObjectId { get; set; }

            public List<AttributeDTO> Attributes { get; set; } = new List<AttributeDTO>();
        }

        public class CmsDocument
        {
            public string CmsId { get; set; }

            /// <summary>
            /// CMSSpecificID of the parent document, if any.
            /// </summary>
            public string ParentId { get; set; }

            public CMSDocumentDTO Document { get; set; }
        }

        private readonly object _lock = new object();
        private int _nextId;

        public DocuBridgeStore(string dataFolder = null, JobManagementService jobs = null)
        {
            Jobs = jobs;
            var file = dataFolder == null ? null : Path.Combine(dataFolder, "docuBridge.json");
            Store = file != null && File.Exists(file) ? JsonConvert.DeserializeObject<Data>(File.ReadAllText(file), JsonSettings) : new Data();
            var contentFolder = dataFolder == null ? null : Path.Combine(dataFolder, "content");
            if (contentFolder != null && Directory.Exists(contentFolder))
            {
                foreach (var path in Directory.GetFiles(contentFolder, "*", SearchOption.AllDirectories))
                {
                    Content[path.Substring(contentFolder.Length + 1).Replace('\\', '/')] = File.ReadAllBytes(path);
                }
            }

            var ids = AllObjects().Select(o => o.Id).Concat(Store.Containers.Values.SelectMany(n => n).Select(n => n.Id));
            _nextId = ids.Select(id => int.TryParse(id?.Substring(1), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
        }

        public Data Store { get; }

        /// <summary>
        /// Content file name → bytes.
        /// </summary>
        public Dictionary<string, byte[]> Content { get; } = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Where the jobs of imports, publishings and exchanges are recorded, when given.
        /// </summary>
        public JobManagementService Jobs { get; }

        public T Locked<T>(Func<T> action)
        {
            lock (_lock)
            {
                return action();
            }
        }

        public string NewId(string prefix) => prefix + (_nextId++).ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Documents, versions and info objects.
        /// </summary>
        public IEnumerable<DVOBaseDTO> AllObjects()
        {
            foreach (var document in Store.Documents)
            {
                yield return document;
                foreach (var version in document.Versions ?? new List<VersionDTO>())
                {
                    yield return version;
                    foreach (var infoObject in version.InfoObjects ?? new List<InfoObjectDTO>())
                    {
                        yield return infoObject;
                    }
                }
            }
        }

        public DVOBaseDTO Find(string id) => AllObjects().FirstOrDefault(o => o.Id == id);

        public DVOBaseDTO Get(string id) => Find(id) ?? throw ServiceException.NotFound("Object " + id);

        public DocumentDTO DocumentOf(DVOBaseDTO dvo)
        {
            switch (dvo)
            {
                case DocumentDTO document: return document;
                case VersionDTO version: return (DocumentDTO)Get(version.DocumentId);
                case InfoObjectDTO infoObject: return DocumentOf(Get(infoObject.VersionId));
                default: return null;
            }
        }

        public VersionDTO VersionOf(InfoObjectDTO infoObject) => (VersionDTO)Get(infoObject.VersionId);

        public static T Clone<T>(T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value, JsonSettings), JsonSettings);

        public DocumentDTO NewDocument(int userId, string description, string typeKey, IEnumerable<AttributeDTO> attributes)
        {
            var document = new DocumentDTO
            {
                Id = NewId("D"), Description = description, TypeKey = typeKey, Owner = userId, CreatedBy = userId, CreateDate = DateTime.Now, IsVisible = true,
                Attributes = Clone(attributes?.ToList() ?? new List<AttributeDTO>()), Permissions = new List<PermissionDTO>(), Versions = new List<VersionDTO>()
            };
            Store.Documents.Add(document);
            return document;
        }

        /// <summary>
        /// A new version of the document; without a number it gets the next one.
        /// </summary>
        public VersionDTO NewVersion(int userId, DocumentDTO document, string versionNo, IEnumerable<AttributeDTO> attributes, bool setCurrent)
        {
            var version = new VersionDTO
            {
                Id = NewId("V"), DocumentId = document.Id, VersionNo = string.IsNullOrEmpty(versionNo) ? NextVersionNo(document) : versionNo,
                CreatedBy = userId, CreateDate = DateTime.Now, IsVisible = true,
                Attributes = Clone(attributes?.ToList() ?? new List<AttributeDTO>()), Permissions = new List<PermissionDTO>(), InfoObjects = new List<InfoObjectDTO>()
            };
            document.Versions.Add(version);
            if (setCurrent || document.CurrentVersionId == null)
            {
                document.CurrentVersionId = version.Id;
            }

            return version;
        }

        /// <summary>
        /// Adds a copy of the object to the version under a new id; a simple object's content is stored
        /// under content/&lt;id&gt;&lt;extension&gt; (a copy of the content it had, if any).
        /// </summary>
        public InfoObjectDTO AddObject(int userId, VersionDTO version, InfoObjectDTO template)
        {
            var infoObject = Clone(template);
            infoObject.Id = NewId("O");
            infoObject.VersionId = version.Id;
            infoObject.CreatedBy = userId;
            infoObject.CreateDate = DateTime.Now;
            infoObject.Attributes = infoObject.Attributes ?? new List<AttributeDTO>();
            infoObject.Permissions = infoObject.Permissions ?? new List<PermissionDTO>();
            if (infoObject is SimpleObjectDTO simpleObject)
            {
                var source = simpleObject.RefFile;
                simpleObject.RefFile = "content/" + infoObject.Id + Path.GetExtension(source ?? string.Empty);
                if (source != null && Content.TryGetValue(source, out var bytes))
                {
                    Content[simpleObject.RefFile] = bytes;
                }
            }

            version.InfoObjects.Add(infoObject);
            version.CurrentObjectId = infoObject.Id;
            return infoObject;
        }

        /// <summary>
        /// One more than the highest numeric version number, as wide as that one ("0003" after "0002").
        /// </summary>
        public static string NextVersionNo(DocumentDTO document)
        {
            var numbers = (document.Versions ?? new List<VersionDTO>()).Select(v => v.VersionNo)
                .Where(n => int.TryParse(n, NumberStyles.Integer, CultureInfo.InvariantCulture, out _)).ToList();
            if (numbers.Count == 0)
            {
                return "1";
            }

            var highest = numbers.OrderBy(n => int.Parse(n, CultureInfo.InvariantCulture)).Last();
            return (int.Parse(highest, CultureInfo.InvariantCulture) + 1).ToString(CultureInfo.InvariantCulture).PadLeft(highest.Length, '0');
        }

        /// <summary>
        /// The values of an attribute key for a document and one of its versions: 1ID, 2ID, 2VN and 3ID are
        /// the document id, version id, version number and object ids; any other key is looked up in the
        /// attributes of the document, the version and its objects.
        /// </summary>
        public static IEnumerable<string> Values(string key, DocumentDTO document, VersionDTO version)
        {
            switch (key.ToUpperInvariant())
            {
                case "1ID": return new[] { document.Id };
                case "2ID": return version == null ? new string[0] : new[] { version.Id };
                case "2VN": return version == null ? new string[0] : new[] { version.VersionNo };
                case "3ID": return version?.InfoObjects?.Select(o => o.Id) ?? new string[0];
            }

            var holders = new List<DVOBaseDTO> { document };
            if (version != null)
            {
                holders.Add(version);
                holders.AddRange(version.InfoObjects ?? new List<InfoObjectDTO>());
            }

            return holders.SelectMany(h => h.Attributes ?? new List<AttributeDTO>())
                .Where(a => string.Equals(a.Key, key, StringComparison.OrdinalIgnoreCase))
                .SelectMany(a => a.Value ?? new List<object>())
                .Select(v => Convert.ToString(v, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Compares numerically when both are numbers, else ordinally ignoring case.
        /// </summary>
        public static int Compare(string left, string right)
        {
            if (decimal.TryParse(left, NumberStyles.Number, CultureInfo.InvariantCulture, out var l) && decimal.TryParse(right, NumberStyles.Number, CultureInfo.InvariantCulture, out var r))
            {
                return l.CompareTo(r);
            }

            return string.Compare(left, right, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Whether values satisfy a condition operator: EQ (equal), LT (less), IN (equal to one of the
        /// comma-separated values).
        /// </summary>
        public static bool Satisfies(IEnumerable<string> values, string op, string value)
        {
            switch ((op ?? "EQ").ToUpperInvariant())
            {
                case "EQ": return values.Any(v => string.Equals(v, value, StringComparison.OrdinalIgnoreCase));
                case "LT": return values.Any(v => Compare(v, value) < 0);
                case "IN": return values.Any(v => (value ?? string.Empty).Split(',').Any(x => string.Equals(v, x.Trim(), StringComparison.OrdinalIgnoreCase)));
                default: throw new ServiceException(400, "Unknown condition operator '" + op + "'.");
            }
        }

        /// <summary>
        /// Records a finished job of the service in the job management services (when connected) and
        /// returns its id.
        /// </summary>
        public string RecordJob(ServiceRequest request, string jobType, string description, string message, Dictionary<string, List<string>> results)
        {
            var id = Guid.NewGuid().ToString("N");
            if (Jobs == null)
            {
                return id;
            }

            lock (Jobs.Store)
            {
                var now = DateTimeOffset.Now;
                Jobs.Store.Jobs.Add(new JobDto
                {
                    Id = id, JobType = jobType, Description = description, Status = JobStatus.Completed, Owner = request.UserId,
                    Created = now, Started = now, Completed = now, Progress = "100%",
                    Attributes = results.ToDictionary(r => r.Key, r => (ICollection<string>)r.Value)
                });
                // the job's "application" setting is what its description shows, as for jobs started with settings
                Jobs.Store.Jobs[Jobs.Store.Jobs.Count - 1].Attributes["application"] = new List<string> { description };
                Jobs.Store.ActivityLogs[id] = new List<ActivityLogEntryDto>
                {
                    new ActivityLogEntryDto { TimeStamp = now, Level = ActivityLogLevelDto.Info, ActivityId = jobType, ActivityType = jobType, Message = message }
                };
                Jobs.Store.ActivityResults[id] = results;
            }

            return id;
        }
    }
}
