namespace MelveNex.AdminApp.Views;

public partial class ChatPage : ContentPage
{
    public ChatPage()
    {
        // Builds the XAML tree; MessagesListView and ConversationList stay null until this runs.
        InitializeComponent();
    }
}
