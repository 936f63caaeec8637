using System.Diagnostics;
using System.IO;
using System.Linq;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;

namespace ObriNo.Scanning.Wpf.Reports
{
    /// <summary>
    /// The page, style and table helpers that reports build their document with, and the PDF
    /// export of the prepared document.
    /// </summary>
    public abstract class ReportBase
    {
        private Document _document;

        protected Color HRColour => Colors.DarkGray;

        /// <summary>
        /// Set by PrepareDocument; the exported file is named after it.
        /// </summary>
        public string Name { get; private set; }

        protected void PrepareDocument(Document document, string name)
        {
            _document = document;
            Name = name;
        }

        /// <summary>
        /// Renders the prepared document to PDF. A path that is a folder, or has no extension,
        /// gets a file named after the report inside it. Returns the file written.
        /// </summary>
        public string ExportToPdf(string path)
        {
            var file = Directory.Exists(path) || !Path.HasExtension(path)
                ? Path.Combine(path, string.Concat(Name.Split(Path.GetInvalidFileNameChars())) + ".pdf")
                : path;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));

            var renderer = new PdfDocumentRenderer(true) { Document = _document };
            renderer.RenderDocument();
            renderer.PdfDocument.Save(file);
            return file;
        }

        /// <summary>
        /// Prints the prepared document on the named printer: it is written to a PDF in the temp folder, which
        /// the system's PDF handler prints once per copy.
        /// </summary>
        public void Print(string printer, short copies)
        {
            var file = ExportToPdf(Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Path.GetRandomFileName(), ".pdf")));
            for (var copy = 0; copy < copies; copy++)
            {
                Process.Start(new ProcessStartInfo(file)
                {
                    Verb = "printto",
                    Arguments = "\"" + printer + "\"",
                    UseShellExecute = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                });
            }
        }

        /// <summary>
        /// A4 portrait with 1.5 cm side margins.
        /// </summary>
        protected PageSetup ConfigurePortraitReport(Document document)
        {
            var pageSetup = document.DefaultPageSetup.Clone();
            pageSetup.PageFormat = PageFormat.A4;
            pageSetup.Orientation = Orientation.Portrait;
            pageSetup.PageWidth = Unit.FromCentimeter(21);
            pageSetup.PageHeight = Unit.FromCentimeter(29.7);
            pageSetup.LeftMargin = Unit.FromCentimeter(1.5);
            pageSetup.RightMargin = Unit.FromCentimeter(1.5);
            pageSetup.TopMargin = Unit.FromCentimeter(1.5);
            pageSetup.BottomMargin = Unit.FromCentimeter(1.5);
            return pageSetup;
        }

        protected void ConfigureStyles(Document document)
        {
            var normal = document.Styles[StyleNames.Normal];
            normal.Font.Name = "Arial";
            normal.Font.Size = 10;
        }

        protected Section CreateSection(Document document, PageSetup pageSetup)
        {
            var section = document.AddSection();
            section.PageSetup = pageSetup.Clone();
            return section;
        }

        protected void AddColumn(Table table, Unit width, ParagraphAlignment alignment)
        {
            var column = table.AddColumn(width);
            column.Format.Alignment = alignment;
        }

        /// <summary>
        /// Adds a row, shading every other band of rowsPerStripe rows.
        /// </summary>
        protected Row AddStripedRow(Table table, int rowsPerStripe)
        {
            var index = table.Rows.Count;
            var row = table.AddRow();
            if (index / rowsPerStripe % 2 == 1)
            {
                row.Shading.Color = Colors.WhiteSmoke;
            }
            return row;
        }

        /// <summary>
        /// Adds the text in the given size, cut short and ended with the ellipsis character when it
        /// would not fit the cell's width (including the columns it merges right over).
        /// </summary>
        protected Paragraph AddTextToCell(Document document, Cell cell, string text, Unit fontSize, char ellipsis)
        {
            var table = cell.Table;
            var first = cell.Column.Index;
            var width = Enumerable.Range(first, cell.MergeRight + 1)
                .Where(i => i < table.Columns.Count)
                .Sum(i => table.Columns[i].Width.Point) - table.LeftPadding.Point - table.RightPadding.Point;
            // An average character is taken as 0.6 of the font size wide.
            var maxChars = (int)(width / (fontSize.Point * 0.6));

            text = text ?? "";
            if (maxChars > 0 && text.Length > maxChars)
            {
                text = text.Substring(0, maxChars - 1) + ellipsis;
            }

            var paragraph = cell.AddParagraph(text);
            paragraph.Format.Font.Size = fontSize;
            return paragraph;
        }
    }
}
