using System;
using System.Reactive.Disposables;

using Avalonia.ReactiveUI;

using MultiSensorSetupWizard.ViewModels;

using ReactiveUI;

namespace MultiSensorSetupWizard.Views;

/// <summary>
/// Dialog window for confirming configuration exit with restart option.
/// </summary>
/// <remarks>
/// Initializes a new instance of the <see cref="ExitConfigurationDialog"/> class.
/// </remarks>
public partial class ExitConfigurationDialog : ReactiveWindow<ExitConfigurationDialogViewModel>
{
    public ExitConfigurationDialog()
    {
        InitializeComponent();

        this.RemoveDefaultTitleBar();

        // The designer has no view model, so the bindings must be skipped there.
        if (Avalonia.Controls.Design.IsDesignMode)
        {
            return;
        }

        // Subscriptions are tied to activation, so they are disposed when the window deactivates
        // and never outlive it.
        this.WhenActivated((disposables) =>
        {
            // Whatever value the command emits becomes the dialog result; Exit and Cancel close
            // the window the same way.
            ViewModel!.ExitCommand
                .Subscribe(x => Close(x))
                .DisposeWith(disposables);

            ViewModel!.CancelCommand
                .Subscribe(x => Close(x))
                .DisposeWith(disposables);
        });
    }
}
