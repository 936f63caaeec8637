using System;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

namespace TranxDecoderSimulator.Extensions
{
    public static class ObservableTaskExtensions
    {
        /// <summary>
        /// Subscribes at once and completes with the first value, or faults with the source's
        /// error (a Timeout's TimeoutException, say).
        /// </summary>
        public static Task<T> AwaitFirst<T>(this IObservable<T> source)
        {
            return source.FirstAsync().ToTask();
        }
    }
}
