/*
 * Turns a Network Manager installation status into a bool that is true whenever the warning should
 * show.
 */
using Avalonia.Data;
using Avalonia.Data.Converters;
using MultiSensorSetupWizard.Services;
using System;
using System.Globalization;

namespace MultiSensorSetupWizard.Converters;

/// <summary>
/// True (warning visible) for every status except Installed.
/// </summary>
public class NetworkManagerInstallationStatusToWarningConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // A null or non-status value is not Installed, so it also gives true.
        return !(value is NetworkManagerInstallationStatus.Installed);
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return new BindingNotification(value);
    }
}
