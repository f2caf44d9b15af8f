/*
 * Avalonia control whose ReactiveUI base class types its ViewModel as DevicePasswordViewModel.
 */
using Avalonia.ReactiveUI;

using MultiSensorSetupWizard.ViewModels;

namespace MultiSensorSetupWizard.Views;

public partial class DevicePasswordView : ReactiveUserControl<DevicePasswordViewModel>
{
    public DevicePasswordView()
    {
        // Builds the control from its paired markup.
        InitializeComponent();
    }
}
