using Avalonia.Controls;
using Avalonia.ReactiveUI;
using System.Reactive.Disposables;
using System.Runtime.InteropServices;
using static System.Runtime.InteropServices.RuntimeInformation;

namespace MultiSensorSetupWizard.Views;

internal static class ReactiveWindowExtensions
{
    public static void RemoveDefaultTitleBar<T>(this ReactiveWindow<T> window)
        where T : class
    {
        // Support for this is quite limited on Mac and Linux.
        // This only works as expected on Windows.
        if (!IsOSPlatform(OSPlatform.Windows))
            return;

        // Extending the client area lets the window's own content draw where the title bar was, so
        // the view must provide its own drag and caption controls.
        window.ExtendClientAreaToDecorationsHint = true;
        window.ExtendClientAreaChromeHints = Avalonia.Platform.ExtendClientAreaChromeHints.NoChrome;
        window.ExtendClientAreaTitleBarHeightHint = -1;
        // BorderOnly keeps the resize border while dropping the system title bar.
        window.SystemDecorations = SystemDecorations.BorderOnly;
    }
}
