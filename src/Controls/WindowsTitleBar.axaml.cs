/*
 * A user control that shows a close button for the window that contains it on Windows. On every
 * other operating system it hides itself.
 */
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;


namespace MultiSensorSetupWizard.Controls
{
    public partial class WindowsTitleBar : ReactiveUserControl<TitleBarViewModel>
    {
        public static readonly StyledProperty<bool> IsTitleBarProperty =
          AvaloniaProperty.Register<WindowsTitleBar, bool>(nameof(IsTitleBar), false);

        public bool IsTitleBar
        {
            get => GetValue(IsTitleBarProperty);
            set => SetValue(IsTitleBarProperty, value);
        }

        public WindowsTitleBar()
        {
            InitializeComponent();

            // Not supported on non-Windows OSes.  Don't display the title bar in that case.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                IsVisible = false;
                // Returning here skips the Click wiring, so the hidden button does nothing.
                return;
            }

            CloseButton.Click += CloseWindow;
        }

        #region Helpers
        private void CloseWindow(object? sender, RoutedEventArgs e)
        {
            // If the control is not inside a Window, nothing is closed.
            if (VisualRoot is Window window)
            {
                window.Close();
            }
        }
        #endregion
    }
}
