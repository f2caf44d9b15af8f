/*
 * Wires the view model's four device interactions to dialogs while the view is active: the visual
 * root, if it implements IInteractionHandler, receives each interaction plus a factory for the
 * matching dialog, and every registration is disposed on deactivation.
 */
using MultiSensorSetupWizard.ViewModels;

using ReactiveUI;

using System.Reactive.Disposables;

using Avalonia.ReactiveUI;
using Avalonia.VisualTree;

namespace MultiSensorSetupWizard.Views;

public partial class WelcomeView : ReactiveUserControl<WelcomeViewModel> {

	public WelcomeView() {
		this.InitializeComponent();
		this.WhenActivated((CompositeDisposable disposables) => {
			var viewModel = ViewModel;
			// With no view model at activation, nothing is registered for that activation.
			if (viewModel is null) return;

			// A root that is not an IInteractionHandler leaves all four interactions without
			// handlers from this view.
			if (this.GetVisualRoot() is IInteractionHandler handler) {
				viewModel.AddDeviceInteraction.RegisterHandler(async (interaction) => {
					// The factory lambda builds a fresh dialog each time an interaction is raised.
					await handler.DoInteractionAsync(interaction, () => new AddDeviceDialog());
				}).DisposeWith(disposables);

				viewModel.DeleteDeviceInteraction.RegisterHandler(async (interaction) => {
					await handler.DoInteractionAsync(interaction, () => new DeleteDeviceDialog());
				}).DisposeWith(disposables);

				viewModel.RenameDeviceInteraction.RegisterHandler(async (interaction) => {
					await handler.DoInteractionAsync(interaction, () => new RenameDeviceDialog());
				}).DisposeWith(disposables);

				viewModel.ConfigureDeviceInteraction.RegisterHandler(async (interaction) => {
					await handler.DoInteractionAsync(interaction, () => new ConfigureDeviceDialog());
				}).DisposeWith(disposables);
			}
		});
	}
}
