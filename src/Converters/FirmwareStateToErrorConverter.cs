/*
 * Maps a firmware state to a boolean for binding: true for anything that is not Ok, so null or
 * unrelated values also count as errors.
 */
using Avalonia.Data;
using Avalonia.Data.Converters;
using MultiSensorSetupWizard.ViewModels;
using System;
using System.Globalization;

namespace MultiSensorSetupWizard.Converters;

public class FirmwareStateToErrorConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return !(value is FirmwareViewModel.FirmwareState.Ok);
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return new BindingNotification(value);
    }
}
