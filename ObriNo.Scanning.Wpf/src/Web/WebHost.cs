using System;
using Nancy.Bootstrapper;
using Nancy.Hosting.Self;

namespace ObriNo.Scanning.Wpf.Web
{
    /// <summary>
    /// The web API that the handheld scanners use, served at the given address (the setting
    /// WebHostUrl) from Start until Stop.
    /// </summary>
    public class WebHost : IDisposable
    {
        private readonly INancyBootstrapper _bootstrapper;
        private NancyHost _host;

        public WebHost(INancyBootstrapper bootstrapper, string url)
        {
            _bootstrapper = bootstrapper;
            Url = new Uri(url);
        }

        public Uri Url { get; }

        public void Start()
        {
            if (_host != null)
            {
                return;
            }
            var host = new NancyHost(_bootstrapper, Url);
            host.Start();
            _host = host;
        }

        public void Stop()
        {
            _host?.Stop();
            _host = null;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
