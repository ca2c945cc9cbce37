/*
 * Handles hover and selection on a species badge, mainly in the feeding phase. Hover gives a
 * selected glow to feedable local species and, for carnivores, shows attack highlights through
 * OnBadgeSelected; hover-out clears these and glows the local species that can feed again.
 * Selection answers a pending omnivore-intelligence choice, starts an arrow drag, or feeds
 * directly from the watering hole. The intelligence choice takes precedence over the other paths,
 * both on hover and on select.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evo.PlaySpace
{
    public class SpeciesSelectable : Selectable
    {
        [HideInInspector]
        public PSSpecies Species;

        /// <summary>
        /// Set when hover turned on the carnivore attack highlights, so that hover-out clears them
        /// even outside the feeding phase.
        /// </summary>
        private bool _isShowingCarnivoreAttackStates;
        /// <summary>
        /// Reused buffer for the player query in each intelligence check.
        /// </summary>
        private List<Core.API.ISpecies> _unfedSpecies = new List<Core.API.ISpecies>();

        void Start()
        {
            SelectType = SelectableType.Badge;
            _DragType = DraggableType.Arrow;
            Species = GetComponent<PSSpecies>();
        }

        public override void OnHoverOver()
        {
            PlaySpaceController playSpace = EvoManager.Instance.PlaySpaceController;
            Core.API.EvoApi api = EvoManager.Instance.EvoAPI;
            Core.API.ISpecies speciesData = Species.Species;
            Core.API.IPlayer localPlayer = api.GetLocalPlayer();

            if (CanSelectForIntelligence())
            {
                // With a mouse, hover only glows the badge and the choice waits for a click;
                // without a mouse, the hover itself plays the intelligence on this species.
                if (Input.mousePresent)
                {
                    Species.UpdateGlowOnBadge(GlowState.Selected, true);
                }
                else
                {
                    SelectSpeciesForOmnvioreIntelligence();
                }
                return;
            }

            // The selected glow needs all of these: feeding phase, species owned by the local
            // player that can feed and has food available, the local player's turn, both animation
            // queues empty, and no intelligence active.
            if (api.ActivePhase == Core.API.Phase.FEEDING
                && localPlayer.AllSpecies.Contains(speciesData)
                && speciesData.CanFeed()
                && speciesData.HasAvailableFood()
                && api.CanTakeTurn(localPlayer)
                && playSpace.AnimationQueue.IsEmpty()
                && playSpace.LocalPlayerAnimationQueue.IsEmpty()
                && !playSpace.IsIntelligenceActive)
            {
                Species.UpdateGlowOnBadge(GlowState.Selected, true);
            }

            // This check requires neither ownership nor the player's turn. Hovering any carnivore
            // that can feed, an opponent's included, shows its attack states during feeding,
            // unless a phase-change trigger is pending.
            if (speciesData != null && Species.CanHoverOver && speciesData.IsCarnivore() && speciesData.CanFeed()
                && api.ActivePhase == Core.API.Phase.FEEDING && !api.IsWaitingForPhaseChangeTrigger())
            {
                playSpace.OnBadgeSelected(Species, true);
                _isShowingCarnivoreAttackStates = true;
            }
        }

        public override void OnHoverOut()
        {
            PlaySpaceController playSpace = EvoManager.Instance.PlaySpaceController;
            Core.API.EvoApi api = EvoManager.Instance.EvoAPI;

            bool isFeedingPhase = api.ActivePhase == Core.API.Phase.FEEDING;
            if (isFeedingPhase || _isShowingCarnivoreAttackStates)
            {
                playSpace.OnBadgeDeSelected();
                _isShowingCarnivoreAttackStates = false;
            }

            // Feeding glow is restored on local species only when the local player could act right
            // now.
            if (isFeedingPhase && api.CanTakeTurn(api.GetLocalPlayer()) && playSpace.AnimationQueue.IsEmpty() && playSpace.LocalPlayerAnimationQueue.IsEmpty())
            {
                playSpace.GlowLocalPlayerSpeciesForFeeding();
            }
        }

        public override bool CanSelect(Vector3 inputPosition)
        {
            PlaySpaceController playSpaceController = EvoManager.Instance.PlaySpaceController;
            Core.API.EvoApi api = EvoManager.Instance.EvoAPI;
            Core.API.IPlayer localPlayer = api.GetLocalPlayer();

            // The species must be local and able to feed, in the feeding phase, on the local
            // player's turn, with empty queues and no active intelligence. It must also be a
            // carnivore, have free food, or await intelligence. Example: a herbivore with no free
            // food fails unless an intelligence choice is pending.
            return api.ActivePhase == Core.API.Phase.FEEDING
                && api.CanTakeTurn(localPlayer)
                && Species.Species.CanFeed()
                && (Species.Species.IsCarnivore() || Species.Species.HasAvailableFreeFood() || CanSelectForIntelligence())
                && (localPlayer.AllSpecies.Contains(Species.Species)
                && playSpaceController.AnimationQueue.IsEmpty()
                && playSpaceController.LocalPlayerAnimationQueue.IsEmpty())
                && !playSpaceController.IsIntelligenceActive;
        }

        private bool CanSelectForIntelligence()
        {
            return IsWaitingForOmnivoreIntelligenceSelection() && IsSpeciesAvailableForOmnivoreIntelligenceSelection();
        }

        public override Draggable OnSelect(Vector3 worldPosition, bool allowDrag)
        {
            // A pending intelligence choice uses up the click and returns null, so no drag starts.
            if(CanSelectForIntelligence())
            {
                SelectSpeciesForOmnvioreIntelligence();
                return null;
            }

            PlaySpaceController playSpaceController = EvoManager.Instance.PlaySpaceController;
            playSpaceController.OnBadgeSelected(Species);

            bool haveDrag = false;
            // Carnivores always get a red arrow drag and allowDrag is ignored. Other species get a
            // green arrow only when allowDrag is set; otherwise they report the feeding action and
            // feed from the watering hole at once.
            if (Species.Species.IsCarnivore())
            {
                //Handle Carnivore food race
                haveDrag = true;
                playSpaceController.Arrow.SetArrowColor(EvoArrow.ArrowColor.red);
            }
            else if (allowDrag)
            {
                haveDrag = true;
                playSpaceController.Arrow.SetArrowColor(EvoArrow.ArrowColor.green);
            }
            else
            {
                playSpaceController.OnLocalPlayerTookFeedingAction(false);
                EvoManager.Instance.EvoAPI.FeedFromWateringHole(Species.Species);
            }

            if (haveDrag)
            {
                ArrowDraggable arrowDraggable = playSpaceController.Arrow.GetComponent<ArrowDraggable>();
                // The arrow starts at this badge's position, and the ArrowDraggable is returned as
                // the active drag.
                arrowDraggable.OnDragStart(transform.position);
                return arrowDraggable;
            }

            return null;
        }

        private void SelectSpeciesForOmnvioreIntelligence()
        {
            DiscardDroppable discardDroppable = EvoManager.Instance.PlaySpaceController.UIController.DiscardDroppable;
            discardDroppable.PlayOmnvioreIntelligenceOnSpecies(Species.Species);
        }

        private bool IsWaitingForOmnivoreIntelligenceSelection()
        {
            DiscardDroppable discardDroppable = EvoManager.Instance.PlaySpaceController.UIController.DiscardDroppable;
            return discardDroppable.IsWaitingForSpeciesSelection;
        }

        private bool IsSpeciesAvailableForOmnivoreIntelligenceSelection()
        {
            // Cleared before the query so results from an earlier check are not counted.
            _unfedSpecies.Clear();
            EvoManager.Instance.EvoAPI.GetLocalPlayer().GetHungryOmnivoresWithAvailableIntelligenceFood(_unfedSpecies);
            return _unfedSpecies.Contains(Species.Species);
        }

        /// <summary>
        /// Clears the badge selection and glows local species for feeding again, with no phase
        /// check.
        /// </summary>
        public override void OnDeselect()
        {
            PlaySpaceController playSpaceController = EvoManager.Instance.PlaySpaceController;
            playSpaceController.OnBadgeDeSelected();
            playSpaceController.GlowLocalPlayerSpeciesForFeeding();
        }
    }
}
