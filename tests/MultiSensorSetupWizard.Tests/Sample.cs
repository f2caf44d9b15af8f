/*
 * Builds the configuration record that the protocol and configuration-data tests start from. Every
 * section is filled, so a round trip through the device structure has values to compare.
 */
using System.Net;
using System.Net.NetworkInformation;
using MultiSensorSetupWizard.Services;

namespace MultiSensorSetupWizard.Tests;

/// <summary>
/// The description ends in 0012AB, the serial number in hex. CameraRes has the two values the
/// structure conversion requires, and EnableBFZoneFlag 1 reads as OpenProtection.
/// </summary>
public static class Sample
{
    /// <summary>A configuration with every section and array filled, as the device would give it.</summary>
    public static MultiSensorConfigurationDto Dto() => new()
    {
        SerialNumber = 0x0012AB,
        Description = "MULTISENSOR0012AB",
        MountHeight = 2,
        Pitch = 12.5f,
        NetworkConfiguration = new MultiSensorNetworkConfigurationDto
        {
            IPAddress = IPAddress.Parse("127.0.0.1"),
            Subnet = IPAddress.Parse("255.0.0.0"),
            Gateway = IPAddress.Parse("127.0.0.254"),
            MACAddress = PhysicalAddress.Parse("00-11-22-33-44-55"),
            BitField = 4,
        },
        AccelerationConfiguration = new MultiSensorAccelerationConfigurationDto { EventWindow = 1.5f, HPF = 3 },
        RadarConfiguration = new MultiSensorRadarConfigurationDto
        {
            PassFilter = [new() { MinRange = 1, MaxRange = 20 }, new() { FilterEnabled = 1, Direction = 2 }]
        },
        PIRConfiguration = [new() { Threshold = 7 }, new() { Threshold = 9, CountMode = 1 }],
        CameraConfiguration = new MultiSensorCameraConfigurationDto { DecoTOD = 1, CameraRes = [640, 480] },
        AlgorithmConfiguration = new MultiSensorAlgorithmConfiguration
        {
            NoBarrierConfiguration = new MultiSensorAlgorithmBarrierConfiguration { SideThresh = [5, 6] },
            EnableBFZoneFlag = 1,
        },
    };
}
