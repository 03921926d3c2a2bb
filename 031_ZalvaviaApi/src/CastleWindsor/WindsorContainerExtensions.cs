/*
 * Registers configuration values and HTTP client services in a Windsor container, in two layers.
 * RegisterZalvaviaSystemClient reads option sections from the shared SystemConfiguration.Current
 * and registers each one as a fixed instance, along with a singleton client factory.
 * RegisterZalvaviaServiceDefaults calls it first. It then adds the Web API resolver, two clients
 * built through that factory, token validation, and this service's endpoint, metrics and host-name
 * options. Both methods return the same container so that calls can be chained.
 */
using System.Configuration;
using System.Web.Http.Dependencies;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Zalvavia.Api.Configuration;
using Zalvavia.Api.Hosting;
using Zalvavia.Api.Prometheus;
using Zalvavia.Api.Security;
using Zalvavia.Api.SystemClient;
using Zalvavia.CoreServices.API.SystemClient.v1;
namespace Zalvavia.Api.CastleWindsor
{
    public static class WindsorContainerExtensions
    {
        public static IWindsorContainer RegisterZalvaviaSystemClient(this IWindsorContainer container)
        {
            // An Instance registration hands out the object read here on every resolve, so
            // configuration is read once when registration runs.
            container.Register(
                Component.For<SystemCertificateOptions>().Instance(SystemConfiguration.Current.GetSystemCertificateOptions()));

            container.Register(
                Component.For<InternalAccessTokenOptions>().Instance(SystemConfiguration.Current.GetInternalAccessTokenOptions()));

            container.Register(
                Component.For<ServiceUrls>().Instance(SystemConfiguration.Current.GetServiceUrls()));            

            container.Register(
                Component.For<ISystemHttpClientFactory, SystemHttpClientFactory>().
                LifestyleSingleton());            

            container.Register(
                Component.For<ConnectionStringSettings>().Instance(SystemConfiguration.Current.GetDbConnection()));            

            return container;
        }

        public static IWindsorContainer RegisterZalvaviaServiceDefaults(this IWindsorContainer container, string serviceName)
        {
            // Service defaults include the system-client registrations, so a host needs only this
            // one call.
            container.RegisterZalvaviaSystemClient();

            // The resolver wraps this same container, so Web API lookups also see components
            // registered after this line.
            container.Register(
                Component.For<IDependencyResolver>().
                    Instance(new WindsorDependencyResolver(container)).
                    LifestyleSingleton());

            // The factory method runs on first resolve, and the singleton lifestyle keeps its
            // result. Each of these two clients gets its own CreateClient call for the
            // "CoreServices" name.
            container.Register(
                Component.For<ISystemServicesClient>().UsingFactoryMethod(kernel =>
                new SystemServicesClient(kernel.Resolve<ISystemHttpClientFactory>().CreateClient("CoreServices"))).
                LifestyleSingleton());

            container.Register(
                Component.For<IClosedSessionsProvider>().UsingFactoryMethod(kernel =>
                new ClosedSessionsProvider(kernel.Resolve<ISystemHttpClientFactory>().CreateClient("CoreServices"))).
                LifestyleSingleton());


            container.Register(
                Component.For<IInternalAccessTokenValidator>().
                    ImplementedBy<InternalAccessTokenValidator>().LifestyleSingleton());

                        
            // With no instance or factory given, Windsor constructs ZalvaviaAuthenticationOptions
            // itself and fills its constructor from the container.
            container.Register(
                Component.For<ZalvaviaAuthenticationOptions>().
                    LifestyleSingleton());
            // serviceName picks this service's endpoints from the hosting options, and the host
            // name is left at its default of null.
            container.Register(
                Component.For<ServiceEndpointsOptions>().
                    Instance(SystemConfiguration.Current.GetServiceEndpointsOptions(serviceName)));

            container.Register(
                Component.For<MetricsOptions>().
                    Instance(SystemConfiguration.Current.GetMetricsOptions()));

            container.Register(
                Component.For<ExternalHostNameOptions>().
                    Instance(SystemConfiguration.Current.GetExternalHostNameOptions()));

            return container;
        }
    }
}
