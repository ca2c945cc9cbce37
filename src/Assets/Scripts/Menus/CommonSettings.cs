/*
 * Drives a settings panel that slides in and out through an Animator, applies music and effects
 * volume to an AudioMixer and PlatformManager, stores zoom, quality and animation speed choices,
 * and sends leaving a game or quitting through a confirmation panel. Opening and closing happen in
 * two phases. OpenSettings or CloseSettings sets _isTransistioning and fires a trigger, and the
 * matching On...Finished method must clear it before the panel responds again. Screen changes are
 * provisional: the previous width, height and fullscreen flag are saved, and Update restores them
 * unless OnResolutionConfirm runs within RESOLUTION_CONFIRM_TIME seconds. Subclasses raise
 * _initializing around their setup and pick _leavingMessage before calling the base OnQuitClick.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Evo;
using Core.API;
using Evo.PlaySpace;
using DarkTonic.MasterAudio;

using EasyFeedback;

public class CommonSettings : MonoBehaviour
{
    public Image Background;
    public TextMeshProUGUI Version;
    public RectTransform MainTransform;
    public Sprite MainImage;

    public Slider MusicSlider;
    public Slider SFXSlider;
    public Dropdown ResolutionDropdown;
    public TextMeshProUGUI ResolutionLabel;
    public Button FullscreenButton;
    public Button AdvancedButton;

    public FeedbackForm Feedback;
    public Button FeedbackButton;

    public Button MainMenuButton;
    public Button QuitButton;

    public RectTransform AdvancedTransform;
    public Sprite AdvancedImage;

    public Dropdown ZoomDropdown;
    public Toggle SingleClickToggle;
    public Dropdown QualityDropdown;
    public Dropdown SpeedDropdown;
    public Toggle AIPlaysFaceUp;
    public Button ReturnButton;

    public RectTransform ResolutionConfirm;
    public RectTransform LeaveConfirm;
    public Image LeaveTitle;
    public Localize LeaveMessage;

    public RectTransform ScreenBlocker;
    public Image Shadow;

    public AudioMixer MasterMixer;

    /// <summary>
    /// While true, every value-change handler below returns without writing, so control values
    /// assigned during a subclass Awake are not pushed back into PlatformManager, the mixer or the
    /// quality settings.
    /// </summary>
    protected bool _initializing;
    protected bool _isResettingResolution;
    protected bool _isLeavingGame;
    protected bool _isQuittingGame;
    /// <summary>
    /// Localization term shown by OnQuitClick; subclasses assign it in their OnQuitClick override
    /// before calling the base method.
    /// </summary>
    protected string _leavingMessage;

    /// <summary>
    /// _isSettingsOpen turns true as soon as opening starts but false only when closing finishes;
    /// _isTransistioning blocks both OpenSettings and CloseSettings until an On...Finished method
    /// clears it.
    /// </summary>
    protected bool _isSettingsOpen;
    protected bool _isTransistioning;

    Animator _animator;
    protected Sprite _fullscreenOffDefault;
    protected Sprite _fullscreenOffHover;
    protected Sprite _fullscreenOnDefault;
    protected Sprite _fullscreenOnHover;
    protected SpriteState _offState;
    protected SpriteState _onState;

    /// <summary>
    /// Snapshot taken when a screen change starts, used by OnResolutionCancel to restore the
    /// previous mode.
    /// </summary>
    bool _resolutionIsConfirming;
    int _oldResolutionWidth;
    int _oldResolutionHeight;
    bool _oldResolutionFull;
    /// <summary>
    /// Time.time when the pending change began; it is only read while _resolutionIsConfirming is
    /// true, so its starting value has no effect.
    /// </summary>
    float _resolutionTime = -10f;

    const float SETTINGS_OPEN_TIME = 0.5f;
    /// <summary>
    /// Seconds the user has to confirm a screen change before Update reverts it.
    /// </summary>
    const float RESOLUTION_CONFIRM_TIME = 15f;

    /// <summary>
    /// Values of SelectedSequenceIndex that OnSettingsMainMenu treats as training sequences.
    /// </summary>
    const int SEQUENCE_START_TRAINING = 1;
    const int SEQUENCE_ADVANCED_TRAINING = 8;

    const string IMAGE_PATH = "Image_Path";
    /// <summary>
    /// Localization terms passed to LeaveMessage.SetTerm for the leave and quit confirmation text.
    /// </summary>
    protected const string LEAVE_CONFIRM = "Leave_Quit_Confirm";
    protected const string LEAVE_MATCH = "Leave_Match_Confirm";
    protected const string LEAVE_PRIVATE = "Quit_Private_Game";
    protected const string LEAVE_TUTORIAL = "Leave_Tutorial_Confirm";
    protected const string LEAVE_SAVE = "Leave_Confirm";

    /// <summary>
    /// Animator trigger names fired by OpenSettings and CloseSettings.
    /// </summary>
    const string SETTINGS_UP = "SettingsMenuUp";
    const string SETTINGS_DOWN = "SettingsMenuDown";
    
    /// <summary>
    /// Runs after the subclass Awake, once _initializing is false again, so it applies the stored
    /// volumes to the mixer directly and then aligns the dropdowns with the current settings.
    /// </summary>
    private void Start()
    {
        _animator = GetComponent<Animator>();

        Version.SetText("Version " + Application.version);
        MasterMixer.SetFloat("VolumeBGM", LinearToDB(PlatformManager.Instance.MusicVolume));
        MasterMixer.SetFloat("VolumeSFX", LinearToDB(PlatformManager.Instance.SFXVolume));

        ZoomDropdown.value = (int)PlatformManager.Instance.AutoZoom;
        QualityDropdown.value = QualitySettings.GetQualityLevel();
        // Index 0 stands for an AnimationSpeed of exactly 1, and any other speed shows as index 1,
        // matching the 1 and 1.5 values that OnSpeedChange writes.
        SpeedDropdown.value = (PlatformManager.Instance.AnimationSpeed == 1f ? 0 : 1);
    }

    /// <summary>
    /// Reverts a pending screen change once it is older than the confirm window; for example, a
    /// change made at Time.time 100 is cancelled on the first frame after 115.
    /// </summary>
    private void Update()
    {
        // Resolution Confirming Timer
        if (_resolutionIsConfirming && Time.time > _resolutionTime + RESOLUTION_CONFIRM_TIME)
        {
            OnResolutionCancel();
        }
    }

    public bool IsSettingsOpen { get { return _isSettingsOpen; } }

    protected void ResetResolutions(bool isFullScreen)
    {
        _isResettingResolution = true;

        _isResettingResolution = false;
    }

    /// <summary>
    /// Ignored while the panel is already open or an animation is running; the blocker is shown at
    /// once, so input behind the panel is cut off during the slide in.
    /// </summary>
    public void OpenSettings()
    {
        if (!_isSettingsOpen && !_isTransistioning)
        {
            _isSettingsOpen = true;
            _isTransistioning = true;
            ScreenBlocker.gameObject.SetActive(true);
            _animator.SetTrigger(SETTINGS_UP);
        }
    }

    /// <summary>
    /// Only the blocker is hidden here; _isSettingsOpen stays true until OnMenuCloseFinished, so an
    /// open request during the slide out is refused.
    /// </summary>
    public void CloseSettings()
    {
        if (_isSettingsOpen && !_isTransistioning)
        { 
            _isTransistioning = true;
            ScreenBlocker.gameObject.SetActive(false);
            _animator.SetTrigger(SETTINGS_DOWN);
        }
    }

    public void OnMenuOpenStarted()
    {
        MasterAudio.PlaySoundAndForget( "Menu Open" );
    }

    public void OnMenuOpenFinished()
    {
        _isTransistioning = false;
    }

    public void OnMenuCloseStarted()
    {
        MasterAudio.PlaySoundAndForget( "Menu Close" );
    }

    /// <summary>
    /// Clearing both flags here is what lets OpenSettings run again after a close.
    /// </summary>
    public void OnMenuCloseFinished()
    {
        _isTransistioning = false;
        _isSettingsOpen = false;
    }

    public void OnMusicMaxClick()
    {
        MusicSlider.value = MusicSlider.maxValue;
    }

    public void OnMusicMinClick()
    {
        MusicSlider.value = MusicSlider.minValue;
    }

    /// <summary>
    /// Stores the raw slider value and sends the mixer its decibel equivalent from LinearToDB.
    /// </summary>
    public void OnMusicChange(float value)
    {
        if (!_initializing)
        {
            PlatformManager.Instance.MusicVolume = value;
            MasterMixer.SetFloat("VolumeBGM", LinearToDB(value));
        }
    }

    public void OnSFXMaxClick()
    {
        SFXSlider.value = SFXSlider.maxValue;
    }

    public void OnSFXMinClick()
    {
        SFXSlider.value = SFXSlider.minValue;
    }

    public void OnSFXChange(float value)
    {
        if (!_initializing)
        {
            PlatformManager.Instance.SFXVolume = value;
            MasterMixer.SetFloat("VolumeSFX", LinearToDB(value));
        }
    }

    /// <summary>
    /// Writes the float straight through, unlike OnSpeedChange, which maps a dropdown index to a
    /// speed.
    /// </summary>
    public void OnAnimationSpeedChange(float value)
    {
        if (!_initializing)
        {
            PlatformManager.Instance.AnimationSpeed = value;
        }
    }
    
    /// <summary>
    /// Takes a snapshot of the current mode and opens the confirm panel, which starts the revert
    /// countdown in Update; skipped during setup or while _isResettingResolution is set.
    /// </summary>
    public void OnResolutionChange(int selectedValue)
    {
        if (!_initializing && !_isResettingResolution)
        {
            _resolutionIsConfirming = true;
            _resolutionTime = Time.time;
            _oldResolutionWidth = Screen.width;
            _oldResolutionHeight = Screen.height;
            _oldResolutionFull = Screen.fullScreen;

            int width = Screen.resolutions[selectedValue].width;
            int height = Screen.resolutions[selectedValue].height;

            ResolutionConfirm.gameObject.SetActive(true);
        }
    }

    public void OnFullScreenChange()
    {
        if (!_initializing)
        {
            _resolutionIsConfirming = true;
            _resolutionTime = Time.time;
            _oldResolutionWidth = Screen.width;
            _oldResolutionHeight = Screen.height;
            _oldResolutionFull = Screen.fullScreen;

            // The old mode is saved before fullscreen is flipped, so cancelling or letting the
            // timer run out restores the earlier state.
            bool isFullScreen = !Screen.fullScreen;
            Screen.fullScreen = isFullScreen;
            ResetResolutions(isFullScreen);
            SetFullScreenButtonLook(isFullScreen);
            ResolutionConfirm.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Swaps both the resting sprite and the hover SpriteState so the button matches the given
    /// fullscreen state; the sprites come from the subclass Awake.
    /// </summary>
    protected void SetFullScreenButtonLook(bool isFullScreen)
    {
        if (isFullScreen)
        {
            FullscreenButton.image.sprite = _fullscreenOnDefault;
            FullscreenButton.spriteState = _onState;
        }
        else
        {
            FullscreenButton.image.sprite = _fullscreenOffDefault;
            FullscreenButton.spriteState = _offState;
        }
    }

    /// <summary>
    /// Keeps the new mode by stopping the countdown; the saved snapshot is left unused.
    /// </summary>
    public void OnResolutionConfirm()
    {
        _resolutionIsConfirming = false;

        ResolutionConfirm.gameObject.SetActive(false);
    }

    /// <summary>
    /// Also reached from Update when the countdown runs out; reapplies the width, height and
    /// fullscreen flag saved when the change began.
    /// </summary>
    public void OnResolutionCancel()
    {
        _resolutionIsConfirming = false;

        Screen.SetResolution(_oldResolutionWidth, _oldResolutionHeight, _oldResolutionFull);
        ResolutionConfirm.gameObject.SetActive(false);
    }

    public void OnZoomChange(int selectedOption)
    {
        if (!_initializing)
        {
            PlatformManager.Instance.AutoZoom = (AutoZoomProfiles)selectedOption;
        }
    }

    // Toggle between single click for action cards or double click to turbo snap one's plant with a food
    public void OnSingleClickFoodCard(bool enabled)
    {
        if (!_initializing)
        {
            PlatformManager.Instance.SingleClickFoodCard = enabled;
        }
    }

    public void OnQualityChange(int selectedOption)
    {
        if (!_initializing)
        {
            // Applies the quality level, records it through AutoQuality, and enables dynamic
            // plants only for index 0.
            QualitySettings.SetQualityLevel(selectedOption);
            AutoQuality.writeQuality(selectedOption);
            PlatformManager.Instance.DynamicPlantsEnabled = selectedOption == 0;
        }
    }

    public void OnSpeedChange(int selectedOption)
    {
        if (!_initializing)
        {
            // Index 0 means normal speed 1; any other index sets 1.5.
            PlatformManager.Instance.AnimationSpeed = selectedOption == 0 ? 1f : 1.5f;
        }
    }

    public void OnAIPlaysFaceUp(bool enabled)
    {
    }

    public void OnFeedbackClick()
    {
        Feedback.Show();
    }

    /// <summary>
    /// Switches to the advanced page by swapping the background sprite and toggling the two
    /// containers; OnReturnClick reverses each step.
    /// </summary>
    public void OnAdvancedClick()
    {
        Background.sprite = AdvancedImage;
        MainTransform.gameObject.SetActive(false);
        AdvancedTransform.gameObject.SetActive(true);
    }

    public void OnReturnClick()
    {
        Background.sprite = MainImage;
        MainTransform.gameObject.SetActive(true);
        AdvancedTransform.gameObject.SetActive(false);
    }

    public void OnCloseClick()
    {
        CloseSettings();
    }

    /// <summary>
    /// Asks for confirmation when leaving would drop a match, a private game or an early tutorial
    /// step (campaign progress 3 or below); otherwise it leaves at once through OnSettingsMainMenu.
    /// </summary>
    public virtual void OnMainMenuClick()
    {
        if (PlatformManager.Instance.InMatchmaker ||
            PlatformManager.Instance.InPrivateGame ||
            (PlatformManager.Instance.SelectedSequenceType == EvoSequence.SequenceType.Tutorial && PlatformManager.Instance.SelectedCampaignProgress <= 3))
        {
            _isLeavingGame = true;
            LeaveConfirm.gameObject.SetActive(true);

            if (LeaveTitle != null)
            {
                // The sprite path starts with a prefix taken from the localized Image_Path term,
                // so each language can load its own title image.
                LeaveTitle.sprite = Resources.Load<Sprite>("UI/Titles/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Title_Attention");
            }
            if (LeaveMessage != null)
            {
                // Matchmaking takes precedence over a private game, and the tutorial message is
                // used only when neither applies.
                LeaveMessage.SetTerm(PlatformManager.Instance.InMatchmaker ? LEAVE_MATCH : PlatformManager.Instance.InPrivateGame ? LEAVE_PRIVATE : LEAVE_TUTORIAL);
            }
        }
        else
        {
            OnSettingsMainMenu();
        }
    }
    
    /// <summary>
    /// Shows the same confirm panel as leaving, but with the term the subclass stored in
    /// _leavingMessage; OnLeaveConfirm then calls OnSettingsQuit.
    /// </summary>
    public virtual void OnQuitClick()
    {
        _isQuittingGame = true;
        LeaveConfirm.gameObject.SetActive(true);

        if (LeaveTitle != null)
        {
            LeaveTitle.sprite = Resources.Load<Sprite>("UI/Titles/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Title_Attention");
        }
        if (LeaveMessage != null)
        {
            LeaveMessage.SetTerm(_leavingMessage);
        }
    }
    
    /// <summary>
    /// Acts on whichever flag is set, checking leaving first, clears that flag, and then hides the
    /// panel in every case.
    /// </summary>
    public void OnLeaveConfirm()
    {
        if (_isLeavingGame)
        {
            _isLeavingGame = false;
            OnSettingsMainMenu();
        }
        else if (_isQuittingGame)
        {
            _isQuittingGame = false;
            OnSettingsQuit();
        }

        LeaveConfirm.gameObject.SetActive(false);
    }

    public void OnLeaveCancel()
    {
        // Drops both pending actions so the next confirmation starts clean.
        _isLeavingGame = false;
        _isQuittingGame = false;
        LeaveConfirm.gameObject.SetActive(false);
    }

    /// <summary>
    /// Any matchmaking is left first. The tutorial branch then returns to the campaign map, and the
    /// plant hunt branch (sequence type None) exits to the main menu. For any other sequence type
    /// only the steps before the type check run.
    /// </summary>
    public void OnSettingsMainMenu()
    {
        if (PlatformManager.Instance.InMatchmaker)
        {
            PlatformManager.Instance.LeaveMatch();
        }

        // The quit event is sent only for a sequence in the play space that has not finished and
        // whose active phase is GAME_END.
        if (EvoManager.Instance.PlaySpaceController != null &&
          EvoManager.Instance.PlaySpaceController.IsSequenceMode &&
          !EvoManager.Instance.PlaySpaceController.SequenceManager.HasFinished &&
          EvoManager.Instance.EvoAPI.ActivePhase == Phase.GAME_END)
        {
            EvoManager.Instance.PlaySpaceController.SequenceManager.SendSequenceQuitEvent();
        }
        Shadow.gameObject.SetActive(false);

        if (PlatformManager.Instance.SelectedSequenceType == EvoSequence.SequenceType.Tutorial)
        {
            // At progress 3 or below, the tutorial and saved-sequence state are all reset to their
            // start values before the map loads.
            if (PlatformManager.Instance.SelectedCampaignProgress <= 3)
            {
                PlatformManager.Instance.SelectedSequenceType = EvoSequence.SequenceType.None;
                PlatformManager.Instance.SavedSequence = null;
                PlatformManager.Instance.SavedSequenceIndex = -1;
                PlatformManager.Instance.TutorialProgress = 0;
                PlatformManager.Instance.TutorialProgressCached = 0;

                PlatformManager.Instance.LoadCampaignMap();
            }
            else // Already passed "Let's Begin"
            {
                // Leaving either training sequence clears the sequence type and saved sequence
                // before the map loads.
                if(PlatformManager.Instance.SelectedSequenceIndex == SEQUENCE_START_TRAINING || PlatformManager.Instance.SelectedSequenceIndex == SEQUENCE_ADVANCED_TRAINING) // Taking the Training Sequence. Same parent of Taking the Second Exam
                {
                    if (PlatformManager.Instance.SelectedCampaignProgress == 8) // Currently taking "Second Trial"
                    {
                        PlatformManager.Instance.TutorialProgressCached = 8; // Make sure that you cannot retake the "First Trial"
                        PlatformManager.Instance.SelectedCampaignProgress = 9; // Ensures that we are at the point of leaving the "Second Trial" at the elimination round
                    }

                    PlatformManager.Instance.SelectedSequenceType = EvoSequence.SequenceType.None;
                    PlatformManager.Instance.SavedSequence = null;
                    PlatformManager.Instance.SavedSequenceIndex = -1;
                    PlatformManager.Instance.LoadCampaignMap();
                }
                else
                {
                    // Currently in the match
                    if (EvoManager.Instance.PlaySpaceController != null &&
                        EvoManager.Instance.PlaySpaceController.IsSequenceMode &&
                        EvoManager.Instance.EvoAPI.ActivePhase == Phase.GAME_END)
                    {
                        EvoManager.Instance.PlaySpaceController.SequenceManager.SelectOption(0); // Go back to map
                    }
                    else
                    {
                        // Outside an ended sequence match, the type is reset and the map loads
                        // directly, while the saved sequence is kept.
                        PlatformManager.Instance.SelectedSequenceType = EvoSequence.SequenceType.None;
                        PlatformManager.Instance.LoadCampaignMap();
                    }
                }
            }
        }

        else if (PlatformManager.Instance.SelectedSequenceType == EvoSequence.SequenceType.None) // Plant Hunt
        {
            PlatformManager.Instance.ExitToMainMenu();
        }
    }

    void OnSettingsQuit()
    {
        PlatformManager.Instance.QuitGame();
    }

    /// <summary>
    /// Converts a linear gain to decibels for the mixer: 1 gives 0 dB, 0.5 gives about -6 dB and
    /// 0.1 gives -20 dB. Zero or a negative value returns -80 dB, which avoids taking the log of
    /// zero.
    /// </summary>
    float LinearToDB(float linear)
    {
        if (linear > 0f)
        {
            return 20.0f * Mathf.Log10(linear);
        }
        else
        {
            return -80.0f;
        }
    }
}
