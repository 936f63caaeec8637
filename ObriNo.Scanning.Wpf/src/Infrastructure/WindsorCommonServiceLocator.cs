/*
 * Adapts the Windsor container to the CommonServiceLocator API: the base class's public lookups
 * call the two overrides here, and each passes the request straight to the container given at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Windsor;
using CommonServiceLocator;

namespace ObriNo.Scanning.Wpf.Infrastructure
{
    /// <summary>
    /// The service locator the view models take, resolving from the app's Windsor container.
    /// </summary>
    public class WindsorCommonServiceLocator : ServiceLocatorImplBase
    {
        private readonly IWindsorContainer _container;

        public WindsorCommonServiceLocator(IWindsorContainer container)
        {
            _container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            // A null key resolves the type's default component; any other key resolves the
            // component registered under that name, as the requested type.
            return key == null ? _container.Resolve(serviceType) : _container.Resolve(key, serviceType);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return _container.ResolveAll(serviceType).Cast<object>();
        }
    }
}
