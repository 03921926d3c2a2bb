using Zalvavia.CoreServices.API.v5;

namespace Zalvavia.CoreServices.API.v5
{
    [System.CodeDom.Compiler.GeneratedCode("NSwag", "13.15.10.0 (NJsonSchema v10.6.10.0 (Newtonsoft.Json v11.0.0.0))")]
    public partial interface ICoreServicesClient
    {
        void SetAuthorizationHeader(string scheme, string parameter);
    }
}
