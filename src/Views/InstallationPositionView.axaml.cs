/*
 * Code-behind for an Avalonia view of an InstallationPositionViewModel; the ReactiveUserControl
 * base gives the control a ViewModel property of that type, and this code only loads the XAML
 * layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using MultiSensorSetupWizard.ViewModels;

namespace MultiSensorSetupWizard.Views
{
    public partial class InstallationPositionView : ReactiveUserControl<InstallationPositionViewModel>
    {
#pragma warning disable CS8618 // Non-nullable field must contain a non-null value when exiting constructor. Consider declaring as nullable.
        public InstallationPositionView()
        {
            // Loading the XAML here builds the control tree when the view is constructed; without
            // it the control would show no content.
            InitializeComponent();
        }
#pragma warning restore CS8618 // Non-nullable field must contain a non-null value when exiting constructor. Consider declaring as nullable.

    }
}
