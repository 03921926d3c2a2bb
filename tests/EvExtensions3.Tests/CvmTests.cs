using System.Linq;
using Xunit;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    public class CvmTests
    {
        private const string ValidateCategory = "{9e0bcebf-2c34-49d2-a0b0-420b537e2a75}";
        private const string English = "Read this leaflet carefully before you take the medicine. Ask your doctor if you have any questions, and keep the tablets out of the sight of children.";
        private const string German = "Lesen Sie die Packungsbeilage sorgfältig durch, bevor Sie das Arzneimittel einnehmen. Fragen Sie Ihren Arzt, wenn Sie weitere Fragen haben.";

        /// <summary>
        /// Hides EngineTestHost.Rule. The first argument becomes the rule id, and save targets such
        /// as r_valid_R1 are named after it. Empty values leave those options unset.
        /// </summary>
        private static string Rule(string guid, string algorithm, string text, string expected) =>
            EngineTestHost.Rule(guid, ValidateCategory, "expected_category", expected, "input_file", "", "input_text", text, "algorithm", algorithm,
                "parent_category", "", "max_token_length", "", "token_count", "", "min_confidence", "", "min_difference", "", "report_error", "true",
                "save_confidence_to", "", "save_valid_to", "r_valid_" + guid, "save_error_to", "", "save_ranking_to", "r_ranking_" + guid,
                "save_rank_to", "r_rank_" + guid, "create_finding_if_invalid", "true");

        [Fact]
        public void ValidateCategoryRanksTheTextsLanguageFirstWithBothAlgorithms()
        {
            var engine = StartWithProfile(Profile(Rule("R1", "shortwords", English, "en") + Rule("R2", "ngram", German, "de")));
            engine.RunProfile();

            // These values are stored as boxed bool and int, so they are read as object, not
            // string.
            Assert.Equal(true, engine.RuntimeData.Get<object>("r_valid_R1"));
            Assert.Equal(1, engine.RuntimeData.Get<object>("r_rank_R1"));
            // Each ranking entry starts with "rank;language;", so the expected language must rank
            // first.
            Assert.StartsWith("1;en;", engine.RuntimeData.Get<string>("r_ranking_R1"));
            Assert.Equal(true, engine.RuntimeData.Get<object>("r_valid_R2"));
            Assert.StartsWith("1;de;", engine.RuntimeData.Get<string>("r_ranking_R2"));
            Assert.Empty(((FindingsReport)engine.RuntimeData.Reporting).Findings());
        }

        [Fact]
        public void TextInAnotherLanguageThanExpectedGivesFinding()
        {
            // German text with "en" expected: the text is invalid, and create_finding_if_invalid
            // turns that into a finding.
            var engine = StartWithProfile(Profile(Rule("R1", "ngram", German, "en")));
            engine.RunProfile();

            Assert.Equal(false, engine.RuntimeData.Get<object>("r_valid_R1"));
            Assert.Contains("check the language", ((FindingsReport)engine.RuntimeData.Reporting).Findings("R1").Single().Text);
        }
    }
}
