/*
 * Bit flags for where a lap came from. Each device value ORs in the Transponder bit, so MyLapsX2
 * is 0x0800 | 0x0001 = 0x0801 and HasFlag(Transponder) is true for it.
 */
using System;

namespace ObriNo.Core.Enums
{
    [Flags]
    public enum LapSource
    {
        Unknown = 0x0,
        Transponder = 0x0001,
        Photocell = 0x0002,
        Manual = 0x0004,
        MyLapsTranx = 0x0400 | Transponder,
        MyLapsX2 = 0x0800 | Transponder,
        Chronelec = 0x1000 | Transponder,
        Simulator = 0x2000 | Transponder,
        LapSnapper = 0x4000 | Transponder
    }
}
