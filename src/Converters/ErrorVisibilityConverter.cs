/*
 * Turns a bound error string into a bool for visibility bindings: the result is true only for a
 * non-empty string.
 */
using Avalonia.Data;
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace MultiSensorSetupWizard.Converters;

/// <summary>
/// Visible when the error text is not empty.
/// </summary>
public class ErrorVisibilityConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Any non-string value, null included, gives false, so the error stays hidden.
        return !string.IsNullOrEmpty(value as string);
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return new BindingNotification(value);
    }
}
