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
        /// ZalvaviaServices.exe &lt;dataFolder&gt; [port]: serves the core services (with the login at the
        /// root, the external host), job management, submission repository, storage services, submission validation services and the docuBridge
        /// ExplorerService, InfobrokerService and SubmissionService on http://127.0.0.1:&lt;port&gt;/&lt;ServiceName&gt;/
        /// (port 0 or none: a free one), seeded from &lt;Name&gt;.json files (docuBridge.json and the content
        /// folder for the docuBridge services) in the data folder. Tokens are checked with the access token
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
            var jobs = new JobManagementService(args[0]);
            var docuBridge = new DocuBridgeStore(args[0], jobs);
            var tokenOptions = SystemConfiguration.Current.GetInternalAccessTokenOptions();
            var validator = new InternalAccessTokenValidator(tokenOptions, core);
            using (var host = new ServiceHost(args.Length > 1 ? int.Parse(args[1]) : 0, validator,
                       core, jobs, new SubmissionRepositoryService(args[0]), new StorageService(args[0]), new SubmissionValidationService(args[0]), new AuthenticationService(core, tokenOptions, args[0]),
                       new ExplorerService(docuBridge), new InfoBrokerService(docuBridge), new SubmissionService(docuBridge)))
            {
                host.Start();
                Console.WriteLine("Listening on " + host.BaseAddress);
                Thread.Sleep(Timeout.Infinite);
            }

            return 0;
        }
    }
}
