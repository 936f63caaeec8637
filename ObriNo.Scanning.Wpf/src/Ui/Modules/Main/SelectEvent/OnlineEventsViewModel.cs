/*
 * One online event shown as a row; Import passes the row's OmsEventId to whatever ImportFunc the
 * owner assigned, and does nothing when none is set.
 */
using ObriNo.Core.UI.Infrastructure;
using Caliburn.Micro;
using System;
using System.Threading.Tasks;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.SelectEvent
{
    public class OnlineEventsViewModel : NotifyObject
    {
        public int OmsEventId { get; set; }
        public string EventName { get; set; }
        public DateTime EventDate { get; set; }

        public Func<int, Task> ImportFunc { get; set; }

        public async Task Import()
        {
            if (ImportFunc != null)
            {
                await ImportFunc.Invoke(OmsEventId);
            }
        }
    }
}
