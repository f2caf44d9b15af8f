/*
 * Backs a dialog that asks for a new device name. When a validator is given, each trimmed change
 * of NewName runs it, and the result sets NoError and NewNameError. NoError in turn enables or
 * disables AddCommand. AddCommand yields the trimmed name and CancelCommand yields null, so a
 * caller can tell the two outcomes apart from the result.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;

namespace MultiSensorSetupWizard.ViewModels
{
    public class AddDeviceDialogViewModel : ViewModelBase
    {
        public delegate bool NameValidator(string name, out string error);

        public AddDeviceDialogViewModel(NameValidator? nameValidator = null)
        {
            var noErrorObservable = this.WhenAnyValue(x => x.NoError)
                .DistinctUntilChanged();

            if (nameValidator != null)
            {
                // WhenAnyValue also emits the current empty name on subscription, so the validator
                // runs once at construction and can disable Add before anything is typed. Trimming
                // before DistinctUntilChanged means "Cam" followed by "Cam " is validated only
                // once.
                this.WhenAnyValue(x => x.NewName)
                    .Select(name => name.Trim())
                    .DistinctUntilChanged()
                    .Subscribe(newName =>
                    {
                        NoError = nameValidator(newName, out var error);
                        NewNameError = error;
                    });
            }

            // Without a validator NoError is never changed from true, so Add stays enabled even
            // for an empty name. The name is trimmed again at execute time, matching what the
            // validator saw.
            AddCommand = ReactiveCommand.Create(() => NewName.Trim(), noErrorObservable);
            CancelCommand = ReactiveCommand.Create(static () => (string?)null);
        }

        public ReactiveCommand<Unit, string?> AddCommand { get; }
        public ReactiveCommand<Unit, string?> CancelCommand { get; }

        private string _newName = string.Empty;
        public string NewName { get => _newName; set => this.RaiseAndSetIfChanged(ref _newName, value); }

        private string _newNameError = string.Empty;
        public string NewNameError { get => _newNameError; set => this.RaiseAndSetIfChanged(ref _newNameError, value); }

        private bool _noError = true;
        public bool NoError { get => _noError; set => this.RaiseAndSetIfChanged(ref _noError, value); }
    }

    public class DesignTimeAddDeviceDialogViewModel : AddDeviceDialogViewModel
    {
        public DesignTimeAddDeviceDialogViewModel()
            : base()
        {
            NewName = "New Device";
            NewNameError = "Error goes here!";
        }
    }
}
