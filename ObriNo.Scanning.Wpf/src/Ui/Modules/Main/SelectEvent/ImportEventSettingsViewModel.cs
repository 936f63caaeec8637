/*
 * Collects the tyre-restriction settings for an event being imported and saves them per class.
 * Show seeds the event-wide switches from the app's general tyre limits and builds one row per
 * class that has a racing competitor. It then loads the restriction groups, opens the panel and
 * waits on _showTcs. Finish later builds the per-class limits, saves them, links the restriction
 * group and completes that wait, so Show's caller resumes only after Finish. Show must run first,
 * because Finish relies on the _eventInfo and _showTcs it sets. The Show* properties are computed
 * from the Record* and Apply flags, and each setter re-announces the ones that depend on it.
 */
using System;
using ObriNo.Core.UI.Infrastructure;
using ObriNo.Scanning.Wpf.Service;
using ObriNo.Scanning.Wpf.Service.Contracts;
using Caliburn.Micro;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObriNo.Scanning.Wpf.Models;
using ObriNo.Scanning.Wpf.Ui.Modules.Main.Event.Reports;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.SelectEvent
{
    public class ImportEventSettingsViewModel : NotifyObject, IImportEventSettingsViewModel
    {
        /// <summary>
        /// One editable row per event class, filled by Show from the event's ClassTyreLimits.
        /// Finish reads back only Class, RestrictTyres and the three warning thresholds; the
        /// per-championship caps it saves come from the app settings instead.
        /// </summary>
        public class ClassTyreRestrictionViewModel
        {
            public ClassInfo Class { get; set; }

            public string ClassCode { get; set; }

            public bool RestrictTyres { get; set; }

            public bool RecordWetTyres { get; set; }

            public bool RecordPracticeTyres { get; set; }

            public int SlickTyreWarningThreshold { get; set; }
            public int WetTyreWarningThreshold { get; set; }
            public int PracticeTyreWarningThreshold { get; set; }

            public int MaxFrontsPerEvent { get; set; }
            public int MaxRearsPerEvent { get; set; }
            public int MaxPerChamp { get; set; }
            public int MaxFrontsPerChamp { get; set; }
            public int MaxRearsPerChamp { get; set; }
            public int MaxWetTyresPerChamp { get; set; }
            public int MaxWetFrontsPerChamp { get; set; }
            public int MaxWetRearsPerChamp { get; set; }
        }

        private readonly IService _service;
        /// <summary>
        /// Created anew by each Show and completed by Finish; until then the task Show returns
        /// stays pending.
        /// </summary>
        private TaskCompletionSource<bool> _showTcs;

        private bool _showEventSettingsPanel;
        private EventInfo _eventInfo;
        private bool _applyRestrictionsForThisEvent;
        private bool _showRestrictionsPanel;
        private bool _recordTyrePosition;
        private bool _recordWetTyres;
        private bool _recordPracticeTyres;
        private RestrictionGroupViewModel _selectedRestrictionGroup;

        public  ImportEventSettingsViewModel(
            IService service)
        {
            _service = service;
            TyreRestrictions = new BindableCollection<ClassTyreRestrictionViewModel>();
            RestrictionGroups = new BindableCollection<RestrictionGroupViewModel>();
        }

        public bool ShowEventSettingsPanel
        {
            get { return _showEventSettingsPanel; }
            set { Set(ref _showEventSettingsPanel, value); }
        }

        public bool ApplyRestrictionsForThisEvent
        {
            get { return _applyRestrictionsForThisEvent; }
            set
            {
                // Toggling overwrites RestrictTyres on every current row, so per-class choices
                // made in the grid are replaced by the event-wide value.
                Set(ref _applyRestrictionsForThisEvent, value);
                // The restrictions panel simply follows this flag.
                ShowRestrictionsPanel = value;
                NotifyOfPropertyChange(nameof(ShowGeneralRestrictions));
                NotifyOfPropertyChange(nameof(ShowGeneralWetRestrictions));
                NotifyOfPropertyChange(nameof(ShowSpecificRestrictions));
                NotifyOfPropertyChange(nameof(ShowSpecificWetRestrictions));
                foreach (var restriction in TyreRestrictions)
                {
                    restriction.RestrictTyres = value;
                }
                // The rows raise no changes of their own: the grid is told to read them again.
                TyreRestrictions.Refresh();
            } 
        }

        public bool ShowRestrictionsPanel
        {
            get { return _showRestrictionsPanel; }
            set { Set(ref _showRestrictionsPanel, value); }
        }

        public bool RecordTyrePosition
        {
            get { return _recordTyrePosition; }
            set
            {
                Set(ref _recordTyrePosition, value);
                // The four Show*Restrictions properties are computed, so they must be re-announced
                // whenever one of their inputs changes.
                NotifyOfPropertyChange(nameof(ShowGeneralRestrictions));
                NotifyOfPropertyChange(nameof(ShowGeneralWetRestrictions));
                NotifyOfPropertyChange(nameof(ShowSpecificRestrictions));
                NotifyOfPropertyChange(nameof(ShowSpecificWetRestrictions));
            }
        }

        public bool RecordWetTyres
        {
            get { return _recordWetTyres; }
            set {
                Set(ref _recordWetTyres, value);
                NotifyOfPropertyChange(nameof(ShowWetTyres));
                NotifyOfPropertyChange(nameof(ShowGeneralWetRestrictions));
                NotifyOfPropertyChange(nameof(ShowSpecificWetRestrictions));
            }
        }

        public bool RecordPracticeTyres
        {
            get { return _recordPracticeTyres; }
            set {
                Set(ref _recordPracticeTyres, value);
                NotifyOfPropertyChange(nameof(ShowPracticeTyres));
            }
        }

        public bool ShowWetTyres => RecordWetTyres;

        public bool ShowPracticeTyres => RecordPracticeTyres;

        /// <summary>
        /// General caps, which ignore tyre position, show only when restrictions apply and position
        /// is not recorded. For example, Apply true with RecordTyrePosition false shows the general
        /// caps and hides the specific ones, and setting RecordTyrePosition to true flips the two.
        /// </summary>
        public bool ShowGeneralRestrictions => !RecordTyrePosition && ApplyRestrictionsForThisEvent;

        /// <summary>
        /// The wet variants also require RecordWetTyres.
        /// </summary>
        public bool ShowGeneralWetRestrictions => ShowGeneralRestrictions && RecordWetTyres;

        public bool ShowSpecificRestrictions => RecordTyrePosition && ApplyRestrictionsForThisEvent;

        public bool ShowSpecificWetRestrictions => ShowSpecificRestrictions && RecordWetTyres;

        public IObservableCollection<ClassTyreRestrictionViewModel> TyreRestrictions { get; private set; }
        public IObservableCollection<RestrictionGroupViewModel> RestrictionGroups { get; }

        public RestrictionGroupViewModel SelectedRestrictionGroup
        {
            get { return _selectedRestrictionGroup; }
            set { Set(ref _selectedRestrictionGroup, value); }
        }

        public void Hide()
        {
            ShowEventSettingsPanel = false;
        }

        public async Task Show(EventInfo eventInfo)
        {
            _eventInfo = eventInfo;
            _showTcs = new TaskCompletionSource<bool>();
            var settings = await _service.GetAppSettings();
            var competitors = await _service.GetCompetitors(eventInfo.EventId, DateTime.MinValue);
            // Racing competitors grouped by class id; a class with no racing competitor gets no
            // row below.
            var eventClasses = competitors.Where(c => c.IsRacing).ToLookup(x => x.RaceClassId);
            var generalLimits = settings.GeneralTyreLimits;
            // These setters run before the rows are rebuilt. The RestrictTyres overwrite in
            // ApplyRestrictionsForThisEvent therefore hits only the previous rows, and the new
            // rows keep the per-class values from the event.
            ApplyRestrictionsForThisEvent = generalLimits.RestrictTyres;
            RecordTyrePosition = generalLimits.RequireTyreType;
            RecordWetTyres = generalLimits.RecordWetTyres;
            RecordPracticeTyres = generalLimits.RecordPracticeTyres;
            TyreRestrictions.Clear();
            // The ClassTyreLimits dictionary key becomes ClassCode; the per-event front and rear
            // caps are not filled and stay 0.
            TyreRestrictions.AddRange(eventInfo.ClassTyreLimits
                .Where(x => eventClasses.Contains(x.Value.Class.ClassId))
                .Select(x => new ClassTyreRestrictionViewModel
                    {
                        Class = x.Value.Class,
                        ClassCode = x.Key,
                        RestrictTyres = x.Value.RestrictTyres,
                        RecordWetTyres = x.Value.RecordWetTyres,
                        RecordPracticeTyres = x.Value.RecordPracticeTyres,
                        SlickTyreWarningThreshold = x.Value.SlickTyreWarningThreshold,
                        WetTyreWarningThreshold = x.Value.WetTyreWarningThreshold,
                        PracticeTyreWarningThreshold = x.Value.PracticeTyreWarningThreshold,
                        MaxPerChamp = x.Value.MaxTyresPerChamp,
                        MaxFrontsPerChamp = x.Value.MaxFrontsPerChamp,
                        MaxRearsPerChamp = x.Value.MaxRearsPerChamp,
                        MaxWetTyresPerChamp = x.Value.MaxWetTyresPerChamp,
                        MaxWetFrontsPerChamp = x.Value.MaxWetFrontsPerChamp,
                        MaxWetRearsPerChamp = x.Value.MaxWetRearsPerChamp
                    }));
            // The Apply flag seeded above decides which group is preselected.
            await LoadRestrictionGroups(ApplyRestrictionsForThisEvent);
            ShowEventSettingsPanel = true;
            // Suspends until Finish calls SetResult on this same source.
            await _showTcs.Task;
        }

        /// <summary>
        /// A failure goes on to Show's caller: without the list, Finish has no group to apply.
        /// </summary>
        private async Task LoadRestrictionGroups(bool applyRestrictions)
        {
            try
            {
                var groups = await Task.Run(() => _service.GetRestrictionGroups());
                RestrictionGroups.Clear();
                // Existing groups come first, newest last event date first, followed by one entry
                // with GroupId -1 that stands for creating a new group.
                RestrictionGroups.AddRange(groups.OrderByDescending(x => x.LastEventDate).Select(g => new RestrictionGroupViewModel
                {
                    GroupId = g.RestrictionGroupId,
                    FirstEventDate = g.FirstEventDate,
                    LastEventDate = g.LastEventDate
                }).Concat(new[] {new RestrictionGroupViewModel {GroupId = -1, TextOverride = "New restriction group"}}));
                // When restrictions apply, the newest group is preselected, or the -1 entry if no
                // group exists; otherwise the -1 entry is chosen.
                if (applyRestrictions)
                {
                    SelectedRestrictionGroup = RestrictionGroups.FirstOrDefault();
                }
                else
                {
                    SelectedRestrictionGroup = RestrictionGroups.FirstOrDefault(g => g.GroupId == -1);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Turns the rows and the event-wide switches into one ClassTyreLimitsInfo per row and
        /// saves them for the event. It also records the restriction group when restrictions apply,
        /// and then releases the wait in Show.
        /// </summary>
        public async Task Finish()
        {
            int? restrictionId = null;
            if (ApplyRestrictionsForThisEvent)
            {
                // Needs a selected group whenever restrictions apply; a successful
                // LoadRestrictionGroups leaves one selected.
                var groupId = SelectedRestrictionGroup.GroupId;
                // A positive id is an existing group. The -1 entry, or any id up to 0, gets its id
                // from the service for this event instead.
                if (groupId > 0)
                {
                    restrictionId = groupId;
                }
                else
                {
                    restrictionId = await _service.GetRestrictionGroupIdAsync(_eventInfo.EventId, true);
                }
            }
            // Settings are read again here rather than kept from Show.
            var settings = await _service.GetAppSettings();
            List<ClassTyreLimitsInfo> limits = TyreRestrictions.Select(x =>
            {
                // Starts from the class's own default limits in the settings; if there are none,
                // the general limits are used unchanged.
                TyreLimitsBase limit = settings.DefaultClassTyreLimits.FirstOrDefault(cl => cl.RaceClassId == x.Class.ClassId);
                if (limit == null)
                {
                    limit = settings.GeneralTyreLimits;
                }
                else
                {
                    // For a restricted class, each cap that is 0 in the class default is filled
                    // from the general limit when that limit is above 0. For example, class fronts
                    // 0 with general fronts 8 gives 8, while general fronts 0 leaves 0. Only the
                    // caps that match the current position and wet switches are filled, and the
                    // values are written onto the class default object found in the settings.
                    if (x.RestrictTyres)
                    {
                        if (RecordTyrePosition)
                        {
                            if (limit.MaxFrontsPerChamp == 0 && settings.GeneralTyreLimits.MaxFrontsPerChamp > 0)
                            {
                                limit.MaxFrontsPerChamp = settings.GeneralTyreLimits.MaxFrontsPerChamp;
                            }
                            if (limit.MaxRearsPerChamp == 0 && settings.GeneralTyreLimits.MaxRearsPerChamp > 0)
                            {
                                limit.MaxRearsPerChamp = settings.GeneralTyreLimits.MaxRearsPerChamp;
                            }
                        }
                        else
                        {
                            if (limit.MaxTyresPerChamp == 0 && settings.GeneralTyreLimits.MaxTyresPerChamp > 0)
                            {
                                limit.MaxTyresPerChamp = settings.GeneralTyreLimits.MaxTyresPerChamp;
                            }
                        }
                        if (RecordWetTyres)
                        {
                            if (RecordTyrePosition)
                            {
                                if (limit.MaxWetFrontsPerChamp == 0 && settings.GeneralTyreLimits.MaxWetFrontsPerChamp > 0)
                                {
                                    limit.MaxWetFrontsPerChamp = settings.GeneralTyreLimits.MaxWetFrontsPerChamp;    
                                }
                                if (limit.MaxWetRearsPerChamp == 0 && settings.GeneralTyreLimits.MaxWetRearsPerChamp > 0)
                                {
                                    limit.MaxWetRearsPerChamp = settings.GeneralTyreLimits.MaxWetRearsPerChamp;
                                }
                            }
                            else
                            {
                                if (limit.MaxWetTyresPerChamp == 0 && settings.GeneralTyreLimits.MaxWetTyresPerChamp > 0)
                                {
                                    limit.MaxWetTyresPerChamp = settings.GeneralTyreLimits.MaxWetTyresPerChamp;
                                }
                            }
                        }
                    }
                }
                // The caps follow the switches. With restrictions off, every cap is 0. With
                // position recorded, only the front and rear caps are kept and MaxTyresPerChamp is
                // 0; without it, only MaxTyresPerChamp is kept. The wet caps follow the same split
                // and are also 0 unless RecordWetTyres is set. RestrictTyres needs both the event
                // flag and the row flag.
                return new ClassTyreLimitsInfo
                {
                    IsRacing = true,
                    Class = x.Class,
                    RestrictTyres = ApplyRestrictionsForThisEvent && x.RestrictTyres,
                    RestrictionGroupId = restrictionId,
                    RequireTyreType = RecordTyrePosition,
                    RecordWetTyres = RecordWetTyres,
                    RecordPracticeTyres = RecordPracticeTyres,
                    SlickTyreWarningThreshold = x.SlickTyreWarningThreshold,
                    WetTyreWarningThreshold = x.WetTyreWarningThreshold,
                    PracticeTyreWarningThreshold = x.PracticeTyreWarningThreshold,
                    MaxTyresPerChamp = !ApplyRestrictionsForThisEvent || RecordTyrePosition ? 0 : limit.MaxTyresPerChamp,
                    MaxFrontsPerChamp = ApplyRestrictionsForThisEvent && RecordTyrePosition ? limit.MaxFrontsPerChamp  : 0,
                    MaxRearsPerChamp = ApplyRestrictionsForThisEvent && RecordTyrePosition ? limit.MaxRearsPerChamp : 0,
                    MaxWetTyresPerChamp = !RecordWetTyres || !ApplyRestrictionsForThisEvent || RecordTyrePosition ? 0 :  limit.MaxWetTyresPerChamp,
                    MaxWetFrontsPerChamp = RecordWetTyres && ApplyRestrictionsForThisEvent && RecordTyrePosition ?  limit.MaxWetFrontsPerChamp : 0,
                    MaxWetRearsPerChamp = RecordWetTyres && ApplyRestrictionsForThisEvent && RecordTyrePosition ?  limit.MaxWetRearsPerChamp : 0
                };
            }).ToList();
            // Class settings are saved before the group is linked, and the group is linked only
            // when restrictions apply.
            await _service.SaveEventClassSettings(_eventInfo.EventId, limits);
            if (restrictionId.HasValue)
            {
                await _service.UpdateRestrictionGroupIdForEvent(_eventInfo.EventId, restrictionId.Value);
            }
            // Resumes the awaiting Show; this is reached only after both saves succeed.
            _showTcs.SetResult(true);
        }
    }
}
