/*
 * Builds one shared IConfiguration from up to four JSON files named after the assembly and exposes
 * typed readers for it as extension methods. The files are layered, so a key in a later file
 * overrides the same key in an earlier one. Section readers bind onto a freshly constructed
 * options object, so keys that are absent keep the defaults from that class's property
 * initializers. Flag readers return false unless the value parses as true, and the delay readers
 * fall back to default delays defined in other extension classes.
 */
using System;
using Avalonia.Logging;
using Microsoft.Extensions.Configuration;

namespace MultiSensorSetupWizard.Services
{
    internal static class Configuration
    {
        /// <summary>
        /// When the assembly has no name, every settings file name below begins directly with
        /// ".settings".
        /// </summary>
        internal static string AssemblyName => typeof(Configuration).Assembly.GetName().Name ?? string.Empty;

        /// <summary>
        /// This is built once, during type initialization. The generated file is required, so if it
        /// is missing Build throws and the first use of this class fails with a
        /// TypeInitializationException. Precedence runs from bottom to top: personal overrides
        /// development, development overrides the base settings, and the base settings override
        /// generated.
        /// </summary>
        internal static readonly IConfiguration Instance = new ConfigurationBuilder()
            .AddJsonFile($"{AssemblyName}.settings.generated.json", optional: false)
            .AddJsonFile($"{AssemblyName}.settings.json", optional: true)
            .AddJsonFile($"{AssemblyName}.settings.development.json", optional: true)
            .AddJsonFile($"{AssemblyName}.settings.personal.json", optional: true)
            .Build();

        /// <summary>
        /// Bind sets only the properties whose keys exist in the section and leaves all others as
        /// they were. A missing section therefore returns the same instance unchanged.
        /// </summary>
        public static T Get<T>(this IConfiguration config, string section, T options)
        {
            config.GetSection(section).Bind(options);
            return options;
        }

        /// <summary>
        /// new T() supplies the defaults that the bound keys then overwrite.
        /// </summary>
        public static T Get<T>(this IConfiguration config, string section) where T : new()
        {
            return config.Get<T>(section, new T());
        }

        #region Specific configurations

        public static LoggingConfiguration GetLoggingConfiguration(this IConfiguration config)
        {
            return config.Get<LoggingConfiguration>(LoggingConfiguration.Section);
        }

        public static DefaultConnectionInfoConfiguration GetDefaultConnectionConfiguration(this IConfiguration config)
        {
            return config.Get<DefaultConnectionInfoConfiguration>(DefaultConnectionInfoConfiguration.Section);
        }

        public static bool GetDisableDeviceConnection(this IConfiguration config)
        {
            // A missing, empty or unparseable value gives false. bool.TryParse ignores case, so
            // "True" enables the flag and "yes" does not. The other flag readers follow the same
            // rule.
            return bool.TryParse(config["DisableDeviceConnection"], out var value) && value;
        }

        public static bool GetDisableDeviceUpdate(this IConfiguration config)
        {
            return bool.TryParse(config["DisableDeviceUpdate"], out var value) && value;
        }

        public static bool GetDisableDeviceVideoConnection(this IConfiguration config)
        {
            return bool.TryParse(config["DisableDeviceVideoConnection"], out var value) && value;
        }

        public static bool GetDisableFirmwareUpgrade(this IConfiguration config)
        {
            return bool.TryParse(config["DisableFirmwareUpgrade"], out var value) && value;
        }

        public static string? GetFirmwarePath(this IConfiguration config)
        {
            // Returns null when the key is absent, with no fallback.
            return config["FirmwarePath"];
        }

        public static int GetRestartDelaySeconds(this IConfiguration config)
        {
            // A missing or non-integer value falls back to the default delay, and the cast drops
            // any fractional seconds. Negative integers are passed through unchanged.
            return int.TryParse(config["RestartDelaySeconds"], out var value) ? value : (int)IMultiSensorConfigurationServiceExtensions.DefaultRestartDelay.TotalSeconds;
        }

        public static int GetFirmwareUpgradeDelaySeconds(this IConfiguration config)
        {
            return int.TryParse(config["FirmwareUpgradeDelaySeconds"], out var value) ? value : (int)IMultiSensorFirmwareServiceExtensions.DefaultFirmwareUpgradeDelay.TotalSeconds;
        }

        public static GStreamerConfiguration GetGStreamerConfiguration(this IConfiguration config)
        {
            var gstreamerConfiguration = config.Get<GStreamerConfiguration>(GStreamerConfiguration.Section);
            // If USERNAME is unset, user is null and Replace removes the placeholder entirely.
            // Replace is also case-sensitive, so "%username%" would stay as written.
            var user = Environment.GetEnvironmentVariable("USERNAME");
            gstreamerConfiguration.GStreamerPath = gstreamerConfiguration.GStreamerPath.Replace("%USERNAME%", user);
            gstreamerConfiguration.PluginsPath = gstreamerConfiguration.PluginsPath.Replace("%USERNAME%", user);
            gstreamerConfiguration.RegistryPath = gstreamerConfiguration.RegistryPath.Replace("%USERNAME%", user);
            return gstreamerConfiguration;
        }

        #endregion
    }
}
