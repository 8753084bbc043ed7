/*
 * Checks the settings tab of a signed-in app: account details, copying the machine id, the
 * dark-mode switch, logout, the activity log and the outside links. Dialog answers are queued on
 * the harness before each command. Opened addresses and alerts are read back from the harness's
 * screen log.
 */
using MelveNex.AdminApp.Services;
using MelveNex.AdminApp.ViewModels;
using MelveNex.AdminApp.Views;

namespace MelveNex.AdminApp.Tests;

public class SettingsTests
{
    [Fact]
    public async Task ShowsTheAccountCopiesTheMachineIdAndSavesDarkMode()
    {
        await using var app = await AppHarness.SignedInAsync();
        var settings = await app.OpenTabAsync<SettingsViewModel>("settings");
        var machineId = app.Service<SettingsService>().MachineId.ToString();

        // The short machine id is its first eight characters; the installed version is older than
        // the 1.0.14 the portal offers.
        Assert.Equal(("admin", machineId[..8], "1.0.13", true), (settings.Username, settings.MachineIdShort, settings.AppVersion, settings.IsDarkMode));
        await settings.CopyMachineIdCommand.ExecuteAsync(null);
        Assert.Equal(machineId, await Clipboard.GetTextAsync());

        settings.IsDarkMode = false;
        Assert.Equal(AppTheme.Light, Application.Current!.UserAppTheme);
        // The light theme applies at once and still holds after a restart, so the choice is
        // stored.
        await app.RestartAsync();
        Assert.Equal(AppTheme.Light, Application.Current!.UserAppTheme);
    }

    [Fact]
    public async Task LogoutAfterConfirmingClearsTheTokenAndShowsTheLoginPage()
    {
        await using var app = await AppHarness.SignedInAsync();
        var settings = await app.OpenTabAsync<SettingsViewModel>("settings");

        // Answering Cancel at the confirmation leaves the token and the tab shell in place.
        app.Answers.Enqueue("Cancel");
        await settings.LogoutCommand.ExecuteAsync(null);
        Assert.True(app.Service<SettingsService>().IsLoggedIn);
        Assert.IsType<AppShell>(app.Phone.Window.Page);

        app.Answers.Enqueue("Logout");
        await settings.LogoutCommand.ExecuteAsync(null);
        Assert.False(app.Service<SettingsService>().IsLoggedIn);
        Assert.IsType<LoginPage>(app.Phone.Window.Page);
    }

    [Fact]
    public async Task TheActivityLogListsABanMadeBeforeItLoads()
    {
        await using var app = await AppHarness.SignedInAsync();
        var users = await app.OpenTabAsync<UsersViewModel>("users");
        app.Answers.Enqueue("Ban User");
        app.Answers.Enqueue("Alt account");
        // The ban happens before the activity page opens, so the log must pick it up on its first
        // load.
        await users.UserTappedCommand.ExecuteAsync(users.FilteredUsers.Single(u => u.UserName == "newbie"));

        var settings = await app.OpenTabAsync<SettingsViewModel>("settings");
        await settings.GoToActivityCommand.ExecuteAsync(null);
        await app.SettleAsync();

        var log = Assert.IsType<ActivityLogViewModel>(Assert.IsType<ActivityLogPage>(app.Phone.CurrentPage).BindingContext);
        // The ban is listed before the earlier sign-in, so the newest entry comes first.
        Assert.Equal(["ban", "login"], log.Logs.Select(l => l.Type));
        Assert.Equal(("newbie was banned: Alt account", "admin"), (log.Logs[0].Description, log.Logs[0].Actor));

        await app.StopPortalAsync();
        // With the portal stopped, the failed reload shows this status message.
        await log.LoadLogsCommand.ExecuteAsync(null);
        Assert.Equal((true, "Activity logging coming soon!"), (log.ShowStatus, log.StatusMessage));
    }

    [Fact]
    public async Task TheLinksAndTheUpdateCheckOpenTheirAddresses()
    {
        await using var app = await AppHarness.SignedInAsync();
        var settings = await app.OpenTabAsync<SettingsViewModel>("settings");

        await settings.OpenWebsiteCommand.ExecuteAsync(null);
        await settings.OpenDiscordCommand.ExecuteAsync(null);
        await settings.GoToAnnouncementsCommand.ExecuteAsync(null);
        // This answers the dialog that the check raises for the newer version.
        app.Answers.Enqueue("Update");
        await settings.CheckForUpdateCommand.ExecuteAsync(null);

        var screen = app.Screen.ToString();
        Assert.Contains($"OPEN {app.PortalUrl}/", screen);
        Assert.Contains("OPEN https://discord.gg/melvenex", screen);
        Assert.Contains("Announcements are coming soon.", screen);
        Assert.Contains("Version 1.0.14 is available.", screen);
        Assert.Contains($"OPEN {app.PortalUrl}/api/app/update/download", screen);
    }
}
