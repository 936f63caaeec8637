/*
 * Lists the messages, flags and light states that can be sent to a driver, each under a fixed
 * integer value. Members with a Description attribute carry a readable label; the others, such as
 * GeneralText, Logo and the light states, carry none. None is zero, so an unset value reads as no
 * notification.
 */
using System;
using System.ComponentModel;

namespace ObriNo.Core.Enums
{
    /// <summary>
    /// Driver notification kinds. Values are not in declaration order (36 and 37 come before 29),
    /// so treat each number as fixed and pick new values above the highest in use, 53.
    /// </summary>
    public enum DriverNotificationType
    {
        None = 0,

        [Description("Warning - Cones")]
        ConeWarning = 1,

        [Description("Warning - Kerbs")]
        KerbWarning = 2,

        [Description("Warning - Contact")]
        ContactWarning = 3,

        [Description("Warning - Warning")]
        GeneralWarning = 4,

        [Description("Black Flag")]
        BlackFlag = 5,

        [Description("Cone Penalty")]
        ConePenalty = 6,

        [Description("Kerb Penalty")]
        KerbPenalty = 7,

        [Description("Contact Penalty")]
        ContactPenalty = 8,

        [Description("Penalty")]
        GeneralPenalty = 9,

        [Description("Mechanical")]
        Mechanical = 10,

        [Description("Green Flag")]
        GreenFlag = 11,

        [Description("Red flag")]
        RedFlag = 12,

        [Description("False start")]
        FalseStart = 13,

        [Description("Blue Flag")]
        BlueFlag = 14,

        [Description("Yellow")]
        YellowFlag = 15,

        /// <summary>
        /// The member name and its label differ. Code matches on the member, while display text
        /// comes from the label.
        /// </summary>
        [Description("Full course yellow")]
        BattenburgFlag = 16,

        [Description("Slippery")]
        SlipperyFlag = 17,

        [Description("Race end")]
        ChequeredFlag = 18,

        [Description("Final Lap")]
        FinalLap = 19,

        /// <summary>
        /// GeneralText through RedLights carry no Description attribute, so any label lookup has to
        /// cope with the attribute being absent.
        /// </summary>
        GeneralText = 20,

        TimeAndTemp = 21,

        Logo = 22,

        StartLights = 23,

        FormationLights = 24,

        RedLights = 25,

        /// <summary>
        /// FlashingYellow (26) has the same "Yellow" label as YellowFlag (15). A label alone cannot
        /// tell the two apart, so compare the enum values instead.
        /// </summary>
        [Description("Yellow")]
        FlashingYellow = 26,

        [Description("Knob")]
        Knob = 27,

        [Description("Visor")]
        Visor = 28,

        /// <summary>
        /// Enum.GetValues returns members sorted by value, so DriveThrough and TrackLimitsWarning
        /// are listed after UnderInvestigation (35), not where they appear here.
        /// </summary>
        [Description("Drive through")]
        DriveThrough = 36,

        [Description("Warning - Track limits")]
        TrackLimitsWarning = 37,

        PoleDriverSlowDown = 29,

        SlowDown = 30,

        StayInFormation = 31,

        EnginesOff = 32,

        StartEngines = 33,

        CikMoveOver = 34,

        UnderInvestigation = 35,

        /// <summary>
        /// Blocking has a warning label but sits apart from the warning block at values 1 to 4.
        /// </summary>
        [Description("Warning - Blocking")]
        Blocking = 38,

        CalmDown = 39,

        [Description("Fuel bay open")]
        FuelBayOpen = 40,

        [Description("Fuel bay closed")]
        FuelBayClosed = 41,

        [Description("National flag")]
        NationalFlag = 42,

        [Description("No further action")]
        NoFurtherAction = 43,

        /// <summary>
        /// Pedals, Weaving, Abc, Service, Message and Incident have no Description label.
        /// </summary>
        Pedals = 44,
        Weaving = 45,

        [Description("Come in")]
        ComeIn = 46,
        Abc = 47,

        [Description("Warning - Flags")]
        FlagsWarning = 48,
        Service = 49,

        [Description("No Bumping")]
        NoBumping = 50,

        [Description("Warning - OTY")]
        OtyWarning = 51,

        Message = 52,

        Incident = 53
    }
}
