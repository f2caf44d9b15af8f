using System;
using System.ServiceProcess;

namespace MultiSensorSetupWizard.Services
{
    /// <summary>
    /// Represents the status of a Windows service.
    /// </summary>
    public enum ServiceStatus
    {
        /// <summary>
        /// Indicates that the service status is unknown. Used when the service is being created.
        /// </summary>
        Unknown = 0x00,
        /// <summary>
        /// Indicates that the service has been stopped
        /// </summary>
        Stopped = 0x01,
        /// <summary>
        /// Indicates that the service has received a start command but has not yet started
        /// </summary>
        StartPending = 0x02,
        /// <summary>
        /// Indicates that a stop command for the service has been received but the service has not yet stopped
        /// </summary>
        StopPending = 0x03,
        /// <summary>
        /// Indicates that the service has fully started and is now able to respond to service requests
        /// </summary>
        Running = 0x04,
        /// <summary>
        /// Indicates that a command to resume the service has been sent but the service has not yet resumed
        /// </summary>
        ContinuePending = 0x05,
        /// <summary>
        /// Indicates that a pause command to suspend the service has been sent but the service has not yet suspended
        /// </summary>
        PausePending = 0x06,
        /// <summary>
        /// Indicates that the service has paused
        /// </summary>
        Paused = 0x07
    }


    /// <summary>
    /// Represents the status of the Npcap network driver.
    /// </summary>
    public enum NetworkManagerInstallationStatus
    {
        /// <summary>
        /// Npcap is not installed.
        /// </summary>
        NotInstalled = 0x00,
        /// <summary>
        /// Npcap is installed but the version is not supported; usually the user has installed Npcap manually.
        /// </summary>
        VersionNotSupported = 0x01,
        /// <summary>
        /// Npcap is installed and the version is compatible with the MultiSensor.
        /// </summary>
        Installed = 0x02
    }

    /// <summary>
    /// Status values follow the numbering of Windows service states, from Stopped at 0x01 to Paused
    /// at 0x07.
    /// </summary>
    public interface IServiceStatusService
    {
        /// <summary>
        /// Emits status changes for the named Windows service as an observable stream instead of
        /// returning a single snapshot, so callers subscribe and react to each transition.
        /// </summary>
        IObservable<ServiceStatus> GetServiceStatus(string serviceName);

        /// <summary>
        /// Takes the Windows service name, not its display name, so the value must match the name
        /// the service was registered under.
        /// </summary>
        void StopService(string serviceName);

        /// <summary>
        /// A restart stops the service and starts it again, so subscribers to its status are likely
        /// to see pending states before Running is reported.
        /// </summary>
        void RestartService(string serviceName);
    }
}
