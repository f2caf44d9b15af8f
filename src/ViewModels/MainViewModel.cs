/*
 * Runs a setup wizard as an ordered list of page view models that share one Model, with
 * CurrentPage marking the step on screen. The Next, Previous and Finish commands first run the
 * current page's own command and only move when it returns true; Finish goes back to the first
 * page. Button commands and page-raised triggers both go through Navigate or NavigateFinish, which
 * log exceptions and stamp a finish time. That stamp lets button commands arriving within 250 ms
 * of the last one be rejected. Button visibility and enablement are observables built from page
 * position, page flags and whether a page command is executing.
 */
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;

namespace MultiSensorSetupWizard.ViewModels {
    public class MainViewModel : ViewModelBase {
        /// <summary>
        /// Placeholder page so _currentPage is never null before the constructor assigns the first
        /// real page; that first assignment calls ClearTriggers on this instance.
        /// </summary>
        private sealed class DefaultPageViewModel : PageViewModelBase {
            public override string PageName => string.Empty;
        }

        public Models.Model Model { get; }

        private Controls.TitleBarViewModel _titleBarViewModel = new Controls.TitleBarViewModel();
        public Controls.TitleBarViewModel TitleBarViewModel {
            get {
                return _titleBarViewModel;
            }
            set {
                this.RaiseAndSetIfChanged(ref _titleBarViewModel, value);
            }
        }

        private bool _isDialogShown = false;
        public bool IsDialogShown {
            get {
                return _isDialogShown;
            }

            set {
                this.RaiseAndSetIfChanged(ref _isDialogShown, value);
            }
        }

        public ObservableCollection<PageViewModelBase> Pages { get; } = [];

        private PageViewModelBase _currentPage = new DefaultPageViewModel();
        public PageViewModelBase CurrentPage {
            get {
                return _currentPage;
            }

            // Order matters: the outgoing page's triggers are cleared before the swap and the new
            // page's triggers are hooked after it, so only the visible page can move the wizard.
            // Hooked callbacks pass false and so skip the debounce check that button clicks get.
            set {
                _currentPage.ClearTriggers();
                this.RaiseAndSetIfChanged(ref _currentPage, value);
                _currentPage.HookTriggers(() => NavigateNext(false), () => NavigatePrevious(false));
            }
        }

        /// <summary>
        /// NextPage skips up to the current page and then one more, giving null on the last page.
        /// PreviousPage is the last page before the current one, giving null on the first page. For
        /// example, with ReviewViewModel current, NextPage is the FinishViewModel page.
        /// </summary>
        protected PageViewModelBase NextPage => Pages.SkipWhile(x => x != CurrentPage).Skip(1).FirstOrDefault();
        protected PageViewModelBase PreviousPage => Pages.TakeWhile(x => x != CurrentPage).LastOrDefault();

        public IObservable<bool> IsNavigateNextVisible { get; }
        public IObservable<bool> IsNavigatePreviousVisible { get; }
        public IObservable<bool> IsNavigateFinishVisible { get; }
        public IObservable<bool> IsBusy { get; }

        public ReactiveCommand<Unit, bool> NavigateNextCommand { get; }
        private IObservable<bool> NavigateNext(bool debounce) => Navigate(NextPage, CurrentPage.NavigateNextCommand, debounce);

        public ReactiveCommand<Unit, bool> NavigatePreviousCommand { get; }
        private IObservable<bool> NavigatePrevious(bool debounce) => Navigate(PreviousPage, CurrentPage.NavigatePreviousCommand, debounce);

        /// <summary>
        /// A null target returns false without running the page command. A page command result of
        /// false leaves the page unchanged. The finally block stamps the finish time on every path
        /// inside try, but a debounce rejection returns before try and does not reset the timer.
        /// </summary>
        private IObservable<bool> Navigate(PageViewModelBase? toPage, ReactiveCommand<Unit, bool> navigateCommand, bool debounce) {
            return Observable.StartAsync(async () => {
                if (debounce) {
                    if (CheckDebounce()) {
                        return false;
                    }
                }

                try {
                    if (toPage is null) {
                        return false;
                    }

                    if (!await navigateCommand.Execute()) {
                        return false;
                    }

                    CurrentPage = toPage;
                    return true;
                } catch (Exception ex) {
                    this.LogError(ex);
                    return false;
                } finally {
                    CommandFinished();
                }
            }, RxApp.MainThreadScheduler);
        }

        public ReactiveCommand<Unit, bool> NavigateFinishCommand { get; }
        /// <summary>
        /// The current page's next command acts as the completion check, then the wizard wraps to
        /// Pages[0]. There is no null check here, unlike Navigate.
        /// </summary>
        private IObservable<bool> NavigateFinish(bool debounce) {
            return Observable.StartAsync(async () => {
                if (debounce) {
                    if (CheckDebounce()) {
                        return false;
                    }
                }

                try {
                    if (!await CurrentPage.NavigateNextCommand.Execute()) {
                        return false;
                    }

                    CurrentPage = Pages[0];
                    return true;
                } catch (Exception ex) {
                    this.LogError(ex);
                    return false;
                } finally {
                    CommandFinished();
                }
            }, RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Starts at MinValue so the first command is never treated as too close to a previous one.
        /// </summary>
        DateTimeOffset _lastCommandFinished = DateTimeOffset.MinValue;
        readonly TimeSpan _debounceTimeout = TimeSpan.FromMilliseconds(250);

        private void CommandFinished() {
            _lastCommandFinished = RxApp.MainThreadScheduler.Now;
        }

        /// <summary>
        /// If a command finished at time t and another starts at t + 100 ms, dt is 100 ms, below
        /// 250, so this returns true and the new command yields false without running.
        /// </summary>
        private bool CheckDebounce() {
            var dt = RxApp.MainThreadScheduler.Now - _lastCommandFinished;
            if (dt < _debounceTimeout) {
                this.LogInfo($"Commands run too close together ({dt.TotalMilliseconds:0} ms).");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adapts a navigation method into the parameterless factory ReactiveCommand needs, always
        /// passing true so UI-bound commands are debounced.
        /// </summary>
        private static Func<IObservable<bool>> WithDebounce(Func<bool, IObservable<bool>> method) => () => method(true);

        public MainViewModel(IServiceProvider services) {
            Model = new Models.Model();

            // The insertion order here is the wizard's step order. ReviewViewModel also receives
            // the Pages collection itself.
            Pages.Add(ActivatorUtilities.CreateInstance<WelcomeViewModel>(services, Model));
            Pages.Add(ActivatorUtilities.CreateInstance<DiscoveryViewModel>(services, Model));
            Pages.Add(ActivatorUtilities.CreateInstance<FirmwareViewModel>(services, Model));
            Pages.Add(ActivatorUtilities.CreateInstance<NetworkingViewModel>(services, Model));
            Pages.Add(ActivatorUtilities.CreateInstance<DevicePasswordViewModel>(services, Model));
            Pages.Add(ActivatorUtilities.CreateInstance<InstallationTypeViewModel>(services, Model));
            Pages.Add(ActivatorUtilities.CreateInstance<InstallationPositionViewModel>(services, Model));
            Pages.Add(ActivatorUtilities.CreateInstance<AlarmZonesViewModel>(services, Model));
            Pages.Add(ActivatorUtilities.CreateInstance<RelayConfigurationViewModel>(services, Model));
            Pages.Add(ActivatorUtilities.CreateInstance<OperationModeViewModel>(services, Model));
            Pages.Add(ActivatorUtilities.CreateInstance<ReviewViewModel>(services, Pages, Model));
            Pages.Add(ActivatorUtilities.CreateInstance<FinishViewModel>(services, Model));
            // Assigning through the property hooks the first page's triggers and feeds the title
            // bar subscription below.
            CurrentPage = Pages[0];

            // Update title bar when input page changes
            this.WhenAnyValue(x => x.CurrentPage).Subscribe(page => TitleBarViewModel.Text = page.TitleBarText);

            // Next is shown only when a following page exists and the page allows the button.
            // Finish uses the same page flag but only when no following page exists, so at most
            // one of the two is visible.
            IsNavigateNextVisible = this.WhenAny(x => x.Pages, x => x.CurrentPage, (pages, current) => NextPage is not null && current.GetValue().IsNextButtonVisible).DistinctUntilChanged();
            IsNavigatePreviousVisible = this.WhenAny(x => x.Pages, x => x.CurrentPage, (pages, current) => PreviousPage is not null && current.GetValue().IsPreviousButtonVisible).DistinctUntilChanged();
            IsNavigateFinishVisible = this.WhenAny(x => x.Pages, x => x.CurrentPage, (pages, current) => NextPage is null && current.GetValue().IsNextButtonVisible).DistinctUntilChanged();
            // True while either of the current page's navigation commands executes. It
            // re-evaluates when CurrentPage changes, so it tracks the visible page.
            IsBusy = this.WhenAny(x => x.CurrentPage!.IsNavigateNextExecuting, x => x.CurrentPage!.IsNavigatePreviousExecuting,
                (isNavigateNextExecuting, isNavigatePreviousExecuting) => isNavigateNextExecuting.GetValue() || isNavigatePreviousExecuting.GetValue()).DistinctUntilChanged();

            // A button is enabled only when the page's flag is true, the button is visible and
            // nothing is busy. For example, can = true, visible = true and busy = true gives
            // false.
            IObservable<bool> CanNavigate(Expression<Func<MainViewModel, bool>> canNavigate, IObservable<bool> visible) => this.WhenAnyValue(canNavigate).CombineLatest(visible, (can, isVisible) => {
                return can & isVisible;
            }).CombineLatest(IsBusy, (can, busy) => can && busy == false).DistinctUntilChanged();

            var canNavigateNext = CanNavigate(x => x.CurrentPage.CanNavigateNext, IsNavigateNextVisible);
            var canNavigatePrevious = CanNavigate(x => x.CurrentPage.CanNavigatePrevious, IsNavigatePreviousVisible);
            // Finish reuses CanNavigateNext because NavigateFinish runs the page's next command.
            var canNavigateFinish = CanNavigate(x => x.CurrentPage.CanNavigateNext, IsNavigateFinishVisible);

            NavigateNextCommand = ReactiveCommand.CreateFromObservable(WithDebounce(NavigateNext), canNavigateNext);
            NavigatePreviousCommand = ReactiveCommand.CreateFromObservable(WithDebounce(NavigatePrevious), canNavigatePrevious);
            NavigateFinishCommand = ReactiveCommand.CreateFromObservable(WithDebounce(NavigateFinish), canNavigateFinish);

            // This command has no can-execute condition, so it stays available on every page.
            ExitConfigurationCommand = ReactiveCommand.CreateFromTask<Models.IDeviceConfiguration, bool?>(ExitConfiguration);
        }

        public Interaction<ExitConfigurationDialogViewModel, bool?> ExitConfigurationInteraction { get; } = new Interaction<ExitConfigurationDialogViewModel, bool?>();
        public ReactiveCommand<Models.IDeviceConfiguration, bool?> ExitConfigurationCommand { get; }
        /// <summary>
        /// Wraps the device in a dialog view model and returns whatever the interaction's handler
        /// supplies, which may be null.
        /// </summary>
        private async Task<bool?> ExitConfiguration(Models.IDeviceConfiguration device) {
            var vm = new ExitConfigurationDialogViewModel(device);
            return await ExitConfigurationInteraction.Handle(vm);
        }
    }
}
