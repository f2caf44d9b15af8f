/*
 * Holds the tunable parameters of a multi-sensor detection algorithm as mutable records grouped by
 * sensor or stage, plus a small device-info record, with MultiSensorAlgorithmConfiguration
 * aggregating the groups. Records with array properties replace the generated value equality,
 * which would compare array references, with a content comparison: non-array properties go to
 * ComparisonUtilities.CompareNonArrayFields and each array to SequenceEqual, while the hash is
 * built from array elements alone. The aggregate keeps generated equality, so comparing two
 * aggregates calls these overrides on each nested group, and equal contents compare equal even in
 * distinct array instances.
 */
using System;
using System.Linq;
using MultiSensorSetupWizard.Communication;

namespace MultiSensorSetupWizard.Services;

/// <summary>
/// Barrier-zone thresholds; both arrays hold one entry per Constants.Sides value below SIDE_MAX, so
/// a side cast to int indexes them.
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
    /// A null argument returns false before any member is read; otherwise all three checks must
    /// pass. SequenceEqual also requires equal lengths, so an array reassigned to another size
    /// makes the records unequal, and a null array property raises ArgumentNullException instead of
    /// returning false.
    /// </summary>
    public virtual bool Equals(MultiSensorAlgorithmBarrierConfiguration other)
    {
        if (other == null)
        {
            return false;
        }

        return ComparisonUtilities.CompareNonArrayFields(this, other)
            && SideThresh.SequenceEqual(other.SideThresh)
            && PIRThresh.SequenceEqual(other.PIRThresh);
    }

    /// <summary>
    /// Only array contents feed the hash; records equal under Equals have identical arrays and so
    /// hash alike, while records differing only in scalar values may collide.
    /// </summary>
    public override int GetHashCode()
    {
        return ComparisonUtilities.HashArrayElements(SideThresh, PIRThresh);
    }
}

/// <summary>
/// Scalar-only record, so the generated equality already compares by value.
/// </summary>
public record MultiSensorAlgorithmSingleTrackingConfiguration
{
    public int MaxSingleTracks { get; set; }
    public int MinSingleTracksForAlarm { get; set; }
}

/// <summary>
/// Top-level record keeping generated equality; each nested group is compared through its own
/// Equals override, and new() gives every group fresh default values so none starts null.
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

public record MultiSensorAlgorithmCameraConfiguration
{
    public int VideoTargetListLength { get; set; }
    public int ImageMaskXOffset { get; set; }
    public int ImageMaskYOffset { get; set; }
    public int BBHistoryListLength { get; set; }
    public int BBMaxListLenght { get; set; }
    public int ImageTargetMinSize { get; set; }
    public int ImageTargetMaxSize { get; set; }
    public int ImageTargetDistanceMin { get; set; }
    public int ImageTargetDistanceMax { get; set; }
    public float BackgroundImageErosion { get; set; }
    /// <summary>
    /// Length comes from MS_ALGCAM.LEN_BACKGROUND_IMAGE_THRESHOLD; an instance whose array was
    /// replaced by one of another length never equals a default-sized one.
    /// </summary>
    public float[] BackgroundImageThreshold { get; set; } = new float[MS_ALGCAM.LEN_BACKGROUND_IMAGE_THRESHOLD];

    /// <summary>
    /// Same scheme as the barrier record: null check, non-array properties, then element-wise array
    /// comparison, stopping at the first mismatch.
    /// </summary>
    public virtual bool Equals(MultiSensorAlgorithmCameraConfiguration? other)
    {
        return other != null
            && ComparisonUtilities.CompareNonArrayFields(this, other)
            && BackgroundImageThreshold.SequenceEqual(other.BackgroundImageThreshold);
    }

    public override int GetHashCode()
    {
        return ComparisonUtilities.HashArrayElements(BackgroundImageThreshold);
    }
}

public record MultiSensorAlgorithmPIRConfiguration
{
    public int WindowSize { get; set; }
    public int ScoreHistSize { get; set; }
    public int ConcatWindowSize { get; set; }
    public int BackgroundStdev { get; set; }
    public int BackgroundMeanMax { get; set; }
    public int PreviousMeanSize { get; set; }
    public int IntervalStartMult { get; set; }
    public int IntervalStartMin { get; set; }
    public int IntervalStartMax { get; set; }
    public int IntervalEndMult { get; set; }
    public int IntervalEndMin { get; set; }
    public int IntervalEndMax { get; set; }
    public float LearningFact { get; set; }
    public float ForgetFact { get; set; }
}

public record MultiSensorAlgorithmAccelerationConfiguration
{
    public int EventScoreHistSize { get; set; }
    public int BackgroundStdevMax { get; set; }
    /// <summary>
    /// Both arrays share MS_ALGACCEL.LEN_EVENT_SCORE_TEMP as their length, one holding int values
    /// and the other float values.
    /// </summary>
    public int[] EventScoreHistTemp { get; set; } = new int[MS_ALGACCEL.LEN_EVENT_SCORE_TEMP];
    public float EventScoreWeightMult { get; set; }
    public float[] EventScoreTempWeight { get; set; } = new float[MS_ALGACCEL.LEN_EVENT_SCORE_TEMP];
    public float ForgetFactor { get; set; }
    public int ApplyAccelFactor { get; set; }

    /// <summary>
    /// Both arrays must match element by element in addition to the non-array properties.
    /// </summary>
    public virtual bool Equals(MultiSensorAlgorithmAccelerationConfiguration? other)
    {
        return other != null
            && ComparisonUtilities.CompareNonArrayFields(this, other)
            && EventScoreHistTemp.SequenceEqual(other.EventScoreHistTemp)
            && EventScoreTempWeight.SequenceEqual(other.EventScoreTempWeight);
    }

    public override int GetHashCode()
    {
        return ComparisonUtilities.HashArrayElements(EventScoreHistTemp, EventScoreTempWeight);
    }
}

public record MultiSensorAlgorithmRadarConfiguration
{
    public int MinSignalStr { get; set; }
    public float MaxKMeansError { get; set; }
    public int CityDistThresh { get; set; }
}

public record MultiSensorAlgorithmAlarmConfiguration
{
    public int EventScoreThresh { get; set; }
    /// <summary>
    /// One accumulated-score threshold per side, sized like the barrier arrays.
    /// </summary>
    public int[] AccumScoreThresh { get; set; } = new int[(int)Constants.Sides.SIDE_MAX];
    public float AcceltPIRWeight { get; set; }
    public float AccelCamWeighting { get; set; }

    public virtual bool Equals(MultiSensorAlgorithmAlarmConfiguration? other)
    {
        return other != null
            && ComparisonUtilities.CompareNonArrayFields(this, other)
            && AccumScoreThresh.SequenceEqual(other.AccumScoreThresh);
    }

    public override int GetHashCode()
    {
        return ComparisonUtilities.HashArrayElements(AccumScoreThresh);
    }
}

public record MultiSensorAlgorithmPreAlarmConfiguration
{
    public int RadarTargDistance { get; set; }
    public int RadarXLeft { get; set; }
    public int RadarXRight { get; set; }
    public int RadarYDistance { get; set; }
    /// <summary>
    /// The three float arrays here are each sized by SIDE_MAX and all take part in Equals and
    /// GetHashCode.
    /// </summary>
    public float[] RadarDistThresh { get; set; } = new float[(int)Constants.Sides.SIDE_MAX];
    public int CamRadarMinMax { get; set; }
    public float[] PIR2Radar { get; set; } = new float[(int)Constants.Sides.SIDE_MAX];
    public float[] Cam2BothPIR { get; set; } = new float[(int)Constants.Sides.SIDE_MAX];
    public float Cam2PIRConf { get; set; }
    public float Cam2PIRMin { get; set; }
    public float Cam2PIRWeight { get; set; }

    public virtual bool Equals(MultiSensorAlgorithmPreAlarmConfiguration? other)
    {
        return other != null
            && ComparisonUtilities.CompareNonArrayFields(this, other)
            && RadarDistThresh.SequenceEqual(other.RadarDistThresh)
            && PIR2Radar.SequenceEqual(other.PIR2Radar)
            && Cam2BothPIR.SequenceEqual(other.Cam2BothPIR);
    }

    /// <summary>
    /// Example: two records with the same three arrays but different RadarXLeft get the same hash
    /// yet compare unequal, which hashing permits.
    /// </summary>
    public override int GetHashCode()
    {
        return ComparisonUtilities.HashArrayElements(RadarDistThresh, PIR2Radar, Cam2BothPIR);
    }
}

/// <summary>
/// Plain record with generated value equality, since all three properties are scalars.
/// </summary>
public record MultiSensorDeviceInfo
{
    public int DeviceType { get; set; }
    public int HardwareVersion { get; set; }
    public float FirmwareVersion { get; set; }
}
