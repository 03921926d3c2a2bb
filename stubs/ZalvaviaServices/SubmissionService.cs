// Stand-in for the remote docuBridge Submission service (legacy v1: submission and submissionio).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;
using Zalvavia.docuBridge;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
using Zalvavia.docuBridge.SubmissionService.API.Legacy.v1;

namespace ZalvaviaServices
{
    /// <summary>
    /// The pools (folders on disk) and what moves through them: eCTD sequences found and imported (an
    /// application document per application folder, a version with a sequence folder per sequence, the
    /// sequence's files as content and its index.xml outline as container nodes), publishing (the
    /// sequences' files written to a pool) and exchange packages (zip files of documents, outlines and
    /// content). Imports, publishings and exchanges are recorded as finished jobs. Editing goes through
    /// snapshots of a container's outline: views find nodes, objects are assigned to nodes, and the
    /// changes are saved or discarded.
    /// </summary>
    public class SubmissionService : ServiceModule
    {
        private const int PageSize = 50;
        private static readonly XNamespace XLink = "http://www.w3.org/1999/xlink";
        private readonly DocuBridgeStore _store;
        private readonly Dictionary<string, (string ContainerId, List<DocuBridgeStore.ContainerNode> Nodes)> _snapshots = new Dictionary<string, (string, List<DocuBridgeStore.ContainerNode>)>();
        private readonly Dictionary<int, string> _views = new Dictionary<int, string>();
        private readonly Dictionary<string, List<DocuBridgeStore.ContainerNode>> _pendingItems = new Dictionary<string, List<DocuBridgeStore.ContainerNode>>();

        public SubmissionService(DocuBridgeStore store) : base("SubmissionService", DocuBridgeStore.JsonSettings)
        {
            _store = store;
            Route("GET", "api/submissionio/GetPools", r => _store.Locked(() => _store.Store.Pools.Where(p => r.QueryString("type") == null || p.Type == Parse<PoolTypeDto>(r.QueryString("type"))).ToList()));
            Route("GET", "api/submissionio/GetImportLocationInfo", GetImportLocationInfo);
            Route("POST", "api/submissionio/GetSubmissionImportPreview", GetSubmissionImportPreview);
            Route("POST", "api/submissionio/ImportSubmissions", ImportSubmissions);
            Route("POST", "api/submissionio/Publish", Publish);
            Route("POST", "api/submissionio/ExchangeExport", ExchangeExport);
            Route("POST", "api/submissionio/ExchangeImport", ExchangeImport);
            Route("POST", "api/submission/Use", Use);
            Route("POST", "api/submission/CreateView", CreateView);
            Route("POST", "api/submission/FindItems", FindItems);
            Route("POST", "api/submission/AutoAssignObject", AutoAssignObject);
            Route("POST", "api/submission/SaveChanges", r => _store.Locked<object>(() =>
            {
                var snapshot = Snapshot(r.QueryString("snapshotId"));
                _store.Store.Containers[snapshot.ContainerId] = DocuBridgeStore.Clone(snapshot.Nodes);
                return null;
            }));
            Route("POST", "api/submission/Discard", r => _store.Locked<object>(() =>
            {
                Snapshot(r.QueryString("snapshotId"));
                _snapshots.Remove(r.QueryString("snapshotId"));
                foreach (var view in _views.Where(v => v.Value == r.QueryString("snapshotId")).ToList())
                {
                    _views.Remove(view.Key);
                }

                return null;
            }));
        }

        private PoolDTO Pool(string name) =>
            _store.Store.Pools.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw ServiceException.NotFound("Pool " + name);

        private static string Relative(string root, string path) => path.Substring(root.TrimEnd('/', '\\').Length + 1).Replace('\\', '/');

        /// <summary>
        /// The index.xml files below the pool's relative path.
        /// </summary>
        private object GetImportLocationInfo(ServiceRequest r)
        {
            var pool = _store.Locked(() => Pool(r.QueryString("poolName")));
            var folder = Path.Combine(pool.Path, (r.QueryString("relativePath") ?? string.Empty).Replace('\\', '/').TrimStart('/'));
            if (!Directory.Exists(folder))
            {
                throw ServiceException.NotFound("Folder " + r.QueryString("relativePath"));
            }

            return Directory.GetFiles(folder, "index.xml", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).Select(f => new IndexFileDTO
            {
                Path = Relative(pool.Path, f),
                Format = "eCTD",
                MD5 = r.QueryBool("calculateMd5") == true ? Md5(File.ReadAllBytes(f)) : null,
                Licensed = true
            }).ToList();
        }

        /// <summary>
        /// Per index file: the sequence number (its folder), the ICH and regional format versions and the
        /// attributes an import presets (application XAF, sequence XSF), or why it cannot be read.
        /// </summary>
        private object GetSubmissionImportPreview(ServiceRequest r)
        {
            var pool = _store.Locked(() => Pool(r.QueryString("poolName")));
            return Body<string[]>(r).Select(indexFile =>
            {
                var preview = new SubmissionImportPreviewDTO { Path = indexFile, GeneralFormat = "eCTD" };
                try
                {
                    var path = Path.Combine(pool.Path, indexFile);
                    var index = XDocument.Load(path);
                    var sequenceFolder = Path.GetDirectoryName(path);
                    preview.EnforceVersionNo = Path.GetFileName(sequenceFolder);
                    preview.GeneralVersion = (string)index.Root.Attribute("dtd-version");
                    var regional = Leaves(index).Select(l => (string)l.Attribute(XLink + "href")).FirstOrDefault(h => h != null && h.StartsWith("m1/") && h.EndsWith("-regional.xml"));
                    if (regional != null)
                    {
                        preview.RegionalFormat = regional.Split('/')[1];
                        var regionalFile = Path.Combine(sequenceFolder, regional);
                        preview.RegionalVersion = File.Exists(regionalFile) ? (string)XDocument.Load(regionalFile).Root.Attribute("dtd-version") : null;
                    }

                    preview.AttributePresets = new List<AttributeDTO>
                    {
                        new AttributeDTO { Key = "XAF", Value = new List<object> { Path.GetFileName(Path.GetDirectoryName(sequenceFolder)) } },
                        new AttributeDTO { Key = "XSF", Value = new List<object> { preview.EnforceVersionNo } }
                    };
                }
                catch (Exception e) when (e is IOException || e is System.Xml.XmlException || e is UnauthorizedAccessException)
                {
                    preview.ErrorMessage = e.Message;
                }

                return preview;
            }).ToList();
        }

        private static IEnumerable<XElement> Leaves(XDocument index) => index.Descendants().Where(e => e.Name.LocalName == "leaf");

        /// <summary>
        /// Imports each sequence into the container (the application document; without one, the document of
        /// the application folder, made if missing).
        /// </summary>
        private object ImportSubmissions(ServiceRequest r)
        {
            var pool = _store.Locked(() => Pool(r.QueryString("poolName")));
            var submissions = Body<ImportSubmissionDTO[]>(r);
            var imported = new List<string>();
            _store.Locked<object>(() =>
            {
                foreach (var submission in submissions)
                {
                    var indexPath = Path.Combine(pool.Path, submission.Path);
                    var sequenceFolder = Path.GetDirectoryName(indexPath);
                    var sequence = Path.GetFileName(sequenceFolder);
                    var application = string.IsNullOrEmpty(submission.AsChildApplication) ? Path.GetFileName(Path.GetDirectoryName(sequenceFolder)) : submission.AsChildApplication;
                    var index = XDocument.Load(indexPath);

                    var document = r.QueryString("containerId") != null
                        ? (DocumentDTO)_store.Get(r.QueryString("containerId"))
                        : _store.Store.Documents.FirstOrDefault(d => DocuBridgeStore.Values("XAF", d, null).Any(v => string.Equals(v, application, StringComparison.OrdinalIgnoreCase)))
                          ?? _store.NewDocument(r.UserId, application, "eCTD", new[] { new AttributeDTO { Key = "XAF", Value = new List<object> { application } } });
                    var version = _store.NewVersion(r.UserId, document, string.IsNullOrEmpty(submission.AsChildSequence) ? sequence : submission.AsChildSequence, null, submission.SetAsCurrentVersion);
                    var attributes = (submission.AttributePresets ?? new List<AttributeDTO>()).Where(a => a.Key != "XSF").ToList();
                    attributes.Add(new AttributeDTO { Key = "XSF", Value = new List<object> { version.VersionNo } });
                    _store.AddObject(r.UserId, version, new FolderDTO
                    {
                        IsVisible = true, ContainerId = document.Id, Format = "eCTD", IsImported = true, Attributes = attributes,
                        Generation = int.TryParse(version.VersionNo, NumberStyles.Integer, CultureInfo.InvariantCulture, out var generation) ? generation : document.Versions.Count - 1
                    });

                    foreach (var file in Directory.GetFiles(sequenceFolder, "*", SearchOption.AllDirectories))
                    {
                        _store.Content[document.Id + "/" + version.VersionNo + "/" + Relative(sequenceFolder, file)] = File.ReadAllBytes(file);
                    }

                    if (!_store.Store.Containers.TryGetValue(document.Id, out var nodes))
                    {
                        _store.Store.Containers[document.Id] = nodes = new List<DocuBridgeStore.ContainerNode>();
                    }

                    AddNodes(nodes, index.Root, null, version.VersionNo, new List<string>(), document.Id);
                    imported.Add(application + "/" + version.VersionNo);
                }

                return null;
            });

            return _store.RecordJob(r, "Import", "Import into pool " + pool.Name, "Imported " + string.Join(", ", imported),
                new Dictionary<string, List<string>> { ["imported"] = imported });
        }

        /// <summary>
        /// A node per heading element and per leaf of the outline; a leaf references its file.
        /// </summary>
        private void AddNodes(List<DocuBridgeStore.ContainerNode> nodes, XElement element, string parentId, string sequence, List<string> path, string containerId)
        {
            foreach (var child in element.Elements())
            {
                var name = child.Name.LocalName;
                if (name == "leaf")
                {
                    var href = ((string)child.Attribute(XLink + "href") ?? string.Empty).Replace('/', '\\');
                    var xid = sequence + "\\" + ((string)child.Attribute("ID") ?? href);
                    nodes.Add(new DocuBridgeStore.ContainerNode
                    {
                        Id = _store.NewId("N"), ParentId = parentId, XId = xid, CodePath = string.Join("/", path),
                        Description = (string)child.Elements().FirstOrDefault(e => e.Name.LocalName == "title"),
                        ReferencedFile = href.Length == 0 ? null : sequence + "\\" + href,
                        Attributes = new List<AttributeDTO> { new AttributeDTO { Key = "4XI", Value = new List<object> { xid } } }
                    });
                }
                else if (child.HasElements)
                {
                    var childPath = path.Concat(new[] { name }).ToList();
                    var node = new DocuBridgeStore.ContainerNode
                    {
                        Id = _store.NewId("N"), ParentId = parentId, XId = sequence + "\\" + string.Join("\\", childPath), CodePath = string.Join("/", childPath), Description = name,
                        Attributes = child.Attributes().Where(a => a.Name.Namespace == XNamespace.None).Select(a => new AttributeDTO { Key = a.Name.LocalName, Value = new List<object> { a.Value } }).ToList()
                    };
                    nodes.Add(node);
                    AddNodes(nodes, child, node.Id, sequence, childPath, containerId);
                }
            }
        }

        /// <summary>
        /// Writes the files of the container's sequences (all, or those asked for) to
        /// &lt;pool&gt;/&lt;application&gt;/&lt;sequence&gt;/.
        /// </summary>
        private object Publish(ServiceRequest r)
        {
            var request = Body<PublishRequestDTO>(r);
            var written = _store.Locked(() =>
            {
                var pool = Pool(request.PoolName);
                if (pool.Type != request.PoolTypeDto)
                {
                    throw new ServiceException(400, $"Pool {pool.Name} is a {pool.Type} pool, not a {request.PoolTypeDto} pool.");
                }

                var document = (DocumentDTO)_store.Get(request.ContainerId);
                var sequences = document.InfoObjects().OfType<FolderDTO>()
                    .Where(f => request.Sequence == null || request.Sequence.Length == 0 || request.Sequence.Contains(f.Generation))
                    .Select(f => _store.VersionOf(f).VersionNo).ToList();
                var files = new List<string>();
                foreach (var sequence in sequences)
                {
                    var prefix = document.Id + "/" + sequence + "/";
                    foreach (var content in _store.Content.Where(c => c.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).ToList())
                    {
                        var target = Path.Combine(pool.Path, request.ApplicationName ?? document.Description, sequence, content.Key.Substring(prefix.Length));
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.WriteAllBytes(target, content.Value);
                        files.Add(Relative(pool.Path, target));
                    }
                }

                return files;
            });

            return _store.RecordJob(r, "Publish", $"Publish {request.ApplicationName} ({request.Format?.FormatName}) to {request.PoolName}",
                $"Published {written.Count} files", new Dictionary<string, List<string>> { ["files"] = written });
        }

        private class ExchangePackage
        {
            public List<DocumentDTO> Documents { get; set; } = new List<DocumentDTO>();

            public Dictionary<string, List<DocuBridgeStore.ContainerNode>> Containers { get; set; } = new Dictionary<string, List<DocuBridgeStore.ContainerNode>>();
        }

        /// <summary>
        /// A zip &lt;pool&gt;/&lt;packageName&gt; with the documents of the folders (recursive: with all their
        /// versions, else only the folders' versions), their outlines and their content.
        /// </summary>
        private object ExchangeExport(ServiceRequest r)
        {
            var folderIds = Body<string[]>(r);
            var recursive = r.QueryBool("recursive") == true;
            var target = _store.Locked(() =>
            {
                var pool = Pool(r.QueryString("poolName"));
                var package = new ExchangePackage();
                foreach (var folder in folderIds.Select(id => (FolderDTO)_store.Get(id)))
                {
                    var document = _store.DocumentOf(folder);
                    var copy = package.Documents.FirstOrDefault(d => d.Id == document.Id);
                    if (copy == null)
                    {
                        package.Documents.Add(copy = DocuBridgeStore.Clone(document));
                        copy.Versions = recursive ? copy.Versions : new List<VersionDTO>();
                        package.Containers[document.Id] = _store.Store.Containers.TryGetValue(document.Id, out var nodes) ? nodes : new List<DocuBridgeStore.ContainerNode>();
                    }

                    if (!recursive)
                    {
                        copy.Versions.Add(DocuBridgeStore.Clone(_store.VersionOf(folder)));
                    }
                }

                var path = Path.Combine(pool.Path, r.QueryString("packageName"));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
                {
                    Write(archive, "package.json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(package, DocuBridgeStore.JsonSettings)));
                    var names = package.Documents.SelectMany(d => d.InfoObjects()).OfType<SimpleObjectDTO>().Select(o => o.RefFile).Where(f => f != null)
                        .Concat(_store.Content.Keys.Where(k => package.Documents.Any(d => k.StartsWith(d.Id + "/", StringComparison.Ordinal))));
                    foreach (var name in names.Distinct().Where(_store.Content.ContainsKey))
                    {
                        Write(archive, "content/" + name, _store.Content[name]);
                    }
                }

                return path;
            });

            return _store.RecordJob(r, "ExchangeExport", "Exchange export " + r.QueryString("packageName"), "Exported " + folderIds.Length + " folders to " + target,
                new Dictionary<string, List<string>> { ["package"] = new List<string> { r.QueryString("packageName") } });
        }

        private static void Write(ZipArchive archive, string name, byte[] bytes)
        {
            using (var stream = archive.CreateEntry(name).Open())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Adds the documents of the package as new documents (new ids, their content and outlines with them).
        /// </summary>
        private object ExchangeImport(ServiceRequest r)
        {
            var created = _store.Locked(() =>
            {
                var pool = Pool(r.QueryString("poolName"));
                var path = Path.Combine(pool.Path, r.QueryString("packageName"));
                if (!File.Exists(path))
                {
                    throw ServiceException.NotFound("Package " + r.QueryString("packageName"));
                }

                ExchangePackage package;
                var content = new Dictionary<string, byte[]>();
                using (var archive = ZipFile.OpenRead(path))
                {
                    using (var reader = new StreamReader(archive.GetEntry("package.json").Open(), Encoding.UTF8))
                    {
                        package = JsonConvert.DeserializeObject<ExchangePackage>(reader.ReadToEnd(), DocuBridgeStore.JsonSettings);
                    }

                    foreach (var entry in archive.Entries.Where(e => e.FullName.StartsWith("content/")))
                    {
                        using (var bytes = new MemoryStream())
                        {
                            entry.Open().CopyTo(bytes);
                            content[entry.FullName.Substring("content/".Length)] = bytes.ToArray();
                        }
                    }
                }

                var ids = new List<string>();
                foreach (var source in package.Documents)
                {
                    var document = _store.NewDocument(r.UserId, source.Description, source.TypeKey, source.Attributes);
                    foreach (var sourceVersion in source.Versions ?? new List<VersionDTO>())
                    {
                        var version = _store.NewVersion(r.UserId, document, sourceVersion.VersionNo, sourceVersion.Attributes, sourceVersion.Id == source.CurrentVersionId);
                        foreach (var sourceObject in sourceVersion.InfoObjects ?? new List<InfoObjectDTO>())
                        {
                            var infoObject = _store.AddObject(r.UserId, version, sourceObject);
                            if (infoObject is SimpleObjectDTO simpleObject && ((SimpleObjectDTO)sourceObject).RefFile is string refFile && content.TryGetValue(refFile, out var bytes))
                            {
                                _store.Content[simpleObject.RefFile] = bytes;
                            }

                            if (infoObject is FolderDTO folder)
                            {
                                folder.ContainerId = document.Id;
                            }
                        }
                    }

                    foreach (var file in content.Where(c => c.Key.StartsWith(source.Id + "/", StringComparison.Ordinal)))
                    {
                        _store.Content[document.Id + file.Key.Substring(source.Id.Length)] = file.Value;
                    }

                    if (package.Containers.TryGetValue(source.Id, out var nodes))
                    {
                        var newIds = nodes.ToDictionary(n => n.Id, n => _store.NewId("N"));
                        _store.Store.Containers[document.Id] = nodes.Select(n =>
                        {
                            var node = DocuBridgeStore.Clone(n);
                            node.Id = newIds[n.Id];
                            node.ParentId = n.ParentId == null ? null : newIds[n.ParentId];
                            return node;
                        }).ToList();
                    }

                    ids.Add(document.Id);
                }

                return ids;
            });

            return _store.RecordJob(r, "ExchangeImport", "Exchange import " + r.QueryString("packageName"), "Imported documents " + string.Join(", ", created),
                new Dictionary<string, List<string>> { ["documents"] = created });
        }

        /// <summary>
        /// A snapshot (working copy) of the container's outline.
        /// </summary>
        private object Use(ServiceRequest r) => _store.Locked(() =>
        {
            var containerId = r.QueryString("containerId") ?? throw new ServiceException(400, "No container.");
            if (!(_store.Find(containerId) is DocumentDTO))
            {
                throw ServiceException.NotFound("Container " + containerId);
            }

            var snapshotId = _store.NewId("S");
            _snapshots[snapshotId] = (containerId, DocuBridgeStore.Clone(_store.Store.Containers.TryGetValue(containerId, out var nodes) ? nodes : new List<DocuBridgeStore.ContainerNode>()));
            return snapshotId;
        });

        private (string ContainerId, List<DocuBridgeStore.ContainerNode> Nodes) Snapshot(string snapshotId) =>
            snapshotId != null && _snapshots.TryGetValue(snapshotId, out var snapshot) ? snapshot : throw ServiceException.NotFound("Snapshot " + snapshotId);

        private object CreateView(ServiceRequest r)
        {
            var descriptor = Body<ViewDescriptorDTO>(r) ?? new ViewDescriptorDTO();
            return _store.Locked(() =>
            {
                var snapshot = Snapshot(r.QueryString("snapshotId"));
                var viewId = _views.Keys.DefaultIfEmpty(0).Max() + 1;
                _views[viewId] = r.QueryString("snapshotId");
                return new ViewDTO { ViewId = viewId, ContainerId = snapshot.ContainerId, PartId = r.QueryString("partId"), Sequence = descriptor.Sequence, CompareSequence = descriptor.CompareToSequence };
            });
        }

        /// <summary>
        /// Nodes of the view: those the condition holds for (4XI is the node's XId, other keys its
        /// attributes), below StartId, or all; in pages, the next one asked for with ResultId.
        /// </summary>
        private object FindItems(ServiceRequest r)
        {
            var criteria = Body<FindItemCriteriaDTO>(r) ?? new FindItemCriteriaDTO();
            return _store.Locked(() =>
            {
                var viewId = r.QueryInt("viewId") ?? 0;
                if (!_views.TryGetValue(viewId, out var snapshotId))
                {
                    throw ServiceException.NotFound("View " + viewId);
                }

                List<DocuBridgeStore.ContainerNode> pending;
                if (!string.IsNullOrEmpty(criteria.ResultId))
                {
                    if (!_pendingItems.TryGetValue(criteria.ResultId, out pending))
                    {
                        throw ServiceException.NotFound("Result " + criteria.ResultId);
                    }
                }
                else
                {
                    IEnumerable<DocuBridgeStore.ContainerNode> nodes = Snapshot(snapshotId).Nodes;
                    if (!string.IsNullOrEmpty(criteria.StartId))
                    {
                        nodes = Below(Snapshot(snapshotId).Nodes, criteria.StartId);
                    }

                    if (!string.IsNullOrEmpty(criteria.Condition))
                    {
                        var condition = XElement.Parse(criteria.Condition);
                        nodes = nodes.Where(n => DocuBridgeStore.Satisfies(NodeValues(n, (string)condition.Attribute("key")), (string)condition.Attribute("op"), (string)condition.Attribute("value")));
                    }

                    pending = nodes.ToList();
                    criteria.ResultId = Guid.NewGuid().ToString("N");
                    _pendingItems[criteria.ResultId] = pending;
                }

                var page = pending.Take(PageSize).ToList();
                pending.RemoveRange(0, page.Count);
                if (pending.Count == 0)
                {
                    _pendingItems.Remove(criteria.ResultId);
                }

                return new ItemResultDTO
                {
                    Items = page.Select(ToViewNode).ToList(),
                    ResultId = pending.Count > 0 ? criteria.ResultId : null
                };
            });
        }

        private static IEnumerable<DocuBridgeStore.ContainerNode> Below(List<DocuBridgeStore.ContainerNode> nodes, string id)
        {
            foreach (var child in nodes.Where(n => n.ParentId == id))
            {
                yield return child;
                foreach (var grandChild in Below(nodes, child.Id))
                {
                    yield return grandChild;
                }
            }
        }

        private static IEnumerable<string> NodeValues(DocuBridgeStore.ContainerNode node, string key) =>
            string.Equals(key, "4XI", StringComparison.OrdinalIgnoreCase)
                ? new[] { node.XId }
                : node.Attributes.Where(a => a.Key == key).SelectMany(a => a.Value ?? new List<object>()).Select(v => Convert.ToString(v, CultureInfo.InvariantCulture));

        private ViewNodeDTO ToViewNode(DocuBridgeStore.ContainerNode node) => new ViewNodeDTO(new NodeDTO
        {
            XId = node.XId, CodePath = node.CodePath, Description = node.Description, ReferencedFile = node.ReferencedFile,
            HasContent = node.ReferencedFile != null, Attributes = DocuBridgeStore.Clone(node.Attributes)
        })
        {
            Id = node.Id, ParentId = node.ParentId, ObjectId = node.ObjectId, ReferencedFile = node.ReferencedFile
        };

        /// <summary>
        /// Assigns the object to the node named by the target branch or the parameter "node" (an XId): an
        /// empty node takes it (New), a filled one is replaced unless the operation asks for a new node,
        /// which is then added below it.
        /// </summary>
        private object AutoAssignObject(ServiceRequest r)
        {
            var parameters = Body<Dictionary<string, object>>(r) ?? new Dictionary<string, object>();
            var operation = Parse<AutoAssignOperation>(r.QueryString("op"));
            return _store.Locked(() =>
            {
                var snapshot = Snapshot(r.QueryString("snapshotId"));
                var infoObject = _store.Get(r.QueryString("objectId")) as SimpleObjectDTO;
                parameters.TryGetValue("node", out var xid);
                var node = snapshot.Nodes.FirstOrDefault(n => n.Id == r.QueryString("targetBranchId"))
                           ?? snapshot.Nodes.FirstOrDefault(n => xid != null && n.XId == Convert.ToString(xid, CultureInfo.InvariantCulture));
                var result = new AutoAssignResultDTO { ObjectId = r.QueryString("objectId"), RuleApplied = r.QueryString("targetBranchId") != null ? "targetBranch" : "node" };
                if (node == null || infoObject == null || operation == AutoAssignOperation.None)
                {
                    result.OperationResult = node == null || infoObject == null ? AutoAssignOperationResult.NotFound : AutoAssignOperationResult.None;
                    return result;
                }

                if (node.ObjectId == infoObject.Id)
                {
                    result.OperationResult = AutoAssignOperationResult.Exists;
                }
                else if (node.ObjectId != null && operation == AutoAssignOperation.New)
                {
                    var child = new DocuBridgeStore.ContainerNode
                    {
                        Id = _store.NewId("N"), ParentId = node.Id, XId = node.XId + "\\" + infoObject.Id, CodePath = node.CodePath, Description = infoObject.RefFile,
                        ObjectId = infoObject.Id, ReferencedFile = infoObject.RefFile
                    };
                    snapshot.Nodes.Add(child);
                    node = child;
                    result.OperationResult = AutoAssignOperationResult.New;
                }
                else
                {
                    result.OperationResult = node.ObjectId == null ? AutoAssignOperationResult.New : AutoAssignOperationResult.Replaced;
                    node.ObjectId = infoObject.Id;
                    node.ReferencedFile = infoObject.RefFile;
                }

                result.NodeId = node.Id;
                result.IdPath = new[] { node.XId };
                return result;
            });
        }

        private static T Parse<T>(string value) where T : struct => (T)Enum.Parse(typeof(T), value, true);

        private static string Md5(byte[] bytes)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(bytes).Select(b => b.ToString("x2")));
            }
        }
    }
}
