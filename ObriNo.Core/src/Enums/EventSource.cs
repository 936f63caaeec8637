/*
 * Names where an event record came from, with short display labels in Description. None, zero,
 * marks no known source and has no label.
 */
using System.ComponentModel;

namespace ObriNo.Core.Enums
{
    public enum EventSource
    {
        None = 0,

        [Description("OMS")]
        PrivenexOms = 1,

        [Description("Circuit System")]
        CircuitSystem = 2,

        [Description("AMS")]
        PrivenexAms = 3,

        [Description("BP Events")]
        BpEvents = 4,

        [Description("Book Now")]
        BookNow = 5
    }
}
