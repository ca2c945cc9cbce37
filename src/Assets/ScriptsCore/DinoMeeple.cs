/*
 * Moves a dino meeple between the four player positions of the play space and keeps it idling
 * between moves. Callers queue a destination with StoreDestination and then call MoveDinoMeeple,
 * which dequeues one anchor and position pair and builds a DOTween sequence: an optional lift and
 * turn, the jump trigger, pad show and hide tweens, then translation and scale, and finally the
 * landing effects. OnCompleteMovement collects completion reports from several animation objects
 * before the inherited OnComplete fires. Until the first move finishes, rotation and scale snap
 * instead of animating, and the old pad is left alone.
 */
using System.Collections.Generic;
using DG.Tweening;
using Evo.PlaySpace;
using UnityEngine;
using Evo;

public class DinoMeeple : AnimationEventHandler
{
	public DinoMeepleAspectRatioAdjuster DinoMeepleAspectRatioAdjuster;
	/// <summary>
	/// Two cumulative bands over one random draw in [0,1], one per idle trigger; whatever is left
	/// over selects a timed pause instead. At least two entries are needed.
	/// </summary>
	public float[] IdleAnimationsProbability;
	public Transform ParentTransform;

	public ParticleSystem FX_DinoLand;
	public ParticleSystem FX_DinoLoopingAttract;
	public TrailRenderer FX_DinoTrail;

	/// <summary>
	/// Parallel queues: StoreDestination fills both and MoveDinoMeeple empties both, so each stored
	/// anchor stays paired with its position.
	/// </summary>
	private Queue<Transform> _nextDestinationQueue = new Queue<Transform>();
	private Queue<PlayerPosInPlaySpace> _nextPositionQueue = new Queue<PlayerPosInPlaySpace>();

	/// <summary>
	/// The first move compares against Top when it decides rotation, pad changes and scaling.
	/// </summary>
	private PlayerPosInPlaySpace _currentPos = PlayerPosInPlaySpace.Top;
	private const float LOCAL_PLAYER_DINO_MEEPLE_SIZE = 3f;
	private const float OTHER_PLAYERS_DINO_MEEPLE_SIZE = 2f;
	/// <summary>
	/// Completion flags indexed by the DinoAnimationObject value; indices 0 and 1 are always waited
	/// on, index 2 only after introduction.
	/// </summary>
	private bool[] _animationCompleteForDinoAnimationObject = new bool[3];

	/// <summary>
	/// Both durations are divided by the speed multiplier, so a multiplier of 2 halves every tween.
	/// </summary>
	private float TRANSLATION_TWEEN_DURATION = 1f;
	private float ROTATION_TWEEN_DURATION = 1f;
	/// <summary>
	/// Z rotations for the parent: -180 faces right and 0 faces left.
	/// </summary>
	private Vector3 _faceRightOrientation = new Vector3(0, 0, -180);
	private Vector3 _faceLeftOrientation = new Vector3(0, 0, 0);

	private const string ANIMATION_IDLE1 = "Dino_Idle_Stomp";
	private const string ANIMATION_IDLE2 = "Dino_Idle_Tailwag";
	private const string MOVE_JUMP = "Dino_Move_Jump";

	private const float MIN_STATIONARY_TIME = 2.5f;
	private const float MAX_STATIONARY_TIME = 8f;
	private const float HEIGHT_BEFORE_ROTATION = 0.65f;

	private PlaySpaceNameplate _currentNameplate;
	private PlaySpaceNameplate _nextNamplate;

    private const float TOOLTIP_LEFT_X_OFFSET = 100f;
	private const float TOOLTIP_LEFT_Y_OFFSET = 40f;
	private const float TOOLTIP_TOP_X_OFFSET = 80f;
	private const float TOOLTIP_TOP_Y_OFFSET = -70f;
	private const float TOOLTIP_RIGHT_X_OFFSET = -90f;
	private const float TOOLTIP_RIGHT_Y_OFFSET = -60f;
	private const float TOOLTIP_BOTTOM_X_OFFSET = 70f;
	private const float TOOLTIP_BOTTOM_Y_OFFSET = 60f;

	/// <summary>
	/// False until the first move completes in OnCompleteMovement.
	/// </summary>
	private bool _introduced;

	// Use this for initialization
	private void Awake()
	{
		for (int i = 0; i < 3; ++i)
		{
			_animationCompleteForDinoAnimationObject[i] = false;
		}
		
		// Starts the idle loop as soon as the object wakes.
		OnAnimationComplete();
	}

	/// <summary>
	/// Each call must be matched by one MoveDinoMeeple call; dequeuing from an empty Queue throws
	/// InvalidOperationException.
	/// </summary>
	public void StoreDestination(Transform destinationAnchor, PlayerPosInPlaySpace position)
	{
		_nextDestinationQueue.Enqueue(destinationAnchor);
		_nextPositionQueue.Enqueue(position);
	}

	public void MoveDinoMeeple(float speedMultiplier)
	{
		Sequence dinoMoveAllSequence = DOTween.Sequence();
		Transform nextDestination = _nextDestinationQueue.Dequeue();
		PlayerPosInPlaySpace nextPosition = _nextPositionQueue.Dequeue();
		
		// Cancel move if in the same spot as we are
		if (nextPosition == _currentPos && _introduced)
		{
			// After introduction, a move to the current position runs no tweens and reports
			// completion at once.
			OnComplete();
			return;
		}
			
		// The looping effect is stopped and its particles cleared for the trip, then
		// PlayDinoFXOnLanding restarts it.
		FX_DinoLoopingAttract.Stop();
		FX_DinoLoopingAttract.Clear();
		
		// start new trail effect
		FX_DinoTrail.enabled = true;

		// update dino resource boxes if moving to ensure z position is correct
		EvoManager.Instance.PlaySpaceController.UIController.MobileUI.UpdateZoomedInDinoBoxes();
		
		// Get 'ready the guns' sequence (i.e. rotate dino and move dino pad)
		bool dinoShouldRotate = false;
		// Facing changes only when crossing between the left-facing group (Bottom, Left) and the
		// right-facing group (Top, Right). Top to Left turns to 0, Left to Top turns to -180, and
		// Left to Bottom does not turn.
		Vector3 nextDestinationAngle = _faceLeftOrientation;
		if (IsLeftFacingPosition(nextPosition) && !IsLeftFacingPosition(_currentPos))
		{
			dinoShouldRotate = true;
		}
		if (!IsLeftFacingPosition(nextPosition) && IsLeftFacingPosition(_currentPos))
		{
			dinoShouldRotate = true;
			nextDestinationAngle = _faceRightOrientation;
		}

		if (dinoShouldRotate)
		{
			// Dino Orientation Tween
			if (_introduced)
			{
				// Lifts over a quarter of the rotation time and then rotates; at speed 2 the lift
				// takes 0.125 s and the turn 0.5 s.
				dinoMoveAllSequence.Append(ParentTransform.DOMoveY(ParentTransform.localPosition.y + HEIGHT_BEFORE_ROTATION, ROTATION_TWEEN_DURATION/4/speedMultiplier));
				var rotateTween = ParentTransform.DOLocalRotate(nextDestinationAngle, ROTATION_TWEEN_DURATION/speedMultiplier, RotateMode.FastBeyond360);
				dinoMoveAllSequence.Append(rotateTween);
			}
			// on startup, don't need to animate rotate
			else
			{
				// Before introduction the first placement snaps to the new facing.
				ParentTransform.localEulerAngles = nextDestinationAngle;
			}
		}
		
		// The jump trigger fires after any lift and turn, and before the pads move.
		dinoMoveAllSequence.AppendCallback(() => PlayMoveJumpAnimation(speedMultiplier));


		// Move From Pad to Pad
		Sequence padSequence = StartPadMovement(_currentPos, nextPosition, speedMultiplier);
		// Null means neither pad changed, so there is nothing to append.
		if (padSequence != null)
		{
			dinoMoveAllSequence.Append(padSequence);
		}

		// Move to new Position
		float translateTime = TRANSLATION_TWEEN_DURATION/speedMultiplier;
		var dinoOffsetPosition = GetPositionVector(nextDestination, EvoManager.Instance.PlaySpaceController.WorldSpaceUI.GetNameplateForPlayerPosition(nextPosition).DinoPad, nextPosition, speedMultiplier);
		var movementTween = ParentTransform.DOMove(dinoOffsetPosition, translateTime);
		// Join runs the translation in parallel with the step appended just before it.
		dinoMoveAllSequence.Join(movementTween);

		// Move Scale Down if needed
		if (_currentPos == PlayerPosInPlaySpace.Bottom)
        {
			// Leaving Bottom shrinks the dino to the other-player size, and arriving at Bottom
			// grows it to the local size; both run in parallel with the translation.
			var scaleTween = ParentTransform.DOScale(OTHER_PLAYERS_DINO_MEEPLE_SIZE, translateTime);
			dinoMoveAllSequence.Join(scaleTween);
		}
		if (nextPosition == PlayerPosInPlaySpace.Bottom)
		{
			if (_introduced)
			{
				var scaleTween = ParentTransform.DOScale(LOCAL_PLAYER_DINO_MEEPLE_SIZE, translateTime);
				dinoMoveAllSequence.Join(scaleTween);
			}
			else
			{
				// Before introduction the dino snaps to the local-player size instead of tweening.
				ParentTransform.localScale = new Vector3(3,3,3);
			}
		}

		// Set while the sequence is being built, so GetCurrentPosition, IsOnLeft and the tooltip
		// offset report the destination during the move.
		_currentPos = nextPosition;
		dinoMoveAllSequence.AppendCallback(() => PlayDinoFXOnLanding(speedMultiplier));
		// This reports only the dino's own part; the move finishes when the other required parts
		// have reported too.
		dinoMoveAllSequence.AppendCallback(() => OnCompleteMovement(DinoAnimationObject.Dino));
	}

	/// <summary>
	/// Restarts the landing burst, turns off the trail switched on at the start of the move, and
	/// resumes the looping effect stopped there.
	/// </summary>
	private void PlayDinoFXOnLanding(float speedMultiplier)
	{
		FX_DinoLand.Stop();
		FX_DinoLand.Play();

		// remove trail fx
		FX_DinoTrail.enabled = false;
		
		FX_DinoLoopingAttract.Play();
	}

	/// <summary>
	/// For a destination other than Bottom, the dino is pushed back along the pad's -forward by the
	/// distance between the pad's on and off positions; at Bottom the anchor position is used as it
	/// is.
	/// </summary>
	private Vector3 GetPositionVector(Transform nextDestination, Transform pad, PlayerPosInPlaySpace nextPosition, float speedMultiplier)
	{
		float padDistance = Mathf.Abs(PlaySpaceNameplate.DINO_PAD_ON_POSITION - PlaySpaceNameplate.DINO_PAD_OFF_POSITION);
		
		Vector3 dinoOffsetPosition;
		if (nextPosition != PlayerPosInPlaySpace.Bottom)
		{
			Vector3 offsetVector = -pad.forward;
			dinoOffsetPosition = nextDestination.position + offsetVector*padDistance;
		}
		else
		{
			dinoOffsetPosition = nextDestination.position;
		}

		return dinoOffsetPosition;
	}

	/// <summary>
	/// Shows the destination pad and, after introduction, hides the current position's pad at the
	/// same time; returns null if neither call returned a tween.
	/// </summary>
	private Sequence StartPadMovement(PlayerPosInPlaySpace currentPos, PlayerPosInPlaySpace nextPos, float speedMultiplier)
	{
		Sequence toReturn=DOTween.Sequence();
		bool noChange = true;

		var nameplate = EvoManager.Instance.PlaySpaceController.WorldSpaceUI.GetNameplateForPlayerPosition(nextPos);
		var tween = nameplate.ShowPad(true, speedMultiplier);
		if (tween != null)
		{
			noChange = false;
			toReturn.Append(tween);
		}

		if (_introduced)
		{
			var oldNameplate = EvoManager.Instance.PlaySpaceController.WorldSpaceUI.GetNameplateForPlayerPosition(currentPos);
			tween = oldNameplate.HidePad(true, speedMultiplier);
			if (tween != null)
			{
				noChange = false;
				toReturn.Join(tween);
			}
		}

		return noChange ? null : toReturn;
	}

	/// <summary>
	/// Marks this part done and returns until every required flag is set. Then it clears those
	/// flags for the next move, marks the dino introduced and calls OnComplete. After introduction,
	/// flags [true, true, false] still wait, and the third report clears all three.
	/// </summary>
	public void OnCompleteMovement(DinoAnimationObject animationObject)
	{
		_animationCompleteForDinoAnimationObject[(int) animationObject] = true;
		int numberOfComponentsToWaitUpon = _introduced ? 3 : 2; // Don't need to wait for nameplate on first time
		for (int i = 0; i < numberOfComponentsToWaitUpon; i++)
		{
			if (!_animationCompleteForDinoAnimationObject[i])
			{
				return;
			}
		}

		for (int i = 0; i < numberOfComponentsToWaitUpon; i++)
		{
			_animationCompleteForDinoAnimationObject[i] = false;
		}

		if (!_introduced)
		{
			_introduced = true;
		}
		
		OnComplete();
	}

	private void PlayMoveJumpAnimation(float speedMultiplier)
	{
		// Idle and jump triggers both set the animator speed first, so playback follows the
		// current speed multiplier.
		ObjectAnimator.speed = speedMultiplier;
		ObjectAnimator.SetTrigger(MOVE_JUMP);
	}

	/// <summary>
	/// Bottom and Left face left, while Top and Right face right.
	/// </summary>
	private bool IsLeftFacingPosition(PlayerPosInPlaySpace position)
	{
		if (position == PlayerPosInPlaySpace.Bottom || position == PlayerPosInPlaySpace.Left)
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	public PlayerPosInPlaySpace GetCurrentPosition()
	{
		return _currentPos;
	}

	public bool IsOnLeft()
	{
		return _currentPos == PlayerPosInPlaySpace.Left;
	}

	public bool IsOnRight()
	{
		return _currentPos == PlayerPosInPlaySpace.Right;
	}

	/// <summary>
	/// Screen offset for the tooltip at the dino's current position; any value outside the four
	/// positions throws.
	/// </summary>
	public Vector2 GetToolTipOffset()
	{
		switch (_currentPos)
		{
			case PlayerPosInPlaySpace.Bottom:
				return new Vector2(TOOLTIP_BOTTOM_X_OFFSET, TOOLTIP_BOTTOM_Y_OFFSET);
			case PlayerPosInPlaySpace.Left:
				return new Vector2(TOOLTIP_LEFT_X_OFFSET, TOOLTIP_LEFT_Y_OFFSET);
			case PlayerPosInPlaySpace.Top:
				return new Vector2(TOOLTIP_TOP_X_OFFSET, TOOLTIP_TOP_Y_OFFSET);
			case PlayerPosInPlaySpace.Right:
				return new Vector2(TOOLTIP_RIGHT_X_OFFSET, TOOLTIP_RIGHT_Y_OFFSET);

			default:
				throw new System.Exception("No other positions in play space");
		}
	}

	/// <summary>
	/// Chooses an idle from one random draw. With bands [0.3, 0.3], a draw of 0.2 plays the stomp,
	/// 0.45 plays the tailwag, and 0.8 waits 2.5 to 8 s before drawing again.
	/// </summary>
	public void OnAnimationComplete()
	{
		float dinoIdleSelect = Random.Range(0f, 1f);
		float speedMultiplier = 1.0f;
		// Falls back to normal speed unless the platform manager and play-space controller both
		// exist, for example during Awake.
		if (PlatformManager.Instance != null && EvoManager.Instance.PlaySpaceController != null)
		{
			speedMultiplier = EvoManager.Instance.PlaySpaceController.AnimationQueue.GetCurrentSpeedMultiplier();
		}
		if (dinoIdleSelect < IdleAnimationsProbability[0])
		{
			ObjectAnimator.speed = speedMultiplier;
			ObjectAnimator.SetTrigger(ANIMATION_IDLE1);
		}
		else if (dinoIdleSelect > IdleAnimationsProbability[0] && dinoIdleSelect < IdleAnimationsProbability[0]+IdleAnimationsProbability[1])
		{
			ObjectAnimator.speed = speedMultiplier;
			ObjectAnimator.SetTrigger(ANIMATION_IDLE2);
		}
		else
		{
			float waitTime = Random.Range(MIN_STATIONARY_TIME, MAX_STATIONARY_TIME);
			Sequence dinoIdleWaitSequence = DOTween.Sequence();

			// The pause calls OnAnimationComplete again, which keeps the idle loop running.
			dinoIdleWaitSequence
				.AppendInterval(waitTime)
				.OnComplete(()=>OnAnimationComplete());
		}
	}

	/// <summary>
	/// Unity calls these mouse hooks for the object's collider and passes the hover to the
	/// world-space UI.
	/// </summary>
	private void OnMouseEnter()
	{
		EvoManager.Instance.PlaySpaceController.WorldSpaceUI.OnMouseOverDino();
	}

	private void OnMouseExit()
	{
		EvoManager.Instance.PlaySpaceController.WorldSpaceUI.OnMouseExitDino();
	}
}
