/*
 * Drives the wizard page where the user picks or types a MultiSensor host, port and password, and
 * checks them before moving on. Each activation sets the page mode from the model's connect mode
 * and fills the fields from the model's connection info or the configured defaults. When discovery
 * is shown, it also starts a scan and binds a filtered list of found devices that are not yet
 * configured. Scan results arrive on the main thread and are merged by name into
 * DiscoveredDevices, and UnconfiguredDevices follows that collection through a DynamicData
 * pipeline. NavigateNextImplementation runs Connect on a worker thread, which validates input, may
 * stop a Network Manager instance, loads the device's data into the model and reports errors
 * through out parameters.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using Microsoft.Extensions.Configuration;
using MultiSensorSetupWizard.Assets;
using MultiSensorSetupWizard.Models;
using MultiSensorSetupWizard.Services;
using ReactiveUI;

namespace MultiSensorSetupWizard.ViewModels
{
    public class DiscoveryViewModel : PageViewModelBase
    {
        private readonly Model _model;
        private readonly IConfiguration _configuration;
        private readonly IDeviceConfigurationsService _deviceConfigurationsService;
        private readonly IMultiSensorConfigurationService _multiSensorConfigurationService;
        private readonly INetworkManagerConfigurationService _networkManagerConfigurationService;
        private readonly IDiscoveryService _discoveryService;
        /// <summary>
        /// Guard flag that DiscoverDevices checks to refuse a second concurrent scan; only the
        /// scan's completion or error callback clears it.
        /// </summary>
        private bool _isDiscoveringDevices;

        public override string PageName => Resources.DiscoveryPageName;
        public override string TitleBarText => Resources.DiscoveryPageTitle;
        /// <summary>
        /// Set on each activation: true for a new device, false for an existing one.
        /// </summary>
        public bool ShowDiscovery { get => _showDiscovery; set => this.RaiseAndSetIfChanged(ref _showDiscovery, value); }
        public bool CanEditAddress { get => _canEditAddress; set => this.RaiseAndSetIfChanged(ref _canEditAddress, value); }

        /// <summary>
        /// Host and Port are kept as text for binding; Port is parsed only in Connect, where text
        /// that does not parse becomes a connection error.
        /// </summary>
        public string Host { get => _host; set => this.RaiseAndSetIfChanged(ref _host, value); }
        public string Port { get => _port; set => this.RaiseAndSetIfChanged(ref _port, value); }
        public string Password { get => _password; set => this.RaiseAndSetIfChanged(ref _password, value); }

        /// <summary>
        /// An empty string means no error; NavigateNextImplementation treats the page as valid only
        /// when both connection and password errors are empty.
        /// </summary>
        public string ConnectionError { get => _connectionError; set => this.RaiseAndSetIfChanged(ref _connectionError, value); }
        public string PasswordError { get => _passwordError; set => this.RaiseAndSetIfChanged(ref _passwordError, value); }
        public string DiscoveryError { get => _discoveryError; set => this.RaiseAndSetIfChanged(ref _discoveryError, value); }

        public bool IsDiscoveringDevices { get => _isDiscoveringDevices; set => this.RaiseAndSetIfChanged(ref _isDiscoveringDevices, value); }

        public ReactiveCommand<DiscoveredDevice, Unit> SelectDeviceCommand { get; }

        private bool _showDiscovery = true;
        private bool _canEditAddress = true;
        private string _host = string.Empty;
        private string _port = string.Empty;
        private string _password = string.Empty;
        private string _connectionError = string.Empty;
        private string _passwordError = string.Empty;
        private string _discoveryError = string.Empty;
        /// <summary>
        /// Every device reported by scans, with at most one entry per Name because DiscoveredDevice
        /// replaces entries by name.
        /// </summary>
        public ObservableCollection<DiscoveredDevice> DiscoveredDevices { get; } = [];
        /// <summary>
        /// Written only by the Bind pipeline set up on activation, and cleared at the start of each
        /// activation.
        /// </summary>
        public ObservableCollectionExtended<DiscoveredDevice> UnconfiguredDevices { get; } = [];

        public DiscoveryViewModel(
            Model model,
            IConfiguration configuration,
            IDeviceConfigurationsService deviceConfigurationsService,
            IMultiSensorConfigurationService multiSensorConfigurationService,
            INetworkManagerConfigurationService networkManagerConfigurationService,
            IDiscoveryService discoveryService)
        {
            _model = model;
            _configuration = configuration;
            _deviceConfigurationsService = deviceConfigurationsService;
            _multiSensorConfigurationService = multiSensorConfigurationService;
            _networkManagerConfigurationService = networkManagerConfigurationService;
            _discoveryService = discoveryService;

            // Runs each time the page is shown; subscriptions added to disposables end when the
            // page is deactivated.
            this.WhenActivated(disposables =>
            {
                var triggerNext = false;

                // No default branch, so any ConnectMode value not listed leaves ShowDiscovery and
                // CanEditAddress as they were.
                switch (_model.ConnectMode)
                {
                    case ConnectMode.NewDevice:
                        ShowDiscovery = true;
                        CanEditAddress = true;
                        break;
                    case ConnectMode.ExistingDevice:
                    case ConnectMode.AutoConnectExistingDevice:
                        // Auto-connect is one-shot: the mode is rewritten to ExistingDevice so a
                        // later activation does not advance again, and triggerNext delays the
                        // advance until the fields are filled below.
                        if (_model.ConnectMode == ConnectMode.AutoConnectExistingDevice)
                        {
                            _model.ConnectMode = ConnectMode.ExistingDevice;
                            triggerNext = true;
                        }

                        ShowDiscovery = false;
                        CanEditAddress = false;
                        break;
                }

                // Each field prefers the model's stored connection info and falls back to the
                // configured default only when ConnectionInfo is null, so with no stored info all
                // three come from the defaults.
                var defaultConnectionInfo = GetDefaultConnectionInfo();
                Host = _model.ConnectionInfo?.Address.Host ?? defaultConnectionInfo.Host;
                // Invariant culture keeps the port as plain digits, matching the invariant parse
                // in Connect.
                Port = (_model.ConnectionInfo?.Address.Port ?? defaultConnectionInfo.Port)
                    .ToString(System.Globalization.CultureInfo.InvariantCulture);
                Password = _model.ConnectionInfo?.Password ?? defaultConnectionInfo.Password;
                ConnectionError = string.Empty;
                PasswordError = string.Empty;

                // Cleared before rebinding because the new Bind first adds every current match,
                // which would otherwise duplicate entries from a previous activation.
                UnconfiguredDevices.Clear();
                if (ShowDiscovery)
                {
                    // Returns at once if a scan started earlier, such as the constructor's, is
                    // still running.
                    DiscoverDevices();

                    // The predicate is applied as devices are added or replaced; it is not re-run
                    // if the set of configured devices changes later.
                    DiscoveredDevices
                        .ToObservableChangeSet()
                        .Filter(IsUnconfiguredDevice)
                        .Bind(UnconfiguredDevices)
                        .Subscribe()
                        .DisposeWith(disposables);
                }

                if (triggerNext)
                {
                    // Called last so Host, Port and Password already hold the model's values when
                    // it runs.
                    TriggerNext();
                }
            });

            SelectDeviceCommand = ReactiveCommand.Create<DiscoveredDevice>(SelectDevice);

            // Starts a scan at construction, so results may already be in DiscoveredDevices before
            // the first activation binds the filtered list.
            DiscoverDevices();
        }

        /// <summary>
        /// Any exception while reading configuration is logged and replaced by a
        /// default-constructed object, so callers here never fail on configuration.
        /// </summary>
        private DefaultConnectionInfoConfiguration GetDefaultConnectionInfo()
        {
            try
            {
                return Services.Configuration.GetDefaultConnectionConfiguration(_configuration);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                return new DefaultConnectionInfoConfiguration();
            }
        }

        /// <summary>
        /// Connect runs on a thread-pool thread; its out values go into locals and are copied to
        /// the bound error properties after the await. If Connect returns null, the model keeps its
        /// previous ConnectionInfo.
        /// </summary>
        protected override async Task<bool> NavigateNextImplementation()
        {
            var connectionError = string.Empty;
            var passwordError = string.Empty;

            await Task.Run(() => _model.ConnectionInfo = Connect(out connectionError, out passwordError) ?? _model.ConnectionInfo);
            ConnectionError = connectionError;
            PasswordError = passwordError;

            return string.IsNullOrEmpty(connectionError) && string.IsNullOrEmpty(passwordError);
        }

        /// <summary>
        /// Steps run in order: parse the fields, check the password, take the shortcut when device
        /// connection is disabled, stop a Network Manager instance, then load. After a failed load
        /// it still returns the new ConnectionInfo, so the model keeps the entered values while the
        /// errors block navigation.
        /// </summary>
        private ConnectionInfo? Connect(out string connectionError, out string passwordError)
        {
            StatusText = Resources.StatusLocating;

            connectionError = string.Empty;
            passwordError = string.Empty;

            ConnectionInfo connectionInfo;
            try
            {
                // int.Parse throws for empty or non-numeric text, and any exception from the
                // constructor is handled the same way; for example, Port "abc" sets
                // connectionError and returns the model's previous info, which may be null.
                connectionInfo = new ConnectionInfo(Host, Password, int.Parse(Port, System.Globalization.CultureInfo.InvariantCulture), _model.ConnectionInfo?.Timeout);
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                connectionError = Resources.ErrorInvalid;
                return _model.ConnectionInfo;
            }

            // Checked only after the fields parse, so a password error is reported only for a
            // well-formed address.
            if (!Model.IsValidPassword(Password))
            {
                passwordError = Resources.ErrorInvalid;
                return connectionInfo;
            }

            // When connection is disabled, no device is contacted; the entered password, or the
            // default one when empty, is stored in ConfigurationData so later steps still have a
            // password.
            var disableDeviceConnection = Services.Configuration.GetDisableDeviceConnection(_configuration);
            if (disableDeviceConnection)
            {
                this.LogWarn("No connection attempted because DisableDeviceConnection is true");
                _model.ConfigurationData.Password = string.IsNullOrEmpty(Password) ? GetDefaultConnectionInfo().Password : Password;
                return connectionInfo;
            }

            StatusText = Resources.StatusConnecting;

            try
            {
                // The lifted comparison is false for null, so a missing instance or one of zero or
                // less skips the stop.
                var instance = _model.DeviceConfiguration?.NetworkManagerInstance;
                if (instance > 0)
                {
                    // Stop this instance while establishing connection
                    StopNetworkManagerService(instance.Value);
                }

                this.LogInfo($"Connecting to MultiSensor: {connectionInfo.Address.Host}:{connectionInfo.Address.Port}");

                var start = DateTime.Now;
                _model.ConfigurationData = _multiSensorConfigurationService.Load(connectionInfo);
                var end = DateTime.Now;
                this.LogInfo($"Connected to {_model.ConfigurationData.Name}[{_model.ConfigurationData.SerialNumber}] in {(int)(end - start).TotalMilliseconds}ms.");
            }
            catch (UnauthorizedAccessException ex)
            {
                this.LogError(ex);
                passwordError = Resources.ErrorInvalid;
                ErrorText = Resources.ErrorAuthenticationFailed;
            }
            catch (Exception ex)
            {
                this.LogError(ex);
                connectionError = Resources.ErrorInvalid;
                ErrorText = Resources.ErrorConnectionFailed;
            }

            // Runs after a failed load too, so the MAC address and name come from whatever
            // ConfigurationData held before.
            if (_model.DeviceConfiguration != null)
            {
                _model.DeviceConfiguration.MacAddress = _model.ConfigurationData.MacAddress;
                _model.DeviceConfiguration.MdnsName = _model.ConfigurationData.Name;
            }

            return connectionInfo;
        }

        /// <summary>
        /// Failures are only logged, so the connection attempt goes on even if the service could
        /// not be stopped.
        /// </summary>
        private void StopNetworkManagerService(int instance)
        {
            try
            {
                _networkManagerConfigurationService.StopService(instance);
            }
            catch (Exception ex)
            {
                this.LogError($"Unable to stop Network Manager {instance} service: {ex}");
            }
        }

        private void DiscoverDevices()
        {
            if (IsDiscoveringDevices)
            {
                this.LogInfo("Scan already in progress");
                return;
            }

            this.LogInfo("Starting scan...");
            IsDiscoveringDevices = true;
            DiscoveryError = string.Empty;

            _discoveryService
                .DiscoverDevices(IDiscoveryService.ConfigurationProtocol)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(DiscoveredDevice,
                    ex =>
                    {
                        this.LogError(ex);
                        DiscoveryError = Resources.Error;
                        IsDiscoveringDevices = false;
                    },
                    () =>
                    {
                        this.LogInfo("Scan complete");
                        IsDiscoveringDevices = false;
                    });
        }

        /// <summary>
        /// Merges by Name: a device whose name is already listed replaces the old entry, so
        /// repeated announcements update its address and port without adding duplicates.
        /// </summary>
        private void DiscoveredDevice(DiscoveredDevice device)
        {
            this.LogInfo($"Found: {device.Name}[{device.SerialNumber}] ({device.Address}:{device.Port})");
            var existingDevice = DiscoveredDevices.FirstOrDefault(d => d.Name == device.Name);
            if (existingDevice == null)
            {
                DiscoveredDevices.Add(device);
            }
            else
            {
                DiscoveredDevices.ReplaceOrAdd(existingDevice, device);
            }
        }

        /// <summary>
        /// Copies the device's address and port into the editable fields and clears the password,
        /// so the user must enter the password for the chosen device.
        /// </summary>
        private void SelectDevice(DiscoveredDevice device)
        {
            Host = device.Address.ToString();
            Port = device.Port.ToString(System.Globalization.CultureInfo.InvariantCulture);
            Password = string.Empty;
        }

        /// <summary>
        /// A device counts as configured if its Name matches a configured MdnsName or its Address
        /// equals a configured IpAddress; static Equals also handles null values. The configured
        /// devices are enumerated again for every call.
        /// </summary>
        private bool IsUnconfiguredDevice(DiscoveredDevice device)
        {
            foreach (var configuredDevice in _deviceConfigurationsService)
            {
                if (device.Name == configuredDevice.MdnsName || Equals(device.Address, configuredDevice.IpAddress))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
