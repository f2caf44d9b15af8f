using System.Diagnostics;
using System.Text;

namespace MultiSensorSetupWizard;

/// <summary>
/// A class for a logger which writes to a file, falling back to trace output.
/// </summary>
internal class FileLoggingBase : IDisposable
{
	private readonly StreamWriter? _fileWriter;
	private readonly string _path;
	private readonly string _extension;

	public FileLoggingBase(string path, string extension = ".txt")
	{
		_path = path;
		_extension = extension;
		_fileWriter = CreateFileWriter();
	}

	/// <summary>
	/// Get the path to the directory containing log files.
	/// </summary>
	private static string GetDirectory(string path)
	{
		try
		{
			var expanded = Environment.ExpandEnvironmentVariables(path);
			Directory.CreateDirectory(expanded);
			// The platform's separator is appended, so the file name can follow directly.
			return expanded + Path.DirectorySeparatorChar;
		}
		catch (Exception e)
		{
			TraceProblem($"Failed to create or access '{path}'", e);
		}

		try
		{
			// Falls back to the temp directory when the configured directory can't be created.
			return Path.GetTempPath();
		}
		catch (Exception e)
		{
			TraceProblem("Failed to find temp directory", e);
		}

		throw new NotImplementedException("Cannot locate an acceptable directory");
	}

	/// <summary>
	/// Gets the path to the log file.
	/// </summary>
	private string GetPath()
	{
		// The date is fixed when the writer opens, so a process that runs past midnight keeps
		// writing to the earlier day's file.
		return $"{GetDirectory(_path)}log-{DateTime.Now:yyyyMMdd}{_extension}";
	}

	/// <summary>
	/// Creates the <see cref="StreamWriter"/>, accounting for exceptions.
	/// </summary>
	private StreamWriter? CreateFileWriter()
	{
		try
		{
			var path = GetPath();
			TraceMessage("Logging to file: " + path);
			// Appends to an existing file for the same day instead of overwriting it.
			return File.AppendText(path);
		}
		catch (Exception e)
		{
			TraceProblem("Failed to open log file", e);
			return null;
		}
	}

	/// <summary>
	/// Closes the log file; later lines go to trace output.
	/// </summary>
	public void Dispose()
	{
		if (_fileWriter == null)
		{
			return;
		}

		lock (_fileWriter)
		{
			_fileWriter.Dispose();
		}
	}

	protected static void TraceMessage(string message)
	{
		try
		{
			Trace.WriteLine(message);
		}
		catch
		{
			// ignored
		}
	}

	protected static void TraceProblem(string message, Exception ex)
	{
		try
		{
			TraceMessage($"{message}: {ex}");
		}
		catch
		{
			// ignored
		}
	}

	protected void WriteLine(string message)
	{
		if (_fileWriter == null)
		{
			// Without a file, every line goes to trace output.
			TraceMessage(message);
			return;
		}

		try
		{
			// Locking on the writer serializes writes from the UI thread and background threads.
			lock (_fileWriter)
			{
				_fileWriter.WriteLine(message);
				// Flushing after each line keeps entries written before a crash.
				_fileWriter.Flush();
			}
		}
		catch (Exception ex)
		{
			TraceProblem("Failed to write log message", ex);
			// A line that fails to write is still sent to trace output, so it isn't lost.
			TraceMessage(message);
		}
	}

	protected void WriteLine(StringBuilder message)
	{
		if (_fileWriter == null)
		{
			TraceMessage(message.ToString());
			return;
		}

		try
		{
			lock (_fileWriter)
			{
				_fileWriter.WriteLine(message);
				_fileWriter.Flush();
			}
		}
		catch (Exception ex)
		{
			TraceProblem("Failed to write log message", ex);
			TraceMessage(message.ToString());
		}
	}
}
