using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using Avalonia.Controls;
using MultiSensorSetupWizard.Assets;
using MultiSensorSetupWizard.Models;
using ReactiveUI;

namespace MultiSensorSetupWizard.ViewModels;

/// <summary>
/// The view model for providing relay assignment information, such as whether they should be an alarm, pre-alarm or
/// supervision relay, whether they should be normally open or normally closed, etc.
/// </summary>
public class RelayConfigurationViewModel : PageViewModelBase
{
    private readonly Model _model;

    /// <summary>
    /// Initializes a new instance of the <see cref="RelayConfigurationViewModel"/> class.
    /// </summary>
    /// <param name="model">A reference to <see cref="Model"/> which holds our viewmodel data.</param>
    public RelayConfigurationViewModel(Model model)
    {
        _model = model;

        // Runs on every activation, so the switches are reloaded from the model each time the page
        // is shown.
        this.WhenActivated(disposables =>
        {
            // The switches are set from the model before the subscription below is made, so
            // loading them does not write back part-built flags.
            var relayConfigs = _model.ConfigurationData.RelayConfigurations;
            Alarm = relayConfigs.HasFlag(RelayConfigurations.Alarm);
            PreAlarm = relayConfigs.HasFlag(RelayConfigurations.PreAlarm);
            Supervision = relayConfigs.HasFlag(RelayConfigurations.Supervision);
            NormallyOpen = relayConfigs.HasFlag(RelayConfigurations.NormallyOpen);

            // WhenAnyValue emits the current values at once on subscribe, so the model is
            // rewritten right away with the same flags it already held.
            this.WhenAnyValue(x => x.Alarm, x => x.PreAlarm, x => x.Supervision, x => x.NormallyOpen)
                .Subscribe(_ =>
                {
                    // The whole flag value is rebuilt from the four switches, so any other bits
                    // the model held are cleared on the first emission.
                    _model.ConfigurationData.RelayConfigurations =
                        RelayConfigurationsEnumFromBools(Alarm, PreAlarm, Supervision, NormallyOpen);
                })
                .DisposeWith(disposables);
        });
    }

    /// <inheritdoc />
    public override string PageName => Resources.RelayConfigurationPageName;

    /// <inheritdoc />
    public override string TitleBarText => Resources.RelayConfigurationPageTitle;

    private bool _alarm;

    /// <summary>
    /// True if the alarm relay is enabled; otherwise false.
    /// </summary>
    public bool Alarm
    {
        get => _alarm;
        set => this.RaiseAndSetIfChanged(ref _alarm, value);
    }
    private bool _preAlarm;

    /// <summary>
    /// True if the pre-alarm relay is enabled; otherwise false.
    /// </summary>
    public bool PreAlarm
    {
        get => _preAlarm;
        set => this.RaiseAndSetIfChanged(ref _preAlarm, value);
    }

    private bool _supervision;

    /// <summary>
    /// Whether the supervision relay is enabled.
    /// </summary>
    public bool Supervision
    {
        get => _supervision;
        set => this.RaiseAndSetIfChanged(ref _supervision, value);
    }

    private bool _normallyOpen;

    /// <summary>
    /// True if all the relay contacts should be normally open; otherwise false if they should be normally closed.
    /// </summary>
    public bool NormallyOpen
    {
        get => _normallyOpen;
        set => this.RaiseAndSetIfChanged(ref _normallyOpen, value);
    }

    private static RelayConfigurations RelayConfigurationsEnumFromBools(bool alarm,
        bool preAlarm,
        bool supervision,
        bool normallyOpen)
    {
        // Each switch adds one flag; with all four off the result is None.
        var flags = RelayConfigurations.None;

        if (alarm)
        {
            flags |= RelayConfigurations.Alarm;
        }

        if (preAlarm)
        {
            flags |= RelayConfigurations.PreAlarm;
        }

        if (supervision)
        {
            flags |= RelayConfigurations.Supervision;
        }

        if (normallyOpen)
        {
            flags |= RelayConfigurations.NormallyOpen;
        }

        return flags;
    }
    
    /// <inheritdoc />
    public override IEnumerable<SummaryItem> Summary()
    {
        var summaryItem = new SummaryItem { Key = PageName };

        // Relies on the flags enum's ToString, which joins set flag names with ", ", for example
        // "Alarm, NormallyOpen"; with no flags set this gives the single item "None".
        var results = _model.ConfigurationData.RelayConfigurations.ToString().Split(", ");

        summaryItem.Results = [ ..results ];

        return [summaryItem];
    }
}
