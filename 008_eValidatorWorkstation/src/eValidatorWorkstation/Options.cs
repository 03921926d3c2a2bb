/*
 * Runs a modal settings dialog that copies report and validation options from the static Util
 * settings into its controls and writes them back on OK. On load it also disables and clears any
 * option whose license feature is off, and writes those forced values straight back to Util. The
 * checkbox handlers keep the options consistent with each other: baseline optimization needs both
 * XML reports and the timestamp subfolder, and the old stylesheet rules out embedded subreports.
 * Ctrl with the mouse wheel, or Ctrl with numpad plus or minus, calls View.SetFont on the owning
 * view.
 */
using System;
using System.Windows.Forms;
using System.IO;
using ZALVAVIA.Automator;

namespace eValidatorWorkstation
{
    /// <summary>
    /// Summary description for Options.
    /// </summary>
    public class Options : System.Windows.Forms.Form
    {
        /// <summary>
        /// Starts null and must be assigned by the code that opens the dialog before the font
        /// shortcut or the proxy button is used, since both dereference it.
        /// </summary>
        public IMainForm View = null;

        #region initialize

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label lblInitialSequenceNumber;
        private System.Windows.Forms.TextBox txtInitialSequence;
        private System.Windows.Forms.Label lblAlternativeSequencePath2;
        private System.Windows.Forms.TextBox txtAltSequenceFolder;
        private System.Windows.Forms.Button btnSelectAltRoot;
        private System.Windows.Forms.Label lblApplyBaseline;
        private System.Windows.Forms.CheckBox checkBoxBaseline;
        private System.Windows.Forms.Label lblTimestampReportFolder;
        private System.Windows.Forms.CheckBox checkBoxTimestampSubfolder;
        private System.Windows.Forms.Label lblUseOldStyleSheets;
        private System.Windows.Forms.CheckBox checkBoxOldStylesheet;
        private System.Windows.Forms.CheckBox checkBoxKeepXmlReports;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label lblAddXmlReports;
        private System.Windows.Forms.CheckBox checkBoxOfflineValidation;
        private System.Windows.Forms.Label lblOfflineValidation;
        private System.Windows.Forms.Button btnWebProxy;
        private System.Windows.Forms.Label lblAddPDFReport;
        private System.Windows.Forms.CheckBox checkBoxAddPDFReport;
        private System.Windows.Forms.Label lblUseEmbededSubreports;
        private System.Windows.Forms.CheckBox checkBoxUseEmbededSubreports;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent wires the CheckedChanged handlers here, so they are already live
        /// when Options_Load assigns the checkboxes.
        /// </summary>
        public Options()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        #endregion

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            // Writes nothing to Util, but any license-forced values that Options_Load already
            // wrote back stay in effect.
            Close();
        }

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            // Copies the text boxes unchanged, with no format check. The folder box is empty and
            // disabled when distributed sequences are not licensed.
            Util.InitialSequenceNumber = txtInitialSequence.Text;
            Util.AltRootFolder = txtAltSequenceFolder.Text;
            Util.UseBaselineOptimization = checkBoxBaseline.Checked;
            Util.IsCreateDateTimeFolder = checkBoxTimestampSubfolder.Checked;
            Util.IsKeepXmlReports = checkBoxKeepXmlReports.Checked;
            Util.IsAddPDFReport = checkBoxAddPDFReport.Checked;
            Util.IsUseOldStylesheet = checkBoxOldStylesheet.Checked;
            Util.IsOfflineValidation = checkBoxOfflineValidation.Checked;
            // Offline validation is the only option also persisted as an application setting. The
            // rest live only in Util.
            ZALVAVIA.Automator.Globals.Config.AddAppSetting("offline_validation", Util.IsOfflineValidation.ToString(), false);
            Util.UseNewReporting = checkBoxUseEmbededSubreports.Checked;
            Close();
        }

        private void Options_Load(object sender, System.EventArgs e)
        {
            // Subscribed at load time rather than in the designer code, so this handler exists
            // only while the form is loaded.
            this.MouseWheel += new MouseEventHandler(Options_MouseWheel);

            txtInitialSequence.Text = Util.InitialSequenceNumber;
            txtAltSequenceFolder.Text = Util.AltRootFolder;
            checkBoxBaseline.Checked = Util.UseBaselineOptimization;
            checkBoxTimestampSubfolder.Checked = Util.IsCreateDateTimeFolder;
            checkBoxKeepXmlReports.Checked = Util.IsKeepXmlReports;
            checkBoxKeepXmlReports.Enabled = true;
            checkBoxAddPDFReport.Checked = Util.IsAddPDFReport;
            checkBoxAddPDFReport.Enabled = true;
            // An unactivated license forces the timestamp subfolder on and locks it. Util is
            // updated here so the rule holds even if the dialog is cancelled.
            if (!EngineContainer.LicenseData.IsActivated)
            {
                checkBoxTimestampSubfolder.Checked = true;
                checkBoxTimestampSubfolder.Enabled = false;
                Util.IsCreateDateTimeFolder = true;
            }
            // XML reports need an activated license plus the xml_reports feature value. Unchecking
            // the box also clears baseline through its handler.
            checkBoxKeepXmlReports.Enabled = EngineContainer.LicenseData.IsActivated && ZALVAVIA.Automator.Globals.Misc.BoolFromString(EngineContainer.LicenseData.GetLicenseValue("lickey_feature_xml_reports"));
            if (!checkBoxKeepXmlReports.Enabled)
                checkBoxKeepXmlReports.Checked = false;
            // Written back immediately, as with the PDF, baseline and folder options below, so
            // Util never keeps a value the license forbids.
            Util.IsKeepXmlReports = checkBoxKeepXmlReports.Checked;

            checkBoxAddPDFReport.Enabled = EngineContainer.LicenseData.IsActivated ;
            if (!checkBoxAddPDFReport.Enabled)
                checkBoxAddPDFReport.Checked = false;
            Util.IsAddPDFReport = checkBoxAddPDFReport.Checked;

            // Checked last among the three dependent options, so its own handler cannot re-tick
            // XML or timestamp after they were disabled.
            checkBoxBaseline.Enabled = EngineContainer.LicenseData.IsActivated && ZALVAVIA.Automator.Globals.Misc.BoolFromString(EngineContainer.LicenseData.GetLicenseValue("lickey_feature_baseline_optimization"));
            if (!checkBoxBaseline.Enabled)
                checkBoxBaseline.Checked = false;
            Util.UseBaselineOptimization = checkBoxBaseline.Checked;

            btnSelectAltRoot.Enabled = true;
            // Without the distributed_sequences feature, the folder picker is disabled and the
            // stored folder is blanked in Util as well.
            if (!EngineContainer.LicenseData.IsActivated || !ZALVAVIA.Automator.Globals.Misc.BoolFromString(EngineContainer.LicenseData.GetLicenseValue("lickey_feature_distributed_sequences")))
            {
                btnSelectAltRoot.Enabled = false;
                txtAltSequenceFolder.Text = "";
                txtAltSequenceFolder.Enabled = false;
                Util.AltRootFolder = "";
            }
            checkBoxOfflineValidation.Checked = Util.IsOfflineValidation;
            // Embedded subreports show as checked only when new reporting is on and the old
            // stylesheet is off.
            checkBoxUseEmbededSubreports.Checked = Util.UseNewReporting && !Util.IsUseOldStylesheet;
            checkBoxUseEmbededSubreports.Enabled = !Util.IsUseOldStylesheet;
            checkBoxOldStylesheet.Checked = Util.IsUseOldStylesheet;
            // Runs last, so the localized texts replace the designer defaults before the form is
            // shown.
            L10N();
        }

        void Options_MouseWheel(object sender, MouseEventArgs e)
        {
            // Any non-zero delta triggers the same call, whatever the scroll direction.
            if (Control.ModifierKeys == Keys.Control)
            {                
                if (e.Delta != 0)
                {
                    View.SetFont();
                }
            }
        }

        /// <summary>
        /// KeyPreview is set on the form, so this handler sees the keys even when a child control
        /// has focus.
        /// </summary>
        private void Options_KeyUp(object sender, KeyEventArgs e)
        {
            if (Control.ModifierKeys.HasFlag(Keys.Control) && e.KeyCode.Equals(Keys.Add))
            {
                // Builds a synthetic wheel event with delta +1 or -1 so the keyboard shortcut goes
                // through the same path as Ctrl+wheel.
                Options_MouseWheel(null, new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 1));
            }
            else
            if (Control.ModifierKeys.HasFlag(Keys.Control) && e.KeyCode.Equals(Keys.Subtract))
            {
                Options_MouseWheel(null, new MouseEventArgs(MouseButtons.Left, 0, 0, 0, -1));
            }                      
        }

        private void btnSelectAltRoot_Click(object sender, System.EventArgs e)
        {
            string rootPath = "";
            // The browser starts at the folder last saved in Util, not at text typed into the box,
            // and falls back to the user's Personal folder when that path is empty or missing.
            if (!string.IsNullOrEmpty(Util.AltRootFolder) && Directory.Exists(Util.AltRootFolder))
            {
                rootPath = Path.GetFullPath(Util.AltRootFolder);
            }
            else
            {
                rootPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            string myFolder = ExtendedFolderBrowser.GetFolder(rootPath, ZALVAVIA.Automator.Globals.I18N.L10N("i18n_title_please_select_altseq_folder"), true);

            // An empty result, such as a cancelled browse, leaves the current text unchanged.
            if (!string.IsNullOrEmpty(myFolder))
            {
                txtAltSequenceFolder.Text = myFolder;
            }
        }

        private void btnWebProxy_Click(object sender, EventArgs e)
        {
            // Opens the proxy dialog modally, centred over this one, and hands it the same View.
            var fProx = new ProxyCredentials();
            fProx.View = View;
            fProx.StartPosition = FormStartPosition.CenterParent;
            fProx.ShowDialog();
        }

        private void L10N()
        {
            // Each lookup passes an English fallback as the second argument to L10NEx, next to the
            // resource key.
            this.Text = ZALVAVIA.Automator.Globals.I18N.L10NEx("i18n_dlg_options", "Options");
            lblInitialSequenceNumber.Text = ZALVAVIA.Automator.Globals.I18N.L10NEx("i18n_dlg_options_initial_seq", "Initial eCTD Sequence Number");
            lblAlternativeSequencePath2.Text = ZALVAVIA.Automator.Globals.I18N.L10NEx("i18n_dlg_options_alt_root", "Previous Sequences Location");
            lblApplyBaseline.Text = ZALVAVIA.Automator.Globals.I18N.L10NEx("i18n_dlg_options_apply_baseline", "Apply Baseline Optimization");
            lblTimestampReportFolder.Text = ZALVAVIA.Automator.Globals.I18N.L10NEx("i18n_dlg_options_report_timestamp", "Create Timestamp Subfolder for Reports");
            lblUseOldStyleSheets.Text = ZALVAVIA.Automator.Globals.I18N.L10NEx("i18n_dlg_options_use_old_style", "Use \"old\" Style for Reports");
            lblAddXmlReports.Text = ZALVAVIA.Automator.Globals.I18N.L10NEx("i18n_dlg_options_add_xml_reports", "Add XML Report Files");
            lblAddPDFReport.Text = ZALVAVIA.Automator.Globals.I18N.L10NEx("i18n_dlg_options_add_pdf_report", "Add PDF Report");
            btnCancel.Text = ZALVAVIA.Automator.Globals.I18N.L10NEx("i18n_button_cancel", "Cancel");
            btnOK.Text = ZALVAVIA.Automator.Globals.I18N.L10NEx("i18n_button_ok", "OK");
            lblOfflineValidation.Text = ZALVAVIA.Automator.Globals.I18N.L10NEx("i18n_dlg_options_offline_validation", "Run Validation offline");
            btnWebProxy.Text = ZALVAVIA.Automator.Globals.I18N.L10NEx("i18n_button_proxy", "Web Proxy ...");
        }

        private void checkBoxBaseline_CheckedChanged(object sender, EventArgs e)
        {
            // Baseline optimization depends on the other two options, so checking it switches both
            // on.
            if (checkBoxBaseline.Checked)
            {
                checkBoxKeepXmlReports.Checked = true;
                checkBoxTimestampSubfolder.Checked = true;
            }
        }

        private void checkBoxKeepXmlReports_CheckedChanged(object sender, EventArgs e)
        {
            // Mirrors the baseline rule: losing XML reports drops baseline optimization.
            if (!checkBoxKeepXmlReports.Checked)
            {
                checkBoxBaseline.Checked = false;
            }
        }

        private void checkBoxTimestampSubfolder_CheckedChanged(object sender, EventArgs e)
        {
            // The timestamp subfolder is the other requirement for baseline, so unchecking it
            // clears baseline too.
            if (!checkBoxTimestampSubfolder.Checked)
            {
                checkBoxBaseline.Checked = false;
            }
        }

        private void checkBoxAddPDFReport_CheckedChanged(object sender, EventArgs e)
        {
            
        }

        private void checkBoxOldStylesheet_CheckedChanged(object sender, EventArgs e)
        {
            // The old stylesheet and embedded subreports exclude each other, so the subreport box
            // is locked and cleared while old style is checked.
            checkBoxUseEmbededSubreports.Enabled = !checkBoxOldStylesheet.Checked;
            if(checkBoxOldStylesheet.Checked)
            {
                checkBoxUseEmbededSubreports.Checked = false;
            }
        }

        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Managed components are released only on an explicit Dispose, not during
            // finalization.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            // The base Form releases the window handle and child controls in both cases.
            base.Dispose( disposing );
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Options));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.lblOfflineValidation = new System.Windows.Forms.Label();
            this.lblInitialSequenceNumber = new System.Windows.Forms.Label();
            this.txtInitialSequence = new System.Windows.Forms.TextBox();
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
            this.tableLayoutPanel1.Controls.Add(this.lblInitialSequenceNumber, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.txtInitialSequence, 1, 0);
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
            this.tableLayoutPanel1.Controls.Add(this.lblOfflineValidation, 0, 7);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxOfflineValidation, 1, 7);
            this.tableLayoutPanel1.Controls.Add(this.lblUseEmbededSubreports, 0, 8);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxUseEmbededSubreports, 1, 8);
            this.tableLayoutPanel1.Controls.Add(this.lblAddPDFReport, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxAddPDFReport, 1, 6);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 9;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(591, 372);
            this.tableLayoutPanel1.TabIndex = 2;
            // 
            // lblOfflineValidation
            // 
            this.lblOfflineValidation.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.lblOfflineValidation.AutoSize = true;
            this.lblOfflineValidation.Location = new System.Drawing.Point(91, 288);
            this.lblOfflineValidation.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblOfflineValidation.Name = "lblOfflineValidation";
            this.lblOfflineValidation.Padding = new System.Windows.Forms.Padding(8, 8, 8, 8);
            this.lblOfflineValidation.Size = new System.Drawing.Size(123, 29);
            this.lblOfflineValidation.TabIndex = 9;
            this.lblOfflineValidation.Text = "Run Validation offline";
            // 
            // lblInitialSequenceNumber
            // 
            this.lblInitialSequenceNumber.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.lblInitialSequenceNumber.AutoSize = true;
            this.lblInitialSequenceNumber.Location = new System.Drawing.Point(44, 8);
            this.lblInitialSequenceNumber.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblInitialSequenceNumber.Name = "lblInitialSequenceNumber";
            this.lblInitialSequenceNumber.Padding = new System.Windows.Forms.Padding(8, 8, 8, 8);
            this.lblInitialSequenceNumber.Size = new System.Drawing.Size(170, 29);
            this.lblInitialSequenceNumber.TabIndex = 0;
            this.lblInitialSequenceNumber.Text = "Initial eCTD Sequence Number";
            // 
            // txtInitialSequence
            // 
            this.txtInitialSequence.Dock = System.Windows.Forms.DockStyle.Left;
            this.txtInitialSequence.Location = new System.Drawing.Point(220, 12);
            this.txtInitialSequence.Margin = new System.Windows.Forms.Padding(3, 12, 3, 12);
            this.txtInitialSequence.Name = "txtInitialSequence";
            this.txtInitialSequence.Size = new System.Drawing.Size(38, 20);
            this.txtInitialSequence.TabIndex = 1;
            this.txtInitialSequence.Text = "0000";
            this.txtInitialSequence.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lblAlternativeSequencePath2
            // 
            this.lblAlternativeSequencePath2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.lblAlternativeSequencePath2.AutoSize = true;
            this.lblAlternativeSequencePath2.Location = new System.Drawing.Point(49, 42);
            this.lblAlternativeSequencePath2.Margin = new System.Windows.Forms.Padding(3, 2, 3, 0);
            this.lblAlternativeSequencePath2.Name = "lblAlternativeSequencePath2";
            this.lblAlternativeSequencePath2.Padding = new System.Windows.Forms.Padding(8, 8, 8, 8);
            this.lblAlternativeSequencePath2.Size = new System.Drawing.Size(165, 29);
            this.lblAlternativeSequencePath2.TabIndex = 3;
            this.lblAlternativeSequencePath2.Text = "Previous Sequences Location";
            // 
            // lblApplyBaseline
            // 
            this.lblApplyBaseline.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.lblApplyBaseline.AutoSize = true;
            this.lblApplyBaseline.Location = new System.Drawing.Point(62, 88);
            this.lblApplyBaseline.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblApplyBaseline.Name = "lblApplyBaseline";
            this.lblApplyBaseline.Padding = new System.Windows.Forms.Padding(8, 8, 8, 8);
            this.lblApplyBaseline.Size = new System.Drawing.Size(152, 29);
            this.lblApplyBaseline.TabIndex = 3;
            this.lblApplyBaseline.Text = "Apply Baseline Optimization";
            // 
            // checkBoxBaseline
            // 
            this.checkBoxBaseline.AutoSize = true;
            this.checkBoxBaseline.Location = new System.Drawing.Point(220, 88);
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
            this.lblTimestampReportFolder.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.lblTimestampReportFolder.AutoSize = true;
            this.lblTimestampReportFolder.Location = new System.Drawing.Point(3, 128);
            this.lblTimestampReportFolder.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblTimestampReportFolder.Name = "lblTimestampReportFolder";
            this.lblTimestampReportFolder.Padding = new System.Windows.Forms.Padding(8, 8, 8, 8);
            this.lblTimestampReportFolder.Size = new System.Drawing.Size(211, 29);
            this.lblTimestampReportFolder.TabIndex = 3;
            this.lblTimestampReportFolder.Text = "Create Timestamp Subfolder for Reports";
            // 
            // checkBoxTimestampSubfolder
            // 
            this.checkBoxTimestampSubfolder.AutoSize = true;
            this.checkBoxTimestampSubfolder.Location = new System.Drawing.Point(220, 128);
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
            this.lblUseOldStyleSheets.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.lblUseOldStyleSheets.AutoSize = true;
            this.lblUseOldStyleSheets.Location = new System.Drawing.Point(38, 168);
            this.lblUseOldStyleSheets.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblUseOldStyleSheets.Name = "lblUseOldStyleSheets";
            this.lblUseOldStyleSheets.Padding = new System.Windows.Forms.Padding(8, 8, 8, 8);
            this.lblUseOldStyleSheets.Size = new System.Drawing.Size(176, 29);
            this.lblUseOldStyleSheets.TabIndex = 3;
            this.lblUseOldStyleSheets.Text = "Use \"old\" Stylesheet for Reports";
            // 
            // checkBoxOldStylesheet
            // 
            this.checkBoxOldStylesheet.AutoSize = true;
            this.checkBoxOldStylesheet.Location = new System.Drawing.Point(220, 168);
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
            this.lblAddXmlReports.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.lblAddXmlReports.AutoSize = true;
            this.lblAddXmlReports.Location = new System.Drawing.Point(88, 208);
            this.lblAddXmlReports.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblAddXmlReports.Name = "lblAddXmlReports";
            this.lblAddXmlReports.Padding = new System.Windows.Forms.Padding(8, 8, 8, 8);
            this.lblAddXmlReports.Size = new System.Drawing.Size(126, 29);
            this.lblAddXmlReports.TabIndex = 3;
            this.lblAddXmlReports.Text = "Add XML Report Files";
            // 
            // checkBoxKeepXmlReports
            // 
            this.checkBoxKeepXmlReports.AutoSize = true;
            this.checkBoxKeepXmlReports.Location = new System.Drawing.Point(220, 208);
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
            this.panel2.Location = new System.Drawing.Point(220, 43);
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
            this.checkBoxOfflineValidation.Location = new System.Drawing.Point(220, 288);
            this.checkBoxOfflineValidation.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.checkBoxOfflineValidation.Name = "checkBoxOfflineValidation";
            this.checkBoxOfflineValidation.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.checkBoxOfflineValidation.Size = new System.Drawing.Size(15, 24);
            this.checkBoxOfflineValidation.TabIndex = 10;
            this.checkBoxOfflineValidation.UseVisualStyleBackColor = true;
            // 
            // lblUseEmbededSubreports
            // 
            this.lblUseEmbededSubreports.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.lblUseEmbededSubreports.AutoSize = true;
            this.lblUseEmbededSubreports.Location = new System.Drawing.Point(38, 328);
            this.lblUseEmbededSubreports.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblUseEmbededSubreports.Name = "lblUseEmbededSubreports";
            this.lblUseEmbededSubreports.Padding = new System.Windows.Forms.Padding(8, 8, 8, 8);
            this.lblUseEmbededSubreports.Size = new System.Drawing.Size(176, 29);
            this.lblUseEmbededSubreports.TabIndex = 11;
            this.lblUseEmbededSubreports.Text = "Embed subreports in report";
            // 
            // checkBoxUseEmbededSubreports
            // 
            this.checkBoxUseEmbededSubreports.AutoSize = true;
            this.checkBoxUseEmbededSubreports.Location = new System.Drawing.Point(220, 328);
            this.checkBoxUseEmbededSubreports.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.checkBoxUseEmbededSubreports.Name = "checkBoxUseEmbededSubreports";
            this.checkBoxUseEmbededSubreports.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.checkBoxUseEmbededSubreports.Size = new System.Drawing.Size(15, 24);
            this.checkBoxUseEmbededSubreports.TabIndex = 12;
            this.checkBoxUseEmbededSubreports.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(493, 383);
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
            this.btnOK.Location = new System.Drawing.Point(396, 383);
            this.btnOK.Margin = new System.Windows.Forms.Padding(8, 8, 8, 8);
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
            this.btnWebProxy.Location = new System.Drawing.Point(12, 383);
            this.btnWebProxy.Name = "btnWebProxy";
            this.btnWebProxy.Size = new System.Drawing.Size(89, 25);
            this.btnWebProxy.TabIndex = 5;
            this.btnWebProxy.Text = "Web Proxy ...";
            this.btnWebProxy.UseVisualStyleBackColor = true;
            this.btnWebProxy.Click += new System.EventHandler(this.btnWebProxy_Click);
            // 
            // lblAddPDFReport
            // 
            this.lblAddPDFReport.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.lblAddPDFReport.AutoSize = true;
            this.lblAddPDFReport.Location = new System.Drawing.Point(113, 248);
            this.lblAddPDFReport.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblAddPDFReport.Name = "lblAddPDFReport";
            this.lblAddPDFReport.Padding = new System.Windows.Forms.Padding(8, 8, 8, 8);
            this.lblAddPDFReport.Size = new System.Drawing.Size(101, 29);
            this.lblAddPDFReport.TabIndex = 3;
            this.lblAddPDFReport.Text = "Add PDF Report";
            // 
            // checkBoxAddPDFReport
            // 
            this.checkBoxAddPDFReport.AutoSize = true;
            this.checkBoxAddPDFReport.Location = new System.Drawing.Point(220, 248);
            this.checkBoxAddPDFReport.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.checkBoxAddPDFReport.Name = "checkBoxAddPDFReport";
            this.checkBoxAddPDFReport.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.checkBoxAddPDFReport.Size = new System.Drawing.Size(15, 24);
            this.checkBoxAddPDFReport.TabIndex = 6;
            this.checkBoxAddPDFReport.UseVisualStyleBackColor = true;
            this.checkBoxAddPDFReport.CheckedChanged += new System.EventHandler(this.checkBoxAddPDFReport_CheckedChanged);
            // 
            // Options
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(591, 420);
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
        #endregion
    }
}
