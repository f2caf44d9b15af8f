/*
 * Avalonia control that shows a FirmwareViewModel, typed for ReactiveUI bindings.
 */
using Avalonia.ReactiveUI;
using MultiSensorSetupWizard.ViewModels;

namespace MultiSensorSetupWizard.Views
{
    public partial class FirmwareView : ReactiveUserControl<FirmwareViewModel>
    {
        public FirmwareView()
        {
            // Loads the paired XAML layout; without this the control renders empty.
            this.InitializeComponent();
        }
    }
}
