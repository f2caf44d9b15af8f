using Avalonia;
using Avalonia.ReactiveUI;

namespace MultiSensorSetupWizard;

/// <summary>
/// Program entry point
/// </summary>
internal sealed class Program
{
	/// <summary>
	/// Main entry point for the app. Unhandled exceptions are logged as fatal.
	/// </summary>
	[STAThread]
	public static void Main(string[] args)
	{
		try
		{
			BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
		}
		catch (Exception ex)
		{
			// Exceptions from the app are logged instead of rethrown, so the process exits
			// normally after a crash.
			CustomLogging.LogFatal($"Unhandled Exception: {ex}", nameof(Main));
		}
		finally
		{
			// Runs on both normal and failed exit so the log is closed.
			CustomLogging.Close();
		}
	}

	/// <summary>
	/// Avalonia entry point, configured with the custom log sink.
	/// </summary>
	public static AppBuilder BuildAvaloniaApp()
	{
		return AppBuilder.Configure<App>()
			.UsePlatformDetect()
			.WithInterFont()
			.LogToCustom()
			.UseReactiveUI();
	}
}
