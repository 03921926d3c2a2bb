/*
 * Puts the form values of node F1 in session S-1 into the connector fixture's session store. It
 * then runs two custom form rules, one on S-1 and one on the unknown session S-404 with
 * report_error on. The test checks the variables the values land in, and the finding and error
 * text the missing session gives.
 */
using System.Collections.Generic;
using System.Linq;
using Connector.Tests;
using Xunit;
using ZalvaviaServices;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    /// <summary>
    /// 026's custom form action: the values a user entered in the form of a validation session's node,
    /// read from the submission validation services (stand-in of ConnectorFixture) into variables.
    /// </summary>
    [Collection("connector")]
    public class WebAccessTests
    {
        private const string CustomForm = "{485E982C-622F-499D-A8F5-393A97A65B7A}";

        private readonly ConnectorFixture _f;

        /// <summary>
        /// xUnit passes in the fixture shared by the "connector" collection. The connector is
        /// copied again before each test.
        /// </summary>
        public WebAccessTests(ConnectorFixture fixture)
        {
            _f = fixture;
            JobActionsTests.CopyConnectorBesideGlobals();
        }

        [Fact]
        public void CustomFormValues_BecomeVariables_AndAMissingSessionGivesItsFinding()
        {
            // Single requires the host to have exactly one SubmissionValidationService. Sessions
            // are keyed by session id, then node id, then variable name, each holding a list of
            // values.
            var sessions = _f.Host.Modules.OfType<SubmissionValidationService>().Single().Store.Sessions;
            // The assignment replaces any S-1 entry left in the shared store by an earlier test.
            sessions["S-1"] = new Dictionary<string, Dictionary<string, List<string>>>
            {
                ["F1"] = new Dictionary<string, List<string>> { ["r_countries"] = new List<string> { "DE", "FR" }, ["r_stage"] = new List<string> { "final" } }
            };

            var engine = StartWithProfile(Profile(
                Rule("F1", CustomForm, "session_id", "S-1", "separator", ";", "save_success_to", "r_form") +
                Rule("F2", CustomForm, "session_id", "S-404", "report_error", "true", "save_success_to", "r_missing", "save_error_to", "r_missing_error")));
            engine.RunProfile();

            string Var(string name) => System.Convert.ToString(engine.RuntimeData.Get<object>(name, null));
            // A list of values is joined with the rule's separator, so ["DE", "FR"] becomes
            // "DE;FR". A single value like "final" stays as it is.
            Assert.Equal(("true", "DE;FR", "final"), (Var("r_form"), Var("r_countries"), Var("r_stage")));

            var finding = ((FindingsReport)engine.RuntimeData.Reporting).Findings("F2").Single();
            // The failed lookup sets the success variable to "false" rather than stopping the run.
            Assert.Equal("false", Var("r_missing"));
            Assert.Contains("Could not get custom form values:", finding.Text);
            Assert.Contains("Settings of node F2 in session S-404 not found", finding.Text);
            // The error variable starts with the same prefix as the finding, followed by the
            // request that failed and its 404 status.
            Assert.StartsWith("Could not get custom form values: GET api/v4/sessions/S-404/nodes/F2/settings answered 404", Var("r_missing_error"));
        }
    }
}
