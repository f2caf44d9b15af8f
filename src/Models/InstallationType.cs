namespace MultiSensorSetupWizard.Models;

#region MultiSensor InstallationTypes
/// <summary>
/// Represents the installation types for device configuration.
/// </summary>
public enum InstallationType
{
    /// <summary>
    /// Numbering starts at 1, so a zero value matches no installation type.
    /// </summary>
    EntryProtection = 0x01,
    FenceProtection,
    OpenProtection,
}

/// <summary>
/// Represents the possible heights for the device installation.
/// </summary>
public enum InstallationHeight
{
    /// <summary>
    /// Numbering starts at 0, so each value is the height in feet minus eight.
    /// </summary>
    EightFeet = 0x00,
    NineFeet,
    TenFeet,
    ElevenFeet,
    TwelveFeet,
}
#endregion
