/*
 * Avalonia view code-behind, typed to DiscoveryViewModel through ReactiveUserControl's ViewModel
 * property.
 */
using Avalonia.Controls;
using MultiSensorSetupWizard.ViewModels;
using Avalonia.ReactiveUI;
using MultiSensorSetupWizard.Controls;

namespace MultiSensorSetupWizard.Views
{
    public partial class DiscoveryView : ReactiveUserControl<DiscoveryViewModel>
    {
        public DiscoveryView()
        {
            // Loads the XAML-defined content; named controls can't be used before this call.
            InitializeComponent();
        }
    }
}
