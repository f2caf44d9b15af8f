namespace MultiSensorSetupWizard.Services
{
    /// <summary>
    /// Result of adding or updating a MultiSensor in a Network Manager configuration.
    /// </summary>
    public record struct NetworkManagerAddOrUpdateResult(bool Success, int InstanceId = 0, int NodeId = 0);
}
