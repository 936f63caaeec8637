/*
 * Gives numeric codes for enhanced protocol command types.
 */
namespace TranxDecoderSimulator.Decoder
{
	public enum EnhancedProtocolCommand
	{
		ResendRecord = 2,
		SetTime = 9,
		GetTime = 10,
		IdentifyBoard = 11,
		EchoText = 12,
		ResendPassing = 13,
		AskVersion = 33
	}
}
