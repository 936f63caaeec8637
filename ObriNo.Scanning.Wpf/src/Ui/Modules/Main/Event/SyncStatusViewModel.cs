/*
 * Keeps a bindable list of upload message counts grouped by state and offers a per-state breakdown
 * shown in an overlay. On initialize it subscribes to upload processing and processed messages,
 * each of which triggers a recount on the UI dispatcher, then does one recount right away. Each
 * recount queries the service on a worker thread, rebuilds the list and always includes a Queued
 * row. The subscriptions are disposed when the screen closes, and ShowDetails relies on the host
 * having set ShowOverlay.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using ObriNo.Core;
using ObriNo.Core.Extensions;
using ObriNo.Scanning.Wpf.Infrastructure;
using ObriNo.Scanning.Wpf.Messages;
using ObriNo.Scanning.Wpf.Models;
using ObriNo.Scanning.Wpf.Service;
using Caliburn.Micro;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
    public class SyncStatusViewModel : Infrastructure.ScreenEx
    {
        private readonly Service.IService _service;
        private readonly IMessenger _messenger;
        private readonly IDispatcherScheduler _dispatcherScheduler;
        /// <summary>
        /// Holds the messenger subscriptions made on initialize so they can be disposed together
        /// when the screen closes.
        /// </summary>
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();

        public SyncStatusViewModel(
            Service.IService service,
            IMessenger messenger,
            IDispatcherScheduler dispatcherScheduler)
        {
            _service = service;
            _messenger = messenger;
            _dispatcherScheduler = dispatcherScheduler;

            MessageStates = new BindableCollection<TmsMessageStateViewModel>();
        }

        public IObservableCollection<TmsMessageStateViewModel> MessageStates { get; }

        /// <summary>
        /// Set by the host to display an overlay; while it is null, ShowDetails does nothing.
        /// </summary>
        public Action<IOverlayViewModel> ShowOverlay { get; set; }

        protected override async Task OnInitializeAsync(CancellationToken cancellationToken)
        {
            try
            {
                // The subscriptions are registered before the first count, so an upload message
                // that arrives during that first query still causes a later recount.
                _subscriptions.AddRange(new IDisposable[]
                {
                    _messenger.Register<TmsUploadProcessed>()
                        .ObserveOnDispatcher()
                        .ObserveOn(_dispatcherScheduler)
                        .Subscribe(async x => await UpdateTmsMessageCounts()),
                    _messenger.Register<TmsUploadProcessing>()
                        .ObserveOnDispatcher()
                        .ObserveOn(_dispatcherScheduler)
                        .Subscribe(async x => await UpdateTmsMessageCounts()),
                });

                await UpdateTmsMessageCounts();

                await base.OnInitializeAsync(cancellationToken);
            }
            catch (Exception)
            {
            }
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // Subscriptions are made once, on initialize, so they are disposed and the list cleared
            // only when the screen closes; a screen activated again still recounts.
            if (close)
            {
                _subscriptions.ForEach(d => d.SafeDispose());
                _subscriptions.Clear();
            }

            await base.OnDeactivateAsync(close, cancellationToken);
        }

        private async Task UpdateTmsMessageCounts()
        {
            // The service query runs on a worker thread. ToDictionary throws if the service
            // returns the same State twice.
            var messageCountsByState = (await Task.Run(() => _service.GetTmsMessageStates())).ToDictionary(x => x.State, x => x.Count);

            // The list is rebuilt from scratch on every update rather than patched, so rows for
            // states that are gone disappear.
            MessageStates.Clear();
            // Queued is always listed, with 0 when the service returns no queued entry. For
            // example, a result of only Processing with a count of 3 yields the rows Queued 0 and
            // Processing 3.
            MessageStates.Add(new TmsMessageStateViewModel(OmsMessageStatus.Queued, "Queued", messageCountsByState.TryGetValue(OmsMessageStatus.Queued, out var queuedCount) ? queuedCount : 0));

            // The remaining states appear only when the service reports them, in a fixed order:
            // Processing, then Failed, then Aborted.
            if (messageCountsByState.TryGetValue(OmsMessageStatus.Processing, out var processingCount))
            {
                MessageStates.Add(new TmsMessageStateViewModel(OmsMessageStatus.Processing, "Processing", processingCount));
            }

            if (messageCountsByState.TryGetValue(OmsMessageStatus.Failed, out var failedCount))
            {
                MessageStates.Add(new TmsMessageStateViewModel(OmsMessageStatus.Failed, "Failed (retrying)", failedCount));
            }

            // Aborted messages are labelled "Failed", while the Failed status is shown as "Failed
            // (retrying)".
            if (messageCountsByState.TryGetValue(OmsMessageStatus.Aborted, out var abortedCount))
            {
                MessageStates.Add(new TmsMessageStateViewModel(OmsMessageStatus.Aborted, "Failed", abortedCount));
            }
        }

        /// <summary>
        /// Fetches the per-message breakdown for the row's status on a worker thread and passes the
        /// row's display label and the converted rows to the overlay.
        /// </summary>
        public async Task ShowDetails(TmsMessageStateViewModel vm)
        {
            if (ShowOverlay != null)
            {
                var details = await Task.Run(() => _service.GetTmsMessageBreakdown(vm.Status));
                var overlayVm = new SyncStatusOverlayViewModel(vm.State, details.Select(x => new MessageCountByMessageViewModel(x.QueuedTime, x.LastAttempt, x.Message, x.Count)));
                ShowOverlay(overlayVm);
            }
        }
    }

    /// <summary>
    /// Immutable row for one state: the status key used for the detail query, its display label and
    /// its message count.
    /// </summary>
    public class TmsMessageStateViewModel
    {
        public TmsMessageStateViewModel(OmsMessageStatus status, string state, int count)
        {
            Status = status;
            State = state;
            Count = count;
        }

        public OmsMessageStatus Status { get; }

        public string State { get; }

        public int Count { get; }
    }
}
