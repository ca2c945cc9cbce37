/*
 * Drop target on a new-species marker: a card dropped here during trait play, on the local
 * player's turn, founds a new species at this marker's position. Hovering shows a tooltip and a
 * selected glow, and the drop passes the card to EvoAPI.AddSpecies.
 */
using Core;
using Core.API;
using I2.Loc;
using UnityEngine;

namespace Evo.PlaySpace
{
    public class NewSpeciesDroppable : Droppable
    {
        /// <summary>
        /// Slot the new species is added at; its int value also indexes the badge container's
        /// NewSpeciesButtons to place the tooltip.
        /// </summary>
        public SpeciesPosition position;
        public NewSpeciesGlow Glow;
        private const string TOOLTIP_ADD_NEW_SPECIES = "Tooltip_AddNewSpecies";

        private void Start()
        {
            DropType = DroppableType.NewSpeciesMarker;
        }

        public override void OnHoverOver(Selectable selectObject, Draggable dragObject)
        {
            PlaySpaceController controller = EvoManager.Instance.PlaySpaceController;

            BadgeContainer container = controller.GetLocalPlayerBadgeContainer();
            controller.UIController.SetToolTipEnabled(true);
            controller.UIController.SetToolTipDisplayParameters(container.NewSpeciesButtons[(int)position].position, TOOLTIP_ADD_NEW_SPECIES, true);
            Glow.UpdateGlow(GlowState.Selected);
        }

        public override void OnHoverOut()
        {
            // On hover out the glow returns to Available rather than None, so the marker stays
            // highlighted as a target.
            EvoManager.Instance.PlaySpaceController.UIController.SetToolTipEnabled(false);
            Glow.UpdateGlow(GlowState.Available);
        }

        public override bool CanDrop(Selectable selectObject, Draggable dragObject)
        {
            CardSelectable cardSelect = selectObject as CardSelectable;
            CardDraggable cardDrag = dragObject as CardDraggable;
            // Only a card drag can found a species.
            if (cardSelect == null || cardDrag == null)
            {
                return false;
            }

            IPlayer player = EvoManager.Instance.EvoAPI.GetLocalPlayer();
            return EvoManager.Instance.EvoAPI.ActivePhase == Phase.TRAIT_PLAY &&
                EvoManager.Instance.EvoAPI.CanTakeTurn(player);
        }

        public override void OnDrop(Selectable selectObject, Draggable dragObject)
        {
            PlaySpaceController controller = EvoManager.Instance.PlaySpaceController;
            CardDraggable dragCard = dragObject as CardDraggable;
            Card card = dragCard.CardDragObject.card;
            IPlayer player = EvoManager.Instance.EvoAPI.GetLocalPlayer();

            BadgeContainer container = EvoManager.Instance.PlaySpaceController.GetLocalPlayerBadgeContainer();

            controller.OnCardDeslectedOrDropped(dragCard.CardDragObject);
            // Hides the marker buttons when this drop fills the last slot; for example, with
            // MaxSpeciesPerPlayer 5 and four badges, the new species reaches the limit.
            if (container.Count == EvoManager.Instance.EvoAPI.MaxSpeciesPerPlayer - 1)
            {
                container.SetNewSpeciesButtonsActive(false);
            }
            Glow.UpdateGlow(GlowState.Action);
            controller.UIController.SetToolTipEnabled(false);
            // The species is requested only after the local UI has been updated.
            EvoManager.Instance.EvoAPI.AddSpecies(player, position, card);
        }

        /// <summary>
        /// Casts the draggable to CardDraggable and returns its card; the selectable is not read.
        /// </summary>
        private Card GetDiscardedCard(Selectable selectable, Draggable draggable)
        {
            Card card;
            CardDraggable cardDraggable = draggable as CardDraggable;
            card = cardDraggable.CardDragObject.card;
            return card;
        }
    }
}
