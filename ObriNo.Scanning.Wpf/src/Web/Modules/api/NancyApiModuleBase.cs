/*
 * Base for API modules that adds DeviceId, the first deviceId request header or an empty string
 * when none is sent.
 */
using System.Linq;
using Nancy;

namespace ObriNo.Scanning.Wpf.Web.Modules.api
{
    public abstract class NancyApiModuleBase : NancyModule
    {
        protected NancyApiModuleBase()
        {
        }

        protected NancyApiModuleBase(string modulePath)
            : base(modulePath)
        {
        }

        protected string DeviceId => Request.Headers["deviceId"].FirstOrDefault() ?? string.Empty;
    }
}
