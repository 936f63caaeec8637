/*
 * Runs the Main module as a loop between two screens. Activation shows an event picker. Picking an
 * event marks it current in the service and opens its event screen. Closing that screen brings up
 * a new picker. Each subscription takes a single notification, so every screen instance causes at
 * most one switch.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive;
using System.Reactive.Linq;
using ObriNo.Scanning.Wpf.Infrastructure;
using ObriNo.Scanning.Wpf.Service;
using ObriNo.Scanning.Wpf.Service.Contracts;
using ObriNo.Scanning.Wpf.Ui.Modules.Main.Event;
using ObriNo.Scanning.Wpf.Ui.Modules.Main.SelectEvent;
using Caliburn.Micro;
using CommonServiceLocator;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main
{
    public class MainModuleViewModel : Conductor<IScreen>, IModule
    {
        private readonly IServiceLocator _serviceLocator;
        private readonly IService _service;

        public MainModuleViewModel(IServiceLocator serviceLocator, IService service)
        {
            _serviceLocator = serviceLocator;
            _service = service;
        }

        public string Name { get { return "Main"; } }
        /// <summary>
        /// Returns a new icon object on every read.
        /// </summary>
        public object Icon { get { return new MainIconViewModel(); } }
        public int Order { get { return 1; } }

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            ShowEventSelection();
            await base.OnActivateAsync(cancellationToken);

        }

        /// <summary>
        /// The service learns the current event before the event screen is resolved and given it,
        /// and the close handler is attached before the screen is activated.
        /// </summary>
        private void OpenEvent(EventInfo evt)
        {
            _service.SetCurrentEvent(evt.EventId);

            var model = _serviceLocator.GetInstance<EventViewModel>();

            model.EventClosed.Take(1).Subscribe(x => ShowEventSelection());

            model.SetEvent(evt);

            ActivateItemAsync(model);
        }

        private void ShowEventSelection()
        {
            var model = _serviceLocator.GetInstance<SelectEventViewModel>();

            // Selecting an event replaces this picker with the event screen through ActivateItemAsync.
            model.EventSelected.Take(1).Subscribe(OpenEvent);

            ActivateItemAsync(model);
        }
    }
}
