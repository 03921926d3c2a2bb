/*
 * Shows the web proxy settings in a dialog and saves them back. On load, values are read from Util
 * into the controls. On OK, they are written back to Util, then SaveConfig and SetProxy run. A
 * stored password is either clear text or base64 CMS ciphertext followed by "/!!!/" and a
 * certificate thumbprint. Load decrypts it with a certificate found by that thumbprint, and Save
 * can encrypt it again. Load sets _passwordOrg, _encryptPasswordOrg and _certThumbprint, which
 * EncryptPassword reads to decide whether to re-encrypt, so Load must run before Save.
 */
using Common.Logging;
using System;
using System.Windows.Forms;
using ZALVAVIA.Automator.Globals;
using System.Security;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using ProxyAssembly;

namespace eValidatorWorkstation
{
    public partial class ProxyCredentials : Form
    {
        /// <summary>
        /// The logger is created on first use rather than when the type is initialised.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<ProxyCredentials>);
        private static ILog Logger => LoggerLazy.Value;

        /// <summary>
        /// EncryptPassword calls View.ShowMessage before asking for a certificate, so this must be
        /// assigned whenever that prompt can happen.
        /// </summary>
        public IMainForm View;
        /// <summary>
        /// Holds the password as displayed at load, after decryption. EncryptPassword compares the
        /// current text with it to tell whether the user changed the password.
        /// </summary>
        private string _passwordOrg;
        /// <summary>
        /// Records whether encryption was on at load. An unchanged password that was already
        /// encrypted is not encrypted a second time.
        /// </summary>
        private bool _encryptPasswordOrg;
        /// <summary>
        /// Holds the thumbprint parsed from the stored password, or the one chosen in the
        /// certificate dialog. It is empty when the stored password has no "/!!!/" marker.
        /// </summary>
        private string _certThumbprint;

        public ProxyCredentials()
        {
            InitializeComponent();
        }

        private void ProxyCredentials_Load(object sender, EventArgs e)
        {
            MouseWheel += Proxy_MouseWheel;
            txtProxyUrl.Text = Util.ProxyUrl;
            txtProxyDomain.Text = Util.ProxyDomain;
            txtProxyUser.Text = Util.ProxyUser;
            checkBoxEncryptPassword.Checked = Util.ProxyEncryptPassword;
            checkBoxProxyShwoDialogOnStart.Checked = Util.ProxyShowDialogOnStart;
            _certThumbprint = "";
            // The marker is 5 characters long, so the thumbprint starts 5 past its first index.
            // For example, "abc/!!!/1A2B" has the marker at index 3, so the thumbprint is read
            // from index 8 and is "1A2B".
            if (Util.ProxyPassword.Contains("/!!!/")) _certThumbprint = Util.ProxyPassword.Substring(Util.ProxyPassword.IndexOf("/!!!/") + 5);
            // DecryptPassword returns its input unchanged when it cannot decrypt, so clear-text
            // passwords display as they are.
            txtProxyPassword.Text = DecryptPassword(Util.ProxyPassword);
            _passwordOrg = txtProxyPassword.Text;
            // An empty proxy URL shows as bypassed even if the stored bypass flag is false.
            checkBoxBypassProxy.Checked = Util.ProxyBypass || string.IsNullOrEmpty(Util.ProxyUrl);
            _encryptPasswordOrg = checkBoxEncryptPassword.Checked;
            checkBoxProxyUseDefaultCredentials.Checked = Util.ProxyUseDefaultCredentials;
            // Setting Checked above raises CheckedChanged only when the value actually changes.
            // This explicit call makes sure the enabled states match the loaded values in every
            // case.
            EnableDisable();
            L10N();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            Save();
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// If encryption throws, the error is logged and saving continues with whatever text the
        /// password box holds at that point.
        /// </summary>
        private void Save()
        {
            try
            {
                // An empty password skips encryption and is saved as empty.
                if (!string.IsNullOrEmpty(txtProxyPassword.Text)) EncryptPassword();
            }
            catch (Exception exception)
            {

                Logger.Error(exception.Message, exception);
            }

            Util.ProxyUrl = txtProxyUrl.Text;
            Util.ProxyDomain = txtProxyDomain.Text;
            Util.ProxyUser = txtProxyUser.Text;
            Util.ProxyPassword = txtProxyPassword.Text;
            Util.ProxyBypass = checkBoxBypassProxy.Checked;
            Util.ProxyEncryptPassword = checkBoxEncryptPassword.Checked;
            Util.ProxyShowDialogOnStart = checkBoxProxyShwoDialogOnStart.Checked;
            Util.ProxyUseDefaultCredentials = checkBoxProxyUseDefaultCredentials.Checked;
            // The configuration is persisted first, and then the proxy is applied with the values
            // just stored in Util.
            Util.SaveConfig();
            Util.SetProxy();
        }

        private void ProxyCredentials_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void Proxy_MouseWheel(object sender, MouseEventArgs e)
        {
            if (ModifierKeys == Keys.Control)
            {
                if (e.Delta != 0)
                {
                }
            }
        }

        private void ProxyCredentials_KeyUp(object sender, KeyEventArgs e)
        {
            // Ctrl with the numeric keypad plus or minus key is forwarded to Proxy_MouseWheel as a
            // wheel delta of +1 or -1.
            if (ModifierKeys.HasFlag(Keys.Control) && e.KeyCode.Equals(Keys.Add))
            {
                Proxy_MouseWheel(null, new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 1));
            }
            else if (ModifierKeys.HasFlag(Keys.Control) && e.KeyCode.Equals(Keys.Subtract))
            {
                Proxy_MouseWheel(null, new MouseEventArgs(MouseButtons.Left, 0, 0, 0, -1));
            }
        }

        /// <summary>
        /// Returns the input unchanged when it is empty, has no marker, has an empty thumbprint, or
        /// when no matching certificate is found. It also does so when anything throws, for example
        /// when the text before the marker is not base64. Only the text before the first marker is
        /// decoded.
        /// </summary>
        private string DecryptPassword(string encrypted)
        {
            var decrypted = encrypted;
            try
            {
                if (string.IsNullOrEmpty(encrypted)) return decrypted;
                if (!encrypted.Contains("/!!!/")) return decrypted;
                var thumb = encrypted.Substring(encrypted.IndexOf("/!!!/") + 5);
                if (string.IsNullOrEmpty(thumb)) return decrypted;
                encrypted = encrypted.Substring(0, encrypted.IndexOf("/!!!/"));

                var storename = StoreName.My;
                // The store name comes from the proxy_password_cert_store app setting. An
                // unparsable value falls back to My.
                if (!Enum.TryParse(Config.GetAppSetting<string>("proxy_password_cert_store", "My"), out storename)) storename = StoreName.My;
                var store = new X509Store(storename, StoreLocation.LocalMachine);
                store.Open(OpenFlags.OpenExistingOnly);
                var certificateCollection = store.Certificates.Find(X509FindType.FindByThumbprint, thumb, false);
                // The LocalMachine store is searched first. If nothing matches, the same store
                // name is searched under CurrentUser.
                if (certificateCollection.Count == 0)
                {
                    store.Close();
                    Logger.Error(x => x("Certificate not found in Local Machine store:{0}", thumb));
                    Logger.Info("... now looking in Current User store");
                    store = new X509Store(storename, StoreLocation.CurrentUser);
                    store.Open(OpenFlags.OpenExistingOnly);
                    certificateCollection = store.Certificates.Find(X509FindType.FindByThumbprint, thumb, false);
                }
                if (certificateCollection.Count > 0)
                {
                    EnvelopedCms cms = new EnvelopedCms();
                    cms.Decode(Convert.FromBase64String(encrypted));
                    // Decrypt looks for a recipient among the found certificates and needs the
                    // matching private key.
                    cms.Decrypt(certificateCollection);
                    decrypted = System.Text.Encoding.UTF8.GetString(cms.ContentInfo.Content);
                }
                else
                {
                    Logger.Error(x => x("Certificate not found:{0}", thumb));
                }
                store.Close();
            }
            catch (Exception ex)
            {
                Logger.Info("Password decryption failed. Possible reason: A clear text password has been provided?", ex);
            }
            return decrypted;
        }

        private void EncryptPassword()
        {
            // Encrypts when the box is checked and either the password changed, it was not
            // encrypted at load, or no thumbprint is known. For example, if a password was loaded
            // encrypted, is unchanged and its thumbprint is known, the else-if branch runs
            // instead.
            if (checkBoxEncryptPassword.Checked && (!(txtProxyPassword.Text.Equals(_passwordOrg) && _encryptPasswordOrg) || string.IsNullOrEmpty(_certThumbprint)))
            {
                if (!Enum.TryParse(Config.GetAppSetting<string>("proxy_password_cert_store", "My"), out StoreName storename)) storename = StoreName.My;
                // With no known thumbprint, the user picks from the time-valid certificates in the
                // CurrentUser store. If the user cancels, the thumbprint stays empty and the
                // password is left as clear text.
                if (string.IsNullOrEmpty(_certThumbprint))
                {
                    View.ShowMessage(I18N.L10NEx("i18n_msg_select_certificate", "To encrypt the password, please select a certificate from the following dialog."), MessageBoxIcon.Information);
                    var store = new X509Store(storename, StoreLocation.CurrentUser);
                    store.Open(OpenFlags.OpenExistingOnly | OpenFlags.ReadOnly);
                    X509Certificate2Collection collection = (X509Certificate2Collection)store.Certificates;
                    X509Certificate2Collection fcollection = (X509Certificate2Collection)collection.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
                    X509Certificate2Collection scollection = X509Certificate2UI.SelectFromCollection(fcollection, "Certificate Select", "Select a certificate from the following list", X509SelectionFlag.SingleSelection);
                    if (scollection.Count > 0)
                    {
                        _certThumbprint = scollection[0].Thumbprint;
                    }
                    store.Close();
                }
                if (!string.IsNullOrWhiteSpace(_certThumbprint))
                {
                    var content = new ContentInfo(System.Text.Encoding.UTF8.GetBytes(txtProxyPassword.Text));
                    var cms = new EnvelopedCms(content);
                    var storeenc = new X509Store(storename, StoreLocation.CurrentUser);
                    storeenc.Open(OpenFlags.OpenExistingOnly);
                    var certificateCollection = storeenc.Certificates.Find(X509FindType.FindByThumbprint, _certThumbprint, false);
                    storeenc.Close();
                    // If the chosen thumbprint is not found in the CurrentUser store, the password
                    // box is cleared, so an empty password is saved.
                    if (certificateCollection.Count > 0)
                    {
                        cms.Encrypt(new CmsRecipient(certificateCollection[0]));
                        txtProxyPassword.Text = System.Convert.ToBase64String(cms.Encode());
                        // This produces the base64-plus-marker-plus-thumbprint format that Load
                        // and DecryptPassword parse.
                        txtProxyPassword.Text = txtProxyPassword.Text + "/!!!/" + _certThumbprint;
                    }
                    else
                    {
                        txtProxyPassword.Text = "";
                    }
                }
            }
            else if (checkBoxEncryptPassword.Checked && _encryptPasswordOrg && txtProxyPassword.Text.Equals(_passwordOrg))
            {
                // Restores the stored ciphertext rather than the decrypted text shown, so the
                // saved value is unchanged.
                txtProxyPassword.Text = Util.ProxyPassword;
            }

            // Whatever the box now holds is copied into the SecureString handed to MyProxy:
            // ciphertext with marker, clear text, or empty.
            var bldUsrPwd = new SecureString();
            var chars = txtProxyPassword.Text;
            foreach (var c in chars)
                bldUsrPwd.AppendChar(c);
            ProxyAssembly.MyProxy.PW = bldUsrPwd;
            ProxyAssembly.MyProxy.UseConfig = false;
        }

        private void checkBoxProxyUseDefaultCredentials_CheckedChanged(object sender, EventArgs e)
        {
            EnableDisable();
        }

        private void checkBoxBypassProxy_CheckedChanged(object sender, EventArgs e)
        {
            EnableDisable();
        }

        /// <summary>
        /// Bypass disables every input except the show-on-start checkbox. Default credentials
        /// disables domain, user, password and encryption, but leaves the URL editable.
        /// </summary>
        private void EnableDisable()
        {
            txtProxyPassword.Enabled = !checkBoxProxyUseDefaultCredentials.Checked && !checkBoxBypassProxy.Checked;
            txtProxyDomain.Enabled = !checkBoxProxyUseDefaultCredentials.Checked && !checkBoxBypassProxy.Checked;
            txtProxyUser.Enabled = !checkBoxProxyUseDefaultCredentials.Checked && !checkBoxBypassProxy.Checked;
            checkBoxEncryptPassword.Enabled = !checkBoxProxyUseDefaultCredentials.Checked && !checkBoxBypassProxy.Checked;
            txtProxyUrl.Enabled = !checkBoxBypassProxy.Checked;
            checkBoxProxyUseDefaultCredentials.Enabled = !checkBoxBypassProxy.Checked;
        }

        /// <summary>
        /// Title and buttons fall back to fixed English strings. The labels fall back to their
        /// current designer text.
        /// </summary>
        void L10N()
        {
            this.Text = I18N.L10NEx("i18n_dlg_proxy_settings", "Web Proxy Settings");
            btnCancel.Text = I18N.L10NEx("i18n_button_cancel", "Cancel");
            btnOK.Text = I18N.L10NEx("i18n_button_ok", "OK");
            lblProxyBypass.Text = I18N.L10NEx("i18n_label_bypass_proxy", lblProxyBypass.Text);
            lblProxyUrl.Text = I18N.L10NEx("i18n_label_proxy_url", lblProxyUrl.Text);
            lblProxyDomain.Text = I18N.L10NEx("i18n_label_proxy_domain", lblProxyDomain.Text);
            lblProxyUser.Text = I18N.L10NEx("i18n_label_proxy_user", lblProxyUser.Text);
            lblProxyPassword.Text = I18N.L10NEx("i18n_label_proxy_password", lblProxyPassword.Text);
            lblProxyEncryptPassword.Text = I18N.L10NEx("i18n_label_proxy_encrypt_password", lblProxyEncryptPassword.Text);
            lblProxyShowDialogOnStart.Text = I18N.L10NEx("i18n_label_proxy_show_dialog_on_start", lblProxyShowDialogOnStart.Text);
            lblProxyUseDefaultCredentials.Text = I18N.L10NEx("i18n_label_proxy_use_default_credentials", lblProxyUseDefaultCredentials.Text);
        }
    }
}
