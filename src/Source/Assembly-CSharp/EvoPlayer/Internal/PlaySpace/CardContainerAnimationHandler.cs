using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace Evo.PlaySpace
{
    /// <summary>
    /// Deals cards into the CardContainer on the same object. Cards are stored when the deal is enqueued and
    /// flown from the deck one by one when the DealCards animation plays; the handler completes when every
    /// card started in that step has landed.
    /// </summary>
    public class CardContainerAnimationHandler : AnimationEventHandler
    {
        private class CardDealing
        {
            public Core.API.Card Card;
            public bool TurnOffFoodValue;
            public bool IsUndo;
            public Core.API.Card NewAddOrReplaceCard;
        }

        private const float CARD_DEALING_DURATION = 0.4f;

        private Queue<CardDealing> _cardDealingQueue = new Queue<CardDealing>();
        private int _dealingsInProgress;

        public void EnqueueCardDealing(Core.API.Card card, bool turnOffFoodValue, bool isUndo, Core.API.Card newAddOrReplaceCard)
        {
            _cardDealingQueue.Enqueue(new CardDealing { Card = card, TurnOffFoodValue = turnOffFoodValue, IsUndo = isUndo, NewAddOrReplaceCard = newAddOrReplaceCard });
        }

        public IEnumerator PlayNextCardDealingAnimation(float speed, float startDelay)
        {
            _dealingsInProgress++;

            if (startDelay > 0)
            {
                yield return new WaitForSeconds(startDelay);
            }

            if (_cardDealingQueue.Count == 0)
            {
                OnCardDealingComplete();
                yield break;
            }

            CardDealing dealing = _cardDealingQueue.Dequeue();
            CardContainer cardContainer = GetComponent<CardContainer>();

            Vector3 cardLocalPos = cardContainer.GetLocalPositionForCard(cardContainer.Count, cardContainer.Count + 1);
            CardUI cardUI = cardContainer.AddCard(dealing.Card, cardLocalPos, true, dealing.TurnOffFoodValue);
            cardContainer.ResetTransformForAllCards(cardContainer.Count, dealing.NewAddOrReplaceCard);

            if (cardContainer.PlayerPosition == PlayerPosInPlaySpace.Bottom)
            {
                cardUI.CanBeHovered = true;
            }

            if (dealing.IsUndo)
            {
                OnCardDealingComplete();
                yield break;
            }

            CardDeck cardDeck = EvoManager.Instance.PlaySpaceController.CardDeck;
            cardDeck.OnCardDealt();

            Vector3 handPosition = cardUI.transform.position;
            Quaternion handRotation = cardUI.transform.rotation;
            cardUI.transform.position = cardDeck.transform.position;

            Sequence dealSequence = DOTween.Sequence();
            dealSequence.Append(cardUI.transform.DOMove(handPosition, CARD_DEALING_DURATION / speed).SetEase(Ease.OutQuad));
            dealSequence.Join(cardUI.transform.DORotateQuaternion(handRotation, CARD_DEALING_DURATION / speed));
            dealSequence.OnComplete(() =>
            {
                // The hand may have grown while this card flew: every card takes its place in the hand as it is now
                cardContainer.ResetTransformForAllCards(cardContainer.Count, dealing.NewAddOrReplaceCard);
                OnCardDealingComplete();
            });
        }

        private void OnCardDealingComplete()
        {
            _dealingsInProgress--;
            if (_dealingsInProgress == 0)
            {
                OnComplete();
            }
        }
    }
}
