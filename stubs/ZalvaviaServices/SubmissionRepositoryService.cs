// Stand-in for the remote submission repository service.
using System;
using System.Collections.Generic;
using System.Linq;
using Zalvavia.SubmissionRepository.API.Client.v3;

namespace ZalvaviaServices
{
    /// <summary>
    /// Applications and their sequences, seeded from SubmissionRepositoryService.json in the data folder.
    /// </summary>
    public class SubmissionRepositoryService : ServiceModule
    {
        public class Data
        {
            public List<ApplicationDto> Applications { get; set; } = new List<ApplicationDto>();

            public List<SequenceDto> Sequences { get; set; } = new List<SequenceDto>();
        }

        public SubmissionRepositoryService(string dataFolder = null) : base("SubmissionRepositoryService", SubmissionRepositoryClient.JsonSettings)
        {
            Store = LoadData<Data>(dataFolder);
            Route("GET", "api/v3/applications", GetApplications);
            Route("GET", "api/v3/applications/{id}/sequences", GetSequences);
        }

        public Data Store { get; }

        private object GetApplications(ServiceRequest r)
        {
            lock (Store)
            {
                var folder = r.QueryString("applicationNs");
                var applications = Store.Applications.Where(a => folder == null || string.Equals(a.Folder, folder, StringComparison.OrdinalIgnoreCase)).ToList();
                return new ApplicationResultDto { Applications = applications, TotalResults = applications.Count };
            }
        }

        private object GetSequences(ServiceRequest r)
        {
            lock (Store)
            {
                return new SequenceResultDto
                {
                    Sequences = Store.Sequences.Where(s => s.ApplicationId == r["id"]).Select(WithActionsSummary).ToList(),
                    InvalidApp = Store.Applications.All(a => a.Id != r["id"])
                };
            }
        }

        /// <summary>
        /// The service always sends a sequence's actions summary: the one in its data, its missing
        /// parts (and a missing summary) empty.
        /// </summary>
        private static SequenceDto WithActionsSummary(SequenceDto sequence)
        {
            var summary = sequence.ActionsSummary = sequence.ActionsSummary ?? new SequenceActionsSummaryDto();
            summary.ActionStates = summary.ActionStates ?? new Dictionary<string, ActionStateDto>();
            summary.ChildActionStates = summary.ChildActionStates ?? new Dictionary<string, ActionStateDto>();
            summary.RunningActions = summary.RunningActions ?? new List<string>();
            return sequence;
        }
    }
}
