using MultiSensorSetupWizard.Models;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace MultiSensorSetupWizard.Services
{
    /// <summary>
    /// Configurations service
    /// </summary>
    public interface IDeviceConfigurationsService : IEnumerable<IDeviceConfiguration>
    {
        /// <summary>
        /// Reloads the configurations from their source and updates device configurations accordingly.
        /// </summary>
        void Reload();

        /// <summary>
        /// Saves the current device configurations to the configurations source.
        /// </summary>
        /// <remarks>This method commits any changes made to the device configurations to the underlying
        /// storage or resource. After calling this method, the persisted configurations will reflect the most
        ///recent state of the device configurations.</remarks>
        void Save();

        /// <summary>
        /// The count of device configurations.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Access device configurations by index.
        /// </summary>
        IDeviceConfiguration this[int index] { get; }

        /// <summary>
        /// Adds a new device configuration to the collection.
        /// </summary>
        /// <returns>Returns the newly added configuration.</returns>
        IDeviceConfiguration AddConfiguration();

        /// <summary>
        /// Removes the specified configuration from the current set of available configurations.
        /// </summary>
        /// <param name="configuration">The configuration to remove. Cannot be null.</param>
        void RemoveConfiguration(IDeviceConfiguration configuration);
    }
}
