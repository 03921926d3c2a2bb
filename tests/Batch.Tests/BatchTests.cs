/*
 * Drives the batch window end to end. Each test opens the main form through WithMainForm, adds
 * rows by folder path or from a saved XML list, and checks the row data and cells the form shows.
 * Jobs mostly run through the fake console, whose Application folders hold shell scripts, so the
 * lines a script echoes become progress, result and report cells. One test points the runner at
 * the built console instead. MaxParallel is a shared setting that two tests change and then put
 * back to 1 once the form has closed.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using eValidatorBatchProcessing;
using Xunit;
using static Enterprise.Tests.BatchHost;
using static Enterprise.Tests.EngineTestHost;

namespace Enterprise.Tests
{
    public class BatchTests
    {
        /// <summary>
        /// Reads the application folder path kept in a row's data; the tests compare rows by this
        /// value rather than by key.
        /// </summary>
        private static string Row(MainForm form, string key) => form.GetRowData(key)["application"];

        [Fact]
        public void JobListAddsSavesLoadsAndRemembersLists()
        {
            // Both application folders hold a 0000 sequence and are created b first, so the a, b
            // order asserted below does not simply follow creation order.
            var parent = NewTempFolder("apps");
            foreach (var name in new[] { "b", "a" })
                Directory.CreateDirectory(Path.Combine(parent, name, "0000"));
            // An application folder with an empty script, added on its own as a single row.
            var single = Application("");
            var lists = NewTempFolder("lists");
            var list = Path.Combine(lists, "batch.xml");
            var rescan = Path.Combine(lists, "rescan.xml");
            // The only row names the parent folder with rescan set. Loading it yields one row per
            // child application, a and b, rather than the parent itself, and each keeps the row's
            // profile p.xml.
            File.WriteAllText(rescan, "<batchlist><row application=\"" + parent + "\" profile=\"p.xml\" rescan=\"true\"/></batchlist>");

            WithMainForm((form, dialogs) =>
            {
                // Adding the parent adds one row for each child application. Adding single adds a
                // row for that folder itself, which gives three rows.
                form.AddRowsByPath(parent);
                form.AddRowsByPath(single);
                var expected = new[] { Path.Combine(parent, "a"), Path.Combine(parent, "b"), single };
                Assert.Equal(expected, form.GetRowKeys().Select(k => Row(form, k)));

                form.GetPresenter().SaveBatchList(list);
                // With true the call empties the grid, as the next assertion checks, so the reload
                // starts from nothing.
                form.DeleteSelectedRows(true);
                Assert.Empty(form.GetRowKeys());
                form.GetPresenter().LoadBatchList(list);
                Assert.Equal(expected, form.GetRowKeys().Select(k => Row(form, k)));
                // Loaded rows carry the current ReportFolder setting in their report column.
                Assert.All(form.GetRowKeys(), k => Assert.Equal(GetUtil<string>("ReportFolder"), form.GetRowData(k)["report"]));

                form.DeleteSelectedRows(true);
                form.GetPresenter().LoadBatchList(rescan);
                // Only a and b come back: the rescanned parent expands to its children, and single
                // is not in this list.
                Assert.Equal(expected.Take(2), form.GetRowKeys().Select(k => Row(form, k)));
                Assert.All(form.GetRowKeys(), k => Assert.Equal("p.xml", form.GetRowData(k)["profile"]));

                // The recent-list setting is newest first, so the rescan list loaded last comes
                // before the saved batch list.
                Assert.Equal(new[] { rescan, list }, GetUtil<List<string>>("MostRecentLists").Take(2));
                // Each entry of the recent-lists drop-down keeps its file path in Tag, in the same
                // order as the setting.
                var recent = GetField<ToolStripDropDownButton>(form, "ddRecent").DropDownItems;
                Assert.Equal(new object[] { rescan, list }, recent.Cast<ToolStripItem>().Select(i => i.Tag));
                form.DeleteSelectedRows(true);
                // Clicking the second entry loads the saved list again, which brings back all
                // three rows.
                recent[1].PerformClick();
                Assert.Equal(3, form.GetRowKeys().Count());
            });
        }

        [Fact]
        public void RowsShowWhatTheChildPrinted()
        {
            // Jobs run through the fake console, so each application's script supplies the output
            // lines the rows show.
            UseFakeConsole();
            var report = Path.Combine(NewTempFolder("report"), "report.html");
            // This script reports progress, result counts with colours, a report path and a
            // closing *** line, and its row ends as Completed. In the result line, Error:2 takes
            // the second colour of the middle list, #FF0000.
            var done = Application("echo 'Progress:50.00 %;Checking;now'\necho 'L10NResults:Info:0;Error:2|#0000FF;#FF0000|#00AA00'\necho 'Report:" + report + "'\necho '***'\n");
            // Here the result counts are zero, an Error:! line follows, and the script exits with
            // 3. With Error:0 the cell takes the third field, #008000, and the progress cell shows
            // the text after Error:!, with no report file.
            var failed = Application("echo 'L10NResults:Info:0;Error:0|#0000FF;#FF0000|#008000'\necho 'Error:!The report could not be written'\nexit 3\n");

            WithMainForm((form, dialogs) =>
            {
                form.AddRowsByPath(done);
                form.AddRowsByPath(failed);
                var keys = form.GetRowKeys().ToList();
                form.GetPresenter().StartJobs();
                // Waiting for the second row's progress as well ensures both rows have reached
                // their final text, not just that no job is running.
                WaitUntil(() => !form.GetPresenter().IsJobRunning() && Progress(form, keys[1]) != "");

                Assert.Equal("Completed", Progress(form, keys[0]));
                Assert.Equal("Error:2", Cell(form, keys[0], "Error").Text);
                Assert.Equal("Info:0", Cell(form, keys[0], "Info").Text);
                Assert.Equal(ColorTranslator.FromHtml("#FF0000"), Cell(form, keys[0], "Error").ForeColor);
                // The report cell keeps the full path in Tag and shows only the file name.
                Assert.Equal(report, Cell(form, keys[0], "_report_file").Tag);
                Assert.Equal("report.html", Cell(form, keys[0], "_report_file").Text);

                Assert.Equal("The report could not be written", Progress(form, keys[1]));
                Assert.Equal(ColorTranslator.FromHtml("#008000"), Cell(form, keys[1], "Error").ForeColor);
                Assert.Equal("", Cell(form, keys[1], "_report_file").Text);

                // args.txt in the application folder holds the arguments the job was started with.
                // The two flags come first; the others are only checked for presence.
                var args = File.ReadAllLines(Path.Combine(done, "args.txt"));
                Assert.Equal(new[] { "/batch_mode", "/show_progress_info" }, args.Take(2));
                // The job id is the row's key and the user name is the current one.
                foreach (var arg in new[] { "/application:" + done, "/report:" + GetUtil<string>("ReportFolder"), "/config:" + ConfigPath, "/r_job_id:" + keys[0], "/r_user_name:" + System.Environment.UserName, "/log_enabled:False" })
                    Assert.Contains(arg, args);
            });
        }

        [Fact]
        public void RunsUpToMaxParallelJobsAndStopsThem()
        {
            UseFakeConsole();
            // Three applications whose scripts print progress forever, so a job ends only when it
            // is stopped.
            var apps = Enumerable.Range(0, 3).Select(i => Application("while :; do echo 'Progress:10.00 %;Working;now'; sleep 0.2; done\n")).ToList();

            WithMainForm((form, dialogs) =>
            {
                // Two slots for three jobs means the third must wait.
                SetUtil("MaxParallel", 2);
                apps.ForEach(form.AddRowsByPath);
                var keys = form.GetRowKeys().ToList();
                form.GetPresenter().StartJobs();
                WaitUntil(() => Progress(form, keys[0]) != "" && Progress(form, keys[1]) != "");
                // The extra 1.5 seconds gives the third job time to start if the limit were not
                // kept. It must still have written no args.txt and shown no progress.
                var later = System.DateTime.Now.AddSeconds(1.5);
                WaitUntil(() => System.DateTime.Now > later);
                Assert.False(File.Exists(Path.Combine(apps[2], "args.txt")));
                Assert.Equal("", Progress(form, keys[2]));
                // A queued job still counts as running.
                Assert.True(form.GetPresenter().IsJobRunning(keys[2]));

                // Stopping the first job frees a slot. The wait checks that the first job shows
                // Aborted and that the third then starts printing progress.
                form.GetPresenter().StopJob(keys[0]);
                WaitUntil(() => Progress(form, keys[0]) == "Aborted" && Progress(form, keys[2]) != "");
                form.GetPresenter().StopAll();
                // StopAll ends the remaining jobs, and every row, including the one stopped
                // earlier, ends as Aborted.
                WaitUntil(() => !form.GetPresenter().IsJobRunning() && keys.All(k => Progress(form, k) == "Aborted"));
            });
            // Puts the shared setting back to 1 for the tests that follow.
            SetUtil("MaxParallel", 1);
        }

        [Fact]
        public void OptionsSetMaxParallel()
        {
            WithMainForm((form, dialogs) =>
            {
                // The handler runs once the presenter shows the Options dialog. The first OK with
                // 0 is refused and leaves the dialog open; the second, with 2, is accepted.
                dialogs.On<Options>(options =>
                {
                    var box = GetField<TextBox>(options, "txtMaxParallel");
                    box.Text = "0";
                    Click(options, "btnOK");
                    Assert.True(options.Visible);
                    box.Text = "2";
                    Click(options, "btnOK");
                });
                form.GetPresenter().ShowOptions();
                Assert.Equal(2, GetUtil<int>("MaxParallel"));
                // The refused value produced exactly one message.
                Assert.Equal(new[] { "The maximum number of parallel validations must be greater than 0" }, dialogs.Messages);
            });
            SetUtil("MaxParallel", 1);
        }

        [Fact]
        public void ProfileSelectGivesTheCheckedRowsTheProfile()
        {
            var profiles = Path.Combine(ConfigPath, "Profiles");
            // Both profiles go into the config Profiles folder, and the binder lists them with the
            // second marked default.
            File.WriteAllText(Path.Combine(profiles, "batch_first.xml"), "<profile name=\"First\"/>");
            File.WriteAllText(Path.Combine(profiles, "batch_default.xml"), "<profile name=\"Preferred\"/>");
            var binder = Path.Combine(profiles, "ProfileBinder_batch.xml");
            File.WriteAllText(binder, "<binder name=\"Batch binder\"><Profile file=\"batch_first.xml\"/><Profile file=\"batch_default.xml\" default=\"true\"/></binder>");
            var app = Application("");

            WithMainForm((form, dialogs) =>
            {
                form.AddRowsByPath(app);
                var key = form.GetRowKeys().Single();
                Jobs(form).Items[0].Selected = true;
                dialogs.On<ProfileSelect>(select =>
                {
                    // Picks the binder entry, whose list key is its file path, rather than a
                    // single profile.
                    GetField<ComponentOwl.BetterListView.BetterListView>(select, "listViewProfileBrowser").Items.Single(i => (string)i.Key == binder).Selected = true;
                    Click(select, "btnOK");
                });
                form.GetPresenter().SelectProfile();
                // Choosing the binder gives its default profile, and that profile's name attribute
                // then shows in the row's profile cell.
                Assert.Equal(Path.Combine(profiles, "batch_default.xml"), GetUtil<string>("Profile"));
                Assert.Equal("Preferred", Cell(form, key, "profile").Text);
            });
        }

        [Fact]
        public void RowWithoutApplicationPathSaysSo()
        {
            UseFakeConsole();
            var list = Path.Combine(NewTempFolder("lists"), "empty.xml");
            // A list with one row whose application path is empty.
            File.WriteAllText(list, "<batchlist><row application=\"\"/></batchlist>");
            WithMainForm((form, dialogs) =>
            {
                form.GetPresenter().LoadBatchList(list);
                form.GetPresenter().StartJobs();
                // No job is left running for that row, and the message is already there without
                // any wait.
                Assert.False(form.GetPresenter().IsJobRunning());
                Assert.Equal("The application folder does not exist.", Progress(form, form.GetRowKeys().Single()));
            });
        }

        [Fact]
        public void RealConsoleStopsAtItsLicenceCheck()
        {
            // where the program looks by default: next to eValidatorBatchProcessing.exe in out/
            SetRunner(Path.Combine(OutDir, "eValidatorConsole.exe"));
            // An empty application folder, since this run is expected to end at the licence check.
            var app = Application("");
            WithMainForm((form, dialogs) =>
            {
                form.AddRowsByPath(app);
                var key = form.GetRowKeys().Single();
                form.GetPresenter().StartJobs();
                // The condition passes over progress lines, which contain %, and waits with a
                // timeout of 120 for the console's final message.
                WaitUntil(() => !form.GetPresenter().IsJobRunning() && Progress(form, key) != "" && !Progress(form, key).Contains("%"), 120);
                Assert.Equal("Error checking EngineContainer authorizationNot licensed: version.xml is missing or its signature is not valid.", Progress(form, key));
                // the console's -1, as Unix reports it; the runner logs it (JobCompleted carries no exit code)
                Assert.Contains(Log.LoggerEvents, e => e.RenderedMessage == "eValidatorConsole.exe has exited with code: 255");
            });
        }
    }
}
