/*
 * Shows a borderless dialog whose configure and cancel commands each close it with the command's
 * output as the result, then focuses the password box.
 */
using ReactiveUI;
using System.Reactive;
using System.Reactive.Disposables;
using MultiSensorSetupWizard.ViewModels;
using Avalonia.ReactiveUI;
using MultiSensorSetupWizard.Controls;

namespace MultiSensorSetupWizard.Views;

public partial class ConfigureDeviceDialog : ReactiveWindow<ConfigureDeviceDialogViewModel>
{
    public ConfigureDeviceDialog()
    {
        InitializeComponent();
        this.RemoveDefaultTitleBar();

        // Returns early in the designer, because the activation handler below dereferences
        // ViewModel with the null-forgiving operator.
        if (Avalonia.Controls.Design.IsDesignMode)
            return;

        this.WhenActivated(disposables =>
        {
            ViewModel!.ConfigureCommand
                .Subscribe(x => Close(x))
                .DisposeWith(disposables);

            ViewModel!.CancelCommand
                .Subscribe(x => Close(x))
                .DisposeWith(disposables);

            PasswordTextBox.Focus();
        });
    }
}
