/*
 * Static counterparts of the logging extensions, for code that has no source object. Each method
 * logs with a null source through Logger.TryGet, and the area defaults to the caller's member
 * name. Close detaches and disposes the custom sink, and LogToCustom calls it before installing a
 * new one.
 */
using Avalonia.Logging;
using System;
using System.Runtime.CompilerServices;

namespace MultiSensorSetupWizard;

public static class CustomLogging
{
    /// <summary>
    /// A null from TryGet means the level is disabled for this area, and the message is dropped.
    /// </summary>
    public static void Log(LogEventLevel level, string message, [CallerMemberName] string area = "")
    {
        Logger.TryGet(level, area)?.Log(null, message);
    }

    public static void LogAlways(string message, [CallerMemberName] string area = "")
    {
        Log((LogEventLevel)6, message, area);
    }

    public static void LogFatal(string message, [CallerMemberName] string area = "")
    {
        Log(LogEventLevel.Fatal, message, area);
    }

    public static void LogError(string message, [CallerMemberName] string area = "")
    {
        Log(LogEventLevel.Error, message, area);
    }
    public static void LogError(Exception exception, [CallerMemberName] string area = "")
    {
        Log(LogEventLevel.Error, $"{exception}", area);
    }

    public static void LogWarn(string message, [CallerMemberName] string area = "")
    {
        Log(LogEventLevel.Warning, message, area);
    }

    public static void LogInfo(string message, [CallerMemberName] string area = "")
    {
        Log(LogEventLevel.Information, message, area);
    }
    public static void LogDebug(string message, [CallerMemberName] string area = "")
    {
        Log(LogEventLevel.Debug, message, area);
    }

    public static void LogVerbose(string message, [CallerMemberName] string area = "")
    {
        Log(LogEventLevel.Verbose, message, area);
    }

    public static void Close()
    {
        // The sink is cleared and its file closed only when it is this app's sink, which leaves any
        // other sink alone.
        if (Logger.Sink is CustomLogSink sink)
        {
            // The sink is cleared before it is disposed, so later log calls find no sink rather
            // than a disposed one.
            Logger.Sink = null;
            sink.Dispose();
        }
    }
}
