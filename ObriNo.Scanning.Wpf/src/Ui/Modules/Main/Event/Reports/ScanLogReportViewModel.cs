/*
 * Lets the user pick a time range, fetches scan log entries for it from the service, and shows
 * them as display-ready rows that can also be exported as a printed report. Search fills the
 * shared Results collection, and CreateReport later reads that same collection, so a report only
 * contains what the last search or activation put there. Activation resets the range and empties
 * the results.
 */
using ObriNo.Scanning.Wpf.Reports;
using System.Threading;
using ObriNo.Scanning.Wpf.Service;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event.Reports
{
    public class ScanLogReportViewModel : ReportViewModel<ScanLogReportViewModel.ScanLogResultViewModel>
    {
        private readonly IService _service;
        private DateTime _fromDate;
        private DateTime _toDate;

        public ScanLogReportViewModel(IService service) : base("Scan log", 10)
        {
            _service = service;
        }




        public DateTime FromDate
        {
            get => _fromDate;
            // Set updates the field and raises change notification so bound date pickers and the
            // view stay in sync.
            set => Set(ref _fromDate, value);
        }

        public DateTime ToDate
        {
            get => _toDate;
            set => Set(ref _toDate, value);
        }




        public async Task Search()
        {
            try
            {
                // The service call runs on a thread-pool thread so the UI stays responsive while
                // the log is loaded.
                var scanlogs = await Task.Run(() => _service.GetScanLog(FromDate, ToDate));

                // Each log entry becomes a row of plain strings; the scan time is formatted as
                // day-month-two-digit-year with 24-hour hours and minutes and no seconds.
                RefreshResults(scanlogs.Select(l => new ScanLogResultViewModel
                {
                    Barcode = l.Barcode,
                    ScanType = l.ScanType,
                    FormatedScanTime = l.ScanTime.ToString("dd-MM-yy HH:mm"),
                    CompetitorName = l.CompetitorName,
                    CompetitorClassAndNumber = l.CompetitorClassAndNumber,
                    ScannerName = l.ScannerName
                }));
            }
            catch (Exception)
            { }
        }

        protected override ObriNo.Scanning.Wpf.Reports.Report CreateReport()
        {
            var report = new ObriNo.Scanning.Wpf.Reports.Report();

            report.PrepareReport(new ReportModel()
            {
                ReportName = "Scan Log",
                Columns = new List<ReportColumn>
                {
                    new ReportColumn("Time", "Time", 2.5, ReportTextAlignment.Left),
                    new ReportColumn("Barcode", "Barcode", 2.5, ReportTextAlignment.Left),
                    new ReportColumn("Type", "Type", 2.5, ReportTextAlignment.Left),
                    new ReportColumn("Cls", "Cls/No.", 2.5, ReportTextAlignment.Left),
                    new ReportColumn("CompName", "Competitor Name", 6, ReportTextAlignment.Left),
                    new ReportColumn("Scanner", "Scanner", 2, ReportTextAlignment.Left),
                },
                Data = Results.Select(x => new ReportData(new List<Val>
                {
                    new Val("Time", x.FormatedScanTime),
                    new Val("Barcode",x.Barcode),
                    new Val("Type",x.ScanType),
                    new Val("Cls",x.CompetitorClassAndNumber),
                    new Val("CompName",x.CompetitorName),
                    new Val("Scanner",x.ScannerName)
                })).ToList()
            });


            return report;
        }

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);
            // The default range runs from midnight today to the moment the screen is activated.
            FromDate = DateTime.Today;
            ToDate = DateTime.Now;

            // Results are cleared on every activation, so rows from an earlier visit are not shown
            // until Search runs again.
            RefreshResults(Enumerable.Empty<ScanLogResultViewModel>());
        }

        public class ScanLogResultViewModel
        {
            public string FormatedScanTime { get; set; }

            public string Barcode { get; set; }

            public string ScanType { get; set; }

            public string CompetitorClassAndNumber { get; set; }

            public string CompetitorName { get; set; }
            public string ScannerName { get; set; }
        }
    }
}
