/*
 * Shows a newest-first list of tyre registration lines, each prefixed with the hour and minute.
 * The subscription is made on every activation and removed on every deactivation, so registrations
 * that happen while the panel is inactive are never logged.
 */
using ObriNo.Core;
using System.Threading;
using System.Threading.Tasks;
using ObriNo.Core.Extensions;
using ObriNo.Scanning.Wpf.Infrastructure;
using ObriNo.Scanning.Wpf.Messages;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
	public class LogViewModel : ScreenEx
	{
		private readonly IMessenger _messenger;
		private readonly List<IDisposable> _subscriptions = new List<IDisposable>();

		public LogViewModel(IMessenger messenger)
		{
			_messenger = messenger;

			Log = new BindableCollection<string>();
		}

		protected override async Task OnActivateAsync(CancellationToken cancellationToken)
		{
			_subscriptions.Add(
				_messenger.Register<TyreRegistered>()
					.ObserveOnDispatcher()
					.Subscribe(x =>
					{
						AddMessage($"Tyre {x.Barcode} registered for {x.ClassCode} {x.CompetitorName}");
					}));

			await base.OnActivateAsync(cancellationToken);
		}

		protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
		{
			_subscriptions.ForEach(d => d.SafeDispose());
			_subscriptions.Clear();

			await base.OnDeactivateAsync(close, cancellationToken);
		}

		private void AddMessage(string msg)
		{
			var line = $"{DateTime.Now:HH:mm} {msg}";
			// Both branches put the new line at index 0, so the latest registration is always
			// shown first.
			if (Log.Count == 0)
				Log.Add(line);
			else
				Log.Insert(0, line);
		}

		public IObservableCollection<string> Log { get; }
	}
}
