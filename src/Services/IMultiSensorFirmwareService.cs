/*
 * Declares one operation that sends a firmware download to a device identified by its connection
 * info.
 */
using MultiSensorSetupWizard.Firmware;
using MultiSensorSetupWizard.Models;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Reactive;
using System.Threading;

namespace MultiSensorSetupWizard.Services
{
    public interface IMultiSensorFirmwareService
    {
        /// <summary>
        /// The callback receives an int and the download, a cancellation token is passed in, and
        /// the bool result reports the outcome.
        /// </summary>
        bool FirmwareDownload(MultiSensorConnectionInfo connectionInfo, FirmwareDownload firmwareDownload,
            Action<int, FirmwareDownload> blockProcessedCallback, CancellationToken cancellationToken);
    }
}
