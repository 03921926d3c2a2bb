using System; using System.Collections.Generic; using System.Text; using System.Net; using System.Net.Sockets; using System.Text.RegularExpressions; using System.Security; using System.Security.Cryptography; using System.Security.Cryptography.X509Certificates; using System.Security.Cryptography.Pkcs; using System.Reflection; using System.IO; using System.Configuration;
namespace ProxyAssembly {
    /// <summary>
    /// Proxy settings are held in static fields, so all instances share one configuration and the
    /// last load wins.
    /// </summary>
    public class MyProxy: IWebProxy {
        // PW contains the proxy password if it shall be provided via a secure string
        public static SecureString PW;

        public static string ProxyUrl;
        public static bool IsProxyBypass;
        public static string ProxyUser;
        public static string ProxyPassword;
        public static string ProxyDomain;
        public static bool UseDefaultCredentials;
        public static string ProxyCertStore;

        /// <summary>
        /// Define if application uses the config file or not - below some utility methods
        /// </summary>
        public static bool UseConfig=true;
        private Configuration ConfigSettings;
        public static string LogFile;

        ICredentials IWebProxy.Credentials {
            get {
                Logg("Proxy called for credentials. Returning user" + ProxyUser);
                // Default credentials take precedence over the configured user and password.
                if (UseDefaultCredentials) {
                    return CredentialCache.DefaultNetworkCredentials;
                }
                if (UseConfig) {
                    // The password is decrypted on each request for credentials, so the
                    // certificate stores are searched every time.
                    return new NetworkCredential(ProxyUser, DecryptPassword(ProxyPassword), ProxyDomain);
                } else {
                    return new NetworkCredential(ProxyUser, PW, ProxyDomain);
                }
            }
            // Assigned credentials are ignored; the getter always builds them from the static
            // settings.
            set {
            }
        }

        public Uri GetProxy(Uri destination) {
            Logg("Proxy called for Proxy Url. Requested destination Uri is: " + destination.ToString());
            Logg("Proxy Url:" + ProxyUrl);
            return new Uri(ProxyUrl);
        }

        /// <summary>
        /// Settings are reloaded on every bypass check, so the static fields reflect the file at
        /// the time of the request rather than only at construction.
        /// </summary>
        public bool IsBypassed(Uri host) {
            // see http://stackoverflow.com/questions/4694514/net-web-client-calling-via-dll-doesnt-read-app-config
            // use case of proxy from outside an application: 
            // an application uses an external dll, that uses a webclient in its code
            // after starting the app, the webclient is async with a different underlying thread, thus starting the thread will delay
            // the appconfig is injected - thus the proxy is empty, if only initiated in the constructor
            InitConfig();
            Logg("Proxy called for ByPass check. Bypass:" + IsProxyBypass.ToString());
            return IsProxyBypass;
        }

        private string DecryptPassword(string encrypted) {
            var decrypted = encrypted;
            try {
                if (String.IsNullOrEmpty(encrypted)) return decrypted;
                if (!encrypted.Contains("/!!!/")) return decrypted;
                // The stored value has the form "<base64 CMS envelope>/!!!/<thumbprint>"; the 5
                // skips the marker itself, so "QUJD/!!!/12AB" gives the thumbprint "12AB" and the
                // payload "QUJD".
                var thumbprint = encrypted.Substring(encrypted.IndexOf("/!!!/")+5);
                // no thumbprint? then no encryption
                if (String.IsNullOrEmpty(thumbprint)) return decrypted;
                // remove thumbprint now
                encrypted = encrypted.Substring(0, encrypted.IndexOf("/!!!/"));                
                StoreName storename;
                // if no setting make it My
                if (!Enum.TryParse<StoreName>(ProxyCertStore, out storename)) storename = StoreName.My;
                X509Store store = new X509Store(storename, StoreLocation.LocalMachine);
                store.Open(OpenFlags.OpenExistingOnly);
                    // validOnly is false, so expired or untrusted certificates still match the
                    // thumbprint.
                    var users = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                // if no certificate found in LocalMachine then search in Current User store as fallback for the service user
                if (users.Count == 0) {
                    store.Close(); // close before we open the next store                        
                    Logg("Certificate not found in Local Machine store:" + thumbprint);
                    Logg("... now looking in Current User store");
                    store = new X509Store(storename, StoreLocation.CurrentUser);
                    store.Open(OpenFlags.OpenExistingOnly);
                    users = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                }
                if (users.Count > 0) {
                    EnvelopedCms decoder = new EnvelopedCms();
                    decoder.Decode(Convert.FromBase64String(encrypted));
                    // Decryption needs the private key of one of the matched certificates; without
                    // it an exception is thrown and caught below.
                    decoder.Decrypt(users);
                    decrypted = Encoding.UTF8.GetString(decoder.ContentInfo.Content);
                } else {
                    // certificate with thumbprint not found, the value stays as provided
                    Logg("Certificate not found:" + thumbprint);
                }
                store.Close();
            } catch (Exception ex) {
                Logg("Password decryption failed. Possible reason: A clear text password has been provided?");
                Logg(ex.Message);
            }
            return decrypted;
        }

        private void InitConfig() {
            // open the shared system.config
            // we need ExeConfigurationFileMap to specify the full file path, as the file is in ApplicationData, where 
            // automatically detected .config would be in Local -> thus missing these settings
            ExeConfigurationFileMap cfg = new ExeConfigurationFileMap();
            // direct access to the eValidator settings if used
            if (File.Exists(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "eValidator.txt"))) {
                cfg.ExeConfigFilename = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"ZALVAVIA Life Sciences", @"eValidator", @"system.config");
            } else {
                cfg.ExeConfigFilename = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"ZALVAVIA Life Sciences", @"Automator", @"system.config");
            }
            // ConfigurationUserLevel.None reads only the mapped file, with no per-user overrides.
            ConfigSettings = ConfigurationManager.OpenMappedExeConfiguration(cfg, ConfigurationUserLevel.None);
            
            // log file here, so we can use it for other code (eg certificate loading)
            LogFile = GetAppSetting("proxy_logfile", "");

            // When UseConfig is false, these fields keep whatever the host set, and the password
            // comes from PW instead.
            if (UseConfig) {
                // explicitely in UseConfig
                ProxyUrl = GetAppSetting("proxy_url", "");
                IsProxyBypass = BoolFromString(GetAppSetting("proxy_bypass",  "true"));
                ProxyUser = GetAppSetting("proxy_user", "");
                ProxyPassword = GetAppSetting("proxy_password", "");
                ProxyDomain = GetAppSetting("proxy_domain", "");
                UseDefaultCredentials = BoolFromString(GetAppSetting("proxy_use_default_credentials", "false"));
                ProxyCertStore = GetAppSetting("proxy_password_cert_store", "");
            }

        }

        private void Logg(string text) {
            // Logging stays off until the settings have been loaded with a non-empty
            // proxy_logfile.
            if (!string.IsNullOrEmpty(LogFile)) {
                text = DateTime.Now.ToString() + ":" + text;
                try {
                    // AppendAllLines creates the file if it is missing. Each entry gets the local
                    // time in the current culture's format.
                    File.AppendAllLines(LogFile, new string[] { text });
                } catch {
                    ; // file lock? no logging possible, however we do not want to lock out the application
                }
            }
        }

        private string GetAppSetting(string key, string defaultValue) {
            try {
                // A missing key makes the indexer return null, and the resulting exception yields
                // the default. With no setting, bypass is therefore true and every request goes
                // direct.
                return this.ConfigSettings.AppSettings.Settings[key].Value;
            } catch {
                return defaultValue;
            }
        }

        /// <summary>
        /// Return boolean from object, without dependency to other utility libraries
        /// </summary>
        public static bool BoolFromString(Object o) {
            if (o == null) return false;
            if (o is Boolean) return (bool)o;
            string s = (String)o;
            if (!String.IsNullOrEmpty(s)) {
                // "yes" and "1" become "True", and "no" and "0" become "False". For example "Yes"
                // becomes "yes" and then "True".
                s = s.ToLowerInvariant().Replace("yes", Boolean.TrueString).Replace("1", Boolean.TrueString).Replace("no", Boolean.FalseString).Replace("0", Boolean.FalseString);
            }
            // Anything that is not exactly "true" after the replacements counts as false,
            // including unknown words.
            if (!s.Equals(Boolean.TrueString, StringComparison.InvariantCultureIgnoreCase)) s = Boolean.FalseString;
            return !String.IsNullOrEmpty(s) && (bool)Convert.ChangeType(s, typeof(Boolean));
        }

    }
}
