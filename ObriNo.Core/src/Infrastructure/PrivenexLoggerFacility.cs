/*
 * Windsor facility that, when initialized, adds the logger sub-resolver to the kernel so
 * components get their ILogger dependencies through it.
 */
using Castle.Core;
using Castle.MicroKernel;
using Castle.MicroKernel.Facilities;

namespace ObriNo.Core.Infrastructure
{
    public class PrivenexLoggerFacility : AbstractFacility
    {
        protected override void Init()
        {
            Kernel.Resolver.AddSubResolver(new PrivenexLoggerSubDependencyResolver());
        }
    }
}
