/*
 * Runs the foundation-level connector actions through rule profiles on the shared host and checks
 * the variables and findings they leave. Covered cases are the base URL and authentication header
 * of the service connection, user, group and UI-setting lookups, closing connections, and the
 * findings for an unknown user or a missing document id. Tests seed the core services' in-memory
 * store under its lock before the run, and use Token to read tokens out of saved headers so they
 * can be checked against the fixture's validator. The collection attribute shares one connector
 * fixture among these tests and keeps the tests of that collection from running in parallel.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Threading;
using Connector.Tests;
using Xunit;
using Zalvavia.Api.Security;
using Zalvavia.CoreServices.API.v5;
using ZalvaviaServices;
using static Enterprise.Tests.DocuBridgeHost;

namespace Enterprise.Tests
{
    /// <summary>
    /// The Foundation actions: system (base URL, authentication header), users, closing the
    /// connections; and the findings of actions given what they cannot work with.
    /// </summary>
    [Collection("docubridge")]
    public class FoundationTests
    {
        /// <summary>
        /// The shared fixture, whose host, service modules and token validator every test in the
        /// collection uses.
        /// </summary>
        private readonly ConnectorFixture _f;

        public FoundationTests(ConnectorFixture fixture)
        {
            _f = fixture;
        }

        /// <summary>
        /// Takes the text after the first ordinal match of the scheme name and trims it, so
        /// "Authorization=&lt;scheme&gt; abc " gives "abc". The header must contain the scheme for
        /// the result to make sense.
        /// </summary>
        private static string Token(string header) => header.Substring(header.IndexOf(ZalvaviaAuthHeader.Scheme, StringComparison.Ordinal) + ZalvaviaAuthHeader.Scheme.Length).Trim();

        [Fact]
        public void BaseUrl_AndTheAuthenticationHeaderOfTheServiceConnection()
        {
            // F1 runs with no connection parameters. F2 uses the Service connection, so its header
            // is expected to belong to the system account checked below.
            var engine = Run(
                Rule("F1", "{64009D64-2E8A-4395-8DA2-54B4D7F896A7}", new string[0], "save_result_to", "r_url") +
                Rule("F2", "{E8503B45-01A2-48E1-ABDD-30306E08DDAB}", Service, "save_result_to", "r_header"));

            // An empty findings string means every rule ran cleanly; otherwise the findings are
            // shown as the failure message.
            Assert.True(engine.Findings() == "", engine.Findings());
            // The base URL is expected to be https on this machine's host name, with a trailing
            // slash.
            Assert.Equal(new Uri("https://" + Dns.GetHostName() + "/").ToString(), engine.Var("r_url"));
            Assert.StartsWith("Authorization=", engine.Var("r_header"));
            // The token from the saved header must validate to a principal carrying the system
            // identity that the fixture expects.
            var system = new ClaimsPrincipal(_f.Validator.Validate(Token(engine.Var("r_header"))));
            Assert.Equal((6, true), (system.Id(), system.IsSystem()));
        }

        [Fact]
        public void Users_EmailNameDescriptionInfoGroupSearchesAndUiSettings()
        {
            // The core services module holds the in-memory store that the actions read. The store
            // is changed only under its lock, because the host reads it while serving requests.
            var core = (CoreServicesService)_f.Host.Modules.Single(m => m is CoreServicesService);
            lock (core.Store)
            {
                core.Store.Users.Single(u => u.Name == "alice").Description = "Reviewer";
                core.Store.Groups.Add(new GroupDto { Id = 10, Name = "Reviewers", Attributes = new[] { new UsmAttributeValueDto { ModuleCode = "docuBridge", Key = "site", Value = "Berlin" } } });
                core.Store.UiSettings[5] = new UserUiSettingsDto { RegionalFormat = "de-DE", ThemeName = "dark", UiLanguage = "de" };
            }

            // U2 looks up a name by user id, U5 matches user names with the a* wildcard, U7
            // matches e-mail addresses with a regular expression, and U8 reads UI settings.
            var engine = Run(
                Rule("U1", "{394B503A-0FBC-408B-B9E5-CA6FB9627C2B}", Service, "user_name", "alice", "save_email_to", "r_email") +
                Rule("U2", "{0B9C77B3-E3BE-4BBB-B628-8BE32A3BD954}", Service, "user_id", "6", "save_to_var", "r_name") +
                Rule("U3", "{96B07D60-F868-4346-8D98-7E9BB649A7BA}", Service, "user_name", "alice", "save_description_to", "r_description") +
                Rule("U4", "{7BFE327C-04BC-44EB-BE6C-B03A078A0061}", Service, "user_name", "alice", "save_result_to", "r_user") +
                Rule("U5", "{C8634ABE-6275-4B6C-A92A-C6655090918F}", Service, "user_name", "a*", "save_result_to", "r_users") +
                Rule("U6", "{34D3A94A-C050-4B19-9598-ABC634249EA6}", Service, "group_name", "Reviewers", "save_result_to", "r_group") +
                Rule("U7", "{910396E1-34B0-4DD9-ABDB-2C7BF2BEECCB}", Service, "email", @"@example\.org$", "save_result_to", "r_by_email") +
                Rule("U8", "{6F09E1D8-B368-467B-8472-0AB563B45EFA}", Service, "user_name", "alice", "save_result_to", "r_ui"));

            Assert.True(engine.Findings() == "", engine.Findings());
            Assert.Equal(("alice@example.org", "bob", "Reviewer"), (engine.Var("r_email"), engine.Var("r_name"), engine.Var("r_description")));
            Assert.Contains("<item name=\"Name\">alice</item>", engine.Xml("r_user"));
            // Both searches must return the same XML: exactly the one user that the single-user
            // lookup U4 returned, wrapped in a users element.
            Assert.Equal(engine.Xml("r_users"), engine.Xml("r_by_email"));
            Assert.Equal("<users>" + engine.Xml("r_user") + "</users>", engine.Xml("r_users"));
            // Group attributes are named module:key, and the group id follows as an item of its
            // own.
            Assert.Equal("<group><item name=\"docuBridge:site\">Berlin</item><item name=\"GroupId\">10</item></group>", engine.Xml("r_group"));
            // UI settings come back indented, so the expected line breaks are converted to make
            // the comparison hold on any platform.
            Assert.Equal("<items>\r\n  <item name=\"RegionalFormat\">de-DE</item>\r\n  <item name=\"ThemeName\">dark</item>\r\n  <item name=\"UiLanguage\">de</item>\r\n</items>".Replace("\r\n", Environment.NewLine), engine.Xml("r_ui"));
        }

        [Fact]
        public void User_HasAnItemPerAttribute_AndEachDistinctFunctionKey()
        {
            var core = (CoreServicesService)_f.Host.Modules.Single(m => m is CoreServicesService);
            lock (core.Store)
            {
                // Two attributes and two function keys, where one code is a prefix of the other;
                // both keys must survive as distinct entries.
                var bob = core.Store.Users.Single(u => u.Name == "bob");
                bob.Attributes = new[] { new UsmAttributeValueDto { ModuleCode = "docuBridge", Key = "site", Value = "Berlin" }, new UsmAttributeValueDto { ModuleCode = "docuBridge", Key = "phone", Value = "123" } };
                bob.FunctionKeys = new[] { new UsmFunctionKeyDto { ModuleCode = "docuBridge", FunctionCode = "Import1" }, new UsmFunctionKeyDto { ModuleCode = "docuBridge", FunctionCode = "Import" } };
            }

            var engine = Run(Rule("U9", "{7BFE327C-04BC-44EB-BE6C-B03A078A0061}", Service, "user_name", "bob", "save_result_to", "r_user"));

            Assert.True(engine.Findings() == "", engine.Findings());
            // Function keys are joined by | as module:code in their stored order. User attributes
            // are named by their key alone, unlike the module:key names of group attributes.
            Assert.EndsWith("<item name=\"FunctionKeys\">docuBridge:Import1|docuBridge:Import</item><item name=\"site\">Berlin</item><item name=\"phone\">123</item></user>", engine.Xml("r_user"));
        }

        [Fact]
        public void CloseConnections_LogsOutTheUserSession_TheNextActionLogsInAgain()
        {
            // C1 and C3 use the user connection, and C2 between them closes the connections, so C3
            // has to log in afresh.
            var engine = Run(
                Rule("C1", "{E8503B45-01A2-48E1-ABDD-30306E08DDAB}", User(_f), "save_result_to", "r_header") +
                Rule("C2", "{851457AE-30AA-4B7D-8117-6EC0E8B10520}", new string[0], "save_success_to", "r_closed") +
                Rule("C3", "{E8503B45-01A2-48E1-ABDD-30306E08DDAB}", User(_f), "save_result_to", "r_header2"));

            Assert.True(engine.Findings() == "", engine.Findings());
            Assert.Equal("True", engine.Var("r_closed"));
            // A new login must yield a different header.
            Assert.NotEqual(engine.Var("r_header"), engine.Var("r_header2"));
            // After a short pause, the token from the first header must no longer validate.
            Thread.Sleep(300);
            Assert.Null(_f.Validator.Validate(Token(engine.Var("r_header"))));
        }

        [Fact]
        public void AnUnknownUserAndAMissingDocumentId_GiveTheirFindings()
        {
            // M1 asks for a user id the store does not hold, and M2 sets an attribute with no
            // document to set it on.
            var engine = Run(
                Rule("M1", "{0B9C77B3-E3BE-4BBB-B628-8BE32A3BD954}", Service, "user_id", "99", "save_to_var", "r_name", "save_success_to", "r_name_ok") +
                Rule("M2", "{741D5E0F-48B3-4437-BBDC-0C607E90986C}", Service, "attribute_key", "XRV", "attribute_values", "final", "save_error_to", "r_error", "save_success_to", "r_set_ok"));

            var report = (FindingsReport)engine.RuntimeData.Reporting;
            // Finding texts are localization keys inside L10N[[...]]: the action's error and its
            // cause, joined by " | ".
            Assert.Equal("L10N[[i18n_txt_rpt_docubridge_error_getting_user_name]] | L10N[[User not found]]", report.Findings("M1").Single().Text);
            Assert.Equal("L10N[[i18n_txt_rpt_docubridge_error_setting_attribute]] | L10N[[i18n_txt_rpt_docubridge_error_missing_dvoid]]", report.Findings("M2").Single().Text);
            // Failed actions still write their variables: success is False and the name is empty.
            Assert.Equal(("False", "", "False"), (engine.Var("r_name_ok"), engine.Var("r_name"), engine.Var("r_set_ok")));
            // The missing document id also reaches the error variable, as a general error.
            Assert.Equal("<errors><general>i18n_txt_rpt_docubridge_error_missing_dvoid</general></errors>", engine.Xml("r_error"));
        }
    }
}
