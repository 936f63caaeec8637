/*
 * Names the timing loops; GetLaps parses sector names such as "S2" into these values.
 */
namespace TranxDecoderSimulator.Decoder
{
	public enum Loop
	{
		SF = 0,
		S1 = 1,
		S2 = 2,
		S3 = 3,
		PIn = 4,
		POut = 5,
		CELL = 6
	}
}
