namespace Zalvavia.CoreServices.API.SystemClient.v1
{
    /// <summary>
    /// One claim of a user, as the services put it into an impersonating token.
    /// </summary>
    public class ClaimDto
    {
        [Newtonsoft.Json.JsonProperty("type")]
        public string Type { get; set; }

        [Newtonsoft.Json.JsonProperty("value")]
        public string Value { get; set; }
    }

    public class CredentialsDto
    {
    }

    public class CheckPasswordDto
    {
    }
}
