// Stand-in for the Nancy web framework's self-host (Nancy.Hosting.Self, not served here): serves
// the bootstrapper's engine over HttpListener at the given base address (a localhost one on every address).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Nancy.Bootstrapper;

namespace Nancy.Bootstrapper
{
    public interface INancyBootstrapper
    {
        INancyEngine GetEngine();
    }
}

namespace Nancy.Hosting.Self
{
    public class NancyHost
    {
        private readonly INancyBootstrapper _bootstrapper;
        private readonly Uri _baseUri;
        private HttpListener _listener;
        private INancyEngine _engine;

        public NancyHost(INancyBootstrapper bootstrapper, Uri baseUri)
        {
            _bootstrapper = bootstrapper;
            _baseUri = baseUri;
        }

        public void Start()
        {
            // Unlike Nancy's own self-host, which calls the bootstrapper's Initialise and then
            // takes the engine in its constructor, this stub only takes the engine, and does so
            // when Start is called.
            _engine = _bootstrapper.GetEngine();
            _listener = new HttpListener();
            // A localhost base address is served on every address of this machine (http://+:PORT/), as Nancy's
            // default host configuration does.
            var prefix = _baseUri.Host == "localhost" ? $"{_baseUri.Scheme}://+:{_baseUri.Port}{_baseUri.AbsolutePath}" : _baseUri.ToString();
            _listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
            _listener.Start();
            var listener = _listener;
            Task.Run(() => Listen(listener));
        }

        public void Stop()
        {
            _listener?.Close();
            _listener = null;
        }

        private async Task Listen(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Process(context));
            }
        }

        private async Task Process(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var request = context.Request;
                var headers = request.Headers.AllKeys.ToDictionary(k => k, k => (IEnumerable<string>)request.Headers.GetValues(k));
                var nancyRequest = new Request(request.HttpMethod, RelativePath(request.Url), request.Url.Query, headers, request.InputStream);

                var nancyResponse = (await _engine.HandleRequest(nancyRequest, CancellationToken.None)).Response;

                response.StatusCode = (int)nancyResponse.StatusCode;
                response.ContentType = nancyResponse.ContentType;
                // Only the status code, content type and body reach the listener response here;
                // Nancy's self-host also copies the Nancy response's headers and cookies.
                nancyResponse.Contents(response.OutputStream);
            }
            catch (Exception)
            {
                response.StatusCode = (int)HttpStatusCode.InternalServerError;
            }
            finally
            {
                response.Close();
            }
        }

        /// <summary>The request's path below the base address.</summary>
        private string RelativePath(Uri url)
        {
            var path = Uri.UnescapeDataString(url.AbsolutePath);
            var basePath = _baseUri.AbsolutePath.TrimEnd('/');
            return basePath.Length > 0 && path.StartsWith(basePath + "/", StringComparison.OrdinalIgnoreCase) ? path.Substring(basePath.Length) : path;
        }
    }
}
