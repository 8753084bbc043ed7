#nullable disable
using MelveNex.AdminApp.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace MelveNex.AdminApp.Views;

public partial class ChatPage : global::Microsoft.Maui.Controls.ContentPage
{
	/// <summary>
	/// Builds the item template for private messages; each item is expected to be a
	/// PrivateMessageDisplay, since every binding path below names one of its properties.
	/// </summary>
	private static DataTemplate CreatePrivateMessageTemplate()
	{
		return new DataTemplate(() =>
		{
			Frame frame = new Frame
			{
				Margin = new Thickness(8.0, 4.0),
				Padding = new Thickness(12.0),
				BorderColor = Colors.Transparent,
				CornerRadius = 12f,
				MaximumWidthRequest = 280.0
			};
			// Side and colour come from the bound item, so one template serves both senders; the
			// 280 width cap keeps long messages from spanning the row.
			frame.SetBinding(View.HorizontalOptionsProperty, nameof(PrivateMessageDisplay.HorizontalAlign));
			frame.SetBinding(VisualElement.BackgroundColorProperty, nameof(PrivateMessageDisplay.BubbleColor));

			VerticalStackLayout verticalStackLayout = new VerticalStackLayout
			{
				Spacing = 4.0
			};

			Label label = new Label
			{
				TextColor = Colors.White
			};
			label.SetBinding(Label.TextProperty, nameof(PrivateMessageDisplay.Message));
			verticalStackLayout.Children.Add(label);

			// The time stamp sits right-aligned under the text in small grey type.
			Label label2 = new Label
			{
				TextColor = Color.FromArgb("#888888"),
				FontSize = 10.0,
				HorizontalOptions = LayoutOptions.End
			};
			label2.SetBinding(Label.TextProperty, nameof(PrivateMessageDisplay.TimeStr));
			verticalStackLayout.Children.Add(label2);

			frame.Content = verticalStackLayout;
			return frame;
		});
	}
}
