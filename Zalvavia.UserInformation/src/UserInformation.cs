using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Zalvavia.Caching;
using Zalvavia.CoreServices.API.v5;

namespace Zalvavia.UserInformation
{
    /// <summary>
    /// A Foundation user as the user management knows it.
    /// </summary>
    public class User
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public string Description { get; set; }

        public bool Deleted { get; set; }
    }

    /// <summary>
    /// A Foundation user group.
    /// </summary>
    public class Group
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public bool Deleted { get; set; }
    }

    /// <summary>
    /// Looks users up by id or name; an unknown one gives null.
    /// </summary>
    public interface IUsers
    {
        User this[int id] { get; }

        User this[string name] { get; }
    }

    /// <summary>
    /// Looks groups up by name; an unknown one gives null.
    /// </summary>
    public interface IGroups
    {
        Group this[string name] { get; }
    }

    /// <summary>
    /// Users and groups of the user management, deleted ones included.
    /// </summary>
    public interface IUserInformation
    {
        IUsers Users { get; }

        IGroups Groups { get; }
    }

    /// <summary>
    /// Reads all users and all groups from the core services and keeps them for a minute, so repeated
    /// lookups cost no requests. Names are compared case-insensitively.
    /// </summary>
    public class CachedUserInformationClient : IUserInformation, IUsers, IGroups
    {
        private static readonly TimeSpan Lifetime = TimeSpan.FromMinutes(1);
        private readonly ICoreServicesClient _client;
        private readonly CachedValueProvider<string, User[]> _users;
        private readonly CachedValueProvider<string, Group[]> _groups;

        public CachedUserInformationClient(HttpClient httpClient)
        {
            _client = new CoreServicesClient(httpClient);
            _users = new CachedValueProvider<string, User[]>(new ExpirationCache<string, User[]>(Lifetime), k => ReadUsers());
            _groups = new CachedValueProvider<string, Group[]>(new ExpirationCache<string, Group[]>(Lifetime), k => ReadGroups());
        }

        public IUsers Users => this;

        public IGroups Groups => this;

        User IUsers.this[int id] => _users.Get(string.Empty).FirstOrDefault(u => u.Id == id);

        User IUsers.this[string name] => _users.Get(string.Empty).FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase));

        Group IGroups.this[string name] => _groups.Get(string.Empty).FirstOrDefault(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase));

        private User[] ReadUsers() =>
            (_client.Users_GetAllAsync(deleted: true).GetAwaiter().GetResult() ?? new List<UserInfoDto>())
            .Select(u => new User { Id = u.Id, Name = u.Name, Email = u.Email, Description = u.Description, Deleted = u.Deleted }).ToArray();

        private Group[] ReadGroups() =>
            (_client.Groups_GetAllAsync(deleted: true).GetAwaiter().GetResult() ?? new List<GroupDto>())
            .Select(g => new Group { Id = g.Id, Name = g.Name, Deleted = g.Deleted }).ToArray();
    }
}
