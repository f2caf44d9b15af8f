/*
 * Edits the sensor's mounting height, tilt and roll in the shared configuration data. On each
 * activation the values are loaded from the model. Height writes back immediately. Tilt and roll
 * are held as text and parsed only after typing pauses. A parse failure sets that field's error
 * text, which blocks Next, and Summary reports the stored values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MultiSensorSetupWizard.Models;
using ReactiveUI;
using static MultiSensorSetupWizard.Assets.Resources;

namespace MultiSensorSetupWizard.ViewModels
{
    public class InstallationPositionViewModel : PageViewModelBase
    {
        private readonly Model _model;

        public override string PageName => InstallationPositionPageName;

        public override string TitleBarText => InstallationPositionPageTitle;

        public InstallationPositionViewModel(Model model)
        {
            _model = model;

            this.WhenActivated(disposables =>
            {
                // Enum values outside the five known heights show as 8 feet.
                InstallationHeightFeet = EnumToFeet(model.ConfigurationData.InstallationHeight);
                InstallationTiltText = _model.ConfigurationData.InstallationTilt.ToString(CultureInfo.CurrentCulture);
                InstallationRollText = _model.ConfigurationData.InstallationRoll.ToString(CultureInfo.CurrentCulture);
                // Errors are cleared so a previous visit's errors do not block Next before
                // revalidation.
                InstallationTiltErrorText = null;
                InstallationRollErrorText = null;

                // Heights below 8 map to EightFeet and above 11 to TwelveFeet, so the stored enum
                // is one of the five known heights.
                this.WhenAnyValue(x => x.InstallationHeightFeet)
                    .Subscribe(x => _model.ConfigurationData.InstallationHeight = FeetToEnum(x))
                    .DisposeWith(disposables);

                // Throttle sensor tilt validation to only occur 250 ms after last change.
                // This way we don't constantly report errors while the user is typing,
                // but still tell them they are in error when they're done
                this.WhenAnyValue(x => x.InstallationTiltText, x => x.InstallationRollText)
                    .Throttle(TimeSpan.FromMilliseconds(250), RxApp.MainThreadScheduler)
                    .Subscribe(_ => DoValidation())
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// DoValidation raises the change notification, so this becomes true only after both texts
        /// parse.
        /// </summary>
        public override bool CanNavigateNext => InstallationRollErrorText == null && InstallationTiltErrorText == null;

        private int _installationHeightFeet;
        public int InstallationHeightFeet
        {
            get { return _installationHeightFeet; }
            set { this.RaiseAndSetIfChanged(ref _installationHeightFeet, value); }
        }

        /// <summary>
        /// Keys match EnumToFeet's outputs; Summary indexes this dictionary directly with
        /// InstallationHeightFeet.
        /// </summary>
        public Dictionary<int, string> InstallationHeights { get; } = new Dictionary<int, string>
        {
            { 8, "8ft / 2.45m" },
            { 9, "9ft / 2.75m" },
            { 10, "10ft / 3.05m" },
            { 11, "11ft / 3.35m" },
            { 12, "12ft / 3.65m" }
        };

        private string? _installationTiltText;
        public string? InstallationTiltText
        {
            get { return _installationTiltText; }
            set { this.RaiseAndSetIfChanged(ref _installationTiltText, value); }
        }

        private string? _installationTiltErrorText;
        public string? InstallationTiltErrorText
        {
            get { return _installationTiltErrorText; }
            set { this.RaiseAndSetIfChanged(ref _installationTiltErrorText, value); }
        }

        private string? _installationRollText;
        public string? InstallationRollText
        {
            get { return _installationRollText; }
            set { this.RaiseAndSetIfChanged(ref _installationRollText, value); }
        }

        private string? _installationRollErrorText;
        public string? InstallationRollErrorText
        {
            get { return _installationRollErrorText; }
            set { this.RaiseAndSetIfChanged(ref _installationRollErrorText, value); }
        }

        /// <summary>
        /// The error stays set unless the parse succeeds, and onSuccess runs only with a parsed
        /// value. Parsing uses the current culture, matching the CurrentCulture formatting used
        /// when loading, so "12,5" is accepted where a comma is the decimal mark. Null text fails
        /// the parse.
        /// </summary>
        private static void ValidateFloatAndSet(string? text, Action<float>? onSuccess, Action<string?>? setError)
        {
            string? errorText = ErrorInvalidNumber;
            if (float.TryParse(text, out var value))
            {
                errorText = default;
                onSuccess?.Invoke(value);
            }
            setError?.Invoke(errorText);
        }

        /// <summary>
        /// Invalid text leaves the model's previous tilt or roll unchanged; only the error is set.
        /// </summary>
        private void DoValidation()
        {
            ValidateFloatAndSet(InstallationTiltText, x => _model.ConfigurationData.InstallationTilt = x, x => InstallationTiltErrorText = x);
            ValidateFloatAndSet(InstallationRollText, x => _model.ConfigurationData.InstallationRoll = x, x => InstallationRollErrorText = x);
            RaiseNavigateNextChanged();
        }

        private static int EnumToFeet(InstallationHeight height)
        {
            return height switch
            {
                InstallationHeight.EightFeet => 8,
                InstallationHeight.NineFeet => 9,
                InstallationHeight.TenFeet => 10,
                InstallationHeight.ElevenFeet => 11,
                InstallationHeight.TwelveFeet => 12,
                _ => 8,
            };
        }

        /// <summary>
        /// The unset value 0 maps to EightFeet through the first arm.
        /// </summary>
        private static InstallationHeight FeetToEnum(int height)
        {
            return height switch
            {
                <= 8 => InstallationHeight.EightFeet,
                9 => InstallationHeight.NineFeet,
                10 => InstallationHeight.TenFeet,
                11 => InstallationHeight.ElevenFeet,
                _ => InstallationHeight.TwelveFeet,
            };
        }

        /// <summary>
        /// Height 0 reports "Not Set". Tilt and roll come from the model rather than the text
        /// boxes, so unparsed edits are not shown.
        /// </summary>
        public override IEnumerable<SummaryItem?> Summary()
        {
            return
            [
                new() { Key = PageName, Results = [InstallationHeightFeet == 0 ? "Not Set" : InstallationHeights[InstallationHeightFeet]] },
                new() { Key = "Tilt", Results = [_model.ConfigurationData.InstallationTilt.ToString(CultureInfo.CurrentCulture) + "°"] },
                new() { Key = "Roll", Results = [_model.ConfigurationData.InstallationRoll.ToString(CultureInfo.CurrentCulture) + "°"] },
            ];
        }
    }
}
