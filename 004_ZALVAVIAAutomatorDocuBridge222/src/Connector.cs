/*
 * Exposes a docuBridge connector to MEF and builds connections to the Zalvavia services.
 * Initialize fills a Windsor container with the system client, HTTP-backed service clients, a
 * token validator and options, then resolves the service client that Connect depends on, so
 * Initialize must run before Connect. Connect turns the settings' mode into a
 * DocuBridgeConnection: by user id or name, by credentials, or locally without a check. The static
 * constructor lets assembly loads fall back to assemblies already loaded in the domain.
 */
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Zalvavia.Api.CastleWindsor;
using Zalvavia.Api.Configuration;
using Zalvavia.Api.Hosting;
using Zalvavia.Api.Prometheus;
using Zalvavia.Api.Security;
using Zalvavia.Api.SystemClient;
using Zalvavia.CoreServices.API.SystemClient.v1;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net.Http;
using Castle.MicroKernel;
using Castle.MicroKernel.Context;
using Zalvavia.Configuration;

namespace ZALVAVIA.Automator.DocuBridge222
{
    /// <summary>
    /// Provides a connector to docuBridge API.
    /// </summary>
    [Export(typeof(docuBridge.IDocuBridgeConnector))]
    public class Connector : docuBridge.IDocuBridgeConnector
    { 
        private readonly IWindsorContainer _container = new WindsorContainer();
        /// <summary>
        /// Stays null until Initialize runs, and every Connect branch passes it to the connection.
        /// </summary>
        private IZalvaviaServiceClient _zalvaviaClient;

        static Connector()
        {
            // Registered once per domain, before the first use of the type.
            AppDomain.CurrentDomain.AssemblyResolve += (o, args) =>
            {
                // Matches the requested name against a loaded assembly's full name or its simple
                // name. A request carrying a different version therefore finds nothing, returns
                // null, and the load fails as usual.
                return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(asm => asm.FullName == args.Name || asm.GetName().Name == args.Name);
            };
        }

        /// <summary>
        /// Initializes the docuBridgeConnector.
        /// </summary>
        public void Initialize(bool isAutomatorContext)
        {
            _container.RegisterZalvaviaSystemClient();
            _container.Register(Component.For<System.Web.Http.Dependencies.IDependencyResolver>()
                .Instance(new WindsorDependencyResolver(_container))
                .LifestyleSingleton());

            // The factory runs on first resolve, and the singleton lifestyle keeps that one client
            // on the "CoreServices" HTTP client. The factory resolves ISystemHttpClientFactory, so
            // that factory must already be registered.
            _container.Register(
                Component.For<ISystemServicesClient>()
                    .UsingFactoryMethod((kernel, context) =>
                    new SystemServicesClient(kernel.Resolve<ISystemHttpClientFactory>().CreateClient("CoreServices"))
                    )
                    .LifestyleSingleton());

            _container.Register(Component.For<IClosedSessionsProvider>()
                .UsingFactoryMethod((kernel, context) =>
                    new ClosedSessionsProvider(kernel.Resolve<ISystemHttpClientFactory>().CreateClient("CoreServices"))
                )
                .LifestyleSingleton());

            _container.Register(Component.For<IInternalAccessTokenValidator>().ImplementedBy<InternalAccessTokenValidator>().LifestyleSingleton());

            // Both options instances are read from the current configuration once, at
            // registration, so later configuration changes are not seen.
            _container.Register(Component.For<ZalvaviaAuthenticationOptions>().LifestyleSingleton(),
                Component.For<MetricsOptions>().Instance(SystemConfiguration.Current.GetMetricsOptions()),
                Component.For<ExternalHostNameOptions>().Instance(SystemConfiguration.Current.GetExternalHostNameOptions()));

            _container.Register(Component.For<IZalvaviaServiceClient>().ImplementedBy<ZalvaviaServiceClient>().LifestyleSingleton());
            // Resolving here builds the client and its dependencies at once, so a missing
            // registration fails in Initialize rather than in Connect.
            _zalvaviaClient = _container.Resolve<IZalvaviaServiceClient>();
        }

        /// <summary>
        /// Connects to the Zalvavia application and returns a docuBridgeConnector connection.
        /// </summary>
        public docuBridge.IDocuBridge Connect(docuBridge.ConnectionSettings settings)
        {
            // Only the Service and User branches assign this; ForcedLocal returns early and an
            // unknown mode throws.
            DocuBridgeConnection connection;
            switch (settings.Mode)
            {
                case docuBridge.ConnectMode.Service: //the automator supplies the user id of the trigger user
                {
                    // Stays 0 when neither a user id nor a user name is given.
                    var userId = 0;
                    // A user id of 0 counts as absent, so the user name is tried instead.
                    if (settings.UserId.HasValue && settings.UserId != 0)
                    {
                        var user = _zalvaviaClient.GetUser(settings.UserId.Value);
                        // A user that is unknown or marked deleted is rejected.
                        if (user == null || user.Deleted)
                        {
                            throw new ArgumentException($"No active user with user id '{settings.UserId}' found.");
                        }

                        userId = user.Id;
                    }
                    else if (!string.IsNullOrEmpty(settings.UserName))
                    {
                        var user = _zalvaviaClient.GetUser(settings.UserName);
                        if (user == null || user.Deleted)
                        {
                            throw new ArgumentException($"No active user with user name '{settings.UserName}' found.");
                        }

                        userId = user.Id;
                    }

                    connection = new DocuBridgeConnection(_zalvaviaClient, userId);
                    break;
                }
                case docuBridge.ConnectMode.User: //username/password must be supplied
                    // The password and the optional base address are used only to obtain the
                    // token.
                    var jwtToken = _zalvaviaClient.GetToken(settings.UserName, settings.Password, settings.BaseAddressOverride);
                    connection = new DocuBridgeConnection(_zalvaviaClient, jwtToken);
                    break;
                case docuBridge.ConnectMode.ForcedLocal: // local settings only (e.g. the database): no service session, no check
                    // No user, no token, and no CheckConnection call.
                    return new DocuBridgeConnection(_zalvaviaClient, 0);
                default:
                    throw new ArgumentException($"Unsupported connect mode '{settings.Mode}'.");
            }

            // Runs for the Service and User modes, so a failing connection surfaces before the
            // caller gets it.
            connection.CheckConnection();
            return connection;
        }

        public string GetZalvaviaConfigPath()
        {
            return ZalvaviaConfigFolder.Path;
        }
    }
}
