// Stand-in for the maker's online services (not reachable here), on 127.0.0.1 only. The licence part refuses
// every request with a reason: it issues, checks and renews no licence. The update part lists the releases
// kept in a JSON file.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrivenexServer
{
    public class Server : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _releasesFile;

        public Server(int port, string releasesFile)
        {
            _releasesFile = releasesFile;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(Listen);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.TrimEnd('/');
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {request.HttpMethod} {path}");
            try
            {
                if (path.StartsWith("/licence/", StringComparison.OrdinalIgnoreCase))
                {
                    Refuse(context, path);
                }
                else if (request.HttpMethod == "GET" && path.Equals("/updates/releases", StringComparison.OrdinalIgnoreCase))
                {
                    // Parsed first, so a broken file is reported instead of served.
                    var releases = JArray.Parse(File.ReadAllText(_releasesFile));
                    Reply(context, 200, releases.ToString(Formatting.None));
                }
                else
                {
                    Reply(context, 404, JsonConvert.SerializeObject(new { Message = $"No such service: {request.HttpMethod} {path}" }));
                }
            }
            catch (Exception e)
            {
                Reply(context, 500, JsonConvert.SerializeObject(new { Message = e.Message }));
            }
        }

        private static void Refuse(HttpListenerContext context, string path)
        {
            string reason;
            if (string.IsNullOrEmpty(context.Request.Headers["Authorization"]))
            {
                reason = "The request carries no licence credentials";
            }
            else if (path.Equals("/licence/redeem", StringComparison.OrdinalIgnoreCase))
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                var redeem = JObject.Parse(body);
                var code = (string)redeem["AccessCode"];
                var machine = (string)redeem["Machine"]?["MachineName"];
                reason = $"Access code '{code}' is not valid for machine '{machine}': this licence server issues no licences";
            }
            else
            {
                reason = "This licence server issues, checks and renews no licences";
            }

            Console.WriteLine("  refused: " + reason);
            Reply(context, 403, JsonConvert.SerializeObject(new { Success = false, Message = reason }));
        }

        private static void Reply(HttpListenerContext context, int status, string json)
        {
            var bytes = Encoding.UTF8.GetBytes(json);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
