/*
 * Describes a device through settable identity and network values: name, IP and MAC addresses,
 * mDNS name, RTSP endpoint and two network-manager integers.
 */
using System.Net;
using System.Net.NetworkInformation;

namespace MultiSensorSetupWizard.Models;

public interface IDeviceConfiguration
{
    string Name { get; set; }
    IPAddress IpAddress { get; set; }
    PhysicalAddress MacAddress { get; set; }
    string MdnsName { get; set; }
    string RtspEndpoint { get; set; }
    int NetworkManagerInstance { get; set; }
    int NetworkManagerNode { get; set; }
}
