using System;
using System.Net;

namespace ObriNo.Scanning.Wpf.Infrastructure
{
    /// <summary>
    /// A WebClient that asks for gzip or deflate and unpacks the answer.
    /// </summary>
    public class GzipWebClient : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            if (request is HttpWebRequest http)
            {
                http.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            }
            return request;
        }
    }
}
