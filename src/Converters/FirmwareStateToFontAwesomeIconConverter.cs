/*
 * Picks an icon-font glyph string for a firmware state; both update-required states share one
 * glyph, Ok has its own, and anything else gives an empty string.
 */
using Avalonia.Data;
using Avalonia.Data.Converters;
using MultiSensorSetupWizard.ViewModels;
using System;
using System.Globalization;

namespace MultiSensorSetupWizard.Converters;

public class FirmwareStateToFontAwesomeIconConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value switch
        {
            FirmwareViewModel.FirmwareState.Ok => "\xF14A",
            FirmwareViewModel.FirmwareState.FirmwareUpdateRequired => "\xF071",
            FirmwareViewModel.FirmwareState.SetupWizardUpdateRequired => "\xF071",
            _ => string.Empty,
        };
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Converting back is not supported; the value is returned wrapped in a binding
        // notification.
        return new BindingNotification(value);
    }
}
