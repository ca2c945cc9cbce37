/*
 * Drop target on a species badge, used for carnivore attacks in the feeding phase. An arrow
 * dragged from a selected carnivore badge onto this badge asks EvoAPI.GetAttackInfo whether this
 * species can be attacked. A free attack feeds the carnivore at once, an attack that needs
 * discards hands off to DiscardDroppable, and a defended target shows a tooltip naming its
 * defence. OnHoverOver caches the attack info and horns flag that OnHoverOut and OnDrop read
 * later, so a hover must come before those calls.
 */
using Core;
using Core.API;
using I2.Loc;
using UnityEngine;

namespace Evo.PlaySpace
{
    public class SpeciesDroppable : Droppable, IBadgeDroppableTraits
    {
        private PSSpecies _species;
        /// <summary>
        /// Cached by OnHoverOver and read by OnHoverOut and OnDrop.
        /// </summary>
        private AttackInfo _attackInfo;
        /// <summary>
        /// Set from whether this badge's species has the Horns trait.
        /// </summary>
        private bool _preyHasHorns;
        private const string Tooltip_Defended_Species = "Tooltip_Defended_Species";
        private const string DISCARD_AND_TERM = "Discard_And";
        private const string TOOLTIP_BODYSIZE = "Tooltip_BodySize";

        void Start()
        {
            DropType = DroppableType.Bodysize;
            _species = GetComponent<PSSpecies>();
        }

        public override void OnHoverOver(Selectable selectObject, Draggable dragObject)
        {
            if (selectObject is SpeciesSelectable)
            {
                SpeciesSelectable selectable = selectObject as SpeciesSelectable;
                PSSpecies preyBadge = selectable.Species;
                ISpecies preySpecies = preyBadge.Species;
                ArrowDraggable draggable = dragObject as ArrowDraggable;
                EvoArrow arrow = draggable.ArrowObject;

                // Only a carnivore selection starts an attack; any other selection leaves the
                // cached values unchanged.
                if (preySpecies.IsCarnivore())
                {
                    ISpecies attackerSpecies = _species.Species;
                    AttackInfo attackInfo = EvoManager.Instance.EvoAPI.GetAttackInfo(attackerSpecies, preySpecies);
                    _attackInfo = attackInfo;
                    _preyHasHorns = attackerSpecies.HasTrait("Horns");
                    // An attack score of -1 means the target is defended: there is no marker or
                    // glow, only a tooltip giving the reason.
                    if (_attackInfo.AttackScore != -1)
                    {
                        if (!arrow.targetMarker.gameObject.activeSelf)
                        {
                            arrow.EnableTargetMarker();
                        }
                        _species.UpdateGlowOnBadge(GlowState.Selected);
                    }
                    else
                    {
                        EvoManager.Instance.PlaySpaceController.UIController.SetToolTipEnabled(true);
                        EvoManager.Instance.PlaySpaceController.UIController.SetToolTipDisplayParameters(_species.transform.position, GetTextForToolTip(attackInfo));
                    }
                }
            }
        }

        public override void OnHoverOut()
        {
            EvoManager.Instance.PlaySpaceController.UIController.SetToolTipEnabled(false);
            // The glow is restored only during feeding, when the attack is possible without a
            // horns discard; the last argument is true when this species lacks horns and the
            // attack score is 0.
            bool canDefend = _attackInfo.AttackScore != -1 && !_attackInfo.CanDiscardForHorns;
            if (EvoManager.Instance.EvoAPI.ActivePhase == Phase.FEEDING && canDefend)
            {
                _species.UpdateGlowOnBadge(GlowState.Available, false, !_preyHasHorns && _attackInfo.AttackScore == 0);
            }
        }

        public override bool CanDrop(Selectable selectObject, Draggable dragObject)
        {
            if (selectObject is SpeciesSelectable)
            {
                ArrowDraggable draggable = dragObject as ArrowDraggable;
                SpeciesSelectable selectable = selectObject as SpeciesSelectable;
                if (draggable == null || selectable == null)
                {
                    return false;
                }

                PSSpecies preyBadge = selectable.Species;
                IPlayer player = EvoManager.Instance.EvoAPI.GetLocalPlayer();

                if (EvoManager.Instance.EvoAPI.ActivePhase == Phase.FEEDING &&
                    EvoManager.Instance.EvoAPI.CanTakeTurn(player) &&
                    preyBadge.Species.IsCarnivore())
                {
                    return true;
                }
                return false;
            }
            // Drags from non-species selections, such as cards, are accepted so that OnDrop can
            // return them to the hand.
            return true;
        }

        public override void OnDrop(Selectable selectObject, Draggable dragObject)
        {
            if (selectObject is SpeciesSelectable)
            {
                PlaySpaceController controller = EvoManager.Instance.PlaySpaceController;
                SpeciesSelectable selectable = selectObject as SpeciesSelectable;
                PSSpecies preyBadge = selectable.Species;
                ISpecies preySpecies = preyBadge.Species;
                ISpecies attackerSpecies = _species.Species;
                AttackInfo attackInfo = EvoManager.Instance.EvoAPI.GetAttackInfo(attackerSpecies, preySpecies);
                // Discards are needed when the score is above 0 or horns allow one, so
                // DiscardDroppable takes over; a score of 0 without horns feeds at once; -1 does
                // nothing.
                if (attackInfo.AttackScore > 0 || attackInfo.CanDiscardForHorns)
                {
                    controller.IntelligenceMonkey.Animate(controller.IntelligenceMonkey.ActionState);
                    // The setup stores preyBadge as AttackerSpeciesForIntelligence and this badge
                    // as PreyBadgeForIntelligence, so its later FeedCarnivore call gets this
                    // badge's species first, as the direct call below does.
                    controller.UIController.DiscardDroppable.SetupMultipleCardDropForCarnivoreIntelligence(attackInfo, preyBadge, _species);
                }
                else if (!attackInfo.CanDiscardForHorns && attackInfo.AttackScore > -1)
                {
                    controller.OnLocalPlayerTookFeedingAction();
                    EvoManager.Instance.EvoAPI.FeedCarnivore(attackerSpecies, preySpecies);
                }
                // Cleanup uses the info cached at hover, not the fresh result. A target that was
                // not defended at hover clears the selection and glows; otherwise the hover
                // tooltip, the selection and the arrow marker are reset.
                if (_attackInfo.AttackScore != -1)
                {
                    controller.OnBadgeDeSelected();
                    controller.DisableGlowOnLocalPlayerSpecies();
                    _species.UpdateGlowOnBadge(GlowState.None, true);
                }
                else
                {
                    OnHoverOut();
                    selectable.OnDeselect();
                    ResetTargetsHovers();
                }
            }
            else
            if (selectObject is CardSelectable)
            {
                CardSelectable card = (CardSelectable)selectObject;
                PlaySpaceController controller = EvoManager.Instance.PlaySpaceController;
                // A card dropped on a badge is deselected back into the local player's hand.
                controller.CardContainers[EvoManager.Instance.LocalPlayerIndex].CardDeselected(card.CardSelectObject, true);
            }
        }

        private void ResetTargetsHovers()
        {
            // Hides the arrow's target marker only when it is showing.
            if (EvoManager.Instance.PlaySpaceController.Arrow.targetMarker.gameObject.activeSelf)
            {
                EvoManager.Instance.PlaySpaceController.Arrow.DisableTargetMarker();
            }
        }

        public override bool Equals(object o)
        {
            // Two badge droppables are equal when they are attached to the same PSSpecies,
            // compared with ==; any other object is unequal.
            if (o is IBadgeDroppableTraits)
            {
                IBadgeDroppableTraits other = (IBadgeDroppableTraits)o;
                if (other.GetAttachedBadge() == this.GetAttachedBadge())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public PSSpecies GetAttachedBadge()
        {
            return _species;
        }

        private string GetTextForToolTip(AttackInfo attackInfo)
        {
            string text = LocalizationManager.GetTermTranslation(Tooltip_Defended_Species);
            // Body size is given as the only reason when it applies; otherwise the defensive
            // traits are listed, so traits A and B give "<defended> <A name> <and> <B name>" in
            // the player's language.
            if (attackInfo.IsDefendedByBodySize)
            {
                text += " " + LocalizationManager.GetTermTranslation(TOOLTIP_BODYSIZE);
            }
            else if (attackInfo.ActiveDefensiveTraits.Count > 0)
            {
                for (int i = 0; i < attackInfo.ActiveDefensiveTraits.Count; i++)
                {
                    string seperation = (i > 0) ? " " + LocalizationManager.GetTermTranslation(DISCARD_AND_TERM) + " " : " ";
                    text += seperation + GetTermForCard(attackInfo.ActiveDefensiveTraits[i]);
                }
            }
            return text;
        }
        private string GetTermForCard(string cardType)
        {
            return LocalizationManager.GetTermTranslation("Card_" + cardType + "_Name");
        }
    }
}
