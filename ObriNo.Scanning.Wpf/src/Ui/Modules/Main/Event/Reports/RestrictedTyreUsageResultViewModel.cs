/*
 * One row of the restricted-tyre table: a name, a member mark, and tyre text for each event looked
 * up by event id.
 */
using System.Collections.Generic;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event.Reports
{
    public class RestrictedTyreUsageResultViewModel
    {
        public string Name { get; set; }

        public string IsMember { get; set; }

        public EventTyresViewModel EventTyres { get; set; }
    }

    public class EventTyresViewModel
    {
        /// <summary>
        /// An unknown event id gives an empty string instead of throwing.
        /// </summary>
        public string this[int eventId] => RoundItems.TryGetValue(eventId, out string value) ? value : "";

        public Dictionary<int, string> RoundItems { get; set; }
    }
}
