/*
 * Keeps a bindable list of scanner connections up to date from messenger events. Each handler runs
 * on the dispatcher scheduler. DeviceConnected adds an entry from the ids it carries. PingReceived
 * stamps LastPing, first asking the service for the scanner's details if the device is unknown.
 * DeviceSynchroinzed stamps LastSync. A 30-second timer, like every ping, recomputes each
 * scanner's Status from its LastPing. The subscriptions are made in OnInitializeAsync and disposed
 * when the screen closes, and ConnectScanner shows its overlay through the ShowOverlay delegate
 * that the owning screen supplies.
 */
using ObriNo.Core;
using System.Threading;
using ObriNo.Core.Extensions;
using ObriNo.Scanning.Wpf.Infrastructure;
using ObriNo.Scanning.Wpf.Messages;
using ObriNo.Scanning.Wpf.Service;
using ObriNo.Scanning.Wpf.Service.Contracts;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
	public class ConnectionStatusViewModel : ScreenEx
	{
		private readonly IService _service;
		private readonly IMessenger _messenger;
		private readonly IDispatcherScheduler _dispatcherScheduler;
		private readonly INetworkMonitor _networkMonitor;

		/// <summary>
		/// Holds every subscription made in OnInitializeAsync so that OnDeactivateAsync can dispose
		/// all of them on close.
		/// </summary>
		private readonly List<IDisposable> _subscriptions = new List<IDisposable>();

		public ConnectionStatusViewModel(IService service, IMessenger messenger, IDispatcherScheduler dispatcherScheduler, INetworkMonitor networkMonitor)
		{
			_service = service;
			_messenger = messenger;
			_dispatcherScheduler = dispatcherScheduler;
			_networkMonitor = networkMonitor;

			Connections = new BindableCollection<ConnectionViewModel>();
		}

		public IObservableCollection<ConnectionViewModel> Connections { get; }

		/// <summary>
		/// ConnectScanner invokes this directly, so it has to be assigned first; EventViewModel
		/// assigns it in its constructor.
		/// </summary>
		public Action<IOverlayViewModel> ShowOverlay { get; set; }

		protected override async Task OnInitializeAsync(CancellationToken cancellationToken)
		{
			// Subscriptions are made once, on initialize, so they are disposed only when the
			// screen closes: a screen deactivated and activated again still follows the scanners.
			_subscriptions.AddRange(new[]
			{
				_messenger.Register<DeviceConnected>()
							.ObserveOn(_dispatcherScheduler)
							.Subscribe(x =>
							{
								OnDeviceConnected(x.DeviceId, x.ScannerId, x.ScannerName);
							}),
				_messenger.Register<PingReceived>()
							.ObserveOn(_dispatcherScheduler)
							.Subscribe(async x =>
							{
								// A failed lookup is logged by the service; the device is added at a later ping.
								try
								{
									await OnDeviceHeartbeat(x.DeviceId);
								}
								catch (Exception)
								{
								}
							}),
				_messenger.Register<DeviceSynchroinzed>()
							.ObserveOn(_dispatcherScheduler)
							.Subscribe(x =>
							{
								OnDeviceSynchronized(x.DeviceId);
							}),
				Observable.Interval(TimeSpan.FromSeconds(30))
							.ObserveOn(_dispatcherScheduler)
							.Subscribe(x =>
							{
								UpdateStatuses();
							})
			});

			await base.OnInitializeAsync(cancellationToken);
		}

		private void UpdateStatuses()
		{
			// Every entry added by this class is a scanner, so the filter keeps them all; the
			// query runs when the foreach enumerates it.
			var scanners = Connections.Where(x => x.Type == DeviceType.Scanner);
			foreach (var scanner in scanners)
			{
				// Boundary is inclusive: a ping 30 s ago reads Connected, and one 31 s ago reads
				// Disconnected. An entry that has never been pinged keeps LastPing at
				// DateTime.MinValue and reads Disconnected, and Status stays null until the first
				// recompute.
				scanner.Status = DateTime.Now.Subtract(scanner.LastPing) <= TimeSpan.FromSeconds(30)
					? "Connected"
					: "Disconnected";
			}
		}

		protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
		{
			// A plain deactivation keeps the subscriptions, because they are created only once, in
			// OnInitializeAsync.
			if (close)
			{
				_subscriptions.ForEach(d => d.SafeDispose());
				_subscriptions.Clear();
			}
			await base.OnDeactivateAsync(close, cancellationToken);
		}

		private void OnDeviceConnected(string deviceId, int scannerId, string scannerName)
		{
			// Matches on DeviceId; AddScanner then also matches on ScannerId, so the same scanner
			// under a new device id does not get a second row.
			var scanner = Connections.FirstOrDefault(c => c.DeviceId == deviceId);
			if (scanner == null)
				AddScanner(deviceId, scannerId, scannerName);
		}

		private async Task<ConnectionViewModel> AddScanner(string deviceId)
		{
			// Runs the service lookup on a thread-pool thread so the dispatcher is not blocked; a
			// null result adds nothing and returns null.
			var scanner = await Task.Run(() => _service.GetScanner(deviceId));

			return scanner != null
				? AddScanner(deviceId, scanner.ScannerId, scanner.Name)
				: null;
		}

		private ConnectionViewModel AddScanner(string deviceId, int scannerId, string scannerName)
		{
			// On a ScannerId match the existing entry is returned unchanged, including its old
			// DeviceId and Name.
			var scanner = Connections.FirstOrDefault(s => s.ScannerId == scannerId);
			if (scanner == null)
			{
				// Only Connected is stamped; LastPing and LastSync stay at their defaults until a
				// ping or a sync arrives.
				scanner = new ConnectionViewModel
				{
					Type = DeviceType.Scanner,
					DeviceId = deviceId,
					ScannerId = scannerId,
					Name = scannerName,
					Connected = DateTime.Now
				};
				Connections.Add(scanner);
			}
			return scanner;
		}

		private async Task OnDeviceHeartbeat(string deviceId)
		{
			// An unknown device id triggers the service lookup; if that returns null, nothing is
			// stamped, but statuses are still refreshed.
			var scanner = Connections.FirstOrDefault(c => c.DeviceId == deviceId);
			if (scanner == null)
				scanner = await AddScanner(deviceId);

			if (scanner != null)
				scanner.LastPing = DateTime.Now;

			// Recomputing here shows the pinged scanner as Connected at once instead of after up
			// to 30 s of waiting for the timer.
			UpdateStatuses();
		}

		private void OnDeviceSynchronized(string deviceId)
		{
			// Unlike a heartbeat, a sync for an unknown device is ignored, with no service lookup.
			var scanner = Connections.FirstOrDefault(c => c.DeviceId == deviceId);
			if (scanner != null)
				scanner.LastSync = DateTime.Now;
		}

		public void ConnectScanner()
		{
			var viewModel = new ConnectScannerViewModel(_networkMonitor);
			// The overlay is put on screen before Initialize runs, so it is visible while
			// initialization happens.
			ShowOverlay(viewModel);
			viewModel.Initialize();
		}
	}
}
