/*
 * Edits application settings: the import address and token, tyre recording and limit options, and
 * barcode settings for every ItemType value. Activation loads the stored settings straight into
 * fields and then sets _loaded. After that, each property setter and each item's change callback
 * schedules Save through the inherited one-second Delay, so a burst of edits collapses into one
 * save. Save reads every current value when it runs and sends them all together. Load and save
 * failures are shown through Error rather than thrown.
 */
using System;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using ObriNo.Core.UI.Infrastructure;
using ObriNo.Scanning.Wpf.Infrastructure;
using ObriNo.Scanning.Wpf.Models;
using ObriNo.Scanning.Wpf.Service;
using Caliburn.Micro;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Settings
{
    public class SettingsModuleViewModel : ScreenEx, IModule
    {
        private readonly IService _service;
        private string _importUrl;
        private string _importToken;
        private string _error;
        private int _slickTyreWarningThreshold;
        private int _maxTyresPerChamp;
        private bool _restrictTyres;
        private bool _recordTyreType;
        private int _maxRearTyresPerChamp;
        private int _maxFrontTyresPerChamp;
        private bool _recordWetTyres;
        private int _wetTyreWarningThreshold;
        private int _maxWetTyresPerChamp;
        private int _maxWetFrontTyresPerChamp;
        private int _maxWetRearTyresPerChamp;
        private bool _memberOnlyLimits;
        private bool _recordPracticeTyres;
        private int _practiceTyreWarningThreshold;
        /// <summary>
        /// Gate checked by Save; it becomes true only after a load completes and is never reset
        /// afterwards.
        /// </summary>
        private bool _loaded;

        public SettingsModuleViewModel(IService service)
        {
            _service = service;

            // One row per ItemType value. Each row's callback ignores the row passed in and
            // schedules the same debounced Save as the setters, because Save sends every row
            // anyway.
            ItemSettings = new BindableCollection<ItemSettingsViewModel>(Enum.GetValues(typeof(ItemType)).Cast<ItemType>()
                .Select(x => new ItemSettingsViewModel(x, i => Delay(1000, async () => await Save(), "settings"))));
        }

        public string Name { get { return "Settings"; } }
        public object Icon { get { return new SettingsIconViewModel(); } }
        public int Order { get { return 30; } }
        /// <summary>
        /// Rows are created once here; the collection itself is never replaced.
        /// </summary>
        public IObservableCollection<ItemSettingsViewModel> ItemSettings { get; }

        public string ImportUrl
        {
            get { return _importUrl; }
            set
            {
                Set(ref _importUrl, value);
                // Every saved setter follows the same pattern: store the value, raise the change,
                // then restart the one-second timer. Example: ImportUrl set at 0 ms and
                // ImportToken set at 400 ms cancel the first timer, so one Save runs near 1400 ms
                // and sends both values.
                Delay(1000,async () => await Save(), "settings");
            }
        }

        public string ImportToken
        {
            get { return _importToken; }
            set
            {
                Set(ref _importToken, value);
                Delay(1000, async () => await Save(), "settings");
            }
        }

        public bool RestrictTyres
        {
            get { return _restrictTyres; }
            set
            {
                Set(ref _restrictTyres, value);

                // Turning restriction off zeroes every limit through its setter. Each of those
                // calls restarts the timer, so all the resets still end in the single save
                // scheduled below.
                if(false == value)
                {
                    MaxTyresPerChamp = 0;
                    MaxFrontTyresPerChamp = 0;
                    MaxRearTyresPerChamp = 0;
                    MaxWetTyresPerChamp = 0;
                    MaxWetFrontTyresPerChamp = 0;
                    MaxWetRearTyresPerChamp = 0;
                    MemberOnlyLimits = false;
                }
                // ShowTyreRestrictions is computed from RestrictTyres and has no setter of its
                // own, so its change is raised here.
                NotifyOfPropertyChange("ShowTyreRestrictions");

                Delay(1000, async () => await Save(), "settings");
            }
        }

        public bool RecordWetTyres
        {
            get { return _recordWetTyres; }
            set
            {
                Set(ref _recordWetTyres, value);

                // Turning wet recording off zeroes the wet threshold and wet limits and also
                // clears MemberOnlyLimits, as the restriction reset does.
                if(false == value)
                {
                    WetTyreWarningThreshold = 0;
                    MaxWetTyresPerChamp = 0;
                    MaxWetFrontTyresPerChamp = 0;
                    MaxWetRearTyresPerChamp = 0;
                    MemberOnlyLimits = false;
                }

                NotifyOfPropertyChange("ShowTyreRestrictions");

                Delay(1000, async () => await Save(), "settings");
            }
        }

        public bool RecordPracticeTyres
        {
            get { return _recordPracticeTyres; }
            set
            {
                Set(ref _recordPracticeTyres, value);

                // Only the practice threshold depends on this flag.
                if(false == value)
                {
                    PracticeTyreWarningThreshold = 0;
                }

                Delay(1000, async () => await Save(), "settings");
            }
        }

        public bool ShowTyreRestrictions => RestrictTyres;

        public bool RecordTyreType
        {
            get { return _recordTyreType; }
            set
            {
                Set(ref _recordTyreType, value);
                Delay(1000, async () => await Save(), "settings");
            }
        }

        public int SlickTyreWarningThreshold
        {
            get { return _slickTyreWarningThreshold; }
            set { Set(ref _slickTyreWarningThreshold, value);
                Delay(1000,async () => await Save(), "settings");
            }
        }

        public int WetTyreWarningThreshold
        {
            get { return _wetTyreWarningThreshold; }
            set { Set(ref _wetTyreWarningThreshold, value);
                Delay(1000,async () => await Save(), "settings");
            }
        }

        public int PracticeTyreWarningThreshold
        {
            get { return _practiceTyreWarningThreshold; }
            set { Set(ref _practiceTyreWarningThreshold, value);
                Delay(1000,async () => await Save(), "settings");
            }
        }

        public int MaxTyresPerChamp
        {
            get { return _maxTyresPerChamp; }
            set {
                Set(ref _maxTyresPerChamp, value);
                Delay(1000, async () => await Save(), "settings");
            }
        }

        public int MaxFrontTyresPerChamp
        {
            get { return _maxFrontTyresPerChamp; }
            set {
                Set(ref _maxFrontTyresPerChamp, value);
                Delay(1000, async () => await Save(), "settings");
            }
        }

        public int MaxRearTyresPerChamp
        {
            get { return _maxRearTyresPerChamp; }
            set {
                Set(ref _maxRearTyresPerChamp, value);
                Delay(1000, async () => await Save(), "settings");
            }
        }

        public int MaxWetTyresPerChamp
        {
            get { return _maxWetTyresPerChamp; }
            set { Set(ref _maxWetTyresPerChamp, value);
                Delay(1000, async () => await Save(), "settings");
            }
        }

        public int MaxWetFrontTyresPerChamp
        {
            get { return _maxWetFrontTyresPerChamp; }
            set { Set(ref _maxWetFrontTyresPerChamp, value);
                Delay(1000, async () => await Save(), "settings");
            }
        }

        public int MaxWetRearTyresPerChamp
        {
            get { return _maxWetRearTyresPerChamp; }
            set { Set(ref _maxWetRearTyresPerChamp, value);
                Delay(1000, async () => await Save(), "settings");
            }
        }

        public bool MemberOnlyLimits
        {
            get { return _memberOnlyLimits; }
            set { Set(ref _memberOnlyLimits, value);
                Delay(1000, async () => await Save(), "settings");
            }
        }

        /// <summary>
        /// Its setter schedules no save, so Save can set and clear it without starting another
        /// save.
        /// </summary>
        public string Error
        {
            get { return _error; }
            set { Set(ref _error, value); }
        }

        /// <summary>
        /// Reloads on every activation. A null result gives defaults: empty strings, zero numbers
        /// and false flags. A non-null result has its GeneralTyreLimits and ItemSettings read
        /// directly.
        /// </summary>
        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            try
            {
                var settings = await _service.GetAppSettings();

                // Fields are written instead of properties so loading schedules no save, and so
                // the RestrictTyres and RecordWetTyres resets do not zero the values being loaded.
                _importUrl = settings == null ? string.Empty : settings.OmsBaseUri;
                _importToken = settings == null ? string.Empty : settings.OmsAuthToken;

                _recordTyreType = settings != null && settings.GeneralTyreLimits.RequireTyreType;
                _recordWetTyres = settings != null && settings.GeneralTyreLimits.RecordWetTyres;
                _recordPracticeTyres = settings != null && settings.GeneralTyreLimits.RecordPracticeTyres;
                _slickTyreWarningThreshold = settings == null ? 0 : settings.GeneralTyreLimits.SlickTyreWarningThreshold;
                _wetTyreWarningThreshold = settings == null ? 0 : settings.GeneralTyreLimits.WetTyreWarningThreshold;
                _practiceTyreWarningThreshold = settings == null ? 0 : settings.GeneralTyreLimits.PracticeTyreWarningThreshold;
                _restrictTyres = settings != null && settings.GeneralTyreLimits.RestrictTyres;
                _maxTyresPerChamp = settings == null ? 0 : settings.GeneralTyreLimits.MaxTyresPerChamp;
                _maxFrontTyresPerChamp = settings == null ? 0 : settings.GeneralTyreLimits.MaxFrontsPerChamp;
                _maxRearTyresPerChamp = settings == null ? 0 : settings.GeneralTyreLimits.MaxRearsPerChamp;
                _maxWetTyresPerChamp = settings == null ? 0 : settings.GeneralTyreLimits.MaxWetTyresPerChamp;
                _maxWetFrontTyresPerChamp = settings == null ? 0 : settings.GeneralTyreLimits.MaxWetFrontsPerChamp;
                _maxWetRearTyresPerChamp = settings == null ? 0 : settings.GeneralTyreLimits.MaxWetRearsPerChamp;
                _memberOnlyLimits = settings?.GeneralTyreLimits.MemberOnlyLimits ?? false;

                foreach (var item in ItemSettings)
                {
                    // Items missing from the stored list come back disabled with an empty format.
                    var existing = settings == null ? null : settings.ItemSettings.FirstOrDefault(x => x.ItemSettingType == item.ItemType);

                    // These assignments go through the item setters, whose callback schedules a
                    // save. It fires a second later, after _loaded is set below, and writes back
                    // the values just loaded.
                    item.IsEnabled = existing != null && existing.IsEnabled;
                    item.BarcodeFormat = existing == null ? string.Empty : existing.BarcodeFormat;
                }

                // Fields were written around the property setters, so every binding is refreshed.
                Refresh();
                _loaded = true;
            }
            catch (Exception exc)
            {
                // What the screen shows is left as it was: clearing the address and token through their setters
                // would schedule a save that overwrites the stored settings. Until a load succeeds, no edit saves.
                Error = "Unable to load settings, " + exc.Message;
            }

            // Base activation runs after loading, whether the load succeeded or failed.
            await base.OnActivateAsync(cancellationToken);
        }

        /// <summary>
        /// Sends the property values as they are when the timer fires, not when the edit was made,
        /// so the latest values are the ones stored.
        /// </summary>
        private async Task Save()
        {
            if (!_loaded)
                return;

            // Cleared first, so a message from an earlier failed load or save disappears once a
            // save is attempted.
            Error = null;

            try
            {
                // Limits map by name, except RecordTyreType to RequireTyreType and the Front/Rear
                // properties to the Fronts/Rears names. The item rows are passed as a deferred
                // Select projection, so they are read when the service enumerates them.
                await _service.SaveSettings(ImportUrl, ImportToken, new TyreLimits
                {
                    RequireTyreType = RecordTyreType,
                    RecordWetTyres = RecordWetTyres,
                    RecordPracticeTyres = RecordPracticeTyres,
                    SlickTyreWarningThreshold = SlickTyreWarningThreshold,
                    WetTyreWarningThreshold = WetTyreWarningThreshold,
                    PracticeTyreWarningThreshold = PracticeTyreWarningThreshold,
                    RestrictTyres = RestrictTyres,
                    MaxTyresPerChamp = MaxTyresPerChamp,
                    MaxFrontsPerChamp = MaxFrontTyresPerChamp,
                    MaxRearsPerChamp = MaxRearTyresPerChamp,
                    MaxWetTyresPerChamp = MaxWetTyresPerChamp,
                    MaxWetFrontsPerChamp = MaxWetFrontTyresPerChamp,
                    MaxWetRearsPerChamp = MaxWetRearTyresPerChamp,
                    MemberOnlyLimits = MemberOnlyLimits
                }, ItemSettings.Select(s => new AppItemSettings
                {
                    ItemSettingType = s.ItemType,
                    IsEnabled = s.IsEnabled,
                    BarcodeFormat = s.BarcodeFormat
                }));
            }
            catch(Exception exc)
            {
                // The edited values stay on screen, and the next edit schedules another attempt.
                Error = "Unable to save settings, " + exc.Message;
            }
        }

        /// <summary>
        /// Editable row for one ItemType; it reports each change to the parent through the callback
        /// given at construction.
        /// </summary>
        public class ItemSettingsViewModel : NotifyObject
        {
            private readonly Action<ItemSettingsViewModel> _settingChanged;
            private bool _isEnabled;
            private string _barcodeFormat;

            public ItemSettingsViewModel(ItemType type, Action<ItemSettingsViewModel> settingChanged)
            {
                _settingChanged = settingChanged;

                ItemType = type;
                // The enum name serves as the display text.
                BarcodeType = type.ToString();
            }

            public ItemType ItemType { get; }
            public string BarcodeType { get; }

            public bool IsEnabled {
                get { return _isEnabled; }
                set
                {
                    Set(ref _isEnabled , value);
                    // The callback runs on every assignment, including those made while loading,
                    // whatever Set does with an unchanged value.
                    _settingChanged(this);
                }
            }

            public string BarcodeFormat
            {
                get { return _barcodeFormat; }
                set
                {
                    Set(ref _barcodeFormat, value);
                    _settingChanged(this);
                }
            }
        }
    }
}
