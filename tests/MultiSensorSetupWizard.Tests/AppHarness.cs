using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Threading;
using Avalonia.VisualTree;
using MultiSensorSetupWizard.Services;
using MultiSensorSetupWizard.ViewModels;
using MultiSensorSetupWizard.Views;

namespace MultiSensorSetupWizard.Tests;

/// <summary>
/// The program's own app, headless, on a UI thread of its own. Each test starts it again through App,
/// which builds a new container, MainView and MainViewModel. The device list that the app writes is the real
/// one: it is moved aside for the App tests and put back after them. The Network Manager files, which it
/// writes in the tests' own folder here, are deleted.
/// </summary>
public class AppHarness : IDisposable
{
    private static readonly ClassicDesktopStyleApplicationLifetime s_lifetime = new();
    private static readonly Lazy<Task> s_setup = new(() =>
    {
        var ready = new TaskCompletionSource();
        new Thread(() =>
        {
            Program.BuildAvaloniaApp().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false })
                .SetupWithLifetime(s_lifetime);
            ready.SetResult();
            Dispatcher.UIThread.MainLoop(CancellationToken.None);
        }) { IsBackground = true }.Start();
        return ready.Task;
    });

    public static readonly string DeviceList = (string)typeof(DeviceConfigurationsService)
        .GetProperty("ConfigurationsFilePath", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
    private readonly byte[]? _savedDeviceList = File.Exists(DeviceList) ? File.ReadAllBytes(DeviceList) : null;

    public AppHarness() => Clear();

    public void Dispose()
    {
        Clear();
        if (_savedDeviceList != null)
        {
            File.WriteAllBytes(DeviceList, _savedDeviceList);
        }
    }

    public static void Clear()
    {
        if (File.Exists(DeviceList))
        {
            File.Delete(DeviceList);
        }
        if (Directory.Exists("Network 1"))
        {
            Directory.Delete("Network 1", true);
        }
    }

    /// <summary>Starts the app again as a desktop program does, shows its main window and runs the test on the UI thread.</summary>
    public static async Task Run(Func<MainView, MainViewModel, Task> test)
    {
        await s_setup.Value;
        await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            Application.Current!.OnFrameworkInitializationCompleted();
            var view = (MainView)s_lifetime.MainWindow!;
            var activated = view.ViewModel!.CurrentPage.Activator.Activated.FirstAsync().ToTask();
            view.Show();
            await activated;
            try
            {
                await test(view, view.ViewModel!);
            }
            finally
            {
                // Radio buttons of a page left open in this hidden window, or kept out of sight by the page transition,
                // would share their group with the next test's: the window lets its content go.
                view.ViewModel!.CurrentPage = view.ViewModel.Pages[0];
                await Until(() => !view.GetVisualDescendants().OfType<RadioButton>().Any());
                view.Hide();
                view.Content = null;
            }
        });
    }

    public static T Page<T>(MainViewModel main) => main.Pages.OfType<T>().Single();

    /// <summary>Welcome's Add Device, answered as the dialog would; returns the Discovery page once it is shown.</summary>
    public static async Task<DiscoveryViewModel> AddDevice(MainViewModel main)
    {
        var discovery = Page<DiscoveryViewModel>(main);
        var shown = discovery.Activator.Activated.FirstAsync().ToTask();
        var welcome = Page<WelcomeViewModel>(main);
        welcome.AddDeviceInteraction.RegisterHandler(async ctx =>
        {
            ctx.Input.NewName = " Gate ";
            ctx.SetOutput(await ctx.Input.AddCommand.Execute());
        });
        await welcome.AddDeviceCommand.Execute();
        await shown;
        return discovery;
    }

    /// <summary>Next as the button does, after the navigation debounce.</summary>
    public static async Task<bool> Next(MainViewModel main)
    {
        await Task.Delay(300);
        return await main.NavigateNextCommand.Execute();
    }

    /// <summary>Waits, letting the UI thread run, until the condition holds.</summary>
    public static async Task Until(Func<bool> condition, int seconds = 20)
    {
        for (var end = DateTime.UtcNow.AddSeconds(seconds); !condition(); await Task.Delay(50))
        {
            Assert.True(DateTime.UtcNow < end, "Timed out");
        }
    }
}

[CollectionDefinition("App")]
public class AppCollection : ICollectionFixture<AppHarness>;
