/*
 * Records tyre registrations for competitors in the local database, then passes each one to the
 * OMS client. Each public method takes the shared database lock and opens a transaction. It reads
 * the competitor and the event class settings, writes AccountTyreHistory rows, commits, and sends
 * a messenger notification. The OMS call is awaited only after the lock is released, because C#
 * does not allow await inside a lock block. RegisterTyre never alters an existing row, while both
 * re-registration paths go through the private ReregisterTyre helper, which revives a stored row
 * or inserts a new one.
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
using PetaPoco;

namespace ObriNo.Scanning.Wpf.Service
{
    // ReSharper disable ClassNeverInstantiated.Global
    public partial class ServiceImpl : IService
    {
        #region tyre registration

        /// <summary>
        ///     Register a tyre
        /// </summary>
        /// <param name="eventId"></param>
        /// <param name="tyreHistory"></param>
        /// <param name="deviceId"></param>
        public async Task RegisterTyre(int eventId, AccountTyreHistoryInfo tyreHistory, string deviceId)
        {
            // Stays null when the request turns out to be a repeat, so the OMS call at the end is
            // skipped for that case.
            OmsTyreInfo tyreInfo = null;
            // Everything inside the lock is synchronous. The OMS result is carried out in tyreInfo
            // and awaited after the lock is released.
            lock (_database.DbLock)
            {
                // The label is passed as a lambda, so the string is built only if Instrument calls
                // it.
                using (Instrument(() => $"{eventId} {tyreHistory.TyreHistoryId} {deviceId}", "RegisterTyre"))
                using (var db = _database.Database())
                {
                    // The competitor check, duplicate check and insert share one transaction, so a
                    // failure part-way leaves no partial row.
                    db.BeginTransaction();

                    try
                    {
                        var competitor = db.SingleOrDefault<Competitor>("SELECT * FROM Competitor where CompetitorId=@0",
                            tyreHistory.CompetitorId);

                        // Throwing here goes to the catch block below. For a non-current event,
                        // the failure may be logged as a warning rather than rethrown.
                        if (competitor == null)
                            throw new Exception($"Competitor {tyreHistory.CompetitorId} not found");

                        // The class settings supply RestrictionGroupId for restricted tyres.
                        var clsSettings = db.SingleOrDefault<EventClassSettings>(
                            "SELECT * FROM EventClassSettings Where EventId=@0 AND RaceClassId=@1",
                            eventId,
                            competitor.RaceClassId);

                        if (clsSettings == null)
                            throw new Exception($"EventClassSettings not found for event {eventId}, class {competitor.RaceClassId}");

                        // TyreHistoryId is the row key, so a second request with the same id is
                        // detected here instead of failing on insert.
                        var existingAccountTyreHistory = db.SingleOrDefault<AccountTyreHistory>(
                            "SELECT * FROM AccountTyreHistory WHERE TyreHistoryId=@0",
                            tyreHistory.TyreHistoryId);

                        if (existingAccountTyreHistory != null)
                        {
                            // A repeat is accepted only if barcode, class code and competitor all
                            // match the stored row. Any mismatch is logged and dropped, and no
                            // error reaches the caller.
                            if (existingAccountTyreHistory.Barcode != tyreHistory.Barcode ||
                                existingAccountTyreHistory.ClassCode != tyreHistory.ClassCode ||
                                existingAccountTyreHistory.CompetitorId != tyreHistory.CompetitorId)
                            {
                                _logger.Warn(
                                    $"Failed to re-register tyre {tyreHistory.TyreHistoryId} - duplicate Id but barcode " +
                                    $"[existing: {existingAccountTyreHistory.Barcode}, new: {tyreHistory.Barcode}], class [existing: {existingAccountTyreHistory.ClassCode}, new: {tyreHistory.ClassCode}] " +
                                    $"or competitor  [existing: {existingAccountTyreHistory.CompetitorId}, new: {tyreHistory.CompetitorId}] do not match ");
                                return;
                            }

                            // On both return paths tyreInfo stays null, so neither a message nor
                            // an OMS call is produced.
                            _logger.Info(
                                $"Ignoring duplicate reregister tyre request for tyre {tyreHistory.TyreHistoryId}");
                            return;
                        }

                        // OmsCustomerId null is stored as 0, and MappedCompetitorId starts equal
                        // to CompetitorId. Restriction here follows the request's own Restricted
                        // flag, whereas the re-registration helper takes it from the class
                        // settings. For example, Restricted false stores group 0 whatever the
                        // class group is.
                        var history = new AccountTyreHistory
                        {
                            TyreHistoryId = tyreHistory.TyreHistoryId,
                            TmsCompetitorId = competitor.TmsCompetitorId,
                            TmsEventId = tyreHistory.TmsEventId,
                            OmsCustomerId = competitor.OmsCustomerId ?? 0,
                            CompetitorId = competitor.CompetitorId,
                            MappedCompetitorId = competitor.CompetitorId,
                            ItemType = tyreHistory.ItemType,
                            Barcode = tyreHistory.Barcode,
                            ClassCode = tyreHistory.ClassCode,
                            CompetitorName = competitor.Name,
                            DeviceId = tyreHistory.DeviceId,
                            LicenceNumber = competitor.LicenceNumber,
                            TyreType = tyreHistory.TyreType,
                            CreatedTimestamp = tyreHistory.CreatedTimestamp,
                            LastUpdate = DateTime.UtcNow,
                            Restricted = tyreHistory.Restricted,
                            RestrictionGroupId = tyreHistory.Restricted
                                ? clsSettings.RestrictionGroupId
                                : 0
                        };

                        // This also stamps the caller's object, not just the stored row.
                        tyreHistory.LastUpdate = DateTime.UtcNow;
                        // The insert uses the id from the request as the key, so the duplicate
                        // check above is what keeps it unique.
                        db.Insert("AccountTyreHistory", "TyreHistoryId", false, history);
                        
                        // The message and the OMS mapping come only after the row is committed.
                        db.CompleteTransaction();

                        // The message carries the deviceId parameter, while the stored row took
                        // DeviceId from the request object.
                        _messenger.Send(new TyreRegistered(
                                deviceId,
                                tyreHistory.CompetitorId,
                                tyreHistory.TyreHistoryId,
                                tyreHistory.Barcode,
                                competitor.RaceClassId,
                                tyreHistory.ClassCode,
                                tyreHistory.CompetitorName));

                        // The competitor's Number is mapped along with the row for the OMS
                        // request.
                        tyreInfo = MapTmsTyreInfo(history, competitor.Number);
                    }
                    catch (Exception ex)
                    {
                        // On failure, the code looks up the imported event marked current to
                        // decide whether the error matters.
                        var currentEvent = db.SingleOrDefault<Event>(
                            "SELECT * FROM Event WHERE WasImported=1 AND IsCurrentEvent=1");
                        // If the request targets an event other than the current one, the failure
                        // is logged as a warning and the method returns without rethrowing. If no
                        // current event exists, it falls through to the error path.
                        if ((currentEvent != null) && (eventId != currentEvent.EventId))
                        {
                            _logger.Warn(
                                $"Registration for non-current event failed " +
                                $"[{tyreHistory.TyreHistoryId} {tyreHistory.Barcode} {tyreHistory.TyreType} " +
                                $"{tyreHistory.ItemType} {tyreHistory.ClassCode} {tyreHistory.CompetitorName} " +
                                $"{tyreHistory.TmsEventId} {tyreHistory.EventName}] - registration being ignored.  " +
                                $"Current event {currentEvent.EventId} - {currentEvent.EventName}");
                            return;
                        }
                        _logger.Error(
                            $"Error registering tyre {tyreHistory.TyreHistoryId} {tyreHistory.Barcode} " +
                            $"{tyreHistory.TyreType} {tyreHistory.ItemType} {tyreHistory.ClassCode} {tyreHistory.CompetitorName} " +
                            $"{tyreHistory.TmsEventId} {tyreHistory.EventName}", ex);

                        // Rolls back before rethrowing. `throw;` keeps the original stack trace.
                        db.AbortTransaction();
                        throw;
                    }
                }
            }

            if (tyreInfo != null)
            {
                await _omsClient.RegisterTyre(tyreInfo);
            }
        }

        /// <summary>
        ///     Re-register a tyre
        /// </summary>
        /// <param name="eventId"></param>
        /// <param name="tyreHistory"></param>
        /// <param name="deviceId"></param>
        public async Task ReregisterTyre(int eventId, AccountTyreHistoryInfo tyreHistory, string deviceId)
        {
            // Every path through the try block either assigns this or throws, so it is always set
            // when the OMS call runs.
            OmsTyreInfo tyreInfo;
            lock (_database.DbLock)
            {
                using (Instrument(() => $"{eventId} {tyreHistory.TyreHistoryId} {deviceId}", "ReregisterTyre"))
                using (var db = _database.Database())
                {
                    db.BeginTransaction();

                    try
                    {
                        // Unlike RegisterTyre, the competitor comes through the shared
                        // GetCompetitor helper as a CompetitorInfo, which is the type the private
                        // ReregisterTyre takes.
                        var competitor = GetCompetitor(tyreHistory.CompetitorId, db);

                        if (competitor == null)
                            throw new Exception($"Competitor {tyreHistory.CompetitorId} not found");

                        var clsSettings = db.SingleOrDefault<EventClassSettings>(
                            "SELECT * FROM EventClassSettings Where EventId=@0 AND RaceClassId=@1",
                            eventId,
                            competitor.RaceClassId);

                        GetEvent(eventId, db);

                        // The helper either revives the stored row for this TyreHistoryId or
                        // inserts a new one, and returns whichever row was written.
                        var accountTyreHistory = ReregisterTyre(tyreHistory, competitor, clsSettings, deviceId, db);

                        // Commit happens before the message is sent and before mapping for OMS.
                        db.CompleteTransaction();

                        _messenger.Send(new TyreRegistered(
                                deviceId,
                                tyreHistory.CompetitorId,
                                tyreHistory.TyreHistoryId,
                                tyreHistory.Barcode,
                                competitor.RaceClassId,
                                tyreHistory.ClassCode,
                                tyreHistory.CompetitorName));

                        tyreInfo = MapTmsTyreInfo(accountTyreHistory, competitor.Number);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(
                            $"Error re-registering tyre {tyreHistory.TyreHistoryId} {tyreHistory.Barcode} {tyreHistory.ClassCode} {tyreHistory.CompetitorName}", ex);

                        db.AbortTransaction();
                        throw;
                    }
                }
            }

            // No null check is needed: reaching this line means the try block completed and
            // tyreInfo was assigned.
            await _omsClient.RegisterTyre(tyreInfo);
        }

        /// <summary>
        /// Upsert keyed by TyreHistoryId. It expects the caller to hold the lock and an open
        /// transaction on db, and it does not commit. Restriction always comes from
        /// clsSettings.RestrictTyres rather than the request.
        /// </summary>
        private AccountTyreHistory ReregisterTyre(AccountTyreHistoryInfo tyreHistory, CompetitorInfo competitor,
            EventClassSettings clsSettings, string deviceId, Database db)
        {
            var existingAccountTyreHistory = db.SingleOrDefault<AccountTyreHistory>(
                "SELECT * FROM AccountTyreHistory WHERE TyreHistoryId=@0",
                tyreHistory.TyreHistoryId);

            if (existingAccountTyreHistory != null)
            {
                // A revived row keeps its barcode, class, competitor and device. Only the
                // unregistered state, tyre type, restriction and LastUpdate are overwritten.
                existingAccountTyreHistory.Unregistered = false;
                existingAccountTyreHistory.UnregisteredTimestamp = null;
                existingAccountTyreHistory.TyreType = tyreHistory.TyreType;
                // For example, RestrictTyres true with RestrictionGroupId 5 stores Restricted true
                // and group 5. RestrictTyres false stores false and 0.
                existingAccountTyreHistory.Restricted = clsSettings.RestrictTyres;
                existingAccountTyreHistory.RestrictionGroupId = clsSettings.RestrictTyres
                    ? clsSettings.RestrictionGroupId
                    : 0;
                existingAccountTyreHistory.LastUpdate = DateTime.UtcNow;
                db.Update("AccountTyreHistory", "TyreHistoryId", existingAccountTyreHistory);

                return existingAccountTyreHistory;
            }

            // A new row takes DeviceId from the deviceId parameter, not from the request object,
            // and is explicitly marked as registered.
            var history = new AccountTyreHistory
            {
                TyreHistoryId = tyreHistory.TyreHistoryId,
                ItemType = tyreHistory.ItemType,
                TmsCompetitorId = competitor.TmsCompetitorId,
                TmsEventId = tyreHistory.TmsEventId,
                OmsCustomerId = competitor.OmsCustomerId ?? 0,
                CompetitorId = competitor.CompetitorId,
                MappedCompetitorId = competitor.CompetitorId,
                Barcode = tyreHistory.Barcode,
                ClassCode = tyreHistory.ClassCode,
                CompetitorName = competitor.Name,
                DeviceId = deviceId,
                LicenceNumber = competitor.LicenceNumber,
                TyreType = tyreHistory.TyreType,
                CreatedTimestamp = tyreHistory.CreatedTimestamp,
                LastUpdate = DateTime.UtcNow,
                Restricted = clsSettings.RestrictTyres,
                RestrictionGroupId = clsSettings.RestrictTyres
                    ? clsSettings.RestrictionGroupId
                    : 0,
                Unregistered = false,
                UnregisteredTimestamp = null
            };

            // As in RegisterTyre, the caller's request object is stamped too.
            tyreHistory.LastUpdate = DateTime.UtcNow;
            // The key is supplied by the caller, so the insert is told not to auto-increment it.
            db.Insert("AccountTyreHistory", "TyreHistoryId", false, history);

            return history;
        }

        /// <summary>
        ///     Re-register the tyres of the competitors in the given classes under a new tyre type
        /// </summary>
        /// <param name="eventId"></param>
        /// <param name="previousTyreType"></param> 
        /// <param name="newTyreType"></param>
        /// <param name="classIds"></param>
        public async Task ReregisterTyres(int eventId, TyreType previousTyreType, TyreType newTyreType, int[] classIds)
        {
            // find all competitors from the event that are all the nominated classes
            var tyreInfo = new List<(AccountTyreHistory, string)>();
            {
                // The lock covers only the database work. Rows to send are collected in tyreInfo
                // and pushed to OMS after the lock is released.
                lock (_database.DbLock)
                {
                    using (Instrument(() => $"{eventId} {previousTyreType} {newTyreType}", "ReregisterTyres"))
                    using (var db = _database.Database())
                    {
                        db.BeginTransaction();

                        try
                        {
                            // The event's TmsEventId separates this event's registrations from
                            // earlier ones.
                            var currentEvent = GetEvent(eventId, db);
                            // Caches settings by class, so each class is queried at most once even
                            // when many competitors share it.
                            var classSettingsByClassId = new Dictionary<int, EventClassSettings>();
                            // ToList materialises the filtered competitors before the loop runs
                            // further queries on the same connection.
                            foreach (var competitorInfo in GetCompetitors(eventId, DateTime.MinValue, db)
                                .Where(x => classIds.Contains(x.RaceClassId))
                                .ToList())
                            {
                                var tyres = GetCompetitorTyres(competitorInfo.CompetitorId, db);

                                // A competitor who already has a tyre in this event carrying the
                                // new type flag is skipped. This keeps a repeated run from adding
                                // tyres twice.
                                if (!tyres.Any(x => x.TmsEventId == currentEvent.TmsEventId && x.TyreType.HasFlag(newTyreType)))
                                {
                                    // Flattens every registration of every tyre and keeps those
                                    // whose type includes the previous type flag.
                                    var registeredTyres = 
                                        tyres.SelectMany(history => history.RegisteredTyreHistory)
                                            .Where(x => x.TyreType.HasFlag(previousTyreType))
                                            .ToList();

                                    // The newest such registration from a different event
                                    // identifies the event whose tyres are carried over.
                                    var previousEvent =
                                        registeredTyres
                                            .Where(x => x.TmsEventId != currentEvent.TmsEventId)
                                            .OrderByDescending(x => x.CreatedTimestamp)
                                            .FirstOrDefault();

                                    // Keeps only registrations from that event and takes one per
                                    // barcode, so a tyre registered several times there is copied
                                    // once.
                                    var restrictedTyres =
                                        registeredTyres
                                            .Where(x => x.TmsEventId == previousEvent?.TmsEventId)
                                            .GroupBy(history => history.Barcode)
                                            .Select(history => history.First())
                                            .ToList();

                                    if (!classSettingsByClassId.TryGetValue(competitorInfo.RaceClassId, out var clsSettings))
                                    {
                                        clsSettings = db.SingleOrDefault<EventClassSettings>(
                                            "SELECT * FROM EventClassSettings Where EventId=@0 AND RaceClassId=@1",
                                            eventId,
                                            competitorInfo.RaceClassId);
                                        classSettingsByClassId[competitorInfo.RaceClassId] = clsSettings;
                                    }

                                    // Only restricted registrations are carried forward into the
                                    // current event.
                                    foreach (var registeredTyre in restrictedTyres
                                        .Where(x => x.Restricted))
                                    {
                                        // The Front and Rear bits are kept and every other bit is
                                        // replaced by the new type. For example, previous type
                                        // plus Front becomes newTyreType plus Front.
                                        var registeredTyreType = registeredTyre.TyreType & (TyreType.Front | TyreType.Rear);
                                        var newRegisteredTyreType = newTyreType | registeredTyreType;
                                        
                                        // A fresh Guid as TyreHistoryId means the helper finds no
                                        // stored row and inserts a new one. Device is recorded as
                                        // "Manual".
                                        var args = new AccountTyreHistoryInfo
                                        {
                                            TyreHistoryId = Guid.NewGuid(),
                                            ItemType = registeredTyre.ItemType,
                                            Barcode = registeredTyre.Barcode,
                                            TyreType = newRegisteredTyreType,
                                            ClassCode = registeredTyre.ClassCode,
                                            CompetitorName = competitorInfo.Name,
                                            CreatedTimestamp = DateTime.UtcNow,
                                            DeviceId = "Manual",
                                            LastUpdate = DateTime.UtcNow,
                                            TmsEventId = currentEvent.TmsEventId,
                                            EventDate = currentEvent.EventDate,
                                            CompetitorId = competitorInfo.CompetitorId,
                                            OmsCustomerId = competitorInfo.OmsCustomerId,
                                            Restricted = clsSettings.RestrictTyres,
                                            RestrictionGroupId = clsSettings.RestrictTyres
                                                    ? clsSettings.RestrictionGroupId
                                                    : 0
                                        };

                                        // Runs inside the same transaction as every other
                                        // competitor's writes.
                                        var existingAccountTyreHistory = ReregisterTyre(args, competitorInfo, clsSettings, "Manual", db);
                                        tyreInfo.Add((existingAccountTyreHistory, competitorInfo.Number));
                                    }
                                }                                
                            }                            
                            // One commit covers all competitors, so any failure rolls back every
                            // row written in this run.
                            db.CompleteTransaction();
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(
                                $"Error re-registering tyres {eventId} {previousTyreType} {newTyreType}", ex);

                            db.AbortTransaction();
                            throw;
                        }
                    }
                }
                // A single TyresRegistered message covers the whole batch. It is sent even when no
                // tyres were carried over.
                _messenger.Send(new TyresRegistered("Manual", eventId));
                // All collected rows go to OMS in one call, each mapped with its competitor's
                // Number.
                await _omsClient.RegisterTyres(tyreInfo.Select(x => MapTmsTyreInfo(x.Item1, x.Item2)));
            }
        }
        #endregion
    }
}
