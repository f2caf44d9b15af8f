using Avalonia.Threading;
using MultiSensor.Player.Avalonia;

namespace MultiSensorSetupWizard.Controls;

/// <summary>
/// Provides access to a single instance of <see cref="PlayerControl"/>
/// This class exists to prevent issues with <see cref="AvalonGStreamerPlayer"/>
/// when it's UI control is destroyed and recreated multiple times.
/// </summary>
internal sealed class PlayerControlCache
{
    private static PlayerControl s_playerControl;

    public static PlayerControl GetPlayerControl()
    {
        // Throws unless called on the UI thread, since the shared instance is created and
        // reparented there.
        Dispatcher.UIThread.VerifyAccess();

        if (s_playerControl == null)
        {
            s_playerControl = new();
        }

        // An Avalonia control can have only one parent, so it is detached from its old panel
        // before the caller adds it elsewhere.
        if (s_playerControl.Parent is Avalonia.Controls.Panel currentParent)
            currentParent.Children.Remove(s_playerControl);

        return s_playerControl;
    }

    /// <summary>
    /// The next GetPlayerControl call creates a fresh instance.
    /// </summary>
    public static void Clear() => s_playerControl = null;
}
