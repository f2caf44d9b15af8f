/*
 * Code-behind for a control typed to RelayConfigurationViewModel; constructing it only loads its
 * markup.
 */
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using MultiSensorSetupWizard.ViewModels;

namespace MultiSensorSetupWizard.Views
{
    public partial class RelayConfigurationView : ReactiveUserControl<RelayConfigurationViewModel>
    {
        public RelayConfigurationView()
        {
            // Builds the controls declared in the markup, so they exist before anything uses them.
            InitializeComponent();
        }
    }
}
