using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;

namespace Zalvavia.Api.Security
{
    /// <summary>
    /// Reads the Zalvavia claims of a principal. A token the system issues (for itself or on behalf of a
    /// user) has no session id; one from a user's login has it.
    /// </summary>
    public static class ZalvaviaPrincipalExtensions
    {
        public const string UserIdClaim = "userId";
        public const string UserNameClaim = "userName";
        public const string SessionIdClaim = "sessionId";
        public const string GroupIdClaim = "groupId";
        public const string RoleIdClaim = "roleId";

        public static bool IsSystem(this IPrincipal principal) => principal.SessionId() == null;

        public static string SessionId(this IPrincipal principal) => Values(principal, SessionIdClaim).FirstOrDefault();

        /// <summary>
        /// 0 (the system) when the principal has no user id.
        /// </summary>
        public static int Id(this IPrincipal principal) => Values(principal, UserIdClaim).Select(int.Parse).FirstOrDefault();

        public static string Name(this IPrincipal principal) => Values(principal, UserNameClaim).FirstOrDefault();

        public static IEnumerable<int> GroupIds(this IPrincipal principal) => Values(principal, GroupIdClaim).Select(int.Parse);

        public static IEnumerable<int> RoleIds(this IPrincipal principal) => Values(principal, RoleIdClaim).Select(int.Parse);

        private static IEnumerable<string> Values(IPrincipal principal, string claimType) =>
            (principal as ClaimsPrincipal)?.FindAll(claimType).Select(c => c.Value) ?? Enumerable.Empty<string>();
    }
}
