/*
 * Deals cards one at a time on a timer, moving through the CardHands array in turn, and lays each
 * hand out as a fan. Update counts _TimeToDeal down and calls DealNewCard each time it drops below
 * zero, until CardsToDeal cards are out. DealNewCard first retargets every card already in the
 * current hand to its slot in a layout one card larger. It then spawns the new card, parks the
 * hand's DealTransform at the last slot, and has the card travel there by way of GlobalDealPoint.
 * Layouts of up to four cards come from fixed per-count tables, and larger hands are spread by
 * animation curves.
 */
using UnityEngine;
using DG.Tweening;

public class CardDealerPro : MonoBehaviour
{

	public GameObject CardPrefab;
	public Transform GlobalDealPoint;

	public float TimeToMidDeal;
	public float TimeToDestination;

	/// <summary>
	/// Index of the hand that receives the next card; the layout methods also read it, so it must
	/// not change until a deal finishes.
	/// </summary>
	int handIndex = 0;

	public CardHand[] CardHands;

	public float CardDealTime;
	public int CardsToDeal;
	int _CardsDealt;

	float _TimeToDeal;


	public float CardAdjustDelayTime;
	public float CardAdjustTime;

	void Start()
	{
		_TimeToDeal = CardDealTime;
	}

	// Update is called once per frame
	void Update()
	{
		if (_CardsDealt < CardsToDeal)
		{
			// The first card waits the full CardDealTime after Start, and the timer resets before
			// each deal, so one card goes out per interval.
			if (_TimeToDeal < 0)
			{
				_TimeToDeal = CardDealTime;

				DealNewCard();
			}
			else
			{
				_TimeToDeal -= Time.deltaTime;
			}
		}
	}

	void AdjustExistingCardsInHand()
	{
	}

	public void DealNewCard()
	{
		// Layout is computed for the hand as it will be after adding the new card: with 3 cards
		// held, cardsInHand is 4 and the new card takes index 3.
		int cardsInHand = CardHands[handIndex].CardsInHand.Count + 1;
		int cardIndex = cardsInHand - 1;

		if (CardHands[handIndex].CardsInHand.Count > 0)
		{
			for (int i = 0; i < CardHands[handIndex].CardsInHand.Count; i++)
			{
				CardHands[handIndex].CardsInHand[i].SetCardAdjustment(GetNewCardDealLocalPosition(i, cardsInHand), GetNewCardDealLocalRotation(i, cardsInHand), CardAdjustTime, CardAdjustDelayTime);
			}
		}

		AdjustExistingCardsInHand();

		GameObject newCard = Instantiate(CardPrefab);
		// The new card spawns at a fixed world position and rotation, and that position is passed
		// to the card as its deck start point.
		newCard.transform.position = new Vector3(-7.75f, 0.85f, -3.15f);
		newCard.transform.rotation = Quaternion.Euler(-25, 30, 0);
		CardHands[handIndex].CardsInHand.Add(newCard.transform.GetComponent<CardLocationInHand>());
		newCard.transform.SetParent(CardHands[handIndex].transform);
		newCard.name = CardHands[handIndex].name + cardIndex;

		CardHands[handIndex].DealTransform.localPosition = GetNewCardDealLocalPosition(cardIndex, cardsInHand);
		CardHands[handIndex].DealTransform.localRotation = GetNewCardDealLocalRotation(cardIndex, cardsInHand);
		CardLocationInHand cardComponent = newCard.GetComponent<CardLocationInHand>();
		cardComponent.DealCardFromDeck(newCard.transform.position, GlobalDealPoint, CardHands[handIndex].DealTransform, TimeToMidDeal, TimeToDestination);

		// Hands are visited 0, 1, 2, 3 and then back to 0, so CardHands needs at least four
		// entries.
		handIndex++;
		if (handIndex > 3)
		{
			handIndex = 0;
		}
		_CardsDealt++;
	}

	/// <summary>
	/// Scales fan depth with hand size up to nine cards: 6 cards give 0.667, and ten or more give
	/// 1.
	/// </summary>
	float GetZModifier(int count)
	{
		float zMod;

		if (count > 9)
		{
			zMod = 1;
		}
		else
		{
			zMod = count / 9f;
		}

		return zMod;
	}

	/// <summary>
	/// Spreads cards evenly from 0 to 1: card 2 of 5 gives 2/4 = 0.5. Callers only use it for more
	/// than four cards, so count - 1 is never zero there.
	/// </summary>
	float GetPercentOrder(int i, int count)
	{
		return (float)i / (count - 1);
	}
	
	/// <summary>
	/// Returns the Local position for the dealt card
	/// </summary>
	public Vector3 GetNewCardDealLocalPosition(int cardIndex, int totalCards)
	{
		float zMod = GetZModifier(totalCards);

		// Layout data comes from the hand at handIndex, so this must be called before DealNewCard
		// advances the index.
		CardPositions locationData = CardHands[handIndex].CardHandLocationData;

		if (totalCards > 4)
		{
			float percentOrder = GetPercentOrder(cardIndex, totalCards);

			return new Vector3(
				locationData.LocalXOffsetCurve.Evaluate(percentOrder) * locationData.LocalXMaxDistance,
				cardIndex * locationData.CardStackingDistance + transform.position.y,
				locationData.LocalZOffsetCurve.Evaluate(percentOrder) * locationData.LocalZMaxDistance * zMod);
		}
		else
		{
			float yStack = cardIndex * locationData.CardStackingDistance;
			// The table is indexed by count - 1, so a 3-card hand reads entry 2, and cards rise by
			// CardStackingDistance per index.
			Vector3 pos = locationData.Card1To4Locations[totalCards - 1].CardPositions[cardIndex] + (Vector3.up * yStack);
			return pos;
		}
	}

	public Quaternion GetNewCardDealLocalRotation(int cardIndex, int totalCards)
	{
		CardPositions locationData = CardHands[handIndex].CardHandLocationData;
		
		if (totalCards > 4)
		{
			float percentOrder = GetPercentOrder(cardIndex, totalCards);

			// Cards in hand 0 get a 180 degree roll around z, which hand 0 alone receives; yaw
			// follows the same curve as x.
			return Quaternion.Euler(0, locationData.LocalXOffsetCurve.Evaluate(percentOrder) * locationData.MaxCardTiltAngle, (handIndex == 0 ? 180 : 0));
		}
		else
		{
			return Quaternion.Euler((locationData.Card1To4Locations[totalCards - 1].CardRotations[cardIndex]) + (Vector3.forward * (handIndex == 0 ? 180 : 0)));
		}
	}
}
