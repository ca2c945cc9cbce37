/*
 * Shows a localized tooltip with a species' body-size figures after the pointer rests on its
 * body-size element, and removes it on hover-out or selection. Start sets the selection and drag
 * types, finds the parent PSSpecies and caches the delay. OnHoverOver sets IsHoveredOn and starts
 * a coroutine that waits, checks the flag again, builds the text and hands it to the shared
 * play-space tooltip. OnHoverOut and OnSelect both clear the flag through DisableHoverState, so a
 * coroutine that wakes after either of them shows nothing.
 */
using UnityEngine;
using Evo.PlaySpace;
using Evo;
using I2.Loc;
using System.Collections;

namespace Evo.PlaySpace
{
public class BodySizeSelectable : SpeciesSelectable
{
    /// <summary>
    /// Seconds between hover start and tooltip; it is read once in Start, so changing it afterwards
    /// does not change the cached wait.
    /// </summary>
    public float DelayBeforeToolTip;

    private WaitForSeconds _waitForSecondsToolTip;
    private const string TOOLTIP_BODYSIZE = "Tooltip_BodySize";
    private const string TOOLTIP_BASE_BS = "Tooltip_BaseBS";
    private const string TOOLTIP_DEFENSE_BS = "Tooltip_DefenseBS";
    private const string TOOLTIP_ATTACK_BS = "Tooltip_AttackBS";
    [HideInInspector]
    public bool IsHoveredOn;

    private void Start ()
    {
        SelectType = SelectableType.BodySize;
        _DragType = DraggableType.Arrow;
        Species = GetComponentInParent<PSSpecies>();
        // One WaitForSeconds instance, reused by every hover coroutine.
        _waitForSecondsToolTip = new WaitForSeconds(DelayBeforeToolTip);
    }

    public override void OnHoverOver()
    {
        // When the species refuses hover, neither the tooltip coroutine nor the base hover logic
        // runs.
        if (!Species.CanHoverOver)
            return;
        // The flag keeps repeated hover-over calls from starting a second coroutine while the
        // pointer stays on the element.
        if (!IsHoveredOn)
        {
            IsHoveredOn = true;
            StartCoroutine(OnShowToolTip());
        }

        base.OnHoverOver();
    }
    public override void OnHoverOut()
    {
        // Acts only after a successful hover-over, so base.OnHoverOut is skipped when the hover
        // was never registered.
        if (IsHoveredOn)
        {
            DisableHoverState();
            base.OnHoverOut();
        }
    }
    private void DisableHoverState()
    {
        IsHoveredOn = false;
        DisableToolTip();
    }
    public override bool CanSelect(Vector3 worldPosition)
    {
        return base.CanSelect(worldPosition);
    }
    public override Draggable OnSelect(Vector3 inputPosition, bool allowDrag)
    {
        // Clearing the flag before selection stops a still-waiting coroutine from showing the
        // tooltip during the drag.
        DisableHoverState();
        return base.OnSelect(inputPosition, allowDrag);
    }
    public override void OnDeselect()
    {
        base.OnDeselect();
    }
    private IEnumerator OnShowToolTip()
    {
        yield return _waitForSecondsToolTip;
        // The pointer may have left or selected during the wait; in that case nothing is shown.
        if (IsHoveredOn)
        {
            // Example: with body size 3, population 2, face-up HardShell, PackHunting and
            // Carnivore, the text is three lines with values 3, 7 and 5. If neither extra line
            // applies, the whole text is replaced by the plain body-size term.
            bool showDefOrAtt = false;
            string toolTipText = LocalizationManager.GetTermTranslation(TOOLTIP_BASE_BS) + " : " + Species.Species.BodySize;
            if (ShowDefenseToolTip())
            {
                // The defense value is body size plus 4, so body size 3 shows 7.
                toolTipText = toolTipText + "\n" + LocalizationManager.GetTermTranslation(TOOLTIP_DEFENSE_BS) + " : " + (Species.Species.BodySize + 4);
                showDefOrAtt = true;
            }
            if (ShowAttackToolTip())
            {
                showDefOrAtt = true;
                // The attack value is body size plus population, so body size 3 with population 2
                // shows 5.
                toolTipText = toolTipText + "\n" + LocalizationManager.GetTermTranslation(TOOLTIP_ATTACK_BS) + " : " + (Species.Species.BodySize + Species.Species.Population);
            }
            if(!showDefOrAtt)
                toolTipText = LocalizationManager.GetTermTranslation(TOOLTIP_BODYSIZE);

            EvoManager.Instance.PlaySpaceController.UIController.SetToolTipEnabled(true);
            // isTerm is false because the text is already translated.
            EvoManager.Instance.PlaySpaceController.UIController.SetToolTipDisplayParameters(Species.BodySizeGem.position,
                toolTipText, false);
		}
    }
    private bool ShowDefenseToolTip()
    {
        // A face-up trait counts for any species; a trait that is not face up counts only on the
        // local player's own species.
        if (Species.Species.HasFaceUpTrait("HardShell"))
            return true;
        if (Species.Species.HasTrait("HardShell") && Species.BadgeContainer.IsLocalPlayerContainer())
            return true;

        return false;
    }
    private bool ShowAttackToolTip()
    {
        // Both traits are required, either both face up or, on the local player's species, both
        // present.
        if (Species.Species.HasFaceUpTrait("PackHunting") && Species.Species.HasFaceUpTrait("Carnivore"))
            return true;
        if (Species.Species.HasTrait("PackHunting") && Species.Species.HasTrait("Carnivore") &&  Species.BadgeContainer.IsLocalPlayerContainer())
            return true;

        return false;
    }
    public void DisableToolTip()
    {
        EvoManager.Instance.PlaySpaceController.UIController.SetToolTipEnabled(false);
    }
}
}
