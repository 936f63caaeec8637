/*
 * Edits an event's per-class tyre settings and the restriction group the event belongs to.
 * Initialize loads the restriction groups and the class settings from the service, copies the
 * app-wide tyre switches into the flags that decide which limit columns show, and builds one
 * editable row per class with racing classes first. Save turns those rows back into limit records,
 * zeroes the limits that do not apply in the current mode and then asks for a scanner restart. The
 * group change runs separately through a panel whose confirm and processing flags
 * ChangeRestrictionGroup, CancelRestrictionGroupChange and ConfirmRestrictionGroupChange switch in
 * turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using ObriNo.Core.UI.Infrastructure;
using ObriNo.Scanning.Wpf.Infrastructure;
using ObriNo.Scanning.Wpf.Service;
using ObriNo.Scanning.Wpf.Ui.Modules.Main.Event.Reports;
using Caliburn.Micro;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
    public class EventClassSettingsViewModel : NotifyObject
    {
        private readonly IService _service;
        private int _eventId;
        private Action _close;
        private bool _showRestartScannersMessage;
        private bool _showSpecificWetRestrictions;
        private bool _showSpecificRestrictions;
        private bool _showGeneralWetRestrictions;
        private bool _showGeneralRestrictions;
        private bool _showPracticeTyres;
        private bool _showWetTyres;
        private bool _recordTyrePosition;
        private bool _applyRestrictionsForThisEvent;
        private bool _showRestrictionGroupPanel;
        private RestrictionGroupViewModel _selectedRestrictionGroup;
        private bool _showProcessRestrictionGroupChangePanel;
        private bool _showChangeRestrictionGroupConfirmation;
        private bool _changeRestrictionGroupProcessing;

        public EventClassSettingsViewModel(IService service)
        {
            _service = service;

            TyreRestrictions = new BindableCollection<ClassTyreRestrictionViewModel>();

            RestrictionGroups = new BindableCollection<RestrictionGroupViewModel>();
        }

        public async Task Initialize(int eventId, Action close)
        {
            _eventId = eventId;
            _close = close;
            // Hides any restart notice left from an earlier use of this view model.
            ShowRestartScannersMessage = false;

            var appSettings = await _service.GetAppSettings();
            var classSettings = await _service.GetEventClassSettings(eventId);

            // Fills the group list and selects the event's current group from these class
            // settings. An exception there is caught inside, so the tyre rows below still load.
            await LoadRestrictionGroups(classSettings);

            // These four switches come from the app settings, not from each class, so Save applies
            // one mode to every row. Setting ApplyRestrictionsForThisEvent also shows or hides the
            // group panel.
            ApplyRestrictionsForThisEvent = appSettings.GeneralTyreLimits.RestrictTyres;
            RecordTyrePosition = appSettings.GeneralTyreLimits.RequireTyreType;
            ShowWetTyres = appSettings.GeneralTyreLimits.RecordWetTyres;
            ShowPracticeTyres = appSettings.GeneralTyreLimits.RecordPracticeTyres;

            // Both need restrictions applied: the general (per-championship) limits when tyre
            // positions are not recorded, the specific ones when they are, as Save keeps them.
            // The wet variants also need wet tyres shown.
            ShowGeneralRestrictions = !RecordTyrePosition && ApplyRestrictionsForThisEvent;
            ShowGeneralWetRestrictions = ShowGeneralRestrictions && ShowWetTyres;

            ShowSpecificRestrictions = RecordTyrePosition && ApplyRestrictionsForThisEvent;
            ShowSpecificWetRestrictions = ShowSpecificRestrictions && ShowWetTyres;

            // Racing classes come first because true sorts before false under OrderByDescending,
            // and class code orders the rest. OriginalIsRacing keeps the loaded value so that Save
            // can still send a class that was switched off during this edit.
            TyreRestrictions.Clear();
            TyreRestrictions.AddRange(
                classSettings
                    .OrderByDescending(x => x.IsRacing)
                    .ThenBy(x => x.Class.ClassCode)
                    .Select(s => new ClassTyreRestrictionViewModel()
                    {
                        Class = s.Class,
                        ClassCode = s.Class.ClassCode,
                        IsRacing = s.IsRacing,
                        OriginalIsRacing = s.IsRacing,
                        RestrictTyres = s.RestrictTyres,
                        RestrictionGroupId = s.RestrictionGroupId,
                        RecordWetTyres = s.RecordWetTyres,
                        RecordPracticeTyres = s.RecordPracticeTyres,
                        SlickTyreWarningThreshold = s.SlickTyreWarningThreshold,
                        WetTyreWarningThreshold = s.WetTyreWarningThreshold,
                        PracticeTyreWarningThreshold = s.PracticeTyreWarningThreshold,
                        MaxPerChamp = s.MaxTyresPerChamp,
                        MaxFrontsPerChamp = s.MaxFrontsPerChamp,
                        MaxRearsPerChamp = s.MaxRearsPerChamp,
                        MaxWetTyresPerChamp = s.MaxWetTyresPerChamp,
                        MaxWetFrontsPerChamp = s.MaxWetFrontsPerChamp,
                        MaxWetRearsPerChamp = s.MaxWetRearsPerChamp
                    }));
        }

        /// <summary>
        /// Builds the records from the rows and keeps only the limits that fit the mode. For
        /// example, with restrictions on, positions off and wet tyres shown, MaxTyresPerChamp and
        /// MaxWetTyresPerChamp keep the row values and all four front and rear limits go out as 0.
        /// With restrictions off, all six limits are 0 and every RestrictTyres is false. The
        /// warning thresholds are always sent as they are.
        /// </summary>
        public async Task Save()
        {
            // Sends rows that are racing now or were racing when loaded. A class switched off is
            // saved with IsRacing false, and classes that were never racing are left out.
            var classTyreLimits = TyreRestrictions.Where(x => x.IsRacing || x.OriginalIsRacing)
                .Select(x => new Service.Contracts.ClassTyreLimitsInfo()
                {
                    IsRacing = x.IsRacing,
                    Class = x.Class,
                    RestrictTyres = ApplyRestrictionsForThisEvent && x.RestrictTyres,
                    RestrictionGroupId = x.RestrictionGroupId,
                    RequireTyreType = RecordTyrePosition,
                    RecordWetTyres = ShowWetTyres,
                    RecordPracticeTyres = ShowPracticeTyres,
                    SlickTyreWarningThreshold = x.SlickTyreWarningThreshold,
                    WetTyreWarningThreshold = x.WetTyreWarningThreshold,
                    PracticeTyreWarningThreshold = x.PracticeTyreWarningThreshold,
                    MaxTyresPerChamp = !ApplyRestrictionsForThisEvent || RecordTyrePosition ? 0 : x.MaxPerChamp,
                    MaxFrontsPerChamp = ApplyRestrictionsForThisEvent && RecordTyrePosition ? x.MaxFrontsPerChamp : 0,
                    MaxRearsPerChamp = ApplyRestrictionsForThisEvent && RecordTyrePosition ? x.MaxRearsPerChamp : 0,
                    MaxWetTyresPerChamp = !ShowWetTyres || !ApplyRestrictionsForThisEvent || RecordTyrePosition ? 0 : x.MaxWetTyresPerChamp,
                    MaxWetFrontsPerChamp = ShowWetTyres && ApplyRestrictionsForThisEvent && RecordTyrePosition ? x.MaxWetFrontsPerChamp : 0,
                    MaxWetRearsPerChamp = ShowWetTyres && ApplyRestrictionsForThisEvent && RecordTyrePosition ? x.MaxWetRearsPerChamp : 0,
                }).ToList();

            await _service.SaveEventClassSettings(_eventId, classTyreLimits);

            // The restart notice appears only after the save returns, so a throwing save leaves it
            // hidden.
            ShowRestartScannersMessage = true;
        }

        public void Cancel()
        {
            Close();
        }

        public void Close()
        {
            _close?.Invoke();
        }

        /// <summary>
        /// Cancels a cell edit on a row whose class is not racing unless the column header equals
        /// the string Racing. Such a row must be switched back to racing before its limits can be
        /// edited.
        /// </summary>
        public void HandleBeginningEdit(DataGridBeginningEditEventArgs args)
        {
            var item = args.Row?.DataContext as ClassTyreRestrictionViewModel;

            if(item != null)
            {
                if (!item.IsRacing && !"Racing".Equals(args.Column.Header))
                {
                    args.Cancel = true;
                }
            }
        }

        /// <summary>
        /// One editable grid row per class. Class carries the service record back into Save, and
        /// OriginalIsRacing holds IsRacing as it was loaded so Save can tell which classes were
        /// switched off.
        /// </summary>
        public class ClassTyreRestrictionViewModel : NotifyObject
        {
            private bool _isRacing;
            private bool _restrictTyres;
            private bool _recordWetTyres;
            private bool _recordPracticeTyres;
            private int _slickTyreWarningThreshold;
            private int _wetTyreWarningThreshold;
            private int _practiceTyreWarningThreshold;
            private int _maxFrontsPerEvent;
            private int _maxRearsPerEvent;
            private int _maxPerChamp;
            private int _maxFrontsPerChamp;
            private int _maxRearsPerChamp;
            private int _maxWetTyresPerChamp;
            private int _maxWetFrontsPerChamp;
            private int _maxWetRearsPerChamp;

            public Service.Contracts.ClassInfo Class { get; set; }
            public bool OriginalIsRacing { get; set; }
            public bool IsRacing
            {
                get { return _isRacing; }
                set { Set(ref _isRacing, value); }
            }
            public string ClassCode { get; set; }
            public bool RestrictTyres
            {
                get { return _restrictTyres; }
                set { Set(ref _restrictTyres, value); }
            }
            public int? RestrictionGroupId { get; set; }
            public bool RecordWetTyres
            {
                get { return _recordWetTyres; }
                set { Set(ref _recordWetTyres, value); }
            }
            public bool RecordPracticeTyres
            {
                get { return _recordPracticeTyres; }
                set { Set(ref _recordPracticeTyres, value); }
            }
            public int SlickTyreWarningThreshold
            {
                get { return _slickTyreWarningThreshold; }
                set { Set(ref _slickTyreWarningThreshold, value); }
            }
            public int WetTyreWarningThreshold
            {
                get { return _wetTyreWarningThreshold; }
                set { Set(ref _wetTyreWarningThreshold, value); }
            }
            public int PracticeTyreWarningThreshold
            {
                get { return _practiceTyreWarningThreshold; }
                set { Set(ref _practiceTyreWarningThreshold, value); }
            }
            public int MaxFrontsPerEvent
            {
                get { return _maxFrontsPerEvent; }
                set { Set(ref _maxFrontsPerEvent, value); }
            }
            public int MaxRearsPerEvent
            {
                get { return _maxRearsPerEvent; }
                set { Set(ref _maxRearsPerEvent, value); }
            }
            public int MaxPerChamp
            {
                get { return _maxPerChamp; }
                set { Set(ref _maxPerChamp, value); }
            }
            public int MaxFrontsPerChamp
            {
                get { return _maxFrontsPerChamp; }
                set { Set(ref _maxFrontsPerChamp, value); }
            }
            public int MaxRearsPerChamp
            {
                get { return _maxRearsPerChamp; }
                set { Set(ref _maxRearsPerChamp, value); }
            }
            public int MaxWetTyresPerChamp
            {
                get { return _maxWetTyresPerChamp; }
                set { Set(ref _maxWetTyresPerChamp, value); }
            }
            public int MaxWetFrontsPerChamp
            {
                get { return _maxWetFrontsPerChamp; }
                set { Set(ref _maxWetFrontsPerChamp, value); }
            }
            public int MaxWetRearsPerChamp
            {
                get { return _maxWetRearsPerChamp; }
                set { Set(ref _maxWetRearsPerChamp, value); }
            }
        }

        public IObservableCollection<ClassTyreRestrictionViewModel> TyreRestrictions { get; private set; }

        /// <summary>
        /// Turning restrictions on or off also shows or hides the restriction group panel, since
        /// groups only matter while restrictions apply.
        /// </summary>
        public bool ApplyRestrictionsForThisEvent
        {
            get => _applyRestrictionsForThisEvent;
            set
            {
                Set(ref _applyRestrictionsForThisEvent, value);
                ShowRestrictionGroupPanel = value;
            }
        }

        public IObservableCollection<RestrictionGroupViewModel> RestrictionGroups { get; }

        public RestrictionGroupViewModel SelectedRestrictionGroup
        {
            get => _selectedRestrictionGroup;
            set => Set(ref _selectedRestrictionGroup, value);
        }

        public bool ShowRestrictionGroupPanel
        {
            get { return _showRestrictionGroupPanel; }
            set { Set(ref _showRestrictionGroupPanel, value); }
        }

        /// <summary>
        /// Set only from the app settings in Initialize. It decides whether Save keeps the overall
        /// per-championship limits or the front and rear ones.
        /// </summary>
        public bool RecordTyrePosition
        {
            get { return _recordTyrePosition; }
            private set { Set(ref _recordTyrePosition, value); }
        }

        public bool ShowWetTyres
        {
            get { return _showWetTyres; }
            set { Set(ref _showWetTyres, value); }
        }

        public bool ShowPracticeTyres
        {
            get { return _showPracticeTyres; }
            set { Set(ref _showPracticeTyres, value); }
        }

        public bool ShowGeneralRestrictions
        {
            get { return _showGeneralRestrictions; }
            set { Set(ref _showGeneralRestrictions, value); }
        }

        public bool ShowGeneralWetRestrictions
        {
            get { return _showGeneralWetRestrictions; }
            set { Set(ref _showGeneralWetRestrictions, value); }
        }

        public bool ShowSpecificRestrictions
        {
            get { return _showSpecificRestrictions; }
            set { Set(ref _showSpecificRestrictions, value); }
        }

        public bool ShowSpecificWetRestrictions
        {
            get { return _showSpecificWetRestrictions; }
            set { Set(ref _showSpecificWetRestrictions, value); }
        }

        /// <summary>
        /// Raised after Save and after a confirmed group change, both of which change what the
        /// scanners must pick up.
        /// </summary>
        public bool ShowRestartScannersMessage
        {
            get { return _showRestartScannersMessage; }
            set { Set(ref _showRestartScannersMessage, value); }
        }

        private async Task LoadRestrictionGroups(IEnumerable<ObriNo.Scanning.Wpf.Service.Contracts.ClassTyreLimitsInfo> classSettings)
        {
            try
            {
                // GetRestrictionGroups runs through Task.Run, and the collection is only changed
                // after it returns.
                var restrictionGroups = await Task.Run(() => _service.GetRestrictionGroups());

                RestrictionGroups.Clear();
                // Lists groups with the latest last event first and appends an entry with GroupId
                // -1 for creating a new group. That id matches what ConfirmRestrictionGroupChange
                // sends when nothing is selected.
                RestrictionGroups.AddRange(restrictionGroups.OrderByDescending(x => x.LastEventDate)
                    .Select(g => new RestrictionGroupViewModel
                    {
                        GroupId = g.RestrictionGroupId,
                        FirstEventDate = g.FirstEventDate,
                        LastEventDate = g.LastEventDate
                    })
                    .Concat(new[]
                    {
                        new RestrictionGroupViewModel()
                        {
                            GroupId = -1,
                            TextOverride = "New restriction group"
                        }
                    }));

                // The current group is the id used by the most classes, so for ids 3, 3 and 5 it
                // is 3. A tie goes to the id seen first, because GroupBy keeps first-appearance
                // order and OrderByDescending is stable. When no class has a group, FirstOrDefault
                // gives 0, and the selection is null unless a group with id 0 exists.
                var currentRestrictionGroupId = classSettings
                    .Where(cs => cs.RestrictionGroupId.HasValue)
                    .GroupBy(cs => cs.RestrictionGroupId.Value)
                    .OrderByDescending(x => x.Count())
                    .Select(x => x.Key).FirstOrDefault();

                SelectedRestrictionGroup = RestrictionGroups.FirstOrDefault(g => g.GroupId == currentRestrictionGroupId);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the panel at its confirm step. The processing flag is reset because a finished
        /// confirm leaves it set.
        /// </summary>
        public void ChangeRestrictionGroup()
        {
            ShowChangeRestrictionGroupConfirmation = true;
            ChangeRestrictionGroupProcessing = false;
            ShowProcessRestrictionGroupChangePanel = true;
        }

        public bool ShowProcessRestrictionGroupChangePanel
        {
            get { return _showProcessRestrictionGroupChangePanel; }
            set { Set(ref _showProcessRestrictionGroupChangePanel, value); }
        }

        public bool ShowChangeRestrictionGroupConfirmation
        {
            get { return _showChangeRestrictionGroupConfirmation; }
            set { Set(ref _showChangeRestrictionGroupConfirmation, value); }
        }

        public bool ChangeRestrictionGroupProcessing
        {
            get { return _changeRestrictionGroupProcessing; }
            set { Set(ref _changeRestrictionGroupProcessing, value); }
        }

        /// <summary>
        /// Closes the panel without calling the service. SelectedRestrictionGroup keeps whatever
        /// was picked.
        /// </summary>
        public void CancelRestrictionGroupChange()
        {
            ShowProcessRestrictionGroupChangePanel = false;
        }

        /// <summary>
        /// Swaps the confirm step for the processing state while the update runs. With no
        /// selection, -1 is sent, the same id as the new-group entry.
        /// </summary>
        public async Task ConfirmRestrictionGroupChange()
        {
            ShowChangeRestrictionGroupConfirmation = false;
            ChangeRestrictionGroupProcessing = true;

            var selection = SelectedRestrictionGroup?.GroupId;
            await Task.Run(() => _service.UpdateRestrictionGroupIdForEvent(_eventId, selection ?? -1));

            // The panel closes and the restart notice shows only after the update returns.
            ShowProcessRestrictionGroupChangePanel = false;
            ShowRestartScannersMessage = true;
        }
    }
}
