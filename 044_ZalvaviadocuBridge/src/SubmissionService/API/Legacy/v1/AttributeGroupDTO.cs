/*
 * Groups attribute types with their attribute values under a description and an edit flag, as one
 * kind of item inside an attribute pack.
 */
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
using System.Collections.Generic;
using System.Linq;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class AttributeGroupDTO : AttributePackItemDTO
    {
        public AttributeTypeDTO[] Types { get; set; }
        public AttributeDTO[] Items { get; set; }
        public string Description { get; set; }
        public bool AllowEdit { get; set; }
        private string[] _dependencies;
        /// <summary>
        /// Stores a copied array, and a null value reads back as empty.
        /// </summary>
        public IEnumerable<string> Dependencies
        {
            get { return _dependencies ?? System.Array.Empty<string>(); }
            set { _dependencies = value?.ToArray(); }
        }
    }
}
