/*
 * Adds application A5 (folder app-5) with one master sequence 0000 to the fixture's submission
 * repository service. It then runs one rule that lists the sequences of app-5 and compares the XML
 * it saved.
 */
using System.Linq;
using Connector.Tests;
using Xunit;
using Zalvavia.SubmissionRepository.API.Client.v3;
using ZalvaviaServices;
using static Enterprise.Tests.DocuBridgeHost;

namespace Enterprise.Tests
{
    /// <summary>
    /// 049's view of an application in the stand-in: its sequences as the repository service
    /// sends them.
    /// </summary>
    [Collection("docubridge")]
    public class RepositoryViewTests
    {
        private readonly ConnectorFixture _f;

        public RepositoryViewTests(ConnectorFixture fixture)
        {
            _f = fixture;
        }

        [Fact]
        public void SequencesOfAnApplicationAreListed()
        {
            // Single finds the one repository service among the host's modules and throws if there
            // is none or more than one.
            var repository = (SubmissionRepositoryService)_f.Host.Modules.Single(m => m is SubmissionRepositoryService);
            // Both additions happen while the store object is locked, so they never interleave
            // with other code that locks it.
            lock (repository.Store)
            {
                repository.Store.Applications.Add(new ApplicationDto { Id = "A5", Folder = "app-5" });
                repository.Store.Sequences.Add(new SequenceDto { ApplicationId = "A5", Folder = "0000", IsMaster = true });
            }

            var engine = Run(Rule("S1", "{429FCA29-98DD-47B3-B7B7-A445BA91AB9A}", Service, "application_folder_name", "app-5", "save_result_to_var", "r_sequences"));

            Assert.True(engine.Findings() == "", engine.Findings());
            // Xml follows r_sequences to the variable holding the list. IsMaster shows as
            // is_master="True", and grouped_folder is empty because none was set.
            Assert.Equal("<root><sequence is_master=\"True\" grouped_folder=\"\">0000</sequence></root>", engine.Xml("r_sequences"));
        }
    }
}
