/*
 * Receives one hit with class, car number, race number, lap time and race time.
 */
namespace TranxDecoderSimulator
{
	internal interface ITimingInterface
	{
		void hit(int txp, string raceClass, string carno, int raceNo, int laptime, int raceTime);
	}
}
