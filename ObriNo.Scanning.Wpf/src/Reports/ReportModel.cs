using System.Collections.Generic;

namespace ObriNo.Scanning.Wpf.Reports
{
    /// <summary>
    /// A tabular report: its name (the title and file name), its columns and one row of values per entry.
    /// </summary>
    public class ReportModel
    {
        public string ReportName { get; set; }

        public List<ReportColumn> Columns { get; set; }

        public List<ReportData> Data { get; set; }
    }

    /// <summary>
    /// A column: Key names the row values shown in it, Width is in centimetres.
    /// </summary>
    public class ReportColumn
    {
        public ReportColumn(string key, string header, double width, ReportTextAlignment alignment)
        {
            Key = key;
            Header = header;
            Width = width;
            Alignment = alignment;
        }

        public string Key { get; }

        public string Header { get; }

        public double Width { get; }

        public ReportTextAlignment Alignment { get; }
    }

    /// <summary>
    /// One row: its values, each under the column with the same key.
    /// </summary>
    public class ReportData
    {
        public ReportData(IEnumerable<Val> values)
        {
            Values = new List<Val>(values);
        }

        public List<Val> Values { get; }
    }

    public class Val
    {
        public Val(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }

        public string Value { get; }
    }
}
