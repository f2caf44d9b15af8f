// Plain stand-in for the maker's video player control: only the members the program calls. It renders
// no video, shows nothing and never raises FrameRendered, so the page shows its own "failed to load video".
using Avalonia.Controls;

namespace MultiSensor.Player.Avalonia;

public class PlayerControl : Control
{
    public event EventHandler? FrameRendered { add { } remove { } }

    public void Load(string address)
    {
    }

    public void Play()
    {
    }

    public void Stop()
    {
    }
}
