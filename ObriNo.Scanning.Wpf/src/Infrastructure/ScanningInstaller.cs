using System.Linq;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Nancy;
using Nancy.Bootstrapper;
using Nancy.ModelBinding;
using ObriNo.Core;
using ObriNo.Core.Data;
using ObriNo.Core.Infrastructure;
using ObriNo.Scanning.Wpf.Data;
using ObriNo.Scanning.Wpf.OmsInterface;
using ObriNo.Scanning.Wpf.Properties;
using ObriNo.Scanning.Wpf.Service;
using ObriNo.Scanning.Wpf.Web;
using ObriNo.Scanning.Wpf.Web.Bootstrappers.Windsor;
using ObriNo.Scanning.Wpf.Web.Infrastructure.Upload;
using ObriNo.Scanning.Wpf.Web.Modules;
using ObriNo.Scanning.Wpf.Web.Modules.api;
using ObriNo.Scanning.Wpf.Web.Requests.Binding;

namespace ObriNo.Scanning.Wpf.Infrastructure
{
    /// <summary>
    /// Registers the service layer (one messenger, the database on the given SQLite file, made or
    /// upgraded when first resolved, the OMS client and the service) and the scanners' web API:
    /// the Nancy modules, engine and bootstrapper, and WebHost, which the app starts and stops.
    /// </summary>
    public class ScanningInstaller : IWindsorInstaller
    {
        private readonly string _databaseFile;
        private readonly string _webHostUrl;

        public ScanningInstaller(string databaseFile)
            : this(databaseFile, Settings.Default.WebHostUrl)
        {
        }

        public ScanningInstaller(string databaseFile, string webHostUrl)
        {
            _databaseFile = databaseFile;
            _webHostUrl = webHostUrl;
        }

        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            if (!container.Kernel.GetFacilities().OfType<PrivenexLoggerFacility>().Any())
            {
                container.AddFacility<PrivenexLoggerFacility>();
            }
            // The bootstrapper and the request-scope interceptor take the container itself.
            if (!container.Kernel.HasComponent(typeof(IWindsorContainer)))
            {
                container.Register(Component.For<IWindsorContainer>().Instance(container));
            }
            container.Kernel.ProxyFactory.AddInterceptorSelector(new NancyRequestScopeInterceptorSelector());

            container.Register(
                Component.For<IMessenger>().ImplementedBy<Messenger>(),
                Component.For<IDbScriptRunner>().ImplementedBy<DbScriptRunner>().DependsOn(Dependency.OnValue("databaseFile", _databaseFile)),
                Component.For<IDb>().ImplementedBy<Db>().OnCreate(db => db.PrepareDb()),
                Component.For<IOmsClient>().ImplementedBy<OmsClient>(),
                Component.For<IService>().ImplementedBy<ServiceImpl>(),

                Component.For<IFileUploadHandler>().ImplementedBy<LocalStorageHandler>(),
                Component.For<IModelBinder>().ImplementedBy<FileUploadRequestBinder>(),
                // The modules are named, not looked for in the assembly: its WPF types cannot be loaded under Mono.
                Classes.From(typeof(MainModule), typeof(EventModule), typeof(FileUploadModule), typeof(PingModule))
                    .BasedOn<INancyModule>().WithServiceBase().LifestyleScoped<NancyPerWebRequestScopeAccessor>(),
                Component.For<NancyRequestScopeInterceptor>().LifestyleTransient(),
                Component.For<INancyEngine>().ImplementedBy<NancyEngine>(),
                Component.For<INancyBootstrapper, INancyModuleCatalog, IRootPathProvider, IModelBinderLocator>().ImplementedBy<WindsorNancyBootstrapper>(),
                Component.For<WebHost>().DependsOn(Dependency.OnValue("url", _webHostUrl)));
        }
    }
}
