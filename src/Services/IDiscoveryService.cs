using System;
using Enumerable = System.Linq.Enumerable;

namespace MultiSensorSetupWizard.Services
{
    /// <summary>
    /// Discovers devices on the local network.
    /// </summary>
    public interface IDiscoveryService
    {
        /// <summary>
        /// Service type used by devices for configuration.
        /// </summary>
        public const string ConfigurationProtocol = "_MultiSensorNMS._tcp.local.";

        /// <summary>
        /// Service type used by devices for video.
        /// </summary>
        public const string VideoProtocol = "_MultiSensorVideo._tcp.local.";

        /// <summary>
        /// Discovers devices that announce the given protocol.
        /// </summary>
        /// <param name="protocol">The service type to look for.</param>
        /// <returns>The discovered devices.</returns>
        IObservable<DiscoveredDevice> DiscoverDevices(string protocol);
    }
}
