#region

using System.Collections.Generic;
using ObriNo.Scanning.Wpf.Models;

#endregion

namespace ObriNo.Scanning.Wpf.Service.Contracts
{
    public class EventInfo
    {
        public int EventId { get; set; }

        public int AccountId { get; set; }

        /// <summary>
        ///     Event Id of the event in the TMS SQL system - this is used to lookup tyre detail in TMS.
        /// </summary>
        public int TmsEventId { get; set; }

        public string EventName { get; set; }
        public System.DateTime EventDate { get; set; }
        public string EventVenue { get; set; }
        public bool IsCurrentEvent { get; set; }
        public EventState State { get; set; }

        /// <summary>
        /// Tyre limits per class; the key type is string, matching the ClassCode strings used
        /// elsewhere.
        /// </summary>
        public Dictionary<string, ClassTyreLimitsInfo> ClassTyreLimits { get; set; }
    }
}
