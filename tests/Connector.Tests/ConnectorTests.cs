/*
 * Exercises the docuBridge Connector and the connections it opens, with ConnectorFixture supplying
 * the root folder, the store contents, a token validator and Connect. Connect with a name and a
 * password opens a user-mode connection; with a name alone it opens a service-mode one. Each test
 * disposes its connection through using. Together the tests cover the version floor when loading,
 * the identity behind each mode's token, archive operations on documents and objects, the path of
 * a submission from pool to published files, and how the current view skips leaves it cannot find.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using Xunit;
using ZALVAVIA.Automator.docuBridge;
using Zalvavia.Api.Security;

namespace Connector.Tests
{
    /// <summary>
    /// 003's Connector loading the 22.2 connector (004) and the connection's operations the docuBridge
    /// actions (049) call, against the stand-in services.
    /// </summary>
    [Collection("connector")]
    public class ConnectorTests
    {
        private readonly ConnectorFixture _f;

        public ConnectorTests(ConnectorFixture fixture)
        {
            _f = fixture;
        }

        /// <summary>
        /// Returns what follows the auth scheme in the header, trimmed; for "&lt;scheme&gt; abc"
        /// that is "abc". The scheme must be present in the header.
        /// </summary>
        private static string Token(string authHeader) => authHeader.Substring(authHeader.IndexOf(ZalvaviaAuthHeader.Scheme, StringComparison.Ordinal) + ZalvaviaAuthHeader.Scheme.Length).Trim();

        [Fact]
        public void Connector_LoadsConnector222_AndRefusesAVersionBelowIt()
        {
            // The configuration path is the config folder under the fixture root.
            Assert.Equal(Path.Combine(_f.Root, "config"), _f.Connector.GetZalvaviaConfigPath());

            var older = Path.Combine(_f.Root, "older");
            Directory.CreateDirectory(Path.Combine(older, "connector-21.1"));
            // The 22.2 assembly is copied under a folder named for 21.1, so the requested version
            // is the only thing that differs.
            File.Copy(Path.Combine(_f.DocuBridgeFolder, "connector-22.2", "docuBridgeConnector222.dll"), Path.Combine(older, "connector-21.1", "docuBridgeConnector222.dll"));
            var e = Assert.Throws<ArgumentException>(() => new ZALVAVIA.Automator.docuBridge.Connector("21.1", false, older));
            // The refusal names the lowest version that is accepted.
            Assert.Contains("'22.2'", e.Message);
        }

        [Fact]
        public void UserModeLogsInWithNameAndPassword_ServiceModeUsesTheSystemToken()
        {
            string userToken;
            using (var user = _f.Connect("alice", "secret"))
            {
                userToken = Token(user.GetAuthHeader());
                var session = new ClaimsPrincipal(_f.Validator.Validate(userToken));
                // The user's token resolves to user 5 and is not a system session.
                Assert.Equal((5, false), (session.Id(), session.IsSystem()));
                Assert.Equal("Cover letter", ((Document)user.Get(new[] { "D6" }).Single()).Description);
            }

            // After disposal and this pause the token must no longer validate; the test does not
            // tell a logout apart from an expiry.
            Thread.Sleep(300);
            Assert.Null(_f.Validator.Validate(userToken));

            using (var service = _f.Connect("bob"))
            {
                // Without a password the connection uses a system token belonging to user 6.
                var system = new ClaimsPrincipal(_f.Validator.Validate(Token(service.GetAuthHeader())));
                Assert.Equal((6, true), (system.Id(), system.IsSystem()));
                Assert.Equal("Cover letter", ((Document)service.Get(new[] { "D6" }).Single()).Description);
            }
        }

        [Fact]
        public void WrongPassword_GivesTheConnectorsLoginError()
        {
            var e = Assert.Throws<Exception>(() => _f.Connect("alice", "wrong"));
            // The connector's own message, with the user name quoted, is passed on unchanged.
            Assert.Equal("Unable to login user 'alice' because: Invalid user name or password.", e.Message);
        }

        [Fact]
        public void ArchiveOperations_ReturnWhatTheServicesHold()
        {
            using (var db = _f.Connect("bob"))
            {
                // The search matches the XAF attribute and yields one document carrying both
                // version numbers.
                Assert.Equal(new[] { "0000", "0001" }, db.Search("<criteria><condition key='XAF' op='EQ' value='APP-1'/></criteria>", null).Single().Versions.Select(v => v.VersionNo));
                Assert.Equal("O5", db.GetRelatedSequences("app-1", "0001").Single().Id);
                // For 0001 the previous sequence is 0000 with folder O3, returned as the pair
                // shown.
                Assert.Equal(Tuple.Create("O3", "0000"), db.GetPreviousSequenceAndFolderId("APP-1", "0001", "XAF"));

                db.SetAttribute("O5", "XRV", new object[] { "final" });
                Assert.Equal("final", db.Get(new[] { "O5" }).Single().Attributes.Single(a => a.Key == "XRV").Value.Single());
                Assert.Equal(new object[] { "Germany", "France" }, db.GetDictionary("COUNTRY").Select(i => i.Value));
                Assert.Equal("22.2.1", db.GetVersionInformation().Single().VersionActual);

                var file = Path.Combine(_f.Root, "letter");
                // With true, ".pdf" is appended to the given name, as the read below shows; the
                // copy further down passes false with the full file name.
                Assert.True(db.GetContent("O8", file, true));
                Assert.Equal(ConnectorFixture.Pdf, File.ReadAllText(file + ".pdf"));
                // The import returns several ids; the third is the simple object holding the file,
                // whose page count and size are checked next.
                var ids = db.ImportSingleDocument(file + ".pdf", true, "LETTER", "1", "Second letter");
                var imported = (SimpleObject)db.Get(new[] { ids[2] }).Single();
                Assert.Equal((2, (long?)ConnectorFixture.Pdf.Length), (imported.Pages, imported.Size));
                // Delete answers with a list of three counts, compared as a whole here and again
                // for the copy below.
                Assert.Equal(new List<int> { 1, 1, 1 }, db.Delete(ids[0]));

                var copy = db.Copy("O8", "2", null, null, false, false, true);
                // Copying O8 as version 2 adds that version to D6, so O8 belongs to D6.
                Assert.Equal(new[] { "1", "2" }, ((Document)db.Get(new[] { "D6" }).Single()).Versions.Select(v => v.VersionNo));
                Assert.True(db.GetContent(copy, file + "-copy.pdf", false));
                Assert.Equal(new List<int> { 0, 0, 1 }, db.Delete(copy));

                // The value 3 is read back as the flags View | EditAttributes for group 10.
                db.SetClassicUserPermission(new[] { "D6" }, new[] { 10 }, 3, "group", true);
                var permission = db.Get(new[] { "D6" }).Single().Permissions.Single();
                Assert.Equal((PermissionSubjectType.Group, 10, Permissions.View | Permissions.EditAttributes), (permission.SubjectType, permission.SubjectId, permission.Value));
                // ExecuteProcedure passes named arguments and reports success as true.
                Assert.True(db.ExecuteProcedure(new[] { "D6" }, "Renumber", new Dictionary<string, object> { ["start"] = 1 }));
            }
        }

        [Fact]
        public void SubmissionOperations_ImportPublishExchangeAndCurrentView()
        {
            using (var db = _f.Connect("bob"))
            {
                Assert.Equal("incoming", db.GetPools(PoolType.Import).Single().Name);
                // The location info for app-2 gives the index.xml path relative to the pool.
                var index = db.GetImportLocationInfo("incoming", "app-2", true).Single();
                Assert.Equal("app-2/0000/index.xml", index.Path);
                var preview = db.GetSubmissionImportPreview("incoming", new[] { index.Path }).Single();
                // The preview reads the enforced version, the general version, the region and the
                // regional version from that index.
                Assert.Equal(("0000", "3.2", "us", "2.01"), (preview.EnforceVersionNo, preview.GeneralVersion, preview.RegionalFormat, preview.RegionalVersion));

                // The preset attributes from the preview are passed back unchanged with the
                // import.
                var importJob = db.ImportSubmissions("incoming", null, new[] { new ImportSubmission { Path = index.Path, AttributePresets = preview.AttributePresets, SetAsCurrentVersion = true } });
                Assert.Contains("app-2/0000", db.GetJobLog(importJob, "en", 0, 10).Single().Message);
                var application = db.GetRelatedApplications("app-2").Single();
                var folder = db.GetRelatedSequences("app-2", "0000").Single();

                // Publishing needs the application id that only exists after the import, so it
                // must come after it.
                var publishJob = db.Publish(PoolType.Publishing, "outgoing", "app-2", application.Id, null, null, new PublishingFormat { FormatName = "eCTD" });
                Assert.Contains("app-2/0000/m1/us/cover.pdf", db.GetJobResults(publishJob)["files"]);
                // The job is read through the job management client that the connection exposes as
                // IFoundationConnector; user 6 is the service-mode user.
                var job = ((ZALVAVIA.Automator.IFoundationConnector)db).Get<ZALVAVIA.Automator.IJobManagementServicesClient>().GetJob(publishJob);
                Assert.Equal(("Completed", "Publish", "6"), (job["_status"], job["_type"], job["_user_id"]));
                // The published file holds the same bytes as the object's content.
                Assert.Equal(ConnectorFixture.Pdf, File.ReadAllText(Path.Combine(_f.Pools, "outgoing", "app-2", "0000", "m1", "us", "cover.pdf")));

                db.ExchangeExport("exchange", "app-2.zip", new[] { folder.Id }, false);
                db.ExchangeImport("exchange", "app-2.zip");
                // Importing the package that was just exported adds a second folder for sequence
                // 0000.
                Assert.Equal(2, db.GetRelatedSequences("app-2", "0000").Count());

                // Leaf paths are written as sequence, module and leaf id, separated by
                // backslashes.
                var view = db.GetCurrentView("O5", "0001", new[] { @"0001\m5\stf-1" });
                var document = view.SelectSingleNode("/root/document");
                Assert.Single(view.SelectNodes("/root/document"));
                Assert.Equal(("report.xml", "0001", "STUDY-1", "stf-1"),
                    (document["file"].InnerText, document["sequence"].InnerText, document["study"]["study-id"].InnerText, document["study"]["stf"].InnerText));
            }
        }

        [Fact]
        public void CurrentView_SkipsALeafNotInTheView_AndStillAddsTheLeavesAfterIt()
        {
            using (var db = _f.Connect("bob"))
            {
                // A missing leaf is skipped without ending the walk, so only stf-1 yields a
                // document.
                var view = db.GetCurrentView("O5", "0001", new[] { @"0001\m5\stf-missing", @"0001\m5\stf-1" });
                Assert.Equal("report.xml", Assert.Single(view.SelectNodes("/root/document").Cast<System.Xml.XmlNode>())["file"].InnerText);
            }
        }
    }
}
