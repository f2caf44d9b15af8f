/*
 * Adapts Microsoft.Extensions.Logging's ILogger onto the app's own log extensions, so a library
 * that expects ILogger, such as the GStreamer environment, writes into the same sink. Each ILogger
 * level maps to one Avalonia LogEventLevel, both when checking IsEnabled and when writing, and
 * every message uses the area given at construction.
 */
using Avalonia.Logging;
using System;
using Microsoft.Extensions.Logging;

namespace MultiSensorSetupWizard;

public class CustomLogger : ILogger
{
    /// <summary>
    /// The source object is passed to each log call, and the area tags every message from this
    /// logger.
    /// </summary>
    private object _source;
    private string _area;

    public CustomLogger(object source, string area)
    {
        _source = source;
        _area = area;
    }

    public IDisposable BeginScope<TState>(TState state)
    {
        return null;
    }

    public bool IsEnabled(LogLevel logLevel)
    {
        // Critical maps to Fatal and Trace maps to Verbose; any other value, None included,
        // reports disabled.
        return logLevel switch
        {
            LogLevel.Critical => Logger.IsEnabled(LogEventLevel.Fatal, _area),
            LogLevel.Error => Logger.IsEnabled(LogEventLevel.Error, _area),
            LogLevel.Warning => Logger.IsEnabled(LogEventLevel.Warning, _area),
            LogLevel.Information => Logger.IsEnabled(LogEventLevel.Information, _area),
            LogLevel.Debug => Logger.IsEnabled(LogEventLevel.Debug, _area),
            LogLevel.Trace => Logger.IsEnabled(LogEventLevel.Verbose, _area),
            _ => false,
        };
    }

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
    {
        // Newlines are trimmed from both ends, so "done\n" is logged as "done".
        var msg = formatter(state, exception).Trim('\n');
        switch (logLevel)
        {
            case LogLevel.Critical:
                _source.LogFatal(msg, _area);
                break;
            case LogLevel.Error:
                // When an exception is present, its text is logged instead of the formatted
                // message, so the message is dropped.
                if (exception != null)
                {
                    _source.LogError(exception, _area);
                }
                else
                {
                    _source.LogError(msg, _area);
                }
                break;
            case LogLevel.Warning:
                _source.LogWarn(msg, _area);
                break;
            case LogLevel.Information:
                _source.LogInfo(msg, _area);
                break;
            case LogLevel.Debug:
                _source.LogDebug(msg, _area);
                break;
            case LogLevel.Trace:
                _source.LogVerbose(msg, _area);
                break;
            // Any unmatched level, None included, is written through LogAlways.
            default:
                _source.LogAlways(msg, _area);
                break;
        }
    }
}
