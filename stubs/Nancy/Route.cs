// Stand-in for the Nancy web framework (not served here): a route's path pattern, matched
// ignoring case, with "{name}" and "{name:int}" segments captured into the handler's argument.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Nancy
{
    internal class Route
    {
        private static readonly Regex Capture = new Regex(@"^\{(\w+)(?::(\w+))?\}$");
        private readonly Regex _pattern;
        private readonly List<string> _intNames = new List<string>();

        public Route(string method, string modulePath, string path, Func<dynamic, CancellationToken, Task<dynamic>> action)
        {
            Method = method;
            Action = action;
            var segments = Segments(modulePath + "/" + path).Select(segment =>
            {
                var capture = Capture.Match(segment);
                if (!capture.Success)
                {
                    return Regex.Escape(segment);
                }
                var constraint = capture.Groups[2].Value;
                if (constraint.Length > 0 && constraint != "int")
                {
                    // Nancy also accepts other route constraints, such as guid, bool, decimal and
                    // alpha; this stub throws for every constraint but int.
                    throw new NotSupportedException("Only the int route constraint is supported: " + segment);
                }
                if (constraint == "int")
                {
                    _intNames.Add(capture.Groups[1].Value);
                }
                return $"(?<{capture.Groups[1].Value}>{(constraint == "int" ? @"-?\d+" : "[^/]+")})";
            });
            _pattern = new Regex("^/" + string.Join("/", segments) + "$", RegexOptions.IgnoreCase);
        }

        public string Method { get; }

        public Func<dynamic, CancellationToken, Task<dynamic>> Action { get; }

        /// <summary>
        /// The captured segments, or null when the method or path does not match.
        /// </summary>
        public DynamicDictionary Match(string method, string path)
        {
            if (!string.Equals(method, Method, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            var match = _pattern.Match("/" + string.Join("/", Segments(path)));
            // An int segment must also fit an int.
            if (!match.Success || _intNames.Any(n => !int.TryParse(match.Groups[n].Value, out _)))
            {
                return null;
            }
            var parameters = new DynamicDictionary();
            foreach (var name in _pattern.GetGroupNames().Where(n => !char.IsDigit(n[0])))
            {
                parameters[name] = match.Groups[name].Value;
            }
            return parameters;
        }

        private static string[] Segments(string path)
        {
            return path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
