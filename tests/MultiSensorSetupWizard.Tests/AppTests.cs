/*
 * Starts the app through AppHarness and checks that the main view model opens on Welcome and that
 * a WelcomeView appears in the visual tree.
 */
using Avalonia.VisualTree;
using MultiSensorSetupWizard.ViewModels;
using MultiSensorSetupWizard.Views;

namespace MultiSensorSetupWizard.Tests;

[Collection("App")]
public class AppTests
{
    [Fact]
    public Task AppOpensMainViewOnTheWelcomePage() => AppHarness.Run(async (view, main) =>
    {
        Assert.IsType<WelcomeViewModel>(main.CurrentPage);
        await AppHarness.Until(() => view.GetVisualDescendants().OfType<WelcomeView>().Any());
    });
}
