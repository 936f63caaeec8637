using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using Castle.Windsor;
using log4net.Config;
using ObriNo.Core.Infrastructure;
using ObriNo.Scanning.Wpf.Infrastructure;
using ObriNo.Scanning.Wpf.Ui.Shell;

namespace ObriNo.Scanning.Wpf
{
    /// <summary>
    /// The app's start: builds the Windsor container from the scanning installer (the database under the
    /// application-data folder) and the UI installer, which Caliburn resolves from; on start-up it shows the
    /// shell, whose licence check starts the scanners' web API once the licence is valid (see UiInstaller), and
    /// on exit disposes the container, which stops the API if it was started.
    /// </summary>
    public class AppBootstrapper : BootstrapperBase
    {
        private WindsorContainer _container;

        public AppBootstrapper()
        {
            Initialize();
        }

        protected override void Configure()
        {
            XmlConfigurator.Configure();
            _container = new WindsorContainer();
            _container.Install(new ScanningInstaller(PrivenexFolders.GetDbPath("Scanning.db3", null)), new UiInstaller());
        }

        protected override object GetInstance(Type service, string key)
        {
            return key == null ? _container.Resolve(service) : _container.Resolve(key, service);
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            return _container.ResolveAll(service).Cast<object>();
        }

        protected override async void OnStartup(object sender, StartupEventArgs e)
        {
            await DisplayRootViewForAsync<IShell>();
        }

        protected override void OnExit(object sender, EventArgs e)
        {
            // Disposing the container stops the web API where the licence started it.
            _container.Dispose();
        }
    }
}
