/*
 * Defines PowerShell cmdlets that give a running script the automator's service clients as
 * pipeline objects. Get-WorkflowService writes the client returned by FoundationClientHelper.Get
 * for IWorkflowServicesClient. Get-eValidatorContainerListenerService and
 * Get-WorkflowEngineListenerService share one body: each builds a listener proxy from ListenerId
 * through Extension.CreateListenerProxy. If that throws, they log the exception and write null.
 */
using System;
using Common.Logging;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.Automator.Models;

namespace ZALVAVIA.Automator
{
    [System.Management.Automation.Cmdlet(System.Management.Automation.VerbsCommon.Get, "WorkflowService")]
    public class GetWorkflowServiceClient : System.Management.Automation.Cmdlet
    {
        [System.Management.Automation.Parameter(Mandatory = false, Position = 1)]
        public string ServiceInstanceName { get; set; }

        protected override void EndProcessing()
        {
            // Passing true to WriteObject enumerates a collection result, writing its items one by
            // one instead of the collection as a single object.
            WriteObject(FoundationClientHelper.Get<IWorkflowServicesClient>(),true);
        }
    }

    [System.Management.Automation.Cmdlet(System.Management.Automation.VerbsCommon.Get, "eValidatorContainerListenerService")]
    public class GetContainerListenerService : System.Management.Automation.Cmdlet
    {
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<GetContainerListenerService>);
        private static ILog Logger => LoggerLazy.Value;

        [System.Management.Automation.Parameter(Mandatory = false, Position = 1)]
        public string ListenerId { get; set; }

        protected override void EndProcessing()
        {
            WriteObject(this.SetProxy(),true);
        }

        /// <summary>
        /// Returns null rather than throwing when the proxy cannot be created. ListenerId may be
        /// null, because the parameter is optional.
        /// </summary>
        public IWorkflowEngineListener SetProxy()
        {
            try
            {
                var client = Extension.CreateListenerProxy(ListenerId);
                return client;
            }
            catch (Exception er)
            {
                Logger.Error($"Could not create proxy for WorkflowEngine (Listener)", er);
                return null;
            }
        }
    }

    [System.Management.Automation.Cmdlet(System.Management.Automation.VerbsCommon.Get, "WorkflowEngineListenerService")]
    public class GetWorkflowEngineListenerClient : System.Management.Automation.Cmdlet
    {
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<GetWorkflowEngineListenerClient>);
        private static ILog Logger => LoggerLazy.Value;

        [System.Management.Automation.Parameter(Mandatory = false, Position = 1)]
        public string ListenerId { get; set; }

        protected override void EndProcessing()
        {
            WriteObject(this.SetProxy(),true);
        }

        /// <summary>
        /// Same as GetContainerListenerService.SetProxy, with errors logged under this cmdlet's own
        /// logger.
        /// </summary>
        public IWorkflowEngineListener SetProxy()
        {
            try
            {
                var client = Extension.CreateListenerProxy(ListenerId);
                return client;
            }
            catch (Exception er)
            {
                Logger.Error($"Could not create proxy for WorkflowEngine (Listener)", er);
                return null;
            }
        }
    }
}
