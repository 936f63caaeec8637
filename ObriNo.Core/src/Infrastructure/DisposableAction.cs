/*
 * Runs a given callback when disposed, so a using block can end with it; every Dispose call runs
 * it again.
 */
using System;

namespace ObriNo.Core.Infrastructure
{
    public class DisposableAction : IDisposable
    {
        private Action _action;

        public DisposableAction(Action action)
        {
            _action = action;
        }

        public void Dispose()
        {
            _action();
        }
    }
}
