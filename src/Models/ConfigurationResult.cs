namespace MultiSensorSetupWizard.Models;

/// <summary>
/// Enum to represent the result of a configuration operation.
/// </summary>
public enum ConfigurationResult
{
    /// <summary>
    /// NotSuccessful is 0, so a default value reads as a failure.
    /// </summary>
    NotSuccessful,
    Successful
}
