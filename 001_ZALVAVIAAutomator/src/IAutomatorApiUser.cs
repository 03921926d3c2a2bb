/*
 * Identity of an API caller: numeric id, user name, claims, two session flags, and group and role
 * checks by integer id.
 */
using System.Security.Claims;

namespace ZALVAVIA.Automator
{
    public interface IAutomatorApiUser
    {
        bool SystemSession { get; }
        bool IsTheSystemUser { get; }
        int Id { get; }
        string UserName { get; }
        Claim[] Claims { get; }
        bool IsInGroup(int groupId);
        bool HasRole(int roleId);
    }
}
