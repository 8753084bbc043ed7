using MelveNex.AdminApp.ViewModels;

namespace MelveNex.AdminApp.Views;

public partial class ChatPage : ContentPage
{
	/// <summary>
	/// Builds the whole chat screen in code; every binding is a property path on the page's
	/// BindingContext, which is expected to be a ChatViewModel set elsewhere.
	/// </summary>
	private void BuildLayout()
	{
		var staffChatTab = new Button();
		staffChatTab.SetBinding(Button.BackgroundColorProperty, nameof(ChatViewModel.StaffChatTabColor));
		staffChatTab.SetBinding(Button.CommandProperty, nameof(ChatViewModel.ShowStaffChatCommand));

		var pmsTab = new Button();
		pmsTab.SetBinding(Button.BackgroundColorProperty, nameof(ChatViewModel.PMsTabColor));
		pmsTab.SetBinding(Button.CommandProperty, nameof(ChatViewModel.ShowPMsCommand));

		// Two star columns split the tab bar evenly between the two tabs.
		var tabs = new Grid
		{
			ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) }
		};
		tabs.Add(staffChatTab, 0, 0);
		tabs.Add(pmsTab, 1, 0);

		var staffMessageList = new CollectionView();
		staffMessageList.SetBinding(ItemsView.ItemsSourceProperty, nameof(ChatViewModel.StaffMessages));

		var staffRefresh = new RefreshView { Content = staffMessageList };
		// Both refresh views bind the same IsRefreshing flag, so a pull on either list shows the
		// spinner on both until that flag clears.
		staffRefresh.SetBinding(RefreshView.IsRefreshingProperty, nameof(ChatViewModel.IsRefreshing));
		staffRefresh.SetBinding(RefreshView.CommandProperty, nameof(ChatViewModel.LoadStaffChatCommand));

		var staffEntry = new Entry();
		staffEntry.SetBinding(Entry.TextProperty, nameof(ChatViewModel.StaffMessageText));
		// The keyboard return key and the send button run the same command, so sending has one
		// code path.
		staffEntry.SetBinding(Entry.ReturnCommandProperty, nameof(ChatViewModel.SendStaffMessageCommand));

		var staffSend = new Button();
		staffSend.SetBinding(Button.CommandProperty, nameof(ChatViewModel.SendStaffMessageCommand));

		var staffInput = new Grid
		{
			ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
		};
		staffInput.Add(staffEntry, 0, 0);
		staffInput.Add(staffSend, 1, 0);

		var staffChat = new Grid
		{
			RowDefinitions = { new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto) }
		};
		staffChat.SetBinding(VisualElement.IsVisibleProperty, nameof(ChatViewModel.IsStaffChatVisible));
		staffChat.Add(staffRefresh, 0, 0);
		staffChat.Add(staffInput, 0, 1);

		var showStaffList = new Button();
		showStaffList.SetBinding(Button.CommandProperty, nameof(ChatViewModel.ShowStaffListCommand));

		var hideStaffList = new Button();
		hideStaffList.SetBinding(Button.CommandProperty, nameof(ChatViewModel.HideStaffListCommand));

		var staffMemberList = new CollectionView();
		staffMemberList.SetBinding(ItemsView.ItemsSourceProperty, nameof(ChatViewModel.StaffMembers));

		// The close button sits inside the picker, so it hides together with the list it closes.
		var staffPicker = new VerticalStackLayout
		{
			Children = { hideStaffList, staffMemberList }
		};
		staffPicker.SetBinding(VisualElement.IsVisibleProperty, nameof(ChatViewModel.ShowStaffPicker));

		var conversationList = new CollectionView();
		conversationList.SetBinding(ItemsView.ItemsSourceProperty, nameof(ChatViewModel.Conversations));

		var conversationRefresh = new RefreshView { Content = conversationList };
		conversationRefresh.SetBinding(RefreshView.IsRefreshingProperty, nameof(ChatViewModel.IsRefreshing));
		conversationRefresh.SetBinding(RefreshView.CommandProperty, nameof(ChatViewModel.LoadConversationsCommand));

		var conversations = new Grid
		{
			RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) }
		};
		conversations.SetBinding(VisualElement.IsVisibleProperty, nameof(ChatViewModel.ShowConversationList));
		conversations.Add(showStaffList, 0, 0);
		// The staff picker sits between the open button and the conversation list and collapses
		// its row when hidden, because the row height is Auto.
		conversations.Add(staffPicker, 0, 1);
		conversations.Add(conversationRefresh, 0, 2);

		var backFromPM = new Button();
		backFromPM.SetBinding(Button.CommandProperty, nameof(ChatViewModel.BackFromPMCommand));

		var partnerName = new Label();
		partnerName.SetBinding(Label.TextProperty, nameof(ChatViewModel.CurrentPartnerName));

		var pmHeader = new Grid
		{
			ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) }
		};
		pmHeader.Add(backFromPM, 0, 0);
		pmHeader.Add(partnerName, 1, 0);

		var privateMessageList = new CollectionView();
		privateMessageList.SetBinding(ItemsView.ItemsSourceProperty, nameof(ChatViewModel.PrivateMessages));

		var pmEntry = new Entry();
		pmEntry.SetBinding(Entry.TextProperty, nameof(ChatViewModel.PMMessageText));
		pmEntry.SetBinding(Entry.ReturnCommandProperty, nameof(ChatViewModel.SendPMCommand));

		var pmSend = new Button();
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
		// This message list has no RefreshView, so pulling does not reload an open conversation.
		pmChat.Add(privateMessageList, 0, 1);
		pmChat.Add(pmInput, 0, 2);

		var pms = new Grid();
		pms.SetBinding(VisualElement.IsVisibleProperty, nameof(ChatViewModel.IsPMsVisible));
		// Conversation list and open conversation overlap in one cell of this grid;
		// ShowConversationList and ShowPMChat choose between them.
		pms.Add(conversations);
		pms.Add(pmChat);

		var root = new Grid
		{
			RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) }
		};
		root.Add(tabs, 0, 0);
		root.Add(staffChat, 0, 1);
		// Staff chat and private messages share row 1 and overlap; only their IsVisible bindings
		// decide which one shows, so the view model must keep them mutually exclusive.
		root.Add(pms, 0, 1);

		Content = root;
	}
}
