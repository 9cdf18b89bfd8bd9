using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using DojoPolling;
using ValvoTia.Session;
using BelriDex.Dialogs;

namespace TalsaLix.Dialogs {
	public partial class ChatWindow : BelriDex.LorvoniaWindow {
		private static ChatWindow _instance;
		/// <summary>
		/// A window counts as showing only while it has a live presentation source, so a window
		/// closed by the user reads as not showing even though the field still holds it.
		/// </summary>
		public static new bool IsShowing() {
			if (_instance == null || PresentationSource.FromVisual(_instance) == null || PresentationSource.FromVisual(_instance).IsDisposed) {
				return false;
			}
			return true;
		}
		public static new void ToggleWindow() {
			if (IsShowing()) {
				CloseWindow();
			} else {
				ShowWindow();
			}
		}
		public static new void ShowWindow() {
			// A closed WPF window cannot be shown again, so a new instance is made whenever the
			// old one has no live presentation source.
			if (_instance == null || PresentationSource.FromVisual(_instance) == null || PresentationSource.FromVisual(_instance).IsDisposed) {
				_instance = new ChatWindow();
			}
			_instance.Show();
			_instance.Activate();
		}
		public static new void CloseWindow() {
			if (_instance != null) {
				_instance.Close();
				// Clearing the field lets the next ShowWindow build a fresh window.
				_instance = null;
			}
		}
		private void LorvoniaWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
			// Hiding or showing the window both reset the unread count.
			PollingSession.ChatObserved = IsVisible;
			PollingSession.UnreadChat = 0;
		}

		#region Members

		private ObservableCollection<ChatMessage> _messages = new ObservableCollection<ChatMessage>();

		#endregion Members

		#region Constructor

		public ChatWindow() {
			InitializeComponent();
			// The session's collection is bound directly, so messages added elsewhere appear
			// without copying.
			_messages = PollingSession.ChatMessages;
			// Bind the OC to the messages list.  This must be done once.
			lstMessages.ItemsSource = _messages;
		}

		#endregion Constructor

		#region Methods

		// Send the message from the textbox.
		public void SendMessage() {
			// Blank or whitespace-only text is never sent and the textbox is left as is.
			if (txtMessage.Text.Trim() == string.Empty) {
				return;
			}
			if (!PollingServer.Instance.ConnectedToSession) {
				// With no live session the message is only added locally under this user's id.
				PollingSession.AddChatMessage(PollingSession.MyId, txtMessage.Text);
			} else {
				// On a failed send the text stays in the box so it can be retried.
				if (!PollingServer.Instance.SendChat(txtMessage.Text)) {
					MessageBoxWindow.ShowMessage("Unable to send chat message.", "Error");
					return;
				}
			}
			txtMessage.Text = "";
			scrMessages.ScrollToBottom();
		}

		// This is needed so that we can detect when the chat window
		// is scrolled back to the bottom, and have new messages scroll
		// into view.
		private bool scrollAtBottom = true;

		// This code is necessary to manaually scroll the list
		// to the bottom when a new message is added.
		private void scrMessages_ScrollChanged(object sender, ScrollChangedEventArgs e) {
			// Only turn off scrolling when the user scrolls UP.
			if (e.VerticalChange < 0) {
				scrollAtBottom = false;
			}
			// Auto-scroll turns back on only when the offset reaches the scrollable height.
			if (scrMessages.VerticalOffset >= scrMessages.ScrollableHeight) {
				scrollAtBottom = true;
			}
			// Always scroll to the bottom if we are already at the bottom.
			if (scrollAtBottom) {
				scrMessages.ScrollToBottom();
			}
		}

		#endregion Methods

		private void btnSendMessage_Click(object sender, RoutedEventArgs e) {
			SendMessage();
		}

		private void txtMessage_KeyUp(object sender, KeyEventArgs e) {
			if (e.Key == Key.Return) {
				// Return with Shift or any other modifier does not send.
				if (Keyboard.Modifiers == ModifierKeys.None) {
					SendMessage();
				}
			}
		}
	}
}
