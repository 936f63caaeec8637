/*
 * Composes the event screen. The competitors, search and reports panels are conductor items with
 * one active at a time. The header, log, connection and sync panels are attached with ConductWith,
 * so they activate and deactivate along with this screen. A single overlay slot is shared by two
 * panels through a delegate.
 */
using System;
using System.Reactive;
using Caliburn.Micro;
using ObriNo.Scanning.Wpf.Service.Contracts;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
	public class EventViewModel : Conductor<IScreen>.Collection.OneActive
	{
		private IOverlayViewModel _overlayContent;

		public EventViewModel(MainHeaderViewModel headerViewModel, LogViewModel logViewModel,
			CompetitorsViewModel competitorsPanelVm, SearchViewModel searchVm, ReportsViewModel reportsVm,
			ConnectionStatusViewModel connectionsVm, SyncStatusViewModel syncStatusVm)
		{
			Header = headerViewModel;
			Log = logViewModel;
			CompetitorsPanel = competitorsPanelVm;
			SearchPanel = searchVm;
			ReportsPanel = reportsVm;
			ConnectionsVm = connectionsVm;
			SyncStatusVm = syncStatusVm;

			// Both panels get the same delegate, so only one overlay is shown at a time and a new
			// overlay replaces the previous one.
			Action<IOverlayViewModel> showOverlay = overlay => OverlayContent = overlay;
			SyncStatusVm.ShowOverlay = showOverlay;
			ConnectionsVm.ShowOverlay = showOverlay;

			Items.AddRange(new IScreen[] { CompetitorsPanel, SearchPanel, ReportsPanel });
			// The competitors tab opens first; as a tab it activates only while it is the active one.
			ActiveItem = CompetitorsPanel;

			Header.ConductWith(this);
			Log.ConductWith(this);
			ConnectionsVm.ConductWith(this);
			SyncStatusVm.ConductWith(this);
		}

		/// <summary>
		/// Only the header and the competitors panel receive the event.
		/// </summary>
		public void SetEvent(EventInfo evt)
		{
			Header.SetEvent(evt);
			CompetitorsPanel.SetEvent(evt);
		}

		public IObservable<Unit> EventClosed => Header.EventClosed;

		public MainHeaderViewModel Header { get; }
		public LogViewModel Log { get; }
		public CompetitorsViewModel CompetitorsPanel { get; }
		public SearchViewModel SearchPanel { get; }
		public ReportsViewModel ReportsPanel { get; }
		public ConnectionStatusViewModel ConnectionsVm { get; }
		public SyncStatusViewModel SyncStatusVm { get; }


		private void CloseOverlay()
		{
			OverlayContent = null;
		}

		public IOverlayViewModel OverlayContent
		{
			get { return _overlayContent; }
			set
			{
				if (value != null)
				{
					// Gives the overlay a Close callback that clears the slot, so the overlay can
					// dismiss itself.
					value.Close = CloseOverlay;
				}

				Set(ref _overlayContent, value);
				// ShowOverlay is a computed property, so its change has to be raised by hand or
				// the view would keep a stale visibility.
				NotifyOfPropertyChange(nameof(ShowOverlay));
			}
		}

		public bool ShowOverlay => OverlayContent != null;
	}
}
