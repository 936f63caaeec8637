/*
 * Lets the user choose an event file and imports it through the service, handing the imported
 * event to whoever called StartImport. StartImport cancels any earlier pending task, resets the
 * path and busy flag, and returns a new task. Import then completes that task with the event or
 * with the service's exception, so StartImport must be called first. Browse fills the path from a
 * file dialog.
 */
using ObriNo.Core.UI.Infrastructure;
using ObriNo.Scanning.Wpf.Service;
using ObriNo.Scanning.Wpf.Service.Contracts;
using Microsoft.Win32;
using System;
using System.IO;
using System.Threading.Tasks;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.SelectEvent
{
    public class ImportFileViewModel : NotifyObject, IImportFileViewModel
    {
        private readonly IService _service;

        private string _filePath;

        public ImportFileViewModel(
            IService service)
        {
            _service = service;
        }

        public string FilePath
        {
            get { return _filePath; }
            set
            {
                Set(ref _filePath, value);
                NotifyOfPropertyChange(nameof(CanImport));
            }
        }

        /// <summary>
        /// Checked against the disk each time it is read, but only re-notified when FilePath or
        /// Importing changes. An import under way cannot be started again.
        /// </summary>
        public bool CanImport
        {
            get
            {
                return !Importing && !string.IsNullOrWhiteSpace(_filePath) && File.Exists(FilePath);
            }
        }

        /// <summary>
        /// Completed by Import; each StartImport cancels the old one and replaces it.
        /// </summary>
        private TaskCompletionSource<EventInfo> _tcs;
        private bool _importing;

        public bool Importing
        {
            get { return _importing; }
            set
            {
                Set(ref _importing, value);
                NotifyOfPropertyChange(nameof(ShowImportingMsg));
                NotifyOfPropertyChange(nameof(CanImport));
            }
        }

        public bool ShowImportingMsg => Importing;

        public Task<EventInfo> StartImport()
        {
            if (_tcs != null)
            {
                _tcs.TrySetCanceled();
            }
            _tcs = new TaskCompletionSource<EventInfo>();
            Importing = false;
            FilePath = string.Empty;
            return _tcs.Task;
        }

        public async Task Import()
        {
            // Also turns CanImport off; Import itself never sets it back, only the next
            // StartImport does.
            Importing = true;
            // The service call runs on the thread pool, and its result or exception goes to the
            // caller of StartImport rather than to Import's caller.
            await Task.Run(async () =>
            {
                try
                {
                    var evt = await _service.ImportEventFromFile(FilePath);
                    _tcs.SetResult(evt);
                }
                catch (Exception ex)
                {
                    _tcs.SetException(ex);
                }
            });
        }

        public void Browse()
        {
            var dlg = new OpenFileDialog
            {
                CheckFileExists = true,
                Multiselect = false,
                FileName = FilePath
            };
            if (dlg.ShowDialog() == true)
            {
                // Stores the absolute form of the chosen path.
                FilePath = new FileInfo(dlg.FileName).FullName;
            }
        }
    }
}
