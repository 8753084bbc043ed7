/*
 * Backs the chat screen, which has a staff-wide chat and private messages between staff. It
 * fetches both through the API service and fills observable collections, handing each list change
 * to MainThread because loads finish off the main thread. Flag properties decide which panel
 * shows: the conversation list, the staff picker or one open private chat. OnAppearing starts a
 * five-second refresh of whatever chat is visible, and OnDisappearing must follow to stop it.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelveNex.AdminApp.Services;

namespace MelveNex.AdminApp.ViewModels;

public partial class ChatViewModel : ObservableObject
{
    private readonly ApiService _api;
    private readonly AuthService _auth;
    private readonly CacheService _cache;
    /// <summary>
    /// Created by OnAppearing and disposed by OnDisappearing; null while the page is hidden.
    /// </summary>
    private System.Timers.Timer? _refreshTimer;
    /// <summary>
    /// Partner of the open private chat, sent with every private load and send; emptied when the
    /// chat is closed.
    /// </summary>
    private string _currentPartnerId = "";

    public ObservableCollection<ChatDisplayMessage> StaffMessages { get; } = new();
    public ObservableCollection<ConversationDisplay> Conversations { get; } = new();
    public ObservableCollection<StaffMemberDisplay> StaffMembers { get; } = new();
    public ObservableCollection<PrivateMessageDisplay> PrivateMessages { get; } = new();

    [ObservableProperty]
    private bool _isRefreshing;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StaffChatTabColor))]
    private bool _isStaffChatVisible = true;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PMsTabColor))]
    private bool _isPMsVisible;

    [ObservableProperty]
    private string _staffMessageText = "";

    [ObservableProperty]
    private string _pMMessageText = "";

    [ObservableProperty]
    private bool _showConversationList = true;

    [ObservableProperty]
    private bool _showStaffPicker;

    [ObservableProperty]
    private bool _showPMChat;

    [ObservableProperty]
    private string _currentPartnerName = "";

    public ChatViewModel(ApiService api, AuthService auth, CacheService cache)
    {
        _api = api;
        _auth = auth;
        _cache = cache;
    }

    /// <summary>
    /// The chosen tab gets the accent color and the other the shared background.
    /// </summary>
    public Color StaffChatTabColor => IsStaffChatVisible ? Color.FromArgb("#9b59b6") : Color.FromArgb("#252540");
    public Color PMsTabColor => IsPMsVisible ? Color.FromArgb("#9b59b6") : Color.FromArgb("#252540");

    /// <summary>
    /// Loads both lists and refreshes the visible chat every five seconds until OnDisappearing.
    /// </summary>
    public void OnAppearing()
    {
        LoadStaffChatCommand.Execute(null);
        LoadConversationsCommand.Execute(null);
        // Disposes any timer left from an earlier appearance, since this one instance serves every
        // appearance and a second timer would double the refreshes.
        OnDisappearing();
        _refreshTimer = new System.Timers.Timer(5000);
        // Elapsed fires on a thread-pool thread, which is why the loaders route their list changes
        // through MainThread.
        _refreshTimer.Elapsed += async (s, e) => await RefreshVisibleChatAsync();
        _refreshTimer.Start();
    }

    public void OnDisappearing()
    {
        _refreshTimer?.Stop();
        _refreshTimer?.Dispose();
        _refreshTimer = null;
    }

    /// <summary>
    /// Reloads the staff chat when its tab is selected, else the open private chat; with the
    /// conversation list or picker showing, a tick does nothing.
    /// </summary>
    private async Task RefreshVisibleChatAsync()
    {
        // Failures are swallowed so nothing escapes the timer's async handler, and the next tick
        // simply tries again.
        try
        {
            if (IsStaffChatVisible)
                await LoadStaffChatAsync();
            else if (ShowPMChat)
                await LoadPrivateMessagesAsync();
        }
        catch
        {
        }
    }

    [RelayCommand]
    private void ShowStaffChat()
    {
        IsPMsVisible = false;
        IsStaffChatVisible = true;
    }

    [RelayCommand]
    private void ShowPMs()
    {
        IsStaffChatVisible = false;
        IsPMsVisible = true;
    }

    /// <summary>
    /// Loads the latest 50 staff messages. A successful fetch replaces the cache; a failed one
    /// shows the cached list, or leaves the current messages if there is no cache.
    /// </summary>
    [RelayCommand]
    private async Task LoadStaffChatAsync()
    {
        IsRefreshing = true;
        try
        {
            // The cached copy shows when the server can't be reached.
            var messages = await _api.GetStaffChatAsync(50);
            if (messages != null)
                _cache.CacheChat(messages);
            else
                messages = _cache.GetCachedChat();

            if (messages != null)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Rebuilt in full, so each refresh replaces the list rather than appending to
                    // it.
                    StaffMessages.Clear();
                    foreach (var message in messages)
                        StaffMessages.Add(ToDisplay(message));
                });
            }
        }
        finally
        {
            IsRefreshing = false;
        }
    }

    /// <summary>
    /// A message counts as the user's own when its sender matches the signed-in username, ignoring
    /// case; with no username, none match.
    /// </summary>
    private ChatDisplayMessage ToDisplay(ChatMessageDto message) => new()
    {
        Sender = message.Sender,
        Message = message.Message,
        Timestamp = message.Timestamp,
        IsOwnMessage = message.Sender.Equals(_auth.Username, StringComparison.OrdinalIgnoreCase)
    };

    [RelayCommand]
    private async Task SendStaffMessageAsync()
    {
        var text = StaffMessageText;
        if (string.IsNullOrWhiteSpace(text)) return;

        var sent = await _api.SendStaffChatAsync(text.Trim(), _auth.MachineId, _auth.Username ?? "");
        // On a failed send the text stays in the box so it can be sent again.
        if (sent == null) return;

        StaffMessageText = "";
        // The server's copy is appended without a reload, so it shows at once until the next
        // refresh rebuilds the list.
        MainThread.BeginInvokeOnMainThread(() => StaffMessages.Add(ToDisplay(sent)));
    }

    [RelayCommand]
    private async Task LoadConversationsAsync()
    {
        IsRefreshing = true;
        try
        {
            var conversations = await _api.GetConversationsAsync(_auth.MachineId);
            // On failure the old list stays, and the finally block still clears IsRefreshing.
            if (conversations == null) return;

            MainThread.BeginInvokeOnMainThread(() =>
            {
                Conversations.Clear();
                foreach (var c in conversations)
                {
                    Conversations.Add(new ConversationDisplay
                    {
                        PartnerId = c.PartnerId,
                        PartnerName = c.PartnerName,
                        LastMessage = c.LastMessage,
                        LastMessageTime = c.LastMessageTime,
                        UnreadCount = c.UnreadCount,
                        IsOnline = c.IsOnline
                    });
                }
            });
        }
        finally
        {
            IsRefreshing = false;
        }
    }

    [RelayCommand]
    private async Task ShowStaffListAsync()
    {
        var staff = await _api.GetStaffMembersAsync(_auth.MachineId);
        if (staff != null)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                StaffMembers.Clear();
                // The signed-in user is left out, so no one can start a chat with themselves.
                foreach (var s in staff.Where(s => !s.IsSelf))
                {
                    StaffMembers.Add(new StaffMemberDisplay
                    {
                        MachineId = s.MachineId,
                        Username = s.Username,
                        Rank = s.Rank,
                        IsOnline = s.IsOnline
                    });
                }
            });
        }
        // The picker opens even when the fetch fails, then showing the list from the last
        // successful fetch.
        ShowStaffPicker = true;
    }

    [RelayCommand]
    private void HideStaffList()
    {
        ShowStaffPicker = false;
    }

    [RelayCommand]
    private async Task StartConversationAsync(StaffMemberDisplay staff)
    {
        await OpenChatAsync(staff.MachineId, staff.Username);
    }

    [RelayCommand]
    private async Task OpenConversationAsync(ConversationDisplay conversation)
    {
        await OpenChatAsync(conversation.PartnerId, conversation.PartnerName);
    }

    /// <summary>
    /// Both the picker and a conversation row end here. The partner ID is set before loading
    /// because LoadPrivateMessagesAsync and the timer read it.
    /// </summary>
    private async Task OpenChatAsync(string partnerId, string partnerName)
    {
        _currentPartnerId = partnerId;
        CurrentPartnerName = partnerName;
        ShowStaffPicker = false;
        ShowConversationList = false;
        ShowPMChat = true;
        // Queued before the load so the previous partner's messages vanish while the new ones are
        // fetched.
        MainThread.BeginInvokeOnMainThread(PrivateMessages.Clear);
        await LoadPrivateMessagesAsync();
    }

    private async Task LoadPrivateMessagesAsync()
    {
        var messages = await _api.GetPrivateMessagesAsync(_auth.MachineId, _currentPartnerId);
        if (messages == null) return;

        MainThread.BeginInvokeOnMainThread(() =>
        {
            PrivateMessages.Clear();
            foreach (var m in messages)
                PrivateMessages.Add(new PrivateMessageDisplay { Message = m.Message, Timestamp = m.Timestamp, IsOwnMessage = m.IsOwnMessage });
        });
    }

    [RelayCommand]
    private async Task SendPMAsync()
    {
        var text = PMMessageText;
        if (string.IsNullOrWhiteSpace(text)) return;

        var sent = await _api.SendPrivateMessageAsync(_auth.MachineId, _auth.Username ?? "", _currentPartnerId, text.Trim());
        if (sent == null) return;

        PMMessageText = "";
        // Added as the user's own without waiting for a reload; the next timer tick replaces it
        // with the server's list.
        MainThread.BeginInvokeOnMainThread(() =>
            PrivateMessages.Add(new PrivateMessageDisplay { Message = sent.Message, Timestamp = sent.Timestamp, IsOwnMessage = true }));
    }

    [RelayCommand]
    private async Task BackFromPMAsync()
    {
        // Hiding the private chat stops the timer from reloading it. The conversations are then
        // reloaded, so their last messages and unread counts are current.
        ShowPMChat = false;
        ShowConversationList = true;
        _currentPartnerId = "";
        await LoadConversationsAsync();
    }
}
