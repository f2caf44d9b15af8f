/*
 * Drives the wizard's final review page: on each activation it gathers the summary items of all
 * pages, and when the user moves on it applies the configuration on a background thread. Applying
 * runs in a fixed order. It resolves the device's current address, pushes settings to the
 * MultiSensor, works out its new address, registers it with NetworkManager, configures the RTSP
 * server, then saves the device configurations. The stages share the model's ConfigurationResult,
 * and they report progress through StatusText and failures through ErrorText. Only a failed
 * MultiSensor update stops the sequence; later failures mark the result NotSuccessful, but the
 * remaining steps still run.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using MultiSensorSetupWizard.Models;
using MultiSensorSetupWizard.Assets;
using System.Diagnostics;
using MultiSensorSetupWizard.Services;
using System.Net;
using DynamicData;
using Microsoft.Extensions.Configuration;
using ReactiveUI;

namespace MultiSensorSetupWizard.ViewModels
{
    /// <summary>
    /// NavigateNextImplementation reports false only when the MultiSensor update fails; all other
    /// outcomes are carried in the model's ConfigurationResult.
    /// </summary>
    public class ReviewViewModel : PageViewModelBase
    {
        /// <summary>
        /// Save reads ConnectionInfo and ConfigurationData from this model and writes
        /// ConfigurationResult and DeviceConfiguration fields back into it.
        /// </summary>
        private readonly Model _model;
        private readonly IConfiguration _configuration;
        private readonly IDeviceConfigurationsService _deviceConfigurationsService;
        private readonly IMultiSensorConfigurationService _multiSensorConfigurationService;
        private readonly INetworkManagerConfigurationService _networkManagerConfigurationService;
        private readonly IMultiSensorRtspServerService _multiSensorRtspServerService;
        private readonly IDiscoveryService _discoveryService;

        public override string PageName => Resources.ReviewPageName;
        public override string TitleBarText => Resources.ReviewPageTitle;

        public override string NextButtonContent => Resources.Apply;

        /// <summary>
        /// Replacing the whole collection raises a change notification, while the per-activation
        /// Clear and AddRange refresh relies on the collection's own notifications.
        /// </summary>
        public ObservableCollection<SummaryItem> SummaryCollection
        {
            get => _summary;
            set => this.RaiseAndSetIfChanged(ref _summary, value);
        }
        private ObservableCollection<SummaryItem> _summary = new();

        public ReviewViewModel(
            ObservableCollection<PageViewModelBase> pages, 
            Model model, 
            IConfiguration configuration, 
            IDeviceConfigurationsService deviceConfigurationsService, 
            IMultiSensorConfigurationService multiSensorConfigurationService, 
            INetworkManagerConfigurationService networkManagerConfigurationService, 
            IMultiSensorRtspServerService multiSensorRtspServerService,
            IDiscoveryService discoveryService)
        {
            _model = model;
            _configuration = configuration;
            _deviceConfigurationsService = deviceConfigurationsService;
            _multiSensorConfigurationService = multiSensorConfigurationService;
            _networkManagerConfigurationService = networkManagerConfigurationService;
            _multiSensorRtspServerService = multiSensorRtspServerService;
            _discoveryService = discoveryService;

            // Runs every time the page is activated, so returning here after editing earlier pages
            // rebuilds the summaries instead of showing stale ones.
            this.WhenActivated((CompositeDisposable x) =>
            {
                SummaryCollection.Clear();
                // Flattens every page's items in page order; a page whose Summary returns null
                // contributes nothing instead of throwing.
                SummaryCollection.AddRange(pages.SelectMany(p => p.Summary() ?? Array.Empty<SummaryItem>()));
            });
        }

        protected override async Task<bool> NavigateNextImplementation()
        {
            // Save makes blocking device and service calls, including a discovery wait of up to
            // three minutes, so it runs on a thread-pool thread.
            return await Task.Run(Save);
        }

        /// <summary>
        /// Returns false only when UpdateMultiSensor fails; the bypass path and every later stage
        /// return true, with success or failure recorded in ConfigurationResult.
        /// </summary>
        private bool Save()
        {
            // When either setting is on, nothing is sent to any device or service; each setting is
            // checked again below so each one that is on gets its own warning.
            if (Configuration.GetDisableDeviceConnection(_configuration) ||
                Configuration.GetDisableDeviceUpdate(_configuration))
            {
                if (Configuration.GetDisableDeviceConnection(_configuration))
                {
                    this.LogWarn("No save attempted because DisableDeviceConnection is true");
                }
                if (Configuration.GetDisableDeviceUpdate(_configuration))
                {
                    this.LogWarn("No save attempted because DisableDeviceUpdate is true");
                }

                // The bypass path reports success and fills NetworkManagerInstance and
                // RtspEndpoint with fixed values, so these fields are set even though no service
                // was contacted.
                _model.ConfigurationResult = ConfigurationResult.Successful;
                if (_model.DeviceConfiguration != null)
                {
                    _model.DeviceConfiguration.NetworkManagerInstance = 1;
                    _model.DeviceConfiguration.RtspEndpoint = "MS01";
                }
                return true;
            }

            #region Update MultiSensor, NetworkManager, and RTSP Server
            // Set before any device work so that an early return leaves the result NotSuccessful;
            // it becomes Successful only after the MultiSensor accepts the settings.
            _model.ConfigurationResult = ConfigurationResult.NotSuccessful;

            // Captured before the update because the update may change the device's address; it is
            // later passed to NetworkManager as the original address and used as the new one when
            // the device was initially on DHCP.
            var oldIP = ResolveOriginalIPAddress();

            if (UpdateMultiSensor())
            {
                _model.ConfigurationResult = ConfigurationResult.Successful;
            }
            else
            {
                // A MultiSensor failure ends Save here: NetworkManager, RTSP and the
                // device-configuration save are all skipped, and ConfigurationResult stays
                // NotSuccessful.
                return false;
            }
            
            // Must run after the update, because a newly enabled DHCP setting only takes effect
            // once the device has applied the settings and restarted.
            var newIP = ResolveNewIPAddress(oldIP);
            if (_model.DeviceConfiguration != null)
            {
                _model.DeviceConfiguration.IpAddress = newIP;
            }

            // Receives the pre-update address as text; the new address is already stored in
            // DeviceConfiguration.IpAddress.
            var networkManagerConfigureResult = UpdateNetworkManager(oldIP.ToString());
                            
            if (networkManagerConfigureResult.Success)
            {
                if (_model.DeviceConfiguration != null)
                {
                    _model.DeviceConfiguration.NetworkManagerInstance = networkManagerConfigureResult.InstanceId;
                    _model.DeviceConfiguration.NetworkManagerNode = networkManagerConfigureResult.NodeId;
                }
                // The restart is not awaited, so Save can continue. RestartNetworkManager catches
                // its own exceptions, so a failed restart is only logged and never changes
                // ConfigurationResult.
                _ = Task.Run(() => RestartNetworkManager(networkManagerConfigureResult.InstanceId));
            }
            else
            {
                _model.ConfigurationResult = ConfigurationResult.NotSuccessful;
            }

            // Runs even when NetworkManager failed; the two stages are independent, and a failure
            // in either marks the overall result NotSuccessful.
            if (ConfigureRtspServer())
                _ = Task.Run(RestartRtspServer);
            else
                _model.ConfigurationResult = ConfigurationResult.NotSuccessful;

            // This runs even after partial failures, so whatever did succeed is kept. A failed
            // save is reported like the other failures.
            try
            {
                _deviceConfigurationsService.Save();
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                _model.ConfigurationResult = ConfigurationResult.NotSuccessful;
            }
            #endregion

            // Reached after any mix of NetworkManager, RTSP or save failures; for example, a
            // NetworkManager failure with RTSP success still returns true, with
            // ConfigurationResult NotSuccessful.
            return true;
        }
        
        /// <summary>
        /// Sends the configuration to the MultiSensor in two calls and replaces ConnectionInfo
        /// after each, so the second call uses the connection returned by the password change.
        /// </summary>
        private bool UpdateMultiSensor()
        {
            StatusText = Resources.StatusUpdatingMultiSensor;
            if (_model.ConnectionInfo == null)
            {
                this.LogError("Cannot save because ConnectionInfo is null");
                return false;
            }

            // Forced off on every save, whatever value the earlier pages set.
            _model.ConfigurationData.IsTimeDecorationEnabled = false;

            // Configured in seconds; a setting of 5, for example, becomes a five-second delay
            // passed to Save along with restart: true.
            var restartDelay = TimeSpan.FromSeconds(Configuration.GetRestartDelaySeconds(_configuration));

            this.LogInfo($"Saving to MultiSensor: {_model.ConnectionInfo.Address.Host}:{_model.ConnectionInfo.Address.Port}");

            var sw = Stopwatch.GetTimestamp();

            try
            {
                // Workaround to enable older builds to handle a password change.
                _model.ConnectionInfo = _multiSensorConfigurationService.ChangePassword(_model.ConnectionInfo, _model.ConfigurationData.Password);

                _model.ConnectionInfo = _multiSensorConfigurationService.Save(
                    _model.ConnectionInfo,
                    _model.ConfigurationData,
                    restart: true,
                    restartDelay);
            }
            catch (UnauthorizedAccessException ex)
            {
                // An authentication failure gets its own message; any other exception falls
                // through to the generic MultiSensor error below.
                this.LogError(ex);
                ErrorText = Resources.ErrorAuthenticationFailed;
                return false;
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                ErrorText = Resources.ErrorUpdateMultiSensorFailed;
                return false;
            }

            this.LogInfo($"Completed in {Stopwatch.GetElapsedTime(sw).TotalMilliseconds} ms.");

            return true;
        }

        /// <summary>
        /// Returns a failed result without setting StatusText when there is no DeviceConfiguration.
        /// Exceptions are logged and turned into a failed result, so the caller only checks
        /// Success.
        /// </summary>
        private NetworkManagerAddOrUpdateResult UpdateNetworkManager(string originalIP)
        {
            if (_model.DeviceConfiguration == null)
            {
                return new NetworkManagerAddOrUpdateResult(false);
            }

            StatusText = Resources.StatusUpdatingNetworkManager;
            try
            {
                this.LogInfo($"Updating or adding MultiSensor to NetworkManager");
                var sw = Stopwatch.GetTimestamp();
                // A result with Success false from the service is logged as an error but, unlike
                // an exception, leaves ErrorText unchanged.
                var result = _networkManagerConfigurationService.AddOrUpdateMultiSensor(_model.DeviceConfiguration, originalIP);
                var message = $"{(result.Success ? "Completed" : "Failed")} in {Stopwatch.GetElapsedTime(sw).TotalMilliseconds} ms.";
                if (result.Success)
                {
                    this.LogInfo(message);
                }
                else
                {
                    this.LogError(message);
                }
                return result;
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                ErrorText = Resources.ErrorUpdateNetworkManagerFailed;
                return new NetworkManagerAddOrUpdateResult(false);
            }
        }

        /// <summary>
        /// Runs as a background task started by Save; every exception is caught here because
        /// nothing observes the task.
        /// </summary>
        private void RestartNetworkManager(int instanceId)
        {
            this.LogInfo($"Restarting `{INetworkManagerConfigurationService.WindowsServiceName} {instanceId}` service.");

            long sw = Stopwatch.GetTimestamp();
            try
            {
                _networkManagerConfigurationService.RestartService(instanceId);
            }
            catch (Exception ex)
            {
                this.LogError($"Failed to restart `{INetworkManagerConfigurationService.WindowsServiceName} {instanceId}` service. {ex}");
            }
            this.LogInfo($"Restarted `{INetworkManagerConfigurationService.WindowsServiceName} {instanceId}` service in {Stopwatch.GetElapsedTime(sw).TotalMilliseconds} ms.");
        }

        /// <summary>
        /// When the service does not throw, its own result is returned; a false result is passed
        /// back without setting ErrorText.
        /// </summary>
        private bool ConfigureRtspServer()
        {
            StatusText = Resources.StatusUpdatingRtspServer;

            if (_model.DeviceConfiguration is null)
            {
                this.LogError("Cannot configure RTSP Server service because DeviceConfiguration is null");
                return false;
            }
            bool result;
            try
            {
                result = _multiSensorRtspServerService.AddOrUpdateConfiguration(_model.DeviceConfiguration);
            }
            catch (Exception ex)
            {
                this.LogError($"Failed to configure RTSP Server service: {ex}");
                ErrorText = Resources.ErrorUpdateRtspServerFailed;
                return false;
            }
            this.LogInfo("Successfully configured RTSP Server service. MultiSensor put at endpoint " + _model.DeviceConfiguration.RtspEndpoint);
            return result;
        }

        /// <summary>
        /// Fire-and-forget counterpart to RestartNetworkManager; errors are only logged, and the
        /// elapsed time is logged either way.
        /// </summary>
        private void RestartRtspServer()
        {
            this.LogInfo("Restarting RTSP Server service.");

            long sw = Stopwatch.GetTimestamp();
            try
            {
                _multiSensorRtspServerService.RestartService();
            }
            catch (Exception ex)
            {
                this.LogError($"Failed to restart RTSP Server service. {ex}");
            }
            this.LogInfo($"Restarted RTSP Server service in {Stopwatch.GetElapsedTime(sw).TotalMilliseconds} ms.");
        }

        /// <summary>
        /// Without ConnectionInfo the configured address is used. Otherwise the connection's host
        /// is resolved and the first returned address is taken; for a host given as an IP literal,
        /// that is the address itself.
        /// </summary>
        private IPAddress ResolveOriginalIPAddress()
        {
            if (_model.ConnectionInfo is null)
            {
                return _model.ConfigurationData.IpAddress;
            }

            return Dns.GetHostAddresses(_model.ConnectionInfo.Address.Host)[0];
        }

        /// <summary>
        /// Try to find the MultiSensor's new address if it has changed.
        /// </summary>
        /// <param name="originalAddress">The address before the changes were applied.</param>
        /// <returns>The new address of the MultiSensor, or the supplied value if not found.</returns>
        private IPAddress ResolveNewIPAddress(IPAddress originalAddress)
        {
            // Default result: the address entered in ConfigurationData, which is also returned if
            // discovery times out.
            var newAddress = _model.ConfigurationData.IpAddress;

            // With static addressing the configured address is already the new one, so no scan is
            // needed.
            if (_model.ConfigurationData.NetworkConfigurations.HasFlag(NetworkConfigurations.DisableDhcp)) // If the user disabled DHCP then we already have the new IP address
            {
                return newAddress;
            }

            if (_model.InitiallyDhcp) // If the device initially had a DHCP address then the address won't have changed even if the setting was enabled
            {
                return originalAddress;
            }

            // Only reached when DHCP was enabled on a device that was not initially using DHCP.
            StatusText = Resources.StatusLocatingMultiSensor;

            // The user enabled DHCP. We need to find the new DHCP assigned address of the device. There is no way to do this the device doesn't broadcast the information.
            // Instead, we'll scan for it via Zeroconf and assume that the device typically behaves the way that it did when it initially was connected (using DHCP or Link Local or not)

            var name = _model.ConfigurationData.Name;
            // Bridges the discovery callback to this blocking method; the first matching device
            // completes it, and TrySetResult ignores any later matches.
            var completionSource = new TaskCompletionSource<System.Net.IPAddress>();

            this.LogDebug($"Scanning for new address for device: '{name}'...");
            // The subscription is disposed on return, which ends the scan.
            using var discovery = _discoveryService
                .DiscoverDevices(IDiscoveryService.VideoProtocol)
                .Subscribe(device =>
                {
                    this.LogDebug($"Found device '{device.Name}' while scanning.");
                    // Matching is by exact, case-sensitive name, so the device must announce the
                    // name now held in ConfigurationData.
                    if (device.Name == name)
                    {
                        completionSource.TrySetResult(device.Address);
                    }
                });

            // Wait a few minutes - the device DHCP timeout may be as long as 150 seconds
            var finished = completionSource.Task.Wait(TimeSpan.FromMinutes(3));
            
            // On a match the task has already completed, so reading Result here does not block.
            if (finished)
            {
                newAddress = completionSource.Task.Result;
                this.LogDebug($"Found address for device '{name}': '{newAddress}'");
                return newAddress;
            }

            this.LogDebug($"Did not find address for device '{name}'.");
            // A timeout returns the configured address from ConfigurationData, not
            // originalAddress.
            return newAddress;
        }
    }
}
