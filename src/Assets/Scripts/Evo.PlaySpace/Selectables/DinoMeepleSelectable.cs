/*
 * Forwards hover over and hover out on the dino meeple to the world-space UI; it keeps the base
 * CanSelect, so it can never be selected.
 */
using UnityEngine;

namespace Evo.PlaySpace
{
    public class DinoMeepleSelectable : Selectable
    {
        public override void OnHoverOver()
        {
            EvoManager.Instance.PlaySpaceController.WorldSpaceUI.OnMouseOverDino();
        }

        public override void OnHoverOut()
        {
            EvoManager.Instance.PlaySpaceController.WorldSpaceUI.OnMouseExitDino();
        }
    }
}
