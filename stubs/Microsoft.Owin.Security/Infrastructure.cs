// Stand-in for Microsoft.Owin.Security.Infrastructure (package not served): the middleware asks its
// handler for a ticket and, when one comes back, hands the identity on as the request's user.
using System.Security.Claims;
using System.Threading.Tasks;

namespace Microsoft.Owin.Security.Infrastructure
{
    public abstract class AuthenticationMiddleware<TOptions> : OwinMiddleware where TOptions : AuthenticationOptions
    {
        protected AuthenticationMiddleware(OwinMiddleware next, TOptions options) : base(next)
        {
            Options = options;
        }

        public TOptions Options { get; set; }

        /// <summary>
        /// Called once per request.
        /// </summary>
        protected abstract AuthenticationHandler<TOptions> CreateHandler();

        public override async Task Invoke(IOwinContext context)
        {
            AuthenticationHandler<TOptions> handler = CreateHandler();
            handler.Initialize(Options, context);
            AuthenticationTicket ticket = await handler.AuthenticateAsync();
            if (ticket?.Identity != null)
            {
                // Replaces any earlier user with a principal that holds only this identity, and
                // does so for every options object. Katana instead adds the identity to the
                // existing user, and authenticates up front only in Active mode.
                context.Request.User = new ClaimsPrincipal(ticket.Identity);
            }

            if (Next != null)
            {
                await Next.Invoke(context);
            }
        }
    }

    public abstract class AuthenticationHandler<TOptions> where TOptions : AuthenticationOptions
    {
        protected IOwinContext Context { get; private set; }

        protected IOwinRequest Request => Context.Request;

        public TOptions Options { get; private set; }

        internal void Initialize(TOptions options, IOwinContext context)
        {
            Options = options;
            Context = context;
        }

        public Task<AuthenticationTicket> AuthenticateAsync() => AuthenticateCoreAsync();

        protected abstract Task<AuthenticationTicket> AuthenticateCoreAsync();
    }
}
