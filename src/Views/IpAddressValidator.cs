using System.Globalization;
using System.Linq;
using System.Net;

namespace MultiSensorSetupWizard.Views
{
    public class IpAddressValidator
    {
        public static bool IsValidIpAddress(string ipAddress, out IPAddress value)
        {
            // Requires exactly four dot-separated parts, so shorthand forms TryParse would accept,
            // like "10.1", are rejected. Each part is read as the decimal number typed, where
            // IPAddress.TryParse would read "010" as octal.
            var parts = ipAddress.Split('.');
            if (parts.Length != 4 || !parts.All(p => byte.TryParse(p, NumberStyles.None, CultureInfo.InvariantCulture, out _)))
            {
                value = null;
                return false;
            }

            value = new IPAddress(parts.Select(p => byte.Parse(p, CultureInfo.InvariantCulture)).ToArray());
            return true;
        }

        public static bool IsValidPartialIpAddress(string partialIpAddress)
        {
            var ipParts = partialIpAddress.Split('.');
            if (ipParts.Length > 4)
                return false;

            // Empty parts pass so input being typed like "192.168." is accepted; each filled part
            // must parse as 0 to 255.
            return ipParts.All(p => string.IsNullOrEmpty(p) || (int.TryParse(p, out var value) && value >= 0 && value <= 255));
        }
    }
}
