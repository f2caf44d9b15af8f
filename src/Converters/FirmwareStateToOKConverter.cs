/*
 * Maps a firmware state to true only when it is Ok; null, non-state values and every other state
 * give false, the inverse of the error converter.
 */
using Avalonia.Data;
using Avalonia.Data.Converters;
using MultiSensorSetupWizard.ViewModels;
using System;
using System.Globalization;

namespace MultiSensorSetupWizard.Converters;

public class FirmwareStateToOKConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value is FirmwareViewModel.FirmwareState.Ok;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return new BindingNotification(value);
    }
}
