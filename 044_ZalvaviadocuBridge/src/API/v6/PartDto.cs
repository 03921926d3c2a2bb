/*
 * Outline item for a part, adding container id and title plus initial and restricted flags.
 */
namespace Zalvavia.docuBridge.API.v6
{
    public class PartDto : OutlineItemDto
    {
        public string ContainerId { get; set; }
        public string ContainerTitle { get; set; }
        public bool IsInitial { get; set; }
        public bool IsRestricted { get; set; }
    }
}
