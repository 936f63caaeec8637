/*
 * Drives the main application screen: it conducts the injected modules with one active at a time,
 * checks the local licence, offers access-code redemption when that check fails, and prompts for
 * software updates. Initialization starts the licence check in the background, and only a valid
 * licence goes on to look for a release; accepting the update prompt shuts the application down.
 * Activation loads the modules and starts three subscriptions, which deactivation disposes: a
 * one-second clock refresh, an hourly update check and public-network reports. Each reported
 * public network becomes a PublicNetworkViewModel with a warning message and a command that opens
 * network settings for that adapter.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using Privenex.Licencing;
using ObriNo.Core.Extensions;
using ObriNo.Core.Infrastructure.Logging;
using ObriNo.Core.UI.Infrastructure;
using ObriNo.Scanning.Wpf.Infrastructure;
using ObriNo.Scanning.Wpf.Properties;
using ObriNo.Scanning.Wpf.Ui.Modules;
using Privenex.Updater;
using Caliburn.Micro;
using MahApps.Metro.Controls.Dialogs;
using Action = System.Action;

namespace ObriNo.Scanning.Wpf.Ui.Shell
{
    public class AppViewModel : Conductor<IScreen>.Collection.OneActive, IAppViewModel
    {
        private readonly IEnumerable<IModule> _modules;
        private readonly IDispatcherScheduler _dispatcherScheduler;
        private readonly ILicenceServiceClient _licenceServiceClient;
        private readonly IUpdateProcessor _updateProcessor;
        private readonly ILogger _logger;
        private readonly IDialog _dialog;
        private readonly INetworkMonitor _networkMonitor;
        /// <summary>
        /// Backing list for PublicNetworks; each network report replaces its whole content rather
        /// than merging.
        /// </summary>
        private readonly BindableCollection<PublicNetworkViewModel> _publicNetworks;
        /// <summary>
        /// These three subscriptions are created in OnActivateAsync and disposed in
        /// OnDeactivateAsync, so they are null before the first activation.
        /// </summary>
        private IDisposable _timerSubscription;
        private IDisposable _updatesSubscription;
        private IDisposable _networkSubscription;
        private bool _isLicenseInvalid;
        private string _licenseError;
        private bool _showImportedLicenseInvalid;
        private bool _showImportedLicenseValid;
        private string _accessCode;
        private string _licensedTo;
        private string _accessCodeError;
        private bool _canRetry;

        public AppViewModel(IEnumerable<IModule> modules,
            IDispatcherScheduler dispatcherScheduler,
            ILicenceServiceClient licenceServiceClient,
            IUpdateProcessor updateProcessor,
            INetworkMonitor networkMonitor,
            ILogger logger,
            IDialog dialog)
        {
            _modules = modules;
            _dispatcherScheduler = dispatcherScheduler;
            _licenceServiceClient = licenceServiceClient;
            _updateProcessor = updateProcessor;
            _networkMonitor = networkMonitor;
            _logger = logger;
            _dialog = dialog;
            IsLicenseInvalid = false;
            _publicNetworks = new BindableCollection<PublicNetworkViewModel>();
        }

        /// <summary>
        /// Formatted on every read as 24-hour hours and minutes, e.g. 14:05; the view refreshes
        /// only because the one-second timer raises change notification for it.
        /// </summary>
        public string CurrentTime => DateTime.Now.ToString("HH:mm");

        public bool ShowImportedLicenseInvalid
        {
            get => _showImportedLicenseInvalid;
            set => Set(ref _showImportedLicenseInvalid, value);
        }

        public string AccessCodeError
        {
            get => _accessCodeError;
            set => Set(ref _accessCodeError, value);
        }

        public string LicensedTo
        {
            get => _licensedTo;
            set => Set(ref _licensedTo, value);
        }

        public bool ShowImportedLicenseValid
        {
            get => _showImportedLicenseValid;
            set => Set(ref _showImportedLicenseValid, value);
        }

        public IObservableCollection<PublicNetworkViewModel> PublicNetworks => _publicNetworks;

        public bool IsLicenseInvalid
        {
            get => _isLicenseInvalid;
            set => Set(ref _isLicenseInvalid, value);
        }

        public string LicenseError
        {
            get => _licenseError;
            set => Set(ref _licenseError, value);
        }

        public bool CanRetry
        {
            get => _canRetry;
            // Also notifies ShowRetryLicenceValidation, because that property is computed from
            // CanRetry and has no setter of its own to raise the change.
            set { Set(ref _canRetry, value); NotifyOfPropertyChange( "ShowRetryLicenceValidation" ); }
        }

        public bool ShowRetryLicenceValidation => CanRetry;

        /// <summary>
        /// Reruns the whole startup sequence, so a successful retry also goes on to the update
        /// check and may end with the application exiting.
        /// </summary>
        public Task RetryLicenceValidation()
        {
            return PreStartupChecks();
        }

        public string AccessCode
        {
            get => _accessCode;
            set => Set(ref _accessCode, value);
        }

        protected override async Task OnInitializeAsync(CancellationToken cancellationToken)
        {
            await base.OnInitializeAsync(cancellationToken);

            try
            {
                // Not awaited, so initialization finishes without waiting for the licence or
                // update checks; PreStartupChecks logs its own exceptions, so this continuation
                // only sees faults that escape that handler.
                PreStartupChecks().ContinueWith(t =>
                {
                    if (t.IsFaulted && t.Exception != null)
                    {
                        _logger.Error("Error validating licence", t.Exception);
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.Error("Error validating licence", ex);
            }
        }

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);

            // Runs on every activation, so the module list is rebuilt each time rather than
            // accumulated.
            LoadModules();

            // ObserveOn moves each tick from the interval's background scheduler onto the
            // dispatcher scheduler before the handler runs.
            _timerSubscription = Observable.Interval(TimeSpan.FromSeconds(1))
                .ObserveOn(_dispatcherScheduler)
                .Subscribe(_ => NotifyOfPropertyChange(() => CurrentTime));

            // The first tick comes one hour after activation; the check at startup comes from
            // CheckForUpdate instead.
            _updatesSubscription = Observable.Interval(TimeSpan.FromHours(1))
                .ObserveOn(_dispatcherScheduler)
                .Subscribe(async _ => await CheckForSoftwareUpdate());

            // The subscription is in place before Initialize is called, so it can receive any
            // report that Initialize produces.
            _networkSubscription = _networkMonitor.PublicNetworksFound
                .Subscribe(pw => UpdatePublicNetworks(pw));
            _networkMonitor.Initialize();
        }

        /// <summary>
        /// Each report is treated as the full current set: an empty list clears every warning.
        /// </summary>
        private void UpdatePublicNetworks(List<NetworkAdapter> publicNetworks)
        {
            _publicNetworks.Clear();
            _publicNetworks.AddRange(publicNetworks.Select(pn => PublicNetworkViewModel.FromPublicNetwork(_networkMonitor, pn)));
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            await base.OnDeactivateAsync(close, cancellationToken);

            // Stops the clock, the hourly update check and network reports; the next activation
            // creates fresh subscriptions.
            _timerSubscription.SafeDispose();
            _updatesSubscription.SafeDispose();
            _networkSubscription.SafeDispose();
        }

        private void LoadModules()
        {
            Items.Clear();
            // Modules are added in ascending Order; OrderBy is stable, so modules with equal Order
            // keep their injected sequence.
            foreach (var module in _modules.OrderBy(x => x.Order))
            {
                Items.Add(module);
            }

            // The first module after sorting becomes the active screen; First throws if no modules
            // were injected, and the returned task is not awaited.
            ActivateItemAsync(Items.First());
        }

        /// <summary>
        /// Runs the licence check, then the update check only if the licence is valid; an accepted
        /// update shuts the application down. Exceptions are logged as fatal and not rethrown, so
        /// the returned task completes normally after a logged error.
        /// </summary>
        private async Task PreStartupChecks()
        {
            try
            {
                var validateLicenseTask = await Task.Run(async () => await ValidateLicense());
                if (!validateLicenseTask)
                {
                    return;
                }

                // Task.Run with an async delegate unwraps the inner task, so this await yields the
                // user's yes or no answer.
                var checkForUpdate = await Task.Run(CheckForUpdate);

                if (checkForUpdate)
                {
                    // Reached only after the user accepted the install, which CheckForUpdate has
                    // already started.
                    Exit();
                }
            }
            catch (Exception ex)
            {
                _logger.Fatal("Error validating licence", ex);
            }
        }

        /// <summary>
        /// Clears the licence and redemption flags first so results from an earlier attempt are not
        /// shown while this one runs; AccessCodeError and LicensedTo are left untouched.
        /// </summary>
        private async Task<bool> ValidateLicense()
        {
            ShowImportedLicenseInvalid = false;
            ShowImportedLicenseValid = false;
            IsLicenseInvalid = false;
            LicenseError = string.Empty;

            _logger.Info("Validating license");
            var (successful, error, canRetry) =
                await _licenceServiceClient.ValidateLocalLicence();

            // A failed validation sets IsLicenseInvalid, and the error text and retry flag are
            // copied exactly as the client returned them.
            IsLicenseInvalid = !successful;
            LicenseError = error;
            CanRetry = canRetry;


            return successful;
        }

        /// <summary>
        /// Redeems whatever AccessCode currently holds and does not rerun the startup checks, so
        /// IsLicenseInvalid stays set until Continue is called. On failure,
        /// ShowImportedLicenseValid and LicensedTo keep any values from an earlier success.
        /// </summary>
        public async Task RedeemAccessCode()
        {
            var (successful, error) = await _licenceServiceClient.RedeemAccessCode(AccessCode);
            if (successful)
            {
                ShowImportedLicenseValid = true;
                ShowImportedLicenseInvalid = false;
                // Read from the client after redemption, so it shows the name of the licence just
                // imported.
                LicensedTo = _licenceServiceClient.LicenceName;
            }
            else
            {
                ShowImportedLicenseInvalid = true;
                AccessCodeError = error;
            }

        }

        /// <summary>
        /// Only hides the invalid-licence state; it neither revalidates nor runs the update check.
        /// </summary>
        public void Continue()
        {
            IsLicenseInvalid = false;
        }

        private async Task<bool> CheckForUpdate()
        {
            var update = _updateProcessor.IsReleaseAvailable();
            
            // Item1 is tested as the availability flag, and Item2 supplies the release's version
            // and creation date for the message.
            if (update.Item1)
            {
                var title = "Update available";
                var message =
                    $"There is an update available (v{update.Item2.Version}, {update.Item2.CreatedAt:dd-MMM-yyyy}).{Environment.NewLine}Do you wish to install it now?";

                var yesNoSettings = new MetroDialogSettings
                {
                    AffirmativeButtonText = "Yes, install now",
                    NegativeButtonText = "No, install later"
                };
                var install = await _dialog.ShowMessageAsync(title, message, MessageDialogStyle.AffirmativeAndNegative, yesNoSettings);
                if (install == MessageDialogResult.Affirmative)
                {
                    // The install is started before true is returned, after which PreStartupChecks
                    // exits the application.
                    _updateProcessor.InstallUpdate(update.Item2, Settings.Default.UpdaterPath);
                }

                return install == MessageDialogResult.Affirmative;
            }

            // When no release is found, a background CheckForUpdates run is started and not
            // awaited; its outcome never changes the false returned here.
            Task.Run(async () => await CheckForSoftwareUpdate());

            return false;
        }

        /// <summary>
        /// Shared by the startup path and the hourly timer; any failure from CheckForUpdates is
        /// logged here rather than propagated to either caller.
        /// </summary>
        private async Task CheckForSoftwareUpdate()
        {
            try
            {
                _logger.Info("Checking for updates");
                await _updateProcessor.CheckForUpdates(false);
            }
            catch (Exception ex)
            {
                _logger.Error("Error checking for software update", ex);
            }
        }

        private void Exit()
        {
            Application.Current.Shutdown(4);
        }
    }

    /// <summary>
    /// Display item for one adapter reported as public: a warning text plus a Fix command bound to
    /// that adapter.
    /// </summary>
    public class PublicNetworkViewModel
    {
        private readonly INetworkMonitor _networkMonitor;
        private readonly NetworkAdapter _publicNetwork;
        private readonly RelayCommand _fixCommand;

        /// <summary>
        /// Private, so instances are created only through FromPublicNetwork.
        /// </summary>
        private PublicNetworkViewModel(INetworkMonitor networkMonitor, NetworkAdapter publicNetwork)
        {
            _networkMonitor = networkMonitor;
            _publicNetwork = publicNetwork;
            _fixCommand = new RelayCommand(FixAdapter);
        }

        /// <summary>
        /// Asks the monitor to launch network settings for this adapter.
        /// </summary>
        private void FixAdapter()
        {
          _networkMonitor.LaunchWindows10NetworkSettings(_publicNetwork);
        }

        public static PublicNetworkViewModel FromPublicNetwork(INetworkMonitor networkMonitor, NetworkAdapter publicNetwork) 
            => new PublicNetworkViewModel(networkMonitor, publicNetwork);

        /// <summary>
        /// Only IPv4 addresses are listed, joined by commas; an adapter with one IPv4 and one IPv6
        /// address shows just the IPv4 one, and an adapter with none shows empty parentheses.
        /// </summary>
        public string Message => "WARNING: Network \"" + _publicNetwork.Name + "\" (" +
                                 string.Join(",", _publicNetwork.Addresses
                                     .Where(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)) +
                                 ") is set to Public.  If you use this connection to communicate with the scanners, please change it to Private";

        public System.Windows.Input.ICommand Fix => _fixCommand;

    }
}
