/*
 * Sets up the settings panel shown in the play space. Like the field guide version, it raises
 * _initializing while it loads localized button sprites and seeds the volume sliders. It also
 * hides the AI face-up, resolution and single-click controls. It differs in two ways: it uses the
 * wide feedback button art, and it picks the main menu button art by sequence type. Its quit
 * override falls back to the save-related leave term instead of the general one.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Evo;

public sealed class PlaySpaceSettings : CommonSettings
{
    /// <summary>
    /// The base class constant is private, so the same term key is declared again here.
    /// </summary>
    const string IMAGE_PATH = "Image_Path";

    private void Awake()
    {
        _initializing = true;

        // SetFullScreenButtonLook in the base class reads these fields.
        _fullscreenOffDefault = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Settings/Button_Fullscreen_Off_Default");
        _fullscreenOffHover = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Settings/Button_Fullscreen_Off_Hover");
        _fullscreenOnDefault = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Settings/Button_Fullscreen_On_Default");
        _fullscreenOnHover = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Settings/Button_Fullscreen_On_Hover");

        _offState = new SpriteState()
        {
            highlightedSprite = _fullscreenOffHover
        };
        _onState = new SpriteState()
        {
            highlightedSprite = _fullscreenOnHover
        };

        AdvancedButton.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Settings/Button_Advanced_Settings_Default");
        AdvancedButton.spriteState = new SpriteState() { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Settings/Button_Advanced_Settings_Hover") };
        ReturnButton.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Account/Button_Back_Default");
        ReturnButton.spriteState = new SpriteState() { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Account/Button_Back_Hover") };

        // The sliders are seeded while _initializing is true, so the change handlers do not write
        // these values back.
        MusicSlider.value = PlatformManager.Instance.MusicVolume;
        SFXSlider.value = PlatformManager.Instance.SFXVolume;
        ResetResolutions(Screen.fullScreen);
        if (AIPlaysFaceUp != null)
        {
            AIPlaysFaceUp.gameObject.SetActive(false);
        }
        
        //Temporarily hiding out out resolution settings
        ResolutionLabel.gameObject.SetActive(false);
        ResolutionDropdown.gameObject.SetActive(false);
        FullscreenButton.gameObject.SetActive(false);


        FeedbackButton.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Settings/Button_Feedback_Wide_Default");
        FeedbackButton.spriteState = new SpriteState() { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Settings/Button_Feedback_Wide_Hover") };

        QuitButton.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Settings/Button_Quit_Default");
        QuitButton.spriteState = new SpriteState() { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Settings/Button_Quit_Hover") };

        // In a tutorial the main menu button shows back-to-map art, matching OnSettingsMainMenu,
        // which loads the campaign map for tutorials instead of the main menu.
        if (PlatformManager.Instance.SelectedSequenceType == EvoSequence.SequenceType.Tutorial)
        {
			MainMenuButton.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Settings/Button_Back-to-Map_Default");
			MainMenuButton.spriteState = new SpriteState() { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Settings/Button_Back-to-Map_Hover") };
		}
        else
        {
			MainMenuButton.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Settings/Button_Main_Default");
			MainMenuButton.spriteState = new SpriteState() { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Settings/Button_Main_Hover") };
		}

        SingleClickToggle.gameObject.SetActive(false);


        _initializing = false;
    }

	public override void OnQuitClick()
	{
        // Outside matchmaking and private games, the confirmation text uses LEAVE_SAVE.
        if (PlatformManager.Instance.InMatchmaker)
        {
            _leavingMessage = LEAVE_MATCH;
        }
        else if (PlatformManager.Instance.InPrivateGame)
        {
            _leavingMessage = LEAVE_PRIVATE;
        }
        else
        {
            _leavingMessage = LEAVE_SAVE;
        }

        base.OnQuitClick();
    }
}
