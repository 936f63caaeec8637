// Stand-in for the online management system (OMS) that the scanning app imports events from and
// uploads tyre registrations to: the HTTP calls that the app's OmsClient makes, on 127.0.0.1.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OmsServer
{
    /// <summary>
    /// Answers:
    /// GET /api/v1/events.json?from=yyyy-MM-dd&amp;to=yyyy-MM-dd, GET /api/v1/events/{id},
    /// GET /api/v1/tyre_registrations, POST /api/v1/tyre_registrations,
    /// PUT and DELETE /api/v1/tyre_registrations/{id}.
    /// Every request must carry "Authorization: Token token=..." with the store's token; errors
    /// are answered as {"error": "..."} with a 4xx status.
    /// </summary>
    public class OmsHttpServer : IDisposable
    {
        private static readonly Regex EventPath = new Regex(@"^/api/v1/events/(\d+)$");
        private static readonly Regex RegistrationPath = new Regex(@"^/api/v1/tyre_registrations/([0-9a-fA-F-]+)$");

        private readonly HttpListener _listener = new HttpListener();

        public OmsHttpServer(OmsStore store, int port)
        {
            Store = store;
            BaseUri = $"http://127.0.0.1:{port}";
            _listener.Prefixes.Add(BaseUri + "/");
        }

        public OmsStore Store { get; }

        public string BaseUri { get; }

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
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            int status;
            JToken body;
            try
            {
                (status, body) = Route(request.HttpMethod, request.Url.AbsolutePath, request.QueryString["from"], request.QueryString["to"],
                    request.Headers["Authorization"], new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
            }
            catch (Exception e)
            {
                (status, body) = Error(400, e.Message);
            }
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {request.HttpMethod} {request.Url.PathAndQuery} -> {status}");

            var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private (int, JToken) Route(string method, string path, string from, string to, string authorization, string content)
        {
            if (authorization != "Token token=" + Store.Token)
            {
                return Error(401, "invalid token");
            }

            if (method == "GET" && path == "/api/v1/events.json")
            {
                return (200, Store.FindEvents(Day(from), Day(to)));
            }

            var eventMatch = EventPath.Match(path);
            if (method == "GET" && eventMatch.Success)
            {
                var details = Store.EventDetails(int.Parse(eventMatch.Groups[1].Value));
                return details == null ? Error(404, "event not found") : (200, details);
            }

            if (path == "/api/v1/tyre_registrations")
            {
                switch (method)
                {
                    case "GET":
                        return (200, Store.OtherClubsTyres());
                    case "POST":
                        var registration = JObject.Parse(content);
                        if (!Guid.TryParse((string)registration["tyre_history_id"], out _))
                        {
                            return Error(422, "tyre_history_id is missing");
                        }
                        return (201, Store.Upsert(registration));
                }
            }

            var registrationMatch = RegistrationPath.Match(path);
            if (registrationMatch.Success)
            {
                var id = registrationMatch.Groups[1].Value;
                switch (method)
                {
                    case "PUT":
                        var updated = Store.Update(id, JObject.Parse(content));
                        return updated == null ? Error(404, "tyre registration not found") : (200, updated);
                    case "DELETE":
                        return Store.Delete(id) ? (200, new JObject()) : Error(404, "tyre registration not found");
                }
            }

            return Error(404, "not found");
        }

        private static DateTime Day(string text)
        {
            return DateTime.ParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        private static (int, JToken) Error(int status, string message)
        {
            return (status, new JObject { ["error"] = message });
        }
    }
}
