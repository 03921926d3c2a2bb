/*
 * Describes a view: delta flag, app view and node filter names, and activity scoping.
 */
namespace Zalvavia.docuBridge.API.v6
{
    public class ViewDescriptorDto
    {
        public bool Delta { get; set; }
        public string Appview { get; set; }
        public string Nodefilter { get; set; }
        public bool ScopeToActivity { get; set; }
    }
}
