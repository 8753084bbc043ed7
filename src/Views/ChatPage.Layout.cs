/*
 * Builds the chat page's control tree in code and binds each control to a property or command
 * named on ChatViewModel, so the view model drives all state and actions. Two tab buttons switch
 * between a staff chat pane and a private-message pane that sit in the same grid cell, and
 * view-model booleans decide which one is visible. Inside the private-message pane, a conversation
 * list and an open conversation also share one cell and are toggled the same way. CreatePickList
 * builds the selectable lists, passing the item the user picks to a bound command.
 */
using MelveNex.AdminApp.ViewModels;

namespace MelveNex.AdminApp.Views;

public partial class ChatPage : ContentPage
{
	/// <summary>
	/// Bindings are path strings resolved against the page's BindingContext at run time. nameof
	/// only makes a rename on ChatViewModel fail to compile here; it does not type-check the bound
	/// values.
	/// </summary>
	private void BuildLayout()
	{
		var staffChatTab = new Button { Text = "Staff Chat" };
		staffChatTab.SetBinding(Button.BackgroundColorProperty, nameof(ChatViewModel.StaffChatTabColor));
		staffChatTab.SetBinding(Button.CommandProperty, nameof(ChatViewModel.ShowStaffChatCommand));

		var pmsTab = new Button { Text = "Private Messages" };
		pmsTab.SetBinding(Button.BackgroundColorProperty, nameof(ChatViewModel.PMsTabColor));
		pmsTab.SetBinding(Button.CommandProperty, nameof(ChatViewModel.ShowPMsCommand));

		var tabs = new Grid
		{
			ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) }
		};
		// Two Star columns give each tab button half the width.
		tabs.Add(staffChatTab, 0, 0);
		tabs.Add(pmsTab, 1, 0);

		var staffMessageList = new CollectionView { ItemTemplate = CreateMessageTemplate() };
		staffMessageList.SetBinding(ItemsView.ItemsSourceProperty, nameof(ChatViewModel.StaffMessages));

		// Both RefreshViews bind IsRefreshing to the same view-model property, so they share one
		// refreshing state.
		var staffRefresh = new RefreshView { Content = staffMessageList };
		staffRefresh.SetBinding(RefreshView.IsRefreshingProperty, nameof(ChatViewModel.IsRefreshing));
		staffRefresh.SetBinding(RefreshView.CommandProperty, nameof(ChatViewModel.LoadStaffChatCommand));

		var staffEntry = new Entry();
		staffEntry.SetBinding(Entry.TextProperty, nameof(ChatViewModel.StaffMessageText));
		// The Return key and the Send button bind to the same command, so both send a message the
		// same way.
		staffEntry.SetBinding(Entry.ReturnCommandProperty, nameof(ChatViewModel.SendStaffMessageCommand));

		var staffSend = new Button { Text = "Send" };
		staffSend.SetBinding(Button.CommandProperty, nameof(ChatViewModel.SendStaffMessageCommand));

		var staffInput = new Grid
		{
			ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
		};
		staffInput.Add(staffEntry, 0, 0);
		staffInput.Add(staffSend, 1, 0);

		// The message list takes the remaining height, and the input row is sized to its content.
		var staffChat = new Grid
		{
			RowDefinitions = { new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto) }
		};
		staffChat.SetBinding(VisualElement.IsVisibleProperty, nameof(ChatViewModel.IsStaffChatVisible));
		staffChat.Add(staffRefresh, 0, 0);
		staffChat.Add(staffInput, 0, 1);

		var showStaffList = new Button { Text = "New Message" };
		showStaffList.SetBinding(Button.CommandProperty, nameof(ChatViewModel.ShowStaffListCommand));

		var hideStaffList = new Button { Text = "Close" };
		hideStaffList.SetBinding(Button.CommandProperty, nameof(ChatViewModel.HideStaffListCommand));

		// With a single item path, each staff member row shows only the Username label.
		var staffMemberList = CreatePickList(nameof(ChatViewModel.StaffMembers), nameof(ChatViewModel.StartConversationCommand),
			nameof(StaffMemberDisplay.Username));

		var staffPicker = new VerticalStackLayout
		{
			Children = { hideStaffList, staffMemberList }
		};
		staffPicker.SetBinding(VisualElement.IsVisibleProperty, nameof(ChatViewModel.ShowStaffPicker));

		// Three item paths give each conversation three stacked labels: partner name, last message
		// and unread count.
		var conversationList = CreatePickList(nameof(ChatViewModel.Conversations), nameof(ChatViewModel.OpenConversationCommand),
			nameof(ConversationDisplay.PartnerName), nameof(ConversationDisplay.LastMessage), nameof(ConversationDisplay.UnreadCount));

		var conversationRefresh = new RefreshView { Content = conversationList };
		conversationRefresh.SetBinding(RefreshView.IsRefreshingProperty, nameof(ChatViewModel.IsRefreshing));
		conversationRefresh.SetBinding(RefreshView.CommandProperty, nameof(ChatViewModel.LoadConversationsCommand));

		// The picker sits in an Auto row, so it takes space only while ShowStaffPicker makes it
		// visible. The conversation list fills the rest.
		var conversations = new Grid
		{
			RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) }
		};
		conversations.SetBinding(VisualElement.IsVisibleProperty, nameof(ChatViewModel.ShowConversationList));
		conversations.Add(showStaffList, 0, 0);
		conversations.Add(staffPicker, 0, 1);
		conversations.Add(conversationRefresh, 0, 2);

		var backFromPM = new Button { Text = "Back" };
		backFromPM.SetBinding(Button.CommandProperty, nameof(ChatViewModel.BackFromPMCommand));

		var partnerName = new Label();
		partnerName.SetBinding(Label.TextProperty, nameof(ChatViewModel.CurrentPartnerName));

		var pmHeader = new Grid
		{
			ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) }
		};
		pmHeader.Add(backFromPM, 0, 0);
		pmHeader.Add(partnerName, 1, 0);

		var privateMessageList = new CollectionView { ItemTemplate = CreatePrivateMessageTemplate() };
		privateMessageList.SetBinding(ItemsView.ItemsSourceProperty, nameof(ChatViewModel.PrivateMessages));

		var pmEntry = new Entry();
		pmEntry.SetBinding(Entry.TextProperty, nameof(ChatViewModel.PMMessageText));
		pmEntry.SetBinding(Entry.ReturnCommandProperty, nameof(ChatViewModel.SendPMCommand));

		var pmSend = new Button { Text = "Send" };
		pmSend.SetBinding(Button.CommandProperty, nameof(ChatViewModel.SendPMCommand));

		var pmInput = new Grid
		{
			ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
		};
		pmInput.Add(pmEntry, 0, 0);
		pmInput.Add(pmSend, 1, 0);

		var pmChat = new Grid
		{
			RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto) }
		};
		pmChat.SetBinding(VisualElement.IsVisibleProperty, nameof(ChatViewModel.ShowPMChat));
		pmChat.Add(pmHeader, 0, 0);
		pmChat.Add(privateMessageList, 0, 1);
		pmChat.Add(pmInput, 0, 2);

		// Without row or column definitions, both children overlap in one cell.
		// ShowConversationList and ShowPMChat decide which is seen, and if both are true, pmChat,
		// added later, draws on top.
		var pms = new Grid();
		pms.SetBinding(VisualElement.IsVisibleProperty, nameof(ChatViewModel.IsPMsVisible));
		pms.Add(conversations);
		pms.Add(pmChat);

		var root = new Grid
		{
			RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) }
		};
		root.Add(tabs, 0, 0);
		root.Add(staffChat, 0, 1);
		// staffChat and pms share row 1, and IsStaffChatVisible and IsPMsVisible choose between
		// them.
		root.Add(pms, 0, 1);

		Content = root;
	}

	/// <summary>
	/// A list whose items show the texts at the given paths; selecting an item runs the named command with it.
	/// </summary>
	private static CollectionView CreatePickList(string itemsPath, string commandPath, params string[] itemPaths)
	{
		// The DataTemplate lambda runs for each item the list creates, so every item gets its own
		// labels built from the captured itemPaths.
		var list = new CollectionView
		{
			SelectionMode = SelectionMode.Single,
			ItemTemplate = new DataTemplate(() =>
			{
				var item = new VerticalStackLayout { Padding = new Thickness(12, 8) };
				foreach (var path in itemPaths)
				{
					// The label colour is fixed to white rather than taken from a theme.
					var label = new Label { TextColor = Colors.White };
					label.SetBinding(Label.TextProperty, path);
					item.Children.Add(label);
				}
				return item;
			})
		};
		list.SetBinding(ItemsView.ItemsSourceProperty, itemsPath);
		list.SetBinding(SelectableItemsView.SelectionChangedCommandProperty, commandPath);
		// The parameter binds to the list's own SelectedItem through a Self source, so the
		// selection-changed command receives the item that was just picked.
		list.SetBinding(SelectableItemsView.SelectionChangedCommandParameterProperty,
			new Binding(nameof(SelectableItemsView.SelectedItem), source: RelativeBindingSource.Self));
		return list;
	}
}
