/*
 * Maps Chronelec channel codes to loops, with display descriptions held in Description attributes.
 */
using System.ComponentModel;

namespace TranxDecoderSimulator.Decoder
{
	public enum ChronelecChannel
	{
		[Description("Start/Finish")] STA = 0,
		[Description("Pit in")] B01 = 1,
		[Description("Pit out")] B02 = 2,
		[Description("IM1")] B03 = 3,
		[Description("IM2")] B04 = 4,
		[Description("CELL")] CEL = 5,
	}
}
