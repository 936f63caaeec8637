// Stand-in for the Nancy web framework (not served here): the request (method, path, headers,
// query, form, uploaded files and body) and the context a request is handled in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Nancy.ModelBinding;

namespace Nancy
{
    public class NancyContext
    {
        public Request Request { get; set; }

        public Response Response { get; set; }

        internal string RootPath { get; set; }

        internal IModelBinderLocator ModelBinderLocator { get; set; }
    }

    /// <summary>
    /// This stub's file carries only the client's file name and the content; Nancy's HttpFile also
    /// gives the part's content type and its form field name as Key.
    /// </summary>
    public class HttpFile
    {
        public HttpFile(string name, Stream value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>The file name the client sent.</summary>
        public string Name { get; }

        public Stream Value { get; }
    }

    /// <summary>
    /// A header's values by name, ignoring case; a missing header gives no values.
    /// </summary>
    public class RequestHeaders
    {
        private readonly IDictionary<string, IEnumerable<string>> _headers;

        public RequestHeaders(IDictionary<string, IEnumerable<string>> headers)
        {
            _headers = new Dictionary<string, IEnumerable<string>>(headers, StringComparer.OrdinalIgnoreCase);
        }

        public IEnumerable<string> this[string name] => _headers.TryGetValue(name, out var values) ? values : Enumerable.Empty<string>();
    }

    /// <summary>
    /// Reads the query string, and the form and files of a multipart/form-data
    /// body; the body stays readable from its start.
    /// </summary>
    public class Request
    {
        private static readonly Regex Boundary = new Regex(@"boundary=""?([^"";]+)""?", RegexOptions.IgnoreCase);
        private static readonly Regex DispositionValue = new Regex(@"\b(name|filename)=(?:""([^""]*)""|([^;\s]+))", RegexOptions.IgnoreCase);

        public Request(string method, string path, string query, IDictionary<string, IEnumerable<string>> headers, Stream body)
        {
            Method = method;
            Path = path;
            Headers = new RequestHeaders(headers);
            Body = new MemoryStream();
            body?.CopyTo(Body);
            Body.Position = 0;

            Query = ToDictionary(HttpUtility.ParseQueryString(query ?? string.Empty));
            var form = new DynamicDictionary();
            var files = new List<HttpFile>();

            var contentType = Headers["Content-Type"].FirstOrDefault() ?? string.Empty;
            // Only a multipart/form-data body fills Form and Files in this stub; Nancy also reads
            // an application/x-www-form-urlencoded body into Form, which stays empty here.
            if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) && Boundary.IsMatch(contentType))
            {
                ReadMultipart(Body.ToArray(), Boundary.Match(contentType).Groups[1].Value, form, files);
            }
            Form = form;
            Files = files;
        }

        public string Method { get; }

        public string Path { get; }

        public RequestHeaders Headers { get; }

        public dynamic Query { get; }

        public dynamic Form { get; }

        public IEnumerable<HttpFile> Files { get; }

        public MemoryStream Body { get; }

        private static DynamicDictionary ToDictionary(System.Collections.Specialized.NameValueCollection values)
        {
            var dictionary = new DynamicDictionary();
            foreach (var key in values.AllKeys.Where(k => k != null))
            {
                dictionary[key] = values[key];
            }
            return dictionary;
        }

        private static void ReadMultipart(byte[] body, string boundary, DynamicDictionary form, List<HttpFile> files)
        {
            var delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            var start = IndexOf(body, delimiter, 0);
            while (start >= 0)
            {
                var partStart = start + delimiter.Length;
                // "--" after the delimiter closes the body.
                if (partStart + 1 < body.Length && body[partStart] == '-' && body[partStart + 1] == '-')
                {
                    return;
                }
                partStart += 2;
                var next = IndexOf(body, delimiter, partStart);
                if (next < 0)
                {
                    return;
                }
                var headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), partStart);
                if (headerEnd < 0 || headerEnd > next)
                {
                    return;
                }
                var headers = Encoding.UTF8.GetString(body, partStart, headerEnd - partStart).Split(new[] { "\r\n" }, StringSplitOptions.None);
                var contentStart = headerEnd + 4;
                // The CRLF before the next delimiter belongs to the boundary.
                var content = new byte[Math.Max(0, next - 2 - contentStart)];
                Array.Copy(body, contentStart, content, 0, content.Length);

                string name = null, fileName = null;
                foreach (var header in headers)
                {
                    if (header.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (Match value in DispositionValue.Matches(header))
                        {
                            var text = value.Groups[2].Success ? value.Groups[2].Value : value.Groups[3].Value;
                            if (value.Groups[1].Value.Equals("name", StringComparison.OrdinalIgnoreCase))
                            {
                                name = text;
                            }
                            else
                            {
                                fileName = text;
                            }
                        }
                    }
                }

                // A file input left empty sends an empty file name: it is a plain field then.
                if (!string.IsNullOrEmpty(fileName))
                {
                    files.Add(new HttpFile(fileName, new MemoryStream(content)));
                }
                else if (name != null)
                {
                    form[name] = Encoding.UTF8.GetString(content);
                }
                start = next;
            }
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (var i = from; i <= data.Length - pattern.Length; i++)
            {
                var j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
