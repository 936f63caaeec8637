/*
 * Reads one event's timing data from a local SQL Server database: its sessions, entrants,
 * passings, driver notifications and transponder map, plus the events and databases to choose
 * from. Each method opens its own connection from the base string plus DatabaseName, so
 * DatabaseName must be set before any call except GetDatabases, which lists the candidate catalogs
 * without it. EventId must be set before GetRaces and GetEntrants. A session Id from GetRaces is
 * then passed as raceNo to GetLaps and GetNotifications. Nothing is cached, so every call queries
 * the database again.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace TranxDecoderSimulator.DataProviders
{
    /// <summary>
    /// One row from GetEvents, with a ToString that gives name, date, start time and track on a
    /// single line.
    /// </summary>
    public class Event
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public DateTime EventDate { get; set; }

        public string Track { get; set; }

        /// <summary>
        /// The time of day of the earliest RaceStartTime among the event's qualifying sessions.
        /// </summary>
        public TimeSpan StartTime { get; set; }

        public override string ToString()
        {
            // The colon inside the TimeSpan format is escaped because TimeSpan custom formats
            // accept only escaped literals, so StartTime prints as hours:minutes.
            return $"{Name}, { EventDate:dd MMM yy}:{StartTime:hh\\:mm}, {Track}";
        }
    }

    public class EventManagementV2DataProvider : IDataProvider
    {
        /// <summary>
        /// Local SQL Express with Windows authentication; the catalog comes from DatabaseName on
        /// each use.
        /// </summary>
        private const string _connectionString = "Data Source=.\\SQLEXPRESS;Integrated Security=True;";

        /// <summary>
        /// Filters GetRaces and GetEntrants; GetLaps and GetNotifications take a session Id as an
        /// argument instead.
        /// </summary>
        public int EventId { get; set; }

        public string DatabaseName { get; set; }

        private string ConnectionString
        {
            get
            {
                // The string is rebuilt on every read, so a change to DatabaseName takes effect on
                // the next query.
                return _connectionString +";Initial Catalog="+DatabaseName;
            }
        }


        /// <summary>
        /// Sessions for EventId, with a placeholder row at index 0 and Id -1 for the selection
        /// list.
        /// </summary>
        public DataTable GetRaces()
        {
            var dt = new DataTable();
            using (var connection = new SqlConnection(ConnectionString))
            {
                // Each Name becomes "Name (Duration)"; under SQL Server's default setting, a null
                // in either column makes the whole Name null.
                string _sqlText = "select Id, Name + ' (' + Duration + ')' as Name from dbo.Session where EventId = @EventId";
                using (var da = new SqlDataAdapter(_sqlText, connection))
                {
                    da.SelectCommand.Parameters.Add("@EventId", SqlDbType.Int).Value = EventId;
                    // Fill opens and closes the connection itself, which is why there is no Open
                    // call here, unlike the SqlCommand methods below.
                    da.Fill(dt);
                }
            }

            var newRow = dt.NewRow();
            newRow["Id"] = -1;
            newRow["Name"] = "Please select a race";
            // The placeholder is inserted after Fill, so it sits at index 0 ahead of the session
            // rows in whatever order the query returned them.
            dt.Rows.InsertAt(newRow, 0);
            return dt;
        }

        public DataView GetEntrants()
        {
            var dt = new DataTable();
            using (var connection = new SqlConnection(ConnectionString))
            {
                // Inner joins drop competitors that lack a group, class or event link; surname is
                // always null, and personaltx carries the group name.
                string _sqlText = $"select rc.Code as class, c.Number as carno, c.Name as firstname, null as surname, ec.TransponderNumber, g.Name as personaltx " +
                                $"from Competitor c " +
                                $"JOIN EventCompetitor ec on ec.CompetitorId = c.id " +
                                $"join dbo.CompetitorGroup g on g.Id = ec.GroupId " +
                                $"JOIN dbo.RaceClass rc on rc.Id = c.RaceClassId " +
                                $"where g.EventId = @EventId " +
                                $"order by rc.Code, c.Number";
                using (var da = new SqlDataAdapter(_sqlText, connection))
                {
                    da.SelectCommand.Parameters.Add("@EventId", SqlDbType.Int).Value = EventId;
                    da.Fill(dt);
                }
            }
            // Wrapping the table in a DataView lets the caller sort or filter without running
            // another query.
            return new DataView(dt);
        }

        /// <summary>
        /// Loads the passings for session raceNo, then adds RaceTime and SectorTime columns and,
        /// when numberOfSectors is above zero, empty Split columns.
        /// </summary>
        public DataTable GetLaps(int raceNo, int numberOfSectors, bool skipRollingLaps, CellTypes cellType, HashSet<Decoder.Loop> activeLoops)
        {
            var dt = new DataTable();
            using (var connection = new SqlConnection(ConnectionString))
            {
                // With skipRollingLaps, status 1 is left out of both the start-time query and the
                // rows returned.
                var passingStatus = skipRollingLaps ? new[] { 2, 3, 4, 6, 7 } : new[] { 1, 2, 3, 4, 6, 7 };
                // The Loop table is checked first. With it, each passing's loop comes from its
                // LoopType (3 SF, 4 S plus sequence, 8 PIn, 16 POut). Without it, SF, S1 and S2
                // rows are built from the split timestamp columns. Times are made relative to the
                // session's earliest matching passing.
                var _sqlText = $"declare @SessionIdVal int "+
                    $"set @SessionIdVal = @RaceNo "+
                    $"declare @SessionIdParm nvarchar(500); "+
                    $"set @SessionIdParm = N'@SessionId int'; "+
                    $"IF (EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'dbo' AND  TABLE_NAME = 'Loop')) BEGIN " +
                    $"execute sp_executesql N'declare @startTimestamp bigint; " +
                    $"    select @startTimestamp = min(Timestamp) from Passing p join Session s on s.Id=p.SessionId where SessionId = @SessionId and p.status in ({string.Join(",", passingStatus)}) /*and p.Timestamp > s.RaceStartTimestamp-600000*/; " +
                    $"  select case when l.LoopType = 3 then ''SF'' when l.LoopType = 4 then ''S'' + cast(l.Sequence as char(1)) when l.LoopType=8 then ''PIn'' when l.LoopType=16 then ''POut'' end as Loop, c.Number as carno, c.Name as firstname, coalesce(tx.id, p.Transponder) as transno, p.Transponder as LongCode, p.Timestamp - @startTimestamp as ZRaceTime, p.Hits, p.Signal as SigLevel, p.LapNumber as Lap, p.LapTime as zlastlap, p.Status, p.RaceCompetitorId, p.StatusFlags, cls.Code as ClassCode, ''tx'' as src from dbo.Passing p join dbo.Session s on s.Id = p.SessionId left outer join dbo.RaceCompetitor rc on p.RaceCompetitorId = rc.id left outer join dbo.EventCompetitor ec on ec.Id = rc.EventCompetitorId left outer join dbo.Competitor c on c.Id = ec.CompetitorId left outer join RaceClass cls on cls.Id = c.RaceClassId left outer join dbo.Transponder tx on tx.LongNumber = p.Transponder left outer join dbo.Loop l on l.id = p.LoopId where s.Id = @SessionId /*and p.Timestamp > s.RaceStartTimestamp-600000*/ and p.Source < 120 and p.Status in ({string.Join(",", passingStatus)}) order by zracetime'," +
                    $"	@SessionIdParm, @SessionId=@SessionIdVal END " +
                    $"ELSE BEGIN "+
                    $"	execute sp_executesql N'declare @startTimestamp bigint;  " +
                    $"	select @startTimestamp = min(Timestamp) from Passing p where SessionId = @SessionId and status in ({string.Join(",", passingStatus)}); " +
                    " " +
                    $" select ''SF'' as Loop, c.Number as carno, c.Name as firstname, coalesce(tx.id, p.Transponder) as transno, p.Transponder as LongCode, p.Timestamp - @startTimestamp as ZRaceTime, p.Hits, p.Signal as SigLevel, p.LapNumber as Lap, p.LapTime as zlastlap, p.Status, p.RaceCompetitorId, p.StatusFlags, cls.Code as ClassCode, ''tx'' as src from dbo.Passing p join dbo.Session s on s.Id = p.SessionId left outer join dbo.RaceCompetitor rc on p.RaceCompetitorId = rc.id left outer join dbo.EventCompetitor ec on ec.Id = rc.EventCompetitorId left outer join dbo.Competitor c on c.Id = ec.CompetitorId left outer join RaceClass cls on cls.Id = c.RaceClassId left outer join dbo.Transponder tx on tx.LongNumber = p.Transponder where s.Id = @SessionId and p.Source = 0 and p.Status in ({string.Join(",", passingStatus)}) " +
                    $" union select ''S1'' as Loop, c.Number as carno, c.Name as firstname, coalesce(tx.id, p.Transponder) as transno, p.Transponder as LongCode, p.Split1TimeStamp - @startTimestamp as ZRaceTime, p.Hits, p.Signal as SigLevel, p.LapNumber as Lap, p.LapTime as zlastlap, p.Status, p.RaceCompetitorId, p.StatusFlags, cls.Code as ClassCode, ''tx'' as src from dbo.Passing p join dbo.Session s on s.Id = p.SessionId left outer join dbo.RaceCompetitor rc on p.RaceCompetitorId = rc.id left outer join dbo.EventCompetitor ec on ec.Id = rc.EventCompetitorId left outer join dbo.Competitor c on c.Id = ec.CompetitorId left outer join RaceClass cls on cls.Id = c.RaceClassId left outer join dbo.Transponder tx on tx.LongNumber = p.Transponder where p.Split1TimeStamp is not null and s.Id = @SessionId and p.Source = 0 and p.Status in ({string.Join(",", passingStatus)}) " +
                    $" union select ''S2'' as Loop, c.Number as carno, c.Name as firstname, coalesce(tx.id, p.Transponder) as transno, p.Transponder as LongCode, p.Split2TimeStamp - @startTimestamp as ZRaceTime, p.Hits, p.Signal as SigLevel, p.LapNumber as Lap, p.LapTime as zlastlap, p.Status, p.RaceCompetitorId, p.StatusFlags, cls.Code as ClassCode, ''tx'' as src from dbo.Passing p join dbo.Session s on s.Id = p.SessionId left outer join dbo.RaceCompetitor rc on p.RaceCompetitorId = rc.id left outer join dbo.EventCompetitor ec on ec.Id = rc.EventCompetitorId left outer join dbo.Competitor c on c.Id = ec.CompetitorId left outer join RaceClass cls on cls.Id = c.RaceClassId left outer join dbo.Transponder tx on tx.LongNumber = p.Transponder where p.Split2TimeStamp is not null and s.Id = @SessionId and p.Source = 0 and p.Status in ({string.Join(",", passingStatus)}) " +
                    $" order by zracetime '," +
                    $"	@SessionIdParm, @SessionId=@SessionIdVal END";
                using (var da = new SqlDataAdapter(_sqlText, connection))
                {
                    // Only RaceNo is a SQL parameter; the batch copies it into @SessionIdVal and
                    // hands it to sp_executesql as @SessionId, while the status list is written
                    // into the text from the fixed integer arrays.
                    da.SelectCommand.Parameters.Add("@RaceNo", SqlDbType.Int).Value = raceNo;
                    da.Fill(dt);
                }
            }

            dt.Columns.Add("ix", typeof(int));
            dt.Columns.Add("SectorTime", typeof(TimeSpan));
            dt.Columns.Add("RaceTime", typeof(TimeSpan));

            // Last race time seen per competitor, used to turn absolute times into per-passing
            // sector times.
            var runningTimesCompetitors = new Dictionary<int, TimeSpan>();
            // Rows arrive ordered by zracetime across all loops, so each sector time is the gap
            // since the same key's previous passing on any loop; for example, passings at 60000
            // and 125500 ms give 00:01:05.5.
            foreach (DataRow row in dt.Rows)
            {
                // Passings with no race competitor are keyed by their long transponder code, so
                // unassigned transponders still get sector times.
                var raceCompetitorId = (row["RaceCompetitorId"] == DBNull.Value) ? 0 : (int) row["RaceCompetitorId"];
                if (raceCompetitorId == 0)
                    raceCompetitorId = (int)row["LongCode"];
                
                TimeSpan? lastDateTime = null;
                if (runningTimesCompetitors.TryGetValue(raceCompetitorId, out var lastTime))
                    lastDateTime = lastTime;
                // ZRaceTime is in milliseconds from the session's earliest matching passing, so
                // 93250 becomes 00:01:33.25.
                var current = TimeSpan.FromMilliseconds((long) row["ZRaceTime"]);
                row["RaceTime"] = current;
                // A competitor's first passing gets a sector time of zero.
                row["SectorTime"] = !lastDateTime.HasValue ? TimeSpan.Zero : current - lastDateTime.Value;
                // The stored time is overwritten on every row, so the next sector for this key is
                // measured from this passing.
                runningTimesCompetitors[raceCompetitorId] = current;

                // Split columns are added only once, on the first row, and only up to
                // numberOfSectors.
                if (numberOfSectors > 0)
                {
                    // The Contains checks stop later rows from adding a column again, which
                    // DataColumnCollection.Add would reject with a DuplicateNameException.
                    if (numberOfSectors > 0 && !dt.Columns.Contains("Split1"))
                        dt.Columns.Add("Split1", typeof(long));
                    if (numberOfSectors > 1 && !dt.Columns.Contains("Split2"))
                        dt.Columns.Add("Split2", typeof(long));
                    if (numberOfSectors > 2 && !dt.Columns.Contains("Split3"))
                        dt.Columns.Add("Split3", typeof(long));

                    var currentLap = new HashSet<int>();
                    var runningLapTimes = new Dictionary<int, long>();
                    if (!currentLap.Contains((int) row["transno"]))
                    {
                        runningLapTimes[(int) row["transno"]] = (long) row["zRaceTime"];
                        currentLap.Add((int) row["transno"]);
                    }
                }
            }

            foreach (var column in dt.Columns)
            {
                Console.WriteLine(column);
            }
            return dt;
        }

        /// <summary>
        /// Only events with at least one session of status above 1 and a race start time, newest
        /// first; StartTime is the earliest session start.
        /// </summary>
        public List<Event> GetEvents()
        {
            var list = new List<Event>();
            using (var connection = new SqlConnection(ConnectionString))
            {
                // SqlCommand needs an open connection, unlike the adapter-based methods above.
                connection.Open();
                // Grouping per event while taking min(RaceStartTime) gives one row per event, and
                // the where clause keeps that minimum non-null.
                string _sqlText = $"select e.Id, e.Name, e.Date, t.Name, min(s.RaceStartTime) as StartTime from Event e join Track t on t.Id = e.TrackId join Session s on s.eventId = e.id where s.Status > 1 and s.RaceStartTime IS NOT NULL group by e.Id, e.Name, e.Date, t.Name order by e.Date desc";
                using (var command = new SqlCommand { CommandText = _sqlText, CommandType = CommandType.Text, Connection = connection })
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Only Name is checked for null; a null Date or track name makes the typed
                        // getter throw, which ends the whole listing.
                        list.Add(new Event
                        {
                            Id = reader.GetInt32(0),
                            Name = reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                            EventDate = reader.GetDateTime(2),
                            Track = reader.GetString(3),
                            StartTime = reader.GetDateTime(4).TimeOfDay
                        });
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// raceNo is a session Id, matching the Id column returned by GetRaces.
        /// </summary>
        public List<Notification> GetNotifications(int raceNo)
        {
            var list = new List<Notification>();
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                // The left joins keep notifications that have no race competitor; in that case
                // c.Number is null, and so RaceCompetitorNumber is null as well.
                string _sqlText =
                    $"SELECT dn.Id,dn.discriminator,dn.NotificationType,dn.RequestedTime,s.RaceStartTime,dn.NotificationMessage,c.Number,dn.CompetitorNumber,dn.IsCancelled from DriverNotification dn join Session s on s.id = dn.SessionId left outer join RaceCompetitor rc on rc.id = dn.RaceCompetitorId left outer join EventCompetitor ec on ec.id = rc.EventCompetitorId left outer join Competitor c on c.id = ec.CompetitorId " +
                    $"where dn.SessionId=@SessionId";
                using (var command = new SqlCommand { CommandText = _sqlText, CommandType = CommandType.Text, Connection = connection })
                {
                    command.Parameters.Add("@SessionId", SqlDbType.Int).Value = raceNo;
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The integer in column 2 is cast straight to the enum, so an
                            // undefined value passes through unchecked; discriminator and both
                            // times have no null check, while a null IsCancelled reads as false.
                            Notification notification = new Notification()
                            {
                                Id = reader.GetInt32(0),
                                discriminator = reader.GetString(1),
                                NotificationType = (ObriNo.Core.Enums.DriverNotificationType)reader.GetInt32(2),
                                RequestedTime = reader.GetDateTime(3),
                                RaceStartTime = reader.GetDateTime(4),
                                NotificationMessage = !reader.IsDBNull(5) ? reader.GetString(5) : null,
                                RaceCompetitorNumber = !reader.IsDBNull(6) ? reader.GetString(6) : null,
                                CompetitorNumber = !reader.IsDBNull(7) ? reader.GetString(7) : null,
                                IsCancelled = !reader.IsDBNull(8) && reader.GetBoolean(8)
                            };
                            list.Add(notification);
                        }
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Maps short transponder Id to LongNumber; a repeated Id would make Dictionary.Add throw.
        /// </summary>
        public Dictionary<int,int> GetTransponderMap()
        {
            var list = new Dictionary<int,int>();
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                // LongNumber is read with GetInt32, so the column must hold int values, and a null
                // LongNumber throws.
                string _sqlText = $"select Id, LongNumber  from dbo.Transponder order by Id";
                using (var command = new SqlCommand { CommandText = _sqlText, CommandType = CommandType.Text, Connection = connection })
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(
                            reader.GetInt32(0),
                            reader.GetInt32(1)
                        );
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Uses the base connection string with no catalog and keeps only names starting with
        /// EventsV, case-insensitive.
        /// </summary>
        public IEnumerable<string> GetDatabases()
        {
            var list = new List<string>();
            // The catalog-less base string connects to the server's default database, which is
            // enough for sp_databases.
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                // sp_databases returns one row per database on the instance, with the database
                // name in the first column.
                string _sqlText = $"sp_databases";
                using (var command = new SqlCommand { CommandText = _sqlText, CommandType = CommandType.StoredProcedure, Connection = connection })
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var name = reader.GetString(0);
                        // The comparison ignores case, so a name such as "eventsv2" is kept while
                        // "master" is dropped.
                        if(name.StartsWith("EventsV", StringComparison.OrdinalIgnoreCase))
                            list.Add(name);
                    }
                }
            }
            return list;

        }

    }
}
