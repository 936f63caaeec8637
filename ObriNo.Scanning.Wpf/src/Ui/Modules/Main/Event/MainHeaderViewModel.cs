/*
 * Header that shows the current event's name and date and offers close and resync actions.
 * SetEvent must run before Resync, because Resync reads the stored event's ids. CloseEvent pushes
 * a value to EventClosed subscribers, and EventViewModel re-exposes that stream.
 */
using System;
using ObriNo.Scanning.Wpf.Infrastructure;
using ObriNo.Scanning.Wpf.Service;
using System.Reactive.Subjects;
using System.Reactive;
using System.Threading.Tasks;
using ObriNo.Scanning.Wpf.Service.Contracts;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
	public class MainHeaderViewModel : ScreenEx
	{
		private readonly IService _service;

		private string _currentEventDetails;
		private bool _showCurrentEventPanel;
		private bool _showNoEventPanel;
		private bool _canResync;
		private EventInfo _currentEvent;

		private readonly Subject<Unit> _eventClosed = new Subject<Unit>();

		public MainHeaderViewModel(IService service)
		{
			_service = service;

			CanResync = true;
		}

		public IObservable<Unit> EventClosed => _eventClosed;

		public bool ShowCurrentEventPanel
		{
			get { return _showCurrentEventPanel; }
			set { Set(ref _showCurrentEventPanel, value); }
		}

		public bool ShowNoEventPanel
		{
			get { return _showNoEventPanel; }
			set { Set(ref _showNoEventPanel, value); }
		}

		public void SetEvent(EventInfo evt)
		{
			// Formats the date in the current culture as the weekday name, a two-digit day, the
			// abbreviated month and a four-digit year.
			var dateString = evt.EventDate.ToString("dddd dd-MMM-yyyy");
			_currentEvent = evt;
			CurrentEventDetails = $"{evt.EventName}, {dateString}";
			ShowCurrentEventPanel = true;
			ShowNoEventPanel = false;
		}

		public void CloseEvent()
		{
			// Exceptions thrown by subscribers are swallowed, so closing the event never raises an
			// error back to the view.
			try
			{ _eventClosed.OnNext(Unit.Default); }
			catch (Exception) { }
		}

		public bool CanResync
		{
			get { return _canResync; }
			set { Set(ref _canResync, value); }
		}

		public async Task Resync()
		{
			try
			{
				// Disables the resync action while the call runs; the finally block turns it back
				// on even when the service throws.
				CanResync = false;
				// Runs the service call off the UI thread, passing both the local and the TMS
				// event ids.
				await Task.Run(() => _service.ResyncCompetitors(_currentEvent.EventId, _currentEvent.TmsEventId));
			}
			catch (Exception)
			{ }
			finally
			{
				CanResync = true;
			}
		}

		public string CurrentEventDetails
		{
			get { return _currentEventDetails; }
			set { Set(ref _currentEventDetails, value); }
		} 
	}
}
