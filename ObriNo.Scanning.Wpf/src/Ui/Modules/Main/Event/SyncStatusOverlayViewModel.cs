/*
 * Shows a sync status line over the view, together with a per-message breakdown of queue counts,
 * newest queued first. The host assigns Close, and CloseOverlay calls it; nothing happens if Close
 * is unset. Each breakdown row holds the queued date, the last attempt, the message text and a
 * count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using ObriNo.Core.UI.Infrastructure;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
    public class SyncStatusOverlayViewModel : NotifyObject, IOverlayViewModel
    {
        public SyncStatusOverlayViewModel(string status, IEnumerable<MessageCountByMessageViewModel> breakdown)
        {
            Status = status;

            // The sort happens once, at construction; the collection is not resorted afterwards.
            CountsByMessage = new BindableCollection<MessageCountByMessageViewModel>(breakdown.OrderByDescending(x => x.QueuedDate));
        }

        public Action Close { get; set; }

        public void CloseOverlay()
        {
            Close?.Invoke();
        }

        public string Status { get; }

        public IObservableCollection<MessageCountByMessageViewModel> CountsByMessage { get; }
    }

    public class MessageCountByMessageViewModel
    {
        public MessageCountByMessageViewModel(DateTime queuedDate, DateTime lastAttempt, string message, int count)
        {
            QueuedDate = queuedDate;
            LastAttempt = lastAttempt;
            Message = message;
            Count = count;
        }

        public DateTime QueuedDate { get; set; }
        public DateTime LastAttempt { get; set; }
        public string Message { get; }
        public int Count { get; }
    }
}
