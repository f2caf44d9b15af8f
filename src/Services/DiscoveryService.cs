/*
 * Browses the local network with Zeroconf for hosts offering one service protocol and streams each
 * answer as a DiscoveredDevice until the three-minute scan time ends.
 */
using System;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using Zeroconf;

namespace MultiSensorSetupWizard.Services;

public record DiscoveredDevice(string Name, string SerialNumber, IPAddress Address, int Port);

public class DiscoveryService : IDiscoveryService
{
    // 3 is pretty conservative, but it is probably fastest for a test or two initially (we were using 10) 
    private readonly TimeSpan _scanTime = TimeSpan.FromMinutes(3);
    
    public IObservable<DiscoveredDevice> DiscoverDevices(string protocol)
    {
        var observable = ZeroconfResolver.Resolve(new ResolveOptions(protocol)
        {
            ScanTime = _scanTime,
            AllowOverlappedQueries = true
        });
        
        // The serial number is the display name with "MULTISENSOR" removed, so "MULTISENSOR1234"
        // gives "1234". Distinct relies on record value equality, so repeated answers with
        // identical fields are passed on once.
        return observable.Select(host => new DiscoveredDevice(
                host.DisplayName,
                host.DisplayName.Replace("MULTISENSOR",""),
                IPAddress.Parse(host.IPAddress),
                host.Services.Values.First(s => s.Name == protocol).Port))
            .Distinct();
    }
}
