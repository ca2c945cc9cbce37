using I2.Loc;
using Core.API;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Field Guide AI Draggable button class.
/// </summary>
namespace Evo.FieldGuide
{
	/// <summary>
	/// One AI entry in the field guide list. Clicks, hover and drags are passed to whichever parent
	/// is set, and SPParent is checked before MPParent. If both are set, only SPParent is used.
	/// </summary>
	public class FieldGuideAIDraggable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		/// <summary>
		/// The player name.
		/// </summary>
		public Localize PlayerName;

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
		/// The expand name.
		/// </summary>
		public Localize ExpandName;

		/// <summary>
		/// The expand type.
		/// </summary>
		public Localize ExpandType;

		/// <summary>
		/// The expand description.
		/// </summary>
		public Localize ExpandDescription;

		/// <summary>
		/// The expand (AI) type paint.
		/// </summary>
		public Image ExpandTypePaint;

		/// <summary>
		/// Set by SP parent object; the AI difficulty setting.
		/// </summary>
		[HideInInspector]
		public AIDifficulty Difficulty;

		/// <summary>
		/// Set by SP parent object; the AI personality setting.
		/// </summary>
		[HideInInspector]
		public AIPersonality Personality;

		/// <summary>
		/// The FGM SP parent.
		/// </summary>
		[HideInInspector]
		public FieldGuideQuickPlay SPParent;

		/// <summary>
		/// The FGM MP parent.
		/// </summary>
		[HideInInspector]
		public FieldGuideMultiplayer MPParent;

		/// <summary>
		/// The name localization keys.
		/// </summary>
		private const string LOCKED_NAME = "AI_Locked_Name";
		private const string LOCKED_DESCRIPTION = "AI_Locked_Description";
		private const string UNDISCOVERED_NAME = "AI_Undiscovered_Name";
		private const string UNDISCOVERED_DESCRIPTION = "AI_Undiscovered_Description";

		/// <summary>
		/// The expand animation keys.
		/// </summary>
		private const string EXPAND_DESELECT = "Deselect";
		private const string EXPAND_INTRO = "Intro";
		private const string EXPAND_MOUSE = "MouseOver";
		private const string EXPAND_OUTRO = "Outro";

		/// <summary>
		/// Private vars.
		/// </summary>
		private Animator _animator;
		private bool _locked;

		/// <summary>
		/// Called once on component Awake.
		/// </summary>
		void Awake()
		{
			_animator = GetComponent<Animator>();
		}

		/// <summary>
		/// Initializes the draggable button.
		/// </summary>
		public void InitializeDraggable()
		{
			// Call this only after Difficulty, Personality and a parent are assigned. With no
			// parent, the name key is empty and the avatar sprite is null.
			PlayerName.SetTerm(GetNameKey(Difficulty, Personality));

			PlayerAvatar.IsHuman = false;
			// When the platform is not unlocked, only Beginner is available, and then only without
			// the Defender, Glutton or Proliferator personality. For example, Beginner with
			// Defender is locked, and Expert with any personality is locked.
			PlayerAvatar.Locked = !PlatformManager.Instance.PlatformUnlocked &&
				(Difficulty != AIDifficulty.Beginner || Personality == AIPersonality.Defender ||
					Personality == AIPersonality.Glutton || Personality == AIPersonality.Proliferator);
			// A locked entry is never also undiscovered. Expert entries are discovered by
			// finishing the campaign; other difficulties are discovered per personality.
			PlayerAvatar.Undiscovered = !(PlayerAvatar.Locked ||
				(Difficulty == AIDifficulty.Expert && PlatformManager.Instance.CampaignCompleted) ||
				(Difficulty != AIDifficulty.Expert && PlatformManager.Instance.IsAIPersonalityUnlocked(Personality)));
			PlayerAvatar.SetAvatar(GetAIAvatarSprite(Difficulty, Personality),
				GetAIPrimaryColor(Difficulty, Personality), GetAISecondaryColor(Difficulty, Personality));

			// This is the only place _locked is set, so it stays false until InitializeDraggable
			// runs. It blocks clicks and drags.
			_locked = PlayerAvatar.Locked || PlayerAvatar.Undiscovered;
		}

		/// <summary>
		/// Gets a value indicating whether the button is locked.
		/// </summary>
		/// <value><c>true</c> if locked; otherwise, <c>false</c>.</value>
		public bool Locked
		{
			get { return _locked; }
		}

		/// <summary>
		/// Raises the click event.
		/// </summary>
		public void OnClick()
		{
			// Clicks only add the AI when a mouse is present. Touch input uses pointer down and up
			// for the info panel instead.
			if (_locked || !Input.mousePresent)
				return;

			if (SPParent != null)
			{
				SPParent.AddAI(Difficulty, Personality);
				HoverOut();
			}
			else if (MPParent != null)
			{
				MPParent.AddAI(Difficulty, Personality);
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
			// On touch devices, pressing shows the info panel and releasing hides it.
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
			bool hover = false;

			// Nothing happens while the parent is already hovering or dragging, so only one entry
			// expands at a time.
			if (SPParent != null && !SPParent.IsHovering && !SPParent.IsDragging)
			{
				hover = true;
				SPParent.OnHoverOver(this);
			}
			else if (MPParent != null && !MPParent.IsHovering && !MPParent.IsDragging)
			{
				hover = true;
				MPParent.OnHoverOver(this);
			}

			if (hover)
			{
				// The expand texts are refreshed on every hover, so changes to the locked or
				// undiscovered state show up.
				ExpandName.SetTerm(GetNameKey(Difficulty, Personality));
				ExpandType.SetTerm(GetTypeKey(Difficulty));
				ExpandDescription.SetTerm(GetDescriptionKey(Difficulty, Personality));
				ExpandTypePaint.sprite = GetSmallPaint(Difficulty);

				// Each opposite trigger is reset before the new one is set, so a trigger left
				// pending by a quick in/out does not fire afterwards.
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
			// The collapse animation runs whenever the parent is hovering, even mid-drag. The
			// parent is only told to end its hover when it is not dragging.
			if ((SPParent != null && SPParent.IsHovering) || (MPParent != null && MPParent.IsHovering))
			{
				if (SPParent != null && !SPParent.IsDragging)
				{
					SPParent.OnHoverOut();
				}
				else if (MPParent != null && !MPParent.IsDragging)
				{
					MPParent.OnHoverOut();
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
			// Locked entries cannot start, continue or end a drag.
			if (_locked)
				return;

			if (SPParent != null && !SPParent.IsDragging)
			{
				SPParent.OnBeginDrag(dragData);
			}
			else if (MPParent != null && !MPParent.IsDragging)
			{
				MPParent.OnBeginDrag(dragData);
			}
		}
				
		/// <summary>
		/// Raises the drag event.
		/// </summary>
		/// <param name="dragData">Drag data.</param>
		public void OnDrag(PointerEventData dragData)
		{
			if (_locked)
				return;

			// Only the pointer whose id matches the parent's DragID moves the drag, so a second
			// touch on this entry is ignored.
			if (SPParent != null && SPParent.IsDragging && SPParent.DragID == dragData.pointerId)
			{
				SPParent.OnDrag(dragData);
			}
			else if (MPParent != null && MPParent.IsDragging && MPParent.DragID == dragData.pointerId)
			{
				MPParent.OnDrag(dragData);
			}
		}

		/// <summary>
		/// Raises the end drag event.
		/// </summary>
		/// <param name="dragData">Drag data.</param>
		public void OnEndDrag(PointerEventData dragData)
		{
			if (_locked)
				return;

			if (SPParent != null && SPParent.IsDragging && SPParent.DragID == dragData.pointerId)
			{
				SPParent.OnEndDrag();
			}
			else if (MPParent != null && MPParent.IsDragging && MPParent.DragID == dragData.pointerId)
			{
				MPParent.OnEndDrag();
			}
		}

		/// <summary>
		/// Gets the AI name text key.
		/// </summary>
		/// <returns>The AI name text key.</returns>
		/// <param name="difficulty">AI difficulty type.</param>
		/// <param name="personality">AI personality type.</param>
		public string GetNameKey(AIDifficulty difficulty, AIPersonality personality)
		{
			// Returns an empty key when no parent is set.
			if (SPParent != null)
				return SPParent.GetNameKey(difficulty, personality);
			if (MPParent != null)
				return MPParent.GetNameKey(difficulty, personality);
			return string.Empty;
		}

		/// <summary>
		/// Gets the AI type text key.
		/// </summary>
		/// <returns>The AI type text key.</returns>
		/// <param name="difficulty">AI difficulty type.</param>
		public string GetTypeKey(AIDifficulty difficulty)
		{
			// Locked is checked before undiscovered. Either state replaces the type line with the
			// matching name key.
			if (PlayerAvatar.Locked)
				return LOCKED_NAME;
			if (PlayerAvatar.Undiscovered)
				return UNDISCOVERED_NAME;

			if (SPParent != null)
				return SPParent.GetTypeKey(difficulty);
			// The multiplayer parent takes extra flags; all of them are passed as false here.
			if (MPParent != null)
				return MPParent.GetTypeKey(false, false, false, difficulty);
			return string.Empty;
		}

		/// <summary>
		/// Gets the AI description text key.
		/// </summary>
		/// <returns>The AI description text key.</returns>
		/// <param name="difficulty">AI difficulty type.</param>
		/// <param name="personality">AI personality type.</param>
		public string GetDescriptionKey(AIDifficulty difficulty, AIPersonality personality)
		{
			// Locked and undiscovered entries show the placeholder descriptions instead of the
			// real one.
			if (PlayerAvatar.Locked)
				return LOCKED_DESCRIPTION;
			if (PlayerAvatar.Undiscovered)
				return UNDISCOVERED_DESCRIPTION;

			if (SPParent != null)
				return SPParent.GetDescriptionKey(difficulty, personality);
			if (MPParent != null)
				return MPParent.GetDescriptionKey(difficulty, personality);
			return string.Empty;
		}

		/// <summary>
		/// Gets the AI player avatar.
		/// </summary>
		/// <returns>The AI avatar sprite.</returns>
		/// <param name="difficulty">AI difficulty type.</param>
		/// <param name="personality">AI personality type.</param>
		public Sprite GetAIAvatarSprite(AIDifficulty difficulty, AIPersonality personality)
		{
			if (SPParent != null)
				return SPParent.Parent.Manager.PlayerAvatars.GetAIAvatarSprite(difficulty, personality, 0);
			if (MPParent != null)
				return MPParent.Parent.Manager.PlayerAvatars.GetAIAvatarSprite(difficulty, personality, 0);
			return null;
		}

		/// <summary>
		/// Gets the AI player primary color.
		/// </summary>
		/// <returns>The AI primary color.</returns>
		/// <param name="difficulty">AI difficulty type.</param>
		/// <param name="personality">AI personality type.</param>
		public Color GetAIPrimaryColor(AIDifficulty difficulty, AIPersonality personality)
		{
			if (SPParent != null)
				return SPParent.Parent.Manager.PlayerAvatars.GetAIPrimaryColor(difficulty, personality);
			if (MPParent != null)
				return MPParent.Parent.Manager.PlayerAvatars.GetAIPrimaryColor(difficulty, personality);
			// Falls back to white when no parent is set, as does the secondary color.
			return Color.white;
		}

		/// <summary>
		/// Gets the AI player secondary color.
		/// </summary>
		/// <returns>The AI secondary color.</returns>
		/// <param name="difficulty">AI difficulty type.</param>
		/// <param name="personality">AI personality type.</param>
		public Color GetAISecondaryColor(AIDifficulty difficulty, AIPersonality personality)
		{
			if (SPParent != null)
				return SPParent.Parent.Manager.PlayerAvatars.GetAISecondaryColor(difficulty, personality);
			if (MPParent != null)
				return MPParent.Parent.Manager.PlayerAvatars.GetAISecondaryColor(difficulty, personality);
			return Color.white;
		}

		/// <summary>
		/// Gets the small paint color banner for the AI setting.
		/// </summary>
		/// <returns>The small paint color banner.</returns>
		/// <param name="difficulty">AI difficulty type.</param>
		public Sprite GetSmallPaint(AIDifficulty difficulty)
		{
			if (SPParent != null)
				return SPParent.GetSmallPaint(difficulty);
			if (MPParent != null)
				return MPParent.GetSmallPaint(false, difficulty);
			return null;
		}
	}
}
