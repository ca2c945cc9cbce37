/*
 * Drop target for one numbered trait slot on a species in the play space. At Start it finds its
 * PSSpecies on this object or a parent and marks itself as a trait target. All four overrides act
 * only during the TRAIT_PLAY phase and on species the local player's badge container holds a badge
 * for; dropping a card asks the game API to add or replace the trait in this slot. A card whose
 * trait the species already has in another slot is turned back: hover shows a warning and drop
 * deselects it.
 */
namespace Evo.PlaySpace
{
    using Core.API;
    using UnityEngine;

    public class TraitDroppable : Droppable
    {
        public int TraitSlot;

        private PSSpecies species;

        private const string TOOLTIP_ADD_TRAIT         = "Tooltip_AddTrait";
        private const string TOOLTIP_REPLACE_TRAIT     = "Tooltip_ReplaceTrait";
        private const string TOOLTIP_ALREADY_HAS_TRAIT = "Tooltip_HasTrait";


        //-------------------------------------------------------------------------
        private void Start()
        {
            this.DropType = DroppableType.Trait;
            // GetComponentInParent also searches this object; the field is null until Start runs,
            // and every override dereferences it.
            this.species  = this.GetComponentInParent<PSSpecies>();
        }


        //-------------------------------------------------------------------------
        public override void OnHoverOver(Selectable selectObject, Draggable dragObject)
        {
            PlaySpaceController playSpaceController = EvoManager.Instance.PlaySpaceController;
            BadgeContainer badgeContainer = playSpaceController.GetLocalPlayerBadgeContainer();

            // Outside trait play, or for another player's species, hovering shows no glow and no
            // tooltip.
            if (EvoManager.Instance.EvoAPI.ActivePhase != Phase.TRAIT_PLAY || ! badgeContainer.HasBadge(this.species))
            {
                return;
            }

            // This is a hard cast, so a selectable that is not a CardSelectable throws
            // InvalidCastException here.
            CardSelectable cardSelectable = (CardSelectable) selectObject;

            // If the species already has this trait, only warn when it sits in another slot
            if (this.species.HasTrait(cardSelectable.CardSelectObject.card.CardType))
            {
                // Only a duplicate in another slot gets the warning; a card already in this very
                // slot returns with no glow and no tooltip.
                if (this.species.GetTraitSlot(cardSelectable.CardSelectObject.card.CardType) != this.TraitSlot)
                {
                    playSpaceController.UIController.SetToolTipEnabled(true);
                    playSpaceController.UIController.SetToolTipDisplayParameters(
                        this.transform.position,
                        TOOLTIP_ALREADY_HAS_TRAIT,
                        true,
                        false);
                    playSpaceController.UIController.OverrideDisableToolTip = true;
                }

                return;
            }

            this.species.UpdateGlowOnTrait(GlowState.Selected, this.TraitSlot, string.Empty);

            // Add or replace trait tooltip
            bool isTraitEmpty = !this.species.IsTraitEmpty(this.TraitSlot);
            // isTraitEmpty holds the negation of IsTraitEmpty, so it is true when the slot is
            // occupied and picks the replace term; an empty slot picks the add term.
            playSpaceController.UIController.SetToolTipEnabled(true);
            playSpaceController.UIController.SetToolTipDisplayParameters(
                this.transform.position,
                isTraitEmpty ? TOOLTIP_REPLACE_TRAIT : TOOLTIP_ADD_TRAIT,
                true,
                false);
        }


        //-------------------------------------------------------------------------
        public override void OnHoverOut()
        {
            // Runs unconditionally, so the glow returns to Available even when the hover was
            // ignored because of phase or badge.
            this.species.UpdateGlowOnTrait(GlowState.Available, this.TraitSlot, string.Empty);
            EvoManager.Instance.PlaySpaceController.UIController.SetToolTipEnabled(false);
        }


        //-------------------------------------------------------------------------
        public override bool CanDrop(Selectable selectObject, Draggable dragObject)
        {
            CardSelectable   cardSelectable = selectObject as CardSelectable;
            // Declared as Draggable but cast with as, so it is null when the drag object is not a
            // CardDraggable.
            Draggable        cardDraggable  = dragObject as CardDraggable;
            BadgeContainer   badgeContainer = EvoManager.Instance.PlaySpaceController.GetLocalPlayerBadgeContainer();

            if (cardSelectable == null || cardDraggable == null)
            {
                return false;
            }

            // CanDrop does not look at duplicate traits; OnDrop turns a duplicate from another
            // slot away itself.
            return EvoManager.Instance.EvoAPI.ActivePhase == Phase.TRAIT_PLAY && badgeContainer.HasBadge(this.species);
        }


        //-------------------------------------------------------------------------
        public override void OnDrop(Selectable selectObject, Draggable dragObject)
        {
            EvoApi              evoApi                  = EvoManager.Instance.EvoAPI;
            PlaySpaceController playSpaceController     = EvoManager.Instance.PlaySpaceController;
            CardDraggable       cardDraggable           = dragObject as CardDraggable;
            Card                card                    = cardDraggable.CardDragObject.card;
            IPlayer             localPlayer             = EvoManager.Instance.EvoAPI.GetLocalPlayer();

            // Deselect the card we are dropping if we already have this trait
            if (this.species.HasTrait(card.CardType))
            {
                // If this species has the card already in a different slot, allow it to deselect and return to slot
                int cardTraitSlot = this.species.GetTraitSlot(card.CardType);
                // A card whose trait already sits in this same slot falls through and is added or
                // replaced here again.
                if (cardTraitSlot != this.TraitSlot)
                {
                    // The card is deselected and no API call is made.
                    selectObject.OnDeselect();
                    return;
                }
            }

            // Releases the dragged card and hides the tooltip before the glow is set to Action
            // with the card's type.
            playSpaceController.OnCardDeslectedOrDropped(cardDraggable.CardDragObject);
            playSpaceController.UIController.SetToolTipEnabled(false);
            this.species.UpdateGlowOnTrait(GlowState.Action, this.TraitSlot, card.CardType);

            // If there is not a trait present, or if we have already added a trait to this slot once
            bool canAdd = this.species.IsTraitEmpty(this.TraitSlot) ||
                          evoApi.HasAddedTraitOnceAlready(localPlayer, this.species.Species, this.TraitSlot);
            // Adds when the slot is empty or the API reports a trait was already added to this
            // slot once; only an occupied slot with no earlier add goes to ReplaceTrait.
            if (canAdd)
            {
                evoApi.AddTrait(localPlayer, this.species.Species, card, this.TraitSlot, false, false, false, false);
            }
            else
            {
                evoApi.ReplaceTrait(localPlayer, this.species.Species, card, this.TraitSlot, false);
            }
        }


        //-------------------------------------------------------------------------
        private Card GetDiscardedCard(Selectable selectable, Draggable draggable)
        {
            CardDraggable       cardDraggable       = draggable as CardDraggable;
            // An as cast followed by member access, so a draggable that is not a CardDraggable
            // throws NullReferenceException here.
            Card                discardedCard       = cardDraggable.CardDragObject.card;

            return discardedCard;
        }
    }
}
