/*
 * Exposes the firmware package bundled for installation and whether installing an older firmware
 * version is allowed.
 */
using MultiSensorSetupWizard.Firmware;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace MultiSensorSetupWizard.Services
{
    public interface IFirmwareManagerService
    {
        ProgramUpdateDto GetInstallerFirmware();

        bool AllowFirmwareDowngrade { get; }
    }

}
