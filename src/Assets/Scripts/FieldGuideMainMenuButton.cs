using UnityEngine;

/// <summary>
/// Field guide main menu button class.
/// </summary>
public class FieldGuideMainMenuButton : MonoBehaviour
{
	/// <summary>
	/// The button animator.
	/// </summary>
	public Animator ButtonAnimator;

	/// <summary>
	/// The animator keys.
	/// </summary>
	public const string HOVER_OVER = "HoverIn";
	/// <summary>
	/// These trigger names must match the parameters in ButtonAnimator.
	/// </summary>
	public const string HOVER_OUT = "HoverOut";

	/// <summary>
	/// The sound effect keys.
	/// </summary>
	private const string BUTTON_HOVER_SFX = "MM Hover";
	private const string BUTTON_SELECT_SFX = "MM Select";

	/// <summary>
	/// Raises the hover over event.
	/// </summary>
	public void OnHoverOver()
	{
		// Only hover-over and select play a sound; hover-out is silent.
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(BUTTON_HOVER_SFX);
		ButtonAnimator.SetTrigger(HOVER_OVER);
	}

	/// <summary>
	/// Raises the hover out event.
	/// </summary>
	public void OnHoverOut()
	{
		ButtonAnimator.SetTrigger(HOVER_OUT);
	}

	/// <summary>
	/// Raises the button select event.
	/// </summary>
	public void OnButtonSelect()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(BUTTON_SELECT_SFX);
	}
}
