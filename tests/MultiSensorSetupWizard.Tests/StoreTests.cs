/*
 * Tests the three stores. DeviceConfigurationsService keeps the device list as JSON through an
 * IOWrapper, and MemoryIO lets the test read and rewrite that JSON directly.
 * NetworkManagerConfigurationService writes nodes into a file under the folder FolderIO reports as
 * its registry value, and reports an installation status from the service version.
 * MultiSensorRtspServerService names RTSP endpoints, reading the device list held by a
 * DeviceConfigurationsService.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.Json.Nodes;
using MultiSensorSetupWizard.Models;
using MultiSensorSetupWizard.Services;

namespace MultiSensorSetupWizard.Tests;

public class StoreTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own temporary folder,
    /// which Dispose deletes recursively.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public void DeviceListIsSavedReloadedAndKeepsUnknownJson()
    {
        var io = new MemoryIO();
        var service = new DeviceConfigurationsService(io);
        var device = service.AddConfiguration();
        device.Name = "Gate";
        device.IpAddress = IPAddress.Parse("127.0.0.5");
        device.MacAddress = PhysicalAddress.Parse("00-11-22-33-44-55");
        device.MdnsName = "MULTISENSOR0012AB";
        device.RtspEndpoint = "MS1-1";
        device.NetworkManagerInstance = 1;
        device.NetworkManagerNode = 3;
        service.Save();

        // Save writes exactly one file. Its JSON is then edited by hand so the reload can show
        // what survives.
        var path = io.Files.Keys.Single();
        var root = JsonNode.Parse(io.Files[path])!.AsObject();
        // An unknown top-level key and an unknown device key are added. The later Save must still
        // write "other", even though "Gate", which carries "extra", gets removed.
        root["other"] = "kept";
        root["multisensors"]![0]!["extra"] = 42;
        io.Files[path] = root.ToJsonString();

        service = new DeviceConfigurationsService(io);
        var loaded = Assert.Single(service);
        // PhysicalAddress.ToString prints the MAC without separators, so "00-11-22-33-44-55" reads
        // back as "001122334455".
        Assert.Equal(("Gate", "127.0.0.5", "001122334455", "MULTISENSOR0012AB", "MS1-1", 1, 3),
            (loaded.Name, loaded.IpAddress.ToString(), loaded.MacAddress.ToString(), loaded.MdnsName, loaded.RtspEndpoint,
             loaded.NetworkManagerInstance, loaded.NetworkManagerNode));

        service.AddConfiguration().Name = "Door";
        service.RemoveConfiguration(loaded);
        service.Save();
        root = JsonNode.Parse(io.Files[path])!.AsObject();
        Assert.Equal("kept", (string)root["other"]!);
        Assert.Equal("Door", (string)root["multisensors"]![0]!["name"]!);
        Assert.Single(root["multisensors"]!.AsArray());
        // Removing a device that is not in the list throws instead of being ignored.
        Assert.Throws<ArgumentException>(() => service.RemoveConfiguration(new FakeDevice()));

        // With writes refused, Save lets the UnauthorizedAccessException from the IO layer reach
        // the caller.
        io.RefuseWrites = true;
        service.AddConfiguration().Name = "Lost";
        Assert.Throws<UnauthorizedAccessException>(service.Save);
    }

    [Fact]
    public void NetworkManagerNodesAreAddedUpdatedAndRemoved()
    {
        var status = new ServiceStatusDouble();
        var service = new NetworkManagerConfigurationService(status, new FolderIO(_folder));
        var first = new FakeDevice { IpAddress = IPAddress.Parse("127.0.0.5") };
        var second = new FakeDevice { IpAddress = IPAddress.Parse("127.0.0.6") };

        // New devices go into instance 1 and get the next node number: 1 for the first, then 2.
        Assert.Equal(new NetworkManagerAddOrUpdateResult(true, 1, 1), service.AddOrUpdateMultiSensor(first, "127.0.0.5"));
        Assert.Equal(new NetworkManagerAddOrUpdateResult(true, 1, 2), service.AddOrUpdateMultiSensor(second, "127.0.0.6"));
        var file = Path.Combine(_folder, "Network 1", "NM.xml");
        Assert.True(File.Exists(file));

        first.IpAddress = IPAddress.Parse("127.0.0.7");
        Assert.Equal(new NetworkManagerAddOrUpdateResult(true, 1, 1), service.AddOrUpdateMultiSensor(first, "127.0.0.5"));
        var nodes = Nodes(service);
        Assert.Equal(new[] { (1, "127.0.0.7"), (2, "127.0.0.6") }, nodes.Select(n => (n.Id, n.IP!)));
        Assert.All(nodes, n => Assert.Equal("MultiSensor", n.Description));

        // Removal is given instance 1 and node 2 through the device's properties. A second removal
        // of the same node returns false.
        second.NetworkManagerInstance = 1;
        second.NetworkManagerNode = 2;
        Assert.True(service.RemoveMultiSensor(second));
        Assert.Equal(new[] { 1 }, Nodes(service).Select(n => n.Id));
        Assert.False(service.RemoveMultiSensor(second));
        Assert.Equal(NetworkManagerInstallationStatus.Installed, service.GetNetworkManagerInstallationStatus());
    }

    private static List<NODE> Nodes(NetworkManagerConfigurationService service) =>
        service.GetNetworkManagers().Single().Model.NODES!.NodeList;

    [Fact]
    public void NetworkManagerInstallationStatusFollowsTheServiceVersion()
    {
        // Each case builds a fresh service, so the status depends only on the IO passed in.
        NetworkManagerInstallationStatus Status(IOWrapper io) => new NetworkManagerConfigurationService(new ServiceStatusDouble(), io).GetNetworkManagerInstallationStatus();
        Assert.Equal(NetworkManagerInstallationStatus.NotInstalled, Status(new MemoryIO()));
        // Both an empty version and 2.550 count as VersionNotSupported, while 2.610 and the
        // FolderIO default of 2.600 count as Installed.
        Assert.Equal(NetworkManagerInstallationStatus.VersionNotSupported, Status(new FolderIO(_folder, "")));
        Assert.Equal(NetworkManagerInstallationStatus.VersionNotSupported, Status(new FolderIO(_folder, "2.550")));
        Assert.Equal(NetworkManagerInstallationStatus.Installed, Status(new FolderIO(_folder, "2.610")));
    }

    [Fact]
    public void RtspEndpointsComeFromNetworkManagerOrTheFirstFreeNumber()
    {
        var devices = new DeviceConfigurationsService(new MemoryIO());
        var rtsp = new MultiSensorRtspServerService(new ServiceStatusDouble(), devices);

        // A device with both an instance and a node gets "MS{instance}-{node}", here MS2-7.
        var managed = new FakeDevice { NetworkManagerInstance = 2, NetworkManagerNode = 7 };
        rtsp.AddOrUpdateConfiguration(managed);
        Assert.Equal("MS2-7", managed.RtspEndpoint);

        // With node 0, the endpoint is the first free two-digit number: "MS01" is taken in the
        // list, so this device gets MS02, and calling again keeps MS02.
        devices.AddConfiguration().RtspEndpoint = "MS01";
        var plain = new FakeDevice { NetworkManagerInstance = 2 };
        rtsp.AddOrUpdateConfiguration(plain);
        Assert.Equal("MS02", plain.RtspEndpoint);
        rtsp.AddOrUpdateConfiguration(plain);
        Assert.Equal("MS02", plain.RtspEndpoint);

        Assert.Equal("rtsp://127.0.0.1:7444/MS02", rtsp.GetRtspUrl(" MS02 "));
        Assert.Equal("", rtsp.GetRtspUrl(" "));
    }

    /// <summary>
    /// A bare IDeviceConfiguration that belongs to no list, with empty or None defaults and zero
    /// instance and node.
    /// </summary>
    private sealed class FakeDevice : IDeviceConfiguration
    {
        public string Name { get; set; } = "";
        public IPAddress IpAddress { get; set; } = IPAddress.None;
        public PhysicalAddress MacAddress { get; set; } = PhysicalAddress.None;
        public string MdnsName { get; set; } = "";
        public string RtspEndpoint { get; set; } = "";
        public int NetworkManagerInstance { get; set; }
        public int NetworkManagerNode { get; set; }
    }
}
