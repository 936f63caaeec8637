using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ObriNo.Core
{
    /// <summary>
    /// One bus for the whole program; it needs no dispatcher, and sends from several threads are
    /// serialised.
    /// </summary>
    public class Messenger : IMessenger
    {
        private readonly ISubject<object> _bus = Subject.Synchronize(new Subject<object>());

        public void Send<T>(T message)
        {
            _bus.OnNext(message);
        }

        public IObservable<T> Register<T>()
        {
            return _bus.OfType<T>();
        }
    }
}
