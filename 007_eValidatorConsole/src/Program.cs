using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Text;
using System.Linq;
using Common.Logging;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.Automator.Globals.Extensions;
using ZALVAVIA.eValidator.eVSharedLib;
using GlobalsConfig = ZALVAVIA.Automator.Globals.Config;

namespace eValidatorConsole
{
    public class Program
    {
        /// <summary>
        /// Lazy defers creating the logger until first use, which normally comes after
        /// ConfigureLogging.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy =
            new Lazy<ILog>(LogManager.GetLogger<Program>);

        private static ILog Logger => LoggerLazy.Value;

        static int Main(string[] args)
        {
            // Set default returncode
            eVConsole.ReturnCode = 0;

            try
            {
                // First parse command line params into 'CommandLineArgs' dictionary
                var parsedCmdLine = args.ParseCommandLineArgs();

                // Now, with information from CmdLine, check validity of specified config file
                LoadConfiguration(parsedCmdLine);

                // With valid config settings, now initiialize logger
                Logg.ConfigureLogging(parsedCmdLine, null, true, true);

                // Configure for displaying of localized texts
                Console.OutputEncoding = new UTF8Encoding(false);

                // now, set some properties
                eVConsole.CommandLineArgs = parsedCmdLine;
                eVConsole.CustomSettings = new Dictionary<string, string>();
                eVConsole.CustomSeverity = new Dictionary<string, int>();
                eVConsole.CustomParams = new Dictionary<string, string>();
                eVConsole.CustomEnable = new List<string>();
                eVConsole.CustomDisable = new List<string>();
                eVConsole.Culture = "en-US";
                eVConsole.IsResumeContext = false; // no resume after restart

                eVConsole.ApplyConfigSettings();
                eVConsole.OrgLogFile = Logg.ActualLogFile;

                // Apply some parameters from command line (overides stuff from config!)
                eVConsole.ApplyCommandLineParams();
            }
            catch (ArgumentException ex)
            {
                Console.WriteLine("Error: Error in initialization. " + ex.Message);
                eVConsole.ReturnCode = -1;
            }

            // Checks run even after an initialization error; the -1 from that catch stays unless a
            // later step overwrites ReturnCode.
            var success = false;
            try
            {
                // all things are set, now execute checks
                success = eVConsole.DoStuff();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: Error in validation processing. " + ex.Message);
                Logger.Error("Error: Error in validation processing. ", ex);
                eVConsole.IsCompleted = true;
                eVConsole.ReturnCode = -1;
            }

            if (success)
            {
                // DoStuff can return before the checks finish, so poll IsCompleted every 100 ms
                // until they are done.
                while (!eVConsole.IsCompleted)
                {
                    Thread.Sleep(100);
                }
            }
            else
            {
                // Any false result from DoStuff forces -1, whatever return code was set earlier.
                eVConsole.ReturnCode = -1;
            }

            // Clean up eValidator's update cache
            UpdateProfileUtils.CleanupUpdateCache();

            // With auto-close, skip the key prompt so unattended runs exit without waiting.
            if (eVConsole.IsAutoClose)
            {
                return eVConsole.ReturnCode;
            }

            Console.Write("Press any key to exit.");
            Console.Read();

            return eVConsole.ReturnCode;
        }


        /// <summary>
        /// Load path of custom file from specified location or commandline params
        /// </summary>
        /// <param name="commandLineArgs"></param>
        private static void LoadConfiguration(Dictionary<string, string> commandLineArgs)
        {
            var strConfigPath = string.Empty;
            if (commandLineArgs.ContainsKey("config"))
            {
                strConfigPath = commandLineArgs["config"];
            }

            var strConfigFile = strConfigPath;

            if (!string.IsNullOrEmpty(strConfigPath))
            {
                // A directory gets system.config appended; any other value is used as the file
                // path as given.
                if (Directory.Exists(strConfigPath))
                    strConfigFile = Path.Combine(strConfigPath, "system.config");
            }
            else
            {
                // Without a config option, the default folder depends on the automator context.
                strConfigFile = Path.Combine(
                    GlobalsConfig.GetDefaultConfigPathByContext(
                        Misc.IsAutomatorContext() ? "[am]" : "[ev]", null),
                    "system.config");
            }

            // assign this path for default app path
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", strConfigFile);

            GlobalsConfig.ReadConfig(strConfigFile);
            // ConfigPath is the folder of the resolved file, not the raw option value.
            GlobalsConfig.ConfigPath = Path.GetDirectoryName(strConfigFile);
        }
    }
}
