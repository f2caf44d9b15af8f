/*
 * Checks how MultiSensorConfigurationData reads and writes the record it wraps: mask arrays
 * against their packed bytes, operation and power mode against the one field they share, and
 * installation type against the barrier-free zone flag. Each test builds a fresh record from
 * Sample.Dto, so changes made through the data object can be read straight off that record.
 */
using MultiSensorSetupWizard.Models;
using MultiSensorSetupWizard.Services;

namespace MultiSensorSetupWizard.Tests;

public class ConfigurationDataTests
{
    [Fact]
    public void MasksMapBytesToCellsMostSignificantBitLeftmost()
    {
        var dto = Sample.Dto();
        // Byte 41 with only its top bit set must come out as the single cell [8, 1]: at 40 bytes a
        // row, byte 41 is row 1, cells 8 to 15, and the top bit is the leftmost of those cells.
        dto.AlarmMaskData[41] = 0x80;
        var data = new MultiSensorConfigurationData(dto, "pw");

        var alarm = data.AlarmMask;
        Assert.True(alarm[8, 1]);
        Assert.Equal(1, alarm.Cast<bool>().Count(x => x));

        var mask = new bool[320, 240];
        // Cells 0 and 7 of row 0 are the top and bottom bits of byte 0, giving 0x81. The last
        // cell, [319, 239], is the low bit of the last byte, 9599, because 320 × 240 cells pack
        // into 9600 bytes.
        mask[0, 0] = mask[7, 0] = mask[319, 239] = true;
        data.PreAlarmMask = mask;
        Assert.Equal(0x81, dto.PreAlarmMaskData[0]);
        Assert.Equal(0x01, dto.PreAlarmMaskData[9599]);
        Assert.Equal(2, dto.PreAlarmMaskData.Count(b => b != 0));

        // A 10 by 10 array is not the mask size: byte 0 keeps 0x81, so the stored bits are left as
        // they were and the assignment does not throw.
        data.PreAlarmMask = new bool[10, 10];
        Assert.Equal(0x81, dto.PreAlarmMaskData[0]);
    }

    [Fact]
    public void OperationAndPowerModeShareThePowerControlBits()
    {
        var dto = Sample.Dto();
        var data = new MultiSensorConfigurationData(dto, "pw");
        data.PowerMode = PowerMode.Accessory | PowerMode.Alarm;
        data.OperationMode = OperationMode.Standalone;
        Assert.Equal(0x2C, dto.PowerCtrl);

        data.OperationMode = OperationMode.Cascade;
        // Switching the operation mode leaves the power mode bits as they were, and the reverse
        // holds below with None.
        Assert.Equal(PowerMode.Accessory | PowerMode.Alarm, data.PowerMode);
        data.PowerMode = PowerMode.None;
        data.OperationMode = OperationMode.Standalone;
        Assert.Equal(OperationMode.Standalone, data.OperationMode);
        Assert.Equal(PowerMode.None, data.PowerMode);
    }

    [Fact]
    public void InstallationTypeFollowsTheBarrierFreeZoneFlag()
    {
        var dto = Sample.Dto();
        dto.AlgorithmConfiguration.EnableBFZoneFlag = 0;
        Assert.Equal(InstallationType.FenceProtection, new MultiSensorConfigurationData(dto, "").InstallationType);
        dto.AlgorithmConfiguration.EnableBFZoneFlag = 1;
        var data = new MultiSensorConfigurationData(dto, "");
        Assert.Equal(InstallationType.OpenProtection, data.InstallationType);

        // EntryProtection also sets the flag to 1, yet the same object still reads
        // EntryProtection, while a fresh object on flag 1 reads OpenProtection.
        data.InstallationType = InstallationType.EntryProtection;
        Assert.Equal(1, dto.AlgorithmConfiguration.EnableBFZoneFlag);
        Assert.Equal(InstallationType.EntryProtection, data.InstallationType);
        data.InstallationType = InstallationType.FenceProtection;
        Assert.Equal(0, dto.AlgorithmConfiguration.EnableBFZoneFlag);
    }
}
