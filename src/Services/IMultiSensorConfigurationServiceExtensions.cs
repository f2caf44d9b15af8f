using MultiSensorSetupWizard.Models;
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Threading;

namespace MultiSensorSetupWizard.Services;

public static class IMultiSensorConfigurationServiceExtensions
{
    // Time by default it typically takes a multisensor to finish the start process
    public static readonly TimeSpan DefaultRestartDelay = TimeSpan.FromSeconds(10);
    
    /// <summary>
    /// Converts to and from the service's own connection type so the returned info can replace the
    /// caller's, for example with the new password.
    /// </summary>
    public static ConnectionInfo ChangePassword(this IMultiSensorConfigurationService service, ConnectionInfo connectionInfo, string newPassword)
    {
        // Each service will have its own connection info structure, since the service DLL is typically used in multiple projects
        // (API consumer usually and the service) and we don't provide the DLL as a NuGet
        var result = service.ChangePassword(new MultiSensorConnectionInfo(connectionInfo), newPassword);
        return new ConnectionInfo(result.Address, result.Password, result.Timeout);
    }
    
    public static IConfigurationData Load(this IMultiSensorConfigurationService service, ConnectionInfo connectionInfo)
    {
        // The password is kept with the loaded data for later use alongside it.
        return new MultiSensorConfigurationData(service.Load(new MultiSensorConnectionInfo(connectionInfo)), connectionInfo.Password);
    }
    
    public static ConnectionInfo Save(this IMultiSensorConfigurationService service, ConnectionInfo connectionInfo, IConfigurationData configurationData, bool restart = false, TimeSpan? restartDelay = null)
    {
        // Only data produced by Load carries the DTO the service needs, so other implementations
        // are rejected.
        if(configurationData is not MultiSensorConfigurationData multiSensorConfigurationData)
            throw new ArgumentException("Must be of type MultiSensorConfigurationData which you can get from a Load.", nameof(configurationData));
        var result = service.Save(new MultiSensorConnectionInfo(connectionInfo), multiSensorConfigurationData.Dto, restart, restartDelay);
        return new ConnectionInfo(result.Address, result.Password, result.Timeout);
    }
}

public class MultiSensorConnectionInfo
{
    public MultiSensorConnectionInfo(DnsEndPoint address, string password, TimeSpan? timeout = null)
    {
        Address = address;
        Password = password;
        // A null timeout falls back to the shared default, so Timeout is never null.
        Timeout = timeout ?? ConnectionInfo.DefaultTimeout;
    }

    public MultiSensorConnectionInfo(ConnectionInfo other) : this(other.Address, other.Password,other.Timeout)
    {
    }

    // Equivalent of IPAddress and Port
    public DnsEndPoint Address { get; }
    public string Password { get; }
    public TimeSpan Timeout { get; }
}

public record MultiSensorNetworkConfigurationDto
{
    // ipv4 only
    public System.Net.IPAddress IPAddress { get; set; } = IPAddress.None;
    public System.Net.IPAddress Subnet { get; set; } = IPAddress.None;
    public System.Net.IPAddress Gateway { get; set; } = IPAddress.None;

    // Bit 0: DHCP Status Flag (Bit Value 0x1) 1: enable, 0: disable
    // Bit 1: ONVIF IPV6 (Bit Value: 0x2) 
    // Bit 2: Vivotek (Bit Value: 0x4)
    // Bit 3: ONVIF IPV4 (Bit Value: 0x8)
    public int BitField { get; set; }
    
    // A configured MAC Address if the hardware MAC address is null. Otherwise this field shows the MAC address of the device.
    public PhysicalAddress MACAddress { get; set; } = PhysicalAddress.None;
    
    // Percentage of bandwidth sharing from Side A. The unit of this conf is 1. Default 0.5” 50%.
    public float SideASharing { get; set; }
    
    // Percentage of bandwidth sharing from side B. The unit of this conf is 0.1,  Default 0.5 50%
    public float SideBSharing { get; set; }
    
    // Side B bandwidth sharing conf can only be changed if this flag is on. (unit 0.1). Default: 50%.
    public int SideBShareCnf { get; set; }
}
