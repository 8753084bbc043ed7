/*
 * Keeps the last users, staff chat and activity lists in Preferences as JSON strings, each with a
 * UTC save time stored under its own key. Each Cache method overwrites the previous list and its
 * time, and each getter returns null when nothing is stored. IsOnline starts as true and changes
 * only when CheckConnectivityAsync runs.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelveNex.AdminApp.Services;

public class CacheService
{
    private const string UsersCacheKey = "cache_users";
    private const string ChatCacheKey = "cache_chat";
    private const string ActivityCacheKey = "cache_activity";
    private const string CacheTimestampKey = "cache_timestamp";
    
    public bool IsOnline { get; set; } = true;
    
    public void CacheUsers(List<UserDto> users)
    {
        var json = JsonConvert.SerializeObject(users);
        Preferences.Set(UsersCacheKey, json);
        // The time key is the shared prefix plus a suffix, here "cache_timestamp_users".
        // GetCacheTime builds the same name from the suffix it is given.
        Preferences.Set($"{CacheTimestampKey}_users", DateTime.UtcNow.ToString("o"));
    }
    
    public List<UserDto>? GetCachedUsers()
    {
        var json = Preferences.Get(UsersCacheKey, null);
        if (string.IsNullOrEmpty(json)) return null;
        return JsonConvert.DeserializeObject<List<UserDto>>(json);
    }
    
    public void CacheChat(List<ChatMessageDto> messages)
    {
        var json = JsonConvert.SerializeObject(messages);
        Preferences.Set(ChatCacheKey, json);
        Preferences.Set($"{CacheTimestampKey}_chat", DateTime.UtcNow.ToString("o"));
    }
    
    public List<ChatMessageDto>? GetCachedChat()
    {
        var json = Preferences.Get(ChatCacheKey, null);
        if (string.IsNullOrEmpty(json)) return null;
        return JsonConvert.DeserializeObject<List<ChatMessageDto>>(json);
    }
    
    public void CacheActivity(List<ActivityLogDto> logs)
    {
        var json = JsonConvert.SerializeObject(logs);
        Preferences.Set(ActivityCacheKey, json);
        Preferences.Set($"{CacheTimestampKey}_activity", DateTime.UtcNow.ToString("o"));
    }
    
    public List<ActivityLogDto>? GetCachedActivity()
    {
        var json = Preferences.Get(ActivityCacheKey, null);
        if (string.IsNullOrEmpty(json)) return null;
        return JsonConvert.DeserializeObject<List<ActivityLogDto>>(json);
    }
    
    /// <summary>
    /// type must be "users", "chat" or "activity" to match what the Cache methods write. Any other
    /// value finds no key and returns null.
    /// </summary>
    public DateTime? GetCacheTime(string type)
    {
        var timestamp = Preferences.Get($"{CacheTimestampKey}_{type}", null);
        if (string.IsNullOrEmpty(timestamp)) return null;
        // Reads back the round-trip "o" text written by the Cache methods. Text in any other form
        // that DateTime.Parse cannot read throws here.
        return DateTime.Parse(timestamp);
    }
    
    public async Task<bool> CheckConnectivityAsync()
    {
        var access = Connectivity.Current.NetworkAccess;
        // Only full internet access counts. Local, ConstrainedInternet, None and Unknown all set
        // IsOnline to false.
        IsOnline = access == NetworkAccess.Internet;
        return IsOnline;
    }
    
    /// <summary>
    /// After this call each getter returns null until its Cache method runs again.
    /// </summary>
    public void ClearCache()
    {
        Preferences.Remove(UsersCacheKey);
        Preferences.Remove(ChatCacheKey);
        Preferences.Remove(ActivityCacheKey);
    }
}
