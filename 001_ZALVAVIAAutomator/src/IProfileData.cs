using System;
using System.Collections.Generic;
using System.Xml;

namespace ZALVAVIA.Automator
{

    /// <summary>
    /// Main public interface of loaded profile (defined detailed in Jira taste).
    /// </summary>
    public interface IProfileData
    {
        /// <summary>
        /// boolean indicating whether the profile is any form of protected.
        /// </summary>
        bool IsProtected { get; }
        /// <summary>
        /// boolean indicating whether the profile is custom protected or encrypted.
        /// </summary>
        bool IsProtected_Custom { get; }
        /// <summary>
        /// boolean indicating whether the profile is locked by ZALVAVIA.
        /// </summary>
        bool IsProtected_ZALVAVIA { get; }
        /// <summary>
        /// boolean indicating whether the profile is suspended.
        /// </summary>
        bool IsSuspended { get; set; }
        /// <summary>
        /// boolean indicating whether the profile is encrypted by ZALVAVIA.
        /// </summary>
        bool IsEncrypted { get; }

        /// <summary>
        /// Full name of the profile - path with filename.
        /// </summary>
        string FullName { get; set; }

        /// <summary>
        /// Name part of the profile (without the full path).
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Returns all the settings, which have been changed - resolved and encrypted values are compared.
        /// </summary>
        /// <param name="fullCompare">default true is standard Profile comparison.</param>
        IEnumerable<string[]> GetModifiedProfileSettings(bool fullCompare);

        /// <summary>
        /// Returns activity object with given id.
        /// </summary>
        /// <param name="id">Identifier of an activity to return.</param>
        /// <returns>Activity as object.</returns>
        IWorkflowActivity GetActivity(string id);
        /// <summary>
        /// Id is the same identifier that GetActivity takes.
        /// </summary>
        void RemoveItem(string id);

        /// <summary>
        /// Set Actions params. Preffered to do that via profile not by setting the settings directly.
        /// </summary>
        /// <param name="ruleGUID">GUID of the rule (because can be dragged to different level or position.</param>
        /// <param name="paramIndex">Index of the action param.</param>
        /// <param name="paramName">Name of the action param.</param>
        /// <param name="value">New value to be set.</param>
        /// <param name="isAdvancedMode">Indicates type of item, if advanced show in form when side panel opened.</param>
        void SetActionParam(string ruleGUID, int paramIndex, string paramName, object value, bool isAdvancedMode);

        /// <summary>
        /// Typed profile setting lookup; the overload below returns defaultValue when the key is
        /// missing.
        /// </summary>
        T Get<T>(string key);
        T Get<T>(string key, T defaultValue);
        /// <summary>
        /// Maps a numeric severity level to its entry in Severities.
        /// </summary>
        Severity GetSeverity(int level);

        /// <summary>
        /// Returns Variables for profile recalculations. Doesn't provide direct access to Runtime Variables.
        /// </summary>
        Dictionary<String, Object> GetVariables();

        /// <summary>
        /// Top-level groups; walk the tree with GetCompositeChildren.
        /// </summary>
        IEnumerable<IWorkflowCompositeItem> GetRootGroups();
        IEnumerable<IWorkflowItem> GetCompositeChildren(IWorkflowCompositeItem item);
        /// <summary>
        /// isRegExScope tells the resolver the result will be used inside a regular expression.
        /// </summary>
        string ResolveVariables(string input, bool isRegExScope);
        void SaveProfile(string file, bool updateResX, bool switchToSavedProfile = true);
        /// <summary>
        /// With resolveLinkedTo true, LinkedTo references are resolved before saving; the other
        /// overload gives no such choice.
        /// </summary>
        void SaveProfile(string file, bool resolveLinkedTo, bool updateResX, bool switchToSavedProfile = true);

        /// <summary>
        /// Disabled sections are left out unless includeDisabledSections is true.
        /// </summary>
        void GetProfileReport(string reportLocation, bool isExtendedReport = false, bool includeDisabledSections = false);

        /// <summary>
        /// Counts the profile items that match the given name.
        /// </summary>
        int GetItemsCount(string name);

        string Format { get; set; }

        string DefaultColor { get; set; }
        string ProfileVersion { get; set; }
        string Picture { get; set; }

        Dictionary<string, XmlDocument> NamingFilesEmbedded { get; set; }

        Dictionary<string, List<string>> CustomEnums { get; set; }

        Dictionary<string, BackboneDefinition> BackboneDefinitions { get; set; }

        Dictionary<string, ProfileSetting> Settings { get; set; }

        List<Severity> Severities { get; set; }
    }
}
