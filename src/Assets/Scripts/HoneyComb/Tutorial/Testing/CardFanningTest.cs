/*
 * Tweens every card in CardsInHand into a fanned hand whenever SortCards is called. NumberOfCards,
 * not the list length, chooses the layout. Above four cards, each card's position and yaw come
 * from curves sampled at its fraction along the hand. At four or fewer, positions and rotations
 * come from the Card1To4Locations entry for that count, and FaceUp decides whether cards get a 180
 * degree roll.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class CardFanningTest : MonoBehaviour
{
	public List<GameObject> CardsInHand = new List<GameObject>();

	[Range(0, 30)]
	public int NumberOfCards;
	public float MaxX;
	public float MaxZ;
	public float MaxAngle;

	public bool FaceUp;

	public AnimationCurve ZCurve;
	public AnimationCurve CardOffsetCurve;

	public CardLocations[] Card1To4Locations;

	public float TweenTime;
	
	public void SortCards()
	{
		float zMod;

		if (NumberOfCards > 9)
		{
			zMod = 1;
		}
		else
		{
			// Depth grows with the card count up to nine: 3 cards give a zMod of 0.333, and ten or
			// more give 1.
			zMod = NumberOfCards/9f;
		}

		for (int i = 0; i < CardsInHand.Count; i++)
		{
			// Each card first snaps to a height of 0.1 plus 0.01 per index, so later cards sit
			// above earlier ones while the tweens run.
			CardsInHand[i].transform.position = new Vector3(CardsInHand[i].transform.position.x, i * .01f + .1f, CardsInHand[i].transform.position.z);
			if (NumberOfCards > 4)
			{
				// Card 3 of 7 samples the curves at 3/6 = 0.5, so the middle card takes the
				// curves' midpoint values.
				float percentOrder = (float) i/(NumberOfCards - 1);

				CardsInHand[i].transform.DOLocalMove(new Vector3(CardOffsetCurve.Evaluate(percentOrder) * MaxX, i * .01f + .1f, ZCurve.Evaluate(percentOrder) * MaxZ * zMod), TweenTime).SetEase(Ease.Linear);
				CardsInHand[i].transform.DOLocalRotate(new Vector3(0, CardOffsetCurve.Evaluate(percentOrder) * MaxAngle, FaceUp? 0: 180), TweenTime).SetEase(Ease.Linear);
			}
			else
			{
				// NumberOfCards must be 1 to 4 here, and the table entry must hold a position and
				// rotation for every card index in the list.
				CardsInHand[i].transform.DOLocalMove(Card1To4Locations[NumberOfCards - 1].CardPositions[i], TweenTime).SetEase(Ease.Linear);

				Vector3 endRotation = Card1To4Locations[NumberOfCards - 1].CardRotations[i];

				if (!FaceUp)
				{
					endRotation += Vector3.forward * 180;
				}

				CardsInHand[i].transform.DOLocalRotate(endRotation, TweenTime).SetEase(Ease.Linear);
			}
		}
	}
}
