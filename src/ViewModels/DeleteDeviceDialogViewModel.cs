/*
 * Backs a confirmation dialog for removing a configured device. It copies the device name at
 * construction and offers two commands with no enabling condition: confirm yields true and cancel
 * yields false, so the caller reads the choice from the command's result. A nested design-time
 * variant supplies a stub device whose only readable member is Name.
 */
using ReactiveUI;
using System;
using System.Reactive;

namespace MultiSensorSetupWizard.ViewModels
{
    public class DeleteDeviceDialogViewModel : ViewModelBase
    {
        public DeleteDeviceDialogViewModel(WelcomeViewModel.ConfiguredDeviceModel device)
        {
            // The name is copied once here, so DeviceName does not follow later changes to the
            // device's Name.
            DeviceName = device.Name;
            // Neither command takes a can-execute observable, so both are always enabled.
            ConfirmCommand = ReactiveCommand.Create(() => true);
            CancelCommand = ReactiveCommand.Create(() => false);
        }

        public string DeviceName { get; }

        public ReactiveCommand<Unit, bool> ConfirmCommand { get; }
        public ReactiveCommand<Unit, bool> CancelCommand { get; }
    }

    public class DesignTimeDeleteDeviceDialogViewModel : DeleteDeviceDialogViewModel
    {
        public DesignTimeDeleteDeviceDialogViewModel()
            : base(new WelcomeViewModel.ConfiguredDeviceModel(new DesignTimeDeviceConfiguration()))
        {
        }

        /// <summary>
        /// Stub device for the designer. Name returns a fixed label and every other member throws,
        /// including NetworkManagerInstance, since this dialog reads only Name.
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
                get => throw new NotImplementedException();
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
