/*
 * Builds the per-user configuration file from the shared one under the common application data
 * folder. The constructor points the application configuration at the shared file. SynchUserConfig
 * makes sure a user copy exists, redirects the application configuration to it, and merges the
 * shared file into it. When the Version values differ, the merge inserts new keys and overwrites
 * changed ones unless they are listed for keeping. Whatever the versions, it then pushes the
 * shared serial number, tracking mode, proxy section and a set of locked keys into the user copy.
 * Merge failures are swallowed, so Config.ReadConfig loads the user file in whatever state it
 * reached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ZALVAVIA.Automator.Globals;
using System.Linq;

namespace eValidatorWorkstation
{
    public class StartUp
    {
        /// <summary>
        /// Each new instance repoints the application configuration at the shared file;
        /// SynchUserConfig later redirects it to the user copy.
        /// </summary>
        public StartUp()
        {
            
            string configFile = "system.config";
            
            string commonPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            AppConfig.Change(Path.Combine(commonPath, @"ZALVAVIA Life Sciences\eValidator", configFile));

        }

        public void SynchUserConfig()
        {
            string configFile = "system.config";

            string commonPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Append '\' if necessary
            if (!commonPath.EndsWith(@"\"))
            {
                commonPath += @"\";
            }

            // The custom config path is the same shared folder; the default path is computed only
            // when ConfigPath is still empty.
            Config.ConfigPathCustom = Path.Combine(commonPath, @"ZALVAVIA Life Sciences\eValidator");
            if (string.IsNullOrEmpty(Config.ConfigPath))
            {
                Config.GetDefaultConfigPath();
            }

            // A legacy eValidator.exe.config in the user folder overwrites the user system.config;
            // it is deleted at the end of this method, so this migration normally happens once.
            if (File.Exists(Path.Combine(Config.GetDefaultConfigPathForUser(), "eValidator.exe.config")))
            {
                File.Copy(Path.Combine(Config.GetDefaultConfigPathForUser(), "eValidator.exe.config"),
                   Path.Combine(Config.GetDefaultConfigPathForUser(), configFile), true);
            }

            // A missing user file is seeded from the shared file, creating the user folder first;
            // overwrite is false because the file was just found absent.
            if (File.Exists(Path.Combine(Config.GetDefaultConfigPathForUser(), configFile)) == false)
            {
                if (!Directory.Exists(Config.GetDefaultConfigPathForUser()))
                    Directory.CreateDirectory(Config.GetDefaultConfigPathForUser());

                File.Copy(Path.Combine(Config.ConfigPath, configFile), Path.Combine(Config.GetDefaultConfigPathForUser(), configFile), false);
                
            }

            // From here on the application configuration reads the user copy, even if the merge
            // below fails.
            AppConfig.Change(Path.Combine(Config.GetDefaultConfigPathForUser(), configFile));
            
            try
            {
                // xmlDocumentAdmin holds the shared file and xmlDocument the user file; only the
                // user file is ever saved.
                XmlDocument xmlDocumentAdmin = new XmlDocument();
                XmlDocument xmlDocument = new XmlDocument();

                xmlDocumentAdmin.Load(Path.Combine(Config.ConfigPath, configFile));
                xmlDocument.Load(Path.Combine(Config.GetDefaultConfigPathForUser(), configFile));

                // If the shared file has no Version key, InnerText on the null node throws and the
                // outer catch skips the whole merge.
                const string expVersions = "//appSettings/add[@key='Version']/@value";

                string strVersion = xmlDocumentAdmin.SelectSingleNode(expVersions).InnerText;

                try
                {
                    // Binder and profile come from the shared file; a missing binder key throws
                    // before the profile is read, and the empty catch leaves both as they were.
                    Util.Binder = xmlDocumentAdmin.SelectSingleNode(string.Format("//appSettings/add[@key='{0}']/@value", "binder")).InnerText;
                    Util.Profile = xmlDocumentAdmin.SelectSingleNode(string.Format("//appSettings/add[@key='{0}']/@value", "profile")).InnerText;
                }
                catch
                {

                }

                // Differing Version values mean the shared file was changed, so the user file is
                // brought up to date.
                if (!strVersion.Equals(xmlDocument.SelectSingleNode(expVersions).InnerText))
                {
                    //
                    // different versions
                    //
                    XmlNode xmlDeleteUserConfig = xmlDocumentAdmin.SelectSingleNode("//appSettings/add[@key='delete_user_config']/@value");
                    // With delete_user_config true, the user file is replaced by the shared copy
                    // while its serial number is kept. A non-empty shared serial that differs
                    // still wins, e.g. user "A" and shared "B" give "B", while user "A" and shared
                    // "" keep "A".
                    if (xmlDeleteUserConfig != null && Misc.BoolFromString(xmlDeleteUserConfig.InnerText))
                    {
                        string serialNumberUser = "";
                        string serialNumberAdmin = "";

                        try
                        {
                            serialNumberUser = xmlDocument.SelectSingleNode("//appSettings/add[@key='serial_number']/@value").Value;
                            serialNumberAdmin = xmlDocumentAdmin.SelectSingleNode("//appSettings/add[@key='serial_number']/@value").Value;
                        }
                        catch
                        {
                        }
                                              
                        File.Copy(Path.Combine(Config.ConfigPath, configFile),
                            Path.Combine(Config.GetDefaultConfigPathForUser(),  configFile), true);
                        xmlDocument.Load(Path.Combine(Config.GetDefaultConfigPathForUser(), configFile));

                        xmlDocument.SelectSingleNode("//appSettings/add[@key='serial_number']/@value").Value = serialNumberUser;

                        if (!string.IsNullOrEmpty(serialNumberAdmin) && !serialNumberAdmin.Equals(serialNumberUser))
                        {
                            xmlDocument.SelectSingleNode("//appSettings/add[@key='serial_number']/@value").Value = serialNumberAdmin;
                        }
                    }

                    // keep_user_settings is a comma-separated key list with no trimming, so "a,b"
                    // keeps keys "a" and "b", but "a, b" yields " b", which matches no key.
                    XmlNode xmlKeepUser = xmlDocumentAdmin.SelectSingleNode("//appSettings/add[@key='keep_user_settings']/@value");
                    List<string> keepUser = new List<string>();
                    if (xmlKeepUser != null) keepUser.AddRange(xmlKeepUser.Value.Split(new char[] { ',' }));

                    foreach (XmlNode adminNode in xmlDocumentAdmin.SelectNodes("//appSettings/add"))
                    {
                        XmlNode userNode = xmlDocument.SelectSingleNode(string.Format("//appSettings/add[@key='{0}']",
                                                                       adminNode.Attributes["key"].Value));

                        // ImportNode with deep false still copies an element's attributes, so the
                        // inserted entry carries both key and value.
                        if (userNode == null)
                        {
                            //
                            // new entry --> insert
                            //
                            XmlNode cloneNode = xmlDocument.ImportNode(adminNode, false);
                            xmlDocument.SelectSingleNode("//appSettings").AppendChild(cloneNode);
                        }
                        else if (!string.IsNullOrEmpty(adminNode.Attributes["value"].Value) && !userNode.Attributes["value"].Value.Equals(adminNode.Attributes["value"].Value))
                        {
                            //
                            // changed entry
                            //
                            if (!keepUser.Contains(adminNode.Attributes["key"].Value))
                            {
                                userNode.Attributes["value"].Value = adminNode.Attributes["value"].Value;
                            }
                        }
                    }
                    // persist changes
                    xmlDocument.Save(Path.Combine(Config.GetDefaultConfigPathForUser(), configFile));
                }

                // Runs on every start: a non-empty shared serial number that differs from the
                // user's overwrites it and is saved at once.
                try
                {
                    string serialNumberUser = xmlDocument.SelectSingleNode("//appSettings/add[@key='serial_number']/@value").Value;
                    string serialNumberAdmin = xmlDocumentAdmin.SelectSingleNode("//appSettings/add[@key='serial_number']/@value").Value;

                    if (!string.IsNullOrEmpty(serialNumberAdmin) && !serialNumberAdmin.Equals(serialNumberUser))
                    {
                        xmlDocument.SelectSingleNode("//appSettings/add[@key='serial_number']/@value").Value = serialNumberAdmin;
                        xmlDocument.Save(Path.Combine(Config.GetDefaultConfigPathForUser(), configFile));
                    }
                }
                catch
                {
                }

                // The tracking mode is pushed the same way; a missing key in either file throws
                // and is ignored.
                try
                {
                    string trackingUser = xmlDocument.SelectSingleNode("//appSettings/add[@key='p_ectd_tracking_mode']/@value").Value;
                    string trackingAdmin = xmlDocumentAdmin.SelectSingleNode("//appSettings/add[@key='p_ectd_tracking_mode']/@value").Value;

                    if (!string.IsNullOrEmpty(trackingAdmin) && !trackingAdmin.Equals(trackingUser))
                    {
                        xmlDocument.SelectSingleNode("//appSettings/add[@key='p_ectd_tracking_mode']/@value").Value = trackingAdmin;
                        xmlDocument.Save(Path.Combine(Config.GetDefaultConfigPathForUser(), configFile));
                    }
                }
                catch
                {
                }

                try
                {
                    XmlNode xmlNetworkSettings = xmlDocument.SelectSingleNode("//system.net");
                    // The network section is copied only when the user file has none; if the
                    // shared file also lacks it, ImportNode throws and the catch skips the proxy
                    // copying.
                    if (xmlNetworkSettings == null)
                    {
                        // remove ...
                        XmlNode networkSettings = xmlDocument.SelectSingleNode("//system.net");
                        if (networkSettings != null) networkSettings.ParentNode.RemoveChild(networkSettings);

                        // add entry ...
                        xmlNetworkSettings = xmlDocumentAdmin.SelectSingleNode("//system.net");
                        XmlNode cloneNode = xmlDocument.ImportNode(xmlNetworkSettings, true);
                        xmlDocument.SelectSingleNode("//configuration").AppendChild(cloneNode);
                        xmlDocument.Save(Path.Combine(Config.GetDefaultConfigPathForUser(), configFile));

                        XmlNode xmlCommonProxySettings = xmlDocumentAdmin.SelectSingleNode("//appSettings/add[@key='proxy_common']/@value");
                        // With proxy_common true, the proxy keys are taken from the shared file;
                        // user and password are written only when non-empty, while the other proxy
                        // keys are always overwritten.
                        bool bCommonProxySettings = xmlCommonProxySettings != null && Misc.BoolFromString(xmlCommonProxySettings.Value);

                        if (bCommonProxySettings)
                        {
                            string proxyUser = xmlDocument.SelectSingleNode("//appSettings/add[@key='proxy_user']/@value").Value;
                            string proxyPass = xmlDocumentAdmin.SelectSingleNode("//appSettings/add[@key='proxy_password']/@value").Value;

                            if (!string.IsNullOrEmpty(proxyUser)) xmlDocument.SelectSingleNode("//appSettings/add[@key='proxy_user']/@value").Value = proxyUser;
                            if (!string.IsNullOrEmpty(proxyPass)) xmlDocument.SelectSingleNode("//appSettings/add[@key='proxy_password']/@value").Value = proxyPass;

                            xmlDocument.SelectSingleNode("//appSettings/add[@key='proxy_encrypt_password']/@value").Value = xmlDocumentAdmin.SelectSingleNode("//appSettings/add[@key='proxy_encrypt_password']/@value").Value;
                            xmlDocument.SelectSingleNode("//appSettings/add[@key='proxy_url']/@value").Value = xmlDocumentAdmin.SelectSingleNode("//appSettings/add[@key='proxy_url']/@value").Value;
                            xmlDocument.SelectSingleNode("//appSettings/add[@key='proxy_domain']/@value").Value = xmlDocumentAdmin.SelectSingleNode("//appSettings/add[@key='proxy_domain']/@value").Value;
                            xmlDocument.SelectSingleNode("//appSettings/add[@key='proxy_bypass']/@value").Value = xmlDocumentAdmin.SelectSingleNode("//appSettings/add[@key='proxy_bypass']/@value").Value;
                            xmlDocument.SelectSingleNode("//appSettings/add[@key='proxy_show_dialog_on_start']/@value").Value = xmlDocumentAdmin.SelectSingleNode("//appSettings/add[@key='proxy_show_dialog_on_start']/@value").Value;
                            xmlDocument.SelectSingleNode("//appSettings/add[@key='proxy_use_default_credentials']/@value").Value = xmlDocumentAdmin.SelectSingleNode("//appSettings/add[@key='proxy_use_default_credentials']/@value").Value;
                            xmlDocument.SelectSingleNode("//appSettings/add[@key='proxy_password_cert_store']/@value").Value = xmlDocumentAdmin.SelectSingleNode("//appSettings/add[@key='proxy_password_cert_store']/@value").Value;

                            xmlDocument.Save(Path.Combine(Config.GetDefaultConfigPathForUser(), configFile));
                        }
                    }
                }
                catch
                {
                }

                XmlNode xmlAppSettings = xmlDocument.SelectSingleNode("//appSettings");
                bool bSaveSettings = false;
                // Locked keys are always forced to the shared value, whatever the version. The
                // list holds these fixed keys plus every shared key beginning with "r_" or "p_"
                // except r_use_new_reporting, e.g. p_ectd_tracking_mode.
                List<string> exclusionList = new List<string>{
                    "configuration_update_mode",
                    "update_server_url",
                    "profile_package_update_location",
                    "allowed_browsers",
                    "activate_license_url",
                    "internal_access_token",
                };
                exclusionList.AddRange(from XmlNode settingKeyNode in xmlDocumentAdmin.SelectNodes("//appSettings/add/@key")
                    let settingKey = settingKeyNode.Value
                    where (settingKey.StartsWith("r_") || settingKey.StartsWith("p_")) && !settingKey.Equals("r_use_new_reporting")
                    select settingKey);

                foreach (string expSetting in exclusionList)
                {
                    string strXPathExpression = "//appSettings/add[@key='" + expSetting + "']/@value";
                    XmlNode xmlSetting = xmlDocumentAdmin.SelectSingleNode(strXPathExpression);
                    // Locked keys absent from the shared file are left alone in the user file.
                    if (xmlSetting == null)
                    {
                        continue;
                    }

                    XmlNode existingSetting = xmlDocument.SelectSingleNode(strXPathExpression);
                    // A locked key missing from the user file is added as a new add element with
                    // the shared key and value.
                    if (existingSetting == null)
                    {
                        XmlNode xmlSettingEntry = xmlDocument.CreateNode(XmlNodeType.Element, "add", null);
                        XmlAttribute xmlSettingKey = xmlDocument.CreateAttribute("key");
                        xmlSettingKey.Value = expSetting;
                        xmlSettingEntry.Attributes.Append(xmlSettingKey);
                        XmlAttribute xmlSettingValue = xmlDocument.CreateAttribute("value");
                        xmlSettingValue.Value = xmlSetting.Value;
                        xmlSettingEntry.Attributes.Append(xmlSettingValue);

                        xmlAppSettings.AppendChild(xmlSettingEntry);
                        bSaveSettings = true;
                        continue;
                    }

                    // Only real differences mark the file for saving, so an unchanged user file is
                    // not rewritten.
                    if (!xmlSetting.Value.Equals(existingSetting.Value))
                    {
                        existingSetting.Value = xmlSetting.Value;
                        bSaveSettings = true;
                    }
                }

                // Everything in the locked-key pass is saved at once, after the loop.
                if (bSaveSettings)
                {
                    xmlDocument.Save(Path.Combine(Config.GetDefaultConfigPathForUser(), configFile));
                }

            }
            catch
            {
            }

            // The user file is read whether or not the merge above succeeded.
            Config.ReadConfig(Path.Combine(Config.GetDefaultConfigPathForUser(), configFile));

            // The legacy file path is derived by swapping the file name; the file is deleted after
            // its contents were copied above, and a failed delete is ignored.
            string configPathOld = Path.Combine(Config.GetDefaultConfigPathForUser(), configFile).Replace("system.config", "evalidator.exe.config");
            if (File.Exists(configPathOld))
            {
                try
                {
                    File.Delete(configPathOld);
                }
                catch
                {
                }
            }
        }
    }
}
