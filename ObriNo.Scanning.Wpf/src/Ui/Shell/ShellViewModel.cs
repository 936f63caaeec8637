/*
 * Top-level conductor that sets the window title and, on initialization, resolves IAppViewModel
 * from the service locator and activates it as its single content.
 */
using Caliburn.Micro;
using System.Threading;
using System.Threading.Tasks;
using CommonServiceLocator;

namespace ObriNo.Scanning.Wpf.Ui.Shell
{
    public class ShellViewModel : Conductor<object>, IShell
    {
        private readonly IServiceLocator _serviceLocator;
    
        public ShellViewModel(IServiceLocator serviceLocator)
        {
            _serviceLocator = serviceLocator;
        }

        protected override async Task OnInitializeAsync(CancellationToken cancellationToken)
        {
            DisplayName = "ObriNo Scanning";

            await base.OnInitializeAsync(cancellationToken);

            await ActivateItem<IAppViewModel>();
        }

        /// <summary>
        /// Resolves T from the locator on each call, so whether a new instance is returned depends
        /// on how T is registered.
        /// </summary>
        public Task ActivateItem<T>()
        {
            var activeItem = _serviceLocator.GetInstance<T>();
            return base.ActivateItemAsync(activeItem);
        }
    }
}
