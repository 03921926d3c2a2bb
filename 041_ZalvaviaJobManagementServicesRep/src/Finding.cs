/*
 * Holds one finding. Its Count is summed into the owning FindingGroup's FindingCount, which
 * decides that group's ResultSeverity.
 */
namespace Zalvavia.JobManagementServices.Report.Contracts.v1
{
    public class Finding
    {
        public long FindingGroupIdFk { get; set; } 
        public long Id { get; set; } 
        public string Subject { get; set; } 
        public string SubjectCode { get; set; } 
        public string ItemType { get; set; } 
        public string ItemId { get; set; } 
        public string Detail { get; set; } 
        public int Count { get; set; } 
    }
}
