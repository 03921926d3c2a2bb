using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Common.Logging;
using Newtonsoft.Json;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.eValidator.eVSharedLib.Models;

namespace ZALVAVIA.eValidator.eVSharedLib
{
    /// <summary>
    /// Asks the update server named in the configuration (update_server_url) which software and
    /// configuration package updates are available, and keeps the local update cache the
    /// configuration update profile works in.
    /// </summary>
    public static class UpdateProfileUtils
    {
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(() => LogManager.GetLogger(typeof(UpdateProfileUtils).FullName));
        private static ILog Logger => LoggerLazy.Value;

        private const string APP_SETTING_UPDATE_SERVER_URL = "update_server_url";
        private const string APP_SETTING_CONFIGURATION_PACKAGE_VERSION = "configuration_package_version";

        /// <summary>
        /// Folder the configuration update profile downloads and unpacks the package into.
        /// </summary>
        private static string UpdateCachePath => Path.Combine(Path.GetTempPath(), "ZALVAVIA eValidator", "UpdateCache");

        /// <summary>
        /// Sends the installed software and configuration package versions, the licence type and
        /// the wanted version ("auto" for the latest) to the update server and reads its JSON answer.
        /// A missing server setting, an unreachable server or an error status throw.
        /// </summary>
        public static async Task<AvailableUpdatesDto> CheckForUpdates(string licenseType, string targetVersion)
        {
            string serverUrl = Config.GetAppSetting(APP_SETTING_UPDATE_SERVER_URL, "");
            if (string.IsNullOrEmpty(serverUrl))
            {
                throw new Exception("No update server configured (" + APP_SETTING_UPDATE_SERVER_URL + ").");
            }

            string requestUrl = serverUrl + (serverUrl.Contains("?") ? "&" : "?") +
                                "version=" + Uri.EscapeDataString(Config.SystemVersionRaw ?? "") +
                                "&configuration_version=" + Uri.EscapeDataString(GetCurrentConfigurationPackageVersion()) +
                                "&license_type=" + Uri.EscapeDataString(licenseType ?? "") +
                                "&target_version=" + Uri.EscapeDataString(targetVersion ?? "");
            Logger.Info(handler => handler("Checking for updates: {0}", requestUrl));

            using (var client = new HttpClient(new HttpClientHandler { Proxy = System.Net.WebRequest.DefaultWebProxy }))
            using (var response = await client.GetAsync(requestUrl).ConfigureAwait(false))
            {
                string content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception("Update server answered " + (int)response.StatusCode + " " + response.ReasonPhrase + ": " + content);
                }
                return JsonConvert.DeserializeObject<AvailableUpdatesDto>(content) ?? new AvailableUpdatesDto();
            }
        }

        /// <summary>
        /// Version of the installed configuration package, as the configuration records it; empty
        /// when none is recorded.
        /// </summary>
        public static string GetCurrentConfigurationPackageVersion()
        {
            return Config.GetAppSetting(APP_SETTING_CONFIGURATION_PACKAGE_VERSION, "");
        }

        /// <summary>
        /// The application path for the configuration update profile: the update cache, created
        /// empty if missing.
        /// </summary>
        public static string GetApplicationPath()
        {
            Directory.CreateDirectory(UpdateCachePath);
            return UpdateCachePath;
        }

        /// <summary>
        /// Deletes the update cache. Files still in use are left for the next clean-up.
        /// </summary>
        public static void CleanupUpdateCache()
        {
            try
            {
                if (Directory.Exists(UpdateCachePath))
                {
                    Directory.Delete(UpdateCachePath, true);
                }
            }
            catch (Exception e)
            {
                Logger.Warn("Could not clean up the update cache " + UpdateCachePath, e);
            }
        }
    }
}
