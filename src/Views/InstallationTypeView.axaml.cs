using Avalonia.ReactiveUI;
using MultiSensorSetupWizard.ViewModels;

namespace MultiSensorSetupWizard.Views;

public partial class InstallationTypeView : ReactiveUserControl<InstallationTypeViewModel>
{
    public InstallationTypeView()
    {
        // Loads the XAML markup, which creates the three radio buttons bound to
        // InstallationType.
        InitializeComponent();
    }
}
