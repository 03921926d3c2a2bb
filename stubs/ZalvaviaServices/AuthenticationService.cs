// Stand-in for the remote Foundation authentication services (user login at the web front).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zalvavia.Api.Security;
using Zalvavia.CoreServices.API.v5;

namespace ZalvaviaServices
{
    /// <summary>
    /// Login with user name and password (the passwords are seeded from AuthenticationServices.json:
    /// {"passwords": {"name": "password"}}; the users are those of the core services) and logout. A login
    /// opens a session: the cookie zalvavia_user gets a token with the user's claims and a new session id,
    /// signed like the service tokens; a logout closes the session, so its token is refused from then on.
    /// A refused login is answered 412 with {"message": ...}.
    /// </summary>
    public class AuthenticationService : ServiceModule
    {
        public class Data
        {
            public Dictionary<string, string> Passwords { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        private readonly CoreServicesService _core;
        private readonly InternalAccessTokenOptions _options;

        public AuthenticationService(CoreServicesService core, InternalAccessTokenOptions options, string dataFolder = null) : base("AuthenticationServices", CoreServicesClient.JsonSettings)
        {
            _core = core;
            _options = options;
            Store = LoadData<Data>(dataFolder);
            Route("POST", "api/auth/v1/basicauth/login", Login, anonymous: true);
            Route("POST", "api/auth/v1/session/logout", r =>
            {
                _core.CloseSession(r.User.SessionId() ?? throw new ServiceException(400, "Not a user session."));
                return null;
            });
        }

        public Data Store { get; }

        private object Login(ServiceRequest r)
        {
            var login = JObject.Parse(string.IsNullOrEmpty(r.Body) ? "{}" : r.Body);
            var name = (string)login["userName"];
            var user = _core.FindUser(name);

            if (user == null || !Store.Passwords.TryGetValue(user.Name, out var password) || password != (string)login["password"])
            {
                throw new ServiceException(412, JsonConvert.SerializeObject(new { message = "Invalid user name or password." }));
            }

            var claims = new List<Claim>
            {
                new Claim(ZalvaviaPrincipalExtensions.UserIdClaim, user.Id.ToString(CultureInfo.InvariantCulture)),
                new Claim(ZalvaviaPrincipalExtensions.UserNameClaim, user.Name),
                new Claim(ZalvaviaPrincipalExtensions.SessionIdClaim, Guid.NewGuid().ToString("N"))
            };
            claims.AddRange((user.Groups ?? new UsmSubjectIdDto[0]).Select(g => new Claim(ZalvaviaPrincipalExtensions.GroupIdClaim, g.Id.ToString(CultureInfo.InvariantCulture))));
            claims.AddRange((user.Roles ?? new UsmSubjectIdDto[0]).Select(g => new Claim(ZalvaviaPrincipalExtensions.RoleIdClaim, g.Id.ToString(CultureInfo.InvariantCulture))));
            var handler = new JwtSecurityTokenHandler();
            var token = handler.CreateToken(new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(claims),
                Issuer = _options.Issuer,
                Audience = _options.Audience,
                Expires = DateTime.UtcNow.Add(_options.MaxLifeTime),
                SigningCredentials = new X509SigningCredentials(_options.Certificate.LoadCertificate())
            });
            r.ResponseCookies.Add(new KeyValuePair<string, string>("zalvavia_user", handler.WriteToken(token)));
            return null;
        }
    }
}
