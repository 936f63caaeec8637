/*
 * Contract for reading races, entrants, laps, events, driver notifications and transponder
 * mappings from a timing database, with DatabaseName and EventId as settable state that
 * implementations can use to choose what to read.
 */
using System.Collections.Generic;
using System.Data;
using TranxDecoderSimulator.Decoder;

namespace TranxDecoderSimulator.DataProviders
{
	public interface IDataProvider
	{
		DataTable GetRaces();
		DataView GetEntrants();
		DataTable GetLaps(int raceNo, int numberOfSectors, bool skipRollingLaps, CellTypes cellType, HashSet<Loop> activeLoops);
		IEnumerable<string> GetDatabases();
		List<Event> GetEvents();
		Dictionary<int, int> GetTransponderMap();
		string DatabaseName { get; set; }
		int EventId { get; set; }
		List<Notification> GetNotifications(int raceNo);
	}
}
