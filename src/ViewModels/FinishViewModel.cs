/*
 * Backs the wizard's final page, which cannot go back. On each activation it reads the
 * configuration result, the Network Manager service name and the RTSP URL from the shared model.
 * It then subscribes to status streams for that service and for the RTSP server, and these
 * subscriptions end when the page is deactivated. A command copies given text to the desktop
 * clipboard.
 */
using System.Reactive;
using System.Reactive.Disposables;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using MultiSensorSetupWizard.Assets;
using MultiSensorSetupWizard.Models;
using MultiSensorSetupWizard.Services;
using ReactiveUI;

namespace MultiSensorSetupWizard.ViewModels
{
    public class FinishViewModel : PageViewModelBase
    {
        private readonly Model _model;

        private bool _configurationSuccess;
        private string _networkManagerServiceName = string.Empty;
        private ServiceStatus _networkManagerStatus;
        private ServiceStatus _multiSensorRtspServerStatus;
        private string _rtspAddress = string.Empty;

        public override string PageName => Resources.FinishPageName;
        public override bool IsPreviousButtonVisible => false;
        public override bool CanNavigatePrevious => false;

        public bool ConfigurationSuccess { get => _configurationSuccess; set => this.RaiseAndSetIfChanged(ref _configurationSuccess, value); }
        public string NetworkManagerServiceName { get => _networkManagerServiceName; set => this.RaiseAndSetIfChanged(ref _networkManagerServiceName, value); }

        public ServiceStatus NetworkManagerStatus { get => _networkManagerStatus; set => this.RaiseAndSetIfChanged(ref _networkManagerStatus, value); }
        public ServiceStatus MultiSensorRtspServerStatus { get => _multiSensorRtspServerStatus; set => this.RaiseAndSetIfChanged(ref _multiSensorRtspServerStatus, value); }

        public string RtspAddress { get => _rtspAddress; set => this.RaiseAndSetIfChanged(ref _rtspAddress, value); }
        public ReactiveCommand<string, Unit> CopyToClipboardCommand { get; }

        public FinishViewModel(Model model, IServiceStatusService serviceStatusService, IMultiSensorRtspServerService multiSensorRtspServerService)
        {
            _model = model;

#pragma warning disable CS8622 // The nullability of parameter 'text' of 'FinishViewModel.CopyToClipboard(string text)' doesn't match the target delegate 'Func<string?, Task>'.
            CopyToClipboardCommand = ReactiveCommand.CreateFromTask<string>(CopyToClipboard);
#pragma warning restore CS8622 // The nullability of parameter 'text' of 'FinishViewModel.CopyToClipboard(string text)' doesn't match the target delegate 'Func<string?, Task>'.

            this.WhenActivated(disposables =>
            {
                ConfigurationSuccess = _model.ConfigurationResult == ConfigurationResult.Successful;
                // The instance number falls back to 1 when there is no device configuration or it
                // has no instance; the name is the Windows service name, a space, then the number.
                NetworkManagerServiceName = $"{INetworkManagerConfigurationService.WindowsServiceName} {_model.DeviceConfiguration?.NetworkManagerInstance ?? 1}";
                // An empty endpoint is passed when the device configuration or its RtspEndpoint is
                // missing.
                RtspAddress = multiSensorRtspServerService.GetRtspUrl(_model.DeviceConfiguration?.RtspEndpoint ?? string.Empty);

                // Status updates stop when the page deactivates, because the subscription is
                // disposed with the activation.
                serviceStatusService.GetServiceStatus(NetworkManagerServiceName)
                    .Subscribe(status => NetworkManagerStatus = status)
                    .DisposeWith(disposables);

                multiSensorRtspServerService.GetServiceStatus()
                    .Subscribe(status => MultiSensorRtspServerStatus = status)
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Does nothing, and reports nothing, unless the app runs with a classic desktop lifetime
        /// that has a main window with a clipboard.
        /// </summary>
        private static async Task CopyToClipboard(string text)
        {
            if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                var clipboard = desktop.MainWindow?.Clipboard;
                if (clipboard is not null)
                {
                    await clipboard.SetTextAsync(text);
                }
            }
        }
    }
}
