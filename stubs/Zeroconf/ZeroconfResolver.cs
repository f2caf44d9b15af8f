// Stand-in for the NuGet package Zeroconf, which the registry here does not serve: only the members that
// Services/DiscoveryService.cs calls. The mDNS browsing itself is handed on to Makaretu.Dns.Multicast.
using System.Reactive.Linq;
using Makaretu.Dns;

namespace Zeroconf;

public interface IService
{
    /// <summary>The service type, e.g. _MultiSensorNMS._tcp.local.</summary>
    string Name { get; }
    int Port { get; }
}

public interface IZeroconfHost
{
    /// <summary>The service instance name.</summary>
    string DisplayName { get; }
    string IPAddress { get; }
    IReadOnlyDictionary<string, IService> Services { get; }
}

public class ResolveOptions(string protocol)
{
    public string Protocol { get; } = protocol;
    public TimeSpan ScanTime { get; set; } = TimeSpan.FromSeconds(2);
    public bool AllowOverlappedQueries { get; set; }
}

public static class ZeroconfResolver
{
    private static readonly TimeSpan s_queryInterval = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Browses for instances of the protocol until the scan time ends, asking again every second, and
    /// reports each instance once its port and address are known.
    /// </summary>
    public static IObservable<IZeroconfHost> Resolve(ResolveOptions options) =>
        Observable.Create<IZeroconfHost>(async (observer, cancellationToken) =>
        {
            var service = new DomainName(options.Protocol.TrimEnd('.'));
            var reported = new HashSet<string>();
            using var mdns = new MulticastService();
            mdns.AnswerReceived += (_, e) =>
            {
                var records = e.Message.Answers.Concat(e.Message.AdditionalRecords).ToList();
                foreach (var pointer in records.OfType<PTRRecord>().Where(r => r.Name == service && r.TTL > TimeSpan.Zero))
                {
                    var srv = records.OfType<SRVRecord>().FirstOrDefault(r => r.Name == pointer.DomainName);
                    var address = srv == null ? null : records.OfType<ARecord>().FirstOrDefault(r => r.Name == srv.Target);
                    if (srv == null || address == null)
                    {
                        continue;
                    }

                    var host = new Host(pointer.DomainName.Labels[0], address.Address.ToString(),
                        new Dictionary<string, IService> { [options.Protocol] = new Service(options.Protocol, srv.Port) });
                    lock (reported)
                    {
                        if (!reported.Add($"{host.DisplayName}|{host.IPAddress}|{srv.Port}"))
                        {
                            continue;
                        }
                    }

                    observer.OnNext(host);
                }
            };
            mdns.Start();

            var end = DateTime.UtcNow + options.ScanTime;
            try
            {
                for (var left = options.ScanTime; left > TimeSpan.Zero; left = end - DateTime.UtcNow)
                {
                    mdns.SendQuery(service, type: DnsType.PTR);
                    await Task.Delay(left < s_queryInterval ? left : s_queryInterval, cancellationToken);
                }
            }
            finally
            {
                mdns.Stop();
            }

            observer.OnCompleted();
        });

    private sealed record Service(string Name, int Port) : IService;

    private sealed record Host(string DisplayName, string IPAddress, IReadOnlyDictionary<string, IService> Services) : IZeroconfHost;
}
