/*
 * Picks and drives the loading panel shown while a scene loads, using the selection and load state
 * read from PlatformManager.Instance. Start runs once and chooses one of three panels: a plain
 * progress bar, a tutorial card, or a trait tablet with a sketch plus a hint or field-observation
 * text. For each trait, a per-trait counter stored on PlatformManager advances by one on every
 * showing and wraps, so repeated loads step through that trait's observations and then its hints.
 * Start records which slider, text and button belong to the chosen panel, and Update refreshes
 * only those each frame. OnContinue lets the scene activate once Update has marked it ready.
 */
using UnityEngine;
using UnityEngine.UI;
using EvoSequence;
using TMPro;

public class LoadingScreen : MonoBehaviour
{
    #region Const Variables

    /// <summary>
    /// Localization term whose translation is the word put in front of the percentage in the
    /// tutorial progress text.
    /// </summary>
    private const string LOADING = "Loading";

    /// <summary>
    /// Update sets the slider to this value once loading reaches PROGRESS_CONTINUE and the panel is
    /// waiting for a click.
    /// </summary>
    private const float PROGRESS_COMPLETE = 1f;
    /// <summary>
    /// Load progress that counts as done, and the divisor that rescales raw progress for display.
    /// For example, raw 0.45 / 0.9 shows as 50%.
    /// </summary>
    private const float PROGRESS_CONTINUE = 0.9f;

    private const int NUM_TUTORIAL_ONE_HINTS = 2;
    private const int NUM_TUTORIAL_ONE_OBSERVES = 1;

    /// <summary>
    /// Each trait has a pair of counts. Their sum is how many steps that trait's counter in
    /// GetHintForSequence takes before it wraps to zero. The OBSERVES value is how many of the
    /// first steps are observations rather than hints. For example, Ambush has 0 + 2, so it only
    /// ever shows observations 01 and 02.
    /// </summary>
    private const int NUM_AMBUSH_HINTS = 0;
    private const int NUM_AMBUSH_OBSERVES = 2;

    private const int NUM_BURROWING_HINTS = 1;
    private const int NUM_BURROWING_OBSERVES = 1;

    private const int NUM_CARNIVORE_HINTS = 1;
    private const int NUM_CARNIVORE_OBSERVES = 1;

    private const int NUM_COOPERATION_HINTS = 1;
    private const int NUM_COOPERATION_OBSERVES = 1;

    private const int NUM_FAT_TISSUE_HINTS = 2;
    private const int NUM_FAT_TISSUE_OBSERVES = 2;

    private const int NUM_FERTILE_HINTS = 0;
    private const int NUM_FERTILE_OBSERVES = 1;

    /// <summary>
    /// Foraging cycles through five steps: counter values 0 to 2 show observations _01 to _03, and
    /// values 3 and 4 show hints _01 and _02.
    /// </summary>
    private const int NUM_FORAGING_HINTS = 2;
    private const int NUM_FORAGING_OBSERVES = 3;

    private const int NUM_INTELLIGENCE_HINTS = 2;
    private const int NUM_INTELLIGENCE_OBSERVES = 1;

    private const int NUM_HARD_SHELL_HINTS = 2;
    private const int NUM_HARD_SHELL_OBSERVES = 2;

    private const int NUM_HORNS_HINTS = 1;
    private const int NUM_HORNS_OBSERVES = 1;

    private const int NUM_LONG_NECK_HINTS = 2;
    private const int NUM_LONG_NECK_OBSERVES = 1;

    private const int NUM_PACK_HUNTING_HINTS = 2;
    private const int NUM_PACK_HUNTING_OBSERVES = 2;

    private const int NUM_SCAVENGER_HINTS = 2;
    private const int NUM_SCAVENGER_OBSERVES = 3;

    private const int NUM_SYMBIOSIS_HINTS = 1;
    private const int NUM_SYMBIOSIS_OBSERVES = 1;

    private const int NUM_WARNING_CALL_HINTS = 2;
    private const int NUM_WARNING_CALL_OBSERVES = 1;

    /// <summary>
    /// 16/9. Awake never lets the fitter's aspect ratio exceed this, so wider screens are held to
    /// 16:9.
    /// </summary>
    private const float MAX_RATIO = 1.7777778f;
    /// <summary>
    /// Localization term whose translation is put in front of the title sprite file names, so each
    /// language can load its own header image.
    /// </summary>
    private const string IMAGE_PATH = "Image_Path";
    #endregion

    #region Public Variables

    /// <summary>
    /// Its aspectRatio is set once in Awake from the main camera.
    /// </summary>
    public AspectRatioFitter RatioController;
    /// <summary>
    /// Converts the GuideExpression chosen by GetExpressionForSequence into the sprite shown on the
    /// tutorial panel.
    /// </summary>
    public SequenceGuide SequenceGuideExpression;

    /// <summary>
    /// Panel for loads where the player is in a game or has an active game and background
    /// matchmaking is off. It has only a slider, so Start leaves _activeText and _activeButton
    /// null.
    /// </summary>
    public RectTransform NormalLoading;
    public Slider NormalLoadingSlider;

    /// <summary>
    /// Tutorial card. It is the only panel that sets _activeText, which Update fills with the
    /// localized percentage.
    /// </summary>
    public RectTransform TutorialLoading;
    public Image TutorialLoadingExpression;
    public TextMeshProUGUI TutorialLoadingDescription;
    public Image TutorialLoadingImage;
    public Slider TutorialLoadingSlider;
    public TextMeshProUGUI TutorialLoadingText;
    public Image TutorialLoadingButton;

    /// <summary>
    /// Trait tablet. It is shown with either the hint box or the observation box, never both from
    /// Start. Each box has its own slider and continue button.
    /// </summary>
    public RectTransform TraitTabletLoading;
    public Image TraitTabletTraitImage;
    public RectTransform TraitTabletHintBox;
    public Image TraitTabletHintTitle;
    /// <summary>
    /// Localize components get a term through SetTerm, not raw text, so the descriptions follow the
    /// current language.
    /// </summary>
    public I2.Loc.Localize TraitTabletHintDescription;
    public Slider TraitTabletHintSlider;
    public Image TraitTabletHintButton;
    public RectTransform TraitTabletObservationBox;
    public Image TraitTabletObservationTitle;
    public I2.Loc.Localize TraitTabletObservationDescription;
    public Slider TraitTabletObservationSlider;
    public Image TraitTabletObservationButton;
    #endregion

    #region Private Variables

    /// <summary>
    /// True when the player must press the button to let the scene activate. Start sets this when
    /// not in a game, or when background matchmaking is on.
    /// </summary>
    private bool _clickToContinue = false;
    /// <summary>
    /// Copied once in Start from PlatformManager. It forces the trait tablet with a fixed
    /// matchmaking message instead of the normal in-game bar.
    /// </summary>
    private bool _backgroundMatchmaker = false;
    /// <summary>
    /// Set by Update once progress reaches PROGRESS_CONTINUE on a click-to-continue load.
    /// OnContinue ignores presses until then.
    /// </summary>
    private bool _sceneReady = false;
    /// <summary>
    /// Slider, text and button of whichever panel Start enabled. Update writes through these, so
    /// every path in Start assigns at least _activeSlider. Text and button may stay null and are
    /// null-checked.
    /// </summary>
    private Slider _activeSlider;
    private TextMeshProUGUI _activeText;
    private Image _activeButton;
    #endregion

    #region Hints and Observations

    /// <summary>
    /// Local positions and sizes below place the trait sketch image on the tablet.
    /// GetPositionForTrait and GetSizeForTrait pick them by trait name.
    /// </summary>
    private Vector3 CLIMBING_POSITION = new Vector3(-325f, 0f, 0f);
    private Vector3 DEFENSIVEHERDING_POSITION = new Vector3(-210f, -50f, 0f);

    private Vector3 LONGNECK_POSITION = new Vector3(-375f, -25f, 0f);

    private Vector3 WARNINGCALL_POSITION = new Vector3(-300f, 25f, 0f);

    private static System.Collections.Generic.Dictionary<string, int> STATE_DICTIONARY;

    private static System.Collections.Generic.Dictionary<string, int> DECISION_DICTIONARY;

    private static System.Collections.Generic.Dictionary<string, int> WORLD_DICTIONARY;

    private static System.Collections.Generic.Dictionary<string, int> TUTORIAL_HINTS;

    private static System.Collections.Generic.Dictionary<string, int> TUTORIAL_OBSERVATIONS;
    #endregion

    #region Trait Types and Sizes
    /// <summary>
    /// Trait name strings are switch keys throughout this class. They are also appended to resource
    /// paths and localization terms, so they must match those asset and term names exactly.
    /// </summary>
    private const string AMBUSH = "Ambush";
    private Vector3 AMBUSH_POSITION = new Vector3(-350f, 0f, 0f);
    private Vector2 AMBUSH_SIZE = new Vector2(1000f, 1000f);

    private const string BURROWING = "Burrowing";
    private Vector3 BURROWING_POSITION = new Vector3(-260f, -150f, 0f);
    private Vector2 BURROWING_SIZE = new Vector2(1000f, 1000f);

    private const string CARNIVORE = "Carnivore";
    private Vector3 CARNIVORE_POSITION = new Vector3(-425f, -150f, 0f);
    private Vector2 CARNIVORE_SIZE = new Vector2(1000f, 1000f);

    private const string CLIMBING = "Climbing";
    private Vector2 CLIMBING_SIZE = new Vector2(1000f, 1000f);

    private const string COOPERATION = "Cooperation";
    private Vector3 COOPERATION_POSITION = new Vector3(-300f, 0f, 0f);
    private Vector2 COOPERATION_SIZE = new Vector2(1000f, 1000f);

    private const string DEFENSIVEHERDING = "DefensiveHerding";
    private Vector2 DEFENSIVEHERDING_SIZE = new Vector2(1024f, 1024f);

    private const string FATTISSUE = "FatTissue";
    private Vector3 FATTISSUE_POSITION = new Vector3(-250f, 0f, 0f);
    private Vector2 FATTISSUE_SIZE = new Vector2(1000f, 1000f);

    private const string FERTILE = "Fertile";
    private Vector3 FERTILE_POSITION = new Vector3(-325f, 0f, 0f);
    private Vector2 FERTILE_SIZE = new Vector2(1000f, 1000f);

    private const string FORAGING = "Foraging";
    private Vector3 FORAGING_POSITION = new Vector3(-325f, 0f, 0f);
    private Vector2 FORAGING_SIZE = new Vector2(900f, 900f);

    private const string HARDSHELL = "HardShell";
    private Vector3 HARDSHELL_POSITION = new Vector3(-400f, 0f, 0f);
    private Vector2 HARDSHELL_SIZE = new Vector2(1000f, 1000f);

    private const string HORNS = "Horns";
    private Vector3 HORNS_POSITION = new Vector3(-300f, 0f, 0f);
    private Vector2 HORNS_SIZE = new Vector2(1024f, 1024f);

    private const string INTELLIGENCE = "Intelligence";
    private Vector3 INTELLIGENCE_POSITION = new Vector3(-300f, 50f, 0f);
    private Vector2 INTELLIGENCE_SIZE = new Vector2(1000f, 1000f);

    private const string LONGNECK = "LongNeck";
    private Vector2 LONGNECK_SIZE = new Vector2(1075f, 1075f);

    private const string PACKHUNTING = "PackHunting";
    private Vector3 PACKHUNTING_POSITION = new Vector3(-250f, 100f, 0f);
    private Vector2 PACKHUNTING_SIZE = new Vector2(1400f, 1400f);

    private const string SCAVENGER = "Scavenger";
    private Vector3 SCAVENGER_POSITION = new Vector3(-325f, 50f, 0f);
    private Vector2 SCAVENGER_SIZE = new Vector2(1200f, 1200f);

    private const string SYMBIOSIS = "Symbiosis";
    private Vector3 SYMBIOSIS_POSITION = new Vector3(-350f, 0f, 0f);
    private Vector2 SYMBIOSIS_SIZE = new Vector2(1200f, 1200f);

    private const string WARNINGCALL = "WarningCall";
    private Vector2 WARNINGCALL_SIZE = new Vector2(1000f, 1000f);
    #endregion

    #region Unity Methods

    /// <summary>
    /// Runs before Start, so the fitter already has its ratio before any panel becomes visible.
    /// </summary>
    private void Awake()
    {
        // Takes the smaller of the camera aspect and MAX_RATIO. For example, a 2.0 screen gets
        // 1.7777778, while a 1.6 screen keeps 1.6.
        RatioController.aspectRatio = Camera.main.aspect > MAX_RATIO ? MAX_RATIO : Camera.main.aspect;
    }

    private void Start()
    {
        _backgroundMatchmaker = PlatformManager.Instance.BGMatchmakerEnabled;
        // Only a player in a game without background matchmaking loads straight through. Every
        // other case waits for OnContinue.
        _clickToContinue = !PlatformManager.Instance.IsInGame || _backgroundMatchmaker;

        // The plain bar is used only when not matchmaking in the background. With matchmaking on,
        // control falls through to the switch, whose default branch shows the matchmaking message.
        // Because _clickToContinue was computed from IsInGame alone, HasActiveGame true with
        // IsInGame false still shows this bar yet waits for OnContinue.
        if (PlatformManager.Instance.IsInGame || PlatformManager.Instance.HasActiveGame)
        {
            if (!_backgroundMatchmaker)
            {
                NormalLoading.gameObject.SetActive(true);
                _activeSlider = NormalLoadingSlider;
                // Returns early so the bar's panel is the only one enabled, and the sequence-based
                // setup below is skipped.
                return;
            }
        }

        switch (PlatformManager.Instance.SelectedSequenceType)
        {
            case SequenceType.Tutorial:
                // Tutorial sequences at campaign progress 3 or lower, except sequence index 1, get
                // the illustrated tutorial card with image, description and guide expression keyed
                // by sequence index.
                if (PlatformManager.Instance.SelectedCampaignProgress <= 3 && PlatformManager.Instance.SelectedSequenceIndex != 1)
                {
                    TutorialLoading.gameObject.SetActive(true);
                    _activeSlider = TutorialLoadingSlider;
                    _activeText = TutorialLoadingText;
                    _activeButton = TutorialLoadingButton;
                    TutorialLoadingImage.sprite = GetImageForSequence();
                    TutorialLoadingDescription.text = GetStringForSequence();
                    TutorialLoadingExpression.sprite = SequenceGuideExpression.GetGuideExpressionSprite(GetExpressionForSequence());
                }
                else
                {
                    // Later tutorial loads, and sequence 1 at any progress, show the trait tablet
                    // for the trait mapped by GetTraitForSequence.
                    switch (PlatformManager.Instance.SelectedSequenceIndex)
                    {
                        // Sequences 0 and 1 show the trait sketch but a fixed quote instead of a
                        // counter-driven hint. The hint title image is disabled because there is
                        // no header for the quote.
                        case 0:
                        case 1:
                            TraitTabletLoading.gameObject.SetActive(true);
                            string savedTrait = GetTraitForSequence();
                            TraitTabletTraitImage.sprite = Resources.Load<Sprite>("UI/Traits/Images/Sketch" + savedTrait);
                            TraitTabletTraitImage.rectTransform.localPosition = GetPositionForTrait(savedTrait);
                            TraitTabletTraitImage.rectTransform.sizeDelta = GetSizeForTrait(savedTrait);
                            TraitTabletHintBox.gameObject.SetActive(true);
                            _activeSlider = TraitTabletHintSlider;
                            _activeButton = TraitTabletHintButton;
                            TraitTabletHintTitle.enabled = false;
                            TraitTabletHintDescription.SetTerm("Darwin_Quote");
                            break;
                        default:
                            TraitTabletLoading.gameObject.SetActive(true);
                            string trait = GetTraitForSequence();
                            TraitTabletTraitImage.sprite = Resources.Load<Sprite>("UI/Traits/Images/Sketch" + trait);
                            TraitTabletTraitImage.rectTransform.localPosition = GetPositionForTrait(trait);
                            TraitTabletTraitImage.rectTransform.sizeDelta = GetSizeForTrait(trait);
                            // Call this only once per load. It returns the trait's current step
                            // and also advances the stored counter.
                            int hintObservation = GetHintForSequence(trait);
                            // Steps below the trait's observation count go to the observation box.
                            // The rest go to the hint box after the observation count is
                            // subtracted.
                            bool isObervation = GetIsObserveForSequence(trait, hintObservation);
                            if (isObervation)
                            {
                                TraitTabletObservationBox.gameObject.SetActive(true);
                                _activeSlider = TraitTabletObservationSlider;
                                _activeButton = TraitTabletObservationButton;
                                TraitTabletObservationTitle.sprite = Resources.Load<Sprite>("UI/Traits/Titles/Observations/" + I2.Loc.LocalizationManager.GetTermTranslation(IMAGE_PATH) + "FieldObs_Header_" + trait);
                                // The term suffix is the one-based step, zero-padded. For example,
                                // step 0 gives "Trait_Observation_Horns_01".
                                TraitTabletObservationDescription.SetTerm("Trait_Observation_" + trait + "_0" + (hintObservation + 1));
                            }
                            else
                            {
                                // Rebases the step so that hints number from zero. For example,
                                // Foraging step 4 minus 3 observations gives 1, which becomes hint
                                // "_02".
                                hintObservation -= GetObservationCountForSequence(trait);
                                TraitTabletHintBox.gameObject.SetActive(true);
                                _activeSlider = TraitTabletHintSlider;
                                _activeButton = TraitTabletHintButton;
                                TraitTabletHintTitle.sprite = Resources.Load<Sprite>("UI/Traits/Titles/Hints/" + I2.Loc.LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Hint_Header_" + trait);
                                TraitTabletHintDescription.SetTerm("Trait_Hint_" + trait + "_0" + (hintObservation + 1));
                            }
                            break;
                    }
                }
                break;
            // Any non-tutorial sequence, or a background-matchmaking load, shows a randomly chosen
            // trait instead of one tied to the sequence.
            default:
                TraitTabletLoading.gameObject.SetActive(true);
                string randTrait = GetRandomTrait();
                TraitTabletTraitImage.sprite = Resources.Load<Sprite>("UI/Traits/Images/Sketch" + randTrait);
                TraitTabletTraitImage.rectTransform.localPosition = GetPositionForTrait(randTrait);
                TraitTabletTraitImage.rectTransform.sizeDelta = GetSizeForTrait(randTrait);
                // With background matchmaking, the hint box shows a fixed message and the trait's
                // counter is not advanced.
                if (_backgroundMatchmaker)
                {
                    TraitTabletHintBox.gameObject.SetActive(true);
                    _activeSlider = TraitTabletHintSlider;
                    _activeButton = TraitTabletHintButton;
                    TraitTabletHintTitle.enabled = false;
                    TraitTabletHintDescription.SetTerm("Background_Matchmaker_Loading");
                }
                else
                {
                    // Same observation/hint selection as the tutorial default branch, driven by
                    // the random trait's counter.
                    int hintObservation = GetHintForSequence(randTrait);
                    bool isObservation = GetIsObserveForSequence(randTrait, hintObservation);
                    if (isObservation)
                    {
                        TraitTabletObservationBox.gameObject.SetActive(true);
                        _activeSlider = TraitTabletObservationSlider;
                        _activeButton = TraitTabletObservationButton;
                        TraitTabletObservationTitle.sprite = Resources.Load<Sprite>("UI/Traits/Titles/Observations/" + I2.Loc.LocalizationManager.GetTermTranslation(IMAGE_PATH) + "FieldObs_Header_" + randTrait);
                        TraitTabletObservationDescription.SetTerm("Trait_Observation_" + randTrait + "_0" + (hintObservation + 1));
                    }
                    else
                    {
                        hintObservation -= GetObservationCountForSequence(randTrait);
                        TraitTabletHintBox.gameObject.SetActive(true);
                        _activeSlider = TraitTabletHintSlider;
                        _activeButton = TraitTabletHintButton;
                        TraitTabletHintTitle.sprite = Resources.Load<Sprite>("UI/Traits/Titles/Hints/" + I2.Loc.LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Hint_Header_" + randTrait);
                        TraitTabletHintDescription.SetTerm("Trait_Hint_" + randTrait + "_0" + (hintObservation + 1));

                    }
                }
                break;
        }
    }

    /// <summary>
    /// Polled every frame. The branches are checked in order, so once scene activation is allowed,
    /// the first branch wins even though progress is still at or above PROGRESS_CONTINUE.
    /// </summary>
    private void Update()
    {
        float loadProgress = PlatformManager.Instance.LoadProgress;
        // After OnContinue has allowed activation, the text is cleared and the button hidden so
        // the player cannot press again while the scene switches.
        if (_clickToContinue && PlatformManager.Instance.LoadAllowSceneActivation)
        {
            if(_activeText != null)
            {
                _activeText.text = string.Empty;
            }
            if (_activeButton != null)
            {
                _activeButton.enabled = false;
            }
        }
        else if (_clickToContinue && loadProgress >= PROGRESS_CONTINUE)
        {
            _sceneReady = true;
            _activeSlider.value = PROGRESS_COMPLETE;
            _activeSlider.gameObject.SetActive(false);

            if (_activeText != null)
            {
                _activeText.text = string.Empty;
                _activeText.enabled = false;
            }

            if(_activeButton != null)
            {
                _activeButton.enabled = true;
            }
        }
        else
        {
            // This branch runs while loading, and on every frame when the load does not wait for a
            // click. Rescaling by 0.9 makes raw 0.9 fill the bar.
            loadProgress /= PROGRESS_CONTINUE;
            _activeSlider.value = loadProgress;
            if (_activeText != null)
            {
                // For example, raw 0.63 rescales to 0.7 and shows "<Loading> 70%", with the
                // percentage formatted to zero decimals.
                _activeText.text = I2.Loc.LocalizationManager.GetTermTranslation(LOADING) + " " + (loadProgress * 100).ToString("F0") + "%";
            }
        }
    }

    #endregion

    #region Trait Hint and Observation Methods
    /// <summary>
    /// Builds "UI/Loading/" + sequence type + two-digit index. For example, Tutorial index 3 loads
    /// "UI/Loading/Tutorial03". Indexes of 10 or more are used as they are.
    /// </summary>
    private Sprite GetImageForSequence()
    {
        int index = PlatformManager.Instance.SelectedSequenceIndex;
        string resourcesIndex = index < 10 ? "0" + index : index.ToString();
        return Resources.Load<Sprite>("UI/Loading/" + PlatformManager.Instance.SelectedSequenceType.ToString() + resourcesIndex);
    }

    /// <summary>
    /// Same padding as GetImageForSequence, but as a localization term. For example, Tutorial index
    /// 3 gives "Sequence_Loading_Tutorial_03".
    /// </summary>
    private string GetStringForSequence()
    {
        int index = PlatformManager.Instance.SelectedSequenceIndex;
        string resourcesIndex = index < 10 ? "0" + index : index.ToString();
        return I2.Loc.LocalizationManager.GetTermTranslation("Sequence_Loading_" + PlatformManager.Instance.SelectedSequenceType.ToString() + "_" + resourcesIndex);
    }

    /// <summary>
    /// Tutorial indexes 1 and 2 get their own guide expression. Every other tutorial index, and
    /// every other sequence type, gets Excited01.
    /// </summary>
    private GuideExpression GetExpressionForSequence()
    {
        switch (PlatformManager.Instance.SelectedSequenceType)
        {
            case SequenceType.Tutorial:
                switch (PlatformManager.Instance.SelectedSequenceIndex)
                {
                    case 1:
                        return GuideExpression.Flight01;
                    case 2:
                        return GuideExpression.Concentrate01;
                    default:
                        return GuideExpression.Excited01;
                }
            default:
                return GuideExpression.Excited01;
        }
    }

    /// <summary>
    /// Random.Range with integer bounds excludes the upper bound, so rand is 0 to 16 and every
    /// value matches one of the 17 cases. Climbing and DefensiveHerding can be picked here but are
    /// never returned by GetTraitForSequence.
    /// </summary>
    public string GetRandomTrait()
    {
        int rand = UnityEngine.Random.Range(0, 17);
        switch (rand)
        {
            case (0):
                return AMBUSH;
            case (1):
                return BURROWING;
            case (2):
                return CARNIVORE;
            case (3):
                return CLIMBING;
            case (4):
                return COOPERATION;
            case (5):
                return DEFENSIVEHERDING;
            case (6):
                return FATTISSUE;
            case (7):
                return FERTILE;
            case (8):
                return FORAGING;
            case (9):
                return HARDSHELL;
            case (10):
                return HORNS;
            case (11):
                return INTELLIGENCE;
            case (12):
                return LONGNECK;
            case (13):
                return PACKHUNTING;
            case (14):
                return SCAVENGER;
            case (15):
                return SYMBIOSIS;
            case (16):
                return WARNINGCALL;
            default:
                return AMBUSH;
        }
    }

    /// <summary>
    /// Fixed mapping from tutorial sequence index to the trait it features. Indexes 0 to 24 are
    /// listed, and any other index falls back to Foraging.
    /// </summary>
    public string GetTraitForSequence()
    {
        switch (PlatformManager.Instance.SelectedSequenceIndex)
        {
            case 5:
            case 11:
                return AMBUSH;
            case 22:
                return BURROWING;
            case 3:
            case 18:
                return CARNIVORE;
            case 10:
                return COOPERATION;
            case 13:
            case 21:
                return FATTISSUE;
            case 15:
                return FERTILE;
            case 12:
            case 1:
                return FORAGING;
            case 16:
                return HARDSHELL;
            case 7:
            case 0:
                return HORNS;
            case 8:
            case 24:
            case 23:
                return INTELLIGENCE;
            case 14:
            case 2:
                return LONGNECK;
            case 4:
            case 20:
                return PACKHUNTING;
            case 6:
            case 19:
                return SCAVENGER;
            case 9:
                return SYMBIOSIS;
            case 17:
                return WARNINGCALL;
            default:
                return FORAGING;
        }
    }

    /// <summary>
    /// Returns the stored counter for the trait, then writes back counter + 1, or 0 when that
    /// reaches hints + observations. For example, a Horns counter of 1 returns 1 and stores 0,
    /// since Horns has 1 + 1 steps. Traits with no case here, such as Climbing, return 0 and change
    /// nothing.
    /// </summary>
    public int GetHintForSequence(string trait)
    {
        int index = 0;
        switch (trait)
        {
            case (AMBUSH):
                index = PlatformManager.Instance.AmbushHint;
                // Ambush has no hints, so its counter alternates 0 and 1, and both values land on
                // observations.
                if (index + 1 >= NUM_AMBUSH_HINTS + NUM_AMBUSH_OBSERVES)
                {
                    PlatformManager.Instance.AmbushHint = 0; ;
                }
                else
                {
                    PlatformManager.Instance.AmbushHint = index + 1;
                }
                break;
            case (BURROWING):
                index = PlatformManager.Instance.BurrowingHint;
                if (index + 1 >= NUM_BURROWING_HINTS + NUM_BURROWING_OBSERVES)
                {
                    PlatformManager.Instance.BurrowingHint = 0;
                }
                else
                {
                    PlatformManager.Instance.BurrowingHint = index + 1;
                }
                break;
            case (CARNIVORE):
                index = PlatformManager.Instance.CarnivoreHint;
                if (index + 1 >= NUM_CARNIVORE_HINTS + NUM_CARNIVORE_OBSERVES)
                {
                    PlatformManager.Instance.CarnivoreHint = 0;
                }
                else
                {
                    PlatformManager.Instance.CarnivoreHint = index + 1;
                }
                break;
            case (COOPERATION):
                index = PlatformManager.Instance.CooperationHint;
                if (index + 1 >= NUM_COOPERATION_HINTS + NUM_COOPERATION_OBSERVES)
                {
                    PlatformManager.Instance.CooperationHint = 0;
                }
                else
                {
                    PlatformManager.Instance.CooperationHint = index + 1;
                }
                break;
            case (FATTISSUE):
                index = PlatformManager.Instance.FatTissueHint;
                if (index + 1 >= NUM_FAT_TISSUE_HINTS + NUM_FAT_TISSUE_OBSERVES)
                {
                    PlatformManager.Instance.FatTissueHint = 0;
                }
                else
                {
                    PlatformManager.Instance.FatTissueHint = index + 1;
                }
                break;
            case (FERTILE):
                index = PlatformManager.Instance.FertileHint;
                if (index + 1 >= NUM_FERTILE_HINTS + NUM_FERTILE_OBSERVES)
                {
                    PlatformManager.Instance.FertileHint = 0;
                }
                else
                {
                    PlatformManager.Instance.FertileHint = index + 1;
                }
                break;
            case (FORAGING):
                index = PlatformManager.Instance.ForagingHint;
                if (index + 1 >= NUM_FORAGING_HINTS + NUM_FORAGING_OBSERVES)
                {
                    PlatformManager.Instance.ForagingHint = 0;
                }
                else
                {
                    PlatformManager.Instance.ForagingHint = index + 1;
                }
                break;
            case (HARDSHELL):
                index = PlatformManager.Instance.HardShellHint;
                if (index + 1 >= NUM_HARD_SHELL_HINTS + NUM_HARD_SHELL_OBSERVES)
                {
                    PlatformManager.Instance.HardShellHint = 0; ;
                }
                else
                {
                    PlatformManager.Instance.HardShellHint = index + 1;
                }
                break;
            case (HORNS):
                index = PlatformManager.Instance.HornsHint;
                if (index + 1 >= NUM_HORNS_HINTS + NUM_HORNS_OBSERVES)
                {
                    PlatformManager.Instance.HornsHint = 0; ;
                }
                else
                {
                    PlatformManager.Instance.HornsHint = index + 1;
                }
                break;
            case (INTELLIGENCE):
                index = PlatformManager.Instance.IntelligenceHint;
                if (index + 1 >= NUM_INTELLIGENCE_HINTS + NUM_INTELLIGENCE_OBSERVES)
                {
                    PlatformManager.Instance.IntelligenceHint = 0; ;
                }
                else
                {
                    PlatformManager.Instance.IntelligenceHint = index + 1;
                }
                break;
            case (LONGNECK):
                index = PlatformManager.Instance.LongNeckHint;
                if (index + 1 >= NUM_LONG_NECK_HINTS + NUM_LONG_NECK_OBSERVES)
                {
                    PlatformManager.Instance.LongNeckHint = 0; ;
                }
                else
                {
                    PlatformManager.Instance.LongNeckHint = index + 1;
                }
                break;
            case (PACKHUNTING):
                index = PlatformManager.Instance.PackHuntingHint;
                if (index + 1 >= NUM_PACK_HUNTING_HINTS + NUM_PACK_HUNTING_OBSERVES)
                {
                    PlatformManager.Instance.PackHuntingHint = 0; ;
                }
                else
                {
                    PlatformManager.Instance.PackHuntingHint = index + 1;
                }
                break;
            case (SCAVENGER):
                index = PlatformManager.Instance.ScavengerHint;
                if (index + 1 >= NUM_SCAVENGER_HINTS + NUM_SCAVENGER_OBSERVES)
                {
                    PlatformManager.Instance.ScavengerHint = 0; ;
                }
                else
                {
                    PlatformManager.Instance.ScavengerHint = index + 1;
                }
                break;
            case (SYMBIOSIS):
                index = PlatformManager.Instance.SymbiosisHint;
                if (index + 1 >= NUM_SYMBIOSIS_HINTS + NUM_SYMBIOSIS_OBSERVES)
                {
                    PlatformManager.Instance.SymbiosisHint = 0; ;
                }
                else
                {
                    PlatformManager.Instance.SymbiosisHint = index + 1;
                }
                break;
            case (WARNINGCALL):
                index = PlatformManager.Instance.WarningCallHint;
                if (index + 1 >= NUM_WARNING_CALL_HINTS + NUM_WARNING_CALL_OBSERVES)
                {
                    PlatformManager.Instance.WarningCallHint = 0; ;
                }
                else
                {
                    PlatformManager.Instance.WarningCallHint = index + 1;
                }
                break;
        }

        return index;
    }

    /// <summary>
    /// Used to turn a counter step into a zero-based hint number. Traits without a case return 0,
    /// so their step is used unchanged.
    /// </summary>
    public int GetObservationCountForSequence(string trait)
    {
        switch (trait)
        {
            case (AMBUSH):
                return NUM_AMBUSH_OBSERVES;
            case (BURROWING):
                return NUM_BURROWING_OBSERVES;
            case (CARNIVORE):
                return NUM_CARNIVORE_OBSERVES;
            case (COOPERATION):
                return NUM_COOPERATION_OBSERVES;
            case (FATTISSUE):
                return NUM_FAT_TISSUE_OBSERVES;
            case (FERTILE):
                return NUM_FERTILE_OBSERVES;
            case (FORAGING):
                return NUM_FORAGING_OBSERVES;
            case (HARDSHELL):
                return NUM_HARD_SHELL_OBSERVES;
            case (HORNS):
                return NUM_HORNS_OBSERVES;
            case (INTELLIGENCE):
                return NUM_INTELLIGENCE_OBSERVES;
            case (LONGNECK):
                return NUM_LONG_NECK_OBSERVES;
            case (PACKHUNTING):
                return NUM_PACK_HUNTING_OBSERVES;
            case (SCAVENGER):
                return NUM_SCAVENGER_OBSERVES;
            case (SYMBIOSIS):
                return NUM_SYMBIOSIS_OBSERVES;
            case (WARNINGCALL):
                return NUM_WARNING_CALL_OBSERVES;
            default:
                return 0;
        }
    }

    /// <summary>
    /// True when the step falls among the trait's first OBSERVES steps. Unknown traits return
    /// false, so they take the hint path.
    /// </summary>
    public bool GetIsObserveForSequence(string trait, int index)
    {
        switch (trait)
        {
            case (AMBUSH):
                return index < NUM_AMBUSH_OBSERVES;
            case (BURROWING):
                return index < NUM_BURROWING_OBSERVES;
            case (CARNIVORE):
                return index < NUM_CARNIVORE_OBSERVES;
            case (COOPERATION):
                return index < NUM_COOPERATION_OBSERVES;
            case (FATTISSUE):
                return index < NUM_FAT_TISSUE_OBSERVES;
            case (FERTILE):
                return index < NUM_FERTILE_OBSERVES;
            case (FORAGING):
                return index < NUM_FORAGING_OBSERVES;
            case (HARDSHELL):
                return index < NUM_HARD_SHELL_OBSERVES;
            case (HORNS):
                return index < NUM_HORNS_OBSERVES;
            case (INTELLIGENCE):
                return index < NUM_INTELLIGENCE_OBSERVES;
            case (LONGNECK):
                return index < NUM_LONG_NECK_OBSERVES;
            case (PACKHUNTING):
                return index < NUM_PACK_HUNTING_OBSERVES;
            case (SCAVENGER):
                return index < NUM_SCAVENGER_OBSERVES;
            case (SYMBIOSIS):
                return index < NUM_SYMBIOSIS_OBSERVES;
            case (WARNINGCALL):
                return index < NUM_WARNING_CALL_OBSERVES;
            default:
                return false;
        }
    }

    /// <summary>
    /// Unknown names fall back to the Ambush placement, so a sketch still gets a position.
    /// </summary>
    public Vector3 GetPositionForTrait(string trait)
    {
        switch (trait)
        {
            case (AMBUSH):
                return AMBUSH_POSITION;
            case (BURROWING):
                return BURROWING_POSITION;
            case (CARNIVORE):
                return CARNIVORE_POSITION;
            case (CLIMBING):
                return CLIMBING_POSITION;
            case (COOPERATION):
                return COOPERATION_POSITION;
            case (DEFENSIVEHERDING):
                return DEFENSIVEHERDING_POSITION;
            case (FATTISSUE):
                return FATTISSUE_POSITION;
            case (FERTILE):
                return FERTILE_POSITION;
            case (FORAGING):
                return FORAGING_POSITION;
            case (HARDSHELL):
                return HARDSHELL_POSITION;
            case (HORNS):
                return HORNS_POSITION;
            case (INTELLIGENCE):
                return INTELLIGENCE_POSITION;
            case (LONGNECK):
                return LONGNECK_POSITION;
            case (PACKHUNTING):
                return PACKHUNTING_POSITION;
            case (SCAVENGER):
                return SCAVENGER_POSITION;
            case (SYMBIOSIS):
                return SYMBIOSIS_POSITION;
            case (WARNINGCALL):
                return WARNINGCALL_POSITION;
            default:
                return AMBUSH_POSITION;
        }
    }

    /// <summary>
    /// Returns the Vector2 size widened to a Vector3 with z = 0. Callers assign it to sizeDelta,
    /// which converts it back to a Vector2.
    /// </summary>
    public Vector3 GetSizeForTrait(string trait)
    {
        switch (trait)
        {
            case (AMBUSH):
                return AMBUSH_SIZE;
            case (BURROWING):
                return BURROWING_SIZE;
            case (CARNIVORE):
                return CARNIVORE_SIZE;
            case (CLIMBING):
                return CLIMBING_SIZE;
            case (COOPERATION):
                return COOPERATION_SIZE;
            case (DEFENSIVEHERDING):
                return DEFENSIVEHERDING_SIZE;
            case (FATTISSUE):
                return FATTISSUE_SIZE;
            case (FERTILE):
                return FERTILE_SIZE;
            case (FORAGING):
                return FORAGING_SIZE;
            case (HARDSHELL):
                return HARDSHELL_SIZE;
            case (HORNS):
                return HORNS_SIZE;
            case (INTELLIGENCE):
                return INTELLIGENCE_SIZE;
            case (LONGNECK):
                return LONGNECK_SIZE;
            case (PACKHUNTING):
                return PACKHUNTING_SIZE;
            case (SCAVENGER):
                return SCAVENGER_SIZE;
            case (SYMBIOSIS):
                return SYMBIOSIS_SIZE;
            case (WARNINGCALL):
                return WARNINGCALL_SIZE;
            default:
                return AMBUSH_SIZE;
        }
    }
    #endregion

    #region Button Methods

    /// <summary>
    /// Wired to the continue buttons. It does nothing until Update has set _sceneReady, and it sets
    /// the activation flag at most once, after which Update's first branch hides the button.
    /// </summary>
    public void OnContinue()
    {
        if (_sceneReady && !PlatformManager.Instance.LoadAllowSceneActivation)
        {
            PlatformManager.Instance.LoadAllowSceneActivation = true;
        }
    }

    #endregion
}
