using System.Web;
using Castle.Facilities.AspNet.SystemWeb;
using Castle.MicroKernel.Context;
using Castle.MicroKernel.Lifestyle;
using Castle.MicroKernel.Lifestyle.Scoped;

namespace ObriNo.Scanning.Wpf.Web.Bootstrappers.Windsor
{
    /// <summary>
    ///     Custom ILifestyleScopeAccessor/IScopeAccessor implementation for Castle Windsor that handles resolution
    ///     of top level components inside and outside an HTTP request context. This is critical to allow scoped
    ///     Nancy services to be in external static delegates such as BeforeRequest and AfterRequest.
    /// </summary>
    public class NancyPerWebRequestScopeAccessor : IScopeAccessor
    {
        /// <summary>
        ///     Instance of the original, standard scope accessor
        /// </summary>
        private readonly WebRequestScopeAccessor _webScopeAccessor;

        /// <summary>
        /// Serves scopes begun with container.BeginScope when no HttpContext exists.
        /// </summary>
        private readonly LifetimeScopeAccessor _defaultScopeAccessor;

        /// <summary>
        ///     Primary constructor to initialize the web request and default scope accessors
        /// </summary>
        public NancyPerWebRequestScopeAccessor()
        {
            _webScopeAccessor = new WebRequestScopeAccessor();
            _defaultScopeAccessor = new LifetimeScopeAccessor();
        }

        /// <summary>
        ///     Called by the IoC container to dispose our scope accessor instance
        /// </summary>
        public void Dispose()
        {
            // Uses the same HttpContext test as GetScope, so only the accessor for the current
            // context is disposed.
            if (HttpContext.Current == null)
            {
                _defaultScopeAccessor.Dispose();
            }
            else
            {
                _webScopeAccessor.Dispose();
            }
        }

        /// <summary>
        ///     Returns the scope of the web request accessor inside an HTTP context,
        ///     otherwise the scope of the default accessor
        /// </summary>
        /// <param name="context">Context of the IoC container</param>
        /// <returns>Scope in the current context or webrequest</returns>
        public ILifetimeScope GetScope(CreationContext context)
        {
            // Outside a request, a scoped component resolves only inside a scope begun by
            // BeginScope; with none begun, Windsor throws.
            if (HttpContext.Current != null)
            {
                return _webScopeAccessor.GetScope(context);
            }
            return _defaultScopeAccessor.GetScope(context);
        }
    }
}
