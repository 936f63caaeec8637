/*
 * Base screen for a report that fills a bindable result list and then prints it or exports it to
 * PDF. A subclass supplies the rows through RefreshResults and builds the printable report in
 * CreateReport, which both output paths run on a background thread. The Printing flag and the row
 * count feed the CanPrint and CanPrintToPdf guards that Caliburn.Micro uses to enable the matching
 * actions, so a change to either one raises both guards.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Controls;
using ObriNo.Core.Extensions;
using System.Collections.Generic;
using System.Linq;
using ObriNo.Core.Infrastructure;
using ObriNo.Scanning.Wpf.Infrastructure;
using ObriNo.Scanning.Wpf.Reports;
using Caliburn.Micro;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event.Reports
{
    public interface IReportViewModel
    {
        string Name { get; }
        int Order { get; }

        Task PrintToPdf();

        Task Print();
    }

    public abstract class ReportViewModel<T> : ScreenEx, IReportViewModel
    {
        private bool _printing;

        protected ReportViewModel(string name, int order)
        {
            Name = name;

            Order = order;

            Results = new BindableCollection<T>();
        }

        public IObservableCollection<T> Results { get; }

        public string Name { get; }
        public int Order { get; }

        /// <summary>
        /// Both actions are disabled while the list is empty or an output is running, so a second
        /// print cannot start.
        /// </summary>
        public bool CanPrintToPdf => Results.Any() && !Printing;

        public bool CanPrint => Results.Any() && !Printing;

        public bool Printing
        {
            get { return _printing; }
            private set
            {
                _printing = value;

                NotifyOfPropertyChange(() => CanPrintToPdf);
                NotifyOfPropertyChange(() => CanPrint);
            }
        }

        /// <summary>
        /// Re-raises the guards because whether the list is empty decides whether output is
        /// allowed.
        /// </summary>
        protected void RefreshResults(IEnumerable<T> results)
        {
            Results.Clear();

            Results.AddRange(results);

            NotifyOfPropertyChange(() => CanPrintToPdf);
            NotifyOfPropertyChange(() => CanPrint);
        }

        public async Task PrintToPdf()
        {
            Printing = true;

            // Exporting and opening the file also run off the UI thread. Any exception ends the
            // work quietly, and Printing is cleared afterwards either way.
            await Task.Run(() =>
            {
                try
                {
                    var report = CreateReport();

                    var path = PrivenexFolders.GetMyDocumentsPath(null);

                    path = report.ExportToPdf(path);

                    Process.Start(path);
                }
                catch (Exception) { }
            });

            Printing = false;
        }

        public async Task Print()
        {
            Printing = true;

            try
            {
                // After the await, the dialog and the printing run back on the calling thread.
                var report = await Task.Run(() => CreateReport());

                await PrintDocument(report);
            }
            catch (Exception) { }

            Printing = false;
        }

        protected Task PrintDocument(Report report)
        {
            // Wraps synchronous printing in a task so that a failure is rethrown at Print's await.
            var tcs = new TaskCompletionSource<bool>();

            try
            {
                if (report != null)
                {
                    var pd = new PrintDialog
                    {
                        PageRangeSelection = PageRangeSelection.AllPages,
                        UserPageRangeEnabled = false
                    };

                    if (pd.ShowDialog().IsTrue())
                    {
                        // A ticket with no copy count prints one copy.
                        short copies = (short)(pd.PrintTicket.CopyCount ?? 1);
                        string printer = pd.PrintQueue.FullName;

                        report.Print(printer, copies);
                    }

                    // Also reached when the dialog is cancelled, so cancelling ends normally.
                    tcs.SetResult(true);
                }
            }
            catch (Exception e)
            {
                tcs.SetException(e);
            }

            return tcs.Task;
        }

        protected abstract Report CreateReport();

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // Clears a leftover Printing flag when the screen is activated again.
            Printing = false;

            await base.OnActivateAsync(cancellationToken);
        }
    }
}
