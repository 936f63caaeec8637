/*
 * Tells Windsor to proxy any component whose implementation implements INancyEngine with
 * NancyRequestScopeInterceptor.
 */
using System.Linq;
using Castle.Core;
using Castle.MicroKernel.Proxy;
using Nancy;

namespace ObriNo.Scanning.Wpf.Web.Bootstrappers.Windsor
{
    public class NancyRequestScopeInterceptorSelector : IModelInterceptorsSelector
    {
        public bool HasInterceptors(ComponentModel model)
        {
            return model.Implementation.GetInterfaces().Any(x => x == typeof(INancyEngine));
        }

        public InterceptorReference[] SelectInterceptors(ComponentModel model, InterceptorReference[] interceptors)
        {
            // Returns a fresh array and ignores the passed-in interceptors, so any others chosen
            // for that component are dropped.
            return new[]
            {
               InterceptorReference.ForType<NancyRequestScopeInterceptor>(),
            };
        }
    }
}
