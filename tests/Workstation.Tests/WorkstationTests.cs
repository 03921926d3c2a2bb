/*
 * Drives the main window of the workstation program end to end. Each test writes a profile or
 * binder into the configuration folder and opens the main form with WithMainForm. It then reaches
 * private controls through GetField and Click, and checks visible state, the dialog messages
 * recorded by the host, and the files or settings left behind. A dialog that the form opens is
 * answered by a handler registered with dialogs.On before the click that opens it, so that order
 * matters. Validation runs in the background, so tests poll with WaitUntil until IsValidating
 * drops. Process-wide changes such as PATH, the certificate store, app settings and pics.xml are
 * undone in finally blocks.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Xml;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using eValidatorWorkstation;
using Xunit;
using static Enterprise.Tests.EngineTestHost;
using static Enterprise.Tests.WorkstationHost;

namespace Enterprise.Tests
{
    public class WorkstationTests
    {
        /// <summary>
        /// Rule type shared by most tests. A rule of this type with save_value_to_variable stores
        /// its json_string in a runtime variable; the run test reads r_escaped back to check the
        /// stored text.
        /// </summary>
        private const string EscapeJson = "{24FDF41-FB2B-46E9-B4F5-0CF62C93B1A5}";

        /// <summary>
        /// Replace acts on R1's text before concatenation, so only R1's json_string becomes
        /// user-editable and shows in the settings grid. format defaults to "None"; tests that
        /// validate an application folder pass "eCTD".
        /// </summary>
        private static string TwoRules(string format = "None") => WriteProfile(
            Rule("R1", EscapeJson, "json_string", "a\"b", "save_value_to_variable", "r_escaped").Replace("<param name=\"json_string\">", "<param name=\"json_string\" enable_user_edit=\"true\">") +
            Rule("R2", EscapeJson, "json_string", "x", "save_value_to_variable", "r_other"), format);

        [Fact]
        public void MainWindowShowsTheProfileItems()
        {
            // The dialogs recorder collects every message box; an empty list at the end means
            // opening the profile raised none.
            WithMainForm(TwoRules(), (form, dialogs) =>
            {
                var tree = GetField<TreeView>(form, "_treeProfile");
                Assert.True(form.Visible);
                Assert.Equal("ZALVAVIA eValidator - Test", form.Text);
                // Single fails unless the tree has exactly one top node. The rules sit under it in
                // profile order and start checked; unchecking one is later saved as
                // enabled="false".
                var group = tree.Nodes.Cast<TreeNode>().Single();
                Assert.Equal("Group", group.Text);
                Assert.Equal(new[] { "R1", "R2" }, group.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.All(group.Nodes.Cast<TreeNode>(), n => Assert.True(n.Checked));
                Assert.Empty(dialogs.Messages);
            });
        }

        [Fact]
        public void ProfileSelectChoosesBinderAndLoadsItsDefaultProfile()
        {
            // ws_first is listed first, but default="true" on ws_default means choosing the binder
            // must load ws_default.
            var profiles = Path.Combine(ConfigPath, "Profiles");
            WriteProfile(Rule("A1", EscapeJson, "json_string", "x", "save_value_to_variable", "r_a"), path: Path.Combine(profiles, "ws_first.xml"));
            var preferred = WriteProfile(Rule("B1", EscapeJson, "json_string", "x", "save_value_to_variable", "r_b"), path: Path.Combine(profiles, "ws_default.xml"));
            var binder = Path.Combine(profiles, "ProfileBinder_ws.xml");
            File.WriteAllText(binder, "<binder name=\"Workstation binder\" tooltip=\"two profiles\"><Profile file=\"ws_first.xml\"/><Profile file=\"ws_default.xml\" default=\"true\"/></binder>");
            // Filled inside the dialog handler and asserted only after the form has closed.
            string shown = null;

            // No profile is passed, so the program asks for one at start. onStart puts the
            // ProfileSelect handler in place before that dialog can open.
            WithMainForm(null, (form, dialogs) =>
            {
                // Choosing the binder records both the binder path and its default profile path in
                // the utility settings.
                Assert.Equal(binder, GetUtil<string>("Binder"));
                Assert.Equal(preferred, GetUtil<string>("Profile"));
                Assert.Equal("B1", GetField<TreeView>(form, "_treeProfile").Nodes[0].Nodes[0].Text);
            }, onStart: dialogs => dialogs.On<ProfileSelect>(select =>
            {
                var list = GetField<ComponentOwl.BetterListView.BetterListView>(select, "listViewProfileBrowser");
                // List items are keyed by file path; Single fails if the binder is listed twice or
                // not at all.
                var item = list.Items.Single(i => (string)i.Key == binder);
                // The row text is the binder's name attribute, not its file name.
                shown = item.Text;
                item.Selected = true;
                Click(select, "btnOK");
            }));
            Assert.Equal("Workstation binder", shown);
        }

        [Fact]
        public void CustomisedProfileIsSaved()
        {
            // The path is kept so the saved XML can be reloaded after the form closes.
            var profile = TwoRules();
            WithMainForm(profile, (form, dialogs) =>
            {
                var tree = GetField<TreeView>(form, "_treeProfile");
                tree.Nodes[0].Nodes[1].Checked = false;

                // Selecting a rule node fills the settings grid with a PropertyBag for that rule.
                tree.SelectedNode = tree.Nodes[0].Nodes[0];
                var settings = (PropertyBag)GetField<PropertyGrid>(form, "_gridSettings").SelectedObject;
                var properties = TypeDescriptor.GetProperties(settings);
                // Only Severity and the user-editable parameter appear; R1's json_string is listed
                // because of the enable_user_edit flag.
                Assert.Equal(new[] { "Severity", "json_string" }, properties.Cast<PropertyDescriptor>().Select(p => p.Name));
                // GetStandardValues needs a descriptor context, supplied by Context. Two
                // severities are offered, and the second one is saved as severity="2", as asserted
                // below.
                var severities = properties["Severity"].Converter.GetStandardValues(new Context(properties["Severity"])).Cast<string>().ToList();
                Assert.Equal(2, severities.Count);
                properties["Severity"].SetValue(settings, severities[1]);
                properties["json_string"].SetValue(settings, "changed");

                var search = GetField<ToolStripTextBox>(form, "_txtSearch");
                search.Text = "R2";
                // Each search result is a SearchMatch whose Text names the matched field and whose
                // Item is the rule. Every match here must belong to R2.
                Click(form, "_btnSearch");
                var matches = GetField<ListBox>(form, "_listSearch");
                Assert.Contains("Name", matches.Items.Cast<SearchMatch>().Select(m => m.Text));
                Assert.All(matches.Items.Cast<SearchMatch>(), m => Assert.Equal("R2", m.Item.Name));
                // Selecting a match moves the tree selection to that rule.
                matches.SelectedIndex = 0;
                Assert.Equal("R2", tree.SelectedNode.Text);

                // Save writes back to the same file it loaded, and its confirmation must be the
                // only message.
                Click(form, "_btnSave");
                Assert.Equal("The profile has been saved.", dialogs.Messages.Single());
            });

            var saved = new XmlDocument();
            saved.Load(profile);
            Assert.Equal("false", saved.SelectSingleNode("//rule[@name='R2']/@enabled").Value);
            Assert.Equal("2", saved.SelectSingleNode("//rule[@name='R1']/@severity").Value);
            Assert.Equal("changed", saved.SelectSingleNode("//rule[@name='R1']//param[@name='json_string']").InnerText);
        }

        /// <summary>The property grid's context for a property's standard values.</summary>
        private class Context : ITypeDescriptorContext
        {
            public Context(PropertyDescriptor property) { PropertyDescriptor = property; }
            /// <summary>
            /// The converter is only given the descriptor. Other members return null or do nothing,
            /// and OnComponentChanging returns true so no change is refused.
            /// </summary>
            public IContainer Container => null;
            public object Instance => null;
            public PropertyDescriptor PropertyDescriptor { get; }
            public object GetService(Type serviceType) => null;
            public void OnComponentChanged() { }
            public bool OnComponentChanging() => true;
        }

        /// <summary>An eCTD application folder holding sequence 0000.</summary>
        private static string Sequence()
        {
            // Returns the sequence folder itself, not its parent, because ApplicationPath is set
            // to it. The index.xml file is what sets this apart from the empty 0000 folder that a
            // later test expects to be rejected.
            var sequence = Path.Combine(NewTempFolder("app"), "0000");
            Directory.CreateDirectory(sequence);
            File.WriteAllText(Path.Combine(sequence, "index.xml"), "<ectd/>");
            return sequence;
        }

        [Fact]
        public void ValidatesApplicationFolderAndAbortsARun()
        {
            var profile = WriteProfile(Rule("R1", EscapeJson, "json_string", "a\"b", "save_value_to_variable", "r_escaped") +
                                       Rule("R2", "{00000000-0000-0000-0000-000000000000}").Replace("<rule guid=\"R2\"", "<rule severity=\"2\" guid=\"R2\""), "eCTD", settings: "");
            WithMainForm(profile, (form, dialogs) =>
            {
                SetUtil("ApplicationPath", Sequence());
                Click(form, "_btnStart");
                // Right after the click the run is still going, so the test polls until
                // IsValidating clears.
                Assert.True(form.Presenter.IsValidating);
                WaitUntil(() => !form.Presenter.IsValidating);

                var results = GetField<ComponentOwl.BetterListView.BetterListView>(form, "_listResults");
                // Two rows: the group summary with its counters, and a row linking to the report.
                Assert.Equal(new[] { "Group", "Show Report" }, results.Items.Select(i => i.Text));
                Assert.Equal(new[] { "0", "1" }, results.Items[0].SubItems.Skip(1).Select(s => s.Text));
                // The row's Url property is read by reflection because the item is only known here
                // as a list item.
                var report = (string)results.Items[1].GetType().GetProperty("Url").GetValue(results.Items[1]);
                // The report must be written under the configured ReportFolder and exist on disk.
                Assert.StartsWith(GetUtil<string>("ReportFolder"), report);
                Assert.True(File.Exists(report));
                // The stored value keeps the JSON escaping: the quote inside a"b comes back
                // preceded by a backslash.
                Assert.Equal("a\\\"b", form.Presenter.Handler.GetRuntimeVariable("r_escaped", ""));
            });

            // a loop that only an abort ends: [while] repeats until an exit point completes, and it has none
            var slow = WriteProfile("<loop guid=\"L1\" id=\"1.1\" name=\"Loop\" foreach=\"[while]\" initrule=\"S1\">" +
                                    Rule("S1", EscapeJson, "json_string", "[mod_param:#index]", "save_value_to_variable", "r_pass").Replace("<rule ", "<rule loopinit=\"true\" ") + "</loop>", "eCTD");
            WithMainForm(slow, (form, dialogs) =>
            {
                SetUtil("ApplicationPath", Sequence());
                Click(form, "_btnStart");
                // Aborting too early could miss the loop. The test waits until the worker thread
                // exists and at least one second has passed, within the longer limit given.
                var started = DateTime.Now;
                WaitUntil(() => form.Presenter.Handler.GetWorkflowWorker().WorkerThread != null && DateTime.Now > started.AddSeconds(1), 20);
                // Abort first asks for confirmation; that question must be the only recorded
                // message.
                Click(form, "_btnAbort");
                WaitUntil(() => !form.Presenter.IsValidating, 10);
                Assert.Equal("Abort the validation?", dialogs.Messages.Single());
                // An aborted run produces no report, so ReportPath stays empty. The non-empty
                // r_pass shows the loop's init rule ran before the abort.
                Assert.Equal("", form.Presenter.ReportPath);
                Assert.NotEqual("", form.Presenter.Handler.GetRuntimeVariable("r_pass", ""));
                Assert.Equal("Aborted", GetField<ToolStripStatusLabel>(form, "_lblProgress").Text);
            });
        }

        [Fact]
        public void OpensTheReportInTheDefaultBrowser()
        {
            // the default browser as xdg-settings names it: a desktop file whose program writes
            // down the address it is given
            var bin = NewTempFolder("bin");
            // The stub browser writes its first argument here; the test reads it back to see what
            // was opened.
            var opened = Path.Combine(bin, "opened.txt");
            File.WriteAllText(Path.Combine(bin, "xdg-settings"), "#!/bin/sh\necho testbrowser.desktop\n");
            // printf '%s' writes the argument with no trailing newline, so the file can be
            // compared exactly with ReportPath.
            File.WriteAllText(Path.Combine(bin, "testbrowser"), "#!/bin/sh\nprintf '%s' \"$1\" > " + opened + "\n");
            // Both stubs must be executable before the program looks them up. WaitForExit makes
            // sure chmod has finished.
            Process.Start("chmod", "+x " + bin + "/xdg-settings " + bin + "/testbrowser").WaitForExit();
            var path = Environment.GetEnvironmentVariable("PATH");
            // Prepending the stub folder makes these scripts win over any real programs of the
            // same name. The old PATH is restored in finally.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            var profile = WriteProfile(Rule("R1", EscapeJson, "json_string", "x", "save_value_to_variable", "r_escaped"), "eCTD", settings: "");
            try
            {
                WithMainForm(profile, (form, dialogs) =>
                {
                    // The desktop file goes under XDG_DATA_HOME, which the host is expected to
                    // set. Its %u passes the opened path to the stub as $1.
                    var applications = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "applications");
                    Directory.CreateDirectory(applications);
                    File.WriteAllText(Path.Combine(applications, "testbrowser.desktop"), "[Desktop Entry]\nExec=testbrowser %u\n");
                    SetUtil("ApplicationPath", Sequence());
                    Click(form, "_btnStart");
                    WaitUntil(() => !form.Presenter.IsValidating);

                    Click(form, "_btnReport");
                    // The file can exist before it has been written, so the wait also requires a
                    // non-zero length.
                    WaitUntil(() => File.Exists(opened) && new FileInfo(opened).Length > 0, 20);
                    Assert.Equal(form.Presenter.ReportPath, File.ReadAllText(opened));
                    Assert.Empty(dialogs.Messages);
                });
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void OptionsChangeTheSettings()
        {
            WithMainForm(TwoRules(), (form, dialogs) =>
            {
                // Options is modal, so its handler must be registered before _btnOptions is
                // clicked.
                dialogs.On<Options>(options =>
                {
                    // an unactivated licence keeps timestamped report folders on
                    Assert.False(GetField<CheckBox>(options, "checkBoxTimestampSubfolder").Enabled);
                    // The sequence number is set as the four-character text 0042 and must come
                    // back as the same string from the settings.
                    GetField<TextBox>(options, "txtInitialSequence").Text = "0042";
                    GetField<CheckBox>(options, "checkBoxOfflineValidation").Checked = true;
                    Click(options, "btnOK");
                });
                Click(form, "_btnOptions");

                Assert.Equal("0042", GetUtil<string>("InitialSequenceNumber"));
                Assert.True(GetUtil<bool>("IsOfflineValidation"));
                // Timestamped folders stay on because the disabled checkbox cannot be turned off.
                Assert.True(GetUtil<bool>("IsCreateDateTimeFolder"));
                // The offline flag is also written to the app configuration, not just to the
                // utility settings.
                Assert.True(ZALVAVIA.Automator.Globals.Config.GetAppSetting<bool>("offline_validation", false));
            });
        }

        [Fact]
        public void ProxyPasswordIsSavedEncryptedWithTheUsersCertificate()
        {
            var folder = NewTempFolder("cert");
            // Creates a self-signed certificate with its key, then packs both into a PKCS#12 file
            // using SHA1/3DES protection, which X509Certificate2 loads below.
            var openssl = Process.Start(new ProcessStartInfo("/bin/sh", "-c \"openssl req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 2 -subj /CN=workstation-test 2>/dev/null" +
                " && openssl pkcs12 -export -inkey key.pem -in cert.pem -out cert.pfx -passout pass:test -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1\"") { WorkingDirectory = folder, UseShellExecute = false });
            openssl.WaitForExit();
            var certificate = new X509Certificate2(Path.Combine(folder, "cert.pfx"), "test", X509KeyStorageFlags.Exportable);
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            // The certificate goes into the current user's personal store so the program can find
            // it by thumbprint. It is removed in finally.
            store.Add(certificate);
            try
            {
                // the password saved before names the certificate
                SetUtil("ProxyPassword", "/!!!/" + certificate.Thumbprint);
                WithMainForm(TwoRules(), (form, dialogs) =>
                {
                    dialogs.On<Options>(options =>
                    {
                        // The proxy dialog opens from Options. Its handler is already registered,
                        // and its OK takes effect even though Options is then cancelled.
                        Click(options, "btnWebProxy");
                        Click(options, "btnCancel");
                    });
                    dialogs.On<ProxyCredentials>(proxy =>
                    {
                        GetField<CheckBox>(proxy, "checkBoxBypassProxy").Checked = false;
                        GetField<CheckBox>(proxy, "checkBoxProxyUseDefaultCredentials").Checked = false;
                        GetField<TextBox>(proxy, "txtProxyUrl").Text = "http://127.0.0.1:3128";
                        GetField<TextBox>(proxy, "txtProxyUser").Text = "user";
                        GetField<TextBox>(proxy, "txtProxyPassword").Text = "secret";
                        // With encryption on, the typed password must not be saved as plain text.
                        GetField<CheckBox>(proxy, "checkBoxEncryptPassword").Checked = true;
                        Click(proxy, "btnOK");
                    });
                    Click(form, "_btnOptions");
                });

                var saved = GetUtil<string>("ProxyPassword");
                Assert.EndsWith("/!!!/" + certificate.Thumbprint, saved);
                var cms = new EnvelopedCms();
                // The text before the marker is decoded from base64 as CMS enveloped data. It is
                // decrypted with the certificate's private key, and the content must be the UTF-8
                // password typed above.
                cms.Decode(Convert.FromBase64String(saved.Substring(0, saved.IndexOf("/!!!/"))));
                cms.Decrypt(new X509Certificate2Collection(certificate));
                Assert.Equal("secret", Encoding.UTF8.GetString(cms.ContentInfo.Content));
                Assert.Equal("http://127.0.0.1:3128", ProxyAssembly.MyProxy.ProxyUrl);
                Assert.False(ProxyAssembly.MyProxy.IsProxyBypass);
                // The same encrypted value must be in the executable's configuration file under
                // proxy_password.
                Assert.Equal(saved, ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["proxy_password"].Value);
            }
            finally
            {
                store.Remove(certificate);
                store.Close();
            }
        }

        [Fact]
        public void ConfigurationUpdateFromTheUpdateServerRunsTheUpdateProfile()
        {
            // Binding to port 0 lets the system pick a free port. The listener is stopped so
            // HttpListener can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/updates/";
            listener.Stop();
            var server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            string query = null;
            // Answers exactly one request: it captures the query string and replies with a
            // configuration update and no software update.
            var answer = Task.Run(() =>
            {
                var context = server.GetContext();
                query = context.Request.Url.Query;
                var body = Encoding.UTF8.GetBytes("{\"ConfigurationUpdate\":{\"Version\":\"2024.2\",\"DownloadUrl\":\"http://127.0.0.1/cfg-2024.2.zip\"," +
                                                  "\"ImportantSections\":[{\"Type\":\"General\",\"Text\":\"read me\"}]},\"UpdatesAreExchangeable\":false}");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            // The configuration update runs this profile, so it must exist before the update
            // starts.
            WriteProfile(Rule("U1", EscapeJson, "json_string", "x", "save_value_to_variable", "r_updated"), path: Path.Combine(ConfigPath, "Profiles", "Profile_ConfigurationUpdate.xml"));
            var profile = TwoRules();
            try
            {
                WithMainForm(profile, (form, dialogs) =>
                {
                    ZALVAVIA.Automator.Globals.Config.AddAppSetting("update_server_url", url);
                    bool offered = false;
                    dialogs.On<eValidatorWorkstation.ViewsPresenters.Updates.UpdatesForm>(updates =>
                    {
                        // The dialog must offer the configuration update while hiding the software
                        // update button.
                        offered = GetField<Label>(updates, "labelConfigurationUpdate").Visible && !GetField<Button>(updates, "btnSoftwareUpdate").Visible;
                        Click(updates, "btnConfigurationUpdate");
                    });
                    Click(form, "_btnUpdates");
                    // The update finishes with two messages; only the second, the restart notice,
                    // is checked.
                    WaitUntil(() => !form.Presenter.IsValidating && dialogs.Messages.Count == 2);

                    Assert.True(offered);
                    // The request must carry the licence type and an automatic target version.
                    Assert.Contains("license_type=", query);
                    Assert.Contains("target_version=auto", query);
                    Assert.Equal("The configuration has been updated. Please restart the program.", dialogs.Messages[1]);
                    // After the update the active profile is still the one the test opened.
                    Assert.Equal(profile, GetUtil<string>("Profile"));
                });
            }
            finally
            {
                // Resets the server setting and closes the listener so later tests do not reach
                // this server.
                ZALVAVIA.Automator.Globals.Config.AddAppSetting("update_server_url", "");
                server.Close();
            }
        }

        [Fact]
        public void ConfigurationUpdateWhosePackageIsMissingDidNotFinish()
        {
            var url = "http://127.0.0.1:" + FreePort() + "/updates/";
            // The handler returns a JSON update pointing at package.zip under the same server, and
            // null for the package request itself.
            var server = Serve(url, request => request.Url.AbsolutePath.EndsWith("package.zip") ? null :
                Encoding.UTF8.GetBytes("{\"ConfigurationUpdate\":{\"Version\":\"2024.2\",\"DownloadUrl\":\"" + url + "package.zip\"}}"));
            // Uses the real update profile from the repository so the failure path runs through
            // it.
            File.Copy(Path.Combine(RepoRoot, "config", "Profiles", "Profile_ConfigurationUpdate.xml"), Path.Combine(ConfigPath, "Profiles", "Profile_ConfigurationUpdate.xml"), true);
            var profile = TwoRules();
            try
            {
                WithMainForm(profile, (form, dialogs) =>
                {
                    ZALVAVIA.Automator.Globals.Config.AddAppSetting("update_server_url", url);
                    // Each entry joins a file path with its last write time. Any added, removed or
                    // rewritten file changes the list, so equality below shows the failed update
                    // left the configuration untouched.
                    var configuration = Directory.GetFiles(ConfigPath, "*", SearchOption.AllDirectories).Select(f => f + File.GetLastWriteTimeUtc(f).Ticks).ToList();
                    dialogs.On<eValidatorWorkstation.ViewsPresenters.Updates.UpdatesForm>(updates => Click(updates, "btnConfigurationUpdate"));
                    Click(form, "_btnUpdates");
                    WaitUntil(() => !form.Presenter.IsValidating && dialogs.Messages.Count == 1);

                    // The failure must give exactly one message, the unfinished notice.
                    Assert.Equal("The configuration update did not finish.", dialogs.Messages[0]);
                    Assert.Equal(configuration, Directory.GetFiles(ConfigPath, "*", SearchOption.AllDirectories).Select(f => f + File.GetLastWriteTimeUtc(f).Ticks));
                    Assert.Equal(profile, GetUtil<string>("Profile"));
                });
            }
            finally
            {
                ZALVAVIA.Automator.Globals.Config.AddAppSetting("update_server_url", "");
                server.Close();
            }
        }

        [Fact]
        public void MissingOrEmptyApplicationFolderGivesTheProgramsMessage()
        {
            WithMainForm(TwoRules("eCTD"), (form, dialogs) =>
            {
                // The sequence folder and its parent are never created, so Start must ask for a
                // folder.
                SetUtil("ApplicationPath", Path.Combine(NewTempFolder("app"), "missing", "0000"));
                Click(form, "_btnStart");
                WaitUntil(() => dialogs.Messages.Count == 1);
                Assert.Equal("Please select the application folder to validate.", dialogs.Messages[0]);

                var empty = Path.Combine(NewTempFolder("app"), "0000");
                Directory.CreateDirectory(empty);
                SetUtil("ApplicationPath", empty);
                Click(form, "_btnStart");
                WaitUntil(() => dialogs.Messages.Count == 2);
                // An existing but empty sequence folder is rejected with a message that ends with
                // its path on a new line. No run starts.
                Assert.Equal("The application folder does not match the profile.\n" + empty, dialogs.Messages[1]);
                Assert.False(form.Presenter.IsValidating);
            });
        }

        [Fact]
        public void ProfileSelectListsABinderWithoutPicture()
        {
            var profiles = Path.Combine(ConfigPath, "Profiles");
            // Only the binder is written here; pics.xml is swapped below so no picture entry can
            // match it.
            var binder = Path.Combine(profiles, "ProfileBinder_nopicture.xml");
            File.WriteAllText(binder, "<binder name=\"Binder without picture\"><Profile file=\"ws_nopicture.xml\"/></binder>");
            var pictures = Path.Combine(profiles, "pics.xml");
            // The original pictures file is kept and written back in finally, along with deleting
            // the binder, so later tests see the real configuration.
            var original = File.ReadAllText(pictures);
            File.WriteAllText(pictures, "<pictures/>");
            string shown = null;
            try
            {
                WithMainForm(TwoRules(), (form, dialogs) =>
                {
                    dialogs.On<ProfileSelect>(select =>
                    {
                        var list = GetField<ComponentOwl.BetterListView.BetterListView>(select, "listViewProfileBrowser");
                        // The binder must still be listed by name even without a picture; the
                        // dialog is then cancelled.
                        shown = list.Items.Single(i => (string)i.Key == binder).Text;
                        Click(select, "btnCancel");
                    });
                    Click(form, "_btnProfile");
                });
            }
            finally
            {
                File.WriteAllText(pictures, original);
                File.Delete(binder);
            }
            // Checked after cleanup, so the files are restored even when the listing fails.
            Assert.Equal("Binder without picture", shown);
        }
    }
}
