/*
 * Drives each settings page end to end against a live device. Run starts a device on its own
 * loopback address, connects through Discovery and then hands the MainView and MainViewModel to
 * the test body. Open sets CurrentPage and waits for the page to activate, so the page's reactions
 * to its properties are running before a test sets any value. Each test edits page properties,
 * moves on with Next, and checks the configuration data through Data and the page's summary
 * through Rows. The class sits in the "App" collection, so xUnit never runs it in parallel with
 * the other classes in that collection.
 */
using System.Net;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.VisualTree;
using MultiSensorDevice;
using MultiSensorSetupWizard.Assets;
using MultiSensorSetupWizard.Controls;
using MultiSensorSetupWizard.Models;
using MultiSensorSetupWizard.Services;
using MultiSensorSetupWizard.ViewModels;
using MultiSensorSetupWizard.Views;

namespace MultiSensorSetupWizard.Tests;

/// <summary>
/// The settings pages as App builds them, on a configuration loaded from the device stand-in through the
/// Discovery page's Next; each page is opened through its view by setting CurrentPage.
/// </summary>
[Collection("App")]
public class SettingsPagesTests
{
    /// <summary>Starts the device stand-in off the UI thread, then connects to it through the Discovery page.</summary>
    private static async Task Run(int address, Func<MainView, MainViewModel, Task> test, Action<Device>? setup = null)
    {
        using var device = new Device(new DeviceOptions
        {
            Port = 0,
            Address = IPAddress.Parse($"127.0.0.{address}"),
            Password = "secret",
            Description = "MULTISENSOR" + Random.Shared.Next(0x100000, 0xFFFFFF).ToString("X"),
        });
        // Setup runs before Start, so anything it changes, such as the masks FillMasks writes, is
        // what the device serves once it is running.
        setup?.Invoke(device);
        // The device is started and awaited before the app runs, so the Discovery page's Next
        // finds it.
        await Task.Run(device.Start);
        await AppHarness.Run(async (view, main) =>
        {
            var discovery = await Open<DiscoveryViewModel>(main);
            (discovery.Host, discovery.Port, discovery.Password) = (device.Address.ToString(), device.Port.ToString(), "secret");
            // The body only runs once Next has succeeded, so every test starts from a
            // configuration loaded from this device.
            Assert.True(await discovery.NavigateNextCommand.Execute());
            await test(view, main);
        });
    }

    private static async Task<T> Open<T>(MainViewModel main) where T : PageViewModelBase
    {
        var page = AppHarness.Page<T>(main);
        // Subscribing to Activated before CurrentPage changes ensures the activation is not
        // missed. The 20 second timeout makes a page that never activates fail the test instead of
        // hanging it.
        var activated = page.Activator.Activated.FirstAsync().Timeout(TimeSpan.FromSeconds(20)).ToTask();
        main.CurrentPage = page;
        await activated;
        return page;
    }

    /// <summary>
    /// The cast exposes the device-specific fields, such as the masks and the DTO, that the generic
    /// ConfigurationData does not.
    /// </summary>
    private static MultiSensorConfigurationData Data(MainViewModel main) => (MultiSensorConfigurationData)main.Model.ConfigurationData;

    /// <summary>
    /// Flattens each summary entry to "Key=result,result", so a relay summary with three results
    /// reads "Relay=PreAlarm,Supervision,NormallyOpen". The null-forgiving operator assumes the
    /// pages under test return a summary.
    /// </summary>
    private static List<string> Rows(PageViewModelBase page) => page.Summary()!.Select(s => s.Key + "=" + string.Join(",", s.Results)).ToList();

    [Fact]
    public Task NetworkingWritesTheFixedAddressOrDhcp() => Run(40, async (_, main) =>
    {
        var page = await Open<NetworkingViewModel>(main);
        Assert.False(page.UseDhcp);
        Assert.Equal("127.0.0.40", page.IpAddress);

        page.IpAddress = "127.000.000.041";
        page.Gateway = "127.0.0.254";
        Assert.True(await main.NavigateNextCommand.Execute());
        Assert.Equal(IPAddress.Parse("127.0.0.41"), Data(main).IpAddress);
        Assert.Equal(IPAddress.Parse("127.0.0.254"), Data(main).Gateway);
        Assert.Equal(NetworkConfigurations.DisableDhcp, Data(main).NetworkConfigurations);
        Assert.Contains("IP Address=127.000.000.041", Rows(page));

        // Turning DHCP on writes DisableStaticIp, which replaces DisableDhcp, and shrinks the
        // summary to the single DHCP row.
        page.UseDhcp = true;
        Assert.True(await page.NavigateNextCommand.Execute());
        Assert.Equal(NetworkConfigurations.DisableStaticIp, Data(main).NetworkConfigurations);
        Assert.Equal(["DHCP=Enabled"], Rows(page));
    });

    [Fact]
    public Task DevicePasswordWritesTheNewPassword() => Run(42, async (_, main) =>
    {
        var page = await Open<DevicePasswordViewModel>(main);
        Assert.Equal("secret", page.Password);

        page.Password = page.ConfirmPassword = "changed";
        Assert.True(await main.NavigateNextCommand.Execute());
        Assert.Equal("changed", Data(main).Password);
    });

    [Fact]
    public Task InstallationTypeWritesTheChosenProtection() => Run(43, async (_, main) =>
    {
        var page = await Open<InstallationTypeViewModel>(main);
        Assert.Equal(InstallationType.FenceProtection, page.InstallationType);

        page.InstallationType = InstallationType.OpenProtection;
        Assert.True(await main.NavigateNextCommand.Execute());
        // Open protection is checked through the raw DTO flag rather than through a typed
        // property.
        Assert.Equal(1, Data(main).Dto.AlgorithmConfiguration.EnableBFZoneFlag);
        Assert.Equal(["Type=Open protection"], Rows(page));
    });

    [Fact]
    public Task InstallationPositionWritesHeightTiltAndRoll() => Run(44, async (_, main) =>
    {
        var page = await Open<InstallationPositionViewModel>(main);
        Assert.Equal(8, page.InstallationHeightFeet);

        page.InstallationHeightFeet = 11;
        page.InstallationTiltText = "21.5";
        page.InstallationRollText = "-0.5";
        // This waits until the roll text has reached the data, so Next runs only after all three
        // edits have been applied.
        await AppHarness.Until(() => Data(main).InstallationRoll == -0.5f);
        Assert.True(await main.NavigateNextCommand.Execute());
        Assert.Equal(InstallationHeight.ElevenFeet, Data(main).InstallationHeight);
        Assert.Equal(21.5f, Data(main).InstallationTilt);
        // 11 feet is 11 × 0.3048 = 3.3528 m, which the summary shows rounded to two decimals as
        // 3.35m.
        Assert.Contains("Location=11ft / 3.35m", Rows(page));
    });

    private static async Task<WarpedGridControl> Grid(MainView view)
    {
        // Cells are added to the grid only after the page appears, so this waits for a grid with
        // children. Single then requires exactly one grid in the view.
        await AppHarness.Until(() => view.GetVisualDescendants().OfType<WarpedGridControl>().Any(g => g.Children.Count > 0));
        return view.GetVisualDescendants().OfType<WarpedGridControl>().Single();
    }

    [Fact]
    public Task AlarmZonesShowTheDeviceMasksAndWriteThemBack() => Run(45, async (view, main) =>
    {
        var page = await Open<AlarmZonesViewModel>(main);
        Assert.Equal("tcp://127.0.0.45:10009", page.VideoAddress);
        var grid = await Grid(view);
        // A cell with both masks shows a band of each colour across its width.
        var both = grid.Children.OfType<Avalonia.Controls.Shapes.Path>().Select(p => p.Fill).OfType<Avalonia.Media.LinearGradientBrush>().First();
        // Relative end-point units make the colour bands stretch with each cell's width.
        Assert.Equal(Avalonia.RelativeUnit.Relative, both.EndPoint.Unit);

        Assert.True(await AppHarness.Next(main));
        var alarm = Data(main).AlarmMask;
        var preAlarm = Data(main).PreAlarmMask;
        // With FillMasks, row 220 lies in both filled bands and row 130 only in the pre-alarm
        // band, so these four checks show both masks came back from the device unchanged.
        Assert.True(alarm[160, 220]);
        Assert.False(alarm[160, 130]);
        Assert.True(preAlarm[160, 130]);
        Assert.True(preAlarm[160, 220]);
    }, FillMasks);

    [Fact]
    public Task AlarmZonesTakeAPreAlarmMaskImportedInAlarmMode() => Run(49, async (view, main) =>
    {
        await Open<AlarmZonesViewModel>(main);
        var grid = await Grid(view);
        grid.Alarm = true;
        // Alarm mode paints only the bottom cells; the imported pre-alarm mask reaches the others too.
        await grid.ImportPreAlarmMaskCommand.Execute(new bool[Model.AlarmMaskWidth, Model.AlarmMaskHeight]);

        Assert.True(await AppHarness.Next(main));
        Assert.False(Data(main).PreAlarmMask[160, 130]);
        Assert.True(Data(main).AlarmMask[160, 220]);
    }, FillMasks);

    /// <summary>Alarm on the rows of the bottom cells, pre-alarm on those of the middle and bottom ones.</summary>
    private static void FillMasks(Device device)
    {
        // Offsets count 40 bytes to a row: the alarm fill starts at byte 8000 and covers rows 200
        // to 239, and the pre-alarm fill starts at byte 4000 and covers rows 100 to 239.
        Array.Fill(device.AlarmMask, (byte)0xFF, 200 * 40, 40 * 40);
        Array.Fill(device.PreAlarmMask, (byte)0xFF, 100 * 40, 140 * 40);
    }

    [Fact]
    public Task RelayConfigurationWritesTheTriggersAndContact() => Run(46, async (_, main) =>
    {
        var page = await Open<RelayConfigurationViewModel>(main);
        // All four options start off, as the device reports them, so every flag set below is one
        // the page wrote.
        Assert.False(page.Alarm || page.PreAlarm || page.Supervision || page.NormallyOpen);

        page.PreAlarm = page.Supervision = page.NormallyOpen = true;
        Assert.True(await main.NavigateNextCommand.Execute());
        Assert.Equal(RelayConfigurations.PreAlarm | RelayConfigurations.Supervision | RelayConfigurations.NormallyOpen,
            Data(main).RelayConfigurations);
        Assert.Equal(["Relay=PreAlarm,Supervision,NormallyOpen"], Rows(page));
    });

    [Fact]
    public Task OperationModeWritesStandaloneWithAccessoryPower() => Run(47, async (_, main) =>
    {
        var page = await Open<OperationModeViewModel>(main);
        Assert.True(page.OperationModeCascade);

        // Choosing Standalone clears the Cascade default, and both power functions are combined
        // into one PowerMode flags value.
        page.OperationModeStandalone = page.PowerModeAccessory = page.PowerModeAlarm = true;
        page.PowerDurationText = "45";
        Assert.True(await main.NavigateNextCommand.Execute());
        Assert.Equal(OperationMode.Standalone, Data(main).OperationMode);
        Assert.Equal(PowerMode.Accessory | PowerMode.Alarm, Data(main).PowerMode);
        Assert.Equal(45, Data(main).AccessoryPowerDuration);
        // The power functions and the activation time become separate results of a single summary
        // row, joined by commas.
        Assert.Contains("Port B Function=Accessory Control,Alarm,Activation Time: 45 seconds", Rows(page));
    });

    [Fact]
    public Task PagesRefuseNextOnInputTheyCheck() => Run(48, async (_, main) =>
    {
        var networking = await Open<NetworkingViewModel>(main);
        networking.IpAddress = "127.0";
        networking.Gateway = "";
        // The error texts are waited for before Next is tried. Once the gateway error shows, the
        // address error can be read at once.
        await AppHarness.Until(() => networking.GatewayError == Resources.ErrorRequired);
        Assert.Equal(Resources.ErrorInvalidIpAddress, networking.IpAddressError);
        Assert.False(await networking.NavigateNextCommand.Execute());
        // Refused input never reaches the data: the address is still the one loaded from device
        // 48.
        Assert.Equal(IPAddress.Parse("127.0.0.48"), Data(main).IpAddress);

        var password = await Open<DevicePasswordViewModel>(main);
        password.Password = "changed";
        await AppHarness.Until(() => password.ConfirmPasswordError == Resources.ErrorPasswordNoMatch);
        Assert.False(await password.NavigateNextCommand.Execute());
        password.Password = password.ConfirmPassword = "";
        await AppHarness.Until(() => password.PasswordError == Resources.ErrorRequired);
        // 65 characters gives ErrorInvalid, not ErrorRequired, so length is checked separately
        // from emptiness.
        password.Password = password.ConfirmPassword = new string('x', 65);
        await AppHarness.Until(() => password.PasswordError == Resources.ErrorInvalid);
        Assert.False(await password.NavigateNextCommand.Execute());
        Assert.Equal("secret", Data(main).Password);

        var position = await Open<InstallationPositionViewModel>(main);
        position.InstallationTiltText = "22°";
        await AppHarness.Until(() => position.InstallationTiltErrorText == Resources.ErrorInvalidNumber);
        Assert.False(await position.NavigateNextCommand.Execute());

        var operation = await Open<OperationModeViewModel>(main);
        operation.PowerDurationText = "30";
        // The duration is written to the data as soon as the text changes, with no Next. The
        // out-of-range texts "-1" and "40000" leave the earlier 30 in place.
        Assert.Equal(30, Data(main).AccessoryPowerDuration);
        operation.PowerDurationText = "-1";
        operation.PowerDurationText = "40000";
        Assert.Equal(30, Data(main).AccessoryPowerDuration);
    });
}
