/*
 * Application service contract used by the UI for events, race classes, competitors, tyre
 * registration and history, settings, restriction groups, scanners, the scan log and message
 * states. Calls that write tyre data, and LogScan, take a device id. LogScan is the only member
 * that returns void; every other call returns a Task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ObriNo.Scanning.Wpf.Models;
using ObriNo.Scanning.Wpf.Service.Contracts;

namespace ObriNo.Scanning.Wpf.Service
{
    public interface IService
    {
        Task<IEnumerable<ClassInfo>> GetClasses();

        Task<IEnumerable<ClassInfo>> GetRestrictedClasses();

        /// <summary>
        /// Unlike the parameterless overload, this one is scoped to one event and returns
        /// EventClassInfo; the flag narrows the list to configured classes.
        /// </summary>
        Task<IEnumerable<EventClassInfo>> GetClasses(int eventId, bool configuredClassesOnly);

        Task<IEnumerable<ClassTyreLimitsInfo>> GetEventClassSettings(int eventId);

        Task<EventClassInfo> GetClassCounts(int eventId, int raceClassId);

        Task<IEnumerable<CompetitorInfo>> GetCompetitors(int eventId, DateTime fromDateTime);

        Task<IEnumerable<CompetitorInfo>> GetCompetitorsForClass(int eventId, int classId);

        Task<IEnumerable<EventInfo>> FindRecentEvents(DateTime fromDate, DateTime toDate);

        Task<EventInfo> ImportEvent(int omsEventId);

        Task<EventInfo> ImportEventFromFile(string filePath);

        /// <summary>
        /// Takes both the local event id and the external system's event id.
        /// </summary>
        Task ResyncCompetitors(int localEventId, int omsEventId);

        Task<EventInfo> GetEvent(int eventId);

        Task<CompetitorInfo> GetCompetitor(int competitorId);

        Task<Competitor> AddCompetitor(int eventId, int raceClassId, string number, string name, string licenceNumber, string passBarcode);

        Task<Competitor> UpdateCompetitor(int competitorId, string newNumber, string newLicenceNumber, string newPassBarcode);

        Task<IEnumerable<TyreInfo>> GetCompetitorTyres(int competitorId);

        Task<IEnumerable<AccountTyreHistoryInfo>> GetAccountTyresForCompetitor(int competitorId, string tyreBarcode);

        /// <summary>
        /// Get all tyre history for the account for an event.
        /// </summary>
        /// <param name="eventId">Event to retrieve tyre history for.</param>
        /// <param name="fromDateTime">Retrieve history from this date.</param>
        /// <returns>All account tyre history for an event.</returns>
        Task<IEnumerable<AccountTyreHistoryInfo>> GetAccountTyreHistory(int eventId, DateTime? fromDateTime, string deviceId);

        Task<IEnumerable<TyreHistoryInfo>> GetTyreHistory();

        Task SetCurrentEvent(int eventId);

        /// <summary>
        /// RegisterTyre and ReregisterTyre share one signature, so callers choose between them by
        /// which method they call, not by their arguments.
        /// </summary>
        Task RegisterTyre(int eventId, AccountTyreHistoryInfo tyreHistory, string deviceId);

        Task ReregisterTyre(int eventId, AccountTyreHistoryInfo tyreHistory, string deviceId);

        /// <summary>
        /// Two overloads identify the tyre history entry either by its Guid or by event, barcode,
        /// class code and competitor. In both, the timestamp may be null.
        /// </summary>
        Task UnregisterTyre(Guid tyreHistoryId, string deviceId, DateTime? unregisteredTimestamp);

        Task UnregisterTyre(int tmsEventId, string tyreBarcode, string classCode, int competitorId, string deviceId, DateTime? unregisteredTimestamp);

        Task ChangeTyreType(Guid argsTyreHistoryId, TyreType newTyreType, string deviceId);

        Task DeleteTyre(Guid argsTyreHistoryId, string deviceId);

        /// <summary>
        /// Mirrors the second UnregisterTyre overload's key of event, barcode, class code and
        /// competitor, but takes no timestamp.
        /// </summary>
        Task DeleteTyre(int tmsEventId, string tyreBarcode, string classCode, int competitorId, string deviceId);

        void LogScan(ScanLogInfo scanLog, string deviceId);

        /// <summary>
        /// Saves the import address, token, tyre limits and per-item settings together in one call.
        /// </summary>
        Task SaveSettings(string importUrl,
                          string importToken,
                          TyreLimits tyreLimits,
                          IEnumerable<AppItemSettings> itemSettings);

        Task<AppSettings> GetAppSettings();

        Task<IEnumerable<RestrictionGroupInfo>> GetRestrictionGroups();

        Task<IEnumerable<RestrictionGroupInfo>> GetRestrictionGroups(string raceClassCode);

        /// <summary>
        /// The boolean asks for the event's restriction group to be reset before its id is
        /// returned.
        /// </summary>
        Task<int> GetRestrictionGroupIdAsync(int eventId, bool resetRestrictionGroup);

        /// <summary>
        /// Takes a collection of per-class limits for one event, each in the shape that
        /// ToClassTyreLimitsInfo produces.
        /// </summary>
        Task SaveEventClassSettings(int eventId, ICollection<ClassTyreLimitsInfo> classEventSettings);

        Task UpdateRestrictionGroupIdForEvent(int eventId, int restrictionGroupId);

        Task<IEnumerable<SearchResultInfo>> Search(string term, SearchOn searchOn);

        Task<ScannerInfo> GetScanner(string deviceId);

        Task<ScannerInfo> ConnectScanner(string deviceId);

        Task<string> GetDeviceName(string deviceId);

        Task<IEnumerable<ScanLogInfo>> GetScanLog(DateTime fromDate, DateTime toDate);

        /// <summary>
        /// Returns a read-only collection. The boolean narrows the result to members only.
        /// </summary>
        Task<IReadOnlyCollection<CompetitorItemRestrictionInfo>> GetRestrictedTyreUsage(int restrictionGroupId, int classId, bool membersOnly);

        Task<IReadOnlyCollection<TmsMessageState>> GetTmsMessageStates();

        /// <summary>
        /// Takes one status, so breakdowns are fetched for one OmsMessageStatus at a time.
        /// </summary>
        Task<IReadOnlyCollection<TmsMessageStateBreakdown>> GetTmsMessageBreakdown(OmsMessageStatus status);

        /// <summary>
        /// Bulk change for one event from one TyreType to another, limited to the listed class ids.
        /// Both types are flag values, for example Front|Dry (5) to Front|Wet (9).
        /// </summary>
        Task ReregisterTyres(int eventId,
                             TyreType previousTyreType,
                             TyreType newTyreType,
                             int[] classIds);
    }
}
