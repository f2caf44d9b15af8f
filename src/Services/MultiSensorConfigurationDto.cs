/*
 * Holds a multi-sensor's full configuration as a mutable record of scalar settings, nested
 * sub-configuration objects, a PIR array and two raw mask buffers. Each member is pre-allocated on
 * construction. Equality is overridden because a record's generated comparison would compare
 * arrays by reference. Instead, ComparisonUtilities.CompareNonArrayFields handles the other
 * members and the PIR entries are compared element by element.
 */
using MultiSensorSetupWizard.Communication;

namespace MultiSensorSetupWizard.Services;

/// <summary>
///     Read/Write from Settings
/// </summary>
public record MultiSensorConfigurationDto
{
    public long SerialNumber { get; set; }

    public string Description { get; set; } = "";

    public int NodeAddress { get; set; }

    public double Latitude { get; set; }

    public double Longitude { get; set; }

    public float Roll { get; set; }

    public float Pitch { get; set; }

    public int MountHeight { get; set; }

    public MultiSensorNetworkConfigurationDto NetworkConfiguration { get; set; } = new();

    public int LedIRMask { get; set; }

    public byte LedVisibleMask { get; set; }

    public byte LedPHYVisibleMask { get; set; }

    public MultiSensorAccelerationConfigurationDto AccelerationConfiguration { get; set; } = new();

    public MultiSensorRadarConfigurationDto RadarConfiguration { get; set; } = new();

    /// <summary>
    /// Sized to LEN_PIR_CONF entries up front.
    /// </summary>
    public MultiSensorPIRConfigurationDto[] PIRConfiguration { get; set; } = new MultiSensorPIRConfigurationDto[MS_CFIG.LEN_PIR_CONF];

    public MultiSensorCameraConfigurationDto CameraConfiguration { get; set; } = new();

    public MultiSensorMemsConfigurationDto MemsConfiguration { get; set; } = new();

    public int WarningMask { get; set; }

    public int AlarmMask { get; set; }

    public short PowerCtrl { get; set; }

    public short PowerDuration { get; set; }

    public int CamPrivacy { get; set; }

    public int AccessLogClear { get; set; }

    public byte LoggingEnable { get; set; }

    public byte RelayOperationMode { get; set; }

    public MultiSensorAlgorithmConfiguration AlgorithmConfiguration { get; set; } = new();

    /// <summary>
    /// Sized to LEN_MASKING_DATA, the length MultiSensorConfigurationData checks. A buffer of any
    /// other size makes its mask properties log an error and skip conversion.
    /// </summary>
    public byte[] PreAlarmMaskData { get; set; } = new byte[MS_SetMaskingConfiguration.LEN_MASKING_DATA];

    public byte[] AlarmMaskData { get; set; } = new byte[MS_SetMaskingConfiguration.LEN_MASKING_DATA];

    public MultiSensorDeviceInfo DeviceInfo { get; set; } = new();

    public virtual bool Equals(MultiSensorConfigurationDto? other)
    {
        if (other is null)
        {
            return false;
        }

        // A null other is never equal. SequenceEqual compares entries with their own Equals, and
        // arrays of different lengths are unequal.
        return ComparisonUtilities.CompareNonArrayFields(this, other)
               && PIRConfiguration.SequenceEqual(other.PIRConfiguration);
    }

    /// <summary>
    /// Hashes the PIR entries, which are what Equals compares beyond the helper's fields, so
    /// instances that Equals treats as equal hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        return ComparisonUtilities.HashArrayElements(PIRConfiguration);
    }
}
