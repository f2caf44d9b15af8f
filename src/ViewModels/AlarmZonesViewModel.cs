/*
 * Drives the wizard page where alarm and pre-alarm zones are drawn over live video. On activation
 * it chooses a video address from the RTSP server status and re-raises navigation state whenever
 * the player's busy flag changes. It also pushes the stored masks to the view through the Show
 * commands. The Show and Retrieve commands are settable properties supplied from outside this
 * class. On Next, the two Retrieve commands pull masks back, and both masks are written to the
 * model only if both calls succeed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Avalonia.Utilities;
using MultiSensorSetupWizard.Assets;
using MultiSensorSetupWizard.Models;
using MultiSensorSetupWizard.Services;
using ReactiveUI;

namespace MultiSensorSetupWizard.ViewModels
{
    public class AlarmZonesViewModel : PageViewModelBase
    {
        /// <summary>
        /// Port of the direct TCP video stream, used whenever no RTSP URL is available.
        /// </summary>
        private const int VIDEO_PORT = 10009;

        private readonly Model _model;
        private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration;
        private readonly IMultiSensorRtspServerService _rtspServer;

        public override string PageName => Resources.AlarmZonesPageName;

        public override string TitleBarText => Resources.AlarmZonesPageTitle;

        private string _videoAddress = string.Empty;
        public string VideoAddress { get => _videoAddress; set => this.RaiseAndSetIfChanged(ref _videoAddress, value); }

        private bool _isPlayerBusy = false;
        public bool IsPlayerBusy { get => _isPlayerBusy; set => this.RaiseAndSetIfChanged(ref _isPlayerBusy, value); }

        /// <summary>
        /// Null until assigned from outside. Activation skips a null Show command, while Next logs
        /// an error and stays on the page if a Retrieve command is null.
        /// </summary>
        private ReactiveCommand<bool[,], Unit>? _showAlarmMaskCommand;
        public ReactiveCommand<bool[,], Unit>? ShowAlarmMaskCommand { get => _showAlarmMaskCommand; set => this.RaiseAndSetIfChanged(ref _showAlarmMaskCommand, value); }

        private ReactiveCommand<bool[,], Unit>? _showPreAlarmMaskCommand;
        public ReactiveCommand<bool[,], Unit>? ShowPreAlarmMaskCommand { get => _showPreAlarmMaskCommand; set => this.RaiseAndSetIfChanged(ref _showPreAlarmMaskCommand, value); }

        private ReactiveCommand<Size, bool[,]>? _retrieveAlarmMaskCommand;
        public ReactiveCommand<Size, bool[,]>? RetrieveAlarmMaskCommand { get => _retrieveAlarmMaskCommand; set => this.RaiseAndSetIfChanged(ref _retrieveAlarmMaskCommand, value); }

        private ReactiveCommand<Size, bool[,]>? _retrievePreAlarmMaskCommand;
        public ReactiveCommand<Size, bool[,]>? RetrievePreAlarmMaskCommand { get => _retrievePreAlarmMaskCommand; set => this.RaiseAndSetIfChanged(ref _retrievePreAlarmMaskCommand, value); }

        public AlarmZonesViewModel(Model model, Microsoft.Extensions.Configuration.IConfiguration configuration, IMultiSensorRtspServerService rtspServer)
        {
            _model = model;
            _configuration = configuration;
            _rtspServer = rtspServer;

            this.WhenActivated(disposables =>
                {
                    // Each status the service emits while the page is active recomputes
                    // VideoAddress.
                    _rtspServer.GetServiceStatus().Subscribe(SetVideoAddress)
                        .DisposeWith(disposables);

                    // Both navigation flags depend on IsPlayerBusy, so the wizard is asked to
                    // requery them on every change, including the initial value.
                    this.WhenAnyValue(x => x.IsPlayerBusy)
                        .Subscribe(_ => RaiseNavigateBothChanged())
                        .DisposeWith(disposables);

                    // The null-conditional call means that if the command has not been assigned by
                    // activation time, the stored mask is simply not shown for that activation.
                    ShowAlarmMaskCommand?.Execute(_model.ConfigurationData.AlarmMask)
                        .Subscribe()
                        .DisposeWith(disposables);

                    ShowPreAlarmMaskCommand?.Execute(_model.ConfigurationData.PreAlarmMask)
                        .Subscribe()
                        .DisposeWith(disposables);
                }
            );
        }

        public override bool CanNavigatePrevious => IsPlayerBusy is false;

        public override bool CanNavigateNext => IsPlayerBusy is false;

        protected override async Task<bool> NavigateNextImplementation()
        {
            try
            {
                // Both Retrieve commands receive the same size, the model's mask dimensions.
                var size = new Size(Model.AlarmMaskWidth, Model.AlarmMaskHeight);

                if (RetrieveAlarmMaskCommand == null)
                    throw new InvalidOperationException("RetrieveAlarmMaskCommand missing");
                if (RetrievePreAlarmMaskCommand == null)
                    throw new InvalidOperationException("RetrievePreAlarmMaskCommand missing");

                // The masks are awaited one after the other. If either call throws, neither mask
                // is stored, because both assignments come after both awaits.
                var maskAlarm = await RetrieveAlarmMaskCommand.Execute(size);
                var preAlarm = await RetrievePreAlarmMaskCommand.Execute(size);

                _model.ConfigurationData.AlarmMask = maskAlarm;
                _model.ConfigurationData.PreAlarmMask = preAlarm;

                return true;
            }
            catch(Exception e)
            {
                // Failure is logged and false is returned, so the wizard does not advance.
                this.LogError(e, nameof(NavigateNextImplementation));
                return false;
            }
        }
        public override IEnumerable<SummaryItem> Summary()
        {
            // Length of a two-dimensional array counts every cell whatever its value. For example,
            // a 0x0 grid reports None, while any non-empty grid reports Configured even if no cell
            // is set.
            string alarmZones = _model.ConfigurationData.AlarmMask.Length > 0 ? "Configured" : "None";
            string preAlarmZones = _model.ConfigurationData.PreAlarmMask.Length > 0 ? "Configured" : "None";

            return [
                new SummaryItem{ Key = "Pre-Alarm Zones", Results = [ preAlarmZones ]},
                new SummaryItem{ Key = "Alarm Zones", Results = [ alarmZones ]}
            ];
        }

        private void SetVideoAddress(ServiceStatus rtspServerStatus)
        {
            if (Services.Configuration.GetDisableDeviceVideoConnection(_configuration) || _model.ConnectionInfo == null)
            {
                VideoAddress = string.Empty;
                return;
            }

            if (rtspServerStatus == ServiceStatus.Running)
            {
                // A missing device configuration passes an empty endpoint. If the resulting URL is
                // empty, the check below still falls back to TCP.
                VideoAddress = _rtspServer.GetRtspUrl(_model.DeviceConfiguration?.RtspEndpoint ?? string.Empty);
            }

            // TCP connection is the fall back for direct device connect mode OR if the RTSP server is offline or any other issue
            if (rtspServerStatus != ServiceStatus.Running || string.IsNullOrEmpty(VideoAddress))
            {
                VideoAddress = FormatTcpAddress(_model.ConnectionInfo.Address.Host, VIDEO_PORT);
            }
        }

        private static string FormatTcpAddress(string ip, int port)
            => $"tcp://{ip}:{port}";
    }
}
