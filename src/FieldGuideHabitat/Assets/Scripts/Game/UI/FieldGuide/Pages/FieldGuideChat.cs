/*
 * Private-chat page. Every frame it mirrors the mailbox into the conversation list: it rebuilds
 * the list when the number of receivers changes and otherwise updates each line's last message and
 * time. When the selected line changes, it opens that conversation and asks PlatformManager for
 * its messages if the sender is a friend. Messages that are new in the inbox are appended to the
 * chat view. Sent messages are added to the view locally before being passed to
 * SendPrivateMessage.
 */
using System.Collections.Generic;
using EvoChat;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evo.FieldGuide
{
	public class FieldGuideChat : FieldGuidePages
	{
		public PlayerAvatarManager AvatarManager;
		public EvoChatSelectView SelectView;
		public TextMeshProUGUI ChatName;
		public EvoChatView ChatView;
		public TMP_InputField ChatMessage;
		public Button ChatSend;
		public Button ChatMute;
		public GameObject UnreadBadge;
		public TextMeshProUGUI UnreadCount;

		/// <summary>
		/// Receiver count at the last rebuild; resetting it to 0 forces a rebuild on the next frame
		/// unless there are no receivers.
		/// </summary>
		private int _actualCount;
		private string _selectedFriend;
		private int _selectedAvatar;
		private int _selectedColor;
		private bool _isFriend;
		/// <summary>
		/// The selected friend's inbox, fetched again from PlatformManager every frame while a
		/// conversation is open.
		/// </summary>
		private List<PlayFabMessage> _currentInbox = new List<PlayFabMessage>();

		private void Awake()
		{
			EnableChat(false, false);
		}

		private void Update()
		{
			// The badge shows only when the unread count is above zero.
			UnreadBadge.SetActive(PlatformManager.Instance.Mailbox.Unread > 0);
			UnreadCount.text = PlatformManager.Instance.Mailbox.Unread.ToString();

			// A change in receiver count triggers a full rebuild. Muted receivers are skipped, so
			// the list can be shorter than Receivers. Sort uses the line type's own ordering.
			if (_actualCount != PlatformManager.Instance.Mailbox.Receivers.Count)
			{
				// Rebuild the conversation list
				SelectView.DataSource.Clear();
				for (int i = 0; i < PlatformManager.Instance.Mailbox.Receivers.Count; i++)
				{
					// Only list conversations that are not muted
					if (!PlatformManager.Instance.Mailbox.Receivers[i].Mute)
					{
						SelectView.DataSource.Add(new EvoChatSelectLine
						{
							FriendID = PlatformManager.Instance.Mailbox.Receivers[i].Sender,
							Username = PlatformManager.Instance.Mailbox.Receivers[i].DisplayName,
							PlayerAvatar = PlatformManager.Instance.Mailbox.Receivers[i].PlayerAvatar,
							PlayerColor = PlatformManager.Instance.Mailbox.Receivers[i].PlayerColor,
							Message = PlatformManager.Instance.Mailbox.Receivers[i].Message,
							Time = PlatformManager.Instance.Mailbox.Receivers[i].SortTime,
						});
					}
				}

				SelectView.DataSource.Sort();
				_actualCount = PlatformManager.Instance.Mailbox.Receivers.Count;
			}
			else
			{
				// Update the last message of each conversation on the fly
				bool update = false;
				// Matches each listed line to its receiver by FriendID. It copies message and time
				// only when SortTime differs, and calls Resize only if at least one line changed.
				for (int i = 0; i < SelectView.DataSource.Count; i++)
				{
					for (int j = 0; j < PlatformManager.Instance.Mailbox.Receivers.Count; j++)
					{
						if (SelectView.DataSource[i].FriendID.Equals(PlatformManager.Instance.Mailbox.Receivers[j].Sender) &&
						    SelectView.DataSource[i].Time != PlatformManager.Instance.Mailbox.Receivers[j].SortTime)
						{
							update = true;
							SelectView.DataSource[i].Message = PlatformManager.Instance.Mailbox.Receivers[j].Message;
							SelectView.DataSource[i].Time = PlatformManager.Instance.Mailbox.Receivers[j].SortTime;
						}
					}
				}

				// Update the cell display.
				if (update)
				{
					SelectView.Resize();
				}
			}

			// Acts on the first selected line, and only when it names a different friend from the
			// one already open; break stops the loop after handling it.
			for (int i = 0; i < SelectView.DataSource.Count; i++)
			{
				if (SelectView.DataSource[i].Selected)
				{
					// If we have switched the chat window to the selected friend
					if (_selectedFriend == null || !_selectedFriend.Equals(SelectView.DataSource[i].FriendID))
					{
						_selectedFriend = SelectView.DataSource[i].FriendID;
						_selectedAvatar = SelectView.DataSource[i].PlayerAvatar;
						_selectedColor = SelectView.DataSource[i].PlayerColor;
						ChatName.text = SelectView.DataSource[i].Username;

						// Get the color from the AvatarManager
						ChatName.color = AvatarManager.GetPrimaryColor(SelectView.DataSource[i].PlayerColor);

						// Clear the chat view
						ChatView.DataSource.Clear();

						// Determine friend or mute status
						bool found = false;
						// A linear search of the friends list by PlayFabID. Only friends get their
						// messages fetched; non-friends get the mute button instead.
						for (int j = 0; j < PlatformManager.Instance.Friends.Count; j++)
						{
							if (PlatformManager.Instance.Friends[j].PlayFabID.Equals(_selectedFriend))
							{
								found = true;
								break;
							}
						}

						// Fetch the messages if we are a friend
						if (found)
						{
							_isFriend = true;
							PlatformManager.Instance.GetMessages(_selectedFriend);
						}
						else
						{
							_isFriend = false;
						}

						EnableChat(true, _isFriend);
						break;
					}
				}
			}

			if (_selectedFriend != null)
			{
				_currentInbox = PlatformManager.Instance.GetInbox(_selectedFriend);

				// Appends only inbox entries past the view's current count, so the inbox is
				// expected to grow at the end. For example, with 3 lines shown and 5 in the inbox,
				// entries 3 and 4 are added. Each line is stamped with the current local time, and
				// the view scrolls to the bottom.
				if(ChatView.DataSource.Count < _currentInbox.Count)
				{
					for (int i = ChatView.DataSource.Count; i < _currentInbox.Count; i++)
					{
						var incoming = _currentInbox[i].Sender.Equals(_selectedFriend);

						ChatView.DataSource.Add(new EvoChatLine
						{
							Incoming = incoming,
							Message = _currentInbox[i].Message,
							Time = System.DateTime.Now,
							PlayerID = _currentInbox[i].Sender,
							PlayerAvatar = incoming ? _selectedAvatar : PlatformManager.Instance.ProfilePicture,
							PlayerColor = incoming ? _selectedColor : PlatformManager.Instance.ProfileColor,
						});
					}
					
					ChatView.ScrollRect.verticalNormalizedPosition = 0.0f;
				}
			}
		}

		/// <summary>
		/// Shows or hides the whole conversation panel; the mute button appears only for an open
		/// conversation with a non-friend.
		/// </summary>
		private void EnableChat(bool isEnabled, bool isFriend)
		{
			ChatName.gameObject.SetActive(isEnabled);
			ChatView.gameObject.SetActive(isEnabled);
			ChatMessage.gameObject.SetActive(isEnabled);
			ChatSend.gameObject.SetActive(isEnabled);
			ChatMute.gameObject.SetActive(isEnabled && !isFriend);
		}

		/// <summary>
		/// Marks the matching line as selected; Update picks up the selection on its next pass and
		/// opens the conversation.
		/// </summary>
		public void OnSelectFriend(string friendID)
		{
			SelectView.ClearSelected();
			for (int i = 0; i < SelectView.DataSource.Count; i++)
			{
				if (SelectView.DataSource[i].FriendID.Equals(friendID))
				{
					SelectView.DataSource[i].Selected = true;
					SelectView.Resize();
				}
			}
		}

		/// <summary>
		/// Closes the panel and resets the selection and the rebuild count, so on the next frame
		/// the list is rebuilt without the muted player.
		/// </summary>
		public void OnFriendMute()
		{
			PlatformManager.Instance.MutePlayer(_selectedFriend, true);
			EnableChat(false, false);
			_selectedFriend = null;
			_actualCount = 0;
		}

		/// <summary>
		/// Ignores its argument; OnSendGameMessage reads the input field itself.
		/// </summary>
		public void OnEndEdit(string message)
		{
			OnSendGameMessage();
		}

		/// <summary>
		/// Empty input is ignored. Otherwise the field is cleared, the line is added as outgoing
		/// with the player's own profile, the view scrolls to the bottom and the text is sent to
		/// the selected friend.
		/// </summary>
		public void OnSendGameMessage()
		{
			string message = ChatMessage.text;
			if (!string.IsNullOrEmpty(message))
			{
				ChatMessage.text = string.Empty;
				EvoChatLine textLine = new EvoChatLine()
				{
					Incoming = false,
					Message = message,
					Time = System.DateTime.Now,
					PlayerID = PlatformManager.Instance.MyPlayFabID,
					PlayerAvatar = PlatformManager.Instance.ProfilePicture,
					PlayerColor = PlatformManager.Instance.ProfileColor,
				};

				ChatView.DataSource.Add(textLine);
				ChatView.ScrollRect.verticalNormalizedPosition = 0.0f;
				PlatformManager.Instance.SendPrivateMessage(_selectedFriend, message);
			}
		}
	}
}
