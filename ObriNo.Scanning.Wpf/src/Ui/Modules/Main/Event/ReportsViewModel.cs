/*
 * Hosts the report screens in a Caliburn.Micro conductor that keeps one report active at a time,
 * listed by each report's Order. When there is only one report, it is activated straight away.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using ObriNo.Scanning.Wpf.Ui.Modules.Main.Event.Reports;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
    public class ReportsViewModel : Conductor<IReportViewModel>.Collection.OneActive
    {
        public ReportsViewModel(IEnumerable<IReportViewModel> reports)
        {
            DisplayName = "Reports";
            Items.AddRange(reports.OrderBy(r => r.Order));

            if (Items.Count == 1)
            {
                ActiveItem = Items.First();
            }
        }
    }
}
