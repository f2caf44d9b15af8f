/*
 * Supplies RTSP details for multi-sensor devices served by a local RTSP server Windows service. It
 * builds stream URLs from fixed host and port constants and gives each device a unique endpoint
 * name. Restarting and status monitoring go through the service-status service.
 */
using MultiSensorSetupWizard.Models;

namespace MultiSensorSetupWizard.Services;

public class MultiSensorRtspServerService : IMultiSensorRtspServerService
{
    private readonly IServiceStatusService _serviceStatusService;
    private readonly IDeviceConfigurationsService _deviceConfigurations;

    private const string WindowsServiceName = "Bellarel MultiSensor RTSP Server";
    private const string RtspServerAddress = "127.0.0.1";
    private const int RtspServerPort = 7444;

    public MultiSensorRtspServerService(IServiceStatusService serviceStatusService, IDeviceConfigurationsService deviceConfigurations)
    {
        _serviceStatusService = serviceStatusService;
        _deviceConfigurations = deviceConfigurations;
    }

    public string GetRtspUrl(string endpoint)
    {
        if (string.IsNullOrWhiteSpace(endpoint))
        {
            return string.Empty;
        }

        return $"rtsp://{RtspServerAddress}:{RtspServerPort}/{endpoint.Trim()}";
    }

    public bool AddOrUpdateConfiguration(IDeviceConfiguration device)
    {
        // An existing endpoint is kept unchanged, and the method returns true either way.
        if (!HasRtspEndpoint(device))
        {
            device.RtspEndpoint = GenerateRtspEndpoint(device);
        }

        return true;
    }

    private static bool HasRtspEndpoint(IDeviceConfiguration device)
    {
        return !string.IsNullOrEmpty(device.RtspEndpoint);
    }

    /// <summary>
    /// A lazy, endless sequence, so callers must stop it, as First does. If instance 2 and node 5
    /// are set, "MS2-5" comes first, then MS01, MS02 and so on; index 100 gives MS100.
    /// </summary>
    private static IEnumerable<string> GenerateRtspEndpoints(IDeviceConfiguration device)
    {
        // Handle case where NetworkManager values aren't set.
        if (device.NetworkManagerInstance > 0 && device.NetworkManagerNode > 0)
        {
            yield return $"MS{device.NetworkManagerInstance}-{device.NetworkManagerNode}";
        }

        // Fallback to MSXX
        var index = 0;
        while (true)
        {
            yield return $"MS{++index:00}";
        }
    }

    private string GenerateRtspEndpoint(IDeviceConfiguration device)
    {
        // Taken names come from every stored configuration. First returns the earliest candidate
        // not already in use.
        var usedEndpoints = _deviceConfigurations.Select(config => config.RtspEndpoint).ToHashSet();
        return GenerateRtspEndpoints(device).First(endpoint => !usedEndpoints.Contains(endpoint));
    }

    public void RestartService()
    {
        _serviceStatusService.RestartService(WindowsServiceName);
    }

    public IObservable<ServiceStatus> GetServiceStatus()
    {
        return _serviceStatusService.GetServiceStatus(WindowsServiceName);
    }
}
