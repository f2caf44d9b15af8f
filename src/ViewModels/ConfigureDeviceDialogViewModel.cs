/*
 * Backs a dialog that asks for a password before configuring an existing device. When a validator
 * is given, each change of Password reruns it, setting NoError and PasswordError. NoError enables
 * or disables ConfigureCommand, which yields the password; CancelCommand yields null. If the
 * device's configuration reports a network manager instance above zero, a formatted warning is
 * shown. A nested design-time stub lets the designer build the dialog without a real device.
 */
using System;
using System.Globalization;
using System.Reactive;
using System.Reactive.Linq;
using MultiSensorSetupWizard.Assets;
using ReactiveUI;

namespace MultiSensorSetupWizard.ViewModels
{
    public class ConfigureDeviceDialogViewModel : ViewModelBase
    {
        public delegate bool PasswordValidator(string password, out string error);

        public ConfigureDeviceDialogViewModel(WelcomeViewModel.ConfiguredDeviceModel device, PasswordValidator? passwordValidator = null)
        {
            _device = device;

            var noErrorObservable = this.WhenAnyValue(x => x.NoError)
                .DistinctUntilChanged();

            if (passwordValidator != null)
            {
                // The password is not trimmed, so leading and trailing spaces are validated and
                // returned as typed. The initial empty value is validated once at construction.
                this.WhenAnyValue(x => x.Password)
                    .DistinctUntilChanged()
                    .Subscribe(password =>
                    {
                        NoError = passwordValidator(password, out var error);
                        PasswordError = error;
                    });
            }

            // A null DeviceConfiguration makes the lifted comparison false, so no warning is
            // shown; the same holds for an instance of 0 or below. For example, instance 2 is
            // passed as the single format argument of the warning resource.
            if (device.DeviceConfiguration?.NetworkManagerInstance > 0)
            {
                WarningText = String.Format(
                    CultureInfo.CurrentCulture,
                    Resources.NetworkManagerStopWarning,
                    device.DeviceConfiguration.NetworkManagerInstance);
            }

            // Without a validator NoError never leaves true, so Configure is always enabled. The
            // command returns Password as it is at execute time.
            ConfigureCommand = ReactiveCommand.Create(() => Password, noErrorObservable);
            CancelCommand = ReactiveCommand.Create(static () => (string?)null);
        }

        /// <summary>
        /// After construction only Name is read from the device, through DeviceName.
        /// </summary>
        private readonly WelcomeViewModel.ConfiguredDeviceModel _device;
        public string DeviceName => _device.Name;

        private string _password = string.Empty;
        public string Password { get => _password; set => this.RaiseAndSetIfChanged(ref _password, value); }

        private string _passwordError = string.Empty;
        public string PasswordError { get => _passwordError; set => this.RaiseAndSetIfChanged(ref _passwordError, value); }

        private string _warningText = string.Empty;
        public string WarningText { get => _warningText; set => this.RaiseAndSetIfChanged(ref _warningText, value); }

        private bool _noError = true;
        public bool NoError { get => _noError; set => this.RaiseAndSetIfChanged(ref _noError, value); }

        public ReactiveCommand<Unit, string?> ConfigureCommand { get; }
        public ReactiveCommand<Unit, string?> CancelCommand { get; }
    }

    public class DesignTimeConfigureDeviceDialogViewModel : ConfigureDeviceDialogViewModel
    {
        /// <summary>
        /// No validator is passed, so PasswordError is set by hand for the designer while NoError
        /// stays true. The stub's NetworkManagerInstance of 0 keeps WarningText empty.
        /// </summary>
        public DesignTimeConfigureDeviceDialogViewModel()
            : base(new WelcomeViewModel.ConfiguredDeviceModel(new DesignTimeDeviceConfiguration()))
        {
            PasswordError = "Error goes here!";
        }

        /// <summary>
        /// Stub for the designer: only Name and NetworkManagerInstance (0, so no warning) are
        /// readable, because the dialog reads nothing else from the device; every other member
        /// throws.
        /// </summary>
        private sealed class DesignTimeDeviceConfiguration : Models.IDeviceConfiguration
        {
            public string Name
            {
                get => "Device Name";
                set => throw new NotImplementedException();
            }

            public System.Net.IPAddress IpAddress
            {
                get => throw new NotImplementedException();
                set => throw new NotImplementedException();
            }

            public System.Net.NetworkInformation.PhysicalAddress MacAddress
            {
                get => throw new NotImplementedException();
                set => throw new NotImplementedException();
            }

            public string MdnsName
            {
                get => throw new NotImplementedException();
                set => throw new NotImplementedException();
            }

            public string RtspEndpoint
            {
                get => throw new NotImplementedException();
                set => throw new NotImplementedException();
            }

            public int NetworkManagerInstance
            {
                get => 0;
                set => throw new NotImplementedException();
            }

            public int NetworkManagerNode
            {
                get => throw new NotImplementedException();
                set => throw new NotImplementedException();
            }
        }
    }
}
