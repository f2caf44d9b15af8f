namespace MultiSensorSetupWizard.Models
{
    /// <summary>
    /// Specifies the operational mode of the MultiSensor device.
    /// </summary>
    public enum OperationMode
    {
        /// <summary>
        /// Cascade is the zero value, so a default or unset mode reads as Cascade rather than as an
        /// invalid value.
        /// </summary>
        Cascade = 0,
        /// <summary>
        /// Standalone mode, where the device operates independently of other devices.
        /// </summary>
        Standalone = 0x04,
    }

    /// <summary>
    /// Configurations related to relay settings.
    /// </summary>
    [System.Flags]
    public enum RelayConfigurations : byte
    {
        /// <summary>
        /// Flags may be combined, for example Alarm | NormallyOpen is 0x09; None means no relay
        /// role is set.
        /// </summary>
        None = 0,
        /// <summary>
        /// Alarm relay is used to indicate an alarm condition.
        /// </summary>
        Alarm = 0x01,
        /// <summary>
        /// Pre-alarm relay is used to indicate a pre-alarm condition.
        /// </summary>
        PreAlarm = 0x02,
        /// <summary>
        /// Supervision relay is used to indicate that MultiSensor device is active.
        /// </summary>
        Supervision = 0x04,
        /// <summary>
        /// Normally-open relay, which is open when not activated and closed when activated.
        /// </summary>
        NormallyOpen = 0x08,

    }

    /// <summary>
    /// Configuration options for network capabilities.
    /// </summary>
    [System.Flags]
    public enum NetworkConfigurations
    {
        /// <summary>
        /// Flags combine bitwise and values above 0xFF exist, so this enum keeps the default int
        /// underlying type instead of byte.
        /// </summary>
        None = 0,
        /// <summary>
        /// Disable TLS on NMS port.
        /// </summary>
        DisableTlsOnNmsPort = 0x01,
        /// <summary>
        /// Disable RTSP port, forcing clients to connect via RTSPS using TLS on the NMS port.
        /// </summary>
        DisableRtspPort = 0x02,
        /// <summary>
        /// Disable DHCP, forcing the device to use a static IP address.
        /// </summary>
        DisableDhcp = 0x04,
        /// <summary>
        /// Disable static IP configuration, only DHCP will be used.
        /// </summary>
        DisableStaticIp = 0x08,
        /// <summary>
        /// Disable mDNS, preventing the device from broadcasting its presence on the network.
        /// </summary>
        DisableMdns = 0x10,
        /// <summary>
        /// Disable the NMS (Network Management System) port
        /// </summary>
        DisableNmsPort = 0x20,
        /// <summary>
        /// Disable TLS on RTSP port, allowing clients to connect via RTSP without TLS encryption.
        /// </summary>
        DisableTlsOnRtspPort = 0x40,
        /// <summary>
        /// Use a custom TLS private key, which can be used for secure connections.
        /// </summary>
        UseCustomTlsKey = 0x80,
        /// <summary>
        /// Use a custom TLS certificate, which can be used for secure connections.
        /// </summary>
        UseCustomTlsCert = 0x100
    }

    /// <summary>
    /// Power mode settings for the MultiSensor device, which controls power output to the tilt, pan, reset, and accessory connectors.
    /// Power output on the alarm connector (AUX2) cannot be disabled.
    /// </summary>
    [System.Flags]
    public enum PowerMode : byte
    {
        /// <summary>
        /// Bits start at 0x08 rather than 0x01; an Alarm | PreAlarm combination is 0x30, and None
        /// leaves only the alarm connector powered.
        /// </summary>
        None = 0,
        /// <summary>
        /// TTAMS power is provided to the tilt, pan, and reset connectors on the MultiSensor device.
        /// </summary>
        Accessory = 0x08,
        /// <summary>
        /// TTAMS power is provided to the tilt, pan, reset, and accessory connectors on the MultiSensor device.
        /// </summary>
        PreAlarm = 0x10,
        /// <summary>
        /// TTAMS power is provided to all connectors on the MultiSensor device.
        /// </summary>
        Alarm = 0x20,
    }
}
