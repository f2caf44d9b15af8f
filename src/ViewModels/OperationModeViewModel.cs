/*
 * Binds one wizard page's operation mode, power mode flags and accessory power duration to the
 * shared model. On activation the three values are loaded from configuration data, and each later
 * change is written straight back to the model, so nothing waits for Next. Change notifications
 * are raised for the derived boolean and text properties, which have no fields of their own. The
 * summary describes the mode and, for standalone, what port B does.
 */
using DynamicData.Binding;
using MultiSensorSetupWizard.Assets;
using MultiSensorSetupWizard.Models;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace MultiSensorSetupWizard.ViewModels
{
    public class OperationModeViewModel : PageViewModelBase
    {
		private readonly Model _model;
		private OperationMode _operationMode;
		private PowerMode _powerMode;
		/// <summary>
		/// Shown in the summary as an activation time with a seconds unit.
		/// </summary>
		private short _powerDuration;

        public override string PageName => Resources.OperationModePageName;
        public override string TitleBarText => Resources.OperationModePageTitle;
        public OperationMode OperationMode
		{
			get => _operationMode;
			set => this.RaiseAndSetIfChanged(ref _operationMode, value);
		}

		public PowerMode PowerMode
		{
			get => _powerMode;
			set => this.RaiseAndSetIfChanged(ref _powerMode, value);
		}

		public short PowerDuration
		{
			get => _powerDuration;
			set => this.RaiseAndSetIfChanged(ref _powerDuration, value);
		}

        public OperationModeViewModel(Model model)
        {
            _model = model;
            this.WhenActivated(OnActivation);
        }

		private void OnActivation(CompositeDisposable disposables)
		{
			// WhenAnyValue emits the current value on subscribing, so the first write-back below
			// stores these just-loaded values unchanged.
			OperationMode = _model.ConfigurationData.OperationMode;
			PowerMode = _model.ConfigurationData.PowerMode;
			PowerDuration = _model.ConfigurationData.AccessoryPowerDuration;

			this.WhenAnyValue(x => x.OperationMode).Subscribe(_ => {

				_model.ConfigurationData.OperationMode = OperationMode;

			}).DisposeWith(disposables);

			this.WhenAnyValue(x => x.PowerMode).Subscribe(_ => {

				_model.ConfigurationData.PowerMode = PowerMode;

			}).DisposeWith(disposables);

			this.WhenAnyValue(x => x.PowerDuration).Subscribe(_ => {

				_model.ConfigurationData.AccessoryPowerDuration = PowerDuration;

			}).DisposeWith(disposables);

			// The derived properties read the enum and duration directly, so the view learns of
			// their changes only through these explicit raises.
			this.WhenPropertyChanged(x => x.OperationMode).Subscribe(_ =>
			{
				this.RaisePropertyChanged(nameof(OperationModeCascade));
				this.RaisePropertyChanged(nameof(OperationModeStandalone));
			}).DisposeWith(disposables);

			this.WhenPropertyChanged(x => x.PowerMode).Subscribe(_ =>
			{
				this.RaisePropertyChanged(nameof(PowerModeAccessory));
				this.RaisePropertyChanged(nameof(PowerModeAlarm));
				this.RaisePropertyChanged(nameof(PowerModePreAlarm));
			}).DisposeWith(disposables);

			this.WhenPropertyChanged(x => x.PowerDuration).Subscribe(_ =>
			{
				this.RaisePropertyChanged(nameof(PowerDurationText));
			}).DisposeWith(disposables);
		}

		public bool OperationModeCascade
		{
			get => OperationMode == OperationMode.Cascade;
			// Setting either boolean false picks the other mode, so the pair acts as radio
			// buttons; any other enum value makes both read false.
			set => OperationMode = value ? OperationMode.Cascade : OperationMode.Standalone;
		}

		public bool OperationModeStandalone
		{
			get => OperationMode == OperationMode.Standalone;
			set => OperationMode = value ? OperationMode.Standalone : OperationMode.Cascade;
		}

		/// <summary>
		/// Accessory|Alarm with flag Alarm and set false gives Accessory; with set true the value
		/// is unchanged.
		/// </summary>
		private static PowerMode WithFlag(PowerMode value, PowerMode flag, bool set)
		{
			if (set)
			{
				return value | flag;
			}

			return value & ~flag;
		}

		public bool PowerModeAccessory
		{
			get => PowerMode.HasFlag(PowerMode.Accessory);
			set => PowerMode = WithFlag(PowerMode, PowerMode.Accessory, value);
		}

		public bool PowerModeAlarm
		{
			get => PowerMode.HasFlag(PowerMode.Alarm);
			set => PowerMode = WithFlag(PowerMode, PowerMode.Alarm, value);
		}

		public bool PowerModePreAlarm
		{
			get => PowerMode.HasFlag(PowerMode.PreAlarm);
			set => PowerMode = WithFlag(PowerMode, PowerMode.PreAlarm, value);
		}

		public string PowerDurationText
		{
			get => PowerDuration.ToString(CultureInfo.InvariantCulture);
			set
			{
				// Unparsable, negative or out-of-range text such as "abc", "-5" or "40000" is
				// ignored and PowerDuration keeps its value; "30" sets 30.
				if (short.TryParse(value, CultureInfo.InvariantCulture, out var result) && result >= 0)
				{
					PowerDuration = result;
				}
			}
		}

        public override IEnumerable<SummaryItem> Summary()
        {
            // Separate checks rather than else, so a mode that is neither value yields no items.
            if (OperationMode == OperationMode.Cascade)
            {
                yield return new SummaryItem() { Key = "Operating Mode", Results = ["Cascade"] };
            }

            if (OperationMode == OperationMode.Standalone)
            {
                yield return new SummaryItem() { Key = "Operating Mode", Results = ["Standalone"] };

                // Alarm, pre-alarm and activation time are listed only with Accessory set;
                // Accessory|PreAlarm with duration 30 gives "Accessory Control", "Pre-Alarm" and
                // the 30-second activation line.
                if (PowerMode.HasFlag(PowerMode.Accessory))
                {
                    var item = new SummaryItem() { Key = "Port B Function", Results = ["Accessory Control"] };
                    if (PowerMode.HasFlag(PowerMode.Alarm))
                    {
                        item.Results.Add("Alarm");
                    }

                    if (PowerMode.HasFlag(PowerMode.PreAlarm))
                    {
                        item.Results.Add("Pre-Alarm");
                    }

                    item.Results.Add($"Activation Time: {PowerDuration} {Resources.seconds}");

                    yield return item;
                }
                else
                {
                    // Without Accessory, port B is reported as a network port whatever the Alarm
                    // flags hold.
                    yield return new SummaryItem() { Key = "Port B Function", Results = ["Network Port with POE"] };
                }
            }
        }
    }
}
