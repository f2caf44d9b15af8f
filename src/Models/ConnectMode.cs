namespace MultiSensorSetupWizard.Models;

#region Enums

/// <summary>
/// Represents the different modes for connecting to a device.
/// </summary>
public enum ConnectMode
{
    /// <summary>
    /// Represents a state where a new device is being connected.
    /// </summary>
    NewDevice,
    
    /// <summary>
    /// Represents a state where an existing device is being connected.
    /// </summary>
    ExistingDevice,
    
    /// <summary>
    /// Represents a state where an existing device should be automatically connected.
    /// </summary>
    AutoConnectExistingDevice
}
#endregion
