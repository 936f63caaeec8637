/*
 * Json.NET contract resolver that writes property names in lower snake case.
 */
using System.Text.RegularExpressions;
using Newtonsoft.Json.Serialization;

namespace ObriNo.Core.Infrastructure
{
    public class UnderscoreMappingResolver : DefaultContractResolver
    {
        private readonly Regex _regex = new Regex(@"([A-Z])([A-Z][a-z])|([a-z0-9])([A-Z])");

        protected override string ResolvePropertyName(string propertyName)
        {
            // An underscore goes between a lowercase letter or digit and a capital, or before the
            // last capital of a run: FirstName becomes first_name and HTMLParser becomes
            // html_parser.
            return _regex.Replace(propertyName, "$1$3_$2$4").ToLower();
        }
    }
}
