/*
 * Adapts a Windsor container to IServiceLocator through resolution contexts. Each context records
 * every object it resolves and releases them back to the container when disposed, so tracked
 * components end with the context. The root context is created once in the constructor and shared,
 * while CreateResolutionContext returns a fresh, independent one for a shorter scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Windsor;

namespace ObriNo.Core.Infrastructure
{
    public class WindsorServiceLocator : IServiceLocator
    {
        private readonly IWindsorContainer _container;

        public WindsorServiceLocator(IWindsorContainer container)
        {
            this._container = container;

            this.RootResolutionContext = new WindsorResolutionContext(_container);
        }

        public IResolutionContext RootResolutionContext
        {
            get;
        }

        public IResolutionContext CreateResolutionContext()
        {
            return new WindsorResolutionContext(_container);
        }

        public class WindsorResolutionContext : IResolutionContext
        {
            private readonly IWindsorContainer _container;
            /// <summary>
            /// An instance is added once per Resolve call, so an object resolved twice is listed
            /// twice and released twice on Dispose.
            /// </summary>
            private readonly List<object> _resolvedObjects = new List<object>();

            public WindsorResolutionContext(IWindsorContainer container)
            {
                this._container = container;
            }

            public TService Resolve<TService>()
            {
                var obj = this._container.Resolve<TService>();
                this._resolvedObjects.Add(obj);
                return obj;
            }

            public object Resolve(Type serviceType)
            {
                var obj = this._container.Resolve(serviceType);
                this._resolvedObjects.Add(obj);
                return obj;
            }

            public TService Resolve<TService>(object args)
            {
                // Each public property of args becomes a name/value argument, so new { count = 3 }
                // passes "count" with the value 3. A null args throws before anything is resolved.
                var arguments = args.GetType().GetProperties().Select(p => new KeyValuePair<string, object>(p.Name, p.GetValue(args))).ToList();
                var obj = this._container.Resolve<TService>(arguments);
                this._resolvedObjects.Add(obj);
                return obj;
            }

            public void Dispose()
            {
                foreach (var obj in this._resolvedObjects)
                {
                    this._container.Release(obj);
                }

                this._resolvedObjects.Clear();
            }

            public void Release(object obj)
            {
                this._container.Release(obj);
                this._resolvedObjects.Remove(obj);
            }
        }
    }
}
