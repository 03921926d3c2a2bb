/*
 * Reports where an object is used: the object id, a Limited flag and details that each pair a part
 * with a branch of titled nodes. The collection properties copy what is assigned into private
 * arrays and return an empty array when none is set.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zalvavia.docuBridge.API.v6
{
    public class ObjectUsageDetailDto
    {
        public ObjectUsagePartDto Part { get; set; }
        public ObjectUsageNodeDto[] Branch { get; set; }
    }

    public class ObjectUsageDto
    {
        private ObjectUsageDetailDto[] _details;

        public string ObjectId { get; set; }
        public bool Limited { get; set; }

        public IEnumerable<ObjectUsageDetailDto> Details
        {
            get => _details ?? new ObjectUsageDetailDto[0];
            // ToArray copies the assigned sequence, so later changes to the caller's list are not
            // seen here; assigning null makes the getter return a new empty array.
            set => _details = value?.ToArray();
        }
    }

    public class ObjectUsageNodeDto
    {
        private AttributeBaseDto[] _titleAttributes;

        public string Id { get; set; }
        public int Generation { get; set; }
        public string Title { get; set; }

        public IEnumerable<AttributeBaseDto> TitleAttributes
        {
            get => _titleAttributes ?? new AttributeBaseDto[0];
            set => _titleAttributes = value?.ToArray();
        }
    }

    public class ObjectUsagePartDto
    {
        public string Id { get; set; }
        public string ContainerId { get; set; }

        public string ContainerDescription { get; set; }

        public string Sequence { get; set; }
        public bool? IsGroupMaster { get; set; }
        public bool IsActivity { get; set; }
    }
}
