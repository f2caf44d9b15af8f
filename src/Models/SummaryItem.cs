/*
 * Pairs a summary key with an optional list of result lines; Results may be null.
 */
using System.Collections.Generic;

namespace MultiSensorSetupWizard.Models;

public class SummaryItem
{
    public string Key { get; set; } = string.Empty;
    public List<string>? Results { get; set; }
}
