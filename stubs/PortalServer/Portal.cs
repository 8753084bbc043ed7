// Stand-in for the community portal and admin portal servers that the app talks to, which can't
// be reached here: an ASP.NET Core minimal API with its state in memory, seeded from seed.json.
// A token is the account's id signed with a key kept in a file, so a sign-in holds across restarts.
// Start: dotnet run --project stubs/PortalServer -- --urls http://127.0.0.1:5080
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

public static class Portal
{
    public static void Main(string[] args) => Create(args).Run();

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        var state = new PortalState(Path.Combine(AppContext.BaseDirectory, "seed.json"));

        // The admin app's routes need a signed-in token; the caller's machine id and last request
        // are recorded on the way.
        app.Use(async (ctx, next) =>
        {
            var path = ctx.Request.Path;
            if ((path.StartsWithSegments("/api/users") || path.StartsWithSegments("/api/admin") || path.StartsWithSegments("/api/staff"))
                && !path.StartsWithSegments("/api/admin/platform-ping"))
            {
                var header = ctx.Request.Headers.Authorization.ToString();
                Account? caller;
                lock (state)
                {
                    caller = state.Accounts.FirstOrDefault(a => state.Token(a) == header.Replace("Bearer ", ""));
                    if (caller != null)
                    {
                        caller.LastSeen = DateTime.UtcNow;
                        caller.MachineId = ctx.Request.Query["machineId"].FirstOrDefault() ?? caller.MachineId;
                    }
                }
                if (caller == null)
                {
                    ctx.Response.StatusCode = 401;
                    return;
                }
                ctx.Items["caller"] = caller;
            }
            await next();
        });

        static Account Caller(HttpContext ctx) => (Account)ctx.Items["caller"]!;

        app.MapGet("/api/health", () => Results.Ok(new { status = "ok" }));

        app.MapPost("/api/auth/login", (LoginRequest req) =>
        {
            lock (state)
            {
                var account = state.Accounts.FirstOrDefault(a =>
                    (string.Equals(a.Username, req.UsernameOrEmail, StringComparison.OrdinalIgnoreCase)
                     || string.Equals(a.Email, req.UsernameOrEmail, StringComparison.OrdinalIgnoreCase))
                    && a.Password == req.Password);
                if (account == null)
                    return Results.Json(new { success = false, message = "Invalid username or password" }, statusCode: 401);

                var token = state.Token(account);
                account.LastSeen = DateTime.UtcNow;
                state.Log("login", "Staff login", $"{account.Username} signed in", account.Username);
                return Results.Ok(new
                {
                    success = true,
                    message = "Login successful",
                    token,
                    user = new { id = account.Id, username = account.Username, email = account.Email, roles = account.Roles }
                });
            }
        });

        app.MapGet("/api/users", (int? page, int? pageSize) =>
        {
            int p = page ?? 1, size = pageSize ?? 50;
            lock (state)
            {
                var items = state.Accounts.Skip((p - 1) * size).Take(size).Select(a => new
                {
                    id = a.Id,
                    userName = a.Username,
                    email = a.Email,
                    isBanned = a.IsBanned,
                    createdAt = a.CreatedAt,
                    roles = a.Roles
                }).ToList();
                return Results.Ok(new { totalCount = state.Accounts.Count, page = p, pageSize = size, items });
            }
        });

        // Applies a moderation change to one account and records it in the activity log.
        IResult Moderate(HttpContext ctx, string id, Func<Account, (string Type, string Title, string Description)> change)
        {
            lock (state)
            {
                var account = state.Find(id);
                if (account == null) return Results.NotFound();
                var (type, title, description) = change(account);
                state.Log(type, title, description, Caller(ctx).Username);
                return Results.Ok(new { success = true });
            }
        }

        app.MapPost("/api/users/{id}/ban", (string id, BanRequest req, HttpContext ctx) => Moderate(ctx, id, a =>
        {
            a.IsBanned = true;
            return ("ban", "User banned", $"{a.Username} was banned: {req.Reason}");
        }));

        app.MapPost("/api/users/{id}/unban", (string id, HttpContext ctx) => Moderate(ctx, id, a =>
        {
            a.IsBanned = false;
            return ("unban", "User unbanned", $"{a.Username} was unbanned");
        }));

        app.MapPost("/api/admin/users/{id}/role", (string id, RoleRequest req, HttpContext ctx) => Moderate(ctx, id, a =>
        {
            a.Roles = a.Roles.Where(r => r == "User").Union([req.NewRole]).ToList();
            return ("update", "Role changed", $"{a.Username} is now {req.NewRole}");
        }));

        app.MapGet("/api/admin/users/{id}/notes", (string id) =>
        {
            lock (state)
                return state.Find(id) is { } account ? Results.Ok(account.Notes.ToList()) : Results.NotFound();
        });

        app.MapPost("/api/admin/users/{id}/notes", (string id, NoteRequest req) =>
        {
            lock (state)
            {
                var account = state.Find(id);
                if (account == null) return Results.NotFound();
                account.Notes.Add(new Note(++state.LastId, req.Content, req.Author, DateTime.UtcNow));
                return Results.Ok(new { success = true });
            }
        });

        app.MapGet("/api/staff/chat", (int? count) =>
        {
            lock (state)
                return Results.Ok(state.Chat.TakeLast(count ?? 50).ToList());
        });

        app.MapPost("/api/staff/chat", (ChatRequest req, HttpContext ctx) =>
        {
            lock (state)
            {
                var caller = Caller(ctx);
                caller.MachineId = req.MachineId ?? caller.MachineId;
                var message = new ChatMessage(++state.LastId, caller.Username, req.Message, DateTime.UtcNow, caller.Id);
                state.Chat.Add(message);
                return Results.Ok(message);
            }
        });

        app.MapGet("/api/staff/pm/staff", (string? search, HttpContext ctx) =>
        {
            lock (state)
            {
                var caller = Caller(ctx);
                return Results.Ok(state.Accounts
                    .Where(a => a.IsStaff && (string.IsNullOrEmpty(search) || a.Username.Contains(search, StringComparison.OrdinalIgnoreCase)))
                    .Select(a => new { machineId = a.MachineId, username = a.Username, rank = a.Rank, isOnline = a.IsOnline, isSelf = a == caller })
                    .ToList());
            }
        });

        app.MapGet("/api/staff/pm/conversations", (HttpContext ctx) =>
        {
            lock (state)
            {
                var me = Caller(ctx);
                return Results.Ok(state.PrivateMessages
                    .Where(m => m.From == me || m.To == me)
                    .GroupBy(m => m.From == me ? m.To : m.From)
                    .Select(thread => new
                    {
                        partnerId = thread.Key.Id,
                        partnerName = thread.Key.Username,
                        lastMessage = thread.Last().Message,
                        lastMessageTime = thread.Last().Timestamp,
                        unreadCount = thread.Count(m => m.To == me && !m.IsRead),
                        isOnline = thread.Key.IsOnline
                    })
                    .OrderByDescending(c => c.lastMessageTime)
                    .ToList());
            }
        });

        app.MapGet("/api/staff/pm/messages/{partnerId}", (string partnerId, int? count, HttpContext ctx) =>
        {
            lock (state)
            {
                var me = Caller(ctx);
                var partner = state.Find(partnerId);
                if (partner == null) return Results.NotFound();
                var thread = state.PrivateMessages
                    .Where(m => (m.From == me && m.To == partner) || (m.From == partner && m.To == me))
                    .TakeLast(count ?? 50)
                    .ToList();
                var result = thread.Select(m => m.ToJson(me)).ToList();
                foreach (var m in thread.Where(m => m.To == me))
                    m.IsRead = true;
                return Results.Ok(result);
            }
        });

        app.MapPost("/api/staff/pm/send", (PrivateMessageRequest req, HttpContext ctx) =>
        {
            lock (state)
            {
                var me = Caller(ctx);
                me.MachineId = req.MachineId ?? me.MachineId;
                var to = state.Find(req.RecipientId);
                if (to == null || !to.IsStaff) return Results.NotFound();
                var message = new PrivateMessage(++state.LastId, me, to, req.Message, DateTime.UtcNow);
                state.PrivateMessages.Add(message);
                return Results.Ok(message.ToJson(me));
            }
        });

        app.MapGet("/api/staff/pm/unread", (HttpContext ctx) =>
        {
            lock (state)
                return Results.Ok(new { count = state.PrivateMessages.Count(m => m.To == Caller(ctx) && !m.IsRead) });
        });

        app.MapGet("/api/admin/announcements", (int? count) =>
        {
            lock (state)
                return Results.Ok(state.Announcements.AsEnumerable().Reverse().Take(count ?? 10).ToList());
        });

        app.MapPost("/api/admin/announcements", (AnnouncementRequest req, HttpContext ctx) =>
        {
            lock (state)
            {
                state.Announcements.Add(new Announcement(++state.LastId, req.Title, req.Message, req.Author, DateTime.UtcNow));
                state.Log("message", "Announcement posted", req.Title, Caller(ctx).Username);
                return Results.Ok(new { success = true });
            }
        });

        app.MapGet("/api/admin/activity", (int? count) =>
        {
            lock (state)
                return Results.Ok(state.Activity.AsEnumerable().Reverse().Take(count ?? 50).ToList());
        });

        app.MapGet("/api/app/update/check", (string? currentVersion) => Results.Ok(state.Update));

        app.MapGet("/api/app/update/download", () =>
            Results.File(Encoding.UTF8.GetBytes($"MelveNex Admin {state.Update.LatestVersion} placeholder package\n"),
                "application/octet-stream", "MelveNexAdmin.apk"));

        app.MapPost("/api/admin/platform-ping", (PingRequest req) =>
        {
            lock (state)
            {
                state.LastPing = (req.Platform, DateTime.UtcNow);
                Console.WriteLine($"platform ping: {req.Platform} at {state.LastPing.Time:u}");
            }
            return Results.Ok();
        });

        return app;
    }
}

public class PortalState
{
    public List<Account> Accounts { get; }
    public List<ChatMessage> Chat { get; } = new();
    public List<PrivateMessage> PrivateMessages { get; } = new();
    public List<Announcement> Announcements { get; } = new();
    public List<ActivityEntry> Activity { get; } = new();
    public UpdateInfo Update { get; }
    public (string? Platform, DateTime Time) LastPing { get; set; }
    public int LastId { get; set; }
    private readonly byte[] _tokenKey;

    public PortalState(string seedPath)
    {
        var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath), new JsonSerializerOptions(JsonSerializerDefaults.Web))!;
        Accounts = seed.Accounts.Select((a, i) => new Account
        {
            Id = (i + 1).ToString(),
            MachineId = (i + 1).ToString(),
            Username = a.Username,
            Email = a.Email,
            Password = a.Password,
            Roles = a.Roles,
            SeedRank = a.Rank,
            CreatedAt = DateTime.UtcNow.AddDays(-a.JoinedDaysAgo),
            IsBanned = a.Banned
        }).ToList();
        LastId = Accounts.Count;
        var s = seed.Announcement;
        Announcements.Add(new Announcement(++LastId, s.Title, s.Message, s.Author, DateTime.UtcNow.AddDays(-s.DaysAgo)));
        Update = seed.Update;

        var keyPath = Path.Combine(Path.GetTempPath(), "melvenex-portal.key");
        if (!File.Exists(keyPath))
            File.WriteAllBytes(keyPath, RandomNumberGenerator.GetBytes(32));
        _tokenKey = File.ReadAllBytes(keyPath);
    }

    /// <summary>
    /// The account's token: its id and that id's signature.
    /// </summary>
    public string Token(Account account) =>
        $"{account.Id}.{Convert.ToHexString(HMACSHA256.HashData(_tokenKey, Encoding.UTF8.GetBytes(account.Id)))}";

    /// <summary>
    /// An account by its id or by the machine id it last sent.
    /// </summary>
    public Account? Find(string? id) => Accounts.FirstOrDefault(a => a.Id == id || a.MachineId == id);

    public void Log(string type, string title, string description, string actor) =>
        Activity.Add(new ActivityEntry(++LastId, type, title, description, actor, DateTime.UtcNow));
}

public class Account
{
    public string Id { get; set; } = "";
    public string MachineId { get; set; } = "";
    public string Username { get; set; } = "";
    public string Email { get; set; } = "";
    public string Password { get; set; } = "";
    public List<string> Roles { get; set; } = [];
    public string? SeedRank { get; set; }
    public DateTime CreatedAt { get; set; }
    public bool IsBanned { get; set; }
    public DateTime LastSeen { get; set; }
    public List<Note> Notes { get; } = [];

    public bool IsStaff => Roles.Any(r => r != "User");
    public string Rank => SeedRank ?? Roles.FirstOrDefault(r => r != "User") ?? "";
    public bool IsOnline => DateTime.UtcNow - LastSeen < TimeSpan.FromMinutes(5);
}

public class PrivateMessage(int id, Account from, Account to, string message, DateTime timestamp)
{
    public Account From => from;
    public Account To => to;
    public string Message => message;
    public DateTime Timestamp => timestamp;
    public bool IsRead { get; set; }

    public object ToJson(Account viewer) => new
    {
        id,
        senderId = from.Id,
        senderName = from.Username,
        message,
        timestamp,
        isRead = IsRead,
        isOwnMessage = from == viewer
    };
}

public record Seed(List<SeedAccount> Accounts, SeedAnnouncement Announcement, UpdateInfo Update);
public record SeedAccount(string Username, string Email, string Password, List<string> Roles, string? Rank, int JoinedDaysAgo, bool Banned);
public record SeedAnnouncement(string Title, string Message, string Author, int DaysAgo);
public record UpdateInfo(string LatestVersion, string ReleaseNotes);
public record Note(int Id, string Content, string Author, DateTime CreatedAt);
public record ChatMessage(int Id, string Sender, string Message, DateTime Timestamp, string SenderId);
public record Announcement(int Id, string Title, string Message, string Author, DateTime CreatedAt);
public record ActivityEntry(int Id, string Type, string Title, string Description, string Actor, DateTime Timestamp);
public record LoginRequest(string? UsernameOrEmail, string? Password);
public record BanRequest(string? Reason);
public record RoleRequest(string NewRole);
public record NoteRequest(string Content, string Author);
public record ChatRequest(string Message, string? MachineId, string? SenderName);
public record PrivateMessageRequest(string? MachineId, string? SenderName, string RecipientId, string Message);
public record AnnouncementRequest(string Title, string Message, string Author);
public record PingRequest(string? Platform);
