/*
 * Plain data classes mapped to JSON through Newtonsoft.Json attributes, and CacheService
 * serializes the user, chat and activity lists with them. Each JsonProperty fixes the JSON name,
 * so renaming a C# property doesn't change the JSON format, while changing an attribute string
 * does. Non-nullable string and list properties start as empty values, so a field missing from the
 * JSON reads as empty rather than null. A non-nullable DateTime that is missing stays
 * DateTime.MinValue.
 */
using Newtonsoft.Json;

namespace MelveNex.AdminApp.Services;

/// <summary>
/// Nullable members stay null when the JSON omits them. Because ExpiresAt is nullable, a missing
/// expiry can be told apart from a real time.
/// </summary>
public class LoginResponse
{
    [JsonProperty("success")]
    public bool Success { get; set; }
    
    [JsonProperty("message")]
    public string? Message { get; set; }
    
    [JsonProperty("token")]
    public string? Token { get; set; }
    
    [JsonProperty("refreshToken")]
    public string? RefreshToken { get; set; }
    
    [JsonProperty("expiresAt")]
    public DateTime? ExpiresAt { get; set; }
    
    [JsonProperty("user")]
    public LoginUserDto? User { get; set; }
}

/// <summary>
/// The JSON name here is lower-case "username", whereas UserDto uses "userName". These exact
/// strings are the names written whenever the objects are serialized.
/// </summary>
public class LoginUserDto
{
    [JsonProperty("id")]
    public string Id { get; set; } = "";
    
    [JsonProperty("username")]
    public string Username { get; set; } = "";
    
    [JsonProperty("email")]
    public string Email { get; set; } = "";
    
    /// <summary>
    /// Roles is an array here but a List in UserDto, and both start empty.
    /// </summary>
    [JsonProperty("roles")]
    public string[] Roles { get; set; } = [];
}

/// <summary>
/// Items holds the entries of one page only. TotalCount is a separate figure and is not computed
/// from Items.Count.
/// </summary>
public class PaginatedResponse<T>
{
    [JsonProperty("totalCount")]
    public int TotalCount { get; set; }
    
    [JsonProperty("page")]
    public int Page { get; set; }
    
    [JsonProperty("pageSize")]
    public int PageSize { get; set; }
    
    [JsonProperty("items")]
    public List<T> Items { get; set; } = [];
}

/// <summary>
/// CacheService.CacheUsers writes lists of this type into preferences, so these attribute names are
/// also the cached format. If a name changes, older cached entries lose that field when read back,
/// because unknown JSON members are ignored.
/// </summary>
public class UserDto
{
    [JsonProperty("id")]
    public string Id { get; set; } = "";
    
    [JsonProperty("userName")]
    public string UserName { get; set; } = "";
    
    [JsonProperty("email")]
    public string Email { get; set; } = "";
    
    [JsonProperty("isBanned")]
    public bool IsBanned { get; set; }
    
    [JsonProperty("createdAt")]
    public DateTime CreatedAt { get; set; }
    
    [JsonProperty("roles")]
    public List<string> Roles { get; set; } = [];
}

/// <summary>
/// NotificationService reads Id to spot new chat messages and compares Sender with the signed-in
/// username, so both need values for chat alerts to work. SenderId may be null.
/// </summary>
public class ChatMessageDto
{
    [JsonProperty("id")]
    public int Id { get; set; }
    
    [JsonProperty("sender")]
    public string Sender { get; set; } = "";
    
    [JsonProperty("message")]
    public string Message { get; set; } = "";
    
    [JsonProperty("timestamp")]
    public DateTime Timestamp { get; set; }
    
    [JsonProperty("senderId")]
    public string? SenderId { get; set; }
}

/// <summary>
/// MachineId is a string here, while SettingsService keeps the device id as a Guid.
/// </summary>
public class StaffMemberDto
{
    [JsonProperty("machineId")]
    public string MachineId { get; set; } = "";
    
    [JsonProperty("username")]
    public string Username { get; set; } = "";
    
    [JsonProperty("rank")]
    public string Rank { get; set; } = "";
    
    [JsonProperty("isOnline")]
    public bool IsOnline { get; set; }
    
    [JsonProperty("isSelf")]
    public bool IsSelf { get; set; }
}

public class ConversationDto
{
    [JsonProperty("partnerId")]
    public string PartnerId { get; set; } = "";
    
    [JsonProperty("partnerName")]
    public string PartnerName { get; set; } = "";
    
    [JsonProperty("lastMessage")]
    public string LastMessage { get; set; } = "";
    
    [JsonProperty("lastMessageTime")]
    public DateTime LastMessageTime { get; set; }
    
    [JsonProperty("unreadCount")]
    public int UnreadCount { get; set; }
    
    [JsonProperty("isOnline")]
    public bool IsOnline { get; set; }
}

/// <summary>
/// Unlike in ChatMessageDto, SenderId here is non-nullable and defaults to an empty string.
/// </summary>
public class PrivateMessageDto
{
    [JsonProperty("id")]
    public int Id { get; set; }
    
    [JsonProperty("senderId")]
    public string SenderId { get; set; } = "";
    
    [JsonProperty("senderName")]
    public string SenderName { get; set; } = "";
    
    [JsonProperty("message")]
    public string Message { get; set; } = "";
    
    [JsonProperty("timestamp")]
    public DateTime Timestamp { get; set; }
    
    [JsonProperty("isRead")]
    public bool IsRead { get; set; }
    
    [JsonProperty("isOwnMessage")]
    public bool IsOwnMessage { get; set; }
}

/// <summary>
/// Wraps a single number in a JSON object with one count field.
/// </summary>
public class UnreadCountResponse
{
    [JsonProperty("count")]
    public int Count { get; set; }
}

/// <summary>
/// CacheService.CacheActivity stores lists of this type, so these names also shape the cached JSON.
/// </summary>
public class ActivityLogDto
{
    [JsonProperty("id")]
    public int Id { get; set; }
    
    [JsonProperty("type")]
    public string Type { get; set; } = "";
    
    [JsonProperty("title")]
    public string Title { get; set; } = "";
    
    [JsonProperty("description")]
    public string Description { get; set; } = "";
    
    [JsonProperty("actor")]
    public string Actor { get; set; } = "";
    
    [JsonProperty("timestamp")]
    public DateTime Timestamp { get; set; }
}

public class AnnouncementDto
{
    [JsonProperty("id")]
    public int Id { get; set; }
    
    [JsonProperty("title")]
    public string Title { get; set; } = "";
    
    [JsonProperty("message")]
    public string Message { get; set; } = "";
    
    [JsonProperty("author")]
    public string Author { get; set; } = "";
    
    [JsonProperty("createdAt")]
    public DateTime CreatedAt { get; set; }
}

public class UserNoteDto
{
    [JsonProperty("id")]
    public int Id { get; set; }
    
    [JsonProperty("content")]
    public string Content { get; set; } = "";
    
    [JsonProperty("author")]
    public string Author { get; set; } = "";
    
    [JsonProperty("createdAt")]
    public DateTime CreatedAt { get; set; }
}
