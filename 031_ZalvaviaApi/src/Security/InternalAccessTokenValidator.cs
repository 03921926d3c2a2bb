/*
 * Validates incoming JWTs against the issuer, audience and certificate options that the provider
 * also uses, and turns each valid token into a claims identity. Validate first looks in a cache
 * keyed by the raw token string. On a miss it runs full JWT validation and caches the resulting
 * identity. On both paths, a non-system principal is rejected if its session id is on the
 * closed-session blacklist. That blacklist is read from the closed sessions provider and kept for
 * SessionBlacklistRefreshInterval. Any failure returns null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Zalvavia.Caching;
using log4net;
using Microsoft.IdentityModel.Tokens;
using ILog = log4net.ILog;

namespace Zalvavia.Api.Security
{
    public class InternalAccessTokenValidator : IInternalAccessTokenValidator
    {
        public InternalAccessTokenValidator(InternalAccessTokenOptions options, IClosedSessionsProvider closedSessionsProvider)
        {
            _minTokenLifeTime = options.MinLifeTime;
            _validationParameters = new TokenValidationParameters
            {
                AuthenticationType = "ZALVAVIA Authentication",
                ValidIssuer = options.Issuer,
                ValidAudience = options.Audience,
                IssuerSigningKey = new X509SecurityKey(options.Certificate.LoadCertificate()),
                LifetimeValidator = (before, expires, securityToken, parameters) =>
                {
                    DateTime now = DateTime.UtcNow;
                    // Accepts a token only if it has not expired and its expiry is less than
                    // MaxLifeTime plus one minute from now, so a token issued with a longer
                    // lifetime is refused. The not-before value is ignored here. With a
                    // MaxLifeTime of 60 min, a token expiring in 30 min passes and one expiring in
                    // 62 min fails.
                    return expires != null && expires >= now && expires < now + options.MaxLifeTime + TimeSpan.FromMinutes(1);
                },
            };
            _cache = new ExpirationCache<string, ClaimsIdentity>(options.ValidatorCacheCleanupInterval);
            _closedSessionsProvider = closedSessionsProvider;
            
            // A zero or negative interval leaves _blacklistProvider null, which makes
            // IsBlacklisted always return false.
            if (options.SessionBlacklistRefreshInterval > TimeSpan.Zero)
            {
                var timeBasedCache = new ExpirationCache<string, HashSet<string>>(options.SessionBlacklistRefreshInterval);
                // The factory ignores its key, and IsBlacklisted always asks with the same key, so
                // there is one cached set that is reread after each interval.
                _blacklistProvider = new CachedValueProvider<string, HashSet<string>>(timeBasedCache, s => ReadSessionBlacklist());
            }
            else Log.Info("Session blacklisting disabled.");
        }
        
        public ClaimsIdentity Validate(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }

            if (_cache.TryGet(token, out var identity))
            {
                ClaimsPrincipal cachedPrincipal = new ClaimsPrincipal(identity);
                // A cached identity is rechecked on every hit, because its session may have been
                // closed after the token was first validated.
                if (!cachedPrincipal.IsSystem() && IsBlacklisted(cachedPrincipal.SessionId()))
                {
                    _cache.Remove(token);
                    Log.Debug("Token rejected since session has been closed.");
                    return null;
                }
                
                Log.Debug("Token found in cache.");
                return identity;
            }

            JwtSecurityTokenHandler handler = new JwtSecurityTokenHandler
            {
                InboundClaimTypeMap = JwtMapping.InboundClaimMap,
                InboundClaimFilter = JwtMapping.InboundClaimFilter
            };
            
            try
            {
                ClaimsPrincipal principal = handler.ValidateToken(token, _validationParameters, out SecurityToken validToken);
                identity = principal.Identity as ClaimsIdentity;
                
                if (!principal.IsSystem() && IsBlacklisted(principal.SessionId()))
                {
                    Log.Debug("Token rejected since session has been closed.");
                    return null;
                }
                
                // The identity is cached until MinLifeTime before the token expires, matching the
                // provider, so cache hits stop before the token's own expiry.
                _cache.Put(token, identity, validToken.ValidTo - _minTokenLifeTime);
                Log.Debug("Validation succeeded.");
                return identity;
            }
            catch (Exception ex)
            {
                Log.Debug("Validation failed.", ex);
                return null;
            }
        }

        private bool IsBlacklisted(string sessionId) =>
            _blacklistProvider?.Get(string.Empty).Contains(sessionId) ?? false;

        private HashSet<string> ReadSessionBlacklist()
        {
            try
            {
                Log.Debug("Reading session blacklist.");
                return new HashSet<string>(_closedSessionsProvider.GetClosedSessionIdsAsync().GetAwaiter().GetResult());
            }
            catch (Exception ex)
            {
                Log.Error("Failed to retrieve session blacklist.", ex);
                throw;
            }
        }
        

        private static readonly ILog Log = LogManager.GetLogger(typeof(InternalAccessTokenValidator));
        private readonly TokenValidationParameters _validationParameters;
        private readonly ExpirationCache<string, ClaimsIdentity> _cache;
        private readonly TimeSpan _minTokenLifeTime;
        private readonly IClosedSessionsProvider _closedSessionsProvider;
        private readonly CachedValueProvider<string, HashSet<string>> _blacklistProvider;
    }
}
