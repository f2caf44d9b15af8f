/*
 * Turns a firmware update description, whose addresses and data lines are hex text, into a
 * FirmwareDownload over one contiguous byte image. The image spans the inclusive start to end
 * address and begins filled with 0xFF. Each data entry is decoded and copied at its offset from
 * the start, and an entry outside the range raises ArgumentOutOfRangeException. Decoding reads
 * each non-blank line as 32 bytes of hex, swaps the two bytes in each of its 16 words, and
 * reorders those words with the s_nTwist table before converting them to bytes.
 */
using System.Globalization;
using MultiSensorSetupWizard.Firmware;
using MultiSensorSetupWizard.Services;

namespace MultiSensorSetupWizard.Communication;

/// <summary>
/// Provides conversion for the <see cref="ProgramUpdateDto"/> to the firmware upgrade packages.
/// </summary>
/// <remarks>
/// <para> 
/// Since the firmware packages seem oddly twisted, it takes a fair bit of string manipulation to get the desired values.
/// </para>
/// </remarks>
public static class ProgramUpdateDtoConverter
{
    private const int BytesPerDataLine = 32;
    private const int NumHexDigitsPerWord = 4;

    /// <summary>
    /// Convert a <see cref="ProgramUpdateDto"/> to <see cref="FirmwareDownload"/>.
    /// </summary>
    /// <param name="programUpdateDto">Firmware source data in <see cref="ProgramUpdateDto"/>.</param>
    /// <returns>Processed firmware data</returns>
    public static FirmwareDownload ToFirmwareDownload(this ProgramUpdateDto programUpdateDto)
    {
        var startAddress = programUpdateDto.Block.Start.ToHexNumber();
        var endAddress = programUpdateDto.Block.End.ToHexNumber();

        // For example, start 1000 and end 10FF parse to 0x1000 and 0x10FF, giving 0x100 = 256
        // bytes; bytes not covered by any data entry stay 0xFF.
        var data = Enumerable.Repeat((byte)0xFF, (int)GetDataLength(startAddress, endAddress))
            .ToArray();

        foreach (var dataDto in programUpdateDto.Block.Data)
        {
            OverlayData(startAddress, endAddress, data, dataDto);
        }

        return new FirmwareDownload(startAddress, endAddress, data);
    }

    /// <summary>
    /// Convert a <see cref="ProgramUpdateDto"/> to <see cref="FirmwareBlockDto"/>.
    /// </summary>
    /// <param name="programUpdateDto">Firmware source data in <see cref="ProgramUpdateDto"/>.</param>
    /// <returns>Processed firmware data</returns>
    public static FirmwareBlockDto[] ToFirmwareBlockDtos(ProgramUpdateDto programUpdateDto)
    {
        return programUpdateDto.ToFirmwareDownload().Blocks;
    }

    internal static uint GetDataLength(uint startAddress, uint endAddress)
    {
        // The range is inclusive, hence the +1: equal start and end give one byte.
        return endAddress - startAddress + 1;
    }

    private static void OverlayData(uint startAddress, uint endAddress, byte[] data, DataDto dataDto)
    {
        var overlayStartAddress = dataDto.Address.ToHexNumber();
        var overlayData = ConvertDataDtoData(dataDto);

        // Offset into the image, used only after both range checks pass. With start 0x1000, an
        // entry at 0x1020 holding 64 bytes lands at index 32 and ends at 0x105F.
        var dataIndex = overlayStartAddress - startAddress;
        // The end address is inclusive, so the data may reach up to and including it.
        ArgumentOutOfRangeException.ThrowIfLessThan(overlayStartAddress, startAddress, nameof(dataDto.Address));
        ArgumentOutOfRangeException.ThrowIfGreaterThan(overlayStartAddress + overlayData.Length - 1, endAddress,
            nameof(dataDto.Data));

        Array.Copy(overlayData, 0, data, dataIndex, overlayData.Length);
    }

    private static uint ToHexNumber(this string value)
    {
        // Expects bare hex digits; a 0x prefix, a non-hex character or a value too large for uint
        // makes uint.Parse throw.
        return uint.Parse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
    }

    private static byte[] ConvertDataDtoData(DataDto dataDto)
    {
        var list = new List<byte>();

        using var textReader = new StringReader(dataDto.Data);
        var line = textReader.ReadLine();
        while (line != null)
        {
            var trimmedLine = line.Trim();
            // Blank or whitespace-only lines are skipped; every other line must be exactly 64 hex
            // characters.
            if (trimmedLine != "")
            {
                var data = Convert.FromHexString(Twist(trimmedLine));
                list.AddRange(data);
            }

            line = textReader.ReadLine();
        }

        return list.ToArray();
    }

    private static string Twist(string dataLine)
    {
        // 32 bytes are 64 hex characters, which Wordify splits into 16 words of 4 digits, matching
        // the 16 entries of s_nTwist.
        var expectedLength = 2 * BytesPerDataLine;
        if (dataLine.Length != expectedLength)
        {
            throw new ArgumentException($"Expected {expectedLength} characters, received {dataLine.Length}",
                nameof(dataLine));
        }

        var items = Twist(Wordify(dataLine));
        return string.Join("", items);
    }

    private static string[] Wordify(string dataLine)
    {
        var list = new List<string>(dataLine.Length / NumHexDigitsPerWord);
        for (var index = 0; index < dataLine.Length; index += NumHexDigitsPerWord)
        {
            list.Add(Endify(dataLine.Substring(index, NumHexDigitsPerWord)));
        }

        return list.ToArray();
    }

    private static string Endify(string wordString)
    {
        if (wordString.Length != NumHexDigitsPerWord)
        {
            throw new ArgumentException(
                $"Expected {NumHexDigitsPerWord} characters, received {wordString.Length}",
                nameof(wordString));
        }

        // len is two hex digits, that is, one byte; for example, 12AB becomes AB12.
        const int len = NumHexDigitsPerWord / 2;

        // Swap LS and MS bytes
        return wordString[len..] + wordString[..len];
    }

    /// <summary>
    /// Destination index for each of the 16 input positions in Twist&lt;T&gt;.
    /// </summary>
    private static readonly int[] s_nTwist = new int[]
    {
        1, 0, 4, 3, 2, 9, 8, 7, 6, 5, 15, 14, 13, 12, 11, 10
    };

    public static T[] Twist<T>(T[] items)
    {
        // Requires exactly as many items as table entries.
        if (items.Length != s_nTwist.Length)
        {
            throw new ArgumentException($"Expected {s_nTwist.Length} characters, received {items.Length}",
                nameof(items));
        }

        // Each item at index i is placed at s_nTwist[i] in a new array, and the input array is
        // left unchanged.
        var newItems = new T[items.Length];
        for (var index = 0; index < items.Length; index++)
        {
            var newIndex = s_nTwist[index];
            newItems[newIndex] = items[index];
        }

        return newItems;
    }
}
