/*
 * A title bar control that exposes a bindable Text property and closes its hosting window when its
 * close button is clicked; it only takes effect on Windows.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using System.Runtime.InteropServices;

namespace MultiSensorSetupWizard.Controls
{
    public partial class DialogTitleBarControl : ReactiveUserControl<object>
    {
        public static readonly Avalonia.StyledProperty<string> TextProperty =
                Avalonia.AvaloniaProperty.Register<DialogTitleBarControl, string>(nameof(Text));

        public string Text
        {
            get { return this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }

        public DialogTitleBarControl()
        {
            InitializeComponent();
            // On other platforms the control hides itself and returns before the click handler is
            // attached, so its close button does nothing there.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                this.IsVisible = false;
                return;
            }

            this.CloseButton.Click += CloseWindow;
        }

        private void CloseWindow(object? sender, RoutedEventArgs e)
        {
            // The click only closes something when the control's visual root is a Window.
            if (this.VisualRoot is Window w)
                w.Close();
        }
    }
}
