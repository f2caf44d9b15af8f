/*
 * Sets up the application when the framework finishes initializing. It logs the version and hooks
 * startup and exit logging, then registers services and builds the provider. It then configures
 * GStreamer from the provider's IConfiguration and shows the main window bound to a resolved
 * MainViewModel. Handlers for AppDomain, task-scheduler and ReactiveUI exceptions are attached in
 * the constructor, so failures during XAML loading and startup are already logged. The GStreamer
 * environment is kept in a field and released in Dispose.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Reactive;
using Avalonia.Themes.Fluent;
using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using MultiSensorSetupWizard.Services;
using MultiSensorSetupWizard.Communication;
using MultiSensorSetupWizard.ViewModels;
using MultiSensorSetupWizard.Views;
using ReactiveUI;
using System.Reflection;
using System.Threading.Tasks;
using Bellarel.GStreamer.App;
using Microsoft.Extensions.Configuration;
using MultiSensorSetupWizard.Firmware;

namespace MultiSensorSetupWizard;

public class App : Application, IDisposable
{
    private GStreamerAppEnv? _gstreamerEnvironment;

    public App()
    {
        // Attached here rather than at framework start, so exceptions thrown while loading XAML or
        // building services are logged too.
        AttachExceptionHandlers();
    }

    public void Dispose()
    {
        // Null-conditional because Dispose can run before OnFrameworkInitializationCompleted has
        // created the environment.
        _gstreamerEnvironment?.Dispose();
        GC.SuppressFinalize(this);
    }

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        LogVersion();

        // Startup and exit events exist only on controlled lifetimes; under other lifetimes these
        // two log lines are never written.
        if (ApplicationLifetime is IControlledApplicationLifetime lifetime)
        {
            lifetime.Startup += LogStartup;
            lifetime.Exit += LogExit;
        }

        var container = new ServiceCollection();
        RegisterServices(container);

        // The provider is kept only in this local, so services are resolved here and not stored on
        // the app.
        var provider = container.BuildServiceProvider();
        // Runs before MainViewModel is resolved, so the GStreamer environment exists by the time
        // the view models are created.
        ConfigureGStreamer(provider.GetRequiredService<IConfiguration>());

        // Under a non-desktop lifetime no main window is assigned.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = new MainView
            {
                DataContext = provider.GetRequiredService<MainViewModel>()
            };
        }

        base.OnFrameworkInitializationCompleted();
    }

    private static void RegisterServices(ServiceCollection container)
    {
        // Every consumer of IConfiguration receives this same Configuration.Instance object.
        container.AddSingleton<IConfiguration>(Configuration.Instance);

        container.AddTransient<IMultiSensorConfigurationService, MultiSensorConfigurationService>();
        // The same class serves two interfaces, but both are transient, so each resolution creates
        // its own instance and the two interfaces never share one object.
        container.AddTransient<IMultiSensorFirmwareService, MultiSensorConfigurationService>();
        container.AddTransient<IOWrapper, IOImplementation>();
        container.AddTransient<INetworkManagerConfigurationService, NetworkManagerConfigurationService>();
        container.AddTransient<IMultiSensorRtspServerService, MultiSensorRtspServerService>();
        container.AddTransient<IServiceStatusService, ServiceStatusService>();
        container.AddTransient<IDiscoveryService, DiscoveryService>();

        container.AddTransient<IFirmwareManagerService, FirmwareManager>();

        // Unlike the transient services above, one instance is shared by every consumer, so any
        // state it holds is common to all view models.
        container.AddSingleton<IDeviceConfigurationsService, DeviceConfigurationsService>();

        // Transient view models mean each resolution builds a new instance with new dependencies.
        container.AddTransient<MainViewModel>();
        container.AddTransient<WelcomeViewModel>();
        container.AddTransient<DiscoveryViewModel>();
        container.AddTransient<FirmwareViewModel>();
        container.AddTransient<NetworkingViewModel>();
        container.AddTransient<DevicePasswordViewModel>();
        container.AddTransient<InstallationTypeViewModel>();
        container.AddTransient<InstallationPositionViewModel>();
        container.AddTransient<AlarmZonesViewModel>();
        container.AddTransient<RelayConfigurationViewModel>();
        container.AddTransient<OperationModeViewModel>();
        container.AddTransient<ReviewViewModel>();
        container.AddTransient<FinishViewModel>();
    }

    private void ConfigureGStreamer(IConfiguration configuration)
    {
        var gstreamerSettings = Configuration.GetGStreamerConfiguration(configuration);

        // Passing a CustomLogger with area "gstreamer" routes GStreamer's ILogger output into the
        // app's own log under that area.
        _gstreamerEnvironment = new GStreamerAppEnv(
            new CustomLogger(this, "gstreamer"),
            gstreamerSettings.GStreamerPath,
            gstreamerSettings.PluginsPath,
            gstreamerSettings.RegistryPath);

        // An unset variable interpolates as an empty string, so the line still appears with
        // nothing after the equals sign.
        this.LogDebug($"GST_DEBUG = {Environment.GetEnvironmentVariable("GST_DEBUG")}");
        this.LogDebug($"GST_DEBUG_FILE = {Environment.GetEnvironmentVariable("GST_DEBUG_FILE")}");
        this.LogDebug($"GStreamer Path = {gstreamerSettings.GStreamerPath}");
        this.LogDebug($"GStreamer Plugin Path = {gstreamerSettings.PluginsPath}");
        this.LogDebug($"GStreamer Registry Path = {gstreamerSettings.RegistryPath}");
    }

    private void LogExit(object? sender, ControlledApplicationLifetimeExitEventArgs e)
    {
        this.LogInfo($"App gracefully exited ({e.ApplicationExitCode})");
    }

    private void LogStartup(object? sender, ControlledApplicationLifetimeStartupEventArgs e)
    {
        this.LogInfo($"App started with args: {String.Join(", ", e.Args)}");
    }

    private void LogVersion()
    {
        // Failures reading assembly metadata are logged as errors and do not stop startup.
        try
        {
            var assembly = typeof(App).Assembly;

            var productAttribute = GetAssemblyAttribute<AssemblyProductAttribute>(assembly);
            var productName = productAttribute != null ? productAttribute.Product : "unknown";

            var fileVersionAttribute = GetAssemblyAttribute<AssemblyFileVersionAttribute>(assembly);
            var version = fileVersionAttribute != null ? fileVersionAttribute.Version : "unknown";

            // For product P, assembly name A and file version V the line reads "P (A V)"; a
            // missing attribute shows "unknown" in its place.
            this.LogAlways($"{productName} ({assembly.GetName().Name} {version})");
        }
        catch (Exception ex)
        {
            this.LogError($"{ex}");
        }
    }

    private static T? GetAssemblyAttribute<T>(Assembly assembly) where T : Attribute
    {
        var attributes = assembly.GetCustomAttributes(typeof(T), false);
        // Returns null when the attribute is absent; otherwise the first instance of T is taken.
        if (attributes == null || attributes.Length == 0)
        {
            return default;
        }

        return attributes.OfType<T>().FirstOrDefault();
    }

    private void AttachExceptionHandlers()
    {
        AppDomain.CurrentDomain.UnhandledException += UnhandledException;
        TaskScheduler.UnobservedTaskException += UnobservedTaskException;
        // Errors that ReactiveUI would send to its default handler are passed to
        // UnhandledObservableException and logged.
        RxApp.DefaultExceptionHandler = new AnonymousObserver<Exception>(UnhandledObservableException);
    }
    private void UnhandledException(object? sender, UnhandledExceptionEventArgs e)
    {
        // The level is Fatal when the runtime is terminating and Error otherwise.
        this.Log(e.IsTerminating ? Avalonia.Logging.LogEventLevel.Fatal : Avalonia.Logging.LogEventLevel.Error, $"Unhandled Exception: {e.ExceptionObject}");
    }

    private void UnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
    {
        this.LogError($"Unobserved Task Exception: {e.Exception}");
    }
    private void UnhandledObservableException(Exception ex)
    {
        this.LogError($"Unhandled Observable Exception: {ex}");
    }
}
