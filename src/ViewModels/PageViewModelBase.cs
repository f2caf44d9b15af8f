using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using MultiSensorSetupWizard.Assets;
using MultiSensorSetupWizard.Models;
using ReactiveUI;

namespace MultiSensorSetupWizard.ViewModels;

/// <summary>
/// A base class for page view models.
/// </summary>
public abstract class PageViewModelBase : ViewModelBase, IActivatableViewModel
{
    #region navigate commands

    /// <summary>
    /// The <see cref="ReactiveCommand{TParam,TResult}"/> that navigates to the "next" (forwards) page.
    /// </summary>
    public ReactiveCommand<Unit, bool> NavigateNextCommand { get; }

    /// <summary>
    /// The <see cref="ReactiveCommand{TParam,TResult}"/> that navigates to the "previous" (backwards) page.
    /// </summary>
    public ReactiveCommand<Unit, bool> NavigatePreviousCommand { get; }

    private readonly ObservableAsPropertyHelper<bool> _isNavigateNextExecuting;
    private readonly ObservableAsPropertyHelper<bool> _isNavigatePreviousExecuting;

    /// <summary>
    /// Is true if and only if the <see cref="NavigateNextCommand"/> is currently running.
    /// </summary>
    public bool IsNavigateNextExecuting => _isNavigateNextExecuting.Value;

    /// <summary>
    /// Is true if and only if the <see cref="NavigatePreviousCommand"/> is currently running.
    /// </summary>
    public bool IsNavigatePreviousExecuting => _isNavigatePreviousExecuting.Value;

    private IObservable<bool> NavigateNextCommandImplementation()
    {
        // Runs on the main thread scheduler so that the property changes below and any UI state
        // touched by the override happen on the UI thread.
        return Observable.StartAsync(async () =>
        {
            // Any exception is logged and turned into false, so a failing override never faults
            // the command; to the caller it looks like navigation was refused.
            try
            {
                // Checked again inside the command because CanNavigateNext is virtual and may have
                // changed since the command's can-execute last updated, for example if the derived
                // class did not raise the change.
                if (!CanNavigateNext)
                {
                    return false;
                }

                // Old messages are cleared before the override runs so it can set fresh status or
                // error text; if navigation is refused early above, the old text stays.
                StatusText = string.Empty;
                ErrorText = string.Empty;

                // The override's result passes straight through: false keeps the host on this
                // page.
                return await NavigateNextImplementation();
            }
            catch (Exception e)
            {
                this.LogError(e, nameof(NavigateNextCommandImplementation));
                return false;
            }
        }, RxApp.MainThreadScheduler);
    }

    private IObservable<bool> NavigatePreviousCommandImplementation()
    {
        // Mirrors the forward command: runs on the main thread, rechecks the guard, clears
        // messages, and turns any exception into a logged false.
        return Observable.StartAsync(async () =>
        {
            try
            {
                // Rechecked here for the same reason as in the forward command: the virtual guard
                // may have changed without a notification.
                if (!CanNavigatePrevious)
                {
                    return false;
                }

                StatusText = string.Empty;
                ErrorText = string.Empty;

                return await NavigatePreviousImplementation();
            }
            catch (Exception e)
            {
                this.LogError(e, nameof(NavigatePreviousCommandImplementation));
                return false;
            }
        }, RxApp.MainThreadScheduler);
    }

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="PageViewModelBase"/> class.
    /// </summary>
    public PageViewModelBase()
    {
        // The can-execute stream only updates when CanNavigateNext raises a change, and a computed
        // override raises none by itself; derived classes must call RaiseNavigateNextChanged when
        // its inputs change.
        NavigateNextCommand = ReactiveCommand.CreateFromObservable(
            NavigateNextCommandImplementation,
            this.WhenAnyValue(x => x.CanNavigateNext));

        // As with the next command, changes to an override of CanNavigatePrevious reach the button
        // only through RaiseNavigatePreviousChanged.
        NavigatePreviousCommand = ReactiveCommand.CreateFromObservable(
            NavigatePreviousCommandImplementation,
            this.WhenAnyValue(x => x.CanNavigatePrevious));

        // Both IsExecuting helpers are set up after the commands exist, because they subscribe to
        // those commands.
        NavigateNextCommand.IsExecuting
            .ToProperty(this, x => x.IsNavigateNextExecuting, out _isNavigateNextExecuting);

        NavigatePreviousCommand.IsExecuting
            .ToProperty(this, x => x.IsNavigatePreviousExecuting, out _isNavigatePreviousExecuting);
    }

    /// <summary>
    /// The name of this page.
    /// </summary>
    public abstract string PageName { get; }

    /// <summary>
    /// The text to display in title bar. Defaults to the same as <see cref="PageName"/> but can be
    /// overridden if desired.
    /// </summary>
    public virtual string TitleBarText => PageName;

    /// <summary>
    /// The text to display in the next (forwards) button. Defaults to "Next" but can be overridden
    /// if desired.
    /// </summary>
    public virtual string NextButtonContent => Resources.Next;

    /// <summary>
    /// The text to display in the previous (back) button. Defaults to "Back" but can be overridden
    /// if desired.
    /// </summary>
    public virtual string PreviousButtonContent => Resources.Back;

    /// <summary>
    /// Whether the next button should be visible. Defaults to true.
    /// </summary>
    public virtual bool IsNextButtonVisible => true;

    /// <summary>
    /// Whether the previous button should be visible. Defaults to true.
    /// </summary>
    public virtual bool IsPreviousButtonVisible => true;

    /// <summary>
    /// Whether next navigation can be performed. Defaults to true.
    /// </summary>
    public virtual bool CanNavigateNext => true;

    /// <summary>
    /// Whether previous navigation can be performed. Defaults to true.
    /// </summary>
    public virtual bool CanNavigatePrevious => true;

    /// <summary>
    /// Manually forces the can execute of <see cref="NavigateNextCommand"/> to be re-evaluated.
    /// </summary>
    protected void RaiseNavigateNextChanged()
    {
        // Raising the change by name is enough to push a fresh value through the WhenAnyValue
        // streams passed to the commands as their can-execute.
        this.RaisePropertyChanged(nameof(CanNavigateNext));
    }

    /// <summary>
    /// Manually forces the can execute of <see cref="NavigatePreviousCommand"/> to be re-evaluated.
    /// </summary>
    protected void RaiseNavigatePreviousChanged()
    {
        this.RaisePropertyChanged(nameof(CanNavigatePrevious));
    }

    /// <summary>
    /// Manually forces the can execute of <see cref="NavigateNextCommand"/> and <see cref="NavigatePreviousCommand"/> to
    /// be re-evaluated.
    /// </summary>
    protected void RaiseNavigateBothChanged()
    {
        RaiseNavigateNextChanged();
        RaiseNavigatePreviousChanged();
    }

    /// <summary>
    /// Sometimes when navigating forwards (using <see cref="NavigateNextCommand"/>), we need to perform some
    /// potentially long running operation. This method is intended to be overridden by deriving classes to
    /// implement the required behaviour.
    /// </summary>
    /// <returns>True if navigation is allowed to proceed; otherwise false.</returns>
    protected virtual async Task<bool> NavigateNextImplementation()
    {
        // Default: allow forward navigation at once with no extra work.
        return await Task.FromResult(true);
    }

    /// <summary>
    /// Sometimes when navigating backwards (using <see cref="NavigatePreviousCommand"/>), we need to perform some
    /// potentially long running operation. This method is intended to be overridden by deriving classes to
    /// implement the required behaviour.
    /// </summary>
    /// <returns>True if navigation is allowed to proceed; otherwise false.</returns>
    protected virtual async Task<bool> NavigatePreviousImplementation()
    {
        // Default: allow backward navigation at once with no extra work.
        return await Task.FromResult(true);
    }

    private string _statusText = string.Empty;
    private string _errorText = string.Empty;

    /// <summary>
    /// A helper property for bindings to set the status text.
    /// </summary>
    public string StatusText
    {
        get => _statusText;
        set => this.RaiseAndSetIfChanged(ref _statusText, value);
    }

    /// <summary>
    /// A helper property for bindings to set the error text.
    /// </summary>
    public string ErrorText
    {
        get => _errorText;
        set => this.RaiseAndSetIfChanged(ref _errorText, value);
    }

    /// <summary>
    /// Summary information for this page. Defaults to returning null, meaning no summary.
    /// </summary>
    /// <returns>Null if there is no summary, else a non-empty <see cref="IEnumerable{T}"/> of <see cref="SummaryItem"/> objects.</returns>
    public virtual IEnumerable<SummaryItem>? Summary() => null;

    #region validation functions

    /// <summary>
    /// A delegate for a simple validation function.
    /// </summary>
    protected delegate bool ValidationFunction(out string error);

    /// <summary>
    /// A delegate for a validation function with an input value.
    /// </summary>
    /// <typeparam name="TInput">The type of input value.</typeparam>
    protected delegate bool ValidationWithInputFunction<in TInput>(TInput input, out string error);

    /// <summary>
    /// A delegate for a validation function with an output value.
    /// </summary>
    /// <typeparam name="TOutput">The type of output value.</typeparam>
    protected delegate bool ValidationAndParseFunction<TOutput>(out TOutput? output, out string error);

    /// <summary>
    /// A delegate for a validation function with an input value and an output value.
    /// </summary>
    /// <typeparam name="TInput">The type of input value.</typeparam>
    /// <typeparam name="TOutput">The type of output value.</typeparam>
    // ReSharper disable once TypeParameterCanBeVariant
    protected delegate bool ValidationWithInputAndParseFunction<in TInput, TOutput>(TInput input,
        out TOutput? output,
        out string error);

    /// <summary>
    /// Runs a validation and returns the error message if validation fails.
    /// If validation passes, returns <see cref="string.Empty"/>.
    /// </summary>
    /// <param name="validation">The <see cref="ValidationFunction"/> method to execute.</param>
    /// <returns>The error message if validation fails; otherwise <see cref="string.Empty"/>.</returns>
    protected static string ErrorFrom(ValidationFunction validation)
    {
        // The error text is returned only on failure; a validator that fails with an empty error
        // still gives string.Empty, so callers cannot tell that apart from success.
        return !validation(out var error) ? error : string.Empty;
    }

    /// <summary>
    /// Runs a validation and returns the error message if validation fails.
    /// If validation passes, returns <see cref="string.Empty"/>.
    /// </summary>
    /// <typeparam name="TInput">The type of the input.</typeparam>
    /// <param name="validation">The <see cref="ValidationWithInputFunction{T}"/> method to execute.</param>
    /// <param name="input">The input value to the validation function.</param>
    /// <returns>The error message if validation fails; otherwise <see cref="string.Empty"/>.</returns>
    protected static string ErrorFrom<TInput>(ValidationWithInputFunction<TInput> validation, TInput input)
    {
        return !validation(input, out var error) ? error : string.Empty;
    }

    /// <summary>
    /// Runs a validation and returns the error message if validation fails.
    /// If validation passes, returns <see cref="string.Empty"/>.
    /// </summary>
    /// <typeparam name="TOutput">The type of the output.</typeparam>
    /// <param name="validation">The <see cref="ValidationAndParseFunction{T}"/> method to execute.</param>
    /// <returns>The error message if validation fails; otherwise <see cref="string.Empty"/>.</returns>
    protected static string ErrorFrom<TOutput>(ValidationAndParseFunction<TOutput> validation)
    {
        // The parsed value is thrown away; use ValueFrom to keep it.
        return !validation(out _, out var error) ? error : string.Empty;
    }

    /// <summary>
    /// Runs a validation and returns the error message if validation fails.
    /// If validation passes, returns <see cref="string.Empty"/>.
    /// </summary>
    /// <typeparam name="TInput">The type of the input.</typeparam>
    /// <typeparam name="TOutput">The type of the output.</typeparam>
    /// <param name="validation">The <see cref="ValidationWithInputAndParseFunction{TInput,TOutput}"/> method to execute.</param>
    /// <param name="input">The input value to the validation function.</param>
    /// <returns>The error message if validation fails; otherwise <see cref="string.Empty"/>.</returns>
    protected static string ErrorFrom<TInput, TOutput>(ValidationWithInputAndParseFunction<TInput, TOutput> validation,
        TInput input)
    {
        return !validation(input, out _, out var error) ? error : string.Empty;
    }

    /// <summary>
    /// Runs a validation and returns a boolean result.
    /// </summary>
    /// <param name="validation">The <see cref="ValidationFunction"/> method to execute.</param>
    /// <returns>True if validation passes; otherwise false.</returns>
    protected static bool IsValid(ValidationFunction validation)
    {
        return validation(out _);
    }

    /// <summary>
    /// Runs a validation and returns a boolean result.
    /// </summary>
    /// <typeparam name="TInput">The type of the input.</typeparam>
    /// <param name="validation">The <see cref="ValidationWithInputFunction{T}"/> method to execute.</param>
    /// <param name="input">The input value to the validation function.</param>
    /// <returns>True if validation passes; otherwise false.</returns>
    protected static bool IsValid<TInput>(ValidationWithInputFunction<TInput> validation, TInput input)
    {
        return validation(input, out _);
    }

    /// <summary>
    /// Runs a validation and returns a boolean result.
    /// </summary>
    /// <typeparam name="TOutput">The type of the output.</typeparam>
    /// <param name="validation">The <see cref="ValidationAndParseFunction{T}"/> method to execute.</param>
    /// <returns>True if validation passes; otherwise false.</returns>
    protected static bool IsValid<TOutput>(ValidationAndParseFunction<TOutput> validation)
    {
        return validation(out _, out _);
    }

    /// <summary>
    /// Runs a validation and returns a boolean result.
    /// </summary>
    /// <typeparam name="TInput">The type of the input.</typeparam>
    /// <typeparam name="TOutput">The type of the output.</typeparam>
    /// <param name="validation">The <see cref="ValidationWithInputAndParseFunction{TInput,TOutput}"/> method to execute.</param>
    /// <param name="input">The input value to the validation function.</param>
    /// <returns>True if validation passes; otherwise false.</returns>
    protected static bool IsValid<TInput, TOutput>(ValidationWithInputAndParseFunction<TInput, TOutput> validation,
        TInput input)
    {
        return validation(input, out _, out _);
    }

    /// <summary>
    /// Run a validation and returns the parsed value and a boolean result.
    /// </summary>
    /// <param name="validation">The <see cref="ValidationAndParseFunction{T}"/> method to execute.</param>
    /// <param name="value">The output parsed value.</param>
    /// <typeparam name="TOutput">The type of the output.</typeparam>
    /// <returns>True if validation passes; otherwise false.</returns>
    protected static bool ValueFrom<TOutput>(ValidationAndParseFunction<TOutput> validation, out TOutput? value)
    {
        // The error text is thrown away; value holds whatever the validator wrote, even when it
        // returns false.
        return validation(out value, out _);
    }

    /// <summary>
    /// Run a validation and returns the parsed value and a boolean result.
    /// </summary>
    /// <typeparam name="TInput">The type of the input.</typeparam>
    /// <typeparam name="TOutput">The type of the output.</typeparam>
    /// <param name="validation">The <see cref="ValidationWithInputAndParseFunction{TInput,TOutput}"/> method to execute.</param>
    /// <param name="input">The input value to the validation function.</param>
    /// <param name="value">The output parsed value.</param>
    /// <returns>True if validation passes; otherwise false.</returns>
    protected static bool ValueFrom<TInput, TOutput>(ValidationWithInputAndParseFunction<TInput, TOutput> validation,
        TInput input,
        out TOutput? value)
    {
        return validation(input, out value, out _);
    }

    #endregion
    
    /// <summary>
    /// get the ViewModelActivator of the current Vm
    /// </summary>
    public ViewModelActivator Activator { get; } = new();


    /// <summary>
    /// No-op defaults so TriggerNext and TriggerPrevious are safe to call before HookTriggers or
    /// after ClearTriggers.
    /// </summary>
    private Action _triggerNext = () => { };
    private Action _triggerPrevious = () => { };

    /// <summary>
    /// Called from the page host to attach out trigger methods.
    /// </summary>
    /// <param name="triggerNext">The method that should be called when a next button has been clicked.</param>
    /// <param name="triggerPrevious">The method that should be called when a previous button has been clicked.</param>
    public void HookTriggers(Action triggerNext, Action triggerPrevious)
    {
        // A second call replaces the earlier triggers rather than adding to them.
        _triggerNext = triggerNext;
        _triggerPrevious = triggerPrevious;
    }

    /// <summary>
    /// Call from the page host when ready to clear out triggers.
    /// </summary>
    public void ClearTriggers() => HookTriggers(() => { }, () => { });


    /// <summary>
    /// Trigger a next navigation request.
    /// </summary>
    protected void TriggerNext() => _triggerNext();

    /// <summary>
    /// Trigger a previous navigation request.
    /// </summary>
    protected void TriggerPrevious() => _triggerPrevious();
}
