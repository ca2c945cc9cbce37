using System;
using UnityEngine;
using Evo.PlaySpace;

namespace Evo.PlaySpace
{
    /// <summary>
    /// Tracks the hovered selectable, the active draggable and the hovered droppable. All three are
    /// cleared whenever a drag or tap ends.
    /// </summary>
    public class DragController:EvoBehavior
    {
        public Camera MainCamera;
        public PlaySpaceController PlaySpaceController;

        private Selectable _currentSelectable;
        private Draggable _currentDraggable;
        private Droppable _currentDroppable;

        public void CheckOverSelectable(Vector3 inputPosition)
        {
            // Hover tracking is frozen while dragging, so the selectable stays the source of the
            // drag.
            if (_currentDraggable == null)
            {
                
                var ray = MainCamera.ScreenPointToRay(inputPosition);
                RaycastHit hit;
                int layerMask = 1 << LayerMask.NameToLayer("Selectable");
                if (Physics.Raycast(ray, out hit, 50f, layerMask))
                {
                    var selectable = hit.collider.gameObject.GetComponent<Selectable>();
                    if (selectable != _currentSelectable)
                    {
                        ResetCurrentSelectable();
                        _currentSelectable = selectable;
                        selectable.OnHoverOver();
                    }
                }
                else
                {
                    // A hit on the Selected layer keeps the current selectable instead of clearing
                    // it.
                    if (Physics.Raycast(ray, out hit, 50f, 1 << LayerMask.NameToLayer("Selected")))
                    {
                        return;
                    }
                    ResetCurrentSelectable();
                }
            }
        }

        public void CheckOverDroppable(Vector3 inputPosition)
        {
            if (_currentDraggable != null)
            {
                var ray = MainCamera.ScreenPointToRay(inputPosition);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, 50f, _currentDraggable.LayerMaskForRaycast))
                {
                    var droppable = hit.collider.GetComponent<Droppable>();
                    // A hit on a different target, or on a collider without a Droppable, ends the
                    // previous hover.
                    if (_currentDroppable != null && !_currentDroppable.Equals(droppable))
                    {
                        _currentDroppable.OnHoverOut();
                    }
                    if (droppable != null)
                    {
                        // OnHoverOver is called on every check while over a droppable. It is
                        // recorded as current only if it would accept the drop.
                        droppable.OnHoverOver(_currentSelectable, _currentDraggable);

                        if (droppable.CanDrop(_currentSelectable, _currentDraggable))
                        {
                            _currentDroppable = droppable;
                        }
                    }
                    else
                    {
                        ResetTargetsHovers();
                    }
                }
                else
                {
                    if (_currentDroppable != null)
                    {
                        _currentDroppable.OnHoverOut();
                        _currentDroppable = null;
                    }
                    ResetTargetsHovers(); 
                }
            }
        }

        private void ResetTargetsHovers()
        {
            if (PlaySpaceController.Arrow.targetMarker.gameObject.activeSelf)
            {
                PlaySpaceController.Arrow.DisableTargetMarker();
            }
        }

        /// <summary>
        /// If already dragging and draggable, update drag position.
        /// If not, check if there is a new draggable object at or near the specified position
        /// Return true if there was a successful draggable to drag
        /// Returns false if there is no draggable to drag
        /// </summary>
        public bool OnSelect(Vector3 inputPosition, bool allowDrag)
        {
            // If already dragging, just update drag
            if (_currentDraggable != null)
            {
                _currentDraggable.OnDrag(inputPosition);
                return true;
            }

            // If has a current selectable
            // See if the selectable has a draggable. If it does, start a drag
            if (_currentSelectable != null)
            {
                var posClickInWorld = inputPosition;
                // The tap is turned into a world point at depth 29 for the CanSelect test.
                posClickInWorld.z = 29;
                var posClick = MainCamera.ScreenToWorldPoint(posClickInWorld);
                if (_currentSelectable.CanSelect(posClick))
                {
                    _currentDraggable = _currentSelectable.OnSelect(inputPosition, allowDrag);
                    // True only if the selectable produced a draggable. With allowDrag false this
                    // is a plain tap.
                    return _currentDraggable != null;
                }
            }
            return false;
        }

        /// <summary>
        /// If already dragging and draggable, update drag position.
        /// If not, check if there is a new draggable object at the input position
        /// Return true if there was a successful draggable to drag
        /// Returns false if there is no draggable to drag
        /// </summary>
        public bool OnDrag(Vector3 inputPosition)
        {
            return OnSelect(inputPosition, true);
        }

        /// <summary>
        /// If currentDraggable set but not handled, then drop on the target at the input position
        /// Resets the state after ending the drag
        /// </summary>
        public void EndDragging(Vector3 inputPosition, bool cancelDrag)
        {
            bool dragHandled = false;
            //Handle drag handler

            // Check that dragging
            if (_currentDraggable != null)
            {
                //Handle Drag
                var ray = MainCamera.ScreenPointToRay(inputPosition);
                RaycastHit hit;
                // A cancelled drag skips the drop and falls into the unhandled path below.
                if (!cancelDrag && Physics.Raycast(ray, out hit, 50f, _currentDraggable.LayerMaskForRaycast))
                {
                    var droppable = hit.collider.GetComponent<Droppable>();
                    if (droppable != null)
                    {
                        if (droppable.CanDrop(_currentSelectable, _currentDraggable))
                        {
                            dragHandled = true;
                            // The drop runs before OnDragEnd. A handled drop does not call
                            // OnDeselect.
                            droppable.OnDrop(_currentSelectable, _currentDraggable);
                            _currentDraggable.OnDragEnd();
                        }
                    }
                }

                // If drag was not handled and dragging, end drag
                if (!dragHandled)
                {
                    // The draggable always came from this selectable, so it is non-null while
                    // dragging.
                    _currentSelectable.OnDeselect();
                    _currentDraggable.OnDragEnd();
                }
            }
            // Not dragging, but still selected
            else if (_currentSelectable != null && !cancelDrag)
            {
                //Handle a click
                var previousSelectable = _currentSelectable;

                // Refresh selectable at tap (to account for flicking
                CheckOverSelectable(inputPosition);
                // Counts as a click only if the tap is still over the same selectable.
                if (previousSelectable == _currentSelectable)
                {
                    OnSelect(inputPosition, false);
                }
            }


            // State is cleared on every path, including cancel, so the next input starts fresh.
            _currentDraggable = null;
            _currentSelectable = null;
            _currentDroppable = null;
        }

        /// <summary>
        /// A forced end when the timer runs out attempts no drop and only deselects.
        /// </summary>
        public void EndDraggingOnTimerEnd()
        {
            if (_currentDraggable != null)
            {
                _currentSelectable.OnDeselect();
                _currentDraggable.OnDragEnd();
            }

            _currentDraggable = null;
            _currentSelectable = null;
            _currentDroppable = null;
        }

        private void ResetCurrentSelectable()
        {
            if (_currentSelectable != null)
            {
                _currentSelectable.OnHoverOut();
                _currentSelectable = null;
            }
        }

        public bool IsDragging()
        {
            return _currentDraggable != null;
        }
    }
}
