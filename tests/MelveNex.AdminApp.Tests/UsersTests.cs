/*
 * Checks the users tab of a signed-in app against the seven seeded accounts. It covers search and
 * the filters on the loaded list, and the action sheet a tap opens, with banning, unbanning, role
 * changes, notes, details and copying the id. Actions are driven by queuing the dialog answers in
 * order, then tapping a user through the view model or through the rendered screen.
 */
using MelveNex.AdminApp.ViewModels;
using PhoneHost;

namespace MelveNex.AdminApp.Tests;

public class UsersTests
{
    private static string[] Names(UsersViewModel users) => users.FilteredUsers.Select(u => u.UserName).ToArray();

    /// <summary>
    /// Looks a user up in the filtered list by exact name; Single throws if the name is missing or
    /// filtered out, which fails the test.
    /// </summary>
    private static UserDisplay User(UsersViewModel users, string name) => users.FilteredUsers.Single(u => u.UserName == name);

    /// <summary>
    /// Taps a user and answers the dialogs that follow.
    /// </summary>
    private static async Task TapAsync(AppHarness app, UsersViewModel users, string name, params string[] answers)
    {
        // Answers are queued before the tap because the dialogs take them in order as they open.
        // The empty check after the tap shows every answer was used, so a dialog that never
        // appeared fails the test.
        foreach (var answer in answers)
            app.Answers.Enqueue(answer);
        await users.UserTappedCommand.ExecuteAsync(User(users, name));
        Assert.Empty(app.Answers);
    }

    [Fact]
    public async Task SearchAndTheFourFiltersNarrowTheLoadedUsers()
    {
        await using var app = await AppHarness.SignedInAsync();
        var users = await app.OpenTabAsync<UsersViewModel>("users");
        Assert.Equal(7, users.FilteredUsers.Count);

        // The query appears in none of the three names, so the search also matches other text, and
        // it ignores case.
        users.SearchText = "PLAYERS.example";
        Assert.Equal(["newbie", "player_one", "player_two"], Names(users));
        users.SearchText = "";

        // Each filter replaces the previous one: banned after active still finds the banned
        // account.
        users.FilterActiveCommand.Execute(null);
        Assert.DoesNotContain("griefer", Names(users));
        Assert.Equal(6, users.FilteredUsers.Count);
        users.FilterBannedCommand.Execute(null);
        Assert.Equal(["griefer"], Names(users));
        users.FilterStaffCommand.Execute(null);
        Assert.Equal(["admin", "sarah", "tom"], Names(users));
        users.FilterAllCommand.Execute(null);
        Assert.Equal(7, users.FilteredUsers.Count);
    }

    [Fact]
    public async Task BanWithAReasonShowsTheUserBannedAndUnbanReversesIt()
    {
        await using var app = await AppHarness.SignedInAsync();
        var users = await app.OpenTabAsync<UsersViewModel>("users");

        await TapAsync(app, users, "newbie", "Ban User", "Spamming the chat");
        Assert.True(User(users, "newbie").IsBanned);
        Assert.Contains("newbie has been banned.", app.Screen.ToString());

        // Unban asks for confirmation, and Cancel leaves the ban in place.
        await TapAsync(app, users, "newbie", "Unban User", "Cancel");
        Assert.True(User(users, "newbie").IsBanned);
        await TapAsync(app, users, "newbie", "Unban User", "Unban");
        Assert.False(User(users, "newbie").IsBanned);
    }

    [Fact]
    public async Task ABlankBanReasonBansNoOne()
    {
        await using var app = await AppHarness.SignedInAsync();
        var users = await app.OpenTabAsync<UsersViewModel>("users");

        await TapAsync(app, users, "newbie", "Ban User", "   ");
        // Reloading from the server shows that the blank reason produced no ban.
        await users.LoadUsersCommand.ExecuteAsync(null);

        Assert.False(User(users, "newbie").IsBanned);
    }

    [Fact]
    public async Task ChangingTheRoleToModeratorShowsTheUserUnderStaff()
    {
        await using var app = await AppHarness.SignedInAsync();
        var users = await app.OpenTabAsync<UsersViewModel>("users");

        await TapAsync(app, users, "player_one", "Change Role", "Moderator");
        // The new role also puts the account under the staff filter.
        users.FilterStaffCommand.Execute(null);

        Assert.Equal("Moderator", User(users, "player_one").RoleDisplay);
        Assert.Contains("player_one is now Moderator", app.Screen.ToString());
    }

    [Fact]
    public async Task AnAddedNoteIsListedByViewNotes()
    {
        await using var app = await AppHarness.SignedInAsync();
        var users = await app.OpenTabAsync<UsersViewModel>("users");

        await TapAsync(app, users, "griefer", "Add/View Notes", "View Notes");
        Assert.Contains("No moderation notes for this user.", app.Screen.ToString());

        // Add Note takes the note text as a further answer.
        await TapAsync(app, users, "griefer", "Add/View Notes", "Add Note", "Warned twice about griefing");
        await TapAsync(app, users, "griefer", "Add/View Notes", "View Notes");

        // Notes show the author's name on the line above the text.
        Assert.Contains("admin:\nWarned twice about griefing", app.Screen.ToString());
    }

    [Fact]
    public async Task DetailsShowTheAccountAndCopyPutsItsIdOnTheClipboard()
    {
        await using var app = await AppHarness.SignedInAsync();
        var users = await app.OpenTabAsync<UsersViewModel>("users");

        await TapAsync(app, users, "sarah", "View Details");
        // Details list the email, the status and each role, separated by commas.
        Assert.Contains("Email: sarah@melvenex.example\nStatus: Active\nRoles: User, Moderator", app.Screen.ToString());

        await TapAsync(app, users, "sarah", "Copy User ID");
        Assert.Equal(User(users, "sarah").Id, await Clipboard.GetTextAsync());
    }

    [Fact]
    public async Task TheScreenListsTheUsersAndATapOpensTheirActions()
    {
        await using var app = await AppHarness.SignedInAsync();
        await app.OpenTabAsync<UsersViewModel>("users");
        var screen = new Screen(app.Phone);
        Assert.Contains("griefer\ngriefer@trouble.example\nBanned", screen.Render());

        // Cancel is queued first to close the action sheet the tap opens.
        app.Answers.Enqueue("Cancel");
        await screen.RunAsync("tap griefer");

        // The sheet for a banned user offers Unban User as its first choice.
        await AppHarness.WaitForAsync(() => app.Screen.ToString().Contains("CHOOSE griefer\n[Unban User]"));
    }
}
