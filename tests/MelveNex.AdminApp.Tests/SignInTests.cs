/*
 * Covers signing in and what the app opens at: the login page or the tab shell depending on a
 * saved token. It also covers rejected and empty credentials, remembered passwords, fingerprint
 * unlock and the polling that raises message alerts. Settings are changed through SettingsService,
 * and RestartAsync starts the app again with the same stored settings.
 */
using MelveNex.AdminApp.Services;
using MelveNex.AdminApp.ViewModels;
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

        // An arbitrary string as the saved token still opens the tabs at start.
        app.Service<SettingsService>().Token = "saved-token";
        await app.RestartAsync();

        Assert.IsType<AppShell>(app.Phone.Window.Page);
        Assert.IsType<DashboardPage>(app.Phone.CurrentPage);
    }

    [Fact]
    public async Task ASavedSignInStillHoldsAfterThePortalRestarts()
    {
        await using var app = await AppHarness.SignedInAsync();
        // Port 0 lets the OS choose a free port. The environment variable points the restarted app
        // at this second portal, which still accepts the saved sign-in and serves the seeded data.
        await using var restarted = Portal.Create(["--urls", "http://127.0.0.1:0"]);
        await restarted.StartAsync();
        Environment.SetEnvironmentVariable("MELVENEX_API_URL", restarted.Urls.First());

        await app.RestartAsync();
        await app.SettleAsync();

        var dashboard = (DashboardViewModel)app.Phone.CurrentPage.BindingContext;
        Assert.Equal(("Server maintenance", 1), (dashboard.LatestAnnouncementTitle, dashboard.OnlineStaff));
    }

    [Fact]
    public async Task RightPasswordSavesTheTokenAndShowsTheTabs()
    {
        await using var app = await AppHarness.StartAsync();

        // Signing in by email still stores the account's user name.
        await app.SignInAsync("admin@melvenex.example", "admin123");

        var settings = app.Service<SettingsService>();
        Assert.True(settings.IsLoggedIn);
        Assert.Equal("admin", settings.Username);
        Assert.IsType<AppShell>(app.Phone.Window.Page);
    }

    [Fact]
    public async Task WrongPasswordShowsTheServersMessageAndSavesNothing()
    {
        await using var app = await AppHarness.StartAsync();

        await app.SignInAsync("admin", "wrong");

        // The login page shows the server's error text as it was sent.
        Assert.Equal("Invalid username or password", app.Login.ErrorMessage);
        Assert.False(app.Service<SettingsService>().IsLoggedIn);
        Assert.IsType<LoginPage>(app.Phone.Window.Page);
    }

    [Fact]
    public async Task AnEmptyFieldSendsNothing()
    {
        await using var app = await AppHarness.StartAsync();

        await app.SignInAsync("admin", "");

        // The server would have answered with its own message.
        Assert.Equal("Please enter your username and password", app.Login.ErrorMessage);
        Assert.False(app.Service<SettingsService>().IsLoggedIn);
    }

    [Fact]
    public async Task RememberMeKeepsThePasswordAndOffClearsIt()
    {
        await using var app = await AppHarness.StartAsync();
        await app.SignInAsync("admin", "admin123", rememberMe: true);
        // Logout empties the password field even with remember me on.
        app.Service<AuthService>().Logout();
        Assert.Equal("", app.Login.Password);

        await app.SignInAsync("admin", "admin123", rememberMe: true);
        // Clearing the token makes the restart land on the login page, where the remembered fields
        // are filled in.
        app.Service<SettingsService>().Token = null;
        await app.RestartAsync();
        Assert.Equal(("admin", "admin123", true), (app.Login.Username, app.Login.Password, app.Login.RememberMe));

        // Signing in with remember me off wipes the stored password.
        await app.SignInAsync("admin", "admin123", rememberMe: false);
        Assert.Equal("", app.Service<SettingsService>().SavedPassword);
    }

    [Fact]
    public async Task FingerprintSignsInAgainWithTheSavedPasswordOnlyOnAMatch()
    {
        await using var app = await AppHarness.StartAsync();
        await app.SignInAsync("admin", "admin123", rememberMe: true);
        app.Service<SettingsService>().UseBiometric = true;
        await app.RestartAsync();

        // A saved sign-in with fingerprint unlock opens at the login page and its fingerprint button.
        Assert.IsType<LoginPage>(app.Phone.Window.Page);
        // The fingerprint button appears only after start-up, so the test waits for it.
        await AppHarness.WaitForAsync(() => app.Login.ShowBiometric);

        // The fake scanner's result is set before each attempt; a failed scan keeps the login page
        // and shows an error.
        CrossFingerprint.Current.Scan = _ => false;
        await app.Login.BiometricLoginCommand.ExecuteAsync(null);
        Assert.Equal("Fingerprint not recognized", app.Login.ErrorMessage);
        Assert.IsType<LoginPage>(app.Phone.Window.Page);

        CrossFingerprint.Current.Scan = _ => true;
        await app.Login.BiometricLoginCommand.ExecuteAsync(null);
        Assert.IsType<AppShell>(app.Phone.Window.Page);
    }

    [Fact]
    public async Task NewMessagesToTheSignedInAccountRaiseAlertsFromTheFirstOn()
    {
        await using var app = await AppHarness.StartAsync();
        await app.SignInAsync("admin", "admin123");
        var notifications = app.Service<NotificationService>();
        var raised = new List<string>();
        notifications.OnNotification += (title, message) => raised.Add(message);

        // Stopping and starting the polling makes the service poll again; each wait below relies
        // on that.
        void Poll()
        {
            notifications.StopPolling();
            notifications.StartPolling();
        }

        async Task ReceiveAndPollAsync(string text)
        {
            await app.AsAccountAsync("sarah", "sarah123", "/api/staff/pm/send", new { recipientId = "1", message = text });
            // The expected count is one more than the last polled value: 0 before the first
            // message gives 1, and 1 before the second gives 2.
            var polled = notifications.UnreadMessageCount + 1;
            Poll();
            await AppHarness.WaitForAsync(() => notifications.UnreadMessageCount == polled);
        }

        // Zero unread at sign-in, then the first message alerts, and so does the second.
        await ReceiveAndPollAsync("first");
        Assert.Equal(["You have 1 new private message(s)"], raised);
        await ReceiveAndPollAsync("second");
        // The second alert also says one new message: the count went from 1 to 2, so the text
        // reports the increase since the previous poll.
        await AppHarness.WaitForAsync(() => app.Screen.ToString().Contains("You have 1 new private message(s)"));
        Assert.Equal(2, raised.Count);

        // The staff chat was empty at sign-in; its first message from another account alerts.
        await app.AsAccountAsync("sarah", "sarah123", "/api/staff/chat", new { message = "hello staff" });
        Poll();
        // A staff chat alert carries the chat message text itself.
        await AppHarness.WaitForAsync(() => raised.Contains("hello staff"));

        // A poll that fails keeps the previous count.
        await app.StopPortalAsync();
        Poll();
        // The fixed delay gives the failing poll time to run before the check that the count
        // stayed at 2.
        await Task.Delay(1000);
        Assert.Equal(2, notifications.UnreadMessageCount);
    }
}
