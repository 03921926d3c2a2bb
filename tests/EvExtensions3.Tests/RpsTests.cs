/*
 * Runs RPS extension actions through the engine against an application built by RpsApplication, by
 * default on sequence 2 so that sequence 1 exists to be loaded. Each profile starts with the Scope
 * rule, and the Check rules after it read the application scope it sets, so rule order matters.
 * Results come back through runtime variables named after each rule's guid. Model and Get reach
 * the extension's submission cache classes by reflection and build them from name/value pairs.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;
using ZALVAVIA.Automator;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    public class RpsTests
    {
        /// <summary>
        /// Controlled-vocabulary folder under the test config path. Scope passes the ich and us
        /// folders joined by |.
        /// </summary>
        private static string CvFolder(string name) => Path.Combine(ConfigPath, "DTD", "ectd-4.0", "cv", name);

        /// <summary>
        /// Set Application Scope on sequence 2 of the application.
        /// </summary>
        public static string Scope(RpsApplication app, int sequence = 2) =>
            Rule("S", "{8256EA22-32F7-466B-8D23-4895B96E782C}", "xml_file", app.SubmissionUnitPath(sequence), "region", "US", "application_number", app.Number,
                "application_type", "us_application_type_1", "application_root_id", app.ApplicationRoot, "save_success_to", "r_ok_S", "save_error_to", "r_error_S",
                "report_error", "true", "ignore_import_attribute", "false", "submission_root_id", app.SubmissionRoot,
                "cv_folder_paths", CvFolder("ich") + "|" + CvFolder("us"), "skip_cv_xml_creation", "false", "ovewrite_sequence_based_on", "", "is_staging_context", "false");

        /// <summary>
        /// A rule with the parameters most RPS actions share; the result XML is in the variable r_res_&lt;guid&gt;_.
        /// </summary>
        public static string Check(string guid, string actionId, params string[] more) =>
            Rule(guid, actionId, new[] { "save_success_to", "r_ok_" + guid, "save_error_to", "r_error_" + guid, "save_result_to", "r_res_" + guid, "report_error", "true" }.Concat(more).ToArray());

        /// <summary>
        /// Starts an RPS-typed profile on the application folder, with the sequence number passed
        /// as a string, and runs it to the end before returning.
        /// </summary>
        public static EngineContainer Run(RpsApplication app, string rules, int sequence = 2)
        {
            var engine = StartWithProfile(Profile(rules, "RPS"), app.Folder, sequence.ToString());
            engine.RunProfile();
            return engine;
        }

        /// <summary>
        /// Reads save_result_to's variable with an underscore appended, so Check("R1", ...) is read
        /// from r_res_R1_. Parse throws if the variable is missing or not XML.
        /// </summary>
        public static XElement Result(EngineContainer engine, string guid) => XElement.Parse(engine.RuntimeData.Get<string>("r_res_" + guid + "_"));

        /// <summary>
        /// Findings() with no argument lists the findings of every rule, so any finding anywhere
        /// fails the fact.
        /// </summary>
        private static void AssertNoFindings(EngineContainer engine) => Assert.Empty(((FindingsReport)engine.RuntimeData.Reporting).Findings());

        /// <summary>
        /// A submission cache model of the RPS assembly (the tests do not reference it), e.g.
        /// Model("ContextOfUse", "IdRoot", "cou-1"); its properties set from name/value pairs.
        /// </summary>
        private static object Model(string type, params object[] properties)
        {
            // Loads the RPS extension from the output folder's eVExtensions directory.
            // throwOnError true makes a misspelt type name throw instead of returning null.
            var model = Activator.CreateInstance(Assembly.LoadFrom(Path.Combine(OutDir, "eVExtensions", "eVExtension_RPS.dll"))
                .GetType("ZALVAVIA.eValidator.SubmissionCache.Models." + type, true));
            // Walks the arguments in name/value pairs. With five arguments it sets the pairs at
            // 0/1 and 2/3 and ignores the fifth, because i + 1 must stay below the length.
            for (int i = 0; i + 1 < properties.Length; i += 2)
                model.GetType().GetProperty((string)properties[i]).SetValue(model, properties[i + 1]);
            return model;
        }

        /// <summary>
        /// Reflective property read. A property name that does not exist makes GetProperty return
        /// null, and the call throws.
        /// </summary>
        private static object Get(object model, string property) => model.GetType().GetProperty(property).GetValue(model);

        [Fact]
        public void ContextsOfUseAreEqualWhenOneKeywordListContainsTheOther()
        {
            // Both contexts share code and priority. Below, small gets keyword A, while large gets
            // A and B.
            var small = Model("ContextOfUse", "Code", "ich_cou_1", "PriorityNumber", "1");
            var large = Model("ContextOfUse", "Code", "ich_cou_1", "PriorityNumber", "1");
            ((IList)Get(small, "Keywords")).Add(Model("ContextOfUseKeyword", "Code", "A", "CodeSystem", "1.2.3"));
            ((IList)Get(large, "Keywords")).Add(Model("ContextOfUseKeyword", "Code", "A", "CodeSystem", "1.2.3"));
            ((IList)Get(large, "Keywords")).Add(Model("ContextOfUseKeyword", "Code", "B", "CodeSystem", "1.2.3"));
            var comparer = Model("ContextOfUsePriorityNumberComparer");

            // Equality is asserted in both argument orders, so the comparer must treat containment
            // the same whichever side holds the longer keyword list.
            Assert.Equal(true, Invoke(comparer, "Equals", large, small));
            Assert.Equal(true, Invoke(comparer, "Equals", small, large));
        }

        [Fact]
        public void MergedContextOfUseKeepsItsIdExtensionAndMatchesAgain()
        {
            // Builds a submission unit holding one context of use with the same id root and
            // extension each time. Only the document reference extension differs.
            object Unit(string documentReferenceIdExtension)
            {
                var unit = Model("SubmissionUnit");
                ((IList)Get(unit, "ContextOfUses")).Add(Model("ContextOfUse", "IdRoot", "cou-1", "IdExtension", "ext-1", "DocumentReferenceIdExtension", documentReferenceIdExtension));
                return unit;
            }

            var unitType = Unit(null).GetType();
            // The unit type's two-unit constructor is applied twice. The doc-ext unit is merged
            // with a plain one, and that result with another plain one.
            var view = Activator.CreateInstance(unitType, Activator.CreateInstance(unitType, Unit("doc-ext"), Unit(null)), Unit(null));

            // Single() fails unless the three equal contexts collapse into one.
            var context = ((IEnumerable)Get(view, "ContextOfUses")).Cast<object>().Single();
            Assert.Equal("ext-1", Get(context, "IdExtension"));
            // The document reference extension from the first unit survives both merges, though
            // the later units carry null.
            Assert.Equal("doc-ext", Get(context, "DocumentReferenceIdExtension"));
        }

        [Fact]
        public void ScopeLoadsEarlierSequenceAndWritesCvXml()
        {
            var app = new RpsApplication();
            // Scope, then R1, which lists sequences without later ones, then R2. R2 has an empty
            // save_error_to and still reports errors.
            var engine = Run(app, Scope(app) + Check("R1", "{72E6E459-43B1-435E-B8E1-0D48BD6B5534}", "include_following_sequences", "false") +
                                  Rule("R2", "{D604188A-DD86-4542-AC02-79FC1821986D}", "save_success_to", "r_ok_R2", "save_error_to", "", "report_error", "true"));

            AssertNoFindings(engine);
            Assert.Equal(true, engine.RuntimeData.Get<object>("r_ok_S"));
            // Items for sequences 1 and 2 show that sequence 1 was loaded when scope was set on
            // sequence 2.
            Assert.Equal(new[] { "1", "2" }, Result(engine, "R1").Elements("item").Select(i => (string)i.Element("sequence_number")));
            // cv.xml is written into the folder held in r_report_path, and it must list the
            // ich-species vocabulary.
            var cv = XDocument.Load(Path.Combine(engine.RuntimeData.Get<string>("r_report_path"), "cv.xml"));
            Assert.Contains(cv.Root.Elements("cv"), c => (string)c.Element("shortname") == "ich-species");
            Assert.Equal(true, engine.RuntimeData.Get<object>("r_ok_R2"));
        }

        [Fact]
        public void ReferencedFilesExistAndChecksumsMatch()
        {
            var app = new RpsApplication();
            // No Scope rule here. Both checks read submissionunit.xml through r_sequence_path,
            // which the engine sets for the started sequence.
            var engine = Run(app, FileChecks());

            AssertNoFindings(engine);
            // Completed is filtered to ids starting with R, so only the two rules count and group
            // or init entries are left out. The order must be R1 then R2.
            Assert.Equal(new[] { "R1", "R2" }, ((FindingsReport)engine.RuntimeData.Reporting).Completed.Where(g => g.StartsWith("R")));
        }

        [Fact]
        public void WrongChecksumGivesFinding()
        {
            // Only doc-2 gets a wrong checksum, so the one finding must come from the checksum
            // rule R2 and name that document's file, m1/report.txt.
            var app = new RpsApplication(wrongChecksumOf: "doc-2");
            var engine = Run(app, FileChecks());

            var finding = ((FindingsReport)engine.RuntimeData.Reporting).Findings().Single();
            Assert.Equal("R2", finding.RuleId);
            Assert.Contains("m1/report.txt", finding.Text);
        }

        /// <summary>
        /// Two rules reading the same document list with the same xxx-prefixed XPaths. R1 checks
        /// that each referenced file exists. R2 adds xpath_checksum, pointing at the integrity
        /// check, to compare checksums.
        /// </summary>
        private static string FileChecks() =>
            Rule("R1", "{6D733804-E099-4CDF-A7C4-894DECAEB9D4}", "xml_file", "{{r_sequence_path}}\\submissionunit.xml", "xpath_document", "//xxx:document",
                "xpath_document_file_ref", "xxx:text/xxx:reference/@value", "xpath_title", "xxx:title/@value", "xpath_id", "xxx:id/@root", "xpath_for_progress_info", "xxx:title/@value",
                "findings_helper", "", "parse_dtd", "false", "database_subject_code", "", "database_item_id", "", "database_item_type", "") +
            Rule("R2", "{ACADFD5F-1455-43A9-B933-5E86FABEF6A8}", "xml_file", "{{r_sequence_path}}\\submissionunit.xml", "xpath_document", "//xxx:document",
                "xpath_document_file_ref", "xxx:text/xxx:reference/@value", "xpath_checksum", "xxx:text/xxx:integrityCheck", "xpath_title", "xxx:title/@value",
                "findings_helper", "", "parse_dtd", "false", "database_subject_code", "", "database_item_id", "", "database_item_type", "");

        [Fact]
        public void IdentifiersAndSequenceNumberAreUnique()
        {
            var app = new RpsApplication();
            // Seven uniqueness checks run after Scope. Several turn off their wider options, such
            // as use_global_scope, to stay within this application.
            var engine = Run(app, Scope(app) +
                Check("U1", "{84534C8E-804B-4E85-BAFB-29F6E5719AE5}", "ignore_possible_updates", "false") +
                Check("U2", "{4E9F59F0-5F7D-4E2B-B1B8-17A53D890870}", "use_global_scope", "false", "only_replaced_deleted", "false") +
                Check("U3", "{0BE9A474-3BE2-4CB4-905D-859EEF48DA3B}", "report_different_display_name", "true", "report_same_display_name", "true") +
                Check("U4", "{716945E1-B8A1-4549-93EB-F906FAA4E9AA}", "use_global_scope", "false") +
                Check("U5", "{A5A0564F-0FDB-4A8C-A4CB-949754D21713}") +
                Check("U6", "{ADE92907-890B-4982-9A95-E99B8F4F3DAE}") +
                Check("U7", "{E907F109-DC97-4950-8510-1B05F42D2E53}"));

            AssertNoFindings(engine);
            foreach (var guid in new[] { "U1", "U2", "U3", "U4", "U5", "U6", "U7" })
                Assert.Equal("true", engine.RuntimeData.Get<object>("r_ok_" + guid).ToString().ToLower());
        }

        [Fact]
        public void ContextOfUseReplacementAndLifecycleAreValid()
        {
            var app = new RpsApplication();
            // Eight lifecycle and replacement checks after Scope. L3 compares with the initial
            // sequence, and L8 names an application that is not there.
            var engine = Run(app, Scope(app) +
                Check("L1", "{AAA0EAA0-C905-40BF-81AB-942936303181}", "check_legacy_references", "false") +
                Check("L2", "{F7704089-1415-40E9-AD4D-00C0BBD5A1E1}") +
                Check("L3", "{A79FA9DC-E920-48ED-B7B8-A418E8CD47DF}", "compare_with", "initial") +
                Check("L4", "{8C325323-D0E2-4044-9DD3-F7DED7D5AF31}") +
                Check("L5", "{03CA3994-C5BC-4F5B-BF2E-8C7E8770B2CD}") +
                Check("L6", "{E12FFFB6-FF88-4355-A776-FA3D90FBCDFC}") +
                Check("L7", "{F77F6DF7-D872-49D9-BA7E-6737851C04C1}") +
                Check("L8", "{6A0CDC24-8570-451B-83D5-AE5D005487E5}", "referenced_application", "unknown"));

            AssertNoFindings(engine);
            // L8's result is read as the plain r_res_L8 variable and must be false, unlike the
            // underscore-suffixed XML that Result reads.
            Assert.Equal(false, engine.RuntimeData.Get<object>("r_res_L8"));
        }

        [Fact]
        public void KeywordsAreDefinedAllowedRequiredAndFromTheCvLists()
        {
            var app = new RpsApplication();
            // K1 to K5 take only the shared parameters. K6 looks up one code in the species code
            // system.
            var engine = Run(app, Scope(app) +
                Check("K1", "{1ACD0643-6B36-48AD-BF96-10D0A845EE39}") +
                Check("K2", "{D5E15EC8-7673-49F0-A244-B67C24FEAE6F}") +
                Check("K3", "{5D7BEC78-F7CC-4D3D-A1A0-BBE7804394D7}") +
                Check("K4", "{2C929836-0D4A-4F9C-93E2-66DB6A36CB78}") +
                Check("K5", "{0D3D24F9-5E74-4F48-9AD1-3699B3B6D6B4}") +
                Check("K6", "{46EE5DFB-3C61-4ED4-9BAE-BDEFBCEAC5C9}", "code_system", RpsApplication.SpeciesCodeSystem, "code", "ich_species_1"));

            AssertNoFindings(engine);
            // K6's result describes the keyword by its code system type and the code's display
            // type.
            var keyword = Result(engine, "K6").Element("keyword");
            Assert.Equal("ich-species", (string)keyword.Attribute("codeSystemType"));
            Assert.Equal("rat", (string)keyword.Attribute("codeType"));
        }

        [Fact]
        public void InfoGettersDescribeDocumentContextOfUseAndKeyword()
        {
            var app = new RpsApplication();
            // I1 and I2 describe the cover letter document doc-1 and context of use cou-1. I3 uses
            // the same action as K6, here for the sender code system.
            var engine = Run(app, Scope(app) +
                Check("I1", "{0F8B95C6-57A7-42A5-BB85-A70A50355F78}", "document_id", "doc-1") +
                Check("I2", "{5129EAC6-AA2F-4941-BE0B-7813A55F6C73}", "id", "cou-1") +
                Check("I3", "{46EE5DFB-3C61-4ED4-9BAE-BDEFBCEAC5C9}", "code_system", RpsApplication.SenderCodeSystem, "code", "STUDY1"));

            AssertNoFindings(engine);
            // The document is found in sequence 1, and full_path points to a file that can be read
            // back.
            var document = Result(engine, "I1");
            Assert.Equal("Cover letter", (string)document.Element("title"));
            Assert.Equal("1", (string)document.Element("sequence_number"));
            Assert.Equal("cover letter", File.ReadAllText((string)document.Element("full_path")));
            // The context of use is active and was caused in sequence 1.
            var cou = Result(engine, "I2").Element("item");
            Assert.Equal("active", (string)cou.Attribute("status"));
            Assert.Equal("1", (string)cou.Attribute("causedInSequence"));
            var keyword = Result(engine, "I3").Element("keyword");
            Assert.Equal("ich_keyword_type_8", (string)keyword.Attribute("codeType"));
            // The display name is the keyword code followed by _$ and the display text.
            Assert.Equal("study1_$Study One", (string)keyword.Attribute("displayName"));
        }

        [Fact]
        public void PromotionalContactIsProvidedAndDescribed()
        {
            var app = new RpsApplication();
            // F1 checks that a promotional contact is present, and F2 returns its details.
            var engine = Run(app, Scope(app) + Check("F1", "{FC214F12-B671-48C6-8462-4CD837B9724F}") + Check("F2", "{0892114E-06FA-48C5-8B3B-5E3F8E080043}"));

            AssertNoFindings(engine);
            // Name, type and company are attributes of contact_party, and the telephone's use is
            // on its telecom element.
            var contact = Result(engine, "F2").Element("contact_party");
            Assert.Equal("Ann Lee", (string)contact.Attribute("contact_name"));
            Assert.Equal("promotional labeling and advertising regulatory contact", (string)contact.Attribute("contact_type"));
            Assert.Equal("Example Pharma", (string)contact.Attribute("company"));
            Assert.Equal("Workplace", (string)contact.Element("telecom").Attribute("use"));
        }
    }
}
