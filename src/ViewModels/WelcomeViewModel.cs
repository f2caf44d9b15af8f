/*
 * Drives the wizard's welcome page, which lists saved device configurations and offers add,
 * configure, rename and delete through dialogs raised as ReactiveUI interactions. Each time the
 * page activates, it reloads configurations from the service, returns the shared Model to a blank
 * new-device state, and rebuilds both bound lists. Add and configure fill the Model's connect
 * mode, configuration and connection info, then call TriggerNext to leave the page. Rename and
 * delete instead save through the service and reset in place, and delete also removes the device's
 * network-manager entry and restarts the RTSP server service in the background.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Zeroconf;
using MultiSensorSetupWizard.Assets;
using MultiSensorSetupWizard.Models;
using MultiSensorSetupWizard.Services;
using ReactiveUI;
using System.Diagnostics;
namespace MultiSensorSetupWizard.ViewModels
{
    public class WelcomeViewModel : PageViewModelBase
    {
        #region Fields

        /// <summary>
        /// This Model is shared beyond this page; the values set here are what stays in it when
        /// TriggerNext is called.
        /// </summary>
        private readonly Model _model;
        private readonly IDeviceConfigurationsService _deviceConfigurationsService;
        private readonly INetworkManagerConfigurationService _networkManagerConfigurationService;
        private readonly IMultiSensorRtspServerService _multiSensorRtspServerService;

        #endregion

        #region Properties

        #region Public properties

        public override string PageName => Resources.WelcomeViewPageName;

        public override string TitleBarText => Resources.WelcomeViewPageTitle;

        /// <summary>
        /// The list is rebuilt in full from the service on every reset, so the wrapper objects are
        /// replaced rather than reused.
        /// </summary>
        public ObservableCollection<ConfiguredDeviceModel> ConfiguredDevices { get; } = new();

        public ObservableCollection<MenuAction> ConfigureMenuActions { get; } = new();

        #endregion

        #region Commands

        public ReactiveCommand<Unit, Unit> AddDeviceCommand { get; }

        public ReactiveCommand<ConfiguredDeviceModel, Unit> ConfigureDeviceCommand { get; }

        public ReactiveCommand<ConfiguredDeviceModel, Unit> DeleteDeviceCommand { get; }

        public ReactiveCommand<ConfiguredDeviceModel, Unit> RenameDeviceCommand { get; }

        #endregion

        #region Interactions

        /// <summary>
        /// The delete dialog answers with a bool confirmation. The three string-returning dialogs
        /// below signal cancellation with null, which each handler checks.
        /// </summary>
        public Interaction<DeleteDeviceDialogViewModel, bool> DeleteDeviceInteraction { get; } = new();

        public Interaction<RenameDeviceDialogViewModel, string> RenameDeviceInteraction { get; } = new();

        public Interaction<ConfigureDeviceDialogViewModel, string> ConfigureDeviceInteraction { get; } = new();

        public Interaction<AddDeviceDialogViewModel, string> AddDeviceInteraction { get; } = new();

        #endregion

        /// <summary>
        /// Wraps one configuration for display. Its properties read the configuration live: a null
        /// IpAddress shows as an empty Address, and an RtspEndpoint of "cam1" shows as "/cam1".
        /// </summary>
        public class ConfiguredDeviceModel
        {
            public ConfiguredDeviceModel(IDeviceConfiguration deviceConfiguration)
            {
                this.DeviceConfiguration = deviceConfiguration;
            }

            public IDeviceConfiguration DeviceConfiguration { get; private set; }

            public string Name => this.DeviceConfiguration.Name;

            public string Address => $"{this.DeviceConfiguration.IpAddress}";

            public string Endpoint => "/" + this.DeviceConfiguration.RtspEndpoint;
        }

        #region Visibility properties

        public override bool IsNextButtonVisible => false;

        public override bool IsPreviousButtonVisible => false;

        /// <summary>
        /// This count-based property cannot notify by itself, so the CollectionChanged handler in
        /// the constructor raises its change.
        /// </summary>
        public bool NoConfiguredDevices => this.ConfiguredDevices.Count == 0;

        #endregion

        #region Other properties

        /// <summary>
        /// Recomputed by calling the service on every read.
        /// </summary>
        public NetworkManagerInstallationStatus NetworkManagerInstallationStatus => this._networkManagerConfigurationService.GetNetworkManagerInstallationStatus();

        #endregion

        #endregion

        #region Constructor

        public WelcomeViewModel(Model model,
            IDeviceConfigurationsService deviceConfigurationsService,
            INetworkManagerConfigurationService networkManagerConfigurationService,
            IMultiSensorRtspServerService multiSensorRtspServerService)
        {
            this._model = model;
            this._deviceConfigurationsService = deviceConfigurationsService;
            this._networkManagerConfigurationService = networkManagerConfigurationService;
            this._multiSensorRtspServerService = multiSensorRtspServerService;

            // Runs on every activation, so returning to this page discards whatever the Model held
            // from an earlier pass.
            this.WhenActivated((CompositeDisposable disposables) =>
            {
                this.Reset();
                this.GetConfigureMenuActions();
            });

            // Clear and each Add raise separate events, so a single reload raises this
            // notification several times.
            this.ConfiguredDevices.CollectionChanged += (_, _) => 
            {
                this.RaisePropertyChanged(nameof(this.NoConfiguredDevices));
            };


            // The activation block runs later than this constructor, so these commands are already
            // assigned when GetConfigureMenuActions wraps them.
            this.AddDeviceCommand = ReactiveCommand.CreateFromTask(this.AddDevice);
            this.ConfigureDeviceCommand = ReactiveCommand.CreateFromTask<ConfiguredDeviceModel>(this.ConfigureDevice);
            this.DeleteDeviceCommand = ReactiveCommand.CreateFromTask<ConfiguredDeviceModel>(this.DeleteDevice);
            this.RenameDeviceCommand = ReactiveCommand.CreateFromTask<ConfiguredDeviceModel>(this.RenameDevice);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Reload runs before the list rebuild, so the displayed devices reflect the service's
        /// state after reloading.
        /// </summary>
        private void Reset()
        {
            this._deviceConfigurationsService.Reload();
            this._model.ConnectMode = ConnectMode.NewDevice;
            this._model.ConfigurationResult = ConfigurationResult.NotSuccessful;
            this._model.DeviceConfiguration = null;
            this._model.ConnectionInfo = null;
            this.ReloadConfiguredDevices();
        }

        /// <summary>
        /// Save comes before Reset so the changes just made are saved before Reset calls Reload and
        /// rebuilds the list.
        /// </summary>
        private void SaveAndReset()
        {
            this._deviceConfigurationsService.Save();
            this.Reset();
        }

        private void ReloadConfiguredDevices()
        {
            this.ConfiguredDevices.Clear();
            foreach (var configuration in this._deviceConfigurationsService)
            {
                this.ConfiguredDevices.Add(new ConfiguredDeviceModel(configuration));
            }
        }

        /// <summary>
        /// Clearing first keeps repeated activations from stacking duplicate entries.
        /// </summary>
        private void GetConfigureMenuActions()
        {
            this.ConfigureMenuActions.Clear();
            this.ConfigureMenuActions.Add(new MenuAction("\uF2ED", Resources.EditDeviceDelete, this.DeleteDeviceCommand));
            this.ConfigureMenuActions.Add(new MenuAction("\uF303", Resources.EditDeviceRename, this.RenameDeviceCommand));
            this.ConfigureMenuActions.Add(new MenuAction("\uF013", Resources.EditDeviceConfigure, this.ConfigureDeviceCommand));
        }

        private async Task AddDevice()
        {
            // Passing null as the current name skips the unchanged-name check, leaving only the
            // empty and duplicate checks.
            var newName = await this.AddDeviceInteraction.Handle(
                new AddDeviceDialogViewModel((string newName, out string error) => this.DeviceNameValidator(null, newName, out error)));
            if (newName != null)
            {
                // The new configuration is created in the service but not saved here, and the page
                // moves on in new-device mode.
                this._model.DeviceConfiguration = this._deviceConfigurationsService.AddConfiguration();
                this._model.DeviceConfiguration.Name = newName;
                this._model.ConnectMode = ConnectMode.NewDevice;
                this._model.ConnectionInfo = null;
                this.TriggerNext();
            }
        }

        private async Task ConfigureDevice(ConfiguredDeviceModel device)
        {
            // Devices without an address skip the password dialog and use an empty password. When
            // the dialog is shown, a cancel returns null and nothing changes.
            var password = device.DeviceConfiguration.IpAddress != null
                ? await this.ConfigureDeviceInteraction.Handle(
                    new ConfigureDeviceDialogViewModel(device, IsValidPassword))
                : String.Empty;
            if (password != null)
            {
                this._model.DeviceConfiguration = device.DeviceConfiguration;

                // A device with no address is set up as a new device. With an address, it
                // auto-connects using the address text and the entered password.
                if (device.DeviceConfiguration.IpAddress == null)
                {
                    this._model.ConnectMode = ConnectMode.NewDevice;
                    this._model.ConnectionInfo = null;
                }
                else
                {
                    this._model.ConnectMode = ConnectMode.AutoConnectExistingDevice;
                    this._model.ConnectionInfo = new ConnectionInfo(
                        device.DeviceConfiguration.IpAddress.ToString(), password);
                }

                this.TriggerNext();
            }
        }

        private async Task DeleteDevice(ConfiguredDeviceModel device)
        {
            // Nothing happens unless the dialog returns true. The network-manager entry is removed
            // while the configuration still exists, and the list is saved and reset before the
            // server restart begins.
            if (await this.DeleteDeviceInteraction.Handle(new DeleteDeviceDialogViewModel(device)))
            {
                var configuration = device.DeviceConfiguration;
                this._networkManagerConfigurationService.RemoveMultiSensor(configuration);
                this._deviceConfigurationsService.RemoveConfiguration(configuration);
                this.SaveAndReset();
                // The restart runs on the thread pool and is not awaited, so the command completes
                // without waiting for the service.
                Task.Run(this.RestartRtspServer);
            }
        }

        /// <summary>
        /// Exceptions are caught and logged so the background task never faults. The elapsed-time
        /// line is still logged after a failure.
        /// </summary>
        private void RestartRtspServer()
        {
            this.LogInfo($"Restarting RTSP Server service.");
            var start = Stopwatch.GetTimestamp();
            try
            {
                this._multiSensorRtspServerService.RestartService();
            }
            catch (Exception ex)
            {
                this.LogError($"Failed to restart RTSP Server service. {ex}");
            }
            this.LogInfo($"Restarted RTSP Server service in {Stopwatch.GetElapsedTime(start).TotalMilliseconds} ms.");
        }

        private async Task RenameDevice(ConfiguredDeviceModel device)
        {
            var newName = await this.RenameDeviceInteraction.Handle(
                new RenameDeviceDialogViewModel(device, (string newName, out string error) => this.DeviceNameValidator(device.Name, newName, out error)));
            if (newName != null)
            {
                device.DeviceConfiguration.Name = newName;
                this.SaveAndReset();
            }
        }

        /// <summary>
        /// Returns false with an empty error for an empty name or an unchanged name, and sets
        /// ErrorDuplicateName when any listed device already has the name. The comparison is exact:
        /// with a device "B" listed, "B" is rejected as a duplicate, while "b" passes.
        /// </summary>
        private bool DeviceNameValidator(string? currentName, string newName, out string error)
        {
            error = String.Empty;
            if (String.IsNullOrEmpty(newName))
            {
                return false;
            }
            if (currentName != null && newName == currentName)
            {
                return false;
            }
            foreach (var device in this.ConfiguredDevices)
            {
                if (newName == device.Name)
                {
                    error = Resources.ErrorDuplicateName;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// An empty password fails with no message. Any other password is checked by
        /// Model.IsValidPassword, and a failure there sets ErrorInvalid.
        /// </summary>
        internal static bool IsValidPassword(string password, out string error)
        {
            error = string.Empty;
            if (string.IsNullOrEmpty(password))
            {
                return false;
            }
            if (!Model.IsValidPassword(password))
            {
                error = Resources.ErrorInvalid;
                return false;
            }
            return true;
        }

        #endregion
    }
}
