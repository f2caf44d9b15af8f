using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.ReactiveUI;
using MultiSensorSetupWizard.ViewModels;
using ReactiveUI;
using System;
using System.Reactive.Disposables;


namespace MultiSensorSetupWizard.Views
{
    public partial class AddDeviceDialog : ReactiveWindow<AddDeviceDialogViewModel>
    {
        /// <summary>
        /// Closes with each command's result as the dialog result.
        /// </summary>
        public AddDeviceDialog()
        {
            InitializeComponent();
            this.RemoveDefaultTitleBar();

            // The designer has no ViewModel, so activation wiring is skipped to avoid
            // dereferencing a null ViewModel.
            if (Avalonia.Controls.Design.IsDesignMode)
                return;

            // Subscriptions are made per activation and disposed on deactivation, so reopening
            // does not stack duplicate Close handlers.
            this.WhenActivated(disposables =>
            {
                // Action when the add button is pressed
                ViewModel!.AddCommand.Subscribe(x => Close(x)).DisposeWith(disposables);

                // Action when the cancel button is pressed
                ViewModel!.CancelCommand.Subscribe(x => Close(x)).DisposeWith(disposables);

                // Focus the name TextBox
                NewNameTextBox.Focus();
            });
        }
    }
}
