/*
 * Forwards hover, exit and click on the undo button's collider to the world-space UI. A click
 * clears the hover state before running undo, and ToggleActive gates clicks by switching the
 * collider.
 */
using UnityEngine;


public class UndoButton : MonoBehaviour
{
	private BoxCollider _boxCollider;


	private void Start()
	{
		_boxCollider = GetComponent<BoxCollider>();
	}

	private void OnMouseUpAsButton()
	{
		Evo.EvoManager.Instance.PlaySpaceController.WorldSpaceUI.OnMouseExitUndo();
		Evo.EvoManager.Instance.PlaySpaceController.WorldSpaceUI.OnUndoButtonClick();
	}

	private void OnMouseEnter()
	{
		if (Evo.EvoManager.Instance.PlaySpaceController.DragController.IsDragging())
			return;
		Evo.EvoManager.Instance.PlaySpaceController.WorldSpaceUI.OnMouseOverUndo();
	}

	private void OnMouseExit()
	{
		Evo.EvoManager.Instance.PlaySpaceController.WorldSpaceUI.OnMouseExitUndo();
	}

	public void ToggleActive(bool isActive)
	{
        // This relies on Start having already cached the collider.
        _boxCollider.enabled = isActive;
	}
}
