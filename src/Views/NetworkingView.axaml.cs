using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using MultiSensorSetupWizard.ViewModels;
using ReactiveUI;

namespace MultiSensorSetupWizard.Views;

/// <summary>
/// Partial class for networking view.
/// </summary>
public partial class NetworkingView : ReactiveUserControl<NetworkingViewModel>
{
    /// <summary>
    /// Initializes an instance of <see cref="NetworkingView"/> class.
    /// </summary>
    public NetworkingView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Runs for all three manual-entry boxes; a handled KeyDown stops the keystroke so text that
    /// could never become a valid address is not entered.
    /// </summary>
    private void TextBox_KeyDown(object? sender, KeyEventArgs e)
    {
        if (sender is not TextBox textBox)
        {
            return;
        }

        // Keys without a symbol, such as Backspace, test the unchanged text.
        var keySymbol = e.KeySymbol ?? string.Empty;
        var original = textBox.Text ?? string.Empty;
        // Candidate assumes insertion at the caret; a non-empty selection would be replaced, not
        // kept, so this may differ from the real result.
        var candidate = original.Insert(textBox.CaretIndex, keySymbol);

        // Quick check for a valid input before allowing the key event to happen.
        var isValid = IpAddressValidator.IsValidPartialIpAddress(candidate);
        e.Handled = !isValid;
    }
}
