namespace eValidatorBatchProcessing
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.btnAdd = new System.Windows.Forms.ToolStripButton();
            this.btnLoad = new System.Windows.Forms.ToolStripButton();
            this.ddRecent = new System.Windows.Forms.ToolStripDropDownButton();
            this.btnSave = new System.Windows.Forms.ToolStripButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnProfile = new System.Windows.Forms.ToolStripButton();
            this.btnReportFolder = new System.Windows.Forms.ToolStripButton();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnRun = new System.Windows.Forms.ToolStripButton();
            this.btnStop = new System.Windows.Forms.ToolStripButton();
            this.listViewJobs = new ZALVAVIA.eValidator.UIControls.ListViewJWD();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.progressWait = new System.Windows.Forms.ToolStripProgressBar();
            this.toolStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.listViewJobs)).BeginInit();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnAdd,
            this.btnLoad,
            this.ddRecent,
            this.btnSave,
            this.btnDelete,
            this.toolStripSeparator1,
            this.btnProfile,
            this.btnReportFolder,
            this.btnOptions,
            this.toolStripSeparator2,
            this.btnRun,
            this.btnStop});
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(1008, 25);
            this.toolStrip.TabIndex = 0;
            // 
            // btnAdd
            // 
            this.btnAdd.Image = global::eValidatorBatchProcessing.Properties.Resources.environment;
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Text = "Add Applications ...";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnLoad
            // 
            this.btnLoad.Image = global::eValidatorBatchProcessing.Properties.Resources.Folder.ToBitmap();
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.Text = "Load List ...";
            this.btnLoad.Click += new System.EventHandler(this.btnLoad_Click);
            // 
            // ddRecent
            // 
            this.ddRecent.Name = "ddRecent";
            this.ddRecent.Text = "Recent Lists";
            // 
            // btnSave
            // 
            this.btnSave.Name = "btnSave";
            this.btnSave.Text = "Save List ...";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Text = "Remove";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnProfile
            // 
            this.btnProfile.Image = global::eValidatorBatchProcessing.Properties.Resources.navigate_check;
            this.btnProfile.Name = "btnProfile";
            this.btnProfile.Text = "Please select Profile";
            this.btnProfile.Click += new System.EventHandler(this.btnProfile_Click);
            // 
            // btnReportFolder
            // 
            this.btnReportFolder.Name = "btnReportFolder";
            this.btnReportFolder.Text = "Report Folder ...";
            this.btnReportFolder.Click += new System.EventHandler(this.btnReportFolder_Click);
            // 
            // btnOptions
            // 
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Text = "Options";
            this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
            // 
            // btnRun
            // 
            this.btnRun.Image = global::eValidatorBatchProcessing.Properties.Resources.start32;
            this.btnRun.Name = "btnRun";
            this.btnRun.Text = "Run";
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // btnStop
            // 
            this.btnStop.Image = global::eValidatorBatchProcessing.Properties.Resources.stop32;
            this.btnStop.Name = "btnStop";
            this.btnStop.Text = "Stop";
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // listViewJobs
            // 
            this.listViewJobs.Columns.Add(new ComponentOwl.BetterListView.BetterListViewColumnHeader { Name = "application", Text = "Application", Width = 260 });
            this.listViewJobs.Columns.Add(new ComponentOwl.BetterListView.BetterListViewColumnHeader { Name = "profile", Text = "Profile", Width = 180 });
            this.listViewJobs.Columns.Add(new ComponentOwl.BetterListView.BetterListViewColumnHeader { Name = "report", Text = "Report Folder", Width = 160 });
            this.listViewJobs.Columns.Add(new ComponentOwl.BetterListView.BetterListViewColumnHeader { Name = "culture", Text = "Culture", Width = 60 });
            this.listViewJobs.Columns.Add(new ComponentOwl.BetterListView.BetterListViewColumnHeader { Name = "_report_file", Text = "Report", Width = 120 });
            this.listViewJobs.Columns.Add(new ComponentOwl.BetterListView.BetterListViewColumnHeader { Name = "Progress", Text = "Progress", Width = 200 });
            this.listViewJobs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewJobs.Location = new System.Drawing.Point(0, 25);
            this.listViewJobs.Name = "listViewJobs";
            this.listViewJobs.Size = new System.Drawing.Size(1008, 682);
            this.listViewJobs.TabIndex = 1;
            this.listViewJobs.DoubleClick += new System.EventHandler(this.listViewJobs_DoubleClick);
            this.listViewJobs.LinkClicked += new System.EventHandler(this.listViewJobs_LinkClicked);
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblStatus,
            this.progressWait});
            this.statusStrip.Location = new System.Drawing.Point(0, 707);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(1008, 22);
            this.statusStrip.TabIndex = 2;
            // 
            // lblStatus
            // 
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Spring = true;
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // progressWait
            // 
            this.progressWait.Name = "progressWait";
            this.progressWait.Size = new System.Drawing.Size(200, 16);
            this.progressWait.Visible = false;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 729);
            this.Controls.Add(this.listViewJobs);
            this.Controls.Add(this.toolStrip);
            this.Controls.Add(this.statusStrip);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.Text = "ZALVAVIA eValidator Batch Processing";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.listViewJobs)).EndInit();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripButton btnAdd;
        private System.Windows.Forms.ToolStripButton btnLoad;
        private System.Windows.Forms.ToolStripDropDownButton ddRecent;
        private System.Windows.Forms.ToolStripButton btnSave;
        private System.Windows.Forms.ToolStripButton btnDelete;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnProfile;
        private System.Windows.Forms.ToolStripButton btnReportFolder;
        private System.Windows.Forms.ToolStripButton btnOptions;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnRun;
        private System.Windows.Forms.ToolStripButton btnStop;
        private ZALVAVIA.eValidator.UIControls.ListViewJWD listViewJobs;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel lblStatus;
        private System.Windows.Forms.ToolStripProgressBar progressWait;
    }
}
