/*
 * Runs the campaign map screen. It turns pointer, pinch and scroll-wheel input into camera pans
 * and zooms. It sets each map marker's state from PlatformManager's campaign progress, animates a
 * path from the previous marker to the current one, and drives the difficulty, resume and paywall
 * dialogs before handing a chosen sequence to PlatformManager. Start prepares the camera and
 * overlays, then calls UpdateMap, which writes the map shader's progress, runs
 * PopulateCampaignMap, picks _currentLevel and _cachedLevel and calls ProgressToNextArea. That
 * method starts a coroutine which, after a delay, sets isDrawingPath; Update then grows the path
 * shader's _Progress until the timer runs out and calls FinishedProgressingToNextArea. Marker
 * selection fills _WHIndex and SequenceToLoad, and LoadLevel later reads both.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using EvoSequence;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CampaignMapInteractions : MonoBehaviour
{
    /// <summary>
    /// ZoomedIn uses orthographic size 2.5 with the wide pan clamp, and ZoomedOut uses size 5 with
    /// the narrow one. DragHandler only starts a pan, and PinchHandler only zooms, in these two
    /// states, so TutorialLocked and Transitioning block both until a tween's OnComplete sets a new
    /// state.
    /// </summary>
    public enum ZoomStates
    {
        ZoomedIn,
        ZoomedOut,
        TutorialLocked,
        Transitioning
    }

    /// <summary>
    /// Localization term whose translation is put into every Resources sprite path in Start, so
    /// each language can load its own button and title art.
    /// </summary>
    private const string IMAGE_PATH = "Image_Path";
    private const string RESTART_SEQUENCE = "Restart_Sequence";
    /// <summary>
    /// MasterAudio sound group names. The trail sound starts when the path begins drawing, and
    /// Update stops it when the drawing timer ends.
    /// </summary>
    private const string SFX_BUTTON_HOVER = "MM Hover";
    private const string SFX_BUTTON_SELECT = "MM Select";
    private const string SFX_TRAIL = "Trail";
    private const string SFX_WH_SELECT = "Watering Hole Select";

    public MeshRenderer CampaignMapRenderer;
    public MeshRenderer PathRenderer;
    /// <summary>
    /// ProgressToNextArea indexes entries 0, 1 and 2 directly, so the array needs at least three
    /// renderers.
    /// </summary>
    public MeshRenderer[] PathRenderers;
    /// <summary>
    /// Per-renderer copy of the map material, taken in Start. UpdateMap writes its _Progress float.
    /// </summary>
    private Material _CampaignMapMaterial;
    private Camera _CampaignCam;
    private Transform _CampaignCamTransform;
    private bool _InteractableSelected = false;
    /// <summary>
    /// Becomes true in DragHandler once a held pointer has moved more than 10 screen units from
    /// where it went down. It is cleared on release. While it is true, pinches are ignored.
    /// </summary>
    private bool _PanningMap = false;
    public Canvas HUDCanvas;
    public AspectRatioFitter RatioController;
    public RectTransform InfoPanel;
    public Localize InfoPanelTitle;
    public TextMeshProUGUI InfoPanelDescriptionTMPro;
    public Localize InfoPanelDescription;
    public ScriptedSequence SequenceToLoad;
    /// <summary>
    /// Screen position of the last press. During a pan it is replaced after every step, so each
    /// drag event moves the camera only by the change since the previous event.
    /// </summary>
    public Vector3 CachedPointerPosition;
    public float ZoomSpeed = 4f;
    /// <summary>
    /// Multiplies the drag distance in screen units into camera movement. The camera moves opposite
    /// to the finger, so the map appears to follow it.
    /// </summary>
    public float PanSpeed;
    /// <summary>
    /// Half-widths of the box the camera position is clamped into. UpdateCamConstraints overwrites
    /// them, so values set in the Inspector do not last past Start.
    /// </summary>
    public float CamConstraintX;
    public float CamConstraintY;
    /// <summary>
    /// Parsed from the selected marker's GameObject name. It is used as an index into
    /// WateringHoles, as the selected sequence index, and for the paywall check in LoadLevel.
    /// </summary>
    private int _WHIndex;
    private Biome _Biome;
    public ZoomStates ZoomState;
    public Vector3 TutorialLockPosition;
    public Text CurrentCampaignProgressLabel;
    public Text CachedCampaignProgressLabel;
    public Text AreWeOnboardedLabel;
    public Text SetCampaignProgressLabel;
    /// <summary>
    /// The list position of each marker must match its numeric name, because InputDownHandler
    /// selects WateringHoles[_WHIndex] after parsing the name. UpdateMap reads up to index 24 once
    /// progress reaches 25.
    /// </summary>
    public List<CampaignMapInteractableObject> WateringHoles;
    public CampaignMapInteractableObject BaseCamp;
    public CampaignMapInteractableObject Boat;
    /// <summary>
    /// Destination of the path animation. Its PathPercent is where the shader progress ends.
    /// </summary>
    private CampaignMapInteractableObject _currentLevel;
    /// <summary>
    /// Origin of the path animation. Its PathPercent is where the shader progress starts.
    /// </summary>
    private CampaignMapInteractableObject _cachedLevel;
    /// <summary>
    /// Seconds taken by both the path drawing and the camera tween. It is the divisor of the path
    /// rate, so a zero value gives an infinite or NaN rate.
    /// </summary>
    public float TravelTime;
    /// <summary>
    /// Delay in the coroutine before the path starts drawing and the camera starts moving.
    /// </summary>
    public float TimeToWaitBeforeDrawingPath;
    /// <summary>
    /// Tells Update to advance the path shader each frame. It is only set after the coroutine's
    /// delay.
    /// </summary>
    private bool isDrawingPath = false;
    private float pathDrawingTimer;
    /// <summary>
    /// Shader progress units per second, so that the path goes from the origin's PathPercent to the
    /// destination's in TravelTime seconds.
    /// </summary>
    private float _rateOfPathIncreaseWhenUpdating;

    public GameInvitationDialog InviteDialog;

    public Button BackButton;
    public Button SettingsButton;
    public Button PlayNowButton;
    public Button DifficultyOpenButton;
    public GameObject DifficultyDialog;
    public Image DifficultyTitle;
    public Button DifficultyNormalButton;
    public Button DifficultyBrutalButton;
    public Button DifficultySaveButton;
    public GameObject DifficultyUnlockDialog;
    public Button DifficultyUnlockButton;

    public GameObject YesNoAlert;
    public Image YesNoTitle;
    public Localize YesNoText;
    public Button YesNoButtonNo;
    public Button YesNoButtonYes;

    /// <summary>
    /// Difficulty chosen in the open dialog. It is written to SequenceHardMode only by
    /// OnDifficultySaveClick.
    /// </summary>
    private bool _isBrutalPending = false;

    /// <summary>
    /// Tracks one claimed pointer at a time. _inputID is -1 for the mouse and a finger ID for
    /// touches.
    /// </summary>
    private bool _inputDown;
    private int _inputID;

    /// <summary>
    /// GameID of the last invitation shown. Comparing against it makes the invite dialog open once
    /// for each new invitation.
    /// </summary>
    private string _invitationID = null;
    /// <summary>
    /// Set once the map leaves for the main menu because of an invitation. After that, Update skips
    /// everything past path drawing.
    /// </summary>
    private bool _invitationAccepted = false;

    /// <summary>
    /// Loaded in Start from the localized paths. OnDifficultySaveClick swaps these between the open
    /// button's normal and brutal looks.
    /// </summary>
    private Sprite DifficultyOpenNormalDefault;
    private Sprite DifficultyOpenNormalHover;
    private Sprite DifficultyOpenBrutalDefault;
    private Sprite DifficultyOpenBrutalHover;

    /// <summary>
    /// On/off pairs that show which difficulty toggle is selected in the dialog.
    /// </summary>
    private Sprite DifficultyNormalOn;
    private Sprite DifficultyNormalOff;
    private Sprite DifficultyBrutalOn;
    private Sprite DifficultyBrutalOff;

    /// <summary>
    /// Overlays created from Resources and parented under RatioController. Each one is only
    /// instantiated in the case that needs it.
    /// </summary>
    private TrailerViewer _trailerViewer;
    private CampaignInitialScreen _initialScreen;
    private CampaignEndingScreen _endingScreen;
    private OnboardingScreen _onboardingScreen;
    private PaywallScreen _paywallDialog;

    //boat vars
    public Transform CampaignBoatStartingPoint;
    public Transform CampaignBoatDestination;
    public Transform CampaignBoat;

    /// <summary>
    /// Called by Update when the path timer runs out. For a watering hole it loads that hole's
    /// sequence, opens the info panel and marks the hole selected. For the base camp it opens the
    /// onboarding overlay. For any other type of marker, such as the boat, it does nothing.
    /// </summary>
    private void FinishedProgressingToNextArea()
    {
        
        if (_currentLevel.CampaignMapInteractableObjectType == CampaignMapInteractableObject.CampaignMapInteractableObjectTypes.WateringHole)
        {
            // int.Parse throws if the marker's name is not a whole number, so watering hole
            // objects must be named by their index.
            _WHIndex = int.Parse(_currentLevel.gameObject.name);
            // Pads the index to two digits: a hole named "7" loads Tutorial07 and one named "12"
            // loads Tutorial12.
            string prefix = _WHIndex < 10 ? "0" + _WHIndex.ToString() : _WHIndex.ToString();
            string sequencePath = "ScriptedSequence/Sequences/Tutorial/ScriptedSequences/Tutorial" + prefix;
            SequenceToLoad = Resources.Load<ScriptedSequence>(sequencePath);
            _InteractableSelected = true;

            // Handle Water Hole adjustments
            DisplayWateringHoleInfo();
            // Only Complete and Discovered have selected variants. Other states are left
            // unchanged, but UpdateInteractable still refreshes the marker.
            if (_currentLevel.CampaignMapInteractableObjectState == CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Complete)
                _currentLevel.CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.CompleteAndSelected;
            else if (_currentLevel.CampaignMapInteractableObjectState == CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Discovered)
                _currentLevel.CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.DiscoveredAndSelected;

            _currentLevel.UpdateInteractable();
        
        }
        else if (_currentLevel == BaseCamp)
        {
            // The onboarding screen is created each time the path arrives at the base camp, and it
            // gets this map as its Parent.
            _onboardingScreen = Instantiate(Resources.Load<OnboardingScreen>("ScriptedSequence/UI/Onboarding"));
            _onboardingScreen.transform.SetParent(RatioController.transform, false);
            _onboardingScreen.Parent = this;
            _onboardingScreen.gameObject.SetActive(true);
        }
        
        
    }

    /// <summary>
    /// Both this and SetCachedLevel must be called before ProgressToNextArea, which reads both
    /// fields.
    /// </summary>
    public void SetCurrentLevel(CampaignMapInteractableObject current)
    {
        _currentLevel = current;
    }

    public void SetCachedLevel(CampaignMapInteractableObject cached)
    {
        _cachedLevel = cached;
    }

    // Use this for initialization
    private void Start()
    {
        // Safety so adventure can't reset to 0 if set to other than tut intro
        if (PlatformManager.Instance.SelectedCampaignProgress <= 1)
        {
            // Progress 1, and any negative value, becomes 0 here. Start's later check of "<= 1"
            // therefore takes the trailer branch for both 0 and 1.
            PlatformManager.Instance.SelectedCampaignProgress = 0;
        }

        // Caps the UI aspect at 16:9. A 21:9 screen (about 2.33) gets about 1.78, while a 4:3
        // screen keeps 1.33.
        RatioController.aspectRatio = Camera.main.aspect > MAX_RATIO ? MAX_RATIO : Camera.main.aspect;

        // Renderer.material gives the map its own material instance, so the _Progress values set
        // by UpdateMap touch only this mesh.
        _CampaignMapMaterial = CampaignMapRenderer.material;
        _CampaignCam = Camera.main;
        _CampaignCamTransform = Camera.main.transform;

        InfoPanel.gameObject.SetActive(false);

        // Starts zoomed in at the same size PinchHandler uses, and sets the matching wide clamp
        // and ZoomedIn state.
        _CampaignCam.orthographicSize = 2.5f;
        ZoomedInComplete();

        // These branches exclude each other. Progress 0 or 1 shows the trailer. Progress above 3
        // without onboarding hides Back. Progress exactly 25 with the campaign not yet completed
        // shows the ending screen. So at progress 25 without onboarding, no ending screen is
        // created.
        if (PlatformManager.Instance.SelectedCampaignProgress <= 1)
        {
            _trailerViewer = Instantiate(Resources.Load<TrailerViewer>("ScriptedSequence/UI/TrailerViewer"));
            _trailerViewer.Parent = this;
            _trailerViewer.transform.SetParent(RatioController.transform, false);

            BackButton.gameObject.SetActive(false);
        }
        else if (PlatformManager.Instance.SelectedCampaignProgress > 3 && !PlatformManager.Instance.Onboarded)
        {
            BackButton.gameObject.SetActive(false);
        }
        else if (PlatformManager.Instance.SelectedCampaignProgress == 25 && !PlatformManager.Instance.SelectedCampaignCompleted)
        {
            _endingScreen = Instantiate(Resources.Load<CampaignEndingScreen>("ScriptedSequence/UI/CampaignEnding"));
            _endingScreen.transform.SetParent(RatioController.transform, false);
        }
        // Kept only while the platform is locked. When it is null, ShowPaywall does nothing and
        // Update's paid check is skipped.
        if (!PlatformManager.Instance.PlatformUnlocked)
        {
            _paywallDialog = Instantiate(Resources.Load<PaywallScreen>("ScriptedSequence/UI/Paywall"));
            _paywallDialog.CampaignManager = this;
            _paywallDialog.transform.SetParent(RatioController.transform, false);
        }

        // Runs before any sprites load, and it may already start the path animation coroutine.
        UpdateMap();

        DifficultyOpenNormalDefault = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Campaign/Button_Normal_Default");
        DifficultyOpenNormalHover = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Campaign/Button_Normal_Hover");

        DifficultyOpenBrutalDefault = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Campaign/Button_Brutal_Default");
        DifficultyOpenBrutalHover = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Campaign/Button_Brutal_Hover");

        DifficultyNormalOn = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Campaign/Button_Difficulty_Normal_On");
        DifficultyNormalOff = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Campaign/Button_Difficulty_Normal_Off");

        DifficultyBrutalOn = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Campaign/Button_Difficulty_Brutal_On");
        DifficultyBrutalOff = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Campaign/Button_Difficulty_Brutal_Off");

        // The difficulty button appears only from progress 4 once onboarded. CompleteOnboarding
        // shows it later for players who onboard on this screen.
        DifficultyOpenButton.gameObject.SetActive(PlatformManager.Instance.SelectedCampaignProgress >= 4 && PlatformManager.Instance.Onboarded);

        DifficultyOpenButton.image.sprite = PlatformManager.Instance.SequenceHardMode ? DifficultyOpenBrutalDefault : DifficultyOpenNormalDefault;
        DifficultyOpenButton.spriteState = new SpriteState() { highlightedSprite = PlatformManager.Instance.SequenceHardMode ? DifficultyOpenBrutalHover : DifficultyOpenNormalHover };

        DifficultyTitle.sprite = Resources.Load<Sprite>("UI/Titles/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Title_Difficulty_Settings");

        PlayNowButton.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Campaign/Button_Play_Now_Default");
        PlayNowButton.spriteState = new SpriteState() { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Campaign/Button_Play_Now_Hover") };

        // The unlock dialog's button reuses the Play Now art and hover state.
        DifficultyUnlockButton.image.sprite = PlayNowButton.image.sprite;
        DifficultyUnlockButton.spriteState = PlayNowButton.spriteState;


        DifficultySaveButton.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Campaign/Button_Save_Default");
        DifficultySaveButton.spriteState = new SpriteState() { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Campaign/Button_Save_Hover") };

        // The dialog toggles start out showing the saved mode, not a pending choice.
        DifficultyNormalButton.image.sprite = PlatformManager.Instance.SequenceHardMode ? DifficultyNormalOff : DifficultyNormalOn;
        DifficultyBrutalButton.image.sprite = PlatformManager.Instance.SequenceHardMode ? DifficultyBrutalOn : DifficultyBrutalOff;

        YesNoTitle.sprite = Resources.Load<Sprite>("UI/Titles/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Title_Resume_Game");
        YesNoText.SetTerm(RESTART_SEQUENCE);

        YesNoButtonNo.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Discard_Default");
        YesNoButtonNo.spriteState = new SpriteState() { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Discard_Hover") };

        YesNoButtonYes.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Resume_Default");
        YesNoButtonYes.spriteState = new SpriteState() { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Resume_Hover") };
    }

    void OnEnable()
    {
        // The gesture events are reached through the IT_Gesture type, so OnDisable removes the
        // same handlers to keep a disabled map from reacting. Drag start and drag updates share
        // one handler.
        IT_Gesture.onMouse1DownE += OnMouse1Down;
        IT_Gesture.onMouse1UpE += OnMouse1Up;
        IT_Gesture.onTouchDownE += OnTouchDown;
        IT_Gesture.onTouchUpE += OnTouchUp;
        IT_Gesture.onDraggingStartE += OnDrag;
        IT_Gesture.onDraggingE += OnDrag;
        IT_Gesture.onPinchE += OnPinch;
    }

    void OnDisable()
    {
        IT_Gesture.onMouse1DownE -= OnMouse1Down;
        IT_Gesture.onMouse1UpE -= OnMouse1Up;
        IT_Gesture.onTouchDownE -= OnTouchDown;
        IT_Gesture.onTouchUpE -= OnTouchUp;
        IT_Gesture.onDraggingStartE -= OnDrag;
        IT_Gesture.onDraggingE -= OnDrag;
        IT_Gesture.onPinchE -= OnPinch;
    }

    /// <summary>
    /// Brings back the buttons that Start hid, zooms the camera out to the island view and rebuilds
    /// the map state.
    /// </summary>
    public void CompleteOnboarding()
    {
        DifficultyOpenButton.gameObject.SetActive(true);
        BackButton.gameObject.SetActive(true);
        SettingsButton.gameObject.SetActive(true);
        TransitionToIslandReveal();
        UpdateMap();
        Debug.Log(PlatformManager.Instance.Onboarded);
    }

    public void OnButtonHover()
    {
        MasterAudio.PlaySoundAndForget(SFX_BUTTON_HOVER);
    }

    public void OnButtonSelect()
    {
        MasterAudio.PlaySoundAndForget(SFX_BUTTON_SELECT);
    }

    /// <summary>
    /// Maps the saved progress to the map shader's progress value: 0 and 1 give 1, 2 and 3 pass
    /// through, and 4 or more add one (4 gives 5, 10 gives 11). It then sets marker states and
    /// picks the origin and destination for the path animation.
    /// </summary>
    private void UpdateMap()
    {
        // Snaps the camera to the tutorial framing at once, with no tween.
        if (!PlatformManager.Instance.Onboarded)
        {
            SetTutorialLockCam();
        }

        int progression = 0;

        if (PlatformManager.Instance.SelectedCampaignProgress == 0 || PlatformManager.Instance.SelectedCampaignProgress == 1)
        {
            progression = 1;
        }
        else if (PlatformManager.Instance.SelectedCampaignProgress < 4)
        {
            progression = PlatformManager.Instance.SelectedCampaignProgress;
        }
        else if (PlatformManager.Instance.SelectedCampaignProgress >= 4)
        {
            progression = PlatformManager.Instance.SelectedCampaignProgress + 1;
        }

        _CampaignMapMaterial.SetFloat("_Progress", progression);

        PopulateCampaignMap();

        // At progress 4, an onboarded player travels from the base camp to hole 4. A player not
        // yet onboarded travels from the cached hole to the base camp. Either pair matches a
        // specific branch in ProgressToNextArea.
        if (PlatformManager.Instance.SelectedCampaignProgress == 4)
        {
            if(PlatformManager.Instance.Onboarded)
            {
                SetCurrentLevel(WateringHoles[PlatformManager.Instance.SelectedCampaignProgress]);
                SetCachedLevel(BaseCamp);
            }
            else
            {
                SetCurrentLevel(BaseCamp);
                SetCachedLevel(WateringHoles[PlatformManager.Instance.SelectedCampaignProgressCached]);
            }
            

            ProgressToNextArea();

        }
        else if (PlatformManager.Instance.SelectedCampaignProgress == 0 || PlatformManager.Instance.SelectedCampaignProgress == 1)
        {
            // Only the origin is set here and no path is started. SetNextAreaToExperiencedPlayer
            // and SetNextAreaToNovicePlayer set the destination themselves and call
            // ProgressToNextArea after this runs.
            SetCachedLevel(Boat);
        }
        else
        {
            // Progress values of 25 and above are clamped to the last hole index, 24.
            SetCurrentLevel(WateringHoles[PlatformManager.Instance.SelectedCampaignProgress < 25 ? PlatformManager.Instance.SelectedCampaignProgress : 24]);
            SetCachedLevel(WateringHoles[PlatformManager.Instance.SelectedCampaignProgressCached < 25 ? PlatformManager.Instance.SelectedCampaignProgressCached : 24]);

            ProgressToNextArea();
        }
    }

    /// <summary>
    /// Sets the destination before UpdateMap, because UpdateMap leaves _currentLevel alone at
    /// progress 0 and only sets the Boat as origin. The Boat-to-hole-0 branch then starts the path
    /// at 0.27.
    /// </summary>
    public void SetNextAreaToExperiencedPlayer()
    {
        SetCurrentLevel(WateringHoles[0]);
        PlatformManager.Instance.SelectedCampaignProgress = 0;

        UpdateMap();
        ProgressToNextArea();
    }

    /// <summary>
    /// Same sequence as the experienced path, but it ends at hole 1 and progress 1, which uses the
    /// second path mesh.
    /// </summary>
    public void SetNextAreaToNovicePlayer()
    {
        SetCurrentLevel(WateringHoles[1]);
        PlatformManager.Instance.SelectedCampaignProgress = 1;

        UpdateMap();
        ProgressToNextArea();
    }

    /// <summary>
    /// Picks which path meshes are visible and which one animates, based on the origin and
    /// destination pair. Pairs not listed show all three meshes, animate the third and move the
    /// camera. It then sets the starting progress and the rate. For example, with origin 0.2,
    /// destination 0.3 and TravelTime 2, the rate is 0.05 per second.
    /// </summary>
    public void ProgressToNextArea()
    {
        bool moveCam = false;
        float newStartingPointProgress = _cachedLevel.PathPercent;
        if (_cachedLevel == Boat && _currentLevel == WateringHoles[0])
        {
            PathRenderers[0].gameObject.SetActive(true);
            PathRenderers[1].gameObject.SetActive(false);
            PathRenderers[2].gameObject.SetActive(false);
            PathRenderer = PathRenderers[0];
            newStartingPointProgress = 0.27f;

        }
        else if (_cachedLevel == Boat && _currentLevel == WateringHoles[1])
        {
            PathRenderers[0].gameObject.SetActive(false);
            PathRenderers[1].gameObject.SetActive(true);
            PathRenderers[2].gameObject.SetActive(false);
            PathRenderer = PathRenderers[1];

        }
        else if (_cachedLevel == WateringHoles[1] && _currentLevel == WateringHoles[2])
        {
            PathRenderers[0].gameObject.SetActive(false);
            PathRenderers[1].gameObject.SetActive(true);
            PathRenderers[2].gameObject.SetActive(false);
            PathRenderer = PathRenderers[1];
        }
        else if (_cachedLevel == WateringHoles[2] && _currentLevel == WateringHoles[3])
        {
            PathRenderers[0].gameObject.SetActive(false);
            PathRenderers[1].gameObject.SetActive(true);
            PathRenderers[2].gameObject.SetActive(false);
            PathRenderer = PathRenderers[1];
        }
        else if (_cachedLevel == WateringHoles[3] && _currentLevel == BaseCamp)
        {
            Debug.LogWarning("Testing 1 2 3");
            PathRenderers[0].gameObject.SetActive(false);
            PathRenderers[1].gameObject.SetActive(true);
            PathRenderers[2].gameObject.SetActive(false);
            PathRenderer = PathRenderers[1];
        }
        else if (_cachedLevel == WateringHoles[0] && _currentLevel == BaseCamp)
        {
            PathRenderers[0].gameObject.SetActive(true);
            PathRenderers[1].gameObject.SetActive(false);
            PathRenderers[2].gameObject.SetActive(false);
            PathRenderer = PathRenderers[0];
        }
        else if (_cachedLevel == BaseCamp && _currentLevel == WateringHoles[4])
        {
            PathRenderers[0].gameObject.SetActive(true);
            PathRenderers[1].gameObject.SetActive(true);
            PathRenderers[2].gameObject.SetActive(true);
            PathRenderer = PathRenderers[2];
            moveCam = true;
        }
        else
        {
            PathRenderers[0].gameObject.SetActive(true);
            PathRenderers[1].gameObject.SetActive(true);
            PathRenderers[2].gameObject.SetActive(true);
            PathRenderer = PathRenderers[2];
            moveCam = true;
        }

        // Writes to sharedMaterial, so every renderer using that material sees the value. This
        // differs from the map, which uses its own instance.
        PathRenderer.sharedMaterial.SetFloat("_Progress", _cachedLevel.PathPercent);
        _rateOfPathIncreaseWhenUpdating = (_currentLevel.PathPercent - _cachedLevel.PathPercent) / TravelTime;

        pathDrawingTimer = TravelTime;

        StartCoroutine(ProgressToNextAreaCo(moveCam));
    }

    private IEnumerator ProgressToNextAreaCo(bool moveCam)
    {
        // Camera targets come from the progress indices, not from _currentLevel and _cachedLevel.
        // At progress 25 or above, both indices become 24.
        int currentIndex = PlatformManager.Instance.SelectedCampaignProgress < 25 ? PlatformManager.Instance.SelectedCampaignProgress : 24;
        int cachedIndex = PlatformManager.Instance.SelectedCampaignProgress < 25 ? PlatformManager.Instance.SelectedCampaignProgressCached : 24;

        if (moveCam)
        {
            // Snaps the camera to the origin hole, clamped to the current pan box. The camera is
            // kept at z = -10.
            _CampaignCamTransform.position = new Vector3(Mathf.Clamp(WateringHoles[cachedIndex].transform.position.x, -CamConstraintX, CamConstraintX), Mathf.Clamp(WateringHoles[cachedIndex].transform.position.y, -CamConstraintY, CamConstraintY), -10f);
        }

        yield return new WaitForSeconds(TimeToWaitBeforeDrawingPath);

        if (moveCam)
        {
            // The tween is linear over TravelTime, so the camera arrives as the path finishes
            // drawing.
            _CampaignCamTransform.DOMove(new Vector3(Mathf.Clamp(WateringHoles[currentIndex].transform.position.x, -CamConstraintX, CamConstraintX), Mathf.Clamp(WateringHoles[currentIndex].transform.position.y, -CamConstraintY, CamConstraintY), -10f), TravelTime).SetEase(Ease.Linear);
        }
        MasterAudio.PlaySoundAndForget(SFX_TRAIL);
        // Update's countdown only starts here, even though ProgressToNextArea already set
        // pathDrawingTimer.
        isDrawingPath = true;

        yield return null;
    }

    /// <summary>
    /// Moves the boat from its start point to its destination over 2 seconds. It sets progress to 0
    /// for advanced players and 1 otherwise. UpdateMap then only sets the Boat as origin, so no
    /// path is drawn until a destination is chosen.
    /// </summary>
    public void SailBoat(bool advanced)
    {
        CampaignBoat.position = CampaignBoatStartingPoint.position;
        CampaignBoat.DOMove(CampaignBoatDestination.position, 2);
        PlatformManager.Instance.SelectedCampaignProgress = advanced? 0 : 1;

        UpdateMap();
    }

    /// <summary>
    /// Sets marker states in several passes, and later passes overwrite earlier ones. At progress 5
    /// with onboarding, the base camp becomes Discovered, holes 7 and above Future, hole 5
    /// Discovered, hole 6 Upcoming and holes 0 to 4 Complete. Hole 0 is not assigned here at
    /// progress 0, so it keeps its existing state.
    /// </summary>
    public void PopulateCampaignMap()
    {
        if (PlatformManager.Instance.SelectedCampaignProgress == 0)
        {
            BaseCamp.CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Upcoming;
        }
        else if (PlatformManager.Instance.SelectedCampaignProgress == 1)
        {
            BaseCamp.CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Future;
        }
        else if (PlatformManager.Instance.SelectedCampaignProgress == 2)
        {
            BaseCamp.CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Future;
        }
        else if (PlatformManager.Instance.SelectedCampaignProgress == 3)
        {
            BaseCamp.CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Upcoming;
        }
        else
        {
            BaseCamp.CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Discovered;
        }

        int index = 0;

        if (PlatformManager.Instance.SelectedCampaignProgress == 0)
        {
            WateringHoles[1].CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Future;
            WateringHoles[2].CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Future;
            WateringHoles[3].CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Future;

            // At progress 0, holes from index 5 onward become Future.
            index = PlatformManager.Instance.SelectedCampaignProgress + 5;
        }
        else
        {
            if (PlatformManager.Instance.SelectedCampaignProgress < 4) //This means the player is on watering holes 1-3 since the ground breaking does not count as a WateringHole
            {
                WateringHoles[0].CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Future;
            }

            // For other progress values, holes from progress + 2 onward become Future. At progress
            // 10, that means index 12 and up.
            index = PlatformManager.Instance.SelectedCampaignProgress + 2;
        }

        if (index < WateringHoles.Count)
        {
            for (int i = index; i < WateringHoles.Count; i++)
            {
                WateringHoles[i].CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Future;
            }
        }

        // Progress 0 and 3 both lead towards the base camp, so hole 4 and the base camp are marked
        // Upcoming.
        if (PlatformManager.Instance.SelectedCampaignProgress == 0 || PlatformManager.Instance.SelectedCampaignProgress == 3)
        {
            WateringHoles[4].CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Upcoming;
            BaseCamp.CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Upcoming;
        }
        else if (PlatformManager.Instance.SelectedCampaignProgress < (WateringHoles.Count - 1))
        {
            WateringHoles[PlatformManager.Instance.SelectedCampaignProgress].CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Discovered;
            WateringHoles[PlatformManager.Instance.SelectedCampaignProgress + 1].CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Upcoming;
        }

        if (PlatformManager.Instance.SelectedCampaignProgress == 0 || PlatformManager.Instance.SelectedCampaignProgress == 1)
        {
            // Do nothing
        }
        else if (PlatformManager.Instance.SelectedCampaignProgress == 2)
        {
            WateringHoles[1].CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Complete;
        }
        else if (PlatformManager.Instance.SelectedCampaignProgress == 3)
        {
            WateringHoles[1].CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Complete;
            WateringHoles[2].CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Complete;
        }
        else
        {
            // Before onboarding, the hole states at progress 4 or more depend on the branch taken.
            // A cached progress of 0 (the experienced route) completes only hole 0. Any other
            // value completes holes 1 to 3 and leaves hole 0 Future.
            if (!PlatformManager.Instance.Onboarded)
            {
                if (PlatformManager.Instance.SelectedCampaignProgressCached == 0)
                {
                    WateringHoles[0].CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Complete;
                    WateringHoles[1].CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Future;
                    WateringHoles[2].CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Future;
                    WateringHoles[3].CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Future;
                }
                else
                {
                    WateringHoles[0].CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Future;
                    WateringHoles[1].CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Complete;
                    WateringHoles[2].CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Complete;
                    WateringHoles[3].CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Complete;
                }
            }
            else
            {
                // Completes every hole below the current progress, stopping at the list's end if
                // progress is larger.
                for (int i = 0; i < PlatformManager.Instance.SelectedCampaignProgress && i < WateringHoles.Count; i++)
                {
                    WateringHoles[i].CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Complete;
                }
            }
        }

        // States are only applied to the visuals after every pass is done, so each marker is
        // refreshed once with its final state.
        for (int i = 0; i < WateringHoles.Count; i++)
        {
            WateringHoles[i].UpdateInteractable();
        }

        BaseCamp.UpdateInteractable();
    }

    /// <summary>
    /// Used as a tween OnComplete callback, so the state leaves Transitioning only when the zoom
    /// finishes.
    /// </summary>
    private void ZoomedInComplete()
    {
        UpdateCamConstraints(true);
        ZoomState = ZoomStates.ZoomedIn;
    }

    private void ZoomedOutComplete()
    {
        UpdateCamConstraints(false);
        ZoomState = ZoomStates.ZoomedOut;
    }

    /// <summary>
    /// The zoomed-out view shows more of the map, so it gets the tighter clamp to keep the view
    /// from going past the map's edges.
    /// </summary>
    private void UpdateCamConstraints(bool isZoomedIn)
    {
        if (isZoomedIn)
        {
            CamConstraintX = 5.7f;
            CamConstraintY = 7.65f;
        }
        else
        {
            CamConstraintX = 1.4f;
            CamConstraintY = 5.3f;
        }
    }

    /// <summary>
    /// Matches the framing that TransitionToTutorialLock tweens to over one second.
    /// </summary>
    private void SetTutorialLockCam()
    {
        _CampaignCam.orthographicSize = 2.5f;
        _CampaignCamTransform.position = new Vector3(-4.25f, -6.75f, -10f);
        ZoomState = ZoomStates.TutorialLocked;

    }

    /// <summary>
    /// ZoomState stays Transitioning until the move tween completes, which blocks pinch and pan
    /// until then.
    /// </summary>
    private void TransitionToTutorialLock()
    {
        _CampaignCam.DOOrthoSize(2.5f, 1f);
        _CampaignCamTransform.DOMove(new Vector3(-4.25f, -6.75f, -10f), 1f, false).OnComplete(TutorialLockComplete);
        ZoomState = ZoomStates.Transitioning;
    }

    private void TutorialLockComplete()
    {
        ZoomState = ZoomStates.TutorialLocked;
    }

    /// <summary>
    /// Tweens to size 5 at the corner of the zoomed-out clamp. ZoomState keeps its previous value,
    /// such as TutorialLocked, until ZoomedOutComplete runs.
    /// </summary>
    private void TransitionToIslandReveal()
    {
        _CampaignCam.DOOrthoSize(5, 1f);
        _CampaignCamTransform.DOMove(new Vector3(-1.4f, -5.3f, -10f), 1f, false).OnComplete(ZoomedOutComplete);
    }

    /// <summary>
    /// Path drawing runs before the invitation early return, so an animation in progress still
    /// finishes after an invitation is accepted.
    /// </summary>
    private void Update()
    {
        if (isDrawingPath)
        {
            pathDrawingTimer -= Time.deltaTime;
            // Reads the shader value back each frame and adds the rate times the frame time. At
            // 0.05 per second and 0.016 seconds, that adds 0.0008.
            float currentProgress = PathRenderer.sharedMaterial.GetFloat("_Progress");
            currentProgress += Time.deltaTime * _rateOfPathIncreaseWhenUpdating;
            PathRenderer.sharedMaterial.SetFloat("_Progress", currentProgress);
            if (pathDrawingTimer <= 0f)
            { 
                // Selection happens before the flag is cleared and the trail sound stops.
                FinishedProgressingToNextArea();
                isDrawingPath = false;
                MasterAudio.StopAllOfSound(SFX_TRAIL);
            };
        }

        if (_invitationAccepted)
            return;

        // Clearing the reference makes this run only once after payment. The onboarding screen, if
        // open, is told about it.
        if (_paywallDialog != null && _paywallDialog.Paid)
        {
            _paywallDialog = null;

            PlatformManager.Instance.LoadCampaignMap();
            if (_onboardingScreen != null)
            {
                _onboardingScreen.OnPaywallCompleted();
            }
        }

        // _invitationID starts as null, so the first invitation always opens the dialog. A later
        // invitation with a different GameID opens it again.
        if (PlatformManager.Instance.CurrentInvitation != null && !PlatformManager.Instance.CurrentInvitation.GameID.Equals(_invitationID))
        {
            _invitationID = PlatformManager.Instance.CurrentInvitation.GameID;
            InviteDialog.InitializeDialog();
        }
        else if (_invitationID != null && (PlatformManager.Instance.InPrivateGame))
        {
            _invitationAccepted = true;
            PlatformManager.Instance.LoadMainMenu();
        }

        // Scrolling down while zoomed in zooms out, and scrolling up while zoomed out zooms in.
        // Scrolling is ignored while a pointer is held.
        if (Input.mousePresent)
        {
            float mouseWheel = Input.GetAxis("Mouse ScrollWheel");

            if (!_inputDown)
            {
                if ((ZoomState == ZoomStates.ZoomedIn && mouseWheel < 0f) || (ZoomState == ZoomStates.ZoomedOut && mouseWheel > 0f))
                    PinchHandler();
            }
        }
    }

    #region --- Pointer Events ---

    /// <summary>
    /// Lets one pointer own input at a time. A press claims input if nothing holds it and it is not
    /// over UI. A drag passes while anything is held. A release passes only for the pointer that
    /// claimed it.
    /// </summary>
    private bool ShouldAllowPointerEvent(bool down, bool drag, int pointerID = -1)
    {
        if (down)
        {
            // Clears a mouse claim left over on a device with no mouse when a touch arrives, so
            // touches are not blocked forever.
            if (_inputDown && _inputID == -1 && pointerID >= 0 && !Input.mousePresent)
                _inputDown = false;
        }

        // Presses over UI elements are ignored, so tapping a button does not also select a marker
        // or start a pan.
        if (down && !_inputDown && !EventSystem.current.IsPointerOverGameObject(pointerID))
        {
            if ((pointerID >= 0 && Input.touchSupported) || (pointerID == -1 && Input.mousePresent))
            {
                _inputDown = true;
                _inputID = pointerID;
                return true;
            }
        }

        if (drag && _inputDown)
            return true;

        // A release from a different finger returns false and keeps the claim in place.
        if (!down && !drag && _inputDown && _inputID == pointerID)
        {
            _inputDown = false;
            return true;
        }

        return false;
    }

    private void OnDrag(DragInfo dragInfo)
    {
        // Drags pass no pointer ID, because the drag check only asks whether any claim is held.
        if (ShouldAllowPointerEvent(false, true))
            DragHandler(dragInfo.pos);
    }

    private void OnMouse1Down(Vector2 position)
    {
        if (ShouldAllowPointerEvent(true, false))
            InputDownHandler(position);
    }

    private void OnMouse1Up(Vector2 position)
    {
        if (ShouldAllowPointerEvent(false, false))
            InputUpHandler(position);
    }

    private void OnTouchDown(Touch touch)
    {
        if (ShouldAllowPointerEvent(true, false, touch.fingerId))
            InputDownHandler(touch.position);
    }

    private void OnTouchUp(Touch touch)
    {
        if (ShouldAllowPointerEvent(false, false, touch.fingerId))
            InputUpHandler(touch.position);
    }

    /// <summary>
    /// Once a pan has started, the camera moves by PanSpeed times the pointer's change, along its
    /// own axes, and is clamped back into the pan box. With PanSpeed 0.01 and a 50-unit move to the
    /// right, the camera moves 0.5 to the left.
    /// </summary>
    private void DragHandler(Vector2 position)
    {
        if (_PanningMap)
        {
            float movementAmtX = PanSpeed * (CachedPointerPosition.x - position.x);
            float movementAmtY = PanSpeed * (CachedPointerPosition.y - position.y);
            _CampaignCamTransform.Translate(movementAmtX, movementAmtY, 0f);
            _CampaignCamTransform.position = new Vector3(Mathf.Clamp(_CampaignCamTransform.position.x, -CamConstraintX, CamConstraintX), Mathf.Clamp(_CampaignCamTransform.position.y, -CamConstraintY, CamConstraintY), -10f);
            CachedPointerPosition = position;
        }
        else if (ZoomState == ZoomStates.ZoomedIn || ZoomState == ZoomStates.ZoomedOut)
        {
            float distDrag = Vector3.Distance(CachedPointerPosition, position);
            if (distDrag > 10)
                _PanningMap = true;
        }
    }

    /// <summary>
    /// Casts a ray from the press point to find a marker. A watering hole loads its sequence, shows
    /// its info panel and becomes the only selected marker. The base camp clears hole selections
    /// and selects itself, without changing _WHIndex or the panel.
    /// </summary>
    private void InputDownHandler(Vector2 position)
    {
        CachedPointerPosition = position;

        Ray cameraRay = _CampaignCam.ScreenPointToRay(position);
        RaycastHit hit;
        // The 10-unit ray length matters because the camera sits at z = -10, so markers must lie
        // within that distance in front of it.
        if (Physics.Raycast(cameraRay, out hit, 10f))
        {
            if (hit.collider.GetComponent<CampaignMapInteractableObject>())
            {
                CampaignMapInteractableObject campaignMapInteractableObject = hit.collider.GetComponent<CampaignMapInteractableObject>();

                if (campaignMapInteractableObject.CampaignMapInteractableObjectType == CampaignMapInteractableObject.CampaignMapInteractableObjectTypes.WateringHole)
                {
                    _WHIndex = int.Parse(campaignMapInteractableObject.gameObject.name);
                    string prefix = _WHIndex < 10 ? "0" + _WHIndex.ToString() : _WHIndex.ToString();
                    string sequencePath = "ScriptedSequence/Sequences/Tutorial/ScriptedSequences/Tutorial" + prefix;
                    SequenceToLoad = Resources.Load<ScriptedSequence>(sequencePath);
                    _InteractableSelected = true;
                    MasterAudio.PlaySoundAndForget(SFX_WH_SELECT);
                    DisplayWateringHoleInfo();

                    // Get rid of any other selected WHs
                    for (int i = 0; i < WateringHoles.Count; i++)
                    {
                        if (WateringHoles[i].CampaignMapInteractableObjectState == CampaignMapInteractableObject.CampaignMapInteractableObjectStates.CompleteAndSelected)
                        {
                            WateringHoles[i].CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Complete;
                            WateringHoles[i].UpdateInteractable();
                        }

                        if (WateringHoles[i].CampaignMapInteractableObjectState == CampaignMapInteractableObject.CampaignMapInteractableObjectStates.DiscoveredAndSelected)
                        {
                            WateringHoles[i].CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Discovered;
                            WateringHoles[i].UpdateInteractable();
                        }
                        
                    }

                    if(BaseCamp.CampaignMapInteractableObjectState == CampaignMapInteractableObject.CampaignMapInteractableObjectStates.DiscoveredAndSelected)
                    {
                        BaseCamp.CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Discovered;
                        BaseCamp.UpdateInteractable();
                    }

                    // The hole is looked up by its parsed name, so this depends on each name
                    // matching its list index.
                    if (WateringHoles[_WHIndex].CampaignMapInteractableObjectState == CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Complete)
                    {
                        WateringHoles[_WHIndex].CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.CompleteAndSelected;
                        WateringHoles[_WHIndex].UpdateInteractable();
                    }
                    else if (WateringHoles[_WHIndex].CampaignMapInteractableObjectState == CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Discovered)
                    {
                        WateringHoles[_WHIndex].CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.DiscoveredAndSelected;
                        WateringHoles[_WHIndex].UpdateInteractable();
                    }
                }
                else if (campaignMapInteractableObject.CampaignMapInteractableObjectType == CampaignMapInteractableObject.CampaignMapInteractableObjectTypes.BaseCamp)
                {
                    for (int i = 0; i < WateringHoles.Count; i++)
                    {
                        if (WateringHoles[i].CampaignMapInteractableObjectState == CampaignMapInteractableObject.CampaignMapInteractableObjectStates.CompleteAndSelected)
                        {
                            WateringHoles[i].CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Complete;
                            WateringHoles[i].UpdateInteractable();
                        }

                        if (WateringHoles[i].CampaignMapInteractableObjectState == CampaignMapInteractableObject.CampaignMapInteractableObjectStates.DiscoveredAndSelected)
                        {
                            WateringHoles[i].CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.Discovered;
                            WateringHoles[i].UpdateInteractable();
                        }
                    }

                    BaseCamp.CampaignMapInteractableObjectState = CampaignMapInteractableObject.CampaignMapInteractableObjectStates.DiscoveredAndSelected;
                    BaseCamp.UpdateInteractable();
                }
            }
        }
        else
        {
            // A miss does not hide the info panel or clear any marker's selected state.
            _InteractableSelected = false;
        }
    }

    private void InputUpHandler(Vector2 position)
    {
        // Releasing only ends panning. Selection happens on press.
        _PanningMap = false;
    }

    /// <summary>
    /// Pinches are ignored during a pan. Otherwise the pointer claim is released, so the rest of
    /// the gesture cannot start a pan.
    /// </summary>
    private void OnPinch(PinchInfo pinch)
    {
        if (!_PanningMap)
        {
            if (_inputDown)
                _inputDown = false;

            PinchHandler();
        }
    }

    /// <summary>
    /// Toggles between the two zoom levels. When zooming out, the tighter clamp is applied at once,
    /// and the camera glides into it while the size tweens. For example, x = 4.0 is moved to 1.4.
    /// When zooming in, only the size tweens, and the wider clamp takes effect when the tween
    /// completes.
    /// </summary>
    private void PinchHandler()
    {
        if (ZoomState == ZoomStates.ZoomedIn)
        {
            ZoomState = ZoomStates.Transitioning;
            UpdateCamConstraints(false);

            Vector3 pzDest = new Vector3(Mathf.Clamp(_CampaignCamTransform.position.x, -CamConstraintX, CamConstraintX), Mathf.Clamp(_CampaignCamTransform.position.y, -CamConstraintY, CamConstraintY), -10f);

            _CampaignCamTransform.DOMove(pzDest, 0.5f);
            _CampaignCam.DOOrthoSize(5f, 0.5f).OnComplete(ZoomedOutComplete);
        }
        else if (ZoomState == ZoomStates.ZoomedOut)
        {
            ZoomState = ZoomStates.Transitioning;

            _CampaignCam.DOOrthoSize(2.5f, 0.5f).OnComplete(ZoomedInComplete);
        }
    }

    #endregion

    public void CloseInfo()
    {
        InfoPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Highest aspect ratio passed to RatioController. MAX_PANEL_SIZE is the height in UI units
    /// that the info panel's top offset is measured from.
    /// </summary>
    const float MAX_RATIO = 16.0f / 9.0f;
    const float MAX_PANEL_SIZE = 167f;

    /// <summary>
    /// Needs SequenceToLoad to be set. The panel's top edge is placed at -(167 - description
    /// height), so a description with a preferred height of 60 gives -107, and longer text makes
    /// the panel taller.
    /// </summary>
    public void DisplayWateringHoleInfo()
    {
        InfoPanelTitle.SetTerm(SequenceToLoad.SequenceName);
        InfoPanelDescription.SetTerm(SequenceToLoad.SequenceDescription);

        InfoPanel.offsetMax = new Vector2(InfoPanel.offsetMax.x, -(MAX_PANEL_SIZE - InfoPanelDescriptionTMPro.preferredHeight));
        InfoPanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows the panel with whatever content it last held.
    /// </summary>
    public void DisplayBaseCampInfo()
    {
        InfoPanel.gameObject.SetActive(true);
    }

    public void DisplayPointOfInterestInfo()
    {
        InfoPanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// The initial campaign screen is created only after the trailer created in Start has finished.
    /// </summary>
    public void OnTrailerComplete()
    {
        _initialScreen = Instantiate(Resources.Load<CampaignInitialScreen>("ScriptedSequence/UI/CampaignInitial"));
        _initialScreen.CampaignMapInteractions = this;
        _initialScreen.transform.SetParent(RatioController.transform, false);
    }

    /// <summary>
    /// A locked platform opens the paywall. A player with no wins and at most 3 finished games gets
    /// the unlock dialog; for example, 0 wins and 4 games opens the real dialog. Otherwise the
    /// difficulty dialog opens, with the pending choice reset to the saved mode.
    /// </summary>
    public void OnDifficultyOpenClick()
    {
        if (!PlatformManager.Instance.PlatformUnlocked)
        {
            ShowPaywall();
        }
        else if (PlatformManager.Instance.StatWinsTotal <= 0 && PlatformManager.Instance.StatGamesFinished <= 3)
        {
            DifficultyUnlockDialog.gameObject.SetActive(true);
        }
        else
        {
            if (PlatformManager.Instance.SequenceHardMode)
            {
                // This analytics event is only sent when the saved mode is already brutal.
                var customEventParameters = new Dictionary<string, object>();
                customEventParameters.Clear();
                customEventParameters.Add("version", Application.version);
                customEventParameters.Add("os", SystemInfo.operatingSystem);
                customEventParameters.Add("normalProgress", PlatformManager.Instance.TutorialProgress);
                customEventParameters.Add("brutalProgress", PlatformManager.Instance.CampaignHardProgress);

                EvoAnalytics.LogCustomEvent("difficultyOpened", customEventParameters);
            }

            DifficultyDialog.gameObject.SetActive(true);
            _isBrutalPending = PlatformManager.Instance.SequenceHardMode;
        }
    }

    /// <summary>
    /// Changes only the pending choice and the toggle art. Nothing is saved until
    /// OnDifficultySaveClick.
    /// </summary>
    public void OnDifficultyNormalClick()
    {
        _isBrutalPending = false;

        DifficultyNormalButton.image.sprite = DifficultyNormalOn;
        DifficultyBrutalButton.image.sprite = DifficultyBrutalOff;
    }

    public void OnDifficultyBrutalClick()
    {
        _isBrutalPending = true;

        DifficultyNormalButton.image.sprite = DifficultyNormalOff;
        DifficultyBrutalButton.image.sprite = DifficultyBrutalOn;
    }

    /// <summary>
    /// Throws away the pending choice by redrawing the toggles from the saved mode. The next open
    /// resets _isBrutalPending.
    /// </summary>
    public void OnDifficultyCloseClick()
    {
        DifficultyDialog.gameObject.SetActive(false);
        DifficultyUnlockDialog.gameObject.SetActive(false);

        DifficultyNormalButton.image.sprite = PlatformManager.Instance.SequenceHardMode ? DifficultyNormalOff : DifficultyNormalOn;
        DifficultyBrutalButton.image.sprite = PlatformManager.Instance.SequenceHardMode ? DifficultyBrutalOn : DifficultyBrutalOff;
    }

    /// <summary>
    /// Only an actual change is logged, saved and followed by hiding the info panel and rebuilding
    /// the map. The open button's art is updated either way.
    /// </summary>
    public void OnDifficultySaveClick()
    {
        DifficultyDialog.gameObject.SetActive(false);

        if (PlatformManager.Instance.SequenceHardMode != _isBrutalPending)
        {
            var customEventParameters = new Dictionary<string, object>();
            customEventParameters.Clear();
            customEventParameters.Add("version", Application.version);
            customEventParameters.Add("os", SystemInfo.operatingSystem);
            customEventParameters.Add("brutalEnabled", _isBrutalPending);
            customEventParameters.Add("normalProgress", PlatformManager.Instance.TutorialProgress);
            customEventParameters.Add("brutalProgress", PlatformManager.Instance.CampaignHardProgress);

            EvoAnalytics.LogCustomEvent("difficultySwitch", customEventParameters);

            PlatformManager.Instance.SequenceHardMode = _isBrutalPending;

            InfoPanel.gameObject.SetActive(false);
            UpdateMap();
        }

        DifficultyOpenButton.image.sprite = _isBrutalPending ? DifficultyOpenBrutalDefault : DifficultyOpenNormalDefault;
        DifficultyOpenButton.spriteState = new SpriteState() { highlightedSprite = _isBrutalPending ? DifficultyOpenBrutalHover : DifficultyOpenNormalHover };
    }

    /// <summary>
    /// Logs the current progress in both modes, then leaves for the main menu with true as the
    /// argument.
    /// </summary>
    public void OnDifficultyUnlockClick()
    {
        var customEventParameters = new Dictionary<string, object>();
        customEventParameters.Clear();
        customEventParameters.Add("version", Application.version);
        customEventParameters.Add("os", SystemInfo.operatingSystem);
        customEventParameters.Add("normalProgress", PlatformManager.Instance.TutorialProgress);
        customEventParameters.Add("brutalProgress", PlatformManager.Instance.CampaignHardProgress);

        EvoAnalytics.LogCustomEvent("difficultyToMP", customEventParameters);

        PlatformManager.Instance.LoadMainMenu(true);
    }

    /// <summary>
    /// Does nothing when no paywall exists, which is the case when the platform was unlocked at
    /// Start or after payment was seen in Update.
    /// </summary>
    public void ShowPaywall()
    {
        if (_paywallDialog != null)
        {
            _paywallDialog.OpenDialog();
        }
    }

    /// <summary>
    /// Resumes the saved sequence by flagging it for reload before loading the play space.
    /// </summary>
    public void OnResumeYes()
    {
        YesNoAlert.SetActive(false);
        PlatformManager.Instance.ReloadSavedSequence = true;
        PlatformManager.Instance.LoadPlaySpace();
    }

    /// <summary>
    /// Discards the saved sequence and its index (-1) before starting the selected level from
    /// scratch.
    /// </summary>
    public void OnResumeNo()
    {
        YesNoAlert.SetActive(false);
        PlatformManager.Instance.SavedSequence = null;
        PlatformManager.Instance.SavedSequenceIndex = -1;
        LoadLevelInternal();
    }

    public void OnBackToMainMenu()
    {
        PlatformManager.Instance.ExitToMainMenu();
    }

    /// <summary>
    /// Uses the last selected hole. Holes 13 and above need the platform to be unlocked. If a saved
    /// sequence exists, the player is asked to resume or discard it first.
    /// </summary>
    public void LoadLevel()
    {
        if (!PlatformManager.Instance.PlatformUnlocked && _WHIndex >= 13)
        {
            ShowPaywall();
        }
        else if (PlatformManager.Instance.HasSavedSequence)
        {
            YesNoAlert.SetActive(true);
        }
        else
        {
            LoadLevelInternal();
        }
    }

    /// <summary>
    /// Starts the selected tutorial sequence from part 0 in its biome. SequenceToLoad must be set,
    /// because its Biome is read here.
    /// </summary>
    private void LoadLevelInternal()
    {
        PlatformManager.Instance.SelectedSequenceType = SequenceType.Tutorial;
        PlatformManager.Instance.SelectedSequenceIndex = _WHIndex;
        PlatformManager.Instance.SelectedSequencePart = 0;
        PlatformManager.Instance.SelectedBiome = SequenceToLoad.Biome;
        PlatformManager.Instance.LoadPlaySpace();
    }
}
