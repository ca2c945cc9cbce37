/*
 * One of two alternating friend-list pages after the friends front page, showing a slice of
 * PlatformManager.Instance.Friends that starts after the front page's four entries. While open, it
 * redraws its buttons and Next button every frame, so friends added or removed show up without
 * reopening. Back and Forward go to FieldGuideManager.FriendsManagement, which tracks the page
 * number.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Evo.FieldGuide
{
	public class FieldGuideFriendList : FieldGuidePages
	{
		public List<FieldGuideFriendSelectButton> Buttons;
		public Button RightButton;
		private bool _isOpen;
		private int _friendCount;
		private int _startIndex;
		/// <summary>
		/// Number of friends shown on the front page, which the first list page skips.
		/// </summary>
		private const int FIRST_PAGE_FRIENDS = 4;

		private void Start()
		{
			for (int i = 0; i < Buttons.Count; i++)
			{
				// Each button reports selection to the friends front page, which owns the info
				// dialog.
				Buttons[i].FriendsParent = FieldGuideManager.FriendsManagement;
			}
		}

		private void Update()
		{
			// Refreshes only between OnPageOpen and OnPageClose.
			if (_isOpen)
			{
				for (int i = 0; i < Buttons.Count; i++)
				{
					if (_startIndex + i < PlatformManager.Instance.Friends.Count)
					{
						Buttons[i].gameObject.SetActive(true);
						Buttons[i].UpdateButton(_startIndex + i, FieldGuideManager.PlayerAvatars);
					}
					else
					{
						Buttons[i].gameObject.SetActive(false);
					}
				}

				_friendCount = PlatformManager.Instance.Friends.Count;
				RightButton.gameObject.SetActive(_startIndex + Buttons.Count < _friendCount);
			}
		}

		public void OnPageOpen(int pageIndex)
		{
			_isOpen = true;

			_friendCount = PlatformManager.Instance.Friends.Count;

			// With 4 buttons, page 1 starts at friend 4 and page 2 at friend 8.
			_startIndex = FIRST_PAGE_FRIENDS + (pageIndex - 1) * Buttons.Count;

			for (int i = 0; i < Buttons.Count; i++)
			{
				if (_startIndex + i < PlatformManager.Instance.Friends.Count)
				{
					Buttons[i].gameObject.SetActive(true);
					Buttons[i].UpdateButton(_startIndex + i, FieldGuideManager.PlayerAvatars);
				}
				else
				{
					Buttons[i].gameObject.SetActive(false);
				}
			}

			RightButton.gameObject.SetActive(_startIndex + Buttons.Count < _friendCount);
		}

		public void OnPageClose()
		{
			_isOpen = false;
		}

		public void OnPageBack()
		{
			FieldGuideManager.FriendsManagement.OnPageBack();
		}

		public void OnPageForward()
		{
			FieldGuideManager.FriendsManagement.OnPageForward();
		}
	}
}
