// Stand-in for the online management system (OMS) that the scanning app imports events from and
// uploads tyre registrations to: the in-memory store behind the HTTP stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace OmsServer
{
    /// <summary>
    /// One account's events (with their classes and entries) and tyre registrations, plus the tyre
    /// registrations of other clubs, all as the JSON they are served and received in. Seeded from
    /// a JSON file; every member locks the store.
    /// </summary>
    public class OmsStore
    {
        private readonly object _lock = new object();
        private readonly JObject _seed;
        private readonly Dictionary<string, JObject> _registrations;

        public OmsStore(string json)
        {
            _seed = JObject.Parse(json);
            Token = (string)_seed["token"];
            _registrations = ((JArray)_seed["tyre_registrations"] ?? new JArray())
                .Cast<JObject>()
                .ToDictionary(r => Key(r["tyre_history_id"]));
        }

        public static OmsStore FromFile(string path)
        {
            return new OmsStore(File.ReadAllText(path));
        }

        public string Token { get; }

        /// <summary>
        /// The account's events as seeded, each with "venue" {id, name} and "event_entries".
        /// Changes made here are what later requests see.
        /// </summary>
        public JArray Events => (JArray)_seed["events"];

        private static string Key(JToken id)
        {
            return ((string)id ?? "").ToLowerInvariant();
        }

        /// <summary>
        /// The stored registration with this id, or null.
        /// </summary>
        public JObject Registration(Guid id)
        {
            lock (_lock)
            {
                return _registrations.TryGetValue(Key(id.ToString()), out var r) ? (JObject)r.DeepClone() : null;
            }
        }

        /// <summary>
        /// GET events.json: the account's events dated from..to (both days included).
        /// </summary>
        public JArray FindEvents(DateTime from, DateTime to)
        {
            lock (_lock)
            {
                return new JArray(Events.Cast<JObject>()
                    .Where(e => Date(e) >= from.Date && Date(e) <= to.Date)
                    .Select(e => new JObject
                    {
                        ["id"] = e["id"],
                        ["account_id"] = e["account_id"],
                        ["name"] = e["name"],
                        ["date"] = e["date"],
                        ["start_time"] = e["start_time"],
                        ["venue"] = e["venue"]
                    }));
            }
        }

        /// <summary>
        /// GET events/{id}: the event with its entries, the account's tyre registrations and the
        /// events they were registered at; null for an unknown event.
        /// </summary>
        public JObject EventDetails(int id)
        {
            lock (_lock)
            {
                var evt = Events.Cast<JObject>().FirstOrDefault(e => (int)e["id"] == id);
                if (evt == null)
                {
                    return null;
                }
                var tyres = _registrations.Values.Select(r => (JObject)r.DeepClone()).ToList();
                var eventIds = new HashSet<int>(tyres.Select(t => (int?)t["tms_event_id"] ?? 0));
                return new JObject
                {
                    ["event"] = Details(evt, true),
                    ["events"] = new JArray(Events.Cast<JObject>().Where(e => eventIds.Contains((int)e["id"])).Select(e => Details(e, false))),
                    ["tyres"] = new JArray(tyres)
                };
            }
        }

        /// <summary>
        /// GET tyre_registrations: the tyres registered at other clubs, with their events.
        /// </summary>
        public JObject OtherClubsTyres()
        {
            lock (_lock)
            {
                var other = (JObject)_seed["other_clubs"] ?? new JObject();
                return new JObject
                {
                    ["events"] = other["events"]?.DeepClone() ?? new JArray(),
                    ["tyres"] = other["tyres"]?.DeepClone() ?? new JArray()
                };
            }
        }

        /// <summary>
        /// POST: stores the registration under its tyre_history_id, replacing any held.
        /// </summary>
        public JObject Upsert(JObject registration)
        {
            lock (_lock)
            {
                _registrations[Key(registration["tyre_history_id"])] = registration;
                return (JObject)registration.DeepClone();
            }
        }

        /// <summary>
        /// PUT: merges the fields sent into the held registration; null when none is held.
        /// </summary>
        public JObject Update(string id, JObject changes)
        {
            lock (_lock)
            {
                if (!_registrations.TryGetValue(Key(id), out var registration))
                {
                    return null;
                }
                registration.Merge(changes, new JsonMergeSettings { MergeNullValueHandling = MergeNullValueHandling.Merge });
                return (JObject)registration.DeepClone();
            }
        }

        /// <summary>
        /// DELETE: false when no registration is held under the id.
        /// </summary>
        public bool Delete(string id)
        {
            lock (_lock)
            {
                return _registrations.Remove(Key(id));
            }
        }

        private static DateTime Date(JObject evt)
        {
            return DateTime.Parse((string)evt["date"], CultureInfo.InvariantCulture).Date;
        }

        private static JObject Details(JObject evt, bool withEntries)
        {
            var details = new JObject
            {
                ["id"] = evt["id"],
                ["account_id"] = evt["account_id"],
                ["oms_event_id"] = evt["oms_event_id"],
                ["name"] = evt["name"],
                ["date"] = evt["date"],
                ["venue_name"] = evt["venue"]?["name"]
            };
            if (withEntries)
            {
                details["event_entries"] = evt["event_entries"]?.DeepClone() ?? new JArray();
            }
            return details;
        }
    }
}
