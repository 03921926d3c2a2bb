// Stand-in for the remote docuBridge InfoBroker service (legacy v3): content transfer and the documents of
// connected content management systems.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
using Zalvavia.docuBridge.InfoBroker.API.Legacy.v3;

namespace ZalvaviaServices
{
    /// <summary>
    /// Content of archive objects (the files of the shared <see cref="DocuBridgeStore"/>): where an object's
    /// content is, download, upload, the content properties (size, MD5, pages); and the CMS documents:
    /// lookup by key, children, registration as archive objects, attributes taken over from the CMS.
    /// </summary>
    public class InfoBrokerService : ServiceModule
    {
        private readonly DocuBridgeStore _store;

        public InfoBrokerService(DocuBridgeStore store) : base("InfobrokerService", DocuBridgeStore.JsonSettings)
        {
            _store = store;
            Route("GET", "api/infobroker/Document/GetDocumentContentPath", r => _store.Locked(() => ContentOf(r.QueryString("objectId")).RefFile));
            Route("GET", "api/infobroker/Content/DownloadFile", r => _store.Locked(() =>
                _store.Content.TryGetValue(r.QueryString("fileName") ?? string.Empty, out var bytes) ? bytes : throw ServiceException.NotFound("File " + r.QueryString("fileName"))));
            Route("POST", "api/infobroker/Content/UploadFile", Upload);
            Route("POST", "api/infobroker/Document/UpdateContentProperties", r => _store.Locked(() => UpdateContentProperties(r.QueryString("objectId"))));
            Route("POST", "api/infobroker/Document/UpdateAttributes", r => _store.Locked(() => UpdateAttributes(r.QueryString("objectId"))));
            Route("POST", "api/infobroker/Document/GetCMSDocumentByKeys", GetCmsDocumentByKeys);
            Route("POST", "api/infobroker/Document/GetChildDocuments", GetChildDocuments);
            Route("POST", "api/infobroker/Registration/RegisterCMSDocument", Register);
        }

        private SimpleObjectDTO ContentOf(string objectId)
        {
            var simpleObject = _store.Get(objectId) as SimpleObjectDTO;
            if (simpleObject?.RefFile == null || !_store.Content.ContainsKey(simpleObject.RefFile))
            {
                throw ServiceException.NotFound("Content of " + objectId);
            }

            return simpleObject;
        }

        /// <summary>
        /// Stores the body under the destination name; a zip is unpacked below it when asked.
        /// </summary>
        private object Upload(ServiceRequest r)
        {
            var destination = r.QueryString("destinationFile") ?? throw new ServiceException(400, "No destination file.");
            var bytes = r.RawBody ?? new byte[0];
            return _store.Locked(() =>
            {
                if (r.QueryBool("unzip") == true)
                {
                    using (var archive = new ZipArchive(new MemoryStream(bytes)))
                    {
                        foreach (var entry in archive.Entries.Where(e => e.Length > 0 || !e.FullName.EndsWith("/")))
                        {
                            using (var content = new MemoryStream())
                            {
                                entry.Open().CopyTo(content);
                                _store.Content[destination.TrimEnd('/') + "/" + entry.FullName] = content.ToArray();
                            }
                        }
                    }
                }
                else
                {
                    _store.Content[destination] = bytes;
                }

                return true;
            });
        }

        /// <summary>
        /// Size, MD5 and (for a PDF) page count of the stored content.
        /// </summary>
        private bool UpdateContentProperties(string objectId)
        {
            var simpleObject = _store.Get(objectId) as SimpleObjectDTO;
            if (simpleObject?.RefFile == null || !_store.Content.TryGetValue(simpleObject.RefFile, out var bytes))
            {
                return false;
            }

            simpleObject.Size = bytes.Length;
            using (var md5 = MD5.Create())
            {
                simpleObject.MD5 = string.Concat(md5.ComputeHash(bytes).Select(b => b.ToString("x2")));
            }

            var text = Encoding.ASCII.GetString(bytes);
            simpleObject.Pages = text.StartsWith("%PDF") ? Regex.Matches(text, @"/Type\s*/Page(?![s\w])").Count : 0;
            simpleObject.UpdateDate = DateTime.Now;
            return true;
        }

        /// <summary>
        /// Takes the attributes of the CMS document an object was registered from over to the object.
        /// </summary>
        private bool UpdateAttributes(string objectId)
        {
            var registration = _store.Store.CmsRegistrations.FirstOrDefault(x => x.Value.TryGetValue(ObjectLevelsEnumDTO.Object, out var id) && id == objectId);
            var cms = registration.Key == null ? null : _store.Store.CmsDocuments.FirstOrDefault(d => RegistrationKey(d.Document) == registration.Key);
            if (cms == null)
            {
                return false;
            }

            var infoObject = _store.Get(objectId);
            infoObject.Attributes = infoObject.Attributes ?? new List<AttributeDTO>();
            foreach (var attribute in cms.Document.Attributes ?? new Dictionary<string, CMSMappedAttributeDTO>())
            {
                infoObject.Attributes.RemoveAll(a => a.Key == attribute.Key);
                infoObject.Attributes.Add(new AttributeDTO { Key = attribute.Key, Value = attribute.Value.AttributeValue.ToList() });
            }

            return true;
        }

        private object GetCmsDocumentByKeys(ServiceRequest r)
        {
            var keys = Body<Dictionary<GetCMSDocumentKeyEnumDTO, string>>(r);
            var cmsId = r.QueryString("cmsId");
            return _store.Locked(() =>
            {
                keys.TryGetValue(GetCMSDocumentKeyEnumDTO.DCTMObjectId, out var objectId);
                return _store.Store.CmsDocuments.FirstOrDefault(d => d.CmsId == cmsId && d.Document.CMSSpecificID == objectId)?.Document
                       ?? throw ServiceException.NotFound($"CMS document {objectId} in {cmsId}");
            });
        }

        /// <summary>
        /// The children of the parent document; with a rendition choice of PDF only those with PDF content.
        /// </summary>
        private object GetChildDocuments(ServiceRequest r)
        {
            var request = Body<GetChildDocumentsRequestDTO>(r);
            return _store.Locked(() => _store.Store.CmsDocuments
                .Where(d => d.ParentId != null && d.ParentId == request.ParentDocument?.CMSSpecificID)
                .Where(d => request.RenditionSelection != RenditionSelectionDTO.PDF || string.Equals(d.Document.ContentType, "application/pdf", StringComparison.OrdinalIgnoreCase))
                .Select(d => d.Document).ToList());
        }

        /// <summary>
        /// The archive document, version and object of the CMS document, made on the first registration
        /// (with its content when asked and its attributes on the object).
        /// </summary>
        private object Register(ServiceRequest r)
        {
            var cmsDocument = Body<CMSDocumentDTO>(r);
            var getContent = r.QueryBool("getContent") == true;
            return _store.Locked(() =>
            {
                var key = RegistrationKey(cmsDocument);
                if (_store.Store.CmsRegistrations.TryGetValue(key, out var ids))
                {
                    return ids;
                }

                var document = _store.NewDocument(r.UserId, cmsDocument.Descriptor, cmsDocument.CMSDocTypeID, null);
                var version = _store.NewVersion(r.UserId, document, null, null, cmsDocument.SetCurrentVersion);
                var infoObject = _store.AddObject(r.UserId, version, new SimpleObjectDTO
                {
                    IsVisible = true, RefFile = getContent ? cmsDocument.ContentFile : Path.GetFileName(cmsDocument.ContentFile ?? string.Empty),
                    Attributes = (cmsDocument.Attributes ?? new Dictionary<string, CMSMappedAttributeDTO>()).Select(a => new AttributeDTO { Key = a.Key, Value = a.Value.AttributeValue.ToList() }).ToList()
                });
                ids = new Dictionary<ObjectLevelsEnumDTO, string>
                {
                    [ObjectLevelsEnumDTO.Document] = document.Id,
                    [ObjectLevelsEnumDTO.Version] = version.Id,
                    [ObjectLevelsEnumDTO.Object] = infoObject.Id
                };
                _store.Store.CmsRegistrations[key] = ids;
                return ids;
            });
        }

        private static string RegistrationKey(CMSDocumentDTO document) => document.CMSConfigID + "/" + document.CMSSpecificID;
    }
}
