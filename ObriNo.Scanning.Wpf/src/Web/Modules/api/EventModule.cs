/*
 * Exposes a Nancy JSON API over the injected service, covering app settings, event lookup,
 * competitors, tyre history and tyre registration changes. The constructor registers every route,
 * and each handler reads route values, query strings or a bound request body, calls the service
 * and returns JSON or a bare status code. Handlers that write tyre data pass the base module's
 * DeviceId to the service. The account history route also tells the messenger that the device has
 * synchronized. Floor and Ceiling widen a date to whole days for the event search.
 */
using System;
using System.Linq;
using System.Globalization;
using ObriNo.Scanning.Wpf.Models;
using ObriNo.Scanning.Wpf.Service;
using ObriNo.Scanning.Wpf.Service.Contracts;
using Nancy;
using Nancy.ModelBinding;
using ObriNo.Core;
using ObriNo.Scanning.Wpf.Messages;

namespace ObriNo.Scanning.Wpf.Web.Modules.api
{
	public class EventModule : NancyApiModuleBase
	{
		public EventModule(
			IService service,
			IMessenger messenger
		)
		{		
			this.Get["/api/barcodesettings", runAsync: true] = async (x, ct) =>
			{
				var settings = await service.GetAppSettings();
				return Response.AsJson(settings.ItemSettings, HttpStatusCode.OK);
			};
			
			// When a date is missing or fails to parse, the search falls back to a window of 14
			// days either side of today. Both ends are then widened to whole days.
			this.Get["/api/events/find", runAsync: true] = async (x, ct) =>
			{
				dynamic fromVal = Request.Query["fromDate"];
				dynamic toVal = Request.Query["toDate"];
				
				DateTime val = DateTime.MinValue;
				var from = fromVal == null ? DateTime.Today.AddDays(-14.0) : (!DateTime.TryParse(fromVal.ToString(), out val) ? DateTime.Today.AddDays(-14.0) : val);
				DateTime fromDate = Floor(from);
				
				var to = toVal == null ? DateTime.Today.AddDays(14.0) : (!DateTime.TryParse(toVal.ToString(), out val) ? DateTime.Today.AddDays(14.0) : val);
				DateTime toDate = Ceiling(to);
				
				var events = (await service.FindRecentEvents(fromDate, toDate)).ToArray();
				// If any event in the window is flagged as current, only that event is returned,
				// as a one-element array; otherwise the whole list is returned.
				var current = events.FirstOrDefault(e => e.IsCurrentEvent);
				return Response.AsJson(current != null ? new[] { current } : events, HttpStatusCode.OK);
			};
			this.Get["/api/event/{eventid:int}/competitors", runAsync: true] = async (x, ct) =>
			{
				int eventId = (int)x.eventid;
				
				dynamic fromVal = this.Request.Query["from"];
				DateTime val = DateTime.MinValue;
				// The "u" format expects a universal sortable timestamp ending in Z and treats it
				// as UTC. A missing or mismatched value becomes DateTime.MinValue, which is passed
				// on to the service.
				var fromDate = fromVal == null ||
					!DateTime.TryParseExact(fromVal, "u", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out val) ?
						DateTime.MinValue :
						val;

				var competitorTyreInfo = await service.GetCompetitors(eventId, fromDate);
				// Only competitors that are currently racing are sent back.
				return Response.AsJson(competitorTyreInfo.Where(c => c.IsRacing).ToArray(), HttpStatusCode.OK);
			};		
			this.Get["/api/event/{eventid:int}/accountTyreUsageHistory", runAsync: true] = async (x, ct) =>
			{
				int eventId = (int)x.eventid;
				
				dynamic fromVal = this.Request.Query["from"];
								
				// The device name is looked up before the history so it can go into the sync
				// message below.
				var deviceName = await service.GetDeviceName(DeviceId);
				
				DateTime val = DateTime.MinValue;
				// Unlike the competitors route, a missing, unparseable or MinValue "from" becomes
				// null here.
				var from =
					(fromVal == null ?
						DateTime.MinValue :
						(!DateTime.TryParseExact(fromVal.ToString(), "u", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out val) ?
							DateTime.MinValue :
							val)) > DateTime.MinValue ?
								(DateTime?)val :
								null;
				
				var accountTyreInfo = await service.GetAccountTyreHistory(eventId, from, DeviceId);
				// The sync message is sent only after the history has been fetched, and only for a
				// non-blank device id.
				if (!string.IsNullOrWhiteSpace(DeviceId)) 
				{
					messenger.Send(new DeviceSynchroinzed(DeviceId, deviceName));
				}
				return Response.AsJson(accountTyreInfo.ToArray(), HttpStatusCode.OK);
			};
			
			// The event id in the route is not used; the service returns tyre history without an
			// event filter.
			this.Get["/api/event/{eventid:int}/tyreUsageHistory", runAsync: true] = async (x, ct) =>
			{
				var tyreHistory = await service.GetTyreHistory();
				return Response.AsJson(tyreHistory.ToArray(), HttpStatusCode.OK);
			};
			
			this.Post["/api/event/{eventid:int}/registerTyre", runAsync: true] = async (x, ct) => 
			{
				int eventId = (int)x.eventid;
				
				var regInfo = this.Bind<AccountTyreHistoryInfo>();
				await service.RegisterTyre(eventId, regInfo, DeviceId);
				return HttpStatusCode.OK; 
			};

			this.Post["/api/event/{eventid:int}/reregisterTyre", runAsync: true] = async (x, ct) => 
			{
				int eventId = (int)x.eventid;
				
				var regInfo = this.Bind<AccountTyreHistoryInfo>();
				await service.ReregisterTyre(eventId, regInfo, DeviceId);
				return HttpStatusCode.OK; 
			};
			
			this.Post["/api/event/{eventid:int}/changeTyreType", runAsync: true] = async (x, ct) => 
			{
				var changeArgs = this.Bind<ChangeTyreTypeArgs>();
				await service.ChangeTyreType(changeArgs.TyreHistoryId, changeArgs.TyreType, DeviceId);
				return HttpStatusCode.OK; 
			};
			
			this.Post["/api/event/{eventid:int}/unregisterTyre", runAsync: true] = async (x, ct) => 
			{			
				var infoArgs = this.Bind<UnregisterTyreArgs>();
				await service.UnregisterTyre(infoArgs.TyreHistoryId, DeviceId, infoArgs.UnregisteredTimestamp);
				return HttpStatusCode.OK; 
			};
			
			Post["/api/event/{eventid:int}/deleteTyre", runAsync: true] = async (x, ct) => 
			{
				var infoArgs = this.Bind<TyreHistoryIdArgs>();
				await service.DeleteTyre(infoArgs.TyreHistoryId, DeviceId);
				return HttpStatusCode.OK; 
			};
			
			// This route is synchronous and does not await the service call, so it returns OK
			// without waiting on LogScan's result.
			this.Post["/api/event/{eventid:int}/logScan"] = x => 
			{
				var scanLog = this.Bind<ScanLogInfo>();
				service.LogScan(scanLog, DeviceId);
				
				return HttpStatusCode.OK;
			};
		}
		private static DateTime Floor(DateTime date)
		{
			return date.Date;
		}
		/// <summary>
		/// Returns the last whole second of the same day. For example, 10:30 becomes 23:59:59 by
		/// going to midnight, adding one day and subtracting one second.
		/// </summary>
		private static DateTime Ceiling(DateTime date)
		{
			var result = date.Date;
			result = result.AddDays(1);
			result = result.AddSeconds(-1);

			return result;
		}
	}
}
