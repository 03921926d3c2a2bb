using Common.Logging;
using eValidator.SharedLib.WinForms.Utilities;
using eValidatorBatchProcessing.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using ZALVAVIA.Automator.Globals;

namespace eValidatorBatchProcessing
{
    /// <summary>
    /// Presenter of the main window. It runs the rows as jobs through the JobController, shows in
    /// the rows what the jobs report, and loads and saves batch lists. The JobController calls in
    /// from its worker threads; those calls reach the window on the window's own thread.
    /// </summary>
    public class PMainForm
    {
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<PMainForm>);
        private static ILog Logger { get { return LoggerLazy.Value; } }

        /// <summary>
        /// Row settings that are not console switches start with "_", so Runner leaves them out.
        /// </summary>
        internal const string REPORT_FILE = "_report_file";
        internal const string RESULT_COLOR = "_result_color";

        private readonly IMainForm _view;
        private readonly JobController _jobController = new JobController();
        private readonly ProfileHandler _profileHandler = new ProfileHandler();

        public PMainForm(IMainForm view)
        {
            _view = view;
        }

        public void Initialize()
        {
            try
            {
                _profileHandler.Initialize();
            }
            catch (Exception ex)
            {
                // The engine here only names profiles and their flags; the jobs run in their own
                // processes.
                Logger.Error(ex.Message, ex);
            }
            _jobController.Initialize(Config.ConfigPath, this);
        }

        #region called by the JobController
        /// <summary>
        /// Shows the value in the row's cell of that name. With refresh the cell is redrawn at
        /// once; result counts are redrawn with their colour by SetResultColor.
        /// </summary>
        public void UpdateJobRow(string jobId, string setting, string value, bool refresh)
        {
            OnView(() =>
            {
                _view.AddRowCell(jobId, setting, value);
                if (refresh) _view.RefreshRow(jobId, setting);
            });
        }

        public void SetResultColor(string jobId, string color)
        {
            OnView(() =>
            {
                _view.GetRowData(jobId)[RESULT_COLOR] = color;
                _view.RefreshRow(jobId, RESULT_COLOR);
            });
        }

        public void SetReport(string jobId, string report)
        {
            OnView(() =>
            {
                _view.GetRowData(jobId)[REPORT_FILE] = report;
                _view.RefreshRow(jobId, REPORT_FILE);
            });
        }

        public void JobCompleted(string jobId)
        {
            OnView(() =>
            {
                _view.SetRunOrStop(jobId, true);
                if (!_jobController.IsJobRunning())
                {
                    _view.DisableEnableControls();
                    _view.SetCursor(false);
                }
            });
        }
        #endregion

        public bool IsJobRunning(string jobId = null)
        {
            return _jobController.IsJobRunning(jobId);
        }

        /// <summary>
        /// Queues the given rows (else the checked ones, else all) that are not running; the
        /// JobController runs up to MaxParallel of them at a time. A row without an application
        /// path is not started and says so.
        /// </summary>
        public void StartJobs(IEnumerable<string> keys = null)
        {
            keys = keys ?? _view.GetCheckedRows();
            if (!keys.Any()) keys = _view.GetRowKeys();

            bool queued = false;
            foreach (var key in keys.ToList())
            {
                if (_jobController.IsJobRunning(key)) continue;
                _view.ResetResultsByKey(key);
                var rowData = _view.GetRowData(key);
                string application;
                if (!rowData.TryGetValue("application", out application) || String.IsNullOrEmpty(application))
                {
                    UpdateJobRow(key, "Progress", I18N.L10N("i18n_application_does_not_exist"), true);
                    continue;
                }
                _view.SetRunOrStop(key, false);
                _jobController.AddToMultiRun(key, GetJobSettings(key, rowData));
                queued = true;
            }
            if (!queued) return;

            _view.DisableEnableControls();
            _jobController.StartMultiRun();
        }

        public void StopJob(string key)
        {
            JobController.AbortJob(key);
        }

        public void StopAll()
        {
            _view.SetCursor(true);
            _jobController.StopAll();
            // Queued rows were dropped without a run, so no JobCompleted resets them.
            _view.ResetRunningStatus();
            _view.DisableEnableControls();
            _view.SetCursor(false);
        }

        /// <summary>
        /// The row's settings and the program's options, in the form Runner turns into the
        /// console's switches.
        /// </summary>
        private Dictionary<string, string> GetJobSettings(string key, Dictionary<string, string> rowData)
        {
            var settings = new Dictionary<string, string>(rowData);
            settings["_jobid"] = key;
            settings["_user"] = Environment.UserName;
            settings["report_keep_xml"] = Util.IsKeepXmlReports.ToString();
            settings["generate_pdf_report"] = Util.IsAddPDFReport.ToString();
            settings["offline_validation"] = Util.IsOfflineValidation.ToString();
            settings["report_use_old_stylesheet"] = Util.IsUseOldStylesheet.ToString();
            settings["report_compress"] = Util.IsCompressReportsToZip.ToString();
            settings["config_key_report_copyziptoapp"] = Util.IsCopyZipFileToAppFolder.ToString();
            settings["report_create_date_time_folder"] = Util.IsCreateDateTimeFolder.ToString();
            settings["use_baseline_optimization"] = Util.UseBaselineOptimization.ToString();
            settings["use_auto_detection"] = Util.UseAutoDetection.ToString();
            settings["prefer_extended_profiles"] = Util.PreferExtendedProfiles.ToString();
            if (!String.IsNullOrEmpty(Util.AltRootFolder)) settings["alt_root_folder"] = Util.AltRootFolder;
            if (Util.MaxThreads > 0) settings["max_threads"] = Util.MaxThreads.ToString();
            if (Util.MaxCache > 0) settings["max_cache_count"] = Util.MaxCache.ToString();
            foreach (var kvp in Util.CustomSettings) settings[kvp.Key] = kvp.Value;
            settings["r_use_new_reporting"] = Util.UseNewReporting.ToString();
            foreach (var kvp in Util.CustomParams) settings["set_param_" + kvp.Key] = kvp.Value;
            foreach (var kvp in Util.CustomSeverity) settings["set_severity_" + kvp.Key] = kvp.Value.ToString();
            for (int i = 0; i < Util.CustomEnable.Count; i++) settings["enable_item" + i] = Util.CustomEnable[i];
            for (int i = 0; i < Util.CustomDisable.Count; i++) settings["disable_item" + i] = Util.CustomDisable[i];
            return settings;
        }

        #region batch lists
        /// <summary>
        /// A batch list is &lt;batchlist&gt; with one &lt;row&gt; per job whose attributes are the
        /// row's settings; a row with rescan="true" stands for the applications its folder holds
        /// when the list is loaded.
        /// </summary>
        public void LoadBatchList(string file)
        {
            var document = new XmlDocument();
            document.Load(file);
            foreach (XmlNode nRow in document.SelectNodes("/batchlist/row"))
            {
                if (nRow.Attributes["rescan"] != null && Misc.BoolFromString(nRow.Attributes["rescan"].Value))
                    _view.AddRowFromFileWithRescan(nRow);
                else
                    _view.AddRowFromFile(nRow);
            }
            AddToRecentLists(file);
        }

        public void SaveBatchList(string file)
        {
            var document = new XmlDocument();
            var root = document.AppendChild(document.CreateElement("batchlist"));
            foreach (var key in _view.GetRowKeys())
            {
                var nRow = (XmlElement)root.AppendChild(document.CreateElement("row"));
                foreach (var kvp in _view.GetRowData(key).Where(setting => !setting.Key.StartsWith("_")))
                    nRow.SetAttribute(kvp.Key, kvp.Value);
            }
            document.Save(file);
            AddToRecentLists(file);
        }

        private void AddToRecentLists(string file)
        {
            Util.MostRecentLists.Remove(file);
            Util.MostRecentLists.Insert(0, file);
            _view.AddToRecentItems(file, Path.GetFileNameWithoutExtension(file));
        }
        #endregion

        /// <summary>
        /// The chosen profile becomes the program's profile and that of the checked rows; a
        /// licence change opens the activation page.
        /// </summary>
        public void SelectProfile()
        {
            ProfileSelect.SelectedProfile = Util.Profile ?? "";
            using (var profileSelect = new ProfileSelect { View = _view, StartPosition = FormStartPosition.CenterParent })
            {
                profileSelect.ShowDialog();
            }

            if (ProfileSelect.LicenseChangeRequested)
            {
                UrlUtility.OpenInDefaultBrowser(Util.ActivateLicenseUrl, Util.AllowedBrowsers, _view);
                return;
            }
            if (String.IsNullOrEmpty(ProfileSelect.SelectedProfile)) return;

            Util.Profile = Path.IsPathRooted(ProfileSelect.SelectedProfile) ? ProfileSelect.SelectedProfile : Path.Combine(Config.ConfigPath, "Profiles", ProfileSelect.SelectedProfile);
            foreach (var key in _view.GetCheckedRows())
                _view.ResetRowData(key);
        }

        public void ShowOptions()
        {
            using (var options = new Options { View = _view, StartPosition = FormStartPosition.CenterParent })
            {
                options.ShowDialog();
            }
        }

        private void OnView(Action action)
        {
            var synchronizer = _view as ISynchronizeInvoke;
            if (synchronizer != null && synchronizer.InvokeRequired)
                synchronizer.BeginInvoke(action, null);
            else
                action();
        }
    }
}
