// Stand-in for System.Web.Http.Owin.HttpMessageHandlerAdapter (Microsoft.AspNet.WebApi.Owin, not served): hands an
// OWIN request to Web API and writes Web API's answer into the OWIN response.
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Controllers;
using Microsoft.Owin;

namespace System.Web.Http.Owin
{
    public class HttpMessageHandlerAdapter : OwinMiddleware
    {
        private readonly HttpMessageInvoker _invoker;

        public HttpMessageHandlerAdapter(OwinMiddleware next, HttpMessageHandler messageHandler) : base(next)
        {
            _invoker = new HttpMessageInvoker(messageHandler);
        }

        /// <summary>
        /// The request carries its OWIN context (GetOwinContext) and the OWIN request's user as its principal.
        /// </summary>
        public override async Task Invoke(IOwinContext context)
        {
            var request = new HttpRequestMessage(new HttpMethod(context.Request.Method), context.Request.Uri) { Content = new StreamContent(context.Request.Body ?? Stream.Null) };
            foreach (var header in context.Request.Headers)
            {
                if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            request.Properties[OwinHttpRequestMessageExtensions.OwinContextKey] = context;
            request.SetRequestContext(new HttpRequestContext { Principal = context.Request.User });
            // Sends with CancellationToken.None rather than the OWIN request's cancellation token,
            // which the real adapter passes. It also never calls the next middleware, which the
            // real adapter does for a route-not-found answer.
            using (var response = await _invoker.SendAsync(request, CancellationToken.None))
            {
                context.Response.StatusCode = (int)response.StatusCode;
                foreach (var header in response.Content == null ? response.Headers : response.Headers.Concat(response.Content.Headers))
                {
                    context.Response.Headers[header.Key] = header.Value.ToArray();
                }

                if (response.Content != null)
                {
                    await response.Content.CopyToAsync(context.Response.Body);
                }
            }
        }
    }
}
