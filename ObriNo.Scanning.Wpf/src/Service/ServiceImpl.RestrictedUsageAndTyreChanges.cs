/*
 * Part of ServiceImpl that reports restricted tyre usage per competitor, summarises queued TMS
 * messages by status, and unregisters or retypes recorded tyres. Every public method takes the
 * database lock, instruments the call and opens a database connection for the whole body, so
 * database work from different callers runs one at a time. GetRestrictedTyreUsage reads tyre
 * history rows, groups them by competitor and then by event, and flags each tyre against the
 * limits of the latest restricting event for the class and group. The unregister and change-type
 * methods update one row inside a transaction, commit, then send a messenger notice and push the
 * mapped tyre to the OMS client with the lock released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObriNo.Core;
using ObriNo.Core.Infrastructure.Logging;
using ObriNo.Scanning.Wpf.Data;
using ObriNo.Scanning.Wpf.Messages;
using ObriNo.Scanning.Wpf.Models;
using ObriNo.Scanning.Wpf.OmsInterface;
using ObriNo.Scanning.Wpf.Service.Contracts;
using OmsMessageStatus = ObriNo.Scanning.Wpf.Models.OmsMessageStatus;

namespace ObriNo.Scanning.Wpf.Service
{
    public partial class ServiceImpl : IService
    {
        /// <summary>
        /// Builds the per-competitor restriction report in one synchronous pass and returns an
        /// already completed task. Any failure, including an unknown class, is logged and turns
        /// into an empty collection, so callers cannot tell an error from a class with no
        /// restricted usage.
        /// </summary>
        public Task<IReadOnlyCollection<CompetitorItemRestrictionInfo>> GetRestrictedTyreUsage(int restrictionGroupId, int classId, bool membersOnly)
        {
            // The lock covers the whole query and grouping, and C# forbids await inside a lock,
            // which is why the method does not await.
            lock (_database.DbLock)
            using (Instrument(() => $"{restrictionGroupId}, {classId}", nameof(GetRestrictedTyreUsage)))
            using (var db = _database.Database())
            {
                try
                {
                    // A missing class throws here, and the catch below turns that into an empty
                    // result.
                    var raceClass = db.SingleOrDefault<RaceClass>("SELECT * FROM RaceClass where RaceClassId=@0", classId);
                    if (raceClass == null)
                    {
                        throw new Exception($"RaceClass {classId} not found");
                    }

                    // Only the most recently dated event that restricts tyres for this class and
                    // group is used. Its limits and RequireTyreType apply to every history row,
                    // whichever event the tyre was scanned at. When no such event exists, no tyre
                    // is flagged over the limit.
                    var lastRestriction = db.SingleOrDefault<EventClassSettings>(@"select cs.* from EventClassSettings cs JOIN Event e on e.EventId = cs.EventId WHERE cs.RestrictTyres = 1 AND cs.RaceClassId = @0 AND cs.RestrictionGroupId = @1 ORDER BY e.EventDate DESC LIMIT 1;",
                        classId,
                        restrictionGroupId);

                    // The inner query takes restricted rows of item type 1 for the group and class
                    // code. The subquery resolves a competitor in the current event by direct
                    // CompetitorId, or by the same class code plus a matching positive OMS
                    // customer id or a non-empty licence number. The LEFT JOIN keeps rows that
                    // resolve to no competitor, with a null IsMember.
                    var sql = $@"select data.*, c.IsMember from (select t.TyreHistoryId, t.DeviceId, t.CreatedTimestamp, t.TmsEventId, e.EventDate, e.EventName, e.EventVenue, t.ItemType, t.Barcode, t.ClassCode, t.LicenceNumber, t.TyreType, t.CompetitorName, t.LastUpdate, t.Unregistered, t.UnregisteredTimestamp, t.OmsCustomerId, (SELECT CompetitorId from Competitor c JOIN Event ce on ce.EventId = c.EventId JOIN RaceClass cls on cls.RaceClassId = c.RaceClassId WHERE ce.IsCurrentEvent AND(c.CompetitorId = t.CompetitorId OR(t.ClassCode = cls.RaceClassCode AND((t.OmsCustomerId > 0 AND c.OmsCustomerId = t.OmsCustomerId AND t.ClassCode = cls.RaceClassCode) OR(t.LicenceNumber IS NOT NULL AND t.LicenceNumber <> '' AND t.LicenceNumber = c.LicenceNumber AND t.ClassCode = cls.RaceClassCode)))) LIMIT 1) as CompetitorId FROM AccountTyreHistory t JOIN Event e on e.TmsEventId = t.TmsEventId " + "WHERE t.ItemType=1 AND t.restricted = 1 AND t.RestrictionGroupId = @0 AND t.ClassCode=@1" + ") data LEFT JOIN Competitor c on c.CompetitorId = data.CompetitorId";

                    // The filter applies to the outer query, so rows with no resolved competitor,
                    // whose IsMember is null, are dropped as well as non-members.
                    if (membersOnly)
                        sql += " WHERE IsMember = 1";

                    // Parameter @1 is the class code read from RaceClass, not the numeric class
                    // id.
                    var records = db.Fetch<AccountTyreHistoryInfo>(sql, restrictionGroupId, raceClass.RaceClassCode);

                    var result = new List<CompetitorItemRestrictionInfo>();
                    
                    // Earlier events must be processed first, because each limit verdict depends
                    // on the tyres already collected for that competitor.
                    foreach (var record in records.OrderBy(x => x.EventDate))
                    {
                        // A record joins an existing group by positive OMS customer id first, then
                        // positive competitor id, then a non-blank licence number compared
                        // case-insensitively. A record with none of these always starts a new
                        // group. A group's identity fields come from the first record that created
                        // it.
                        var tyreInfo = result.FirstOrDefault(x => record.OmsCustomerId > 0 && record.OmsCustomerId == x.OmsCustomerId) ??
                                       result.FirstOrDefault(x => record.CompetitorId > 0 && record.CompetitorId == x.CompetitorId) ??
                                       result.FirstOrDefault(x => !string.IsNullOrWhiteSpace(record.LicenceNumber) && string.Equals(record.LicenceNumber, x.LicenceNumber, StringComparison.OrdinalIgnoreCase));

                        if (tyreInfo == null)
                        {
                            tyreInfo = new CompetitorItemRestrictionInfo
                            {
                                CompetitorName = record.CompetitorName,
                                IsMember = record.IsMember,
                                ClassCode = record.ClassCode,
                                LicenceNumber = record.LicenceNumber,
                                CompetitorId = record.CompetitorId,
                                OmsCustomerId = record.OmsCustomerId
                            };
                            result.Add(tyreInfo);
                        }

                        // Events is null on a freshly created group, so the lookup is
                        // null-conditional.
                        var eventItems = tyreInfo.Events?.FirstOrDefault(x => x.TmsEventId == record.TmsEventId);
                        if (eventItems == null)
                        {
                            // RequireTyreType comes from the latest restriction, not from the
                            // settings of this event.
                            eventItems = new CompetitorEventItems
                            {
                                TmsEventId = record.TmsEventId,
                                EventDate = record.EventDate,
                                EventName = record.EventName,
                                RequireTyreType = lastRestriction != null && lastRestriction.RequireTyreType
                            };

                            // Each append rebuilds Events as a new read-only list.
                            tyreInfo.Events = (tyreInfo.Events ?? Enumerable.Empty<CompetitorEventItems>()).Concat(new[] { eventItems }).ToList().AsReadOnly();
                        }

                        // Collected before the current record is appended, so this holds only the
                        // competitor's earlier rows, unregistered ones included.
                        var allRestricted = (tyreInfo.Events ?? Enumerable.Empty<CompetitorEventItems>()).SelectMany(e => e.Tyres ?? Enumerable.Empty<RestrictedItemInfo>()).ToList();

                        // A barcode already seen for this competitor, even on an unregistered tyre
                        // or earlier at the same event, makes the record not a first event.
                        var isFirstEvent = allRestricted.All(x => x.Barcode != record.Barcode);

                        var exceedsRestrictionLimit = false;

                        if (lastRestriction != null)
                        {
                            // Unregistered tyres do not count toward the limit.
                            var existingItems = allRestricted
                                .Where(t => !t.Unregistered);

                            // When tyre types are required, only tyres in the same position are
                            // counted. A record flagged Front compares against front tyres, even
                            // if it is also flagged Rear. Otherwise a Rear record compares against
                            // rear tyres. A record with neither flag matches nothing, so it is
                            // never flagged.
                            var matchedItems = (lastRestriction.RequireTyreType
                                ? existingItems.Where(x =>
                                    record.TyreType.HasFlag(TyreType.Front)
                                        ? x.TyreType.HasFlag(TyreType.Front)
                                        : record.TyreType.HasFlag(TyreType.Rear) && x.TyreType.HasFlag(TyreType.Rear))
                                : existingItems).ToList();

                            // Example: with RequireTyreType set, MaxFrontsPerChamp 2 and
                            // MaxRearsPerChamp 3, a rear tyre gets limit 3. With RequireTyreType
                            // off, or a record with neither flag, MaxTyresPerChamp applies.
                            var limit = lastRestriction.RequireTyreType && (record.TyreType.HasFlag(TyreType.Front) || record.TyreType.HasFlag(TyreType.Rear))
                                ? record.TyreType.HasFlag(TyreType.Front) ? lastRestriction.MaxFrontsPerChamp : lastRestriction.MaxRearsPerChamp
                                : lastRestriction.MaxTyresPerChamp;

                            // Grouping by barcode counts a re-scanned tyre once toward the limit.
                            var previous = matchedItems.GroupBy(x => x.Barcode).ToList();
                            var match = previous.FirstOrDefault(t => t.Key == record.Barcode);
                            // A barcode already seen keeps its earlier over-limit verdict, so
                            // re-scans at later events stay flagged or unflagged consistently. A
                            // new barcode is over the limit once the distinct barcodes already
                            // counted reach the limit; with a limit of 4 and barcodes A, B, C, D
                            // seen, a fifth barcode E is flagged while a repeat of B is not. A
                            // limit of 0 is no limit, as in ShouldRestrict.
                            exceedsRestrictionLimit = match != null && match.Any(x => x.ExceedsRestrictionLimit) || match == null && limit > 0 && previous.Count >= limit;
                        }

                        // Appending the item here makes it count for the later records of this
                        // competitor.
                        eventItems.Tyres = (eventItems.Tyres ?? Enumerable.Empty<RestrictedItemInfo>()).Concat(new[]
                        {
                            new RestrictedItemInfo
                            {
                                ItemType = record.ItemType,
                                TyreType = record.TyreType,
                                Barcode = record.Barcode,
                                IsFirstEvent = isFirstEvent,
                                ExceedsRestrictionLimit = exceedsRestrictionLimit,
                                Unregistered = record.Unregistered
                            }
                        }).ToList().AsReadOnly();
                    }

                    // Competitors are returned sorted by name. Within each competitor, events and
                    // tyres stay in event-date order.
                    return Task.FromResult((IReadOnlyCollection<CompetitorItemRestrictionInfo>)result.OrderBy(h => h.CompetitorName).ToList().AsReadOnly());
                }
                catch (Exception ex)
                {
                    // The exception is logged as a warning and not rethrown.
                    _logger.Warn($"Unable to get restricted tyre usage for restrictionId {restrictionGroupId}", ex);
                    return Task.FromResult((IReadOnlyCollection<CompetitorItemRestrictionInfo>)new CompetitorItemRestrictionInfo[0]);
                }
            }
        }

        /// <summary>
        /// Counts TmsMessage rows per status, giving one row for each status present.
        /// </summary>
        public Task<IReadOnlyCollection<TmsMessageState>> GetTmsMessageStates()
        {
            lock (_database.DbLock)
            using (Instrument(() => "", nameof(GetTmsMessageStates)))
            {
                using (var db = _database.Database())
                {
                    var states = db.Fetch<TmsMessageState>("SELECT Status as State, count() as Count from TmsMessage GROUP BY Status")
                        .AsReadOnly();

                    return Task.FromResult((IReadOnlyCollection<TmsMessageState>) states);
                }
            }
        }
        

        /// <summary>
        /// Lists the messages of one status, grouped by error text and by the calendar dates of
        /// queueing and last upload attempt, with a count for each group. date() reduces each
        /// timestamp to its day.
        /// </summary>
        public Task<IReadOnlyCollection<TmsMessageStateBreakdown>> GetTmsMessageBreakdown(OmsMessageStatus status)
        {
            lock (_database.DbLock)
            using (Instrument(() => $"{status}", nameof(GetTmsMessageBreakdown)))
            using (var db = _database.Database())
            {
                return Task.FromResult((IReadOnlyCollection<TmsMessageStateBreakdown>)db.Fetch<TmsMessageStateBreakdown>(
                        @"SELECT Status as State, date(QueuedTime) as QueuedTime, date(LastUploadAttempt) as LastAttempt, LastError as Message, count() as Count from TmsMessage WHERE Status = @0 GROUP BY LastError, date(QueuedTime), date(LastUploadAttempt)", status)
                    .AsReadOnly());
            }
        }

        /// <summary>
        /// Returns null when no scanner row has the device id.
        /// </summary>
        private ScannerInfo FindScanner(PetaPoco.Database db, string deviceId)
        {
            return db.SingleOrDefault<ScannerInfo>("SELECT * FROM Scanner WHERE DeviceId=@0", deviceId);
        }

        /// <summary>
        /// Copies a history row into the OMS tyre shape. A non-positive TMS competitor id is sent
        /// as -1, and a null competitor number becomes an empty string. The number is trimmed.
        /// </summary>
        private static OmsTyreInfo MapTmsTyreInfo(AccountTyreHistory tyreHistory, string competitorNumber)
        {
            return new OmsTyreInfo
            {
                TyreHistoryId = tyreHistory.TyreHistoryId,
                TmsEventId = tyreHistory.TmsEventId,
                TmsCompetitorId = tyreHistory.TmsCompetitorId > 0 ? tyreHistory.TmsCompetitorId : -1,
                OmsCustomerId = tyreHistory.OmsCustomerId,
                ItemType = tyreHistory.ItemType,
                Barcode = tyreHistory.Barcode,
                Licence = tyreHistory.LicenceNumber,
                ClassCode = tyreHistory.ClassCode,
                CompetitorName = tyreHistory.CompetitorName,
                CompetitorNumber = (competitorNumber ?? "").Trim(),
                TyreType = tyreHistory.TyreType,
                CreatedTimestamp = tyreHistory.CreatedTimestamp,
                Restricted = tyreHistory.Restricted,
                RestrictionGroupId = tyreHistory.RestrictionGroupId,
                Unregistered = tyreHistory.Unregistered,
                UnregisteredTimestamp = tyreHistory.UnregisteredTimestamp
            };
        }

        /// <summary>
        /// Unregisters the tyre found by barcode, class code, competitor and TMS event. When none
        /// matches, it returns without notifying anyone.
        /// </summary>
        public async Task UnregisterTyre(int tmsEventId, string tyreBarcode, string classCode, int competitorId, string deviceId,
            DateTime? unregisteredTimestamp)
        {
            AccountTyreHistory tyre;
            Competitor competitor;

            lock (_database.DbLock)
            using (Instrument(() => $"{tmsEventId}, {tyreBarcode}, {classCode}", nameof(UnregisterTyre)))
            using (var db = _database.Database())
            {
                db.BeginTransaction();
                try
                {
                    // If several rows match, only the first returned is unregistered.
                    tyre =
                        db.Fetch<AccountTyreHistory>(
                            "SELECT * FROM AccountTyreHistory WHERE Barcode=@0 AND ClassCode=@1 AND CompetitorId=@2 AND TmsEventId=@3",
                            tyreBarcode, classCode, competitorId, tmsEventId).FirstOrDefault();
                    if (tyre == null)
                    {
                        return;
                    }

                    UnregisterTyre(unregisteredTimestamp, tyre, db);

                    // The competitor is read in the same transaction to supply the number and
                    // class id for the notifications.
                    competitor = db.SingleOrDefault<Competitor>("SELECT * FROM Competitor WHERE CompetitorId=@0", tyre.CompetitorId);
                    db.CompleteTransaction();
                }
                catch (Exception ex)
                {
                    _logger.Error($"Error unregistering tyre {tyreBarcode} {classCode}", ex);
                    db.AbortTransaction();
                    throw;
                }
            }

            // Runs after the commit and outside the lock, so awaiting the OMS call does not hold
            // the database lock.
            await OnTyreUnregistered(deviceId, tyre, competitor.Number, competitor.RaceClassId);
        }

        /// <summary>
        /// Same flow as the other overload, but finds the row by its history id.
        /// </summary>
        public async Task UnregisterTyre(Guid tyreHistoryId, string deviceId, DateTime? unregisteredTimestamp)
        {
            AccountTyreHistory tyre;
            Competitor competitor;

            lock (_database.DbLock)
            using (Instrument(() => $"{tyreHistoryId}, {deviceId}", nameof(UnregisterTyre)))
            using (var db = _database.Database())
            {
                db.BeginTransaction();

                try
                {
                    tyre = db.Fetch<AccountTyreHistory>("SELECT * FROM AccountTyreHistory WHERE TyreHistoryId=@0", tyreHistoryId).FirstOrDefault();
                    if (tyre == null)
                    {
                        return;
                    }

                    UnregisterTyre(unregisteredTimestamp, tyre, db);

                    competitor = db.SingleOrDefault<Competitor>("SELECT * FROM Competitor WHERE CompetitorId=@0", tyre.CompetitorId);
                    db.CompleteTransaction();
                }
                catch (Exception ex)
                {
                    _logger.Error($"Error unregistering tyre {tyreHistoryId}", ex);
                    db.AbortTransaction();
                    throw;
                }
            }

            await OnTyreUnregistered(deviceId, tyre, competitor.Number, competitor.RaceClassId);
        }

        /// <summary>
        /// Marks the row unregistered, using the caller's timestamp or the current UTC time, and
        /// always sets LastUpdate to now. It writes the whole row keyed on TyreHistoryId. The
        /// caller owns the transaction and the lock.
        /// </summary>
        private static void UnregisterTyre(DateTime? unregisteredTimestamp, AccountTyreHistory tyre, PetaPoco.IDatabase db)
        {
            tyre.Unregistered = true;
            tyre.UnregisteredTimestamp = unregisteredTimestamp ?? DateTime.UtcNow;
            tyre.LastUpdate = DateTime.UtcNow;
            db.Update("AccountTyreHistory", "TyreHistoryId", tyre);
        }

        /// <summary>
        /// Notifies in-process listeners first and then pushes the updated tyre to OMS. An
        /// unregister time of null would be sent as DateTime.MinValue, but the helper above always
        /// sets one.
        /// </summary>
        private async Task OnTyreUnregistered(string deviceId, AccountTyreHistory tyre, string competitorNumber, int classId)
        {
            _messenger.Send(new TyreUnregistered(deviceId, tyre.CompetitorId, tyre.TyreHistoryId, tyre.Barcode, classId, tyre.ClassCode, tyre.CompetitorName, tyre.UnregisteredTimestamp ?? DateTime.MinValue));

            var tyreInfo = MapTmsTyreInfo(tyre, competitorNumber);
            await _omsClient.UpdateTyre(tyreInfo);
        }

        /// <summary>
        /// Replaces the stored tyre type and reports the change. An unknown history id returns
        /// without any notice.
        /// </summary>
        public async Task ChangeTyreType(Guid tyreHistoryId, TyreType newTyreType, string deviceId)
        {
            AccountTyreHistory record;
            Competitor competitor;
            OmsTyreInfo tyreInfo;

            lock (_database.DbLock)
            using (Instrument(() => $"{tyreHistoryId}, {newTyreType}, {deviceId}", nameof(ChangeTyreType)))
            using (var db = _database.Database())
            {
                db.BeginTransaction();

                try
                {
                    record = db.Fetch<AccountTyreHistory>("SELECT * FROM AccountTyreHistory WHERE TyreHistoryId=@0", tyreHistoryId).FirstOrDefault();
                    if (record == null)
                    {
                        return;
                    }

                    // The whole flag value is replaced, not merged with the old type.
                    record.TyreType = newTyreType;
                    record.LastUpdate = DateTime.UtcNow;

                    db.Update("AccountTyreHistory", "TyreHistoryId", record);

                    competitor = db.SingleOrDefault<Competitor>("SELECT * FROM Competitor WHERE CompetitorId=@0", record.CompetitorId);

                    db.CompleteTransaction();
                }
                catch (Exception ex)
                {
                    _logger.Error($"Error changing type for tyre {tyreHistoryId}", ex);
                    db.AbortTransaction();
                    throw;
                }

                // Sent after the commit but still under the database lock, unlike the unregister
                // notices.
                _messenger.Send(new TyreUpdated(deviceId, record.CompetitorId, record.TyreHistoryId, record.Barcode, competitor.RaceClassId, record.ClassCode, record.CompetitorName, record.TyreType));

                // The OMS payload is built inside the lock from the committed record.
                tyreInfo = MapTmsTyreInfo(record, competitor.Number);
            }

            // The OMS update is awaited only after the lock is released.
            await _omsClient.UpdateTyre(tyreInfo);
        }
    }
}
