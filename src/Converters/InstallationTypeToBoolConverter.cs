using Avalonia.Data;
using Avalonia.Data.Converters;
using MultiSensorSetupWizard.Models;
using System;
using System.Globalization;

namespace MultiSensorSetupWizard.Converters;

/// <summary>
/// True when the installation type equals the ConverterParameter; checking gives the parameter back.
/// </summary>
public class InstallationTypeToBoolConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value is InstallationType type && parameter is InstallationType selected && type == selected;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Unchecking leaves the type alone; only the checked button sets it.
        return value is true && parameter is InstallationType ? parameter : BindingOperations.DoNothing;
    }
}
