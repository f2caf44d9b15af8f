/*
 * Holds shared session state: connect mode, result, device and connection details, and the current
 * configuration data, which starts as an EmptyConfigurationData. Assigning ConfigurationData also
 * records whether DHCP was on at that moment.
 */
using System;
using System.Text;

namespace MultiSensorSetupWizard.Models
{
    public class Model
    {
        public const int AlarmMaskWidth = 320;
        public const int AlarmMaskHeight = 240;

        public ConnectMode ConnectMode { get; set; }
        public ConfigurationResult ConfigurationResult { get; set; }
        public IDeviceConfiguration? DeviceConfiguration { get; set; }
        public ConnectionInfo? ConnectionInfo { get; set; }
        private IConfigurationData _configurationData = new EmptyConfigurationData();
        public IConfigurationData ConfigurationData { get => _configurationData; set
            {
                _configurationData = value;
                // This is captured once per assignment, so later flag changes on the same object
                // do not update it. The field initializer bypasses this setter, so InitiallyDhcp
                // stays false until the first assignment.
                InitiallyDhcp = !_configurationData.NetworkConfigurations.HasFlag(NetworkConfigurations.DisableDhcp);
            }
        }
        public bool InitiallyDhcp { get; private set; }

        /// <summary>
        /// Checks that the password encodes to at most 64 ASCII bytes.
        /// </summary>
        public static bool IsValidPassword(string password)
        {
            try
            {
                // Encoding.ASCII substitutes '?' for non-ASCII characters instead of throwing, so
                // this checks the byte count only. A null password throws and ends up as false.
                return Encoding.ASCII.GetBytes(password).Length <= 64;
            }
            catch (Exception ex)
            {
                CustomLogging.LogError(ex);
                return false;
            }
        }
    }
}
