/*
 * Backs the confirmation dialog shown on exit, with title, message and prompt chosen by whether a
 * device configuration is present.
 */
using System.Reactive;
using MultiSensorSetupWizard.Assets;
using MultiSensorSetupWizard.Models;
using ReactiveUI;

namespace MultiSensorSetupWizard.ViewModels
{
    public class ExitConfigurationDialogViewModel : ViewModelBase
    {
        private IDeviceConfiguration? _device;

        public ExitConfigurationDialogViewModel(IDeviceConfiguration? device)
        {
            _device = device;
            // Exit yields true when there is no device and false when there is one, while Cancel
            // yields null, so the caller can tell three outcomes apart.
            ExitCommand = ReactiveCommand.Create(() => (bool?)(_device == null));
            CancelCommand = ReactiveCommand.Create(() => (bool?)null);
        }

        public string ExitTitle => _device != null ? Resources.ExitConfigurationTitle : Resources.ExitConfigurationApplicationTitle;
        public string ExitMessage => _device != null ? Resources.ExitConfigurationMessage : Resources.ExitConfigurationApplicationMessage;
        /// <summary>
        /// With no device, the prompt is empty.
        /// </summary>
        public string ExitMessagePrompt => _device != null ? Resources.ExitConfigurationMessagePrompt : string.Empty;

        public ReactiveCommand<Unit, bool?> ExitCommand { get; }
        public ReactiveCommand<Unit, bool?> CancelCommand { get; }
    }
}
