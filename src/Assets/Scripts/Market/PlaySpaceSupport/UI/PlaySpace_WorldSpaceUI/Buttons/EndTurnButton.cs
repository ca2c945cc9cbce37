/*
 * Finishes the turn through the world-space UI once a click completes, and disables undo at mouse
 * release.
 */
using Zalrevia;
public class EndTurnButton : Zalrevia.PlaySpace.HUDButton
{
	public override void OnButtonClicked()
	{
		Evo.EvoManager.Instance.PlaySpaceController.WorldSpaceUI.OnConfirmClicked();
	}

	public override void MouseUpHUDButton()
	{
		Evo.EvoManager.Instance.PlaySpaceController.WorldSpaceUI.SetUndoButtonEnabled(false);
	}
}
