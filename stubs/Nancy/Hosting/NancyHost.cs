// Stand-in for the Nancy web framework's self-host (Nancy.Hosting.Self, not served here): serves
// the bootstrapper's engine over HttpListener on the given base addresses.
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
    public class NancyHost : IDisposable
    {
        private readonly INancyBootstrapper _bootstrapper;
        private readonly Uri[] _baseUris;
        private HttpListener _listener;
        private INancyEngine _engine;

        public NancyHost(INancyBootstrapper bootstrapper, params Uri[] baseUris)
        {
            _bootstrapper = bootstrapper;
            _baseUris = baseUris;
        }

        public void Start()
        {
            _engine = _bootstrapper.GetEngine();
            _listener = new HttpListener();
            foreach (var uri in _baseUris)
            {
                var prefix = uri.ToString();
                _listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
            }
            _listener.Start();
            var listener = _listener;
            Task.Run(() => Listen(listener));
        }

        public void Stop()
        {
            _listener?.Close();
            _listener = null;
        }

        public void Dispose()
        {
            Stop();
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

        /// <summary>The request's path below the base address it came in on.</summary>
        private string RelativePath(Uri url)
        {
            var path = Uri.UnescapeDataString(url.AbsolutePath);
            var basePath = _baseUris.Select(u => u.AbsolutePath.TrimEnd('/'))
                .Where(b => b.Length > 0 && path.StartsWith(b + "/", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(b => b.Length)
                .FirstOrDefault();
            return basePath == null ? path : path.Substring(basePath.Length);
        }
    }
}
