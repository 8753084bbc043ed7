/*
 * Exercises the staff chat and private messages by signing in as one seeded account and acting
 * through the chat view model. It then signs in as another account on the same harness to see what
 * arrived. Each switch goes through the harness and hands back the chat view model for the new
 * account. Other tests post through the API as another account, stop the portal so the chat falls
 * back on its stored copy, or drive the rendered screen with text commands.
 */
using MelveNex.AdminApp.Services;
using MelveNex.AdminApp.ViewModels;
using PhoneHost;

namespace MelveNex.AdminApp.Tests;

public class MessagesTests
{
    /// <summary>
    /// Logs out only when a session exists, so the helper serves both the first sign-in and a
    /// switch between accounts.
    /// </summary>
    private static async Task<ChatViewModel> SignInAndOpenChatAsync(AppHarness app, string username, string password)
    {
        if (app.Service<SettingsService>().IsLoggedIn)
            app.Service<AuthService>().Logout();
        await app.SignInAsync(username, password);
        return await app.OpenTabAsync<ChatViewModel>("chat");
    }

    [Fact]
    public async Task AStaffMessageSentShowsAfterAReloadForAnotherAccount()
    {
        await using var app = await AppHarness.StartAsync();
        var chat = await SignInAndOpenChatAsync(app, "admin", "admin123");

        chat.StaffMessageText = "Restart at noon";
        await chat.SendStaffMessageCommand.ExecuteAsync(null);
        // A successful send clears the entry box.
        Assert.Equal("", chat.StaffMessageText);
        Assert.True(chat.StaffMessages.Single().IsOwnMessage);

        chat = await SignInAndOpenChatAsync(app, "sarah", "sarah123");

        var message = chat.StaffMessages.Single();
        Assert.Equal(("admin", "Restart at noon", false), (message.Sender, message.Message, message.IsOwnMessage));
    }

    [Fact]
    public async Task APrivateMessageFromTheStaffPickerReachesTheOtherAccountUnread()
    {
        await using var app = await AppHarness.StartAsync();
        var chat = await SignInAndOpenChatAsync(app, "admin", "admin123");

        chat.ShowPMsCommand.Execute(null);
        Assert.Equal((false, true), (chat.IsStaffChatVisible, chat.IsPMsVisible));
        await chat.ShowStaffListCommand.ExecuteAsync(null);
        Assert.True(chat.ShowStaffPicker);
        // The picker lists the other staff accounts but not the signed-in one, so index 1 below is
        // the second of these.
        Assert.Equal(["sarah", "tom"], chat.StaffMembers.Select(s => s.Username));

        await chat.StartConversationCommand.ExecuteAsync(chat.StaffMembers[1]);
        Assert.Equal(("tom", false, true, false), (chat.CurrentPartnerName, chat.ShowConversationList, chat.ShowPMChat, chat.ShowStaffPicker));
        chat.PMMessageText = "Can you check the logs?";
        await chat.SendPMCommand.ExecuteAsync(null);
        Assert.True(chat.PrivateMessages.Single().IsOwnMessage);

        chat = await SignInAndOpenChatAsync(app, "tom", "tom123");

        var conversation = chat.Conversations.Single();
        // The recipient sees one unread message; opening the conversation and going back shows the
        // count dropped to zero.
        Assert.Equal(("admin", "Can you check the logs?", 1), (conversation.PartnerName, conversation.LastMessage, conversation.UnreadCount));
        await chat.OpenConversationCommand.ExecuteAsync(conversation);
        Assert.False(chat.PrivateMessages.Single().IsOwnMessage);

        await chat.BackFromPMCommand.ExecuteAsync(null);
        Assert.Equal((true, false, 0), (chat.ShowConversationList, chat.ShowPMChat, chat.Conversations.Single().UnreadCount));
    }

    [Fact]
    public async Task ABlankMessageIsNotSent()
    {
        await using var app = await AppHarness.StartAsync();
        var chat = await SignInAndOpenChatAsync(app, "admin", "admin123");

        chat.StaffMessageText = "   ";
        await chat.SendStaffMessageCommand.ExecuteAsync(null);
        await chat.ShowStaffListCommand.ExecuteAsync(null);
        await chat.StartConversationCommand.ExecuteAsync(chat.StaffMembers[0]);
        chat.PMMessageText = "";
        await chat.SendPMCommand.ExecuteAsync(null);

        // Both lists are reloaded before the checks, so an empty result reflects what the server
        // holds and not only the local lists.
        await chat.LoadStaffChatCommand.ExecuteAsync(null);
        await chat.BackFromPMCommand.ExecuteAsync(null);
        Assert.Empty(chat.StaffMessages);
        Assert.Empty(chat.Conversations);
    }

    [Fact]
    public async Task TheVisibleStaffChatRefreshesWhileShown()
    {
        await using var app = await AppHarness.StartAsync();
        var chat = await SignInAndOpenChatAsync(app, "admin", "admin123");

        // The message is posted straight to the API as another account, and no load command runs,
        // so it can appear only through the chat's own refresh while shown.
        await app.AsAccountAsync("sarah", "sarah123", "/api/staff/chat", new { message = "Anyone around?" });

        await AppHarness.WaitForAsync(() => chat.StaffMessages.Any(m => m.Message == "Anyone around?"));
    }

    [Fact]
    public async Task WithoutTheServerTheStaffChatShowsItsCachedCopy()
    {
        await using var app = await AppHarness.StartAsync();
        var chat = await SignInAndOpenChatAsync(app, "admin", "admin123");
        chat.StaffMessageText = "Cached for later";
        await chat.SendStaffMessageCommand.ExecuteAsync(null);
        // The send and reload happen while the portal runs; after it stops, the restarted app can
        // show the message only from its stored copy.
        await chat.LoadStaffChatCommand.ExecuteAsync(null);

        await app.StopPortalAsync();
        await app.RestartAsync();
        chat = await app.OpenTabAsync<ChatViewModel>("chat");

        Assert.Equal("Cached for later", chat.StaffMessages.Single().Message);
    }

    [Fact]
    public async Task TheMessagesScreenShowsTheBoundChatAndItsTabs()
    {
        await using var app = await AppHarness.StartAsync();
        var chat = await SignInAndOpenChatAsync(app, "admin", "admin123");
        var screen = new Screen(app.Phone);

        // The screen helper drives the rendered page by text commands; the waits that follow cover
        // work the taps start and finish later.
        await screen.RunAsync("type 1 Hello staff");
        await screen.RunAsync("tap Send");
        // The sender's name renders on its own line above the message.
        await AppHarness.WaitForAsync(() => screen.Render().Contains("admin\n") && screen.Render().Contains("Hello staff"));

        await screen.RunAsync("tap Private Messages");
        await screen.RunAsync("tap New Message");
        // The Close button marks the staff picker as open.
        await AppHarness.WaitForAsync(() => screen.Render().Contains("[Close]"));
        await screen.RunAsync("tap tom");
        await AppHarness.WaitForAsync(() => chat.ShowPMChat);
        // After an account is picked, the chat header shows Back above the partner's name.
        Assert.Contains("[Back]\ntom", screen.Render());
    }
}
