/*
 * Adapts a MultiSensorConfigurationDto to IConfigurationData and keeps a password alongside it.
 * Most properties read and write straight through to the wrapped DTO, converting on the way. Enums
 * are cast to and from integer fields, bit groups are packed into PowerCtrl, and the two masks are
 * translated between packed byte arrays and 320×240 boolean grids. Installation type is the only
 * property with its own state, because the DTO flag cannot tell two of its values apart.
 */
using System.Net;
using System.Net.NetworkInformation;
using MultiSensorSetupWizard.Communication;
using MultiSensorSetupWizard.Models;

namespace MultiSensorSetupWizard.Services;

public class MultiSensorConfigurationData : IConfigurationData
{
    /// <summary>
    /// Shared mutable state: every setter below writes into this DTO, so changes show up in it
    /// directly.
    /// </summary>
    internal readonly MultiSensorConfigurationDto Dto;

    public MultiSensorConfigurationData(MultiSensorConfigurationDto dto, string password)
    {
        Dto = dto;
        Password = password;
    }

    public string Name => Dto.Description;

    /// <summary>
    /// Upper-case hex with invariant culture, so serial 255 reads as "FF".
    /// </summary>
    public string SerialNumber => Dto.SerialNumber.ToString("X", System.Globalization.CultureInfo.InvariantCulture);

    public PhysicalAddress MacAddress => Dto.NetworkConfiguration.MACAddress;

    public IPAddress IpAddress
    {
        get => Dto.NetworkConfiguration.IPAddress;
        set => Dto.NetworkConfiguration.IPAddress = value;
    }

    public IPAddress Subnet
    {
        get => Dto.NetworkConfiguration.Subnet;
        set => Dto.NetworkConfiguration.Subnet = value;
    }

    public IPAddress Gateway
    {
        get => Dto.NetworkConfiguration.Gateway;
        set => Dto.NetworkConfiguration.Gateway = value;
    }

    public NetworkConfigurations NetworkConfigurations
    {
        get => (NetworkConfigurations)Dto.NetworkConfiguration.BitField;
        set => Dto.NetworkConfiguration.BitField = (int)value;
    }

    public string Password { get; set; } = ""; // unknown password

    /// <summary>
    /// Both EntryProtection and OpenProtection store flag 1, so the flag alone cannot distinguish
    /// them. This field remembers the last value set. Until a setter call, the getter derives the
    /// type from the flag: 0 gives FenceProtection, anything else OpenProtection.
    /// </summary>
    private InstallationType? _lastInstallationType;

    public InstallationType InstallationType
    {
        get
        {
            if (_lastInstallationType is not null)
            {
                return (InstallationType)_lastInstallationType;
            }

            if (Dto.AlgorithmConfiguration.EnableBFZoneFlag == 0)
            {
                return InstallationType.FenceProtection;
            }

            return InstallationType.OpenProtection;
        }

        set
        {
            // A value matching no case leaves the flag untouched but is still recorded below.
            switch (value)
            {
                case InstallationType.EntryProtection:
                    Dto.AlgorithmConfiguration.EnableBFZoneFlag = 1;
                    break;

                case InstallationType.FenceProtection:
                    Dto.AlgorithmConfiguration.EnableBFZoneFlag = 0;
                    break;

                case InstallationType.OpenProtection:
                    Dto.AlgorithmConfiguration.EnableBFZoneFlag = 1;
                    break;
            }

            _lastInstallationType = value;
        }
    }

    public InstallationHeight InstallationHeight
    {
        get => (InstallationHeight)Dto.MountHeight;
        set => Dto.MountHeight = (int)value;
    }

    public float InstallationTilt
    {
        get => Dto.Pitch;
        set => Dto.Pitch = value;
    }

    public float InstallationRoll
    {
        get => Dto.Roll;
        set => Dto.Roll = value;
    }

    public bool[,] PreAlarmMask
    {
        get => ConvertMaskData(Dto.PreAlarmMaskData);
        // The getter builds a new grid on each read, so editing the returned array changes nothing
        // until it is assigned back.
        set => UpdateMaskData(value, Dto.PreAlarmMaskData);
    }

    public bool[,] AlarmMask
    {
        get => ConvertMaskData(Dto.AlarmMaskData);
        set => UpdateMaskData(value, Dto.AlarmMaskData);
    }

    /// <summary>
    /// Converts mask data from the internal RAW format into 2D array of booleans.
    /// </summary>
    /// <param name="data">The data to be converted.</param>
    /// <returns></returns>
    private static bool[,] ConvertMaskData(byte[] data)
    {
        const int WIDTH = 320;
        const int HEIGHT = 240;

        // Indexed [x, y], column first. It is returned all false when the buffer size is wrong.
        var mask = new bool[WIDTH, HEIGHT];

        if (data.Length != MS_SetMaskingConfiguration.LEN_MASKING_DATA)
        {
            CustomLogging.LogError($"Unexpected mask data size: {data.Length} bytes. Expected: {MS_SetMaskingConfiguration.LEN_MASKING_DATA} bytes.");
            return mask;
        }

        for (var i = 0; i < MS_SetMaskingConfiguration.LEN_MASKING_DATA; i++)
        {
            // Each 320-pixel row packs into 40 bytes, with the most significant bit leftmost. For
            // i = 41: row 1, col 8, bit 0x80 is pixel (8,1) and bit 0x01 is pixel (15,1).
            var col = i % 40 * 8;
            var row = i / 40;

            var val = data[i];

            mask[col + 7, row] = (val & 0x1) != 0;
            mask[col + 6, row] = (val & 0x2) >> 1 != 0;
            mask[col + 5, row] = (val & 0x4) >> 2 != 0;
            mask[col + 4, row] = (val & 0x8) >> 3 != 0;
            mask[col + 3, row] = (val & 0x10) >> 4 != 0;
            mask[col + 2, row] = (val & 0x20) >> 5 != 0;
            mask[col + 1, row] = (val & 0x40) >> 6 != 0;
            mask[col, row] = (val & 0x80) >> 7 != 0;
        }

        return mask;
    }

    /// <summary>
    /// Converts 2D array of booleans back to the raw mask data format.
    /// The data is written directly to the specified <paramref name="data"/> array.
    /// </summary>
    /// <param name="mask">The 2D array of booleans representing the mask.</param>
    /// <param name="data">The position to write the array to.</param>
    private static void UpdateMaskData(bool[,] mask, byte[] data)
    {
        const int WIDTH = 320;
        const int HEIGHT = 240;

        if (data.Length != MS_SetMaskingConfiguration.LEN_MASKING_DATA)
        {
            CustomLogging.LogError($"Unexpected mask data size: {data.Length} bytes. Expected: {MS_SetMaskingConfiguration.LEN_MASKING_DATA} bytes.");
            return;
        }

        // On either mismatch nothing is written and the buffer keeps its previous contents.
        if (mask.GetLength(0) != WIDTH || mask.GetLength(1) != HEIGHT)
        {
            CustomLogging.LogError($"Unexpected mask size: {mask.GetLength(0)}x{mask.GetLength(1)} bools. Expected: {WIDTH}x{HEIGHT} bools.");
            return;
        }

        for (var i = 0; i < MS_SetMaskingConfiguration.LEN_MASKING_DATA; i++)
        {
            var col = i % 40 * 8;
            var row = i / 40;

            // Mirrors ConvertMaskData's bit layout, so converting a buffer to a grid and back
            // reproduces the same bytes.
            byte val = 0;
            if (mask[col + 7, row])
            {
                val |= 1;
            }

            if (mask[col + 6, row])
            {
                val |= 2;
            }

            if (mask[col + 5, row])
            {
                val |= 4;
            }

            if (mask[col + 4, row])
            {
                val |= 8;
            }

            if (mask[col + 3, row])
            {
                val |= 16;
            }

            if (mask[col + 2, row])
            {
                val |= 32;
            }

            if (mask[col + 1, row])
            {
                val |= 64;
            }

            if (mask[col, row])
            {
                val |= 128;
            }

            data[i] = val;
        }
    }

    public RelayConfigurations RelayConfigurations
    {
        get => (RelayConfigurations)Dto.RelayOperationMode;
        set => Dto.RelayOperationMode = (byte)value;
    }

    public OperationMode OperationMode
    {
        // Operation mode occupies bit 2 (value 4) of PowerCtrl. The setter clears that bit and ORs
        // in the enum value, keeping the other bits.
        get => (OperationMode)(Dto.PowerCtrl & 4);
        set => Dto.PowerCtrl = (short)((Dto.PowerCtrl & ~4) | (short)value);
    }

    public PowerMode PowerMode
    {
        // Power mode occupies bits 3–5 (mask 56). For example, PowerCtrl 44 yields 44 & 56 = 40.
        get => (PowerMode)(Dto.PowerCtrl & 56);
        set => Dto.PowerCtrl = (short)((Dto.PowerCtrl & ~56) | (byte)value);
    }

    public short AccessoryPowerDuration
    {
        get => Dto.PowerDuration;
        set => Dto.PowerDuration = value;
    }

    public bool IsTimeDecorationEnabled
    {
        get => Dto.CameraConfiguration.DecoTOD != 0;
        // Any nonzero byte reads as enabled; writes store exactly 1 or 0.
        set => Dto.CameraConfiguration.DecoTOD = (byte)(value ? 1 : 0);
    }

    public MultiSensorDeviceInfo DeviceInfo
    {
        get => Dto.DeviceInfo;
        set => Dto.DeviceInfo = value;
    }
}
