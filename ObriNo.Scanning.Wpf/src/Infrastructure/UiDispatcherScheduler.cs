using System.Reactive.Concurrency;
using System.Windows;

namespace ObriNo.Scanning.Wpf.Infrastructure
{
    /// <summary>
    /// Rx's WPF dispatcher scheduler on the application's dispatcher.
    /// </summary>
    public class UiDispatcherScheduler : DispatcherScheduler, IDispatcherScheduler
    {
        public UiDispatcherScheduler()
            : base(Application.Current.Dispatcher)
        {
        }
    }
}
