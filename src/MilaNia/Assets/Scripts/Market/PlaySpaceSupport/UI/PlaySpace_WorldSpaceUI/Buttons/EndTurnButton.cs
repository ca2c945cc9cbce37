using Zalrevia;
public class EndTurnButton : Zalrevia.PlaySpace.HUDButton
{
	public override void OnButtonClicked()
	{
		ZalreviaManager.Instance.PlaySpaceController.WorldSpaceUI.OnConfirmClicked();
	}

	public override void MouseUpHUDButton()
	{
		ZalreviaManager.Instance.PlaySpaceController.WorldSpaceUI.SetUndoButtonEnabled(false);
	}
}
