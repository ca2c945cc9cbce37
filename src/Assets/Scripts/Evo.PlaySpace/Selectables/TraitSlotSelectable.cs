/*
 * Hover target for one trait slot of a species, chosen by TraitSlot, layered on the inherited
 * species badge behavior. After a fixed delay a coroutine shows one of two tooltips: a text
 * tooltip for an empty slot, or an animated card with the trait type for a filled one.
 * Intelligence also gets a delayed text description. Hidden slots show nothing and do not leave
 * the hover state. Hover-out and selection both call DisableHoverState, which hides whichever
 * tooltip is showing.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace Evo.PlaySpace
{
    public class TraitSlotSelectable : SpeciesSelectable
    {
        /// <summary>
        /// Holds the DOTween sequence that shows the Intelligence text. While it is non-null, no
        /// further sequence is scheduled; DisableToolTipCard clears it.
        /// </summary>
        Sequence _toolTipTextCoroutine;

        public int TraitSlot;

        private WaitForSeconds _waitForSecondsToolTip;
        [HideInInspector]
        public bool IsHoveredOn;

        /// <summary>
        /// For a species on the top side the card goes 5 units toward negative z from the slot;
        /// otherwise it goes 5 units toward positive z.
        /// </summary>
        private const float Z_OFFSET_FOR_CARD_TOOL_TIP_TOP_PLAYER = -5f;
        private const float Z_OFFSET_FOR_CARD_TOOL_TIP = 5f;
        private const float X_OFFSET_FOR_CARD_TOOL_TIP = 3f;
        private const string TOOLTIP_SPECIES_TRAIT = "Tooltip_SpeciesTrait";
        /// <summary>
        /// Species x above -2 moves the card 5 units left, x below -4 moves it 5 units right, and
        /// between these values it stays at the slot's x.
        /// </summary>
        private const float TOOL_TIP_X_RIGHT_MAX =  -2f;
        private const float TOOL_TIP_X_LEFT_MAX = -4f;
        private const float TOOL_TIP_CARD_IN_OUT_DURATION = 0.25f;

        /// <summary>
        /// The hover delay equals the card in/out animation time of 0.25 seconds.
        /// </summary>
        private float CardDisplayWaitTime = TOOL_TIP_CARD_IN_OUT_DURATION;

        void Start()
        {
            SelectType = SelectableType.TraitSlot;
            _DragType = DraggableType.Arrow;

            Species = GetComponentInParent<PSSpecies>();
            _waitForSecondsToolTip = new WaitForSeconds(CardDisplayWaitTime);
        }

        /// <summary>
        /// Base hover runs first, so badge glow and carnivore highlights appear even when the slot
        /// itself shows nothing.
        /// </summary>
        public override void OnHoverOver()
        {
            base.OnHoverOver();
            if (Species.CanHoverOver && Species.Species != null)
            {
                Core.API.Card trait = Species.Species.Traits[TraitSlot];
                // A hidden trait gets no tooltip, and IsHoveredOn stays unset.
                if (Species.IsTraitHidden(TraitSlot))
                {
                    return;
                }

                if (!IsHoveredOn)
                {
                    IsHoveredOn = true;
                    // A null trait in this slot selects the empty-slot text tooltip.
                    StartCoroutine(OnShowToolTipCard(trait == null));
                }
            }
        }

        public override void OnHoverOut()
        {
            // Base hover-out (badge deselect and feeding glow) runs only when this slot was
            // hovered and its state was actually cleared.
            if (IsHoveredOn && DisableHoverState())
            {
                base.OnHoverOut();
            }
        }

        private bool DisableHoverState()
        {
            if (Species.Species != null)
            {
                Core.API.Card trait = Species.Species.Traits[TraitSlot];
                // For a hidden slot or missing species data, the flag is left unchanged and false
                // is returned, which also skips the base hover-out.
                if (Species.IsTraitHidden(TraitSlot))
                {
                    return false;
                }

                IsHoveredOn = false;
                if (trait == null)
                {
                    EvoManager.Instance.PlaySpaceController.UIController.SetToolTipEnabled(false);
                }
                else
                {
                    DisableToolTipCard();
                }
                return true;
            }
            return false;
        }

        public override bool CanSelect(Vector3 worldPosition)
        {
            return base.CanSelect(worldPosition);
        }

        public override Draggable OnSelect(Vector3 inputPosition, bool allowDrag)
        {
            DisableHoverState();

            return base.OnSelect(inputPosition, allowDrag);
        }

        public override void OnDeselect()
        {
            base.OnDeselect();
        }

        IEnumerator OnShowToolTipCard(bool isEmptyTrait)
        {
            yield return _waitForSecondsToolTip;

            PlaySpaceUI playSpaceUI =  EvoManager.Instance.PlaySpaceController.UIController;
            if (IsHoveredOn)
            {
                if(isEmptyTrait)
                {
                    // OverrideDisableToolTip blocks the empty-slot tooltip once. The first blocked
                    // hover sets the hovered-out flag; the next hover clears the flag and shows
                    // the tooltip.
                    if (!playSpaceUI.OverrideDisableToolTip || playSpaceUI.OverrideDisableToolTipHoveredOutOnce)
                    {
                        playSpaceUI.OverrideDisableToolTipHoveredOutOnce = false;
                        playSpaceUI.SetToolTipEnabled(true);
                        playSpaceUI.SetToolTipDisplayParameters(Species.Traits[TraitSlot].transform.position, TOOLTIP_SPECIES_TRAIT, true);
                    }
                    else
                    {
                        playSpaceUI.OverrideDisableToolTipHoveredOutOnce = true;
                    }
                }
                else
                {
                    // Showing a trait card clears the override and hides any text tooltip before
                    // the card appears.
                    playSpaceUI.OverrideDisableToolTip = false;
                    playSpaceUI.SetToolTipEnabled(false);
                    EnableToolTipCard(Species.Traits[TraitSlot].TraitType);
                }
            }
        }

        private void EnableToolTipCard(string cardType)
        {
            if(cardType == "Hidden")
            {
                return;
            }

            Sequence planComplete = DOTween.Sequence();
            ToolTipCard toolTipCard =  EvoManager.Instance.PlaySpaceController.WorldSpaceUI.ToolTipCard;
            toolTipCard.gameObject.SetActive(true);

            // Positive z marks a species on the top side. Example: slot z 3 puts the card at -2,
            // and slot z -3 puts it at 2.
            bool isNearTopPlayer = Species.transform.position.z > 0f;
            float zOffSet = isNearTopPlayer ? transform.position.z + Z_OFFSET_FOR_CARD_TOOL_TIP_TOP_PLAYER : transform.position.z + Z_OFFSET_FOR_CARD_TOOL_TIP;
            // The card keeps its current y; only x and z change.
            toolTipCard.gameObject.transform.position = (new Vector3(GetXValue(transform.position), toolTipCard.gameObject.transform.position.y, zOffSet));
            toolTipCard.CardView.SetCardType(cardType);
            toolTipCard.CardView.SetFoodValueEnabled(false);
            toolTipCard.PlayToolTipAnimation(true);

            // For Intelligence, the description appears after the card's in-animation, 2 units to
            // the right of the slot.
            if (cardType == "Intelligence" && _toolTipTextCoroutine == null)
            {
                _toolTipTextCoroutine = ShowTextDescription();
            }
        }

        private Sequence ShowTextDescription()
        {
            Sequence showTextDescription = DOTween.Sequence();
            showTextDescription.AppendInterval(TOOL_TIP_CARD_IN_OUT_DURATION);
            showTextDescription.AppendCallback(() =>
            {
                EvoManager.Instance.PlaySpaceController.UIController.SetToolTipDisplayParameters(transform.position + new Vector3(2f, 0f, 0f), "Tooltip_Intelligence", true);
            });

            showTextDescription.AppendCallback(() => {
                EvoManager.Instance.PlaySpaceController.UIController.SetToolTipEnabled(true);
            });

            return showTextDescription;
        }

        private float GetXValue(Vector3 position)
        {
            int sign = -1;
            // Example: species x -1 gives slot x minus 5, x -6 gives slot x plus 5, and x -3
            // leaves slot x unchanged.
            bool isTopToolTip = Species.transform.position.x > TOOL_TIP_X_RIGHT_MAX;
            bool isPastMaxLeft = Species.transform.position.x < TOOL_TIP_X_LEFT_MAX;
            if (isPastMaxLeft)
            {
                sign = 1;
            }
            
            if (isPastMaxLeft || isTopToolTip)
            {
                return transform.position.x + sign * 5f;
            }
            return transform.position.x;
        }

        /// <summary>
        /// Returns Bottom when no player owns the species; otherwise returns the position of that
        /// player's badge container, looked up by player number.
        /// </summary>
        private PlayerPosInPlaySpace BadgeContainerPosition()
        {
            Core.API.IPlayer player = EvoManager.Instance.EvoAPI.GetPlayerWithSpecies(Species.Species);
            if (player == null)
            {
                return PlayerPosInPlaySpace.Bottom;
            }

            return EvoManager.Instance.PlaySpaceController.BadgeContainers[player.PlayerNum].PlayerPosInPlaySpace;
        }

        private void DisableToolTipCard()
        {
            Sequence disableToolTip = DOTween.Sequence();

            ToolTipCard toolTipCard = EvoManager.Instance.PlaySpaceController.WorldSpaceUI.ToolTipCard;

            // The out-animation starts now, and the card object is deactivated 0.25 seconds later.
            toolTipCard.PlayToolTipAnimation(false);

            disableToolTip.AppendInterval(TOOL_TIP_CARD_IN_OUT_DURATION);
            disableToolTip.AppendCallback(()=> {
                toolTipCard.gameObject.SetActive(false);
            });

            // Hides the Intelligence text only if it was scheduled, and clears the handle so the
            // next hover can schedule it again.
            if(_toolTipTextCoroutine != null)
            {
                EvoManager.Instance.PlaySpaceController.UIController.SetToolTipEnabled(false);
                _toolTipTextCoroutine = null;
            }            
        }
    }
}
