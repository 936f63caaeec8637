/*
 * Stores per-class tyre rules for an event, recomputes tyre restrictions when an event's
 * restriction group changes, and imports or resynchronises events, competitors and tyre history
 * fetched through _omsClient. Each database step runs under _database.DbLock inside its own
 * transaction, which is aborted with the exception rethrown on failure, so a failed call leaves
 * none of its writes behind. The async entry points await the remote fetch first and take the lock
 * only afterwards, because C# does not allow await inside a lock body. Imports go through
 * ProcessImportedEvent, which runs AddOrUpdateEvent, then UpdateCompetitors, then
 * UpdateAccountTyres, and the competitor map from UpdateCompetitors is what links incoming tyres
 * to local competitors.
 */
using ObriNo.Core.Infrastructure.Logging;
using ObriNo.Scanning.Wpf.Data;
using ObriNo.Scanning.Wpf.Messages;
using ObriNo.Scanning.Wpf.Models;
using ObriNo.Scanning.Wpf.OmsInterface;
using ObriNo.Scanning.Wpf.Service.Contracts;
using ObriNo.Core;
using Newtonsoft.Json;
using PetaPoco;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace ObriNo.Scanning.Wpf.Service
{
    public partial class ServiceImpl : IService
    {
        /// <summary>
        /// Upserts one EventClassSettings row per class for the event, may copy the tyre limits
        /// into the app-wide AppClassSettings for each class, and finally sets the event to
        /// ImportComplete, all in one transaction. The work runs synchronously under the lock and
        /// an already completed task is returned; on any failure nothing is written and the
        /// exception propagates to the caller.
        /// </summary>
        public Task SaveEventClassSettings(int eventId, ICollection<ClassTyreLimitsInfo> classEventSettings)
        {
            lock (_database.DbLock)
            {
                using (Instrument(() => $"{eventId}"))
                using (var db = _database.Database())
                {
                    db.BeginTransaction();

                    try
                    {
                        // Existing rows are keyed by RaceClassId, so each incoming class either
                        // updates its row or gets a new one; rows for classes missing from the
                        // input are left as they are.
                        var existing = db.Fetch<Models.EventClassSettings>("SELECT * FROM EventClassSettings WHERE EventId=@0", eventId)
                            .ToDictionary(x => x.RaceClassId);

                        // Computed once over the whole input: if any class restricts tyres, every
                        // class's limits are copied into AppClassSettings, including classes whose
                        // own RestrictTyres is false; if none restricts, AppClassSettings is not
                        // touched.
                        var restrict = classEventSettings.Any(s => s.RestrictTyres);

                        foreach (var settingsInfo in classEventSettings)
                        {
                            if (existing.TryGetValue(settingsInfo.Class.ClassId, out var current))
                            {
                                // IsRacing and RestrictionGroupId belong to this event only; they
                                // are not copied into AppClassSettings below.
                                current.IsRacing = settingsInfo.IsRacing;
                                current.RestrictionGroupId = settingsInfo.RestrictionGroupId;

                                current.RestrictTyres = settingsInfo.RestrictTyres;
                                current.RequireTyreType = settingsInfo.RequireTyreType;
                                current.RecordWetTyres = settingsInfo.RecordWetTyres;
                                current.RecordPracticeTyres = settingsInfo.RecordPracticeTyres;
                                current.SlickTyreWarningThreshold = settingsInfo.SlickTyreWarningThreshold;
                                current.WetTyreWarningThreshold = settingsInfo.WetTyreWarningThreshold;
                                current.PracticeTyreWarningThreshold = settingsInfo.PracticeTyreWarningThreshold;
                                current.MaxTyresPerChamp = settingsInfo.MaxTyresPerChamp;
                                current.MaxFrontsPerChamp = settingsInfo.MaxFrontsPerChamp;
                                current.MaxRearsPerChamp = settingsInfo.MaxRearsPerChamp;
                                current.MaxWetTyresPerChamp = settingsInfo.MaxWetTyresPerChamp;
                                current.MaxWetFrontsPerChamp = settingsInfo.MaxWetFrontsPerChamp;
                                current.MaxWetRearsPerChamp = settingsInfo.MaxWetRearsPerChamp;

                                db.Update("EventClassSettings", "EventClassSettingsId", current);
                            }
                            else
                            {
                                current = new Models.EventClassSettings()
                                {
                                    RaceClassId = settingsInfo.Class.ClassId,
                                    EventId = eventId,
                                    IsRacing = settingsInfo.IsRacing,

                                    RestrictTyres = settingsInfo.RestrictTyres,
                                    RestrictionGroupId = settingsInfo.RestrictionGroupId,
                                    RequireTyreType = settingsInfo.RequireTyreType,
                                    RecordWetTyres = settingsInfo.RecordWetTyres,
                                    RecordPracticeTyres = settingsInfo.RecordPracticeTyres,
                                    SlickTyreWarningThreshold = settingsInfo.SlickTyreWarningThreshold,
                                    WetTyreWarningThreshold = settingsInfo.WetTyreWarningThreshold,
                                    PracticeTyreWarningThreshold = settingsInfo.PracticeTyreWarningThreshold,
                                    MaxTyresPerChamp = settingsInfo.MaxTyresPerChamp,
                                    MaxFrontsPerChamp = settingsInfo.MaxFrontsPerChamp,
                                    MaxRearsPerChamp = settingsInfo.MaxRearsPerChamp,
                                    MaxWetTyresPerChamp = settingsInfo.MaxWetTyresPerChamp,
                                    MaxWetFrontsPerChamp = settingsInfo.MaxWetFrontsPerChamp,
                                    MaxWetRearsPerChamp = settingsInfo.MaxWetRearsPerChamp
                                };

                                // Passing true lets the database assign EventClassSettingsId.
                                db.Insert("EventClassSettings", "EventClassSettingsId", true, current);
                            }

                            //Only persist the app settings if it was actually selected.
                            if (restrict)
                            {
                                // AppClassSettings is keyed by RaceClassId alone, so these values
                                // act as the class's defaults across events and are overwritten by
                                // every save that passes the restrict test.
                                var replaceAppSettings = db.SingleOrDefault<AppClassSettings>("SELECT * FROM AppClassSettings where RaceClassId=@0", settingsInfo.Class.ClassId);
                                var isNewAppSetting = replaceAppSettings == null;
                                if (replaceAppSettings == null)
                                {
                                    replaceAppSettings = new AppClassSettings()
                                    {
                                        RaceClassId = settingsInfo.Class.ClassId,
                                    };
                                }

                                replaceAppSettings.RestrictTyres = settingsInfo.RestrictTyres;
                                replaceAppSettings.RequireTyreType = settingsInfo.RequireTyreType;
                                replaceAppSettings.RecordWetTyres = settingsInfo.RecordWetTyres;
                                replaceAppSettings.RecordPracticeTyres = settingsInfo.RecordPracticeTyres;
                                replaceAppSettings.SlickTyreWarningThreshold = settingsInfo.SlickTyreWarningThreshold;
                                replaceAppSettings.WetTyreWarningThreshold = settingsInfo.WetTyreWarningThreshold;
                                replaceAppSettings.PracticeTyreWarningThreshold = settingsInfo.PracticeTyreWarningThreshold;
                                replaceAppSettings.MaxTyresPerChamp = settingsInfo.MaxTyresPerChamp;
                                replaceAppSettings.MaxFrontsPerChamp = settingsInfo.MaxFrontsPerChamp;
                                replaceAppSettings.MaxRearsPerChamp = settingsInfo.MaxRearsPerChamp;
                                replaceAppSettings.MaxWetTyresPerChamp = settingsInfo.MaxWetTyresPerChamp;
                                replaceAppSettings.MaxWetFrontsPerChamp = settingsInfo.MaxWetFrontsPerChamp;
                                replaceAppSettings.MaxWetRearsPerChamp = settingsInfo.MaxWetRearsPerChamp;

                                if (isNewAppSetting)
                                {
                                    // false because RaceClassId is supplied as the primary key
                                    // rather than generated.
                                    db.Insert("AppClassSettings", "RaceClassId", false, replaceAppSettings);
                                }
                                else
                                {
                                    db.Update("AppClassSettings", "RaceClassId", replaceAppSettings);
                                }
                            }
                        }

                        //Finally, mark the event as ready to go!
                        db.Update("Event", "EventId", new { EventState = EventState.ImportComplete }, eventId);

                        // Commits the class rows, the app defaults and the ImportComplete state
                        // together; with an empty collection only the event state changes.
                        db.CompleteTransaction();
                        return Task.FromResult(true);
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Error saving event class settings", e);
                        db.AbortTransaction();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Assigns a restriction group to all class settings of the event, then re-checks every
        /// tyre history record of the event's classes against the class limits. Only records whose
        /// Restricted flag or group actually changes are written locally and pushed through
        /// _omsClient. A positive restrictionGroupId is used as given; zero keeps the latest group
        /// and a negative value starts a new one through GetRestrictionGroupId.
        /// </summary>
        public Task UpdateRestrictionGroupIdForEvent(int eventId, int restrictionGroupId)
        {
            lock (_database.DbLock)
            {
                using (Instrument(() => $"{eventId}"))
                using (var db = _database.Database())
                {
                    db.BeginTransaction();

                    try
                    {
                        // Example: with latest group 42001, -1 yields 42002, 0 yields 42001 and 7
                        // is used directly. With no earlier group and account 42, both 0 and -1
                        // yield 42001.
                        var grpId = restrictionGroupId > 0
                            ? restrictionGroupId
                            : GetRestrictionGroupId(eventId, restrictionGroupId < 0, db); //We take cues from the parameter not the current state...

                        // PetaPoco completes this fragment into an UPDATE on the
                        // EventClassSettings table, so every class row of the event receives
                        // grpId.
                        var updateSql = new Sql("SET RestrictionGroupId=@1 WHERE EventId=@0", eventId, grpId);
                        db.Update<Models.EventClassSettings>(updateSql);

                        // Each row pairs a tyre history record with its class's limits, matched
                        // through the event's TmsEventId and the class code. RestrictTyres is
                        // aliased so that it fills RestrictTyresForClass on TyreInf. Tyres whose
                        // class has no settings row for this event are not returned and so stay
                        // unchanged.
                        var selectSql = $@"select ah.*, cls.RaceClassId, cs.RestrictTyres as RestrictTyresForClass, cs.RequireTyreType, cs.RecordWetTyres, cs.MaxFrontsPerChamp, cs.MaxRearsPerChamp, cs.MaxTyresPerChamp, cs.MaxWetFrontsPerChamp, cs.MaxWetRearsPerChamp, cs.MaxWetTyresPerChamp from {DbTables.EventClassSettings} cs
                                            join {DbTables.RaceClass} cls on cls.RaceClassId = cs.RaceClassId
                                            join {DbTables.Event} e on e.EventId = cs.EventId
                                            join {DbTables.AccountTyreHistory} ah on ah.TmsEventId = e.TmsEventId and ah.ClassCode = cls.RaceClassCode where e.EventId=@0";

                        // This can update a lot of info. We need to check if we would restrict, but also if the group is different.
                        // Because we are "updating" here, we have to check for rainbow tyres (those that would now be restricted)
                        // and slick tyres that would no longer be restricted.
                        var tyres = db.Fetch<TyreInf>(selectSql, eventId);
                        foreach (var tyre in tyres)
                        {
                            //Always restrict if required...
                            var shouldRestrict = ShouldRestrict(tyre);
                            // Already restricted in the target group, so there is nothing to
                            // write.
                            if (shouldRestrict && tyre.Restricted && tyre.RestrictionGroupId == grpId)
                                continue;

                            //can we 'unrestrict' anything
                            if (!shouldRestrict && !tyre.Restricted && (!tyre.RestrictionGroupId.HasValue || tyre.RestrictionGroupId <= 0 || tyre.RestrictionGroupId == grpId))
                                continue;

                            // Reaching here means the flag or the group differs. Example: a
                            // restricted tyre in group 42001 with grpId 42002 moves to 42002; an
                            // unrestricted tyre still holding 42001 while grpId is 42002 has its
                            // group cleared to null; a tyre that now breaks a limit becomes
                            // restricted in grpId.
                            tyre.RestrictionGroupId = shouldRestrict ? grpId : (int?)null;
                            tyre.Restricted = shouldRestrict;
                            tyre.LastUpdate = DateTime.UtcNow;
                            // Only these four columns are written, so the rest of the history row
                            // keeps its imported values.
                            db.Update(DbTables.AccountTyreHistory.Name, DbTables.AccountTyreHistory.PrimaryKey,
                                new {
                                    TyreHistoryId = tyre.TyreHistoryId,
                                    RestrictionGroupId = tyre.RestrictionGroupId,
                                    Restricted = tyre.Restricted,
                                    LastUpdate = tyre.LastUpdate
                                });

                            // The competitor's race number is looked up per changed tyre for the
                            // online record's race number; its licence number comes from the tyre.
                            var competitorNumber = db.ExecuteScalar<string>("select Number from Competitor where CompetitorId=@0", tyre.CompetitorId);
                            var omsTyre = MapTmsTyreInfo(tyre, competitorNumber);
                            // Takes the open db; an exception from here reaches the catch below
                            // and aborts every local change made in this call.
                            _omsClient.UpdateTyreInTransaction(omsTyre, db);
                        }
                        
                        db.CompleteTransaction();

                        // Sent only after the commit, so listeners reload data that is already
                        // saved.
                        _messenger.Send(new CompetitorsResynchronized());
                        return Task.FromResult(true);
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Error updating restriction group", e);
                        db.AbortTransaction();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Picks the limit set by tyre kind: a tyre flagged Wet is checked against the wet maxima
        /// and any other against the slick maxima. Nothing is restricted when the class does not
        /// restrict tyres.
        /// </summary>
        private bool ShouldRestrict(TyreInf th)
        {
            if (!th.RestrictTyresForClass)
                return false;

            if ((th.TyreType & Models.TyreType.Wet) == Models.TyreType.Wet)
                return ShouldRestrict(th.TyreType, th.RequireTyreType, th.MaxWetTyresPerChamp, th.MaxWetFrontsPerChamp, th.MaxWetRearsPerChamp);

            return ShouldRestrict(th.TyreType, th.RequireTyreType, th.MaxTyresPerChamp, th.MaxFrontsPerChamp, th.MaxRearsPerChamp);
        }

        /// <summary>
        /// Any positive maximum that applies to the tyre's position means the tyre is restricted.
        /// Example: with requireTyreType true, a Front tyre with frontMax 0 and totalMax 8 is not
        /// restricted; with requireTyreType false the same tyre is restricted because totalMax is
        /// 8.
        /// </summary>
        private bool ShouldRestrict(Models.TyreType tyreType, bool requireTyreType, int totalMax, int frontMax, int rearMax)
        {
            // If there are no restrictions, don't restrict
            if (totalMax == 0 && frontMax == 0 && rearMax == 0)
                return false;

            // Always record practice tyres
            if ((tyreType & Models.TyreType.Practice) == Models.TyreType.Practice)
                return false;

            // If we need to check whether it's a front or rear, we're only going to do this against the specific values...
            if (requireTyreType)
            {
                // Front is tested before Rear, so a tyre carrying both flags is judged by frontMax
                // alone.
                if ((tyreType & Models.TyreType.Front) == Models.TyreType.Front)
                    return frontMax > 0;

                if ((tyreType & Models.TyreType.Rear) == Models.TyreType.Rear)
                    return rearMax > 0;

                //Front and Rear should be covered above, so checking one,
                //we assume it only has to be for a total...
                return totalMax > 0;
            }

            return totalMax > 0;
        }

        /// <summary>
        /// Returns the group chosen by GetRestrictionGroupId, worked out inside its own transaction
        /// under the lock; the task is already complete when it is returned.
        /// </summary>
        public Task<int> GetRestrictionGroupIdAsync(int eventId, bool resetRestrictionGroup)
        {
            lock (_database.DbLock)
            {
                using (Instrument(() => $"{eventId}"))
                using (var db = _database.Database())
                {
                    db.BeginTransaction();

                    try
                    {
                        var grpId = GetRestrictionGroupId(eventId, resetRestrictionGroup, db);
                        db.CompleteTransaction();
                        return Task.FromResult(grpId);
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Error updating restriction group", e);
                        db.AbortTransaction();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// With no earlier group (null or 0), the event's account id seeds a fresh block.
        /// For example, 42 gives 42001, and later resets give 42002, 42003 and so on.
        /// </summary>
        private int GetRestrictionGroupId(int eventId, bool resetRestrictionGroup, Database db)
        {
            var (latest, accountId) = GetLatestRestrictionId(eventId, db);
            if (latest == null || latest == 0)
                return accountId * 1000 + 1;

            // A reset moves to the next number in the current block: latest 42003 gives 42004 with
            // a reset and stays 42003 without one.
            return resetRestrictionGroup ? latest.Value + 1 : latest.Value;
        }

        /// <summary>
        /// Fetches the whole event again from the remote side and refreshes competitors and their
        /// tyre records for an event that was already imported. AddOrUpdateEvent is not called for
        /// result.Event here. The fetch completes before the lock is taken.
        /// </summary>
        public async Task ResyncCompetitors(int localEventId, int omsEventId)
        {
            using (Instrument(() => $@"{localEventId}, {omsEventId}"))
            {
                var result = await _omsClient.ImportEvent(omsEventId).ConfigureAwait(false);
                lock (_database.DbLock)
                {
                    using (var db = _database.Database())
                    {
                        try
                        {
                            db.BeginTransaction();
                            // Competitors go first because UpdateAccountTyres links tyres through
                            // the map returned here.
                            var competitorMap = UpdateCompetitors(result, db, localEventId);
                            UpdateAccountTyres(result, competitorMap, db);
                            db.CompleteTransaction();
                            _messenger.Send(new CompetitorsResynchronized());
                        }
                        catch (Exception e)
                        {
                            _logger.Error("Error recyncing competitors", e);
                            db.AbortTransaction();
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the event's tyre history from the remote side and stores it through
        /// UpdateTyreHistory in one transaction. The inner catch rolls the transaction back. The
        /// outer catch logs any failure, including one from the fetch itself, then rethrows to
        /// ImportEvent.
        /// </summary>
        private async Task SyncTyreHistory(int omsEventId)
        {
            try
            {
                var result = await _omsClient.ImportEventTyres(omsEventId).ConfigureAwait(false);
                lock (_database.DbLock)
                {
                    using (var db = _database.Database())
                    {
                        try
                        {
                            db.BeginTransaction();
                            UpdateTyreHistory(result, db);
                            db.CompleteTransaction();
                        }
                        catch (Exception)
                        {
                            db.AbortTransaction();
                            throw;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error syncing tyre history", e);
                throw;
            }
        }

        /// <summary>
        /// Imports an event from the remote side in two stages: first the event, competitors and
        /// tyres in one transaction, then tyre history on a thread-pool task. If the second stage
        /// fails after the first has committed, the event is marked ImportFailed so it can be
        /// deleted. If the first stage fails, its transaction is rolled back and evtInfo stays
        /// null, so nothing is marked.
        /// </summary>
        public async Task<EventInfo> ImportEvent(int omsEventId)
        {
            var omsWrapper = await _omsClient.ImportEvent(omsEventId).ConfigureAwait(false);
            EventInfo evtInfo = null;

            try
            {
                evtInfo = await ProcessImportedEvent(omsWrapper);

                //This is run separately since it can often produce a 'large' amount of tyres and force a timeout on some networks...
                await Task.Run(async () => { await SyncTyreHistory(omsEventId); }).ConfigureAwait(false);

                return evtInfo;
            }
            catch (Exception)
            {
                if (evtInfo != null)
                {
                    MarkEventAsFailed(evtInfo.EventId);
                }

                throw;
            }
        }

        /// <summary>
        /// Unlike ImportEvent, this skips the tyre history sync and does not mark the event as
        /// failed on error.
        /// </summary>
        public async Task<EventInfo> ImportEventFromFile(string filePath)
        {
            var omsWrapper = await _omsClient.ImportEventFromFile(filePath).ConfigureAwait(false);
            return await ProcessImportedEvent(omsWrapper);
        }

        /// <summary>
        /// A null wrapper writes nothing and returns null. GetEvent is awaited after the lock
        /// block, since await cannot appear inside a lock.
        /// </summary>
        private async Task<EventInfo> ProcessImportedEvent(OmsEventWrapper evt)
        {
            Event localEvent = null;
            if (evt != null)
            {
                lock (_database.DbLock)
                {
                    using (var db = _database.Database())
                    {
                        try
                        {
                            db.BeginTransaction();
                            // The event row is written first because its EventId keys the
                            // competitors created next.
                            localEvent = AddOrUpdateEvent(evt.Event, db, true, true);
                            var cache = UpdateCompetitors(evt, db, localEvent.EventId);
                            UpdateAccountTyres(evt, cache, db);

                            db.CompleteTransaction();
                        }
                        catch (Exception e)
                        {
                            _logger.Error("Error processing imported event", e);
                            db.AbortTransaction();
                            throw;
                        }
                    }
                }
            }

            if (localEvent != null)
            {
                return await GetEvent(localEvent.EventId);
            }

            return null;
        }

        /// <summary>
        /// Uses a separate transaction because the import transaction has already committed by the
        /// time the tyre history sync fails.
        /// </summary>
        private void MarkEventAsFailed(int eventId)
        {
            lock (_database.DbLock)
            {
                using (var db = _database.Database())
                {
                    try
                    {
                        db.BeginTransaction();
                        // A failed import stays deletable, so it can be removed.
                        db.Update("Event", "EventId", new { EventState = EventState.ImportFailed, CanDelete = true }, eventId);
                        db.CompleteTransaction();
                    }
                    catch (Exception e)
                    {
                        _logger.Error($"Error setting event {eventId} status to import failed", e);
                        db.AbortTransaction();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Upserts one Competitor for each imported entry, creating a RaceClass for any unknown
        /// class code, and returns the competitors keyed by TmsCompetitorId for UpdateAccountTyres.
        /// Entries that share a TmsCompetitorId overwrite each other in the map, and the last one
        /// wins.
        /// </summary>
        private static IDictionary<int, Competitor> UpdateCompetitors(OmsEventWrapper evt, IDatabase db, int eventId)
        {
            var competitors = new Dictionary<int, Competitor>();
            foreach (var entry in evt.Event.Entries)
            {
                var raceClass = db.SingleOrDefault<RaceClass>("Select * from RaceClass where RaceClassCode=@0", entry.ClassCode);
                if (raceClass == null)
                {
                    raceClass = new RaceClass()
                    {
                        RaceClassCode = entry.ClassCode,
                        RaceClassName = entry.ClassName
                    };
                    // The inserted class gets its id from the database, so RaceClassId is set for
                    // the matching queries below.
                    db.Insert("RaceClass", "RaceClassId", true, raceClass);
                }

                // Built as first name, one space, last name; the third match query compares Name
                // against this exact form.
                var name = entry.FirstName + " " + entry.LastName;

                //Match on the imported id first, then fall back to licence or number and name for locally added competitors.
                var competitor = db.SingleOrDefault<Competitor>("SELECT * FROM Competitor WHERE TmsCompetitorId=@0 AND EventId=@1", entry.TmsCompetitorId, eventId)
                    ?? db.SingleOrDefault<Competitor>("SELECT * FROM Competitor WHERE TmsCompetitorId=0 AND RaceClassId=@0 AND LicenceNumber <> '' AND LicenceNumber=@1 AND EventId=@2", raceClass.RaceClassId, entry.LicenceNumber, eventId)
                    ?? db.SingleOrDefault<Competitor>("SELECT * FROM Competitor WHERE TmsCompetitorId=0 AND RaceClassId=@0 AND Number=@1 AND Name=@2 AND EventId=@3", raceClass.RaceClassId, entry.RaceNumber, name, eventId);

                // A matched record is rewritten only when this hash differs from the stored
                // TmsHash, so an unchanged entry keeps its LastUpdate. Both the insert and the
                // update store the new hash.
                var hash = entry.CalculateHash();
                if (competitor == null)
                {
                    competitor = new Competitor()
                    {
                        EventId = eventId,
                        RaceClassId = raceClass.RaceClassId,
                        TmsCompetitorId = entry.TmsCompetitorId,
                        OmsPrivenexId = entry.PrivenexId,
                        OmsCustomerId = entry.OmsCustomerId,
                        Name = name,
                        Number = (entry.RaceNumber ?? "").Trim(),
                        LicenceNumber = entry.LicenceNumber ?? string.Empty,
                        Nationality = entry.Nationality,
                        PassBarcode = entry.Barcode ?? string.Empty,
                        IsRacing = true,
                        IsMember = entry.IsMember,
                        LastUpdate = DateTime.UtcNow,
                        TmsHash = hash
                    };
                    db.Insert("Competitor", "CompetitorId", true, competitor);
                }
                else if (hash != competitor.TmsHash)
                {
                    competitor.TmsCompetitorId = entry.TmsCompetitorId;
                    competitor.RaceClassId = raceClass.RaceClassId;
                    competitor.Name = name;
                    competitor.Number = (entry.RaceNumber ?? "").Trim();
                    competitor.LicenceNumber = entry.LicenceNumber ?? string.Empty;
                    competitor.Nationality = entry.Nationality;
                    competitor.OmsPrivenexId = entry.PrivenexId;
                    competitor.OmsCustomerId = entry.OmsCustomerId;
                    competitor.PassBarcode = entry.Barcode ?? string.Empty;
                    // Appearing in the import always marks the competitor as racing again.
                    competitor.IsRacing = true;
                    competitor.IsMember = entry.IsMember;
                    competitor.LastUpdate = DateTime.UtcNow;
                    competitor.TmsHash = hash;
                    db.Update("Competitor", "CompetitorId", competitor);
                }

                // Keyed by the stored TmsCompetitorId, which equals the entry's after any insert
                // or update.
                competitors[competitor.TmsCompetitorId] = competitor;
            }

            return competitors;
        }

        /// <summary>
        /// Upserts each imported tyre into AccountTyreHistory by its TyreHistoryId, first making
        /// sure every event listed in the wrapper exists locally. Each tyre is linked to a local
        /// competitor directly through competitorMap and, failing that, through MatchCompetitor
        /// using class, customer id and licence.
        /// </summary>
        private void UpdateAccountTyres(OmsEventWrapper wrapper, IDictionary<int, Competitor> competitorMap, IDatabase db)
        {
            //Make sure every event the tyres refer to exists locally.
            wrapper.Events
                .Select(e => AddOrUpdateEvent(e, db, false, false))
                .ToDictionary(x => x.TmsEventId);

            // The lookup allows repeated class codes and keeps the first id for each, where a
            // plain ToDictionary would throw on a duplicate key.
            var classMap = db.Fetch<RaceClass>("SELECT * FROM RaceClass")
                .ToLookup(x => x.RaceClassCode, x => x.RaceClassId)
                .ToDictionary(x => x.Key, x => x.FirstOrDefault());

            foreach (var tyre in wrapper.Tyres)
            {
                // 0 means the tyre's competitor is not in this import. In that case
                // MatchCompetitor is given class id 0 when the tyre's class code is unknown.
                var competitorId = competitorMap.TryGetValue(tyre.TmsCompetitorId, out var competitor) ? competitor.CompetitorId : 0;
                var mappedCompetitorId = competitorId > 0
                    ? competitorId
                    : MatchCompetitor(competitorMap.Values, classMap.TryGetValue(tyre.ClassCode, out var classId) ? classId : 0, tyre.OmsCustomerId, tyre.Licence);

                var history = db.SingleOrDefault<Models.AccountTyreHistory>("SELECT * FROM AccountTyreHistory WHERE TyreHistoryId=@0", tyre.TyreHistoryId);
                if (history == null)
                {
                    history = new Models.AccountTyreHistory()
                    {
                        TyreHistoryId = tyre.TyreHistoryId,
                        ItemType = tyre.ItemType,
                        Barcode = tyre.Barcode,
                        ClassCode = tyre.ClassCode,
                        CreatedTimestamp = tyre.CreatedTimestamp,
                        LastUpdate = DateTime.UtcNow,
                        TmsEventId = tyre.TmsEventId,
                        TmsCompetitorId = tyre.TmsCompetitorId,
                        OmsCustomerId = tyre.OmsCustomerId,
                        CompetitorId = competitorId,
                        MappedCompetitorId = mappedCompetitorId,
                        CompetitorName = tyre.CompetitorName,
                        LicenceNumber = tyre.Licence,
                        TyreType = tyre.TyreType,
                        Restricted = tyre.Restricted,
                        RestrictionGroupId = tyre.RestrictionGroupId,
                        Unregistered = tyre.Unregistered,
                        UnregisteredTimestamp = tyre.UnregisteredTimestamp
                    };
                    // false because TyreHistoryId comes from the import rather than being
                    // generated, so repeated imports reach the same row.
                    db.Insert("AccountTyreHistory", "TyreHistoryId", false, history);
                }
                else
                {
                    history.ItemType = tyre.ItemType;
                    history.Barcode = tyre.Barcode;
                    history.ClassCode = tyre.ClassCode;
                    history.CreatedTimestamp = tyre.CreatedTimestamp;
                    history.TmsEventId = tyre.TmsEventId;
                    history.TmsCompetitorId = tyre.TmsCompetitorId;
                    history.OmsCustomerId = tyre.OmsCustomerId;
                    // A direct link that is already stored is kept when this import cannot supply
                    // one, while MappedCompetitorId is always overwritten.
                    if (competitorId > 0)
                    {
                        history.CompetitorId = competitorId;
                    }
                    history.MappedCompetitorId = mappedCompetitorId;
                    history.CompetitorName = tyre.CompetitorName;
                    history.LicenceNumber = tyre.Licence;
                    history.TyreType = tyre.TyreType;
                    // Restriction state is taken from the import and replaces any value set
                    // locally by UpdateRestrictionGroupIdForEvent.
                    history.Restricted = tyre.Restricted;
                    history.RestrictionGroupId = tyre.RestrictionGroupId;
                    history.Unregistered = tyre.Unregistered;
                    history.UnregisteredTimestamp = tyre.UnregisteredTimestamp;
                    history.LastUpdate = DateTime.UtcNow;
                    db.Update("AccountTyreHistory", "TyreHistoryId", history);
                }
            }
        }
    }
}
