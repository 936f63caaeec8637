// Stand-in for Caliburn.Micro's WPF platform assembly (not served here): the bootstrapper base that the app's
// start derives from. It installs the WPF platform provider, hands IoC to the derived container, hooks the
// application's start and exit, and shows the root view for a view model.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Caliburn.Micro
{
    public abstract class BootstrapperBase
    {
        private bool _isInitialized;

        public void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }

            _isInitialized = true;
            PlatformProvider.Current = new XamlPlatformProvider();
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;
            Configure();

            var application = Application.Current
                              ?? throw new InvalidOperationException("The bootstrapper needs a running Application.");
            application.Startup += OnStartup;
            application.Exit += OnExit;
        }

        protected virtual void Configure()
        {
        }

        protected virtual object GetInstance(Type service, string key)
        {
            if (service == null || service.IsAbstract)
            {
                throw new InvalidOperationException(
                    $"No instance of {service?.FullName ?? key}: override GetInstance to supply one.");
            }

            return Activator.CreateInstance(service);
        }

        protected virtual IEnumerable<object> GetAllInstances(Type service)
        {
            return new[] { GetInstance(service, null) };
        }

        protected virtual void BuildUp(object instance)
        {
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        protected virtual void OnExit(object sender, EventArgs e)
        {
        }

        protected Task DisplayRootViewForAsync<TViewModel>()
        {
            return DisplayRootViewForAsync(typeof(TViewModel));
        }

        protected async Task DisplayRootViewForAsync(Type viewModelType)
        {
            var viewModel = IoC.GetInstance(viewModelType, null);
            var view = ViewLocator.LocateForModel(viewModel, null, null);
            ViewModelBinder.Bind(viewModel, view, null);

            // A root view that is not a Window throws here. Caliburn.Micro's window manager would
            // instead wrap such a view in a new Window.
            var window = view as Window
                         ?? throw new InvalidOperationException($"The root view of {viewModelType} is not a window.");

            if (Application.Current != null)
            {
                Application.Current.MainWindow = window;
            }

            if (viewModel is IDeactivate deactivate)
            {
                window.Closed += async (s, e) => await deactivate.DeactivateAsync(true, CancellationToken.None);
            }

            if (viewModel is IActivate activate)
            {
                await activate.ActivateAsync(CancellationToken.None);
            }

            window.Show();
        }
    }
}
