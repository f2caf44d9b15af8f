/*
 * Supplies a placeholder IConfigurationData for when no device data is loaded. The identity fields
 * are fixed: a zero serial number, a Name built from it, and no MAC address. The network,
 * installation, mode and mask settings are writable defaults that callers can edit before real
 * device data exists.
 */
using MultiSensorSetupWizard.Services;
using System.Net;
using System.Net.NetworkInformation;

namespace MultiSensorSetupWizard.Models
{
    public class EmptyConfigurationData : IConfigurationData
    {
        public string Name => "MULTISENSOR" + SerialNumber;
        public string SerialNumber => "0000000000";
        public PhysicalAddress MacAddress => PhysicalAddress.None;
        public IPAddress IpAddress { get; set; } = IPAddress.Parse("192.168.0.150");
        public IPAddress Subnet { get; set; } = IPAddress.Parse("255.255.255.0");
        public IPAddress Gateway { get; set; } = IPAddress.Parse("192.168.0.1");
        public float InstallationTilt { get; set; }
        public float InstallationRoll { get; set; }
        public InstallationHeight InstallationHeight { get; set; }
        /// <summary>
        /// Because DisableDhcp is set, assigning this object through Model.ConfigurationData yields
        /// InitiallyDhcp false, which matches the static addresses above.
        /// </summary>
        public NetworkConfigurations NetworkConfigurations { get; set; } = NetworkConfigurations.DisableDhcp;
        public RelayConfigurations RelayConfigurations { get; set; }
        public OperationMode OperationMode { get; set; }
        public PowerMode PowerMode { get; set; }
        public short AccessoryPowerDuration { get; set; }
        public bool IsTimeDecorationEnabled { get; set; }
        public string Password { get; set; } = string.Empty;
        public InstallationType InstallationType { get; set; } = InstallationType.EntryProtection;
        /// <summary>
        /// The masks start as 0-by-0 arrays rather than null, so readers get an empty mask; Model
        /// declares the full mask size as 320 by 240.
        /// </summary>
        public bool[,] PreAlarmMask { get; set; } = new bool[0, 0];
        public bool[,] AlarmMask { get; set; } = new bool[0, 0];
        public MultiSensorDeviceInfo DeviceInfo { get; set; } = new MultiSensorDeviceInfo();
    }
}
