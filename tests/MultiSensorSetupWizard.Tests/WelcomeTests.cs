/*
 * Tests the Welcome page against the device list the program really stores: SaveDevices and
 * SavedNames go through IOImplementation, so what they write is what the app loads when
 * AppHarness.Run starts it. Dialogs are answered by handlers registered on the page's
 * interactions, which set fields and run the dialog's own commands. The tests cover listing,
 * adding, renaming and deleting devices, configuring with or without an address, the close prompt
 * and the name and password rules.
 */
using System.Net;
using System.Reactive.Linq;
using MultiSensorDevice;
using MultiSensorSetupWizard.Assets;
using MultiSensorSetupWizard.Models;
using MultiSensorSetupWizard.Services;
using MultiSensorSetupWizard.ViewModels;

namespace MultiSensorSetupWizard.Tests;

[Collection("App")]
public class WelcomeTests
{
    /// <summary>
    /// xUnit builds the class once per test, so Clear runs before each test.
    /// </summary>
    public WelcomeTests() => AppHarness.Clear();

    /// <summary>Saves devices to the device list the way the program keeps it.</summary>
    private static void SaveDevices(params (string Name, string? Ip, int Instance)[] devices)
    {
        var list = new DeviceConfigurationsService(new IOImplementation());
        foreach (var (name, ip, instance) in devices)
        {
            var device = list.AddConfiguration();
            device.Name = name;
            device.IpAddress = ip == null ? null! : IPAddress.Parse(ip);
            device.NetworkManagerInstance = instance;
            // The node equals the instance, so instance 1 gets the endpoint MS1-1.
            device.NetworkManagerNode = instance;
            device.RtspEndpoint = $"MS{instance}-{instance}";
        }

        list.Save();
    }

    /// <summary>
    /// A fresh service reloads the list from storage, so the check sees what was saved, not what
    /// the page holds in memory.
    /// </summary>
    private static IEnumerable<string> SavedNames() => new DeviceConfigurationsService(new IOImplementation()).Select(d => d.Name);

    [Fact]
    public async Task ListsSavedDevicesWithTheNetworkManagerWarning()
    {
        // With nothing saved the page reports no devices, and Network Manager as not installed.
        await AppHarness.Run(async (_, main) =>
        {
            var welcome = AppHarness.Page<WelcomeViewModel>(main);
            Assert.True(welcome.NoConfiguredDevices);
            Assert.Equal(NetworkManagerInstallationStatus.NotInstalled, welcome.NetworkManagerInstallationStatus);
            await Task.CompletedTask;
        });

        SaveDevices(("Gate", "127.0.0.5", 1));
        await AppHarness.Run(async (_, main) =>
        {
            var welcome = AppHarness.Page<WelcomeViewModel>(main);
            var device = Assert.Single(welcome.ConfiguredDevices);
            // The list shows the endpoint with a leading slash.
            Assert.Equal(("Gate", "127.0.0.5", "/MS1-1"), (device.Name, device.Address, device.Endpoint));
            Assert.False(welcome.NoConfiguredDevices);
            await Task.CompletedTask;
        });
    }

    [Fact]
    public Task AddMovesOnToDiscoveryWithTheNewDevice() => AppHarness.Run(async (_, main) =>
    {
        var discovery = await AppHarness.AddDevice(main);

        Assert.Same(discovery, main.CurrentPage);
        Assert.Equal(("Gate", ConnectMode.NewDevice, true), (main.Model.DeviceConfiguration!.Name, main.Model.ConnectMode, discovery.ShowDiscovery));
    });

    [Fact]
    public async Task RenameAndDeleteAreSavedAndTheListReloads()
    {
        SaveDevices(("Gate", "127.0.0.5", 1), ("Door", "127.0.0.6", 2));
        await AppHarness.Run(async (_, main) =>
        {
            var welcome = AppHarness.Page<WelcomeViewModel>(main);
            // The handler fills in the new name and returns the dialog's rename result as the
            // interaction's output.
            welcome.RenameDeviceInteraction.RegisterHandler(async ctx =>
            {
                ctx.Input.NewName = "Fence";
                ctx.SetOutput((await ctx.Input.RenameCommand.Execute())!);
            });
            welcome.DeleteDeviceInteraction.RegisterHandler(async ctx => ctx.SetOutput(await ctx.Input.ConfirmCommand.Execute()));

            // The renamed device keeps its place in the list, and the change is saved straight
            // away.
            await welcome.RenameDeviceCommand.Execute(welcome.ConfiguredDevices[0]);
            Assert.Equal(["Fence", "Door"], welcome.ConfiguredDevices.Select(d => d.Name));
            Assert.Equal(["Fence", "Door"], SavedNames());

            await welcome.DeleteDeviceCommand.Execute(welcome.ConfiguredDevices[1]);
            Assert.Equal(["Fence"], welcome.ConfiguredDevices.Select(d => d.Name));
            Assert.Equal(["Fence"], SavedNames());
        });
    }

    [Fact]
    public async Task ConfigureConnectsToADeviceWithAnAddressAndTreatsOneWithoutAsNew()
    {
        using var device = new Device(new DeviceOptions { Address = IPAddress.Parse("127.0.0.10"), Password = "secret", Description = "MULTISENSOR00A010" });
        device.Start();
        // Gate has an address and connects. Spare has none, which the second run shows is handled
        // as a new device.
        SaveDevices(("Gate", "127.0.0.10", 0), ("Spare", null, 0));

        await AppHarness.Run(async (_, main) =>
        {
            var welcome = AppHarness.Page<WelcomeViewModel>(main);
            welcome.ConfigureDeviceInteraction.RegisterHandler(async ctx =>
            {
                ctx.Input.Password = "secret";
                ctx.SetOutput((await ctx.Input.ConfigureCommand.Execute())!);
            });

            await welcome.ConfigureDeviceCommand.Execute(welcome.ConfiguredDevices[0]);

            // After the password is accepted, the connection ends on the Firmware page. The name
            // and the MdnsName both come from the device's description.
            await AppHarness.Until(() => main.CurrentPage is FirmwareViewModel);
            Assert.Equal("MULTISENSOR00A010", main.Model.ConfigurationData.Name);
            Assert.Equal("MULTISENSOR00A010", main.Model.DeviceConfiguration!.MdnsName);
            Assert.Equal(ConnectMode.ExistingDevice, main.Model.ConnectMode);
        });

        // This run registers no ConfigureDeviceInteraction handler. It opens Spare, expects
        // Discovery with no connection info, and switches to ConnectMode.NewDevice.
        await AppHarness.Run(async (_, main) =>
        {
            var welcome = AppHarness.Page<WelcomeViewModel>(main);
            await welcome.ConfigureDeviceCommand.Execute(welcome.ConfiguredDevices[1]);

            await AppHarness.Until(() => main.CurrentPage is DiscoveryViewModel);
            Assert.Equal(ConnectMode.NewDevice, main.Model.ConnectMode);
            Assert.Null(main.Model.ConnectionInfo);
        });
    }

    [Fact]
    public Task ClosingAsksWhetherToLeaveTheDeviceOrTheProgram() => AppHarness.Run(async (view, main) =>
    {
        bool? answer = null;
        main.ExitConfigurationInteraction.RegisterHandler(async ctx =>
            ctx.SetOutput(await (answer == null ? ctx.Input.CancelCommand : ctx.Input.ExitCommand).Execute()));
        await AppHarness.AddDevice(main);

        // A cancelled close keeps both the page and the window. The 200 ms delay gives the close
        // time to be handled before the checks.
        view.Close();
        await Task.Delay(200);
        Assert.IsType<DiscoveryViewModel>(main.CurrentPage);
        Assert.True(view.IsVisible);

        answer = true;
        // Confirming leaves the device and returns to Welcome with no device selected, with the
        // window still open. Only the next Close, from Welcome, hides it.
        view.Close();
        await AppHarness.Until(() => main.CurrentPage is WelcomeViewModel && main.Model.DeviceConfiguration == null);
        Assert.True(view.IsVisible);

        view.Close();
        await AppHarness.Until(() => !view.IsVisible);
    });

    [Fact]
    public async Task NameAndPasswordRules()
    {
        SaveDevices(("Gate", "127.0.0.5", 1));
        await AppHarness.Run(async (_, main) =>
        {
            var welcome = AppHarness.Page<WelcomeViewModel>(main);
            // Each entry is (label, whether the command could run, error text), recorded inside
            // the dialog handlers.
            var checks = new List<(string, bool, string)>();
            welcome.AddDeviceInteraction.RegisterHandler(async ctx =>
            {
                foreach (var name in new[] { "", "Gate", "Door" })
                {
                    ctx.Input.NewName = name;
                    // FirstAsync reads the command's CanExecute value at the moment the name is
                    // set.
                    checks.Add(("add " + name, await ctx.Input.AddCommand.CanExecute.FirstAsync(), ctx.Input.NewNameError));
                }
                ctx.SetOutput(null);
            });
            welcome.RenameDeviceInteraction.RegisterHandler(async ctx =>
            {
                foreach (var name in new[] { "Gate", "Door" })
                {
                    ctx.Input.NewName = name;
                    checks.Add(("rename " + name, await ctx.Input.RenameCommand.CanExecute.FirstAsync(), ctx.Input.NewNameError));
                }
                ctx.SetOutput(null!);
            });
            welcome.ConfigureDeviceInteraction.RegisterHandler(async ctx =>
            {
                checks.Add(("warning", ctx.Input.WarningText != "", ""));
                foreach (var password in new[] { "", new string('x', 65), "secret" })
                {
                    ctx.Input.Password = password;
                    checks.Add(("password " + password.Length, await ctx.Input.ConfigureCommand.CanExecute.FirstAsync(), ctx.Input.PasswordError));
                }
                ctx.SetOutput(null!);
            });

            await welcome.AddDeviceCommand.Execute();
            await welcome.RenameDeviceCommand.Execute(welcome.ConfiguredDevices[0]);
            await welcome.ConfigureDeviceCommand.Execute(welcome.ConfiguredDevices[0]);

            // An empty name blocks the command but shows no error text. "Gate" as a new name gives
            // ErrorDuplicateName, but as a rename of Gate itself it only blocks the command. A
            // blank or 65-character password blocks Configure, and only the long one shows
            // ErrorInvalid.
            Assert.Equal(new[]
            {
                ("add ", false, ""), ("add Gate", false, Resources.ErrorDuplicateName), ("add Door", true, ""),
                ("rename Gate", false, ""), ("rename Door", true, ""),
                ("warning", true, ""), ("password 0", false, ""), ("password 65", false, Resources.ErrorInvalid), ("password 6", true, ""),
            }, checks);
            Assert.IsType<WelcomeViewModel>(main.CurrentPage);
        });
    }
}
