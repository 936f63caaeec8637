/*
 * Selects the photocell kind; any value except None makes lap queries include photocell rows.
 */
namespace TranxDecoderSimulator
{
	public enum CellTypes
	{
		None,
		Decoder,
		REI2
	}
}
