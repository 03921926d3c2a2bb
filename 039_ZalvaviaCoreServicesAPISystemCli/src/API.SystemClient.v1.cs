namespace Zalvavia.CoreServices.API.SystemClient.v1
{
	using Zalvavia.CoreServices.API.SystemClient;
	using Zalvavia.CoreServices.API.SystemClient.v1;
	using System = global::System;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.15.5.0 (NJsonSchema v10.6.6.0 (Newtonsoft.Json v11.0.0.0))")]
	public class WindowsLoginRequestDto 
	{
	    [Newtonsoft.Json.JsonProperty("windowsIdentity", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string WindowsIdentity { get; set; }
	
	    [Newtonsoft.Json.JsonProperty("remoteAddress", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string RemoteAddress { get; set; }
	
	    [Newtonsoft.Json.JsonProperty("sessionDescription", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string SessionDescription { get; set; }
	
	    [Newtonsoft.Json.JsonProperty("previousSessionId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
	    public string PreviousSessionId { get; set; }
	}
}

namespace Zalvavia.CoreServices.API.SystemClient.v1
{
	using System = global::System;
	using Zalvavia.CoreServices.API.SystemClient;
	using Zalvavia.CoreServices.API.SystemClient.v1;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "13.15.5.0 (NJsonSchema v10.6.6.0 (Newtonsoft.Json v11.0.0.0))")]
	public interface ISystemServicesClient
	{
	    /// <returns>Success</returns>
	    /// <exception cref="ApiException">A server side error occurred.</exception>
	    System.Threading.Tasks.Task<global::System.Collections.Generic.ICollection<ClaimDto>> Session_GetClaimsAsync(int? userId = null, System.Threading.CancellationToken cancellationToken = default);
	
	    /// <returns>Success</returns>
	    /// <exception cref="ApiException">A server side error occurred.</exception>
	    System.Threading.Tasks.Task<global::System.Collections.Generic.ICollection<string>> Session_GetClosedSessionIdsAsync(System.Threading.CancellationToken cancellationToken = default);
	
	    /// <returns>Success</returns>
	    /// <exception cref="ApiException">A server side error occurred.</exception>
	    System.Threading.Tasks.Task<CredentialsDto> Session_GetCredentialsAsync(string sessionId = null, System.Threading.CancellationToken cancellationToken = default);
	
	    /// <returns>Success</returns>
	    /// <exception cref="ApiException">A server side error occurred.</exception>
	    System.Threading.Tasks.Task<bool> BasicAuth_ValidatePasswordAsync(CheckPasswordDto dto, System.Threading.CancellationToken cancellationToken = default);
	
	    /// <returns>Success</returns>
	    /// <exception cref="ApiException">A server side error occurred.</exception>
	    /// <exception cref="PreconditionFaultExceptionDto">Precondition Failed</exception>
	    System.Threading.Tasks.Task<string> WindowsAuth_LoginAsync(WindowsLoginRequestDto dto, System.Threading.CancellationToken cancellationToken = default);

	}
}

namespace Zalvavia.CoreServices.API.SystemClient.v1
{
	using System = global::System;
	using Zalvavia.CoreServices.API.SystemClient;
	using Zalvavia.CoreServices.API.SystemClient.v1;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.15.5.0 (NJsonSchema v10.6.6.0 (Newtonsoft.Json v11.0.0.0))")]
	public enum PreconditionFaultTypeDto
	{
	    [System.Runtime.Serialization.EnumMember(Value = @"invalidCredentials")]
	    InvalidCredentials = 0,
	
	    [System.Runtime.Serialization.EnumMember(Value = @"accountLocked")]
	    AccountLocked = 1,
	
	    [System.Runtime.Serialization.EnumMember(Value = @"noLicenseAvailable")]
	    NoLicenseAvailable = 2,
	
	    [System.Runtime.Serialization.EnumMember(Value = @"maxSessionsReached")]
	    MaxSessionsReached = 3,
	}
}
