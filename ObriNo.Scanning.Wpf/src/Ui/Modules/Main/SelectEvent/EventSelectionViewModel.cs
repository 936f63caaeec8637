/*
 * Row model for one selectable event; Open passes its EventId to OpenFunc and awaits it, and does
 * nothing when no function is set.
 */
using System;
using System.Threading.Tasks;
using ObriNo.Core.UI.Infrastructure;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.SelectEvent
{
    public class EventSelectionViewModel : NotifyObject
    {
        public int EventId { get; set; }
        public string EventName { get; set; }
        public DateTime EventDate { get; set; }
        public Func<int,Task> OpenFunc { get; set; }

        public async Task Open()
        {
            if(null != OpenFunc)
                await OpenFunc(EventId);
        }
    }
}
