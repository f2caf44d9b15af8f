/*
 * View model for title bar text that raises change notification only when the value actually
 * changes.
 */
using ReactiveUI;

namespace MultiSensorSetupWizard.Controls;
public class TitleBarViewModel : ReactiveObject
{
    private string _titleBarText = string.Empty;
    public string Text { get => _titleBarText; set => this.RaiseAndSetIfChanged(ref _titleBarText, value); }
}
