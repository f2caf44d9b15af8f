/*
 * Avalonia view whose typed ReactiveUI base binds it to FinishViewModel.
 */
using Avalonia.ReactiveUI;
using MultiSensorSetupWizard.ViewModels;

namespace MultiSensorSetupWizard.Views;

public partial class FinishView : ReactiveUserControl<FinishViewModel>
{
    public FinishView()
    {
        // Loads the controls declared in the matching XAML markup.
        InitializeComponent();
    }

}
