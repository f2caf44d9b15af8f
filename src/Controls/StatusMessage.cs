/*
 * Defines a templated status display with bindable text, an icon string and an accent background
 * brush. It has no logic of its own, so how these values appear depends entirely on its control
 * template.
 */
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

namespace MultiSensorSetupWizard.Controls;

public class StatusMessage : TemplatedControl
{
    public static readonly StyledProperty<string?> TextProperty = AvaloniaProperty.Register<StatusMessage, string?>("Text");
    public string? Text { get => GetValue(TextProperty); set => SetValue(TextProperty, value); }

    /// <summary>
    /// The icon is stored as a string, and its meaning is set by the template.
    /// </summary>
    public static readonly StyledProperty<string?> IconProperty = AvaloniaProperty.Register<StatusMessage, string?>("Icon");
    public string? Icon { get => GetValue(IconProperty); set => SetValue(IconProperty, value); }

    public static readonly StyledProperty<IBrush?> AccentBackgroundProperty = AvaloniaProperty.Register<StatusMessage, IBrush?>("AccentBackground");
    public IBrush? AccentBackground { get => GetValue(AccentBackgroundProperty); set => SetValue(AccentBackgroundProperty, value); }
}
