using System;

namespace ObriNo.Core
{
    /// <summary>
    /// An in-process message bus: every message sent reaches every observer registered for its
    /// type, on the sending thread.
    /// </summary>
    public interface IMessenger
    {
        void Send<T>(T message);

        IObservable<T> Register<T>();
    }
}
