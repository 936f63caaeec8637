/*
 * One row of the connection list. Every property except Type goes through Set, so a bound view
 * refreshes whenever ConnectionStatusViewModel stamps a ping or a sync time, or sets a status.
 */
using ObriNo.Core.UI.Infrastructure;
using System;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
	public class ConnectionViewModel : NotifyObject
	{
		private string _deviceId;
		private int _scannerId;
		private string _name;
		private DateTime _connected;
		private DateTime _lastPing;
		private DateTime _lastSync;
		private string _status;

		/// <summary>
		/// Plain property with no change notification; it is set only once, when the entry is
		/// created.
		/// </summary>
		public DeviceType Type { get; set; }
		public string DeviceId
		{
			get { return _deviceId; }
			set { Set(ref _deviceId, value); }
		}
		public int ScannerId
		{
			get { return _scannerId; }
			set { Set(ref _scannerId, value); }
		}
		public string Name
		{
			get { return _name; }
			set { Set(ref _name, value); }
		}
		public string Status
		{
			get { return _status; }
			set { Set(ref _status, value); }
		}
		public DateTime Connected
		{
			get { return _connected; }
			set { Set(ref _connected, value); }
		}
		public DateTime LastPing
		{
			get { return _lastPing; }
			set { Set(ref _lastPing, value); }
		}
		public DateTime LastSync
		{
			get { return _lastSync; }
			set { Set(ref _lastSync, value); }
		}
	}
}
