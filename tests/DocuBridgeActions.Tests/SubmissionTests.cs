using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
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
    /// The docuBridge actions on submissions: import, exchange, publish and the info queries.
    /// </summary>
    [Collection("docubridge")]
    public class SubmissionTests
    {
        private readonly ConnectorFixture _f;

        public SubmissionTests(ConnectorFixture fixture)
        {
            _f = fixture;
        }

        private static XmlDocument Load(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        [Fact]
        public void ImportApplication_CheckInFile_AndAutoCompilationIntoTheImportedSequence()
        {
            var letter = Path.Combine(_f.Root, "annex.pdf");
            File.WriteAllText(letter, ConnectorFixture.Pdf);
            var cmsParams = Path.Combine(_f.Root, "cms.xml");
            File.WriteAllText(cmsParams, "<items><item key='objectid'>O8</item></items>");
            var dobParams = Path.Combine(_f.Root, "dob.xml");
            File.WriteAllText(dobParams, @"<items><item key='node'>0000\cover</item></items>");

            // the application folder in the form the code maps onto the pool path (Windows separator)
            var engine = Run(
                Rule("I1", "{FEE6A2D3-3185-4F16-B33D-0E74DDB19890}", Service, "application_path", Path.Combine(_f.Pools, "incoming") + @"\app-2", "set_as_current_version", "true", "save_docubridge_jobid_to", "r_import_job", "save_job_result_to_var", "r_import_result") +
                Rule("I2", "{AB36DF8E-788F-48E3-BBCB-63061761A765}", Service, "file_path", letter, "document_type", "LETTER", "version", "1", "description", "Annex", "set_current_version", "true", "save_document_id_to", "r_annex", "save_object_id_to", "r_annex_object") +
                Rule("I3", "{C5665257-37CD-445F-9B60-9D0BF7CF6CEC}", Service, "application", "app-2", "sequence", "0000", "save_folder_id_to", "r_folder") +
                Rule("I4", "{16FAA674-009A-4CC9-9F09-ED79897D76C3}", Service, "cms_type", "dob", "cms_specific_params", cmsParams, "docubridge_specific_params", dobParams, "dvo_folder_id", "{{r_folder}}", "operation", "Auto", "save_result_to", "r_assigned"));

            Assert.True(engine.Findings() == "", engine.Findings());
            var job = Load(engine.Xml("r_import_result")).DocumentElement;
            Assert.Equal((engine.Var("r_import_job"), "Completed", "app-2/0000"), (job["JobId"].InnerText, job["State"].InnerText, job.SelectSingleNode("setting[@name='imported']").InnerText));
            Assert.Equal(("Annex", "LETTER"), (((DocumentDTO)_f.Store.Find(engine.Var("r_annex"))).Description, ((DocumentDTO)_f.Store.Find(engine.Var("r_annex"))).TypeKey));
            Assert.Equal(ConnectorFixture.Pdf, Encoding.ASCII.GetString(_f.Store.Content[((SimpleObjectDTO)_f.Store.Find(engine.Var("r_annex_object"))).RefFile]));
            var result = (XmlElement)Load(engine.Xml("r_assigned")).SelectSingleNode("/results/result");
            Assert.Equal(("O8", "New", @"0000\cover"), (result.GetAttribute("objectid"), result.GetAttribute("operation_result"), result.GetAttribute("id_path")));
            var document = _f.Store.DocumentOf(_f.Store.Find(engine.Var("r_folder")));
            Assert.Equal("O8", _f.Store.Store.Containers[document.Id].Single(n => n.XId == @"0000\cover").ObjectId);
        }

        [Fact]
        public void ExchangeExport_ThenExchangeImportOfThePackage()
        {
            var engine = Run(
                Rule("X1", "{A8142863-0BF4-40E4-B2B5-6B5DB03821D3}", Service, "pool_name", "exchange", "package_name", "app-1.zip", "folder_ids", "O5", "save_docubridge_jobid_to", "r_export_job") +
                Rule("X2", "{8CDB3EB1-7DBB-4319-991E-A7C0A7B94011}", Service, "pool_name", "exchange", "package_name", "app-1.zip", "save_docubridge_jobid_to", "r_import_job", "save_success_to", "r_imported"));

            Assert.True(engine.Findings() == "", engine.Findings());
            Assert.True(File.Exists(Path.Combine(_f.Pools, "exchange", "app-1.zip")));
            Assert.Equal("True", engine.Var("r_imported"));
            var copies = _f.Store.Store.Documents.Where(d => d.Description == "app-1" && d.Id != "D1").ToList();
            Assert.Equal("0001", copies.Single().Versions.Single().VersionNo);
        }

        [Fact]
        public void Publish_WritesTheApplicationsContentToThePool()
        {
            _f.Store.Locked(() => _f.Store.Content["D1/0001/m1/us/cover.pdf"] = Encoding.ASCII.GetBytes(ConnectorFixture.Pdf));

            var engine = Run(
                Rule("P1", "{DEA09E0E-D1DE-4718-BB49-4552D60200E7}", Service, "pool_type", "Publishing", "pool_name", "outgoing", "application_name", "app-1", "folder_id", "D1", "format", "eCTD", "named_param_validate", "validate=true", "save_docubridge_jobid_to", "r_publish_job", "save_success_to", "r_published"));

            Assert.True(engine.Findings() == "", engine.Findings());
            Assert.Equal("True", engine.Var("r_published"));
            Assert.Equal(ConnectorFixture.Pdf, File.ReadAllText(Path.Combine(_f.Pools, "outgoing", "app-1", "0001", "m1", "us", "cover.pdf")));
            Assert.Contains(_f.Store.Jobs.Store.Jobs, j => j.Id == engine.Var("r_publish_job") && j.JobType == "Publish");
        }
    }
}
