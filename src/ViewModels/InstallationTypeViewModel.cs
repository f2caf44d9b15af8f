/*
 * Lets the user pick the installation type and keeps the choice in step with the shared
 * configuration data. Activation copies the stored type in, then subscribes so each later
 * selection is written back. Summary reports the chosen type's description.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using MultiSensorSetupWizard.Models;
using ReactiveUI;
using static MultiSensorSetupWizard.Assets.Resources;

namespace MultiSensorSetupWizard.ViewModels
{
    public class InstallationTypeViewModel : PageViewModelBase
    {
        private readonly Model _model;

        public override string PageName => InstallationTypePageName;

        public override string TitleBarText => InstallationTypePageTitle;

        public InstallationTypeViewModel(Model model)
        {
            _model = model;

            this.WhenActivated(disposables =>
            {
                InstallationType = _model.ConfigurationData.InstallationType;

                // WhenAnyValue emits the current value immediately, which first writes the
                // just-loaded type back unchanged.
                this.WhenAnyValue(x => x.InstallationType)
                    .Subscribe(_ => _model.ConfigurationData.InstallationType = InstallationType)
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Summary looks up the selected type here, so these three entries are the types it can
        /// describe.
        /// </summary>
        public Dictionary<InstallationType, string> InstallationTypeDescriptions { get; } = new()
        {
            {InstallationType.EntryProtection, InstallationTypeEntryProtection},
            {InstallationType.FenceProtection, InstallationTypeFenceProtection},
            {InstallationType.OpenProtection, InstallationTypeOpenProtection}
        };

        private InstallationType _installationType;
        public InstallationType InstallationType
        {
            get { return _installationType; }
            set { this.RaiseAndSetIfChanged(ref _installationType, value); }
        }

        /// <summary>
        /// The enum's default value reports "Not Set"; any other value is looked up in
        /// InstallationTypeDescriptions.
        /// </summary>
        public override IEnumerable<SummaryItem?> Summary()
        {
            return
            [
                new() { Key = PageName, Results = [InstallationType == default ? "Not Set" : InstallationTypeDescriptions[InstallationType]] },
            ];
        }
    }
}
