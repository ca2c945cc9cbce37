/*
 * Sets up the campaign's settings panel once, in Awake. Each button sprite is loaded from
 * Resources by building a path from "UI/Buttons/", the translation of the "Image_Path" term and a
 * fixed subfolder and file name. The music and SFX sliders take their values from PlatformManager.
 * The AI face-up, resolution, fullscreen and single-click controls are hidden. _initializing is
 * true for the whole of that setup. The two click overrides set a base-class field before handing
 * off: the main-menu click sets _isLeavingGame first, and the quit click sets _leavingMessage to
 * LEAVE_CONFIRM before running the base handler.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class CampaignSettings : CommonSettings
{
	private const string IMAGE_PATH = "Image_Path";

	private void Awake()
	{
		_initializing = true;
		// The translated term is joined directly to "Settings/", so it has to end with its own
		// path separator for the folder to resolve. The same prefix is built again for every
		// sprite below.
		_fullscreenOffDefault    = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Settings/Button_Fullscreen_Off_Default");
		_fullscreenOffHover      = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Settings/Button_Fullscreen_Off_Hover");
		_fullscreenOnDefault     = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Settings/Button_Fullscreen_On_Default");
		_fullscreenOnHover       = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Settings/Button_Fullscreen_On_Hover");
		// Only highlightedSprite is set in these states. The four fullscreen sprites are kept in
		// fields and are not applied to any button here.
		_offState                = new SpriteState() { highlightedSprite = _fullscreenOffHover };
		_onState                 = new SpriteState() { highlightedSprite = _fullscreenOnHover };


		AdvancedButton.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Settings/Button_Advanced_Settings_Default");
		AdvancedButton.spriteState  = new SpriteState() { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Settings/Button_Advanced_Settings_Hover")};
		ReturnButton.image.sprite   = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Account/Button_Back_Default");
		ReturnButton.spriteState    = new SpriteState() { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Account/Button_Back_Hover") };
		FeedbackButton.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Settings/Button_Feedback_Default");
		FeedbackButton.spriteState  = new SpriteState() { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Settings/Button_Feedback_Hover") };
		// The main-menu button is shown only when TutorialProgress is above 3 and the player is
		// onboarded. For example, progress 3 hides it even for an onboarded player, and progress 4
		// shows it only if Onboarded is true.
		MainMenuButton.gameObject.SetActive(PlatformManager.Instance.TutorialProgress > 3 && PlatformManager.Instance.Onboarded);
		MainMenuButton.image.sprite      = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Settings/Button_Main_Default");
		MainMenuButton.spriteState = new SpriteState() { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Settings/Button_Main_Hover")};
		MusicSlider.value           = PlatformManager.Instance.MusicVolume;
		SFXSlider.value             = PlatformManager.Instance.SFXVolume;
		// This runs with the current fullscreen state before the resolution label, dropdown and
		// fullscreen button are hidden further down.
		ResetResolutions(Screen.fullScreen);

		// AI Plays Facedown 버튼 끄기
		if(AIPlaysFaceUp != null)
		{
			// AIPlaysFaceUp is the only control here with a null check. Every other referenced
			// control is used directly and must be assigned.
			this.AIPlaysFaceUp.gameObject.SetActive(false);
		}

		// Resolution & Full Screen 버튼 끄기
		this.ResolutionLabel.gameObject.SetActive(false);
		this.ResolutionDropdown.gameObject.SetActive(false);
		this.FullscreenButton.gameObject.SetActive(false);

		QuitButton.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Settings/Button_Quit_Default");
		QuitButton.spriteState = new SpriteState() { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Settings/Button_Quit_Hover")};
		this.SingleClickToggle.gameObject.SetActive(false);
		// The flag is cleared last, so every slider and button assignment above runs while it is
		// true.
		_initializing = false;
	}

	public override void OnMainMenuClick()
	{
		// The flag is set before OnSettingsMainMenu runs, so that call already sees it.
		_isLeavingGame = true;
		OnSettingsMainMenu();
	}

	public override void OnQuitClick()
	{
		// The message is assigned before the base call, so the base handler runs with
		// LEAVE_CONFIRM in _leavingMessage.
		_leavingMessage = LEAVE_CONFIRM;
		base.OnQuitClick();
	}
}
