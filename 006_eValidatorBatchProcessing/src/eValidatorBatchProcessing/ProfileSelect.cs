/*
 * Shows a dialog that lists profile binder XML files found under the configured Profiles folder,
 * each as a collapsed group whose children are the profiles that binder names, and hands the
 * user's choice back through the static SelectedProfile. On Load, GetListOfProfileBinders fills
 * three dictionaries keyed by binder path, then each binder is read again to build its child
 * items, and the group holding the previous SelectedProfile is preselected. Selecting or
 * double-clicking a group resolves it to its preferred child, or else its first child. OK and
 * double-click run a license check on profiles whose path contains "jp" and close only when it
 * passes. View must be assigned before the form is shown, because Load calls it.
 */
using ComponentOwl.BetterListView;
using eValidator.SharedLib.WinForms.Extensions;
using eValidatorBatchProcessing.Model;
using ZALVAVIA.Automator.Globals;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace eValidatorBatchProcessing
{
    public class ProfileSelect : Form
    {
        #region interface definitions
        /// <summary>
        /// Static, so it outlives the dialog: callers read it after the form closes, and the next
        /// Load uses its old value for preselection. Cancel, the change-license link and a
        /// cancelled file dialog set it to the empty string.
        /// </summary>
        public static string SelectedProfile = "";
        /// <summary>
        /// Used by Load and by the OK, selection and double-click handlers, so it must be set
        /// before the form is shown or those calls throw NullReferenceException.
        /// </summary>
        public IMainForm View;
        #endregion

        /// <summary>
        /// Reset to false on every Load and set to true only by the change-license link, which also
        /// clears SelectedProfile before closing.
        /// </summary>
        public static bool LicenseChangeRequested;

        #region variable definitions
        /// <summary>
        /// Binder file path mapped to its localized display name; the values decide the order of
        /// the groups in the list.
        /// </summary>
        Dictionary<string, string> _binders;
        /// <summary>
        /// Binder path mapped to its group image, which may be null when neither a resource nor a
        /// file could be loaded.
        /// </summary>
        Dictionary<string, object> _pictures;
        /// <summary>
        /// Binder path mapped to its localized tooltip text.
        /// </summary>
        Dictionary<string, string> _help;
        /// <summary>
        /// Read once in the constructor and kept for the dialog's lifetime; the license checks
        /// treat the exact value "*" as covering every extension.
        /// </summary>
        string _licensedExtensions;
        #endregion
        private System.ComponentModel.IContainer components = null;

        public ProfileSelect()
        {
            InitializeComponent();
            _licensedExtensions = ZALVAVIA.Automator.EngineContainer.LicenseData.GetLicenseValue("lickey_extensions");
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // btnCancel is also the form's CancelButton with DialogResult.Cancel, so Escape
            // reaches this handler too.
            SelectedProfile = "";
            this.Close();
        }

        private void ProfileBrowser_MouseWheel(object sender, MouseEventArgs e)
        {
            // Uses exact equality, so Ctrl plus any other modifier does nothing here. Only a
            // non-zero delta is checked: both scroll directions call the same SetFont.
            if (Control.ModifierKeys == Keys.Control)
            {
                if (e.Delta != 0)
                {
                    this.View.SetFont();
                }
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Blocks when the profile path contains "jp" in any letter case and either the
            // extensions string lacks "jp_ectd" (case-insensitive) and is not exactly "*", or the
            // license is not activated. Example: "BASE;JP_eCTD" with an activated license closes
            // the form, while "*" with an unactivated license shows the error and keeps it open.
            if (SelectedProfile.ToLower().Contains("jp") &&
                (!(_licensedExtensions.ToLower().Contains("JP_eCTD".ToLower()) || _licensedExtensions.Equals("*")) ||
                !ZALVAVIA.Automator.EngineContainer.LicenseData.IsActivated))
            {
                View.ShowMessage(I18N.L10NEx("i18n_profile_id_not_licensed", "This profile cannot be used with your license."),
                      MessageBoxIcon.Error);
            }
            else this.Close();
        }

        private void ProfileSelect_Load(object sender, EventArgs e)
        {
            // Paired with the same call at the end of Load, which passes false as the last
            // argument.
            View.ShowWait(I18N.L10NEx("i18n_batch_loading_list", "Loading Profiles list ..."), false, true);
            LicenseChangeRequested = false;

            linkCustomProfiles.Visible = true;

            this.MouseWheel += ProfileBrowser_MouseWheel;
            
            this._binders = new Dictionary<string, string>();
            this._pictures = new Dictionary<string, object>();
            this._help = new Dictionary<string, string>();
            // Must run after the three dictionaries are created, because it adds to them.
            this.GetListOfProfileBinders();

            #region erstellen der Liste im Dialog
            listViewProfileBrowser.BeginUpdate();
            listViewProfileBrowser.Items.Clear();
            // Groups are sorted by display name; each group's Key is the full path of its binder
            // file.
            foreach (KeyValuePair<string, string> entry in this._binders.OrderBy(entry => entry.Value))
            {
                BetterListViewItem groupBoxItem = new BetterListViewItem()
                {
                    AlignHorizontal = TextAlignmentHorizontal.Left,
                    Text = entry.Value,
                    Key = entry.Key,
                    Image = this._pictures.TryGetValue(entry.Key, out object picture) ? (Image)picture : null
                };

                XmlDocument document = new XmlDocument();
                // The binder is parsed a second time here to collect its Profile nodes. A binder
                // reaches _binders only after an earlier successful load of the same file.
                document.Load(entry.Key);
                foreach (XmlNode node in document.SelectNodes("//Profile"))
                {
                    #region get attributes from file
                    var preferred = false;

                    // The optional "default" attribute marks a profile as preferred within its
                    // group.
                    if (node.Attributes["default"] != null)
                        preferred = Misc.BoolFromString(node.Attributes["default"].Value);

                    // The "file" attribute is required; without it this line throws and nothing
                    // here catches it.
                    string profileFile = node.Attributes["file"].Value;

                    // When set, this overrides "default": a file ending in "_Extended.xml" is
                    // preferred and every other file is not. For example, "X.xml" with
                    // default="true" becomes not preferred.
                    if (Util.PreferExtendedProfiles)
                    {
                        if (profileFile.EndsWith("_Extended.xml", StringComparison.InvariantCultureIgnoreCase))
                            preferred = true;
                        else
                            preferred = false;
                    }
                    #endregion

                    // Files missing from the Profiles folder are given the "Expired\" prefix, and
                    // that prefixed path is not checked for existence.
                    if (!File.Exists(Path.Combine(Config.ConfigPath, "Profiles", profileFile)))
                        profileFile = "Expired\\" + profileFile;

                    var profileName = ProfileHandler.GetProfileName(profileFile);
                    // Profiles whose name resolves to "?" are left out of the group.
                    if (!profileName.Equals("?"))
                    {
                        BetterListViewItemCollection childs = groupBoxItem.ChildItems;

                        var subItem = new BetterListViewItem()
                        {
                            Text = profileName,
                            Key = profileFile
                        };
                        // The flag is stored as the text of a bool, such as "True" or "False", and
                        // the selection handlers parse it back with Misc.BoolFromString.
                        subItem.Tag = preferred.ToString();
                        childs.Add(subItem);
                    }
                }
                groupBoxItem.IsExpanded = false;
                listViewProfileBrowser.Items.Add(groupBoxItem);
            }

            listViewProfileBrowser.AutoSizeItemsInDetailsView = true;
            listViewProfileBrowser.EndUpdate();

            #region Vorselektion des Profiles ...

            // The previous SelectedProfile is matched with EndsWith against each child's relative
            // key, so both a stored key and a full path ending in it match. The parent group is
            // selected, not the child, and with single selection the last match wins.
            foreach (BetterListViewItem binderItem in listViewProfileBrowser.Items)
            {
                foreach (BetterListViewItem item in binderItem.ChildItems)
                {
                    if (SelectedProfile.EndsWith((string)item.Key))
                    {
                        binderItem.Selected = true;
                    }
                }
            }

            if (listViewProfileBrowser.SelectedItems == null || listViewProfileBrowser.SelectedItems.Count == 0)
            {
                try
                {
                    // Items[0] throws when no binder was listed; the empty catch then leaves
                    // nothing selected.
                    listViewProfileBrowser.Items[0].Selected = true;
                }
                catch
                {
                    // keine Ahnung wieso das hier überhapt möglich ist, ist aber so ...
                }
            }
            else
            {
                // horizontal scroll to selecte item
                listViewProfileBrowser.SelectedItems[0].EnsureVisible();
            }
            #endregion
            #endregion
            // Runs after the list is built and replaces the designer's default texts with
            // localized ones.
            L10N();

            View.ShowWait(I18N.L10NEx("i18n_batch_loading_list", "Loading Profiles list ..."), false, false);

            this.EnsureWindowHeightFitsInScreen();
        }

        private void linkCustomProfiles_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            SelectedProfile = "";
            // SelectedProfile is cleared first, so cancelling the file dialog leaves it empty and
            // the form stays open.
            FileDialog dialog = new OpenFileDialog();
            dialog.Filter = I18N.L10NEx("i18n_batch_profiles_in_file_dialog", "Profiles (*.xml)|*.xml");
            dialog.InitialDirectory = Path.Combine(Config.ConfigPath, "Profiles");
            dialog.RestoreDirectory = true;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                SelectedProfile = dialog.FileName;
            }

            if (!String.IsNullOrEmpty(SelectedProfile)) this.Close();
        }

        /// <summary>
        /// Recursively finds ProfileBinder*.xml files and reads each root's name, tooltip and
        /// picture attributes. Each file name is used as the localization key, and the attribute
        /// value is used as the fallback text. Any exception skips the rest of that binder, so a
        /// binder can end up in _binders but not in _help or _pictures.
        /// </summary>
        private void GetListOfProfileBinders()
        {

            // One document is reused; each Load replaces its content with the next binder.
            XmlDocument options = new XmlDocument();
            string[] binders = Directory.GetFiles(Path.Combine(Config.ConfigPath, "Profiles"), "ProfileBinder*.xml", SearchOption.AllDirectories);

            foreach (string profile in binders)
            {
                try
                {
                    options.Load((string)profile);

                    // get profiles name
                    string name = "";
                    if (options.DocumentElement.Attributes["name"] != null)
                    {
                        name = options.DocumentElement.Attributes["name"].Value;
                    }
                    name = I18N.L10NEx(Path.GetFileName(profile), name);

                    _binders.Add((string)profile, name);

                    // get profiles help
                    string help = "";
                    if (options.DocumentElement.Attributes["tooltip"] != null)
                    {
                        help = options.DocumentElement.Attributes["tooltip"].Value;
                    }

                    help = I18N.L10NEx(Path.GetFileName(profile) + "_tooltip", help);

                    _help.Add((string)profile, help);

                    // get profiles picture
                    string pic = "";
                    if (options.DocumentElement.Attributes["picture"] != null)
                    {
                        pic = options.DocumentElement.Attributes["picture"].Value;
                    }
                    if (string.IsNullOrEmpty(pic))
                    {
                        XmlDocument pictures = new XmlDocument();
                        pictures.Load(Path.Combine(Config.ConfigPath, @"Profiles\pics.xml"));
                        foreach (XmlNode picture in pictures.SelectNodes("//picture"))
                        {
                            // The binder path from GetFiles is a full path, so each pics.xml
                            // "profile" value is matched as a prefix of it. Later matches
                            // overwrite earlier ones.
                            if ((profile).StartsWith(picture.Attributes["profile"].Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                pic = picture.Attributes["name"].Value;
                            }
                        }

                        if (string.IsNullOrEmpty(pic))
                            pic = pictures.SelectSingleNode("//picture[@profile='other']/@name").Value;
                    }
                    Object image = null;
                    try
                    {
                        // Resources are looked up by file name without extension, so a picture of
                        // "icons\foo.png" looks for the resource "foo".
                        image = eValidatorBatchProcessing.Properties.Resources.ResourceManager.GetObject(Path.GetFileNameWithoutExtension(pic));
                    }
                    catch
                    {
                    }

                    if (image == null)
                    {
                        try
                        {
                            // As a fallback, the picture is loaded as a file relative to the
                            // Profiles folder; if that fails too, image stays null and null is
                            // stored.
                            image = Image.FromFile(Path.Combine(Config.ConfigPath, @"Profiles\" + pic));
                        }
                        catch
                        {
                        }
                    }
                    _pictures.Add((string)profile, image);
                }
                catch
                {
                    // Das Profil trotzdem in der Liste aufführen, damit wenigsten in der Anzeige der Fehler erkannt werden kann
                }
            }
        }

        /// <summary>
        /// OK is enabled only while something is selected. A group resolves to its first child
        /// tagged "True", or else to its first child. For example, children tagged False, True,
        /// True give the second child, and all False give the first. A group with no children sets
        /// SelectedProfile to empty, and clearing the selection keeps the old value.
        /// </summary>
        private void listViewProfileBrowser_ItemSelectionChanged(object sender, BetterListViewItemSelectionChangedEventArgs eventArgs)
        {
            btnOK.Enabled = listViewProfileBrowser.SelectedItems.Count > 0 ? true : false;
            if (listViewProfileBrowser.SelectedItems.Count > 0)
            {
                // testen ob dies nicht die Gruppen oder Profilebenen ist
                string selectedProfile = "";
                if (listViewProfileBrowser.SelectedItems[0].ParentItem == null)
                {
                    // wir habe eine Gruppen
                    foreach (BetterListViewItem item in listViewProfileBrowser.SelectedItems[0].ChildItems)
                    {
                        // Erstes "Preferred" Profile holen
                        if (item.Tag != null && Misc.BoolFromString((string)item.Tag))
                        {
                            selectedProfile = (string)item.Key;
                            break;
                        }
                        // ansonsten das erste Profile
                        if (String.IsNullOrEmpty(selectedProfile)) selectedProfile = (string)item.Key;

                    }
                }
                else
                {
                    // Es sind die "Profiles"
                    selectedProfile = (string)listViewProfileBrowser.SelectedItems[0].Key;
                }

                SelectedProfile = selectedProfile;
            }

            // Only shows the message and leaves SelectedProfile set, so OK repeats the same check
            // before closing.
            if (SelectedProfile.ToLower().Contains("jp") &&
                (!(_licensedExtensions.ToLower().Contains("JP_eCTD".ToLower()) || _licensedExtensions.Equals("*")) || !ZALVAVIA.Automator.EngineContainer.LicenseData.IsActivated))
            {
                View.ShowMessage(I18N.L10NEx("i18n_profile_id_not_licensed", "This profile cannot be used with your license."),
                MessageBoxIcon.Error);
            }
        }

        private void listViewProfileBrowser_DoubleClick(object sender, EventArgs e)
        {
            // Double-click resolves a group to a profile the same way selection does, then applies
            // the same license check as OK.
            if (listViewProfileBrowser.SelectedItems.Count == 0) return;
            // testen ob dies nicht die Gruppen oder Profilebenen ist
            string selectedProfile = "";
            if (listViewProfileBrowser.SelectedItems[0].ParentItem == null)
            {
                // wir habe eine Gruppe
                foreach (BetterListViewItem item in listViewProfileBrowser.SelectedItems[0].ChildItems)
                {
                    // Erstes "Preffered" ode Profile holen
                    if (item.Tag != null && Misc.BoolFromString((string)item.Tag))
                    {
                        selectedProfile = (string)item.Key;
                        break;
                    }
                    // ansonsten das erste Profile
                    if (String.IsNullOrEmpty(selectedProfile)) selectedProfile = (string)item.Key;
                }
            }
            else
            {
                // Es sind die "Profiles"
                selectedProfile = (string)listViewProfileBrowser.SelectedItems[0].Key;
            }

            SelectedProfile = selectedProfile;

            if (SelectedProfile.ToLower().Contains("jp") &&
                (!(_licensedExtensions.ToLower().Contains("JP_eCTD".ToLower()) || _licensedExtensions.Equals("*")) || !ZALVAVIA.Automator.EngineContainer.LicenseData.IsActivated))
            {
                View.ShowMessage(I18N.L10NEx("i18n_profile_id_not_licensed", "This profile cannot be used with your license."),
                MessageBoxIcon.Error);
            }
            else
                this.Close();
        }

        private void linkChangeLicense_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Clearing SelectedProfile lets callers tell a license change apart from a chosen
            // profile.
            LicenseChangeRequested = true;
            SelectedProfile = "";
            this.Close();
        }

        private void ProfileSelect_Shown(object sender, EventArgs e)
        {
            // Setze Fokus auf Profilebrowser damit die Scrollbar mit Tastatur bedienbar ist
            listViewProfileBrowser.Focus();
        }

        private void ProfileSelect_KeyUp(object sender, KeyEventArgs e)
        {
            // KeyPreview is on, so the form receives these keys first. Ctrl with numpad plus or
            // minus sends a synthetic wheel delta of 1 or -1, but the wheel handler then needs
            // Ctrl alone, so Ctrl+Shift+Add passes this HasFlag test and does nothing.
            if (Control.ModifierKeys.HasFlag(Keys.Control) && e.KeyCode.Equals(Keys.Add))
            {
                ProfileBrowser_MouseWheel(null, new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 1));
                return;
            }
            
            if (Control.ModifierKeys.HasFlag(Keys.Control) && e.KeyCode.Equals(Keys.Subtract))
            {
                ProfileBrowser_MouseWheel(null, new MouseEventArgs(MouseButtons.Left, 0, 0, 0, -1));
                return;
            }
        }

        private void L10N()
        {
            this.Text = I18N.L10NEx("i18n_title_please_select_profile", "Please select Profile");
            btnCancel.Text = I18N.L10NEx("i18n_button_cancel", "Cancel");
            btnOK.Text = I18N.L10NEx("i18n_button_ok", "OK");
            linkChangeLicense.Text = I18N.L10NEx("i18n_change_license", "Change License");
            linkCustomProfiles.Text = I18N.L10NEx("i18n_lbl_custom_profile", "Custom Profiles");
        }

        protected override void Dispose(bool disposing)
        {
            // The designer container is disposed only on an explicit dispose; base.Dispose then
            // releases the child controls.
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
            this.listViewProfileBrowser.HideSelectionMode = ComponentOwl.BetterListView.BetterListViewHideSelectionMode.DuringKeyboard;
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

        private TableLayoutPanel tableLayoutPanel1;
        private Panel panel1;
        private Button btnCancel;
        private Button btnOK;
        /// <summary>
        /// MultiSelect is off, so SelectedItems[0] is the only selected item wherever the handlers
        /// read it.
        /// </summary>
        private BetterListView listViewProfileBrowser;
        private LinkLabel linkCustomProfiles;
        private LinkLabel linkChangeLicense;

        #endregion
    }
}
