/*
 * Holds the GStreamerConfig section's paths, which may contain a %USERNAME% placeholder expanded
 * when read.
 */
namespace MultiSensorSetupWizard.Services
{
    public sealed class GStreamerConfiguration
    {
        public const string Section = "GStreamerConfig";

        public string GStreamerPath { get; set; } = string.Empty;

        public string PluginsPath { get; set; } = string.Empty;

        public string RegistryPath { get; set; } = string.Empty;
    }
}
