/*
 * Numbers the auxiliary inputs: two photocells, sync and manual.
 */
namespace TranxDecoderSimulator.Decoder
{
	public enum AuxChannel
	{
		Photocell1 = 0,
		Photocell2 = 1,
		Sync = 2,
		Manual = 3
	}
}
