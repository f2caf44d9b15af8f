/*
 * Maps a service status to a brush for a status indicator; non-status input, Unknown,
 * ContinuePending and any undefined enum value all fall back to gray.
 */
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media;
using MultiSensorSetupWizard.Services;
using System;
using System.Globalization;

namespace MultiSensorSetupWizard.Converters;

public class ServiceStatusColorConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (!(value is ServiceStatus serviceStatus))
        {
            // Null or a value of another type lands here, so the indicator stays gray rather than
            // failing the binding.
            return Brushes.Gray;
        }

        return serviceStatus switch
        {
            ServiceStatus.Stopped => Brushes.Red,
            ServiceStatus.Running => Brushes.Green,
            ServiceStatus.StartPending => Brushes.LightGreen,
            ServiceStatus.StopPending => Brushes.OrangeRed,
            ServiceStatus.ContinuePending => Brushes.Gray,
            ServiceStatus.PausePending => Brushes.LightYellow,
            ServiceStatus.Paused => Brushes.Yellow,
            ServiceStatus.Unknown => Brushes.Gray,
            _ => Brushes.Gray
        };
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Reverse conversion reports a binding error instead of throwing.
        return new BindingNotification(new NotImplementedException(), BindingErrorType.Error);
    }
}
