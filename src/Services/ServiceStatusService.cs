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
        ServiceController? serviceController = null;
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
            serviceController?.Dispose();
            return Observable.Return(ServiceStatus.Unknown);
        }

        // Polls once per second and emits only when the status changes. The first tick, one second
        // after subscribing, emits the current status. The controller is released when the
        // subscription ends.
        return Observable.Interval(TimeSpan.FromSeconds(1))
            .Select(_ =>
            {
                serviceController.Refresh();
                return serviceController.Status.ToServiceStatus();
            })
            .DistinctUntilChanged()
            .Finally(serviceController.Dispose);
    }

    [SupportedOSPlatform("windows")]
    public void StopService(string serviceName)
    {
        using var serviceController = new ServiceController(serviceName);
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
        using var serviceController = new ServiceController(serviceName);
        // A pending start, continue or pause is waited out first. A running or paused service is
        // then stopped, and one already stopping is waited for, so Start always finds it stopped.
        if (serviceController.Status is ServiceControllerStatus.StartPending or ServiceControllerStatus.ContinuePending)
        {
            serviceController.WaitForStatus(ServiceControllerStatus.Running);
        }
        else if (serviceController.Status == ServiceControllerStatus.PausePending)
        {
            serviceController.WaitForStatus(ServiceControllerStatus.Paused);
        }

        if (serviceController.Status is ServiceControllerStatus.Running or ServiceControllerStatus.Paused)
        {
            serviceController.Stop();
        }

        serviceController.WaitForStatus(ServiceControllerStatus.Stopped);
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
