/*
 * Global access point that holds a factory. Current calls the factory on every read, and returns
 * null until SetCurrentServiceLocator replaces the default.
 */
using System;

namespace ObriNo.Core.Infrastructure
{
    public static class ServiceLocator
    {
        private static Func<IServiceLocator> _func = () => null;

        public static void SetCurrentServiceLocator(Func<IServiceLocator> func)
        {
            _func = func;
        }

        public static IServiceLocator Current => _func();
    }
}
