/*
 * Gives the app SQLite access through PetaPoco: each public query method opens a fresh connection
 * from Database(), runs one read or insert inside a transaction, completes it and disposes the
 * connection. The overloads taking a PetaPoco.Database use the caller's connection and leave the
 * transaction and disposal to the caller. PrepareDb creates and upgrades the schema through the
 * script runner, which also supplies the connection string for every connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using ObriNo.Core.Data;
using ObriNo.Scanning.Wpf.Extensions;
using ObriNo.Scanning.Wpf.Models;
using PetaPoco;
using Event = ObriNo.Scanning.Wpf.Models.Event;

namespace ObriNo.Scanning.Wpf.Data
{
    public class Db : IDb
    {
        /// <summary>
        /// Static, so every Db instance shares one lock; no method here takes it, so callers that
        /// must serialize database work lock DbLock themselves.
        /// </summary>
        private static readonly object _dbLock = new object();

        private readonly IDbScriptRunner _dbScriptRunner;
        public Db(IDbScriptRunner dbScriptRunner)
        {
            _dbScriptRunner = dbScriptRunner;
        }

        public object DbLock => _dbLock;

        public void PrepareDb()
        {
            // Creation comes first, so the upgrade has a database to run against.
            _dbScriptRunner.CreateDatabaseIfNotExists();
            _dbScriptRunner.UpgradeDb();
        }

        #region Events

        public Event GetEvent(int eventId)
        {
            using (var db = Database())
            {
                db.BeginTransaction();
                // Null when no event has this id; throws if more than one row matches.
                var @event = db.SingleOrDefault<Event>("SELECT * FROM Event WHERE EventId=@0",
                    eventId);
                db.CompleteTransaction();
                return @event;
            }
        }

        #endregion

        #region Classes

        public IEnumerable<RaceClass> GetClasses()
        {
            using (var db = Database())
            {
                db.BeginTransaction();
                var classes = GetClasses(db);
                db.CompleteTransaction();
                return classes;
            }
        }

        public IEnumerable<RaceClass> GetRestrictedClasses()
        {
            using (var db = Database())
            {
                db.BeginTransaction();
                // Inner join: classes without an AppClassSettings row that has RestrictTyres set
                // are left out, and a class appears once per matching settings row.
                var classes = db.Fetch<RaceClass>(
                    "SELECT cls.* FROM RaceClass cls JOIN AppClassSettings acs on acs.RaceClassId = cls.RaceClassId and acs.RestrictTyres");
                db.CompleteTransaction();
                return classes;
            }
        }

        public IEnumerable<RaceClass> GetClasses(PetaPoco.Database db)
        {
            var classes = db.Fetch<RaceClass>("SELECT * FROM RaceClass");
            return classes;
        }

        public IEnumerable<EventRaceClass> GetClasses(int eventId)
        {
            using (var db = Database())
            {
                db.BeginTransaction();
                // Lists every RaceClass, with zero counts where the event has no competitors in
                // it. Counts cover only this event's competitors in the class with IsRacing = 1;
                // EXISTS makes a competitor count once however many AccountTyreHistory rows match.
                // Example: three racing competitors, two of them with ItemType 1 rows (one having
                // two such rows), give CompetitorCount 3 and ScannedCompetitorCount 2.
                var eventClasses = db.Fetch<EventRaceClass>(@"SELECT rc.*, 
(select count(*) from Competitor c where c.EventId = @0 and c.RaceClassId = rc.RaceClassId and c.IsRacing = 1) as CompetitorCount, 
(select count(*) from Competitor c where c.EventId = @0 and c.RaceClassId = rc.RaceClassId and c.IsRacing = 1 and exists (select 1 from AccountTyreHistory th where th.CompetitorId = c.CompetitorId and th.ItemType = 1)) as ScannedCompetitorCount, 
(select count(*) from Competitor c where c.EventId = @0 and c.RaceClassId = rc.RaceClassId and c.IsRacing = 1 and exists (select 1 from AccountTyreHistory th where th.CompetitorId = c.CompetitorId and th.ItemType = 4)) as ScCompetitorCount 
FROM RaceClass rc", eventId);
                db.CompleteTransaction();
                return eventClasses;
            }
        }

        public EventRaceClass GetClassCounts(int eventId, int raceClassId)
        {
            using (var db = Database())
            {
                db.BeginTransaction();
                // The same counts for one class; @0 feeds all three subqueries, @1 selects the
                // class, and null comes back for an unknown class id.
                var eventClass = db.FirstOrDefault<EventRaceClass>(@"SELECT rc.*, 
(select count(*) from Competitor c where c.EventId = @0 and c.RaceClassId = rc.RaceClassId and c.IsRacing = 1) as CompetitorCount, 
(select count(*) from Competitor c where c.EventId = @0 and c.RaceClassId = rc.RaceClassId and c.IsRacing = 1 and exists (select 1 from AccountTyreHistory th where th.CompetitorId = c.CompetitorId and th.ItemType = 1)) as ScannedCompetitorCount, 
(select count(*) from Competitor c where c.EventId = @0 and c.RaceClassId = rc.RaceClassId and c.IsRacing = 1 and exists (select 1 from AccountTyreHistory th where th.CompetitorId = c.CompetitorId and th.ItemType = 4)) as ScCompetitorCount 
FROM RaceClass rc WHERE rc.RaceClassId = @1", eventId, raceClassId);
                db.CompleteTransaction();
                return eventClass;
            }
        }

        #endregion

        public IEnumerable<Event> GetRecentEvents(DateTime fromDate, DateTime toDate)
        {
            using (var db = Database())
            {
                db.BeginTransaction();
                // Current events are included whatever their date, and BETWEEN includes both
                // bounds. The five-row limit applies after sorting newest first, so a current
                // event older than five others in the result is dropped.
                var events = db.Fetch<Event>("SELECT * FROM Event WHERE IsCurrentEvent=1 OR EventDate BETWEEN @0 AND @1 ORDER BY EventDate desc LIMIT 5",
                    fromDate, toDate);
                db.CompleteTransaction();
                return events;
            }
        }

        public Event CreateEvent(int tmsEventId, string name, DateTime date, string venue, bool isCurentEvent)
        {
            using (var db = Database())
            {
                db.BeginTransaction();
                var @event = new Event
                {
                    EventDate = date,
                    EventName = name,
                    TmsEventId = tmsEventId,
                    EventVenue = venue,
                    IsCurrentEvent = isCurentEvent
                };
                // With autoIncrement true, PetaPoco writes the generated key into EventId, so the
                // returned event carries its new id.
                db.Insert(DbTables.Event.Name, "EventId", true, @event);
                db.CompleteTransaction();
                return @event;
            }
        }

        #region Settings

        public AppSettings GetAppSettings()
        {
            using (var db = Database())
            {
                db.BeginTransaction();
                var settings = GetAppSettings(db);
                db.CompleteTransaction();
                return settings;
            }
        }

        public AppSettings GetAppSettings(PetaPoco.Database db)
        {
            // Reads only the row with id 1, mapping its columns into AppSettings and TyreLimits
            // objects; null when that row is missing.
            var settings = db
                .Fetch<AppSettings, TyreLimits>(
                    "SELECT * FROM AppSettings WHERE AppSettingsId=1")
                .SingleOrDefault();
            // Child settings load only when the main row exists, and every row of both tables is
            // attached, unfiltered.
            if (settings != null)
            {
                var items = db.Fetch<AppItemSettings>("SELECT * FROM AppItemSettings");
                settings.ItemSettings = items;

                var classSettings = db.Fetch<AppClassSettings>("SELECT * FROM AppClassSettings");
                settings.DefaultClassTyreLimits = classSettings;
            }

            return settings;
        }
        #endregion

        public PetaPoco.Database Database()
        {
            // A new connection object per call; the caller disposes it.
            return new PetaPoco.Database(_dbScriptRunner.ConnectionString, new SQLiteFactory());
        }
    }
}
