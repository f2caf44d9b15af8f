/*
 * Shows a dialog window that closes itself with whatever value the view model's confirm or cancel
 * command emits, so the code that opened it as a dialog receives that value as the result.
 */
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using MultiSensorSetupWizard.ViewModels;
using ReactiveUI;
using System;
using System.Reactive.Disposables;

namespace MultiSensorSetupWizard.Views
{
    public partial class DeleteDeviceDialog : ReactiveWindow<DeleteDeviceDialogViewModel>
    {
        public DeleteDeviceDialog()
        {
            InitializeComponent();
            this.RemoveDefaultTitleBar();

            // The designer skips the subscriptions below, which assume ViewModel is non-null.
            if (Design.IsDesignMode)
            {
                return;
            }

            this.WhenActivated(disposables =>
            {
                // Both subscriptions end on deactivation, so a closed window stops reacting to the
                // commands.
                ViewModel!.ConfirmCommand.Subscribe(x => Close(x)).DisposeWith(disposables);
                ViewModel!.CancelCommand.Subscribe(x => Close(x)).DisposeWith(disposables);
            });
        }
    }
}
