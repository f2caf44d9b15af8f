/*
 * Turns a firmware state into its status message from the resource strings, one message per state;
 * null or unknown values give an empty string, so the bound text is blank.
 */
using Avalonia.Data;
using Avalonia.Data.Converters;
using MultiSensorSetupWizard.Assets;
using MultiSensorSetupWizard.ViewModels;
using System;
using System.Globalization;

namespace MultiSensorSetupWizard.Converters;

public class FirmwareStateToMessageConverter : IValueConverter
{
    /// <summary>
    /// The culture argument is not used; the message comes from the resource lookup alone.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value switch
        {
            FirmwareViewModel.FirmwareState.Ok => Resources.FirmwareStatusFirmwareOk,
            FirmwareViewModel.FirmwareState.FirmwareUpdateRequired => Resources.FirmwareStatusFirmwareUpgradeRequired,
            FirmwareViewModel.FirmwareState.SetupWizardUpdateRequired => Resources.FirmwareStatusSetupWizardUpgradeRequired,
            _ => string.Empty,
        };
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return new BindingNotification(value);
    }
}
