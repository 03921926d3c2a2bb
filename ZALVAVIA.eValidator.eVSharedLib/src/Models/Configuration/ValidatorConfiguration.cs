/*
 * Reads the allowed-path list once, when the object is built, from an explicitly named config
 * file, and afterwards only answers path queries against that fixed list. Every stored root and
 * every queried path go through the same Normalize step, so they are compared as full,
 * slash-separated paths with case ignored.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace ZALVAVIA.eValidator.eVSharedLib.Models.Configuration
{
    /// <summary>
    /// Reads the validator settings from a system.config file. allowed_application_paths lists the
    /// folders (separated by "|") that applications may be validated from; empty allows any.
    /// </summary>
    public class ValidatorConfiguration : IValidatorConfiguration
    {
        private const string APP_SETTING_ALLOWED_APPLICATION_PATHS = "allowed_application_paths";

        private readonly List<string> _allowedApplicationPaths;

        public ValidatorConfiguration(string configFile)
            : this(configFile, ConfigurationUserLevel.None)
        {
        }

        public ValidatorConfiguration(string configFile, ConfigurationUserLevel userLevel)
        {
            // Mapping the file name opens that file instead of the running program's own config.
            var configuration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = configFile }, userLevel);
            // A missing key counts as an empty value, which leaves the list empty and so allows
            // every path.
            string value = configuration.AppSettings.Settings[APP_SETTING_ALLOWED_APPLICATION_PATHS]?.Value ?? "";
            _allowedApplicationPaths = value.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Trim())
                .Where(p => p.Length > 0)
                .Select(Normalize)
                .ToList();
        }

        public bool IsApplicationPathAllowed(string applicationPath)
        {
            // This check runs before the null test, so with no roots set even a null or empty path
            // is allowed.
            if (_allowedApplicationPaths.Count == 0)
            {
                return true;
            }
            if (string.IsNullOrEmpty(applicationPath))
            {
                return false;
            }

            string path = Normalize(applicationPath);
            // Appending "/" keeps sibling folders out: the root "C:/Apps" matches "C:/Apps" and
            // "C:/Apps/x", but not "C:/Apps2".
            return _allowedApplicationPaths.Any(root =>
                path.Equals(root, StringComparison.OrdinalIgnoreCase) ||
                path.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Full path with "/" separators and no trailing separator, so both spellings compare.
        /// </summary>
        private static string Normalize(string path)
        {
            return Path.GetFullPath(path).Replace('\\', '/').TrimEnd('/');
        }
    }
}
