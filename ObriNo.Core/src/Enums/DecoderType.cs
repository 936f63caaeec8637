/*
 * Names the kinds of timing decoder in a single byte. Each member except None carries a
 * Description label for display. None, value 0, is the default and has no label.
 */
using System.ComponentModel;

namespace ObriNo.Core.Enums
{
    public enum DecoderType : byte
    {
        None = 0,

        [Description("AMB/MyLaps Tranx - Serial")]
        Tranx2Serial = 1,

        [Description("AMB/MyLaps Tranx - TCP/IP")]
        Tranx2TcpIp = 2,

        [Description("AMB/MyLaps Tranx 3 - TCP/IP")]
        Tranx3P3Tcp = 3,

        [Description("MyLaps X2")]
        X2 = 4,

        [Description("TAG/Chronelec V3 Serial")]
        ChronelecV3Serial = 5,

        [Description("TAG/Chronelec V3 UDP")]
        ChronelecV3Udp = 6,

        [Description("Lap Snapper")]
        LapSnapper = 7
    }
}
