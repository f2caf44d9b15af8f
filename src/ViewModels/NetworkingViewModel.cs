/*
 * Presents and edits the device's network settings on one wizard page. On each activation it
 * copies the IP address, subnet, gateway and DHCP choice from the shared model's configuration
 * data, starts a lookup for the address the device is reached at, and validates the three static
 * fields. Subscriptions revalidate after typing pauses, refresh navigation state when the DHCP
 * choice changes, and reload the stored static values when DHCP is turned off. Next parses and
 * writes the addresses back only for static addressing, then sets one of DisableDhcp and
 * DisableStaticIp and clears the other. The summary lists either DHCP or the three fields as
 * typed.
 */
using MultiSensorSetupWizard.Assets;
using MultiSensorSetupWizard.Models;
using MultiSensorSetupWizard.Views;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Net;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace MultiSensorSetupWizard.ViewModels
{
    public class NetworkingViewModel : PageViewModelBase
    {
        /// <summary>
        /// Shared model, read on every activation and written on Next, so the chosen settings reach
        /// the rest of the wizard through it.
        /// </summary>
        private readonly Model _model;
        public override string PageName => Resources.NetworkingPageName;
        public override string TitleBarText => Resources.NetworkingPageTitle;

        private string _dhcpIpAddress = string.Empty;
        private string _ipAddress = string.Empty;
        private string _subnet = string.Empty;
        private string _gateway = string.Empty;
        private string _dhcpIpAddressError = string.Empty;
        private string _ipAddressError = string.Empty;
        private string _subnetError = string.Empty;
        private string _gatewayError = string.Empty;
        /// <summary>
        /// Starts true, but activation overwrites it from the stored DisableDhcp flag.
        /// </summary>
        private bool _useDhcp = true;

        public string DhcpIpAddress
        {
            get => _dhcpIpAddress;
            set => this.RaiseAndSetIfChanged(ref _dhcpIpAddress, value);
        }

        public string IpAddress
        {
            get => _ipAddress;
            set => this.RaiseAndSetIfChanged(ref _ipAddress, value);
        }

        public string Subnet
        {
            get => _subnet;
            set => this.RaiseAndSetIfChanged(ref _subnet, value);
        }

        public string Gateway
        {
            get => _gateway;
            set => this.RaiseAndSetIfChanged(ref _gateway, value);
        }

        public string DhcpIpAddressError
        {
            get => _dhcpIpAddressError;
            set => this.RaiseAndSetIfChanged(ref _dhcpIpAddressError, value);
        }

        public string IpAddressError
        {
            get => _ipAddressError;
            set => this.RaiseAndSetIfChanged(ref _ipAddressError, value);
        }

        public string SubnetError
        {
            get => _subnetError;
            set => this.RaiseAndSetIfChanged(ref _subnetError, value);
        }

        public string GatewayError
        {
            get => _gatewayError;
            set => this.RaiseAndSetIfChanged(ref _gatewayError, value);
        }

        public bool UseDhcp
        {
            get => _useDhcp;
            set => this.RaiseAndSetIfChanged(ref _useDhcp, value);
        }

        public NetworkingViewModel(Model model)
        {
            _model = model;
            // Subscriptions made in OnActivation are added to the disposables passed in, so they
            // end on deactivation and do not pile up across repeated visits.
            this.WhenActivated(OnActivation);
        }

        private void OnActivation(CompositeDisposable disposables)
        {
            // Fields are re-read from the model on every activation, so unsaved edits from an
            // earlier visit are dropped.
            IpAddress = _model.ConfigurationData.IpAddress.ToString();
            Subnet = _model.ConfigurationData.Subnet.ToString();
            Gateway = _model.ConfigurationData.Gateway.ToString();
            // DHCP counts as on unless DisableDhcp is set; flags holding only DisableStaticIp give
            // UseDhcp true.
            UseDhcp = !_model.ConfigurationData.NetworkConfigurations.HasFlag(NetworkConfigurations.DisableDhcp);

            // Runs without being awaited; the displayed address may update after activation
            // finishes, and a missing connection gives an empty host, which is shown as it is.
            SetDhcpIpAddress(_model.ConnectionInfo?.Address.Host ?? string.Empty, _model.InitiallyDhcp);
            // Validates at once, because the throttled subscription below only reacts after 250 ms
            // without further changes.
            DoValidation();

            // Edits to any of the three fields within 250 ms of each other collapse into one
            // validation, run on the main thread scheduler so the error properties change on the
            // UI thread.
            this.WhenAnyValue(
                x => x.IpAddress,
                x => x.Subnet,
                x => x.Gateway)
                .Throttle(TimeSpan.FromMilliseconds(250), RxApp.MainThreadScheduler).Subscribe(_ => DoValidation()).DisposeWith(disposables);

            // CanNavigateNext depends on UseDhcp, so a toggle must refresh navigation state even
            // when no field text changed.
            this.WhenAnyValue(
                x => x.UseDhcp).Subscribe(_ =>
                {
                    RaiseNavigateBothChanged();
                }).DisposeWith(disposables);

            // WhenAnyValue also emits the current value on subscribing, so this runs once at
            // activation if DHCP is already off; switching to static later discards typed values
            // and restores the stored ones.
            this.WhenAnyValue(
                x => x.UseDhcp).Where(useDhcp => !useDhcp).Subscribe(_ =>
                {
                    IpAddress = _model.ConfigurationData.IpAddress.ToString();
                    Subnet = _model.ConfigurationData.Subnet.ToString();
                    Gateway = _model.ConfigurationData.Gateway.ToString();
                    DoValidation();
                }).DisposeWith(disposables);
        }

        /// <summary>
        /// As an async void method its caller cannot await it or see its exceptions, which is why
        /// every failure is caught inside; a device not on DHCP at the start gets the placeholder
        /// text and no lookup.
        /// </summary>
        private async void SetDhcpIpAddress(string host, bool initiallyDhcp)
        {
            if (!initiallyDhcp)
            {
                DhcpIpAddress = Resources.ToBeAssigned;
                return;
            }

            try
            {
                // The raw host is shown first so the field keeps it if lookup returns no
                // addresses. An empty host is not looked up, as that gives this computer's
                // addresses.
                DhcpIpAddress = host;
                DhcpIpAddressError = string.Empty;
                if (string.IsNullOrEmpty(host))
                {
                    return;
                }

                // Resolves a host name to its addresses; only the first one returned is shown.
                var addresses = await Dns.GetHostAddressesAsync(host);
                if (addresses.Length < 1)
                {
                    return;
                }

                DhcpIpAddress = addresses[0].ToString();
            }
            catch (Exception ex)
            {
                // On any failure the error is shown while DhcpIpAddress keeps the raw host set
                // above.
                this.LogError(ex);
                DhcpIpAddressError = Resources.ErrorCouldNotResolveDhcpIpAddress;
            }
        }

        /// <summary>
        /// All three fields are checked even with DHCP on, so their error text stays current for
        /// when static addressing is chosen.
        /// </summary>
        private void DoValidation()
        {
            IpAddressError = ErrorFrom(AddressValidator, IpAddress);
            SubnetError = ErrorFrom(AddressValidator, Subnet);
            GatewayError = ErrorFrom(AddressValidator, Gateway);

            RaiseNavigateBothChanged();
        }

        /// <summary>
        /// Empty text gives the required error and unparsable text the invalid-address error; both
        /// failures set IPAddress.None so the out value is always assigned.
        /// </summary>
        private static bool ValidateAddress(string address, out IPAddress value, out string error)
        {
            if (string.IsNullOrEmpty(address))
            {
                value = IPAddress.None;
                error = Resources.ErrorRequired;
                return false;
            }

            if (!IpAddressValidator.IsValidIpAddress(address, out var ip) || ip == null)
            {
                value = IPAddress.None;
                error = Resources.ErrorInvalidIpAddress;
                return false;
            }

            value = ip;
            error = string.Empty;
            return true;
        }

        /// <summary>
        /// Method group converted to the delegate type taken by the base class helpers IsValid,
        /// ErrorFrom and ValueFrom.
        /// </summary>
        private static ValidationWithInputAndParseFunction<string, IPAddress> AddressValidator => ValidateAddress;

        /// <summary>
        /// With DHCP on the static fields are ignored, so invalid text in them does not block Next.
        /// </summary>
        public override bool CanNavigateNext => UseDhcp || (IsValid(AddressValidator, IpAddress) &&
            IsValid(AddressValidator, Subnet) &&
            IsValid(AddressValidator, Gateway));

        protected override async Task<bool> NavigateNextImplementation()
        {

            // Fields are parsed again here because the error properties can trail the latest edit
            // by the 250 ms throttle.
            if (!UseDhcp)
            {
                if (!ValueFrom(AddressValidator, IpAddress, out var ip))
                {
                    return false;
                }

                if (!ValueFrom(AddressValidator, Subnet, out var subnet))
                {
                    return false;
                }

                if (!ValueFrom(AddressValidator, Gateway, out var gateway))
                {
                    return false;
                }

                // The model is written only after all three parse, so a failure leaves the stored
                // addresses untouched; with DHCP on they are kept as they were.
                _model.ConfigurationData.IpAddress = ip;
                _model.ConfigurationData.Subnet = subnet;
                _model.ConfigurationData.Gateway = gateway;
            }

            // Copied to a local because a property cannot be passed by ref.
            var networkConfigurations = _model.ConfigurationData.NetworkConfigurations;
            UpdateNetworkConfigurations(ref networkConfigurations, NetworkConfigurations.DisableDhcp, !UseDhcp);
            UpdateNetworkConfigurations(ref networkConfigurations, NetworkConfigurations.DisableStaticIp, UseDhcp);
            _model.ConfigurationData.NetworkConfigurations = networkConfigurations;

            // No asynchronous work happens; the result is wrapped only to match the Task
            // signature.
            return await Task.FromResult(true);
        }

        /// <summary>
        /// Sets or clears one flag and keeps the others; DisableDhcp|DisableStaticIp with flag
        /// DisableStaticIp and set false leaves DisableDhcp.
        /// </summary>
        private static void UpdateNetworkConfigurations(ref NetworkConfigurations networkConfigurations, NetworkConfigurations flag, bool set)
        {
            if (set)
            {
                networkConfigurations |= flag;
                return;
            }

            networkConfigurations = networkConfigurations & ~flag;
        }

        /// <summary>
        /// Reports the field text as typed, not the parsed values stored in the model.
        /// </summary>
        public override IEnumerable<SummaryItem> Summary()
        {
            if (UseDhcp)
            {
                yield return new SummaryItem() { Key = "DHCP", Results = ["Enabled"] };
                yield break;
            }

            yield return new SummaryItem() { Key = "IP Address", Results = [IpAddress] };
            yield return new SummaryItem() { Key = "Subnet", Results = [Subnet] };
            yield return new SummaryItem() { Key = "Gateway", Results = [Gateway] };
        }
    }
}
