/*
 * Display models for conversations, private messages, staff members and chat messages, each
 * holding settable data plus read-only values derived from it for presentation. An own-message
 * flag picks bubble alignment and color, an online flag picks an indicator color, and timestamps
 * are formatted as short strings. Derived values are recomputed on every read.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace MelveNex.AdminApp.ViewModels;

public class ConversationDisplay
{
    public string PartnerId { get; set; } = "";
    public string PartnerName { get; set; } = "";
    public string LastMessage { get; set; } = "";
    public DateTime LastMessageTime { get; set; }
    public int UnreadCount { get; set; }
    public bool IsOnline { get; set; }
    /// <summary>
    /// Green when online, grey otherwise, read from IsOnline each time.
    /// </summary>
    public Color OnlineColor => IsOnline ? Color.FromArgb("#27ae60") : Color.FromArgb("#666666");
    public bool HasUnread => UnreadCount > 0;
    /// <summary>
    /// A month-day date such as "Mar 5", with no local-time conversion.
    /// </summary>
    public string LastMessageDate => LastMessageTime.ToString("MMM d");
}

public class PrivateMessageDisplay
{
    public string Message { get; set; } = "";
    public DateTime Timestamp { get; set; }
    public bool IsOwnMessage { get; set; }
    /// <summary>
    /// Own messages sit at the end side and others at the start, so the two parties' bubbles appear
    /// on opposite sides.
    /// </summary>
    public LayoutOptions HorizontalAlign => IsOwnMessage ? LayoutOptions.End : LayoutOptions.Start;
    public Color BubbleColor => IsOwnMessage ? Color.FromArgb("#9b59b6") : Color.FromArgb("#1a1a2e");
    /// <summary>
    /// ToLocalTime treats an Unspecified-kind Timestamp as UTC before formatting 24-hour hours and
    /// minutes.
    /// </summary>
    public string TimeStr => Timestamp.ToLocalTime().ToString("HH:mm");
}

public class StaffMemberDisplay
{
    public string MachineId { get; set; } = "";
    public string Username { get; set; } = "";
    public string Rank { get; set; } = "";
    public bool IsOnline { get; set; }
    /// <summary>
    /// Uses the same green and grey pair as ConversationDisplay.OnlineColor.
    /// </summary>
    public Color OnlineColor => IsOnline ? Color.FromArgb("#27ae60") : Color.FromArgb("#666666");
}

public class ChatDisplayMessage
{
    public string Sender { get; set; } = "";
    public string Message { get; set; } = "";
    public DateTime Timestamp { get; set; }
    /// <summary>
    /// Set when the sender is the signed-in name, case ignored.
    /// </summary>
    public bool IsOwnMessage { get; set; }
    /// <summary>
    /// Uses the same local-time conversion as PrivateMessageDisplay.TimeStr, unlike
    /// ConversationDisplay.LastMessageDate.
    /// </summary>
    public string TimeStr => Timestamp.ToLocalTime().ToString("HH:mm");
    public LayoutOptions HorizontalAlign => IsOwnMessage ? LayoutOptions.End : LayoutOptions.Start;
    public Color BubbleColor => IsOwnMessage ? Color.FromArgb("#9b59b6") : Color.FromArgb("#1a1a2e");
}
