/*
 * Display model for one user row that derives status text, colors and role badge data from the raw
 * fields. The derived properties are recomputed on each read and raise no change notifications, so
 * a view sees new values only when it rebinds.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelveNex.AdminApp.Services;

namespace MelveNex.AdminApp.ViewModels;

public class UserDisplay
{
    public string Id { get; set; } = "";
    public string UserName { get; set; } = "";
    public string Email { get; set; } = "";
    public List<string> Roles { get; set; } = new();
    public bool IsBanned { get; set; }
    public string Notes { get; set; } = "";
    public DateTime CreatedAt { get; set; }

    public Color StatusColor => IsBanned
        ? Color.FromArgb("#e74c3c")
        : Color.FromArgb("#27ae60");

    /// <summary>
    /// A user who is not banned shows the join date as the current culture's month abbreviation,
    /// day and year.
    /// </summary>
    public string StatusText => IsBanned
        ? "Banned"
        : $"Joined {CreatedAt:MMM d, yyyy}";

    public Color StatusTextColor => IsBanned
        ? Color.FromArgb("#e74c3c")
        : Color.FromArgb("#888888");

    /// <summary>
    /// "User" is treated as the base role, so HasRole and RoleDisplay look at the first other role.
    /// Roles ["User","Admin"] gives "Admin", while an empty list or only "User" gives false and "",
    /// which RoleColor sends to its default case.
    /// </summary>
    public bool HasRole => Roles.Any(r => r != "User");

    public string RoleDisplay => Roles.FirstOrDefault(r => r != "User") ?? "";

    public Color RoleColor => RoleDisplay switch
    {
        "Owner" => Color.FromArgb("#e74c3c"),
        "Admin" => Color.FromArgb("#9b59b6"),
        "Moderator" => Color.FromArgb("#3498db"),
        _ => Color.FromArgb("#666666")
    };

    public bool HasNotes => !string.IsNullOrEmpty(Notes);
}
