/*
 * Bit flags for loop roles. StartFinish is 0x0003, with both the Start and Finish bits set; no
 * member is zero.
 */
using System;
namespace ObriNo.Core.Enums
{
    [Flags]
    public enum LoopType
    {
        Start = 0x0001,
        Finish = 0x0002,
        StartFinish = Start | Finish,
        Sector = 0x0004,
        PitEntry = 0x0008,
        PitExit = 0x0010,
        AssignmentOnly = 0x0020
    }
}
