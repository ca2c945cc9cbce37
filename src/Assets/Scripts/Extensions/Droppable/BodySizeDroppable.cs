/*
 * Drop target that lets the local player play a dragged card onto one of their species to raise
 * its body size. Hovering runs the phase and badge checks and then CanDrop before it shows a
 * tooltip at the species' body-size gem and highlights that gem. Hovering out hides the tooltip
 * and sets the glow back to Available. OnDrop expects a card drag that has already passed CanDrop:
 * it releases the card in the play-space controller, hides the tooltip, sets the glow to Action
 * and asks the game API to add body size.
 */
using Core.API;
using Evo.PlaySpace;
using UnityEngine;

namespace Evo.PlaySpace
{
    public class BodySizeDroppable : Droppable
    {
        private PSSpecies _species;

        private const string TOOLTIP_INCREASE_BODYSIZE = "Tooltip_IncreaseBodySize";

        private void Start()
        {
            DropType = DroppableType.Bodysize;
            // The species is found once on the parent chain, and every hover, check and drop below
            // works on it.
            _species = GetComponentInParent<PSSpecies>();
        }

        public override void OnHoverOver(Selectable selectObject, Draggable dragObject)
        {
            var ui = EvoManager.Instance.PlaySpaceController.UIController;

            // Check if local player has species to add body size
            var badgeContainer = EvoManager.Instance.PlaySpaceController.GetLocalPlayerBadgeContainer();
            // If any check fails, the tooltip and glow stay as they are, so hovering a species the
            // player can't grow shows no feedback.
            if (EvoManager.Instance.EvoAPI.ActivePhase != Phase.TRAIT_PLAY || 
                !badgeContainer.HasBadge(_species) ||
                !CanDrop(selectObject, dragObject))
            {
                return;
            }
            
            ui.SetToolTipEnabled(true);
            var toolTipPos = _species.BodySizeGem.position;
            ui.SetToolTipDisplayParameters(toolTipPos, TOOLTIP_INCREASE_BODYSIZE, true);
            _species.UpdateGlowOnBodySize(GlowState.Selected);
        }

        public override void OnHoverOut()
        {
            EvoManager.Instance.PlaySpaceController.UIController.SetToolTipEnabled(false);
            _species.UpdateGlowOnBodySize(GlowState.Available);
        }

        /// <summary>
        /// True only for a card dragged from the card UI, during trait play, on the local player's
        /// turn, onto a species they hold a badge for, while its total body size is below the API
        /// maximum; if that maximum were 6, a species at 5 accepts and one at 6 refuses.
        /// </summary>
        public override bool CanDrop(Selectable selectObject, Draggable dragObject)
        {
            // Arrow drags and any other non-card sources fail these casts and are refused here.
            var cardUIOrigin = selectObject as CardSelectable;
            var draggableOrigin = dragObject as CardDraggable;

            if (cardUIOrigin == null || draggableOrigin == null)
                return false;

            var player = EvoManager.Instance.EvoAPI.GetLocalPlayer();

            // Check if local player can take a turn, has species to add body size and the species is below the maximum body size
            var badgeContainer = EvoManager.Instance.PlaySpaceController.GetLocalPlayerBadgeContainer();
            return (EvoManager.Instance.EvoAPI.ActivePhase == Phase.TRAIT_PLAY &&
                EvoManager.Instance.EvoAPI.CanTakeTurn(player) &&
                badgeContainer.HasBadge(_species) &&
                (_species.GetTotalBodySize() < EvoManager.Instance.EvoAPI.MaximumBodySize));
        }

        public override void OnDrop(Selectable selectObject, Draggable dragObject)
        {
            var controller = EvoManager.Instance.PlaySpaceController;
            var cardDragObject = dragObject as CardDraggable;
            var card = cardDragObject.CardDragObject.card;

            var player = EvoManager.Instance.EvoAPI.GetLocalPlayer();

            // The UI is reset before the API call, so the card and tooltip are cleared before the
            // body size changes.
            controller.OnCardDeslectedOrDropped(cardDragObject.CardDragObject);
            controller.UIController.SetToolTipEnabled(false);
            _species.UpdateGlowOnBodySize(GlowState.Action);

            EvoManager.Instance.EvoAPI.AddBodySize(player, _species.Species, card);
        }
    }
}
