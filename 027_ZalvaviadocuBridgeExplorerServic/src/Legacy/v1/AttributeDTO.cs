/*
 * Plain data shapes for object attributes, permissions and attribute types, with no behaviour of
 * their own.
 */
using System.Collections.Generic;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class AttributeDTO
    {
        public string Key { get; set; }
        /// <summary>
        /// Every attribute holds a list of values, even a single-valued one; ValueOf reads only the
        /// first entry.
        /// </summary>
        public List<object> Value { get; set; }
    }

    public class PermissionDTO
    {
        public string Id { get; set; }
        public SubjectType SubjectType { get; set; }
        public int SubjectId { get; set; }
        public Zalvavia.docuBridge.Permissions Value { get; set; }
    }

    public class AttributeTypeDTO
    {
        public string Key { get; set; }
        public bool ShowInOutline { get; set; }
    }

    public class AccessControlListDTO
    {
    }

    public class NamedPermissionDTO
    {
    }

    public class DocumentTypeDTO
    {
    }
}
