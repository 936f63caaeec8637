/*
 * Carries the ordered columns that the grid converter builds into a GridView.
 */
using System.Collections.Generic;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event.Reports
{
    public class ListViewColumnConfig
    {
        public IEnumerable<ListViewColumn> Columns { get; set; }
    }
}
