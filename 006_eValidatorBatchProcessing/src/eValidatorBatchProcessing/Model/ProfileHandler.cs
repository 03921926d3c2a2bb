/*
 * Gives the batch UI profile data: it sets up the automation engine container and license, and
 * resolves each profile file to a display picture and a name. Initialize loads the picture mapping
 * file that GetPicture falls back on. Both lookups swallow failures and return a fallback value,
 * so callers never see an exception.
 */
using Common.Logging;
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using eValidatorBatchProcessing.Properties;
using ZALVAVIA.Automator.Globals;

namespace eValidatorBatchProcessing.Model
{
    public class ProfileHandler
    {
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<ProfileHandler>);
        private static ILog Logger { get { return LoggerLazy.Value; } }

        public String ContainerListenerId;

        private ZALVAVIA.Automator.EngineContainer Container;

        public void Initialize() {
            Container = new ZALVAVIA.Automator.EngineContainer();
            // A GUID without dashes gives a 32-character hex id that identifies this listener to
            // the container.
            ContainerListenerId = Guid.NewGuid().ToString().Replace("-", "");
            Container.Initialize(ZALVAVIA.Automator.Globals.Config.ConfigPath, ContainerListenerId);
            // License and picture-map load failures are ignored; without pics.xml, GetPicture can
            // only use a picture named in the profile itself.
            try {
                ZALVAVIA.Automator.EngineContainer.LicenseData.LoadLicense(Path.Combine(Config.ConfigPath, "system.lic"));
            }
            catch { }
            try {
                _flags = new XmlDocument();
                _flags.Load(Path.Combine(Config.ConfigPath, @"Profiles\pics.xml"));
            }
            catch { }
        }

        private static XmlDocument _flags;

        /// <summary>
        /// Picture name order: the profile root's "picture" attribute, then pics.xml entries whose
        /// "profile" prefix matches the file name case-insensitively, then the "other" entry.
        /// Returns null when every step fails.
        /// </summary>
        public static Object GetPicture(String path) {
            Object result = null;
            String flag = "";
            try {
                XmlDocument iDoc = new XmlDocument();
                try {
                    iDoc.Load(path);
                    if (iDoc.DocumentElement.Attributes["picture"] != null) {
                        flag = iDoc.DocumentElement.Attributes["picture"].Value;
                    }
                }
                catch { }

                if (String.IsNullOrEmpty(flag)) {
                    string filename = Path.GetFileName(path);
                    foreach (XmlNode inode in _flags.SelectNodes("//picture")) {
                        // Every matching entry overwrites flag, so the last match in document
                        // order wins over shorter earlier prefixes.
                        if (filename.StartsWith(inode.Attributes["profile"].Value, StringComparison.InvariantCultureIgnoreCase)) {
                            flag = inode.Attributes["name"].Value;
                        }
                    }
                    if (string.IsNullOrEmpty(flag))
                        flag = _flags.SelectSingleNode("//picture[@profile='other']/@name").Value;
                }

                // Prefer to use stream resource when existing
                try {
                    // Resources are named without extension, so "flag_eu.png" looks up the
                    // embedded resource flag_eu.
                    result = Resources.ResourceManager.GetObject(Path.GetFileNameWithoutExtension(flag));
                }
                catch {
                }
                if (result == null) {
                    // Fallback directly from Profiles folder
                    result = Image.FromFile(Path.Combine(ZALVAVIA.Automator.Globals.Config.ConfigPath, @"Profiles\" + flag));
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Relative paths are resolved under the Profiles folder. An encrypted profile is decrypted
        /// in place before its "name" attribute is read. A decryption failure returns "?", and any
        /// other failure returns the localized "Please select".
        /// </summary>
        public static String GetProfileName(String path) {
            try {
                var iDoc = new XmlDocument();
                if (!Path.IsPathRooted(path))
                    path = Path.Combine(Config.ConfigPath, "Profiles", path);
                iDoc.Load(path);
                if (iDoc.DocumentElement.Name.Equals("EncryptedData")) {    // encrypted
                    try {
                        Util.DecryptProfile(iDoc);
                    }
                    catch (Exception ex) {
                        Logger.Error(ex.Message, ex);
                        return "?";
                    }
                }
                return iDoc.SelectSingleNode("profile/@name").Value;
            }
            catch {
                return I18N.L10NEx("i18n_batch_please_select", "Please select");
            }
        }
    }
}
