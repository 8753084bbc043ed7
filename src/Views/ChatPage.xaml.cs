/*
 * Hosts the chat screen: it resolves its view model from the app's service container on first
 * appearance, binds to it, forwards appearing and disappearing to it, and routes back and
 * new-message taps to its commands.
 */
using MelveNex.AdminApp.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace MelveNex.AdminApp.Views;

public partial class ChatPage : ContentPage
{
    private ChatViewModel? _viewModel;

    public ChatPage()
    {
        InitializeComponent();
        BuildLayout();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        
        // Resolving only once keeps the same view model and its state across later appearances.
        if (_viewModel == null)
        {
            _viewModel = Application.Current!.Handler!.MauiContext!.Services.GetRequiredService<ChatViewModel>();
            BindingContext = _viewModel;
        }
        
        _viewModel?.OnAppearing();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _viewModel?.OnDisappearing();
    }

    private void OnBackTapped(object sender, EventArgs e) => _viewModel?.BackFromPMCommand.Execute(null);

    private void OnNewMessageTapped(object sender, EventArgs e) => _viewModel?.ShowStaffListCommand.Execute(null);
}
