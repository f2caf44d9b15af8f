/*
 * Checks the sensor's firmware against the firmware bundled with the installer and, when an
 * upgrade applies, downloads the bundled image to the sensor, then waits for it to come back. The
 * upgrade command runs the download on a worker thread with a per-run cancellation source. The
 * cancel command and backward navigation trip that source. Per-block callbacks move
 * UpgradeBlockNumber toward UpgradeMaxBlocks. After a successful download it polls the
 * configuration connection until the rebooted sensor answers or the configured wait runs out, then
 * refreshes the version fields. FWState drives ShouldUpgradeFirmware, and the three busy flags
 * drive whether the page can navigate.
 */
using System;
using System.Globalization;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using MultiSensorSetupWizard.Communication;
using MultiSensorSetupWizard.Models;
using MultiSensorSetupWizard.Services;
using ReactiveUI;
using Microsoft.Extensions.Configuration;

using static MultiSensorSetupWizard.Assets.Resources;

namespace MultiSensorSetupWizard.ViewModels
{
    public class FirmwareViewModel : PageViewModelBase, IDisposable
    {
        /// <summary>
        /// May be null; then both navigation directions are disabled and the device version getters
        /// fall back to the invalid version 0.0.
        /// </summary>
        private readonly Model? _model;
        private readonly IConfiguration _configuration;
        private readonly IMultiSensorFirmwareService _multiSensorFirmwareService;
        private readonly IFirmwareManagerService _firmwareManagerService;
        private readonly IMultiSensorConfigurationService _multiSensorConfigurationService;
        /// <summary>
        /// Null until the first upgrade run, so cancelling before any run does nothing. Each run
        /// replaces it, and Dispose releases the last one.
        /// </summary>
        private CancellationTokenSource? _firmwareCancellationTokenSource;

        public override string PageName => FirmwarePageName;

        public override string TitleBarText => FirmwarePageTitle;

        public FirmwareViewModel(Model? model, IConfiguration configuration, IMultiSensorFirmwareService multiSensorFirmwareService, IFirmwareManagerService firmwareManagerService, IMultiSensorConfigurationService multiSensorConfigurationService)
        {
            // Both commands run their work through the main-thread scheduler and report a bool
            // result; UpgradeCommand's result is true when no upgrade was needed or the upgrade
            // and reconnect succeeded.
            UpgradeCommand = ReactiveCommand.CreateFromObservable(Upgrade);
            CancelCommand = ReactiveCommand.CreateFromObservable(Cancel);
            _model = model;
            _configuration = configuration;
            _multiSensorFirmwareService = multiSensorFirmwareService;
            _firmwareManagerService = firmwareManagerService;
            _multiSensorConfigurationService = multiSensorConfigurationService;

            // Runs on every activation, so returning to the page re-reads versions from the
            // current configuration data. The subscriptions below are disposed on deactivation and
            // do not pile up across visits.
            this.WhenActivated(disposables =>
            {
                UpdateFirmwareInformation();

                //Handle any part of the model that should be reset when re-entering the page
                ErrorText = string.Empty;

                // True only for FirmwareUpdateRequired, so a device newer than the bundled
                // firmware (SetupWizardUpdateRequired) never enables the upgrade.
                this.WhenAnyValue(x => x.FWState)
                    .Subscribe(x => ShouldUpgradeFirmware = (x == FirmwareState.FirmwareUpdateRequired))
                    .DisposeWith(disposables);

                // CanNavigateNext and CanNavigatePrevious are computed from these flags and raise
                // nothing themselves, so any change to the flags re-raises both notifications.
                this.WhenAnyValue(x => x.ShouldUpgradeFirmware, x => x.IsUpgradeExecuting, x => x.IsDownloading)
                    .Subscribe(_ => RaiseNavigateBothChanged())
                    .DisposeWith(disposables);
            });

            // Also filled at construction so the bound fields hold real values before the first
            // activation.
            UpdateFirmwareInformation();
        }

        /// <summary>
        /// Starts as "0.00", the invalid version formatted with two decimals.
        /// </summary>
        private string _includedFirmwareVersion = FormatVersion(InvalidFirmwareVersion);
        public string IncludedFirmwareVersion
        {
            get { return _includedFirmwareVersion; }
            set { this.RaiseAndSetIfChanged(ref _includedFirmwareVersion, value); }
        }

        private string _firmwareVersion = FormatVersion(InvalidFirmwareVersion);
        public string FirmwareVersion
        {
            get { return _firmwareVersion; }
            set { this.RaiseAndSetIfChanged(ref _firmwareVersion, value); }
        }

        /// <summary>
        /// Filled by UpdateFirmwareInformation as uppercase hex text.
        /// </summary>
        private string _hardwareVersion = "";
        public string HardwareVersion
        {
            get { return _hardwareVersion; }
            set { this.RaiseAndSetIfChanged(ref _hardwareVersion, value); }
        }

        private FirmwareState _fwState = FirmwareState.Unverified;
        public FirmwareState FWState
        {
            get { return _fwState; }
            set
            {
                this.RaiseAndSetIfChanged(ref _fwState, value);
            }
        }

        private bool _shouldUpgradeFirmware = false;
        public bool ShouldUpgradeFirmware
        {
            get { return _shouldUpgradeFirmware; }
            set
            {
                this.RaiseAndSetIfChanged(ref _shouldUpgradeFirmware, value);
            }
        }

        private bool _isUpgradeExecuting = false;
        public bool IsUpgradeExecuting
        {
            get { return _isUpgradeExecuting; }
            set
            {
                this.RaiseAndSetIfChanged(ref _isUpgradeExecuting, value);
            }
        }
        private bool _isDownloading = false;
        public bool IsDownloading
        {
            get { return _isDownloading; }
            set
            {
                this.RaiseAndSetIfChanged(ref _isDownloading, value);
            }
        }

        public int UpgradeMinBlocks => 0;
        private int _upgradeMaxBlocks = 0;
        /// <summary>
        /// Set to the number of firmware blocks before a download starts; with UpgradeMinBlocks
        /// fixed at 0 this gives the progress range.
        /// </summary>
        public int UpgradeMaxBlocks
        {
            get { return _upgradeMaxBlocks; }
            set
            {
                this.RaiseAndSetIfChanged(ref _upgradeMaxBlocks, value);
            }
        }
        private int _upgradeBlockNumber = 0;
        public int UpgradeBlockNumber
        {
            get { return _upgradeBlockNumber; }
            set
            {
                this.RaiseAndSetIfChanged(ref _upgradeBlockNumber, value);
            }
        }

        public ReactiveCommand<Unit, bool> UpgradeCommand { get; }
        private IObservable<bool> Upgrade() => Observable
            .StartAsync(UpgradeImplementation, RxApp.MainThreadScheduler);

        public ReactiveCommand<Unit, bool> CancelCommand { get; }
        private IObservable<bool> Cancel() => Observable
            .Start(CancelImplementation, RxApp.MainThreadScheduler);

        /// <summary>
        /// Unverified exists only until the first evaluation. SetupWizardUpdateRequired means the
        /// device runs newer firmware than the bundled one while downgrades are not allowed.
        /// </summary>
        public enum FirmwareState
        {
            Unverified,
            Ok,
            FirmwareUpdateRequired,
            SetupWizardUpdateRequired
        }

        /// <summary>
        /// Next stays blocked for the whole upgrade, including the reconnect wait. Previous is
        /// blocked only while the download itself runs, so the user can leave during the reconnect
        /// wait, which cancels it.
        /// </summary>
        public override bool CanNavigateNext => !(_model == null || IsUpgradeExecuting);

        public override bool CanNavigatePrevious => !(_model == null || IsDownloading);

        /// <summary>
        /// Cancels any running download or reconnect wait before leaving the page, so no work keeps
        /// touching the model after navigation.
        /// </summary>
        protected override Task<bool> NavigatePreviousImplementation()
        {
            CancelImplementation();
            return base.NavigatePreviousImplementation();
        }

        /// <summary>
        /// Pause between failed reconnect attempts; the total window comes from configuration
        /// through GetReconnectWaitTime.
        /// </summary>
        static readonly TimeSpan s_defaultTimeToWaitBetweenReconnects = TimeSpan.FromSeconds(2);
        TimeSpan GetReconnectWaitTime()
        {
            return TimeSpan.FromSeconds(Configuration.GetFirmwareUpgradeDelaySeconds(_configuration));
        }

        /// <summary>
        /// Reconnect the configuration connection.
        /// The sensor reboots after firmware upgrade, the wizard needs to reconnect through
        /// the configuration connection.
        /// </summary>
        private Task<bool> WaitForReconnect(TimeSpan totalTimeToWait, CancellationToken cancellationToken)
        {
            // Runs synchronously and blocks its thread while polling, which is why the caller
            // wraps it in Task.Run. A null model or missing connection returns false at once, and
            // the caller reports that as a restart timeout.
            if (_model == null)
            {
                return Task.FromResult(false);
            }

            if (_model.ConnectionInfo == null)
            {
                return Task.FromResult(false);
            }

            // StatusText shows the connecting message for the span of the polling loop.
            using (PropertyManagement.GetScopedPropertySetter(this, nameof(StatusText), StatusConnecting))
            {
                // Example: with a configured delay of 30 seconds and loads that fail quickly,
                // attempts repeat roughly every 2 seconds, about 15 in all, unless the token is
                // cancelled first.
                var deadline = DateTime.Now.Add(totalTimeToWait);
                while (DateTime.Now < deadline && !cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        // The first load that succeeds replaces the model's configuration data, so
                        // the versions refreshed afterwards come from the rebooted device.
                        _model.ConfigurationData = _multiSensorConfigurationService.Load(_model.ConnectionInfo);
                        return Task.FromResult(true);
                    }
                    catch
                    {
                        // If something fails, unwind and wait for more time
                        cancellationToken.WaitHandle.WaitOne(s_defaultTimeToWaitBetweenReconnects);
                    }
                }
            }

            // Reached on timeout or cancellation alike; both return false.
            this.LogDebug($"Failed to reconnect after {totalTimeToWait}");
            return Task.FromResult(false);
        }

        private async Task<bool> UpgradeImplementation()
        {
            // Re-evaluated at execution time. Ok returns success without downloading, which also
            // covers configuration that disables upgrades. A device newer than the bundle returns
            // failure.
            var fwState = GetFirmwareState();
            if (fwState == FirmwareState.Ok)
            {
                return true;
            }
            else if (fwState == FirmwareState.SetupWizardUpdateRequired)
            {
                return false;
            }

            if (!ShouldUpgradeFirmware)
            {
                return false;
            }

            // A new source is made for each run, and Cancel only reaches the most recent one.
            // The earlier source is disposed as it is replaced.
            _firmwareCancellationTokenSource?.Dispose();
            _firmwareCancellationTokenSource = new();
            // IsUpgradeExecuting is held for download and reconnect together, while IsDownloading
            // covers only the worker-thread download; navigation uses these two flags differently.
            using (PropertyManagement.GetScopedPropertySetter(this, nameof(IsUpgradeExecuting), true))
            {
                string firmwareUpgradeError = string.Empty;
                using (PropertyManagement.GetScopedPropertySetter(this, nameof(IsDownloading), true))
                {
                    // Runs on the thread pool so the UI stays responsive; the out parameter lands
                    // in the local string once the task completes.
                    await Task.Run(() => UpdateFirmwareIfRequired(_firmwareCancellationTokenSource.Token, out firmwareUpgradeError));
                }

                // Empty text means success; any failure message from the download becomes the
                // page's visible error.
                ErrorText = firmwareUpgradeError;
                if (ErrorText == "")
                {
                    this.LogInfo($"Successfully updated device firmware");

                    // The Device has rebooted because the firmware has been updated,
                    // reconnect for some time before giving up.
                    var reconnected = await Task.Run<bool>(() => WaitForReconnect(GetReconnectWaitTime(), _firmwareCancellationTokenSource.Token));
                    // On success, versions and FWState are re-read from the reloaded configuration
                    // data.
                    if (reconnected)
                    {
                        UpdateFirmwareInformation();
                    }
                    else
                    {
                        // Also reported when the reconnect wait was cancelled.
                        ErrorText = StatusFirmwareUpgradeRestartTimedOut;
                        this.LogError(ErrorText);
                    }
                }
                else
                {
                    this.LogError(ErrorText);
                }
            }
            // A cancelled download leaves FirmwareUpgradeCancelled in ErrorText, so the command
            // yields false.
            return ErrorText == string.Empty;
        }

        private bool CancelImplementation()
        {
            // Only signals the token; the download and the reconnect loop notice it themselves.
            // Returns true whether or not a run exists.
            _firmwareCancellationTokenSource?.Cancel();
            return true;
        }

        private void UpdateFirmwareIfRequired(CancellationToken cancellationToken, out string firmwareUpgradeError)
        {
            // Starts empty; each failure path sets a message and stops, and empty at exit means
            // the transfer completed.
            firmwareUpgradeError = string.Empty;
            try
            {
                // Example: device 1.20 and bundle 1.35 format as "1.20" and "1.35" in the status
                // message.
                StatusText = string.Format(
                    CultureInfo.CurrentCulture,
                    StatusStartingFirmwareUpgrade,
                    FormatVersion(GetDeviceFirmwareVersion()),
                    FormatVersion(GetIncludedFirmwareVersion()));
                this.LogInfo(StatusText);
                var firmware = _firmwareManagerService.GetInstallerFirmware();
                if (firmware == null)
                {
                    firmwareUpgradeError = StatusCurrentFirmwareCouldNotBeFound;
                    return;
                }

                if (_model!.ConnectionInfo == null)
                {
                    firmwareUpgradeError = ErrorConnectionFailed;
                    return;
                }

                // The progress range is reset to 0..block count before the transfer, so a second
                // run starts from an empty bar.
                var firmwareDownload = ProgramUpdateDtoConverter.ToFirmwareDownload(firmware);
                UpgradeBlockNumber = 0;
                UpgradeMaxBlocks = firmwareDownload.Blocks.Length;

                // A false return from the service is treated as cancellation.
                if (!_multiSensorFirmwareService.FirmwareDownload(
                    new MultiSensorConnectionInfo(_model!.ConnectionInfo),
                    firmwareDownload,
                    ShowFirmwareDownloadProgress,
                    cancellationToken))
                {
                    firmwareUpgradeError = FirmwareUpgradeCancelled;
                }
            }
            catch (System.Net.Sockets.SocketException e)
            {
                // Socket errors map to a connection failure; any other exception maps to the
                // generic invalid error. Both are logged.
                this.LogError(e);
                firmwareUpgradeError = ErrorConnectionFailed;
            }
            catch (Exception e)
            {
                this.LogError(e);
                firmwareUpgradeError = ErrorInvalid;
            }
        }

        /// <summary>
        /// Example: with 200 blocks the last callback carries index 199 and sets 200, which fills
        /// the bar up to UpgradeMaxBlocks.
        /// </summary>
        private void ShowFirmwareDownloadProgress(int blockNumber, FirmwareDownload firmwareDownload)
        {
            // Called from the download thread with the zero-based index of each block done; the
            // progress bar shows the count of blocks downloaded.
            UpgradeBlockNumber = blockNumber + 1;
        }

        /// <summary>
        /// Setting FWState here also updates ShouldUpgradeFirmware through the activation
        /// subscription while the page is active.
        /// </summary>
        private void UpdateFirmwareInformation()
        {
            IncludedFirmwareVersion = FormatVersion(GetIncludedFirmwareVersion());
            FirmwareVersion = FormatVersion(GetDeviceFirmwareVersion());
            // Example: hardware version 26 shows as "1A".
            HardwareVersion = GetDeviceHardwareVersion().ToString("X", CultureInfo.InvariantCulture);
            FWState = GetFirmwareState();
        }

        /// <summary>
        /// Configuration can disable the check and force Ok. Otherwise versions compare as exact
        /// floats. With downgrades allowed, any difference requires an update. Without them, device
        /// 1.20 against bundle 1.35 gives FirmwareUpdateRequired, and device 1.40 gives
        /// SetupWizardUpdateRequired. A missing bundle reads as 0.0, so any positive device version
        /// counts as newer.
        /// </summary>
        private FirmwareState GetFirmwareState()
        {
            if (Configuration.GetDisableFirmwareUpgrade(_configuration))
            {
                return FirmwareState.Ok;
            }

            var deviceFirmware = GetDeviceFirmwareVersion();
            var installerFirmware = GetIncludedFirmwareVersion();
            if (AllowFirmwareDowngrade)
            {
                if (deviceFirmware != installerFirmware)
                {
                    return FirmwareState.FirmwareUpdateRequired;
                }
            }
            else
            {
                if (deviceFirmware != installerFirmware)
                {
                    return deviceFirmware < installerFirmware ? FirmwareState.FirmwareUpdateRequired : FirmwareState.SetupWizardUpdateRequired;
                }
            }
            return FirmwareState.Ok;
        }

        private const string VersionFormat = "0.00";
        private const float InvalidFirmwareVersion = 0.0f;
        /// <summary>
        /// Invariant culture with two decimals: 1.5 becomes "1.50" in every UI language.
        /// </summary>
        private static string FormatVersion(float firmwareVersion)
        {
            return firmwareVersion.ToString(VersionFormat, CultureInfo.InvariantCulture);
        }

        private bool AllowFirmwareDowngrade => _firmwareManagerService.AllowFirmwareDowngrade;

        /// <summary>
        /// A missing firmware or version string becomes "0", which parses to 0.0; an unparsable
        /// string also gives 0.0. Invariant parsing accepts "1.35" regardless of UI culture.
        /// </summary>
        private float GetIncludedFirmwareVersion()
        {
            var installerFirmware = _firmwareManagerService.GetInstallerFirmware();
            var installerFirmwareVersionString = installerFirmware?.Version.Version;
            if (installerFirmwareVersionString == null)
            {
                installerFirmwareVersionString = InvalidFirmwareVersion.ToString(CultureInfo.InvariantCulture);
            }

            if (!float.TryParse(installerFirmwareVersionString, NumberStyles.Float, CultureInfo.InvariantCulture, out var installerFirmwareVersion))
            {
                return InvalidFirmwareVersion;
            }
            return installerFirmwareVersion;
        }

        private float GetDeviceFirmwareVersion()
        {
            // A null model yields 0.0.
            return _model?.ConfigurationData.DeviceInfo.FirmwareVersion ?? InvalidFirmwareVersion;
        }

        /// <summary>
        /// A null model yields 0, which displays as "0".
        /// </summary>
        private int GetDeviceHardwareVersion()
        {
            return _model?.ConfigurationData.DeviceInfo.HardwareVersion ?? 0;
        }

        #region IDisposable
        // To detect redundant calls
        private bool _disposedValue;

        /// <summary>
        /// _disposedValue turns repeat calls into no-ops. The cancellation source is the only
        /// resource released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _firmwareCancellationTokenSource?.Dispose();
                    _firmwareCancellationTokenSource = null;
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
