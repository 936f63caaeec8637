/*
 * Data access contract built on PetaPoco, covering app settings, events and race classes. The
 * overloads that take a Database let a caller reuse a connection it already holds. DbLock exposes
 * a shared object to lock on.
 */
using System;
using System.Collections.Generic;
using ObriNo.Scanning.Wpf.Models;
using PetaPoco;

namespace ObriNo.Scanning.Wpf.Data
{
    public interface IDb
    {
        object DbLock { get; }

        void PrepareDb();

        Database Database();

        AppSettings GetAppSettings();

        AppSettings GetAppSettings(Database db);

        IEnumerable<Event> GetRecentEvents(DateTime fromDate, DateTime toDate);

        Event CreateEvent(int omsEventId, string name, DateTime date, string venue, bool isCurentEvent);

        Event GetEvent(int eventId);

        IEnumerable<RaceClass> GetClasses();

        IEnumerable<RaceClass> GetRestrictedClasses();

        IEnumerable<RaceClass> GetClasses(Database db);

        IEnumerable<EventRaceClass> GetClasses(int eventId);

        EventRaceClass GetClassCounts(int eventId, int raceClassId);
    }
}
