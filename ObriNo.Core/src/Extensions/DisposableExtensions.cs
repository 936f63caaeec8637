using System;

namespace ObriNo.Core.Extensions
{
    public static class DisposableExtensions
    {
        /// <summary>
        /// Disposes the object if there is one.
        /// </summary>
        public static void SafeDispose(this IDisposable disposable)
        {
            disposable?.Dispose();
        }
    }
}
