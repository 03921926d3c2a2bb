/*
 * Contract for recording a job's result or status by job id, and for clearing a job's cache.
 */
using System.Collections.Generic;

namespace ZALVAVIA.Automator
{
    public interface IChannel
    {
        void UpdateJobResult(string jobId, Dictionary<string, string> jobSettings, string result);
        void UpdateJobResult(string jobId, string sessionId, string status);
        void ClearCache(string jobId);
    }
}
