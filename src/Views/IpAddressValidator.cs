using System.Linq;
using System.Net;

namespace MultiSensorSetupWizard.Views
{
    public class IpAddressValidator
    {
        public static bool IsValidIpAddress(string ipAddress, out IPAddress value)
        {
            // Requires exactly four dot-separated parts, so shorthand forms TryParse would accept,
            // like "10.1", are rejected.
            if (ipAddress.Split('.').Length != 4)
            {
                value = null;
                return false;
            }

            return IPAddress.TryParse(ipAddress, out value);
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
