/*
 * Captures a principal's identity in a read-only user object. The constructor reads the claims,
 * system-session flag, id, name, group ids and role ids once, and the membership checks then scan
 * those stored arrays.
 */
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using Zalvavia.Api.Security;

namespace ZALVAVIA.Automator.DocuBridge222
{
    public class FoundationApiUser : IAutomatorApiUser
    {
        private const int SYSTEM_USER_ID = 0;
        public bool SystemSession { get; }

        public bool IsTheSystemUser { get; }

        public int Id { get; }

        public string UserName { get; }

        public Claim[] Claims { get; }

        public int[] GroupsIds { get; }

        public int[] RoleIds { get; }

        /// <summary>
        /// The principal's Identity must be a ClaimsIdentity. Otherwise the cast yields null and
        /// reading Claims throws NullReferenceException.
        /// </summary>
        public FoundationApiUser(IPrincipal principal)
        {
            var identity = principal.Identity as ClaimsIdentity;

            this.Claims = identity.Claims.ToArray();
            this.SystemSession = principal.IsSystem();
            this.Id = principal.Id();
            this.UserName = principal.Name();
            this.GroupsIds = principal.GroupIds().ToArray();
            this.RoleIds = principal.RoleIds().ToArray();
            // IsTheSystemUser depends only on Id being 0 and is set independently of
            // SystemSession.
            this.IsTheSystemUser = this.Id == SYSTEM_USER_ID;
        }

        public bool IsInGroup(int groupId) { return this.GroupsIds.Any(groupId.Equals); }

        public bool HasRole(int roleId) { return this.RoleIds.Any(roleId.Equals); }
    }
}
