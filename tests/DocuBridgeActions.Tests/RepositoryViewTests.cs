using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Connector.Tests;
using Xunit;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
using Zalvavia.SubmissionRepository.API.Client.v3;
using ZalvaviaServices;
using static Enterprise.Tests.DocuBridgeHost;

namespace Enterprise.Tests
{
    /// <summary>
    /// 049's views of an application in the stand-in: its sequences as the repository service
    /// sends them, and the current view named by the code lists shipped in config/.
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
            var repository = (SubmissionRepositoryService)_f.Host.Modules.Single(m => m is SubmissionRepositoryService);
            lock (repository.Store)
            {
                repository.Store.Applications.Add(new ApplicationDto { Id = "A5", Folder = "app-5" });
                repository.Store.Sequences.Add(new SequenceDto { ApplicationId = "A5", Folder = "0000", IsMaster = true });
            }

            var engine = Run(Rule("S1", "{429FCA29-98DD-47B3-B7B7-A445BA91AB9A}", Service, "application_folder_name", "app-5", "save_result_to_var", "r_sequences"));

            Assert.True(engine.Findings() == "", engine.Findings());
            Assert.Equal("<root><sequence is_master=\"True\" grouped_folder=\"\">0000</sequence></root>", engine.Xml("r_sequences"));
        }

        [Fact]
        public void CurrentViewNamesSectionAndFileTagFromTheShippedCodeLists()
        {
            // in the archive, sequence 0000 of app-1 holds a study with its dataset
            _f.Store.Locked(() =>
            {
                var nodes = _f.Store.Store.Containers["D1"];
                nodes.Add(new DocuBridgeStore.ContainerNode { Id = "N80", XId = @"0000\ectd:ectd\stf-8", CodePath = "m5-3-5-1" });
                nodes.Add(new DocuBridgeStore.ContainerNode { Id = "N81", ParentId = "N80", XId = @"0000\ectd:ectd\stf-8\stf-8", CodePath = "ectd:ectd#3.2/m5-3-5-1/ectd:study", Attributes = { new AttributeDTO { Key = "4C4", Value = new List<object> { "STUDY-8" } } } });
                nodes.Add(new DocuBridgeStore.ContainerNode { Id = "N82", ParentId = "N80", XId = @"0000\ectd:ectd\stf-8\dm", CodePath = "ectd:study#2.2/data-tabulation-dataset-sdtm", Description = "Demographics", ReferencedFile = @"app-1\0000::\m5\dm.xpt" });
                return nodes;
            });
            // the local application: sequence 0001 replaces the study of 0000
            var application = Path.Combine(_f.Root, "view", "app-1");
            Directory.CreateDirectory(Path.Combine(application, "0001"));
            File.WriteAllText(Path.Combine(application, "0001", "index.xml"),
                "<ectd:ectd xmlns:ectd='http://www.ich.org/ectd' xmlns:xlink='http://www.w3.org/1999/xlink' dtd-version='3.2'><m5-clinical-study-reports><m5-3-clinical-study-reports><m5-3-5-reports-of-efficacy-and-safety-studies>" +
                "<m5-3-5-1-study-reports-of-controlled-clinical-studies-pertinent-to-the-claimed-indication><leaf ID='stf-8' operation='replace' modified-file='../0000/index.xml#stf-8' xlink:href='m5/stf-8.xml'/>" +
                "</m5-3-5-1-study-reports-of-controlled-clinical-studies-pertinent-to-the-claimed-indication></m5-3-5-reports-of-efficacy-and-safety-studies></m5-3-clinical-study-reports></m5-clinical-study-reports></ectd:ectd>");
            // the engine's configuration is a copy made once per run: the shipped code lists, as another test may write its own
            foreach (var list in new[] { "ectd_3.2.xml", "study_2.2.xml" })
                File.Copy(Path.Combine(ConnectorFixture.RepoRoot, "config", "Repositories", "docuBridge", list), Path.Combine(EngineTestHost.ConfigPath, "Repositories", "docuBridge", list), true);

            var engine = Run(Rule("V1", "{5F9BA025-0272-446F-9FDF-34B52B9484C7}", Service, "app_name", "app-1", "sequence", "0001", "stf_leaf_ids", "stf-8", "save_result_to_var", "r_view"), application, "0001");

            Assert.True(engine.Findings() == "", engine.Findings());
            var view = new XmlDocument();
            view.LoadXml(engine.Xml("r_view"));
            var study = view.SelectSingleNode("/root/document/study");
            Assert.Equal(("STUDY-8", "m5-3-5-1-study-reports-of-controlled-clinical-studies-pertinent-to-the-claimed-indication", "data-tabulation-dataset-sdtm"),
                (study["study-id"].InnerText, study["section"].InnerText, study["file-tag"].InnerText));
        }
    }
}
