// Stand-in for Owin.WebApiAppBuilderExtensions (Microsoft.AspNet.WebApi.Owin, not served): Web API at the end of an OWIN pipeline.
using System.Web.Http;
using System.Web.Http.Owin;

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        /// <summary>
        /// Adds Web API's HttpServer over the given configuration as the next middleware.
        /// </summary>
        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpConfiguration configuration)
        {
            return builder.Use(typeof(HttpMessageHandlerAdapter), new HttpServer(configuration));
        }
    }
}
