/*
 * Reads race timing data for the simulator from a SQLite database file. Each query method opens
 * its own connection from the connection string built from DatabaseName, and GetRaces and
 * GetEntrants filter on EventId, so both properties must be set first. GetLaps does most of the
 * work. It maps the requested loops to database loop ids and runs one multi-statement script that
 * builds two temp tables and selects passings, plus photocell inputs when a cell type is chosen,
 * relative to the race's first timestamp. It then derives per-competitor times in memory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using ObriNo.Core.Enums;
using TranxDecoderSimulator.Decoder;

namespace TranxDecoderSimulator.DataProviders
{
	public class SqLiteDataProvider : IDataProvider
	{
		/// <summary>
		/// The {0} placeholder receives DatabaseName as the SQLite file path.
		/// </summary>
		private const string _connectionString = "Data Source={0};Version=3;";

		public int EventId { get; set; }

		public string DatabaseName { get; set; }

		/// <summary>
		/// Rebuilt on every access, so a change to DatabaseName takes effect on the next query.
		/// </summary>
		private string ConnectionString { get { return string.Format(_connectionString, DatabaseName); } }

		public DataTable GetRaces()
		{
			var data = new DataTable();
			using (var conn = new SQLiteConnection(ConnectionString))
			{
				// Name becomes the session name followed by the duration in parentheses, for
				// example "Heat 1 (10)", or "Heat 1 ()" when Duration is null; SQLite's || yields
				// null if the session name itself is null.
				var cmd = @"select Id, Name || ' (' || COALESCE(Duration,'') || ')' as Name from Session where EventId = @eventId";
				using (var da = new SQLiteDataAdapter(cmd, conn))
				{
					da.SelectCommand.Parameters.AddWithValue("@eventId", EventId);
					da.Fill(data);
				}
			}

			// Inserts a placeholder with Id -1 at index 0, so the list always starts with a prompt
			// row, even when the event has no sessions.
			var emptyRow = data.NewRow();
			emptyRow["Id"] = -1;
			emptyRow["Name"] = "Please select a race";
			data.Rows.InsertAt(emptyRow, 0);
			return data;
		}

		public DataView GetEntrants()
		{
			var data = new DataTable();
			using (var conn = new SQLiteConnection(ConnectionString))
			{
				// The surname column is always null; rows come only from groups of this event and
				// are ordered by class code, then competitor number.
				var cmd = @"select rc.Code as class, c.Number as carno, c.Name as firstname, null as surname, ec.TransponderNumber, g.Name as personaltx from Competitor c JOIN EventCompetitor ec on ec.CompetitorId = c.id join CompetitorGroup g on g.Id = ec.GroupId JOIN RaceClass rc on rc.Id = c.RaceClassId where g.EventId = @eventId order by rc.Code, c.Number";
				using (var da = new SQLiteDataAdapter(cmd, conn))
				{
					da.SelectCommand.Parameters.AddWithValue("@eventId", EventId);
					da.Fill(data);
				}
			}

			return new DataView(data);
		}

		/// <summary>
		/// Returns one row per passing, ordered by race time, with RaceTime and SectorTime derived
		/// per competitor afterwards.
		/// </summary>
		public DataTable GetLaps(int raceNo, int numberOfSectors, bool skipRollingLaps, CellTypes cellType, HashSet<Loop> activeLoops)
		{
			var data = new DataTable();
			using (var conn = new SQLiteConnection(ConnectionString))
			{
				// Opened explicitly because ExecuteReader below needs an open connection; the
				// later script then runs on this same connection.
				conn.Open();
				var activeLoopIds = new List<int>();
				using (var cmdGetLoopIds = conn.CreateCommand())
				{
					cmdGetLoopIds.CommandType = CommandType.Text;
					cmdGetLoopIds.CommandText = @"SELECT Id, LoopType, Sequence from Loop";
					var reader = cmdGetLoopIds.ExecuteReader();
					while (reader.Read())
					{
						int loopId = reader.GetInt32(0);
						int loopType = reader.GetInt32(1);
						int sequence = reader.GetInt32(2);

						// Converts each database loop type into a Loop value and keeps the loop id
						// only when that loop is in activeLoops.
						switch (loopType)
						{
							case (int)LoopType.StartFinish:
								if (activeLoops.Contains(Loop.SF)) activeLoopIds.Add(loopId);
								break;
							case (int)LoopType.Sector:
								// Sector loops are matched by name, so Sequence 2 gives "S2" and
								// Loop.S2, while a sequence with no matching enum name, such as 4,
								// is never added.
								var loop = string.Format("S{0}", sequence);
								if (Enum.TryParse(loop, out Loop sectorLoop) && activeLoops.Contains(sectorLoop)) activeLoopIds.Add(loopId);
								break;
							case (int)LoopType.PitEntry:
								if (activeLoops.Contains(Loop.PIn)) activeLoopIds.Add(loopId);
								break;
							case (int)LoopType.PitExit:
								if (activeLoops.Contains(Loop.POut)) activeLoopIds.Add(loopId);
								break;
							default:
								break;
						}
					}
				}

				// Skipping rolling laps removes status 1 from the accepted passing statuses; the
				// photocell rows selected later are not filtered by status.
				var decoderStatuses = skipRollingLaps ? new[] { 2, 3, 4, 5, 6, 7 } : new[] { 1, 2, 3, 4, 5, 6, 7 };

				var sb = new System.Text.StringBuilder();
				// The _Variables row with Id 1 stores the earliest matching timestamp rounded down
				// to a whole thousand, for example 1234567 becomes 1234000, and every row's
				// ZRaceTime is measured from it. The inner "order by 1" picks the smaller of the
				// passing and photocell minimums.
				sb.AppendFormat(@"BEGIN; CREATE TEMP TABLE IF NOT EXISTS _Variables (Id int PRIMARY KEY, StartTimestamp BIGINT); INSERT OR REPLACE INTO _Variables select 1, (SELECT cast(MinTimestamp/1000 as int) * 1000 FROM (    SELECT min(Timestamp) as MinTimestamp from Passing p where SessionId = {0} and status in ({1}) and loopId in ({2}) ", raceNo, string.Join(",", decoderStatuses), string.Join(",", activeLoopIds));
				// Adds the earliest photocell input as a candidate start, so photocell events
				// before the first passing are kept; the candidate is ignored when rolling laps
				// are skipped.
				if (cellType != CellTypes.None && !skipRollingLaps)
					sb.AppendFormat(@"    UNION SELECT min(Timestamp) as MinTimestamp from AuxInput a where SessionId = {0} ", raceNo);
				// _Karts maps each non-archived kart to the transponder it had logged at or before
				// race start and keeps only positive numbers. In the select, carno prefers the
				// kart number over the competitor number, and transno prefers the Transponder
				// table id over the raw code. Source 127 is excluded, source 128 is labelled
				// 'man', and a zero passingNumber falls back to the row id.
				sb.AppendFormat(@") mints
     WHERE mints.MinTimestamp IS NOT NULL
     order by 1) as MinTimestamp; CREATE TEMP TABLE IF NOT EXISTS _Karts (Transponder int primary key, Kart varchar(10)); INSERT INTO _Karts 
     select (SELECT TransponderNumber FROM KartTransponderLog tl JOIN Session s on s.Id={0} where tl.KartId=k.Id AND tl.ChangeDate <= s.RaceStartTime order by tl.ChangeDate desc limit 1) as Tx, k.Number
     from Kart k
     WHERE k.Archived=0 AND (SELECT TransponderNumber FROM KartTransponderLog tl JOIN Session s on s.Id={0} where tl.KartId=k.Id AND tl.ChangeDate <= s.RaceStartTime order by tl.ChangeDate desc limit 1) > 0; select case
        when l.LoopType = 3 then 'SF'
        when l.LoopType = 4 then 'S' || cast(l.Sequence as char(1))
        when l.LoopType = 8 then 'PIn'
        when l.LoopType = 16 then 'POut'
   end as Loop,
   coalesce(k.Kart, c.Number) as carno,
   c.Name as firstname,
   coalesce(tx.id, p.Transponder) as transno,
   p.Transponder as LongCode,
   p.Timestamp - v.StartTimestamp as ZRaceTime,
   p.Hits as Hits,
   p.Signal as SigLevel,
   p.LapNumber as Lap,
   p.Status as Status,
   p.RaceCompetitorId as RaceCompetitorId,
   p.StatusFlags as StatusFlags,
   cls.Code as ClassCode,
   case when p.source == 128 then 'man' else 'tx' end src,
   p.time as PassingTime,
   case when p.passingNumber=0 then p.id else p.passingNumber end as passingNumber,
   0 as auxFlags
from Passing p
join _Variables v on v.Id=1
join Session s on s.Id = p.SessionId
left outer join RaceCompetitor rc on p.RaceCompetitorId = rc.id
left outer join EventCompetitor ec on ec.Id = rc.EventCompetitorId
left outer join Competitor c on c.Id = ec.CompetitorId
left outer join RaceClass cls on cls.Id = c.RaceClassId
left outer join Transponder tx on tx.LongNumber = p.Transponder and p.Transponder > 0
left outer join Loop l on l.id = p.LoopId
left outer join _Karts k on k.Transponder = p.Transponder and p.Transponder > 0
where s.Id = {0}
and p.Source <> 127
and p.Timestamp >= v.StartTimestamp
and p.loopId in ({2})
and p.Status in ({1}) ", raceNo, string.Join(",", decoderStatuses), string.Join(",", activeLoopIds));

				// The ORDER BY below covers the photocell union too.
				if (cellType != CellTypes.None)
				{
					// Photocell rows carry fixed blank or zero identity columns. Status is 2 when
					// the input is no earlier than 500 ms before the race start timestamp,
					// otherwise 1. UNION also removes exact duplicate rows.
					sb.AppendFormat(@"UNION select case
     when l.LoopType = 3 then 'SF'
     when l.LoopType = 4 then 'S' || cast(l.Sequence as char(1))
     when l.LoopType = 8 then 'PIn'
     when l.LoopType = 16 then 'POut'
  end as Loop,
     '' as carno,
     'Photocell' as firstname,
     0 as transno,
     0 as LongCode,
     a.Timestamp - v.StartTimestamp as ZRaceTime,
     0 as Hits,
     0 as SigLevel,
     0 as Lap,
     case when a.timestamp >= (s.racestarttimestamp-500) then 2 else 1 end as Status,
     0 as RaceCompetitorId,
     0 as StatusFlags,
    '' as ClassCode,
   'pc' as src,
   a.time as PassingTime,
   a.passingNumber as passingNumber,
   a.flags as auxFlags
from AuxInput a
join _Variables v on v.Id = 1
join Session s on s.Id = a.SessionId
left outer join Loop l on l.id = a.LoopId
where a.SessionId={0}
and a.Timestamp >= v.StartTimestamp
", raceNo);
				}
				// Dropping both temp tables in the same script lets the next call recreate them
				// empty; otherwise INSERT INTO _Karts would hit its primary key with the previous
				// call's rows.
				sb.Append("order by zracetime; DROP TABLE _Variables; DROP TABLE _Karts; END;");

				var cmd = sb.ToString();
				using (var da = new SQLiteDataAdapter(cmd, conn))
				{
					da.Fill(data);
				}
			}

			data.Columns.Add("ix", typeof(int));
			data.Columns.Add("SectorTime", typeof(TimeSpan));
			data.Columns.Add("RaceTime", typeof(TimeSpan));
			var lastPassingTimeForCompetitor = new Dictionary<int, TimeSpan>();

			foreach (DataRow dr in data.Rows)
			{
				// A competitor is keyed by RaceCompetitorId, or by LongCode when that is null or
				// 0; photocell rows have both at 0, so their SectorTime stays DBNull.
				var competitorId = dr["RaceCompetitorId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["RaceCompetitorId"]);
				if (competitorId == 0) competitorId = Convert.ToInt32(dr["LongCode"]);
				var raceTime = TimeSpan.FromMilliseconds(Convert.ToInt64(dr["ZRaceTime"]));
				dr["RaceTime"] = raceTime;
				if (competitorId > 0)
				{
					TimeSpan lastRaceTime;
					TimeSpan? lastTime = lastPassingTimeForCompetitor.TryGetValue(competitorId, out lastRaceTime) ? lastRaceTime : (TimeSpan?)null;
					// SectorTime is the time since the same competitor's previous row at any loop,
					// because rows arrive in race-time order. Passings at 30.0 s and 55.5 s give 0
					// and then 25.5 s.
					dr["SectorTime"] = !lastTime.HasValue ? TimeSpan.Zero : (raceTime - lastTime.Value);
					lastPassingTimeForCompetitor[competitorId] = raceTime;
				}

				if (numberOfSectors > 0)
				{
					// At most three split columns are ever added; numberOfSectors 2 adds Split1
					// and Split2, and each column is added once across all rows.
					if (numberOfSectors > 0 && !data.Columns.Contains("Split1")) data.Columns.Add("Split1", typeof(long));
					if (numberOfSectors > 1 && !data.Columns.Contains("Split2")) data.Columns.Add("Split2", typeof(long));
					if (numberOfSectors > 2 && !data.Columns.Contains("Split3")) data.Columns.Add("Split3", typeof(long));

					var driversWithCrossing = new HashSet<int>();
					var lastTimestamps = new Dictionary<int, long>();
					if (!driversWithCrossing.Contains(Convert.ToInt32(dr["transno"])))
					{
						lastTimestamps[Convert.ToInt32(dr["transno"])] = Convert.ToInt64(dr["zRaceTime"]);
						driversWithCrossing.Add(Convert.ToInt32(dr["transno"]));
					}
				}
			}

			return data;
		}

		public List<Event> GetEvents()
		{
			var list = new List<Event>();
			using (var conn = new SQLiteConnection(ConnectionString))
			{
				conn.Open();
				// Lists only events that have a session with Status above 1 and a start time.
				// StartTime is the time of day of the earliest such session, and the newest events
				// come first.
				var cmd = @"select e.Id, e.Name, e.Date, t.Name, min(s.RaceStartTime) as StartTime from Event e join Track t on t.Id = e.TrackId join Session s on s.eventId = e.id where s.Status > 1 and s.RaceStartTime IS NOT NULL group by e.Id, e.Name, e.Date, t.Name order by e.Date desc";
				using (var command = new SQLiteCommand())
				{
					command.CommandText = cmd;
					command.CommandType = CommandType.Text;
					command.Connection = conn;

					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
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
			}
			return list;
		}

		public List<Notification> GetNotifications(int raceNo)
		{
			var list = new List<Notification>();
			using (var conn = new SQLiteConnection(ConnectionString))
			{
				conn.Open();
				// RaceCompetitorNumber comes from the competitor reached through the race
				// competitor link and is null when any link is missing; CompetitorNumber is read
				// straight from the notification.
				var cmd = "SELECT dn.Id,dn.discriminator,dn.NotificationType,dn.RequestedTime,s.RaceStartTime,dn.NotificationMessage,c.Number,dn.CompetitorNumber,dn.IsCancelled " +
					  "from DriverNotification dn join Session s on s.id = dn.SessionId left outer join RaceCompetitor rc on rc.id = dn.RaceCompetitorId left outer join EventCompetitor ec on ec.id = rc.EventCompetitorId left outer join Competitor c on c.id = ec.CompetitorId " +
					  "where dn.SessionId=@raceNo";
				using (var command = new SQLiteCommand())
				{
					command.CommandText = cmd;
					command.CommandType = CommandType.Text;
					command.Connection = conn;
					command.Parameters.AddWithValue("@raceNo", raceNo);

					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							var item = new Notification()
							{
								Id = reader.GetInt32(0),
								discriminator = reader.GetString(1),
								NotificationType = (ObriNo.Core.Enums.DriverNotificationType)reader.GetInt32(2),
								RequestedTime = reader.GetDateTime(3),
								RaceStartTime = reader.GetDateTime(4),
								NotificationMessage = reader.IsDBNull(5) ? null : reader.GetString(5),
								RaceCompetitorNumber = reader.IsDBNull(6) ? null : reader.GetString(6),
								CompetitorNumber = reader.IsDBNull(7) ? null : reader.GetString(7),
								IsCancelled = !reader.IsDBNull(8) && reader.GetBoolean(8)
							};
							list.Add(item);
						}
					}
				}
			}
			return list;
		}

		public Dictionary<int, int> GetTransponderMap()
		{
			var data = new Dictionary<int, int>();
			using (var conn = new SQLiteConnection(ConnectionString))
			{
				conn.Open();
				// Maps the Transponder table Id to LongNumber; Dictionary.Add throws
				// ArgumentException if an Id appears twice.
				var cmd = "select Id, LongNumber  from Transponder order by Id";
				using (var command = new SQLiteCommand())
				{
					command.CommandText = cmd;
					command.CommandType = CommandType.Text;
					command.Connection = conn;

					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							data.Add(reader.GetInt32(0), reader.GetInt32(1));
						}
					}
				}
			}
			return data;
		}

		public IEnumerable<string> GetDatabases()
		{
			string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObriNo");
			// Searches the ObriNo folder under the user's application data recursively for every
			// file named timing.db3; DirectoryInfo.GetFiles throws DirectoryNotFoundException when
			// that folder does not exist.
			FileInfo[] files = new DirectoryInfo(folder).GetFiles("timing.db3", SearchOption.AllDirectories);
			return files.Select(db => db.FullName).ToList();
		}
	}
}
