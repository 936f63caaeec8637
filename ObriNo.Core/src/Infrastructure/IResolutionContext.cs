/*
 * A disposable scope that resolves services by type, with or without arguments, and releases the
 * objects it resolved.
 */
using System;
namespace ObriNo.Core.Infrastructure
{
    public interface IResolutionContext : IDisposable
    {
        TService Resolve<TService>();

        object Resolve(Type serviceType);

        TService Resolve<TService>(object args);

        void Release(Object obj);
    }
}
