/*
 * Lets the user pick an event to work with, from recent local events read from the service and
 * from events available online through the OMS client, each within a date window. An online event
 * or a file can be imported. After an import the settings panel is shown and awaited, then the
 * event is read again and published through EventSelected, the only way a choice leaves this
 * screen. The overlay flags drive what the view shows during each step, and a load counter keeps
 * only the newest online query in effect.
 */
using ObriNo.Scanning.Wpf.Infrastructure;
using System.Threading;
using ObriNo.Scanning.Wpf.Models;
using ObriNo.Scanning.Wpf.OmsInterface;
using ObriNo.Scanning.Wpf.Service;
using ObriNo.Scanning.Wpf.Service.Contracts;
using Caliburn.Micro;
using log4net;
using System;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.SelectEvent
{
    public class SelectEventViewModel : ScreenEx
    {
        private readonly IService _service;
        private readonly IOmsClient _omsClient;

        /// <summary>
        /// Subscribers receive the chosen event; Subject.OnNext calls them synchronously on the
        /// calling thread.
        /// </summary>
        private readonly Subject<EventInfo> _eventSelectedObservable = new Subject<EventInfo>();

        private bool _showImportingOverlay;
        private string _importError;
        private bool _loadingOmsEvents;
        private DateTime _importToDate;
        private DateTime _importFromDate;
        private bool _showFileImportOverlay;
        /// <summary>
        /// Incremented by every online load; each load compares its own number with this one to
        /// tell whether a newer load has started.
        /// </summary>
        private int _onlineEventsLoad;

        public SelectEventViewModel(IService service, IOmsClient omsClient,
            IImportEventSettingsViewModel importEventSettings, IImportFileViewModel importFileViewModel)
        {
            _service = service;
            _omsClient = omsClient;
            ImportEventSettings = importEventSettings;
            FileImport = importFileViewModel;

            RecentEvents = new BindableCollection<EventSelectionViewModel>();
            OnlineEvents = new BindableCollection<OnlineEventsViewModel>();
        }

        public IObservableCollection<EventSelectionViewModel> RecentEvents { get; private set; }
        public IObservableCollection<OnlineEventsViewModel> OnlineEvents { get; private set; }

        public IObservable<EventInfo> EventSelected => _eventSelectedObservable;

        public IImportEventSettingsViewModel ImportEventSettings { get; private set; }

        public IImportFileViewModel FileImport { get; private set; }


        public bool ShowImportingOverlay
        {
            get => _showImportingOverlay;
            set => Set(ref _showImportingOverlay, value);
        }

        public bool ShowFileImportOverlay
        {
            get => _showFileImportOverlay;
            set => Set(ref _showFileImportOverlay, value);
        }

        public string ImportError
        {
            get => _importError;
            set => Set(ref _importError, value);
        }

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);
            try
            {
                ShowImportingOverlay = false;
                ShowFileImportOverlay = false;
                // Recent events cover 60 days back to 7 days ahead, and online events cover 60
                // days back to 14 days ahead. Both loads run at once and are awaited together.
                var eventLoad = LoadEvents(DateTime.Today.AddDays(-60), DateTime.Today.AddDays(7));

                // The backing fields are set directly so that the setters' reloads do not fire;
                // the two notifications after loading tell the view about the new dates.
                _importFromDate = DateTime.Today.AddDays(-60);
                _importToDate = DateTime.Today.AddDays(14);

                var omsLoad = LoadOnlineEvents(_importFromDate, _importToDate);
                await Task.WhenAll(eventLoad, omsLoad);
                NotifyOfPropertyChange(nameof(ImportFromDate));
                NotifyOfPropertyChange(nameof(ImportToDate));
            }
            catch (Exception e)
            {
            }
        }

        public async Task ShowAllEvents()
        {
            var now = DateTime.Today;
            // Replaces the recent list with the current calendar year, 1 January to 31 December.
            await LoadEvents(new DateTime(now.Year, 1, 1), new DateTime(now.Year, 12, 31));
        }

        private async Task LoadEvents(DateTime from, DateTime to)
        {
            try
            {
                // Events whose import failed are left out. On an exception the list keeps whatever
                // was added before it, and the error is not passed on.
                RecentEvents.Clear();
                foreach (var evt in (await _service.FindRecentEvents(from, to)).Where(e => e.State != EventState.ImportFailed))
                {
                    RecentEvents.Add(new EventSelectionViewModel
                    {
                        EventId = evt.EventId,
                        EventName = evt.EventName,
                        EventDate = evt.EventDate,
                        OpenFunc = OpenEvent
                    });
                }
            }
            catch (Exception e)
            {
            }
        }

        public DateTime ImportFromDate
        {
            get => _importFromDate;
            set
            {
                Set(ref _importFromDate, value);
                // Every date change starts a reload without awaiting it; errors end up in
                // ImportError. Only the latest reload fills the list.
                LoadOnlineEvents(ImportFromDate, ImportToDate);
            }
        }

        public DateTime ImportToDate
        {
            get => _importToDate;
            set
            {
                Set(ref _importToDate, value);
                LoadOnlineEvents(ImportFromDate, ImportToDate);
            }
        }

        private async Task LoadOnlineEvents(DateTime from, DateTime to)
        {
            // A load that a later one has overtaken leaves the list, the message and the flag to it.
            var load = ++_onlineEventsLoad;
            LoadingOmsEvents = true;
            ImportError = null;
            try
            {
                // When the client is not configured the online list is not cleared, so earlier
                // results stay alongside the message.
                if (!_omsClient.IsConfigured())
                {
                    ImportError = "Import settings have not been configured.  Please update configuration and re-try";
                    return;
                }

                // Cleared before the query, so the list stays empty until results arrive.
                OnlineEvents.Clear();
                var evts = await _omsClient.FindEvents(from, to);
                // Example: load 2 still awaits FindEvents when a date change starts load 3; when
                // load 2 resumes, 2 differs from 3, so its results are dropped.
                if (load != _onlineEventsLoad)
                    return;
                foreach (var evt in evts)
                {
                    OnlineEvents.Add(new OnlineEventsViewModel
                    {
                        OmsEventId = evt.ExternalId,
                        EventName = evt.Name,
                        EventDate = evt.Date,
                        ImportFunc = ImportEvent
                    });
                }
            }
            catch (Exception e)
            {
                if (load == _onlineEventsLoad)
                    ImportError = "There was en error loading available events.";
            }
            finally
            {
                if (load == _onlineEventsLoad)
                    LoadingOmsEvents = false;
            }
        }

        public bool LoadingOmsEvents
        {
            get => _loadingOmsEvents;
            set
            {
                Set(ref _loadingOmsEvents, value);
                // ShowOmsLoadingOverlay is computed from this flag, so its change has to be raised
                // here for the view to update.
                NotifyOfPropertyChange(() => ShowOmsLoadingOverlay);
            }
        }

        public bool ShowOmsLoadingOverlay => LoadingOmsEvents;

        private async Task ImportEvent(int omsEventId)
        {

            ImportError = null;
            try
            {
                // The settings panel is hidden and the importing overlay shown before the service
                // call, so only the overlay is visible during the import.
                ImportEventSettings.Hide();
                ShowImportingOverlay = true;
                var result = await _service.ImportEvent(omsEventId);
                await ImportEventSettings.Show(result);
                // Reached only after the settings panel's Show task completes; the event is read again, as the
                // settings step has changed its class limits.
                await OpenEvent(result.EventId);
            }
            catch (Exception e)
            {
                // After a failure the recent list is reloaded over the activation window, 60 days
                // back to 7 days ahead. The finally block then removes the overlay whatever the
                // outcome.
                ImportError = "There was en error importing the event. Please re-try.";
                await LoadEvents(DateTime.Today.AddDays(-60), DateTime.Today.AddDays(7));
            }
            finally
            {
                ShowImportingOverlay = false;
            }
        }

        public async Task ImportFromFile()
        {
            ImportEventSettings.Hide();
            ShowImportingOverlay = false;
            // The file overlay stays up while StartImport is awaited; once it returns an event,
            // the importing overlay replaces it for the settings step.
            ShowFileImportOverlay = true;
            try
            {
                var evt = await FileImport.StartImport();

                ShowImportingOverlay = true;
                ShowFileImportOverlay = false;

                await ImportEventSettings.Show(evt);
                await OpenEvent(evt.EventId);
            }
            catch (Exception)
            {
                // Any failure, from the file import through to reading the event back, ends with
                // this message; the finally block clears both overlays in every case.
                ImportError = "There was an error importing the file. Please re-try.";
            }
            finally
            {
                ShowImportingOverlay = false;
                ShowFileImportOverlay = false;
            }
        }
        
        private async Task OpenEvent(int eventId)
        {
            // Reads the event again by id before publishing, so subscribers get its current stored
            // state rather than the import result.
            OpenEvent(await _service.GetEvent(eventId));
        }

        private void OpenEvent(EventInfo evt)
        {
            _eventSelectedObservable.OnNext(evt);
        }
    }
}
