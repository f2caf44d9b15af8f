using MultiSensorSetupWizard.Models;

namespace MultiSensorSetupWizard.Services;

public static class IMultiSensorFirmwareServiceExtensions
{
    /// <summary>
    ///     The firmware upgrade takes about 2 minutes, but we'll wait 3 just to be safe.
    /// </summary>
    public static readonly TimeSpan DefaultFirmwareUpgradeDelay = TimeSpan.FromMinutes(3);
}
