/*
 * Population-gem hover target that adds a delayed tooltip on top of the species badge behavior it
 * inherits. Hovering starts a coroutine that waits DelayBeforeToolTip seconds and shows the
 * population tooltip only if IsHoveredOn is still set. A quick hover-out or a selection clears
 * that flag and so cancels the tooltip. Selection and deselection then run the species logic
 * unchanged.
 */
using System.Collections;
using UnityEngine;

namespace Evo.PlaySpace
{
    public class PopulationSelectable : SpeciesSelectable
    {
        /// <summary>
        /// Read once in Start to build the cached WaitForSeconds, so changes made after Start have
        /// no effect.
        /// </summary>
        public float DelayBeforeToolTip;

        private WaitForSeconds _waitForSecondsToolTip;
        [HideInInspector]
        public bool IsHoveredOn;

        private const string TOOLTIP_POPULATION = "Tooltip_Population";

        /// <summary>
        /// Replaces the base Start setup: sets the BodySize and Arrow types and looks up the
        /// PSSpecies in parent objects.
        /// </summary>
        void Start()
        {
            SelectType = SelectableType.BodySize;
            _DragType = DraggableType.Arrow;

            Species = GetComponentInParent<PSSpecies>();
            _waitForSecondsToolTip = new WaitForSeconds(DelayBeforeToolTip);
        }

        public override void OnHoverOver()
        {
            if (!Species.CanHoverOver)
            {
                return;
            }

            // The flag keeps repeated hover-over calls from starting more than one tooltip
            // coroutine.
            if (!IsHoveredOn)
            {
                IsHoveredOn = true;
                StartCoroutine(OnShowToolTip());
            }
            base.OnHoverOver();
        }

        public override void OnHoverOut()
        {
            // Base hover-out runs only if a hover was recorded, so a hover-over that was ignored
            // (species not hoverable) causes no badge deselect.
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
            DisableHoverState();

            return base.OnSelect(inputPosition, allowDrag);
        }

        public override void OnDeselect()
        {
            base.OnDeselect();
        }

        IEnumerator OnShowToolTip()
        {
            yield return _waitForSecondsToolTip;

            if (IsHoveredOn)
            {
                EvoManager.Instance.PlaySpaceController.UIController.SetToolTipEnabled(true);
                EvoManager.Instance.PlaySpaceController.UIController.SetToolTipDisplayParameters(Species.PopulationGem.position, TOOLTIP_POPULATION);          
            }
        }

        public void DisableToolTip()
        {
            EvoManager.Instance.PlaySpaceController.UIController.SetToolTipEnabled(false);
        }
    }
}
