/*
 * Runs docuBridge rules through DocuBridgeHost.Run and checks what they leave behind. Rule takes a
 * rule name, a type id, the service, and then alternating parameter names and values. The rules
 * are joined and run in order, and later rules can read earlier results through {{variable}}
 * placeholders. Each test first asserts that the engine produced no findings, passing the findings
 * as the message so that a failure shows them. It then reads saved variables with Var or Xml and
 * checks the fixture's store, job list and pool folders. Changes made to the fixture's store
 * persist for later tests in the collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using Connector.Tests;
using Newtonsoft.Json;
using Xunit;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
using Zalvavia.docuBridge.SubmissionService.API.Legacy.v1;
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

        /// <summary>
        /// Parses the XML text saved in an engine variable; LoadXml throws on malformed text.
        /// </summary>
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
            // The CMS parameters name the object O8 to be placed.
            File.WriteAllText(cmsParams, "<items><item key='objectid'>O8</item></items>");
            var dobParams = Path.Combine(_f.Root, "dob.xml");
            // The docuBridge parameters name the target node 0000\cover in the imported sequence.
            File.WriteAllText(dobParams, @"<items><item key='node'>0000\cover</item></items>");

            // the application folder in the form the code maps onto the pool path (Windows separator)
            var engine = Run(
                Rule("I1", "{FEE6A2D3-3185-4F16-B33D-0E74DDB19890}", Service, "application_path", Path.Combine(_f.Pools, "incoming") + @"\app-2", "set_as_current_version", "true", "save_docubridge_jobid_to", "r_import_job", "save_job_result_to_var", "r_import_result") +
                Rule("I2", "{AB36DF8E-788F-48E3-BBCB-63061761A765}", Service, "file_path", letter, "document_type", "LETTER", "version", "1", "description", "Annex", "set_current_version", "true", "save_document_id_to", "r_annex", "save_object_id_to", "r_annex_object") +
                Rule("I3", "{C5665257-37CD-445F-9B60-9D0BF7CF6CEC}", Service, "application", "app-2", "sequence", "0000", "save_folder_id_to", "r_folder") +
                Rule("I4", "{16FAA674-009A-4CC9-9F09-ED79897D76C3}", Service, "cms_type", "dob", "cms_specific_params", cmsParams, "docubridge_specific_params", dobParams, "dvo_folder_id", "{{r_folder}}", "operation", "Auto", "save_result_to", "r_assigned"));

            Assert.True(engine.Findings() == "", engine.Findings());
            var job = Load(engine.Xml("r_import_result")).DocumentElement;
            // The result XML repeats the saved job id, reports the job as completed and names the
            // imported path.
            Assert.Equal((engine.Var("r_import_job"), "Completed", "app-2/0000"), (job["JobId"].InnerText, job["State"].InnerText, job.SelectSingleNode("setting[@name='imported']").InnerText));
            Assert.Equal(("Annex", "LETTER"), (((DocumentDTO)_f.Store.Find(engine.Var("r_annex"))).Description, ((DocumentDTO)_f.Store.Find(engine.Var("r_annex"))).TypeKey));
            // The stored content is keyed by the object's RefFile and holds the annex bytes.
            Assert.Equal(ConnectorFixture.Pdf, Encoding.ASCII.GetString(_f.Store.Content[((SimpleObjectDTO)_f.Store.Find(engine.Var("r_annex_object"))).RefFile]));
            var result = (XmlElement)Load(engine.Xml("r_assigned")).SelectSingleNode("/results/result");
            // O8 was new to the node, so the result reports New along with the node's id path.
            Assert.Equal(("O8", "New", @"0000\cover"), (result.GetAttribute("objectid"), result.GetAttribute("operation_result"), result.GetAttribute("id_path")));
            var document = _f.Store.DocumentOf(_f.Store.Find(engine.Var("r_folder")));
            // Node 0000\cover in the folder's document now points at O8; I4 could only find the
            // folder because I3 ran first and saved r_folder.
            Assert.Equal("O8", _f.Store.Store.Containers[document.Id].Single(n => n.XId == @"0000\cover").ObjectId);
        }

        [Fact]
        public void ImportTest_OfListedSequences_InAnApplicationPathWrittenInOtherCaseThanThePool()
        {
            // The pool folder is written with a capital letter while the pool is named incoming;
            // in test mode the test passes as long as no findings arise.
            var engine = Run(
                Rule("I5", "{FEE6A2D3-3185-4F16-B33D-0E74DDB19890}", Service, "application_path", Path.Combine(_f.Pools, "Incoming") + @"\app-2", "application_sequences", "0000", "is_test_mode", "true", "save_success_to", "r_importable"));

            Assert.True(engine.Findings() == "", engine.Findings());
        }

        [Fact]
        public void ExchangeExport_ThenExchangeImportOfThePackage()
        {
            // an application of its own, so that its copy stays out of the other tests' way
            var folder = _f.Store.Locked(() =>
            {
                // Created under the store's lock, as the store is shared with other tests.
                var document = _f.Store.NewDocument(5, "app-3", "eCTD", new[] { new AttributeDTO { Key = "XAF", Value = new List<object> { "APP-3" } } });
                // A version 0000 set as current, holding one folder whose container is the new
                // document; the folder id is what X1 exports.
                return _f.Store.AddObject(5, _f.Store.NewVersion(5, document, "0000", null, true), new FolderDTO { ContainerId = document.Id, Generation = 0 }).Id;
            });

            var engine = Run(
                Rule("X1", "{A8142863-0BF4-40E4-B2B5-6B5DB03821D3}", Service, "pool_name", "exchange", "package_name", "app-3.zip", "folder_ids", folder, "save_docubridge_jobid_to", "r_export_job") +
                Rule("X2", "{8CDB3EB1-7DBB-4319-991E-A7C0A7B94011}", Service, "pool_name", "exchange", "package_name", "app-3.zip", "save_docubridge_jobid_to", "r_import_job", "save_success_to", "r_imported"));

            Assert.True(engine.Findings() == "", engine.Findings());
            Assert.True(File.Exists(Path.Combine(_f.Pools, "exchange", "app-3.zip")));
            Assert.Equal("True", engine.Var("r_imported"));
            // The second document described as app-3 is the copy that X2 imported, so this depends
            // on the store keeping insertion order.
            var copy = _f.Store.Store.Documents.Where(d => d.Description == "app-3").ElementAt(1);
            Assert.Equal(("0000", "FolderDTO"), (copy.Versions.Single().VersionNo, copy.Versions.Single().InfoObjects.Single().GetType().Name));
            // Both jobs must exist with these types, in store order.
            Assert.Equal(new[] { "ExchangeExport", "ExchangeImport" }, _f.Store.Jobs.Store.Jobs.Where(j => j.Id == engine.Var("r_export_job") || j.Id == engine.Var("r_import_job")).Select(j => j.JobType));
        }

        [Fact]
        public void Publish_WritesTheApplicationsContentToThePool()
        {
            // The content key follows the document, sequence and file path that publishing copies
            // into the pool.
            _f.Store.Locked(() => _f.Store.Content["D1/0001/m1/us/cover.pdf"] = Encoding.ASCII.GetBytes(ConnectorFixture.Pdf));

            var engine = Run(
                Rule("P1", "{DEA09E0E-D1DE-4718-BB49-4552D60200E7}", Service, "pool_type", "Publishing", "pool_name", "outgoing", "application_name", "app-1", "folder_id", "D1", "format", "eCTD", "named_param_validate", "validate=true", "save_docubridge_jobid_to", "r_publish_job", "save_success_to", "r_published"));

            Assert.True(engine.Findings() == "", engine.Findings());
            Assert.Equal("True", engine.Var("r_published"));
            // The file lands under the pool, application and sequence with the same relative path.
            Assert.Equal(ConnectorFixture.Pdf, File.ReadAllText(Path.Combine(_f.Pools, "outgoing", "app-1", "0001", "m1", "us", "cover.pdf")));
            Assert.Contains(_f.Store.Jobs.Store.Jobs, j => j.Id == engine.Var("r_publish_job") && j.JobType == "Publish");
        }

        [Fact]
        public void Publish_SendsNoConnectionCredentialsAsPublishParameters()
        {
            // the stand-in keeps no publish parameters: its Publish route is wrapped to see the request
            var module = _f.Host.Modules.Single(m => m is SubmissionService);
            // The private route list is read by reflection; the cast must match the field's tuple
            // type exactly, or it throws.
            var routes = (List<(string, string[] Template, Func<ServiceRequest, object> Handler, bool)>)typeof(ServiceModule).GetField("_routes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(module);
            var index = routes.FindIndex(r => string.Join("/", r.Template) == "api/submissionio/Publish");
            var publish = routes[index];
            PublishRequestDTO request = null;
            // The replacement keeps the template and flags, captures the body deserialized with
            // the module's JSON settings, then calls the original handler so the publish still
            // runs.
            routes[index] = (publish.Item1, publish.Template, r => { request = JsonConvert.DeserializeObject<PublishRequestDTO>(r.Body, module.JsonSettings); return publish.Handler(r); }, publish.Item4);
            try
            {
                var engine = Run(
                    Rule("P2", "{DEA09E0E-D1DE-4718-BB49-4552D60200E7}", Service, "docubridge_password", "secret", "pool_type", "Publishing", "pool_name", "outgoing", "application_name", "app-1", "folder_id", "D1", "format", "eCTD"));

                Assert.True(engine.Findings() == "", engine.Findings());
                Assert.Equal("outgoing", request.Format.Parameters["pool_name"]);
                // The password given to the rule must not appear among the format parameters sent
                // with the request.
                Assert.DoesNotContain("docubridge_password", request.Format.Parameters.Keys);
            }
            finally
            {
                // The original route is put back even if the run fails, since the host is shared
                // with other tests.
                routes[index] = publish;
            }
        }
        [Fact]
        public void InfoQueries_VersionPoolsJobCurrentViewAndRepositorySequences()
        {
            // in the archive, sequence 0000 of app-1 holds a study with its report
            _f.Store.Locked(() =>
            {
                var nodes = _f.Store.Store.Containers["D1"];
                // N90 is the stf-2 leaf of sequence 0000 under the m5-3-1-1 section.
                nodes.Add(new DocuBridgeStore.ContainerNode { Id = "N90", XId = @"0000\ectd:ectd\stf-2", CodePath = "m5-3-1-1" });
                // N91 holds the study; its 4C4 attribute is the source of the view's study-id
                // STUDY-2.
                nodes.Add(new DocuBridgeStore.ContainerNode { Id = "N91", ParentId = "N90", XId = @"0000\ectd:ectd\stf-2\stf-2", CodePath = "ectd:ectd#3.2/m5-3-1-1/ectd:study", Attributes = { new AttributeDTO { Key = "4C4", Value = new List<object> { "STUDY-2" } } } });
                // N92 is the report; its referenced file supplies the file name, sequence and path
                // that the view reports.
                nodes.Add(new DocuBridgeStore.ContainerNode { Id = "N92", ParentId = "N90", XId = @"0000\ectd:ectd\stf-2\report", CodePath = "ectd:study#2.2/study-report", Description = "Study report", ReferencedFile = @"app-1\0000::\m5\report.xml" });
                return nodes;
            });
            var repository = (SubmissionRepositoryService)_f.Host.Modules.Single(m => m is SubmissionRepositoryService);
            // The repository store is locked while it is changed, because the host serves it to
            // other tests.
            lock (repository.Store)
            {
                repository.Store.Applications.Add(new ApplicationDto { Id = "A1", Folder = "app-1" });
                // A master sequence 0000 whose import succeeded; r_sequences must report exactly
                // these values.
                repository.Store.Sequences.Add(new SequenceDto { ApplicationId = "A1", Folder = "0000", IsMaster = true, ActionsSummary = new SequenceActionsSummaryDto { ActionStates = new Dictionary<string, ActionStateDto> { ["IMPORT"] = ActionStateDto.Succeeded } } });
            }

            // the local application: sequence 0001 replaces the study of 0000
            var application = Path.Combine(_f.Root, "apps", "app-1");
            Directory.CreateDirectory(Path.Combine(application, "0001"));
            // Sequence 0001 replaces leaf stf-2 of 0000 through modified-file, so the view for
            // 0001 resolves the study from 0000.
            File.WriteAllText(Path.Combine(application, "0001", "index.xml"),
                "<ectd:ectd xmlns:ectd='http://www.ich.org/ectd' xmlns:xlink='http://www.w3.org/1999/xlink' dtd-version='3.2'><m5-clinical-study-reports><m5-3-clinical-study-reports><m5-3-1-reports-of-biopharmaceutic-studies><m5-3-1-1-bioavailability-study-reports>" +
                "<leaf ID='stf-2' operation='replace' modified-file='../0000/index.xml#stf-2' xlink:href='m5/stf-2.xml'/></m5-3-1-1-bioavailability-study-reports></m5-3-1-reports-of-biopharmaceutic-studies></m5-3-clinical-study-reports></m5-clinical-study-reports></ectd:ectd>");
            // N5 names sections and file tags by the code lists shipped in config/Repositories/docuBridge

            var engine = Run(
                Rule("N1", "{606B0C2B-CE3E-44E8-B542-C32DE65F9D94}", Service, "save_version_to", "r_version") +
                Rule("N2", "{2FE896E5-CAB4-43A5-95A9-4705968AA1AD}", Service, "save_pools_to_variable", "r_pools") +
                Rule("N3", "{A8142863-0BF4-40E4-B2B5-6B5DB03821D3}", Service, "pool_name", "exchange", "package_name", "info.zip", "folder_ids", "O3", "use_async_mode", "true", "save_docubridge_jobid_to", "r_job") +
                Rule("N4", "{4F904232-C978-4624-89C4-875767FCAFF2}", Service, "job_id", "{{r_job}}", "log_included", "true", "save_result_to_variable", "r_job_info") +
                Rule("N5", "{5F9BA025-0272-446F-9FDF-34B52B9484C7}", Service, "app_name", "app-1", "sequence", "0001", "stf_leaf_ids", "stf-2", "save_result_to_var", "r_view") +
                Rule("N6", "{429FCA29-98DD-47B3-B7B7-A445BA91AB9A}", Service, "application_folder_name", "app-1", "save_result_to_var", "r_sequences"),
                application, "0001");

            // The rules ran against the local application folder and sequence 0001 passed to Run.
            Assert.True(engine.Findings() == "", engine.Findings());
            Assert.Equal("22.2.1", engine.Var("r_version"));
            // The pools come back in store order, each with its name and type.
            Assert.Equal("incoming:Import,outgoing:Publishing,exchange:Exchange", string.Join(",", Load(engine.Xml("r_pools")).SelectNodes("/pools/pool").Cast<XmlElement>().Select(p => p.GetAttribute("name") + ":" + p.GetAttribute("type"))));
            var job = Load(engine.Xml("r_job_info")).DocumentElement;
            // N3 ran asynchronously; N4 found its job through {{r_job}} and, with the log
            // included, exposes the log message.
            Assert.Equal(("Completed", "Exchange export info.zip", "info.zip"), (job["State"].InnerText, job["Description"].InnerText, job.SelectSingleNode("setting[@name='package']").InnerText));
            Assert.StartsWith("Exported 1 folders", job["LogMessage"].InnerText);
            var document = Load(engine.Xml("r_view")).SelectSingleNode("/root/document");
            // The section and file tag are the names that the code lists give for m5-3-1-1 and
            // study-report.
            Assert.Equal(("report.xml", "0000", "STUDY-2", "m5-3-1-1-bioavailability-study-reports", "study-report"),
                (document["file"].InnerText, document["sequence"].InnerText, document["study"]["study-id"].InnerText, document["study"]["section"].InnerText, document["study"]["file-tag"].InnerText));
            // The expected path is the application's parent folder, lower-cased and with
            // backslashes, then app-1\0000, then m5\report.xml; for C:\Work\apps\app-1 this gives
            // c:\work\apps\app-1\0000\m5\report.xml.
            Assert.Equal(Path.Combine(Path.GetDirectoryName(application).ToLower().Replace('/', '\\') + @"\app-1\0000", @"m5\report.xml"), document["file_path"].InnerText);
            // grouped_folder is empty because the sequence added above sets no grouped folder.
            Assert.Equal("<root><sequence is_master=\"True\" grouped_folder=\"\" import=\"Succeeded\">0000</sequence></root>", engine.Xml("r_sequences"));
        }
    }
}
