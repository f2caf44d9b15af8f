/*
 * Packages a firmware image for download. The constructor checks that the bytes match the length
 * derived from the start and end addresses and divide evenly into payload-sized pieces, then
 * computes one CRC over the whole image and splits it into addressed blocks. Bad input throws
 * ArgumentException before any property is set.
 */
using System.Collections.Immutable;
using MultiSensorSetupWizard.Communication;
using MultiSensorSetupWizard.Firmware;

namespace MultiSensorSetupWizard.Services;

/// <summary>
/// A single block used for firmware download.
/// </summary>
public class FirmwareBlockDto
{
    internal FirmwareBlockDto(uint address, byte[] data)
    {
        Address = address;
        Data = data;
    }

    public uint Address { get; }

    public byte[] Data { get; }
}

public class FirmwareDownload
{
    private readonly byte[] _data;

    public FirmwareBlockDto[] Blocks { get; } = [];

    internal FirmwareDownload(uint startAddress, uint endAddress, byte[] data)
    {
        var dataLen = ProgramUpdateDtoConverter.GetDataLength(startAddress, endAddress);
        if (data.Length != dataLen)
        {
            throw new ArgumentException($"Unexpected data length of {data.Length}; {dataLen} expected", nameof(data));
        }

        if (data.Length % MS_DownloadFirmware.LEN_PAYLOAD != 0)
        {
            throw new ArgumentException($"Data length should be multiple of {MS_DownloadFirmware.LEN_PAYLOAD}", nameof(data));
        }

        StartAddress = startAddress;
        EndAddress = endAddress;
        _data = data;
        CRC = Firmware.CRC.CalcResult(_data);
        Blocks = CreateBlocks(startAddress, data);
    }

    public uint StartAddress { get; }

    public uint EndAddress { get; }

    public ushort CRC { get; }

    private static FirmwareBlockDto[] CreateBlocks(uint startAddress, byte[] data)
    {
        // Every chunk is a full LEN_PAYLOAD because remainders were rejected above. Block n is
        // addressed at start plus n payloads, so with a 64-byte payload block 2 would start at
        // start + 128.
        return data.Chunk(MS_DownloadFirmware.LEN_PAYLOAD)
            .Select((x, index) => new FirmwareBlockDto((uint)(startAddress + (index * MS_DownloadFirmware.LEN_PAYLOAD)), x))
            .ToArray();
    }
}
