/*
 * Holds defaults for the DefaultConnectionInfo section; keys present in configuration override
 * these values.
 */
namespace MultiSensorSetupWizard.Services
{
    public sealed class DefaultConnectionInfoConfiguration
    {
        public const string Section = "DefaultConnectionInfo";

        public string Host { get; set; } = "192.168.0.150";

        public int Port { get; set; } = 10013;

        public string Password { get; set;  } = string.Empty;
    }
}
