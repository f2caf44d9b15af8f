/*
 * Turns a service status into display text, splitting the pending states into two words;
 * non-status input and undefined enum values read as "Unknown".
 */
using Avalonia.Data;
using Avalonia.Data.Converters;
using MultiSensorSetupWizard.Services;
using System;
using System.Globalization;

namespace MultiSensorSetupWizard.Converters;

public class ServiceStatusConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (!(value is ServiceStatus serviceStatus))
        {
            // The labels are fixed English strings, not resource lookups, so they are not
            // localized.
            return "Unknown";
        }

        return serviceStatus switch
        {
            ServiceStatus.Stopped => "Stopped",
            ServiceStatus.Running => "Running",
            ServiceStatus.StartPending => "Start Pending",
            ServiceStatus.StopPending => "Stop Pending",
            ServiceStatus.ContinuePending => "Continue Pending",
            ServiceStatus.PausePending => "Pause Pending",
            ServiceStatus.Paused => "Paused",
            ServiceStatus.Unknown => "Unknown",
            _ => "Unknown"
        };
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Converting text back to a status is unsupported and surfaces as a binding error
        // notification.
        return new BindingNotification(new NotImplementedException(), BindingErrorType.Error);
    }
}
