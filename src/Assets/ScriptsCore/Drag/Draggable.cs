/*
 * Base class for drag sources: it holds the layer mask used to raycast for drop targets and offers
 * empty drag hooks for subclasses to override.
 */
using UnityEngine;

public class Draggable : MonoBehaviour
{
    public DraggableType DragType;

    /// <summary>
    /// Subclasses set this in Awake; left at 0, the raycast hits no layers.
    /// </summary>
    protected int _LayerMask;

    public virtual int LayerMaskForRaycast
    {
        get { return _LayerMask; }
    }

    public virtual void OnDragStart(Vector3 startPosition)
    {
    }

    public virtual void OnDrag(Vector3 inputPosition)
    {
    }

    public virtual void OnDragEnd()
    {
    }
}
