/*
 * Shows a cached video player inside a panel and plays the Address stream once the enclosing
 * "PageContainer" transition has brought this page in, or at once when there is no such ancestor.
 * Playback stops when that container transitions away or the control deactivates. Load/Play and
 * Stop run on background tasks that are kept strictly one after another, because each new one
 * first waits on the UI thread for the previous one, and IsBusy stays true while the latest runs.
 * Each start also begins a five-second check that, if fewer than two frames have rendered, shows a
 * failure message and sets CanRetry. The start, stop and wait methods check that they are on the
 * UI thread.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using ReactiveUI;
using MultiSensor.Player.Avalonia;

namespace MultiSensorSetupWizard.Controls;

public partial class PlayerControlCombined : ReactiveUserControl<object>
{
    public static readonly StyledProperty<string> AddressProperty = AvaloniaProperty.Register<PlayerControlCombined, string>("Address", string.Empty);
    public string Address { get => GetValue(AddressProperty); set => SetValue(AddressProperty, value); }

    public static readonly StyledProperty<bool> CanRetryProperty = AvaloniaProperty.Register<PlayerControlCombined, bool>("CanRetry", false);
    public bool CanRetry { get => GetValue(CanRetryProperty); set => SetValue(CanRetryProperty, value); }

    public static readonly StyledProperty<bool> IsBusyProperty = AvaloniaProperty.Register<PlayerControlCombined, bool>("IsBusy", false);
    public bool IsBusy { get => GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }

    /// <summary>
    /// The player currently in the panel; null means nothing is playing, which StopVideo treats as
    /// nothing to stop.
    /// </summary>
    private PlayerControl? _player;
    private readonly TimeSpan _retryTimeout = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Frames needed within the timeout to count as loaded, so one frame after five seconds still
    /// reports failure.
    /// </summary>
    private readonly int _frameMinimum = 2;
    
    private int _framesRendered;
    /// <summary>
    /// Gates restarts on address changes; reset on every activation so a reactivated control waits
    /// for its transition again.
    /// </summary>
    private bool _transitionComplete;

    private Task? _previousPlayerTask;
    /// <summary>
    /// Generation counter: each retry check captures its value, and only the check matching the
    /// current value may report failure.
    /// </summary>
    private int _retryCheck;

    public PlayerControlCombined()
    {
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
            _transitionComplete = false;

            // The property's change stream is class-wide, so only this control's own address
            // changes restart it, once its transition is done.
            AddressProperty.Changed
                .Where(e => e.Sender == this)
                .Subscribe(e =>
                {
                    if (_transitionComplete) StartVideo();
                })
                .DisposeWith(disposables);

            var pageContainer = FindAncestorTransitionContentControl("PageContainer");
            // The handler is added before the null check; with no container, playback starts right
            // away instead of waiting for a transition.
            pageContainer?.AddHandler(TransitioningContentControl.TransitionCompletedEvent, PageContainer_TransitionCompleted);

            if (pageContainer is null)
            {
                _transitionComplete = true;
                StartVideo();
            }

            disposables.Add(Disposable.Create(
                () =>
                {
                    pageContainer?.RemoveHandler(TransitioningContentControl.TransitionCompletedEvent, PageContainer_TransitionCompleted);
                    StopVideo();
                }));
        });
    }

    private void PageContainer_TransitionCompleted(object? sender, TransitionCompletedEventArgs e)
    {
        // The parent's DataContext being the transition target means this page is arriving.
        if (e.To == Parent?.DataContext)
        {
            _transitionComplete = true;
            StartVideo();
        }

        if (e.From == Parent?.DataContext)
        {
            StopVideo();
        }
    }

    private void StartPlayerTask(Action action)
    {
        // Blocks the UI thread until the previous load or stop finishes, so a Stop never overlaps
        // a Load still in progress.
        WaitPlayerTask();

        IsBusy = true;

        // The field is set before the continuation is attached, so the continuation compares
        // against this task.
        var task = _previousPlayerTask = Task.Run(action);
        task.ContinueWith(_ =>
        {
            // Only the latest task clears the flag, so a task queued after this one keeps it set.
            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                if (_previousPlayerTask == task)
                    IsBusy = false;
            });
        });
    }

    private void WaitPlayerTask()
    {
        // Access stays on the UI thread, so _previousPlayerTask is only read and written there.
        Avalonia.Threading.Dispatcher.UIThread.VerifyAccess();
        _previousPlayerTask?.Wait();
        _previousPlayerTask = null;
    }

    private void StartVideo()
    {
        Avalonia.Threading.Dispatcher.UIThread.VerifyAccess();

        // Stopping first keeps at most one player in the panel with the frame handler attached.
        StopVideo();

        var player = PlayerControlCache.GetPlayerControl();
        PlayerContainer.Children.Insert(2, player);
        _player = player;

        // The check starts before the empty-address return, so it also runs when nothing is
        // loaded.
        StartRetryCheck();

        _framesRendered = 0;
        player.FrameRendered += PlayerControl_FrameRendered;

        // Read here on the UI thread, because the background task cannot read the styled property.
        var address = Address;
        if (string.IsNullOrEmpty(address))
            return;

        StartPlayerTask(() =>
        {
            try
            {
                player.LogDebug($"Starting player '{address}' ...");
                player.Load(address);
                player.Play();
                player.LogDebug("Player started");
            }
            catch (Exception ex)
            {
                player.LogError($"Player failed to start: {ex}");
            }
        });
    }

    private void StopVideo()
    {
        Avalonia.Threading.Dispatcher.UIThread.VerifyAccess();

        var player = _player;
        // Cleared before any other work, so a nested StopVideo call finds no player and returns.
        _player = null;
        if (player is null)
            return;

        WaitPlayerTask();

        player.FrameRendered -= PlayerControl_FrameRendered;
        // The player leaves the panel right away, while Stop finishes in the background.
        PlayerContainer.Children.Remove(player);

        StartPlayerTask(() =>
        {
            try
            {
                player.LogDebug($"Stopping player...");
                player.Stop();
                player.LogDebug("Player stopped");
            }
            catch (Exception ex)
            {
                player.LogError($"Player failed to stop: {ex}");
            }
        });
    }

    private void StartRetryCheck()
    {
        Message.Text = Assets.Resources.LoadingVideo;
        CanRetry = false;
        // Captured so that a later restart, which increments the counter, makes this check stale.
        var check = ++_retryCheck;

        Task.Run(async () =>
        {
            await Task.Delay(_retryTimeout);
            // The frame count is read off the UI thread without locking.
            if (_framesRendered >= _frameMinimum)
                return;

            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            {
                // A restart within the timeout started a newer check, which alone may fail it.
                if (check != _retryCheck)
                    return;

                Message.Text = Assets.Resources.FailedToLoadVideo;
                CanRetry = true;
            });
        });
    }

    private void PlayerControl_FrameRendered(object? sender, EventArgs e)
    {
        // Raised by the current player only; reset to zero in StartVideo.
        _framesRendered++;
    }

    private void Retry_Click(object? sender, RoutedEventArgs e)
    {
        StopVideo();
        // The cache is cleared only after the old player has been stopped and removed, so
        // StartVideo asks the cache for a player afresh.
        PlayerControlCache.Clear();
        StartVideo();
    }

    /// <summary>
    /// Returns null when no TransitioningContentControl ancestor has that name.
    /// </summary>
    private TransitioningContentControl? FindAncestorTransitionContentControl(string name)
    {
        // Walk up the logical tree and find the first control with the specified name.
        return this
            .GetLogicalAncestors()
            .OfType<TransitioningContentControl>()
            .FirstOrDefault(ancestor => ancestor.Name == name);
    }
}
