using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Linq;
using MultiSensorSetupWizard.Models;
using ReactiveUI;


namespace MultiSensorSetupWizard.ViewModels;

/// <summary>
/// A view model for the rename device dialog.
/// </summary>
public class RenameDeviceDialogViewModel : ViewModelBase
{
    /// <summary>
    /// A delegate to validate a device name.
    /// </summary>
    public delegate bool NameValidator(string name, out string error);

    private readonly WelcomeViewModel.ConfiguredDeviceModel _device;
    private string _newName = string.Empty;
    private string _newNameError = string.Empty;
    private bool _noError = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="RenameDeviceDialogViewModel"/> class which provides name
    /// validation.
    /// </summary>
    /// <param name="device">The device to be renamed.</param>
    /// <param name="nameValidator">A method to do additional validation. Optional, can be null if not needed.</param>
    public RenameDeviceDialogViewModel(WelcomeViewModel.ConfiguredDeviceModel device, NameValidator? nameValidator = null)
    {
        _device = device;

        var displayNameCanExecute =
            this.WhenAnyValue(x => x.NoError)
                .DistinctUntilChanged();

        // Name validators are sometimes complicated and long running, and don't tolerate rapid-fire calling which occurs
        // on Windows when you remove a character while the cursor is at the front of the text. Since there seems to be
        // no way to turn off the double-key input bug in XAML, it seems we have to disable the CanExecute instead.
        // The kink we have to iron out is now that we might have left the newDeviceName in a bad state, so we need
        // a validity value that we check when we do actions, and a separate method to display error messages.

        if (nameValidator != null)
        {
            // Validation runs on the trimmed name and only when that trimmed text changes, so
            // adding or removing outer spaces does not re-run a validator that may be slow.
            this.WhenAnyValue(x => x.NewName, x => x.Trim())
                .DistinctUntilChanged()
                .Subscribe(newName =>
                {
                    // NoError drives the rename command's can-execute, so an invalid name disables
                    // Rename; the error text is shown as given, including empty on success.
                    NoError = nameValidator(newName, out var error);
                    NewNameError = error;
                });
        }

        // The command returns the trimmed name. Without a validator NoError stays true, so Rename
        // is always enabled, even for an empty name.
        RenameCommand = ReactiveCommand.Create(() => NewName.Trim(), displayNameCanExecute);
        // Null tells the caller the dialog was cancelled rather than renamed.
        CancelCommand = ReactiveCommand.Create<string?>(() => null);
    }

    /// <summary>
    /// The name of the device being renamed.
    /// </summary>
    public string DeviceName => _device.Name;

    /// <summary>
    /// The new name of the device, as typed into the text box.
    /// </summary>
    public string NewName
    {
        get => _newName;
        set => this.RaiseAndSetIfChanged(ref _newName, value);
    }

    /// <summary>
    /// An error, if any, when validating the new name.
    /// </summary>
    public string NewNameError
    {
        get => _newNameError;
        set => this.RaiseAndSetIfChanged(ref _newNameError, value);
    }

    /// <summary>
    /// True if and only if the new name is valid.
    /// </summary>
    public bool NoError
    {
        get => _noError;
        set => this.RaiseAndSetIfChanged(ref _noError, value);
    }

    /// <summary>
    /// Gets the rename command.
    /// </summary>
    public ReactiveCommand<Unit, string?> RenameCommand { get; }

    /// <summary>
    /// Gets the cancel command.
    /// </summary>
    public ReactiveCommand<Unit, string?> CancelCommand { get; }
}

/// <summary>
/// A view model for the rename device dialog, for use at design-time.
/// </summary>
public class DesignTimeRenameDeviceDialogViewModel : RenameDeviceDialogViewModel
{
    /// <summary>
    /// No validator is passed, so the design-time error text below is never overwritten.
    /// </summary>
    public DesignTimeRenameDeviceDialogViewModel() : base(new WelcomeViewModel.ConfiguredDeviceModel(
            new DesignTimeDeviceConfiguration()),
        nameValidator: null)
    {
        NewName = "New Device";
        NewNameError = "Error goes here!";
    }

    /// <summary>
    /// Only Name is readable; every other member throws, so this stub works only where the dialog
    /// reads DeviceName and nothing else.
    /// </summary>
    private sealed class DesignTimeDeviceConfiguration : IDeviceConfiguration
    {
        #pragma warning disable CS8765 // Nullability doesn't match overridden member (possibly because of nullability attributes).
        public string Name
        {
            get => "Device Name";
            [ExcludeFromCodeCoverage]
            set => throw new System.NotImplementedException();
        }
        #pragma warning restore CS8765

        public System.Net.IPAddress IpAddress
        {
            get => throw new System.NotImplementedException();
            // ReSharper disable once ValueParameterNotUsed
            [ExcludeFromCodeCoverage]
            set => throw new System.NotImplementedException();
        }

        public System.Net.NetworkInformation.PhysicalAddress MacAddress
        {
            get => throw new System.NotImplementedException();
            // ReSharper disable once ValueParameterNotUsed
            [ExcludeFromCodeCoverage]
            set => throw new System.NotImplementedException();
        }

        public string MdnsName
        {
            get => throw new System.NotImplementedException();
            // ReSharper disable once ValueParameterNotUsed
            [ExcludeFromCodeCoverage]
            set => throw new System.NotImplementedException();
        }

        public string RtspEndpoint
        {
            get => throw new System.NotImplementedException();
            // ReSharper disable once ValueParameterNotUsed
            [ExcludeFromCodeCoverage]
            set => throw new System.NotImplementedException();
        }

        public int NetworkManagerInstance
        {
            get => throw new System.NotImplementedException();
            // ReSharper disable once ValueParameterNotUsed
            [ExcludeFromCodeCoverage]
            set => throw new System.NotImplementedException();
        }

        public int NetworkManagerNode
        {
            get => throw new System.NotImplementedException();
            // ReSharper disable once ValueParameterNotUsed
            [ExcludeFromCodeCoverage]
            set => throw new System.NotImplementedException();
        }
    }
}
