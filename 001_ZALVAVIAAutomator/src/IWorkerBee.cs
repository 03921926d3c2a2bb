using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// The entry point for Job Management Service - WCF for Worker Bees, one InstanceContextMode.Single service per bee.
    /// </summary>
    [ServiceKnownType(typeof(Int32))]
    [ServiceKnownType(typeof(Int64))]
    [ServiceKnownType(typeof(Double))]
    [ServiceKnownType(typeof(Boolean))]
    [ServiceKnownType(typeof(String))]
    [ServiceContract]
    public interface IWorkerBee
    {
        /// <summary>
        /// Entry point for Worker Bee, even when the manager is just a simple and stupid process here.
        /// </summary>
        /// <param name="jobId">Unique ID of job, usually assigned on job creation.</param>
        /// <param name="jobSettings">Dictionary with parameters and states of a job.</param>
        [OperationContract]
        void RunJob(string jobId, Dictionary<string, string> jobSettings);

        /// <summary>
        /// Not supported now. Probably will be obsolete.
        /// </summary>
        /// <param name="userId">User ID - only the same user could abort it's own job.</param>
        /// <param name="user">User name - only the same user could abort it's own job.</param>
        [OperationContract]
        void AbortJob(int? userId, string user);
    }
}
