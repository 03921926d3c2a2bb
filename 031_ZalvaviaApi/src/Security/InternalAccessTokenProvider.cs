/*
 * Issues signed JWTs for internal calls and reuses each one per user id until shortly before it
 * expires. GetToken asks a cache-backed value provider for the user's token. On a miss,
 * CreateToken builds one from GetClaims, the configured issuer and audience, and the certificate
 * loaded once in the constructor. Subclasses can override CreateToken or GetClaims to change what
 * a token contains.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Zalvavia.Caching;
using Microsoft.IdentityModel.Tokens;

namespace Zalvavia.Api.Security
{
    public class InternalAccessTokenProvider : IInternalAccessTokenProvider
    {
        public InternalAccessTokenProvider(InternalAccessTokenOptions options)
        {
            _options = options;
            _certificate = options.Certificate.LoadCertificate();
            var cache = new ExpirationCache<int, TokenWrapper>(t => t.ExpirationTime,
                options.ProviderCacheCleanupInterval);
            _provider = new CachedValueProvider<int, TokenWrapper>(cache);
        }
        
        public string GetToken(int userId = 0) => _provider.Get(userId, CreateToken).Token;

        protected virtual TokenWrapper CreateToken(int userId)
        {
            var securityTokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(GetClaims(userId)),
                Issuer = _options.Issuer,
                Audience = _options.Audience,
                Expires = DateTime.UtcNow.Add(_options.MaxLifeTime),
                SigningCredentials = new X509SigningCredentials(_certificate)
            };
            var jwtHandler = new JwtSecurityTokenHandler();
            SecurityToken securityToken = jwtHandler.CreateToken(securityTokenDescriptor);
            // The cache expiry is set MinLifeTime earlier than the token's own expiry. For
            // example, a MaxLifeTime of 60 min and a MinLifeTime of 5 min mean a token is reused
            // for up to 55 of its 60 minutes.
            return new TokenWrapper(jwtHandler.WriteToken(securityToken), securityTokenDescriptor.Expires.Value - _options.MinLifeTime);
        }

        protected virtual IEnumerable<Claim> GetClaims(int userId)
        {
            // The base token carries only a userId claim of 0, whatever user id is passed in.
            yield return new Claim("userId", 0.ToString());
        }
        
        private readonly InternalAccessTokenOptions _options;
        private readonly System.Security.Cryptography.X509Certificates.X509Certificate2 _certificate;
        private readonly CachedValueProvider<int, TokenWrapper> _provider;

        protected class TokenWrapper
        {
            public TokenWrapper(string token, DateTime expirationTime)
            {
                Token = token;
                ExpirationTime = expirationTime;
            }

            public string Token { get; }
            public DateTime ExpirationTime { get; }
        }
    }
}
