/*
 * Starts a Windows Forms batch-processing application. Main prepares the UI, then calls StartUp to
 * set up the per-user configuration file. It then checks engine authorization and the license and
 * turns off features the license does not cover. Finally it resolves profile, binder and report
 * paths, sets the thread culture, runs MainForm and cleans temporary files. StartUp copies the
 * shipped config to a per-user folder, merges shipped values into it after a version change, and
 * forces selected keys each start. Order matters: configuration is synced before Util.InitConfig
 * and the license is loaded before SetLicensedFeatures, because the static Util, Config and
 * EngineContainer.LicenseData state read later comes from these steps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
using System.Xml;
using ZALVAVIA.Automator;
using Globals = ZALVAVIA.Automator.Globals;
using System.IO;
using ZALVAVIA.Automator.Globals;

using System.Linq;
using Common.Logging;
using ZALVAVIA.Automator.Models;

namespace eValidatorBatchProcessing
{
    /// <summary>
    /// Entry point that holds the start-up sequence and the cultures the thread had before the
    /// configured culture replaced them.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Set only just before the main form runs, from the thread culture as it was before
        /// Util.Culture was applied; null until then and on every early exit.
        /// </summary>
        public static CultureInfo CurrentCulture;
        public static CultureInfo CurrentUICulture;

        /// <summary>
        /// The logger is created on first use, which in Main is after Util.InitSettings, so
        /// anything that call sets up is in place before the logger exists.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(() => LogManager.GetLogger(typeof(Program)));
        private static ILog Logger
        {
            get { return LoggerLazy.Value; }
        }
        /// <summary>
        /// Windows Forms needs a single-threaded apartment for COM-based features such as dialogs
        /// and the clipboard.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // SetProcessDPIAware exists in user32 only from Windows version 6 on, so calling it on
            // older NT systems would fail to bind.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6) SetProcessDPIAware();
           
            // Visual style and text rendering settings must be applied before any window is
            // created, which is why they come before the splash screen.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // With this handler attached, an unhandled exception on the UI thread is only logged
            // and the application keeps running instead of showing the default error dialog.
            Application.ThreadException += Form1_UIThreadException;

            SplashScreen.SplashScreen.ShowSplashScreen();

            // Runs before the first log call and before the configuration sync.
            Util.InitSettings(args);

            Logger.Info("eValidator Workstation2 is starting...");

            // _startup is built by its static field initializer, so its constructor, which points
            // the app configuration at the common data file, has run by this call at the latest.
            _startup.SynchUserConfig();

            Util.InitConfig();

            try
            {
                // On any failure the splash screen is closed, the error is logged, a message box
                // is shown and Main returns without starting the UI.
                EngineContainer.CheckAuthorization();
            }
            catch (Exception ex)
            {
                SplashScreen.SplashScreen.CloseForm();
                Logger.Error("Could not initialize EngineContainer.", ex);
                var errorMessage = I18N.L10N(@"i18n_msg_error_initializing_engine");
                // A result equal to the key is treated as a missing translation, so a fixed
                // English message is shown instead.
                if (errorMessage.Equals(@"i18n_msg_error_initializing_engine"))
                {
                    errorMessage = "Error initializing the eValidator engine. \n Please see the log file for additional information."; //Make sure there's a msg!
                }

                MessageBox.Show(errorMessage,
                                "ZALVAVIA eValidator Batch Processing",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Hand);
                return;
            }

            // Only the presence of the licmock key counts, not its value.
            EngineContainer.LicenseData.IsMockup = Util.CommandLineArgs.ContainsKey("licmock");
            EngineContainer.LicenseData.SerialNumber = Util.SerialNo;

            EngineContainer.LicenseData.LoadLicense();
            // The license type is mapped by name, so LicenseLevel needs a member with the same
            // name as each LicenseType value; otherwise Enum.Parse throws an ArgumentException.
            Util.LicenseLevel = (LicenseLevel)Enum.Parse(typeof(LicenseLevel), EngineContainer.LicenseData.LicenseType.ToString());
            
            // Must follow LoadLicense because every flag it adjusts depends on license values.
            SetLicensedFeatures();

            // A null value means the key is absent, and then the UI is treated as allowed; only an
            // explicit false value blocks it below.
            var uiAllowed = EngineContainer.LicenseData.GetLicenseValue(@"lickey_feature_allow_ui");

            //License checks.
            if (Globals.Misc.BoolFromString(EngineContainer.LicenseData.GetLicenseValue("lickey_feature_oem_mode")) || (uiAllowed != null && !Globals.Misc.BoolFromString(uiAllowed)))
            {
                // OEM mode or an explicitly disallowed UI ends start-up after this message; Main
                // then falls through to its end without running a form.
                SplashScreen.SplashScreen.CloseForm();
                MessageBox.Show(I18N.L10N(I18N.L10N(@"i18n_usage_not_licensed_caller_requires_other_license")),
                                "ZALVAVIA eValidator Batch Processing",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Hand);
            }
            else if (EngineContainer.LicenseData.LicenseType == LicenseType.Multiple ||
                     EngineContainer.LicenseData.LicenseType == LicenseType.ViewOnly ||
                     EngineContainer.LicenseData.LicenseType == LicenseType.Expired)
            {
                // Multiple, ViewOnly and Expired license types get the same refusal and exit path
                // as the branch above.
                SplashScreen.SplashScreen.CloseForm();
                MessageBox.Show(I18N.L10N(I18N.L10N(@"i18n_usage_not_licensed_caller_requires_other_license")),
                                "ZALVAVIA eValidator Batch Processing",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Hand);
             }
            else
            {
                // Command-line parameters are applied only for an activated license with the
                // switches feature. The resource culture is reloaded only when they change
                // Util.Culture.
                if (args.Length > 0)
                {
                    if (EngineContainer.LicenseData.IsActivated && Globals.Misc.BoolFromString(EngineContainer.LicenseData.GetLicenseValue("lickey_feature_command_line_switches")))
                    {
                        var oldCulture = Util.Culture;
                        Util.ApplyCommandLineParams();
                        if (!Util.Culture.Equals(oldCulture))
                            I18N.ChangeResourceCulture(Util.Culture);
                    }
                }

                // Without profile switching on an activated license, recent lists and custom
                // parameters are cleared, and XML report keeping and offline validation are
                // switched off, whatever the settings held.
                if (!(EngineContainer.LicenseData.IsActivated && Globals.Misc.BoolFromString(EngineContainer.LicenseData.GetLicenseValue("lickey_feature_profile_switching"))))
                {
                    Util.MostRecentLists.Clear();
                    Util.CustomParams.Clear();
                    Util.IsKeepXmlReports = false;
                    Util.IsOfflineValidation = false;
                }
               

                // PDF reports need an activated license; this repeats the check in
                // SetLicensedFeatures because command-line parameters may have run since then.
                if (!(EngineContainer.LicenseData.IsActivated))
                {
                    Util.IsAddPDFReport = false;
                }

                // Set up final paths for profile and binder
                if (!String.IsNullOrEmpty(Util.Profile) && !Path.IsPathRooted(Util.Profile))
                    Util.Profile = Path.Combine(Path.Combine(Config.ConfigPath, "Profiles"), Util.Profile);
                // A relative name is placed under ConfigPath\Profiles; for example "b.xml" becomes
                // ConfigPath\Profiles\b.xml, while a rooted path is kept as given. The profile
                // line above follows the same rule.
                if (!String.IsNullOrEmpty(Util.Binder) && !Path.IsPathRooted(Util.Binder))
                    Util.Binder = Path.Combine(Path.Combine(Config.ConfigPath, "Profiles"), Util.Binder);
                // An empty report folder falls back to the user's Personal (Documents) folder.
                if(String.IsNullOrEmpty(Util.ReportFolder))
                    Util.ReportFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                // Start application
                if (!Util.IsAbortStart)
                {
                    /*  BEGIN DEV: Keep original culture */
                    CurrentCulture = new CultureInfo(System.Threading.Thread.CurrentThread.CurrentCulture.ToString());
                    // Copies are taken by culture name before the thread culture is replaced.
                    CurrentUICulture = new CultureInfo(System.Threading.Thread.CurrentThread.CurrentUICulture.ToString());
                    /*   END DEV: Keep original culture  */

                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(Util.Culture);
                    // Both formatting and UI culture follow Util.Culture; an unknown culture name
                    // makes the CultureInfo constructor throw.
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Util.Culture);

                    // Blocks until the main form closes; CleanupTemp below runs only after a
                    // normal return from the message loop.
                    Application.Run(new MainForm());

                    Config.CleanupTemp();
                }
            }
        }

        /// <summary>
        /// Logs only; nothing is shown to the user and no shutdown is started.
        /// </summary>
        static void Form1_UIThreadException(object sender, ThreadExceptionEventArgs t)
        {
            Logger.Error("Globally handled UI thread exception: ", t.Exception);
        }

        /// <summary>
        /// Each flag can only be cleared here, since each is ANDed with activation and, where
        /// named, a license feature key. The exception is IsCreateDateTimeFolder, which is forced
        /// on when the license is not activated. For example, IsKeepXmlReports stays true only if
        /// it was true, the license is activated, and lickey_feature_xml_reports reads as true.
        /// </summary>
        static void SetLicensedFeatures()
        {
            // Load only if valid license
           Util.IsKeepXmlReports = Util.IsKeepXmlReports && EngineContainer.LicenseData.IsActivated && Globals.Misc.BoolFromString(EngineContainer.LicenseData.GetLicenseValue("lickey_feature_xml_reports"));
           Util.IsAddPDFReport = Util.IsAddPDFReport && EngineContainer.LicenseData.IsActivated;
           Util.IsCreateDateTimeFolder = Util.IsCreateDateTimeFolder || !EngineContainer.LicenseData.IsActivated;
           Util.UseBaselineOptimization = Util.UseBaselineOptimization && EngineContainer.LicenseData.IsActivated && Globals.Misc.BoolFromString(EngineContainer.LicenseData.GetLicenseValue("lickey_feature_baseline_optimization"));
           Util.UseAutoDetection = Util.UseAutoDetection && EngineContainer.LicenseData.IsActivated && Globals.Misc.BoolFromString(EngineContainer.LicenseData.GetLicenseValue("lickey_feature_auto_detect"));

            // Without distributed sequences on an activated license, the alternate root folder is
            // emptied.
            if (!(EngineContainer.LicenseData.IsActivated && Globals.Misc.BoolFromString(EngineContainer.LicenseData.GetLicenseValue("lickey_feature_distributed_sequences"))))
            {
                Util.AltRootFolder = "";
            }
        }

        /// <summary>
        /// Win32 call that marks the process as DPI aware so the system does not bitmap-scale its
        /// windows.
        /// </summary>
        [DllImport("user32.dll", SetLastError = false)]
        static extern bool SetProcessDPIAware();

        /// <summary>
        /// Initialized with the other static fields, so the StartUp constructor runs before
        /// SynchUserConfig is called on it.
        /// </summary>
        private static StartUp _startup = new StartUp();
    }

    //This class solves the problem with the mainApp not reading the correct config-file.
    public class StartUp
    {
        /// <summary>
        /// Points the running app configuration at system.config in the common application data
        /// folder, before any per-user copy exists or is chosen.
        /// </summary>
        public StartUp()
        {
            string configFile = "system.config";

            AppConfig.Change(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"ZALVAVIA Life Sciences\eValidator", configFile));
        }

        /// <summary>
        /// Builds and maintains the per-user system.config. It copies it from the file in
        /// Config.ConfigPath when missing, and merges shipped values into it when the Version
        /// setting differs. It always pushes selected keys from the shipped file, then reads the
        /// result with Config.ReadConfig. In the code, oldConfigFile holds the file in ConfigPath
        /// and newConfigFile holds the per-user copy.
        /// </summary>
        public void SynchUserConfig()
        {
            string configFile = "system.config";
            var commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (!commonAppData.EndsWith(@"\")) commonAppData += @"\";
            // Records the common data folder as the custom config location; the trailing separator
            // added above is kept in the stored path.
            Config.ConfigPathCustom = Path.Combine(commonAppData, @"ZALVAVIA Life Sciences\eValidator");


            // Fills ConfigPath with the default location when nothing has set it, since every copy
            // below reads from it.
            if (String.IsNullOrEmpty(Config.ConfigPath)) Config.GetDefaultConfigPath();

            // A per-user eValidator.exe.config, when present, overwrites the per-user
            // system.config; that file is deleted at the end of this method, so it takes effect
            // once.
            if (File.Exists(Path.Combine(Config.GetDefaultConfigPathForUser(), "eValidator.exe.config")))
            {
                File.Copy(Path.Combine(Config.GetDefaultConfigPathForUser(), "eValidator.exe.config"), Path.Combine(Config.GetDefaultConfigPathForUser(), configFile), true);
            }

            // The shipped file is copied only when no per-user file exists, without overwriting,
            // creating the folder first if needed.
            if (!(File.Exists(Path.Combine(Config.GetDefaultConfigPathForUser(), configFile))))
            {
                if (!Directory.Exists(Config.GetDefaultConfigPathForUser())) Directory.CreateDirectory(Config.GetDefaultConfigPathForUser());
                File.Copy(Path.Combine(Config.ConfigPath, configFile), Path.Combine(Config.GetDefaultConfigPathForUser(), configFile), false);
            }

            //Change app.config to point to the correct file
            AppConfig.Change(Path.Combine(Config.GetDefaultConfigPathForUser(), configFile));

            // Any exception in this block ends the merge silently. Config.ReadConfig below still
            // loads whatever per-user file is on disk. For example, a shipped file without a
            // Version key throws at the next lookup and skips everything.
            try
            {
                XmlDocument oldConfigFile = new XmlDocument();
                XmlDocument newConfigFile = new XmlDocument();
                oldConfigFile.Load(Path.Combine(Config.ConfigPath, configFile));
                newConfigFile.Load(Path.Combine(Config.GetDefaultConfigPathForUser(), configFile));

                // check if version differs (new installation)

                string nodeVersion = @"//appSettings/add[@key='Version']/@value";
                string oldVersion = oldConfigFile.SelectSingleNode(nodeVersion).InnerText;

                //Make copies of the old paths to profile and binder
                try
                {
                    // Profile and binder start from the shipped values; if either key is missing,
                    // the error is swallowed and later assignments in this try are skipped.
                    var node = oldConfigFile.SelectSingleNode(String.Format(@"//appSettings/add[@key='{0}']/@value", "binder"));
                    Util.Binder = node.InnerText;
                    node = oldConfigFile.SelectSingleNode(String.Format(@"//appSettings/add[@key='{0}']/@value", "profile"));
                    Util.Profile = node.InnerText;
                }
                catch { }

                // The merge below runs only when the shipped and per-user Version values differ.
                if (!(oldVersion.Equals(newConfigFile.SelectSingleNode(nodeVersion).InnerText))) // FIRST: only the version info
                {
                    // check if settings should survive upgrade (new install)

                    var deleteUserConfig = oldConfigFile.SelectSingleNode(@"//appSettings/add[@key='delete_user_config']/@value");

                    // When the shipped file asks for it, the per-user file is replaced by the
                    // shipped one while a serial number is carried over. The result is the shipped
                    // serial when it is non-empty and different, otherwise the old per-user
                    // serial. For example, per-user "A" and shipped "" give "A"; shipped "B" gives
                    // "B".
                    if (deleteUserConfig != null && Globals.Misc.BoolFromString(deleteUserConfig.InnerText))
                    {
                        string newSerialNumber = "";
                        string currentSerialNumber = "";

                        {   // block scope for try/catch
                            try
                            {
                                newSerialNumber = newConfigFile.SelectSingleNode(@"//appSettings/add[@key='serial_number']/@value").Value;
                                currentSerialNumber = oldConfigFile.SelectSingleNode(@"//appSettings/add[@key='serial_number']/@value").Value;
                            }
                            catch {}
                        }

                        // Overwrites the per-user file, then reloads it so newConfigFile matches
                        // the shipped content before the serial is restored.
                        File.Copy(Path.Combine(Config.ConfigPath, configFile), Path.Combine(Config.GetDefaultConfigPathForUser(), configFile), true);
                        newConfigFile.Load(Path.Combine(Config.GetDefaultConfigPathForUser(), configFile));
                        
                        newConfigFile.SelectSingleNode(@"//appSettings/add[@key='serial_number']/@value").Value = newSerialNumber;

                        // very important: if new serial number is specified, this superseeds the user-specific serial number!!!

                        if (!string.IsNullOrEmpty(currentSerialNumber) && !currentSerialNumber.Equals(newSerialNumber))
                        {
                            newConfigFile.SelectSingleNode(@"//appSettings/add[@key='serial_number']/@value").Value = currentSerialNumber;
                        }
                    }

                    // sync user settings / and sync with delete_user_config

                    var keepUserSettings = oldConfigFile.SelectSingleNode(@"//appSettings/add[@key='keep_user_settings']/@value");
                    // keep_user_settings is split on commas without trimming, so listed keys must
                    // match exactly; a space after a comma becomes part of the next key.
                    List<string> userSettingsToKeep = new List<string>();

                    if (keepUserSettings != null) userSettingsToKeep.AddRange(keepUserSettings.Value.Split(','));

                    // For each shipped key: if the user file lacks it, the element is imported
                    // with its attributes. If the shipped value is non-empty and differs, it
                    // overwrites the user value unless the key is listed to keep. For example,
                    // shipped x="2" and user x="1" gives x="2" unless x is kept.
                    foreach (XmlNode node in oldConfigFile.SelectNodes(@"//appSettings/add")) // "syncronize" xml-nodes
                    {
                        XmlNode userNode = newConfigFile.SelectSingleNode(String.Format(@"//appSettings/add[@key='{0}']", node.Attributes["key"].Value));
                        if (userNode == null)
                        {
                            XmlNode userNewNode = newConfigFile.ImportNode(node, false);
                            newConfigFile.SelectSingleNode("//appSettings").AppendChild(userNewNode);
                        }
                        else if (!String.IsNullOrEmpty(node.Attributes["value"].Value) && !userNode.Attributes["value"].Value.Equals(node.Attributes["value"].Value))
                        {
                            if (!userSettingsToKeep.Contains(node.Attributes["key"].Value))
                            {
                                userNode.Attributes["value"].Value = node.Attributes["value"].Value;
                            }
                        }
                    }

                    // Saved only inside the version-change branch; the steps below save on their
                    // own.
                    newConfigFile.Save(Path.Combine(Config.GetDefaultConfigPathForUser(), configFile));
                }

                // Runs on every start: a non-empty shipped serial number that differs from the
                // per-user one replaces it, and the file is saved at once.
                try // serial only
                {
                    var currentSerialNumber = newConfigFile.SelectSingleNode(@"//appSettings/add[@key='serial_number']/@value").Value;
                    var newSerialNumber = oldConfigFile.SelectSingleNode(@"//appSettings/add[@key='serial_number']/@value").Value;

                    if (!string.IsNullOrEmpty(newSerialNumber) && !newSerialNumber.Equals(currentSerialNumber))
                    {
                        newConfigFile.SelectSingleNode(@"//appSettings/add[@key='serial_number']/@value").Value = newSerialNumber;
                        newConfigFile.Save(Path.Combine(Config.GetDefaultConfigPathForUser(), configFile));
                    }
                }
                catch { }

                // Same rule as the serial number, for the tracking mode setting.
                try
                {
                    var currentMode = newConfigFile.SelectSingleNode(@"//appSettings/add[@key='p_ectd_tracking_mode']/@value").Value;
                    var newMode = oldConfigFile.SelectSingleNode(@"//appSettings/add[@key='p_ectd_tracking_mode']/@value").Value;

                    if (!string.IsNullOrEmpty(newMode) && !newMode.Equals(currentMode))
                    {
                        newConfigFile.SelectSingleNode(@"//appSettings/add[@key='p_ectd_tracking_mode']/@value").Value = newMode;
                        newConfigFile.Save(Path.Combine(Config.GetDefaultConfigPathForUser(), configFile));
                    }
                }
                catch { }

                // Acts only when the per-user file has no system.net section. It copies the
                // shipped section whole under configuration; if the shipped file also lacks it,
                // ImportNode fails and the catch skips this step.
                try
                {
                    var currentNode = newConfigFile.SelectSingleNode(@"//system.net");
                    if (currentNode == null) // network settings -> insert node
                    {
                        var oldNode2 = newConfigFile.SelectSingleNode(@"//system.net");
                        if (oldNode2 != null) oldNode2.ParentNode.RemoveChild(oldNode2);

                        var newNode = oldConfigFile.SelectSingleNode(@"//system.net");
                        var newImportedNode = newConfigFile.ImportNode(newNode, true);
                        newConfigFile.SelectSingleNode(@"//configuration").AppendChild(newImportedNode);

                        newConfigFile.Save(Path.Combine(Config.GetDefaultConfigPathForUser(), configFile));

                        // Proxy settings from appSettings are copied only when proxy_common reads
                        // as true.
                        var commonProxyUsed = oldConfigFile.SelectSingleNode(@"//appSettings/add[@key='proxy_common']/@value");
                        bool commonProxy = commonProxyUsed != null && Globals.Misc.BoolFromString(commonProxyUsed.Value);

                        if (commonProxy) // also copy information to app.config, if it is a common proxy used by eValidator
                        {
                            // User and password are copied only when non-empty; the remaining
                            // proxy keys are copied as they are. A missing key throws and skips
                            // the rest, but the system.net section saved above stays.
                            var newProxyUser = oldConfigFile.SelectSingleNode(@"//appSettings/add[@key='proxy_user']/@value").Value;
                            var newProxyPassword = oldConfigFile.SelectSingleNode(@"//appSettings/add[@key='proxy_password']/@value").Value;

                            if (!string.IsNullOrEmpty(newProxyUser)) newConfigFile.SelectSingleNode(@"//appSettings/add[@key='proxy_user']/@value").Value = newProxyUser;
                            if (!string.IsNullOrEmpty(newProxyPassword)) newConfigFile.SelectSingleNode(@"//appSettings/add[@key='proxy_password']/@value").Value = newProxyPassword;

                            newConfigFile.SelectSingleNode(@"//appSettings/add[@key='proxy_encrypt_password']/@value").Value = oldConfigFile.SelectSingleNode(@"//appSettings/add[@key='proxy_encrypt_password']/@value").Value;

                            newConfigFile.SelectSingleNode(@"//appSettings/add[@key='proxy_url']/@value").Value = oldConfigFile.SelectSingleNode(@"//appSettings/add[@key='proxy_url']/@value").Value;
                            newConfigFile.SelectSingleNode(@"//appSettings/add[@key='proxy_domain']/@value").Value = oldConfigFile.SelectSingleNode(@"//appSettings/add[@key='proxy_domain']/@value").Value;
                            newConfigFile.SelectSingleNode(@"//appSettings/add[@key='proxy_bypass']/@value").Value = oldConfigFile.SelectSingleNode(@"//appSettings/add[@key='proxy_bypass']/@value").Value;

                            newConfigFile.SelectSingleNode(@"//appSettings/add[@key='proxy_show_dialog_on_start']/@value").Value = oldConfigFile.SelectSingleNode("//appSettings/add[@key='proxy_show_dialog_on_start']/@value").Value;
                            newConfigFile.SelectSingleNode(@"//appSettings/add[@key='proxy_use_default_credentials']/@value").Value = oldConfigFile.SelectSingleNode(@"//appSettings/add[@key='proxy_use_default_credentials']/@value").Value;
                            newConfigFile.SelectSingleNode(@"//appSettings/add[@key='proxy_password_cert_store']/@value").Value = oldConfigFile.SelectSingleNode(@"//appSettings/add[@key='proxy_password_cert_store']/@value").Value;

                            newConfigFile.Save(Path.Combine(Config.GetDefaultConfigPathForUser(), configFile));
                        }
                    }
                }
                catch { }

                // Same rule as the serial number, for the configuration update mode.
                try // configuration_update_mode only
                {
                    var currentMode = newConfigFile.SelectSingleNode(@"//appSettings/add[@key='configuration_update_mode']/@value").Value;
                    var newMode = oldConfigFile.SelectSingleNode(@"//appSettings/add[@key='configuration_update_mode']/@value").Value;

                    if (!string.IsNullOrEmpty(newMode) && !newMode.Equals(currentMode))
                    {
                        newConfigFile.SelectSingleNode(@"//appSettings/add[@key='configuration_update_mode']/@value").Value = newMode;
                        newConfigFile.Save(Path.Combine(Config.GetDefaultConfigPathForUser(), configFile));
                    }
                }
                catch { }

                var appSettings = newConfigFile.SelectSingleNode(@"//appSettings");
                bool valuesWereModified = false;

                // These three keys, plus every shipped key starting with r_ or p_ except
                // r_use_new_reporting, are forced from the shipped file on each start. Unlike the
                // upgrade merge, empty shipped values also overwrite here.
                var staticSettings = new List<String>(new String[] { "allowed_browsers", "activate_license_url", "internal_access_token" });
                staticSettings.AddRange(from XmlNode settingKeyNode in oldConfigFile.SelectNodes(@"//appSettings/add/@key") select settingKeyNode.Value into settingKey where (settingKey.StartsWith("r_") || settingKey.StartsWith("p_")) && !settingKey.Equals("r_use_new_reporting") select settingKey);
                foreach (var settingKey in staticSettings)
                {
                    var xpath = @"//appSettings/add[@key='" + settingKey + "']/@value";

                    var newOne = oldConfigFile.SelectSingleNode(xpath);
                    // Keys that the shipped file does not hold are left alone.
                    if (newOne == null) continue;

                    var userOne = newConfigFile.SelectSingleNode(xpath);
                    // A key missing from the user file is added as a new add element carrying the
                    // shipped key and value.
                    if (userOne == null)
                    {
                        var newOneElement = newConfigFile.CreateNode(XmlNodeType.Element, @"add", null);
                        var newOneXmlAttributeKey = newConfigFile.CreateAttribute(@"key");
                        newOneXmlAttributeKey.Value = settingKey;
                        newOneElement.Attributes.Append(newOneXmlAttributeKey);
                        var newOneXmlAttributeValue = newConfigFile.CreateAttribute(@"value");
                        newOneXmlAttributeValue.Value = newOne.Value;
                        newOneElement.Attributes.Append(newOneXmlAttributeValue);
                        appSettings.AppendChild(newOneElement);

                        valuesWereModified = true;
                    }
                    else
                    {
                        // An existing value is replaced only when it differs, so an unchanged file
                        // is not rewritten.
                        if (!newOne.Value.Equals(userOne.Value))
                        {
                            userOne.Value = newOne.Value;
                            valuesWereModified = true;
                        }
                    }
                }

                // One save covers all forced keys.
                if (valuesWereModified)
                {
                    newConfigFile.Save(Path.Combine(Config.GetDefaultConfigPathForUser(), configFile));
                }
            }
            catch { }

            // Runs even when the merge above failed, loading whatever per-user file is on disk.
            Config.ReadConfig(Path.Combine(Config.GetDefaultConfigPathForUser(), configFile));


            // delete eValidator Host configuration explicitly as it sometimes is read instead of the expected config XML
            var hostConfigPath = Path.Combine(Config.GetDefaultConfigPathForUser(), configFile).Replace(@"system.config", @"evalidator.exe.config");
            // Removes the per-user eValidator.exe.config copied from at the start; the lower-case
            // name still matches it on the usual case-insensitive Windows file system, and a
            // failed delete is ignored.
            if (File.Exists(hostConfigPath)) {
                try {
                    File.Delete(hostConfigPath);
                }
                catch { }
            }
        }
    }
}
