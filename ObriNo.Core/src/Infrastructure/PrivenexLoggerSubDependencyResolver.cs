/*
 * Supplies each ILogger dependency Windsor asks for with a log4net-backed logger. The logger is
 * named after the component's implementation type, unless the resolve call passed a "loggerName"
 * argument, which then names it instead.
 */
using ObriNo.Core.Infrastructure.Logging;
using Castle.Core;
using Castle.MicroKernel;
using Castle.MicroKernel.Context;

namespace ObriNo.Core.Infrastructure
{
    public class PrivenexLoggerSubDependencyResolver : ISubDependencyResolver
    {
        public bool CanResolve(CreationContext context, ISubDependencyResolver contextHandlerResolver, ComponentModel model, DependencyModel dependency)
        {
            // Matching is on the dependency's type alone, so any constructor parameter or property
            // of that type qualifies, whatever its name.
            return dependency.TargetItemType == typeof(ILogger);
        }

        public object Resolve(CreationContext context, ISubDependencyResolver contextHandlerResolver, ComponentModel model, DependencyModel dependency)
        {
            return Log4NetLogger.LoggerFor(context.HasAdditionalArguments && context.AdditionalArguments.Contains("loggerName") ? (string)context.AdditionalArguments["loggerName"] : model.Implementation.FullName);
        }
    }
}
