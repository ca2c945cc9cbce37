/*
 * Holds one hand's cards, its layout data and the DealTransform that CardDealerPro moves to each
 * new card's slot. On Start it places itself at its layout's stored world pose.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardHand : MonoBehaviour
{
	public CardPositions CardHandLocationData;

	public Transform DealTransform;

	public List<CardLocationInHand> CardsInHand;

	private void Start()
	{
		transform.position = CardHandLocationData.CardContainerWorldPosition;
		transform.rotation = Quaternion.Euler(CardHandLocationData.CardContainerWorldRotation);
	}
}
