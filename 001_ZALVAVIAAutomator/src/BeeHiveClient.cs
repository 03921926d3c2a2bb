/*
 * Exposes the IBeeHive service contract as a WCF client. Each method forwards its arguments
 * unchanged to the channel that ClientBase builds, either from the chosen endpoint configuration
 * or from an explicit binding and address, and returns whatever the service returns. The calls
 * cover a job's life cycle: fetching the job and checking the connection, then progress, status,
 * error, profile and result reports, and finally announcing departure with GoodBye.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace ZALVAVIA.Automator
{
    public class BeeHiveClient : ClientBase<IBeeHive>, IBeeHive
    {
        public BeeHiveClient() { }

        /// <summary>
        /// configurationName selects a named client endpoint from the application's configuration.
        /// The overloads that also take an address keep that endpoint's binding but replace its
        /// configured address.
        /// </summary>
        public BeeHiveClient(string configurationName) : base(configurationName)
        {
        }

        public BeeHiveClient(string configurationName, string remoteAddress) : base(configurationName, remoteAddress)
        {
        }

        public BeeHiveClient(string configurationName, EndpointAddress remoteAddress) : base(configurationName, remoteAddress)
        {
        }

        public BeeHiveClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public void ReportProgress(string jobId, string progress)
        {
            Channel.ReportProgress(jobId, progress);
        }

        public void ReportResult(string jobId, string result, string resultL10N, string report, string reportZip, string snapshotGuid)
        {
            Channel.ReportResult(jobId, result, resultL10N, report, reportZip, snapshotGuid);
        }

        public void ReportJobStatus(string jobId, string status, string value)
        {
            Channel.ReportJobStatus(jobId, status, value);
        }

        public void ReportError(string jobId, string error, bool addAsComment = false)
        {
            Channel.ReportError(jobId, error, addAsComment);
        }

        public void ReportTriggeredProfile(string jobId, string profile, string desc)
        {
            Channel.ReportTriggeredProfile(jobId, profile, desc);
        }

        public Dictionary<string, string> GetJob(string jobId)
        {
            return Channel.GetJob(jobId);
        }

        public string CheckConnection(string beeId, int beeProcessId, string jobId)
        {
            return Channel.CheckConnection(beeId, beeProcessId, jobId);
        }

        public void GoodBye(string beeId)
        {
            Channel.GoodBye(beeId);
        }
    }
}
