using System;

namespace Zalvavia.Configuration
{
    /// <summary>
    /// Root of the local Zalvavia configuration (Foundation\CurrentConfig\servicehosts.xml and the other
    /// system settings live below it).
    /// </summary>
    public static class ZalvaviaConfigFolder
    {
        /// <summary>
        /// Environment variable that names the folder; without it the folder under the common application
        /// data folder is used.
        /// </summary>
        public const string EnvironmentVariable = "ZALVAVIA_CONFIG_FOLDER";

        public static string Path
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable(EnvironmentVariable);
                return string.IsNullOrEmpty(folder)
                    ? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZALVAVIA Life Sciences", "Config")
                    : folder;
            }
        }
    }

    /// <summary>
    /// Folders below <see cref="ZalvaviaConfigFolder.Path"/>, relative to it.
    /// </summary>
    public static class ZalvaviaConfigPath
    {
        public static readonly string CurrentConfig = System.IO.Path.Combine("Foundation", "CurrentConfig");

        public static readonly string Schemas = System.IO.Path.Combine("Foundation", "Schemas");
    }
}
