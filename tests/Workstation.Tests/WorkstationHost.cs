using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using eValidatorWorkstation;
using Xunit;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Enterprise.Tests
{
    /// <summary>
    /// Runs the workstation in this process as its Main does, behind the licence check: Main's
    /// set-up (settings, user configuration, config) once, then per test a main window on an STA
    /// thread whose ProfileHandler gets an engine started by EngineTestHost, as its Initialize
    /// would leave it after CheckAuthorization.
    /// </summary>
    internal static class WorkstationHost
    {
        private static readonly Type Util = typeof(MainForm).Assembly.GetType("eValidatorWorkstation.Util");
        private static bool _started;

        public static void SetUtil(string name, object value) => Util.GetProperty(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, value);

        public static T GetUtil<T>(string name) => (T)Util.GetProperty(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);

        /// <summary>
        /// Main's steps before the licence check, and what it sets after it for an unactivated
        /// licence run with /licmock. The user's application data and settings (isolated storage,
        /// certificate store) go to folders of the test run.
        /// </summary>
        private static void Start()
        {
            if (_started)
                return;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", EngineTestHost.NewTempFolder("userdata"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", EngineTestHost.NewTempFolder("userconfig"));
            CallUtil("InitSettings", new object[] { new[] { "/config:" + EngineTestHost.ConfigPath } });
            // Program's own StartUp (made with Program's statics, pointing at the shared admin file),
            // then the switch to the user's copy, as in Main
            ((StartUp)typeof(MainForm).Assembly.GetType("eValidatorWorkstation.Program").GetField("_startup", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).SynchUserConfig();
            CallUtil("InitConfig");
            EngineContainer.LicenseData.IsMockup = true;
            EngineContainer.LicenseData.LoadLicense();
            SetUtil("LicenseLevel", (LicenseLevel)Enum.Parse(typeof(LicenseLevel), EngineContainer.LicenseData.LicenseType.ToString()));
            typeof(MainForm).Assembly.GetType("eValidatorWorkstation.Program").GetMethod("SetLicensedFeatures", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            SetUtil("ReportFolder", EngineTestHost.NewTempFolder("report"));
            SetUtil("IsExitWithoutSaving", true);
            _started = true;
        }

        private static void CallUtil(string method, params object[] args)
        {
            try
            {
                Util.GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Opens the main window with the given profile (none: Util's binder or the profile
        /// choice) and runs the test's body on its thread; the window is closed afterwards.
        /// </summary>
        public static void WithMainForm(string profile, Action<MainForm, DialogWatcher> body, string binder = "", Action<DialogWatcher> onStart = null)
        {
            Exception failure = null;
            OnUiThread(() =>
            {
                try
                {
                    Start();
                    SetUtil("Profile", profile ?? "");
                    SetUtil("Binder", binder);
                    using (var watcher = new DialogWatcher())
                    {
                        onStart?.Invoke(watcher);
                        var form = new MainForm();
                        try
                        {
                            StartEngine(form.Presenter.Handler);
                            form.Show();
                            WaitUntil(() => form.Presenter.IsProfileLoaded || !form.Visible || watcher.Messages.Count > 0, 20);
                            body(form, watcher);
                        }
                        finally
                        {
                            form.Close();
                            form.Dispose();
                        }
                    }
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
            });
            if (failure != null)
                throw new Exception(failure.Message, failure);
        }

        private static readonly BlockingCollection<Action> UiWork = new BlockingCollection<Action>();
        private static Thread _uiThread;

        /// <summary>
        /// Runs the action on the one STA thread all tests' windows live on (Mono's WinForms posts
        /// to the thread its first window was made on) and waits for it.
        /// </summary>
        private static void OnUiThread(Action action)
        {
            lock (UiWork)
            {
                if (_uiThread == null)
                {
                    _uiThread = new Thread(() =>
                    {
                        foreach (var work in UiWork.GetConsumingEnumerable())
                            work();
                    }) { IsBackground = true };
                    _uiThread.SetApartmentState(ApartmentState.STA);
                    _uiThread.Start();
                }
            }
            using (var done = new ManualResetEventSlim())
            {
                UiWork.Add(() =>
                {
                    try
                    {
                        action();
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
        }

        /// <summary>
        /// What ProfileHandler.Initialize leaves: the container (started behind the licence
        /// check), its listener id and the pictures table.
        /// </summary>
        private static void StartEngine(ProfileHandler handler)
        {
            var engine = EngineTestHost.Start();
            SetField(handler, "Container", engine);
            handler.ContainerListenerId = engine.RuntimeData.Get("r_engine_listener_id", "");
            var flags = new XmlDocument();
            flags.Load(Path.Combine(Config.ConfigPath, "Profiles", "pics.xml"));
            SetField(handler, "_flags", flags);
        }

        public static void SetField(object target, string name, object value) => target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

        public static T GetField<T>(object target, string name) => (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

        /// <summary>
        /// Clicks a button or tool strip button of a form by its field name.
        /// </summary>
        public static void Click(Form form, string field)
        {
            var control = form.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
            if (control is ToolStripButton toolButton)
                toolButton.PerformClick();
            else
                ((Button)control).PerformClick();
        }

        /// <summary>
        /// Lets the window work (events, timers, the worker's callbacks) until the condition holds.
        /// </summary>
        public static void WaitUntil(Func<bool> condition, int seconds = 60)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > until)
                    throw new TimeoutException("condition not met in " + seconds + " s");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static string WriteProfile(string body, string format = "None", string path = null, string settings = "<setting name=\"p_create_report\">false</setting>")
        {
            path = path ?? Path.Combine(EngineTestHost.NewTempFolder("profile"), "profile.xml");
            File.WriteAllText(path, EngineTestHost.Profile(body, format, settings).Replace("<settings>",
                "<severities default_color=\"Green\"><severity level=\"1\" name=\"Error\" reportcolor=\"Red\"/><severity level=\"2\" name=\"Warning\" reportcolor=\"Orange\"/></severities><settings>"));
            return path;
        }
    }
}
