/*
 * Shows a dialog that offers a software update, a configuration update, or both, and reports the
 * user's choice through Result for the caller to act on after the form closes. The constructor
 * hides each row whose version is missing and fills in localized texts. Both install buttons first
 * ask the user to accept any important release-note sections. The software path downloads an
 * installer to the temp folder in the background, shows progress in a Wait window, checks the
 * file's signature, and asks before running a file that fails that check.
 */
using eValidator.SharedLib.WinForms;
using eValidator.SharedLib.WinForms.Utilities;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.eValidator.eVSharedLib;
using ZALVAVIA.eValidator.eVSharedLib.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Common.Logging;
using eValidatorWorkstation.ViewsPresenters.Updates;

namespace eValidatorWorkstation.ViewsPresenters.Updates
{
	public class UpdatesForm : Form
	{
		private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<UpdatesForm>);
		private readonly AvailableUpdatesDto _availableUpdates;
		private readonly IDialogManager _dialogManager;
		/// <summary>
		/// Created by btnSoftwareUpdate_Click and used by the download callbacks, so those
		/// callbacks rely on the click handler having set it first.
		/// </summary>
		private Wait _downloadProgress;

		private IContainer components;
		private FlowLayoutPanel flowLayoutPanel1;
		private Button btnCancel;
		private TableLayoutPanel tableLayoutPanel1;
		private Button btnSoftwareUpdate;
		private Button btnConfigurationUpdate;
		private Label labelSoftwareUpdate;
		private Label labelConfigurationUpdate;
		private LinkLabel linkLabelSoftwareUpdateNotes;
		private LinkLabel linkLabelConfigurationUpdateNotes;
		private Label labelSameContent;

		/// <summary>
		/// Stays None when the user cancels, declines, or a download fails; the caller reads it
		/// after the form has closed.
		/// </summary>
		public UpdateFormResult Result { get; private set; } = UpdateFormResult.None;

		private static ILog Logger => LoggerLazy.Value;

		public UpdatesForm(AvailableUpdatesDto availableUpdates, bool onlySoftwareUpdates, IDialogManager dialogManager)
		{
			_availableUpdates = availableUpdates;
			_dialogManager = dialogManager;
			InitializeComponent();
			// A null DTO, a null software update or an empty version hides the whole first row;
			// otherwise the row's button stays visible.
			if (String.IsNullOrEmpty(_availableUpdates?.SoftwareUpdate?.Version))
			{
				//no software update is available

				labelSoftwareUpdate.Visible = false;
				linkLabelSoftwareUpdateNotes.Visible = false;
				btnSoftwareUpdate.Visible = false;
			}
			else
			{
				//software update is available

				labelSoftwareUpdate.Text = string.Format(I18N.L10N("i18n_updates_available"),
						Config.SystemVersionRaw, _availableUpdates?.SoftwareUpdate.Version);
				if (String.IsNullOrEmpty(_availableUpdates.SoftwareUpdate.ReleaseNotesUrl))
				{
					//release notes URL is missing
					linkLabelSoftwareUpdateNotes.Visible = false;
				}

				//The button is visible by default. No configuration is required
			}

			// onlySoftwareUpdates hides the configuration row even when a configuration version is
			// present.
			if (String.IsNullOrEmpty(_availableUpdates?.ConfigurationUpdate?.Version) || onlySoftwareUpdates)
			{
				//no configuration update is available

				labelConfigurationUpdate.Visible = false;
				linkLabelConfigurationUpdateNotes.Visible = false;
				btnConfigurationUpdate.Visible = false;
			}
			else
			{
				//configuration update is available

				labelConfigurationUpdate.Text = string.Format(I18N.L10N("i18n_configuration_updates_available"),
						UpdateProfileUtils.GetCurrentConfigurationPackageVersion(), _availableUpdates.ConfigurationUpdate.Version);
				if (String.IsNullOrEmpty(_availableUpdates.ConfigurationUpdate.ReleaseNotesUrl))
				{
					//release notes URL is missing
					linkLabelConfigurationUpdateNotes.Visible = false;
				}

				//the button is visible by default. No configuration is required
			}

			// The hint is shown only when UpdatesAreExchangeable is exactly true; a null DTO
			// yields null, which counts as false.
			if (_availableUpdates?.UpdatesAreExchangeable != true || onlySoftwareUpdates)
			{
				//no hint about the content
				labelSameContent.Visible = false;
			}
			else
			{
				//show the hint about the content
				labelSameContent.Text = I18N.L10N("i18n_updates_same_content");
			}

			linkLabelSoftwareUpdateNotes.Text = I18N.L10N("i18n_updates_release_notes");
			linkLabelConfigurationUpdateNotes.Text = I18N.L10N("i18n_updates_release_notes");
			btnSoftwareUpdate.Text = I18N.L10N("i18n_updates_install");
			btnConfigurationUpdate.Text = I18N.L10N("i18n_updates_install");
			btnCancel.Text = I18N.L10N("i18n_button_cancel");
		}

		/// <summary>
		/// The link is visible only when the constructor found a non-empty notes URL.
		/// </summary>
		private void linkLabelSoftwareUpdateNotes_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			UrlUtility.OpenInDefaultBrowser(_availableUpdates.SoftwareUpdate.ReleaseNotesUrl, Util.AllowedBrowsers, _dialogManager);
		}

		private void linkLabelConfigurationUpdateNotes_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			UrlUtility.OpenInDefaultBrowser(_availableUpdates.ConfigurationUpdate.ReleaseNotesUrl, Util.AllowedBrowsers, _dialogManager);
		}

		private void btnSoftwareUpdate_Click(object sender, EventArgs e)
		{
			// If the user declines, the form stays open and no download starts.
			if (!ConfirmImportantSectionsRead(_availableUpdates.SoftwareUpdate.ImportantSections))
			{
				return;
			}
			using (WebClient client = new WebClient())
			{
				client.DownloadProgressChanged += SoftwareUpdate_OnDownloadProgressChanged;
				client.DownloadFileCompleted += SoftwareUpdate_OnDownloadFileCompleted;

				// GetTempPath ends with a directory separator, so plain concatenation gives a
				// valid file path.
				var fileTarget = $"{Path.GetTempPath()}eValidatorSetup.msi";
				_downloadProgress = new Wait { ShowProgress = true };
				// Starts the bar at 1 so it shows movement before the first progress event
				// arrives.
				_downloadProgress.SetProgress(1);
				_downloadProgress.SetText(I18N.L10N("i18n_software_update_download"));
				_downloadProgress.StartPosition = FormStartPosition.CenterScreen;
				_downloadProgress.Show(this.Parent);
				// The target path is also passed as the user state, which is how the completion
				// handler gets it back through e.UserState.
				client.DownloadFileAsync(new Uri(_availableUpdates.SoftwareUpdate.DownloadUrl), fileTarget, fileTarget);
			}
		}

		private void SoftwareUpdate_OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			// WebClient reports a percentage from 0 to 100, which is passed together with 100 as
			// the first argument.
			_downloadProgress.SetProgress(100, e.ProgressPercentage);
		}

		private void SoftwareUpdate_OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			var isSigned = false;
			// A failed or cancelled download closes both windows and leaves Result at None.
			if (e.Error != null || e.Cancelled)
			{
				Logger.Error("Unable to download software update.", e.Error);
				_downloadProgress.Close();
				Close();
				return;
			}
			var path = e.UserState.ToString();

			try
			{
				// CreateFromSignedFile throws for a file without an embedded signature. The catch
				// then leaves isSigned false, so the user is prompted instead of the handler
				// aborting. Verify also fails when the certificate chain does not validate.
				X509Certificate cert = X509Certificate.CreateFromSignedFile(path);
				X509Certificate2 cert2 = new X509Certificate2(cert.Handle);
				isSigned = cert2.Verify();
			}
			catch (Exception ex)
			{
				Logger.Error("Unable to validate downloaded software update.", ex);
			}

			if (isSigned)
			{
				InstallSoftwareUpdate(path);
			}
			else
			{
				var result = MessageBox.Show(I18N.L10N("i18n_software_update_not_signed"),
				   "ZALVAVIA eValidator",
				   MessageBoxButtons.YesNo,
				   MessageBoxIcon.Error);
				// Yes runs the installer anyway; No closes both windows and leaves Result at None.
				if (result == DialogResult.Yes)
				{
					InstallSoftwareUpdate(path);
				}
				else
				{
					_downloadProgress.Close();
					Close();
				}
			}
		}

		/// <summary>
		/// Process.Start opens the file through its shell association. CloseProgram tells the
		/// caller to exit after this form closes.
		/// </summary>
		private void InstallSoftwareUpdate(string path)
		{
			Process.Start(path);
			_downloadProgress.Close();
			Result = UpdateFormResult.CloseProgram;
			Close();
		}

		private void btnConfigurationUpdate_Click(object sender, EventArgs e)
		{
			if (!ConfirmImportantSectionsRead(_availableUpdates.ConfigurationUpdate.ImportantSections))
			{
				return;
			}
			// No configuration work happens here; the caller performs it when it sees this result.
			Result = UpdateFormResult.ExecuteConfigurationUpdate;
			Close();
		}

		/// <summary>
		/// Returns true without prompting for a null or empty list. Otherwise it builds one
		/// localized paragraph per section and joins them with blank lines. For example, an
		/// AgencyCompatibility section and a section of any other type give two paragraphs in one
		/// prompt. The method returns true only when the user answers Yes.
		/// </summary>
		private bool ConfirmImportantSectionsRead(IReadOnlyCollection<AvailableUpdateImportantSectionDto> importantSections)
		{
			if (importantSections == null || importantSections.Count <= 0)
			{
				// nothing important
				return true;
			}

			var sections = new List<string>();
			foreach (var importantSection in importantSections)
			{
				switch (importantSection.Type)
				{
					case AvailableUpdateImportantSectionType.AgencyCompatibility:
						sections.Add(string.Format(I18N.L10N("i18n_updates_release_notes_important_sections_agency_compatibility"), importantSection.Text));
						break;

					case AvailableUpdateImportantSectionType.SystemRequirements:
						sections.Add(string.Format(I18N.L10N("i18n_updates_release_notes_important_sections_system_requirements"), importantSection.Text));
						break;

					// Any type other than the two named ones uses the general wording.
					default:
						sections.Add(string.Format(I18N.L10N("i18n_updates_release_notes_important_sections_general"), importantSection.Text));
						break;
				}
			}
			DialogResult result =
				_dialogManager.ShowMessagePrompt(
					string.Format(I18N.L10N("i18n_updates_release_notes_important_sections"), String.Join("\n\n", sections)),
					false, MessageBoxIcon.Exclamation);
			return result == DialogResult.Yes;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Lays out a three-column table with one row per update: label, release-notes link and
		/// Install button. labelSameContent spans all three columns of the third row. Cancel is the
		/// form's CancelButton, so Escape or a click closes the form with Result unchanged.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(UpdatesForm));
			this.flowLayoutPanel1 = new FlowLayoutPanel();
			this.btnCancel = new Button();
			this.tableLayoutPanel1 = new TableLayoutPanel();
			this.btnSoftwareUpdate = new Button();
			this.btnConfigurationUpdate = new Button();
			this.labelSoftwareUpdate = new Label();
			this.labelConfigurationUpdate = new Label();
			this.linkLabelSoftwareUpdateNotes = new LinkLabel();
			this.linkLabelConfigurationUpdateNotes = new LinkLabel();
			this.labelSameContent = new Label();
			this.flowLayoutPanel1.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.AutoSize = true;
			this.flowLayoutPanel1.Controls.Add(this.btnCancel);
			this.flowLayoutPanel1.Dock = DockStyle.Bottom;
			this.flowLayoutPanel1.FlowDirection = FlowDirection.RightToLeft;
			this.flowLayoutPanel1.Location = new Point(0, 415);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new Size(800, 35);
			this.flowLayoutPanel1.TabIndex = 1;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(716, 3);
			this.btnCancel.Margin = new Padding(3, 3, 9, 9);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.TabIndex = 0;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.AutoSize = true;
			this.tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel1.ColumnCount = 3;
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanel1.Controls.Add(this.btnSoftwareUpdate, 2, 0);
			this.tableLayoutPanel1.Controls.Add(this.btnConfigurationUpdate, 2, 1);
			this.tableLayoutPanel1.Controls.Add(this.labelSoftwareUpdate, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.labelConfigurationUpdate, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.linkLabelSoftwareUpdateNotes, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.linkLabelConfigurationUpdateNotes, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.labelSameContent, 0, 2);
			this.tableLayoutPanel1.Dock = DockStyle.Fill;
			this.tableLayoutPanel1.Location = new Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.Padding = new Padding(6);
			this.tableLayoutPanel1.RowCount = 3;
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
			this.tableLayoutPanel1.Size = new Size(800, 415);
			this.tableLayoutPanel1.TabIndex = 2;
			// 
			// btnSoftwareUpdate
			// 
			this.btnSoftwareUpdate.Location = new Point(716, 9);
			this.btnSoftwareUpdate.Name = "btnSoftwareUpdate";
			this.btnSoftwareUpdate.Size = new Size(75, 23);
			this.btnSoftwareUpdate.TabIndex = 0;
			this.btnSoftwareUpdate.Text = "Install";
			this.btnSoftwareUpdate.UseVisualStyleBackColor = true;
			this.btnSoftwareUpdate.Click += new EventHandler(this.btnSoftwareUpdate_Click);
			// 
			// btnConfigurationUpdate
			// 
			this.btnConfigurationUpdate.Location = new Point(716, 38);
			this.btnConfigurationUpdate.Name = "btnConfigurationUpdate";
			this.btnConfigurationUpdate.Size = new Size(75, 23);
			this.btnConfigurationUpdate.TabIndex = 1;
			this.btnConfigurationUpdate.Text = "Install";
			this.btnConfigurationUpdate.UseVisualStyleBackColor = true;
			this.btnConfigurationUpdate.Click += new EventHandler(this.btnConfigurationUpdate_Click);
			// 
			// labelSoftwareUpdate
			// 
			this.labelSoftwareUpdate.AutoSize = true;
			this.labelSoftwareUpdate.Location = new Point(9, 14);
			this.labelSoftwareUpdate.Margin = new Padding(3, 8, 3, 3);
			this.labelSoftwareUpdate.Name = "labelSoftwareUpdate";
			this.labelSoftwareUpdate.Size = new Size(107, 13);
			this.labelSoftwareUpdate.TabIndex = 2;
			this.labelSoftwareUpdate.Text = "Software Update text";
			// 
			// labelConfigurationUpdate
			// 
			this.labelConfigurationUpdate.AutoSize = true;
			this.labelConfigurationUpdate.Location = new Point(9, 43);
			this.labelConfigurationUpdate.Margin = new Padding(3, 8, 3, 3);
			this.labelConfigurationUpdate.Name = "labelConfigurationUpdate";
			this.labelConfigurationUpdate.Size = new Size(127, 13);
			this.labelConfigurationUpdate.TabIndex = 3;
			this.labelConfigurationUpdate.Text = "Configuration Update text";
			// 
			// linkLabelSoftwareUpdateNotes
			// 
			this.linkLabelSoftwareUpdateNotes.AutoSize = true;
			this.linkLabelSoftwareUpdateNotes.Location = new Point(627, 14);
			this.linkLabelSoftwareUpdateNotes.Margin = new Padding(3, 8, 3, 3);
			this.linkLabelSoftwareUpdateNotes.Name = "linkLabelSoftwareUpdateNotes";
			this.linkLabelSoftwareUpdateNotes.Size = new Size(83, 13);
			this.linkLabelSoftwareUpdateNotes.TabIndex = 4;
			this.linkLabelSoftwareUpdateNotes.TabStop = true;
			this.linkLabelSoftwareUpdateNotes.Text = "(Release Notes)";
			this.linkLabelSoftwareUpdateNotes.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelSoftwareUpdateNotes_LinkClicked);
			// 
			// linkLabelConfigurationUpdateNotes
			// 
			this.linkLabelConfigurationUpdateNotes.AutoSize = true;
			this.linkLabelConfigurationUpdateNotes.Location = new Point(627, 43);
			this.linkLabelConfigurationUpdateNotes.Margin = new Padding(3, 8, 3, 3);
			this.linkLabelConfigurationUpdateNotes.Name = "linkLabelConfigurationUpdateNotes";
			this.linkLabelConfigurationUpdateNotes.Size = new Size(83, 13);
			this.linkLabelConfigurationUpdateNotes.TabIndex = 5;
			this.linkLabelConfigurationUpdateNotes.TabStop = true;
			this.linkLabelConfigurationUpdateNotes.Text = "(Release Notes)";
			this.linkLabelConfigurationUpdateNotes.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelConfigurationUpdateNotes_LinkClicked);
			// 
			// labelSameContent
			// 
			this.labelSameContent.AutoSize = true;
			this.tableLayoutPanel1.SetColumnSpan(this.labelSameContent, 3);
			this.labelSameContent.Location = new Point(9, 72);
			this.labelSameContent.Margin = new Padding(3, 8, 3, 3);
			this.labelSameContent.Name = "labelSameContent";
			this.labelSameContent.Size = new Size(93, 13);
			this.labelSameContent.TabIndex = 6;
			this.labelSameContent.Text = "Has same content";
			// 
			// UpdatesForm
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(800, 450);
			this.Controls.Add(this.tableLayoutPanel1);
			this.Controls.Add(this.flowLayoutPanel1);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new Size(400, 39);
			this.Name = "UpdatesForm";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "ZALVAVIA eValidator Updates";
			this.flowLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
