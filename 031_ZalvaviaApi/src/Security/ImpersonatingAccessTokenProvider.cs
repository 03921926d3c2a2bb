/*
 * Extends the internal token provider so that a token for a nonzero user id carries that user's
 * claims, fetched from the user claim provider, while user id 0 keeps the base provider's claims.
 * GetClaims is synchronous, so the asynchronous claim lookup is blocked on until it finishes.
 * Lookup failures are logged with the user id and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Claims;
using log4net;

namespace Zalvavia.Api.Security
{
    public class ImpersonatingAccessTokenProvider : InternalAccessTokenProvider
    {
        public ImpersonatingAccessTokenProvider(InternalAccessTokenOptions options, IUserClaimProvider userClaimProvider) : base(options)
        {
            _userClaimProvider = userClaimProvider;
        }

        protected override IEnumerable<Claim> GetClaims(int userId)
        {
            if (userId == 0)
            {
                return base.GetClaims(userId);
            }

            try
            {
                return _userClaimProvider.GetUserClaimsAsync(userId).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to retrieve user claims for user id={userId}.", ex);
                throw;
            }
        }
        
        private static readonly ILog Log = LogManager.GetLogger(typeof(ImpersonatingAccessTokenProvider));
        private readonly IUserClaimProvider _userClaimProvider;
    }
}
