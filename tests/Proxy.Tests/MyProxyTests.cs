/*
 * Checks that MyProxy, with UseConfig on, takes its proxy address, bypass flag and credentials
 * from the machine-wide system.config under the common application data folder. WithSystemConfig
 * writes that file with the given appSettings and runs the test. It then puts back the earlier
 * file's bytes, or deletes the file if there was none, so the machine's own configuration outlives
 * the test.
 */
using System;
using System.IO;
using System.Net;
using ProxyAssembly;
using Xunit;

namespace Proxy.Tests
{
    public class MyProxyTests
    {
        // The path MyProxy reads (no eValidator.txt beside the assembly): /usr/share/... under Mono.
        private static readonly string ConfigFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "ZALVAVIA Life Sciences", "Automator", "system.config");

        private static void WithSystemConfig(string appSettings, Action test)
        {
            // A null backup records that no file existed; the finally block then deletes the file
            // instead of restoring it.
            var backup = File.Exists(ConfigFile) ? File.ReadAllBytes(ConfigFile) : null;
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
            File.WriteAllText(ConfigFile, "<?xml version=\"1.0\"?><configuration><appSettings>" + appSettings + "</appSettings></configuration>");
            try
            {
                // UseConfig is set through the type, not an instance, so it holds for each MyProxy
                // that the test body creates.
                MyProxy.UseConfig = true;
                test();
            }
            finally
            {
                if (backup != null) File.WriteAllBytes(ConfigFile, backup); else File.Delete(ConfigFile);
            }
        }

        [Fact]
        public void ProxyAddressBypassAndCredentialsComeFromSystemConfig()
        {
            WithSystemConfig("<add key=\"proxy_url\" value=\"http://proxy.example:8080/\"/><add key=\"proxy_bypass\" value=\"no\"/>" +
                "<add key=\"proxy_user\" value=\"alice\"/><add key=\"proxy_password\" value=\"secret\"/><add key=\"proxy_domain\" value=\"CORP\"/>", () =>
            {
                IWebProxy proxy = new MyProxy();
                var target = new Uri("http://www.example.org/x");
                // With proxy_bypass "no", the target is not bypassed, and GetProxy returns
                // proxy_url as a Uri.
                Assert.False(proxy.IsBypassed(target));
                Assert.Equal(new Uri("http://proxy.example:8080/"), proxy.GetProxy(target));
                // proxy_user, proxy_password and proxy_domain come back as one credential; the
                // "Basic" scheme is only the lookup argument.
                var cred = proxy.Credentials.GetCredential(target, "Basic");
                Assert.Equal("alice", cred.UserName);
                Assert.Equal("secret", cred.Password);
                Assert.Equal("CORP", cred.Domain);
            });
        }

        [Fact]
        public void MissingProxyKeysMeanBypass()
        {
            WithSystemConfig("<add key=\"proxy_url\" value=\"http://proxy.example:8080/\"/>", () =>
            {
                // Only proxy_url is set; with proxy_bypass and the credential keys absent, the
                // target is bypassed.
                Assert.True(new MyProxy().IsBypassed(new Uri("http://www.example.org/x")));
            });
        }
    }
}
