/*
 * Drag source for an arrow drawn from the drag origin to the pointer. Its raycast mask targets
 * food drop targets during the feeding phase and ordinary drop targets otherwise. Starting a drag
 * hides the cursor and plays the carnivore sound for a red arrow, each drag update redraws the
 * arrow, and ending the drag restores the cursor, clears the target marker, hides the object and
 * stops that sound.
 */
using UnityEngine;
using Evo.PlaySpace;
using DarkTonic.MasterAudio;
using Core.API;


namespace Evo.PlaySpace
{
    public class ArrowDraggable : Draggable
    {
        private const string SFX_CARNIVORE_DRAG = "Feeding Carnivore Arrow Drag";

        public EvoArrow ArrowObject;

        private void Awake()
        {
            // The base mask targets food drop targets, but the property below replaces it on every
            // read.
            _LayerMask = 1 << LayerMask.NameToLayer("FoodDroppable");
            ArrowObject = GetComponent<EvoArrow>();
        }

        public override int LayerMaskForRaycast
        {
            get
            {
                // The phase is checked on every read, so the targets switch as soon as the phase
                // changes.
                if (EvoManager.Instance.EvoAPI.ActivePhase == Phase.FEEDING)
                return 1 << LayerMask.NameToLayer("FoodDroppable");
                else
                return 1 << LayerMask.NameToLayer("Droppable");
            } 
        }

        public override void OnDragStart(Vector3 startPosition)
        {
            transform.position = startPosition;
            Cursor.visible = false;

            if(ArrowObject.GetArrowColor == EvoArrow.ArrowColor.red)
            {
                MasterAudio.PlaySoundAndForget(SFX_CARNIVORE_DRAG);
            }
        }

        public override void OnDrag(Vector3 inputPosition)
        {
            // The arrow lives on this object, so this turns back on what OnDragEnd switched off.
            if (!ArrowObject.gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
            ArrowObject.UpdateArrow(inputPosition);
        }

        public override void OnDragEnd()
        {
            Cursor.visible = true;
            ArrowObject.DisableTargetMarker();
            // Deactivating hides the arrow until the next OnDrag turns it back on.
            gameObject.SetActive(false);

            if (ArrowObject.GetArrowColor == EvoArrow.ArrowColor.red)
            {
                MasterAudio.StopAllOfSound(SFX_CARNIVORE_DRAG);
            }
        }
    }
}
