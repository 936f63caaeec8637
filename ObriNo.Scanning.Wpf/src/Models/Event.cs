/*
 * One event as a PetaPoco row: each property maps to the column of its own name, except State,
 * which the Column attribute maps to EventState.
 */
using System;
using PetaPoco;

namespace ObriNo.Scanning.Wpf.Models
{
    public class Event
    {
        public int EventId { get; set; }
        public int AccountId { get; set; }
        public int TmsEventId { get; set; }
        public string EventName { get; set; }
        public DateTime EventDate { get; set; }
        public string EventVenue { get; set; }
        public bool IsCurrentEvent { get; set; }
        public bool WasImported { get; set; }
        [Column("EventState")]
        public EventState State { get; set; }
    }
}
