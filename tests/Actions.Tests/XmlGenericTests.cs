/*
 * Exercises the XML actions through the test engine against one small catalog of three books. Two
 * books share the id b1, and one has the non-numeric price x. Most tests write that catalog with
 * WriteBooks into a fresh folder, run a profile of rules, and read back the variables and
 * findings. The loop test also gives the engine a node list in RuntimeData before the profile
 * runs. The repeated id and the bad price are the values the check rules are expected to flag.
 */
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using Xunit;
using static Enterprise.Tests.ActionsHost;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    public class XmlGenericTests
    {
        /// <summary>
        /// b1 appears twice, so duplicate detection has exactly one repeated value. Gamma's price x
        /// is the only value that fails a digits-only pattern.
        /// </summary>
        private const string Books =
            "<catalog><book id=\"b1\"><title>Alpha</title><price>10</price></book>" +
            "<book id=\"b2\"><title>Beta</title><price>20</price></book>" +
            "<book id=\"b1\"><title>Gamma</title><price>x</price></book></catalog>";

        /// <summary>
        /// Writes the catalog to books.xml in a new temp folder named after the caller's argument
        /// and returns the full path, so each test works on its own copy.
        /// </summary>
        private static string WriteBooks(string name)
        {
            var file = Path.Combine(NewTempFolder(name), "books.xml");
            File.WriteAllText(file, Books);
            return file;
        }

        [Fact]
        public void XPathValuesAreReadConcatenatedAndChecked()
        {
            var file = WriteBooks("xpath");

            // For each title, X1 evaluates xpath_1 relative to that title node and appends the
            // formatted value. X2 pairs each id with the title found from it. X3 requires every
            // price to be all digits. X4 looks for repeated ids. X5 uses an XPath that does not
            // parse.
            var engine = Run(
                Rule("X1", "{6C80ED55-7F53-43C4-A21D-8216BCF3DA51}", "xml_file", file, "xpath", "//book/title", "parse_dtd", "false", "xpath_1", "../@id", "save_to_variable", "var=r_titles|format=text|mode=append|value={context}:{xpath_1}") +
                Rule("X2", "{45B3C471-348B-453C-BEC6-3E5F1948644B}", "xml_file", file, "xpaths", "//book/@id;../title", "separator_xpath_results", "=", "separator_for_combined_results", ",", "save_result_to", "r_concat") +
                Rule("X3", "{B878A0EE-B877-43C1-8236-55761FD2556A}", "xml_file", file, "xpath", "//book/price", "custom_value", "^\\d+$", "custom_relation", "", "save_result_to", "", "parse_dtd", "false") +
                Rule("X4", "{4C1E5998-BB97-42E0-865D-D043B5965223}", "xml_file", file, "xpath", "//book/@id", "parse_dtd", "false", "save_result_to", "r_duplicates") +
                Rule("X5", "{B878A0EE-B877-43C1-8236-55761FD2556A}", "xml_file", file, "xpath", "//book[", "custom_value", ".*", "custom_relation", "", "save_result_to", "", "parse_dtd", "false", "save_error_to", "r_bad_xpath"));

            // Each appended entry is the context title, a colon and the id reached by ../@id.
            // Entries are separated by Environment.NewLine, which the expected string is
            // normalised to.
            Assert.Equal("Alpha:b1\r\nBeta:b2\r\nGamma:b1".Replace("\r\n", System.Environment.NewLine), engine.Var("r_titles"));
            // separator_xpath_results joins the values inside one pair, for example b1 and Alpha
            // into b1=Alpha. separator_for_combined_results joins the pairs in document order.
            Assert.Equal("b1=Alpha,b2=Beta,b1=Gamma", engine.Var("r_concat"));
            // Only Gamma's price fails the pattern, and the finding quotes the failing element's
            // markup rather than just its text.
            Assert.Contains("<price>x</price>", engine.FindingText("X3"));
            Assert.Single(engine.Report().Findings("X3"));
            // The repeated id b1 is reported once in a single finding and is also saved to
            // r_duplicates.
            Assert.Contains("b1", engine.FindingText("X4"));
            Assert.Single(engine.Report().Findings("X4"));
            Assert.Contains("b1", engine.Var("r_duplicates"));
            // The malformed XPath produces one finding and a non-empty error text instead of an
            // exception.
            Assert.Single(engine.Report().Findings("X5"));
            Assert.NotEmpty(engine.Var("r_bad_xpath"));
        }

        [Fact]
        public void LoopOverXmlNodesReadsEachNode()
        {
            var file = WriteBooks("xml-loop");
            // The loop iterates over the node list stored in r_books. Inside it, rules without an
            // XML source act on the current node: its element name, its id attribute, its title
            // child, its inner XML and the path of its price. N6 appends all of these to r_all.
            var loop =
                "<loop guid=\"L1\" id=\"1.1\" name=\"Books\" foreach=\"{{r_books}}\" initrule=\"N1\">" +
                Rule("N1", "{3CA88E6D-75DA-4154-B68D-F01A759F76F7}", "save_result_to_variable", "r_element").Replace("<rule ", "<rule loopinit=\"true\" ") +
                Rule("N2", "{F62F9992-9126-4B6B-BADA-2E3DFFC56E8A}", "attribute_name", "id", "save_result_to_variable", "r_id") +
                Rule("N3", "{BEC16ED6-CA89-4C50-B050-3F8C787E3B18}", "xpath", "title", "save_result_to_variable", "r_title") +
                Rule("N4", "{0384EF1C-21F9-4A75-9650-D3F91E69DE5B}", "get_innerxml", "true", "add_root_element", "false", "save_result_to_variable", "r_inner") +
                Rule("N5", "{3F988BD0-7A63-473D-B32E-48A39E5CA1F3}", "xpath", "price", "save_result_to_variable", "r_path") +
                Rule("N6", "{F17195AD-44F0-4B71-B1F9-4ED579C79877}", "variable", "r_all", "value", "{{r_all}}{{r_element}}/{{r_id}}/{{r_title}}/{{r_path}};", "regex", "") +
                "</loop>";

            // The callback prepares RuntimeData: r_all must start as an empty string because N6
            // appends to it, and r_books must hold the XmlNodeList of all three book elements.
            var engine = Run(loop, e =>
            {
                var doc = new XmlDocument();
                doc.Load(file);
                e.RuntimeData.Set("r_all", "");
                e.RuntimeData.Set("r_books", doc.SelectNodes("//book"));
            });

            // One entry per book, for example book/b1/Alpha//catalog[1]/book[1]/price[1]; the
            // double slash comes from the saved path starting with a slash. The path gives 1-based
            // positions, so the third book is book[3].
            Assert.Equal("book/b1/Alpha//catalog[1]/book[1]/price[1];book/b2/Beta//catalog[1]/book[2]/price[1];book/b1/Gamma//catalog[1]/book[3]/price[1];", engine.Var("r_all"));
            // r_inner keeps only the last iteration's value, Gamma's children, serialised without
            // a wrapping element.
            Assert.Equal("<title>Gamma</title><price>x</price>", engine.Var("r_inner"));
        }

        [Fact]
        public void XmlIsSignedTransformedValidatedAndConvertedToJson()
        {
            var file = WriteBooks("xml-more");
            var dir = Path.GetDirectoryName(file);
            string Write(string name, string text)
            {
                File.WriteAllText(Path.Combine(dir, name), text);
                return Path.Combine(dir, name);
            }
            // ToXmlString(true) includes the private parameters needed for signing, and false
            // writes only the public part of the same key.
            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                Write("private.xml", rsa.ToXmlString(true));
                Write("public.xml", rsa.ToXmlString(false));
            }
            // A second, unrelated key, so verifying with it must fail even though the document is
            // validly signed.
            using (var other = new RSACryptoServiceProvider(1024))
                Write("other.xml", other.ToXmlString(false));
            // The stylesheet outputs each title followed by the value of the sep parameter. T1
            // supplies that parameter as ";".
            var xslt = "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:output method=\"text\"/><xsl:param name=\"sep\"/>" +
                       "<xsl:template match=\"/\"><xsl:for-each select=\"//title\"><xsl:value-of select=\".\"/><xsl:value-of select=\"$sep\"/></xsl:for-each></xsl:template></xsl:stylesheet>";
            // price is declared xs:integer, so Gamma's x makes the catalog invalid against this
            // schema.
            var xsd = Write("books.xsd",
                "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element name=\"catalog\"><xs:complexType><xs:sequence>" +
                "<xs:element name=\"book\" maxOccurs=\"unbounded\"><xs:complexType><xs:sequence><xs:element name=\"title\" type=\"xs:string\"/><xs:element name=\"price\" type=\"xs:integer\"/></xs:sequence>" +
                "<xs:attribute name=\"id\" type=\"xs:string\"/></xs:complexType></xs:element></xs:sequence></xs:complexType></xs:element></xs:schema>");
            Write("note.dtd", "<!ELEMENT note (to)><!ELEMENT to (#PCDATA)>");
            // note.xml names its DTD by a relative SYSTEM id, which points to note.dtd in the same
            // folder.
            var note = Write("note.xml", "<?xml version=\"1.0\"?><!DOCTYPE note SYSTEM \"note.dtd\"><note><to>Ann</to></note>");
            var json = Write("list.json", "[{\"a\":1},{\"a\":2}]");
            var signed = Path.Combine(dir, "signed.xml");

            // S1 signs the catalog into signed.xml. S2 verifies it with the matching public key
            // and S3 with the unrelated one. T1 transforms with an inline stylesheet. V1 validates
            // against the schema and V2 against the DTD. J1 converts XML to JSON. J2 queries the
            // JSON J1 saved under r_json_. J3 converts a JSON file to XML.
            var engine = Run(
                Rule("S1", "{E11F7868-B1A2-45AC-9403-924BAF152BC1}", "xml_file", file, "xml_file_out", signed, "private_key_file", Path.Combine(dir, "private.xml"), "save_success_to", "r_signed") +
                Rule("S2", "{69245DE5-12D2-49A4-A50C-21A17B108919}", "xml_file", signed, "public_key_file", Path.Combine(dir, "public.xml"), "save_success_to", "r_verified") +
                Rule("S3", "{69245DE5-12D2-49A4-A50C-21A17B108919}", "xml_file", signed, "public_key_file", Path.Combine(dir, "other.xml"), "save_success_to", "r_verified_other") +
                Rule("T1", "{57E2649E-9254-4BFE-806B-63EB94634605}", "xml_file", file, "xslt_string", xslt, "sep", ";", "save_result_to_variable", "r_transformed", "save_success_to", "r_transform_ok") +
                Rule("V1", "{A0674881-E934-4B07-B574-E4F5B5DFA704}", "xml_file", file, "use_schema", "true", "dtd_or_schema_location", xsd, "save_success_to", "r_xsd_ok", "save_errors_to", "r_xsd_errors") +
                Rule("V2", "{A0674881-E934-4B07-B574-E4F5B5DFA704}", "xml_file", note, "use_schema", "false", "save_success_to", "r_dtd_ok", "save_errors_to", "r_dtd_errors") +
                Rule("J1", "{CBDA252C-519E-4867-9C1A-377A2BFA3568}", "xml_file", file, "save_result_to_var", "r_json", "save_success_to", "r_json_ok") +
                Rule("J2", "{5D979503-4E02-4912-859A-8FF58A0FB35F}", "json_file", "r_json_", "json_path", "$.catalog.book[*].title", "save_result_to_var", "r_json_titles", "save_result_count_to", "r_json_count") +
                Rule("J3", "{6E0EB71A-9635-41E8-86E3-25AE98E2506C}", "json_file", json, "save_result_to_var", "r_from_json", "save_success_to", "r_from_json_ok"));

            // Signing and verifying store real booleans rather than text, so the results are read
            // as objects and compared with bool values.
            Assert.Equal(true, engine.RuntimeData.Get<object>("r_signed"));
            Assert.Equal(true, engine.RuntimeData.Get<object>("r_verified"));
            Assert.Equal(false, engine.RuntimeData.Get<object>("r_verified_other"));
            Assert.Equal("Alpha;Beta;Gamma;", engine.Var("r_transformed"));
            // The expected validation results are written with an upper-case first letter
            // ("False", "True"), unlike the lowercase "true" of the JSON rules.
            Assert.Equal("False", engine.Var("r_xsd_ok"));
            Assert.NotEmpty(engine.Var("r_xsd_errors"));
            Assert.Single(engine.Report().Findings("V1"));
            Assert.Equal("True", engine.Var("r_dtd_ok"));
            Assert.Equal("true", engine.Var("r_json_ok"));
            // The JSONPath selects the three titles, saved joined by commas.
            Assert.Equal("Alpha,Beta,Gamma", engine.Var("r_json_titles"));
            // The match count is stored as an integer, not as text.
            Assert.Equal(3, engine.RuntimeData.Get<object>("r_json_count"));
            Assert.Equal("true", engine.Var("r_from_json_ok"));
            // J3 writes its converted XML under r_from_json_ with a trailing underscore. A
            // top-level JSON array becomes an array element whose items are arrayItem elements.
            Assert.Equal("<array><arrayItem><a>1</a></arrayItem><arrayItem><a>2</a></arrayItem></array>", engine.Var("r_from_json_"));
        }

        [Fact]
        public void XPathValueCheckUsesNamespacesBooleanResultsAndRegexEnumerations()
        {
            var file = WriteBooks("xpath-value");
            var dir = Path.GetDirectoryName(file);
            var nsFile = Path.Combine(dir, "ns-books.xml");
            // Same catalog, but under a default namespace, so names in V1's XPath only match
            // through a declared prefix.
            File.WriteAllText(nsFile, Books.Replace("<catalog>", "<catalog xmlns=\"urn:books\">"));
            var enumFile = Path.Combine(dir, "titles.txt");
            // Each line of the enumeration file is a regex, and a value passes when it matches one
            // of them.
            File.WriteAllText(enumFile, "^A.*$\n^B.*$\n");
            const string CheckValue = "{B878A0EE-B877-43C1-8236-55761FD2556A}";

            // V1 maps the prefix n to the catalog's namespace, and string() turns the result into
            // the single value Alpha. V2's expression yields a boolean: false with three books. V3
            // prefixes the enumeration file path with [custom_enum_regex].
            var engine = Run(
                Rule("V1", CheckValue, "xml_file", nsFile, "xpath", "string(/n:catalog/n:book[1]/n:title)", "namespaces", "n=urn:books", "custom_value", "^Alpha$", "custom_relation", "", "save_result_to", "r_title", "parse_dtd", "false", "save_error_to", "r_title_error") +
                Rule("V2", CheckValue, "xml_file", file, "xpath", "count(//book) > 5", "custom_value", ".*", "custom_relation", "", "save_result_to", "r_many", "parse_dtd", "false") +
                Rule("V3", CheckValue, "xml_file", file, "xpath", "//book/title", "custom_value", "[custom_enum_regex]" + enumFile, "custom_relation", "match", "save_result_to", "", "parse_dtd", "false"));

            Assert.Equal("Alpha", engine.Var("r_title"));
            // A passing check leaves r_title_error unset.
            Assert.Null(engine.Var("r_title_error"));
            Assert.Empty(engine.Report().Findings("V1"));
            // A boolean XPath result is stored as a bool. Even though .* accepts its text, a false
            // result still gives V2 one finding.
            Assert.Equal(false, engine.RuntimeData.Get<object>("r_many"));
            Assert.Single(engine.Report().Findings("V2"));
            // Alpha and Beta each match a line of the enumeration file. Gamma matches neither and
            // is the only title reported.
            Assert.Contains("Gamma", engine.FindingText("V3"));
            Assert.Single(engine.Report().Findings("V3"));
        }
    }
}
