/*
 * Checks the dashboard of a signed-in app against the seeded portal: server status, user counts,
 * the week's sign-up bars, the latest announcement, the update banner and the quick actions. Each
 * test starts its own harness and reads the view model bound to the current page. It then runs
 * that view model's commands and checks the view model, the recorded screen log or the page now
 * shown.
 */
using MelveNex.AdminApp.ViewModels;
using MelveNex.AdminApp.Views;
using Microsoft.Maui.Networking;
using PhoneHost;

namespace MelveNex.AdminApp.Tests;

public class DashboardTests
{
    /// <summary>
    /// The cast works only while the current page is the dashboard, as it is right after sign-in;
    /// on another page it throws.
    /// </summary>
    private static DashboardViewModel Dashboard(AppHarness app) => (DashboardViewModel)app.Phone.CurrentPage.BindingContext;

    [Fact]
    public async Task ShowsTheStatsTheWeekAndTheLatestAnnouncementFromThePortal()
    {
        await using var app = await AppHarness.SignedInAsync();
        var dashboard = Dashboard(app);

        Assert.Equal(("Online", Color.FromArgb("#27AE60")), (dashboard.ServerStatus, dashboard.ServerStatusColor));
        Assert.Equal((7, 2, 1, 1), (dashboard.TotalUsers, dashboard.NewUsersToday, dashboard.BannedUsers, dashboard.OnlineStaff));
        Assert.Equal("Server maintenance", dashboard.LatestAnnouncementTitle);

        // Two seeded accounts joined today and at most one on any other day.
        double[] bars = [dashboard.Day1Height, dashboard.Day2Height, dashboard.Day3Height, dashboard.Day4Height,
            dashboard.Day5Height, dashboard.Day6Height, dashboard.Day7Height];
        // Day1 is Monday: DayOfWeek counts Sunday as 0, and adding 6 mod 7 maps Monday to 0 and
        // Sunday to 6. On a Wednesday (3), this reads index 2, Day3Height, the day with the most
        // sign-ups, shown at 100.
        Assert.Equal(100, bars[((int)DateTime.UtcNow.DayOfWeek + 6) % 7]);
        Assert.Equal(0, bars.Min());
        // A full bar renders as ten marks on the line above the day's three-letter name, such as
        // Wed.
        Assert.Contains($"##########\n{DateTime.UtcNow.DayOfWeek.ToString()[..3]}\n", new Screen(app.Phone).Render());
    }

    [Fact]
    public async Task TheUpdateBannerShowsTheNewerVersionAndInstallOpensTheDownload()
    {
        await using var app = await AppHarness.SignedInAsync();
        var dashboard = Dashboard(app);

        Assert.True(dashboard.UpdateAvailable);
        Assert.Equal("Version 1.0.14", dashboard.UpdateVersion);
        await dashboard.InstallUpdateCommand.ExecuteAsync(null);
        Assert.Contains($"OPEN {app.PortalUrl}/api/app/update/download", app.Screen.ToString());
    }

    [Fact]
    public async Task APostedAnnouncementBecomesTheLatestAndABlankTitlePostsNothing()
    {
        await using var app = await AppHarness.SignedInAsync();
        var dashboard = Dashboard(app);

        // A title of spaces ends the command at the first prompt: the empty queue shows no second
        // answer was asked for, and no confirmation appears.
        app.Answers.Enqueue("   ");
        await dashboard.PostAnnouncementCommand.ExecuteAsync(null);
        Assert.Empty(app.Answers);
        Assert.DoesNotContain("Announcement posted!", app.Screen.ToString());

        app.Answers.Enqueue("Patch notes");
        app.Answers.Enqueue("Version 1.0.14 is live.");
        await dashboard.PostAnnouncementCommand.ExecuteAsync(null);

        Assert.Contains("Announcement posted!", app.Screen.ToString());
        Assert.Equal(("Patch notes", "Version 1.0.14 is live."), (dashboard.LatestAnnouncementTitle, dashboard.LatestAnnouncementMessage));
    }

    [Fact]
    public async Task OfflineTheStatsComeFromTheCachedUsers()
    {
        await using var app = await AppHarness.SignedInAsync();
        var dashboard = Dashboard(app);
        // Another account bans user 7 on the server after this dashboard loaded, so the server
        // holds two bans while the app's cached users still hold one.
        await app.AsAccountAsync("sarah", "sarah123", "/api/users/7/ban", new { reason = "spam" });

        app.Phone.Connectivity.NetworkAccess = NetworkAccess.None;
        await dashboard.LoadDataCommand.ExecuteAsync(null);
        Assert.Equal((7, 1), (dashboard.TotalUsers, dashboard.BannedUsers));

        app.Phone.Connectivity.NetworkAccess = NetworkAccess.Internet;
        await dashboard.LoadDataCommand.ExecuteAsync(null);
        Assert.Equal(2, dashboard.BannedUsers);
    }

    [Fact]
    public async Task QuickActionsOpenTheUsersAndMessagesTabs()
    {
        await using var app = await AppHarness.SignedInAsync();
        var dashboard = Dashboard(app);

        await dashboard.GoToUsersCommand.ExecuteAsync(null);
        Assert.IsType<UsersPage>(app.Phone.CurrentPage);

        // Return to the dashboard tab before the second quick action; the command still runs on
        // the dashboard reference taken earlier.
        await app.OpenTabAsync<DashboardViewModel>("dashboard");
        await dashboard.GoToChatCommand.ExecuteAsync(null);
        Assert.IsType<ChatPage>(app.Phone.CurrentPage);
    }
}
