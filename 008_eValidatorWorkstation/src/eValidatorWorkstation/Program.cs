/*
 * Starts the Windows Forms workstation. It sets DPI and UI defaults, shows a splash screen, and
 * loads settings, then lets StartUp merge and read the user configuration. Next it checks engine
 * authorization and the license, and trims settings to what the license allows before running the
 * main form. Each early return closes the splash screen first, and any exit reached after the
 * named mutex was taken releases it. The mutex is waited on only when the license is not
 * activated, so only then can a second running copy stop this one from starting.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Common.Logging;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.eValidator.eVSharedLib;
using Globals = ZALVAVIA.Automator.Globals;

namespace eValidatorWorkstation
{
	internal static class Program
	{
		/// <summary>
		/// Hold the thread cultures as they were before Main replaces them with the configured
		/// culture; they are filled only when the start is not aborted.
		/// </summary>
		public static CultureInfo CurrentCulture;
		public static CultureInfo CurrentUICulture;

		/// <summary>
		/// The logger is created on first use rather than when the class initializes.
		/// </summary>
		private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(() => LogManager.GetLogger(typeof(Program)));
		private static StartUp _startup = new StartUp();
		/// <summary>
		/// A named mutex is shared by every process that opens this name; initiallyOwned is false,
		/// so constructing it does not take it.
		/// </summary>
		private static Mutex mutex = new Mutex(false, @"ZALVAVIA eValidator Client Basic, Standard");
		/// <summary>
		/// Set once WaitOne succeeds, so later exits call ReleaseMutex only when this process holds
		/// the mutex; releasing an unheld mutex throws.
		/// </summary>
		private static bool releaseMutexRequired = false;

		/// <summary>
		///  The main entry point for the workstation.
		/// </summary>
		[STAThread]
		private static void Main(string[] args)
		{
			// Major version 6 and above are the Windows versions where SetProcessDPIAware exists
			// in user32.
			if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6)
				SetProcessDPIAware();

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			// The handler only logs, so an unhandled UI-thread exception does not end the message
			// loop.
			Application.ThreadException += Form1_UIThreadException;

			SplashScreen.SplashScreen.AdsSeconds = -1;
			SplashScreen.SplashScreen.ShowSplashScreen();

			// Cleanup update cache
			UpdateProfileUtils.CleanupUpdateCache();

			// Settings from the arguments are loaded before the user config is synchronized, which
			// may then overwrite Util.Binder and Util.Profile from the shared file.
			Util.InitSettings(args);

			Logger.Info("eValidator Workstation is starting...");

			_startup.SynchUserConfig();

			Util.InitConfig();

			try
			{
				// When authorization fails the user gets a localized message; L10N returning the
				// key itself means no translation exists, and the English fallback is used
				// instead.
				EngineContainer.CheckAuthorization();
			}
			catch (Exception ex)
			{
				SplashScreen.SplashScreen.CloseForm();
				Logger.Error("Could not initialize EngineContainer.", ex);
				string msg = Globals.I18N.L10N("i18n_msg_error_initializing_engine");
				if (msg.Equals("i18n_msg_error_initializing_engine"))
					msg = "Error initializing the eValidator engine. \n Please see the log file for additional information.";
				MessageBox.Show(msg, "ZALVAVIA eValidator", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			EngineContainer.LicenseData.IsMockup = Util.CommandLineArgs.ContainsKey("licmock");
			EngineContainer.LicenseData.SerialNumber = Util.SerialNo;
			EngineContainer.LicenseData.LoadLicense();

			// LicenseType is mapped to LicenseLevel by member name, so Enum.Parse throws if the
			// two enums ever differ in names.
			Util.LicenseLevel = (LicenseLevel)Enum.Parse(typeof(LicenseLevel), EngineContainer.LicenseData.LicenseType.ToString());

			if (!EngineContainer.LicenseData.IsActivated)
			{
				// The license id is compared without its ".lic" suffix, e.g. "abc.lic" is looked
				// up as "abc" in RevokedLicenses.
				if (Globals.Config.RevokedLicenses.Contains(EngineContainer.LicenseData.GetLicenseValue("lickey_licenseid").Replace(".lic", "")))
				{
					SplashScreen.SplashScreen.CloseForm();
					Logger.Error("Could not initialize EngineContainer. License has been revoked.");
					string msg = Globals.I18N.L10N("i18n_msg_error_initializing_engine");
					if (msg.Equals("i18n_msg_error_initializing_engine"))
						msg = "Error initializing the eValidator engine. \n Please see the log file for additional information.";
					MessageBox.Show(msg, "ZALVAVIA eValidator", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
				else
				{
					// Waits up to two seconds for the mutex; if another process still holds it,
					// the start ends silently.
					if (!mutex.WaitOne(TimeSpan.FromSeconds(2), false))
					{
						SplashScreen.SplashScreen.CloseForm();
						return;
					}
					releaseMutexRequired = true;
				}
			}

			SetLicensedFeatures();

			string browserSettings = EngineContainer.LicenseData.GetLicenseValue("lickey_feature_allow_ui");
			// The UI is refused when OEM mode is on, or when allow_ui is present and false; a
			// missing allow_ui key (null) does not block.
			if (Globals.Misc.BoolFromString(EngineContainer.LicenseData.GetLicenseValue("lickey_feature_oem_mode")) ||
				browserSettings != null && !Globals.Misc.BoolFromString(browserSettings))
			{
				SplashScreen.SplashScreen.CloseForm();
				MessageBox.Show(Globals.I18N.L10N(Globals.I18N.L10N("i18n_usage_not_licensed_caller_requires_other_license")), "ZALVAVIA eValidator", MessageBoxButtons.OK, MessageBoxIcon.Error);
				if (releaseMutexRequired)
					mutex.ReleaseMutex();
				return;
			}

			// Command-line switches override settings only on an activated license with that
			// feature; a changed culture triggers a reload of the resource culture.
			if (args.Length > 0 && EngineContainer.LicenseData.IsActivated &&
				Globals.Misc.BoolFromString(EngineContainer.LicenseData.GetLicenseValue("lickey_feature_command_line_switches")))
			{
				string culture = Util.Culture;
				Util.ApplyCommandLineParams();
				if (!Util.Culture.Equals(culture)) Globals.I18N.ChangeResourceCulture(Util.Culture);
			}

			// Without profile switching, remembered profiles, custom parameters and the two report
			// options are dropped, even if the command line set them.
			if (!EngineContainer.LicenseData.IsActivated ||
				!Globals.Misc.BoolFromString(EngineContainer.LicenseData.GetLicenseValue("lickey_feature_profile_switching")))
			{
				// remove configured values
				Util.MostRecentProfiles.Clear();
				Util.CustomParams.Clear();

				Util.IsKeepXmlReports = false;
				Util.IsOfflineValidation = false;
			}

			if (!EngineContainer.LicenseData.IsActivated)
			{
				Util.IsAddPDFReport = false;
			}

			// if paths are relative, rebase them to "Profiles" folder
			if (!string.IsNullOrEmpty(Util.Profile) && !Path.IsPathRooted(Util.Profile)) Util.Profile = Path.Combine(Path.Combine(Globals.Config.ConfigPath, "Profiles"), Util.Profile);
			// A relative binder such as "b.xml" becomes ConfigPath\Profiles\b.xml; rooted paths
			// are kept unchanged.
			if (!string.IsNullOrEmpty(Util.Binder) && !Path.IsPathRooted(Util.Binder)) Util.Binder = Path.Combine(Path.Combine(Globals.Config.ConfigPath, "Profiles"), Util.Binder);
			// An empty report folder defaults to the user's Personal (Documents) folder.
			if (string.IsNullOrEmpty(Util.ReportFolder)) Util.ReportFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

			if (!Util.IsAbortStart)
			{
				// Copies of the current cultures are made by name before the thread is switched to
				// the configured culture.
				CurrentCulture = new CultureInfo(Thread.CurrentThread.CurrentCulture.ToString());
				CurrentUICulture = new CultureInfo(Thread.CurrentThread.CurrentUICulture.ToString());

				Thread.CurrentThread.CurrentCulture = new CultureInfo(Util.Culture);
				Thread.CurrentThread.CurrentUICulture = new CultureInfo(Util.Culture);

				// Blocks until the main form closes; cleanup and mutex release happen only
				// afterwards.
				Application.Run(new MainForm());

				// cleanup temp files that are still existing (e. g. simultaneously started instances)
				Config.CleanupTemp();

				if (releaseMutexRequired)
					mutex.ReleaseMutex();
			}
			else
			{
				if (releaseMutexRequired)
					mutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Logs the unexpected event.
		/// </summary>
		private static void Form1_UIThreadException(object sender, ThreadExceptionEventArgs t)
		{
			// The exception is only logged; no dialog is shown.
			Logger.Error("Globally handled UI thread exception: ", t.Exception);
		}

		[DllImport("user32.dll")]
		private static extern bool SetProcessDPIAware();

		private static ILog Logger { get { return LoggerLazy.Value; } }

		/// <summary>
		/// Adjusts certain settings based on the values of the feature keys.
		/// </summary>
		private static void SetLicensedFeatures()
		{
			// A license can only switch these options off, except the date-time folder, which is
			// forced on when the license is not activated. For example, IsKeepXmlReports stays
			// true only when it was already true, the license is activated, and the xml_reports
			// feature is true.
			Util.IsKeepXmlReports = Util.IsKeepXmlReports && EngineContainer.LicenseData.IsActivated && Globals.Misc.BoolFromString(EngineContainer.LicenseData.GetLicenseValue("lickey_feature_xml_reports"));
			Util.IsAddPDFReport = Util.IsAddPDFReport && EngineContainer.LicenseData.IsActivated;
			Util.IsCreateDateTimeFolder = Util.IsCreateDateTimeFolder || !EngineContainer.LicenseData.IsActivated;
			Util.UseBaselineOptimization = Util.UseBaselineOptimization && EngineContainer.LicenseData.IsActivated && Globals.Misc.BoolFromString(EngineContainer.LicenseData.GetLicenseValue("lickey_feature_baseline_optimization"));
			Util.UseAutoDetection = Util.UseAutoDetection && EngineContainer.LicenseData.IsActivated && Globals.Misc.BoolFromString(EngineContainer.LicenseData.GetLicenseValue("lickey_feature_auto_detect"));
			if (!EngineContainer.LicenseData.IsActivated || !Globals.Misc.BoolFromString(EngineContainer.LicenseData.GetLicenseValue("lickey_feature_distributed_sequences")))
			{
				// Without distributed sequences, the alternative root folder is cleared to an
				// empty string.
				Util.AltRootFolder = "";
			}
		}
	}
}
