/*
 * Supplies the installer firmware image and loads it once, on first request. A firmware path from
 * configuration takes priority; otherwise the file embedded in the assembly is read. The parsed
 * result is cached by the Lazy field, so later calls reuse it.
 */
using System;
using System.IO;
using MultiSensorSetupWizard.Services;
using Microsoft.Extensions.Configuration;

namespace MultiSensorSetupWizard.Firmware;

public class FirmwareManager : IFirmwareManagerService
{
    private const string IncludedFirmwareResourceName = "MultiSensorSetupWizard.Firmware.InstallerFirmware.xdu";

    private readonly IConfiguration _configuration;
    private readonly Lazy<ProgramUpdateDto> _programUpdateDto;

    public FirmwareManager(IConfiguration configuration)
    {
        _configuration = configuration;
        _programUpdateDto = new Lazy<ProgramUpdateDto>(ReadInstallerFirmware);
    }

    /// <summary>
    /// Downgrades are allowed only when configuration names a firmware path, whether or not that
    /// file can be opened.
    /// </summary>
    public bool AllowFirmwareDowngrade => Configuration.GetFirmwarePath(_configuration) != null;

    public ProgramUpdateDto GetInstallerFirmware() => _programUpdateDto.Value;

    private ProgramUpdateDto ReadInstallerFirmware()
    {
        using var stream = GetCurrentFirmwareFileStream();
        using var streamReader = new StreamReader(stream);
        // A null parse result becomes an exception, so callers never receive null.
        return FirmwareFileReader.Read(streamReader) ?? throw new InvalidDataException($"Firmware contents could not be read.");
    }

    private Stream GetCurrentFirmwareFileStream()
    {
        return GetExplicitFirmwareFileStream() ?? GetIncludedFirmwareFileStream();
    }

    private static Stream GetIncludedFirmwareFileStream()
    {
        return typeof(FirmwareManager)?.Assembly?.GetManifestResourceStream(IncludedFirmwareResourceName) ?? throw new FileNotFoundException($"Expected firmware resource {IncludedFirmwareResourceName} not found.");
    }

    private FileStream? GetExplicitFirmwareFileStream()
    {
        try
        {
            var firmwareFilePath = Configuration.GetFirmwarePath(_configuration);
            // Any failure while opening the configured file is logged and swallowed, so the
            // embedded firmware is used instead.
            return firmwareFilePath == null ? null : File.OpenRead(firmwareFilePath);
        }
        catch (Exception ex)
        {
            this.LogError(ex);
        }
        return null;
    }
}
