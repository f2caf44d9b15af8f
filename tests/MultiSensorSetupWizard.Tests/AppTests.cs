using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Threading;
using Avalonia.VisualTree;
using MultiSensorSetupWizard.ViewModels;
using MultiSensorSetupWizard.Views;

namespace MultiSensorSetupWizard.Tests;

public class AppTests
{
    [Fact]
    public void AppOpensMainViewOnTheWelcomePage()
    {
        // The program's own app configuration (Skia drawing included), with the headless platform in place of the desktop one.
        var lifetime = new ClassicDesktopStyleApplicationLifetime();
        Program.BuildAvaloniaApp().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false }).SetupWithLifetime(lifetime);

        var view = Assert.IsType<MainView>(lifetime.MainWindow);
        view.Show();
        Dispatcher.UIThread.RunJobs();

        Assert.IsType<WelcomeViewModel>(Assert.IsType<MainViewModel>(view.DataContext).CurrentPage);
        Assert.Single(view.GetVisualDescendants().OfType<WelcomeView>());
    }
}
