/*
 * Contract for a simulated decoder. It covers enabling and disabling each loop, suspending,
 * reinstating and remapping transponders, and sending passings and auxiliary events. It also
 * exposes decoder time as a TimeSpan, a double or a long, and observable streams of sent and
 * received messages and suspension changes.
 */
using System;

namespace TranxDecoderSimulator.Decoder
{
	public interface IDecoder
	{
		Tuple<string, Loop> EnableStartFinish();
		void DisableStartFinish();
		Tuple<string, Loop> EnableS1();
		void DisableS1();
		Tuple<string, Loop> EnableS2();
		void DisableS2();
		Tuple<string, Loop> EnableS3();
		void DisableS3();
		Tuple<string, Loop> EnablePitIn();
		void DisablePitIn();
		Tuple<string, Loop> EnablePitOut();
		void DisablePitOut();
		void Suspend(int mappedTx);
		void Reinstate(int transponderId);
		void Hit(Loop loop, int txpNo);
		void SendPassing(Loop loop, int transponderNumber);
		/// <summary>
		/// The optional arguments allow a passing to override its CRC and to set low-battery, UTC
		/// and GPS-sync options.
		/// </summary>
		void SendPassing(Loop loop, int transponderNumber, short hits, int signal, double timestamp, ushort? crcOverride = null, bool lowBattery = false, bool utc = false, bool gpsSync = false);
		void SendAux(Loop loop, AuxChannel channel, long? timestamp = null);
		void UseGpsTime();
		TimeSpan CurrentTime { get; }
		double GetTimestamp();
		long GetTimestampAsLong();
		int NumberOfSectors { get; }
		IObservable<Tuple<Loop, string>> MessageSent { get; }
		IObservable<Tuple<Loop, string>> MessageReceived { get; }
		IObservable<Tuple<int, bool>> SuspendStateChanged { get; }
		bool IsGpsSynchronised { get; set; }
		bool LoopEnabled(Loop loop);
		void AddMapping(int mappedOldTx, int mappedNewTx);
		void RemoveMapping(int tx);
	}
}
