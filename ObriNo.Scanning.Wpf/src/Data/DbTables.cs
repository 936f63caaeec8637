/*
 * Pairs each table name with its primary key column, so SQL and PetaPoco calls can name tables
 * without string literals; Db.CreateEvent, for instance, inserts into DbTables.Event.Name.
 */
namespace ObriNo.Scanning.Wpf.Data
{
    public class DbTables
    {
        public static readonly DbTable AccountTyreHistory = new DbTable(nameof(AccountTyreHistory), "TyreHistoryId");
        public static readonly DbTable AppClassSettings = new DbTable(nameof(AppClassSettings), "ClassCode");
        public static readonly DbTable AppSettings = new DbTable(nameof(AppSettings), "AppSettingsId");
        public static readonly DbTable Competitor = new DbTable(nameof(Competitor), "CompetitorId");
        public static readonly DbTable Event = new DbTable(nameof(Event), "EventId");
        public static readonly DbTable EventClassSettings = new DbTable(nameof(EventClassSettings), "EventClassSettingsId");
        public static readonly DbTable RaceClass = new DbTable(nameof(RaceClass), "RaceClassId");
        /// <summary>
        /// The only name spelled by hand; nameof elsewhere makes each name match its field.
        /// </summary>
        public static readonly DbTable TmsMessage = new DbTable("Tmsmessage", "Id");
        public static readonly DbTable TyreHistory = new DbTable(nameof(TyreHistory), "TyreHistoryId");
    }

    /// <summary>
    /// Immutable: both values are fixed at construction.
    /// </summary>
    public struct DbTable
    {
        public DbTable(string name, string primaryKey)
        {
            Name = name;
            PrimaryKey = primaryKey;
        }

        public string Name { get; }
        public string PrimaryKey { get; }

        /// <summary>
        /// Returning Name lets a DbTable be placed straight into an interpolated SQL string.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
