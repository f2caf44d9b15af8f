using System;
using System.Linq;
using MultiSensorSetupWizard.Communication;

namespace MultiSensorSetupWizard.Services;

/// <summary>
/// Threshold arrays hold one entry per side, sized by Constants.Sides.SIDE_MAX.
/// </summary>
public record MultiSensorAlgorithmBarrierConfiguration
{
    public int[] SideThresh { get; set; } = new int[(int)Constants.Sides.SIDE_MAX];
    public int DistanceThresh { get; set; }
    public int[] PIRThresh { get; set; } = new int[(int)Constants.Sides.SIDE_MAX];
    public int LoiteringTimeSeconds { get; set; }
    public int TimeToEnterBarrierFreeZoneFrames { get; set; }
    public int TimeInBarrierFreeZoneForExit { get; set; }

    /// <summary>
    /// Replaces the synthesized record equality, which would compare the threshold arrays by
    /// reference, so two configurations read back separately would never be equal.
    /// </summary>
    public virtual bool Equals(MultiSensorAlgorithmBarrierConfiguration other)
    {
        if (other == null)
        {
            return false;
        }

        // Scalar fields are compared by the helper; both threshold arrays must match element by
        // element and in the same order.
        return ComparisonUtilities.CompareNonArrayFields(this, other)
            && SideThresh.SequenceEqual(other.SideThresh)
            && PIRThresh.SequenceEqual(other.PIRThresh);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}

public record MultiSensorAlgorithmSingleTrackingConfiguration
{
    public int MaxSingleTracks { get; set; }
    public int MinSingleTracksForAlarm { get; set; }
}

/// <summary>
/// Synthesized record equality compares each nested configuration through its own Equals, so the
/// barrier configuration's element-wise array comparison applies here too.
/// </summary>
public record MultiSensorAlgorithmConfiguration
{
    public MultiSensorAlgorithmCameraConfiguration CameraConfiguration { get; set; } = new();
    public MultiSensorAlgorithmPIRConfiguration PIRConfiguration { get; set; } = new();
    public MultiSensorAlgorithmAccelerationConfiguration AccelerationConfiguration { get; set; } = new ();
    public MultiSensorAlgorithmRadarConfiguration RadarConfiguration { get; set; } = new();
    public MultiSensorAlgorithmAlarmConfiguration AlarmConfiguration { get; set; } = new();
    public MultiSensorAlgorithmPreAlarmConfiguration PREAlarmConfiguration { get; set; } = new();
    public MultiSensorAlgorithmBarrierConfiguration NoBarrierConfiguration { get; set; } = new();
    public MultiSensorAlgorithmSingleTrackingConfiguration TrackingConfiguration { get; set; } = new();
    public float BackgroundSensitivityLevel { get; set; }
    public int MinSignalStrengthMultipleTarget { get; set; }
    public int FrameCountToDisplayTracking { get; set; }
    public int DistanceToCombineBBs { get; set; }
    public int EnableBFZoneFlag { get; set; }
}

public record MultiSensorDeviceInfo
{
    public int DeviceType { get; set; }
    public int HardwareVersion { get; set; }
    /// <summary>
    /// Float, so version values are compared exactly, with no tolerance.
    /// </summary>
    public float FirmwareVersion { get; set; }
}
