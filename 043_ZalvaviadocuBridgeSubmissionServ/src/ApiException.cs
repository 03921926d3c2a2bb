global using ApiRequest = Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1.ApiRequest<Zalvavia.docuBridge.SubmissionService.API.Client.Legacy.v1.ApiException>;
global using FileResponse = Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1.FileResponse;
using System;

namespace Zalvavia.docuBridge.SubmissionService.API.Client.Legacy.v1
{
    /// <summary>
    /// A non-success answer of the submission service: StatusCode is the HTTP status, Response the body text.
    /// The requests go through the Explorer client's ApiRequest.
    /// </summary>
    public partial class ApiException : global::Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1.ApiException
    {
        public ApiException(string message, int statusCode, string response, Exception innerException)
            : base(message, statusCode, response, innerException)
        {
        }
    }
}
