namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Client of the workflow services, as the Foundation connector gives it
    /// (FoundationClientHelper.Get); the cmdlet Get-WorkflowService hands it to scripts.
    /// </summary>
    public interface IWorkflowServicesClient
    {
    }
}
