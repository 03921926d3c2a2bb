using System;
using System.IO;
using System.Threading;
using System.Web.Http;
using Microsoft.Owin.Hosting;
using Owin;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.docuBridge;
using Zalvavia.Api.Configuration;
using Zalvavia.Api.Prometheus;
using Zalvavia.Api.Security;

namespace MetricsHost
{
    /// <summary>
    /// The README's startup: 031's authentication from the docuBridge connection, 032's metrics, Web API.
    /// </summary>
    public class Startup
    {
        /// <summary>
        /// The folder holding connector-22.2.
        /// </summary>
        public static string DocuBridgeFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WorkflowExtensions", "docuBridge");

        public void Configuration(IAppBuilder app)
        {
            // Service mode without a user connects as the system (user id 0).
            IFoundationConnector foundation = new Connector("22.2", false, DocuBridgeFolder)
                .Connect(new ConnectionSettings { Mode = ConnectMode.Service });
            foundation.ConfigureAuthentication(app);
            var config = new HttpConfiguration();
            config.UseMetrics(SystemConfiguration.Current.GetMetricsOptions());
            config.MapHttpAttributeRoutes();
            app.UseWebApi(config);
        }
    }

    [ZalvaviaAuthorize]
    public class PingController : ApiController
    {
        [HttpGet, Route("api/ping")]
        public string Get() => "pong";
    }

    public static class Program
    {
        /// <summary>
        /// Serves at the URL given (default http://127.0.0.1:9400/) until the process is stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            var url = args.Length > 0 ? args[0] : "http://127.0.0.1:9400/";
            using (WebApp.Start<Startup>(url))
            {
                Console.WriteLine("Listening on " + url);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
