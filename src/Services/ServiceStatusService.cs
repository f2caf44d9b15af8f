using System;
using System.Reactive.Linq;
using System.Runtime.Versioning;
using System.ServiceProcess;

namespace MultiSensorSetupWizard.Services;

public class ServiceStatusService : IServiceStatusService
{
    [SupportedOSPlatform("windows")]
    public IObservable<ServiceStatus> GetServiceStatus(string serviceName)
    {
        ServiceController serviceController;
        try
        {
            // The constructor alone doesn't verify that the service exists. Reading Status forces
            // the lookup, so a bad name fails here instead of inside the polling stream.
            serviceController = new ServiceController(serviceName);
            // Attempt to read something from the service
            var _ = serviceController.Status;
        }
        catch
        {
            // Either the sensor does not run localy or the service does not exist.
            return Observable.Return(ServiceStatus.Unknown);
        }

        // Polls once per second and emits only when the status changes. The first tick, one second
        // after subscribing, emits the current status.
        return Observable.Interval(TimeSpan.FromSeconds(1))
            .Select(_ =>
            {
                serviceController.Refresh();
                return serviceController.Status.ToServiceStatus();
            })
            .DistinctUntilChanged();
    }

    [SupportedOSPlatform("windows")]
    public void StopService(string serviceName)
    {
        var serviceController = new ServiceController(serviceName);
        // Calling Stop on an already stopped service would throw, so that case is skipped. The
        // wait has no timeout.
        if (serviceController.Status != ServiceControllerStatus.Stopped)
        {
            serviceController.Stop();
            serviceController.WaitForStatus(ServiceControllerStatus.Stopped);
        }
    }

    [SupportedOSPlatform("windows")]
    public void RestartService(string serviceName)
    {
        var serviceController = new ServiceController(serviceName);
        // Only a Running service is stopped first. Start is called for every other state, which
        // throws if the service is already starting or paused.
        if (serviceController.Status == ServiceControllerStatus.Running)
        {
            serviceController.Stop();
            serviceController.WaitForStatus(ServiceControllerStatus.Stopped);
        }

        serviceController.Start();
        serviceController.WaitForStatus(ServiceControllerStatus.Running);
    }
}

/// <summary>
/// Any ServiceControllerStatus without a mapping here becomes Unknown.
/// </summary>
public static class ServiceControllerExtensions
{
    [SupportedOSPlatform("windows")]
    public static ServiceStatus ToServiceStatus(this ServiceControllerStatus status) => status switch
    {
        ServiceControllerStatus.Stopped => ServiceStatus.Stopped,
        ServiceControllerStatus.StartPending => ServiceStatus.StartPending,
        ServiceControllerStatus.StopPending => ServiceStatus.StopPending,
        ServiceControllerStatus.Running => ServiceStatus.Running,
        ServiceControllerStatus.ContinuePending => ServiceStatus.ContinuePending,
        ServiceControllerStatus.PausePending => ServiceStatus.PausePending,
        ServiceControllerStatus.Paused => ServiceStatus.Paused,
        _ => ServiceStatus.Unknown
    };
}
