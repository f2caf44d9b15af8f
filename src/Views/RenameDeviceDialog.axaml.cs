/*
 * Dialog window that closes itself with whatever value the view model's rename or cancel command
 * emits, which becomes the dialog result.
 */
using Avalonia.ReactiveUI;
using MultiSensorSetupWizard.ViewModels;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Disposables;

namespace MultiSensorSetupWizard.Views;
public partial class RenameDeviceDialog : ReactiveWindow<RenameDeviceDialogViewModel>
{
    public RenameDeviceDialog()
    {
        InitializeComponent();
        this.RemoveDefaultTitleBar();

        // Skips command wiring in the designer, where no view model is set.
        if (Avalonia.Controls.Design.IsDesignMode)
            return;

        this.WhenActivated(disposables =>
        {
            // Subscriptions end on deactivation, so they do not outlive the window.
            ViewModel.RenameCommand.Subscribe(x => Close(x)).DisposeWith(disposables);
            ViewModel.CancelCommand.Subscribe(x => Close(x)).DisposeWith(disposables);

            NewNameTextBox.Focus();
        });
    }
}
