/*
 * Reads a firmware update file in two passes: the Version element is cut out of the raw text and
 * parsed with regular expressions, then the remaining XML is deserialized into the program update
 * DTOs. The parsed version is attached to the result afterwards, since the serializer ignores that
 * property. Addresses, ranges and data stay as strings.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace MultiSensorSetupWizard.Firmware;

[XmlRoot("Prg_Updt")]
public class ProgramUpdateDto
{
    [XmlIgnore]
    public VersionDto Version { get; set; } = new();

    [XmlElement("HWVersion")]
    public HardwareVersionDto HardwareVersion { get; set; } = new();

    [XmlElement]
    public BlockDto Block { get; set; } = new();
}

public class VersionDto
{
    /// <summary>
    /// Each entry keeps its trailing asterisk as matched, for example a value like 1.2*.
    /// </summary>
    public string[] Updates { get; set; } = Array.Empty<string>();
    public string Version { get; set; } = "";
}

public class HardwareVersionDto
{
    [XmlAttribute(AttributeName = "updates")]
    public string Updates { get; set; } = "";
}

public class BlockDto
{
    [XmlAttribute(AttributeName = "num")]
    public string Number { get; set; } = "";

    [XmlAttribute(AttributeName = "start")]
    public string Start { get; set; } = "";

    [XmlAttribute(AttributeName = "end")]
    public string End { get; set; } = "";

    [XmlAttribute(AttributeName = "swap")]
    public string Swap { get; set; } = "";

    [XmlElement]
    public DataDto[] Data { get; set; } = Array.Empty<DataDto>();
}

public class DataDto
{
    [XmlAttribute(AttributeName = "addr")]
    public string Address { get; set; } = "";

    [XmlText]
    public string Data { get; set; } = "";
}

public sealed class FirmwareFileReader
{
    public static ProgramUpdateDto? Read(TextReader textReader)
    {
        (var firmwareContents, var version) = FilterVersion(textReader.ReadToEnd());

        // DTD processing is prohibited and no resolver is set, so the XML cannot pull in external
        // entities or documents.
        var settings = new XmlReaderSettings()
        {
            DtdProcessing = DtdProcessing.Prohibit,
            XmlResolver = null,
            IgnoreWhitespace = true
        };

        using var stringReader = new StringReader(firmwareContents);
        using var xmlReader = XmlReader.Create(stringReader, settings);
        var result = Read(xmlReader);

        // The version is applied only after deserialization succeeds; a null result is returned
        // unchanged.
        if (result != null)
        {
            result.Version = version;
        }

        return result;
    }

    private static ProgramUpdateDto? Read(XmlReader xmlReader)
    {
        var serializer = new XmlSerializer(typeof(ProgramUpdateDto));
        return (ProgramUpdateDto?)serializer.Deserialize(xmlReader);
    }

    private static (string, VersionDto) FilterVersion(string fileContents)
    {
        (var updatedContents, var versionString) = Splice(fileContents, "<Version ", "</Version>");
        return (updatedContents, ParseVersionDto(versionString));
    }

    private static (string, string) Splice(string value, string spliceStart, string spliceEnd)
    {
        // Finds the first start marker, then searches for the end marker only after it; if either
        // is missing, the text is returned whole with an empty span.
        var startOfStart = value.IndexOf(spliceStart, StringComparison.InvariantCulture);
        if (startOfStart != -1)
        {
            var startOfEnd = value.IndexOf(spliceEnd, startOfStart + spliceStart.Length, StringComparison.InvariantCulture);
            if (startOfEnd != -1)
            {
                // For "a<Version x>1.0</Version>b" the start is at 1 and the end marker at 15, so
                // the span is 14 + 10 = 24 characters and the remainder is "ab".
                var spanLength = (startOfEnd - startOfStart) + spliceEnd.Length;
                var span = value.Substring(startOfStart, spanLength);
                return (value.AsSpan(0, startOfStart).ToString() + value.AsSpan(startOfStart + spanLength).ToString(), span);
            }
        }

        return (value, "");
    }

    private static VersionDto ParseVersionDto(string value)
    {
        // Updates are matched only in single-quoted attributes ending with an asterisk; the
        // version is the first two-part number standing directly between a closing and an opening
        // angle bracket.
        var updateRegex = new Regex(@" updates='(?<update>[0-9]+\.[0-9]+\*)'");
        var versionRegex = new Regex(@">(?<version>[0-9]+\.[0-9]+)<");

        var updateMatches = updateRegex.Matches(value);
        var versionMatch = versionRegex.Match(value);

        return new VersionDto()
        {
            Updates = updateMatches.Select(x => GetMatchGroupValue(x, "update")).ToArray(),
            Version = GetMatchGroupValue(versionMatch, "version")
        };
    }

    private static string GetMatchGroupValue(Match? match, string groupName)
        => match?.Groups[groupName]?.Value ?? "";

}
