/*
 * Loads a signed XML licence into a key/value store and answers activation, expiry, licence type
 * and serial-number questions from it. LoadLicense first resets every licence property, then fills
 * the store only after the file exists and XmlHelper.VerifyXmlFile accepts it against the embedded
 * RSA key. A missing file, a failed check or a read error leaves the store empty and IsActivated
 * false. The read-only properties and value getters all work from whatever the most recent
 * LoadLicense stored.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Security;
using System.Xml;
using Common.Logging;
using ZALVAVIA.Automator.Globals;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Why a profile may not be opened with the loaded licence.
    /// </summary>
    public enum ProfileNotLicensedReason
    {
        SerialNumber,
        Extension,
        Unsigned,
        CustomerSigned,
        ProfileId,
        EncryptionKey,
        Region
    }

    /// <summary>
    /// The local licence: system.lic, an XML file of &lt;value key="lickey_..."&gt; entries signed
    /// with the vendor's key. A file that is missing or whose signature does not verify against
    /// that key leaves the licence empty and not activated.
    /// </summary>
    public class Licensing : ILicenseData
    {
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<Licensing>);
        private static ILog Logger => LoggerLazy.Value;

        /// <summary>
        /// The vendor's public key, the one version.xml is verified against.
        /// </summary>
        private const string VendorPublicKey = "<RSAKeyValue><Modulus>" +
            "7RnuOz/IPS9ZW+A3OM1whawjABwas81fKokbQHSZPwL52zZXqxkZjPeykjYV/ZcCzF8A2kTGH56" +
            "L6T0YcAQ5vt4d2nOGUf9JmbAO5IpoF05rrj9g/84r5Hl+B8DSPpy+kKqSIoLm0/pRdxtJrdNJGt7" +
            "BIUIg+QWEeDn4cgy9IH8=" +
            "</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// StringDictionary keys are case-insensitive. LoadLicense replaces this object instead of
        /// clearing it, so a dictionary returned earlier by GetLicenseValues keeps the old values.
        /// </summary>
        private StringDictionary _values = new StringDictionary();

        public Licensing(bool isMockup)
        {
            IsMockup = isMockup;
            // MaxValue means no expiry until a licence supplies a date; LoadLicense restores it on
            // every call.
            ExpirationDate = DateTime.MaxValue;
        }

        public bool IsActivated { get; private set; }

        public DateTime ExpirationDate { get; private set; }

        public string LicenseInfoText { get; set; }

        public string SerialNumber { get; set; }

        public LicenseType LicenseType { get; private set; }

        /// <summary>
        /// Example: activated with yesterday's expiration gives true; a licence that is not
        /// activated gives false whatever the date.
        /// </summary>
        public bool IsExpired => IsActivated && ExpirationDate < DateTime.Now;

        public bool IsMockup { get; set; }

        /// <summary>
        /// SerialNumber is copied from this same key by LoadLicense, so this stays true after a
        /// load with a non-empty serial until SerialNumber is set to something else.
        /// </summary>
        public bool IsSerialNumberMatch => IsActivated && CheckSerialNo(GetLicenseValue(Def.LICKEY_SERIALNUMBER));

        public bool IsFoundationLicenseAvailable => false;

        public bool IsNewFoundationLicense => false;

        public bool IsOldLocalLicenseAvailable { get; private set; }

        public StringDictionary GetLicenseValues()
        {
            return _values;
        }

        /// <summary>
        /// Null when the licence has no such value.
        /// </summary>
        public string GetLicenseValue(string key)
        {
            return _values[key];
        }

        public SecureString GetLicenseValueSecured(string key)
        {
            var value = GetLicenseValue(key);
            if (value == null)
                return null;

            var secured = new SecureString();
            foreach (var c in value)
                secured.AppendChar(c);
            // The copy is made read-only before it is returned, so callers cannot append to it.
            secured.MakeReadOnly();
            return secured;
        }

        public bool CheckSerialNo(string sn)
        {
            // Both sides must be non-empty, and the comparison is ordinal and ignores case, so
            // "ab-12" matches "AB-12".
            return !string.IsNullOrEmpty(sn) && !string.IsNullOrEmpty(SerialNumber) && SerialNumber.Equals(sn, StringComparison.OrdinalIgnoreCase);
        }

        public void LoadLicense(string licenseFile = null)
        {
            // Resetting everything first means any early return below leaves an empty,
            // not-activated licence.
            _values = new StringDictionary();
            IsActivated = false;
            LicenseType = LicenseType.NotSet;
            ExpirationDate = DateTime.MaxValue;

            if (string.IsNullOrEmpty(licenseFile))
                licenseFile = Path.Combine(Config.ConfigPath ?? "", Def.LICENSE_FILE_NAME);

            // This is set from the file's existence alone, before any signature check.
            IsOldLocalLicenseAvailable = File.Exists(licenseFile);
            if (!IsOldLocalLicenseAvailable)
            {
                Logger.Warn(handler => handler("No licence file {0}", licenseFile));
                return;
            }

            try
            {
                if (!XmlHelper.VerifyXmlFile(licenseFile, VendorPublicKey, true, true))
                {
                    Logger.Error(handler => handler("The signature of the licence file {0} is not valid", licenseFile));
                    return;
                }

                var doc = new XmlDocument();
                doc.Load(licenseFile);
                var values = new StringDictionary();
                // Every value element with a key attribute is read, at any depth. A later
                // duplicate key, including one that differs only in case, overwrites the earlier
                // one.
                foreach (XmlNode node in doc.SelectNodes("//value[@key]"))
                    values[node.Attributes["key"].Value] = node.InnerText;

                // The store is swapped in only after the whole file is read, so a parse error
                // leaves it empty.
                _values = values;
                SerialNumber = GetLicenseValue(Def.LICKEY_SERIALNUMBER);
                LicenseInfoText = GetLicenseValue(Def.LICKEY_BRANDINGTEXT);
                // The parse ignores case; a missing or unknown type keeps LicenseType.NotSet.
                if (Enum.TryParse(GetLicenseValue(Def.LICKEY_LICENSETYPE) ?? "", true, out LicenseType type))
                    LicenseType = type;
                // The date is read with the invariant culture; a missing or unreadable date keeps
                // MaxValue, so the licence never expires.
                if (DateTime.TryParse(GetLicenseValue(Def.LICKEY_EXPIRATION), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime expiration))
                    ExpirationDate = expiration;
                // Reached only after every read above, so an exception leaves IsActivated false.
                IsActivated = true;
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so callers must check IsActivated.
                Logger.Error(handler => handler("Could not load the licence file {0}", licenseFile), ex);
            }
        }
    }
}
