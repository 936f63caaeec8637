using Caliburn.Micro;
using Microsoft.Practices.ServiceLocation;

namespace ObriNo.Scanning.Wpf.Ui.Shell
{
    /// <summary>
    /// Top-level window conductor that resolves and shows one item at a time.
    /// </summary>
    public class ShellViewModel : Conductor<object>, IShell
    {
        private readonly IServiceLocator _serviceLocator;
    
        public ShellViewModel(IServiceLocator serviceLocator)
        {
            _serviceLocator = serviceLocator;
        }

        protected override void OnInitialize()
        {
            // Set before base.OnInitialize so the title is in place when the window first shows.
            DisplayName = "ObriNo Scanning";

            base.OnInitialize();

            ActivateItem<IAppViewModel>();
        }

        /// <summary>
        /// Resolves T through the service locator, so the activated instance depends on how T is
        /// registered.
        /// </summary>
        public void ActivateItem<T>()
        {
            var activeItem = _serviceLocator.GetInstance<T>();
            base.ActivateItem(activeItem);
        }
    }
}
