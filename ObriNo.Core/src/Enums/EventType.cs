/*
 * Event formats, each labelled with a two-letter code in Description. Standard, General and
 * CompositeImported all use "ST", so the code cannot be mapped back to a single type.
 */
using System.ComponentModel;

namespace ObriNo.Core.Enums
{
    public enum EventType
    {
        [Description("ST")]
        Standard = 0,

        [Description("AD")]
        ArriveAndDrive = 1,

        [Description("EN")]
        Endurance = 2,

        [Description("GP")]
        GrandPrix = 3,

        [Description("ST")]
        General = 4,

        [Description("ST")]
        CompositeImported = 5,

        [Description("MG")]
        Composite = 6
    }
}
