using Castle.DynamicProxy;
using Castle.MicroKernel.Lifestyle;
using Castle.Windsor;

namespace ObriNo.Scanning.Wpf.Web.Bootstrappers.Windsor
{
    /// <summary>
    /// Gives each request handled outside an HttpContext its own Windsor scope, so scoped
    /// components last for that request only.
    /// </summary>
    public class NancyRequestScopeInterceptor : IInterceptor
    {
        private readonly IWindsorContainer container;

        public NancyRequestScopeInterceptor(IWindsorContainer container)
        {
            this.container = container;
        }

        public void Intercept(IInvocation invocation)
        {
            // Other engine members pass straight through without a scope.
            if (invocation.Method.Name != "HandleRequest")
            {
                invocation.Proceed();
                return;
            }

            // In some cases this method will be invoked from whitin an http context.
            // In this case, Lifetime Scope Accessor should be bypassed.
            if (System.Web.HttpContext.Current != null)
            {
                invocation.Proceed();
                return;
            }

            // Disposing the scope releases the scoped components resolved during the request.
            using (container.BeginScope())
            {
                invocation.Proceed();
            }
        }
    }
}
