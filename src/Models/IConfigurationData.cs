using System.Net;
using System.Net.NetworkInformation;
using MultiSensorSetupWizard.Services;

namespace MultiSensorSetupWizard.Models;

/// <summary>
/// Interface representing the configuration settings for a device, including network, power, and installation details.
/// </summary>
public interface IConfigurationData
{
    /// <summary>
    /// Gets the name of the configuration.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets the serial number of the device.
    /// </summary>
    string SerialNumber { get; }

    /// <summary>
    /// Gets the Media Access Control (MAC) address of the device.
    /// </summary>
    PhysicalAddress MacAddress { get; }

    #region Network Settings

    /// <summary>
    /// Gets or sets the IP address of the device.
    /// </summary>
    IPAddress? IpAddress { get; set; }

    /// <summary>
    /// Gets or sets the subnet mask for the device's IP address.
    /// </summary>
    IPAddress? Subnet { get; set; }

    /// <summary>
    /// Gets or sets the gateway address for the device.
    /// </summary>
    IPAddress? Gateway { get; set; }

    /// <summary>
    /// Gets or sets the DHCP configuration for the network settings.
    /// </summary>
    NetworkConfigurations NetworkConfigurations { get; set; }

    /// <summary>
    /// Gets or sets the password for accessing the device's network settings.
    /// </summary>
    string? Password { get; set; }
    #endregion

    /// <summary>
    /// Gets or sets the installation type of the device.
    /// </summary>
    InstallationType InstallationType { get; set; }

    /// <summary>
    /// Gets or sets the installation height of the device.
    /// </summary>
    /// <value>
    /// The installation height of the device.
    /// </value>
    InstallationHeight InstallationHeight { get; set; }

    /// <summary>
    /// Gets or sets the installation tilt of the device.
    /// </summary>
    float InstallationTilt { get; set; }

    /// <summary>
    /// Gets or sets the roll of the device during installation.
    /// </summary>
    float InstallationRoll { get; set; }

    /// <summary>
    /// Gets or sets the pre-alarm mask for the device.
    /// </summary>
    bool[,] PreAlarmMask { get; set; }

    /// <summary>
    /// Gets or sets the alarm mask for the device.
    /// </summary>
    bool[,] AlarmMask { get; set; }

    #region Device Settings
    /// <summary>
    /// Gets or sets the relay configurations for the device.
    /// </summary>
    RelayConfigurations RelayConfigurations { get; set; }

    /// <summary>
    /// Gets or sets the operation mode of the device.
    /// </summary>
    OperationMode OperationMode { get; set; }

    /// <summary>
    /// Gets or sets the power mode of the device.
    /// </summary>
    PowerMode PowerMode { get; set; }

    /// <summary>
    /// Gets or sets the duration for the accessory power.
    /// </summary>
    short AccessoryPowerDuration { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether time decoration is enabled for the device.
    /// </summary>
    bool IsTimeDecorationEnabled { get; set; }
    #endregion

    /// <summary>
    /// Gets or sets the device information for the device.
    /// </summary>
    MultiSensorDeviceInfo? DeviceInfo { get; set; }
}
