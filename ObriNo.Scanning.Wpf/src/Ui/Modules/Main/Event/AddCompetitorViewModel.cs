/*
 * Collects a new competitor's number, name, licence number and pass barcode for one class of an
 * event and hands them to the service. Initialize must run first, because it stores the event and
 * the close callback, resolves the class and blanks the inputs. The CanSaveChanges guard and the
 * IDataErrorInfo indexer apply the same rule: number and name must not be blank. SaveChanges
 * closes the dialog only after the service call succeeds.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ObriNo.Scanning.Wpf.Infrastructure;
using ObriNo.Scanning.Wpf.Service;
using ObriNo.Scanning.Wpf.Service.Contracts;
using Caliburn.Micro;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
    public class AddCompetitorViewModel : ScreenEx, IDataErrorInfo
    {
        private readonly IService _service;
        private int _classId;
        private string _classCode;
        private string _className;
        private EventInfo _eventInfo;
        private Action _closeAction;
        private string _number;
        private string _name;
        private string _licenceNumber;
        private string _passBarcode;
        private string _saveError;

        public AddCompetitorViewModel(IService service)
        {
            _service = service;
        }

        /// <summary>
        /// Finds the class by scanning every class the service returns. When no id matches,
        /// _classId keeps its earlier value (0 on a fresh instance), and the code and name labels
        /// stay as they were.
        /// </summary>
        public async Task Initialize(int classId, EventInfo eventInfo, Action closeAction)
        {
            _eventInfo = eventInfo;
            _closeAction = closeAction;

            var @class = (await _service.GetClasses())
                .FirstOrDefault(x => x.ClassId == classId);

            if (@class != null)
            {
                _classId = @class.ClassId;
                ClassCode = @class.ClassCode;
                ClassName = @class.ClassName;
            }

            // Resetting through the setters blanks a reused dialog and raises change
            // notifications, including CanSaveChanges, so saving starts disabled.
            Number = "";
            Name = "";
            LicenceNumber = "";
            PassBarcode = "";
            SaveError = "";
        }

        public string ClassCode
        {
            get => _classCode;
            set => Set(ref _classCode, value);
        }

        public string ClassName
        {
            get => _className;
            set => Set(ref _className, value);
        }

        public string Number
        {
            get => _number;
            set
            {
                Set(ref _number, value);
                // CanSaveChanges is computed, so it needs its own change notice here.
                // Caliburn.Micro binds it as the guard for SaveChanges by name.
                NotifyOfPropertyChange("CanSaveChanges");
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                Set(ref _name, value);
                NotifyOfPropertyChange("CanSaveChanges");
            }
        }

        public string LicenceNumber
        {
            get => _licenceNumber;
            set => Set(ref _licenceNumber, value);
        }

        public string PassBarcode
        {
            get => _passBarcode;
            set => Set(ref _passBarcode, value);
        }

        public string SaveError
        {
            get => _saveError;
            set => Set(ref _saveError, value);
        }

        public bool CanSaveChanges => !String.IsNullOrWhiteSpace(Number) && !String.IsNullOrWhiteSpace(Name);

        public async Task SaveChanges()
        {
            // Clears the message from an earlier attempt. If AddCompetitor throws, the dialog
            // stays open and shows the exception text instead.
            SaveError = null;

            try
            {
                await _service.AddCompetitor(_eventInfo.EventId, _classId, Number, Name, LicenceNumber, PassBarcode);
                _closeAction?.Invoke();
            }
            catch (Exception e)
            {
                SaveError = e.Message;
            }
        }

        public void CancelChanges()
        {
            _closeAction?.Invoke();
        }

        /// <summary>
        /// Answers WPF's per-property validation. Only Number and Name have rules, matching
        /// CanSaveChanges, and null means the value is valid.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "Number":
                        if (String.IsNullOrWhiteSpace(Number))
                        {
                            return "Please enter the driver's number";
                        }
                        break;
                    case "Name":
                        if (String.IsNullOrWhiteSpace(Name))
                        {
                            return "Please enter the driver's name";
                        }
                        break;
                }

                return null;
            }
        }

        public string Error { get; }
    }
}
