using System;
using System.Collections.Specialized;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Idea behind the interface is that it's possible to get license data withou concrete license class - using IoC, e.g. Jira Automator license data class.
    /// </summary>
    public interface ILicenseData
    {
        /// <summary>
        /// A licence can be loaded but not activated; check both this flag and IsExpired.
        /// </summary>
        bool IsActivated { get; }
        DateTime ExpirationDate { get; }
        string LicenseInfoText { get; set; }
        string SerialNumber { get; set; }
        LicenseType LicenseType { get; }
        bool IsExpired { get; }
        bool IsMockup { get; set; }
        StringDictionary GetLicenseValues();
        string GetLicenseValue(string key);
        System.Security.SecureString GetLicenseValueSecured(string key);
        bool CheckSerialNo(string sn);
        /// <summary>
        /// With a null path the implementation picks the licence file itself.
        /// </summary>
        void LoadLicense(string licenseFile = null);
        bool IsSerialNumberMatch { get; }
        bool IsFoundationLicenseAvailable { get; }
        bool IsNewFoundationLicense { get; }
        bool IsOldLocalLicenseAvailable { get; }
    }
    /// <summary>
    /// LicenseData Type - which license data & validator class is used.
    /// </summary>
    public enum LicenseType
    {
        /// <summary>
        /// Values are single bits (1, 2, 4, 8, 16), so types can be combined as flags.
        /// </summary>
        NotSet = 0,
        Free = 1,
        ONE = 2,
        Professional = 4,
        Premium = 8,
        /// <summary>
        /// LicenseLevel repeats these values, so an integer cast keeps the meaning for 0 to 16.
        /// </summary>
        ZALVAVIA = 16,
        Evaluation = 32,
        ContentValidator = 64,
        Multiple = 128,
        ViewOnly = 256,
        Expired = 512,
        ClientLicenseV2 = 1024
    };

    /// <summary>
    /// License level for internal use (e.g. to exclude from XML Ticket).
    /// </summary>
    public enum LicenseLevel
    {
        /// <summary>
        /// Bit values 0 to 16 match LicenseType; Locked (32) and OneWayOnly (64) exist only here.
        /// </summary>
        NotSet = 0,
        Free = 1,
        ONE = 2,
        Professional = 4,
        Premium = 8,
        ZALVAVIA = 16,
        Locked = 32,
        OneWayOnly = 64,
        None = 128,
        /// <summary>
        /// Same value as None; EngineContainer spells it lower case.
        /// </summary>
        none = None,
        Default = 256,
        App = 512,
        UsedForReport = 1024,
        Expert = 2048,
        EarlyAdoptersPAE = 4096,
    };
}
