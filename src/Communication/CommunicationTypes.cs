/*
 * Defines the codes and byte layouts for messages exchanged with a device: message types, subtypes
 * that select the operation within a type, return codes and payload structs. Each struct uses
 * Sequential layout with Pack = 1, so fields marshal in declaration order with no padding, and
 * ByValArray inlines fixed-size arrays. The request payloads begin with an int Subtype, while the
 * firmware update reply begins with a message header.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using MultiSensorSetupWizard.Services;
using Avalonia.Controls;
using MultiSensorSetupWizard.Controls;

namespace MultiSensorSetupWizard.Communication;

#region Message Types
public enum MessageReturnCode : uint
{
    PasswordChangeSuccess = 0x01,
    PasswordChangeFailure = 0x02,
}

[Flags]
public enum MessageType : uint
{
    Configuration       = 0xC,
    ChangePassword      = 0x12,
    SensorAlarm         = 0x08,
    PowerInfo           = 0x0E,
    Restart             = 0x02,
    DeviceInfo          = 0x01,
    Firmware            = 0x06,

    //Request Cmd Data
    MessageRequest              = 0x80000000,
    /// <summary>
    /// Equals MessageRequest | DeviceInfo (0x80000000 | 0x01); RequestReadConfiguration is likewise
    /// MessageRequest | Configuration.
    /// </summary>
    RequestDeviceInfo           = 0x80000001,
    RequestReadConfiguration    = 0x8000000C,
}

public enum MessageSubtype : uint
{
    /// <summary>
    /// Several names share one value (None, IgnoreIncludedConfig and DeviceInfoSubtype are all 0),
    /// so turning a number back into a name cannot tell them apart.
    /// </summary>
    None                            = 0x00,
        
    //Set Config subtype
    IgnoreIncludedConfig            = 0x00,
    ReplaceCurrentConfig            = 0x01,
    ReadConfiguration               = IgnoreIncludedConfig,
    WriteConfiguration              = ReplaceCurrentConfig,

    //Set Password Subtype
    ReplacePassword                 = 0x01,
    WritePassword                   = ReplacePassword,

    SetPreAlarmMaskConfiguration    = 0x04,
    ReadPreAlarmMaskConfiguration   = 0x05,

    SetAlarmMaskConfiguration       = 0x06,
    ReadAlarmMaskConfiguration      = 0x07,

    //Device Info subtype
    DeviceInfoSubtype               = 0x00,

    //Firmware subtype
    FirmwareDownload                = 0x01,
    FirmwareCRC                     = 0x02,
    DownloadFirmwareAndErase        = FirmwareDownload,
    UpdateFirmware                  = FirmwareCRC,
}
#endregion

#region Message Data Types

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct STR_MSG_1_setPassword
{
    /// <summary>
    /// Marshals to 132 bytes: 4 for Subtype plus two inline 64-byte buffers.
    /// </summary>
    public int Subtype;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
    public byte[] oldPassword;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
    public byte[] newPassword;
}


[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_WriteConfiguration
{
    /// <summary>
    /// Subtype is an int while MessageSubtype is uint, so storing a subtype needs an explicit cast.
    /// </summary>
    public int Subtype;          // MessageSubtype
    public MS_CFIG Configuration;
}


[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_SetMaskingConfiguration
{
    public const int LEN_MASKING_DATA = 9600;

    /// <summary>
    /// With the inline MaskData, the struct marshals to 9604 bytes.
    /// </summary>
    public int Subtype;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = LEN_MASKING_DATA)]
    public byte[] MaskData;
}


[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_UpdateFirmware
{
    /// <summary>
    /// Packs to 10 bytes.
    /// </summary>
    public int Subtype;
    public UInt32 Size;
    public UInt16 CRC;
}


[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct MS_UpdateFirmwareReturn
{
    public const UInt16 UpdateStateSuccess = 250;
    /// <summary>
    /// The header comes first, followed by 12 bytes of fields.
    /// </summary>
    public MS_MessageHeader Header;
    public Int32 Subtype;
    public UInt16 CRC;
    public UInt16 Unused1;
    public UInt16 Unused2;
    public UInt16 UpdateState;
}
#endregion
