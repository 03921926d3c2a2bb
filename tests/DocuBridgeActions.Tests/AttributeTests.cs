using System.Linq;
using Connector.Tests;
using Xunit;
using static Enterprise.Tests.DocuBridgeHost;

namespace Enterprise.Tests
{
    [Collection("docubridge")]
    public class AttributeTests
    {
        private readonly ConnectorFixture _f;

        public AttributeTests(ConnectorFixture fixture)
        {
            _f = fixture;
        }

        [Fact]
        public void SetAttribute_Verified_ThenGetAttributeResolvesDictionaryKeys_AndGetDictionary()
        {
            var engine = Run(
                Rule("A1", "{741D5E0F-48B3-4437-BBDC-0C607E90986C}", User(_f), "dvo_id", "O3", "attribute_key", "XCO", "attribute_values", "DE|FR", "verify_attribute", "true", "save_success_to", "r_set_ok") +
                Rule("A2", "{959F053F-EB62-4A8F-81AB-993F4CC3D05F}", User(_f), "dvo_id", "O3", "attribute_key", "XCO", "resolve_dictionary_keys", "true", "resolve_with_dictionary", "COUNTRY", "concat_string", ", ", "save_value_to", "r_countries") +
                Rule("A3", "{96DA2A8B-2518-41F0-8DFD-B9ED28A661F8}", Service, "attribute_key", "COUNTRY", "save_result_to_variable", "r_dict"));

            Assert.Equal("", engine.Findings());
            Assert.Equal("True", engine.Var("r_set_ok"));
            Assert.Equal(new object[] { "DE", "FR" }, _f.Store.Find("O3").Attributes.Single(a => a.Key == "XCO").Value);
            Assert.Equal("Germany, France", engine.Var("r_countries"));
            Assert.Equal("<items><item key=\"DE\">Germany</item><item key=\"FR\">France</item></items>", engine.Xml("r_dict"));
        }
    }
}
