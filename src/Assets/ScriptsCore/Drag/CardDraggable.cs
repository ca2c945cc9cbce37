/*
 * Drag source that keeps a card under the pointer and only hits ordinary drop targets; drag start
 * and drag end need no extra work.
 */
using UnityEngine;
using Evo.PlaySpace;

namespace Evo.PlaySpace
{
    public class CardDraggable : Draggable
    {
        public CardUI CardDragObject;

        private void Awake()
        {
            _LayerMask = 1 << LayerMask.NameToLayer("Droppable");
            CardDragObject = GetComponent<CardUI>();
        }

        public override void OnDragStart(Vector3 startPosition)
        {
        }

        public override void OnDrag(Vector3 inputPosition)
        {
            // Depth is the camera's distance minus 2; with the camera at local z -30, the card
            // sits 28 units in front of it, just ahead of the scene.
            Vector3 draggingPos = Camera.main.ScreenToWorldPoint(
                new Vector3(inputPosition.x, inputPosition.y, -Camera.main.transform.localPosition.z - 2));

            CardDragObject.transform.position = draggingPos;
        }

        public override void OnDragEnd()
        {
        }
    }
}
