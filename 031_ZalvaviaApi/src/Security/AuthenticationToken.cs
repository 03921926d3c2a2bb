/*
 * Name-value pair that carries a raw token inside authentication ticket properties.
 */
namespace Zalvavia.Api.Security
{
    public class AuthenticationToken
    {
        public string Name { get; set; }
        
        public string Value { get; set; }
    }
}
