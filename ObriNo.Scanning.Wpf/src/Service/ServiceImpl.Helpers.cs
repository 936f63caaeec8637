/*
 * Private service helpers that time calls, match an incoming competitor to a stored one, and
 * upsert event and tyre history rows from OMS data. Instrument returns an Instrumentor for a using
 * block, and its Dispose logs the elapsed time. UpdateTyreHistory first upserts every wrapper
 * event through AddOrUpdateEvent, then inserts or updates each tyre by TyreHistoryId, all on the
 * caller's IDatabase. TyreInf adds class settings and per-championship limits to
 * AccountTyreHistory.
 */
using ObriNo.Core.Data;
using ObriNo.Core.Infrastructure.Logging;
using ObriNo.Scanning.Wpf.Models;
using ObriNo.Scanning.Wpf.OmsInterface;
using ObriNo.Scanning.Wpf.Service.Contracts;
using PetaPoco;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ObriNo.Scanning.Wpf.Service
{
    public partial class ServiceImpl : IService
    {
        /// <summary>
        /// CallerMemberName fills in the method name, so callers pass only the argument-text
        /// factory, which runs at dispose time.
        /// </summary>
        private IDisposable Instrument(Func<string> args, [CallerMemberName] string methodName = null)
        {
            return new Instrumentor(methodName, args, _logger);
        }

        /// <summary>
        /// Returns the CompetitorId of a competitor in the given class, matched by customer id
        /// first and then by licence, or 0 if none matches. E.g. with omsCustomerId 0 and licence
        /// "A1", the first class member with licence "A1" wins.
        /// </summary>
        private static int MatchCompetitor(IEnumerable<Competitor> competitorMapValues, int raceClassId, int omsCustomerId, string licenceNumber)
        {
            // Keeps class members whose customer id equals a positive given id, or whose licence
            // equals a non-blank given licence.
            var matchedOnClass = competitorMapValues.Where(c => {
                if (c.RaceClassId == raceClassId)
                {
                    if (omsCustomerId > 0 && omsCustomerId == c.OmsCustomerId)
                    {
                        return true;
                    }

                    if (!string.IsNullOrWhiteSpace(licenceNumber))
                    {
                        return c.LicenceNumber == licenceNumber;
                    }
                    return false;
                }

                return false;
            }).ToList();

            int? matchingCompetitorId = null;
            if (omsCustomerId > 0)
            {
                matchingCompetitorId = matchedOnClass.Where(c => c.OmsCustomerId == omsCustomerId).Select(c => (int?)c.CompetitorId).FirstOrDefault();
            }
            // The licence fallback runs only when no customer id matched. FirstOrDefault over ints
            // gives 0 when nothing matches, so the method still returns 0.
            if (!matchingCompetitorId.HasValue && !string.IsNullOrWhiteSpace(licenceNumber))
            {
                matchingCompetitorId = matchedOnClass.Where(c => c.LicenceNumber == licenceNumber).Select(c => c.CompetitorId).FirstOrDefault();
            }
            return matchingCompetitorId ?? 0;
        }

        private class Instrumentor : IDisposable
        {
            private readonly string _methodName;
            private readonly Func<string> _args;
            private readonly ILogger _logger;
            private readonly Stopwatch _stopwatch;

            public Instrumentor(string methodName, Func<string> args, ILogger logger)
            {
                _methodName = methodName;
                _args = args;
                _logger = logger;
                _stopwatch = Stopwatch.StartNew();
            }

            public void Dispose()
            {
                _stopwatch.Stop();
                // Arguments are built only after the stopwatch stops, so their cost is excluded
                // from the timing. E.g. method Foo with args "x=1" logs "Foo x=1: 12.5ms", and
                // blank args drop the space and the text.
                var args = _args();
                _logger.Info($"{_methodName}{(string.IsNullOrWhiteSpace(args) ? "" : " " + args)}: {_stopwatch.Elapsed.TotalMilliseconds}ms");
            }
        }

        private static void UpdateTyreHistory(OmsTyresWrapper wrapper, IDatabase db)
        {
            // Upserts every wrapper event before any tyre, without marking any as current or
            // imported; a repeated TmsEventId makes ToDictionary throw.
            var events = wrapper.Events.Select(e => AddOrUpdateEvent(e, db, false, false)).ToDictionary(x => x.TmsEventId);
            
            foreach (var tyre in wrapper.Tyres)
            {
                var existingHistory = db.SingleOrDefault<TyreHistory>("SELECT * FROM TyreHistory WHERE TyreHistoryId=@0", tyre.TyreHistoryId);
                if (existingHistory == null)
                {
                    var th = new TyreHistory
                    {
                        TyreHistoryId = tyre.TyreHistoryId,
                        Barcode = tyre.Barcode,
                        ClassCode = tyre.ClassCode,
                        LastUpdate = DateTime.UtcNow,
                        TmsEventId = tyre.TmsEventId,
                        CompetitorName = tyre.CompetitorName,
                        TyreType = tyre.TyreType,
                        ItemType = tyre.ItemType,
                        OmsCustomerId = tyre.OmsCustomerId,
                        LicenceNumber = tyre.LicenceNumber,
                        Unregistered = tyre.Unregistered
                    };
                    db.Insert(nameof(TyreHistory), nameof(TyreHistory.TyreHistoryId), false, th);
                }
                else
                {
                    // Overwrites the same fields that an insert sets and stamps LastUpdate in UTC;
                    // other stored columns stay as they are.
                    existingHistory.ItemType = tyre.ItemType;
                    existingHistory.Barcode = tyre.Barcode;
                    existingHistory.ClassCode = tyre.ClassCode;
                    existingHistory.TmsEventId = tyre.TmsEventId;
                    existingHistory.CompetitorName = tyre.CompetitorName;
                    existingHistory.TyreType = tyre.TyreType;
                    existingHistory.LastUpdate = DateTime.UtcNow;
                    existingHistory.OmsCustomerId = tyre.OmsCustomerId;
                    existingHistory.LicenceNumber = tyre.LicenceNumber;
                    existingHistory.Unregistered = tyre.Unregistered;
                    db.Update(nameof(TyreHistory), nameof(TyreHistory.TyreHistoryId), existingHistory);
                }
            }
        }

        /// <summary>
        /// Finds an event by TmsEventId, inserts it or refreshes it from the OMS details, and
        /// returns the stored entity.
        /// </summary>
        private static Event AddOrUpdateEvent(OmsEventDetails omsEvent, IDatabase db, bool setCurrent, bool isImported)
        {
            var @event = db.SingleOrDefault<Event>("Select * from Event where TmsEventId=@0", omsEvent.TmsEventId);
            if (@event == null)
            {
                @event = new Event
                {
                    EventDate = omsEvent.Date,
                    AccountId = omsEvent.AccountId,
                    EventName = omsEvent.Name,
                    TmsEventId = omsEvent.TmsEventId,
                    EventVenue = omsEvent.Venue,
                    IsCurrentEvent = setCurrent,
                    WasImported = isImported,
                    State = setCurrent ? EventState.Importing : EventState.Initial
                };
                db.Insert(nameof(Event), nameof(Event.EventId), true, @event);
            }
            else
            {
                @event.AccountId = omsEvent.AccountId;
                @event.EventDate = omsEvent.Date;
                @event.EventName = omsEvent.Name;
                @event.EventVenue = omsEvent.Venue;
                // The current and imported flags can only be switched on here, never cleared.
                @event.IsCurrentEvent = @event.IsCurrentEvent || setCurrent;
                @event.WasImported = @event.WasImported || isImported;
                // State resets to Importing only when the event is made current; otherwise the
                // stored state is kept.
                if (setCurrent)
                {
                    @event.State = EventState.Importing;
                }
                db.Update(nameof(Event), nameof(Event.EventId), @event);
            }

            return @event;
        }

        /// <summary>
        /// Private row shape that adds the race class id, class restriction switches, and dry and
        /// wet per-championship maximums.
        /// </summary>
        private sealed class TyreInf : AccountTyreHistory
        {
            public int RaceClassId { get; set; }
            public bool RestrictTyresForClass { get; set; }
            public bool RequireTyreType { get; set; }
            public bool RecordWetTyres { get; set; }
            public int MaxFrontsPerChamp { get; set; }
            public int MaxRearsPerChamp { get; set; }
            public int MaxTyresPerChamp { get; set; }
            public int MaxWetFrontsPerChamp { get; set; }
            public int MaxWetRearsPerChamp { get; set; }
            public int MaxWetTyresPerChamp { get; set; }
        }
    }
}
