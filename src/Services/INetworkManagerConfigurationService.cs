/*
 * Declares how a multi-sensor device is added, updated or removed in the Network Manager Windows
 * service, how that service is restarted or stopped by id, and how its installation status is
 * reported.
 */
using MultiSensorSetupWizard.Models;

namespace MultiSensorSetupWizard.Services;

public interface INetworkManagerConfigurationService
{
    public static string WindowsServiceName { get; } = "Network Manager";

    NetworkManagerAddOrUpdateResult AddOrUpdateMultiSensor(IDeviceConfiguration config, string originalIP);

    bool RemoveMultiSensor(IDeviceConfiguration config);

    void RestartService(int id);

    void StopService(int id);

    NetworkManagerInstallationStatus GetNetworkManagerInstallationStatus();
}
