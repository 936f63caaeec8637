/*
 * Implements the service's event, tyre-deletion, scan-log and settings operations over a PetaPoco
 * database. Most public methods take _database.DbLock, open an Instrument scope and a connection,
 * and run their statements in a transaction that is completed on success or logged and aborted on
 * failure. Most failures are rethrown, but LogScan only logs them. Tyre deletions and saved
 * settings are announced through _messenger after their transaction commits, and tyre deletions
 * are then forwarded to _omsClient once the lock is released. Event reads share CreateEventInfo,
 * which resolves each race class's tyre limits from per-event overrides, then per-class defaults,
 * then the general app settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObriNo.Core.Data;
using ObriNo.Core.Infrastructure.Logging;
using ObriNo.Scanning.Wpf.Data;
using ObriNo.Scanning.Wpf.Extensions;
using ObriNo.Scanning.Wpf.Messages;
using ObriNo.Scanning.Wpf.Models;
using ObriNo.Scanning.Wpf.OmsInterface;
using ObriNo.Scanning.Wpf.Service.Contracts;
using ObriNo.Core;
using PetaPoco;

namespace ObriNo.Scanning.Wpf.Service
{
    public partial class ServiceImpl : IService
    {
        /// <summary>
        /// Deletes one tyre history row found by barcode, class code, competitor and TMS event. It
        /// then sends a TyreDeleted message and asks the OMS client to delete the same
        /// TyreHistoryId. The OMS call is awaited after the lock block because C# does not allow
        /// await inside a lock statement.
        /// </summary>
        public async Task DeleteTyre(int tmsEventId, string tyreBarcode, string classCode, int competitorId, string deviceId)
        {
            // Declared outside the lock so the deleted row is still in scope for the OMS call
            // after the lock is released.
            AccountTyreHistory deleted;
            lock (_database.DbLock)
            {
                // The label is built by a lambda, so the string is only formatted when Instrument
                // evaluates it.
                using (Instrument(() => $"{tmsEventId}, {tyreBarcode}, {classCode}", nameof(DeleteTyre)))
                using (var db = _database.Database())
                {
                    db.BeginTransaction();
                    Competitor competitor;
                    try
                    {
                        // Fetch followed by FirstOrDefault means that if several rows match, only
                        // the first one returned is deleted.
                        deleted = db.Fetch<AccountTyreHistory>(
                                "SELECT * FROM AccountTyreHistory WHERE Barcode=@0 AND ClassCode=@1 AND CompetitorId=@2 AND TmsEventId=@3", tyreBarcode,
                                classCode, competitorId, tmsEventId)
                            .FirstOrDefault();
                        // When no row matches, the method returns here, so neither a TyreDeleted
                        // message nor an OMS delete is issued.
                        if (deleted == null) return;
                        // The row is deleted by its TyreHistoryId primary key, taken from the
                        // fetched object.
                        db.Delete("AccountTyreHistory", "TyreHistoryId", deleted);
                        // The competitor is read inside the same transaction so the message can
                        // carry that competitor's RaceClassId.
                        competitor = db.SingleOrDefault<Competitor>("SELECT * FROM Competitor WHERE CompetitorId=@0", deleted.CompetitorId);
                        db.CompleteTransaction();
                    }
                    catch (Exception e)
                    {
                        _logger.Error($"Error deleting tyre {tmsEventId}, {tyreBarcode}, {classCode}", e);
                        db.AbortTransaction();
                        // Rethrowing means the caller sees the failure, and no message or OMS call
                        // happens for it.
                        throw;
                    }

                    // Sent only after the delete has committed, while DbLock is still held. It
                    // carries the originating deviceId together with the deleted row's
                    // identifiers.
                    _messenger.Send(new TyreDeleted(deviceId,deleted.CompetitorId, competitor.RaceClassId, deleted.ClassCode ,deleted.TyreHistoryId, deleted.Barcode));
                }
            }

            // Runs outside the lock and after the local commit, so an OMS failure surfaces to the
            // caller even though the local row is already gone.
            await _omsClient.DeleteTyre(deleted.TyreHistoryId, deleted.ItemType);
        }

        /// <summary>
        /// Same delete flow as the overload above, but the row is identified directly by its
        /// TyreHistoryId.
        /// </summary>
        public async Task DeleteTyre(Guid tyreHistoryId, string deviceId)
        {
            AccountTyreHistory deleted;
            lock (_database.DbLock)
            {
                using (Instrument(() => $"{tyreHistoryId} {deviceId}", nameof(DeleteTyre)))
                using (var db = _database.Database())
                {
                    db.BeginTransaction();
                    Competitor competitor;
                    try
                    {
                        // TyreHistoryId is the key, so at most one row can be found here.
                        deleted = db.Fetch<AccountTyreHistory>("SELECT * FROM AccountTyreHistory WHERE TyreHistoryId=@0", tyreHistoryId).FirstOrDefault();
                        if (deleted == null) return;
                        db.Delete("AccountTyreHistory", "TyreHistoryId", deleted);
                        competitor = db.SingleOrDefault<Competitor>("SELECT * FROM Competitor WHERE CompetitorId=@0", deleted.CompetitorId);
                        db.CompleteTransaction();
                    }
                    catch (Exception e)
                    {
                        _logger.Error($"Error deleting tyre {tyreHistoryId}", e);
                        db.AbortTransaction();
                        throw;
                    }

                    _messenger.Send(new TyreDeleted(deviceId,deleted.CompetitorId, competitor.RaceClassId, deleted.ClassCode ,deleted.TyreHistoryId, deleted.Barcode));
                }
            }

            await _omsClient.DeleteTyre(deleted.TyreHistoryId, deleted.ItemType);
        }

        /// <summary>
        /// Inserts one ScanLog row for a scan reported by a device. Unlike the other writes, a
        /// failure is logged and the transaction aborted, but nothing is rethrown, so the caller
        /// never learns the scan was not stored.
        /// </summary>
        public void LogScan(ScanLogInfo scanLog, string deviceId)
        {
            lock (_database.DbLock)
            using (Instrument(() => $"{scanLog.Id} {deviceId}", nameof(LogScan)))
            using (var db = _database.Database())

            {
                db.BeginTransaction();
                try
                {
                    // ScannerId comes from the deviceId parameter rather than from scanLog.
                    var scan = new ScanLog
                    {
                        ScanLogId = scanLog.Id,
                        Barcode = scanLog.Barcode,
                        ScanType = scanLog.ScanType,
                        CompetitorClassAndNumber = scanLog.CompetitorClassAndNumber,
                        CompetitorName = scanLog.CompetitorName,
                        ScanTime = scanLog.ScanTime,
                        ScannerId = deviceId
                    };
                    db.Insert("ScanLog", "ScanLogId", false, scan);
                    db.CompleteTransaction();
                }
                catch (Exception e)
                {
                    _logger.Error($"Error logging scan {scanLog.Id} {scanLog.ScanType} {scanLog.Barcode}", e);
                    db.AbortTransaction();
                }
            }
        }
        /// <summary>
        /// Returns the imported events that are either marked current or dated within the range,
        /// newest first. Classes, class defaults and app settings are loaded once and shared by
        /// every event, while CreateEventInfo still queries EventClassSettings once per event.
        /// </summary>
        public Task<IEnumerable<EventInfo>> FindRecentEvents(DateTime fromDate, DateTime toDate)
        {
            lock (_database.DbLock)
            using (Instrument(() => $"{fromDate}, {toDate}", nameof(FindRecentEvents)))
            using (var db = _database.Database())
            {
                db.BeginTransaction();
                try
                {
                    var settings = _database.GetAppSettings(db);
                    var classes = db.Fetch<RaceClass>("SELECT * FROM RaceClass");
                    // BETWEEN includes both end dates. The current event is returned whatever its
                    // date, but it must still have WasImported=1.
                    var events = db.Fetch<Event>("SELECT * FROM Event WHERE WasImported=1 AND (IsCurrentEvent=1 OR EventDate BETWEEN @0 AND @1) ORDER BY EventDate desc", fromDate, toDate);

                    // ToDictionary throws if two AppClassSettings rows share a RaceClassId.
                    var classDefaults = db.Fetch<AppClassSettings>("SELECT * FROM AppClassSettings").ToDictionary(x => x.RaceClassId);

                    // ToList forces CreateEventInfo to run now, while db is still open. A lazy
                    // Select would query EventClassSettings after the connection had been
                    // disposed.
                    return Task.FromResult((IEnumerable<EventInfo>) events.Select(e => CreateEventInfo(db, e, classes, classDefaults, settings)).ToList());
                }
                catch (Exception e)
                {
                    _logger.Error($"Error getting events from  {fromDate:d} to {toDate:d}", e);
                    db.AbortTransaction();
                    throw;
                }
            }

        }

        /// <summary>
        /// Public wrapper that runs the private GetEvent overload inside its own transaction and
        /// lock.
        /// </summary>
        public Task<EventInfo> GetEvent(int eventId)
        {
            lock (_database.DbLock)
                using (Instrument(() => $"{eventId}", nameof(GetEvent)))
                using (var db = _database.Database())
                {
                    db.BeginTransaction();
                    try
                    {
                        var e = GetEvent(eventId, db);
                        db.CompleteTransaction();
                        return Task.FromResult(e);
                    }
                    catch (Exception e)
                    {
                        _logger.Error($"Error getting event  {eventId}", e);
                        db.AbortTransaction();
                        throw;
                    }
                }
        }

        /// <summary>
        /// Loads the same shared inputs as FindRecentEvents, but for a single event by EventId,
        /// with no WasImported or date filter.
        /// </summary>
        private EventInfo GetEvent(int eventId, PetaPoco.Database db)
        {
            var settings = _database.GetAppSettings(db);
            var classes = db.Fetch<RaceClass>("SELECT * FROM RaceClass");
            var e = db.SingleOrDefault<Event>("SELECT * FROM Event WHERE EventId=@0", eventId);
            var classDefaults = db.Fetch<AppClassSettings>("SELECT * FROM AppClassSettings").ToDictionary(x => x.RaceClassId);
            return CreateEventInfo(db, e, classes, classDefaults, settings);
        }

        /// <summary>
        /// Builds an EventInfo whose ClassTyreLimits has one entry per race class, keyed by class
        /// code. For example, class 5 with an EventClassSettings row for this event takes every
        /// limit and IsRacing from that row. Without one, it uses the AppClassSettings row for
        /// class 5 if present, else settings.GeneralTyreLimits. MemberOnlyLimits always comes from
        /// the general settings.
        /// </summary>
        private static EventInfo CreateEventInfo(IQuery db, Event e, IEnumerable<RaceClass> classes, IReadOnlyDictionary<int, AppClassSettings> classDefaults,
            AppSettings settings)
        {
            // Keyed by RaceClassId. Two rows for the same class in one event make ToDictionary
            // throw.
            var classRestrictions = db.Fetch<EventClassSettings>("select * FROM EventClassSettings Where EventId=@0", e.EventId).ToDictionary(x => x.RaceClassId);
            return new EventInfo
            {
                EventId = e.EventId,
                AccountId = e.AccountId,
                TmsEventId = e.TmsEventId,
                EventName = e.EventName,
                EventDate = e.EventDate,
                EventVenue = e.EventVenue,
                IsCurrentEvent = e.IsCurrentEvent,
                State = e.State,
                ClassTyreLimits = classes
                    .Select(c =>
                    {
                        // admin sets restrictions on a per class basis, and can override the general tyre restrictions

                        if (classRestrictions.TryGetValue(c.RaceClassId, out EventClassSettings overrides))
                        {
                            // Event-level override branch: every limit and IsRacing come from the
                            // event row, except MemberOnlyLimits.
                            return new ClassTyreLimitsInfo
                            {
                                Class = c.ToRaceClassInfo(),
                                IsRacing = overrides.IsRacing,
                                RestrictTyres = overrides.RestrictTyres,
                                RequireTyreType = overrides.RequireTyreType,
                                RecordWetTyres = overrides.RecordWetTyres,
                                RecordPracticeTyres = overrides.RecordPracticeTyres,
                                SlickTyreWarningThreshold = overrides.SlickTyreWarningThreshold,
                                WetTyreWarningThreshold = overrides.WetTyreWarningThreshold,
                                PracticeTyreWarningThreshold = overrides.PracticeTyreWarningThreshold,
                                MaxTyresPerChamp = overrides.MaxTyresPerChamp,
                                MaxFrontsPerChamp = overrides.MaxFrontsPerChamp,
                                MaxRearsPerChamp = overrides.MaxRearsPerChamp,
                                MaxWetTyresPerChamp = overrides.MaxWetTyresPerChamp,
                                MaxWetFrontsPerChamp = overrides.MaxWetFrontsPerChamp,
                                MaxWetRearsPerChamp = overrides.MaxWetRearsPerChamp,
                                MemberOnlyLimits = settings.GeneralTyreLimits.MemberOnlyLimits
                            };

                        }

                        // if we don't explicitly have settings per class, apply the default per class otherwise use the global settings
                        var limits =  classDefaults.TryGetValue(c.RaceClassId, out var defaultLimits) ? (TyreLimitsBase) defaultLimits : settings.GeneralTyreLimits;
                        // Fallback branch: IsRacing is forced to false, so in this method a class
                        // only counts as racing when an event-level row says so.
                        return new ClassTyreLimitsInfo
                        {
                            Class = c.ToRaceClassInfo(),
                            IsRacing = false,
                            RestrictTyres = limits.RestrictTyres,
                            RequireTyreType = limits.RequireTyreType,
                            RecordWetTyres = limits.RecordWetTyres,
                            RecordPracticeTyres = limits.RecordPracticeTyres,
                            SlickTyreWarningThreshold = limits.SlickTyreWarningThreshold,
                            WetTyreWarningThreshold = limits.WetTyreWarningThreshold,
                            PracticeTyreWarningThreshold = limits.PracticeTyreWarningThreshold,
                            MaxTyresPerChamp = limits.MaxTyresPerChamp,
                            MaxFrontsPerChamp = limits.MaxFrontsPerChamp,
                            MaxRearsPerChamp = limits.MaxRearsPerChamp,
                            MaxWetTyresPerChamp = limits.MaxWetTyresPerChamp,
                            MaxWetFrontsPerChamp = limits.MaxWetFrontsPerChamp,
                            MaxWetRearsPerChamp = limits.MaxWetRearsPerChamp,
                            MemberOnlyLimits = settings.GeneralTyreLimits.MemberOnlyLimits
                        };
                    })
                    .ToDictionary(x => x.Class.ClassCode),
            };
        }

        /// <summary>
        /// A single UPDATE sets IsCurrentEvent to 1 on the given event and to 0 on every other one,
        /// so at most one event is current. An unknown eventId leaves no event current.
        /// </summary>
        public Task SetCurrentEvent(int eventId)
        {
            lock (_database.DbLock)
            using (Instrument(() => $"{eventId}", nameof(SetCurrentEvent)))
            using (var db = _database.Database())
            {
                try
                {
                    db.BeginTransaction();
                    db.Execute("UPDATE Event Set IsCurrentEvent = CASE WHEN EventId=@0 THEN 1 ELSE 0 END", eventId);
                    db.CompleteTransaction();
                    return Task.FromResult(true);
                }
                catch (Exception e)
                {
                    _logger.Error($"Error setting current event to {eventId}", e);
                    db.AbortTransaction();
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads one competitor with its race class inside a transaction. The result is returned
        /// after the lock and connection are released.
        /// </summary>
        public Task<CompetitorInfo> GetCompetitor(int competitorId)
        {
            CompetitorInfo competitorInfo;
            lock (_database.DbLock)
            using (Instrument(() => "", nameof(GetCompetitor)))
            using (var db = _database.Database())
            {
                try
                {
                    db.BeginTransaction();
                    competitorInfo = GetCompetitor(competitorId, db);
                    db.CompleteTransaction();

                }
                catch (Exception e)
                {
                    _logger.Error($"Error gettinc competitor {competitorId}", e);
                    db.AbortTransaction();
                    throw;
                }
            }

            return Task.FromResult(competitorInfo);
        }

        /// <summary>
        /// Looks up the competitor, then its race class by the competitor's RaceClassId, and
        /// flattens both into a CompetitorInfo. RaceClassId, ClassCode and ClassName come from the
        /// class row.
        /// </summary>
        private static CompetitorInfo GetCompetitor(int competitorId, PetaPoco.Database db)
        {
            var c = db.SingleOrDefault<Competitor>("SELECT * FROM Competitor where CompetitorId=@0", competitorId);
            var rc = db.SingleOrDefault<RaceClass>("SELECT * FROM RaceClass where RaceClassId=@0", c.RaceClassId);

            // Number is trimmed and a null becomes an empty string; for example, " 42 " becomes
            // "42".
            return new CompetitorInfo
            {
                CompetitorId = c.CompetitorId,
                TmsCompetitorId = c.TmsCompetitorId,
                RaceClassId = rc.RaceClassId,
                ClassCode = rc.RaceClassCode,
                ClassName = rc.RaceClassName,
                Name = c.Name,
                Number = (c.Number ?? "").Trim(),
                LicenceNumber = c.LicenceNumber,
                IsRacing = c.IsRacing,
                IsMember = c.IsMember,
                PassBarcode = c.PassBarcode,
                Nationality = c.Nationality,
                LastUpdate = c.LastUpdate
            };
        }

        /// <summary>
        /// Holds DbLock while delegating to _database.GetAppSettings(). No connection or
        /// transaction is opened here.
        /// </summary>
        public Task<AppSettings> GetAppSettings()
        {
            lock (_database.DbLock)
                using (Instrument(() => "", nameof(GetAppSettings)))
                {
                    return Task.FromResult(_database.GetAppSettings());
                }
        }

        /// <summary>
        /// Uses the caller's db without taking DbLock or starting a transaction. eventId only
        /// selects the AccountId; the restriction id is the maximum across all EventClassSettings
        /// rows, not just those of this event.
        /// </summary>
        public (int? latestRestrictId, int accountId) GetLatestRestrictionId(int eventId, PetaPoco.Database db)
        {
            var accountId = db.ExecuteScalar<int>("select AccountId from Event where EventId=@0", eventId);

            // MAX yields NULL when EventClassSettings is empty, which is why the result is read as
            // int?.
            return (db.ExecuteScalar<int?>("select Max(RestrictionGroupId) from EventClassSettings"), accountId);
        }

        /// <summary>
        /// Lists each positive RestrictionGroupId found in tyre history, with the earliest and
        /// latest dates of the events its rows belong to. Rows with a group of zero or less are
        /// skipped, and the inner join drops history rows whose TmsEventId matches no Event.
        /// </summary>
        public Task<IEnumerable<RestrictionGroupInfo>> GetRestrictionGroups()
        {
            lock (_database.DbLock)
                using (Instrument(() => "", nameof(GetRestrictionGroups)))
                using (var db = _database.Database())
                {
                    db.BeginTransaction();
                    try
                    {
                        var r = db.Fetch<RestrictionGroupInfo>(
                            // ReSharper disable once StringLiteralTypo
                            "select ah.RestrictionGroupId as RestrictionGroupId, " +
                            "MIN(e.EventDate) as FirstEventDate, " +
                            "Max(e.EventDate) as  LastEventDate " +
                            "from AccountTyreHistory ah " +
                            "JOIN Event e on e.TmsEventId = ah.TmsEventId " +
                            "where ah.RestrictionGroupId > 0 group by ah.RestrictionGroupId");

                        db.CompleteTransaction();
                        return Task.FromResult(r.AsEnumerable());
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Error getting restriction groups", e);
                        db.AbortTransaction();
                        throw;
                    }
                }
        }

        /// <summary>
        /// Same query restricted to one class code, grouped by group and class so ClassCode is also
        /// filled. A null raceClassCode gives ClassCode=NULL in SQL, which matches no rows.
        /// </summary>
        public Task<IEnumerable<RestrictionGroupInfo>> GetRestrictionGroups(string raceClassCode)
        {
            lock (_database.DbLock)
            using (Instrument(() => raceClassCode ?? "", nameof(GetRestrictionGroups)))
            using (var db = _database.Database())
            {
                db.BeginTransaction();
                try
                {
                    var r = db.Fetch<RestrictionGroupInfo>("select ah.RestrictionGroupId as RestrictionGroupId, ah.ClassCode, " +
                                                           "MIN(e.EventDate) as FirstEventDate, " +
                                                           "Max(e.EventDate) as  LastEventDate " +
                                                           "from AccountTyreHistory ah " +
                                                           "JOIN Event e on e.TmsEventId = ah.TmsEventId " +
                                                           "where ah.RestrictionGroupId > 0 AND ah.ClassCode=@0 group by ah.RestrictionGroupId, ah.ClassCode",
                        raceClassCode);
                    db.CompleteTransaction();
                    return Task.FromResult(r.AsEnumerable());
                }
                catch (Exception e)
                {
                    _logger.Error("Error getting restriction groups", e);
                    db.AbortTransaction();
                    throw;
                }
            }
        }

        /// <summary>
        /// Writes the import settings and general tyre limits to the single AppSettings row, and
        /// updates each supplied AppItemSettings row, in one transaction. AppSettingsChanged is
        /// sent only after it commits; on failure the transaction is aborted, the error rethrown
        /// and no message sent.
        /// </summary>
        public Task SaveSettings(string importUrl, string importToken, TyreLimits tyreLimits, IEnumerable<AppItemSettings> itemSettings)
        {
            lock (_database.DbLock)
                using (Instrument(() => "", nameof(SaveSettings)))
                using (var db = _database.Database())
                {
                    db.BeginTransaction();
                    try
                    {
                        // The current row is read only to choose between insert and update.
                        var current = _database.GetAppSettings(db);
                        // PetaPoco maps this anonymous object's property names onto AppSettings
                        // columns, so they must match the column names.
                        var cmd = new
                        {
                            AppSettingsId = 1, // app settings is a singleton
                            ImportUrl = importUrl,
                            ImportToken = importToken,

                            RestrictTyres = tyreLimits.RestrictTyres,
                            RequireTyreType = tyreLimits.RequireTyreType,
                            RecordWetTyres = tyreLimits.RecordWetTyres,
                            RecordPracticeTyres = tyreLimits.RecordPracticeTyres,
                            SlickTyreWarningThreshold = tyreLimits.SlickTyreWarningThreshold,
                            WetTyreWarningThreshold = tyreLimits.WetTyreWarningThreshold,
                            PracticeTyreWarningThreshold = tyreLimits.PracticeTyreWarningThreshold,
                            MaxTyresPerChamp = tyreLimits.MaxTyresPerChamp,
                            MaxFrontsPerChamp = tyreLimits.MaxFrontsPerChamp,
                            MaxRearsPerChamp = tyreLimits.MaxRearsPerChamp,
                            MaxWetTyresPerChamp = tyreLimits.MaxWetTyresPerChamp,
                            MaxWetFrontsPerChamp = tyreLimits.MaxWetFrontsPerChamp,
                            MaxWetRearsPerChamp = tyreLimits.MaxWetRearsPerChamp,
                            MemberOnlyLimits = tyreLimits.MemberOnlyLimits
                        };
                        if (current == null)
                        {
                            // Passing false keeps AppSettingsId as the explicit 1 instead of a
                            // generated key.
                            db.Insert("AppSettings", "AppSettingsId", false, cmd);
                        }
                        else
                        {
                            db.Update("AppSettings", "AppSettingsId", cmd);
                        }

                        // Items are only updated, keyed by ItemSettingType. An item with no
                        // existing row changes nothing and is not inserted.
                        foreach (var item in itemSettings)
                        {
                            db.Update("AppItemSettings", "ItemSettingType", item);
                        }

                        db.CompleteTransaction();
                        // Sent after the commit, so any failure before this point produces no
                        // change notification.
                        _messenger.Send(new AppSettingsChanged());
                        return Task.FromResult(true);
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Error saving settings", e);
                        db.AbortTransaction();
                        throw;
                    }
                }
        }
    }
}
