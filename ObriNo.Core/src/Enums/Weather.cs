/*
 * Weather conditions, with labels on some members; Overcast, Showers and Snow have none. NotSet,
 * zero, is the default.
 */
using System.ComponentModel;

namespace ObriNo.Core.Enums
{
    public enum Weather
    {
        [Description("Not set")]
        NotSet = 0,

        [Description("Sunny")]
        Sun = 1,

        [Description("Light cloud")]
        LightCloud = 2,

        Overcast = 3,
        Showers = 4,

        [Description("Raining")]
        Rain = 5,

        Snow = 6
    }
}
