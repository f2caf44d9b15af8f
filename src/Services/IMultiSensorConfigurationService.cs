/*
 * Declares the per-device configuration operations: changing the password, loading and saving
 * settings, and reading or writing masking data. Every call takes the connection info of the
 * target device.
 */
using MultiSensorSetupWizard.Firmware;
using MultiSensorSetupWizard.Models;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;

namespace MultiSensorSetupWizard.Services
{
    /// <summary>
    /// Chooses which of the two masking data sets a load or save call reads or writes.
    /// </summary>
    public enum MaskingType
    {
        PreAlarm,
        Alarm,
    }

    public interface IMultiSensorConfigurationService
    {
        MultiSensorConnectionInfo ChangePassword(MultiSensorConnectionInfo connectionInfo, string newPassword);

        MultiSensorConfigurationDto Load(MultiSensorConnectionInfo connectionInfo);

        /// <summary>
        /// Restarting is opt-in, because restart defaults to false and restartDelay defaults to
        /// null.
        /// </summary>
        MultiSensorConnectionInfo Save(MultiSensorConnectionInfo connectionInfo, MultiSensorConfigurationDto configurationData, 
            bool restart = false, TimeSpan? restartDelay = null);

        byte[] LoadMaskingData(MultiSensorConnectionInfo connectionInfo, MaskingType maskingType);

        void SaveMaskingData(MultiSensorConnectionInfo connectionInfo, MaskingType maskingType, byte[] maskingData);
    }

}
