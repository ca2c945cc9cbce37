/*
 * Discard drop target that collects dragged hand cards for the flow chosen by DiscardType. That is
 * a single food card in the food-card phase, or a multi-card intelligence discard for a carnivore
 * attack or a hungry omnivore in the feeding phase. The setup methods set the type, the required
 * count and the status text. Drops add cards to _currentCardSelections, OnCardRemoval and OnCancel
 * take them back out, and OnConfirmation sends the selection to EvoAPI once
 * IsWaitingForConfirmation is set. The public flags are written by both the drop handlers and the
 * confirmation handlers, so each flow resets them when it ends.
 */
using Core;
using Core.API;
using DG.Tweening;
using Evo.PlaySpace;
using I2.Loc;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Evo.PlaySpace
{
    public class DiscardDroppable : Droppable
    {
        /// <summary>
        /// Decides which branch CanDrop, OnDrop, OnCardRemoval and OnConfirmation follow; both
        /// setup methods overwrite it.
        /// </summary>
        public DiscardObjectType DiscardType;
        [HideInInspector]
        public bool IsWaitingForConfirmation;
        [HideInInspector]
        public bool IsWaitingForHornsDiscard;
        [HideInInspector]
        public int IntelligenceDiscardAmount;
        [HideInInspector]
        public PSSpecies PreyBadgeForIntelligence;
        [HideInInspector]
        public PSSpecies AttackerSpeciesForIntelligence;
        [HideInInspector]
        public bool IsWaitingForSpeciesSelection;
        /// <summary>
        /// Selected cards in drop order; in the food-card flow, index 0 is the single chosen card.
        /// </summary>
        private List<CardDraggable> _currentCardSelections = new List<CardDraggable>();
        /// <summary>
        /// Reused buffer, refilled on each omnivore confirmation.
        /// </summary>
        private List<ISpecies> _unfedSpecies = new List<ISpecies>();
        /// <summary>
        /// Reused buffer holding the selected cards' Card values, which is handed to
        /// IntelligenceDiscard.
        /// </summary>
        private List<Card> _cardsPlayed = new List<Card>();

        private const float DISTANCE_BETWEEN_CARDS_SELECTED_FOR_DISCARD = 6.5f;
        private const float TWEENING_DURATION_FOR_CARD_REPOSITIONING = .2f;
        private const string DISCARD_AND_TERM = "Discard_And";

        private void Start()
        {
            DropType = DroppableType.DiscardObject;
        }

        public override bool CanDrop(Selectable selectObject, Draggable dragObject)
        {
            // While traits are being played nothing can be discarded here, whatever DiscardType
            // is.
            Phase activePhase = EvoManager.Instance.EvoAPI.ActivePhase;
            if (activePhase == Phase.TRAIT_PLAY)
            {
                return false;
            }
            CardSelectable cardSelect = selectObject as CardSelectable;
            CardDraggable cardDrag = dragObject as CardDraggable;
            // Only card drags are accepted; arrow drags and other drags stop here.
            if (cardSelect == null || cardDrag == null)
            {
                return false;
            }

            // Each type also requires its own phase; for example, a CarnivoreIntelligence target
            // refuses cards outside FEEDING.
            switch (DiscardType)
            {
                case DiscardObjectType.FoodCard:
                    return activePhase == Phase.FOOD_CARD && CanSingleCardDrop();
                case DiscardObjectType.OmnivoreIntelligence:
                    return activePhase == Phase.FEEDING && CanMultipleCardDropOmnivoreIntelligence();
                case DiscardObjectType.CarnivoreIntelligence:
                    return activePhase == Phase.FEEDING && CanMultipleCardDrop();
                default:
                    return false;
            }
        }

        public override void OnDrop(Selectable selectObject, Draggable dragObject)
        {
            PlaySpaceController controller = EvoManager.Instance.PlaySpaceController;
            switch (DiscardType)
            {
                case DiscardObjectType.FoodCard:
                    CardDraggable dragCard = dragObject as CardDraggable;
                    // In a sequence step that has a condition, the card's index in the local hand
                    // must pass ValidateFoodCard; a rejected card is deselected back into the hand
                    // and removed from the selection.
                    if (controller.IsSequenceMode && controller.SequenceManager.DoesStepHaveCondition)
                    {
                        IPlayer player = EvoManager.Instance.EvoAPI.GetLocalPlayer();
                        int cardIndex = player.CardsInHand.IndexOf(dragCard.CardDragObject.card);
                        if (controller.SequenceManager.ValidateFoodCard(cardIndex))
                        {
                            OnSingleCardDrop(selectObject, dragObject);
                            controller.UIController.OnConfirmButtonClickForFoodCard();
                        }
                        else
                        {
                            controller.GetLocalPlayerCardContainer().CardDeselected(((selectObject as CardSelectable).CardSelectObject), true);
                            controller.OnCardDeslectedOrDropped((selectObject as CardSelectable).CardSelectObject);
                            controller.UIController.DiscardDroppable.OnCardRemoval(dragObject as CardDraggable);
                        }
                    }
                    else
                    {
                        OnSingleCardDrop(selectObject, dragObject);
                        controller.UIController.OnConfirmButtonClickForFoodCard();
                    }
                    // Runs for both accepted and rejected cards: the card glow is cleared and the
                    // watering hole is told about the discard.
                    dragCard.CardDragObject.UpdateGlowOnCard(GlowState.None);
                    controller.WateringHole.OnFoodCardActiveDiscard();
                    break;
                case DiscardObjectType.OmnivoreIntelligence:
                    // The watering-hole glow is cleared before the card is processed.
                    controller.WateringHole.UpdateGlow(GlowState.None, true);
                    OnMultipleCardDropForOmnivoreIntelligence(selectObject, dragObject);
                    break;
                case DiscardObjectType.CarnivoreIntelligence:
                    OnMultipleCardDropForCarnivoreIntelligence(selectObject, dragObject);
                    break;
            }
        }

        private bool CanSingleCardDrop()
        {
            // Food-card drops have no condition beyond the phase check in CanDrop.
            return true;
        }

        private void OnSingleCardDrop(Selectable selectObject, Draggable dragObject)
        {
            PlaySpaceController controller = EvoManager.Instance.PlaySpaceController;
            CardDraggable dragCard = dragObject as CardDraggable;

            // Only one food card can be selected at a time, so an earlier choice is deselected and
            // replaced by the new card.
            if (_currentCardSelections.Count > 0)
            {
                CardDraggable cardDrag = _currentCardSelections[0];
                controller.GetLocalPlayerCardContainer().CardDeselected(cardDrag.CardDragObject, false);
                _currentCardSelections.Clear();
            }
            _currentCardSelections.Add(dragCard);
            dragCard.CardDragObject.isSelectedForDiscard = true;

            controller.OnCardDeslectedOrDropped(dragCard.CardDragObject);
            // One card completes the selection, so confirmation and the end-turn button are
            // enabled at once.
            IsWaitingForConfirmation = true;
            controller.WorldSpaceUI.SetEndTurnButtonEnabled(true);
        }


        private bool CanMultipleCardDrop()
        {
            // Example: with IntelligenceDiscardAmount 2 and one card selected, 2 > 1 allows
            // another drop; once two are selected, only IsWaitingForHornsDiscard keeps accepting
            // cards.
            return IntelligenceDiscardAmount > _currentCardSelections.Count ||
                IsWaitingForHornsDiscard;
        }
        private bool CanMultipleCardDropOmnivoreIntelligence()
        {
            // Omnivore drops stop at the required count and are refused while a species choice is
            // pending.
            return _currentCardSelections.Count < IntelligenceDiscardAmount &&
                !IsWaitingForSpeciesSelection;
        }

        private void OnMultipleCardDropForCarnivoreIntelligence(Selectable selectObject, Draggable dragObject)
        {
            PlaySpaceController controller = EvoManager.Instance.PlaySpaceController;
            CardDraggable dragCard = dragObject as CardDraggable;
            // Dropping a card that is already selected changes nothing.
            if (!_currentCardSelections.Contains(dragCard))
            {
                // The end-turn button stays off and IsIntelligenceActive stays on until the
                // required count is reached.
                controller.WorldSpaceUI.SetEndTurnButtonEnabled(false);
                controller.IsIntelligenceActive = true;
                _currentCardSelections.Add(dragCard);
                // Example: with an amount of 3, two drops leave 1, so the watering hole keeps
                // glowing; the third drop leaves 0 and RepositionSelectedCards triggers
                // confirmation.
                int cardDifference = IntelligenceDiscardAmount - _currentCardSelections.Count;
                // Selected carnivore cards also have their renderers hidden during the move.
                RepositionSelectedCards(cardDifference == 0 ? true : false, true);
                dragCard.CardDragObject.isSelectedForDiscard = true;
                if (cardDifference > 0)
                {
                    controller.WateringHole.UpdateGlow(GlowState.Available, true);
                }
            }
        }

        private void OnMultipleCardDropForOmnivoreIntelligence(Selectable selectObject, Draggable dragObject)
        {
            PlaySpaceController controller = EvoManager.Instance.PlaySpaceController;
            CardDraggable dragCard = dragObject as CardDraggable;
            // A repeated card, or one beyond the required count, is deselected instead of added.
            if (!_currentCardSelections.Contains(dragCard) &&
                _currentCardSelections.Count < IntelligenceDiscardAmount)
            {
                dragCard.CardDragObject.isSelectedForDiscard = true;
                IsWaitingForConfirmation = true;
                _currentCardSelections.Add(dragCard);
                // SetupMultipleCardDropForOmnivoreIntelligence fixes the count at 1, so the first
                // accepted card completes the selection and confirmation is requested right away.
                RepositionSelectedCards(true);
                controller.OnCardDeslectedOrDropped(dragCard.CardDragObject);
            }
            else
            {
                controller.GetLocalPlayerCardContainer().CardDeselected(dragCard.CardDragObject, false);
            }
        }

        private void RepositionSelectedCards(bool shouldConfirm, bool disableRenderers = false)
        {
            // The tweens are joined so that the selected cards move within one sequence; the
            // optional callbacks appended to it hide each card's renderers.
            Sequence repositionSequence = DOTween.Sequence();
            for (int i = 0; i < _currentCardSelections.Count; i++)
            {
                var card = _currentCardSelections[i].CardDragObject;
                var tween = card.transform.DOMove(GetPositionForSelectedCard(i, _currentCardSelections.Count), TWEENING_DURATION_FOR_CARD_REPOSITIONING);
                repositionSequence.Join(tween);
                if (disableRenderers)
                {
                    repositionSequence.AppendCallback(() => card.CardView.EnableRenderers(false));
                }
            }
            // On a complete selection, the intelligence state and watering-hole glow are cleared
            // now, while the confirmation waits until the sequence finishes.
            if (shouldConfirm)
            {
                EvoManager.Instance.PlaySpaceController.IsIntelligenceActive = false;
                EvoManager.Instance.PlaySpaceController.WateringHole.UpdateGlow(GlowState.None, true);
                repositionSequence.OnComplete(() => { ConfirmOnTweenCompletion(); });
            }
        }

        private void ConfirmOnTweenCompletion()
        {
            // Raises the flag that OnConfirmation checks, then asks the UI to confirm the player's
            // action.
            IsWaitingForConfirmation = true;
            EvoManager.Instance.PlaySpaceController.UIController.OnConfirmPlayerAction(true);
        }

        private Vector3 GetPositionForSelectedCard(int index, int count)
        {
            // Every selected card goes to the same spot, the first card position of the first
            // watering-hole food location; index and count do not change the result.
            Vector3 firstElementPosition = EvoManager.Instance.PlaySpaceController.SceneAnimator.FoodCardWHLocations[0].CardPositions[0];
            return firstElementPosition;
        }

        public void SetupMultipleCardDropForCarnivoreIntelligence(AttackInfo attackInfo, PSSpecies attackerSpecies, PSSpecies preySpecies)
        {
            PlaySpaceController playSpaceController = EvoManager.Instance.PlaySpaceController;
            IsWaitingForHornsDiscard = attackInfo.CanDiscardForHorns;
            DiscardType = DiscardObjectType.CarnivoreIntelligence;
            PreyBadgeForIntelligence = preySpecies;
            AttackerSpeciesForIntelligence = attackerSpecies;
            IntelligenceDiscardAmount = attackInfo.AttackScore;
            // Horns add one card only when the hand holds more cards than the attack score; for
            // example, a score of 2 with 4 cards in hand needs 3, but with 2 cards in hand it
            // stays 2.
            if (attackInfo.CanDiscardForHorns && playSpaceController.GetLocalPlayerCardContainer().Count > attackInfo.AttackScore)
            {
                IntelligenceDiscardAmount++;
            }
            playSpaceController.UIController.EnableIntelligenceDiscard(true, attackerSpecies);
            playSpaceController.WateringHole.UpdateGlow(GlowState.Available, true);
            // The status text is built from the final amount, so the horns part appears only when
            // the increment above happened.
            playSpaceController.UIController.SetStatusBarText(GetTextForDiscardInstructions(attackInfo, IntelligenceDiscardAmount), false);
        }

        private string GetTextForDiscardAmountTerm(int intelligenceDiscardAmount)
        {
            // Only amounts 1 to 3 have a term; 0 or any larger value logs an error and yields an
            // empty string.
            switch (IntelligenceDiscardAmount)
            {
                case 0:
                    Debug.LogError("This shouldn't be called");
                    break;
                case 1:
                    return LocalizationManager.GetTermTranslation("Discard_Carnivore_One_Text");
                case 2:
                    return LocalizationManager.GetTermTranslation("Discard_Carnivore_Two_Text");
                case 3:
                    return LocalizationManager.GetTermTranslation("Discard_Carnivore_Three_Text");
            }
            Debug.LogError("This shouldn't be called");
            return string.Empty;
        }

        private string GetTextForDiscardInstructions(AttackInfo attackInfo, int intelligenceDiscardAmount)
        {
            string text = GetTextForDiscardAmountTerm(intelligenceDiscardAmount);
            for (int i = 0; i < attackInfo.ActiveDefensiveTraits.Count; i++)
            {
                // The first trait is preceded by a plain space and later ones by the localized
                // "and" term, for example "<amount text> A <and> B".
                string seperation = (i > 0) ? " " + LocalizationManager.GetTermTranslation(DISCARD_AND_TERM) + " " : " ";
                text += seperation + GetTermForCard(attackInfo.ActiveDefensiveTraits[i]);
            }
            // An amount larger than the attack score means the horns increment applied, so the
            // horns card name is appended.
            if (intelligenceDiscardAmount > attackInfo.AttackScore)
            {
                text += " " + GetTermForCard("Horns");
            }
            return text;
        }

        private string GetTermForCard(string cardType)
        {
            // Card name terms follow the pattern "Card_<type>_Name", so "Horns" looks up
            // "Card_Horns_Name".
            return LocalizationManager.GetTermTranslation("Card_" + cardType + "_Name");
        }


        public void SetupMultipleCardDropForOmnivoreIntelligence(bool highlightCards)
        {
            PlaySpaceController playSpaceController = EvoManager.Instance.PlaySpaceController;
            DiscardType = DiscardObjectType.OmnivoreIntelligence;
            IntelligenceDiscardAmount = 1;
            playSpaceController.UIController.EnableIntelligenceDiscard(highlightCards);
            playSpaceController.UIController.SetStatusBarTerm("Status_Herbivore_Intelligence");

        }

        public void OnCardRemoval(Draggable dragObject)
        {
            CardDraggable dragCard = dragObject as CardDraggable;
            PlaySpaceController controller = EvoManager.Instance.PlaySpaceController;
            // Cards that are not in the selection are ignored.
            if (_currentCardSelections.Contains(dragCard))
            {
                _currentCardSelections.Remove(dragCard);
                dragCard.CardDragObject.CardView.EnableRenderers(true);
                // The remaining cards are laid out again without triggering confirmation.
                RepositionSelectedCards(false);
                controller.GetLocalPlayerCardContainer().CardDeselected(dragCard.CardDragObject, false);
                controller.OnCardDeslectedOrDropped(dragCard.CardDragObject);
                switch (DiscardType)
                {
                    case DiscardObjectType.OmnivoreIntelligence:
                        // Emptying the omnivore selection returns to the initial prompt and lets
                        // the controller check whether the turn should be skipped.
                        if (_currentCardSelections.Count == 0)
                        {
                            IsWaitingForConfirmation = false;
                            IsWaitingForSpeciesSelection = false;
                            controller.WorldSpaceUI.SetEndTurnButtonEnabled(false);
                            controller.UIController.SetStatusBarTerm("Status_Herbivore_Intelligence");
                            controller.CheckSkipTurn();
                        }
                        break;
                    case DiscardObjectType.CarnivoreIntelligence:
                        // The difference is taken after removal. Example: with an amount of 2 and
                        // three cards selected under horns, removing one leaves 0, which restores
                        // confirmation and the horns flag. Removing one of two leaves 1, which
                        // withdraws confirmation.
                        int difference = IntelligenceDiscardAmount - _currentCardSelections.Count;
                        if (_currentCardSelections.Count == 0)
                        {
                            controller.IsIntelligenceActive = false;
                            controller.CheckSkipTurn();
                        }
                        if (difference > 0)
                        {
                            IsWaitingForConfirmation = false;
                            controller.WorldSpaceUI.SetEndTurnButtonEnabled(false);
                        }
                        else if (difference == 0)
                        {
                            IsWaitingForConfirmation = true;
                            controller.WorldSpaceUI.SetEndTurnButtonEnabled(true);
                            IsWaitingForHornsDiscard = true;
                        }
                        break;
                }
            }

        }

        public void OnConfirmation()
        {
            // Stays true unless the omnivore path has to wait for a species choice, in which case
            // the discard area stays open.
            bool canRemoveDiscarded = true;
            if (IsWaitingForConfirmation)
            {
                PlaySpaceController controller = EvoManager.Instance.PlaySpaceController;
                IPlayer localPlayer = EvoManager.Instance.EvoAPI.GetLocalPlayer();
                if (EvoManager.Instance.EvoAPI.ActivePhase == Phase.FOOD_CARD)
                {
                    OnConfirmationForFoodCard(localPlayer);
                }
                else if (EvoManager.Instance.EvoAPI.ActivePhase == Phase.FEEDING)
                {
                    canRemoveDiscarded = OnConfirmationForFeeding(localPlayer);
                }
                if (canRemoveDiscarded)
                {
                    controller.UIController.SetDiscardAreaEnabled(false);
                    controller.UIController.ShowLocalPlayerNameOnStatusBar();
                }
            }
        }

        private void OnConfirmationForFoodCard(IPlayer localPlayer)
        {
            PlaySpaceController controller = EvoManager.Instance.PlaySpaceController;
            // The discard goes through only for the local player, on their turn, in the food-card
            // phase, with exactly one card chosen; otherwise the selection and flags are left as
            // they are.
            if (localPlayer != null && 
                EvoManager.Instance.EvoAPI.CanTakeTurn(localPlayer) &&
                EvoManager.Instance.EvoAPI.ActivePhase == Phase.FOOD_CARD &&
                _currentCardSelections.Count == 1)
            {
                IsWaitingForConfirmation = false;
                controller.WorldSpaceUI.SetEndTurnButtonEnabled(false);
                EvoManager.Instance.EvoAPI.DiscardFoodCard(localPlayer, _currentCardSelections[0].CardDragObject.card);
                _currentCardSelections.Clear();
            }
        }

        private bool OnConfirmationForFeeding(IPlayer localPlayer)
        {
            if (this.DiscardType == DiscardObjectType.CarnivoreIntelligence)
            {
                OnConfirmationForCarnivoreIntelligence(localPlayer);
                return true;
            }
            else if (this.DiscardType == DiscardObjectType.OmnivoreIntelligence)
            {
                return OnConfirmationForOmnivoreIntelligence(localPlayer);
            }
            return true;
        }

        private void OnConfirmationForCarnivoreIntelligence(IPlayer localPlayer)
        {
            PlaySpaceController controller = EvoManager.Instance.PlaySpaceController;
            // With too few cards, no discard or feeding is sent, but the selection is still
            // cleared below.
            if (IntelligenceDiscardAmount <= _currentCardSelections.Count)
            {
                List<Card> cardPlayed = new List<Card>();
                foreach (CardDraggable card in _currentCardSelections)
                {
                    cardPlayed.Add(card.CardDragObject.card);
                }
                // The cards are discarded for the attacking species before FeedCarnivore resolves
                // the attack.
                EvoManager.Instance.EvoAPI.IntelligenceDiscard(AttackerSpeciesForIntelligence.Species, cardPlayed);
                IsWaitingForConfirmation = false;
                IsWaitingForHornsDiscard = false;
                controller.OnLocalPlayerTookFeedingAction(true);
                EvoManager.Instance.EvoAPI.FeedCarnivore(PreyBadgeForIntelligence.Species, AttackerSpeciesForIntelligence.Species);
            }
            // Runs whether or not the discard went through.
            _currentCardSelections.Clear();
            controller.WateringHole.UpdateGlow(GlowState.None, false);
        }

        private bool OnConfirmationForOmnivoreIntelligence(IPlayer localPlayer)
        {
            _unfedSpecies.Clear();
            EvoManager.Instance.EvoAPI.GetLocalPlayer().GetHungryOmnivoresWithAvailableIntelligenceFood(_unfedSpecies);
            PlaySpaceUI controller = EvoManager.Instance.PlaySpaceController.UIController;

            // Several candidates mean the player must pick one; returning false keeps the discard
            // area and the selection for PlayOmnvioreIntelligenceOnSpecies.
            if (_unfedSpecies.Count > 1)
            {
                IsWaitingForSpeciesSelection = true;
                controller.SetStatusBarTerm("Status_Select_Herbivore");
                return false;
            }
            else
            {
                // With one candidate it is fed directly; the code reads element 0, so it needs at
                // least one species in the list.
                PlayOmnvioreIntelligenceOnSpecies(_unfedSpecies[0]);
                return true;
            }
        }


        /// <summary>
        /// Used both after a species choice and on the single-candidate path; it clears both wait
        /// flags before discarding.
        /// </summary>
        public void PlayOmnvioreIntelligenceOnSpecies(ISpecies species)
        {
            IPlayer localPlayer = EvoManager.Instance.EvoAPI.GetLocalPlayer();
            PlaySpaceController controller = EvoManager.Instance.PlaySpaceController;
            IsWaitingForConfirmation = false;
            IsWaitingForSpeciesSelection = false;
            _cardsPlayed.Clear();
            foreach (CardDraggable card in _currentCardSelections)
            {
                _cardsPlayed.Add(card.CardDragObject.card);
            }

            // Nothing is discarded when no card is selected or the species is null, but the
            // feeding action is still reported and the selection cleared.
            if (_cardsPlayed.Count > 0 && species != null)
            {
                EvoManager.Instance.EvoAPI.IntelligenceDiscard(species, _cardsPlayed);
            }
            // Intelligence discard is turned off once no hungry omnivore can use it.
            if (!localPlayer.HasHungryOmnivoresWithAvailableIntelligenceFood())
            {
                controller.UIController.DisableIntelligenceDiscard(false);
            }
            controller.OnLocalPlayerTookFeedingAction();
            _currentCardSelections.Clear();
        }

        /// <summary>
        /// Returns every selected card to the hand with its renderers on, then resets the
        /// intelligence state and the watering-hole glow.
        /// </summary>
        public void OnCancel()
        {
            PlaySpaceController controller = EvoManager.Instance.PlaySpaceController;
            IsWaitingForConfirmation = false;
            IsWaitingForHornsDiscard = false;
            foreach (CardDraggable card in _currentCardSelections)
            {
                card.CardDragObject.CardView.EnableRenderers(true);
                controller.GetLocalPlayerCardContainer().CardDeselected(card.CardDragObject, true);
            }
            controller.OnCardDeslectedOrDropped(null);
            _currentCardSelections.Clear();
            controller.IsIntelligenceActive = false;
            controller.CheckSkipTurn();
            controller.WateringHole.UpdateGlow(GlowState.None, true);
            controller.CheckSkipTurn();
        }
    }
}
