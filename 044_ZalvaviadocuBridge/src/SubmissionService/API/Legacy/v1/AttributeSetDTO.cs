/*
 * One attribute set with an id, a type name, a disabled flag and its attributes.
 */
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
using System.Collections.Generic;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class AttributeSetDTO
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public bool IsDisabled { get; set; }
        /// <summary>
        /// Keeps the given sequence reference as is, and null reads back as an empty array.
        /// </summary>
        public IEnumerable<AttributeDTO> Attributes
        {
            get { return _Attributes ?? System.Array.Empty<AttributeDTO>(); }
            set { _Attributes = value; }
        }
        private IEnumerable<AttributeDTO> _Attributes;
    }
}
