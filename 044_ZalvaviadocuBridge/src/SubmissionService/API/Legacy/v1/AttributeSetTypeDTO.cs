/*
 * Defines a kind of attribute set: its type name, MinOccurs and MaxOccurs counts, the keys of the
 * unique and descriptor attributes, the attribute types it defines and a description.
 */
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
using System.Collections.Generic;
using System.Linq;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class AttributeSetTypeDTO
    {
        public string Type { get; set; }
        public int MinOccurs { get; set; }
        public int MaxOccurs { get; set; }
        public string UniqueAttributeKey { get; set; }
        public string DescriptorKey { get; set; }
        public AttributeTypeDTO[] DefinedAttributes { get; set; }

        private string[] _dependencies;
        /// <summary>
        /// Copied to an array on set, and null reads back as empty.
        /// </summary>
        public IEnumerable<string> Dependencies
        {
            get { return _dependencies ?? System.Array.Empty<string>(); }
            set { _dependencies = value?.ToArray(); }
        }
        public string Description { get; set; }
    }
}
