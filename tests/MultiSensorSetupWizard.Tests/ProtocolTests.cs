/*
 * Checks the byte-level pieces the app sends to a device and the firmware it loads. Messages built
 * by MessageHelper are read back from a stream and their headers and payloads compared. A
 * configuration is taken through the MS_CFIG structure and back. Firmware lines are checked for
 * where they land within a block. No test here opens a connection.
 */
using System.Net;
using System.Runtime.InteropServices;
using MultiSensorSetupWizard.Communication;
using MultiSensorSetupWizard.Firmware;
using MultiSensorSetupWizard.Services;

namespace MultiSensorSetupWizard.Tests;

public class ProtocolTests
{
    [Fact]
    public void BuiltMessagesReadBackWithTheirHeader()
    {
        var cfg = MultiSensorConfigurationDtoConverter.ToMS_CFIG("secret", Sample.Dto());
        // ReadMessage parses the header off the built bytes, so each message is checked as a
        // receiver would split it.
        var write = new MemoryStream(MessageHelper.CreateConfigurationWriteMessage(cfg).Payload).ReadMessage();
        Assert.Equal(0x34E0, write.Header.STX);
        Assert.Equal((int)MessageType.Configuration, write.Header.MSG_Type);
        // LEN counts three four-byte fields plus the structure, so any change to MS_CFIG's size
        // changes the expected length.
        Assert.Equal(4 + 4 + 4 + Marshal.SizeOf<MS_CFIG>(), write.Header.LEN);
        var written = write.Payload.ToStruct<MS_WriteConfiguration>();
        Assert.Equal((int)MessageSubtype.ReplaceCurrentConfig, written.Subtype);
        Assert.Equal("secret", MessageHelper.FromStringBytes(written.Configuration.nPassword));

        var mask = Enumerable.Range(0, 9600).Select(i => (byte)i).ToArray();
        var set = new MemoryStream(MessageHelper.CreateSetMaskingMessage(MaskingType.PreAlarm, mask).Payload).ReadMessage();
        Assert.Equal(4 + 4 + 4 + 9600, set.Header.LEN);
        Assert.Equal(4, BitConverter.ToInt32(set.Payload));
        // The mask bytes follow the first four-byte value unchanged: 9600 bytes running 0, 1, …,
        // 255, 0, … come back in the same order.
        Assert.Equal(mask, set.Payload[4..]);

        var read = new MemoryStream(MessageHelper.CreateReadMaskingMessage("secret", MaskingType.Alarm).Payload).ReadMessage();
        Assert.Equal(unchecked((int)MessageType.RequestReadConfiguration), read.Header.MSG_Type);
        Assert.Equal(7, read.Payload.ToStruct<MS_ReadMaskingConfiguration>().Subtype);

        // A 10-byte mask is refused when the message is built, and a message with its first byte
        // cleared is refused with InvalidDataException when read.
        Assert.Throws<ArgumentOutOfRangeException>(() => MessageHelper.CreateSetMaskingMessage(MaskingType.Alarm, new byte[10]));
        var bad = MessageHelper.CreateReadDeviceInfoMessage().Payload;
        bad[0] = 0;
        Assert.Throws<InvalidDataException>(() => new MemoryStream(bad).ReadMessage());
    }

    [Fact]
    public void ConfigurationSurvivesTheDeviceStructure()
    {
        var bytes = MultiSensorConfigurationDtoConverter.ToMS_CFIG("pw", Sample.Dto()).ToBytes();
        // The DTO goes into the device structure, is flattened to bytes, read back into a
        // structure and converted to a DTO again.
        var dto = MultiSensorConfigurationDtoConverter.ToMultiSensorConfigurationDto(bytes.ToStruct<MS_CFIG>());

        Assert.Equal("MULTISENSOR0012AB", dto.Description);
        Assert.Equal(IPAddress.Parse("127.0.0.1"), dto.NetworkConfiguration.IPAddress);
        Assert.Equal(IPAddress.Parse("255.0.0.0"), dto.NetworkConfiguration.Subnet);
        Assert.Equal(IPAddress.Parse("127.0.0.254"), dto.NetworkConfiguration.Gateway);
        Assert.Equal("001122334455", dto.NetworkConfiguration.MACAddress.ToString());
        Assert.Equal(2, dto.MountHeight);
        Assert.Equal(1.5f, dto.AccelerationConfiguration.EventWindow);
        Assert.Equal(Sample.Dto().PIRConfiguration, dto.PIRConfiguration);
        Assert.Equal(Sample.Dto().RadarConfiguration, dto.RadarConfiguration);
        Assert.Equal(1, dto.CameraConfiguration.DecoTOD);
        Assert.Equal([640, 480], dto.CameraConfiguration.CameraRes);
        Assert.Equal(Sample.Dto().AlgorithmConfiguration, dto.AlgorithmConfiguration);

        var wrong = Sample.Dto();
        // The camera resolution needs both of its values; a one-element array makes the conversion
        // throw ArgumentException.
        wrong.CameraConfiguration.CameraRes = [640];
        Assert.Throws<ArgumentException>(() => MultiSensorConfigurationDtoConverter.ToMS_CFIG("pw", wrong).ToBytes());
    }

    [Fact]
    public void FirmwareLinesAreSwappedAndReorderedWithinTheirBlock()
    {
        // One 32-byte line holding bytes 0x00 to 0x1F in order, written as hex and wrapped in line
        // breaks. Update places it at an address inside a block that runs from its start to 03FF.
        var line = string.Concat(Enumerable.Range(0, 32).Select(i => i.ToString("X2")));
        ProgramUpdateDto Update(string addr, string start = "0200") => new()
        {
            Block = new BlockDto { Start = start, End = "03FF", Data = [new DataDto { Address = addr, Data = "\n" + line + "\n" }] }
        };

        // A line at 0220 in block 0200-03FF leaves the block's first 32 bytes, 0200 to 021F, at
        // 0xFF.
        var block = Update("0220").ToFirmwareDownload().Blocks.Single();
        Assert.Equal(0x200u, block.Address);
        Assert.All(block.Data[..32], b => Assert.Equal(0xFF, b));
        // Each word's bytes are swapped, then the words move by the twist table: 1 0 4 3 2 ...
        Assert.Equal(new byte[] { 3, 2, 1, 0, 9, 8, 7, 6, 5, 4, 0x13, 0x12 }, block.Data[32..44]);

        // At 03E0 the line fills the block's last 32 bytes up to 03FF. At 03F0 it would run to
        // 040F, past the block's end, and is refused.
        Assert.Equal(0x15, Update("03E0").ToFirmwareDownload().Blocks.Single().Data[^2]);
        Assert.Throws<ArgumentOutOfRangeException>(() => Update("03F0").ToFirmwareDownload());
        // The end is inclusive: 0000-03FF is two 512-byte blocks.
        Assert.Equal(new uint[] { 0, 0x200 }, Update("0220", "0000").ToFirmwareDownload().Blocks.Select(b => b.Address));
    }
}
