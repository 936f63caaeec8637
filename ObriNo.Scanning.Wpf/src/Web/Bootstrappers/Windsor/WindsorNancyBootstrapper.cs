using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Castle.Windsor;
using Nancy;
using Nancy.Bootstrapper;
using Nancy.ModelBinding;

namespace ObriNo.Scanning.Wpf.Web.Bootstrappers.Windsor
{
    /// <summary>
    /// Takes Nancy's engine, modules and model binders from the app's container, so the modules
    /// share the app's services and messenger. The modules are scoped to a request: the engine's
    /// HandleRequest runs inside a scope of its own (NancyRequestScopeInterceptor).
    /// </summary>
    public class WindsorNancyBootstrapper : INancyBootstrapper, INancyModuleCatalog, IRootPathProvider, IModelBinderLocator
    {
        private readonly IWindsorContainer _container;

        public WindsorNancyBootstrapper(IWindsorContainer container)
        {
            _container = container;
        }

        public INancyEngine GetEngine()
        {
            return _container.Resolve<INancyEngine>();
        }

        public IEnumerable<INancyModule> GetAllModules(NancyContext context)
        {
            return _container.ResolveAll<INancyModule>();
        }

        /// <summary>
        /// The app's own folder, which holds Views and Web/AppPackages.
        /// </summary>
        public string GetRootPath()
        {
            return Path.GetDirectoryName(typeof(WindsorNancyBootstrapper).Assembly.Location);
        }

        public IModelBinder GetBinderForType(Type modelType, NancyContext context)
        {
            return _container.ResolveAll<IModelBinder>().FirstOrDefault(b => b.CanBind(modelType));
        }
    }
}
