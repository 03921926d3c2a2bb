/*
 * Holds process-wide static configuration state: a config directory, settings loaded from an
 * exe-style config file, version and license data from a signed version.xml, and small helpers
 * that read those settings. A caller picks a directory with GetDefaultConfigPath or
 * GetDefaultConfigPathByContext, which set ConfigPath, and then calls ReadConfig, which opens a
 * file through ConfigurationManager and copies its appSettings into a dictionary keyed by
 * lower-cased names. The GetAppSetting overloads, GetColor and CleanupTemp read from that
 * dictionary, and AddAppSetting can write a value back to ConfigFilePath under a shared lock.
 * CheckLicense reads version.xml from ConfigPath, so ConfigPath must be set first. As a side
 * effect, CheckLicense fills SystemVersion, SystemVersionRaw, IsReleaseBuild and RevokedLicenses.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Common.Logging;
using ZALVAVIA.Automator.LocalizationContract;

namespace ZALVAVIA.Automator.Globals
{
    public static class Config
    {
        /// <summary>
        /// Stays null until assigned or first read through Localization.
        /// </summary>
        private static ILocalization _localization;
        /// <summary>
        /// The logger is created on first use, not when the class is initialized.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(() =>
            {
                return LogManager.GetLogger( typeof (Config) );
            });
        private static ILog Logger
        {
            get { return LoggerLazy.Value; }
        }

        public static ILocalization Localization
        {
            // On first read this falls back to StaticClassBasedLocalization; assigning null makes
            // the next read create a new default instance.
            get { return _localization ?? (_localization = new StaticClassBasedLocalization()); }
            set { _localization = value; }
        }

        /// <summary>
        /// In order to save the configuration settings, set the configuration path as read from the modules configuration file first
        /// </summary>
        private static string _configPath;
        public static string ConfigPath
        {
            get { return _configPath; }
            set
            {
                // The comparison ignores case, so "C:\Data" and "c:\data" count as the same path;
                // only a real change clears IsPopulated.
                if ( !string.Equals(value, _configPath, StringComparison.InvariantCultureIgnoreCase) )
                {
                    IsPopulated = false;
                    _configPath = value;
                }
            }
        }
        /// <summary>
        /// Set by ReadConfig and used by AddAppSetting as the target for write-back.
        /// </summary>
        public static string ConfigFilePath { get; set; }
        /// <summary>
        /// When set, this overrides the computed default folder in both GetDefaultConfigPath
        /// variants and in GetDefaultConfigPathForUser.
        /// </summary>
        public static string ConfigPathCustom { get; set; }
        public static string RevokedLicenses { get; set; }

        /// <summary>
        /// Becomes true in ReadConfig and goes back to false whenever ConfigPath changes.
        /// </summary>
        public static bool IsPopulated { get; private set; }

        /// <summary>
        /// Keys are stored lower-cased; the dictionary is null until ReadConfig or AddAppSetting
        /// creates it.
        /// </summary>
        static Dictionary<string, string> AppSettings { get; set; }
        public static System.Configuration.Configuration ConfigSettings { get; set; }
        
        /// <summary>
        /// Path to check AppData below
        /// </summary>
        /// <param name="redirectPath"></param>
        /// <returns></returns>
        public static string GetDefaultConfigPath(string redirectPath = null)
        {
            // Precedence runs redirectPath first, then ConfigPathCustom, then the common
            // application data folder; the default branch fills ConfigPath only when it is empty,
            // while the other two always overwrite it.
            if ((string.IsNullOrEmpty(redirectPath)) && (string.IsNullOrEmpty(ConfigPathCustom)))
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // Ensures a trailing separator before combining. For example, "C:\ProgramData"
                // becomes "C:\ProgramData\ZALVAVIA Life Sciences\Automator\".
                if (!path.EndsWith("\\")) path += "\\";
                path = Path.Combine(path, "ZALVAVIA Life Sciences\\Automator\\");

                if (string.IsNullOrEmpty(ConfigPath))
                    ConfigPath = path;
                
                return ( path );
            }

            if (!string.IsNullOrEmpty(redirectPath))
            {
                ConfigPath = redirectPath;
                return (redirectPath);
            }
            else
            {
                ConfigPath = ConfigPathCustom;
                return (ConfigPathCustom);
            }
        }

        /// <summary>
        /// Uses the same precedence as GetDefaultConfigPath, but the default subfolder depends on
        /// context: "[ev]", in any casing, selects a different subfolder. context must not be null
        /// when the default branch runs, because it is lower-cased there.
        /// </summary>
        public static string GetDefaultConfigPathByContext(string context, string redirectPath = null)
        {
            if ((string.IsNullOrEmpty(redirectPath)) && (string.IsNullOrEmpty(ConfigPathCustom)))
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                if (!path.EndsWith("\\")) path += "\\";
                
                if (context.ToLower().Equals("[ev]"))
                    path = Path.Combine(path, "ZALVAVIA Life Sciences\\eValidator\\");
                else
                    path = Path.Combine(path, "ZALVAVIA Life Sciences\\Automator\\");

                if (string.IsNullOrEmpty(ConfigPath))
                    ConfigPath = path;

                return (path);
            }

            if (!string.IsNullOrEmpty(redirectPath))
            {
                ConfigPath = redirectPath;
                return (redirectPath);
            }
            else
            {
                ConfigPath = ConfigPathCustom;
                return (ConfigPathCustom);
            }
        }

        public static string GetEngineAssemblyDescription()
        {
            // Reads the AssemblyDescription attribute of the assembly that contains Config; that
            // assembly must carry the attribute for Description to be read.
            return (((System.Reflection.AssemblyDescriptionAttribute)System.Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyDescriptionAttribute))).Description);
        }

        public static string GetAppSetting(string appSettingName)
        {
            // Throws until ReadConfig or AddAppSetting has created the dictionary; a null or empty
            // name, or a missing key, yields null.
            if (AppSettings == null) throw new Exception("Configuration not initialized!");

            if (!string.IsNullOrEmpty(appSettingName) && AppSettings.ContainsKey(appSettingName.ToLower()))
               return (AppSettings[appSettingName.ToLower()]);
            return (null);
        }

        public static T GetAppSetting<T>(string appSettingName, T defaultValue)
        {
            try
            {
                string searchResult = GetAppSetting(appSettingName);
                if ( !string.IsNullOrEmpty(searchResult) )
                {
                    // For bool targets, the common tokens are rewritten so Convert can parse them,
                    // for example "Yes" becomes "true" and "0" becomes "false".
                    if ( typeof(T) == typeof(bool) )
                    {
                        searchResult = searchResult.ToLowerInvariant()
                            .Replace("yes", "true")
                            .Replace("1", "true")
                            .Replace("no", "false")
                            .Replace("0", "false");
                    }
                }
                // Empty or missing values give defaultValue; any conversion failure, including the
                // not-initialized exception from GetAppSetting, is caught and also gives
                // defaultValue, so this overload does not throw before ReadConfig.
                return (string.IsNullOrEmpty(searchResult) ? defaultValue : (T)Convert.ChangeType(searchResult, typeof(T)));
            }
            catch (Exception)
            {
                return (defaultValue);
            }
        }

        /// <summary>
        /// Parses the value as pipe-separated key=value pairs, splitting at the first '='. For
        /// example, "a=1|b=x=y|c" gives {a:"1", b:"x=y"}; "c" is skipped and the first of duplicate
        /// keys wins. If nothing is loaded or the key is missing, the result is an empty
        /// dictionary.
        /// </summary>
        public static Dictionary<string, string> GetAppSettingEnum(string appSettingName)
        {
            Dictionary<string, string> lastResult = new Dictionary<string, string>();
            if ((AppSettings != null) && AppSettings.ContainsKey(appSettingName.ToLower()))
            {
                string[] items = AppSettings[appSettingName.ToLower()].Split('|');
                foreach (string s in items)
                {
                    if (s.Contains("="))
                    {
                        string key = s.Substring(0, s.IndexOf("="));
                        if (!lastResult.ContainsKey(key))
                        {
                            lastResult.Add(s.Substring(0, s.IndexOf("=")), s.Substring(s.IndexOf("=") + 1));
                        }
                    }
                }
            }

            return (lastResult);
        }

        public static IEnumerable<string> GetAppSettings()
        {
            if (AppSettings == null) return ( new List<string>() );

            // The returned keys are the lower-cased forms, not the casing in the file.
            return AppSettings.Keys;
        }

        /// <summary>
        /// Adds (or updates) a setting in those loaded into this class
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void AddAppSetting(string key, string value, bool updateFile = false)
        {
            // The dictionary is created on demand, so values can be added before ReadConfig; in
            // memory the key is always lower-cased.
            if (AppSettings == null)
                AppSettings = new Dictionary<string, string>();

            if (!AppSettings.ContainsKey(key.ToLower()))
                AppSettings.Add(key.ToLower(), value);
            else
                AppSettings[key.ToLower()] = value;

            // The file write-back runs under _lock, so concurrent callers do not interleave load
            // and save; errors are only logged, so memory and file can diverge afterward.
            if (updateFile)
            {

                lock (_lock)
                {
                    // try to persist this in the file we loaded from
                    try
                    {
                        // Reloads the file from disk each time rather than reusing ConfigSettings,
                        // so the saved document reflects the file's current content.
                        XDocument doc = XDocument.Load(ConfigFilePath);
                        XElement appSettingsElem = doc.XPathSelectElement("//appSettings");
                        
                        // it *should* have an appSettings element - if it does not, we are doomed
                        if (appSettingsElem != null)
                        {

                            // locate the element
                            XElement addElement = doc.Descendants(@"add").FirstOrDefault(e => (string)e.Attribute(@"key") == key);
                            // The match uses the key's original casing and looks at every add
                            // element in the document; if none matches, a new add element is
                            // appended to the first appSettings element.
                            if (addElement == null)
                            {
                                // create element and append
                                appSettingsElem.Add(new XElement(@"add", new XAttribute(@"key", key), new XAttribute(@"value", value)));
                            }
                            else
                            {
                                // An existing add element that lacks a value attribute gets one
                                // added rather than failing.
                                var attribValue = addElement.Attribute(@"value");
                                if (attribValue == null)
                                {
                                    attribValue = new XAttribute(@"value", value);
                                    addElement.Add(attribValue);
                                }
                                else
                                {
                                    attribValue.Value = value;
                                }
                            }

                            // store
                            doc.Save(ConfigFilePath);

                        }
                        else
                        {
                            Logger.Error( string.Format("Unable to persist value '{0}' for key '{1}' in '{2}' because it has not 'appSettings' element.", value, key, ConfigFilePath) );
                        }

                    }
                    catch (Exception ex)
                    {
                        Logger.Error( string.Format("Unable to persist value '{0}' for key '{1}' in '{2}'.", value, key, ConfigFilePath), ex );
                    }
                }
            }   // updateFile
        }

        /// <summary>
        /// Setting the dictionary to null makes GetAppSetting throw again until the next ReadConfig
        /// or AddAppSetting.
        /// </summary>
        public static void ClearAppSettings()
        {
            if (AppSettings != null)
            {
                AppSettings.Clear();
                AppSettings = null;
            }
        }

        private static void SetAppSettings()
        {
            if (AppSettings == null)
                AppSettings = new Dictionary<string, string>();

            // Reloading discards every earlier entry, including values added through
            // AddAppSetting; each key is then copied with updateFile false, so nothing is written
            // back.
            ClearAppSettings();

            for (int i = 0; i < ConfigSettings.AppSettings.Settings.Count; i++)
                AddAppSetting(ConfigSettings.AppSettings.Settings.AllKeys[i].ToLower(), ConfigSettings.AppSettings.Settings[ConfigSettings.AppSettings.Settings.AllKeys[i]].Value);
        }

        public static void ReadConfig(string configFile)
        {
            ConfigFilePath = configFile;
            // IsPopulated is set before the file is opened, so it stays true even if opening the
            // configuration throws.
            IsPopulated = true;

            ExeConfigurationFileMap configFileMap = new ExeConfigurationFileMap { ExeConfigFilename = configFile };
            // ConfigurationUserLevel.None opens only the mapped file itself, without per-user
            // configuration layers.
            ConfigSettings = ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);

            SetAppSettings();
        }

        /// <summary>
        /// Builds a per-user folder under local application data in three cases. With
        /// ConfigPathCustom "D:\Cfg\Site1", the last segment of the default subfolder is replaced
        /// by "Site1". With ConfigPath "E:\Other\Prod", which does not end in the default
        /// subfolder, "Prod" is appended below the default subfolder. Otherwise the default
        /// subfolder itself is returned.
        /// </summary>
        public static string GetDefaultConfigPathForUser()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            if (!path.EndsWith("\\")) path += "\\";

            if (!string.IsNullOrEmpty(ConfigPathCustom))
            {
                System.IO.DirectoryInfo dirInf = new System.IO.DirectoryInfo(ConfigPathCustom);
                return (Path.Combine(path, "ZALVAVIA Life Sciences\\Automator\\".Replace("Automator", dirInf.Name)));
            }

            if (!string.IsNullOrEmpty(ConfigPath) && !(ConfigPath.EndsWith("ZALVAVIA Life Sciences\\Automator\\") || ConfigPath.EndsWith("ZALVAVIA Life Sciences\\Automator")))
            {
                System.IO.DirectoryInfo dirInf = new System.IO.DirectoryInfo(ConfigPath);
                string name = dirInf.Name;
                path = Path.Combine(Path.Combine(path, "ZALVAVIA Life Sciences\\Automator\\"), name);
                return (path);
            }

            return (Path.Combine(path, "ZALVAVIA Life Sciences\\Automator\\"));
        }
        #region Version

        /// <summary>
        /// Filled by CheckLicense through GetFormattedSystemVersion; these stay unset until
        /// CheckLicense runs.
        /// </summary>
        public static string SystemVersion { get; set; }
        public static string SystemVersionRaw { get; set; }
        public static bool IsReleaseBuild { get; set; }

        /// <summary>
        /// Check the license of the provided assembly (caller)
        /// This is a Version Function - Don't change it. If you mod the function, please make a copy and provide a new function-name
        /// </summary>
        /// <param name="callingAssembly">Name of the calling Assembly</param>
        /// <returns>Additional License Information which comes from the license file. This is project specific</returns>
        public static string CheckLicense(string callingAssembly, string licensedStuff)
        {
            // Only isLicensed and isAllowed decide the outcome; retVal carries the additional_info
            // text of the matching entry back to the caller.
            string retVal = "";
            bool isLicensed = false;
            bool isVersionLegitime = false;
            string versionFile = "";

            // ConfigPath must already be set; a missing file leaves isVersionLegitime false and
            // leads to the invalid-version exception below.
            versionFile = Path.Combine(ConfigPath, "version.xml");
            if (File.Exists(versionFile))
                isVersionLegitime = XmlHelper.VerifyXmlFile(versionFile,
                                                            "<RSAKeyValue><Modulus>" +
                                                            "7RnuOz/IPS9ZW+A3OM1whawjABwas81fKokbQHSZPwL52zZXqxkZjPeykjYV/ZcCzF8A2kTGH56"
                                                            + "L6T0YcAQ5vt4d2nOGUf9JmbAO5IpoF05rrj9g/84r5Hl+B8DSPpy+kKqSIoLm0/pRdxtJrdNJGt7" +
                                                            "BIUIg+QWEeDn4cgy9IH8=" +
                                                            "</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>",
                                                            true,
                                                            true);
            bool isAllowed = false;
            if (!isVersionLegitime)
            {
                throw (new Exception(Localization.L10N("i18n_usage_not_licensed_version_file_invalid")));
            }

            isVersionLegitime = false;
            XmlDocument versionXmlInf = new XmlDocument();
            versionXmlInf.Load(versionFile);

            try
            {
                // versions/system must carry a version attribute; any failure here is reported as
                // the localized version-not-available exception.
                SystemVersion = GetFormattedSystemVersion(versionXmlInf.SelectSingleNode("versions/system"));
                SystemVersionRaw = versionXmlInf.SelectSingleNode("versions/system/@version").Value;
            }
            catch
            {
                throw (new Exception(Localization.L10N("i18n_usage_not_licensed_version_not_available")));
            }

            try
            {
                // A missing revocation list gives an empty string instead of failing.
                RevokedLicenses = XmlHelper.GetXmlValue(versionXmlInf.DocumentElement, @"//licenseDetails/revocationList", "");
            }
            catch
            {
                RevokedLicenses = "";
            }

            XmlNode debugInf = versionXmlInf.SelectSingleNode("//system/Debug");
            // Two lookup modes: when a Debug element exists, components under licenseDetails are
            // matched by assembly-name prefix, otherwise services are matched by exact
            // FullVersion.
            if (debugInf != null)
            {
                // The Debug element must carry additional_info; that text is returned as-is if no
                // component matches.
                retVal = debugInf.Attributes["additional_info"].Value;

                foreach (XmlNode n in versionXmlInf.SelectSingleNode("//system/licenseDetails").ChildNodes)
                {
                    if (n.Name.Equals("component"))
                    {
                        if (callingAssembly.StartsWith(n.Attributes["name"].Value + @","))
                        {
                            isLicensed = true;
                            retVal = XmlHelper.GetXmlValue(n, @"@additional_info", "");
                            // A matching entry is allowed by "override" in additional_info, by a
                            // lickey contained in licensedStuff, by licensedStuff equal to "*", or
                            // by having no lickey; a non-allowed match keeps scanning, so a later
                            // entry can still allow.
                            if (retVal.Contains("override"))
                            {
                                isAllowed = true;
                                break;
                            }

                            if (n.Attributes["lickey"] != null)
                            {
                                if ((licensedStuff != null) && (licensedStuff.Contains(n.Attributes["lickey"].Value) || licensedStuff.Equals("*")))
                                {
                                    isAllowed = true;
                                    break;
                                }
                            }
                            else
                            {
                                isAllowed = true;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                try
                {
                    // Any error while scanning services is swallowed, which leaves isLicensed
                    // false and ends in the not-registered exception.
                    foreach (XmlNode service in versionXmlInf.SelectSingleNode("//system/services").ChildNodes)
                    {
                        if ((service.Attributes["FullVersion"] != null) && service.Attributes["FullVersion"].Value.Equals(callingAssembly))
                        {
                            isLicensed = true;
                            retVal = XmlHelper.GetXmlValue(service, @"@additional_info", "");
                            if (retVal.Contains("override"))
                            {
                                isAllowed = true;
                                break;
                            }

                            if (service.Attributes["lickey"] != null)
                            {
                                if ((licensedStuff != null) && (licensedStuff.Contains(service.Attributes["lickey"].Value) || licensedStuff.Equals("*")))
                                {
                                    isAllowed = true;
                                    break;
                                }
                            }
                            else
                            {
                                // we ignore it, since no marker in version.xml, and assume it is okay...!
                                isAllowed = true;
                                break;
                            }
                        }
                    }
                }
                catch
                {
                    // not (so) important, since services are not always used/needed
                }                
            }
            // Checked in order, so an unregistered caller reports not-registered even though
            // isAllowed is also false.
            if (!isLicensed)
            {
                throw (new Exception(Localization.L10N("i18n_usage_not_licensed_caller_not_registered") + "\n" + callingAssembly));
            }
            if (!isAllowed)
            {
                throw ( new Exception(Localization.L10N("i18n_usage_not_licensed_caller_requires_other_license") + "\n" + callingAssembly) );
            }
            return (retVal);
        }

        /// <summary>
        /// Add additional information about the version-build-branch machine
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public static string GetFormattedSystemVersion(XmlNode n)
        {
                Version v = new Version(n.SelectSingleNode("@version").Value);
                string retVal = v.Major.ToString() + "." +
                                v.Minor.ToString() +
                                ((((v.Build == 0) || (v.Build == -1)) && ((v.Revision == 0) || (v.Revision == -1))) ? "" : "." + v.Build.ToString("D1")) +
                                ((v.Revision == 0 || v.Revision == -1 ? "" : "." + v.Revision.ToString("D2")));

                try
                { 
                // If isFinal is false, the build name and a pre-release warning are appended and
                // IsReleaseBuild is cleared. If isFinal or build is missing, the exception is
                // swallowed, the plain version is kept and IsReleaseBuild stays as it was.
                if ( !Misc.BoolFromString( n.Attributes[@"isFinal"].Value ) )
                {
                    retVal += @" /" + n.Attributes[@"build"].Value + " - PRE-RELEASE. NOT FOR PRODUCTION!";
                    IsReleaseBuild = false;
                }
                else
                    IsReleaseBuild = true;
                }
                catch { }

                return (retVal);
        }

        public static string GetFormattedSystemVersion(string vs)
        {
            string v = vs;

            try
            {
                Version vrs = new Version(vs);
                v = vrs.Major.ToString() + "." +
                                vrs.Minor.ToString() +
                                "." + vrs.Build.ToString() + (vrs.Revision == 0 || vrs.Revision == -1 ? "" : "." + vrs.Revision.ToString("D2"));
            }
            catch
            { }
            return (v);
        }

        #endregion

        #region Common Dialogs

        public static Dictionary<string, ConnectionStringSettings> DatabaseConnectionSettings { get; set; }

        #endregion

        #region Misc

        public static System.Drawing.Color GetColor(string colorVal, string defaultColor)
        {
            // colorVal names a setting and defaultColor is used when it is unset. Three formats
            // are accepted: "#RRGGBB" HTML notation, "r,g,b" decimals such as "255,128,0", or a
            // known color name.
            string val = GetAppSetting<string>(colorVal, defaultColor);
            if (!val.Contains(","))
            {
                if (val.StartsWith("#"))
                    return (System.Drawing.ColorTranslator.FromHtml(val));
                else
                    return (System.Drawing.Color.FromName(val));
            }
            else
            {
                string[] vals = val.Split(',');
                // Only the first three comma parts are used; fewer than three throw, and
                // non-numeric parts fail in Convert.ToInt32.
                return (System.Drawing.Color.FromArgb(Convert.ToInt32(vals[0]), Convert.ToInt32(vals[1]), Convert.ToInt32(vals[2])));
            }
        }

        /// <summary>
        /// Cleanup Temp-Dir
        /// </summary>
        public static void CleanupTemp()
        {
            // Defaults to true when the setting is missing or unparseable, and also before
            // ReadConfig, since the generic getter catches the not-initialized exception.
            if (GetAppSetting<bool>("delete_temp_files_when_closing", true))
            {
                // Only files named tmp*.tmp in the user's temp folder qualify, and each is deleted
                // once its last write is more than two days old; files that cannot be read or
                // deleted are skipped silently.
                foreach (var tempFile in Directory.GetFiles(Path.GetTempPath(), "tmp*.tmp"))
                {
                    try
                    {
                        FileInfo tmpFileInf = new FileInfo(tempFile);
                        if (tmpFileInf.LastWriteTime.AddDays(2) < DateTime.Now)
                        {
                            File.Delete(tempFile);
                        }
                    }
                    catch { }
                }
            }
        }

        #endregion

        /// <summary>
        /// Guards only the file write-back in AddAppSetting; in-memory dictionary updates happen
        /// outside the lock.
        /// </summary>
        private static object _lock = new object();
    }
}
