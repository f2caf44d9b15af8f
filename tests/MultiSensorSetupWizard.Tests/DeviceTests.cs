using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using MultiSensorDevice;
using MultiSensorSetupWizard.Communication;
using MultiSensorSetupWizard.Firmware;
using MultiSensorSetupWizard.Models;
using MultiSensorSetupWizard.Services;
using Microsoft.Extensions.Configuration;

namespace MultiSensorSetupWizard.Tests;

/// <summary>Against the device stand-in on 127.0.0.1, inside the local network namespace.</summary>
public class DeviceTests : IDisposable
{
    private readonly Device _device;
    private readonly MultiSensorConfigurationService _service = new();

    public DeviceTests()
    {
        _device = new Device(new DeviceOptions
        {
            Port = 0,
            Password = "secret",
            Description = "MULTISENSOR" + Random.Shared.Next(0x100000, 0xFFFFFF).ToString("X"),
            RestartTime = TimeSpan.FromMilliseconds(300),
        });
        _device.Start();
    }

    public void Dispose() => _device.Dispose();

    private ConnectionInfo Connection(string password = "secret", int? port = null) => new("127.0.0.1", password, port ?? _device.Port);

    [Fact]
    public void LoadReadsConfigurationDeviceInfoAndMasks()
    {
        _device.AlarmMask[0] = 0x80;
        _device.PreAlarmMask[9599] = 0x01;

        var data = _service.Load(Connection());

        Assert.Equal(MessageHelper.FromStringBytes(_device.Configuration.szDesc), data.Name);
        Assert.Equal(IPAddress.Loopback, data.IpAddress);
        Assert.Equal("0050C2000001", data.MacAddress.ToString());
        Assert.Equal("secret", data.Password);
        Assert.Equal(new MultiSensorDeviceInfo { DeviceType = 1, HardwareVersion = 0x10, FirmwareVersion = 1.00f }, data.DeviceInfo);
        Assert.True(data.AlarmMask[0, 0]);
        Assert.True(data.PreAlarmMask[319, 239]);
        Assert.False(data.AlarmMask[1, 0]);
    }

    [Fact]
    public void LoadFailsForAWrongPasswordAndAnAddressWhereNothingListens()
    {
        Assert.Throws<UnauthorizedAccessException>(() => _service.Load(Connection("wrong")));

        var unused = new TcpListener(IPAddress.Loopback, 0);
        unused.Start();
        var port = ((IPEndPoint)unused.LocalEndpoint).Port;
        unused.Stop();
        var error = Assert.Throws<AggregateException>(() => _service.Load(Connection(port: port)));
        Assert.IsType<SocketException>(error.InnerException);
    }

    [Fact]
    public void PasswordChangeThenSaveWithRestart()
    {
        var connection = _service.ChangePassword(Connection(), "changed");
        Assert.Equal("changed", _device.Password);
        Assert.Throws<UnauthorizedAccessException>(() => _service.Load(Connection()));

        var data = _service.Load(connection);
        data.IpAddress = IPAddress.Parse("127.0.0.9");
        data.InstallationTilt = 21.5f;
        var mask = new bool[Model.AlarmMaskWidth, Model.AlarmMaskHeight];
        mask[8, 1] = true;
        data.AlarmMask = mask;
        data.PreAlarmMask = mask;

        var saved = _service.Save(connection, data, restart: true, restartDelay: TimeSpan.FromSeconds(1));

        Assert.Equal(new DnsEndPoint("127.0.0.9", _device.Port), saved.Address);
        Assert.Equal(1, _device.Restarts);
        Assert.Equal(21.5f, _device.Configuration.fPitch);
        Assert.Equal(0x80, _device.AlarmMask[41]);
        Assert.Equal(0x80, _device.PreAlarmMask[41]);
        Assert.Equal(IPAddress.Parse("127.0.0.9"), _service.Load(saved).IpAddress);
    }

    [Fact]
    public void FirmwareDownloadIsAcceptedAndTheDeviceComesBackUpdated()
    {
        var download = new FirmwareManager(new ConfigurationBuilder().Build()).GetInstallerFirmware().ToFirmwareDownload();
        var info = new MultiSensorConnectionInfo(Connection().Address, "secret");
        var blocks = new List<int>();

        Assert.True(_service.FirmwareDownload(info, download, (block, _) => blocks.Add(block), CancellationToken.None));

        Assert.Equal(Enumerable.Range(0, download.Blocks.Length), blocks);
        Thread.Sleep(1000);
        Assert.Equal(1.10f, _service.Load(Connection()).DeviceInfo!.FirmwareVersion);
    }

    [Fact]
    public void CancelledFirmwareDownloadSendsNoUpdate()
    {
        var download = new FirmwareManager(new ConfigurationBuilder().Build()).GetInstallerFirmware().ToFirmwareDownload();
        var info = new MultiSensorConnectionInfo(Connection().Address, "secret");

        Assert.False(_service.FirmwareDownload(info, download, (_, _) => throw new InvalidOperationException(), new CancellationToken(true)));

        Thread.Sleep(500);
        Assert.Equal(0, _device.Restarts);
        Assert.Equal(1.00f, _service.Load(Connection()).DeviceInfo!.FirmwareVersion);
    }

    [Fact]
    public async Task DiscoveryFindsTheDeviceByMdns()
    {
        var name = MessageHelper.FromStringBytes(_device.Configuration.szDesc);

        var found = await new DiscoveryService().DiscoverDevices(IDiscoveryService.ConfigurationProtocol)
            .FirstAsync(d => d.Name == name).Timeout(TimeSpan.FromSeconds(15));

        Assert.Equal(new DiscoveredDevice(name, name.Replace("MULTISENSOR", ""), IPAddress.Loopback, _device.Port), found);
    }
}
