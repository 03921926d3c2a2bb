global using InfoBrokerApiRequest = Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1.ApiRequest<Zalvavia.docuBridge.InfoBroker.API.Client.Legacy.v3.InfoBrokerApiException>;
global using FileResponse = Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1.FileResponse;
global using FileParameter = Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1.FileParameter;
using System;

namespace Zalvavia.docuBridge.InfoBroker.API.Client.Legacy.v3
{
    /// <summary>
    /// A non-success answer of the InfoBroker service: StatusCode is the HTTP status, Response the body text.
    /// The requests go through the Explorer client's ApiRequest.
    /// </summary>
    public partial class InfoBrokerApiException : global::Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1.ApiException
    {
        public InfoBrokerApiException(string message, int statusCode, string response, Exception innerException)
            : base(message, statusCode, response, innerException)
        {
        }
    }
}
