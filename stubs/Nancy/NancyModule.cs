// Stand-in for the Nancy web framework (1.x style, not served here): the module, its route
// tables, the Before pipeline and the view renderer, as the scanning app's web modules call them.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Nancy.Responses.Negotiation;

namespace Nancy
{
    public interface INancyModule
    {
    }

    /// <summary>
    /// Routes are set in the constructor with Get[path] and Post[path] (async with a second
    /// argument true); a path is relative to the module path, and "{name}" or "{name:int}"
    /// captures a segment, read from the handler's argument as x.name.
    /// </summary>
    public abstract class NancyModule : INancyModule
    {
        protected NancyModule()
            : this(string.Empty)
        {
        }

        protected NancyModule(string modulePath)
        {
            ModulePath = modulePath ?? string.Empty;
            Get = new RouteBuilder("GET", this);
            Post = new RouteBuilder("POST", this);
            View = new ViewRenderer();
            Before = new BeforePipeline();
            Response = new ResponseFormatter(this);
        }

        public string ModulePath { get; }

        public RouteBuilder Get { get; }

        public RouteBuilder Post { get; }

        public BeforePipeline Before { get; }

        public ViewRenderer View { get; }

        /// <summary>
        /// Set by the engine before the module's Before pipeline and route run.
        /// </summary>
        public NancyContext Context { get; set; }

        public Request Request => Context?.Request;

        public IResponseFormatter Response { get; }

        internal List<Route> Routes { get; } = new List<Route>();
    }

    public class RouteBuilder
    {
        private readonly string _method;
        private readonly NancyModule _module;

        public RouteBuilder(string method, NancyModule module)
        {
            _method = method;
            _module = module;
        }

        public Func<dynamic, dynamic> this[string path]
        {
            set { Add(path, (parameters, ct) => Task.FromResult<dynamic>(value(parameters))); }
        }

        public Func<dynamic, CancellationToken, Task<dynamic>> this[string path, bool runAsync]
        {
            set { Add(path, value); }
        }

        private void Add(string path, Func<dynamic, CancellationToken, Task<dynamic>> action)
        {
            _module.Routes.Add(new Route(_method, _module.ModulePath, path, action));
        }
    }

    /// <summary>
    /// Each item runs before the route; the first one that returns a response ends the request
    /// with it, null goes on.
    /// </summary>
    public class BeforePipeline
    {
        internal List<Func<NancyContext, Response>> Items { get; } = new List<Func<NancyContext, Response>>();

        public void AddItemToEndOfPipeline(Func<NancyContext, Response> item)
        {
            Items.Add(item);
        }
    }

    public class ViewRenderer
    {
        /// <summary>
        /// The engine renders the view "Views/{viewName}.html" under the root path; the model is not used.
        /// </summary>
        public Negotiator this[string viewName, dynamic model] => new Negotiator(viewName);
    }
}

namespace Nancy.Responses.Negotiation
{
    public class Negotiator
    {
        public Negotiator(string viewName)
        {
            ViewName = viewName;
        }

        public string ViewName { get; }
    }
}
