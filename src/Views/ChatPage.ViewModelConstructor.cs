/*
 * Stores the supplied chat view model and makes it the page's binding context.
 */
using MelveNex.AdminApp.ViewModels;

namespace MelveNex.AdminApp.Views;

public partial class ChatPage : ContentPage
{
    /// <summary>
    /// this() runs the parameterless constructor before the view model is attached.
    /// </summary>
    public ChatPage(ChatViewModel viewModel) : this()
    {
        _viewModel = viewModel;
        BindingContext = viewModel;
    }
}
