/*
 * Wraps calls to one HTTP API behind typed methods that return data or success flags instead of
 * throwing. A shared HttpClient holds the base address and a bearer token taken from
 * SettingsService. Each generic helper refreshes that token before it sends. The feature methods
 * only build endpoint paths and anonymous payloads, which Newtonsoft.Json serializes, and pass
 * them to GetAsync, PostAsync, PostBoolAsync or DeleteAsync. Failures come back as null, default
 * or false, so a caller cannot tell a network error from an empty or rejected result;
 * GetUnreadCountAsync is the one method that throws.
 */
using System.Net.Http.Json;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace MelveNex.AdminApp.Services;

public class ApiService
{
    private readonly HttpClient _http;
    private readonly SettingsService _settings;
    /// <summary>
    /// Re-reads the environment variable on every access, but the constructor reads it only once,
    /// so a later change reaches only new instances.
    /// </summary>
    public static string BaseUrl => Environment.GetEnvironmentVariable("MELVENEX_API_URL") ?? "https://community-portal.example";

    public ApiService(SettingsService settings)
    {
        _settings = settings;
        // There is one client per service instance, and SetAuthHeader changes its default headers,
        // so every request from this instance carries the same Authorization value.
        _http = new HttpClient
        {
            BaseAddress = new Uri(BaseUrl),
            Timeout = TimeSpan.FromSeconds(30)
        };
    }

    /// <summary>
    /// Reads the token at call time, so a token saved after login is used by the next request. When
    /// the token is null or empty the header is not touched, so any value set earlier stays on the
    /// client.
    /// </summary>
    private void SetAuthHeader()
    {
        var token = _settings.Token;
        if (!string.IsNullOrEmpty(token))
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
    }

    /// <summary>
    /// Any failure yields default, which is null for reference types. This covers a non-success
    /// status (GetStringAsync throws on those), a timeout and malformed JSON.
    /// </summary>
    public async Task<T?> GetAsync<T>(string endpoint)
    {
        try
        {
            SetAuthHeader();
            var json = await _http.GetStringAsync(endpoint);
            return JsonConvert.DeserializeObject<T>(json);
        }
        catch { return default; }
    }

    /// <summary>
    /// Unlike GetAsync, this checks a non-success status explicitly and returns default without
    /// reading the body.
    /// </summary>
    public async Task<TResponse?> PostAsync<TResponse>(string endpoint, object data)
    {
        try
        {
            SetAuthHeader();
            var json = JsonConvert.SerializeObject(data);
            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            var response = await _http.PostAsync(endpoint, content);
            if (response.IsSuccessStatusCode)
            {
                var responseJson = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<TResponse>(responseJson);
            }
            return default;
        }
        catch { return default; }
    }

    /// <summary>
    /// Only the status code decides the result; the response body is never read.
    /// </summary>
    public async Task<bool> PostBoolAsync(string endpoint, object data)
    {
        try
        {
            SetAuthHeader();
            var json = JsonConvert.SerializeObject(data);
            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            var response = await _http.PostAsync(endpoint, content);
            return response.IsSuccessStatusCode;
        }
        catch { return false; }
    }

    public async Task<bool> DeleteAsync(string endpoint)
    {
        try
        {
            SetAuthHeader();
            var response = await _http.DeleteAsync(endpoint);
            return response.IsSuccessStatusCode;
        }
        catch { return false; }
    }

    // Auth
    public async Task<(bool Success, string? Token, string? Error, string? Username)> LoginAsync(string usernameOrEmail, string password)
    {
        try
        {
            // The anonymous object's property names become the JSON keys, here usernameOrEmail and
            // password.
            var loginData = new { usernameOrEmail, password };
            var json = JsonConvert.SerializeObject(loginData);
            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            var response = await _http.PostAsync("/api/auth/login", content);
            // The body is read and parsed even when the status is a failure, so a message the
            // server puts in it can be returned as Error.
            var responseJson = await response.Content.ReadAsStringAsync();
            var result = JsonConvert.DeserializeObject<LoginResponse>(responseJson);

            // Success needs all three: a 2xx status, Success true in the body and a non-null User.
            // For example, a 200 with Success false falls through to the error tuple, carrying the
            // body's Message or "Login failed".
            if (response.IsSuccessStatusCode && result?.Success == true && result.User != null)
                return (true, result.Token, null, result.User.Username);

            return (false, null, result?.Message ?? "Login failed", null);
        }
        catch (Exception ex) { return (false, null, ex.Message, null); }
    }

    // Users
    public async Task<PaginatedResponse<UserDto>?> GetUsersAsync(int page = 1, int pageSize = 50) =>
        await GetAsync<PaginatedResponse<UserDto>>($"/api/users?page={page}&pageSize={pageSize}");

    public async Task<bool> BanUserAsync(string userId, string? reason) =>
        await PostBoolAsync($"/api/users/{userId}/ban", new { reason });

    public async Task<bool> UnbanUserAsync(string userId) =>
        await PostBoolAsync($"/api/users/{userId}/unban", new { });

    public async Task<bool> ChangeUserRoleAsync(string userId, string newRole) =>
        await PostBoolAsync($"/api/admin/users/{userId}/role", new { newRole });

    // User Notes
    public async Task<List<UserNoteDto>?> GetUserNotesAsync(string userId) =>
        await GetAsync<List<UserNoteDto>>($"/api/admin/users/{userId}/notes");

    public async Task<bool> AddUserNoteAsync(string userId, string content, string author) =>
        await PostBoolAsync($"/api/admin/users/{userId}/notes", new { content, author });

    // Staff Chat
    public async Task<List<ChatMessageDto>?> GetStaffChatAsync(int count = 50) =>
        await GetAsync<List<ChatMessageDto>>($"/api/staff/chat?count={count}");

    public async Task<ChatMessageDto?> SendStaffChatAsync(string message, Guid machineId, string senderName) =>
        await PostAsync<ChatMessageDto>("/api/staff/chat", new { message, machineId, senderName });

    public async Task<bool> DeleteStaffChatAsync(int messageId, Guid machineId) =>
        await DeleteAsync($"/api/staff/chat/{messageId}?machineId={machineId}");

    // Private Messages
    public async Task<List<StaffMemberDto>?> GetStaffMembersAsync(Guid machineId, string? search = null)
    {
        // The Guid goes into the URL in its default hyphenated form, which needs no escaping; only
        // search is escaped, so "a b" becomes "a%20b".
        var url = $"/api/staff/pm/staff?machineId={machineId}";
        if (!string.IsNullOrEmpty(search))
            url += $"&search={Uri.EscapeDataString(search)}";
        return await GetAsync<List<StaffMemberDto>>(url);
    }

    public async Task<List<ConversationDto>?> GetConversationsAsync(Guid machineId) =>
        await GetAsync<List<ConversationDto>>($"/api/staff/pm/conversations?machineId={machineId}");

    public async Task<List<PrivateMessageDto>?> GetPrivateMessagesAsync(Guid machineId, string partnerId, int count = 50) =>
        await GetAsync<List<PrivateMessageDto>>($"/api/staff/pm/messages/{partnerId}?machineId={machineId}&count={count}");

    public async Task<PrivateMessageDto?> SendPrivateMessageAsync(Guid machineId, string senderName, string recipientId, string message) =>
        await PostAsync<PrivateMessageDto>("/api/staff/pm/send", new
        {
            machineId,
            senderName,
            recipientId,
            message
        });

    /// <summary>
    /// A failed request throws instead of returning 0, so it is not read as zero unread.
    /// </summary>
    public async Task<int> GetUnreadCountAsync(Guid machineId)
    {
        // GetAsync turns every error into null, and the throw expression below turns that null
        // back into an exception.
        var result = await GetAsync<UnreadCountResponse>($"/api/staff/pm/unread?machineId={machineId}");
        return result?.Count ?? throw new HttpRequestException("Unread count unavailable");
    }

    // Announcements
    public async Task<List<AnnouncementDto>?> GetAnnouncementsAsync(int count = 10) =>
        await GetAsync<List<AnnouncementDto>>($"/api/admin/announcements?count={count}");

    public async Task<bool> PostAnnouncementAsync(string title, string message, string author) =>
        await PostBoolAsync("/api/admin/announcements", new { title, message, author });

    // Activity
    public async Task<List<ActivityLogDto>?> GetActivityLogsAsync(int count = 50) =>
        await GetAsync<List<ActivityLogDto>>($"/api/admin/activity?count={count}");

    public async Task<bool> LogActivityAsync(string type, string title, string description, string actor) =>
        await PostBoolAsync("/api/admin/activity", new { type, title, description, actor });

    /// <summary>
    /// Does not call SetAuthHeader. Any 2xx from the health path counts as online, and any
    /// exception, including the 30-second timeout, counts as offline.
    /// </summary>
    public async Task<bool> CheckOnlineAsync()
    {
        try
        {
            var response = await _http.GetAsync("/api/health");
            return response.IsSuccessStatusCode;
        }
        catch { return false; }
    }
}
