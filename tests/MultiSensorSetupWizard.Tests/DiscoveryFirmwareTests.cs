/*
 * Drives the discovery, connection and firmware pages of the running app against Device instances
 * from MultiSensorDevice, each started on its own loopback address with the password secret. Most
 * tests go through AppHarness.Run. Two build a DiscoveryViewModel or FirmwareViewModel directly,
 * with their own configuration and services. Each Device started here is kept in a list and
 * disposed with the test class instance, so one test's devices do not answer in the next.
 */
using System.Net;
using System.Reactive.Linq;
using Microsoft.Extensions.Configuration;
using MultiSensorDevice;
using MultiSensorSetupWizard.Assets;
using MultiSensorSetupWizard.Communication;
using MultiSensorSetupWizard.Firmware;
using MultiSensorSetupWizard.Models;
using MultiSensorSetupWizard.Services;
using MultiSensorSetupWizard.ViewModels;
using ReactiveUI;
using State = MultiSensorSetupWizard.ViewModels.FirmwareViewModel.FirmwareState;

namespace MultiSensorSetupWizard.Tests;

/// <summary>Discovery, connect and firmware pages as App builds them, against device stand-ins on 127.0.0.2x.</summary>
[Collection("App")]
public class DiscoveryFirmwareTests : IDisposable
{
    private readonly List<Device> _devices = [];

    public void Dispose() => _devices.ForEach(d => d.Dispose());

    private Device Start(string address)
    {
        // The description is MULTISENSOR followed by six hex digits, since both bounds have six
        // and the upper one is exclusive; for example MULTISENSOR4A0F3C. The 500 ms restart time
        // is what CancelStopsTheUpgrade waits out before it checks that no restart happened.
        var device = new Device(new DeviceOptions
        {
            Address = IPAddress.Parse(address),
            Password = "secret",
            Description = "MULTISENSOR" + Random.Shared.Next(0x100000, 0xFFFFFF).ToString("X"),
            RestartTime = TimeSpan.FromMilliseconds(500),
        });
        _devices.Add(device);
        device.Start();
        return device;
    }

    /// <summary>
    /// Reads the description back from the device's configuration bytes; this is the name compared
    /// against discovered devices and saved mDNS names.
    /// </summary>
    private static string Name(Device device) => MessageHelper.FromStringBytes(device.Configuration.szDesc);

    /// <summary>
    /// The port is left as the Discovery page sets it, so Next must connect with that default. The
    /// helper waits until the firmware page has decided an upgrade is due, which the upgrade tests
    /// start from.
    /// </summary>
    private static async Task<FirmwareViewModel> Connect(MainViewModel main, Device device)
    {
        var discovery = await AppHarness.AddDevice(main);
        (discovery.Host, discovery.Password) = (device.Address.ToString(), "secret");
        Assert.True(await AppHarness.Next(main));
        var firmware = Assert.IsType<FirmwareViewModel>(main.CurrentPage);
        await AppHarness.Until(() => firmware.ShouldUpgradeFirmware);
        return firmware;
    }

    [Fact]
    public async Task DiscoveryListsNewDevicesAndChoosingOneFillsTheConnection()
    {
        var device = Start("127.0.0.21");
        var knownByName = Start("127.0.0.22");
        var knownByAddress = Start("127.0.0.23");
        // The device list holds one entry known only by mDNS name and one known only by address,
        // so each key is tested on its own. It is saved to the real list file, which AppHarness
        // moves aside.
        var list = new DeviceConfigurationsService(new IOImplementation());
        list.AddConfiguration().MdnsName = Name(knownByName);
        list.AddConfiguration().IpAddress = knownByAddress.Address;
        list.Save();

        await AppHarness.Run(async (_, main) =>
        {
            var discovery = await AppHarness.AddDevice(main);
            discovery.Password = "typed";
            string[] names = [Name(device), Name(knownByName), Name(knownByAddress)];
            // Waiting for all three names first means the two known devices have been seen, so the
            // single unconfigured match below shows they were filtered out rather than not yet
            // found.
            await AppHarness.Until(() => names.All(name => discovery.DiscoveredDevices.Any(d => d.Name == name)));

            var found = Assert.Single(discovery.UnconfiguredDevices, d => names.Contains(d.Name));
            // The serial number is the name past its first 11 characters, the length of
            // MULTISENSOR: MULTISENSOR4A0F3C gives 4A0F3C.
            Assert.Equal((Name(device), Name(device)[11..]), (found.Name, found.SerialNumber));
            await discovery.SelectDeviceCommand.Execute(found);
            // Choosing a device fills its address and port 10013 and clears the password typed
            // before.
            Assert.Equal(("127.0.0.21", "10013", ""), (discovery.Host, discovery.Port, discovery.Password));
        });
    }

    [Fact]
    public Task AFailedScanLetsTheNextVisitScanAgain() => AppHarness.Run(async (_, _) =>
    {
        // The view model is built directly, with in-memory IO and empty settings, around a
        // discovery service whose every scan fails.
        var scans = new FailingDiscovery();
        var configuration = new ConfigurationBuilder().Build();
        var io = new MemoryIO();
        var discovery = new DiscoveryViewModel(new Model(), configuration, new DeviceConfigurationsService(io),
            new MultiSensorConfigurationService(), new NetworkManagerConfigurationService(new ServiceStatusDouble(), io), scans);
        // No Activate call comes before this, so the first failed scan is one the page starts on
        // its own; DiscoveryError showing Resources.Error marks that it has failed.
        await AppHarness.Until(() => discovery.DiscoveryError == Resources.Error);

        discovery.Activator.Activate().Dispose();
        // A single activation brings the count to 2, so after a failure the page scans again
        // rather than keeping the failed result.
        Assert.Equal(2, scans.Count);
    });

    /// <summary>
    /// Counts each call and hands back an observable that fails with a SocketException when
    /// subscribed.
    /// </summary>
    private sealed class FailingDiscovery : IDiscoveryService
    {
        public int Count { get; private set; }

        public IObservable<DiscoveredDevice> DiscoverDevices(string protocol)
        {
            Count++;
            return Observable.Throw<DiscoveredDevice>(new System.Net.Sockets.SocketException());
        }
    }

    [Fact]
    public async Task ConnectErrorsKeepTheDiscoveryPage()
    {
        Start("127.0.0.25");

        await AppHarness.Run(async (_, main) =>
        {
            var discovery = await AppHarness.AddDevice(main);
            (discovery.Host, discovery.Port, discovery.Password) = ("127.0.0.25", "x", "secret");
            Assert.False(await AppHarness.Next(main));
            // A port of x is flagged on the connection fields and leaves the password error empty.
            Assert.Equal((Resources.ErrorInvalid, ""), (discovery.ConnectionError, discovery.PasswordError));

            (discovery.Port, discovery.Password) = ("10013", "wrong");
            Assert.False(await AppHarness.Next(main));
            // With a valid port and a wrong password, the connection error clears and the failure
            // moves to the password field with the authentication message.
            Assert.Equal(("", Resources.ErrorInvalid, Resources.ErrorAuthenticationFailed), (discovery.ConnectionError, discovery.PasswordError, discovery.ErrorText));

            (discovery.Host, discovery.Password) = ("127.0.0.39", "secret");
            Assert.False(await AppHarness.Next(main));
            Assert.Equal((Resources.ErrorInvalid, "", Resources.ErrorConnectionFailed), (discovery.ConnectionError, discovery.PasswordError, discovery.ErrorText));
            // After all three failures the Discovery page is still the current one.
            Assert.Same(discovery, main.CurrentPage);
        });
    }

    [Fact]
    public async Task UpgradeSendsEveryBlockAndShowsTheNewVersionAfterTheRestart()
    {
        var device = Start("127.0.0.26");

        await AppHarness.Run(async (_, main) =>
        {
            var firmware = await Connect(main, device);
            // Connecting copies the device's description into both the configuration name and the
            // mDNS name of the device entry.
            Assert.Equal((Name(device), Name(device), "0050C200001A"), (main.Model.ConfigurationData.Name,
                main.Model.DeviceConfiguration!.MdnsName, main.Model.DeviceConfiguration.MacAddress.ToString()));
            Assert.Equal(("1.00", "1.10", "10", State.FirmwareUpdateRequired), (firmware.FirmwareVersion, firmware.IncludedFirmwareVersion, firmware.HardwareVersion, firmware.FWState));
            var progress = new List<int>();
            // WhenAnyValue emits the current value first, so the list starts with 0 before the
            // reported block numbers.
            using var watch = firmware.WhenAnyValue(x => x.UpgradeBlockNumber).Subscribe(progress.Add);

            Assert.True(await firmware.UpgradeCommand.Execute());

            Assert.Equal([0, 1, 2, 3], progress);
            Assert.Equal(("1.10", State.Ok, ""), (firmware.FirmwareVersion, firmware.FWState, firmware.ErrorText));
            // The device restarts once, and after it the page reads 1.10, the included version.
            Assert.Equal(1, device.Restarts);
        });
    }

    [Fact]
    public async Task CancelStopsTheUpgrade()
    {
        var device = Start("127.0.0.27");

        await AppHarness.Run(async (_, main) =>
        {
            var firmware = await Connect(main, device);
            // Cancel as the first block is reported (on the download thread): polling from here can lag behind
            // the blocks, as the device stand-in shares this process.
            using var cancel = firmware.WhenAnyValue(x => x.UpgradeBlockNumber).Where(n => n == 1)
                .Subscribe(_ => firmware.CancelCommand.Execute().Subscribe());

            Assert.False(await firmware.UpgradeCommand.Execute());
            Assert.Equal(Resources.FirmwareUpgradeCancelled, firmware.ErrorText);
            // The wait matches the device's 500 ms restart time, so a restart set off by the
            // blocks already sent would have shown by now.
            await Task.Delay(500);
            Assert.Equal((0, 1.00f), (device.Restarts, device.FirmwareVersion));
        });
    }

    [Fact]
    public void FirmwareStateFollowsTheVersionsUnlessFirmwareUpgradeIsDisabled()
    {
        // Builds the page from a model holding only a firmware version, with
        // DisableFirmwareUpgrade set either way, and reads the state the constructor settles on.
        State StateFor(float version, bool disable = false)
        {
            var configuration = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string?> { ["DisableFirmwareUpgrade"] = disable ? "true" : "false" })
                .Build();
            var model = new Model { ConfigurationData = new EmptyConfigurationData { DeviceInfo = new() { FirmwareVersion = version } } };
            var service = new MultiSensorConfigurationService();
            return new FirmwareViewModel(model, configuration, service, new FirmwareManager(configuration), service).FWState;
        }

        Assert.Equal(State.Ok, StateFor(1.10f));
        Assert.Equal(State.SetupWizardUpdateRequired, StateFor(2.00f));
        // Version 1.00 is older than the included 1.10, which without the setting gives
        // FirmwareUpdateRequired as the upgrade test shows; the setting turns that into Ok.
        Assert.Equal(State.Ok, StateFor(1.00f, disable: true));

        var none = new ConfigurationBuilder().Build();
        // With no model the page shows version 0.00 and does not allow Next.
        var withoutModel = new FirmwareViewModel(null, none, new MultiSensorConfigurationService(), new FirmwareManager(none), new MultiSensorConfigurationService());
        Assert.Equal(("0.00", false), (withoutModel.FirmwareVersion, withoutModel.CanNavigateNext));
    }
}
