using System;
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
        private const string EscapeJson = "{24FDF41-FB2B-46E9-B4F5-0CF62C93B1A5}";

        private static string TwoRules(string format = "None") => WriteProfile(
            Rule("R1", EscapeJson, "json_string", "a\"b", "save_value_to_variable", "r_escaped").Replace("<param name=\"json_string\">", "<param name=\"json_string\" enable_user_edit=\"true\">") +
            Rule("R2", EscapeJson, "json_string", "x", "save_value_to_variable", "r_other"), format);

        [Fact]
        public void MainWindowShowsTheProfileItems()
        {
            WithMainForm(TwoRules(), (form, dialogs) =>
            {
                var tree = GetField<TreeView>(form, "_treeProfile");
                Assert.True(form.Visible);
                Assert.Equal("ZALVAVIA eValidator - Test", form.Text);
                var group = tree.Nodes.Cast<TreeNode>().Single();
                Assert.Equal("Group", group.Text);
                Assert.Equal(new[] { "R1", "R2" }, group.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.All(group.Nodes.Cast<TreeNode>(), n => Assert.True(n.Checked));
                Assert.Empty(dialogs.Messages);
            });
        }

        [Fact]
        public void MissingOrEmptyApplicationFolderGivesTheProgramsMessage()
        {
            WithMainForm(TwoRules("eCTD"), (form, dialogs) =>
            {
                SetUtil("ApplicationPath", Path.Combine(NewTempFolder("app"), "missing", "0000"));
                Click(form, "_btnStart");
                WaitUntil(() => dialogs.Messages.Count == 1);
                Assert.Equal("Please select the application folder to validate.", dialogs.Messages[0]);

                var empty = Path.Combine(NewTempFolder("app"), "0000");
                Directory.CreateDirectory(empty);
                SetUtil("ApplicationPath", empty);
                Click(form, "_btnStart");
                WaitUntil(() => dialogs.Messages.Count == 2);
                Assert.Equal("The application folder does not match the profile.\n" + empty, dialogs.Messages[1]);
                Assert.False(form.Presenter.IsValidating);
            });
        }
    }
}
