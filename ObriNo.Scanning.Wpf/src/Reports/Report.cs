/*
 * Builds a one-table document from a ReportModel through ReportBase's helpers: an A4 portrait
 * page, a bold title, a column per model column, a header row, then a striped row per entry,
 * handed to PrepareDocument so ExportToPdf or Print can render it afterwards.
 */
using System.Linq;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;

namespace ObriNo.Scanning.Wpf.Reports
{
    /// <summary>
    /// A portrait report of one table: the report's name as its title, a header row of the column headers, then
    /// a striped row per entry with each value under the column of its key (empty where a row has none).
    /// </summary>
    public class Report : ReportBase
    {
        public void PrepareReport(ReportModel model)
        {
            var document = new Document { Info = { Title = model.ReportName } };
            var pageSetup = ConfigurePortraitReport(document);
            ConfigureStyles(document);
            var section = CreateSection(document, pageSetup);

            var title = section.AddParagraph(model.ReportName);
            title.Format.Font.Size = 16;
            title.Format.Font.Bold = true;
            title.Format.SpaceAfter = Unit.FromCentimeter(0.5);

            var table = section.AddTable();
            foreach (var column in model.Columns)
            {
                AddColumn(table, Unit.FromCentimeter(column.Width), Alignment(column.Alignment));
            }

            var header = table.AddRow();
            // HeadingFormat repeats this row at the top of each page the table runs onto.
            header.HeadingFormat = true;
            header.Format.Font.Bold = true;
            for (var i = 0; i < model.Columns.Count; i++)
            {
                AddTextToCell(document, header.Cells[i], model.Columns[i].Header, Unit.FromPoint(10), '…');
            }
            // Draws a rule under the header alone: from column 0 of row 0, across every column and
            // one row.
            table.SetEdge(0, 0, model.Columns.Count, 1, Edge.Bottom, BorderStyle.Single, 0.75, HRColour);

            foreach (var data in model.Data)
            {
                // Stripes count the header too: the first data row sits at index 1 and is shaded,
                // the second at index 2 is not, and so on.
                var row = AddStripedRow(table, 1);
                for (var i = 0; i < model.Columns.Count; i++)
                {
                    // Values are matched by key, not by position; a missing key yields null, which
                    // AddTextToCell prints as empty, and of duplicate keys the first wins.
                    var value = data.Values.FirstOrDefault(v => v.Key == model.Columns[i].Key);
                    AddTextToCell(document, row.Cells[i], value?.Value, Unit.FromPoint(9), '…');
                }
            }

            PrepareDocument(document, model.ReportName);
        }

        /// <summary>
        /// Any value not matched below falls back to left alignment.
        /// </summary>
        private static ParagraphAlignment Alignment(ReportTextAlignment alignment)
        {
            switch (alignment)
            {
                case ReportTextAlignment.Center:
                    return ParagraphAlignment.Center;
                case ReportTextAlignment.Right:
                    return ParagraphAlignment.Right;
                case ReportTextAlignment.Justify:
                    return ParagraphAlignment.Justify;
                default:
                    return ParagraphAlignment.Left;
            }
        }
    }
}
