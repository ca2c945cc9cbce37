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
		Zalrevia.ZalreviaManager.Instance.PlaySpaceController.WorldSpaceUI.OnMouseExitUndo();
		Zalrevia.ZalreviaManager.Instance.PlaySpaceController.WorldSpaceUI.OnUndoButtonClick();
	}

	private void OnMouseEnter()
	{
		if (Zalrevia.ZalreviaManager.Instance.PlaySpaceController.DragController.IsDragging())
			return;
		Zalrevia.ZalreviaManager.Instance.PlaySpaceController.WorldSpaceUI.OnMouseOverUndo();
	}

	private void OnMouseExit()
	{
		Zalrevia.ZalreviaManager.Instance.PlaySpaceController.WorldSpaceUI.OnMouseExitUndo();
	}

	public void ToggleActive(bool isActive)
	{
        _boxCollider.enabled = isActive;
	}
}
