/*
 * Describes one immutable column that is used twice: Header and DataField drive the on-screen list
 * column, while Key, PrintWidth and Alignment drive the printed report column, where Key must
 * match the value names written for each report row.
 */
using ObriNo.Scanning.Wpf.Reports;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event.Reports
{
    public class ListViewColumn
    {
        public ListViewColumn(string key, string header, string dataField, double printWidth, ReportTextAlignment alignment)
        {
            Key = key;
            Header = header;
            DataField = dataField;
            PrintWidth = printWidth;
            Alignment = alignment;
        }

        public string Key { get; }

        public string Header { get; }

        public string DataField { get; }

        public double PrintWidth { get; }

        public ReportTextAlignment Alignment { get; }
    }
}
