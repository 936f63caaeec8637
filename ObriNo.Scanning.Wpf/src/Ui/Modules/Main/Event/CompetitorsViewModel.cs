/*
 * Drives an event's competitors screen. It holds a list of classes, the competitors of the
 * selected class, and one active child page beside them: competitor details, add competitor, or
 * re-register items. Activation registers messenger handlers and loads the classes; choosing a
 * class loads its competitors, and choosing a competitor opens and loads the details page. Besides
 * the real classes, the list can hold entries with negative ids: -1 ("Unscanned drivers") and,
 * when scrutineering cards are enabled, -2 ("Missing scrutineering cards"). SetEvent must run
 * before activation or any command, since every load reads the event id.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ObriNo.Core;
using ObriNo.Core.Comparers;
using ObriNo.Scanning.Wpf.Infrastructure;
using ObriNo.Scanning.Wpf.Messages;
using ObriNo.Scanning.Wpf.Models;
using ObriNo.Scanning.Wpf.Service;
using ObriNo.Scanning.Wpf.Service.Contracts;
using Caliburn.Micro;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
    /// <summary>
    /// Conductor with at most one active child screen. Setting SelectedCompetitor, AddCompetitor
    /// and Reregister switch the active child, and passing null deactivates it.
    /// </summary>
    public class CompetitorsViewModel : Conductor<ScreenEx>.Collection.OneActive
    {
        private readonly Service.IService _service;
        private readonly IMessenger _messenger;

        // Child view models:
        private readonly CompetitorViewModel _competitorViewModel;
        private readonly AddCompetitorViewModel _addCompetitorViewModel;
        /// <summary>
        /// Child page shown by Reregister. Its close callback deactivates the active item.
        /// </summary>
        private readonly ReRegisterItemsViewModel _reregisterItemsViewModel;
        /// <summary>
        /// Shown through OverlayViewModel rather than as the active child, so it can appear over
        /// whichever page is open.
        /// </summary>
        private readonly EventClassSettingsViewModel _settingsViewModel;

        /// <summary>
        /// Sort order for the Number column when the competitor list is rebuilt.
        /// </summary>
        private readonly NumberComparer _numberComparer = new NumberComparer();
        private CompetitorInfoViewModel _selectedCompetitor;
        private ClassViewModel _selectedClasse;
        /// <summary>
        /// Set by SetEvent. Every service call here reads its EventId, and LoadCompetitors reads
        /// its ClassTyreLimits.
        /// </summary>
        private EventInfo _eventInfo;
        private bool _showSelectClassMessage;
        /// <summary>
        /// Messenger subscriptions made in OnActivateAsync. OnDeactivateAsync disposes and clears
        /// them, so a later activation does not leave two handlers for the same message.
        /// </summary>
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();
        /// <summary>
        /// Read from the app settings on activation. It decides whether LoadClasses adds the -2
        /// entry.
        /// </summary>
        private bool _showScColumn;
        private bool _showSettingsOverlay;
        private object _overlayViewModel;

        /// <summary>
        /// Child view models come from the caller and are reused on every activation rather than
        /// created per use.
        /// </summary>
        public CompetitorsViewModel(Service.IService service,
                                    IMessenger messenger,
                                    CompetitorViewModel competitorViewModel,
                                    AddCompetitorViewModel addCompetitorViewModel,
                                    ReRegisterItemsViewModel reregisterItemsViewModel,
                                    EventClassSettingsViewModel settingsViewModel)
        {
            _service = service;
            _messenger = messenger;
            _competitorViewModel = competitorViewModel;
            _addCompetitorViewModel = addCompetitorViewModel;
            _reregisterItemsViewModel = reregisterItemsViewModel;
            _settingsViewModel = settingsViewModel;

            DisplayName = "Competitors";
            Competitors = new BindableCollection<CompetitorInfoViewModel>();
            Classes = new BindableCollection<ClassViewModel>();
        }

        public IObservableCollection<ClassViewModel> Classes { get; private set; }

        public IObservableCollection<CompetitorInfoViewModel> Competitors { get; private set; }

        /// <summary>
        /// Selected class entry. Its ClassId is positive for a real class or negative for one of
        /// the entries LoadClasses adds.
        /// </summary>
        public ClassViewModel SelectedClasse
        {
            get { return _selectedClasse; }
            set
            {
                _selectedClasse = value;
                NotifyOfPropertyChange("SelectedClasse");

                if (value == null)
                {
                    Competitors.Clear();
                }
                else
                {
                    // Not awaited, so the setter returns before the list is filled.
                    // LoadCompetitors drops its result if the selection has changed by the time
                    // the data arrives.
                    LoadCompetitors(value.ClassId);
                }

                // Only a real class (ClassId > 0) hides the prompt shown by AddCompetitor.
                // Choosing a negative entry leaves the prompt as it is.
                if (ShowSelectClassMessage && value != null && value.ClassId > 0)
                {
                    ShowSelectClassMessage = false;
                }
            }
        }

        /// <summary>
        /// Selecting a competitor opens the details page and loads that competitor into it.
        /// Clearing the selection deactivates the active child, which also closes an add or
        /// re-register page.
        /// </summary>
        public CompetitorInfoViewModel SelectedCompetitor
        {
            get { return _selectedCompetitor; }
            set
            {
                _selectedCompetitor = value;
                NotifyOfPropertyChange("SelectedCompetitor");

                if (value != null)
                {
                    // Load the competitor information page
                    if (ActiveItem != _competitorViewModel)
                    {
                        // Not awaited. LoadCompetitor runs on the child straight away, whether or
                        // not activation has finished.
                        ActivateItemAsync(_competitorViewModel);
                    }

                    _competitorViewModel.LoadCompetitor(value.CompetitorId);
                }
                else
                {
                    ActivateItemAsync(null);
                }
            }
        }

        /// <summary>
        /// Must be called before the screen is activated. The details page also receives the event
        /// so it can load competitors against it.
        /// </summary>
        public void SetEvent(EventInfo evt)
        {
            _eventInfo = evt;
            _competitorViewModel.Event = evt;
        }

        public bool ShowScColumn
        {
            get { return _showScColumn; }
            set
            {
                _showScColumn = value;
                NotifyOfPropertyChange("ShowScColumn");
            }
        }

        /// <summary>
        /// Order matters here. Subscriptions come first. ShowScColumn is set before LoadClasses,
        /// because LoadClasses reads it. The selection is cleared so LoadClasses finds no previous
        /// class to restore and falls back to the first entry. Any exception skips the remaining
        /// steps but still lets the base activation run.
        /// </summary>
        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            try
            {
                // Each handler filters on the publishing thread, then runs on the dispatcher, so
                // it can touch the bound collections.
                _subscriptions.Add(_messenger.Register<CompetitorsResynchronized>()
                                             .Where(x => SelectedClasse != null)
                                             .ObserveOnDispatcher()
                                             .Subscribe(async x =>
                                             {
                                                 // Update our view if the requested class competitors have been resynchronized (e.g. new drivers collected)
                                                 await LoadCompetitors(SelectedClasse.ClassId);
                                             }));

                _subscriptions.Add(_messenger.Register<CompetitorsChanged>()
                                             .Where(x => SelectedClasse != null)
                                             .ObserveOnDispatcher()
                                             .Subscribe(async x =>
                                             {
                                                 // Update our view if the competitors have been changed (e.g. won't race status)
                                                 await LoadCompetitors(SelectedClasse.ClassId);
                                             }));

                _subscriptions.Add(_messenger.Register<TyreRegistered>()
                                             .Where(x => SelectedClasse != null)
                                             .ObserveOnDispatcher()
                                             .Subscribe(async x =>
                                             {
                                                 // Reload the class and competitor view models accordingly
                                                 await OnTyresChanged(x.ClassId);
                                             }));

                // Not filtered on a selected class, because Reload reloads every class and checks
                // the selection itself.
                _subscriptions.Add(_messenger.Register<TyresRegistered>()
                                             .ObserveOnDispatcher()
                                             .Subscribe(async x =>
                                             {
                                                 await Reload();
                                             }));

                _subscriptions.Add(_messenger.Register<TyreUnregistered>()
                                             .Where(x => SelectedClasse != null)
                                             .ObserveOnDispatcher()
                                             .Subscribe(async x =>
                                             {
                                                 // Reload the class and competitor view models accordingly
                                                 await OnTyresChanged(x.ClassId);
                                             }));

                _subscriptions.Add(_messenger.Register<TyreUpdated>()
                                             .Where(x => SelectedClasse != null)
                                             .ObserveOnDispatcher()
                                             .Subscribe(async x =>
                                             {
                                                 // Reload the class and competitor view models accordingly
                                                 await OnTyresChanged(x.ClassId);
                                             }));

                _subscriptions.Add(_messenger.Register<TyreDeleted>()
                                             .Where(x => SelectedClasse != null)
                                             .ObserveOnDispatcher()
                                             .Subscribe(async x =>
                                             {
                                                 // Reload the class and competitor view models accordingly
                                                 await OnTyresChanged(x.ClassId);
                                             }));

                // The column, and the -2 entry, appear only when a ScrutineeringCard item setting
                // exists and is enabled. If no such setting exists, both stay hidden.
                var cardItemType = (await _service.GetAppSettings()).ItemSettings.FirstOrDefault(x => x.ItemSettingType == ItemType.ScrutineeringCard);
                ShowScColumn = cardItemType != null && cardItemType.IsEnabled;

                SelectedClasse = null;
                await LoadClasses();
            }
            catch (Exception)
            {
            }

            await base.OnActivateAsync(cancellationToken);
        }

       

        /// <summary>
        /// Rebuilds the class list and restores the previous selection when its id still exists.
        /// Otherwise it selects the first entry, which is always the -1 entry. Setting
        /// SelectedClasse at the end starts a competitor load through its setter.
        /// </summary>
        private async Task LoadClasses()
        {
            // Captured before Classes.Clear so the same class can be re-selected after the
            // rebuild.
            var selectedCls = (int?)SelectedClasse?.ClassId;
            var classesRaw = (await Task.Run(() => _service.GetClasses(_eventInfo.EventId, true))).ToList();
            Classes.Clear();
            // Example: classes with 10 competitors and 7 scanned, 5 and 5 scanned, and 0
            // competitors give an "Unscanned drivers" count of 3. Only the first class passes this
            // filter.
            var unscanned = classesRaw.Where(c => c.CompetitorCount > 0 && c.ScannedCompetitorCount < c.CompetitorCount).ToList();
            Classes.Add(new ClassViewModel()
            {
                ClassId = -1,
                Name = "Unscanned drivers",
                CompetitorCount = unscanned.Count == 0 ? 0 : unscanned.Sum(c => c.CompetitorCount - c.ScannedCompetitorCount),
            });

            if (ShowScColumn)
            {
                // Add to the class list an entry for the competitors whose scrutineering card has not been scanned
                var counts = classesRaw.Where(c => c.CompetitorCount > 0 && c.ScCompetitorCount < c.CompetitorCount).ToList();
                Classes.Add(new ClassViewModel()
                {
                    ClassId = -2,
                    Name = "Missing scrutineering cards",
                    CompetitorCount = counts.Count == 0 ? 0 : counts.Sum(c => c.CompetitorCount - c.ScCompetitorCount),
                });
            }

            // Real classes follow the negative entries. Those with HasCompetitors true come first,
            // then all are ordered by Name.
            Classes.AddRange(classesRaw.Select(c => new ClassViewModel()
            {
                ClassId = c.ClassId,
                Code = c.ClassCode,
                Name = c.ClassName,
                CompetitorCount = c.CompetitorCount,
                ScannedCompetitorCount = c.ScannedCompetitorCount,
                ScCompetitorCount = c.ScCompetitorCount
            }).OrderByDescending(c => c.HasCompetitors).ThenBy(c => c.Name));

            // A null selectedCls matches no entry, so the fallback picks the first entry.
            SelectedClasse = Classes.FirstOrDefault(c => c.ClassId == selectedCls) ?? Classes.FirstOrDefault();
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            _subscriptions.ForEach(d => d.Dispose());
            _subscriptions.Clear();
            await base.OnDeactivateAsync(close, cancellationToken);
        }

        /// <summary>
        /// A positive classId asks the service for that class. -1 and -2 instead fetch every
        /// competitor of the event and filter them here. Errors are swallowed and leave the current
        /// list unchanged.
        /// </summary>
        private async Task LoadCompetitors(int classId)
        {
            IEnumerable<CompetitorInfo> results;
            try
            {
                if (classId > 0)
                {
                    results = await Task.Run(() => _service.GetCompetitorsForClass(_eventInfo.EventId, classId));
                }
                else
                {
                    // Unscanned competitors:
                    results = (await Task.Run(() => _service.GetCompetitors(_eventInfo.EventId, DateTime.MinValue)))
                                .Select(c =>
                                {
                                    // A class code missing from ClassTyreLimits gets a
                                    // default-constructed limits object. For -2 the filter keeps
                                    // competitors whose card is not scanned. For -1 it keeps those
                                    // with no dry tyres, or with fewer dry or wet tyres than the
                                    // class warning thresholds.
                                    Service.Contracts.ClassTyreLimitsInfo classLimits;
                                    if (!_eventInfo.ClassTyreLimits.TryGetValue(c.ClassCode, out classLimits))
                                    {
                                        classLimits = new Service.Contracts.ClassTyreLimitsInfo();
                                    }
                                    return new { Competitor = c, classLimits.SlickTyreWarningThreshold, classLimits.WetTyreWarningThreshold };
                                })
                                .Where(x => classId == -2 ? !x.Competitor.ScrutineeringCardScanned : x.Competitor.NumberOfDryTyres == 0 || x.Competitor.NumberOfDryTyres < x.SlickTyreWarningThreshold || x.Competitor.NumberOfWetTyres < x.WetTyreWarningThreshold)
                                .Select(x => x.Competitor);
                }

                // A load for a class no longer selected ends here, so a slower earlier load does
                // not overwrite the list of the class selected since.
                if (SelectedClasse?.ClassId != classId)
                {
                    return;
                }

                // The selected id is kept so the same competitor can be re-selected once the list
                // is rebuilt. -1 stands for no selection.
                var selected = SelectedCompetitor == null ? -1 : SelectedCompetitor.CompetitorId;
                Competitors.Clear();
                // For the negative entries, results is still a lazy query at this point. Its
                // filter runs here, after the stale-selection check.
                Competitors.AddRange(results
                    .OrderBy(c => c.Number, _numberComparer)
                    .Select(c =>
                    {
                        Service.Contracts.ClassTyreLimitsInfo classLimits;
                        if (!_eventInfo.ClassTyreLimits.TryGetValue(c.ClassCode, out classLimits))
                        {
                            classLimits = new Service.Contracts.ClassTyreLimitsInfo();
                        }
                        return new
                        {
                            Competitor = c,
                            classLimits.RecordWetTyres,
                            classLimits.RecordPracticeTyres,
                            classLimits.SlickTyreWarningThreshold,
                            classLimits.WetTyreWarningThreshold,
                            classLimits.PracticeTyreWarningThreshold
                        };
                    })
                    .Select(x =>
                              new CompetitorInfoViewModel()
                              {
                                  CompetitorId = x.Competitor.CompetitorId,
                                  ClassCode = x.Competitor.ClassCode,
                                  Name = x.Competitor.Name,
                                  IsMember = x.Competitor.IsMember,
                                  Number = x.Competitor.Number,
                                  NumberOfTyres = x.Competitor.NumberOfTyres,
                                  ScrutineeringCardScanned = x.Competitor.ScrutineeringCardScanned,
                                  TyreStatus = MapTyreStatus(x.Competitor, x.RecordWetTyres, x.RecordPracticeTyres, x.SlickTyreWarningThreshold, x.WetTyreWarningThreshold, x.PracticeTyreWarningThreshold)
                              })
                );

                // If the competitor is no longer in the list, FirstOrDefault gives null, and the
                // setter closes the details page. If the competitor is found, the setter reloads
                // the details page.
                if (selected > 0)
                {
                    SelectedCompetitor = Competitors.FirstOrDefault(c => c.CompetitorId == selected);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns None when no recorded tyre type has any tyres. It returns All when dry tyres and
        /// each recorded type reach their thresholds, and Partial otherwise. Example: dry threshold
        /// 4, wet recorded with threshold 2, practice not recorded. Dry 4 and wet 1 gives Partial,
        /// dry 4 and wet 2 gives All, and dry 0 and wet 0 gives None.
        /// </summary>
        private CompetitorTyreState MapTyreStatus(CompetitorInfo competitor, bool recordWetTyres, bool recordPracticeTyres, int dryThreshold, int wetThreshold, int practiceTyreThreshold)
        {
            // Figure out the colour to display
            if (competitor.NumberOfDryTyres == 0 && (!recordWetTyres || competitor.NumberOfWetTyres == 0) && (!recordPracticeTyres || competitor.NumberOfPracticeTyres == 0))
            {
                return CompetitorTyreState.None;
            }
            else if (competitor.NumberOfDryTyres >= dryThreshold && (!recordWetTyres || competitor.NumberOfWetTyres >= wetThreshold) && (!recordPracticeTyres || competitor.NumberOfPracticeTyres >= practiceTyreThreshold))
            {
                // Enough of each type
                return CompetitorTyreState.All;
            }
            else
            {
                return CompetitorTyreState.Partial;
            }
        }

        /// <summary>
        /// Refreshes the counts for one class without rebuilding the list, then reloads the
        /// competitor list if it may have changed. Errors are swallowed.
        /// </summary>
        private async Task OnTyresChanged(int classId)
        {
            try
            {
                // Just refresh the specified class.
                var classInfo = await Task.Run(() => _service.GetClassCounts(_eventInfo.EventId, classId));
                if (classInfo != null)
                {
                    // The class may be missing from the list, for example when it arrived after
                    // the last LoadClasses. The totals below are then computed from the existing
                    // entries only.
                    var cls = Classes.FirstOrDefault(x => x.ClassId == classId);
                    if (cls != null)
                    {
                        cls.CompetitorCount = classInfo.CompetitorCount;
                        cls.ScannedCompetitorCount = classInfo.ScannedCompetitorCount;
                        cls.ScCompetitorCount = classInfo.ScCompetitorCount;
                    }

                    // The negative entries are recomputed from the real classes' totals. Example:
                    // a class with 10 competitors, 7 scanned and 5 cards, plus a class with 4, 4
                    // and 2, give 3 unscanned and 7 missing cards.
                    var totals = Classes.Where(x => x.ClassId > 0).Aggregate(new { comps = 0, scanned = 0, cards = 0 }, (acc, cc) => new { comps = acc.comps + cc.CompetitorCount, scanned = acc.scanned + cc.ScannedCompetitorCount, cards = acc.cards + cc.ScCompetitorCount });
                    var unscanned = Classes.FirstOrDefault(x => x.ClassId == -1);
                    if (unscanned != null)
                    {
                        unscanned.CompetitorCount = totals.comps - totals.scanned;
                    }

                    var missingCards = Classes.FirstOrDefault(x => x.ClassId == -2);
                    if (missingCards != null)
                    {
                        missingCards.CompetitorCount = totals.comps - totals.cards;
                    }
                }

                // A negative entry may contain competitors from any class, so it reloads on every
                // tyre change. A real class reloads only when it is the class that changed. This
                // reload runs even when the service returned no counts.
                if (SelectedClasse != null && (SelectedClasse.ClassId < 0 || SelectedClasse.ClassId == classId))
                {
                    await LoadCompetitors(SelectedClasse.ClassId);
                }
            }
            catch (Exception){ }
        }

        /// <summary>
        /// Rebuilds the classes and then, awaited, the selected class's competitors. The load
        /// started by LoadClasses through the SelectedClasse setter is not awaited, so this second
        /// call lets callers know the list is filled when Reload completes.
        /// </summary>
        public async Task Reload()
        {
            try
            {
                await LoadClasses();
                if (SelectedClasse != null)
                {
                    await LoadCompetitors(SelectedClasse.ClassId);
                }
            }
            catch (Exception)
            {
            }
        }

        public bool ShowSettingsOverlay
        {
            get { return _showSettingsOverlay; }
            set { Set(ref _showSettingsOverlay, value); }
        }

        public object OverlayViewModel
        {
            get { return _overlayViewModel; }
            set { Set(ref _overlayViewModel, value); }
        }

        /// <summary>
        /// Shows the settings overlay and hands the settings page a callback that hides it again.
        /// </summary>
        public async Task ViewSettings()
        {
            ShowSettingsOverlay = true;
            OverlayViewModel = _settingsViewModel;
            await _settingsViewModel.Initialize(_eventInfo.EventId, CloseSettingsOverlay);
        }

        public void CloseSettingsOverlay()
        {
            ShowSettingsOverlay = false;
            // Not awaited. The overlay hides at once, and the lists refresh afterwards so changed
            // class settings take effect.
            Reload();
        }

        /// <summary>
        /// Prompt asking the user to pick a real class. AddCompetitor sets it, and choosing a
        /// positive class or a valid AddCompetitor call clears it.
        /// </summary>
        public bool ShowSelectClassMessage
        {
            get { return _showSelectClassMessage; }
            set
            {
                _showSelectClassMessage = value;
                NotifyOfPropertyChange("ShowSelectClassMessage");
            }
        }

        /// <summary>
        /// Adding requires a real class, because the new competitor is created in
        /// SelectedClasse.ClassId. With no selection or a negative entry selected, only the prompt
        /// is shown.
        /// </summary>
        public async Task AddCompetitor()
        {
            if (SelectedClasse == null || SelectedClasse.ClassId <= 0)
            {
                ShowSelectClassMessage = true;
                return;
            }
            ShowSelectClassMessage = false;

            // Clearing the selection deactivates the details page before the add page is set up.
            SelectedCompetitor = null;
            // The callback closes the add page by deactivating whatever child is active.
            await _addCompetitorViewModel.Initialize(SelectedClasse.ClassId, _eventInfo, () => ActivateItemAsync(null));
            await ActivateItemAsync(_addCompetitorViewModel);
        }

        /// <summary>
        /// Sets up the re-register page with the current event, then shows it as the active child.
        /// Its callback closes it the same way as the add page.
        /// </summary>
        public async Task Reregister()
        {
            await _reregisterItemsViewModel.Initialize(_eventInfo, () => ActivateItemAsync(null));
            await ActivateItemAsync(_reregisterItemsViewModel);
        }
    }
}
