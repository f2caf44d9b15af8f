/*
 * Code-behind for the main window: it removes the default title bar, makes a custom title bar a
 * drag handle on Windows only, and shows the view model's exit-confirmation interaction as a modal
 * dialog while the view is active. Closing the window is intercepted: the close is cancelled, the
 * exit command runs on the device configuration, and a true answer sets a flag and closes the
 * window again.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Tracing;
using System.Net.NetworkInformation;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.ReactiveUI;
using Avalonia.VisualTree;
using MultiSensorSetupWizard.ViewModels;
using ReactiveUI;

namespace MultiSensorSetupWizard.Views;

public partial class MainView : ReactiveWindow<MainViewModel>, IInteractionHandler
{
    public MainView()
    {
        InitializeComponent();
        SetupCustomTitleBar();

        // Disposing the registration on deactivation keeps repeated activations from stacking
        // handlers.
        this.WhenActivated(disposables =>
        {
            if (ViewModel == null) return;

            ViewModel.ExitConfigurationInteraction.RegisterHandler(async interaction =>
            {
                await DoInteractionAsync(interaction, () => new ExitConfigurationDialog());
            })
            .DisposeWith(disposables);
        });

        Closing += OnWindowClosing;
    }

    /// <summary>
    /// Set only after a confirmed exit, so the second Close() passes through OnWindowClosing
    /// without asking again.
    /// </summary>
    private bool _exitConfirmed;

    private async void OnWindowClosing(object? sender, WindowClosingEventArgs e)
    {
        if (_exitConfirmed || ViewModel == null) return;

        // The close waits for the answer: true closes, false leaves the device's configuration,
        // null stays.
        e.Cancel = true;
        // The handler returns to the window at this await, so Cancel must already be set before
        // it.
        var exit = await ViewModel.ExitConfigurationCommand.Execute(ViewModel.Model.DeviceConfiguration);
        if (exit == true)
        {
            _exitConfirmed = true;
            Close();
        }
        else if (exit == false)
        {
            // A false answer sends the user back to the first page and keeps the window open.
            ViewModel.CurrentPage = ViewModel.Pages[0];
        }
    }

    private void SetupCustomTitleBar()
    {
        // For any window, we always remove the default title bar
        this.RemoveDefaultTitleBar();

        // Only for windows, we enable the Custom title bar
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return;

        if (WindowsTitleBar != null)
        {
            WindowsTitleBar.IsTitleBar = true;
            WindowsTitleBar.PointerPressed += CustomTitleBar_PointerPressed;
        }
    }


    private void CustomTitleBar_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        var point = e.GetCurrentPoint(this);

        // Only a left-button press starts a window drag; other buttons do nothing here.
        if (point.Properties.IsLeftButtonPressed)
        {
            BeginMoveDrag(e);
        }
    }

    public async Task DoInteractionAsync<TInput, TOutput>(IInteractionContext<TInput, TOutput> interaction, Func<Window> windowFactory)
    {
        var dialog = windowFactory();
        dialog.DataContext = interaction.Input;
        await ShowDialogAsync(dialog, interaction);
    }

    private async Task ShowDialogAsync<TInput, TOutput>(Window dialog, IInteractionContext<TInput, TOutput> interaction)
    {
        // Without a window to own the dialog, this returns without showing it or setting an
        // output.
        var window = this.GetVisualRoot() as Window;
        if (window == null) 
        { 
            return; 
        }

        ViewModel!.IsDialogShown = true;

        // Awaits until the dialog closes; its close result becomes the interaction's output.
        var result = await dialog.ShowDialog<TOutput>(window);

        interaction.SetOutput(result);

        ViewModel.IsDialogShown = false;
    }
}
