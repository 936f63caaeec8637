// Stand-in for Castle Windsor's ASP.NET facility (Castle.Facilities.AspNet.SystemWeb, not served
// here): WebRequestScopeAccessor, which gives each ASP.NET request (HttpContext) its own Windsor
// lifetime scope, disposed when the request ends.
using System;
using System.Web;
using Castle.MicroKernel.Context;
using Castle.MicroKernel.Lifestyle.Scoped;

namespace Castle.Facilities.AspNet.SystemWeb
{
    public class WebRequestScopeAccessor : IScopeAccessor
    {
        private static readonly object ScopeKey = new object();

        public ILifetimeScope GetScope(CreationContext context)
        {
            var httpContext = HttpContext.Current;
            if (httpContext == null)
            {
                throw new InvalidOperationException("A per-web-request component can only be resolved inside an ASP.NET request.");
            }

            var scope = httpContext.Items[ScopeKey] as ILifetimeScope;
            if (scope == null)
            {
                scope = new DefaultLifetimeScope();
                httpContext.Items[ScopeKey] = scope;
                httpContext.DisposeOnPipelineCompleted(scope);
            }
            return scope;
        }

        /// <summary>
        /// Ends the scope of the current request, if there is one.
        /// </summary>
        public void Dispose()
        {
            var httpContext = HttpContext.Current;
            if (httpContext?.Items[ScopeKey] is ILifetimeScope scope)
            {
                httpContext.Items.Remove(ScopeKey);
                scope.Dispose();
            }
        }
    }
}
