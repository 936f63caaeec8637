using System;

namespace ObriNo.Core.Enums
{
    /// <summary>
    /// Flags of a recorded aux input: 2 is a chip detection, the higher bits name photocell channels
    /// 2 to 6; a row with none of them is channel 1.
    /// </summary>
    [Flags]
    public enum AuxInputFlag
    {
        ChipDetection = 2,
        Photocell2 = 4,
        Photocell3 = 8,
        Photocell4 = 16,
        Photocell5 = 32,
        Photocell6 = 64
    }
}
