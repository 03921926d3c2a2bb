/*
 * The workstation's main window, built entirely in code: a tool strip, an application folder row,
 * a profile tree with a search list, a property grid for the selected rule's settings, a results
 * list and a status strip. Button and tree events pass their work to the PMainForm presenter,
 * which calls back through IMainForm (ShowProfile, ShowProgress, ShowResults) and IDialogManager
 * to update the window. OnShown loads the saved profile or binder, or else asks for one, and may
 * then check for updates and start validation. The _isFilling flag keeps check changes made by
 * code from reaching the presenter, and SetValidating locks the editing controls while a run is
 * going.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ComponentOwl.BetterListView;
using eValidatorWorkstation.Properties;
using eValidatorWorkstation.ViewsPresenters.Updates;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.eValidator.UIControls;

namespace eValidatorWorkstation
{
    /// <summary>
    /// The workstation's main window: the loaded profile's items (tick to enable), the selected
    /// rule's settings, a search, the application folder, validation with progress and results,
    /// and the report link. The work is done by its presenter, PMainForm.
    /// </summary>
    public class MainForm : Form, IMainForm, ISearchForm
    {
        /// <summary>
        /// The latest window's presenter, returned by GetStaticPresenter. The constructor sets it,
        /// and OnFormClosed clears it only while it still holds this window's presenter, so an
        /// entry from a newer window is kept.
        /// </summary>
        private static PMainForm _presenter;

        private readonly PMainForm _thisPresenter;
        private readonly ToolStrip _toolStrip = new ToolStrip();
        private readonly ToolStripButton _btnProfile = new ToolStripButton();
        private readonly ToolStripButton _btnSave = new ToolStripButton();
        private readonly ToolStripButton _btnStart = new ToolStripButton();
        /// <summary>
        /// Abort and report start disabled: SetValidating turns abort on during a run, and
        /// ShowResults turns report on only when the report file exists.
        /// </summary>
        private readonly ToolStripButton _btnAbort = new ToolStripButton { Enabled = false };
        private readonly ToolStripButton _btnReport = new ToolStripButton { Enabled = false };
        private readonly ToolStripButton _btnOptions = new ToolStripButton();
        private readonly ToolStripButton _btnUpdates = new ToolStripButton();
        // Mono sizes a tool strip text box by its text; the minimum keeps the empty box 100 wide.
        private readonly ToolStripTextBox _txtSearch = new ToolStripTextBox { TextBox = { MinimumSize = new Size(100, 0) } };
        private readonly ToolStripButton _btnSearch = new ToolStripButton();
        private readonly Label _lblApplication = new Label { AutoSize = true, Dock = DockStyle.Left, Padding = new Padding(3, 6, 3, 0) };
        private readonly TextBox _txtApplication = new TextBox { Dock = DockStyle.Fill };
        private readonly Button _btnApplication = new Button { Text = "...", Dock = DockStyle.Right, Width = 36 };
        private readonly TreeView _treeProfile = new TreeView { Dock = DockStyle.Fill, CheckBoxes = true, HideSelection = false };
        private readonly ListBox _listSearch = new ListBox { Dock = DockStyle.Bottom, Height = 90, Visible = false };
        private readonly PropertyGrid _gridSettings = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false };
        private readonly ListViewJWD _listResults = new ListViewJWD { Dock = DockStyle.Fill };
        private readonly StatusStrip _statusStrip = new StatusStrip();
        private readonly ToolStripStatusLabel _lblStatus = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
        private readonly ToolStripProgressBar _progress = new ToolStripProgressBar();
        private readonly ToolStripStatusLabel _lblProgress = new ToolStripStatusLabel();
        /// <summary>
        /// The wait window opened by ShowWait; it is null while none is open.
        /// </summary>
        private Wait _wait;
        /// <summary>
        /// True while code fills or corrects the tree's check boxes, so TreeProfile_AfterCheck
        /// ignores those changes instead of sending them to the presenter.
        /// </summary>
        private bool _isFilling;

        public MainForm()
        {
            _thisPresenter = new PMainForm(this);
            _presenter = _thisPresenter;

            _toolStrip.Items.AddRange(new ToolStripItem[] { _btnProfile, _btnSave, new ToolStripSeparator(), _btnStart, _btnAbort, _btnReport, new ToolStripSeparator(), _btnOptions, _btnUpdates, new ToolStripSeparator(), _txtSearch, _btnSearch });
            _btnProfile.Click += (s, e) => SelectProfile();
            _btnSave.Click += (s, e) => _thisPresenter.SaveProfile();
            _btnStart.Click += (s, e) => StartValidation();
            _btnAbort.Click += (s, e) => _thisPresenter.AbortValidation();
            _btnReport.Click += (s, e) => _thisPresenter.ShowReport();
            _btnOptions.Click += (s, e) => ShowOptions();
            _btnUpdates.Click += (s, e) => CheckForUpdates(false);
            _btnSearch.Click += (s, e) => Search(_txtSearch.Text);

            var applicationPanel = new Panel { Dock = DockStyle.Top, Height = 28, Padding = new Padding(3) };
            applicationPanel.Controls.Add(_txtApplication);
            applicationPanel.Controls.Add(_btnApplication);
            applicationPanel.Controls.Add(_lblApplication);
            // Every change to the box, whether typed or set by OnShown or SelectApplication, is
            // written straight to Util.ApplicationPath.
            _txtApplication.TextChanged += (s, e) => Util.ApplicationPath = _txtApplication.Text;
            _btnApplication.Click += (s, e) => SelectApplication();

            var right = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            right.Panel1.Controls.Add(_gridSettings);
            right.Panel2.Controls.Add(_listResults);
            var main = new SplitContainer { Dock = DockStyle.Fill };
            main.Panel1.Controls.Add(_treeProfile);
            main.Panel1.Controls.Add(_listSearch);
            main.Panel2.Controls.Add(right);
            _treeProfile.AfterCheck += TreeProfile_AfterCheck;
            // Each node's Tag holds its item's GUID (set in AddNode), and the grid shows the
            // settings object the presenter returns for that GUID.
            _treeProfile.AfterSelect += (s, e) => _gridSettings.SelectedObject = _thisPresenter.GetRuleSettings((string)e.Node.Tag);
            _listSearch.SelectedIndexChanged += ListSearch_SelectedIndexChanged;
            _listResults.LinkClicked += (s, e) => _thisPresenter.ShowReport();

            _statusStrip.Items.AddRange(new ToolStripItem[] { _lblStatus, _lblProgress, _progress });

            // WinForms docks controls from the last added to the first, so the status strip takes
            // the bottom edge and the tool strip the top. The application panel then docks under
            // the tool strip, and main, added first, fills what is left.
            Controls.Add(main);
            Controls.Add(applicationPanel);
            Controls.Add(_toolStrip);
            Controls.Add(_statusStrip);

            Text = LocalDef.APPLICATION_TITLE;
            Icon = Resources.eValidator;
            StartPosition = FormStartPosition.CenterScreen;
            // A stored size is used only when positive; for example, a stored width of 0 gives a
            // 997-pixel width and a stored height of 0 gives 760.
            Size = new Size(Util.MainWindowWidth > 0 ? Util.MainWindowWidth : 997, Util.MainWindowHeight > 0 ? Util.MainWindowHeight : 760);
            L10N();
        }

        /// <summary>
        /// The presenter of the open main window, for code without a reference to it.
        /// </summary>
        public static PMainForm GetStaticPresenter()
        {
            return _presenter;
        }

        public PMainForm Presenter => _thisPresenter;

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Setting the text raises TextChanged, which writes the same path back to
            // Util.ApplicationPath.
            _txtApplication.Text = Util.ApplicationPath;
            _lblStatus.Text = Util.GetStatusBarText();

            // A stored profile file takes precedence over a stored binder. If neither file exists,
            // or the load returns false, the user is asked to pick one.
            bool isLoaded = false;
            if (!string.IsNullOrEmpty(Util.Profile) && File.Exists(Util.Profile))
                isLoaded = _thisPresenter.LoadProfile(Util.Profile);
            else if (!string.IsNullOrEmpty(Util.Binder) && File.Exists(Util.Binder))
                isLoaded = _thisPresenter.SelectBinder(Util.Binder);
            if (!isLoaded)
                SelectProfile();

            // The check at start runs only in Auto mode and only when an update server URL is
            // configured; isStart true is passed on to the presenter.
            if (Util.ConfigurationUpdateMode == ConfigurationUpdateMode.Auto && !string.IsNullOrEmpty(Config.GetAppSetting("update_server_url", "")))
                CheckForUpdates(true);

            if (Util.IsAutoStart)
                StartValidation();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // A running validation is aborted before the user is asked about saving.
            if (_thisPresenter.IsValidating)
                _thisPresenter.Handler.AbortWorker();
            // The prompt appears only for a loaded profile with changed items or custom settings,
            // and only when neither exit-without-saving nor prompt suppression is set. Cancel
            // keeps the window open, and No closes without saving the profile.
            if (_thisPresenter.IsProfileLoaded && (_thisPresenter.Handler.IsDirty() || _thisPresenter.Handler.IsDirtyCustomSettings()) && !Util.IsExitWithoutSaving && !Util.IsPromptUserDisabled)
            {
                var answer = ShowMessagePrompt(I18N.L10NEx(LocalDef.I18N_PROMPT_SAVE_PROFILE, "The profile has been changed. Save it?"), true);
                if (answer == DialogResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
                if (answer == DialogResult.Yes)
                    _thisPresenter.SaveProfile();
            }
            // The program's settings are saved unless exit-without-saving is set. A failure is
            // shown, but the window still closes.
            if (!Util.IsExitWithoutSaving)
            {
                try
                {
                    Util.SaveConfig();
                }
                catch (Exception ex)
                {
                    ShowMessage(ex.Message, MessageBoxIcon.Error);
                }
            }
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The handler is disposed only once the window has closed, after OnFormClosing has
            // finished using it.
            _thisPresenter.Handler.Dispose();
            if (_presenter == _thisPresenter)
                _presenter = null;
            base.OnFormClosed(e);
        }

        #region actions

        private void SelectProfile()
        {
            using (var dialog = new ProfileSelect { View = this, StartPosition = FormStartPosition.CenterParent })
            {
                // The static selection is cleared before the dialog opens, so a cancelled dialog
                // leaves it empty and nothing is loaded.
                ProfileSelect.SelectedProfile = "";
                dialog.ShowDialog(this);
            }
            string selected = ProfileSelect.SelectedProfile;
            if (string.IsNullOrEmpty(selected))
                return;
            // A file name starting with ProfileBinder, in any case, is loaded as a binder; for
            // example, "profilebinder_a.xml" goes to SelectBinder, and any other name goes to
            // LoadProfile.
            if (Path.GetFileName(selected).StartsWith("ProfileBinder", StringComparison.InvariantCultureIgnoreCase))
                _thisPresenter.SelectBinder(selected);
            else
                _thisPresenter.LoadProfile(selected);
        }

        private void SelectApplication()
        {
            // The folder browser starts in the current folder only when that folder exists, and in
            // an empty start folder otherwise.
            string folder = ExtendedFolderBrowser.GetFolder(Directory.Exists(_txtApplication.Text) ? _txtApplication.Text : "", I18N.L10NEx(LocalDef.I18N_TITLE_PLEASE_SELECT_APPLICATION_FOLDER, "Please select the application folder"));
            if (!string.IsNullOrEmpty(folder))
            {
                _txtApplication.Text = folder;
                // The chosen folder is moved to the front of the recent list, so it never appears
                // there twice.
                Util.MostRecentApps.Remove(folder);
                Util.MostRecentApps.Insert(0, folder);
            }
        }

        private void StartValidation()
        {
            // Old results and the report button are cleared even when the presenter refuses to
            // start; the progress bar is reset and controls are locked only after it accepts.
            _listResults.Items.Clear();
            _btnReport.Enabled = false;
            if (!_thisPresenter.StartValidation())
                return;
            _progress.Value = 0;
            SetValidating(true);
        }

        private void ShowOptions()
        {
            using (var options = new Options { View = this, StartPosition = FormStartPosition.CenterParent })
            {
                options.ShowDialog(this);
            }
        }

        private void CheckForUpdates(bool isStart)
        {
            var updates = _thisPresenter.CheckForUpdates(isStart);
            // A null result means there is nothing to offer, and no dialog is shown.
            if (updates == null)
                return;
            UpdateFormResult result;
            // The form is told whether configuration updates are disabled, in which case it offers
            // software updates only.
            using (var form = new UpdatesForm(updates, Util.ConfigurationUpdateMode == ConfigurationUpdateMode.Disabled, this))
            {
                form.ShowDialog(this);
                result = form.Result;
            }
            // CloseProgram closes the window. A configuration update that the presenter starts
            // locks the editing controls the same way a validation run does.
            if (result == UpdateFormResult.CloseProgram)
            {
                Close();
            }
            else if (result == UpdateFormResult.ExecuteConfigurationUpdate && _thisPresenter.StartConfigurationUpdate(updates.ConfigurationUpdate))
            {
                SetValidating(true);
            }
        }

        private void Search(string text)
        {
            _listSearch.Items.Clear();
            // Empty text, or no loaded profile, just leaves the cleared list.
            if (string.IsNullOrEmpty(text) || !_thisPresenter.IsProfileLoaded)
                return;
            // The presenter passes each match back through AddItem, which fills _listSearch; the
            // list is shown only when that fill added at least one match.
            _thisPresenter.Search(text, this);
            _listSearch.Visible = _listSearch.Items.Count > 0;
            if (_listSearch.Items.Count == 0)
                ShowMessage(I18N.L10NEx(LocalDef.I18N_MSG_SEARCH_NOTHING_FOUND, "Nothing found."), MessageBoxIcon.Information);
        }

        public void AddItem(SearchMatch match)
        {
            _listSearch.Items.Add(match);
        }

        private void ListSearch_SelectedIndexChanged(object sender, EventArgs e)
        {
            var match = _listSearch.SelectedItem as SearchMatch;
            // The match's item is found in the tree by GUID; if no node is found, the selection
            // stays as it was.
            var node = match == null ? null : FindNode(_treeProfile.Nodes, match.Item.GUID);
            if (node != null)
                _treeProfile.SelectedNode = node;
        }

        private static TreeNode FindNode(TreeNodeCollection nodes, string guid)
        {
            foreach (TreeNode node in nodes)
            {
                // Tag is compared as an object, so a node with a null Tag never matches. Children
                // are searched before the next sibling, so the first node in tree order is
                // returned.
                if (guid.Equals(node.Tag))
                    return node;
                var found = FindNode(node.Nodes, guid);
                if (found != null)
                    return found;
            }
            return null;
        }

        private void TreeProfile_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (_isFilling)
                return;
            // The presenter may keep an item in a different state than the one ticked. Its answer
            // is put back on the node under _isFilling, so this reset does not call EnableItem
            // again.
            bool isEnabled = _thisPresenter.EnableItem((string)e.Node.Tag, e.Node.Checked);
            if (isEnabled != e.Node.Checked)
            {
                _isFilling = true;
                e.Node.Checked = isEnabled;
                _isFilling = false;
            }
        }

        private void SetValidating(bool isValidating)
        {
            // During a run, start, profile, save, the tree and the settings grid are locked while
            // abort is enabled; false reverses each of these.
            _btnStart.Enabled = !isValidating;
            _btnAbort.Enabled = isValidating;
            _btnProfile.Enabled = !isValidating;
            _btnSave.Enabled = !isValidating;
            _treeProfile.Enabled = !isValidating;
            _gridSettings.Enabled = !isValidating;
        }

        #endregion

        #region IMainForm

        public void SetFont()
        {
            // A font size that has no entry in Util.Fonts leaves the current font unchanged.
            if (Util.Fonts.ContainsKey(Util.CurrentFontSize))
                Font = Util.Fonts[Util.CurrentFontSize];
        }

        public void ShowProfile()
        {
            Text = LocalDef.APPLICATION_TITLE + " - " + _thisPresenter.Handler.GetProfileName();
            _lblStatus.Text = Util.GetStatusBarText();
            _gridSettings.SelectedObject = null;
            _listSearch.Items.Clear();
            _listSearch.Visible = false;
            _listResults.Items.Clear();
            // _isFilling stays set while AddNode assigns Checked, so filling the tree does not
            // call EnableItem for each node.
            _isFilling = true;
            _treeProfile.BeginUpdate();
            _treeProfile.Nodes.Clear();
            foreach (var group in _thisPresenter.Handler.GetRootGroups())
                AddNode(_treeProfile.Nodes, group);
            _treeProfile.ExpandAll();
            _treeProfile.EndUpdate();
            _isFilling = false;
        }

        private void AddNode(TreeNodeCollection nodes, IWorkflowItem item)
        {
            // An invisible item is skipped together with all its children, even visible ones.
            if (!item.IsVisible)
                return;
            var node = nodes.Add(item.Name);
            node.Tag = item.GUID;
            node.Checked = item.IsEnabled;
            if (item is IWorkflowCompositeItem composite)
            {
                foreach (var child in _thisPresenter.Handler.GetCompositeChildren(composite))
                    AddNode(node.Nodes, child);
            }
        }

        public void ShowProgress(double percent, string text)
        {
            // The value is truncated and clamped to 0–100; for example, 120.7 becomes 100 and -3
            // becomes 0.
            _progress.Value = Math.Max(0, Math.Min(100, (int)percent));
            // Only the text before the first semicolon is shown; for example, "Checking;rule 5"
            // shows "Checking", and null shows an empty label.
            _lblProgress.Text = (text ?? "").Split(';')[0];
        }

        /// <summary>
        /// One row per root section with its findings per severity, and a link to the report.
        /// </summary>
        public void ShowResults(bool isAborted)
        {
            SetValidating(false);
            _lblProgress.Text = isAborted ? I18N.L10NEx("i18n_aborted", "Aborted") : "";
            // The columns come from the severities over all groups (null group). Each row then
            // adds its counts in the order returned for that group, so they fall under the columns
            // by position.
            var severities = _thisPresenter.GetSeveritiesFull(null);
            _listResults.BeginUpdate();
            _listResults.Items.Clear();
            _listResults.Columns.Clear();
            _listResults.Columns.Add("", 260);
            foreach (var severity in severities)
                _listResults.Columns.Add(severity.Name, 100);
            foreach (var group in _thisPresenter.Handler.GetRootGroups().Where(g => g.IsVisible))
            {
                var row = new BetterListViewItem { Text = group.Name };
                foreach (var severity in _thisPresenter.GetSeveritiesFull(group.GUID))
                    row.SubItems.Add(severity.Counter.ToString());
                _listResults.Items.Add(row);
            }
            // The link row and the report button both depend on the same check: the report path is
            // set and the file exists.
            if (!string.IsNullOrEmpty(_thisPresenter.ReportPath) && File.Exists(_thisPresenter.ReportPath))
                _listResults.Items.Add(new LinkItem { Text = I18N.L10NEx(LocalDef.I18N_RIBSHOWREPORT, "Show Report"), Url = _thisPresenter.ReportPath, ForeColor = Color.Blue });
            _listResults.EndUpdate();
            _btnReport.Enabled = !string.IsNullOrEmpty(_thisPresenter.ReportPath) && File.Exists(_thisPresenter.ReportPath);
        }

        #endregion

        #region IDialogManager

        public void ShowMessage(string text, MessageBoxIcon icon)
        {
            MessageBox.Show(this, text, LocalDef.APPLICATION_TITLE, MessageBoxButtons.OK, icon);
        }

        public DialogResult ShowMessagePrompt(string text, bool isThreeState = false, MessageBoxIcon icon = MessageBoxIcon.Question)
        {
            // The three-state prompt offers Yes, No and Cancel; otherwise it offers only Yes and
            // No.
            return MessageBox.Show(this, text, LocalDef.APPLICATION_TITLE, isThreeState ? MessageBoxButtons.YesNoCancel : MessageBoxButtons.YesNo, icon);
        }

        public void ShowWait(string text, bool showProgress, bool isShow)
        {
            // Hiding closes and forgets the window, so the next show creates a new one.
            if (!isShow)
            {
                _wait?.Close();
                _wait = null;
                return;
            }
            // An open wait window is reused; only its progress mode and text change.
            if (_wait == null)
            {
                _wait = new Wait();
                _wait.Show(this);
            }
            _wait.ShowProgress = showProgress;
            _wait.SetText(text);
        }

        public void SetWaitText(string text)
        {
            _wait?.SetText(text);
        }

        public void SetWaitProgress(int max, int current, string text = null)
        {
            // Without an open wait window this does nothing; a null text keeps the current text.
            if (_wait == null)
                return;
            _wait.SetProgress(max, current);
            if (text != null)
                _wait.SetText(text);
        }

        #endregion

        private void L10N()
        {
            _btnProfile.Text = I18N.L10NEx(LocalDef.I18N_TITLE_PLEASE_SELECT_PROFILE, "Select Profile");
            _btnSave.Text = I18N.L10NEx(LocalDef.I18N_RIBSAVEPROFILE, "Save Profile");
            _btnStart.Text = I18N.L10NEx(LocalDef.I18N_RIBSTARTVALIDATION, "Start Validation");
            _btnAbort.Text = I18N.L10NEx(LocalDef.I18N_RIBABORTVALIDATION, "Abort Validation");
            _btnReport.Text = I18N.L10NEx(LocalDef.I18N_RIBSHOWREPORT, "Show Report");
            _btnOptions.Text = I18N.L10NEx(LocalDef.I18N_DLG_OPTIONS, "Options");
            _btnUpdates.Text = I18N.L10NEx(LocalDef.I18N_CHECKING_ZALVAVIA_WEBSITE, "Check for Updates");
            _btnSearch.Text = I18N.L10NEx(LocalDef.I18N_DLG_PROFILE_SEARCH_TITLE, "Search");
            _lblApplication.Text = I18N.L10NEx(LocalDef.I18N_RIBSELECTAPPLICATION, "Application");
        }
    }
}
