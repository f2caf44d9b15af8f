/*
 * Installs the app's custom log sink on an Avalonia AppBuilder and lets any object write log
 * entries at a chosen level. LogToCustom reads the logging configuration and falls back to
 * defaults if that fails. It then replaces any existing sink and reports the failure only once the
 * new sink is in place. Each level helper funnels into Log, which passes the source object along
 * and uses the calling member's name as the default area.
 */
using Avalonia;
using Avalonia.Logging;
using System;
using System.Runtime.CompilerServices;

namespace MultiSensorSetupWizard;

public static class LoggingExtensions
{
    public static AppBuilder LogToCustom(this AppBuilder builder)
    {
        // The default configuration is kept if reading the real one throws.
        var configuration = new Services.LoggingConfiguration();
        Exception? exception = null;
        try
        {
            configuration = Services.Configuration.GetLoggingConfiguration(Services.Configuration.Instance);
        }
        catch (Exception e)
        {
            // The exception is held rather than logged here, so it is written once the new sink
            // exists and lands in that sink.
            exception = e;
        }
        // A sink installed earlier is closed first, so its log file is not left open.
        CustomLogging.Close();
        Logger.Sink = new CustomLogSink(configuration.Path, configuration.MinimumLevel, configuration.AvaloniaMinimumLevel);
        if (exception != null)
        {
            CustomLogging.LogError($"Exception getting logging configuration: {exception}");
        }
        return builder;
    }

    /// <summary>
    /// The area defaults to the caller's member name; for example, this.LogInfo called inside
    /// LogExit logs under area "LogExit".
    /// </summary>
    public static T Log<T>(this T source, LogEventLevel level, string message, [CallerMemberName] string area = "")
    {
        // TryGet returns null when the level and area are not enabled, which drops the message;
        // returning the source allows calls to be chained.
        Logger.TryGet(level, area)?.Log(source, message);
        return source;
    }

    public static T LogAlways<T>(this T source, string message, [CallerMemberName] string area = "")
    {
        return Log(source, (LogEventLevel)6, message, area);
    }

    public static T LogFatal<T>(this T source, string message, [CallerMemberName] string area = "")
    {
        return Log(source, LogEventLevel.Fatal, message, area);
    }

    public static T LogError<T>(this T source, string message, [CallerMemberName] string area = "")
    {
        return Log(source, LogEventLevel.Error, message, area);
    }
    public static T LogError<T>(this T source, Exception exception, [CallerMemberName] string area = "")
    {
        // Interpolating the exception uses its ToString, which includes the type, the message and
        // the stack trace.
        return Log(source, LogEventLevel.Error, $"{exception}", area);
    }

    public static T LogWarn<T>(this T source, string message, [CallerMemberName] string area = "")
    {
        return Log(source, LogEventLevel.Warning, message, area);
    }

    public static T LogInfo<T>(this T source, string message, [CallerMemberName] string area = "")
    {
        return Log(source, LogEventLevel.Information, message, area);
    }

    public static T LogDebug<T>(this T source, string message, [CallerMemberName] string area = "")
    {
        return Log(source, LogEventLevel.Debug, message, area);
    }

    public static T LogVerbose<T>(this T source, string message, [CallerMemberName] string area = "")
    {
        return Log(source, LogEventLevel.Verbose, message, area);
    }
}
