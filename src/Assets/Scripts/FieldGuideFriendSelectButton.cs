using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Field guide friend select button class.
/// </summary>
namespace Evo.FieldGuide
{
	/// <summary>
	/// A row in the friends list showing a friend's avatar, name and online status.
	/// </summary>
	public class FieldGuideFriendSelectButton : MonoBehaviour
	{
		/// <summary>
		/// The friend avatar.
		/// </summary>
		public ColorAvatar Avatar;

		/// <summary>
		/// The friend name.
		/// </summary>
		public TextMeshProUGUI Name;

		/// <summary>
		/// The friend status paint.
		/// </summary>
		public Image StatusPaint;

		/// <summary>
		/// The friend status.
		/// </summary>
		public TextMeshProUGUI Status;

		/// <summary>
		/// Set by FGM parent object; the index of the friend in the platform manager's Friends array.
		/// </summary>
		[HideInInspector]
		public int FriendIndex;

		/// <summary>
		/// Set by FGM parent object; the FGM friends parent object.
		/// </summary>
		[HideInInspector]
		public FieldGuideFriends FriendsParent;

		/// <summary>
		/// Updates the friend select button.
		/// </summary>
		/// <param name="friendIndex">Friend index.</param>
		/// <param name="avatarManager">Avatar manager.</param>
		public void UpdateButton(int friendIndex, PlayerAvatarManager avatarManager)
		{
			// FriendsParent must be set before this runs, because it supplies the status key and
			// paint. The stored index is reused later by OnClick.
			FriendIndex = friendIndex;
			Name.text = PlatformManager.Instance.Friends[FriendIndex].DisplayName;
			Avatar.IsHuman = true;
			Avatar.SetAvatar(avatarManager.GetAvatarSprite(PlatformManager.Instance.Friends[FriendIndex].PlayerAvatar),
							 avatarManager.GetPrimaryColor(PlatformManager.Instance.Friends[FriendIndex].PlayerColor),
							 avatarManager.GetSecondaryColor(PlatformManager.Instance.Friends[FriendIndex].PlayerColor));
			Avatar.Offline = !PlatformManager.Instance.Friends[FriendIndex].Online;
			Avatar.Busy = PlatformManager.Instance.Friends[FriendIndex].Busy;
			// The status is translated once here. It will not follow a later language change until
			// the button is updated again.
			Status.text = LocalizationManager.GetTermTranslation(FriendsParent.GetStatusKey(PlatformManager.Instance.Friends[FriendIndex].Online, PlatformManager.Instance.Friends[FriendIndex].Busy));
			StatusPaint.sprite = FriendsParent.GetStatusPaint(PlatformManager.Instance.Friends[FriendIndex].Online, PlatformManager.Instance.Friends[FriendIndex].Busy);
		}

		/// <summary>
		/// Raises the click event.
		/// </summary>
		public void OnClick()
		{
			// Sends the index from the last UpdateButton call, so the button must be updated
			// before it can be clicked.
			FriendsParent.OnFriendSelect(FriendIndex);
		}
	}
}
