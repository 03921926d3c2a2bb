/*
 * Get-BatchService cmdlet: at the end of the pipeline it writes the job management services client
 * from FoundationClientHelper, enumerating it if it is a collection.
 */
using System.Management.Automation;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.Automator
{
    [Cmdlet(VerbsCommon.Get, "BatchService")]
    public class GetBatchService : Cmdlet
    {
        [Parameter(Mandatory = false, Position = 1)]
        public string ServiceInstanceName { get; set; }

        protected override void EndProcessing()
        {
            WriteObject(FoundationClientHelper.Get<IJobManagementServicesClient>(), true);
        }
    }

}
