/*
 * Reports an auto-assign outcome for one object: node id, id path, operation result and the name
 * of the applied rule.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;

    public class AutoAssignResultDTO
    {
        public string ObjectId { get; set; }
        public string NodeId { get; set; }
        public string[] IdPath { get; set; }
        public AutoAssignOperationResult OperationResult { get; set; }
        public string RuleApplied { get; set; }
    }
}
