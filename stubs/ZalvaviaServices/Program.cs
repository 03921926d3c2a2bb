// Stand-in for the remote Zalvavia services: command-line start.
using System;
using System.Threading;
using Zalvavia.Api.Configuration;
using Zalvavia.Api.Security;

namespace ZalvaviaServices
{
    public static class Program
    {
        /// <summary>
        /// ZalvaviaServices.exe &lt;dataFolder&gt; [port]: serves the core services, job management and
        /// submission repository on http://127.0.0.1:&lt;port&gt;/&lt;ServiceName&gt;/ (port 0 or none: a free
        /// one), seeded from &lt;Name&gt;.json files in the data folder. Tokens are checked with the access token
        /// settings of the Zalvavia config folder (ZALVAVIA_CONFIG_FOLDER); the base URLs the clients use come
        /// from servicehosts.xml there.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: ZalvaviaServices.exe <dataFolder> [port]");
                return 2;
            }

            var core = new CoreServicesService(args[0]);
            var validator = new InternalAccessTokenValidator(SystemConfiguration.Current.GetInternalAccessTokenOptions(), core);
            using (var host = new ServiceHost(args.Length > 1 ? int.Parse(args[1]) : 0, validator,
                       core, new JobManagementService(args[0]), new SubmissionRepositoryService(args[0])))
            {
                host.Start();
                Console.WriteLine("Listening on " + host.BaseAddress);
                Thread.Sleep(Timeout.Infinite);
            }

            return 0;
        }
    }
}
