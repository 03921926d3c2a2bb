/*
 * Shows a dialog listing the profile binder XML files in the config Profiles folder and reports
 * the chosen file path through the static SelectedProfile. On load, GetListOfProfileBinders fills
 * three dictionaries keyed by full file path (display name, help text, image). The list is then
 * built from them, with one collapsed help row under each profile. Selecting a row sets
 * SelectedProfile. OK and double-click refuse Japanese binders that the license does not cover and
 * otherwise close the form. Cancel and Change License clear SelectedProfile, and the
 * custom-profiles link lets the user pick any XML file instead.
 */
using ZALVAVIA.Automator;
using Globals = ZALVAVIA.Automator.Globals;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Resources;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using ComponentOwl.BetterListView;
using eValidator.SharedLib.WinForms.Extensions;

namespace eValidatorWorkstation
{
    public partial class ProfileSelect : Form
    {
        /// <summary>
        /// Static, so it keeps its value after the form closes and across instances; it holds a
        /// binder path, a custom profile path, or an empty string when the dialog ends without a
        /// choice.
        /// </summary>
        public static string SelectedProfile;

        /// <summary>
        /// Used only to show the license error, so it must be set before OK or double-click can
        /// reach a JP binder.
        /// </summary>
        public IMainForm View;
        /// <summary>
        /// Static; reset to false on each Load and set to true only by the Change License link.
        /// </summary>
        public static bool LicenseChangeRequested;
        /// <summary>
        /// Full binder file path to localized display name; the list is sorted by these names.
        /// </summary>
        private Dictionary<string, string> _binders;
        /// <summary>
        /// Same keys as _binders; the value may be null when no image could be found.
        /// </summary>
        private Dictionary<string, object> _pictures;
        /// <summary>
        /// Same keys as _binders; holds the localized help text shown in each profile's child row.
        /// </summary>
        private Dictionary<string, string> _help;
        /// <summary>
        /// Raw license value; JP binders need it to contain "jp_ectd" in any case, or to equal "*"
        /// exactly.
        /// </summary>
        private string _licensedExtensions;

        public ProfileSelect()
        {
            InitializeComponent();
            _licensedExtensions = EngineContainer.LicenseData.GetLicenseValue("lickey_extensions");
        }

        //Click Handler
        #region Events

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Clearing it means a cancelled dialog never leaves a stale profile behind.
            SelectedProfile = "";
            this.Close();
        }

        /// <summary>
        /// Reached from the form's mouse wheel and from Ctrl+keypad plus/minus in
        /// ProfileSelect_KeyUp, which passes a delta of +1 or -1; it only checks that Ctrl is held
        /// and the delta is nonzero.
        /// </summary>
        private void ProfileBrowser_MouseWheel(object sender, MouseEventArgs e)
        {
            if (Control.ModifierKeys == Keys.Control)
            {
                if (e.Delta != 0)
                {
                }
            }
        }

        #endregion

        #region Methods

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Example: a path containing "ProfileBinder_JP" lowercases to contain "binder_jp"; it
            // is rejected unless the extensions allow JP_eCTD or are "*", and also whenever the
            // license is not activated. On rejection the form stays open.
            if (SelectedProfile.ToLower().Contains("binder_jp") && (!(_licensedExtensions.ToLower().Contains("JP_eCTD".ToLower()) || _licensedExtensions.Equals("*")) || !EngineContainer.LicenseData.IsActivated))
            {
                View.ShowMessage(ZALVAVIA.Automator.Globals.I18N.L10NEx("i18n_profile_id_not_licensed", "This profile cannot be used with your license."), MessageBoxIcon.Error);
            }
            else
                this.Close();
        }

        /// <summary>
        /// Called after the form is opened, but before any updates show on the visual representation of a form.
        /// </summary>
        private void ProfileSelect_Load(object sender, EventArgs e)
        {
            // Static, so it must be reset here or a previous run's request would carry over.
            LicenseChangeRequested = false;
            //Disable Custom Profile Edit Link when CL2
            linkCustomProfiles.Visible = EngineContainer.LicenseData.IsActivated && !EngineContainer.LicenseData.LicenseType.Equals(LicenseType.ClientLicenseV2);

            MouseWheel += ProfileBrowser_MouseWheel;

            // Recreated on each load so a second load does not fail on duplicate path keys.
            _binders = new Dictionary<string, string>();
            _pictures = new Dictionary<string, object>();
            _help = new Dictionary<string, string>();

            this.GetListOfProfileBinders();

            listViewProfileBrowser.BeginUpdate();
            listViewProfileBrowser.Items.Clear();
            foreach (KeyValuePair<string, string> entry in _binders.OrderBy(entry => entry.Value))
            {
                BetterListViewItem bItem = new BetterListViewItem
                {
                    AlignHorizontal = TextAlignmentHorizontal.Default,
                    Text = entry.Value,
                    Key = entry.Key,
                    Image = _pictures.ContainsKey(entry.Key) ? (Image)_pictures[entry.Key] : null
                };
                // The single child row carries the help text, wrapped to at most 10 lines;
                // collapsing it keeps only profile names visible at first.
                BetterListViewItem currentRootItem = bItem;
                currentRootItem.ChildItems.AddRange(new BetterListViewItem[]{
                        new BetterListViewItem{
                            Text=_help[entry.Key],
                            TextWrapping = BetterListViewTextWrapping.Wrap,
                            TextTrimming = TextTrimming.EllipsisCharacter,
                            MaximumTextLines = 10
                        }
                    });
                currentRootItem.IsExpanded = false;
                listViewProfileBrowser.Items.Add(currentRootItem);
            }
            listViewProfileBrowser.AutoSizeItemsInDetailsView = true;
            listViewProfileBrowser.EndUpdate();

            // Preselects the first profile; with an empty list the index throws and the empty
            // catch leaves nothing selected.
            try
            {
                listViewProfileBrowser.Items[0].Selected = true;
            }
            catch
            {
            }

            // Runs after the list is filled and replaces the designer's fixed texts with localized
            // ones.
            L10N();

            this.EnsureWindowHeightFitsInScreen();
        }

        private void linkCustomProfiles_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Cleared first so that cancelling the file dialog leaves it empty and the form stays
            // open.
            SelectedProfile = "";
            FileDialog fd = new OpenFileDialog();
            fd.Filter = "Profiles (*.xml)|*.xml";
            // Any XML file can be chosen here, and no JP license check is made on this path.
            fd.InitialDirectory = Path.Combine(Globals.Config.ConfigPath, "Profiles");
            fd.RestoreDirectory = true;
            if (fd.ShowDialog() == DialogResult.OK)
            {
                SelectedProfile = fd.FileName;
            }
            if (!string.IsNullOrEmpty(SelectedProfile))
                this.Close();
        }

        /// <summary>
        /// Gets a List of all available Binders in the profile folder 
        /// </summary>
        private void GetListOfProfileBinders()
        {
            // One document is reused; each Load replaces the previous file's content.
            XmlDocument xd = new XmlDocument();
            var binderFiles = Directory.GetFiles(Path.Combine(Globals.Config.ConfigPath, "Profiles"), "ProfileBinder*.xml");
            foreach (var binder in binderFiles)
            {
                // A failure anywhere skips the rest of that file, but entries it has already added
                // stay in the dictionaries.
                try
                {
                    xd.Load(binder);
                    string name = "";
                    if (xd.DocumentElement.Attributes["name"] != null)
                    {
                        name = xd.DocumentElement.Attributes["name"].Value;
                    }
                    // The localization key is the file name, e.g. "ProfileBinder_X.xml", with the
                    // name attribute as fallback.
                    name = Globals.I18N.L10NEx(Path.GetFileName(binder), name);
                    _binders.Add(binder, name);

                    string help = "";
                    if (xd.DocumentElement.Attributes["tooltip"] != null)
                    {
                        help = xd.DocumentElement.Attributes["tooltip"].Value;
                    }
                    // Help uses the file name plus "_tooltip" as key, falling back to the tooltip
                    // attribute.
                    help = Globals.I18N.L10NEx(Path.GetFileName(binder) + "_tooltip", help);
                    _help.Add(binder, help);

                    string picturename = "";
                    if (xd.DocumentElement.Attributes["picture"] != null)
                    {
                        picturename = xd.DocumentElement.Attributes["picture"].Value;
                    }
                    if (string.IsNullOrEmpty(picturename))
                    {
                        //get it from table
                        XmlDocument pictureTable = new XmlDocument();
                        // Each picture node's profile attribute is compared against the start of
                        // the full binder path, ignoring case; the last match wins, and the
                        // 'other' entry is the fallback when none matches.
                        pictureTable.Load(Path.Combine(Globals.Config.ConfigPath, "Profiles\\pics.xml"));
                        foreach (XmlNode node in pictureTable.SelectNodes("//picture"))
                        {
                            if (binder.StartsWith(node.Attributes["profile"].Value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                picturename = node.Attributes["name"].Value;
                            }
                        }
                        if (string.IsNullOrEmpty(picturename))
                            picturename = pictureTable.SelectSingleNode("//picture[@profile='other']/@name").Value;
                    }
                    // Tries an embedded resource named without the extension first, then a file in
                    // the Profiles folder; if both fail, null is stored and the item shows no
                    // image.
                    object bmp = null;
                    try
                    {
                        bmp = Properties.Resources.ResourceManager.GetObject(Path.GetFileNameWithoutExtension(picturename));
                    }
                    catch { }
                    if (bmp == null)
                    {
                        try
                        {
                            bmp = Bitmap.FromFile(Path.Combine(Globals.Config.ConfigPath, "Profiles\\" + picturename));
                        }
                        catch { }
                    }

                    _pictures.Add(binder, bmp);
                }
                catch
                {
                }
            }
        }

        private void listViewProfileBrowser_ItemSelectionChanged(object sender, BetterListViewItemSelectionChangedEventArgs eventArgs)
        {
            // OK is usable only while a row is selected.
            btnOK.Enabled = listViewProfileBrowser.SelectedItems.Count > 0;

            if (listViewProfileBrowser.SelectedItems.Count > 0)
            {
                // A selected help row maps to its parent's key, so clicking the help text still
                // chooses that profile.
                if (listViewProfileBrowser.SelectedItems[0].ParentItem == null)
                {
                    SelectedProfile = (string)listViewProfileBrowser.SelectedItems[0].Key;
                }
                else
                {
                    SelectedProfile = (string)listViewProfileBrowser.SelectedItems[0].ParentItem.Key;
                }
            }
        }

        private void listViewProfileBrowser_DoubleClick(object sender, EventArgs e)
        {
            // Recomputes the profile from the current selection, then applies the same license
            // check as OK.
            if (listViewProfileBrowser.SelectedItems.Count == 0)
                return;
            if (listViewProfileBrowser.SelectedItems[0].ParentItem == null)
            {
                SelectedProfile = (string)listViewProfileBrowser.SelectedItems[0].Key;
            }
            else
            {
                SelectedProfile = (string)listViewProfileBrowser.SelectedItems[0].ParentItem.Key;
            }
            if (SelectedProfile.ToLower().Contains("binder_jp") && (!(_licensedExtensions.ToLower().Contains("JP_eCTD".ToLower()) || _licensedExtensions.Equals("*")) || !EngineContainer.LicenseData.IsActivated))
            {
                View.ShowMessage(ZALVAVIA.Automator.Globals.I18N.L10NEx("i18n_profile_id_not_licensed", "This profile cannot be used with your license."), MessageBoxIcon.Error);
            }
            else
                this.Close();
        }

        #endregion

        private void linkChangeLicense_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Closes with no profile and the flag raised, so the caller can tell a license change
            // apart from a plain cancel.
            LicenseChangeRequested = true;
            SelectedProfile = "";
            this.Close();
        }

        private void ProfileSelect_Shown(object sender, EventArgs e)
        {
            listViewProfileBrowser.Focus(); // set focus to the listview, so that all navigation can happen with the keyboard.
        }

        private void ProfileSelect_KeyUp(object sender, KeyEventArgs e)
        {
            // Keys.Add and Keys.Subtract are the numeric keypad keys; KeyPreview lets the form see
            // them even while the list has focus.
            if (Control.ModifierKeys.HasFlag(Keys.Control) && e.KeyCode.Equals(Keys.Add))
            {
                ProfileBrowser_MouseWheel(null, new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 1));
            }
            else if (Control.ModifierKeys.HasFlag(Keys.Control) && e.KeyCode.Equals(Keys.Subtract))
            {
                ProfileBrowser_MouseWheel(null, new MouseEventArgs(MouseButtons.Left, 0, 0, 0, -1));
            }
        }

        private void L10N()
        {
            // Each key has an English fallback used when no translation exists.
            Text = Globals.I18N.L10NEx("i18n_title_please_select_profile", "Please select Profile");
            this.btnCancel.Text = Globals.I18N.L10NEx("i18n_button_cancel", "Cancel");
            this.btnOK.Text = Globals.I18N.L10NEx("i18n_button_ok", "OK");
            this.linkChangeLicense.Text = Globals.I18N.L10NEx("i18n_change_license", "Change License");
            this.linkCustomProfiles.Text = Globals.I18N.L10NEx("i18n_lbl_custom_profile", "Custom Profiles");
        }
    }
}
