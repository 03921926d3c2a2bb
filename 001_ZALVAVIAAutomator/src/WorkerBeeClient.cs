/*
 * WCF client for the IWorkerBee contract. RunJob passes a job ID with its string settings, and
 * AbortJob passes an optional user ID and a user name; both are forwarded unchanged over the
 * ClientBase channel, built from configuration or from an explicit binding and address.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace ZALVAVIA.Automator
{
    public class WorkerBeeClient : ClientBase<IWorkerBee>, IWorkerBee
    {
        public WorkerBeeClient() { }

        public WorkerBeeClient(string configurationName) : base(configurationName)
        {
        }

        public WorkerBeeClient(string configurationName, string remoteAddress) : base(configurationName, remoteAddress)
        {
        }

        public WorkerBeeClient(string configurationName, EndpointAddress remoteAddress) : base(configurationName, remoteAddress)
        {
        }

        public WorkerBeeClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public void RunJob(string jobId, Dictionary<string, string> jobSettings)
        {
            Channel.RunJob(jobId, jobSettings);
        }

        public void AbortJob(int? userId, string user)
        {
            Channel.AbortJob(userId, user);
        }
    }
}
