/*
 * Two thin adapters over the core services' system client: one turns a user's claim records into
 * Claim objects, the other fetches the ids of closed sessions. Each builds its own
 * SystemServicesClient over the HttpClient it is given, so that client's base address and headers
 * decide where the calls go.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using Zalvavia.CoreServices.API.SystemClient.v1;

namespace Zalvavia.Api.Security
{
    public interface IUserClaimProvider
    {
        Task<IEnumerable<Claim>> GetUserClaimsAsync(int userId);
    }

    /// <summary>
    /// Reads a user's claims from the core services' system client.
    /// </summary>
    public class UserClaimProvider : IUserClaimProvider
    {
        private readonly ISystemServicesClient _client;

        public UserClaimProvider(HttpClient httpClient)
        {
            _client = new SystemServicesClient(httpClient);
        }

        public async Task<IEnumerable<Claim>> GetUserClaimsAsync(int userId)
        {
            var claims = await _client.Session_GetClaimsAsync(userId).ConfigureAwait(false);
            // ToArray runs the projection once, so enumerating the result again does not build the
            // Claim objects again.
            return claims.Select(c => new Claim(c.Type, c.Value)).ToArray();
        }
    }

    public interface IClosedSessionsProvider
    {
        Task<IEnumerable<string>> GetClosedSessionIdsAsync();
    }

    /// <summary>
    /// Reads the ids of closed sessions from the core services' system client.
    /// </summary>
    public class ClosedSessionsProvider : IClosedSessionsProvider
    {
        private readonly ISystemServicesClient _client;

        public ClosedSessionsProvider(HttpClient httpClient)
        {
            _client = new SystemServicesClient(httpClient);
        }

        public async Task<IEnumerable<string>> GetClosedSessionIdsAsync()
        {
            // A null answer becomes an empty sequence, so callers can enumerate the result without
            // a null check.
            return await _client.Session_GetClosedSessionIdsAsync().ConfigureAwait(false) ?? Enumerable.Empty<string>();
        }
    }
}
