/*
 * Builds the template that draws each chat message as a rounded bubble: a bold sender name and a
 * small timestamp side by side, with the message text underneath. Every text, the bubble's
 * alignment and its background colour are bound to properties of a ChatDisplayMessage, so the
 * bound item decides what it shows and which way it sits.
 */
using MelveNex.AdminApp.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace MelveNex.AdminApp.Views
{
    public partial class ChatPage : ContentPage
    {
        private static DataTemplate CreateMessageTemplate()
        {
            // The factory runs for each item the list creates, so every message gets its own
            // controls, and the bindings resolve against that item.
            return new DataTemplate(() =>
            {
                var senderLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromArgb("#9B59B6"),
                    FontSize = 12
                };
                senderLabel.SetBinding(Label.TextProperty, nameof(ChatDisplayMessage.Sender));

                var timeLabel = new Label
                {
                    TextColor = Color.FromArgb("#888888"),
                    FontSize = 10
                };
                timeLabel.SetBinding(Label.TextProperty, nameof(ChatDisplayMessage.TimeStr));

                var header = new HorizontalStackLayout { Spacing = 8 };
                header.Children.Add(senderLabel);
                header.Children.Add(timeLabel);

                var messageLabel = new Label { TextColor = Colors.White };
                messageLabel.SetBinding(Label.TextProperty, nameof(ChatDisplayMessage.Message));

                var body = new VerticalStackLayout { Spacing = 4 };
                body.Children.Add(header);
                body.Children.Add(messageLabel);

                // Capping the width at 280 makes long messages wrap inside the bubble.
                var bubble = new Frame
                {
                    Margin = new Thickness(8, 4),
                    Padding = new Thickness(12),
                    BorderColor = Colors.Transparent,
                    CornerRadius = 12,
                    MaximumWidthRequest = 280,
                    Content = body
                };
                // Alignment and fill are bound rather than fixed, so each message supplies its own
                // side and colour.
                bubble.SetBinding(View.HorizontalOptionsProperty, nameof(ChatDisplayMessage.HorizontalAlign));
                bubble.SetBinding(VisualElement.BackgroundColorProperty, nameof(ChatDisplayMessage.BubbleColor));

                return bubble;
            });
        }
    }
}
