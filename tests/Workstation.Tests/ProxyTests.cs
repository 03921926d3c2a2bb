/*
 * Tests that the workstation's proxy settings send its HTTP traffic through the given proxy. Each
 * test opens an HttpListener on free local ports and reads which address each request reached. The
 * first test applies the settings with Util.SetProxy in a separate application domain that uses
 * the workstation's config, then makes a web request there. The second test opens the main window
 * through WorkstationHost and runs the update check twice: once through the proxy, then with
 * bypass on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using eValidatorWorkstation;
using Xunit;
using static Enterprise.Tests.WorkstationHost;

namespace Enterprise.Tests
{
    public class ProxyTests
    {
        /// <summary>
        /// In an application domain of the workstation's own (out/ with eValidatorWorkstation.exe.config):
        /// the proxy settings applied as Util.SetProxy does, then a web request.
        /// </summary>
        public class Probe : MarshalByRefObject
        {
            public string Get(string proxyUrl, string url)
            {
                // Util is found through the assembly loaded in this domain, so the static settings
                // changed here belong to this domain and not to the test's.
                var util = Assembly.Load("eValidatorWorkstation").GetType("eValidatorWorkstation.Util");
                util.GetProperty("ProxyUrl").SetValue(null, proxyUrl);
                util.GetProperty("ProxyBypass").SetValue(null, false);
                util.GetProperty("ProxyPassword").SetValue(null, "");
                util.GetMethod("SetProxy").Invoke(null, null);
                using (var response = WebRequest.Create(url).GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return reader.ReadToEnd();
            }
        }

        [Fact]
        public void WebRequestGoesThroughTheProxyOfTheSettings()
        {
            var proxy = "http://127.0.0.1:" + EngineTestHost.FreePort() + "/";
            var target = "http://127.0.0.1:" + EngineTestHost.FreePort() + "/page";
            var listener = new HttpListener();
            listener.Prefixes.Add(proxy);
            listener.Start();
            // Answers a single request and returns its RawUrl for the last assertion.
            var asked = Task.Run(() =>
            {
                var context = listener.GetContext();
                var body = Encoding.UTF8.GetBytes("from the proxy");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
                return context.Request.RawUrl;
            });
            var domain = AppDomain.CreateDomain("workstation", null, new AppDomainSetup
            {
                ApplicationBase = EngineTestHost.OutDir,
                ConfigurationFile = Path.Combine(EngineTestHost.OutDir, "eValidatorWorkstation.exe.config")
            });
            try
            {
                // Probe is a MarshalByRefObject, so this call runs Get inside the workstation
                // domain.
                var probe = (Probe)domain.CreateInstanceFromAndUnwrap(typeof(Probe).Assembly.Location, typeof(Probe).FullName);

                Assert.Equal("from the proxy", probe.Get(proxy, target));
                // A request sent through a proxy carries the absolute URL, so RawUrl equals the
                // whole target; Result also waits for the listener.
                Assert.Equal(target, asked.Result);
            }
            finally
            {
                AppDomain.Unload(domain);
                listener.Close();
            }
        }

        [Fact]
        public void UpdateCheckGoesThroughTheProxyOfTheSettings()
        {
            var proxy = "http://127.0.0.1:" + EngineTestHost.FreePort() + "/";
            var server = "http://127.0.0.1:" + EngineTestHost.FreePort() + "/updates/";
            var asked = new List<string>();
            var listener = new HttpListener();
            listener.Prefixes.Add(proxy);
            // One listener serves both addresses; the port in each entry of asked shows whether a
            // request went to the proxy or straight to the server.
            listener.Prefixes.Add(server);
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    asked.Add(context.Request.LocalEndPoint.Port + " " + context.Request.RawUrl);
                    // "{}" is two bytes long; the assertions expect the update check to read it as
                    // no updates.
                    context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("{}"), 0, 2);
                    context.Response.Close();
                }
            });
            var setProxy = typeof(MainForm).Assembly.GetType("eValidatorWorkstation.Util").GetMethod("SetProxy");
            try
            {
                WithMainForm(WriteProfile(""), (form, dialogs) =>
                {
                    ZALVAVIA.Automator.Globals.Config.AddAppSetting("update_server_url", server);
                    SetUtil("ProxyUrl", proxy);
                    SetUtil("ProxyBypass", false);
                    setProxy.Invoke(null, null);
                    Click(form, "_btnUpdates");
                    // SetProxy must run again after the property changes, or the second check
                    // would still use the proxy.
                    SetUtil("ProxyBypass", true);
                    setProxy.Invoke(null, null);
                    Click(form, "_btnUpdates");

                    Assert.Equal(new[] { "No updates are available.", "No updates are available." }, dialogs.Messages);
                    Assert.StartsWith(new Uri(proxy).Port + " " + server + "?version=", asked[0]);
                    Assert.StartsWith(new Uri(server).Port + " /updates/?version=", asked[1]);
                });
            }
            finally
            {
                // All tests share one process and Util's statics, so the settings are reset here
                // even when an assertion fails.
                ZALVAVIA.Automator.Globals.Config.AddAppSetting("update_server_url", "");
                SetUtil("ProxyUrl", "");
                SetUtil("ProxyBypass", true);
                setProxy.Invoke(null, null);
                listener.Close();
            }
        }
    }
}
