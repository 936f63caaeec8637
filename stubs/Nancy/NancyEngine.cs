// Stand-in for the Nancy web framework (not served here): the engine that handles one request:
// it takes the modules from the catalog, finds the route, runs the module's Before pipeline and
// the handler, and turns the handler's result (a response, a status code or a view) into the
// response.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nancy.ModelBinding;
using Nancy.Responses.Negotiation;

namespace Nancy
{
    public interface INancyEngine
    {
        Task<NancyContext> HandleRequest(Request request, CancellationToken cancellationToken);
    }

    public interface INancyModuleCatalog
    {
        /// <summary>The modules that serve this request.</summary>
        System.Collections.Generic.IEnumerable<INancyModule> GetAllModules(NancyContext context);
    }

    public interface IRootPathProvider
    {
        /// <summary>The folder that views and application-relative files are found under.</summary>
        string GetRootPath();
    }

    public class NancyEngine : INancyEngine
    {
        private readonly INancyModuleCatalog _catalog;
        private readonly IRootPathProvider _rootPathProvider;
        private readonly IModelBinderLocator _modelBinderLocator;

        public NancyEngine(INancyModuleCatalog catalog, IRootPathProvider rootPathProvider, IModelBinderLocator modelBinderLocator)
        {
            _catalog = catalog;
            _rootPathProvider = rootPathProvider;
            _modelBinderLocator = modelBinderLocator;
        }

        /// <summary>
        /// The modules are taken, and the route found, before this returns; the handler may
        /// finish later.
        /// </summary>
        public Task<NancyContext> HandleRequest(Request request, CancellationToken cancellationToken)
        {
            var context = new NancyContext
            {
                Request = request,
                RootPath = _rootPathProvider.GetRootPath(),
                ModelBinderLocator = _modelBinderLocator
            };

            foreach (var module in _catalog.GetAllModules(context).OfType<NancyModule>())
            {
                foreach (var route in module.Routes)
                {
                    // The first match in catalog and route order wins; Nancy instead scores every
                    // matching route and picks the best.
                    var parameters = route.Match(request.Method, request.Path);
                    if (parameters != null)
                    {
                        module.Context = context;
                        return Invoke(module, route, parameters, context, cancellationToken);
                    }
                }
            }

            context.Response = Response.Text(HttpStatusCode.NotFound, "text/plain; charset=utf-8", "Not found: " + request.Path);
            return Task.FromResult(context);
        }

        private static async Task<NancyContext> Invoke(NancyModule module, Route route, DynamicDictionary parameters, NancyContext context, CancellationToken cancellationToken)
        {
            try
            {
                foreach (var before in module.Before.Items)
                {
                    var early = before(context);
                    if (early != null)
                    {
                        context.Response = early;
                        return context;
                    }
                }

                object result = await route.Action(parameters, cancellationToken);
                context.Response = ToResponse(result, context);
            }
            catch (Exception e)
            {
                // Any exception, including a missing view, becomes a 500 carrying the exception
                // text; Nancy routes errors through its OnError pipeline instead.
                context.Response = Response.Text(HttpStatusCode.InternalServerError, "text/plain; charset=utf-8", e.ToString());
            }
            return context;
        }

        private static Response ToResponse(object result, NancyContext context)
        {
            switch (result)
            {
                case Response response:
                    return response;
                case HttpStatusCode statusCode:
                    return new Response { StatusCode = statusCode };
                case Negotiator negotiator:
                    // The view file is sent as raw HTML without a view engine; Nancy renders views
                    // and negotiates content.
                    var view = Path.Combine(context.RootPath, "Views", negotiator.ViewName + ".html");
                    if (!File.Exists(view))
                    {
                        throw new FileNotFoundException("No view " + negotiator.ViewName, view);
                    }
                    return Response.Text(HttpStatusCode.OK, "text/html; charset=utf-8", File.ReadAllText(view));
                default:
                    throw new InvalidOperationException("A route returned what is not a response: " + result);
            }
        }
    }
}
