/*
 * Holds defaults for the Logging section; the log path embeds the assembly name and keeps
 * %PROGRAMDATA% unexpanded.
 */
using Avalonia.Logging;

namespace MultiSensorSetupWizard.Services
{
    public sealed class LoggingConfiguration
    {
        public const string Section = "Logging";

        public string Path { get; set; } = $"%PROGRAMDATA%\\{Configuration.AssemblyName}\\Logs";

        public LogEventLevel MinimumLevel { get; set; } = LogEventLevel.Warning;

        public LogEventLevel AvaloniaMinimumLevel { get; set; } = LogEventLevel.Warning;
    }
}
