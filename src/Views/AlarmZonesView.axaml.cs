/*
 * Avalonia user control showing an AlarmZonesViewModel, typed through ReactiveUI's
 * ReactiveUserControl.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using MultiSensorSetupWizard.ViewModels;

namespace MultiSensorSetupWizard.Views;

public partial class AlarmZonesView : ReactiveUserControl<AlarmZonesViewModel>
{
    public AlarmZonesView()
    {
        // Loads the paired XAML markup, which builds the control's visual content.
        InitializeComponent();
    }
}
