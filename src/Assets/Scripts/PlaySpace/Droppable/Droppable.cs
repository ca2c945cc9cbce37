/*
 * Base for drop targets: by default it refuses every drop and ignores hover and drop events, so
 * subclasses override CanDrop and the handlers they need.
 */
using Core.API;
using UnityEngine;

namespace Evo.PlaySpace
{
    public class Droppable : MonoBehaviour
    {
        public DroppableType DropType;

        public virtual void OnHoverOver(Selectable selectObject, Draggable dragObject)
        {
        }

        public virtual void OnHoverOut()
        {

        }

        public virtual bool CanDrop(Selectable selectObject, Draggable dragObject)
        {
            return false;
        }

        public virtual void OnDrop(Selectable selectObject, Draggable dragObject)
        {

        }
    }

}
