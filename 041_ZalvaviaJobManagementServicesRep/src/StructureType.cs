/*
 * Two values, Check (0) and Group (1), telling a check apart from a group.
 */
namespace Zalvavia.JobManagementServices.Report.Contracts.v1
{
    public enum StructureType
    {
        Check,
        Group
    }
}
