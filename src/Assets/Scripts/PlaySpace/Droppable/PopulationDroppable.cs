/*
 * Drop target on a species' population gem: a card dropped here during trait play, on the local
 * player's turn, raises that species' population through EvoAPI.AddPopulation. The species comes
 * from the parent PSSpecies found in Start. Hover and drop are limited to badges in the local
 * player's container.
 */
using Core;
using Core.API;
using I2.Loc;
using UnityEngine;

namespace Evo.PlaySpace
{
    public class PopulationDroppable : Droppable
    {
        private PSSpecies _species;
        private const string TOOLTIP_INCREASE_POPULATION = "Tooltip_IncreasePopulation";

        void Start()
        {
            DropType = DroppableType.Population;
            // Searches this object and its parents; every later method reads _species, so this
            // component must sit under a PSSpecies.
            _species = GetComponentInParent<PSSpecies>();
        }

        public override void OnHoverOver(Selectable selectObject, Draggable dragObject)
        {
            PlaySpaceUI controller = EvoManager.Instance.PlaySpaceController.UIController;
            BadgeContainer container = EvoManager.Instance.PlaySpaceController.GetLocalPlayerBadgeContainer();
            // The tooltip and glow appear only when a drop would be accepted and the badge belongs
            // to the local player.
            if (EvoManager.Instance.EvoAPI.ActivePhase != Phase.TRAIT_PLAY ||
                !container.HasBadge(_species) ||
                !CanDrop(selectObject, dragObject))
            {
                return;
            }
            controller.SetToolTipEnabled(true);
            controller.SetToolTipDisplayParameters(_species.PopulationGem.position, TOOLTIP_INCREASE_POPULATION, true);
            _species.UpdateGlowOnPopulation(GlowState.Selected);
        }

        public override void OnHoverOut()
        {
            _species.UpdateGlowOnPopulation(GlowState.Available);
            EvoManager.Instance.PlaySpaceController.UIController.SetToolTipEnabled(false);
        }

        public override bool CanDrop(Selectable selectObject, Draggable dragObject)
        {
            CardSelectable cardSelect = selectObject as CardSelectable;
            Draggable cardDrag;
            BadgeContainer container = EvoManager.Instance.PlaySpaceController.GetLocalPlayerBadgeContainer();
            cardDrag = dragObject as CardDraggable;
            // Drags that are not cards are refused.
            if (cardSelect == null || cardDrag == null)
            {
                return false;
            }
            IPlayer player = EvoManager.Instance.EvoAPI.GetLocalPlayer();

            // Population must stay below the limit; for example, with MaximumPopulation 6, a
            // species at 5 accepts a card and one at 6 does not.
            return EvoManager.Instance.EvoAPI.ActivePhase == Phase.TRAIT_PLAY &&
                EvoManager.Instance.EvoAPI.CanTakeTurn(player) &&
                container.HasBadge(_species) &&
                _species.GetTotalPopulation() < EvoManager.Instance.EvoAPI.MaximumPopulation;
        }

        public override void OnDrop(Selectable selectObject, Draggable dragObject)
        {
            PlaySpaceController controller = EvoManager.Instance.PlaySpaceController;
            CardDraggable dragCard = dragObject as CardDraggable;
            Card card = dragCard.CardDragObject.card;
            IPlayer player = EvoManager.Instance.EvoAPI.GetLocalPlayer();

            // The UI is cleared and the glow set to Action before the population request is sent.
            controller.OnCardDeslectedOrDropped(dragCard.CardDragObject);
            controller.UIController.SetToolTipEnabled(false);
            _species.UpdateGlowOnPopulation(GlowState.Action);
            EvoManager.Instance.EvoAPI.AddPopulation(player, _species.Species, card);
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
