/*
 * Builds a restricted-tyre usage table for one class and one restriction group, whose event
 * columns are known only after a search. Activation loads the classes, and choosing a class
 * reloads its restriction groups. Search fetches usage for each competitor and then fills _events,
 * the column configuration and the rows together. CreateReport reads those same three, so it
 * reflects the latest search.
 */
using Caliburn.Micro;
using System.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObriNo.Scanning.Wpf.Reports;
using ObriNo.Scanning.Wpf.Service;
using ObriNo.Scanning.Wpf.Service.Contracts;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event.Reports
{
    public class RestrictedTyreUsageReportViewModel : ReportViewModel<RestrictedTyreUsageResultViewModel>
    {
        private readonly IService _service;
        /// <summary>
        /// Distinct events from the last search, in date order; this list fixes both the column
        /// order and the keys of each row's dictionary.
        /// </summary>
        private List<CompetitorEventItems> _events;
        private ListViewColumnConfig _listViewColumnConfig;
        private ClassInfo _selectedClasse;
        private RestrictionGroupViewModel _selectedRestrictionGroup;
        private bool membersOnly;

        public RestrictedTyreUsageReportViewModel(IService service)
            : base("Restricted tyre usage", 50)
        {
            _service = service;

            Classes = new BindableCollection<ClassInfo>();
            RestrictionGroups = new BindableCollection<RestrictionGroupViewModel>();
        }

        public IObservableCollection<ClassInfo> Classes { get; }

        public ClassInfo SelectedClasse
        {
            get { return _selectedClasse; }
            set
            {
                Set(ref _selectedClasse, value);

                // Not awaited, so the setter returns before the groups arrive.
                LoadRestrictionGroups();

                NotifyOfPropertyChange(() => CanSearch);
            }
        }

        public IObservableCollection<RestrictionGroupViewModel> RestrictionGroups { get; }

        public RestrictionGroupViewModel SelectedRestrictionGroup
        {
            get { return _selectedRestrictionGroup; }
            set
            {
                Set(ref _selectedRestrictionGroup, value);

                NotifyOfPropertyChange(() => CanSearch);
            }
        }

        public bool MembersOnly
        {
            get { return membersOnly; }
            set { Set(ref membersOnly, value); }
        }

        public ListViewColumnConfig ListViewColumnConfig
        {
            get { return _listViewColumnConfig; }
            set { Set(ref _listViewColumnConfig, value); }
        }

        /// <summary>
        /// Guard for the Search action; both the class setter and the group setter raise it.
        /// </summary>
        public bool CanSearch => SelectedClasse != null && SelectedRestrictionGroup != null;

        private async Task LoadRestrictionGroups()
        {
            try
            {
                // With no class or a blank class code, no service call is made and the list is
                // emptied.
                var result = !string.IsNullOrWhiteSpace(SelectedClasse?.ClassCode) ?
                    await Task.Run(() => _service.GetRestrictionGroups(SelectedClasse.ClassCode)) :
                    Enumerable.Empty<RestrictionGroupInfo>();

                RestrictionGroups.Clear();

                // Most recent group first, ordered by last event date.
                RestrictionGroups.AddRange(result
                    .OrderByDescending(x => x.LastEventDate)
                    .Select(g => new RestrictionGroupViewModel
                    {
                        GroupId = g.RestrictionGroupId,
                        FirstEventDate = g.FirstEventDate,
                        LastEventDate = g.LastEventDate
                    }));
            }
            catch (Exception) { }
        }

        public async Task Search()
        {
            try
            {
                // Runs on a background thread; if the service call fails, the previous rows and
                // columns stay as they were.
                var result = await Task.Run(() =>
                    _service.GetRestrictedTyreUsage(SelectedRestrictionGroup.GroupId,
                                                    SelectedClasse.ClassId,
                                                    MembersOnly));

                // Flattens every competitor's events, keeps the first entry for each TmsEventId
                // and sorts by date. For example, entries for events 12, 9 and 12 leave one event
                // 12 and one event 9, ordered by their dates.
                _events = result
                    .SelectMany(r => r.Events)
                    .ToLookup(e => e.TmsEventId)
                    .Select(e => e.First())
                    .OrderBy(e => e.EventDate)
                    .ToList();

                // Two fixed columns come first, then one column per event. Each event column uses
                // the id as text for its key and EventTyres[id] as its data path, which binds
                // through the EventTyresViewModel indexer, so for event 12 WPF calls this[12].
                ListViewColumnConfig = new ListViewColumnConfig
                {
                    Columns = new[]
                    {
                        new ListViewColumn("Name", "Name", "Name", 3.5, ReportTextAlignment.Left),
                        new ListViewColumn("Mbr", "Mbr", "IsMember", 0.75, ReportTextAlignment.Center)
                    }.Concat(_events.Select((e, ix) => new ListViewColumn(header: e.EventName,
                                                                          key: e.TmsEventId.ToString(),
                                                                          dataField: $"EventTyres[{e.TmsEventId}]",
                                                                          printWidth: 1.5,
                                                                          alignment: ReportTextAlignment.Center)))
                        .ToList()
                };

                // Each row's dictionary has a key for every event in _events. Its value is the
                // competitor's usage data from its first entry for that event, passed through
                // string.Join with a space. The member flag becomes "M" or an empty string.
                RefreshResults(result.Select(r => new RestrictedTyreUsageResultViewModel
                {
                    Name = r.CompetitorName,
                    IsMember = r.IsMember ? "M" : "",
                    EventTyres = new EventTyresViewModel
                    {
                        RoundItems = _events.ToDictionary(k => k.TmsEventId,
                                                          v => string.Join(" ",
                                                                           r.Events.Where(re => re.TmsEventId == v.TmsEventId)
                                                                                   .Select(x => x.UsageData)
                                                                                   .FirstOrDefault()))
                    }
                }));
            }
            catch (Exception) { }
        }

        protected override Report CreateReport()
        {
            var report = new Report();

            // Headers longer than 15 characters are cut for print, so "Summer Championship Round"
            // prints as "Summer Champion". Row values use the same keys as the columns: Name, Mbr,
            // and each event id as text.
            report.PrepareReport(new ReportModel
            {
                ReportName = SelectedClasse.ClassName + " Restricted Tyres",
                Columns = ListViewColumnConfig.Columns.Select(x => new ReportColumn(x.Key, x.Header.Substring(0, Math.Min(x.Header.Length, 15)), x.PrintWidth, x.Alignment)).ToList(),
                Data = Results.Select(x => new ReportData(new[]
                {
                    new Val("Name", x.Name),
                    new Val("Mbr", x.IsMember)
                }.Concat(_events.Select(e => new Val(e.TmsEventId.ToString(), x.EventTyres[e.TmsEventId])))))
                    .ToList()
            });

            return report;
        }

        /// <summary>
        /// Loads the classes and clears old results; activation waits for it.
        /// </summary>
        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            try
            {
                await base.OnActivateAsync(cancellationToken);

                // Base activation runs first and resets Printing; the classes then load on a
                // background thread.
                var classes = await Task.Run(() => _service.GetRestrictedClasses());

                Classes.Clear();

                Classes.AddRange(classes);

                // Clearing the rows also disables both print actions until the next search.
                RefreshResults(Enumerable.Empty<RestrictedTyreUsageResultViewModel>());
            }
            catch (Exception) { }
        }
    }
}
