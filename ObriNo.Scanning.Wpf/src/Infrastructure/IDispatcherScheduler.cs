using System.Reactive.Concurrency;

namespace ObriNo.Scanning.Wpf.Infrastructure
{
    /// <summary>
    /// The scheduler that runs work on the UI's dispatcher (ObserveOn before touching bound state).
    /// </summary>
    public interface IDispatcherScheduler : IScheduler
    {
    }
}
