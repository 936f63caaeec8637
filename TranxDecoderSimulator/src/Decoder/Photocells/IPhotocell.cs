/*
 * Disposable photocell that can be started and stopped, sends events for a loop and publishes the
 * messages it sends.
 */
using System;

namespace TranxDecoderSimulator.Decoder.Photocells
{
	public interface IPhotocell : IDisposable
	{
		IObservable<string> MessageSent { get; }
		void Send(Loop loop, long timestamp, int type);
		void Start(long timestamp);
		void Stop();
	}
}
