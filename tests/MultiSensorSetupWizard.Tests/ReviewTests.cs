/*
 * Takes the app from Welcome through every page to Review and applies the configuration to a
 * Device on a loopback address. It then checks the device, the saved device list and the Finish
 * page. ToReview fills in only the Networking and password pages and accepts what the other pages
 * offer. Each test clears the device list and the Network 1 folder first, so the saved list holds
 * only what that test's Apply wrote.
 */
using System.Net;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using MultiSensorDevice;
using MultiSensorSetupWizard.Assets;
using MultiSensorSetupWizard.Models;
using MultiSensorSetupWizard.Services;
using MultiSensorSetupWizard.ViewModels;

namespace MultiSensorSetupWizard.Tests;

[Collection("App")]
public class ReviewTests
{
    public ReviewTests() => AppHarness.Clear();

    private static Device StartDevice(string address)
    {
        var device = new Device(new DeviceOptions
        {
            Address = IPAddress.Parse(address), Password = "secret", Description = "MULTISENSOR00B" + address[^3..].Replace(".", "0"),
            RestartTime = TimeSpan.FromMilliseconds(500),
        });
        device.Start();
        return device;
    }

    /// <summary>Adds a device on the Welcome page, connects on the Discovery page and goes on with Next to the Review page.</summary>
    private static async Task ToReview(MainViewModel main, string host, string? newAddress = null, string? newPassword = null, bool useDhcp = false)
    {
        var discovery = await AppHarness.AddDevice(main);
        (discovery.Host, discovery.Port, discovery.Password) = (host, "10013", "secret");

        while (main.CurrentPage is not ReviewViewModel)
        {
            if (main.CurrentPage is NetworkingViewModel networking)
            {
                networking.IpAddress = newAddress ?? networking.IpAddress;
                networking.UseDhcp = useDhcp;
            }
            if (main.CurrentPage is DevicePasswordViewModel password && newPassword != null)
            {
                (password.Password, password.ConfirmPassword) = (newPassword, newPassword);
            }

            // The next page's activation is subscribed to before Next is sent, so an activation
            // during Next is not missed. This relies on Pages being in navigation order.
            var next = main.Pages[main.Pages.IndexOf(main.CurrentPage) + 1].Activator.Activated.FirstAsync().ToTask();
            // On failure the message names the page and its error text.
            Assert.True(await AppHarness.Next(main), main.CurrentPage.PageName + main.CurrentPage.ErrorText);
            await next;
        }
    }

    [Fact]
    public async Task ApplyConfiguresTheDeviceAndSavesTheDeviceList()
    {
        using var device = StartDevice("127.0.0.12");
        await AppHarness.Run(async (view, main) =>
        {
            await ToReview(main, "127.0.0.12", newAddress: "127.0.0.13", newPassword: "changed");
            var review = (ReviewViewModel)main.CurrentPage;
            // The summary already shows the new address typed on the Networking page.
            Assert.Contains(review.SummaryCollection, row => row.Results!.Contains("127.0.0.13"));
            var mask = new bool[Model.AlarmMaskWidth, Model.AlarmMaskHeight];
            mask[8, 1] = true;
            // Both masks get cell [8, 1], which packs into byte 41 as 0x80, the value the device
            // is checked for after Apply.
            main.Model.ConfigurationData.AlarmMask = main.Model.ConfigurationData.PreAlarmMask = mask;

            Assert.True(await AppHarness.Next(main), review.ErrorText);

            // Apply sets the new password and address on the device and restarts it once.
            Assert.Equal(("changed", IPAddress.Parse("127.0.0.13"), 1), (device.Password, device.Address, device.Restarts));
            Assert.Equal((0x80, 0x80), (device.AlarmMask[41], device.PreAlarmMask[41]));
            // Reading the list through a new service instance shows what Apply wrote to the file;
            // Gate is the name AddDevice typed as " Gate ", trimmed.
            var saved = Assert.Single(new DeviceConfigurationsService(new IOImplementation()));
            Assert.Equal(("Gate", "127.0.0.13", "0050C200000C", "MULTISENSOR00B012", 1, 1, "MS1-1"),
                (saved.Name, saved.IpAddress.ToString(), saved.MacAddress.ToString(), saved.MdnsName,
                 saved.NetworkManagerInstance, saved.NetworkManagerNode, saved.RtspEndpoint));

            var finish = Assert.IsType<FinishViewModel>(main.CurrentPage);
            // Finish fills RtspAddress after it is shown, so the test waits for it before reading
            // the page.
            await AppHarness.Until(() => finish.RtspAddress != "");
            Assert.True(finish.ConfigurationSuccess);
            Assert.Equal(("Network Manager 1", ServiceStatus.Unknown, ServiceStatus.Unknown, "rtsp://127.0.0.1:7444/MS1-1"),
                (finish.NetworkManagerServiceName, finish.NetworkManagerStatus, finish.MultiSensorRtspServerStatus, finish.RtspAddress));
            await finish.CopyToClipboardCommand.Execute(finish.RtspAddress);
            // The headless platform's clipboard must hand back the text that was copied.
            Assert.Equal(finish.RtspAddress, await view.Clipboard!.GetTextAsync());

            // Waits out the navigation debounce before Finish, as AppHarness.Next does before
            // Next.
            await Task.Delay(300);
            Assert.True(await main.NavigateFinishCommand.Execute());
            var welcome = Assert.IsType<WelcomeViewModel>(main.CurrentPage);
            await AppHarness.Until(() => welcome.ConfiguredDevices.Count == 1);
            Assert.Equal("127.0.0.13", welcome.ConfiguredDevices[0].Address);
        });
    }

    [Fact]
    public async Task ApplyWithDhcpSwitchedOnFindsTheDeviceByItsVideoAnnouncement()
    {
        using var device = StartDevice("127.0.0.16");
        await AppHarness.Run(async (_, main) =>
        {
            // DHCP is switched on and the address is left as the page shows it.
            await ToReview(main, "127.0.0.16", useDhcp: true);
            var started = DateTime.UtcNow;

            Assert.True(await AppHarness.Next(main));

            // Apply must return within 30 seconds even though the device no longer has a fixed
            // address.
            Assert.InRange(DateTime.UtcNow - started, TimeSpan.Zero, TimeSpan.FromSeconds(30));
            // The DisableDhcp bit must be clear in the configuration the device now holds.
            Assert.Equal(0, device.Configuration.sNetConf.nBitField & (int)NetworkConfigurations.DisableDhcp);
            Assert.Equal("127.0.0.16", main.Model.DeviceConfiguration!.IpAddress.ToString());
        });
    }

    [Fact]
    public async Task ApplyKeepsADeviceListThatCouldNotBeReadAndReportsTheFailure()
    {
        using var device = StartDevice("127.0.0.17");
        // The JSON is cut off partway, so the list cannot be read.
        const string broken = "{ \"multisensors\": [ { \"name\": \"Door\" ";
        Directory.CreateDirectory(Path.GetDirectoryName(AppHarness.DeviceList)!);
        File.WriteAllText(AppHarness.DeviceList, broken);
        try
        {
            await AppHarness.Run(async (_, main) =>
            {
                await ToReview(main, "127.0.0.17");
                Assert.True(await AppHarness.Next(main));

                var finish = Assert.IsType<FinishViewModel>(main.CurrentPage);
                await AppHarness.Until(() => finish.RtspAddress != "");
                Assert.False(finish.ConfigurationSuccess);
                // Apply still goes on to Finish, but Finish reports the failure, and the
                // unreadable file stays exactly as written.
                Assert.Equal(broken, File.ReadAllText(AppHarness.DeviceList));
            });
        }
        finally
        {
            // Removes the broken file so that later tests start without it.
            AppHarness.Clear();
        }
    }

    [Fact]
    public async Task ApplyFailuresKeepTheReviewPage()
    {
        var device = StartDevice("127.0.0.15");
        await AppHarness.Run(async (_, main) =>
        {
            await ToReview(main, "127.0.0.15");
            var review = (ReviewViewModel)main.CurrentPage;
            // Changing the password through a separate service, outside the page, makes Apply's
            // login fail.
            new MultiSensorSetupWizard.Communication.MultiSensorConfigurationService()
                .ChangePassword(main.Model.ConnectionInfo!, "someone else's");

            Assert.False(await AppHarness.Next(main));
            Assert.Equal(Resources.ErrorAuthenticationFailed, review.ErrorText);

            // With the device gone, the failure becomes a failed update rather than a failed
            // login.
            device.Dispose();
            Assert.False(await AppHarness.Next(main));
            Assert.Equal(Resources.ErrorUpdateMultiSensorFailed, review.ErrorText);
            Assert.Same(review, main.CurrentPage);
            // Neither failure saved anything to the device list.
            Assert.Empty(new DeviceConfigurationsService(new IOImplementation()));
        });
    }
}
