/*
 * Builds the tab shell and registers the activity log page as a pushable route.
 */
using MelveNex.AdminApp.Views;

namespace MelveNex.AdminApp;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
        Routing.RegisterRoute(nameof(ActivityLogPage), typeof(ActivityLogPage));
    }
}
