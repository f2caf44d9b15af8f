/*
 * Holds camera and MEMS settings as mutable records whose properties mirror the MS_CAMCONF and
 * MS_MEMSCONF fields one for one. The camera record replaces record equality because the default
 * would compare the CameraRes array by reference. Instead, the scalar properties go through
 * ComparisonUtilities.CompareNonArrayFields and CameraRes is compared element by element.
 */
using System.Linq;
using MultiSensorSetupWizard.Communication;

namespace MultiSensorSetupWizard.Services;

public record MultiSensorCameraConfigurationDto
{
    public byte DecoIP { get; set; }
    public byte DecoMac { get; set; }
    public byte DecoTOD { get; set; }
    public byte DecoNodeAddress { get; set; }
    public byte DecoTrackBox { get; set; }
    public byte DecoTracking { get; set; }
    public int StageSelect { get; set; }
    public int MotionDetection { get; set; }
    public int ExposureCtrl { get; set; }
    public int MirrorImg { get; set; }
    public int DecDebugInfo { get; set; }
    public int BoundingBoxes { get; set; }
    public int AvgExposureCtrl { get; set; }
    public int CameraExposure { get; set; }
    public int CameraBrightness { get; set; }
    public int CameraContrast { get; set; }
    public int CameraAEC { get; set; }
    public int AECWindowStartX { get; set; }
    public int AECWindowStartY { get; set; }
    public int AECWindowStopX { get; set; }
    public int AECWindowStopY { get; set; }
    public int CameraDayNightModeAuto { get; set; }
    public int CameraNightModeMin { get; set; }
    public int CameraNightModeMax { get; set; }
    public int CameraForceIrLedsOn { get; set; }
    public int CameraShadowCheck { get; set; }
    /// <summary>
    /// This starts as MS_CAMCONF.LEN_CAMERA_RES (2) zeros, the length of the fixed nCameraRes
    /// array.
    /// </summary>
    public int[] CameraRes { get; set; } = new int[MS_CAMCONF.LEN_CAMERA_RES];

    /// <summary>
    /// A null other gives false. A null CameraRes on either side makes SequenceEqual throw
    /// ArgumentNullException.
    /// </summary>
    public virtual bool Equals(MultiSensorCameraConfigurationDto? other)
    {
        return other != null
            && ComparisonUtilities.CompareNonArrayFields(this, other)
            && CameraRes.SequenceEqual(other.CameraRes);
    }

    /// <summary>
    /// The hash is taken from CameraRes alone, so records that differ only in scalar properties may
    /// share a hash, and Equals then tells them apart.
    /// </summary>
    public override int GetHashCode()
    {
        return ComparisonUtilities.HashArrayElements(CameraRes);
    }
}

/// <summary>
/// This record keeps the default record equality, which is enough because every property is an int.
/// </summary>
public record MultiSensorMemsConfigurationDto
{
    public int HPF { get; set; }
    public int LPF { get; set; }
    public int Thresh { get; set; }
    public int Interior { get; set; }
    public int Privacy { get; set; }
}
