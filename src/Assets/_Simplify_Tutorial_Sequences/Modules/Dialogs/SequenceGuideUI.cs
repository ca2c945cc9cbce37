/*
 * Runs the tutorial guide's speech bubble, a head, parchment and fast-forward button that DOTween
 * moves between two layouts. The right-side layout is anchored to the top-right corner at scale 1,
 * and the centered layout is at scale 1.5. UpdateBubble is the entry point. When the guide has to
 * move, either on its first appearance or because the controller's center/side state changed, the
 * text is stored and the controller is told to wait. OnMovementAnimationComplete then measures the
 * text and releases that wait. Otherwise the text is measured at once. Measuring stores the
 * parchment height in paperY and clears the text, and UpdateText later applies that height and
 * writes the text.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

namespace Evo.PlaySpace
{
	public class SequenceGuideUI : MonoBehaviour
	{
		public Animator Animator;

		public RectTransform GuideTransform;
		public RectTransform ParchmentTransform;
		public RectTransform PanelTransform;
		public RectTransform HeadTransform;
		public RectTransform FFButtonTransform;

		public EvoSequence.SequenceGuide SequenceGuideExpressions;

		public TextMeshProUGUI SequenceText;
		public Image SequenceExpression;
		public Image FastForwardButton;
		public Image FailureButton;

		[HideInInspector]
		public EvoSequence.SequenceController Controller;

		/// <summary>
		/// Holds the last value passed to SetNextButtonEnabled; OnSequenceNext ignores clicks while
		/// it is false.
		/// </summary>
		private bool _clickEnabled;
		/// <summary>
		/// The layout this view last moved to. UpdateBubble compares it with
		/// Controller.IsGuideCentered to decide whether a move tween is needed.
		/// </summary>
		private bool _isCentered;
		/// <summary>
		/// False until the first movement tween finishes, so every UpdateBubble before then
		/// animates.
		/// </summary>
		private bool _guideIntroduced;

		private const float MIN_SIZE = 90;
		private const float SIZE_BORDER = 50;

		private const float BUBBLE_MOVEMENT_ANIMATION_TIME = 0.8f;
		private const float GUIDE_MOVEMENT_DURATION = 0.5f;
		private const float HEAD_BOBBLE_DURATION = 0.175f;
		private const float HEAD_BOBBLE_DELAY = 0.05f;
		private const float HEAD_BOBBLE_DELAY_END = 0.15f;
		/// <summary>
		/// Parchment height worked out by UpdateBubbleOnReady and applied by UpdateText.
		/// </summary>
		private float paperY;

		// Positions should be relative to anchors
		Vector2 SIDE_POSITION = new Vector2(-50.0f, -150.0f);
		Vector2 CENTER_POSITION = new Vector2(150.0f, 150.0f);
		Vector2 OFFSCREEN_POSITION = new Vector2(480.0f, -150.0f);
		/// <summary>
		/// With both anchors at (1,1) the guide is pinned to the top-right corner, so SIDE_POSITION
		/// (-50,-150) puts it left of and below that corner.
		/// </summary>
		Vector2 SIDE_ANCHOR_MIN = Vector2.one;
		Vector2 SIDE_ANCHOR_MAX = Vector2.one;
		Vector2 CENTER_ANCHOR = new Vector2(0.5f, 0.5f);
		Vector2 HEAD_PANEL_CENTER_POSITION = new Vector2(210.0f, 140.0f);
		Vector2 HEAD_PANEL_RIGHT_POSITION = new Vector2(-55.0f, 40.0f);
		Vector2 FF_BUTTON_CENTER_POSITION = new Vector2(120.0f, -20.0f);
		Vector2 FF_BUTTON_RIGHT_POSITION = new Vector2(0.0f, -60.0f);
		Vector3 INITIAL_SCALE = new Vector3(1.0f, 1.0f, 1.0f);
		Vector3 HEAD_ROTATION = new Vector3(0, 0, 9);

		/// <summary>
		/// _text, _expression and _hasCondition hold a bubble while a move animates. _text being
		/// null means no bubble is waiting.
		/// </summary>
		private string _text;
		private EvoSequence.GuideExpression _expression;
		private bool _hasCondition;
		private bool _headBobbling;

		public void InitializeUI()
		{
			GuideTransform.anchorMax = SIDE_ANCHOR_MAX;
			GuideTransform.anchorMin = SIDE_ANCHOR_MIN;
			GuideTransform.anchoredPosition = OFFSCREEN_POSITION;
			GuideTransform.localScale = INITIAL_SCALE;

			gameObject.SetActive(false);
		}

		public void UpdateText(string text)
		{
			// Only the height tweens, to paperY over 0.2 s, and the width is kept. This relies on
			// UpdateBubbleOnReady having set paperY first.
			GuideTransform.DOSizeDelta(new Vector2(GuideTransform.sizeDelta.x, paperY), 0.2f);
			// Both branches call BobbleGuideHead, so the head bobbles whichever layout is active.
			if (Controller.IsGuideCentered)
			{
				BobbleGuideHead();
			}

			else
			{
				BobbleGuideHead();
			}

			SequenceText.SetText(text);
		}

		private const string ANIMATION_OFFSCREEN_TO_CENTER = "HostOffscreenToCenter";
		private const string ANIMATION_RIGHT_TO_CENTER = "HostRightToCenter";
		private const string ANIMATION_CENTER_TO_RIGHT = "HostCenterToRight";
		private const string ANIMATION_RIGHT_TO_OFFSCREEN = "HostRightToOffscreen";
		private const string ANIMATION_OFFSCREEN_TO_RIGHT = "HostOffscreenToRight";
		private const string ANIMATION_HOST_TALK_RIGHT = "HostTalkRight";
		private const string ANIMATION_HOST_TALK_CENTER = "HostTalkCenter";

		public void UpdateBubble(string text, EvoSequence.GuideExpression expression, bool nextActionHasCondition)
		{
			gameObject.SetActive(true);
			bool animatingMovement = false;
			bool guideCentered = Controller.IsGuideCentered;

			_text = text;
			_expression = expression;
			_hasCondition = nextActionHasCondition;

			// The next button is disabled at the start of every bubble and stays disabled until
			// another SetNextButtonEnabled(true) call.
			SetNextButtonEnabled(false);

			// On the first bubble the controller's layout is adopted as-is, and the guide tweens
			// in from its offscreen start.
			if (!_guideIntroduced)
			{
				_isCentered = guideCentered;

				if (guideCentered)
				{
					TweenGuideToCenter();
				}
				else
				{
					TweenGuideToRight();
				}
			}

			else if (_isCentered && !guideCentered)
			{
				TweenGuideToRight();				
				_isCentered = false;
				animatingMovement = true;
			}

			else if (!_isCentered && guideCentered)
			{
				_isCentered = true;
				animatingMovement = true;
				// The old text is cleared before the guide grows to the center so it is not shown
				// while scaling up.
				SequenceText.SetText(string.Empty);
				TweenGuideToCenter();
			}

			// A first appearance counts as a movement even when the layout did not change.
			animatingMovement = animatingMovement || !_guideIntroduced;

			if (animatingMovement)
			{
			// Measuring is left to OnMovementAnimationComplete, which later calls this method with
			// false.
			Controller.WaitForGuideAnimationToStartTyping(true);
			}
			else
			{
			UpdateBubbleOnReady(text, expression, nextActionHasCondition);
			}
		}

		public void MoveGuideToRight()
		{
			_isCentered = false;
			TweenGuideToRight();
		}

		public void TweenGuideToRight()
		{
			// Scale 1 returns the parchment, panel and fast-forward button to their side size
			// after the centered 1.5.
			Vector3 sizeMultiplier = new Vector3(1.0f, 1.0f, 1.0f);
			Sequence side = DOTween.Sequence();

			// Append followed by Join makes all eight tweens run together for 0.5 s.
			// AppendCallback fires only after they all finish.
			side.Append(GuideTransform.DOAnchorPos(SIDE_POSITION, GUIDE_MOVEMENT_DURATION));
			side.Join(GuideTransform.DOAnchorMax(SIDE_ANCHOR_MAX, GUIDE_MOVEMENT_DURATION));
			side.Join(GuideTransform.DOAnchorMin(SIDE_ANCHOR_MIN, GUIDE_MOVEMENT_DURATION));
			side.Join(PanelTransform.DOAnchorPos(HEAD_PANEL_RIGHT_POSITION, GUIDE_MOVEMENT_DURATION));
			side.Join(FFButtonTransform.DOAnchorPos(FF_BUTTON_RIGHT_POSITION, GUIDE_MOVEMENT_DURATION));
			side.Join(ParchmentTransform.DOScale(sizeMultiplier, GUIDE_MOVEMENT_DURATION));
			side.Join(PanelTransform.DOScale(sizeMultiplier, GUIDE_MOVEMENT_DURATION));
			side.Join(FFButtonTransform.DOScale(sizeMultiplier, GUIDE_MOVEMENT_DURATION));
			side.AppendCallback(OnMovementAnimationComplete); 
		}
		public void TweenGuideToCenter()
		{
			Sequence center = DOTween.Sequence();
			Vector3 sizeMultiplier = new Vector3(1.5f, 1.5f, 1.5f);

			center.Append(GuideTransform.DOAnchorPos(CENTER_POSITION, GUIDE_MOVEMENT_DURATION));
			center.Join(GuideTransform.DOAnchorMax(CENTER_ANCHOR, GUIDE_MOVEMENT_DURATION));
			center.Join(GuideTransform.DOAnchorMin(CENTER_ANCHOR, GUIDE_MOVEMENT_DURATION));
			center.Join(PanelTransform.DOAnchorPos(HEAD_PANEL_CENTER_POSITION, GUIDE_MOVEMENT_DURATION));
			center.Join(FFButtonTransform.DOAnchorPos(FF_BUTTON_CENTER_POSITION, GUIDE_MOVEMENT_DURATION));
			center.Join(ParchmentTransform.DOScale(sizeMultiplier, GUIDE_MOVEMENT_DURATION));
			center.Join(PanelTransform.DOScale(sizeMultiplier, GUIDE_MOVEMENT_DURATION));
			center.Join(FFButtonTransform.DOScale(sizeMultiplier, GUIDE_MOVEMENT_DURATION));
			center.AppendCallback(OnMovementAnimationComplete);
		}

		public Sequence BobbleGuideHead()
		{
			// Returns null while a bobble is running, so callers cannot count on getting a
			// sequence. A bobble lasts 0.175 + 0.05 + 0.175 + 0.15 = 0.55 s: tilt to 9°, pause,
			// tilt back, pause.
			if (_headBobbling)
			{
				return null;
			}

			_headBobbling = true;

			var sequence = DOTween.Sequence();

			sequence.Append(HeadTransform.DOLocalRotate(HEAD_ROTATION, HEAD_BOBBLE_DURATION));
			sequence.AppendInterval(HEAD_BOBBLE_DELAY);
			sequence.Append(HeadTransform.DOLocalRotate(Vector3.zero, HEAD_BOBBLE_DURATION));
			sequence.AppendInterval(HEAD_BOBBLE_DELAY_END);
			sequence.OnComplete(() => { _headBobbling = false; });

			return sequence;
		}
		
		public void OnMovementAnimationComplete()
		{
			// _text is null when no bubble is waiting, as after MoveGuideToRight from a tap gate.
			// In that case only the controller's wait is released.
			if (_text != null)
			{
			UpdateBubbleOnReady(_text, _expression, _hasCondition);
			}
			_guideIntroduced = true;
			Controller.WaitForGuideAnimationToStartTyping(false);

			// Cleared so that a later movement-only tween does not show this text again.
			_text = null;
		}

		private void UpdateBubbleOnReady(string text, EvoSequence.GuideExpression expression, bool nextActionHasCondition)
		{
			SequenceText.SetText(text);
			// Measures the text just set. The height is floored at MIN_SIZE and then SIZE_BORDER
			// is added, so a height of 40 gives max(40,90)+50 = 140, and 200 gives 250.
			Vector2 textSize = SequenceText.GetPreferredValues();

			paperY = Mathf.Max(textSize.y, MIN_SIZE) + SIZE_BORDER;
			// The text is emptied after measuring and is written again by UpdateText.
			SequenceText.SetText(string.Empty);


			SequenceExpression.sprite = SequenceGuideExpressions.GetGuideExpressionSprite(expression);
		}

		public void SetNextButtonEnabled(bool isNextEnabled)
		{
			_clickEnabled = isNextEnabled;
			// Both buttons are turned off first and at most one is turned back on: the failure
			// button when Controller.HasFailed, otherwise fast-forward. Passing false leaves both
			// hidden.
			FastForwardButton.enabled = false;
			FailureButton.enabled = false;
			if (Controller.HasFailed)
				FailureButton.enabled = isNextEnabled;
			else
				FastForwardButton.enabled = isNextEnabled;
		}

		public void OnSequenceNext()
		{
			if (_clickEnabled)
			{
				// With a tap gate, clicks are ignored while the controller is still typing. A
				// click after that passes the gate, disables the button and sends the guide back
				// to the right. Without a gate, a click just advances the tutorial.
				if(Controller.DoesUserHaveATapGate)
				{
					if(!Controller.IsTyping)
					{
						EvoManager.Instance.PlaySpaceController.UIController.SequenceNextButtonClickedOnCenteredGuide();
						Controller.OnUserPassTapGate();
						SetNextButtonEnabled(false);
						MoveGuideToRight();
					}
				}
				else
				{
					Controller.AdvanceTutorial();
				}
			}
		}

		public void OnSequenceComplete()
		{
			gameObject.SetActive(false);
		}
	}
}
