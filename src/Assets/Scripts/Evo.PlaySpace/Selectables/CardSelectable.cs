/*
 * Handles pointer interaction for a card: hover, selection and deselection are forwarded to the
 * local player's card container and the play-space controller. Cards in the local hand get hand
 * hover effects and can be picked up as drags. A card outside the hand instead shows a
 * food-contribution tooltip when it matches the local player's entry in FoodCards. Hover state
 * lives on the CardUI as IsBeingHovered, and CanSelect passes only while that flag is set, so a
 * hover-over must come before a selection. On single-click platforms, selecting a card during the
 * food-card or feeding phase can discard it at once instead of starting a drag.
 */
using Core.API;
using UnityEngine;

namespace Evo.PlaySpace
{
    public class CardSelectable : Selectable
    {
        /// <summary>
        /// Filled from the same GameObject in Start, which replaces any inspector value; every
        /// method reads CanBeHovered, card and the hover flags from it.
        /// </summary>
        public CardUI CardSelectObject;
        /// <summary>
        /// Assigned the CardDraggable component in Start; OnSelect returns it to start a drag, and
        /// it is passed to the discard droppable on single-click discard and on deselect.
        /// </summary>
        public Draggable CardDragObject;
        Transform _transform;
        private const string TOOLTIP_YOUR_CONTRIBUTION = "ToolTip_YourContribution";
        /// <summary>
        /// Moves the food-contribution tooltip one unit toward negative x and one toward positive z
        /// from the card's world position.
        /// </summary>
        private Vector3 TOOLTIP_OFFSET = new Vector3(-1f,0f,1f);

        /// <summary>
        /// Sets the selectable type to Badge and the drag type to Card, which the selection code
        /// reads through SelectType and DragTypeForSelection.
        /// </summary>
        void Start()
        {
            SelectType = SelectableType.Badge;
            _DragType = DraggableType.Card;

            CardSelectObject = GetComponent<CardUI>();
            CardDragObject = GetComponent<CardDraggable>();
            _transform = GetComponent<Transform>();
        }

        public override void OnHoverOver()
        {
            if (!CardSelectObject.CanBeHovered)
            {
                return;
            }
            CardContainer localPlayerCardsContainer = EvoManager.Instance.PlaySpaceController.GetLocalPlayerCardContainer();
            // A card outside the local hand, such as a placed food card, gets only the tooltip and
            // no hand hover effect.
            if (!localPlayerCardsContainer.HasCard(CardSelectObject))
            {
                ShowFoodContributionToolTip();
                return;
            }
            // A card marked for discard skips the container's hover effect but still sets the
            // hover flag that CanSelect needs.
            if (!CardSelectObject.isSelectedForDiscard)
            {
                localPlayerCardsContainer.CardHoveredOver(CardSelectObject);
            }
            CardSelectObject.IsBeingHovered = true;
        }

        public override void OnHoverOut()
        {
            if (!CardSelectObject.CanBeHovered)
            {
                return;
            }
            CardContainer localPlayerCardsContainer = EvoManager.Instance.PlaySpaceController.GetLocalPlayerCardContainer();
            if (!localPlayerCardsContainer.HasCard(CardSelectObject))
            {
                HideFoodContributionToolTip();
                return;
            }
            // Glow goes back to Available only for an undiscarded card with data in an enabled
            // container; a discard-marked card or one with no card data has its glow cleared.
            if (!CardSelectObject.isSelectedForDiscard && CardSelectObject.card != null)
            {
                localPlayerCardsContainer.CardHoveredOut(CardSelectObject);

                if(!localPlayerCardsContainer.IsDisabled)
                    CardSelectObject.UpdateGlowOnCard(GlowState.Available);
            }
            else
            {
                CardSelectObject.UpdateGlowOnCard(GlowState.None);
            }
            CardSelectObject.IsBeingHovered = false;
        }

        private void ShowFoodContributionToolTip()
        {
            PlaySpaceController playSpaceController = EvoManager.Instance.PlaySpaceController;
            CardContainer cardContainer = playSpaceController.GetLocalPlayerCardContainer();
            // The tooltip appears only when the local player has an entry in FoodCards and that
            // card's Index equals this card's Index.
            if(!cardContainer.HasCard(CardSelectObject) && playSpaceController.FoodCards.ContainsKey(EvoManager.Instance.LocalPlayerIndex))
            {
                Core.API.Card sourceCard = playSpaceController.FoodCards[EvoManager.Instance.LocalPlayerIndex].card;
                if (sourceCard.Index == CardSelectObject.card.Index)
                {
                    playSpaceController.UIController.SetToolTipEnabled(true);
                    // The text is the localized term, then " : ", then the card's food value.
                    playSpaceController.UIController.SetToolTipDisplayParameters(_transform.position + TOOLTIP_OFFSET, I2.Loc.LocalizationManager.GetTermTranslation(TOOLTIP_YOUR_CONTRIBUTION) + " : " + CardSelectObject.card.FoodValue.ToString(), false, false);
                }
            }
            // Set even when no tooltip was shown.
            CardSelectObject.IsBeingHovered = true;
        }

        private void HideFoodContributionToolTip()
        {
            PlaySpaceController playSpaceController = EvoManager.Instance.PlaySpaceController;
            // The shared tooltip is hidden only for the matching food card, so hovering out of any
            // other non-hand card leaves it alone.
            if (playSpaceController.FoodCards.ContainsKey(EvoManager.Instance.LocalPlayerIndex))
            {
                Core.API.Card sourceCard = playSpaceController.FoodCards[EvoManager.Instance.LocalPlayerIndex].card;
                if (sourceCard.Index == CardSelectObject.card.Index)
                {
                    playSpaceController.UIController.SetToolTipEnabled(false);
                }
            }
            CardSelectObject.IsBeingHovered = false;
        }

        public override bool CanSelect(Vector3 worldPosition)
        {
            if (CardSelectObject.IsBeingHovered)
            {
                // Requires a prior hover, the card in the local hand, an enabled container, and no
                // mouse-up reported by the end-turn button.
                return EvoManager.Instance.PlaySpaceController.GetLocalPlayerCardContainer().HasCard(CardSelectObject) && !EvoManager.Instance.PlaySpaceController.GetLocalPlayerCardContainer().IsDisabled && !EvoManager.Instance.PlaySpaceController.WorldSpaceUI.EndTurnButton.ReceivedMouseUp();
            }
            return false;
        }

        public override Draggable OnSelect(Vector3 inputPosition, bool allowDrag)
        {
            PlaySpaceController playSpace = EvoManager.Instance.PlaySpaceController;

            // Convert the position from the mouse space to the world space
            Vector3 hitPoint = Camera.main.ScreenToWorldPoint(new Vector3(inputPosition.x, inputPosition.y, -Camera.main.transform.localPosition.z - 2));

            // The depth given to ScreenToWorldPoint is the camera's negated local z minus 2. The
            // container receives the resulting world point as the grab point.
            playSpace.GetLocalPlayerCardContainer().CardSelected(CardSelectObject, hitPoint);
            playSpace.OnCardSelected(CardSelectObject);

            //This should only be in effect for Mobile
            if(!allowDrag && PlatformManager.Instance.SingleClickFoodCard)
            {
                // In the food-card or feeding phase, with drag not allowed, the card is dropped
                // straight on the discard droppable and null is returned, so no drag begins.
                if (EvoManager.Instance.EvoAPI.ActivePhase == Phase.FOOD_CARD || EvoManager.Instance.EvoAPI.ActivePhase == Phase.FEEDING)
                {
                    playSpace.UIController.DiscardDroppable.OnDrop(this, CardDragObject);
                    return null;
                }
            }

            if (EvoManager.Instance.EvoAPI.ActivePhase == Phase.FEEDING)
            {
                // The watering hole glows as available during feeding; the second argument is true
                // only when the discard droppable is in OmnivoreIntelligence mode.
                playSpace.WateringHole.UpdateGlow(GlowState.Available, playSpace.UIController.DiscardDroppable.DiscardType == DiscardObjectType.OmnivoreIntelligence);
            }

            return CardDragObject;
        }

        private Draggable OnSelectCard(PlaySpaceController playSpace)
        {
            return CardDragObject;
        }

        /// <summary>
        /// Reverses the selection in the container and the controller, and clears the watering-hole
        /// glow that OnSelect set for omnivore intelligence. It tells the discard droppable that
        /// the card was removed on every call.
        /// </summary>
        public override void OnDeselect()
        {
            PlaySpaceController playSpace = EvoManager.Instance.PlaySpaceController;
            playSpace.GetLocalPlayerCardContainer().CardDeselected(CardSelectObject);
            playSpace.OnCardDeslectedOrDropped(CardSelectObject);
            if(EvoManager.Instance.EvoAPI.ActivePhase == Phase.FEEDING && playSpace.UIController.DiscardDroppable.DiscardType == DiscardObjectType.OmnivoreIntelligence)
            {
                playSpace.WateringHole.UpdateGlow(GlowState.None, true);
            }
            playSpace.UIController.DiscardDroppable.OnCardRemoval(CardDragObject);
        }
    }
}
