/*
 * Builds the list template for private messages: each item becomes a rounded bubble, at most 280
 * wide, whose alignment and background color come from the item's own bound values. The message
 * text sits above a small timestamp.
 */
using MelveNex.AdminApp.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace MelveNex.AdminApp.Views;

public partial class ChatPage : ContentPage
{
	private static DataTemplate CreatePrivateMessageTemplate()
	{
		// The factory runs once per displayed item, so each item gets its own bubble and labels.
		return new DataTemplate(() =>
		{
			var bubble = new Frame
			{
				Margin = new Thickness(8, 4),
				Padding = new Thickness(12),
				BorderColor = Colors.Transparent,
				CornerRadius = 12,
				MaximumWidthRequest = 280
			};
			// Both values are bound rather than fixed, so placement and color can differ per
			// message.
			bubble.SetBinding(View.HorizontalOptionsProperty, nameof(PrivateMessageDisplay.HorizontalAlign));
			bubble.SetBinding(VisualElement.BackgroundColorProperty, nameof(PrivateMessageDisplay.BubbleColor));

			var body = new VerticalStackLayout { Spacing = 4 };

			var messageLabel = new Label { TextColor = Colors.White };
			messageLabel.SetBinding(Label.TextProperty, nameof(PrivateMessageDisplay.Message));
			body.Children.Add(messageLabel);

			var timeLabel = new Label
			{
				TextColor = Color.FromArgb("#888888"),
				FontSize = 10,
				HorizontalOptions = LayoutOptions.End
			};
			timeLabel.SetBinding(Label.TextProperty, nameof(PrivateMessageDisplay.TimeStr));
			body.Children.Add(timeLabel);

			bubble.Content = body;
			return bubble;
		});
	}
}
