/*
 * Debounces work for screens: each Delay call cancels the pending action and starts a fresh timer,
 * so when calls come closer together than the delay, only the last action runs.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using Caliburn.Micro;

namespace ObriNo.Scanning.Wpf.Infrastructure
{
    public class ScreenEx : Screen
    {
        private readonly SerialDisposable _delayDisposable = new SerialDisposable();

        public CancellationTokenSource CancellationToken { get; set; }

        protected void Delay(double millis, Action action, string token)
        {
            if(null != CancellationToken)
                CancellationToken.Cancel();

            CancellationToken = new CancellationTokenSource();

            // Kept local so the callback checks this call's source, not the one a later call
            // stores in the property.
            var cancellationToken = CancellationToken;
            // Assigning the SerialDisposable disposes the previous timer subscription as well.
            _delayDisposable.Disposable = Observable.Timer(TimeSpan.FromMilliseconds(millis))
                .Subscribe(x =>
                {
                    if(cancellationToken.IsCancellationRequested)
                        return;

                    action();
                });
        }
    }
}
