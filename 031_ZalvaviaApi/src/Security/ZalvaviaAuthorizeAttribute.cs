using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Http.Controllers;

namespace Zalvavia.Api.Security
{
    public class ZalvaviaAuthorizeAttribute : AuthorizeAttribute
    {
        protected override void HandleUnauthorizedRequest(HttpActionContext actionContext)
        {
            var response = actionContext.Request.CreateErrorResponse(HttpStatusCode.Unauthorized, new System.UnauthorizedAccessException());
            // The challenge names the Zalvavia scheme, the same one system clients send in their
            // Authorization header.
            response.Headers.WwwAuthenticate.Add(new AuthenticationHeaderValue("Zalvavia"));
            actionContext.Response = response;
        }
    }
}
