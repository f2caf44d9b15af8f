/*
 * Picks the localized warning text for a Network Manager installation status. ConvertBack only
 * wraps the incoming value in a BindingNotification.
 */
using Avalonia.Data;
using Avalonia.Data.Converters;
using MultiSensorSetupWizard.Assets;
using MultiSensorSetupWizard.Services;
using System;
using System.Globalization;

namespace MultiSensorSetupWizard.Converters;

/// <summary>
/// Maps the Network Manager installation status to its warning text; Installed gives an empty string.
/// </summary>
public class NetworkManagerInstallationStatusToMessageConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Null, Installed and any value other than the two failure statuses fall to the default
        // arm and give string.Empty.
        return value switch
        {
            NetworkManagerInstallationStatus.NotInstalled => Resources.NetworkManagerNotInstalled,
            NetworkManagerInstallationStatus.VersionNotSupported => Resources.NetworkManagerUnsupportedVersion,
            _ => string.Empty,
        };
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return new BindingNotification(value);
    }
}
