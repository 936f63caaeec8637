using System;
using System.Linq;
using System.Reactive.Linq;
using Castle.MicroKernel.ModelBuilder.Inspectors;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.Resolvers.SpecializedResolvers;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using ObriNo.Core.Infrastructure;
using ObriNo.Core.UI.Infrastructure;
using ObriNo.Scanning.Wpf.Properties;
using ObriNo.Scanning.Wpf.Ui.Modules;
using ObriNo.Scanning.Wpf.Ui.Modules.Main;
using ObriNo.Scanning.Wpf.Ui.Modules.Main.Event;
using ObriNo.Scanning.Wpf.Ui.Modules.Main.Event.Reports;
using ObriNo.Scanning.Wpf.Ui.Modules.Main.SelectEvent;
using ObriNo.Scanning.Wpf.Ui.Modules.Settings;
using ObriNo.Scanning.Wpf.Ui.Shell;
using ObriNo.Scanning.Wpf.Web;
using Privenex.Licencing;
using Privenex.Updater;

namespace ObriNo.Scanning.Wpf.Infrastructure
{
    /// <summary>
    /// Registers the UI over ScanningInstaller's services: the UI services, the licence client (which starts
    /// ScanningInstaller's web API once the licence is valid) and the updater (their servers' URLs are settings),
    /// and every view model. The shell, the app screen and the modules live
    /// as long as the app; the event picker, the event screen and all its panels, reports and import steps are
    /// made anew each time, as they subscribe when activated and drop their subscriptions when deactivated.
    /// </summary>
    public class UiInstaller : IWindsorInstaller
    {
        private readonly string _licenceServerUrl;
        private readonly string _updateServerUrl;
        private readonly string _licenceFolder;

        public UiInstaller()
            : this(Settings.Default.LicenceServerUrl, Settings.Default.UpdateServerUrl, PrivenexFolders.GetAppDataPath(""))
        {
        }

        public UiInstaller(string licenceServerUrl, string updateServerUrl, string licenceFolder)
        {
            _licenceServerUrl = licenceServerUrl;
            _updateServerUrl = updateServerUrl;
            _licenceFolder = licenceFolder;
        }

        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Kernel.Resolver.AddSubResolver(new CollectionResolver(container.Kernel));
            // The view models take what they need in their constructors; their settable properties are state,
            // not dependencies (filled in, a conductor's ActiveItem would add a report to the reports twice).
            var builder = container.Kernel.ComponentModelBuilder;
            builder.RemoveContributor(builder.Contributors.OfType<PropertiesDependenciesModelInspector>().Single());

            container.Register(
                Component.For<CommonServiceLocator.IServiceLocator>().ImplementedBy<WindsorCommonServiceLocator>(),
                Component.For<IDialog>().ImplementedBy<Dialog>(),
                Component.For<IDispatcherScheduler>().ImplementedBy<UiDispatcherScheduler>(),
                Component.For<INetworkMonitor>().ImplementedBy<NetworkMonitor>(),
                Component.For<ILicense>().ImplementedBy<RhinoLicense>().DependsOn(
                    Dependency.OnValue("legacyFileName", System.IO.Path.Combine(_licenceFolder, "Scanning.lic")),
                    Dependency.OnValue("fileName", System.IO.Path.Combine(_licenceFolder, "Scanning.licence.json")),
                    Dependency.OnValue("licenceType", LicenceType.Scanning)),
                // The scanners' web API serves only under a valid licence: it starts once a validation, an access
                // code or an imported licence file makes the licence valid, and never while it is refused.
                Component.For<ILicenceServiceClient>().ImplementedBy<LicenceServiceClient>()
                    .DependsOn(Dependency.OnValue("licenceServerUrl", _licenceServerUrl))
                    .OnCreate((kernel, client) => client.LicenceStateChanged.Where(_ => client.IsLicenceValid)
                        .Subscribe(_ => kernel.Resolve<WebHost>().Start())),
                Component.For<IUpdateProcessor>().ImplementedBy<UpdateProcessor>().DependsOn(
                    Dependency.OnValue("product", "Scanning"),
                    Dependency.OnValue("currentVersion", typeof(UiInstaller).Assembly.GetName().Version),
                    Dependency.OnValue("updateServerUrl", _updateServerUrl)),

                Component.For<IShell>().ImplementedBy<ShellViewModel>(),
                Component.For<IAppViewModel>().ImplementedBy<AppViewModel>(),
                Component.For<IModule>().ImplementedBy<MainModuleViewModel>(),
                Component.For<IModule>().ImplementedBy<SettingsModuleViewModel>(),

                Component.For<SelectEventViewModel>().LifestyleTransient(),
                Component.For<IImportEventSettingsViewModel>().ImplementedBy<ImportEventSettingsViewModel>().LifestyleTransient(),
                Component.For<IImportFileViewModel>().ImplementedBy<ImportFileViewModel>().LifestyleTransient(),
                Component.For<EventViewModel>().LifestyleTransient(),
                Component.For<MainHeaderViewModel>().LifestyleTransient(),
                Component.For<LogViewModel>().LifestyleTransient(),
                Component.For<CompetitorsViewModel>().LifestyleTransient(),
                Component.For<CompetitorViewModel>().LifestyleTransient(),
                Component.For<AddCompetitorViewModel>().LifestyleTransient(),
                Component.For<ReRegisterItemsViewModel>().LifestyleTransient(),
                Component.For<EventClassSettingsViewModel>().LifestyleTransient(),
                Component.For<SearchViewModel>().LifestyleTransient(),
                Component.For<ReportsViewModel>().LifestyleTransient(),
                Component.For<IReportViewModel>().ImplementedBy<ScanLogReportViewModel>().LifestyleTransient(),
                Component.For<IReportViewModel>().ImplementedBy<RestrictedTyreUsageReportViewModel>().LifestyleTransient(),
                Component.For<ConnectionStatusViewModel>().LifestyleTransient(),
                Component.For<SyncStatusViewModel>().LifestyleTransient());
        }
    }
}
