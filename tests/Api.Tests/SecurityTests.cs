/*
 * Tests the access-token pieces against the shared services fixture. One test calls the Flaky
 * service through the system client factory, once as the system and once on behalf of user 5, and
 * checks that the first 503 is retried and that the service sees the caller the token names.
 * Another builds session and short-lived tokens and checks that the validator refuses them once
 * the session is closed, the token expires or its text is altered. The third drives the OWIN
 * authentication middleware through a hand-built pipeline whose end answers 200 only to an
 * authenticated request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Owin;
using Newtonsoft.Json.Linq;
using Owin;
using Xunit;
using Zalvavia.Api.Configuration;
using Zalvavia.Api.Security;

namespace Api.Tests
{
    [Collection("services")]
    public class SecurityTests
    {
        private readonly ServicesFixture _services;

        public SecurityTests(ServicesFixture services)
        {
            _services = services;
        }

        [Fact]
        public async Task SystemHttpClientFactory_SendsSystemAndImpersonatingTokens_AndRetriesBusyAnswers()
        {
            // Each row gives the user id for the client, the expected user name (null for the
            // plain system caller) and the expected system flag, which is true in both rows, so an
            // impersonating call still reports the system.
            foreach (var (userId, userName, system) in new[] { (0, (string)null, true), (5, "alice", true) })
            {
                // Reset for each row, so the count covers only this call; from 0, the first call
                // is odd and gets 503.
                _services.Flaky.Calls = 0;
                var answer = JObject.Parse(await _services.Client("Flaky", userId).GetStringAsync("whoami"));

                // Two calls: the first gets 503 and the retry succeeds, which the two retries on
                // 503 in serviceretry.xml allow.
                Assert.Equal(2, _services.Flaky.Calls);
                Assert.Equal(userId, (int)answer["userId"]);
                Assert.Equal(userName, (string)answer["userName"]);
                Assert.Equal(system, (bool)answer["system"]);
            }
        }

        [Fact]
        public void Validator_AcceptsValidToken_RefusesExpiredTokenAndClosedSession()
        {
            var options = SystemConfiguration.Current.GetInternalAccessTokenOptions();
            // Fetches closed sessions from the fixture's CoreServices over HTTP through the system
            // client.
            var closedSessions = new ClosedSessionsProvider(_services.Client("CoreServices"));
            var validator = new InternalAccessTokenValidator(options, closedSessions);

            var sessionClaims = new StaticClaims(new Claim("userId", "6"), new Claim("sessionId", "session-6"));
            // A token for user 6 that carries session-6, so the validator can later match it
            // against the closed sessions.
            var sessionToken = new ImpersonatingAccessTokenProvider(options, sessionClaims).GetToken(6);
            var identity = validator.Validate(sessionToken);
            Assert.Equal(6, new ClaimsPrincipal(identity).Id());

            // Closes the session directly in the CoreServices store.
            _services.Core.Store.ClosedSessions.Add("session-6");
            // accesstoken.xml sets the closed-session refresh interval to 0.1 s, so 300 ms leaves
            // time for at least one refresh.
            Thread.Sleep(300);
            Assert.Null(validator.Validate(sessionToken));

            // Keeps the fixture's certificate, issuer and audience, so only the lifetime differs;
            // MinLifeTime is zero because the fixture's 10-minute minimum would exceed the 3 s
            // maximum.
            var shortLived = new InternalAccessTokenOptions
            {
                Certificate = options.Certificate, Issuer = options.Issuer, Audience = options.Audience,
                MaxLifeTime = TimeSpan.FromSeconds(3), MinLifeTime = TimeSpan.Zero
            };
            var expiring = new InternalAccessTokenProvider(shortLived).GetToken();
            // exp is whole seconds, so the token has 2 to 3 s left here, room for a busy machine.
            Assert.NotNull(validator.Validate(expiring));
            // 3.5 s is past the 3 s lifetime, whichever way exp was rounded.
            Thread.Sleep(3500);
            Assert.Null(validator.Validate(expiring));
            // Replacing the last four characters changes the token's text, and the altered token
            // must also be refused.
            Assert.Null(validator.Validate(expiring.Substring(0, expiring.Length - 4) + "AAAA"));
        }

        [Fact]
        public async Task OwinAuthentication_LetsValidHeaderThrough_Answers401Otherwise()
        {
            // PipelineBuilder records what UseZalvaviaAuthentication registers, and Build chains
            // it in front of AuthorizedApp.
            var app = new PipelineBuilder();
            app.UseZalvaviaAuthentication(new ZalvaviaAuthenticationOptions(_services.Validator));
            var pipeline = app.Build();
            var token = new InternalAccessTokenProvider(SystemConfiguration.Current.GetInternalAccessTokenOptions()).GetToken();

            // A valid Zalvavia header, no header, the right token under the Bearer scheme, and the
            // Zalvavia scheme with a non-token; only the first should authenticate.
            var headers = new[] { new ZalvaviaAuthHeader(token).ToString(), null, "Bearer " + token, "Zalvavia not-a-token" };
            var statusCodes = new List<int>();
            foreach (var header in headers)
            {
                // A fresh context for each header, so no user or status carries over from the
                // previous request.
                var context = new OwinContext();
                if (header != null)
                {
                    context.Request.Headers["Authorization"] = new[] { header };
                }

                await pipeline.Invoke(context);
                statusCodes.Add(context.Response.StatusCode);
            }

            Assert.Equal(new[] { 200, 401, 401, 401 }, statusCodes);
        }

        /// <summary>
        /// Answers every user id with the claims given to its constructor, so the session test sets
        /// the userId and sessionId claims itself.
        /// </summary>
        private class StaticClaims : IUserClaimProvider
        {
            private readonly Claim[] _claims;

            public StaticClaims(params Claim[] claims)
            {
                _claims = claims;
            }

            public Task<IEnumerable<Claim>> GetUserClaimsAsync(int userId) => Task.FromResult<IEnumerable<Claim>>(_claims);
        }

        /// <summary>
        /// Plays the OWIN host: builds the middleware chain as registered and ends it with an app that
        /// answers 401 to an unauthenticated request.
        /// </summary>
        private class PipelineBuilder : IAppBuilder
        {
            /// <summary>
            /// Middleware types with their extra constructor arguments, in the order they were
            /// registered.
            /// </summary>
            private readonly List<(Type Type, object[] Args)> _middleware = new List<(Type, object[])>();

            public IAppBuilder Use(object middleware, params object[] args)
            {
                // Accepts only a middleware Type; the cast throws for a delegate or an instance.
                _middleware.Add(((Type)middleware, args));
                return this;
            }

            public OwinMiddleware Build()
            {
                OwinMiddleware next = new AuthorizedApp();
                // Walks the registrations backwards, so each middleware gets the one registered
                // after it as its next: with A then B registered, B wraps AuthorizedApp, A wraps
                // B, and A is returned.
                foreach (var (type, args) in Enumerable.Reverse(_middleware))
                {
                    // Passes next as the first constructor argument, followed by the arguments
                    // given to Use.
                    next = (OwinMiddleware)Activator.CreateInstance(type, new object[] { next }.Concat(args).ToArray());
                }

                return next;
            }
        }

        private class AuthorizedApp : OwinMiddleware
        {
            /// <summary>
            /// Last in the chain, so it has no next middleware.
            /// </summary>
            public AuthorizedApp() : base(null)
            {
            }

            public override Task Invoke(IOwinContext context)
            {
                // Answers 200 only when a middleware before it has set an authenticated user; a
                // missing user or identity counts as unauthenticated.
                context.Response.StatusCode = context.Request.User?.Identity?.IsAuthenticated == true ? 200 : 401;
                return Task.CompletedTask;
            }
        }
    }
}
