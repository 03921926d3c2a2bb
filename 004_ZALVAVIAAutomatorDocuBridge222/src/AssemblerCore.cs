using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
using Zalvavia.docuBridge.SubmissionService.API.Legacy.v1;
using Zalvavia.JobManagementServices.API.v2;

namespace ZALVAVIA.Automator.DocuBridge222
{
    using System;
    using System.Linq;

    /// <summary>
    /// Provides static methods to convert DTOs to docuBridgeConnector representations.
    /// </summary>
    public static class AssemblerCore
    {
        /// <summary>
        /// Converts a dictionary item dto to docuBridgeConnector representation.
        /// </summary>
        /// <param name="item">The dictionary item dto.</param>
        /// <returns>The docuBridgeConnector dictionary item.</returns>
        public static docuBridge.DictionaryItem FromDTO(this DictionaryItemDTO item)
        {
            return new docuBridge.DictionaryItem { Key = item.Key, Value = item.Value };
        }

        /// <summary>
        /// Converts a docuBridgeConnector pool type to its respective dto.
        /// </summary>
        public static PoolTypeDto ToDTO(this docuBridge.PoolType type)
        {
            // Each pool type maps to the member of the same name; a value outside these four
            // throws rather than being passed through.
            switch (type)
            {
                case docuBridge.PoolType.Import: return PoolTypeDto.Import;
                case docuBridge.PoolType.Publishing: return PoolTypeDto.Publishing;
                case docuBridge.PoolType.Exchange: return PoolTypeDto.Exchange;
                case docuBridge.PoolType.TestPublishing: return PoolTypeDto.TestPublishing;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Converts a pool type dto to its respective docuBridgeConnector representation.
        /// </summary>
        public static docuBridge.PoolType FromDTO(this PoolTypeDto type)
        {
            switch (type)
            {
                case PoolTypeDto.Import: return docuBridge.PoolType.Import;
                case PoolTypeDto.Publishing: return docuBridge.PoolType.Publishing;
                case PoolTypeDto.Exchange: return docuBridge.PoolType.Exchange;
                case PoolTypeDto.TestPublishing: return docuBridge.PoolType.TestPublishing;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Converts a publishing format to its respective dto.
        /// </summary>
        public static PublishingFormatDTO ToDTO(this docuBridge.PublishingFormat format)
        {
            // Parameters are copied into a new dictionary so later changes to either side do not
            // show in the other; a null dictionary stays null.
            return new PublishingFormatDTO
            {
                FormatName = format.FormatName,
                Parameters = format.Parameters != null ? 
                    new System.Collections.Generic.Dictionary<string, string>(format.Parameters) : 
                    null
            };
        }

        #region Zalvavia Base Objects

        /// <summary>
        /// Converts a dvo base dto to docuBridgeConnector dvo object.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Throws if dvo base type unknown/no sub-type found.
        /// </exception>
        public static docuBridge.DVOBase FromDTO(this DVOBaseDTO dto)
        {
            // Dispatches on the runtime type. An InfoObjectDTO subtype that is neither simple
            // object, folder nor search passes this switch and then fails in the info object
            // overload instead.
            switch (dto)
            {
                case DocumentDTO documentDto: return documentDto.FromDTO();
                case VersionDTO versionDto: return versionDto.FromDTO();
                case InfoObjectDTO infoObjectDto: return infoObjectDto.FromDTO();
                default:
                    // A bare DVOBaseDTO or any other unlisted subtype ends here.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Converts a base dvo DTO to its respective docuBridgeConnector representation.
        /// </summary>
        /// <typeparam name="T">The docuBridgeConnector DVO base type.</typeparam>
        private static T SetDVOBaseProperties<T>(this T dvo, DVOBaseDTO dto) where T : docuBridge.DVOBase
        {
            dvo.Id = dto.Id;
            dvo.CreatedBy = dto.CreatedBy;
            dvo.CreateDate = dto.CreateDate;
            dvo.IsLocked = dto.IsLocked;
            dvo.IsVisible = dto.IsVisible;
            dvo.LockDate = dto.LockDate;
            dvo.LockedBy = dto.LockedBy;
            dvo.UpdateDate = dto.UpdateDate;
            dvo.UpdatedBy = dto.UpdatedBy;
            // Select is lazy, so attributes and permissions are converted each time the sequence
            // is enumerated, not here; a bad permission enum value surfaces only on enumeration. A
            // null source stays null.
            dvo.Attributes = dto.Attributes?.Select(a => a.FromDTO());
            dvo.Permissions = dto.Permissions?.Select(p => p.FromDTO());
            // Assigned as is, so both objects share the same id collection.
            dvo.AccessControlListIds = dto.AccessControlListIds;

            return dvo;
        }

        /// <summary>
        /// Converts a document dto to its respective docuBridgeConnector representation.
        /// </summary>
        public static docuBridge.Document FromDTO(this DocumentDTO dto)
        {
            // Object initializer properties are set first, then the base properties;
            // SetDVOBaseProperties returns the same instance typed as Document.
            return new docuBridge.Document
            {
                CurrentVersionId = dto.CurrentVersionId,
                Description = dto.Description,
                Owner = dto.Owner,
                TypeKey = dto.TypeKey,
                Versions = dto.Versions?.Select(v => v.FromDTO())
            }.SetDVOBaseProperties(dto);
        }

        /// <summary>
        /// Converts a version dto to its respective docuBridgeConnector representation.
        /// </summary>
        public static docuBridge.Version FromDTO(this VersionDTO dto)
        {
            return new docuBridge.Version
            {
                CurrentObjectId = dto.CurrentObjectId,
                DocumentId = dto.DocumentId,
                VersionNo = dto.VersionNo,
                InfoObjects = dto.InfoObjects?.Select(i => i.FromDTO())
            }.SetDVOBaseProperties(dto);
        }

        /// <summary>
        /// Converts a info object dto to docuBridgeConnector dvo object.
        /// </summary>
        public static docuBridge.InfoObject FromDTO(this InfoObjectDTO dto)
        {
            // Simple object, folder and search are the only accepted info object kinds; anything
            // else throws.
            switch (dto)
            {
                case SimpleObjectDTO simpleObjectDto: return simpleObjectDto.FromDTO();
                case FolderDTO folderDto: return folderDto.FromDTO();
                case SearchDTO searchDto: return searchDto.FromDTO();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Converts a info object dvo DTO to its respective docuBridgeConnector representation.
        /// </summary>
        /// <typeparam name="T">The docuBridgeConnector DVO base type.</typeparam>
        private static T SetInfoObjectProperties<T>(this T dvo, InfoObjectDTO dto) where T : docuBridge.InfoObject
        {
            // Base properties are copied before the version id so both levels end up filled on the
            // same instance.
            SetDVOBaseProperties(dvo, dto);
            dvo.VersionId = dto.VersionId;

            return dvo;
        }

        /// <summary>
        /// Converts a simple info object dto to its respective docuBridgeConnector representation.
        /// </summary>
        public static docuBridge.SimpleObject FromDTO(this SimpleObjectDTO dto)
        {
            return new docuBridge.SimpleObject
            {
                CheckedOutBy = dto.CheckedOutBy,
                CheckedOutDate = dto.CheckedOutDate,
                RefFile = dto.RefFile,
                Pages = dto.Pages,
                MD5 = dto.MD5,
                FormatVersion = dto.FormatVersion,
                Size = dto.Size,
                Protected = dto.Protected,
                FastWebview = dto.FastWebview
            }.SetInfoObjectProperties(dto);
        }

        /// <summary>
        /// Converts a folder dto to its respective docuBridgeConnector representation.
        /// </summary>
        public static docuBridge.Folder FromDTO(this FolderDTO dto)
        {
            return new docuBridge.Folder
            {
                ContainerId = dto.ContainerId,
                Generation = dto.Generation,
                Format = dto.Format,
                Type = dto.Type,
                IsImported = dto.IsImported,
                ExcludeFromSequencing = dto.ExcludeFromSequencing,
                UseNodeExtensions = dto.UseNodeExtensions,
                IsPlan = dto.IsPlan
            }.SetInfoObjectProperties(dto);
        }
       
        /// <summary>
        /// Converts a search dto to its respective docuBridgeConnector representation.
        /// </summary>
        public static docuBridge.Search FromDTO(this SearchDTO dto)
        {
            return new docuBridge.Search
            {
                Type = dto.Type,
                Criteria = dto.Criteria
            }.SetInfoObjectProperties(dto);
        }

        /// <summary>
        /// Converts a permission dto to its respective docuBridgeConnector representation.
        /// </summary>
        public static docuBridge.Permission FromDTO(this PermissionDTO dto)
        {
            return new docuBridge.Permission
            {
                Id = dto.Id,
                SubjectId = dto.SubjectId,
                SubjectType = dto.SubjectType.FromDTO(),
                Value = dto.Value.FromDTO()
            };
        }

        /// <summary>
        /// Converts a subject type dto to its respective docuBridgeConnector representation.
        /// </summary>
        public static docuBridge.PermissionSubjectType FromDTO(this SubjectType type)
        {
            switch (type)
            {
                case SubjectType.User: return docuBridge.PermissionSubjectType.User;
                case SubjectType.Group: return docuBridge.PermissionSubjectType.Group;
                case SubjectType.Role: return docuBridge.PermissionSubjectType.Role;
                case SubjectType.Any: return docuBridge.PermissionSubjectType.Unknown;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Converts a permissions dto to its respective docuBridgeConnector representation.
        /// </summary>
        public static docuBridge.Permissions FromDTO(this Zalvavia.docuBridge.Permissions permissions)
        {
            // Starts from the zero value, so an input with no flags set, or whose flags have no
            // same-named counterpart, maps to no permissions.
            docuBridge.Permissions mappedPermissions = default;
            // Every defined value is checked, including combined and zero-valued members; a zero
            // member passes HasFlag for any input, so it is tried on every call.
            var dtoPermissions = Enum.GetValues(typeof(Zalvavia.docuBridge.Permissions)).Cast<Zalvavia.docuBridge.Permissions>();
            foreach (var permission in dtoPermissions)
            {
                if (!permissions.HasFlag(permission)) continue;
                // Flags are matched by name, ignoring case, not by numeric value, so the two enums
                // may number their members differently. A name missing on the target side is
                // dropped silently.
                if (Enum.TryParse(permission.ToString(), true, out docuBridge.Permissions docuBridgePermission))
                {
                    // Flags are ORed together, so two source flags mapping onto the same target
                    // flag collapse into one.
                    mappedPermissions |= docuBridgePermission;
                }
            }

            return mappedPermissions;
        }

        /// <summary>
        /// Converts an attribute dto to its respective docuBridgeConnector representation.
        /// </summary>
        public static docuBridge.Attribute FromDTO(this AttributeDTO dto)
        {
            return new docuBridge.Attribute
            {
                Key = dto.Key,
                Value = dto.Value
            };
        }

        /// <summary>
        /// Converts a docuBridgeConnector attribute to its respective dto.
        /// </summary>
        public static AttributeDTO ToDTO(this docuBridge.Attribute attribute)
        {
            return new AttributeDTO
            {
                Key = attribute.Key,
                Value = new System.Collections.Generic.List<object>(attribute.Value ?? Enumerable.Empty<object>())
            };
        }
        #endregion
         

        /// <summary>
        /// Converts a submission import preview dto to its respective docuBridgeConnector representation.
        /// </summary>
        public static docuBridge.SubmissionImportPreview FromDTO(this SubmissionImportPreviewDTO dto)
        {
            return new docuBridge.SubmissionImportPreview
            {
                AttributePresets = dto.AttributePresets?.Select(a => a.FromDTO()).ToList() ?? Enumerable.Empty<docuBridge.Attribute>().ToList(),
                EnforceVersionNo = dto.EnforceVersionNo,
                ErrorMessage = dto.ErrorMessage,
                GeneralFormat = dto.GeneralFormat,
                GeneralVersion = dto.GeneralVersion,
                Path = dto.Path,
                RegionalFormat = dto.RegionalFormat,
                RegionalVersion = dto.RegionalVersion
            };
        }

        /// <summary>
        /// Converts a pool dto to its respective docuBridgeConnector representation.
        /// </summary>
        public static docuBridge.Pool FromDTO(this PoolDTO dto)
        {
            return new docuBridge.Pool
            {
                MaxApplicationFolderLevel = dto.MaxApplicationFolderLevel,
                MinApplicationFolderLevel = dto.MinApplicationFolderLevel,
                Name = dto.Name,
                Path = dto.Path,
                Type = dto.Type.FromDTO()
            };
        }

        /// <summary>
        /// Converts an index file dto to its respective docuBridgeConnector representation.
        /// </summary>
        public static docuBridge.IndexFile FromDTO(this IndexFileDTO dto)
        {
            return new docuBridge.IndexFile
            {
                Format = dto.Format,
                Licensed = dto.Licensed,
                MD5 = dto.MD5,
                Path = dto.Path
            };
        }
        
        /// <summary>
        /// Converts an job info type dto to its respective docuBridgeConnector representation.
        /// </summary>
        public static docuBridge.LogInfoType FromDTO(this ActivityLogLevelDto type)
        {
            // Log levels map one to one (Debug to Trace, the others by name); an undefined level throws
            // ArgumentOutOfRangeException while building the log entry.
            switch (type)
            {
                case ActivityLogLevelDto.Debug: return docuBridge.LogInfoType.Trace;
                case ActivityLogLevelDto.Info: return docuBridge.LogInfoType.Info;
                case ActivityLogLevelDto.Warning: return docuBridge.LogInfoType.Warning;
                case ActivityLogLevelDto.Error: return docuBridge.LogInfoType.Error;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Converts an job log entry dto to its respective docuBridgeConnector representation.
        /// </summary>
        public static docuBridge.JobLogEntry FromDTO(this ActivityLogEntryDto dto)
        {
            return new docuBridge.JobLogEntry
            {
                ActivityCatalog = dto.ActivityCatalog,
                ActivityId = dto.ActivityId,
                ActivityType = dto.ActivityType,
                Error = dto.Error,
                InfoType = dto.Level.FromDTO(),
                Link = dto.Link,
                Message = dto.Message,
                TimeStamp = dto.TimeStamp
            };
        }
    }
}
