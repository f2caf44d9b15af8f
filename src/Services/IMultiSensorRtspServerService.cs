using MultiSensorSetupWizard.Models;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Serialization;
using static System.Net.Mime.MediaTypeNames;

namespace MultiSensorSetupWizard.Services
{
    /// <summary>
    /// Backend service that interfaces with the MultiSensor RTSP Server service via its XML configuration file.
    /// Only some of its features are exposed in this wizard.
    /// </summary>
    public interface IMultiSensorRtspServerService
    {
        /// <summary>
        /// Given the endpoint, returns generic RTSP URL;
        /// </summary>
        /// <param name="endpoint">e.g. core/video2</param>
        /// <returns>e.g. rtsp://localhost:9554/core/video2</returns>
        string GetRtspUrl(string endpoint);

        /// <summary>
        /// Update the RTSP server configuration from the device configuration.
        /// </summary>
        bool AddOrUpdateConfiguration(IDeviceConfiguration device);

        /// <summary>
        /// Restarts the RTSP server service.
        /// </summary>
        void RestartService();

        /// <summary>
        /// Gets the current status of the RTSP server service.
        /// </summary>
        IObservable<ServiceStatus> GetServiceStatus();
    }

}
