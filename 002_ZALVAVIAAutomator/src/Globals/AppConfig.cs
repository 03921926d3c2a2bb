using System;
using System.Configuration;
using System.Reflection;

namespace ZALVAVIA.Automator.Globals
{
    /// <summary>
    /// Switches the running program's application configuration file, so that
    /// ConfigurationManager.OpenExeConfiguration and AppSettings read and save the given file.
    /// </summary>
    public static class AppConfig
    {
        public static void Change(string path)
        {
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", path);

            // Mono reads the file name from the domain's own setup, which SetData leaves as it
            // was.
            var setup = typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(AppDomain.CurrentDomain) as AppDomainSetup;
            if (setup != null)
                setup.ConfigurationFile = path;

            // The .NET Framework caches the configuration system and its paths; dropping them
            // makes the next read open the new file.
            typeof(ConfigurationManager).GetField("s_initState", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, 0);
            typeof(ConfigurationManager).GetField("s_configSystem", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, null);
            typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigPaths")?.GetField("s_current", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, null);

            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
