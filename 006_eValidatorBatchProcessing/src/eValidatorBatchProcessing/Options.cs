/*
 * A settings dialog for batch validation that copies values from the static Util holder into its
 * controls on load and writes them back when OK is pressed. Options_Load fills the controls, then
 * applies license gating, which writes the gated values straight into Util, so Cancel does not
 * undo those changes. The CheckedChanged handlers link the baseline, XML report, timestamp and
 * stylesheet boxes, and they also fire during Load. View must be set before the form is shown,
 * because messages, font zooming and the proxy dialog all go through it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;


namespace eValidatorBatchProcessing
{
    /// <summary>
    /// Modal options form; it has no state of its own beyond its controls, and every setting lives
    /// in Util.
    /// </summary>
    public class Options : Form
    {
        /// <summary>
        /// Must be assigned by the caller; a null here throws on an invalid parallel count, on
        /// Ctrl+wheel or Ctrl+plus/minus, and it is passed on to the proxy dialog.
        /// </summary>
        public IMainForm View;

        private TableLayoutPanel tableLayoutPanel1;
        private Label lblAlternativeSequencePath2;
        private TextBox txtAltSequenceFolder;
        private Button btnSelectAltRoot;
        private Label lblApplyBaseline;
        private CheckBox checkBoxBaseline;
        private Label lblTimestampReportFolder;
        private CheckBox checkBoxTimestampSubfolder;
        private Label lblUseOldStyleSheets;
        private CheckBox checkBoxOldStylesheet;
        private CheckBox checkBoxKeepXmlReports;
        private Button btnCancel;
        private Button btnOK;
        private Panel panel2;
        private Label lblAddXmlReports;
        private CheckBox checkBoxOfflineValidation;
        private Label lblOfflineValidation;
        private Button btnWebProxy;
        private Label lblMaxParallel;
        private TextBox txtMaxParallel;
        private Label lblAddPDFReport;
        private CheckBox checkBoxAddPDFReport;

        private Label lblUseEmbededSubreports;
        private CheckBox checkBoxUseEmbededSubreports;

        private IContainer components = null;
        public Options()
        {
            InitializeComponent();
        }



        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            int maxParallel = Util.MaxParallel;
            // Text that does not parse, such as "abc" or empty, or a number below 1, such as "0"
            // or "-2", shows an error and keeps the dialog open with nothing written to Util; "3"
            // passes and commits every field.
            if (!int.TryParse(txtMaxParallel.Text, out maxParallel) || maxParallel < 1)
            {
                View.ShowMessage(I18N.L10NEx("i18n_batch_max_parallel_must_be_positive", "The maximum number of parallel validations must be greater than 0"), MessageBoxIcon.Hand);
                txtMaxParallel.Focus();
            }
            else
            {
                // The folder text is stored as typed, without checking that the folder exists.
                Util.AltRootFolder = txtAltSequenceFolder.Text;
                Util.UseBaselineOptimization = checkBoxBaseline.Checked;
                Util.IsCreateDateTimeFolder = checkBoxTimestampSubfolder.Checked;
                Util.IsKeepXmlReports = checkBoxKeepXmlReports.Checked;
                Util.IsAddPDFReport = checkBoxAddPDFReport.Checked;
                Util.IsUseOldStylesheet = checkBoxOldStylesheet.Checked;

                Util.IsOfflineValidation = checkBoxOfflineValidation.Checked;
                // Offline validation is the one value this method also passes to
                // Config.AddAppSetting, as bool.ToString() text ("True"/"False").
                Config.AddAppSetting("offline_validation", Util.IsOfflineValidation.ToString(), false);
                Util.MaxParallel = maxParallel;

                // The embedded-subreports box drives Util.UseNewReporting.
                Util.UseNewReporting = checkBoxUseEmbededSubreports.Checked;
                Close();
            }
        }

        private void Options_Load(object sender, EventArgs e)
        {

            // Wired in Load rather than in the designer, and Load runs once per instance, so the
            // handler is added only once.
            this.MouseWheel += new MouseEventHandler(Options_MouseWheel);

            txtAltSequenceFolder.Text = Util.AltRootFolder;
            checkBoxBaseline.Checked = Util.UseBaselineOptimization;
            checkBoxTimestampSubfolder.Checked = Util.IsCreateDateTimeFolder;
            checkBoxKeepXmlReports.Checked = Util.IsKeepXmlReports;
            checkBoxKeepXmlReports.Enabled = true;
            checkBoxAddPDFReport.Checked = Util.IsAddPDFReport;
            checkBoxAddPDFReport.Enabled = true;

            // Without an activated license, the timestamp subfolder is forced on and locked, and
            // Util is updated at once.
            if (!EngineContainer.LicenseData.IsActivated)
            {
                checkBoxTimestampSubfolder.Checked = true;
                checkBoxTimestampSubfolder.Enabled = false;
                Util.IsCreateDateTimeFolder = true;
            }
            // XML reports need activation plus the license feature flag. Unchecking the box here
            // also clears baseline through checkBoxKeepXmlReports_CheckedChanged.
            checkBoxKeepXmlReports.Enabled = EngineContainer.LicenseData.IsActivated && Misc.BoolFromString(EngineContainer.LicenseData.GetLicenseValue("lickey_feature_xml_reports"));
            if (!checkBoxKeepXmlReports.Enabled) checkBoxKeepXmlReports.Checked = false;
            Util.IsKeepXmlReports = checkBoxKeepXmlReports.Checked;
            checkBoxAddPDFReport.Enabled = EngineContainer.LicenseData.IsActivated;
            if (!checkBoxAddPDFReport.Enabled) checkBoxAddPDFReport.Checked = false;
            Util.IsAddPDFReport = checkBoxAddPDFReport.Checked;
            // The browse button follows the baseline gate, while the folder text box follows the
            // distributed-sequences gate below.
            checkBoxBaseline.Enabled = EngineContainer.LicenseData.IsActivated && Misc.BoolFromString(EngineContainer.LicenseData.GetLicenseValue("lickey_feature_baseline_optimization"));
            btnSelectAltRoot.Enabled = checkBoxBaseline.Enabled;
            if (!checkBoxBaseline.Enabled) checkBoxBaseline.Checked = false;
            Util.UseBaselineOptimization = checkBoxBaseline.Checked;

            // Without the distributed-sequences feature, the alternative folder is blanked and
            // disabled, both in the UI and in Util.
            if (!EngineContainer.LicenseData.IsActivated || !Misc.BoolFromString(EngineContainer.LicenseData.GetLicenseValue("lickey_feature_distributed_sequences")))
            {
                txtAltSequenceFolder.Text = "";
                txtAltSequenceFolder.Enabled = false;
                Util.AltRootFolder = "";
            }

            checkBoxOfflineValidation.Checked = Util.IsOfflineValidation;

            // Embedded subreports show as checked only when new reporting is on and the old
            // stylesheet is off. Setting the old-stylesheet box on the next line reapplies the
            // same rule through its handler.
            checkBoxUseEmbededSubreports.Checked = Util.UseNewReporting && !Util.IsUseOldStylesheet;
            checkBoxUseEmbededSubreports.Enabled = !Util.IsUseOldStylesheet;
            checkBoxOldStylesheet.Checked = Util.IsUseOldStylesheet;

            txtMaxParallel.Text = Util.MaxParallel.ToString();

            // Runs last, so localized captions replace the designer's default texts.
            L10N();
        }

        /// <summary>
        /// Fires only when Ctrl alone is held (==, so Ctrl+Shift is ignored). Only a nonzero delta
        /// matters, because its sign is not passed to View.SetFont.
        /// </summary>
        private void Options_MouseWheel(object sender, MouseEventArgs e)
        {
            if (Control.ModifierKeys == Keys.Control)
            {
                if (e.Delta != 0)
                {
                    View.SetFont();
                }
            }
        }

        /// <summary>
        /// KeyPreview lets the form see keys before its controls. Ctrl with numpad plus or minus
        /// builds a wheel event with delta 1 or -1. HasFlag accepts extra modifiers, but
        /// Options_MouseWheel then rejects them, so Ctrl+Shift+Add does nothing.
        /// </summary>
        private void Options_KeyUp(object sender, KeyEventArgs e)
        {
            if (Control.ModifierKeys.HasFlag(Keys.Control) && e.KeyCode.Equals(Keys.Add))
            {
                Options_MouseWheel(null, new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 1));
            }
            else if (Control.ModifierKeys.HasFlag(Keys.Control) && e.KeyCode.Equals(Keys.Subtract))
            {
                Options_MouseWheel(null, new MouseEventArgs(MouseButtons.Left, 0, 0, 0, -1));
            }
        }

        /// <summary>
        /// The browser starts at the saved Util.AltRootFolder if it exists, not at the text box
        /// value; otherwise it starts in Documents. An empty result, as on cancel, leaves the text
        /// unchanged. Util is updated only on OK.
        /// </summary>
        private void btnSelectAltRoot_Click(object sender, EventArgs e)
        {
            string root = "";

            if (!String.IsNullOrEmpty(Util.AltRootFolder) && Directory.Exists(Util.AltRootFolder))
            {
                root = Path.GetFullPath(Util.AltRootFolder);
            }
            else
            {
                root = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            string path = ExtendedFolderBrowser.GetFolder(root, I18N.L10N("i18n_title_please_select_altseq_folder"), true);
            if (!String.IsNullOrEmpty(path))
            {
                txtAltSequenceFolder.Text = path;
            }
        }
        /// <summary>
        /// Opens modally, centered over this dialog, and shares the same View.
        /// </summary>
        private void btnWebProxy_Click(object sender, EventArgs e)
        {
            ProxyCredentials proxyCredentials = new ProxyCredentials
            {
                View = this.View,
                StartPosition = FormStartPosition.CenterParent
            };
            proxyCredentials.ShowDialog();
        }
        /// <summary>
        /// Each key has an English fallback used when no translation is found.
        /// </summary>
        private void L10N()
        {
            Text = I18N.L10NEx("i18n_dlg_options", "Options");
            lblAlternativeSequencePath2.Text = I18N.L10NEx("i18n_dlg_options_alt_root", "Previous Sequences Location");
            lblApplyBaseline.Text = I18N.L10NEx("i18n_dlg_options_apply_baseline", "Apply Baseline Optimization");
            lblTimestampReportFolder.Text = I18N.L10NEx("i18n_dlg_options_report_timestamp", "Create Timestamp Subfolder for Reports");
            lblUseOldStyleSheets.Text = I18N.L10NEx("i18n_dlg_options_use_old_style", "Use \"old\" Style for Reports");
            lblAddXmlReports.Text = I18N.L10NEx("i18n_dlg_options_add_xml_reports", "Add XML Report Files");
            btnCancel.Text = I18N.L10NEx("i18n_button_cancel", "Cancel");
            btnOK.Text = I18N.L10NEx("i18n_button_ok", "OK");
            lblOfflineValidation.Text = I18N.L10NEx("i18n_dlg_options_offline_validation", "Run Validation offline");
            btnWebProxy.Text = I18N.L10NEx("i18n_button_proxy", "Web Proxy ...");
            lblMaxParallel.Text = I18N.L10NEx("i18n_dlg_max_parallel_validations", "Max. number of  parallel Validations");
            lblAddPDFReport.Text = I18N.L10NEx("i18n_dlg_options_add_pdf_report", "Add PDF Report");
        }

        /// <summary>
        /// Baseline requires both XML reports and a timestamp subfolder, so checking it turns both
        /// on. The handlers only force values in one direction each, so they cannot loop.
        /// </summary>
        private void checkBoxBaseline_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxBaseline.Checked)
            {
                checkBoxKeepXmlReports.Checked = true;
                checkBoxTimestampSubfolder.Checked = true;
            }
        }

        /// <summary>
        /// Clearing XML reports withdraws baseline, keeping the rule from
        /// checkBoxBaseline_CheckedChanged.
        /// </summary>
        private void checkBoxKeepXmlReports_CheckedChanged(object sender, EventArgs e)
        {
            if (!checkBoxKeepXmlReports.Checked)
            {
                checkBoxBaseline.Checked = false;
            }
        }

        /// <summary>
        /// Clearing the timestamp subfolder also withdraws baseline, for the same rule.
        /// </summary>
        private void checkBoxTimestampSubfolder_CheckedChanged(object sender, EventArgs e)
        {
            if (!checkBoxTimestampSubfolder.Checked)
            {
                checkBoxBaseline.Checked = false;
            }
        }

        /// <summary>
        /// The old stylesheet excludes embedded subreports, so that box is disabled and unchecked
        /// while this one is on.
        /// </summary>
        private void checkBoxOldStylesheet_CheckedChanged(object sender, EventArgs e)
        {
            checkBoxUseEmbededSubreports.Enabled = !checkBoxOldStylesheet.Checked;
            if (checkBoxOldStylesheet.Checked)
            {
                checkBoxUseEmbededSubreports.Checked = false;
            }
        }
        /// <summary>
        /// Releases the components container, if one exists, before the base form cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: a ten-row table whose first row is an 8-pixel spacer, with the buttons
        /// placed outside it. AcceptButton and CancelButton map Enter to OK and Escape to Cancel,
        /// and the handlers attached here are live before Options_Load runs.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Options));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.lblOfflineValidation = new System.Windows.Forms.Label();
            this.lblAlternativeSequencePath2 = new System.Windows.Forms.Label();
            this.lblApplyBaseline = new System.Windows.Forms.Label();
            this.checkBoxBaseline = new System.Windows.Forms.CheckBox();
            this.lblTimestampReportFolder = new System.Windows.Forms.Label();
            this.checkBoxTimestampSubfolder = new System.Windows.Forms.CheckBox();
            this.lblUseOldStyleSheets = new System.Windows.Forms.Label();
            this.checkBoxOldStylesheet = new System.Windows.Forms.CheckBox();
            this.lblAddXmlReports = new System.Windows.Forms.Label();
            this.checkBoxKeepXmlReports = new System.Windows.Forms.CheckBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.txtAltSequenceFolder = new System.Windows.Forms.TextBox();
            this.btnSelectAltRoot = new System.Windows.Forms.Button();
            this.checkBoxOfflineValidation = new System.Windows.Forms.CheckBox();
            this.lblUseEmbededSubreports = new System.Windows.Forms.Label();
            this.checkBoxUseEmbededSubreports = new System.Windows.Forms.CheckBox();
            this.lblMaxParallel = new System.Windows.Forms.Label();
            this.txtMaxParallel = new System.Windows.Forms.TextBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnWebProxy = new System.Windows.Forms.Button();
            this.lblAddPDFReport = new System.Windows.Forms.Label();
            this.checkBoxAddPDFReport = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.lblAlternativeSequencePath2, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblApplyBaseline, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxBaseline, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.lblTimestampReportFolder, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxTimestampSubfolder, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.lblUseOldStyleSheets, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxOldStylesheet, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.lblAddXmlReports, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxKeepXmlReports, 1, 5);
            this.tableLayoutPanel1.Controls.Add(this.panel2, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.txtMaxParallel, 1, 8);
            this.tableLayoutPanel1.Controls.Add(this.lblMaxParallel, 0, 8);
            this.tableLayoutPanel1.Controls.Add(this.lblOfflineValidation, 0, 7);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxOfflineValidation, 1, 7);
            this.tableLayoutPanel1.Controls.Add(this.lblUseEmbededSubreports, 0, 9);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxUseEmbededSubreports, 1, 9);
            this.tableLayoutPanel1.Controls.Add(this.lblAddPDFReport, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxAddPDFReport, 1, 6);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 10;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 8F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 46F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 17F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(591, 402);
            this.tableLayoutPanel1.TabIndex = 2;
            // 
            // lblOfflineValidation
            // 
            this.lblOfflineValidation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblOfflineValidation.AutoSize = true;
            this.lblOfflineValidation.Location = new System.Drawing.Point(91, 256);
            this.lblOfflineValidation.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblOfflineValidation.Name = "lblOfflineValidation";
            this.lblOfflineValidation.Padding = new System.Windows.Forms.Padding(8);
            this.lblOfflineValidation.Size = new System.Drawing.Size(123, 29);
            this.lblOfflineValidation.TabIndex = 9;
            this.lblOfflineValidation.Text = "Run Validation offline";
            // 
            // lblAlternativeSequencePath2
            // 
            this.lblAlternativeSequencePath2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblAlternativeSequencePath2.AutoSize = true;
            this.lblAlternativeSequencePath2.Location = new System.Drawing.Point(49, 10);
            this.lblAlternativeSequencePath2.Margin = new System.Windows.Forms.Padding(3, 2, 3, 0);
            this.lblAlternativeSequencePath2.Name = "lblAlternativeSequencePath2";
            this.lblAlternativeSequencePath2.Padding = new System.Windows.Forms.Padding(8);
            this.lblAlternativeSequencePath2.Size = new System.Drawing.Size(165, 29);
            this.lblAlternativeSequencePath2.TabIndex = 3;
            this.lblAlternativeSequencePath2.Text = "Previous Sequences Location";
            // 
            // lblApplyBaseline
            // 
            this.lblApplyBaseline.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblApplyBaseline.AutoSize = true;
            this.lblApplyBaseline.Location = new System.Drawing.Point(62, 56);
            this.lblApplyBaseline.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblApplyBaseline.Name = "lblApplyBaseline";
            this.lblApplyBaseline.Padding = new System.Windows.Forms.Padding(8);
            this.lblApplyBaseline.Size = new System.Drawing.Size(152, 29);
            this.lblApplyBaseline.TabIndex = 3;
            this.lblApplyBaseline.Text = "Apply Baseline Optimization";
            // 
            // checkBoxBaseline
            // 
            this.checkBoxBaseline.AutoSize = true;
            this.checkBoxBaseline.Location = new System.Drawing.Point(220, 56);
            this.checkBoxBaseline.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.checkBoxBaseline.Name = "checkBoxBaseline";
            this.checkBoxBaseline.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.checkBoxBaseline.Size = new System.Drawing.Size(15, 24);
            this.checkBoxBaseline.TabIndex = 6;
            this.checkBoxBaseline.UseVisualStyleBackColor = true;
            this.checkBoxBaseline.CheckedChanged += new System.EventHandler(this.checkBoxBaseline_CheckedChanged);
            // 
            // lblTimestampReportFolder
            // 
            this.lblTimestampReportFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTimestampReportFolder.AutoSize = true;
            this.lblTimestampReportFolder.Location = new System.Drawing.Point(3, 96);
            this.lblTimestampReportFolder.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblTimestampReportFolder.Name = "lblTimestampReportFolder";
            this.lblTimestampReportFolder.Padding = new System.Windows.Forms.Padding(8);
            this.lblTimestampReportFolder.Size = new System.Drawing.Size(211, 29);
            this.lblTimestampReportFolder.TabIndex = 3;
            this.lblTimestampReportFolder.Text = "Create Timestamp Subfolder for Reports";
            // 
            // checkBoxTimestampSubfolder
            // 
            this.checkBoxTimestampSubfolder.AutoSize = true;
            this.checkBoxTimestampSubfolder.Location = new System.Drawing.Point(220, 96);
            this.checkBoxTimestampSubfolder.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.checkBoxTimestampSubfolder.Name = "checkBoxTimestampSubfolder";
            this.checkBoxTimestampSubfolder.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.checkBoxTimestampSubfolder.Size = new System.Drawing.Size(15, 24);
            this.checkBoxTimestampSubfolder.TabIndex = 6;
            this.checkBoxTimestampSubfolder.UseVisualStyleBackColor = true;
            this.checkBoxTimestampSubfolder.CheckedChanged += new System.EventHandler(this.checkBoxTimestampSubfolder_CheckedChanged);
            // 
            // lblUseOldStyleSheets
            // 
            this.lblUseOldStyleSheets.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblUseOldStyleSheets.AutoSize = true;
            this.lblUseOldStyleSheets.Location = new System.Drawing.Point(38, 136);
            this.lblUseOldStyleSheets.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblUseOldStyleSheets.Name = "lblUseOldStyleSheets";
            this.lblUseOldStyleSheets.Padding = new System.Windows.Forms.Padding(8);
            this.lblUseOldStyleSheets.Size = new System.Drawing.Size(176, 29);
            this.lblUseOldStyleSheets.TabIndex = 3;
            this.lblUseOldStyleSheets.Text = "Use \"old\" Stylesheet for Reports";
            // 
            // checkBoxOldStylesheet
            // 
            this.checkBoxOldStylesheet.AutoSize = true;
            this.checkBoxOldStylesheet.Location = new System.Drawing.Point(220, 136);
            this.checkBoxOldStylesheet.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.checkBoxOldStylesheet.Name = "checkBoxOldStylesheet";
            this.checkBoxOldStylesheet.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.checkBoxOldStylesheet.Size = new System.Drawing.Size(15, 24);
            this.checkBoxOldStylesheet.TabIndex = 6;
            this.checkBoxOldStylesheet.UseVisualStyleBackColor = true;
            this.checkBoxOldStylesheet.CheckedChanged += new System.EventHandler(this.checkBoxOldStylesheet_CheckedChanged);
            // 
            // lblAddXmlReports
            // 
            this.lblAddXmlReports.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblAddXmlReports.AutoSize = true;
            this.lblAddXmlReports.Location = new System.Drawing.Point(88, 176);
            this.lblAddXmlReports.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblAddXmlReports.Name = "lblAddXmlReports";
            this.lblAddXmlReports.Padding = new System.Windows.Forms.Padding(8);
            this.lblAddXmlReports.Size = new System.Drawing.Size(126, 29);
            this.lblAddXmlReports.TabIndex = 3;
            this.lblAddXmlReports.Text = "Add XML Report Files";
            // 
            // checkBoxKeepXmlReports
            // 
            this.checkBoxKeepXmlReports.AutoSize = true;
            this.checkBoxKeepXmlReports.Location = new System.Drawing.Point(220, 176);
            this.checkBoxKeepXmlReports.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.checkBoxKeepXmlReports.Name = "checkBoxKeepXmlReports";
            this.checkBoxKeepXmlReports.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.checkBoxKeepXmlReports.Size = new System.Drawing.Size(15, 24);
            this.checkBoxKeepXmlReports.TabIndex = 6;
            this.checkBoxKeepXmlReports.UseVisualStyleBackColor = true;
            this.checkBoxKeepXmlReports.CheckedChanged += new System.EventHandler(this.checkBoxKeepXmlReports_CheckedChanged);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.txtAltSequenceFolder);
            this.panel2.Controls.Add(this.btnSelectAltRoot);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(220, 11);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(368, 34);
            this.panel2.TabIndex = 8;
            // 
            // txtAltSequenceFolder
            // 
            this.txtAltSequenceFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtAltSequenceFolder.Location = new System.Drawing.Point(0, 5);
            this.txtAltSequenceFolder.Margin = new System.Windows.Forms.Padding(3, 12, 3, 12);
            this.txtAltSequenceFolder.Name = "txtAltSequenceFolder";
            this.txtAltSequenceFolder.Size = new System.Drawing.Size(322, 20);
            this.txtAltSequenceFolder.TabIndex = 1;
            // 
            // btnSelectAltRoot
            // 
            this.btnSelectAltRoot.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSelectAltRoot.Location = new System.Drawing.Point(328, 3);
            this.btnSelectAltRoot.Margin = new System.Windows.Forms.Padding(3, 8, 3, 8);
            this.btnSelectAltRoot.Name = "btnSelectAltRoot";
            this.btnSelectAltRoot.Size = new System.Drawing.Size(37, 24);
            this.btnSelectAltRoot.TabIndex = 5;
            this.btnSelectAltRoot.Text = "...";
            this.btnSelectAltRoot.UseVisualStyleBackColor = true;
            this.btnSelectAltRoot.Click += new System.EventHandler(this.btnSelectAltRoot_Click);
            // 
            // checkBoxOfflineValidation
            // 
            this.checkBoxOfflineValidation.AutoSize = true;
            this.checkBoxOfflineValidation.Location = new System.Drawing.Point(220, 256);
            this.checkBoxOfflineValidation.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.checkBoxOfflineValidation.Name = "checkBoxOfflineValidation";
            this.checkBoxOfflineValidation.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.checkBoxOfflineValidation.Size = new System.Drawing.Size(15, 24);
            this.checkBoxOfflineValidation.TabIndex = 10;
            this.checkBoxOfflineValidation.UseVisualStyleBackColor = true;
            // 
            // lblMaxParallel
            // 
            this.lblMaxParallel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblMaxParallel.AutoSize = true;
            this.lblMaxParallel.Location = new System.Drawing.Point(25, 302);
            this.lblMaxParallel.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblMaxParallel.Name = "lblMaxParallel";
            this.lblMaxParallel.Padding = new System.Windows.Forms.Padding(8);
            this.lblMaxParallel.Size = new System.Drawing.Size(189, 29);
            this.lblMaxParallel.TabIndex = 9;
            this.lblMaxParallel.Text = "Max. number of  parallel Validations";
            // 
            // txtMaxParallel
            // 
            this.txtMaxParallel.Location = new System.Drawing.Point(220, 309);
            this.txtMaxParallel.Margin = new System.Windows.Forms.Padding(3, 15, 3, 3);
            this.txtMaxParallel.Name = "txtMaxParallel";
            this.txtMaxParallel.Size = new System.Drawing.Size(25, 20);
            this.txtMaxParallel.TabIndex = 11;
            this.txtMaxParallel.Text = "1";
            this.txtMaxParallel.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lblUseEmbededSubreports
            // 
            this.lblUseEmbededSubreports.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblUseEmbededSubreports.AutoSize = true;
            this.lblUseEmbededSubreports.Location = new System.Drawing.Point(38, 342);
            this.lblUseEmbededSubreports.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblUseEmbededSubreports.Name = "lblUseEmbededSubreports";
            this.lblUseEmbededSubreports.Padding = new System.Windows.Forms.Padding(8);
            this.lblUseEmbededSubreports.Size = new System.Drawing.Size(176, 29);
            this.lblUseEmbededSubreports.TabIndex = 12;
            this.lblUseEmbededSubreports.Text = "Embed subreports in report";
            // 
            // checkBoxUseEmbededSubreports
            // 
            this.checkBoxUseEmbededSubreports.AutoSize = true;
            this.checkBoxUseEmbededSubreports.Location = new System.Drawing.Point(220, 342);
            this.checkBoxUseEmbededSubreports.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.checkBoxUseEmbededSubreports.Name = "checkBoxUseEmbededSubreports";
            this.checkBoxUseEmbededSubreports.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.checkBoxUseEmbededSubreports.Size = new System.Drawing.Size(15, 24);
            this.checkBoxUseEmbededSubreports.TabIndex = 13;
            this.checkBoxUseEmbededSubreports.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(493, 436);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(8, 3, 3, 3);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(92, 25);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(396, 436);
            this.btnOK.Margin = new System.Windows.Forms.Padding(8);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(89, 25);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnWebProxy
            // 
            this.btnWebProxy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnWebProxy.Location = new System.Drawing.Point(12, 436);
            this.btnWebProxy.Name = "btnWebProxy";
            this.btnWebProxy.Size = new System.Drawing.Size(89, 25);
            this.btnWebProxy.TabIndex = 5;
            this.btnWebProxy.Text = "Web Proxy ...";
            this.btnWebProxy.UseVisualStyleBackColor = true;
            this.btnWebProxy.Click += new System.EventHandler(this.btnWebProxy_Click);
            // 
            // lblAddPDFReport
            // 
            this.lblAddPDFReport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblAddPDFReport.AutoSize = true;
            this.lblAddPDFReport.Location = new System.Drawing.Point(113, 216);
            this.lblAddPDFReport.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblAddPDFReport.Name = "lblAddPDFReport";
            this.lblAddPDFReport.Padding = new System.Windows.Forms.Padding(8);
            this.lblAddPDFReport.Size = new System.Drawing.Size(101, 29);
            this.lblAddPDFReport.TabIndex = 3;
            this.lblAddPDFReport.Text = "Add PDF Report";
            // 
            // checkBoxAddPDFReport
            // 
            this.checkBoxAddPDFReport.AutoSize = true;
            this.checkBoxAddPDFReport.Location = new System.Drawing.Point(220, 216);
            this.checkBoxAddPDFReport.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.checkBoxAddPDFReport.Name = "checkBoxAddPDFReport";
            this.checkBoxAddPDFReport.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.checkBoxAddPDFReport.Size = new System.Drawing.Size(15, 24);
            this.checkBoxAddPDFReport.TabIndex = 6;
            this.checkBoxAddPDFReport.UseVisualStyleBackColor = true;
            // 
            // Options
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(591, 473);
            this.Controls.Add(this.btnWebProxy);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(587, 400);
            this.Name = "Options";
            this.Text = "Options";
            this.Load += new System.EventHandler(this.Options_Load);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Options_KeyUp);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
