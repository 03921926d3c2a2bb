/*
 * Runs profiles of archive-object actions through DocuBridgeHost.Run against the connector
 * fixture. It then checks the variables the rules filled and, through _f.Store, the objects
 * themselves. A rule connects either with the Service parameters or with User(_f), which adds
 * name, password, user-mode connection and the fixture host's address. Every test first requires
 * an empty Findings() string, which the assert also prints when it fails.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Connector.Tests;
using Xunit;
using Zalvavia.docuBridge.InfoBroker.API.Legacy.v3;
using ZalvaviaServices;
using static Enterprise.Tests.DocuBridgeHost;

namespace Enterprise.Tests
{
    /// <summary>
    /// The docuBridge actions on archive objects: attributes, search and lookups, object operations.
    /// </summary>
    [Collection("docubridge")]
    public class ArchiveTests
    {
        /// <summary>
        /// The fixture shared by the "docubridge" collection; the tests read and change its store
        /// directly.
        /// </summary>
        private readonly ConnectorFixture _f;

        public ArchiveTests(ConnectorFixture fixture)
        {
            _f = fixture;
        }

        [Fact]
        public void SetAttribute_Verified_ThenGetAttributeResolvesDictionaryKeys_AndGetDictionary()
        {
            // A1 sets attribute XCO of O3 to two values and verifies the write. A2 reads XCO back,
            // resolves each key through the COUNTRY dictionary and joins the results with ", ". A3
            // saves the COUNTRY dictionary itself.
            var engine = Run(
                Rule("A1", "{741D5E0F-48B3-4437-BBDC-0C607E90986C}", User(_f), "dvo_id", "O3", "attribute_key", "XCO", "attribute_values", "DE|FR", "verify_attribute", "true", "save_success_to", "r_set_ok") +
                Rule("A2", "{959F053F-EB62-4A8F-81AB-993F4CC3D05F}", User(_f), "dvo_id", "O3", "attribute_key", "XCO", "resolve_dictionary_keys", "true", "resolve_with_dictionary", "COUNTRY", "concat_string", ", ", "save_value_to", "r_countries") +
                Rule("A3", "{96DA2A8B-2518-41F0-8DFD-B9ED28A661F8}", Service, "attribute_key", "COUNTRY", "save_result_to_variable", "r_dict"));

            Assert.True(engine.Findings() == "", engine.Findings());
            Assert.Equal("True", engine.Var("r_set_ok"));
            // The "|" in attribute_values split the input into two stored values, DE and FR.
            Assert.Equal(new object[] { "DE", "FR" }, _f.Store.Find("O3").Attributes.Single(a => a.Key == "XCO").Value);
            // DE and FR resolved to their dictionary names and joined with concat_string give
            // "Germany, France".
            Assert.Equal("Germany, France", engine.Var("r_countries"));
            // r_dict holds the name of the variable that carries the XML, and Xml follows that
            // indirection.
            Assert.Equal("<items><item key=\"DE\">Germany</item><item key=\"FR\">France</item></items>", engine.Xml("r_dict"));
        }

        [Fact]
        public void Search_AndTheFolderAndDocumentIdsOfAnApplication()
        {
            // S1 searches for objects whose XAF attribute equals APP-1. S2 and S3 look up the
            // folder and document IDs for application app-1; S2 also takes sequence 0001.
            var engine = Run(
                Rule("S1", "{4142AA54-CF17-4D86-B334-30D52832F2F8}", Service, "search_criteria_text", "<criteria><condition key='XAF' op='EQ' value='APP-1'/></criteria>", "save_result_to_variable", "r_hits", "save_result_count_to", "r_count") +
                Rule("S2", "{C5665257-37CD-445F-9B60-9D0BF7CF6CEC}", Service, "application", "app-1", "sequence", "0001", "save_folder_id_to", "r_folder") +
                Rule("S3", "{7CFC72D3-4200-4953-A501-AE449F31517F}", Service, "application", "app-1", "save_document_id_to", "r_document"));

            Assert.True(engine.Findings() == "", engine.Findings());
            // Hits are written as comma-separated paths of IDs, and the count is the number of
            // hits, here 2.
            Assert.Equal(("D1/V2/O3,D1/V4/O5", "2"), (engine.Var("r_hits"), engine.Var("r_count")));
            Assert.Equal(("O5", "D1"), (engine.Var("r_folder"), engine.Var("r_document")));
        }

        [Fact]
        public void ObjectOperations_CopyGetContentPermissionUpdateAttributesProcedureDelete()
        {
            // O8 was registered from a CMS document whose title has changed since
            _f.Store.Locked(() =>
            {
                // The CMS document carries the TITLE "Cover v2" under config dctm and ID 0900a1.
                var cms = new CMSDocumentDTO { CMSConfigID = "dctm", CMSSpecificID = "0900a1", Attributes = new Dictionary<string, CMSMappedAttributeDTO> { ["TITLE"] = new CMSMappedAttributeDTO { AttributeValue = { "Cover v2" } } } };
                _f.Store.Store.CmsDocuments.Add(new DocuBridgeStore.CmsDocument { CmsId = "dctm", Document = cms });
                // The registration key joins config and ID as "dctm/0900a1" and maps the object
                // level to O8. That link is how O4 finds the changed title. Locked returns the
                // lambda's value, which is not used here.
                return _f.Store.Store.CmsRegistrations["dctm/0900a1"] = new Dictionary<ObjectLevelsEnumDTO, string> { [ObjectLevelsEnumDTO.Object] = "O8" };
            });
            // O2 writes the content to this path, so its folder must exist beforehand.
            var target = Path.Combine(_f.Root, "content", "copy.pdf");
            Directory.CreateDirectory(Path.GetDirectoryName(target));

            // O1 copies version 2 of O8 as a new version and saves the new ID in r_copy. O2 and O6
            // refer to that ID through {{r_copy}}.
            var engine = Run(
                Rule("O1", "{44045709-287B-4A17-A835-D6AA14B731E4}", Service, "source_object_id", "O8", "version", "2", "create_as_new_version", "true", "save_result_as", "r_copy") +
                Rule("O2", "{B42D4E33-041C-4E74-A361-79CA2E62A0CB}", Service, "object_id", "{{r_copy}}", "save_content_to", target, "save_success_to", "r_content_ok") +
                Rule("O3", "{50A29B7E-6C2D-4712-BAB8-26F009BA7167}", Service, "dvo_ids", "D6", "user_ids", "10", "permission", "3", "user_id_type", "group", "clear_existing", "true", "save_success_to", "r_permission_ok") +
                Rule("O4", "{C7ABB5CE-90D4-4687-9201-5CF4D61BC44A}", Service, "object_id", "O8", "save_success_to", "r_updated") +
                Rule("O5", "{CB271724-C459-4BB0-9486-5FECF87380A2}", Service, "dvo_ids", "D6", "custom_procedure", "Renumber", "named_param_start", "start=1", "save_success_to", "r_procedure_ok") +
                Rule("O6", "{4772F90C-8107-4DE3-A561-1D0355BD827E}", Service, "item_id", "{{r_copy}}", "save_version_count_to", "r_versions", "save_object_count_to", "r_objects"));

            Assert.True(engine.Findings() == "", engine.Findings());
            Assert.Equal(ConnectorFixture.Pdf, File.ReadAllText(target));
            var permission = _f.Store.Find("D6").Permissions.Single();
            // Single requires exactly one permission entry on D6 after the run: a group subject
            // with ID 10 and permission value 3.
            Assert.Equal((Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.SubjectType.Group, 10, (Zalvavia.docuBridge.Permissions)3), (permission.SubjectType, permission.SubjectId, permission.Value));
            // O4's update must leave TITLE on O8 as the CMS document's "Cover v2".
            Assert.Equal(("True", "Cover v2"), (engine.Var("r_updated"), (string)_f.Store.Find("O8").Attributes.Single(a => a.Key == "TITLE").Value.Single()));
            var procedure = _f.Store.Store.ExecutedProcedures.Last();
            // The last procedure the store recorded must be Renumber on D6, with its named
            // parameters joined as key=value.
            Assert.Equal(("True", "Renumber", "D6", "start=1"), (engine.Var("r_procedure_ok"), procedure.ProcedureName, string.Join(",", procedure.ObjectIds), string.Join(";", procedure.ExecutionParameters.Select(p => p.Key + "=" + p.Value))));
            Assert.Equal(("0", "1"), (engine.Var("r_versions"), engine.Var("r_objects")));
            // The object whose ID O1 saved is no longer in the store after the run.
            Assert.Null(_f.Store.Find(engine.Var("r_copy")));
        }
    }
}
