/*
 * Drives the wizard page where a new device password is entered twice. On activation it loads the
 * stored password into both fields and validates at once. It then revalidates 250 ms after the
 * last edit of either field, and each validation updates both error texts and asks the wizard to
 * requery navigation. Next is allowed only while both checks pass, and advancing writes the
 * password back to the model.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using MultiSensorSetupWizard.Assets;
using MultiSensorSetupWizard.Models;
using ReactiveUI;

namespace MultiSensorSetupWizard.ViewModels
{
    public class DevicePasswordViewModel : PageViewModelBase
    {
        private readonly Model _model;

        public override string PageName => Resources.DevicePasswordPageName;
        public override string TitleBarText => Resources.DevicePasswordPageTitle;

        private string _password = string.Empty;
        public string Password { get => _password; set => this.RaiseAndSetIfChanged(ref _password, value); }

        private string _confirmPassword = string.Empty;
        public string ConfirmPassword { get => _confirmPassword; set => this.RaiseAndSetIfChanged(ref _confirmPassword, value); }

        private string _passwordError = string.Empty;
        public string PasswordError { get => _passwordError; set => this.RaiseAndSetIfChanged(ref _passwordError, value); }

        private string _confirmPasswordError = string.Empty;
        public string ConfirmPasswordError { get => _confirmPasswordError; set => this.RaiseAndSetIfChanged(ref _confirmPasswordError, value); }

        public DevicePasswordViewModel(Model model)
        {
            _model = model;

            this.WhenActivated(disposables =>
            {
                // Both fields start from the stored password, so a returning user sees them
                // already matching.
                Password = _model.ConfigurationData.Password;
                ConfirmPassword = _model.ConfigurationData.Password;

                DoValidation();

                // Throttle waits for 250 ms without edits before validating, so fast typing
                // produces a single check. Results are delivered on the main thread scheduler
                // because they set bound properties.
                this.WhenAnyValue(
                    x => x.Password,
                    x => x.ConfirmPassword)
                    .Throttle(TimeSpan.FromMilliseconds(250), RxApp.MainThreadScheduler)
                    .Subscribe(_ => DoValidation())
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Error texts are refreshed together with the navigation state, so the Next button
        /// reflects the same checks shown to the user.
        /// </summary>
        private void DoValidation()
        {
            PasswordError = ErrorFrom(ValidatePassword);
            ConfirmPasswordError = ErrorFrom(ValidateConfirmPassword);
            RaiseNavigateBothChanged();
        }

        private bool ValidatePassword(out string error)
        {
            string password = Password;

            if (string.IsNullOrEmpty(password))
            {
                error = Resources.ErrorRequired;
                return false;
            }

            if (!Model.IsValidPassword(password))
            {
                error = Resources.ErrorInvalid;
                return false;
            }

            error = string.Empty;
            return true;
        }

        private bool ValidateConfirmPassword(out string error)
        {
            string password = Password;
            string confirmPassword = ConfirmPassword;

            // Only report a mismatch once a password has been entered
            if (!string.IsNullOrEmpty(password) && password != confirmPassword)
            {
                error = Resources.ErrorPasswordNoMatch;
                return false;
            }

            error = string.Empty;
            return true;
        }

        /// <summary>
        /// Both validators are rerun on the current values rather than on the last throttled
        /// result. For example, an empty Password fails the first check with the required error,
        /// even though the mismatch check passes.
        /// </summary>
        public override bool CanNavigateNext => IsValid(ValidatePassword) && IsValid(ValidateConfirmPassword);

        protected override async Task<bool> NavigateNextImplementation()
        {
            // Storing the password cannot fail, so once Next is allowed it always succeeds.
            // Task.FromResult only satisfies the async signature.
            _model.ConfigurationData.Password = Password;
            return await Task.FromResult(true);
        }
    }
}
