/*
 * Serves GET /api/ping, which returns the server's UTC time and sends a PingReceived message when
 * the deviceId header is not blank, and POST /api/connectScanner, which asks the service to
 * connect the caller's scanner.
 */
using System;
using ObriNo.Core;
using ObriNo.Scanning.Wpf.Messages;
using ObriNo.Scanning.Wpf.Service;
using Nancy;

namespace ObriNo.Scanning.Wpf.Web.Modules.api
{
    public class PingModule : NancyApiModuleBase
    {
        public PingModule(IService service, IMessenger messenger)
        {
            Get["/api/ping"] = x =>
            {
                if (!string.IsNullOrWhiteSpace(DeviceId))
                {
                    messenger.Send(new PingReceived(DeviceId));
                }

                return Response.AsJson(new { serverTimeUtc = DateTime.UtcNow });
            };

            Post["/api/connectScanner", true] = async (x, ct) =>
            {
                var connectedScannerInfo = await service.ConnectScanner(DeviceId);

                if (connectedScannerInfo != null)
                {
                    messenger.Send(new DeviceConnected(connectedScannerInfo.DeviceId, connectedScannerInfo.ScannerId, connectedScannerInfo.Name));
                }

                // A DeviceConnected message goes out only when scanner info comes back; the
                // response is that scanner's name as JSON, or null otherwise.
                return Response.AsJson<string>(
                    connectedScannerInfo?.Name);
            };
        }
    }
}
