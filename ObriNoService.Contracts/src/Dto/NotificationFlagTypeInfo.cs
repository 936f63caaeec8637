/*
 * Notification kinds with fixed numbers that are neither contiguous nor in declaration order, and
 * none is zero. The values 21, 22, 24, 27, 28 and 35 to 39 are not used.
 */
namespace ObriNoService.Contracts.Dto
{
    public enum NotificationFlagTypeInfo : int
    {
        GreenFlag = 11,
        RedFlag = 12,
        FalseStart = 13,
        BlueFlag = 14,
        YellowFlag = 15,
        BattenburgFlag = 16,
        SlipperyFlag = 17,
        ChequeredFlag = 18,
        FinalLap = 19,
        StartLights = 23,
        RedLights = 25,
        FlashingYellow = 26,
        PoleDriverSlowDown = 29,
        SlowDown = 30,
        StayInFormation = 31,
        EnginesOff = 32,
        StartEngines = 33,
        CikMoveOver = 34,
        /// <summary>
        /// Listed near the end, but its value 20 falls between FinalLap (19) and StartLights (23).
        /// </summary>
        GeneralText = 20,
        FuelBayOpen = 40,
        FuelBayClosed = 41,
        NationalFlag = 42
    }
}
