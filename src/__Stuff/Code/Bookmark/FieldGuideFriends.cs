/*
 * Runs the friends front page: the first friends in a row of buttons, a player search, an info
 * dialog for a chosen friend, chat, removal and sharing an invite. Update redraws the friend
 * buttons every frame and polls PlatformManager for the result of the last search. Paging works as
 * on the discoveries page: page 0 is this page, odd pages use FriendListOne and even pages use
 * FriendListTwo. _selectedFriendID carries the chosen friend from OnFriendSelect to the chat and
 * remove actions.
 */
using I2.Loc;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evo.FieldGuide
{
	public class FieldGuideFriends : FieldGuidePages
	{
		public Image AddTitle;
		public Image ManageTitle;
		public GameObject SearchPanel;
		public TextMeshProUGUI SearchInstructions;
		public TMP_InputField Searchbox;
		public Button SearchButton;
		public GameObject ResultPanel;
		public ColorAvatar ResultAvatar;
		public TextMeshProUGUI ResultName;
		public Button ResultAddFriend;
		public GameObject NoResultPanel;
		public TextMeshProUGUI NoResultText;
		public Button NoResultButton;
		public Button ReferButton;
		public Button RightButton;
		public List<FieldGuideFriendSelectButton> FriendButtons;
		public GameObject InfoDialog;
		public ColorAvatar InfoAvatar;
		public TextMeshProUGUI InfoName;
		public Image InfoStatusPaint;
		public TextMeshProUGUI InfoStatus;
		public TextMeshProUGUI InfoRank;
		public TextMeshProUGUI InfoWins;
		public Button InfoChat;
		public Sprite OnlinePaint;
		public Sprite BusyPaint;
		public Sprite OfflinePaint;
		public Sprite MuteSprite;
		public Sprite UnmuteSprite;
		private int _currentPage;
		private int _selectedFriend;
		/// <summary>
		/// ID of the friend whose dialog was last opened. Chat and remove use it after the dialog
		/// closes.
		/// </summary>
		private string _selectedFriendID;
		/// <summary>
		/// True from the moment a search is sent until Update sees a result or an error. This makes
		/// the result panels open once per search.
		/// </summary>
		private bool _searching;
		private bool _isMute;
		private const string FRIEND_ONLINE = "Friend_Online";
		private const string FRIEND_BUSY = "Friend_Busy";
		private const string FRIEND_OFFLINE = "Friend_Offline";
		private const string RANK_NAME = "Rank_";

		private void Awake()
		{
		}

		private void Start()
		{
			for (int i = 0; i < FriendButtons.Count; i++)
			{
				FriendButtons[i].FriendsParent = FieldGuideManager.FriendsManagement;
			}
		}

		private void Update()
		{
			// Shows friends by position starting at 0. The first list page starts at 4, so this
			// page needs exactly four FriendButtons.
			for (int i = 0; i < FriendButtons.Count; i++)
			{
				if (i < PlatformManager.Instance.Friends.Count)
				{
					FriendButtons[i].gameObject.SetActive(true);
					FriendButtons[i].UpdateButton(i, FieldGuideManager.PlayerAvatars);
				}
				else
				{
					FriendButtons[i].gameObject.SetActive(false);
				}
			}

			RightButton.gameObject.SetActive(FriendButtons.Count < PlatformManager.Instance.Friends.Count);

			// search checker
			if (_searching)
			{
				// A found player is checked before the error flag, so a result wins if both are
				// set. While neither is set, polling continues each frame.
				if (PlatformManager.Instance.FoundPlayer != null)
				{
					_searching = false;
					ResultPanel.SetActive(true);
					ResultName.SetText(PlatformManager.Instance.FoundPlayer.DisplayName);
					ResultAvatar.SetAvatar(FieldGuideManager.PlayerAvatars.GetAvatarSprite(PlatformManager.Instance.FoundPlayer.PlayerAvatar),
											FieldGuideManager.PlayerAvatars.GetPrimaryColor(PlatformManager.Instance.FoundPlayer.PlayerColor),
											FieldGuideManager.PlayerAvatars.GetSecondaryColor(PlatformManager.Instance.FoundPlayer.PlayerColor));
				}
				else if (PlatformManager.Instance.HasError)
				{
					_searching = false;
					NoResultPanel.SetActive(true);
				}
			}
		}

		/// <summary>
		/// Same parity routing as on the discoveries page: page 0 keeps this page's PageData, odd
		/// pages open FriendListOne, even pages open FriendListTwo, and the other list is closed.
		/// </summary>
		private void OnPageOpen(int nextPage)
		{
			FieldGuidePageData pageData = PageData;

			if (nextPage > 0 && nextPage % 2 == 1)
			{
				pageData = FieldGuideManager.FriendListOne.PageData;
				FieldGuideManager.FriendListTwo.OnPageClose();
				FieldGuideManager.FriendListOne.OnPageOpen(nextPage);
			}
			else if (nextPage > 0 && nextPage % 2 == 0)
			{
				pageData = FieldGuideManager.FriendListTwo.PageData;
				FieldGuideManager.FriendListOne.OnPageClose();
				FieldGuideManager.FriendListTwo.OnPageOpen(nextPage);
			}
			else
			{
				FieldGuideManager.FriendListOne.OnPageClose();
				FieldGuideManager.FriendListTwo.OnPageClose();
			}

			FieldGuideManager.ChangeMenu(FieldGuideManager.CurrentFieldGuidePage, pageData, nextPage > _currentPage);
			_currentPage = nextPage;
		}

		public void OnSearchFriendEndEdit(string searchName)
		{
			// The passed string is ignored, and the box's current text is checked instead.
			if (!string.IsNullOrEmpty(Searchbox.text)) { OnFriendSearch(); }
		}

		public void OnFriendSearch()
		{
			// Empty text sends nothing. Otherwise the box is cleared and the search panel hidden
			// until Update opens the result or no-result panel.
			if (!string.IsNullOrEmpty(Searchbox.text))
			{
				_searching = true;
				PlatformManager.Instance.FindFriend(Searchbox.text);
				Searchbox.text = string.Empty;
				SearchPanel.SetActive(false);
			}
		}

		public void OnAddFriend()
		{
			// Resets the panels before sending the request. The ID comes from FoundPlayer, so it
			// must still hold the last search result.
			OnSearchAgainClick();

			PlatformManager.Instance.AddFriend(PlatformManager.Instance.FoundPlayer.PlayFabID);
		}

		/// <summary>
		/// friendIndex is a position in PlatformManager.Instance.Friends at the time of the click.
		/// </summary>
		public void OnFriendSelect(int friendIndex)
		{
			_selectedFriend = friendIndex;
			_selectedFriendID = PlatformManager.Instance.Friends[friendIndex].PlayFabID;

			InfoDialog.SetActive(true);
			InfoName.text = PlatformManager.Instance.Friends[friendIndex].DisplayName;
			InfoAvatar.IsHuman = true;
			InfoAvatar.SetAvatar(FieldGuideManager.PlayerAvatars.GetAvatarSprite(PlatformManager.Instance.Friends[friendIndex].PlayerAvatar),
								FieldGuideManager.PlayerAvatars.GetPrimaryColor(PlatformManager.Instance.Friends[friendIndex].PlayerColor),
								FieldGuideManager.PlayerAvatars.GetSecondaryColor(PlatformManager.Instance.Friends[friendIndex].PlayerColor));
			// Ranks below 10 get a leading zero in the term key. Ranking 7 looks up "Rank_07", and
			// 12 looks up "Rank_12".
			InfoRank.SetText(LocalizationManager.GetTermTranslation(RANK_NAME + (PlatformManager.Instance.Friends[friendIndex].Ranking < 10 ? "0" : string.Empty) + PlatformManager.Instance.Friends[friendIndex].Ranking));
			InfoWins.SetText(PlatformManager.Instance.Friends[friendIndex].Wins.ToString());
			InfoAvatar.Offline = !PlatformManager.Instance.Friends[friendIndex].Online;
			InfoAvatar.Busy = PlatformManager.Instance.Friends[friendIndex].Busy;
			InfoStatus.text = LocalizationManager.GetTermTranslation(GetStatusKey(PlatformManager.Instance.Friends[friendIndex].Online, PlatformManager.Instance.Friends[friendIndex].Busy));
			InfoStatusPaint.sprite = GetStatusPaint(PlatformManager.Instance.Friends[friendIndex].Online, PlatformManager.Instance.Friends[friendIndex].Busy);
		}

		public void OnFriendClose()
		{
			InfoDialog.SetActive(false);
		}

		public void OnFriendChat()
		{
			// The dialog is closed and the friend is chosen on the chat page before switching to
			// it as a forward move.
			InfoDialog.SetActive(false);
			FieldGuideManager.ChatPage.OnSelectFriend(_selectedFriendID);
			FieldGuideManager.ChangeMenu(FieldGuideManager.CurrentFieldGuidePage, FieldGuideManager.ChatPage.PageData, true);
		}

		public void OnRemoveFriend()
		{
			InfoDialog.SetActive(false);
			PlatformManager.Instance.RemoveFriend(_selectedFriendID);
		}

		public void OnSearchAgainClick()
		{
			SearchPanel.SetActive(true);
			ResultPanel.SetActive(false);
			NoResultPanel.SetActive(false);
		}

		public void OnReferFriend()
		{
			var shareText = "https://game.example";
			// Shares a fixed line of text through the native share sheet. No file is attached.
			new NativeShare().SetText("Check out more at " + shareText + "!").Share();
		}

		public void OnPageBack()
		{
			if (_currentPage > 0)
			{
				OnPageOpen(_currentPage - 1);
			}
		}

		public void OnPageForward()
		{
			OnPageOpen(_currentPage + 1);
		}

		public void OnFrontPageForward()
		{
			// Resetting to 0 makes the move to page 1 count as forward.
			_currentPage = 0;
			OnPageOpen(1);
		}

		/// <summary>
		/// Online comes before busy, so a friend flagged both online and busy gets the online key.
		/// Busy is returned only when offline is set too.
		/// </summary>
		public string GetStatusKey(bool online, bool busy)
		{
			if (online) { return FRIEND_ONLINE; }
			else if (busy) { return FRIEND_BUSY; }
			return FRIEND_OFFLINE;
		}

		public Sprite GetStatusPaint(bool online, bool busy)
		{
			if (online) { return OnlinePaint; }
			else if (busy) { return BusyPaint; }
			return OfflinePaint;
		}
	}
}
