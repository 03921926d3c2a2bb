/*
 * Adapts the Windsor container to Web API's dependency resolver and scope interfaces. A single
 * lookup returns null for an unregistered type instead of throwing, while a multiple lookup
 * returns every registered implementation as an array. BeginScope opens a Windsor scope that lasts
 * until the returned object is disposed. The resolver's own Dispose does nothing, so the
 * container's lifetime stays with whoever created it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Web.Http.Dependencies;
using Castle.MicroKernel.Lifestyle;
using Castle.Windsor;

namespace Zalvavia.Api.CastleWindsor
{
    public sealed class WindsorDependencyResolver : IDependencyResolver
    {
        private readonly IWindsorContainer _container;

        public WindsorDependencyResolver(IWindsorContainer container)
        {
            _container = container;
        }

        public object GetService(Type t)
        {
            if (!_container.Kernel.HasComponent(t))
            {
                return null;
            }

            return _container.Resolve(t);
        }

        public IEnumerable<object> GetServices(Type t)
        {
            // ToArray resolves all components now rather than lazily, and gives an empty array
            // when none are registered.
            return _container.ResolveAll(t).Cast<object>().ToArray();
        }

        public IDependencyScope BeginScope()
        {
            return new WindsorDependencyScope(_container);
        }

        public void Dispose()
        {
        }
    }

    public sealed class WindsorDependencyScope : IDependencyScope
    {
        private readonly IWindsorContainer _container;
        private readonly IDisposable _scope;

        public WindsorDependencyScope(IWindsorContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            _container = container;
            // This scope is closed in Dispose. Between the two, scoped components resolve to one
            // instance per scope.
            _scope = container.BeginScope();
        }

        public object GetService(Type t)
        {
            return _container.Kernel.HasComponent(t) ? _container.Resolve(t) : null;
        }

        public IEnumerable<object> GetServices(Type t)
        {
            return _container.ResolveAll(t).Cast<object>().ToArray();
        }

        public void Dispose()
        {
            _scope.Dispose();
        }
    }
}
