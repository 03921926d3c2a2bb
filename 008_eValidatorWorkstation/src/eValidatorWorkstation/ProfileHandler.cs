/*
 * Wraps one EngineContainer so the workstation can load a validation profile, edit and save it,
 * walk its workflow tree, and run validation and reporting. LoadProfile calls Initialize on first
 * use. Initialize creates the container, tries to load the license once per process and reads the
 * picture map. Most other members forward to the container's ProfileData, RuntimeData or
 * ProfileDataExport, so LoadProfile has to run before them. Edits made through
 * ChangeActivitySeverity, DisableEnableItem and SetProfileVariable record each key's original
 * value and drop the record when the value returns to it; IsDirty reads those records plus forced
 * flags. Custom profile settings live in a separate per-user XML file, which LoadProfile merges or
 * creates and Save can write on its own.
 */
using Common.Logging;
using eValidatorWorkstation.Properties;
using ZALVAVIA.Automator;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using ZALVAVIA.Automator.Globals;
using Globals = ZALVAVIA.Automator.Globals;
namespace eValidatorWorkstation {
    public class ProfileHandler : IDisposable {
        /// <summary>
        /// The logger is created on the first read of the Logger property, not when the type loads.
        /// </summary>
        private static readonly Lazy<Common.Logging.ILog> LoggerLazy = new Lazy<Common.Logging.ILog>(LogManager.GetLogger<ProfileHandler>);
        /// <summary>
        /// Shared by all instances. It is set only after LoadLicense returns without throwing, so a
        /// failed load is tried again by the next instance's Initialize.
        /// </summary>
        private static bool _licenseLoaded = false;

        /// <summary>
        /// A fresh GUID with the dashes removed, which gives 32 hex characters, passed to the
        /// container as its listener id.
        /// </summary>
        public string ContainerListenerId;
        /// <summary>
        /// Picture map read from Profiles\pics.xml. LoadProfile also uses null here to mean that
        /// Initialize has not yet run.
        /// </summary>
        private XmlDocument _flags;
        private EngineContainer Container;
        /// <summary>
        /// Enabled state of each item before its first tracked change, keyed by GUID. An entry is
        /// removed when the item returns to that state.
        /// </summary>
        private Dictionary<string, bool> _itemsEnabledDisabledOrg;
        /// <summary>
        /// Severity of each activity before its first tracked change, keyed by GUID. An entry is
        /// removed when the severity returns to that value.
        /// </summary>
        private Dictionary<string, int> _rulesSeverityOrg;
        /// <summary>
        /// String value of each profile setting before its first tracked change. An entry is
        /// removed when the value returns to it.
        /// </summary>
        private Dictionary<string, string> _settingsOrg;
        /// <summary>
        /// Custom settings of the loaded profile. Each LoadProfile replaces this with a new
        /// document, which stays empty when the profile has no custom settings.
        /// </summary>
        public XmlDocument ProfileParameters;
        /// <summary>
        /// Set by SetDirty(false) and cleared by ResetDirty(false). It marks the profile changed
        /// even when no tracked edit is pending.
        /// </summary>
        private bool _forcedDirty;
        /// <summary>
        /// Set by SetDirty(true) and cleared by ResetDirty(true). It is read only by
        /// IsDirtyCustomSettings.
        /// </summary>
        private bool _forcedDirtyCustomSetting;

        private static Common.Logging.ILog Logger {
            get { return LoggerLazy.Value; }
        }

        /// <summary>
        /// Builds the container under the configured config path, then tries the license and the
        /// picture map; a failure in either is swallowed.
        /// </summary>
        private void Initialize() {
            this.Container = new EngineContainer();

            this.ContainerListenerId = Guid.NewGuid().ToString().Replace("-", "");
            this.Container.Initialize(Globals.Config.ConfigPath, ContainerListenerId);
            if(!_licenseLoaded) {
                try {
                    EngineContainer.LicenseData.LoadLicense(Path.Combine(Globals.Config.ConfigPath, "system.lic"));
                    _licenseLoaded = true;
                } catch {

                }
            }
            // _flags is assigned before Load, so a missing or bad pics.xml leaves an empty
            // document. Initialize is then not repeated, and GetPicture's lookups find nothing.
            try {
                _flags = new XmlDocument();
                _flags.Load(Path.Combine(Globals.Config.ConfigPath, "Profiles\\pics.xml"));
            } catch {
            }
        }

        /// <summary>
        /// Loads the profile into the container, resets change tracking, then loads the custom
        /// settings from CustomData and syncs them with the per-user parameter file. Errors in the
        /// custom-settings part are logged, and the method returns true in every case where it
        /// returns.
        /// </summary>
        public bool LoadProfile(string profilePath) {
            if(_flags == null)
                Initialize();
            if(_settingsOrg == null)
                _settingsOrg = new Dictionary<string, string>();
            if(_rulesSeverityOrg == null)
                _rulesSeverityOrg = new Dictionary<string, int>();
            if(_itemsEnabledDisabledOrg == null)
                _itemsEnabledDisabledOrg = new Dictionary<string, bool>();
            
            // A newly loaded profile starts with no tracked edits. The forced dirty flags are not
            // touched here.
            _settingsOrg.Clear();
            _rulesSeverityOrg.Clear();
            _itemsEnabledDisabledOrg.Clear();

            // The profile has to be in ProfileData before CustomData, Settings and FullName are
            // read below.
            this.Container.SetupValidationProfile(profilePath, Util.Culture);

            
            this.ProfileParameters = new XmlDocument();
            //load the custom profile settings
            if(!string.IsNullOrEmpty(this.Container.ProfileData.CustomData) && this.Container.ProfileData.CustomData.Contains("custom_profile_settings")) {
                try {
                    this.ProfileParameters.LoadXml(this.Container.ProfileData.CustomData);
                    string file = "";
                    // This relative path is evaluated from the document node, so it matches only
                    // when the root element is custom_profile_settings.
                    XmlNode nfile = ProfileParameters.SelectSingleNode("custom_profile_settings/@file");
                    if( nfile != null ) {
                        file = nfile.Value;
                        // Sets p_profile_name to the profile file name without its extension. For
                        // example, a FullName ending in Std.xml gives "Std", whether or not the
                        // profile already had that setting.
                        if(!this.Container.ProfileData.Settings.ContainsKey("p_profile_name")) {
                            this.Container.ProfileData.Settings.Add("p_profile_name", new ProfileSetting(LicenseLevel.Default, System.IO.Path.GetFileNameWithoutExtension(this.Container.ProfileData.FullName)));
                        } else { //existing profiles which define their own p_profile_name profile setting, override it by the saved profile name
                            this.Container.ProfileData.Settings["p_profile_name"].Value = System.IO.Path.GetFileNameWithoutExtension(this.Container.ProfileData.FullName);
                        }
                        // Resolves runtime variables in the path, then moves any path under the
                        // shared program data folder into the per-user config folder.
                        file = Container.RuntimeData.ResolveVariables(file, false);
                        //replace any reference to the Program data folder with the user specific application data folder
                        string programDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZALVAVIA Life Sciences\\eValidator\\");
                        file = file.Replace(programDataPath, Globals.Config.GetDefaultConfigPathForUser());
                        // Creates the per-user ProfileParameters folder, so the Move or Save below
                        // and the merge stylesheet copy have somewhere to write.
                        if(!Directory.Exists(Path.Combine(Config.GetDefaultConfigPathForUser(), "Repositories\\ProfileParameters")))
                            Directory.CreateDirectory(Path.Combine(Config.GetDefaultConfigPathForUser(), "Repositories\\ProfileParameters"));
                        if(File.Exists(file)) {
                            XmlDocument xPersistentData = new XmlDocument();
                            xPersistentData.Load(file);
                            // If the stored file's version attribute differs from the one in
                            // CustomData, the file is renamed with an "_old" suffix. The merge
                            // then writes a new file at the original path, and that file is
                            // reloaded. A missing version attribute throws here, and the catch
                            // below logs it.
                            string pd_version = xPersistentData.SelectSingleNode("//custom_profile_settings/@version").Value;
                            if(!pd_version.Equals(this.ProfileParameters.SelectSingleNode("//custom_profile_settings/@version").Value)) {
                                if(File.Exists(file + "_old"))
                                    File.Delete(file + "_old");
                                // Any earlier "_old" file is deleted first, because File.Move
                                // throws when the target exists.
                                File.Move(file, file + "_old");
                                // Only the file name, for example "params.xml_old", goes to the
                                // stylesheet, not its folder.
                                MergeParameters(Path.GetFileName(file + "_old"), file, this.ProfileParameters);
                            }
                            // Loading the per-user file over the CustomData defaults makes the
                            // values saved by the user win.
                            this.ProfileParameters.Load(file);
                        } else {
                            // On the first load, the defaults from CustomData are written out as
                            // the per-user file.
                            this.ProfileParameters.Save(file);
                        }
                    }
                } catch(Exception e) {
                    Logger.Error(e.Message, e);
                }
            }
            return true;
        }

        /// <summary>
        /// Runs the per-user merge.xsl over the current defaults, passing the previous file's name
        /// as a parameter, and writes the result as UTF-8 to currentFileName.
        /// </summary>
        private void MergeParameters(string prevFileName, string currentFileName, XmlDocument xCurrent) {

            // The resolver uses the process's default credentials when the stylesheet loads
            // includes or documents.
            XmlUrlResolver xUrl = new XmlUrlResolver();
            xUrl.Credentials = System.Net.CredentialCache.DefaultCredentials;
            // XsltSettings(true, false) turns on the document() function and turns off embedded
            // script; the next line sets the document flag again.
            XsltSettings settings = new XsltSettings(true, false);
            settings.EnableDocumentFunction = true;

            XslCompiledTransform xsl = new XslCompiledTransform();
            string mergeXsl = Path.Combine(Config.GetDefaultConfigPathForUser(), "Repositories\\ProfileParameters\\merge.xsl");
            // The stylesheet is copied from the shared program data folder each time and
            // overwrites the per-user copy. If the source is missing this throws, and
            // LoadProfile's catch logs it.
            File.Copy(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZALVAVIA Life Sciences\\eValidator\\Repositories\\ProfileParameters\\merge.xsl"), 
            Path.Combine(Config.GetDefaultConfigPathForUser(), "Repositories\\ProfileParameters\\merge.xsl"), true);
            if(!string.IsNullOrEmpty(mergeXsl)) {
                xsl.Load(mergeXsl, settings, xUrl);
            }
            XsltArgumentList xParams = new XsltArgumentList();
            // The parameter has an empty namespace, so the stylesheet must declare
            // previous_params_file with no prefix.
            xParams.AddParam("previous_params_file", "", prevFileName);

            // The stylesheet's own output settings are cloned so that only the encoding is forced
            // to UTF-8.
            var settings2 = xsl.OutputSettings.Clone();
            settings2.Encoding = Encoding.UTF8;
            MemoryStream ostream = new MemoryStream();
            XmlWriter writer = null;
            writer = XmlWriter.Create(ostream, settings2);
            xsl.Transform(xCurrent, xParams, writer);
            // The stream is rewound after the transform so that ReadToEnd returns everything
            // written.
            ostream.Seek(0, SeekOrigin.Begin);
            System.IO.File.WriteAllText(currentFileName, new StreamReader(ostream).ReadToEnd(), settings2.Encoding);
            ostream.Close();

        }





        public void SaveProfile(bool isTemp, string path = null) {
        }



        /// <summary>
        /// Depth-first search by exact name, descending only into groups and loops. It returns the
        /// first match in pre-order, or null.
        /// </summary>
        private WorkflowItem GetGroup(string name, WorkflowCompositeItem composite) {
            foreach(WorkflowItem child in Container.ProfileData.GetCompositeChildren(composite)) {
                if(child.Name.Equals(name))
                    return child;
                if(child is WorkflowGroup || child is WorkflowLoop) {
                    WorkflowItem check = GetGroup(name, child as WorkflowCompositeItem);
                    if(check != null)
                        return check;
                }
            }
            return null;
        }

        /// <summary>
        /// The iterator is deferred, so nothing is read until the caller enumerates. The foreach
        /// casts each root item to WorkflowGroup.
        /// </summary>
        public IEnumerable<WorkflowCompositeItem> GetRootGroups() {
            foreach(WorkflowGroup group in Container.ProfileData.GetRootGroups()) {
                yield return group;
            }
        }

        public IEnumerable<IWorkflowItem> GetCompositeChildren(IWorkflowCompositeItem c) {
            return Container.ProfileData.GetCompositeChildren(c);
        }

        /// <summary>
        /// Returns the GUID of the first composite, depth-first, that has an activity as a direct
        /// child. For example, if root A is disabled and root B holds group C, which holds an
        /// activity, the result is C's GUID. A null root starts from the root groups; null means
        /// nothing qualifies.
        /// </summary>
        public string GetFirstGroupWithActivities(IWorkflowItem root) {
            if(root == null) {
                foreach(IWorkflowCompositeItem group in GetRootGroups()) {
                    // A root group that is itself an activity is returned as is, before any
                    // visibility check.
                    if(group as IWorkflowActivity != null)
                        return group.GUID;
                    string result = GetFirstGroupWithActivities(group);
                    if(result != null)
                        return result;
                }
            } else {
                // Items that are hidden, disabled or not composite return null, which prunes their
                // whole subtree.
                if(root is IWorkflowCompositeItem && root.IsVisible && root.IsEnabled) {
                    foreach(var child in Container.ProfileData.GetCompositeChildren(root as IWorkflowCompositeItem)) {
                        if(child as IWorkflowActivity != null)
                            return root.GUID;
                        string result = GetFirstGroupWithActivities(child);
                        if(result != null)
                            return result;
                    }
                }
            }
            return null;
        }



        /// <summary>
        /// Picks a picture name and loads it, first as an embedded resource and then from the
        /// Profiles folder. Any failure gives null, but the chosen name is still stored back on the
        /// profile.
        /// </summary>
        public object GetPicture() {
            object retVal = null;
            string pic = Container.ProfileData.Picture;
            try {
                string fn = Path.GetFileName(Container.ProfileData.FullName);
                if(string.IsNullOrEmpty(pic)) {
                    // Every entry is checked, so when several profile prefixes match the file name
                    // case-insensitively, the last one wins. For example, GMP_Std.xml matches
                    // profile="GMP".
                    foreach(XmlNode xPic in _flags.SelectNodes("//picture")) {
                        if(fn.StartsWith(xPic.Attributes["profile"].Value, StringComparison.InvariantCultureIgnoreCase)) {
                            pic = xPic.Attributes["name"].Value;
                        }
                    }
                    // The entry whose profile is "other" is the fallback; if it is missing, the
                    // Value access throws and the outer catch returns null.
                    if(string.IsNullOrEmpty(pic))
                        pic = _flags.SelectSingleNode("//picture[@profile='other']/@name").Value;
                }
                #region hack needed to get rid of the problem that due to the new build system, after resource build an embedded resource doesn't seem to load
                //first try to get the resource from the embedded resource and only if it fails try the image file
                try {
                    // The resource is looked up by the name without its extension, so "gmp.png"
                    // looks for "gmp".
                    retVal = Resources.ResourceManager.GetObject(Path.GetFileNameWithoutExtension(pic));
                } catch {
                }

                if(retVal == null) {
                    retVal = Image.FromFile(Path.Combine(Globals.Config.ConfigPath, "Profiles\\" + pic));
                }
                #endregion
            } catch {
            }
            // Storing the name lets the next call skip the map lookup.
            Container.ProfileData.Picture = pic;
            return retVal;
        }

        public List<Severity> GetSeverities() {
            return Container.ProfileData.Severities;
        }

        public Severity GetSeverity(int sev) {
            return Container.ProfileData.GetSeverity(sev);
        }

        public Severity GetSeverity(string name) {
            return Container.ProfileData.GetSeverity(name);
        }

        public WorkflowItem GetItem(string guid) {
            return Container.ProfileData.GetItem(guid);
        }


        public ActivityResults GetActivityResults(string guid) {
            return Container.RuntimeData.Reporting.GetActivityResults(guid);
        }

        /// <summary>
        /// Example: severity 2 changed to 3 records 2; a later change back to 2 removes the record,
        /// so this activity no longer counts toward IsDirty. With trackChanges false, the records
        /// are not touched.
        /// </summary>
        public void ChangeActivitySeverity(string guid, int sev, bool trackChanges = true) {
            if(trackChanges && !_rulesSeverityOrg.ContainsKey(guid)) {
                _rulesSeverityOrg.Add(guid, Container.ProfileData.GetActivity(guid).Severity);
            }
            Container.ProfileData.GetActivity(guid).Severity = sev;
            // The indexer is safe here because, when tracking, the key was added above if it was
            // absent.
            if(trackChanges && _rulesSeverityOrg[guid].Equals(sev)) {
                _rulesSeverityOrg.Remove(guid);
            }
        }



        /// <summary>
        /// Sets the item's enabled state, or flips it when isToggle is true, with the same
        /// restore-aware tracking as ChangeActivitySeverity. It returns the new state, or false for
        /// an unknown GUID.
        /// </summary>
        public bool DisableEnableItem(string guid, bool isEnable, bool isToggle, bool trackChanges = true) {
            WorkflowItem item = GetItem(guid);
            if(item != null) {
                if(trackChanges && !_itemsEnabledDisabledOrg.ContainsKey(guid)) {
                    _itemsEnabledDisabledOrg.Add(guid, item.IsEnabled);
                }
                item.IsEnabled = isToggle ? !item.IsEnabled : isEnable;
                if(trackChanges && _itemsEnabledDisabledOrg[guid].Equals(item.IsEnabled)) {
                    _itemsEnabledDisabledOrg.Remove(guid);
                }
            }
            return item != null && item.IsEnabled;
        }

        public void RequestProfileReport(string reportPath, bool isExtendedReport, bool includeDisabledSections) {
            Container.ProfileDataExport.GetProfileReport(reportPath, isExtendedReport, includeDisabledSections);
        }

        public string GetDefaultColor() {
            return Container.ProfileData.DefaultColor;
        }

        public string GetFormat() {
            return Container.ProfileDataExport.Format;
        }

        public void Reset() {
            Container.Reset();
        }

        public void SetupApplication(string applicationPath, string sequence, string reportPath, string reportFormat) {
            Container.SetupApplication(applicationPath, sequence, reportPath, reportFormat);
        }

        public void SetRuntimeVariable(string key, object value) {
            Container.RuntimeData.Set<object>(key, value);
        }

        public T GetRuntimeVariable<T>(string key, T defaultValue) {
            return Container.RuntimeData.Get<T>(key, defaultValue);
        }

        /// <summary>
        /// Only string values are tracked, so changing a non-string setting does not mark the
        /// profile dirty. A key that does not exist yet is added with the Default license level and
        /// is not tracked.
        /// </summary>
        public void SetProfileVariable(string key, object value, bool ignoreLicense, bool trackChanges) {
            if(Container.ProfileData.Settings.ContainsKey(key)) {
                if(((int) Container.ProfileData.Settings[key].LicenseLevel) > (int) Util.LicenseLevel && !ignoreLicense) {
                }
                if(trackChanges && (value is string) && !_settingsOrg.ContainsKey(key)) {
                    _settingsOrg.Add(key, Container.ProfileData.Settings[key].Value as string);
                }
                Container.ProfileData.Settings[key].Value = value;
                // string.Equals also matches when the recorded original was null and the new value
                // is null.
                if(trackChanges && (value is string) && string.Equals(_settingsOrg[key], value as string)) {
                    _settingsOrg.Remove(key);
                }
            } else {
                Container.ProfileData.Settings.Add(key, new ProfileSetting(LicenseLevel.Default, value));
            }
        }

        public T GetProfileVariable<T>(string key, T defaultValue) {
            return Container.ProfileData.Get<T>(key, defaultValue);
        }

        public void SetActionParameter(string ruleGUID, int implIndex, string paramName, object value) {
            Container.ProfileData.SetActionParam(ruleGUID, implIndex, paramName, value, false);
        }

        public void RunValidation() {
            Container.RunValidation(false);
        }

        public string GetReportPath() {
            return Container.RuntimeData.Reporting.GetReportPath();
        }

        public void FinalizeReport(string[] options) {
            Container.RuntimeData.Reporting.FinalizeReport(options);
        }

        public Dictionary<string, BackboneDefinition> GetDefinedBackbones() {
            return Container.ProfileDataExport.BackboneDefinitions;
        }

        public void StopServiceHost() {
        }

        public string GetMainReportFilePath() {
            return Container.RuntimeData.Reporting.GetMainReportFilePath();
        }

        public string GetMainXmlReportFileName() {
            return Container.RuntimeData.Reporting.GetMainXmlReportFileName();
        }

        /// <summary>
        /// Replaces any earlier worker on the container. GetWorkflowWorker returns the one created
        /// last, or whatever the container held before the first call.
        /// </summary>
        public WorkflowBackgroundWorker CreateWorkflowWorker() {
            Container.WorkflowWorker = new WorkflowBackgroundWorker(Container);
            return Container.WorkflowWorker;
        }

        public WorkflowBackgroundWorker GetWorkflowWorker() {
            return Container.WorkflowWorker;
        }

        public void AbortWorker() {
            Container.AbortWorker();
        }


        /// <summary>
        /// With saveCustomSettingsOnly, only the custom settings are written to their resolved
        /// per-user file, and the method returns without saving the profile. Otherwise the profile
        /// is saved, and encrypted profiles are saved through a plain write that is encrypted
        /// afterwards.
        /// </summary>
        public void Save(string path, bool updateResources, bool switchToSavedProfile, bool saveCustomSettingsOnly) {
            #region save custom settings
            if (saveCustomSettingsOnly) {
                string file = "";
                XmlNode nfile = ProfileParameters.SelectSingleNode("custom_profile_settings/@file");
                // When the custom settings have no file attribute, for example because the profile
                // had none, nothing is written.
                if( nfile != null ) {
                    file = nfile.Value;
                    file = Container.RuntimeData.ResolveVariables(file, false);
                    // Replace any reference to the Program data folder with the user specific application data folder
                    string programDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZALVAVIA Life Sciences\\eValidator\\");
                    file = file.Replace(programDataPath, Globals.Config.GetDefaultConfigPathForUser());
                    if(!Directory.Exists(Path.Combine(Config.GetDefaultConfigPathForUser(), "Repositories\\ProfileParameters")))
                        Directory.CreateDirectory(Path.Combine(Config.GetDefaultConfigPathForUser(), "Repositories\\ProfileParameters"));
                    ProfileParameters.Save(file);
                }
                return;
            }
            #endregion

            // Before saving, the key container text is read from the license. When it is a keys
            // document, the AESKeyValue of the entry with id key1 becomes the static
            // KeyContainerXml.
            if(Container.ProfileData.IsEncrypted) {
                string kcx = EncryptDecrypt_KeyBased.SecureStringToString(EngineContainer.LicenseData.GetLicenseValueSecured("lickey_secured_key_container"));
                if(kcx.StartsWith("<keys>")) {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(kcx);
                    EncryptDecrypt_KeyBased.KeyContainerXml = EncryptDecrypt_KeyBased.StringToSecureString(doc.SelectSingleNode(string.Format("//key[@id='{0}']/AESKeyValue", "key1")).InnerText);
                } else 
                    EncryptDecrypt_KeyBased.KeyContainerXml = EncryptDecrypt_KeyBased.StringToSecureString(kcx);

                if(!string.IsNullOrEmpty(kcx)) {
                    // IsEncrypted is cleared so SaveProfile writes plain XML. It is set back both
                    // on success and before rethrowing.
                    Container.ProfileData.IsEncrypted = false;
                    try {
                        Container.ProfileData.SaveProfile(path, updateResources, switchToSavedProfile);
                    } catch { Container.ProfileData.IsEncrypted = true; throw; }
                    Container.ProfileData.IsEncrypted = true;

                    // The plain file just written is reloaded, its //profile node is passed to
                    // Encrypt_AES, and the result is saved over the same path.
                    XmlDocument xner = new XmlDocument();
                    xner.Load(path);
                    EncryptDecrypt_KeyBased.Encrypt_AES(xner, "//profile", true);
                    xner.Save(path);
                } else {
                    Container.ProfileData.SaveProfile(path, updateResources, switchToSavedProfile);
                }
            } else {
                Container.ProfileData.SaveProfile(path, updateResources, switchToSavedProfile);
            }
        }


        public void SaveReport() {
            Container.RuntimeData.Reporting.Save();
        }

        public void AddReportContext(string item, string value) {
            Container.RuntimeData.Reporting.AddContext(item, value);
        }

        public bool IsEncrypted() {
            return Container.ProfileData.IsEncrypted;
        }

        public bool IsProtected() {
            return Container.ProfileData.IsProtected;
        }

        public string GetProfileName() {
            return Container.ProfileData.Name;
        }

        public void SetProfileName(string newName) {
            Container.ProfileData.Name = newName;
            // The rename also goes through SetProfileVariable with tracking, so it counts toward
            // IsDirty until the name is set back.
            SetProfileVariable("p_name", newName, true, true);
            
        }

        public bool CanChangeProfileName() {
            // The name can change only when the profile is not protected and the localization
            // lookup for its file name falls back to "?".
            return !IsProtected() && Globals.I18N.L10NEx(Path.GetFileName(Container.ProfileData.FullName), "?").Equals("?");
        }

        public void SetDirty(bool isCustomSetting) {
            if(isCustomSetting) {
                _forcedDirtyCustomSetting = true;
            } else {
                _forcedDirty = true;
            }
        }

        /// <summary>
        /// Forced custom-setting changes are not included; IsDirtyCustomSettings reports those.
        /// </summary>
        public bool IsDirty() {
            return _itemsEnabledDisabledOrg.Count > 0 || _rulesSeverityOrg.Count > 0 || _settingsOrg.Count > 0 || _forcedDirty;
        }

        public bool IsDirtyCustomSettings() {
            return _forcedDirtyCustomSetting;
        }

        /// <summary>
        /// false clears all tracked edits and the forced profile flag; true clears only the
        /// custom-settings flag.
        /// </summary>
        public void ResetDirty(bool isProfileSettings) {
            if(!isProfileSettings) {
                _itemsEnabledDisabledOrg.Clear();
                _rulesSeverityOrg.Clear();
                _settingsOrg.Clear();

                _forcedDirty = false;
            } else {
                _forcedDirtyCustomSetting = false;
            }
        }

        public void Dispose() {
            // Container is null when no profile was ever loaded, hence the null-conditional call.
            Container?.Dispose();
        }
    }
}
