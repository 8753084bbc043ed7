using MelveNex.AdminApp.Services;
using MelveNex.AdminApp.Views;
using Plugin.Fingerprint;

namespace MelveNex.AdminApp.Tests;

public class SignInTests
{
    [Fact]
    public async Task OpensAtLoginWhenSignedOutAndAtTheTabsWhenATokenIsSaved()
    {
        await using var app = await AppHarness.StartAsync();
        Assert.IsType<LoginPage>(app.Phone.Window.Page);

        app.Service<SettingsService>().Token = "saved-token";
        app.Restart();

        Assert.IsType<AppShell>(app.Phone.Window.Page);
        Assert.IsType<DashboardPage>(app.Phone.CurrentPage);
    }
}
