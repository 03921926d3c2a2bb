/*
 * Keeps the batch jobs as rows of a ListViewJWD and forwards every toolbar action to the PMainForm
 * presenter, which calls back through the IMainForm and IDialogManager methods to read a row's
 * settings, refresh its cells, add progress and result cells and switch its run or stop icon. Each
 * row is found by a GUID key made in AddRow. Every lookup by an unknown key does nothing or
 * returns an empty dictionary. GetApplications decides whether a chosen folder is one application
 * or holds several. On Load the presenter is initialised first; then recent lists, localised texts
 * and control states are set up.
 */
using ComponentOwl.BetterListView;
using eValidator.SharedLib.WinForms.Utilities;
using eValidatorBatchProcessing.Model;
using eValidatorBatchProcessing.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.eValidator.UIControls;

namespace eValidatorBatchProcessing
{
    /// <summary>
    /// The batch window: one row per job. A row's Tag holds its settings (the console switches
    /// application, profile, report and culture, plus "_" entries that are not switches); its
    /// cells are named after them, then "Progress" and one cell per result severity.
    /// </summary>
    public partial class MainForm : Form, IMainForm
    {
        /// <summary>
        /// Cell name that AddRowCell checks to also copy the text into the cell's Tag.
        /// </summary>
        private const string PROGRESS = "Progress";

        /// <summary>
        /// ListViewJWD draws the progress bar in this cell.
        /// </summary>
        private const int PROGRESS_INDEX = 5;

        /// <summary>
        /// The settings shown in a row's first four cells, in column order; both AddRow and
        /// ResetRowData refresh exactly these.
        /// </summary>
        private static readonly string[] RowSettings = { "application", "profile", "report", "culture" };

        /// <summary>
        /// Set once in the constructor; every handler goes through it, and it gets this form as its
        /// IMainForm.
        /// </summary>
        private readonly PMainForm _presenter;

        public MainForm()
        {
            InitializeComponent();
            _presenter = new PMainForm(this);
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            Size = new Size(Util.MainWindowWidth, Util.MainWindowHeight);
            _presenter.Initialize();
            // AddToRecentItems inserts at the top, so the list is walked backwards: [A, B, C] is
            // added as C, B, A and ends up shown as A, B, C.
            foreach (var file in Enumerable.Reverse(Util.MostRecentLists))
                AddToRecentItems(file, Path.GetFileNameWithoutExtension(file));
            L10N();
            lblStatus.Text = Util.GetStatusBarText();
            // Run/Stop and the other buttons follow the presenter's running state, which is read
            // only after Initialize.
            DisableEnableControls();
            SplashScreen.SplashScreen.CloseForm();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // With jobs running, answering No keeps the window open; Yes stops all jobs before the
            // shutdown below.
            if (_presenter.IsJobRunning())
            {
                if (ShowMessagePrompt(I18N.L10NEx("i18n_batch_stop_running_jobs", "Jobs are still running. Stop them and close?")) != DialogResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
                _presenter.StopAll();
            }
            // Reached on every close that was not cancelled; the config is written unless
            // Util.IsExitWithoutSaving is set.
            JobController.Shutdown();
            if (!Util.IsExitWithoutSaving) Util.SaveConfig();
        }

        private void L10N()
        {
            Text = "ZALVAVIA eValidator Batch Processing";
            btnAdd.Text = I18N.L10NEx("i18n_batch_add_applications", "Add Applications ...");
            btnLoad.Text = I18N.L10NEx("i18n_batch_load_list", "Load List ...");
            ddRecent.Text = I18N.L10NEx("i18n_batch_recent_lists", "Recent Lists");
            btnSave.Text = I18N.L10NEx("i18n_batch_save_list", "Save List ...");
            btnDelete.Text = I18N.L10NEx("i18n_batch_remove_rows", "Remove");
            btnProfile.Text = I18N.L10NEx("i18n_title_please_select_profile", "Please select Profile");
            btnReportFolder.Text = I18N.L10NEx("i18n_batch_report_folder", "Report Folder ...");
            btnOptions.Text = I18N.L10NEx("i18n_dlg_options", "Options");
            btnRun.Text = I18N.L10NEx("i18n_batch_run", "Run");
            btnStop.Text = I18N.L10NEx("i18n_batch_stop", "Stop");
        }

        #region toolbar
        private void btnAdd_Click(object sender, EventArgs e)
        {
            // Starts in the user's documents folder; a null or empty result means the dialog was
            // cancelled.
            string path = ExtendedFolderBrowser.GetFolder(Environment.GetFolderPath(Environment.SpecialFolder.Personal), I18N.L10NEx("i18n_title_please_select_application_folder", "Please select the application folder"), true);
            if (!String.IsNullOrEmpty(path)) AddRowsByPath(path);
        }

        private void btnLoad_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog { Filter = I18N.L10NEx("i18n_batch_lists_in_file_dialog", "Batch Lists (*.xml)|*.xml") })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK) _presenter.LoadBatchList(dialog.FileName);
            }
        }

        private void RecentItem_Click(object sender, EventArgs e)
        {
            // The item's Tag holds the full list path set in AddToRecentItems.
            _presenter.LoadBatchList((string)((ToolStripItem)sender).Tag);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            using (var dialog = new SaveFileDialog { Filter = I18N.L10NEx("i18n_batch_lists_in_file_dialog", "Batch Lists (*.xml)|*.xml") })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK) _presenter.SaveBatchList(dialog.FileName);
            }
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            // Only selected rows; rows whose job is running are kept.
            DeleteSelectedRows();
        }

        private void btnProfile_Click(object sender, EventArgs e)
        {
            _presenter.SelectProfile();
        }

        private void btnReportFolder_Click(object sender, EventArgs e)
        {
            SelectReportFolder();
        }

        private void btnOptions_Click(object sender, EventArgs e)
        {
            _presenter.ShowOptions();
        }

        private void btnRun_Click(object sender, EventArgs e)
        {
            _presenter.StartJobs();
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            _presenter.StopAll();
        }

        /// <summary>
        /// A double click stops a running row, or runs it while no job runs.
        /// </summary>
        private void listViewJobs_DoubleClick(object sender, EventArgs e)
        {
            // Only the first selected row counts; with no selection nothing happens.
            var key = GetCheckedRows().FirstOrDefault();
            if (key == null) return;
            // A running row is stopped; an idle row starts alone only if no other job runs,
            // otherwise the double click is ignored.
            if (_presenter.IsJobRunning(key))
                _presenter.StopJob(key);
            else if (!_presenter.IsJobRunning())
                _presenter.StartJobs(new[] { key });
        }

        private void listViewJobs_LinkClicked(object sender, EventArgs e)
        {
            // Only a report link with a non-empty Url is opened, and only in a browser from
            // Util.AllowedBrowsers.
            var link = sender as LinkSubItem;
            if (link != null && !String.IsNullOrEmpty(link.Url))
                UrlUtility.OpenInDefaultBrowser(link.Url, Util.AllowedBrowsers, this);
        }
        #endregion

        #region IMainForm
        public PMainForm GetPresenter()
        {
            return _presenter;
        }

        public void DisableEnableControls(bool buttonsOnly = false)
        {
            // With buttonsOnly only Run and Stop change; otherwise every list-changing button, the
            // recent lists included, is disabled during a run.
            bool running = _presenter.IsJobRunning();
            btnRun.Enabled = !running;
            btnStop.Enabled = running;
            if (buttonsOnly) return;
            foreach (ToolStripItem item in new ToolStripItem[] { btnAdd, btnLoad, ddRecent, btnSave, btnDelete, btnProfile, btnReportFolder, btnOptions })
                item.Enabled = !running;
        }

        public void SetCursor(bool isWait = false)
        {
            Cursor = isWait ? Cursors.WaitCursor : Cursors.Default;
        }

        public void ResetResults(bool promptUser)
        {
            // With promptUser false the results are cleared without asking.
            if (promptUser && ShowMessagePrompt(I18N.L10NEx("i18n_batch_reset_results", "Reset all results?")) != DialogResult.Yes) return;
            foreach (var key in GetRowKeys()) ResetResultsByKey(key);
        }

        /// <summary>
        /// Empties the row's progress, result and report cells and its result colour.
        /// </summary>
        public void ResetResultsByKey(string key)
        {
            var item = FindRow(key);
            if (item == null) return;
            var rowData = (Dictionary<string, string>)item.Tag;
            // Without a report file value, RefreshRow below empties the link cell's Url and text.
            rowData.Remove(PMainForm.REPORT_FILE);
            rowData.Remove(PMainForm.RESULT_COLOR);
            RefreshRow(key, PMainForm.REPORT_FILE);
            // From the progress cell to the end, so every severity cell added by AddRowCell is
            // cleared too; the colour is reset here directly since RESULT_COLOR is not refreshed.
            for (int i = PROGRESS_INDEX; i < item.SubItems.Count; i++)
            {
                item.SubItems[i].Text = "";
                item.SubItems[i].Tag = "";
                item.SubItems[i].ForeColor = SystemColors.WindowText;
            }
        }

        public void SelectReportFolder()
        {
            string path = ExtendedFolderBrowser.GetFolder(Util.ReportFolder, I18N.L10NEx("i18n_title_please_select_report_folder", "Please select the report folder"), true);
            if (String.IsNullOrEmpty(path)) return;
            // The folder becomes the default for new rows; ResetRowData then gives only the
            // selected rows the current profile, folder and culture.
            Util.ReportFolder = path;
            foreach (var key in GetCheckedRows()) ResetRowData(key);
        }

        public void CloseProgram()
        {
            Close();
        }

        /// <summary>
        /// Steps the list through the ten font sizes of Util.Fonts.
        /// </summary>
        public void SetFont()
        {
            // Wraps around: with ten fonts, index 9 goes back to 0.
            Util.CurrentFontSize = (Util.CurrentFontSize + 1) % Util.Fonts.Count;
            listViewJobs.Font = Util.Fonts[Util.CurrentFontSize];
        }

        public void AddToRecentItems(string file, string label)
        {
            // Drops any entry for the same path so it is listed once; ToList copies the matches
            // before removing them from the collection being searched.
            foreach (var old in ddRecent.DropDownItems.Cast<ToolStripItem>().Where(i => file.Equals(i.Tag)).ToList())
                ddRecent.DropDownItems.Remove(old);
            var item = new ToolStripMenuItem(label) { Tag = file, ToolTipText = file };
            item.Click += RecentItem_Click;
            // The newest list goes to the top.
            ddRecent.DropDownItems.Insert(0, item);
        }

        /// <summary>
        /// A folder holding sequence folders (four digits) or no folders is one application; any
        /// other folder holds one application per subfolder.
        /// </summary>
        public void AddRowsByPath(string path)
        {
            foreach (var application in GetApplications(path))
                AddRow(NewRowData(application));
        }

        public Dictionary<string, string> GetRowData(string key)
        {
            var item = FindRow(key);
            // For an unknown key a fresh empty dictionary comes back, so changes made to it are
            // lost.
            return item == null ? new Dictionary<string, string>() : (Dictionary<string, string>)item.Tag;
        }

        public Dictionary<string, object> GetRowDataTags(string key)
        {
            var item = FindRow(key);
            if (item == null) return new Dictionary<string, object>();
            // Only named cells; AddRowCell reuses a cell of an existing name, so names stay unique
            // per row.
            return item.SubItems.Where(s => !String.IsNullOrEmpty(s.Name)).ToDictionary(s => s.Name, s => s.Tag);
        }

        /// <summary>
        /// Shows one setting of the row in its cell: the profile by name and flag, the report as a
        /// link, the result colour on the progress and result cells.
        /// </summary>
        public void RefreshRow(string key, string setting)
        {
            var item = FindRow(key);
            if (item == null) return;
            var rowData = (Dictionary<string, string>)item.Tag;
            string value;
            // A missing setting leaves value null.
            rowData.TryGetValue(setting, out value);
            // Null for RESULT_COLOR, which has no cell of its own; that branch does not use it.
            var cell = item.SubItems.FirstOrDefault(s => s.Name == setting);

            if (setting == "profile")
            {
                cell.Text = ProfileHandler.GetProfileName(value);
                cell.Image = ProfileHandler.GetPicture(value) as Image;
            }
            else if (setting == PMainForm.REPORT_FILE)
            {
                var link = (LinkSubItem)cell;
                link.Url = value;
                link.Tag = value;
                // The Url keeps the full path while the text shows only the file name, e.g.
                // "C:\r\x.html" shows "x.html".
                link.Text = String.IsNullOrEmpty(value) ? "" : Path.GetFileName(value);
            }
            else if (setting == PMainForm.RESULT_COLOR)
            {
                // An HTML colour such as "#FF0000" turns the progress and result cells red; an
                // empty value restores the default text colour.
                var color = String.IsNullOrEmpty(value) ? SystemColors.WindowText : ColorTranslator.FromHtml(value);
                for (int i = PROGRESS_INDEX; i < item.SubItems.Count; i++)
                    item.SubItems[i].ForeColor = color;
            }
            else if (cell != null && value != null)
            {
                cell.Text = value;
            }
            listViewJobs.Invalidate(true);
        }

        public void SetRunOrStop(string key, bool isRun)
        {
            var item = FindRow(key);
            // true shows the start icon, false the stop icon.
            if (item != null) item.Image = isRun ? Resources.start16 : Resources.stop16;
            listViewJobs.Invalidate(true);
        }

        public IEnumerable<string> GetRowKeys()
        {
            // Returned as a copy, so callers may remove rows while walking the keys.
            return listViewJobs.Items.Select(i => (string)i.Key).ToList();
        }

        /// <summary>
        /// Removes the selected rows (or all) except those whose job is running.
        /// </summary>
        public void DeleteSelectedRows(bool deleteAll = false)
        {
            // Copied first so rows can be removed while iterating; BeginUpdate and EndUpdate batch
            // the repaint.
            var rows = deleteAll ? listViewJobs.Items.ToList() : listViewJobs.SelectedItems.ToList();
            listViewJobs.BeginUpdate();
            foreach (var item in rows.Where(i => !_presenter.IsJobRunning((string)i.Key)))
                listViewJobs.Items.Remove(item);
            listViewJobs.EndUpdate();
        }

        public void AddRowFromFile(XmlNode nRow)
        {
            var rowData = new Dictionary<string, string>();
            foreach (XmlAttribute attribute in nRow.Attributes)
                if (attribute.Name != "rescan") rowData[attribute.Name] = attribute.Value;
            AddRow(rowData);
        }

        /// <summary>
        /// Adds a row for each application the row's folder holds now, with the row's other
        /// settings.
        /// </summary>
        public void AddRowFromFileWithRescan(XmlNode nRow)
        {
            // A missing attribute gives "", which is no existing folder, so one row with an empty
            // application is added.
            var path = nRow.Attributes["application"] != null ? nRow.Attributes["application"].Value : "";
            foreach (var application in GetApplications(path))
            {
                var rowData = NewRowData(application);
                foreach (XmlAttribute attribute in nRow.Attributes)
                    if (attribute.Name != "rescan" && attribute.Name != "application") rowData[attribute.Name] = attribute.Value;
                AddRow(rowData);
            }
        }

        /// <summary>
        /// Shows the text in the row's cell of that name, adding the cell (and its column) the
        /// first time; the progress cell also keeps it in its Tag, which ListViewJWD draws.
        /// </summary>
        public void AddRowCell(string key, string name, string text)
        {
            var item = FindRow(key);
            if (item == null) return;
            var cell = item.SubItems.FirstOrDefault(s => s.Name == name);
            if (cell == null)
            {
                // Index of the column with that name, or the column count if there is none; e.g.
                // with the six designer columns a first "Error" cell adds column 6.
                int column = listViewJobs.Columns.TakeWhile(c => c.Name != name).Count();
                if (column == listViewJobs.Columns.Count)
                    listViewJobs.Columns.Add(new BetterListViewColumnHeader { Name = name, Text = name, Width = 80 });
                // Pads the row with empty cells up to that column.
                while (item.SubItems.Count <= column)
                    item.SubItems.Add(new BetterListViewSubItem());
                cell = item.SubItems[column];
                cell.Name = name;
            }
            cell.Text = text;
            if (name == PROGRESS) cell.Tag = text;
        }

        /// <summary>
        /// The rows the user marked, that is the selected ones.
        /// </summary>
        public List<string> GetCheckedRows()
        {
            // Keys of the selected rows, in selection order; empty when nothing is selected.
            return listViewJobs.SelectedItems.Select(i => (string)i.Key).ToList();
        }

        public void ResetRunningStatus()
        {
            // Every row gets the start icon.
            foreach (var key in GetRowKeys()) SetRunOrStop(key, true);
        }

        /// <summary>
        /// Gives the row the program's current profile, report folder and culture.
        /// </summary>
        public void ResetRowData(string key)
        {
            var rowData = GetRowData(key);
            // Null defaults are stored as "" so each setting key exists.
            rowData["profile"] = Util.Profile ?? "";
            rowData["report"] = Util.ReportFolder ?? "";
            rowData["culture"] = Util.Culture ?? "";
            foreach (var setting in RowSettings) RefreshRow(key, setting);
        }
        #endregion

        #region IDialogManager
        public void ShowMessage(string text, MessageBoxIcon icon)
        {
            // The window title serves as caption.
            MessageBox.Show(this, text, Text, MessageBoxButtons.OK, icon);
        }

        public DialogResult ShowMessagePrompt(string text, bool isThreeState = false, MessageBoxIcon icon = MessageBoxIcon.Question)
        {
            // Three-state adds Cancel to Yes and No.
            return MessageBox.Show(this, text, Text, isThreeState ? MessageBoxButtons.YesNoCancel : MessageBoxButtons.YesNo, icon);
        }

        public void ShowWait(string text, bool showProgress, bool isShow)
        {
            // Hiding puts the normal status text back.
            lblStatus.Text = isShow ? text : Util.GetStatusBarText();
            progressWait.Visible = isShow && showProgress;
            SetCursor(isShow);
            statusStrip.Refresh();
        }

        public void SetWaitText(string text)
        {
            lblStatus.Text = text;
            statusStrip.Refresh();
        }

        public void SetWaitProgress(int max, int current, string text = null)
        {
            progressWait.Maximum = max;
            // Clamped so a count above max cannot exceed the bar's Maximum.
            progressWait.Value = Math.Min(current, max);
            if (text != null) lblStatus.Text = text;
            statusStrip.Refresh();
        }
        #endregion

        private BetterListViewItem FindRow(string key)
        {
            // Keys are compared with key.Equals, so key must not be null.
            return listViewJobs.Items.FirstOrDefault(i => key.Equals(i.Key));
        }

        private static Dictionary<string, string> NewRowData(string application)
        {
            return new Dictionary<string, string>
            {
                { "application", application },
                { "profile", Util.Profile ?? "" },
                { "report", Util.ReportFolder ?? "" },
                { "culture", Util.Culture ?? "" }
            };
        }

        private static IEnumerable<string> GetApplications(string path)
        {
            // A missing folder and a folder without subfolders both count as one application.
            var folders = Directory.Exists(path) ? Directory.GetDirectories(path) : new string[0];
            // Exactly four digits: subfolders "0001" and "A" make path itself one application,
            // while "A" and "B" give two applications in name order.
            if (folders.Length == 0 || folders.Any(f => Regex.IsMatch(Path.GetFileName(f), @"^\d{4}$")))
                return new[] { path };
            return folders.OrderBy(f => f);
        }

        /// <summary>
        /// Adds a row with the given settings under a new key.
        /// </summary>
        private void AddRow(Dictionary<string, string> rowData)
        {
            // A new key per row, 32 hex digits without hyphens, so the same application may appear
            // in several rows.
            var key = Guid.NewGuid().ToString("N");
            var item = new BetterListViewItem { Key = key, Tag = rowData };
            // Cell order matches the designer columns: application, profile, report, culture, then
            // the report link at 4 (a LinkSubItem, as RefreshRow casts it) and progress at
            // PROGRESS_INDEX.
            item.SubItems[0].Name = "application";
            item.SubItems.Add(new BetterListViewSubItem { Name = "profile" });
            item.SubItems.Add(new BetterListViewSubItem { Name = "report" });
            item.SubItems.Add(new BetterListViewSubItem { Name = "culture" });
            item.SubItems.Add(new LinkSubItem { Name = PMainForm.REPORT_FILE });
            item.SubItems.Add(new BetterListViewSubItem { Name = PROGRESS, Tag = "" });
            item.Image = Resources.start16;
            listViewJobs.Items.Add(item);
            // The report and progress cells stay empty until the presenter fills them.
            foreach (var setting in RowSettings) RefreshRow(key, setting);
        }
    }
}
