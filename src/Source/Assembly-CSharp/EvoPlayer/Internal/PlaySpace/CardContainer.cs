using System.Collections.Generic;
using DG.Tweening;
using Evo.CardDB;
using UnityEngine;

namespace Evo.PlaySpace
{
    /// <summary>
    /// The hand of one player: the cards the player holds, fanned out in front of the player's seat.
    /// Cards come from the CardPool; the AnimationHandler on the same object deals them in.
    /// </summary>
    public class CardContainer : MonoBehaviour
    {
        public CardPool CardPool;
        public CardContainerAnimationHandler AnimationHandler;
        public CardPositions CardPositions;
        public PlayerPosInPlaySpace PlayerPosition;

        // Left and right colours of each trait card, by card type (read by CardGlow)
        public Dictionary<string, NewCardDBEntry> CardTypeToAtlas = new Dictionary<string, NewCardDBEntry>();

        private List<CardUI> _cards = new List<CardUI>();
        private bool _isDisabled = true;

        private const float CARD_REARRANGE_DURATION = 0.25f;
        private const int MAX_CARDS_IN_FIXED_LOCATIONS = 4;
        private const float CARDS_FOR_FULL_FAN_DEPTH = 9f;
        private const string CARD_COLORS = "DeckData/CardColors";

        // The card colours come with the deck data: one line per card type (name, left, right colour, border)
        private void Awake()
        {
            string[] lines = Resources.Load<TextAsset>(CARD_COLORS).text.Split('\n');
            for (int i = 1; i < lines.Length; i++)
            {
                string[] fields = lines[i].Trim().Split(',');
                if (fields.Length < 4)
                    continue;

                CardTypeToAtlas[fields[0]] = new NewCardDBEntry(fields[0], string.Empty, i - 1,
                    (BackgroundColors)System.Enum.Parse(typeof(BackgroundColors), fields[1]),
                    (BackgroundColors)System.Enum.Parse(typeof(BackgroundColors), fields[2]),
                    (BorderType)System.Enum.Parse(typeof(BorderType), fields[3]));
            }
        }

        public int Count
        {
            get { return _cards.Count; }
        }

        public bool IsDisabled
        {
            get { return _isDisabled; }
        }

        public void SetEnabled(bool isEnabled)
        {
            _isDisabled = !isEnabled;
            UpdateGlowOnCards(isEnabled ? GlowState.Available : GlowState.None);
        }

        public bool HasCard(CardUI cardUI)
        {
            return _cards.Contains(cardUI);
        }

        public CardUI GetItem(Core.API.Card card)
        {
            return _cards.Find(cardUI => cardUI.card == card);
        }

        public CardUI GetItem(int index)
        {
            return _cards[index];
        }

        /// <summary>
        /// Takes a card from the pool for the given card and puts it last in the hand;
        /// with snapToPosition it is placed at localPosition right away.
        /// </summary>
        public CardUI AddCard(Core.API.Card card, Vector3 localPosition, bool snapToPosition, bool hideFoodValue)
        {
            CardUI cardUI = CardPool.GetCardFromPool();
            cardUI.gameObject.SetActive(true);
            cardUI.Initialize(card, this);
            cardUI.transform.SetParent(transform);

            cardUI.CardView.SetCardType(card.CardType);
            cardUI.CardView.SetValue(card.FoodValue);
            cardUI.CardView.SetFoodValueEnabled(!hideFoodValue);

            if (snapToPosition)
            {
                cardUI.transform.localPosition = localPosition;
                cardUI.transform.localRotation = Quaternion.Euler(GetLocalEulerAnglesForCard(_cards.Count, _cards.Count + 1));
            }

            _cards.Add(cardUI);

            if (!_isDisabled)
            {
                cardUI.UpdateGlowOnCard(GlowState.Available);
            }

            return cardUI;
        }

        /// <summary>
        /// Takes the card out of the hand (returning it to the pool if asked) and closes the gap it left.
        /// </summary>
        public void RemoveCard(Core.API.Card card, bool returnToPool = false)
        {
            CardUI cardUI = GetItem(card);
            if (cardUI == null)
            {
                return;
            }

            _cards.Remove(cardUI);
            if (returnToPool)
            {
                CardPool.AddNewCardToPool(cardUI);
            }

            for (int i = 0; i < _cards.Count; i++)
            {
                Transform cardTransform = _cards[i].transform;
                if (cardTransform.parent == transform && !_cards[i].IsBeingDragged)
                {
                    cardTransform.DOLocalMove(GetLocalPositionForCard(i, _cards.Count), CARD_REARRANGE_DURATION);
                    cardTransform.DOLocalRotate(GetLocalEulerAnglesForCard(i, _cards.Count), CARD_REARRANGE_DURATION);
                }
            }
        }

        public void ReturnCardToPool(CardUI cardUI)
        {
            _cards.Remove(cardUI);
            CardPool.AddNewCardToPool(cardUI);
        }

        /// <summary>
        /// Places the cards of the hand at their places for a hand of totalCards cards, leaving out cardToLeaveOut
        /// (a card that is on its way out of the hand).
        /// </summary>
        public void ResetTransformForAllCards(int totalCards, Core.API.Card cardToLeaveOut)
        {
            CardUI cardUIToLeaveOut = cardToLeaveOut != null ? GetItem(cardToLeaveOut) : null;
            if (cardUIToLeaveOut != null)
            {
                totalCards--;
            }

            int place = 0;
            for (int i = 0; i < _cards.Count && place < totalCards; i++)
            {
                if (_cards[i] == cardUIToLeaveOut)
                {
                    continue;
                }

                _cards[i].transform.localPosition = GetLocalPositionForCard(place, totalCards);
                _cards[i].transform.localRotation = Quaternion.Euler(GetLocalEulerAnglesForCard(place, totalCards));
                place++;
            }
        }

        /// <summary>
        /// Position of the card at cardIndex in a hand of totalCards cards: fixed locations for up to four cards,
        /// a fan along the CardPositions curves for more; each card lies a little above the one before.
        /// </summary>
        public Vector3 GetLocalPositionForCard(int cardIndex, int totalCards)
        {
            float stackHeight = cardIndex * CardPositions.CardStackingDistance;

            if (totalCards > MAX_CARDS_IN_FIXED_LOCATIONS)
            {
                float fanPercent = GetFanPercent(cardIndex, totalCards);
                float depthModifier = Mathf.Min(totalCards / CARDS_FOR_FULL_FAN_DEPTH, 1f);

                return new Vector3(CardPositions.LocalXOffsetCurve.Evaluate(fanPercent) * CardPositions.LocalXMaxDistance,
                    stackHeight,
                    CardPositions.LocalZOffsetCurve.Evaluate(fanPercent) * CardPositions.LocalZMaxDistance * depthModifier);
            }

            return CardPositions.Card1To4Locations[totalCards - 1].CardPositions[cardIndex] + (Vector3.up * stackHeight);
        }

        // Cards of the other players lie face down
        private Vector3 GetLocalEulerAnglesForCard(int cardIndex, int totalCards)
        {
            Vector3 faceRotation = PlayerPosition == PlayerPosInPlaySpace.Bottom ? Vector3.zero : new Vector3(0f, 0f, 180f);

            if (totalCards > MAX_CARDS_IN_FIXED_LOCATIONS)
            {
                float fanPercent = GetFanPercent(cardIndex, totalCards);
                return new Vector3(0f, CardPositions.LocalXOffsetCurve.Evaluate(fanPercent) * CardPositions.MaxCardTiltAngle, 0f) + faceRotation;
            }

            return CardPositions.Card1To4Locations[totalCards - 1].CardRotations[cardIndex] + faceRotation;
        }

        private float GetFanPercent(int cardIndex, int totalCards)
        {
            return (float)cardIndex / (totalCards - 1);
        }

        public void UpdateGlowOnCards(GlowState state, CardUI exceptCard = null)
        {
            for (int i = 0; i < _cards.Count; i++)
            {
                if (_cards[i] != exceptCard)
                {
                    _cards[i].UpdateGlowOnCard(state);
                }
            }
        }

        public void CardSelected(CardUI cardUI, Vector3 worldPosition)
        {
            cardUI.OnSelection(worldPosition);
        }

        /// <summary>
        /// Sends a selected card back to its place in the hand.
        /// </summary>
        public void CardDeselected(CardUI cardUI, bool snapInstantly = false)
        {
            cardUI.OnDeselection(snapInstantly, true);
        }

        public void CardHoveredOver(CardUI cardUI)
        {
            cardUI.MagnifyInHand();
        }

        public void CardHoveredOut(CardUI cardUI)
        {
            cardUI.SetBackInHandLocal();
        }
    }
}
