/*
 * Byte codes for the device that reported a passing. Codes 0x0A to 0x15 have their decimal value
 * noted beside them. Simulator, Aux and Manual take 0x7E, 0x7F and 0x80, and no member is zero.
 */
namespace ObriNo.Core.Enums
{
    public enum PassingSource : byte
    {
        Tranx = 0x01,
        TranxP3 = 0x02,
        X2Tranx2 = 0x0A,       // 10
        X2 = 0x0B,
        X2CarBike = 0x0C,      // 12
        X2ProChip = 0x0D,      // 13
        X2Mx = 0x0E,           // 14
        X2BikeDp = 0x0F,       // 15
        X2RentalKart = 0x10,   // 16
        X2Kart = 0x11,         // 17
        X2TranxPro = 0x12,     // 18
        X2ProChipFlex = 0x13,  // 19
        Chronelec = 0x14,      // 20
        LapSnapper = 0x15,     // 21
        Simulator = 0x7E,
        Aux = 0x7F,
        Manual = 0x80
    }
}
