/*
 * Drives an admin screen that lists users, filters them and acts on them. LoadUsersAsync fetches
 * page 1 with a size of 500 from ApiService into a private master list. ApplyFilter then rebuilds
 * the bound FilteredUsers collection from that list, using the search text and one of four filter
 * modes. The current mode is held in _currentFilter, which both ApplyFilter and the four button
 * color properties read, so each filter command sets it, raises color notifications and then
 * refilters. Tapping a user opens an action sheet that dispatches to ban, unban, role, notes,
 * details or copy-ID handlers, and a successful ban, unban or role change reloads the whole list
 * from the server.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelveNex.AdminApp.Services;
using System.Collections.ObjectModel;

namespace MelveNex.AdminApp.ViewModels;

public partial class UsersViewModel : ObservableObject
{
    private readonly ApiService _api;
    private readonly AuthService _auth;
    /// <summary>
    /// Master copy, replaced wholesale on each load and never changed by filtering, so switching
    /// modes or clearing the search brings users back without a new request.
    /// </summary>
    private List<UserDisplay> _allUsers = new();
    /// <summary>
    /// Expected to be "all", "active", "banned" or "staff"; any other value falls to the default
    /// switch arm in ApplyFilter and filters nothing.
    /// </summary>
    private string _currentFilter = "all";

    /// <summary>
    /// Each color returns its highlight only while its own mode is current and #252540 otherwise;
    /// these are computed with no backing field, so bindings refresh only when UpdateFilterColors
    /// raises their names.
    /// </summary>
    public Color AllFilterColor => _currentFilter == "all" ? Color.FromArgb("#9b59b6") : Color.FromArgb("#252540");
    public Color ActiveFilterColor => _currentFilter == "active" ? Color.FromArgb("#27ae60") : Color.FromArgb("#252540");
    public Color BannedFilterColor => _currentFilter == "banned" ? Color.FromArgb("#e74c3c") : Color.FromArgb("#252540");
    public Color StaffFilterColor => _currentFilter == "staff" ? Color.FromArgb("#3498db") : Color.FromArgb("#252540");

    /// <summary>
    /// Get-only so the binding always watches one instance; ApplyFilter clears and refills it
    /// instead of replacing it.
    /// </summary>
    public ObservableCollection<UserDisplay> FilteredUsers { get; } = new();

    [ObservableProperty]
    private string _searchText = "";

    [ObservableProperty]
    private bool _isRefreshing;

    public UsersViewModel(ApiService api, AuthService auth)
    {
        _api = api;
        _auth = auth;
    }

    /// <summary>
    /// Generated change hook for SearchText that refilters on every edit, so the Search command
    /// only repeats this work.
    /// </summary>
    partial void OnSearchTextChanged(string value)
    {
        ApplyFilter();
    }

    [RelayCommand]
    private async Task LoadUsersAsync()
    {
        // Reset in finally so the refresh indicator stops even when the request throws; the empty
        // catch swallows the error and keeps the previous list.
        IsRefreshing = true;

        try
        {
            var response = await _api.GetUsersAsync(1, 500);
            // A null response leaves _allUsers and the view unchanged.
            if (response != null)
            {
                _allUsers = response.Items.Select(u => new UserDisplay
                {
                    Id = u.Id,
                    UserName = u.UserName,
                    Email = u.Email,
                    IsBanned = u.IsBanned,
                    Roles = u.Roles,
                    CreatedAt = u.CreatedAt,
                    Notes = ""
                }).ToList();
                ApplyFilter();
            }
        }
        catch
        {
        }
        finally
        {
            IsRefreshing = false;
        }
    }

    [RelayCommand]
    private void Search()
    {
        ApplyFilter();
    }

    [RelayCommand]
    private void FilterAll()
    {
        _currentFilter = "all";
        UpdateFilterColors();
        ApplyFilter();
    }

    [RelayCommand]
    private void FilterActive()
    {
        _currentFilter = "active";
        UpdateFilterColors();
        ApplyFilter();
    }

    [RelayCommand]
    private void FilterBanned()
    {
        _currentFilter = "banned";
        UpdateFilterColors();
        ApplyFilter();
    }

    [RelayCommand]
    private void FilterStaff()
    {
        _currentFilter = "staff";
        UpdateFilterColors();
        ApplyFilter();
    }

    /// <summary>
    /// Needed after any change to _currentFilter, because the color getters give the UI no other
    /// signal.
    /// </summary>
    private void UpdateFilterColors()
    {
        OnPropertyChanged(nameof(AllFilterColor));
        OnPropertyChanged(nameof(ActiveFilterColor));
        OnPropertyChanged(nameof(BannedFilterColor));
        OnPropertyChanged(nameof(StaffFilterColor));
    }

    private void ApplyFilter()
    {
        // The query is deferred and only runs when the main-thread callback enumerates it. Staff
        // means holding any role other than exactly "User", so roles ["User","Moderator"] count as
        // staff, while ["User"] or no roles do not.
        var filtered = _allUsers.AsEnumerable();

        // Apply search
        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            // Lowercasing both sides makes the match case-insensitive, so "Ann" matches the user
            // name "joANNa" or an email containing "ann".
            var search = SearchText.ToLower();
            filtered = filtered.Where(u => 
                u.UserName.ToLower().Contains(search) || 
                u.Email.ToLower().Contains(search));
        }

        // Apply filter
        filtered = _currentFilter switch
        {
            "active" => filtered.Where(u => !u.IsBanned),
            "banned" => filtered.Where(u => u.IsBanned),
            "staff" => filtered.Where(u => u.Roles.Any(r => r != "User")),
            _ => filtered
        };

        // Run on main thread for UI binding
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // The bound collection is changed on the UI thread, and results are ordered by user
            // name.
            FilteredUsers.Clear();
            foreach (var user in filtered.OrderBy(u => u.UserName))
                FilteredUsers.Add(user);
        });
    }

    [RelayCommand]
    private async Task UserTappedAsync(UserDisplay user)
    {
        if (user == null) return;

        var actions = new List<string>();
        
        // Only one of Ban or Unban is offered, depending on the user's current state.
        if (user.IsBanned)
            actions.Add("Unban User");
        else
            actions.Add("Ban User");

        actions.Add("Change Role");
        actions.Add("Add/View Notes");
        actions.Add("View Details");
        actions.Add("Copy User ID");

        var result = await Application.Current!.MainPage!.DisplayActionSheet(
            user.UserName, "Cancel", null, actions.ToArray());

        // A dismissed sheet returns "Cancel" or null, which match no case and so do nothing; each
        // case label must equal the text added above exactly.
        switch (result)
        {
            case "Ban User":
                await BanUserAsync(user);
                break;
            case "Unban User":
                await UnbanUserAsync(user);
                break;
            case "Change Role":
                await ChangeRoleAsync(user);
                break;
            case "Add/View Notes":
                await ManageNotesAsync(user);
                break;
            case "View Details":
                await ViewDetailsAsync(user);
                break;
            case "Copy User ID":
                await Clipboard.SetTextAsync(user.Id);
                await Application.Current.MainPage.DisplayAlert("Copied", "User ID copied!", "OK");
                break;
        }
    }

    private async Task BanUserAsync(UserDisplay user)
    {
        var reason = await Application.Current!.MainPage!.DisplayPromptAsync(
            "Ban User", 
            $"Enter reason for banning {user.UserName}:", 
            "Ban", 
            "Cancel");

        // A cancelled prompt (null) or a blank reason aborts, so a ban always carries a reason.
        if (string.IsNullOrWhiteSpace(reason)) return;

        if (await _api.BanUserAsync(user.Id, reason))
        {
            // The local flag is set, but the reload that follows replaces every UserDisplay object
            // anyway.
            user.IsBanned = true;
            await Application.Current.MainPage.DisplayAlert("Success", $"{user.UserName} has been banned.", "OK");
            await LoadUsersAsync();
        }
    }

    private async Task UnbanUserAsync(UserDisplay user)
    {
        var confirm = await Application.Current!.MainPage!.DisplayAlert(
            "Unban User", 
            $"Are you sure you want to unban {user.UserName}?", 
            "Unban", 
            "Cancel");

        if (!confirm) return;

        if (await _api.UnbanUserAsync(user.Id))
        {
            user.IsBanned = false;
            await Application.Current.MainPage.DisplayAlert("Success", $"{user.UserName} has been unbanned.", "OK");
            await LoadUsersAsync();
        }
    }

    private async Task ChangeRoleAsync(UserDisplay user)
    {
        var roles = new[] { "User", "Moderator", "Admin", "Owner" };
        // The first role that is not "User" is shown as current, so ["User","Admin"] gives
        // "Admin", and ["User"] or an empty list gives "User".
        var currentRole = user.Roles.FirstOrDefault(r => r != "User") ?? "User";
        
        var newRole = await Application.Current!.MainPage!.DisplayActionSheet(
            $"Change {user.UserName}'s Role\nCurrent: {currentRole}", 
            "Cancel", 
            null, 
            roles);

        // Dismissing the sheet or picking the role already shown sends no request.
        if (string.IsNullOrEmpty(newRole) || newRole == "Cancel" || newRole == currentRole) return;

        if (await _api.ChangeUserRoleAsync(user.Id, newRole))
        {
            await Application.Current.MainPage.DisplayAlert("Success", $"{user.UserName} is now {newRole}", "OK");
            await LoadUsersAsync();
        }
        else
        {
            await Application.Current.MainPage.DisplayAlert("Error", "Failed to change role", "OK");
        }
    }

    private async Task ManageNotesAsync(UserDisplay user)
    {
        // Get existing notes from API
        var existingNotes = await _api.GetUserNotesAsync(user.Id);
        
        // Notes are fetched before this choice, so the request runs even when the user picks Add
        // Note or Cancel.
        var action = await Application.Current!.MainPage!.DisplayActionSheet(
            $"Notes for {user.UserName}", 
            "Cancel", 
            null, 
            "View Notes", 
            "Add Note");

        if (action == "View Notes")
        {
            if (existingNotes != null && existingNotes.Count > 0)
            {
                // Each note renders as "[Mar 4] author:" followed by its content on the next line,
                // with a blank line between notes.
                var notesText = string.Join("\n\n", existingNotes.Select(n => $"[{n.CreatedAt:MMM d}] {n.Author}:\n{n.Content}"));
                await Application.Current.MainPage.DisplayAlert($"Notes for {user.UserName}", notesText, "OK");
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("No Notes", "No moderation notes for this user.", "OK");
            }
        }
        else if (action == "Add Note")
        {
            var note = await Application.Current.MainPage.DisplayPromptAsync(
                "Add Note", 
                $"Enter note for {user.UserName}:", 
                "Save", 
                "Cancel", 
                maxLength: 500);

            if (!string.IsNullOrWhiteSpace(note))
            {
                // "Admin" is used as the author when AuthService has no username.
                var author = _auth.Username ?? "Admin";
                // Adding a note does not reload anything; the new note appears on the next View
                // Notes, which fetches again.
                if (await _api.AddUserNoteAsync(user.Id, note, author))
                {
                    await Application.Current.MainPage.DisplayAlert("Success", "Note added!", "OK");
                }
            }
        }
    }

    private async Task ViewDetailsAsync(UserDisplay user)
    {
        // Built only from the cached UserDisplay fields, with no API call, so it can be stale
        // until the next load.
        var details = $"Username: {user.UserName}\n" +
                     $"Email: {user.Email}\n" +
                     $"Status: {(user.IsBanned ? "Banned" : "Active")}\n" +
                     $"Roles: {string.Join(", ", user.Roles)}\n" +
                     $"Joined: {user.CreatedAt:MMM d, yyyy}";

        await Application.Current!.MainPage!.DisplayAlert("User Details", details, "OK");
    }
}
