/*
 * Base for objects the pointer can hover and select. Every hook does nothing, CanSelect returns
 * false and OnSelect returns null, so subclasses opt in by overriding; _DragType is set in their
 * Start.
 */
using UnityEngine;

namespace Evo.PlaySpace
{
    public class Selectable : MonoBehaviour
    {
        public SelectableType SelectType;

        protected DraggableType _DragType;
        public DraggableType DragTypeForSelection { get { return _DragType; } }

        public virtual void OnHoverOver()
        {

        }

        public virtual void OnHoverOut()
        {

        }

        public virtual bool CanSelect(Vector3 worldPosition)
        {
            return false;
        }

        public virtual Draggable OnSelect(Vector3 inputPosition, bool allowDrag)
        {
            return null;
        }

        public virtual void OnDeselect()
        {

        }
    }
}
