/*
 * Contracts for issuing internal access tokens, with an optional user id, and for validating a
 * token into claims.
 */
using System.Security.Claims;

namespace Zalvavia.Api.Security
{
    public interface IInternalAccessTokenProvider
    {
        string GetToken(int userId = 0);
    }

    public interface IInternalAccessTokenValidator
    {
        ClaimsIdentity Validate(string token);
    }
}
