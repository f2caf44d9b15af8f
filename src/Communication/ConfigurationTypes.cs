/*
 * Declares the byte layouts of the device's configuration protocol as structs that are marshalled
 * to and from raw bytes. Every struct is sequential with Pack = 1, so fields sit back to back in
 * declaration order with no padding. Fixed-size arrays are inlined through ByValArray with
 * SizeConst. Larger structs embed smaller ones by value: MS_CFIG holds the network, sensor and
 * algorithm blocks, and every reply begins with MS_MessageHeader. Changing a field's type, order
 * or array size changes the bytes on the wire for every struct that contains it.
 */
using System.Runtime.InteropServices;

namespace MultiSensorSetupWizard.Communication;

public static class Constants
{
    /// <summary>
    /// The two sides of a device; SIDE_MAX is their count and sizes the per-side arrays.
    /// </summary>
    public enum Sides
    {
        /// <summary>
        /// SIDE_A is 0 and SIDE_B is 1, so (int)side indexes the two-element per-side arrays such
        /// as nAccumScoreThresh; a member added before SIDE_MAX would grow every such array and
        /// shift the wire layout.
        /// </summary>
        SIDE_A,
        SIDE_B,
        SIDE_MAX
    }
}

#region Message Header

/// <summary>
/// With Pack = 1 the header is 14 bytes: a 2-byte STX followed by three 4-byte ints.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_MessageHeader
{
    public ushort STX;
    /// <summary>
    /// Framing code in this document reads LEN - 8 payload bytes after the header and writes LEN as
    /// the payload size plus 8. LEN therefore counts MSG_Type, MSG_Ver and the payload, but not STX
    /// or LEN itself; a 520-byte firmware request gives LEN 528.
    /// </summary>
    public int LEN;
    public int MSG_Type;
    public int MSG_Ver;
}

#endregion

#region Configuration

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_NETCONF
{
    /// <summary>
    /// The four bytes follow the order of IPAddress.GetAddressBytes, so a.b.c.d is stored as a, b,
    /// c, d; bSnMark and bGateway use the same order.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
    public byte[] bIpAddress;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
    public byte[] bSnMark;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
    public byte[] bGateway;
    /// <summary>
    /// This is read as a NetworkConfigurations flag word; code in this document sets DisableDhcp
    /// here for a fixed address and leaves it clear for DHCP.
    /// </summary>
    public int nBitField;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
    public byte[] bMacAdd;
    public float fSideASharing;
    public int nMountHeight;
    public float fSideBSharing;
    public int nSideBShareCnf;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_ACCELCONF
{
    public int nHPF;
    public int nLPF;
    public float fEventWindow;
    public int nEventCount;
    public float fAlarmWindow;
    public int nSupervisionTolerance;
}

/// <summary>
/// One radar pass filter, 40 bytes packed: nFilterEnabled, then eight floats giving min/max bounds
/// for range, velocity, signal and azimuth, then nDirection.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_RADAR_PASS_FILTER
{
    public int nFilterEnabled;
    public float fMinRange;
    public float fMaxRange;
    public float fMinVelocity;
    public float fMaxVelocity;
    public float fMinSignal_dB;
    public float fMaxSignal_dB;
    public float fMinAzimuthDeg;
    public float fMaxAzimuthDeg;
    public int nDirection;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_RADARCONF
{
    /// <summary>
    /// MS_RADARCONF holds exactly this many filters inline. pfPassFilter therefore adds 2 × 40 = 80
    /// bytes, and the whole struct is 20 + 4 + 80 = 104 bytes.
    /// </summary>
    public const int LEN_PASS_FILTER = 2;

    public int nRadarSN;
    public int nRadarFW;
    public int nFreqChannel;
    public int nFAS;
    public int nBlockageThreshold;
    public float nRadarDistanceThresh;
    /// <summary>
    /// Give this array LEN_PASS_FILTER entries before marshalling; a shorter array makes the
    /// marshaller throw.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = LEN_PASS_FILTER)]
    public MS_RADAR_PASS_FILTER[] pfPassFilter;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_PIRCONF
{
    public int nThreshold;
    public int nBlindTime;
    public int nPulseCount;
    public int nWindowTime;
    public int nHPFCutOff;
    public int nCountMode;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_CAMCONF
{
    public const int LEN_CAMERA_RES = 2;

    /// <summary>
    /// The six byte fields take one byte each, so with Pack = 1 nStageSelect starts at offset 6
    /// rather than 8; widening any of them shifts every later camera field.
    /// </summary>
    public byte bDecoIP;
    public byte bDecoMac;
    public byte bDecoTOD;
    public byte bDecoNodeAddress;
    public byte bDecoTrackBox;
    public byte bDecoTracking;
    public int nStageSelect;
    public int nMotionDetection;
    public int nExposureCtrl;
    public int nMirrorImg;
    public int nDecDebugInfo;
    public int nBoundingBoxes;
    public int nAvgExposureCtrl;
    public int nCameraExposure;
    public int nCameraBrightness;
    public int nCameraContrast;
    public int nCameraAEC;
    public int nAECWindowStartX;
    public int nAECWindowStartY;
    public int nAECWindowStopX;
    public int nAECWindowStopY;
    public int nCameraDayNightModeAuto;
    public int nCameraNightModeMin;
    public int nCameraNightModeMax;
    public int nCameraForceIrLedsOn;
    public int nCameraShadowCheck;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = LEN_CAMERA_RES)]
    public int[] nCameraRes;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_MEMSCONF
{
    public int nHPF;
    public int nLPF;
    public int nThresh;
    public int nInterior;
    public int nPrivacy;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_ALGCAM
{
    public const int LEN_BACKGROUND_IMAGE_THRESHOLD = 2;

    public int nVideoTargetListLength;
    public int nImageMaskXOffset;
    public int nImageMaskYOffset;
    public int nBBHistoryListLength;
    public int nBBMaxListLenght;
    public int nImageTargetMinSize;
    public int nImageTargetMaxSize;
    public int nImageTargetDistanceMin;
    public int nImageTargetDistanceMax;
    public float fBackgroundImageErosion;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = LEN_BACKGROUND_IMAGE_THRESHOLD)]
    public float[] fBackgroundImageThreshold;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_ALGPIR
{
    public int nWindowSize;
    public int nScoreHistSize;
    public int nConcatWindowSize;
    public int nBackgroundStdev;
    public int nBackgroundMeanMax;
    public int nPreviousMeanSize;
    public int nIntervalStartMult;
    public int nIntervalStartMin;
    public int nIntervalStartMax;
    public int nIntervalEndMult;
    public int nIntervalEndMin;
    public int nIntervalEndMax;
    public float fLearningFact;
    public float fForgetFact;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_ALGACCEL
{
    /// <summary>
    /// This constant sizes both inline arrays below. Raising it from 4 to 5 would move
    /// fEventScoreWeightMult by 4 bytes and everything after fEventScoreTempWeight by 8.
    /// </summary>
    public const int LEN_EVENT_SCORE_TEMP = 4;

    public int nEventScoreHistSize;
    public int nBackgroundStdevMax;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = LEN_EVENT_SCORE_TEMP)]
    public int[] nEventScoreHistTemp;
    public float fEventScoreWeightMult;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = LEN_EVENT_SCORE_TEMP)]
    public float[] fEventScoreTempWeight;
    public float fForgetFactor;
    public int nApplyAccelFactor;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_ALGRADAR
{
    public int minSignalStr;
    public float fMaxKMeansError;
    public int nCityDistThresh;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_ALGALARM
{
    public int nEventScoreThresh;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)Constants.Sides.SIDE_MAX)]
    public int[] nAccumScoreThresh;
    public float AcceltPIRWeight;
    public float AccelCamWeighting;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_ALGPRE
{
    public int nRadarTargDistance;
    public int nRadarXLeft;
    public int nRadarXRight;
    public int nRadarYDistance;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)Constants.Sides.SIDE_MAX)]
    public float[] fRadarDistThresh;
    public int nCamRadarMinMax;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)Constants.Sides.SIDE_MAX)]
    public float[] fPIR2Radar;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)Constants.Sides.SIDE_MAX)]
    public float[] fCam2BothPIR;
    public float fCam2PIRConf;
    public float fCam2PIRMin;
    public float fCam2PIRWeight;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_ALGNOBAR
{
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)Constants.Sides.SIDE_MAX)]
    public int[] nSideThresh;
    public int nDistanceThresh;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)Constants.Sides.SIDE_MAX)]
    public int[] PIRThresh;
    public int loiteringTime_S;
    public int timeToEnterBFZone_Frames;
    public int timeInBFZoneForExit;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_ALGTRACK
{
    public int STrack_maxSTracks;
    public int minSTracksForAlarm;
}

/// <summary>
/// The algorithm block is embedded in MS_CFIG. Its sub-structs are stored inline one after another
/// in this order, followed by the five trailing scalars.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_ALGCONF
{
    public MS_ALGCAM camera;
    public MS_ALGPIR pir;
    public MS_ALGACCEL accel;
    public MS_ALGRADAR radar;
    public MS_ALGALARM alarm;
    public MS_ALGPRE prealarm;
    public MS_ALGNOBAR nobarrier;
    public MS_ALGTRACK track;
    public float backgroundSensitivityLevel;
    public int minSignalStrength_multipleTarget;
    public int frameCountToDisplayTracking;
    public int distanceToCombineBBs;
    public int enableBFZoneFlag;
}

/// <summary>
/// The complete device configuration, carried whole by MS_ReadWriteConfiguration_Return. It begins
/// with 64 password bytes, the 8-byte serial number and 256 description bytes, so nNodeAddress sits
/// at offset 328.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_CFIG
{
    public const int LEN_PIR_CONF = 2;

    /// <summary>
    /// Code in this document fills this field with MessageHelper.ToStringBytes(password, 64) and
    /// reads it back with MessageHelper.FromStringBytes.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
    public byte[] nPassword;
    public long nSerialNum;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
    public byte[] szDesc;
    public int nNodeAddress;
    public double fLat;
    public double fLong;
    public float fPitch;
    public float fRoll;
    public MS_NETCONF sNetConf;
    public int nLedIRMask;
    public byte nLedVisibleMask;
    public byte nLedPHYVisibleMask;
    public MS_ACCELCONF sAccelConf;
    public MS_RADARCONF sRADARConf;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = LEN_PIR_CONF)]
    public MS_PIRCONF[] sPIRConf;
    public MS_CAMCONF sCamConf;
    public MS_MEMSCONF sMemsConf;
    public int nWarningMask;
    public int nAlarmMask;
    public short nPowerCtrl;
    public short nAccessoryPowerDuration;
    public int nCamPrivacy;
    public int nAccessLogClear;
    public byte nLoggingEnable;
    public byte nRelayOperationMode;
    public MS_ALGCONF msAlgConf;
}

#endregion

#region Requests

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_DownloadFirmware
{
    /// <summary>
    /// Each request carries exactly 512 image bytes at Address, making the struct 520 bytes; code
    /// that reassembles the image joins the blocks in ascending Address order.
    /// </summary>
    public const int LEN_PAYLOAD = 512;

    /// <summary>
    /// Subtype comes first in each request payload that has one, because receivers take the
    /// payload's first four bytes as the subtype before choosing a struct.
    /// </summary>
    public int Subtype;
    public uint Address;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = LEN_PAYLOAD)]
    public byte[] Payload;
}

/// <summary>
/// This has the same layout as MS_ReadMaskingConfiguration: a 4-byte subtype, then a 64-byte
/// password, 68 bytes in all.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_CFIG_PasswordOnly
{
    public int Subtype;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
    public byte[] nPassword;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_ReadMaskingConfiguration
{
    public int Subtype;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
    public byte[] nPassword;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_RestartDevice
{
    public uint RestartCommand1;
    public uint RestartCommand2;
}

#endregion

#region Replies

/// <summary>
/// Each reply embeds the 14-byte header as its first field. Marshalling a reply therefore gives the
/// whole frame, and a sender can overwrite its first 14 bytes with a filled header.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_ChangePassword_Return
{
    public MS_MessageHeader Header;
    public uint ReturnCode;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_DownloadFirmwareReturn
{
    public MS_MessageHeader Header;
    public int Subtype;
    public uint Address;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_MaskingConfiguration_Return
{
    public MS_MessageHeader Header;
    public int Subtype;
    /// <summary>
    /// The length comes from the set-mask request's constant, so masks read back and masks sent
    /// have the same size.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = MS_SetMaskingConfiguration.LEN_MASKING_DATA)]
    public byte[] MaskData;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_DeviceInfoReturn
{
    public MS_MessageHeader Header;
    public int nDeviceType;
    public int nHardwareVersion;
    public float fFirmwareVersion;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_ReadWriteConfiguration_Return
{
    public MS_MessageHeader Header;
    public int Subtype;
    public MS_CFIG CurrentConfiguration;
}

#endregion
