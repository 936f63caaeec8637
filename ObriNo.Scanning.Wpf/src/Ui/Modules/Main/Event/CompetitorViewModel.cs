/*
 * Shows one competitor's details and tyre list and lets the user edit the competitor, register,
 * unregister and delete tyres, and print or export a report. LoadCompetitor must run first: it
 * fills _competitorInfo, rebuilds the tyre location choices from the event's class limits and
 * loads the tyres. Every service call runs on a background task, and the results are applied back
 * on the calling thread. While the screen is active, tyre messages for the current competitor
 * reload the list. The report reads the same _tyresResult that the last load stored.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using ObriNo.Scanning.Wpf.Messages;
using ObriNo.Scanning.Wpf.Models;
using ObriNo.Scanning.Wpf.Reports;
using ObriNo.Scanning.Wpf.Service;
using ObriNo.Scanning.Wpf.Service.Contracts;
using ObriNo.Core;
using ObriNo.Core.Extensions;
using ObriNo.Core.Infrastructure;
using ObriNo.Core.UI;
using ObriNo.Scanning.Wpf.Infrastructure;
using Caliburn.Micro;
using ObriNo.Core.UI.Infrastructure;
using IMessenger = ObriNo.Core.IMessenger;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
    public class CompetitorViewModel : ScreenEx
    {
        /// <summary>
        /// Every read and write of competitor and tyre data goes through this service, always
        /// called inside Task.Run.
        /// </summary>
        private readonly Service.IService _service;
        private readonly IMessenger      _messenger;
        /// <summary>
        /// Backing list for the Tyres view; only LoadTyres fills it, and it replaces the whole
        /// contents each time.
        /// </summary>
        private readonly IObservableCollection<TyreInfoViewModel> _tyres;
            
        private string                                                       _tyreBarcode;
        private SelectionItem<TyreType>                                      _selectedTyreLocation;
        private TyreInfoViewModel                                            _selectedTyre;
        private readonly RelayCommand                                        _unregisterTyre;
        private readonly RelayCommand                                        _deleteTyre;
        private readonly RelayCommand                                        _cancelDeleteTyre;
        private readonly RelayCommand                                        _confirmDeleteTyre;
        private bool                                                         _showEditPanel;
        private string                                                       _editPassBarcode;
        private string                                                       _editLicenceNumber;
        private string                                                       _editNumber;
        private bool                                                         _showConfirmDelete;
        private TyreInfoViewModel                                            _tyreInfoToDelete;
        private CompetitorInfo                                               _competitorInfo;
        /// <summary>
        /// Raw result of the last GetCompetitorTyres call, kept so that CreateReport prints the
        /// same tyres the list shows; it stays null until a load succeeds.
        /// </summary>
        private IEnumerable<TyreInfo>                                        _tyresResult;
        private bool                                                         _printing;
        /// <summary>
        /// Message subscriptions made in OnActivateAsync and disposed in OnDeactivateAsync, so each
        /// activation holds exactly one set.
        /// </summary>
        private readonly IList<IDisposable> _subscriptions = new List<IDisposable>();

        public CompetitorViewModel(Service.IService service, IMessenger messenger)
        {
            _service     = service;
            _messenger   = messenger; 
            // Unregistering is offered only for a selected tyre not already unregistered, and
            // deleting only for one registered for this event; SelectedTyre raises
            // CanExecuteChanged so these predicates are checked again.
            _unregisterTyre = new RelayCommand(async () => await MarkTyreAsRemoved(SelectedTyre), () => SelectedTyre != null && SelectedTyre.IsUnregistered == false);
            _deleteTyre = new RelayCommand(() => ShowConfirmDeleteTyre(SelectedTyre), () => SelectedTyre != null && SelectedTyre.RegisteredForThisEvent == true);
            // Cancel and confirm are enabled only while the confirmation is showing; the
            // ShowConfirmDelete setter re-raises their CanExecuteChanged.
            _cancelDeleteTyre = new RelayCommand(() => HideConfirmDeleteTyre(), () => ShowConfirmDelete == true);
            _confirmDeleteTyre = new RelayCommand(async () => await DoDeleteTyre(), () => ShowConfirmDelete == true);
            _tyres = new BindableCollection<TyreInfoViewModel>();
            // The default view groups by Status and sorts by StatusCode, then newest
            // FirstRegistered first; for display, this view sort takes the place of the order
            // LoadTyres builds.
            Tyres = (ListCollectionView) CollectionViewSource.GetDefaultView(_tyres);
            Tyres.GroupDescriptions.Add(new PropertyGroupDescription {PropertyName = "Status"});
            Tyres.SortDescriptions.Add(new SortDescription{PropertyName = "StatusCode"});
            Tyres.SortDescriptions.Add(new SortDescription {PropertyName = "FirstRegistered", Direction = ListSortDirection.Descending});
            // Starts with the same Unknown, Front and Rear choices that LoadCompetitor uses when
            // the class has no tyre limits.
            TyreLocations = new BindableCollection<SelectionItem<TyreType>>( new []{TyreType.Unknown, TyreType.Front, TyreType.Rear}.Select(x => new SelectionItem<TyreType>{Id = (int) x, Item = x, Name = x.ToString()}));
            ShowConfirmDelete = false;
        }

        public ICommand UnregisterTyre
        {
            get { return _unregisterTyre; }
        }

        public ICommand DeleteTyre
        {
            get { return _deleteTyre; }
        }

        public ICommand CancelDeleteTyre => _cancelDeleteTyre;

        public ICommand ConfirmDeleteTyre => _confirmDeleteTyre;

        /// <summary>
        /// Calls the service with the current event and competitor and does not reload; the list
        /// refreshes when a TyreUnregistered message for this competitor arrives.
        /// </summary>
        private async Task MarkTyreAsRemoved(TyreInfoViewModel tyre)
        {
            try
            {
                await Task.Run(() =>
                {
                    return _service.UnregisterTyre(Event.TmsEventId, tyre.Barcode, _competitorInfo.ClassCode, _competitorInfo.CompetitorId, "Manual", null);
                });
            }
            catch (Exception exception)
            {
               
            }
        }

        public TyreInfoViewModel TyreInfoToDelete
        {
            get { return _tyreInfoToDelete; }
            set { Set(ref _tyreInfoToDelete, value); }
        }

        public bool ShowConfirmDelete
        {
            get { return _showConfirmDelete; }
            // The confirm and cancel commands derive their can-execute state from this flag, so
            // both must be told on every change.
            set
            {
                Set(ref _showConfirmDelete, value);
                _cancelDeleteTyre.RaiseCanExecuteChanged();
                _confirmDeleteTyre.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Keeps the tyre in TyreInfoToDelete so the confirm step acts on it even if the selection
        /// changes before confirming.
        /// </summary>
        private void ShowConfirmDeleteTyre(TyreInfoViewModel tyre)
        {
            TyreInfoToDelete = tyre;
            ShowConfirmDelete = true;
        }

        private void HideConfirmDeleteTyre()
        {
            ShowConfirmDelete = false;
        }

        /// <summary>
        /// Takes TyreInfoToDelete into a local before the await, so the delete acts on the tyre
        /// chosen when the confirmation opened. The panel closes only after the service call
        /// returns; if it throws, the panel stays open.
        /// </summary>
        private async Task DoDeleteTyre()
        {
            try
            {
                var tyre = TyreInfoToDelete;
                await Task.Run(() =>
                    {
                        return _service.DeleteTyre(Event.TmsEventId, tyre.Barcode, _competitorInfo.ClassCode,
                            _competitorInfo.CompetitorId, "Manual");
                    });

                HideConfirmDeleteTyre();
            }
            catch (Exception exception)
            {
            }
        }

        /// <summary>
        /// Called when the ViewModel is activated
        /// </summary>
        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // Each filter reads CompetitorId when a message arrives, so after LoadCompetitor
            // switches competitor only the new competitor's messages pass. ObserveOnDispatcher
            // moves LoadTyres onto the UI thread, because it changes the bound collection.
            _subscriptions.Add(_messenger.Register<TyreRegistered>()
                                         .Where(x => x.CompetitorId == CompetitorId)
                                         .ObserveOnDispatcher()
                                         .Subscribe(async x => await LoadTyres()));

            _subscriptions.Add(_messenger.Register<TyreUnregistered>()
                                         .Where(x => x.CompetitorId == CompetitorId)
                                         .ObserveOnDispatcher()
                                         .Subscribe(async x => await LoadTyres()));
            _subscriptions.Add(_messenger.Register<TyreUpdated>()
                                         .Where(x => x.CompetitorId == CompetitorId)
                                         .ObserveOnDispatcher()
                                         .Subscribe(async x => await LoadTyres()));

            _subscriptions.Add(_messenger.Register<TyreDeleted>()
                                         .Where(x => x.CompetitorId == CompetitorId)
                                         .ObserveOnDispatcher()
                                         .Subscribe(async x => await LoadTyres()));

            

            await base.OnActivateAsync(cancellationToken);
        }

        /// <summary>
        /// Called when the ViewModel is deactivated
        /// </summary>
        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // Disposing and clearing here keeps a later activation from subscribing a second time
            // on top of the old subscriptions.
            _subscriptions.ForEach(d => d.Dispose());
            _subscriptions.Clear();
            await base.OnDeactivateAsync(close, cancellationToken);
        }
        

        /// <summary>
        /// A ListCollectionView, typed by its interface so that the class loads without WPF (the app's container
        /// is checked under Mono).
        /// </summary>
        public ICollectionView Tyres { get; }

        public EventInfo Event { get; set; }

        public bool ShowEditPanel
        {
            get { return _showEditPanel; }
            // CanSaveChanges depends on this flag, so its binding must be refreshed too.
            set { Set(ref _showEditPanel, value);
                NotifyOfPropertyChange("CanSaveChanges");
            }
        }

        public TyreInfoViewModel SelectedTyre
        {
            get { return _selectedTyre; }
            // If the tyre being left had put its barcode into the entry box, the box is cleared. A
            // newly selected tyre that is neither registered for this event nor unregistered is
            // pre-filled for registration, along with a location.
            set
            {
                if (_selectedTyre != null)
                {
                    if (_selectedTyre.Barcode == TyreBarcode)
                    {
                        TyreBarcode = string.Empty;
                    }
                }
                Set(ref _selectedTyre, value);
                if (value != null)
                {
                    if (value.RegisteredForThisEvent == false && value.IsUnregistered == false)
                    {
                        TyreBarcode = value.Barcode;
                        // Picks the first non-Unknown choice, in list order, whose flags are all
                        // set in the tyre's TyreType, and falls back to the first entry (Unknown)
                        // when none match.
                        SelectedTyreLocation = TyreLocations.FirstOrDefault(x => x.Item != TyreType.Unknown && value.TyreType.HasFlag(x.Item)) ?? TyreLocations.FirstOrDefault();
                    }
                }
                _unregisterTyre.RaiseCanExecuteChanged();
                _deleteTyre.RaiseCanExecuteChanged();
                // Changing the selection hides any pending delete confirmation.
                ShowConfirmDelete = false;
            }
        }

        /// <summary>
        /// Falls back to 0, null or default values until a competitor is loaded.
        /// </summary>
        public int CompetitorId => _competitorInfo?.CompetitorId ?? 0;

        public string Name => _competitorInfo?.Name;

        public string Number
        {
            get { return _competitorInfo?.Number; }
            set
            {
                // Writes through to the loaded CompetitorInfo; SaveChanges uses these setters to
                // apply the values the server returned.
                _competitorInfo.Number = value;
                NotifyOfPropertyChange("Number");
            }
        }

        public int RaceClassId => _competitorInfo?.RaceClassId ?? 0;

        public string ClassCode => _competitorInfo?.ClassCode;

        public string ClassName => _competitorInfo?.ClassName;

        public string LicenceNumber
        {
            get { return _competitorInfo?.LicenceNumber; }
            set
            {
                _competitorInfo.LicenceNumber = value;
                NotifyOfPropertyChange("LicenceNumber");
            }
        }

        public string PassBarcode
        {
            get { return _competitorInfo?.PassBarcode; }
            set
            {
                _competitorInfo.PassBarcode = value;
                NotifyOfPropertyChange("PassBarcode");
            }
        }

        public int TmsCompetitorId => _competitorInfo?.TmsCompetitorId ?? 0;

        /// <summary>
        /// Copies the current values into the edit fields, so CanSaveChanges starts false until one
        /// of them differs.
        /// </summary>
        public void EditCompetitor()
        {
            EditNumber = Number;
            EditLicenceNumber = LicenceNumber;
            EditPassBarcode = PassBarcode;
            ShowEditPanel = true;
        }

        public void CancelChanges()
        {
            ShowEditPanel = false;
        }

        /// <summary>
        /// Comparison ignores case, so changing only the letter case (e.g. "ab12" to "AB12") does
        /// not enable saving; no edits count while the panel is hidden.
        /// </summary>
        public bool CanSaveChanges => ShowEditPanel && ( string.Compare(EditNumber, Number, StringComparison.OrdinalIgnoreCase) != 0
           ||  string.Compare(EditLicenceNumber, LicenceNumber, StringComparison.OrdinalIgnoreCase) != 0
           ||  string.Compare(EditPassBarcode, PassBarcode, StringComparison.OrdinalIgnoreCase) != 0);

        public async Task SaveChanges()
        {
            try
            {
                // The fields are set from the competitor the service returns, not from the edit
                // fields, so any value the server changes is what gets shown.
                var competitor = await Task.Run(() => _service.UpdateCompetitor(_competitorInfo.CompetitorId, EditNumber, EditLicenceNumber, EditPassBarcode));
                Number = competitor.Number;
                LicenceNumber = competitor.LicenceNumber;
                PassBarcode = competitor.PassBarcode;
                ShowEditPanel = false;
            }
            catch (Exception exception)
            {
                
            }
        }

        public string EditNumber
        {
            get { return _editNumber; }
            set
            {
                Set(ref _editNumber, value);
                NotifyOfPropertyChange("CanSaveChanges");
            }
        }

        public string EditLicenceNumber
        {
            get { return _editLicenceNumber; }
            set
            {
                Set(ref _editLicenceNumber, value);
                NotifyOfPropertyChange("CanSaveChanges");
            }
        }

        public string EditPassBarcode
        {
            get { return _editPassBarcode; }
            set
            {
                Set(ref _editPassBarcode, value);
                NotifyOfPropertyChange("CanSaveChanges");
            }
        }

        private async Task LoadTyres()
        {
            try
            {
                // The first Clear empties the list while loading. The second, after the await,
                // removes items another overlapping load (started by a message) may have added
                // meanwhile, so only this result remains.
                _tyres.Clear();
                _tyresResult = await Task.Run(() => _service.GetCompetitorTyres(CompetitorId));
                _tyres.Clear();
                // Tyres registered for this event come first, then the most recent first event
                // date; each history list is sorted newest first.
                _tyres.AddRange(_tyresResult
                                .OrderByDescending(x => x.RegisteredForThisEvent)
                                .ThenByDescending(x => x.FirstEventDate)
                                .Select(t => new TyreInfoViewModel
                                                    {
                                                        ItemType = t.ItemType,
                                                        Barcode = t.Barcode,
                                                        TyreType = t.TyreType,
                                                        RegisteredForThisEvent     = t.RegisteredForThisEvent,
                                                        NumberOfPreviousEvents = t.NumberOfPreviousEvents,
                                                        FirstRegistered = t.FirstEventDate,
                                                        IsRestricted = t.IsRestricted,
                                                        IsUnregistered = t.IsUnregistered,
                                                        IsAccountTyre = t.IsAccountTyre,
                                                        UnregisterdDate = t.UnregisterdDate,
                                                        History = t.History.OrderByDescending(x => x.EventDate).ToList()
                                                    }));
            }
            catch (Exception exception)
            {
              
            }
        }

        /// <summary>
        /// Closes the edit panel, fetches the competitor, and then Refresh raises change
        /// notifications for every property so bindings read the new _competitorInfo. The location
        /// choices are rebuilt before the tyres load, so SelectedTyre can match against them.
        /// </summary>
        public async Task LoadCompetitor(int competitorId)
        {
            try
            {
                ShowEditPanel = false;
                _competitorInfo = await Task.Run(() => _service.GetCompetitor(competitorId));
                Refresh();
                TyreLocations.Clear();
                TyreLocations.Add(new SelectionItem<TyreType>{Id = 0, Item = TyreType.Unknown, Name = TyreType.Unknown.ToString()});
                
                // Without an event or limits for the class, the choices are Unknown, Front and
                // Rear.
                if (Event != null && Event.ClassTyreLimits.TryGetValue(_competitorInfo.ClassCode, out var classTyreLimits))
                {
                    if (classTyreLimits.RecordWetTyres == true || classTyreLimits.RecordPracticeTyres == true)
                    {
                        if (classTyreLimits.RequireTyreType == true)
                        {
                            // Gives Unknown plus six choices, combining each of Dry, Wet and
                            // Practice with Front and Rear by XOR, named e.g. "Dry - Front" and
                            // "Dry - Rear".
                            TyreLocations.AddRange(new[] {TyreType.Dry, TyreType.Wet, TyreType.Practice}.SelectMany(t => new[] { TyreType.Front, TyreType.Rear }.Select(l => new {Type = t ^ l, Name = $"{t} - {l}" } ).Select( x => new SelectionItem<TyreType> { Id = (int)x.Type, Item = x.Type, Name = x.Name})));
                        }
                        else
                        {
                            // Wet or practice recording without a required location gives Unknown,
                            // Dry, Wet and Practice: four choices.
                            TyreLocations.AddRange(new[] { TyreType.Dry, TyreType.Wet, TyreType.Practice}.Select(t => new SelectionItem<TyreType> { Id = (int)t, Item = t, Name = t.ToString() }));
                        }
                    }
                    else
                    {
                        TyreLocations.AddRange(new[] {TyreType.Front, TyreType.Rear}.Select(t => new SelectionItem<TyreType> {Id = (int) t, Item = t, Name = t.ToString()}));
                    }
                }
                else
                {
                    TyreLocations.AddRange(new[] {TyreType.Front, TyreType.Rear}.Select(t => new SelectionItem<TyreType> {Id = (int) t, Item = t, Name = t.ToString()}));
                }
                // Resets the choice to Unknown, the first entry in every branch.
                SelectedTyreLocation = TyreLocations.FirstOrDefault();
                await LoadTyres();
            }
            catch (Exception exception)
            {
                
            }
        }

        public string TyreBarcode
        {
            get { return _tyreBarcode; }
            set {
                Set(ref _tyreBarcode, value);
                // Entering or clearing a barcode enables or disables the register action, whose
                // guard is CanRegisterTyre.
                NotifyOfPropertyChange("CanRegisterTyre");
            }
        }

        public IObservableCollection<SelectionItem<TyreType>> TyreLocations { get; }

        public SelectionItem<TyreType> SelectedTyreLocation
        {
            get { return _selectedTyreLocation; }
            set { Set(ref _selectedTyreLocation, value); }
        }

        public bool CanRegisterTyre => !string.IsNullOrWhiteSpace(TyreBarcode);

        public bool Printing
        {
            get { return _printing; }
            set { Set(ref _printing, value); }
        }

        /// <summary>
        /// Registers the barcode in the entry box for the current competitor at the current event.
        /// If the tyre history already has an unregistered entry for this event, that entry's
        /// TyreHistoryId is reused and the tyre is reregistered; otherwise a new history entry with
        /// a fresh Guid is registered.
        /// </summary>
        public async Task RegisterTyre()
        {
            try
            {
                // The tyre is marked restricted only when the class has limits and those limits
                // have RestrictTyres set.
                var restricted = Event.ClassTyreLimits.TryGetValue(ClassCode, out var limits) && limits.RestrictTyres;
                var tyreHistory = await Task.Run(() => _service.GetAccountTyresForCompetitor(CompetitorId, TyreBarcode));
                var unregisteredTyre = tyreHistory.FirstOrDefault(x => x.Unregistered && x.TmsEventId == Event.TmsEventId);
                if (unregisteredTyre != null)
                {
                    var newTyreHistory = new AccountTyreHistoryInfo
                                         {
                                             TyreHistoryId = unregisteredTyre.TyreHistoryId,
                                             ItemType = ItemType.Tyre,
                                             Barcode = TyreBarcode,
                                             TyreType = SelectedTyreLocation.Item,
                                             ClassCode = ClassCode,
                                             CompetitorName = Name,
                                             CreatedTimestamp = DateTime.UtcNow,
                                             DeviceId = "Manual",
                                             LastUpdate = DateTime.UtcNow,
                                             TmsEventId = Event.TmsEventId,
                                             EventDate = Event.EventDate,
                                             CompetitorId = CompetitorId,
                                             Restricted = restricted
                                         };
                    // ReregisterTyre and RegisterTyre receive Event.EventId, while the history
                    // entry carries Event.TmsEventId.
                    await Task.Run(() => _service.ReregisterTyre(Event.EventId, newTyreHistory, "Manual"));
                }
                else
                {
                    await Task.Run(() => _service.RegisterTyre(Event.EventId, new AccountTyreHistoryInfo
                                                                                     {
                                                                                         TyreHistoryId = Guid.NewGuid(),
                                                                                         ItemType = ItemType.Tyre,
                                                                                         Barcode = TyreBarcode,
                                                                                         TyreType = SelectedTyreLocation?.Item ?? TyreType.Unknown,
                                                                                         ClassCode = ClassCode,
                                                                                         CompetitorName = Name,
                                                                                         CreatedTimestamp = DateTime.UtcNow,
                                                                                         DeviceId = "Manual",
                                                                                         LastUpdate = DateTime.UtcNow,
                                                                                         TmsEventId = Event.TmsEventId,
                                                                                         EventDate = Event.EventDate,
                                                                                         CompetitorId = CompetitorId,
                                                                                         Restricted = restricted
                                                                                     }, "Manual"));
                }
                // The box is cleared only after the service call succeeds, so a failed
                // registration keeps the barcode for another try.
                TyreBarcode = string.Empty;
            }
            catch (Exception exception)
            {
                
            }
        }

        /// <summary>
        /// Builds, exports and opens the report entirely on a background task; Printing is set for
        /// the whole run and cleared afterwards, even after a failure.
        /// </summary>
        public async Task PrintToPdf()
        {
            Printing = true;
            await Task.Run(() =>
                           {
                               try
                               {
                                   var report = CreateReport();
                                   var file   = PrivenexFolders.GetMyDocumentsPath();
                                   // ExportToPdf takes the documents folder path, and its return
                                   // value is what gets passed to Process.Start.
                                   file = report.ExportToPdf(file);
                                   System.Diagnostics.Process.Start(file);
                               }
                               catch (Exception exception)
                               {

                               }
                           });
            Printing = false;
        }

        /// <summary>
        /// The report is prepared on a background task, but PrintDocument runs on the calling
        /// thread because it shows a WPF dialog.
        /// </summary>
        public async Task Print()
        {
            Printing = true;
            try
            {
                var report = await Task.Run(() => CreateReport());
                await PrintDocument(report);
            }
            catch (Exception exception)
            {

            }
            Printing = false;
        }

        /// <summary>
        /// Shows the print dialog and sends the report to the chosen printer. A cancelled dialog
        /// still completes the task with true; an exception thrown here faults the returned task.
        /// </summary>
        protected Task PrintDocument(ReportBase report)
        {
            var result = new TaskCompletionSource<bool>();
            try
            {
                if (report != null)
                {
                    var pd = new System.Windows.Controls.PrintDialog
                             {
                                 PageRangeSelection       = System.Windows.Controls.PageRangeSelection.AllPages,
                                 UserPageRangeEnabled     = false,
                             };
                    if (pd.ShowDialog().IsTrue())
                    {
                        // Uses the copy count from the dialog's print ticket, defaulting to 1 when
                        // none is set.
                        var copies = (short)(pd.PrintTicket.CopyCount ?? 1);
                        var printer = pd.PrintQueue.FullName;
                        report.Print(printer, copies);
                    }
                    result.SetResult(true);
                }
            }
            catch (Exception exception)
            {
                result.SetException(exception);
            }
            return result.Task;
        }

        /// <summary>
        /// Uses the competitor and tyre list from the last loads, and prepares the report before
        /// returning it, so callers can print or export it straight away.
        /// </summary>
        private CompetitorDetailReport CreateReport()
        {
            var report = new CompetitorDetailReport(_competitorInfo, _tyresResult);
            report.PrepareReport();
            return report;
        }
    }
}
