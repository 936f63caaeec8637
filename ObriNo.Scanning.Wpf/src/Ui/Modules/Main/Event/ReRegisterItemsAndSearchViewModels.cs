/*
 * Drives two screens for an event. The first moves tyre registrations from one tyre type to
 * another, for one class or for all classes. The second looks up tyre records by barcode or by
 * competitor. For re-registration, Initialize must run first: it stores the event and the close
 * callback, then fills the class and tyre type lists from the app settings and the service.
 * Reregister only checks the wet/dry rule and opens the confirmation step, and Confirm then makes
 * the service call. Search runs its query off the UI thread and maps each result into a row for
 * display.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using ObriNo.Scanning.Wpf.Extensions;
using ObriNo.Core;
using ObriNo.Scanning.Wpf.Infrastructure;
using ObriNo.Scanning.Wpf.Models;
using ObriNo.Scanning.Wpf.Service;
using ObriNo.Scanning.Wpf.Service.Contracts;
using ObriNo.Core.UI.Infrastructure;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
    /// <summary>
    /// Selection changes and ShowConfirmation each raise a change for CanReregister. That keeps the
    /// Reregister action disabled until a previous type, a new type and a previous event are
    /// chosen, and while the confirmation is open.
    /// </summary>
    public class ReRegisterItemsViewModel : ScreenEx, IDataErrorInfo
    {
        /// <summary>
        /// Set by Initialize and read by Confirm, which needs the event id and closes through the
        /// callback. Initialize must therefore run before Confirm.
        /// </summary>
        private EventInfo _eventInfo;
        private Action _closeAction;

        private RegistrationTyreType _selectedPreviousTyreType;
        private RegistrationTyreType _selectedNewTyreType;
        private EnumItemViewModel<PreviousEventSelection> _selectedPreviousEvent;
        
        private bool _showConfirmation;

        private string _message;
        private bool _processing;

        private string _validationMessage;
        private EventClassViewModel _selectedClasse;
        private readonly IService _service;
        private readonly IMessenger _messenger;

        public ReRegisterItemsViewModel(IService service, IMessenger messenger)
        {
            Classes = new BindableCollection<EventClassViewModel>();

            PreviousTyreTypes = new BindableCollection<RegistrationTyreType>();
            NewTyreTypes = new BindableCollection<RegistrationTyreType>();

            PreviousEvents = new BindableCollection<EnumItemViewModel<PreviousEventSelection>>(EnumItemViewModel<PreviousEventSelection>.BuildItems());

            _service = service;
            _messenger = messenger;
        }

        /// <summary>
        /// Dry is always offered and always comes first. Wet and then practice are added only when
        /// their setting is on, so with both settings on the order is Dry, Wet, Practice.
        /// </summary>
        private IEnumerable<RegistrationTyreType> BuildTyreTypes(bool includePractice, bool includeWet)
        {   
            var tyreTypes = new List<RegistrationTyreType>
            {
                new RegistrationTyreType(TyreType.Dry, "Dry Race Tyre")
            };

            if (includeWet)
            {
                tyreTypes.Add(new RegistrationTyreType(TyreType.Wet, "Wet Race Tyre"));
            }

            if (includePractice)
            {
                tyreTypes.Add(new RegistrationTyreType(TyreType.Practice, "Dry Practice Tyre"));
            }

            return tyreTypes;
        }

        public IObservableCollection<EventClassViewModel> Classes { get; }

        public IObservableCollection<RegistrationTyreType> PreviousTyreTypes { get; }

        public IObservableCollection<RegistrationTyreType> NewTyreTypes { get; }

        public IObservableCollection<EnumItemViewModel<PreviousEventSelection>> PreviousEvents { get; }

        public EventClassViewModel SelectedClasse
        {
            get { return _selectedClasse; }
            set
            {
                Set(ref _selectedClasse, value);
            }
        }

        public RegistrationTyreType SelectedPreviousTyreType
        {
            get { return _selectedPreviousTyreType; }
            set
            {
                Set(ref _selectedPreviousTyreType, value);
                NotifyOfPropertyChange(nameof(CanReregister));
            }
        }

        public RegistrationTyreType SelectedNewTyreType
        {
            get { return _selectedNewTyreType; }
            set
            {
                Set(ref _selectedNewTyreType, value);
                NotifyOfPropertyChange(nameof(CanReregister));
            }
        }

        public EnumItemViewModel<PreviousEventSelection> SelectedPreviousEvent
        {
            get { return _selectedPreviousEvent; }
            set
            {
                Set(ref _selectedPreviousEvent, value);
                NotifyOfPropertyChange(nameof(CanReregister));
            }
        }

        public async Task Initialize(EventInfo eventInfo, Action closeAction)
        {      
            _eventInfo = eventInfo;
            _closeAction = closeAction;

            // Resets both flags so that a reused instance opens on the selection step rather than
            // on a confirmation or a busy state left from an earlier run.
            ShowConfirmation = false;
            Processing = false;

            var settings = await _service.GetAppSettings();

            var classes = await _service.GetClasses(_eventInfo.EventId, true);

            Classes.Clear();
            // A combined first entry covers every class: its ids are all the class ids and its
            // count is their sum. For example, classes with 4 and 6 competitors give "<All
            // classes> (10)" through Description. The single-class entries follow in the order the
            // service returned them.
            Classes.AddRange(new[]
            {
                new EventClassViewModel()
                {
                    RaceClassIds = classes.Select(c => c.ClassId).ToArray(),
                    Name = "<All classes>",
                    CompetitorCount = classes.Aggregate(0, (acc, cls) => acc + cls.CompetitorCount)
                }
            }.Concat(classes.Select(c => new EventClassViewModel
            {
                RaceClassIds = new[] { c.ClassId },
                Name = c.ClassName,
                CompetitorCount = c.CompetitorCount
            })));

            // Index 0 always exists, because the combined entry is added even when the event has
            // no classes; in that case it holds no ids and a count of 0. Defaulting to it means a
            // confirm without a class choice covers every class.
            SelectedClasse = Classes[0];

            // Both lists get the same set, so any type offered as the previous type can also be
            // chosen as the new type.
            var tyreTypes = BuildTyreTypes(settings.GeneralTyreLimits.RecordPracticeTyres, 
                 settings.GeneralTyreLimits.RecordWetTyres);

            PreviousTyreTypes.Clear();
            PreviousTyreTypes.AddRange(tyreTypes);

            NewTyreTypes.Clear();
            NewTyreTypes.AddRange(tyreTypes);
        }

        public bool ShowConfirmation
        {
            get { return _showConfirmation; }
            set
            {
                Set(ref _showConfirmation, value);
                NotifyOfPropertyChange(nameof(CanReregister));
            }
        }

        /// <summary>
        /// Messages are cleared first so that an earlier error does not linger. The rule is that a
        /// wet tyre can only become wet, and only a wet tyre can become wet. For example, Wet→Dry
        /// and Practice→Wet are rejected, while Dry→Practice and Wet→Wet pass. No service call
        /// happens here; passing only opens the confirmation step.
        /// </summary>
        public void Reregister()
        {
            Message = "";
            ValidationMessage = "";

            if (SelectedPreviousTyreType?.TyreType == TyreType.Wet)
            {
                if (SelectedNewTyreType?.TyreType != TyreType.Wet)
                {
                    ValidationMessage = "Cannot change a wet tyre to a dry tyre" ;
                    return;
                }
            }
            if (SelectedNewTyreType?.TyreType == TyreType.Wet)
            {
                if (SelectedPreviousTyreType?.TyreType != TyreType.Wet)
                {
                    ValidationMessage = "Cannot change a dry tyre to a wet tyre";
                    return;
                }
            }

            // Opening the confirmation also turns CanReregister false, so the action stays
            // disabled until CancelConfirmation closes it again.
            ShowConfirmation = true;
        }

        /// <summary>
        /// The service call runs through Task.Run so the UI thread stays free while Processing is
        /// shown. The close callback runs only when the call succeeds. On failure the screen stays
        /// open, with the exception text in Message and ShowConfirmation still set. Processing is
        /// cleared in finally on either path.
        /// </summary>
        public async Task Confirm()
        {
            Message = "Please wait - re-registering tyres";
            Processing = true;
            
            try
            {
                await Task.Run(async () =>
                {
                    await _service.ReregisterTyres(_eventInfo.EventId, SelectedPreviousTyreType.TyreType, SelectedNewTyreType.TyreType, SelectedClasse.RaceClassIds);
                });

                _closeAction?.Invoke();
            }
            catch (Exception ex)
            {
                Message = "Reregistration failed: " + ex.Message;
            }
            finally
            {
                Processing = false;
            }
        }

        public void CancelConfirmation()
        {
            ShowConfirmation = false;
        }

        public string ValidationMessage
        {
            get { return _validationMessage; }
            set { Set(ref _validationMessage, value); }
        }

        public string Message
        {
            get { return _message; }
            set { Set(ref _message, value); }
        }

        /// <summary>
        /// This is the Caliburn.Micro guard for Reregister; it is re-evaluated through the change
        /// notifications raised by the selection setters and ShowConfirmation.
        /// </summary>
        public bool CanReregister
        {
            get { return SelectedPreviousTyreType != null 
                    && SelectedNewTyreType != null
                    && SelectedPreviousEvent != null
                    && !ShowConfirmation; }
        }

        public bool Processing
        {
            get { return _processing; }
            set { Set(ref _processing, value); }
        }

        /// <summary>
        /// Pairs a tyre type with the label shown in the tyre type lists.
        /// </summary>
        public class RegistrationTyreType
        {
            public RegistrationTyreType(TyreType tyreType, string name)
            {
                TyreType = tyreType;
                Name = name;
            }

            public TyreType TyreType { get; }

            public string Name { get; }
        }

        public class EventClassViewModel
        {
            public int[] RaceClassIds { get; set; }

            public string Name { get; set; }

            public int CompetitorCount { get; set; }

            /// <summary>
            /// Builds the list label from the name and the competitor count, e.g. a class with 12
            /// competitors shows as its name followed by " (12)".
            /// </summary>
            public string Description
            {
                get { return $"{Name} ({CompetitorCount})"; }
            }
        }

        /// <summary>
        /// Reports no per-field errors; the wet/dry rule is reported through ValidationMessage
        /// instead.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                return null;
            }
        }

        public string Error { get; }
    }

    public class SearchViewModel : ScreenEx, IDataErrorInfo
    {
        private readonly IService _service;

        private bool _showSearchResults;
        private bool _showNoResultsMessage;
        private string _searchTerm;
        private bool _competitorSearch;
        private bool _barcodeSearch;
        private string _noResultsMessageText;

        public SearchViewModel(IService service)
        {
            _service = service;

            DisplayName = "Search";

            SearchResults = new BindableCollection<SearchResultViewModel>();

            // Barcode mode is the default. Search picks its mode from BarcodeSearch alone, so
            // CompetitorSearch matters only to the length check in the indexer.
            BarcodeSearch = true;

            ShowSearchResults = true;
            ShowNoResultsMessage = false;
        }

        public bool BarcodeSearch
        {
            get { return _barcodeSearch; }
            set
            {
                Set(ref _barcodeSearch, value);
            }
        }

        public bool CompetitorSearch
        {
            get { return _competitorSearch; }
            set
            {
                Set(ref _competitorSearch, value);
            }
        }

        public string SearchTerm
        {
            get { return _searchTerm; }
            set
            {
                Set(ref _searchTerm, value);
                // Raising the change for CanSearch lets the Search action enable or disable as the
                // user types.
                NotifyOfPropertyChange(nameof(CanSearch));
            }
        }

        public IObservableCollection<SearchResultViewModel> SearchResults { get; }
        
        public bool ShowSearchResults
        {
            get { return _showSearchResults; }
            set { Set(ref _showSearchResults, value); }
        }

        public bool ShowNoResultsMessage
        {
            get { return _showNoResultsMessage; }
            set { Set(ref _showNoResultsMessage, value); }
        }

        public string NoResultsMessageText
        {
            get { return _noResultsMessageText; }
            set { Set(ref _noResultsMessageText, value); }
        }

        public bool CanSearch
        {
            // A term that is null, empty or only whitespace disables Search.
            get { return !string.IsNullOrWhiteSpace(SearchTerm); }
        }


        public async Task Search()
        {
            try
            {
                // The query runs on a worker thread. Barcode mode is used when BarcodeSearch is
                // true; otherwise the search is on competitor.
                var results = await Task.Run(() => _service.Search(SearchTerm, BarcodeSearch
                    ? Service.Contracts.SearchOn.Barcode
                    : Service.Contracts.SearchOn.Competitor));

                // The list is cleared only after the query returns, so earlier results stay
                // visible while the search is running.
                SearchResults.Clear();

                SearchResults.AddRange(results.Select(t => new SearchResultViewModel
                 {
                     TyreHistoryId = t.TyreHistoryId,
                     DeviceId = t.DeviceId,
                     CreatedTimestamp = t.CreatedTimestamp,
                     ItemType = Enum.GetValues(typeof(ItemType)).Cast<ItemType>().Any(x => x == t.ItemType) ? t.ItemType : Models.ItemType.Tyre,
                     Barcode = t.Barcode,
                     ClassCode = t.ClassCode,
                     LicenceNumber = t.LicenceNumber,
                     TyreType = t.TyreType,
                     CompetitorId = t.CompetitorId,
                     OmsCustomerId = t.OmsCustomerId,
                     CompetitorName = t.CompetitorName,
                     LastUpdate = t.LastUpdate,
                     Restricted = t.Restricted,
                     RestrictionGroupId = t.RestrictionGroupId,
                     Unregistered = t.Unregistered,
                     UnregisteredDate = t.UnregisteredTimestamp,
                     AccountEntry = t.AccountEntry,                    
                     EventDate = t.EventDate,
                     EventName = t.EventName,
                     EventVenue = t.EventVenue
                 }));

                // Exactly one of the two panels is visible. The no-results text is rebuilt on
                // every search but only shown when there are no rows, e.g. "No results found for
                // Barcode search 'ABC'".
                ShowSearchResults = SearchResults.Count > 0;
                ShowNoResultsMessage = !ShowSearchResults;
                NoResultsMessageText = "No results found for " + (BarcodeSearch ? "Barcode" : "Competitor")+ " search '" + SearchTerm + "'";               
            }
            catch (Exception ex)
            {
                // A failed search says so in place of the results, not beside the last search's.
                SearchResults.Clear();
                ShowSearchResults = false;
                ShowNoResultsMessage = true;
                NoResultsMessageText = "Search failed: " + ex.Message;
            }
        }

        public class SearchResultViewModel
        {
            public Guid TyreHistoryId { get; set; }
            
            public string DeviceId { get; set; }
            
            public DateTime CreatedTimestamp { get; set; }

            public Models.ItemType ItemType { get; set; }
            
            public string Barcode { get; set; }
            
            public string ClassCode { get; set; }
            
            public string LicenceNumber { get; set; }
            
            public TyreType TyreType { get; set; }
            
            public int CompetitorId { get; set; }

            public int OmsCustomerId { get; set; }

            public string CompetitorName { get; set; }

            public DateTime LastUpdate { get; set; }

            public bool Restricted { get; set; }
            public int? RestrictionGroupId { get; set; }

            public bool Unregistered { get; set; }
            public DateTime? UnregisteredDate { get; set; }

            public DateTime EventDate { get; set; }
            public string EventName { get; set; }
            public string EventVenue { get; set; }

            public bool AccountEntry { get; set; }

            /// <summary>
            /// Shows "Yes (7)" for a restricted item in group 7 and an empty string for an
            /// unrestricted one.
            /// </summary>
            public string RestrictedGroup
            {
                get { return Restricted ? $"Yes ({RestrictionGroupId})" : ""; }
            }

            public string Type
            {
                // Shows "name - code" when both parts are present, the name alone when there is no
                // code, and otherwise the code, whatever value it has.
                get
                {
                    var name = TyreType.ToTypeString();
                    var code = TyreType.ToLocationCode();

                    if(!string.IsNullOrWhiteSpace(code) && !string.IsNullOrWhiteSpace(name))
                    {
                        return $"{name} - {code}";
                    }
                    if(!string.IsNullOrWhiteSpace(name))
                    {
                        return name;
                    }
                    return code;
                }
            }

            public string FormattedUnregistsredDate
            {
                // Empty unless the item is unregistered and has a date; otherwise the date is
                // formatted as day/month/four-digit year.
                get { return Unregistered && UnregisteredDate.HasValue ? UnregisteredDate.Value.ToString("dd/MM/yyyy") : string.Empty; }
            }

            public string ItemTypeImage
            {
                get { return ItemType.Image(TyreType); }
            }
        }

        public string this[string columnName] {
            get
            {
                // Only SearchTerm is validated. A blank term asks for input. In competitor mode
                // the term needs at least 3 characters, so "Jo" is rejected while "Joe" passes;
                // barcode mode has no length limit.
                switch (columnName)
                {
                    case "SearchTerm":
                        if (string.IsNullOrWhiteSpace(SearchTerm))
                        {
                            return "Please enter search term";
                        }
                        else if(CompetitorSearch && SearchTerm.Length < 3)
                        {
                            return "Please enter at least 3 character of name";
                        }
                        break;
                }
                return null;
            }
        }

        public string Error { get; }
    }
}
