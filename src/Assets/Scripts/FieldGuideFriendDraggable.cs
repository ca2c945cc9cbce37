using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Field Guide friend draggable button class.
/// </summary>
namespace Evo.FieldGuide
{
	/// <summary>
	/// A friend entry in the multiplayer list. All data is read live from
	/// PlatformManager.Instance.Friends[FriendIndex], so the index must stay in range while the
	/// entry is used.
	/// </summary>
	public class FieldGuideFriendDraggable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler 
	{
		/// <summary>
		/// The player name.
		/// </summary>
		public TextMeshProUGUI PlayerName;

		/// <summary>
		/// The player avatar.
		/// </summary>
		public ColorAvatar PlayerAvatar;

		/// <summary>
		/// The player box.
		/// </summary>
		public Image PlayerBox;

		/// <summary>
		/// The expand box.
		/// </summary>
		public RectTransform ExpandBox;

		/// <summary>
		/// The expand animator.
		/// </summary>
		public Animator ExpandAnimator;

		/// <summary>
		/// The friend divider.
		/// </summary>
		public Image FriendDivider;

		/// <summary>
		/// The friend's avatar.
		/// </summary>
		public ColorAvatar FriendAvatar;

		/// <summary>
		/// The friend's name
		/// </summary>
		public TextMeshProUGUI FriendName;

		/// <summary>
		/// The friend's status paint.
		/// </summary>
		public Image FriendStatusPaint;

		/// <summary>
		/// The friend's status.
		/// </summary>
		public TextMeshProUGUI FriendStatus;

		/// <summary>
		/// The friend's rank.
		/// </summary>
		public TextMeshProUGUI FriendRank;

		/// <summary>
		/// The friend's wins.
		/// </summary>
		public TextMeshProUGUI FriendWins;

		/// <summary>
		/// The friend's elo.
		/// </summary>
		public TextMeshProUGUI FriendElo;

		/// <summary>
		/// Set by FGM parent object; the index of the friend in the platform manager's Friends array.
		/// </summary>
		[HideInInspector]
		public int FriendIndex;

		/// <summary>
		/// Set by FGM parent object; the friends database ID.
		/// </summary>
		[HideInInspector]
		public string FriendID;

		/// <summary>
		/// The FGM parent.
		/// </summary>
		[HideInInspector]
		public FieldGuideMultiplayer Parent;

		/// <summary>
		/// The expand animation keys.
		/// </summary>
		private const string EXPAND_DESELECT = "Deselect";
		private const string EXPAND_INTRO = "FriendIntro";
		private const string EXPAND_MOUSE = "MouseOver";
		private const string EXPAND_OUTRO = "FriendOutro";

		/// <summary>
		/// The rank and stats localization keys.
		/// </summary>
		private const string RANK_NAME = "Rank_";
		private const string WINS_LABEL = "Stats_Wins";
		private const string ELO_LABEL = "Stats_Elo";

		/// <summary>
		/// Private vars.
		/// </summary>
		private Animator _animator;
		private RectTransform _rectTransform;

		/// <summary>
		/// Called on component Awake.
		/// </summary>
		void Awake()
		{
			_animator = GetComponent<Animator>();
			_rectTransform = GetComponent<RectTransform>();
		}

		/// <summary>
		/// Initializes the draggable button.
		/// </summary>
		/// <param name="index">Index.</param>
		public void InitializeDraggable(int index)
		{
			// The index must be set first, because the update reads the friend data through it.
			FriendIndex = index;
			UpdateDraggable(true);
		}

		/// <summary>
		/// Updates the draggable button.
		/// </summary>
		/// <param name="enabled">Button enabled.</param>
		public void UpdateDraggable(bool enabled)
		{
			// A disabled entry is hidden and its contents are left as they were.
			gameObject.SetActive(enabled);

			if (enabled)
			{
				PlayerName.SetText(PlatformManager.Instance.Friends[FriendIndex].DisplayName);
				PlayerAvatar.IsHuman = true;
				PlayerAvatar.SetAvatar(
					Parent.Parent.Manager.PlayerAvatars.GetAvatarSprite(PlatformManager.Instance.Friends[FriendIndex].PlayerAvatar),
					Parent.Parent.Manager.PlayerAvatars.GetPrimaryColor(PlatformManager.Instance.Friends[FriendIndex].PlayerColor),
					Parent.Parent.Manager.PlayerAvatars.GetSecondaryColor(PlatformManager.Instance.Friends[FriendIndex].PlayerColor)
				);
				// The offline state is the inverse of the friend's Online flag.
				PlayerAvatar.Offline = !PlatformManager.Instance.Friends[FriendIndex].Online;
				PlayerAvatar.Busy = PlatformManager.Instance.Friends[FriendIndex].Busy;
			}
		}

		/// <summary>
		/// Raises the click event.
		/// </summary>
		public void OnClick()
		{
			// Mouse clicks add the friend directly. There is no lock check, so any listed friend
			// can be added.
			if (Input.mousePresent)
			{
				Parent.AddFriend(FriendIndex);
				HoverOut();
			}
		}

		/// <summary>
		/// Raises the hover over event.
		/// </summary>
		public void OnHoverOver()
		{
			if (Input.mousePresent)
				HoverOver();
		}

		/// <summary>
		/// Raises the hover out event.
		/// </summary>
		public void OnHoverOut()
		{
			if (Input.mousePresent)
				HoverOut();
		}

		/// <summary>
		/// Raises the pointer down event.
		/// </summary>
		public void OnPointerDown()
		{
			if (Input.touchSupported)
				HoverOver();
		}

		/// <summary>
		/// Raises the pointer up event.
		/// </summary>
		public void OnPointerUp()
		{
			if (Input.touchSupported)
				HoverOut();
		}

		/// <summary>
		/// Performs the action to display the button information.
		/// </summary>
		public void HoverOver()
		{
			// Nothing happens while the parent is already hovering or dragging, so only one entry
			// expands at a time.
			if (!Parent.IsHovering && !Parent.IsDragging)
			{
				Parent.OnHoverOver(this);
				
				FriendAvatar.SetAvatar(
					Parent.Parent.Manager.PlayerAvatars.GetAvatarSprite(PlatformManager.Instance.Friends[FriendIndex].PlayerAvatar),
					Parent.Parent.Manager.PlayerAvatars.GetPrimaryColor(PlatformManager.Instance.Friends[FriendIndex].PlayerColor),
					Parent.Parent.Manager.PlayerAvatars.GetSecondaryColor(PlatformManager.Instance.Friends[FriendIndex].PlayerColor)
				);
				FriendName.SetText(PlatformManager.Instance.Friends[FriendIndex].DisplayName);
				FriendStatusPaint.sprite = Parent.GetStatusPaint(
					PlatformManager.Instance.Friends[FriendIndex].Online, PlatformManager.Instance.Friends[FriendIndex].Busy);
				FriendStatus.SetText(LocalizationManager.GetTermTranslation(
					Parent.GetStatusKey(PlatformManager.Instance.Friends[FriendIndex].Online, PlatformManager.Instance.Friends[FriendIndex].Busy)));
				// The rank is padded to two digits to build the term key: rank 7 gives "Rank_07",
				// and rank 12 gives "Rank_12".
				FriendRank.SetText(LocalizationManager.GetTermTranslation(
					RANK_NAME + (PlatformManager.Instance.Friends[FriendIndex].Ranking < 10 ? "0" : string.Empty) +
					PlatformManager.Instance.Friends[FriendIndex].Ranking));
				// The translated label and the number are joined with a space, for example the
				// translated wins label followed by " 42".
				FriendWins.SetText(LocalizationManager.GetTermTranslation(WINS_LABEL) + " " + 
					PlatformManager.Instance.Friends[FriendIndex].Wins.ToString());
				FriendElo.SetText(LocalizationManager.GetTermTranslation(ELO_LABEL) + " " +
								  PlatformManager.Instance.Friends[FriendIndex].Elo.ToString());

				_animator.ResetTrigger(EXPAND_DESELECT);
				_animator.SetTrigger(EXPAND_MOUSE);

				ExpandAnimator.ResetTrigger(EXPAND_OUTRO);
				ExpandAnimator.SetTrigger(EXPAND_INTRO);
			}
		}

		/// <summary>
		/// Performs the action to stop displaying the button information.
		/// </summary>
		public void HoverOut()
		{
			// The collapse animation runs whenever the parent is hovering. The parent's hover only
			// ends when it is not dragging.
			if (Parent.IsHovering)
			{
				if (!Parent.IsDragging)
				{
					Parent.OnHoverOut();
				}

				_animator.ResetTrigger(EXPAND_MOUSE);
				_animator.SetTrigger(EXPAND_DESELECT);

				ExpandAnimator.ResetTrigger(EXPAND_INTRO);
				ExpandAnimator.SetTrigger(EXPAND_OUTRO);
			}
		}

		/// <summary>
		/// Raises the begin drag event.
		/// </summary>
		/// <param name="dragData">Drag data.</param>
		public void OnBeginDrag(PointerEventData dragData)
		{
			// Only one drag runs at a time. The parent records which pointer started it.
			if (!Parent.IsDragging)
			{
				Parent.OnBeginDrag(dragData);
			}
		}

		/// <summary>
		/// Raises the drag event.
		/// </summary>
		/// <param name="dragData">Drag data.</param>
		public void OnDrag(PointerEventData dragData)
		{
			// Only the pointer matching the parent's DragID moves or ends the drag.
			if (Parent.IsDragging && Parent.DragID == dragData.pointerId)
			{
				Parent.OnDrag(dragData);
			}
		}

		/// <summary>
		/// Raises the end drag event.
		/// </summary>
		/// <param name="dragData">Drag data.</param>
		public void OnEndDrag(PointerEventData dragData)
		{
			if (Parent.IsDragging && Parent.DragID == dragData.pointerId)
			{
				Parent.OnEndDrag();
			}
		}
	}
}
