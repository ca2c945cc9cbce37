/*
 * Moves one card with lerps driven from Update. A deal runs in two stages, from the deck to a
 * midpoint and then to the hand slot, and a delayed re-slotting runs when the hand grows.
 * DealCardFromDeck and SetCardAdjustment only store targets and timing. Update runs the deal while
 * _IsDealing is set, and the adjustment only after dealing ends, so an adjustment requested
 * mid-deal waits. Each stage measures progress from a stored start time and snaps to its exact
 * target once the fraction reaches one.
 */
using UnityEngine;
using DG.Tweening;

public class CardLocationInHand : MonoBehaviour
{
	public CardHand AssignedCardHand;

	Vector3 _StartPosition;
	Quaternion _StartRotation;

	float _StartTime;

	/// <summary>
	/// 0 means heading to the midpoint and 1 means heading to the destination; it is never set back
	/// to 0.
	/// </summary>
	int _DealStage		= 0;

	float _TimeToMidDeal;
	float _TimeToDestination;
	float _TimeToAdjustInHand;

	public Transform _MidDealTransform;
	Transform _DestinationTransform;

	public bool _IsDealing;
	public bool _IsAdjusting;
	bool _AdjustmentDelayed;
	Vector3 _LocalAdjustmentPosition;
	Quaternion _LocalAdjustmentRotation;

	float _DelayTimeLeft;
	float _CardAdjustTime;

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
		if (_IsDealing)
		{
			DealLerp();
		}
		else if (_IsAdjusting)
		{
			AdjustCard();
		}
	}

	public void SetCardAdjustment(Vector3 newLocalPosition, Quaternion newLocalRotation, float adjustTime, float delay)
	{
		_LocalAdjustmentRotation = newLocalRotation;
		_LocalAdjustmentPosition = newLocalPosition;

		_StartPosition = transform.localPosition;
		_StartRotation = transform.localRotation;


		_DelayTimeLeft = delay;
		_CardAdjustTime = adjustTime;

		_IsAdjusting = true;
		_AdjustmentDelayed = true;
	}

	void AdjustCard()
	{
		if (_AdjustmentDelayed)
		{
			// The start time is taken when the delay runs out, so the adjustment's fraction counts
			// from the end of the delay, not from the request.
			if (_DelayTimeLeft < 0)
			{
				_AdjustmentDelayed = false;
				_StartTime = Time.time;
			}
			_DelayTimeLeft -= Time.deltaTime;
		}
		else
		{
			float fractionComplete = Mathf.Min(1, ((Time.time - _StartTime) / _CardAdjustTime));

			if (fractionComplete < 1)
			{
				transform.localPosition = Vector3.Lerp(_StartPosition, _LocalAdjustmentPosition, fractionComplete);
				// Rotation runs 1.25 times faster than position and finishes at 80% of the adjust
				// time: at fraction 0.4, rotation is already at 0.5.
				transform.localRotation = Quaternion.Lerp(_StartRotation, _LocalAdjustmentRotation, Mathf.Min(1, fractionComplete * 1.25f));
			}
			else
			{
				transform.localPosition = _LocalAdjustmentPosition;
				transform.localRotation = _LocalAdjustmentRotation;
				_IsAdjusting = false;
			}
		}
	}

	public void DealCardFromDeck(Vector3 deckPosition, Transform midDealTransform, Transform destinationTransform, float timeToMidDeal, float timeToDestination)
	{
		_MidDealTransform = midDealTransform;
		_DestinationTransform = destinationTransform;
		_TimeToDestination = timeToDestination;
		_TimeToMidDeal = timeToMidDeal;

		_StartTime = Time.time;
		_StartPosition = deckPosition;

		_IsDealing = true;
	}

	void DealLerp()
	{
		// The first stage moves position only and leaves rotation as spawned. Target transforms
		// are read every frame, so the path follows them if they move.
		if (_DealStage == 0)
		{
			// Calc time through interval from last point to next and update position
			float fractionComplete = Mathf.Min(1, ((Time.time - _StartTime) / _TimeToMidDeal));

			if (fractionComplete < 1)
			{
				// Linear
				transform.position = Vector3.Lerp(_StartPosition, _MidDealTransform.position, fractionComplete);
			}
			else
			{
				// The second stage starts from where the card actually stands, so the switch
				// causes no jump.
				_StartPosition = transform.position;
				_StartRotation = transform.rotation;
				_DealStage = 1;
				_StartTime = Time.time;
			}
		}
		else if (_DealStage == 1)
		{
			float fractionComplete = Mathf.Min(1, ((Time.time - _StartTime) / _TimeToDestination));

			if (fractionComplete < 1)
			{
				// Linear
				transform.position = Vector3.Lerp(_StartPosition, _DestinationTransform.position, fractionComplete);
				// Rotation finishes at two thirds of the travel time: at fraction 0.5, rotation is
				// already at 0.75.
				transform.rotation = Quaternion.Lerp(_StartRotation, _DestinationTransform.rotation, Mathf.Min(1, fractionComplete * 1.5f));
			}
			else
			{
				transform.position = _DestinationTransform.position;
				transform.rotation = _DestinationTransform.rotation;
				_IsDealing = false;
			}
		}
	}
}
