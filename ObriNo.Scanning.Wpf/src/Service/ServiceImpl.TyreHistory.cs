/*
 * Reads tyre history from the database through PetaPoco and turns it into results for the service.
 * Each public method takes the shared `_database.DbLock` and wraps its work in `Instrument`. It
 * then opens a connection and runs one query inside a transaction; on failure it logs, aborts and
 * rethrows, otherwise it returns an already completed Task. The private helper takes an open
 * `Database` from its caller and leaves locking and transactions to that caller. It merges account
 * tyre rows with plain tyre history rows for one competitor into one `TyreInfo` per barcode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObriNo.Core.Infrastructure.Logging;
using ObriNo.Scanning.Wpf.Data;
using ObriNo.Scanning.Wpf.Models;
using ObriNo.Scanning.Wpf.Service.Contracts;
using PetaPoco;

namespace ObriNo.Scanning.Wpf.Service
{
    public partial class ServiceImpl : IService
    {
        /// <summary>
        /// Loads the competitor, then its event, class and event-class settings, because the
        /// history query and the grouping below all depend on them; `clsSettings` may be null and
        /// is checked before use.
        /// </summary>
        private static List<TyreInfo> GetCompetitorTyres(int competitorId, Database db)
        {
            var competitor = db.SingleOrDefault<Competitor>("SELECT * FROM Competitor where CompetitorId=@0", competitorId);
            var evt = db.SingleOrDefault<Event>("SELECT * FROM Event where EventId=@0", competitor.EventId);
            var cls = db.SingleOrDefault<RaceClass>("SELECT * FROM RaceClass where RaceClassId=@0", competitor.RaceClassId);
            var clsSettings = db.SingleOrDefault<EventClassSettings>("SELECT * FROM EventClassSettings WHERE RaceClassId=@0 AND EventId=@1",
            competitor.RaceClassId, competitor.EventId);

            // The first half reads AccountTyreHistory, matched by competitor id, or by a positive
            // customer id in the same class code, or by a non-empty licence number in the same
            // class code. Its CreatedTimestamp text has a colon spliced in at a fixed position
            // before `datetime()` parses it. The second half reads TyreHistory by customer or
            // licence only, using the event date as its creation time, with no restriction data.
            // `IsAccountTyre` tells the two halves apart.
            const string query = @"SELECT h.TyreHistoryId, datetime(substr(cast(h.CreatedTimestamp as text), 0, 17) || ':' || substr(cast(h.CreatedTimestamp as text), 18)) as CreatedTimestamp, h.TmsEventId, e.EventDate, h.ItemType, h.Barcode, h.ClassCode, h.TyreType, h.Restricted, h.RestrictionGroupId, h.Unregistered, h.UnregisteredTimestamp, e.EventName, e.EventVenue, h.CompetitorName, 1 as IsAccountTyre FROM AccountTyreHistory h JOIN Event e on e.TmsEventId = h.TmsEventId WHERE h.CompetitorId = @0 OR (h.OmsCustomerId>0 AND h.OmsCustomerId=@1 AND h.ClassCode=@3) OR (@2 IS NOT NULL AND h.LicenceNumber <> '' AND h.LicenceNumber=@2 AND h.ClassCode=@3)
                UNION
                SELECT h.TyreHistoryId, e.EventDate as CreatedTimestamp, h.TmsEventId, e.EventDate, h.ItemType, h.Barcode, h.ClassCode, h.TyreType, 0 as Restricted, 0 as RestrictionGroupId, h.Unregistered, null as UnregisteredTimestamp, e.EventName, e.EventVenue, h.CompetitorName, 0 as IsAccountTyre FROM TyreHistory h JOIN Event e on e.TmsEventId = h.TmsEventId WHERE (h.OmsCustomerId>0 AND h.OmsCustomerId=@1 AND h.ClassCode=@3) OR (@2 IS NOT NULL AND h.LicenceNumber <> '' AND h.LicenceNumber=@2 AND h.ClassCode=@3) ";

            // Arguments bind in order to @0 to @3: competitor id, customer id, licence number,
            // class code.
            var history = db.Fetch<CompetitorTyreHistoryInfo>(query, competitorId, competitor.OmsCustomerId, competitor.LicenceNumber, cls.RaceClassCode);

            var accountTyres = history.Where(t => t.IsAccountTyre).ToList();
            var nonAccountTyres = history.Where(t => !t.IsAccountTyre).ToList();

            // Each distinct barcode among account rows yields exactly one account TyreInfo.
            var tyres = accountTyres.GroupBy(at => at.Barcode).Select(at =>
            {

                // Rows for the current event are placed ahead of every row sorted newest first. So
                // a tyre seen at this event and at a later one still takes its fields from this
                // event; if unseen here, the most recent event wins.
                var first = at.Where(t => t.TmsEventId == evt.TmsEventId)
                            .Concat(at.OrderByDescending(x => x.EventDate)).FirstOrDefault();

                // Plain history rows with the same barcode are folded into the account tyre's
                // history, newest first, so that barcode is not listed again further down.
                var rest = at.Concat(nonAccountTyres.Where(x => x.Barcode == at.Key).OrderByDescending(x => x.EventDate)).ToList();

                // Only account rows can mark a tyre unregistered; the first such row supplies the
                // unregistered date.
                var unreg =
                    rest.FirstOrDefault(
                        x => x.IsAccountTyre && x.Unregistered);

                // Restricted only when class settings exist and a still-registered account row is
                // restricted in the same restriction group as this event's class.
                var isRestricted = clsSettings != null && rest.Any(x => x.IsAccountTyre && !x.Unregistered && x.Restricted && x.RestrictionGroupId == clsSettings.RestrictionGroupId);

                // Earliest creation time and earliest event date are taken over the merged
                // history. NumberOfEvents counts distinct event ids: three rows from two events
                // give 2. With no unregistered row the date falls back to `DateTime.MinValue`.
                var accountTyre = new TyreInfo
                {
                    IsAccountTyre = true,
                    Barcode = first.Barcode,
                    ClassCode = first.ClassCode,
                    ClassName = cls.RaceClassName,
                    TyreType = first.TyreType,
                    ItemType = first.ItemType,
                    TmsEventId = first.TmsEventId,
                    History = rest.AsReadOnly(),
                    IsRestricted = isRestricted,
                    FirstRegistered = rest.Select(x => x.CreatedTimestamp).OrderBy(x => x).FirstOrDefault(),
                    FirstEventDate = rest.Select(x => x.EventDate).OrderBy(x => x).FirstOrDefault(),
                    NumberOfEvents = rest.GroupBy(x => x.TmsEventId).Count(),
                    RegisteredForThisEvent = rest.Any(x => x.TmsEventId == evt.TmsEventId),
                    IsUnregistered = unreg != null,
                    UnregisterdDate = unreg?.UnregisteredTimestamp ?? DateTime.MinValue
                };

                return accountTyre;
            }).ToList();


            // Adds plain-history barcodes that have no account rows; these are never restricted,
            // registered for this event or unregistered.
            tyres.AddRange(nonAccountTyres.GroupBy(t => t.Barcode).Where(t=>!accountTyres.Any(at=>at.Barcode == t.Key)).Select(th =>
            {
                var first =
                   th.Where(t => t.TmsEventId == evt.TmsEventId)
                   .Concat(th.OrderByDescending(x => x.EventDate)).FirstOrDefault();

                // History here holds only this barcode's TyreHistory rows, in the order the query
                // returned them.
                var rest = th.ToList();

                var nonAccountTyre = new TyreInfo
                {
                    IsAccountTyre = false,
                    Barcode = first.Barcode,
                    ClassCode = first.ClassCode,
                    ClassName = cls.RaceClassName,
                    TyreType = first.TyreType,
                    ItemType = first.ItemType,
                    TmsEventId = first.TmsEventId,
                    History = rest.AsReadOnly(),
                    IsRestricted = false,
                    FirstRegistered = rest.Select(x => x.CreatedTimestamp).OrderBy(x => x).FirstOrDefault(),
                    FirstEventDate = rest.Select(x => x.EventDate).OrderBy(x => x).FirstOrDefault(),
                    NumberOfEvents = rest.GroupBy(x => x.TmsEventId).Count(),
                    RegisteredForThisEvent = false,
                    IsUnregistered = false,
                    UnregisterdDate = DateTime.MinValue
                };
                return nonAccountTyre;
            }));

            // Account tyres come first in the list, followed by plain-history tyres.
            return tyres;
        }

        /// <summary>
        /// Returns the raw account rows for one competitor and barcode, with no grouping.
        /// </summary>
        public Task<IEnumerable<AccountTyreHistoryInfo>> GetAccountTyresForCompetitor(int competitorId, string tyreBarcode)
        {

            List<AccountTyreHistoryInfo> tyres;

            // Holding `DbLock` serialises this read with every other method that locks the same
            // object.
            lock (_database.DbLock)
            {

                using (Instrument(() => $"{competitorId}, {tyreBarcode}", nameof(GetAccountTyresForCompetitor)))
                {

                    using (var db = _database.Database())
                    {
                        try
                        {
                            db.BeginTransaction();

                            const string query = @"SELECT * FROM AccountTyreHistory WHERE CompetitorId=@0 AND Barcode=@1";

                            tyres = db.Fetch<AccountTyreHistoryInfo>(query, competitorId, tyreBarcode).ToList();


                            db.CompleteTransaction();
                        }
                        catch (Exception ex)
                        {
                            _logger.Error($"Error getting account tyres for competitor {competitorId}", ex);
                            // The transaction is aborted before the bare `throw`, which rethrows
                            // the original exception with its stack trace.
                            db.AbortTransaction();
                            throw;
                        }

                    }
                }
            }

            // All work has already run synchronously, so a completed Task is returned.
            return Task.FromResult(tyres.AsEnumerable());
        }

        public Task<IEnumerable<AccountTyreHistoryInfo>> GetAccountTyreHistory(int eventId, DateTime? fromDateTime, string deviceId)
        {
            // Starts as null because the `Instrument` lambda captures `tyres`. It reports a count
            // of 0 until the fetch has assigned it.
            List<AccountTyreHistoryInfo> tyres = null;

            lock (_database.DbLock)
            {

                using (Instrument(() => $"{eventId} {fromDateTime} {deviceId} [{tyres?.Count ?? 0}]", nameof(GetAccountTyreHistory)))
                {

                    using (var db = _database.Database())
                    {
                        try
                        {
                            db.BeginTransaction();

                            // Default window start is the earlier of six months ago and 1 January
                            // of this year. In March, six months back lands in the previous
                            // September, which wins. In October, 1 January is earlier and wins.
                            var now = DateTime.Now.Date;
                            var sixMonths = now.AddMonths(-6);
                            var currentYear = new DateTime(now.Year, 1, 1);

                            var fromDate = sixMonths < currentYear ? sixMonths : currentYear;

                            // The correlated subquery returns 1 when the row is restricted and its
                            // group matches the settings for a class with the same code at the
                            // given event, otherwise NULL. Rows are filtered by LastUpdate, so a
                            // caller can pass its last sync time.
                            var query = @"select t.TyreHistoryId, t.DeviceId, t.CreatedTimestamp, t.TmsEventId, e.EventDate, e.EventName, e.EventVenue, t.ItemType, t.Barcode, t.ClassCode, t.LicenceNumber, t.TyreType, t.CompetitorName, t.LastUpdate, t.Unregistered, t.UnregisteredTimestamp, MappedCompetitorId as CompetitorId, (SELECT 1 FROM EventClassSettings cs JOIN RaceClass rc on rc.RaceClassId = cs.RaceClassId WHERE cs.EventId=@0 AND rc.RaceClassCode=t.ClassCode AND t.Restricted AND t.RestrictionGroupId=cs.RestrictionGroupId) as Restricted FROM AccountTyreHistory t JOIN Event e on e.TmsEventId = t.TmsEventId WHERE LastUpdate >= Datetime(@1)";

                            // A supplied `fromDateTime` is converted to UTC, and the chosen value
                            // is sent as a universal sortable ("u") string for SQLite's
                            // `Datetime()`.
                            tyres = db.Fetch<AccountTyreHistoryInfo>(query, eventId, (fromDateTime?.ToUniversalTime() ?? fromDate).ToString("u")).ToList();


                            db.CompleteTransaction();
                        }
                        catch (Exception ex)
                        {
                            _logger.Error($"Error getting account tyres for event {eventId}", ex);
                            db.AbortTransaction();
                            throw;
                        }

                    }
                }
            }
            return Task.FromResult(tyres.AsEnumerable());
        }

        /// <summary>
        /// Returns plain tyre history for events held on or after the default window start, with no
        /// event or device filter.
        /// </summary>
        public Task<IEnumerable<TyreHistoryInfo>> GetTyreHistory()
        {
            IEnumerable<TyreHistoryInfo> tyres;

            lock (_database.DbLock)
            {

                using (Instrument(() => $"", nameof(GetTyreHistory)))
                {
                    using (var db = _database.Database())
                    {
                        try
                        {
                            db.BeginTransaction();

                            var now = DateTime.Now.Date;
                            var sixMonths = now.AddMonths(-6);
                            var currentYear = new DateTime(now.Year, 1, 1);

                            var fromDate = sixMonths < currentYear ? sixMonths : currentYear;


                            const string query =
                                @"select t.TyreHistoryId, t.TmsEventId, e.EventDate, e.EventVenue, t.ItemType, t.Barcode, t.ClassCode, t.TyreType, t.CompetitorName, t.LastUpdate from TyreHistory t JOIN Event e on e.TmsEventId = t.TmsEventId WHERE e.EventDate >= Datetime(@0)";

                            tyres = db.Fetch<TyreHistoryInfo>(query, fromDate);

                            db.CompleteTransaction();
                        }
                        catch (Exception ex)
                        {
                            _logger.Error("Error getting tyre history", ex);
                            db.AbortTransaction();
                            throw;
                        }
                    }
                }
            }

            return Task.FromResult(tyres);
        }
    }
}
