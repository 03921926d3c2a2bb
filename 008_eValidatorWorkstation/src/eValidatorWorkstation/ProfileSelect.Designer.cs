namespace eValidatorWorkstation
{
    partial class ProfileSelect
    {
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProfileSelect));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.linkChangeLicense = new System.Windows.Forms.LinkLabel();
            this.linkCustomProfiles = new System.Windows.Forms.LinkLabel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.listViewProfileBrowser = new ComponentOwl.BetterListView.BetterListView();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.listViewProfileBrowser)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.listViewProfileBrowser, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 75F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(560, 541);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.linkChangeLicense);
            this.panel1.Controls.Add(this.linkCustomProfiles);
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Controls.Add(this.btnOK);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(3, 469);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(554, 69);
            this.panel1.TabIndex = 0;
            // 
            // linkChangeLicense
            // 
            this.linkChangeLicense.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.linkChangeLicense.AutoSize = true;
            this.linkChangeLicense.Location = new System.Drawing.Point(9, 16);
            this.linkChangeLicense.Name = "linkChangeLicense";
            this.linkChangeLicense.Size = new System.Drawing.Size(96, 13);
            this.linkChangeLicense.TabIndex = 3;
            this.linkChangeLicense.TabStop = true;
            this.linkChangeLicense.Text = "Change License ...";
            this.linkChangeLicense.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkChangeLicense_LinkClicked);
            // 
            // linkCustomProfiles
            // 
            this.linkCustomProfiles.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.linkCustomProfiles.AutoSize = true;
            this.linkCustomProfiles.Location = new System.Drawing.Point(9, 42);
            this.linkCustomProfiles.Name = "linkCustomProfiles";
            this.linkCustomProfiles.Size = new System.Drawing.Size(91, 13);
            this.linkCustomProfiles.TabIndex = 2;
            this.linkCustomProfiles.TabStop = true;
            this.linkCustomProfiles.Text = "Custom Profiles ...";
            this.linkCustomProfiles.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkCustomProfiles_LinkClicked);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(454, 37);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(91, 25);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(363, 37);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(85, 25);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // listViewProfileBrowser
            // 
            this.listViewProfileBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewProfileBrowser.HeaderStyle = ComponentOwl.BetterListView.BetterListViewHeaderStyle.None;
            this.listViewProfileBrowser.HideSelectionMode = ComponentOwl.BetterListView.BetterListViewHideSelectionMode.KeepSelection;
            this.listViewProfileBrowser.Location = new System.Drawing.Point(3, 3);
            this.listViewProfileBrowser.MultiSelect = false;
            this.listViewProfileBrowser.Name = "listViewProfileBrowser";
            this.listViewProfileBrowser.Size = new System.Drawing.Size(554, 460);
            this.listViewProfileBrowser.TabIndex = 1;
            this.listViewProfileBrowser.ItemSelectionChanged += new ComponentOwl.BetterListView.BetterListViewItemSelectionChangedEventHandler(this.listViewProfileBrowser_ItemSelectionChanged);
            this.listViewProfileBrowser.DoubleClick += new System.EventHandler(this.listViewProfileBrowser_DoubleClick);
            // 
            // ProfileSelect
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(560, 541);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(380, 380);
            this.Name = "ProfileSelect";
            this.Text = "Select Profile";
            this.Load += new System.EventHandler(this.ProfileSelect_Load);
            this.Shown += new System.EventHandler(this.ProfileSelect_Shown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.ProfileSelect_KeyUp);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.listViewProfileBrowser)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private ComponentOwl.BetterListView.BetterListView listViewProfileBrowser;
        private System.Windows.Forms.LinkLabel linkCustomProfiles;
        private System.Windows.Forms.LinkLabel linkChangeLicense;
    }
}
