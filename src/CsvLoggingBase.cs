/*
 * Joins an array of field strings into one CSV line and hands it to the base writer. A field
 * holding a comma, quote, carriage return or line feed is wrapped in quotes with its inner quotes
 * doubled.
 */
using System.Text;

namespace MultiSensorSetupWizard;

/// <summary>
/// A class for log to a CSV file.
/// </summary>
/// <param name="path">The path to the logging directory.</param>
internal class CsvLoggingBase(string path) : FileLoggingBase(path, ".csv")
{
	public const char CommaCharacter = ',';
	public const char QuoteCharacter = '"';
	public const string QuoteString = "\"";
	public const string EscapedQuoteString = "\"\"";

	protected void WriteRecords(string[] records)
	{
		var message = new StringBuilder();
		for (var i = 0; i < records.Length; i++)
		{
			// Commas go only between fields, so n fields give n-1 commas. An empty array writes an
			// empty line.
			if (i > 0)
			{
				message.Append(CommaCharacter);
			}

			var record = records[i];
			// For example, the field He said "hi" is written as "He said ""hi""".
			if (RequiresQuotes(record))
			{
				message.Append(QuoteCharacter);
				message.Append(EscapeQuotes(record));
				message.Append(QuoteCharacter);
			}
			else
			{
				message.Append(record);
			}
		}

		WriteLine(message);
	}

	private static bool RequiresQuotes(string record)
	{
		return record.Contains(CommaCharacter) || record.Contains(QuoteCharacter) || record.Contains('\r') ||
		       record.Contains('\n');
	}

	private static string EscapeQuotes(string record)
	{
		return record.Replace(QuoteString, EscapedQuoteString);
	}
}
