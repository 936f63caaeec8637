// Stand-in for the Nancy web framework (not served here): responses, status codes and the
// AsJson / AsFile formatters that the scanning app's modules return.
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Nancy
{
    public enum HttpStatusCode
    {
        OK = 200,
        BadRequest = 400,
        NotFound = 404,
        InternalServerError = 500
    }

    public class Response
    {
        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;

        public string ContentType { get; set; } = "text/html";

        /// <summary>Writes the body; writes nothing unless set.</summary>
        public Action<Stream> Contents { get; set; } = stream => { };

        internal static Response Text(HttpStatusCode statusCode, string contentType, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            return new Response { StatusCode = statusCode, ContentType = contentType, Contents = s => s.Write(bytes, 0, bytes.Length) };
        }
    }

    public interface IResponseFormatter
    {
        /// <summary>The folder that application-relative paths start from.</summary>
        string RootPath { get; }
    }

    internal class ResponseFormatter : IResponseFormatter
    {
        private readonly NancyModule _module;

        public ResponseFormatter(NancyModule module)
        {
            _module = module;
        }

        public string RootPath => _module.Context?.RootPath ?? string.Empty;
    }

    public static class FormatterExtensions
    {
        /// <summary>
        /// Property names are written in camelCase (dictionary keys as they are), enums as numbers
        /// and dates in ISO 8601.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() }
        };

        public static Response AsJson<TModel>(this IResponseFormatter formatter, TModel model, HttpStatusCode statusCode = HttpStatusCode.OK)
        {
            return Response.Text(statusCode, "application/json; charset=utf-8", JsonConvert.SerializeObject(model, JsonSettings));
        }

        /// <summary>
        /// The file at the path under the root path; 404 when there is no such file.
        /// </summary>
        public static Response AsFile(this IResponseFormatter formatter, string applicationRelativeFilePath, string contentType)
        {
            var path = Path.Combine(formatter.RootPath, applicationRelativeFilePath);
            if (!File.Exists(path))
            {
                return new Response { StatusCode = HttpStatusCode.NotFound };
            }
            return new Response
            {
                ContentType = contentType,
                Contents = stream =>
                {
                    using (var file = File.OpenRead(path))
                    {
                        file.CopyTo(stream);
                    }
                }
            };
        }
    }
}
