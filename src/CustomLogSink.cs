using Avalonia;
using Avalonia.Logging;
using System.Globalization;
using System.Reflection;
using System.Text;
using Avalonia.Utilities;

namespace MultiSensorSetupWizard;

// log sink which writes application and Avalonia log entries to a CSV file
internal class CustomLogSink : CsvLoggingBase, ILogSink
{
	/// <summary>
	/// Avalonia's log areas contain quotes around the names.
	/// </summary>
	private readonly HashSet<string> _avaloniaLogAreas = typeof(LogArea).GetFields(
			BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
		.Where(fi => fi.IsLiteral && !fi.IsInitOnly && fi.FieldType == typeof(string))
		.Select(x => x.GetRawConstantValue()).OfType<string>().ToHashSet();

	/// <summary>
	/// Width of the longest level name that can pass either minimum level, so the Level column
	/// lines up across rows.
	/// </summary>
	private readonly int _levelMaxLength;

	/// <summary>
	/// Cached per thread, since the managed thread id never changes for a given thread.
	/// </summary>
	[ThreadStatic]
	private static string? s_threadId;
	/// <summary>
	/// Thread ids are left-padded to this width; longer ids are written in full and break
	/// alignment.
	/// </summary>
	private readonly int _threadMaxLength = 6;

	/// <summary>
	/// Create a new instance of <see cref="CustomLogSink"/>.
	/// </summary>
	/// <param name="minimumLevel">The minimum log level of the class</param>
	/// <param name="avaloniaMinimumLevel">The minimum log level of Avalonia logs. Must be equal or greater than
	/// <paramref name="minimumLevel"/>.</param>
	public CustomLogSink(string path, LogEventLevel minimumLevel = LogEventLevel.Warning,
		LogEventLevel avaloniaMinimumLevel = LogEventLevel.Warning) : base(path)
	{
		MinimumLevel = minimumLevel;
		AvaloniaMinimumLevel = avaloniaMinimumLevel;
		// Must run after both minimum levels are set, because it reads them to choose which level
		// names count.
		_levelMaxLength = CalculateLevelMaxLength();
		// Every new sink appends a header row, so a daily file can hold several header rows if the
		// app starts more than once that day.
		WriteRecords(
		[
			"Time".PadRight(FormatTime().Length),
			"Thread".PadRight(_threadMaxLength),
			"Level".PadRight(_levelMaxLength),
			"Source",
			"Area",
			"Message"
		]);
	}

	protected LogEventLevel MinimumLevel { get; set; }
	protected LogEventLevel AvaloniaMinimumLevel { get; set; }

	/// <summary>
	/// Determine whether a log entry should be written and whether it comes from Avalonia
	/// </summary>
	/// <returns>True if we should log this item</returns>
	protected bool IsEnabledInternal(LogEventLevel level, string area, out bool isAvaloniaArea)
	{
		// Only areas that match one of Avalonia's LogArea constants exactly get the Avalonia
		// threshold; every other area uses MinimumLevel.
		isAvaloniaArea = IsAvaloniaArea(area);
		if (isAvaloniaArea)
		{
			return level >= AvaloniaMinimumLevel;
		}
		return level >= MinimumLevel;
	}

	/// <summary>
	/// Receive parameters of the log operation and delegate to the respective method
	/// for all log entries coming not from Avalonia
	/// </summary>
	protected void NormalLogInternal(LogEventLevel level, string area, object? source, string message)
	{
		try
		{
			var values = CreateRecords(level, area, source);
			// Slot 5 is the Message column reserved empty by CreateRecords.
			values[5] = message;
			WriteRecords(values);
		}
		catch (Exception e)
		{
			// Logging failures go to trace output and are never rethrown to the caller.
			TraceProblem($"Failed to process log message: [{area}] '{message}'", e);
		}
	}

	/// <summary>
	/// Receive parameters of the log operation and delegate to the respective method
	/// for all log entries coming from Avalonia
	/// </summary>
	protected void AvaloniaLogInternal(LogEventLevel level, string area, object? source, string message,
		params object?[] values)
	{
		try
		{
			var recordValues = CreateRecords(level, area, source);
			recordValues[5] = FormatAvaloniaMessage(message, values);
			WriteRecords(recordValues);
		}
		catch (Exception e)
		{
			TraceProblem($"Failed to process log message: [{area}] '{message}'", e);
		}
	}

	private int CalculateLevelMaxLength()
	{
		// Max throws on an empty sequence, so the sink can't be built if no level passes either
		// minimum.
		return Enum.GetValues<LogEventLevel>().Where(IsAnyLevelEnabled).Select(Enum.GetName<LogEventLevel>)
			.OfType<string>().Select(name => name.Length).Max();
	}

	protected string[] CreateRecords(LogEventLevel level, string area, object? source)
	{
		var values = new[]
		{
			FormatTime(),
			FormatThreadId(),
			FormatLevel(level),
			FormatSource(source),
			area,
			string.Empty
		};
		return values;
	}

	protected static string FormatTime()
	{
		// Include milliseconds
		return DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture);
	}

	protected string FormatLevel(LogEventLevel level)
	{
		// Levels above Fatal print as blank but still take up the padded width.
		return (level > LogEventLevel.Fatal ? string.Empty : level.ToString()).PadRight(_levelMaxLength);
	}

	protected string FormatThreadId()
	{
		if (s_threadId != null)
		{
			return s_threadId;
		}

		// The padding width is the instance's, but the cached string is shared by every sink on
		// the same thread.
		s_threadId = Environment.CurrentManagedThreadId.ToString(CultureInfo.InvariantCulture)
			.PadLeft(_threadMaxLength);
		return s_threadId;
	}

	/// <summary>
	/// The avalonia logging system uses the platform independent temporary structured parameters "{}". Replace all
	/// instances of that with the actual class, type, or string.
	/// </summary>
	protected static string FormatAvaloniaMessage(string template, object?[]? values)
	{
		var message = new StringBuilder();
		var reader = new CharacterReader(template.AsSpan());
		var currentVar = 0;

		while (!reader.End)
		{
			var current = reader.Take();

			if (current == '{')
			{
				// Reading Peek at the end of the template gives the reader's end value, which is
				// not '{', so a trailing '{' counts as a placeholder.
				var next = reader.Peek;

				if (next != '{')
				{
					message.Append('\'');
					// Placeholders are filled by position; names inside the braces are ignored. If
					// there are more placeholders than values, the extras print as ''. For
					// example, "Set {Prop} to {Value}" with ["Width"] gives "Set 'Width' to ''".
					message.Append(values != null && currentVar < values.Length ? values[currentVar++] : null);
					message.Append('\'');
					// Advance to end of variable template (i.e. '}')
					reader.TakeUntil('}');
					reader.Take();
					continue;
				}

				message.Append('{');
				// "{{" becomes a single '{'. A lone '}' or "}}" is copied unchanged.
				reader.Take(); // Read through {{
			}
			else
			{
				message.Append(current);
			}
		}

		return message.ToString();
	}

	protected static string FormatSource(object? source)
	{
		if (source == null)
		{
			return string.Empty;
		}

		var sourceRecordBuilder = new StringBuilder();
		sourceRecordBuilder.Append(source.GetType().Name);
		sourceRecordBuilder.Append(" (");
		if (source is StyledElement { Name: not null } element)
		{
			sourceRecordBuilder.Append(element.Name);
		}
		else
		{
			// Unnamed elements and non-elements are told apart only by hash code, which is not
			// guaranteed to be unique.
			sourceRecordBuilder.Append(source.GetHashCode());
		}

		sourceRecordBuilder.Append(')');
		return sourceRecordBuilder.ToString();
	}


	public bool IsEnabled(LogEventLevel level, string area)
	{
		return IsEnabledInternal(level, area, out _);
	}

	public void Log(LogEventLevel level, string area, object? source, string messageTemplate)
	{
		if (!IsEnabledInternal(level, area, out var isAvaloniaArea))
		{
			return;
		}

		if (isAvaloniaArea)
		{
			AvaloniaLogInternal(level, area, source, messageTemplate);
		}
		else
		{
			NormalLogInternal(level, area, source, messageTemplate);
		}
	}

	public void Log(LogEventLevel level, string area, object? source, string messageTemplate, params object?[] propertyValues)
	{
		if (!IsEnabledInternal(level, area, out var isAvaloniaArea))
		{
			return;
		}

		if (isAvaloniaArea)
		{
			AvaloniaLogInternal(level, area, source, messageTemplate, propertyValues);
		}
		else
		{
			// Non-Avalonia messages are written verbatim, and the property values are dropped.
			NormalLogInternal(level, area, source, messageTemplate);
		}
	}

	protected bool IsAvaloniaArea(string area)
	{
		return _avaloniaLogAreas.Contains(area);
	}

	private bool IsAnyLevelEnabled(LogEventLevel level)
	{
		return level >= MinimumLevel || level >= AvaloniaMinimumLevel;
	}
}
