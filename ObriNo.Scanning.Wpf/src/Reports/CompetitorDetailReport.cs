/*
 * Builds a MigraDoc document that lists one competitor's tyres and the history of each tyre, then
 * passes it to the inherited PrepareDocument under a title made from the competitor's name and
 * class code. The constructor only stores the competitor and the tyres, so nothing is built until
 * PrepareReport is called. BuildDocument adds a page header with the class, number, name and
 * licence, and a footer with the print time. The body is a seven-column table in which each tyre
 * adds one striped row per history entry, and only its first row shows the tyre's type, barcode
 * and position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObriNo.Scanning.Wpf.Extensions;
using ObriNo.Scanning.Wpf.Models;
using ObriNo.Scanning.Wpf.Service.Contracts;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;

namespace ObriNo.Scanning.Wpf.Reports
{
    public class CompetitorDetailReport : ReportBase
    {
        private readonly CompetitorInfo _competitorInfo;
        private readonly IEnumerable<TyreInfo> _competitorTyres;

        public CompetitorDetailReport(CompetitorInfo competitorInfo, IEnumerable<TyreInfo> competitorTyres)
        {
            _competitorInfo = competitorInfo;
            _competitorTyres = competitorTyres;
        }

        public void PrepareReport()
        {
            // For Name "N" and ClassCode "C" the title is "N [C] Details", and it is used both as
            // the document title and as the name given to PrepareDocument.
            string reportName = _competitorInfo.Name + " [" + _competitorInfo.ClassCode + "] Details";

            PrepareDocument(BuildDocument(reportName), reportName);
        }

        private Document BuildDocument(string reportName)
        {
            var document = new Document {Info = {Title = reportName}};
            PageSetup sectionPageSetup = ConfigurePortraitReport(document);
            ConfigureStyles(document);

            Section section = CreateSection(document, sectionPageSetup);
            // These margins are set after CreateSection has set up the section, so they are the
            // values this section ends up with.
            section.PageSetup.TopMargin = Unit.FromCentimeter(2.5);
            section.PageSetup.BottomMargin = Unit.FromCentimeter(2.0);

            //*************************************************************************************************************
            // Doc Header
            Table docHeader = section.Headers.Primary.AddTable();
            AddColumn(docHeader, Unit.FromCentimeter(19), ParagraphAlignment.Left);

            Paragraph classAndNumber = docHeader.AddRow().Cells[0].AddParagraph(_competitorInfo.ClassName + " " + _competitorInfo.Number + " " + _competitorInfo.Name);
            classAndNumber.Format.Font.Size = 16.0;
            classAndNumber.Format.Font.Bold = true;
            docHeader.AddRow().Cells[0].AddParagraph("Licence number: " + _competitorInfo.LicenceNumber);

            // MigraDoc SetEdge here covers column 0 and rows 0 to 1, which puts a 0.75pt rule
            // above the name row and another below the licence row.
            docHeader.SetEdge(0, 0, 1, 2, Edge.Top | Edge.Bottom, BorderStyle.Single, 0.75, HRColour);
            //*************************************************************************************************************

            //*************************************************************************************************************
            Table bannerFooter = section.Footers.Primary.AddTable();
            bannerFooter.Format.Font.Size = 8;
            bannerFooter.LeftPadding = Unit.Zero;
            bannerFooter.RightPadding = Unit.Zero;
            bannerFooter.BottomPadding = Unit.Zero;
            // The two footer columns add up to the same 19 cm as the header. The left column stays
            // empty and the print time sits right-aligned in the 4 cm column.
            bannerFooter.AddColumn(Unit.FromCentimeter(15));
            bannerFooter.AddColumn(Unit.FromCentimeter(4));

            // The time is the local clock when the document is built, and the month abbreviation
            // follows the current culture.
            Paragraph printed = bannerFooter.AddRow().Cells[1].AddParagraph("Printed: " + System.DateTime.Now.ToString("HH:mm  d-MMM-yyyy"));
            printed.Format.Alignment = ParagraphAlignment.Right;

            // Draws one rule across every footer column, above the print time.
            bannerFooter.SetEdge(0, 0, bannerFooter.Columns.Count, 1, Edge.Top, BorderStyle.Single, 0.5, HRColour);

            Table detailTable = section.AddTable();

            detailTable.Rows.Alignment = RowAlignment.Center;
            // MigraDoc tries to keep all rows of this table on one page.
            detailTable.KeepTogether = true;

            // The column widths add up to 17.25 cm, and the rows are centred within the page.
            AddColumn(detailTable, Unit.FromCentimeter(1.25), ParagraphAlignment.Left);
            AddColumn(detailTable, Unit.FromCentimeter(2.5), ParagraphAlignment.Left); // barcode
            AddColumn(detailTable, Unit.FromCentimeter(1.5), ParagraphAlignment.Left);
            AddColumn(detailTable, Unit.FromCentimeter(2.0), ParagraphAlignment.Left);
            AddColumn(detailTable, Unit.FromCentimeter(2.0), ParagraphAlignment.Center);
            AddColumn(detailTable, Unit.FromCentimeter(6), ParagraphAlignment.Left); // event
            AddColumn(detailTable, Unit.FromCentimeter(2), ParagraphAlignment.Left);
            
            Row mainHeader = detailTable.AddRow();
            // A heading row is repeated at the top of each page when the table breaks across
            // pages.
            mainHeader.HeadingFormat = true;

            AddHeaderHeading(mainHeader, 0, "");
            AddHeaderHeading(mainHeader, 1, "Barcode");
            AddHeaderHeading(mainHeader, 2, "Pos");
            AddHeaderHeading(mainHeader, 3, "Date");
            AddHeaderHeading(mainHeader, 4, "Restricted");
            AddHeaderHeading(mainHeader, 5, "Event");
            AddHeaderHeading(mainHeader, 6, "");

            // Descending order on a bool puts true first, so tyres registered for this event come
            // first, newest FirstRegistered first within each group.
            foreach (var tyre in _competitorTyres.OrderByDescending(x => x.RegisteredForThisEvent).ThenByDescending(x => x.FirstRegistered))
            {
                // Resets for each tyre so that type, barcode and position are written only once,
                // leaving the cells below blank to group the tyre's rows.
                bool first = true;

                // Account rows come before the others, then newest event first. A tyre with an
                // empty History adds no rows at all, and History must not be null.
                foreach (var tyreAudit in tyre.History.OrderByDescending(x => x.IsAccountTyre).ThenByDescending(x => x.EventDate))
                {
                    Row historyRow = AddStripedRow(detailTable, 1);

                    if (first)
                    {
                        AddTextToCell(document, historyRow.Cells[0], tyre.ItemType.ToString(), 9.0, '…');
                        AddTextToCell(document, historyRow.Cells[1], tyre.Barcode, 9.0, '…');
                        AddTextToCell(document, historyRow.Cells[2], FormatPosition(tyre.TyreType), 9.0, '…');
                    }

                    AddTextToCell(document, historyRow.Cells[3], tyreAudit.EventDate.ToShortDateString(), 9.0, '…');
                    AddTextToCell(document, historyRow.Cells[4], tyreAudit.Restricted ? "Y" : "", 9.0, '…');

                    if (!tyreAudit.IsAccountTyre)
                    {
                        // Merges the Event cell into the last column to give 8 cm of width,
                        // because a row that is not an account row never uses that column.
                        historyRow.Cells[5].MergeRight = 1;

                        Paragraph eventData = AddTextToCell(document, historyRow.Cells[5], "[" + tyreAudit.EventVenue + ": " + tyreAudit.EventName + "]", 9.0, '…');
                        eventData.Format.Font.Italic = true;
                        eventData.Format.Font.Bold = true;
                    }
                    else
                    {
                        // Account rows keep the last column separate so it can hold the
                        // unregistered marker.
                        AddTextToCell(document, historyRow.Cells[5], tyreAudit.EventName, 9.0, '…');

                        if (tyreAudit.Unregistered)
                        {
                            Paragraph unreg = AddTextToCell(document, historyRow.Cells[6], "unregistered", 8.0, '…');
                            unreg.Format.Font.Italic = true;
                            unreg.Format.Font.Bold = true;
                        }
                    }

                    first = false;
                }
            }

            return document;
        }

        /// <summary>
        /// Joins the two parts as "T - L" when type T and location L are both non-blank. Otherwise
        /// it returns the type, or the location when the type is blank, and that location may
        /// itself be blank.
        /// </summary>
        private string FormatPosition(TyreType tyreType)
        {
            var type = tyreType.ToTypeString();
            var location = tyreType.ToLocationString();

            if (!string.IsNullOrWhiteSpace(location) && !string.IsNullOrWhiteSpace(type))
            {
                return type + " - " + location;
            }

            return string.IsNullOrWhiteSpace(type) ? location : type;
        }


        /// <summary>
        /// Writes a 12pt bold heading into the given cell of the heading row. The first and last
        /// headings are empty strings.
        /// </summary>
        private void AddHeaderHeading(Row mainHeader, int ix, string heading)
        {
            Paragraph para = mainHeader.Cells[ix].AddParagraph(heading);
            para.Format.Font.Size = 12.0;
            para.Format.Font.Bold = true;
        }
    }
}
