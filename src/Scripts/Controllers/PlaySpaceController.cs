/*
 * Turns the game API's events into queued play-space animations and decides when the local player
 * may act. Initialize builds per-player badge and card containers, sets up the UI, timer, lights
 * and terrain, then subscribes the handlers that OnDisable later removes. Most handlers only
 * forward their data to the scene animator's queue. Each frame, Update checks whether that queue
 * is empty and whether the API's active phase matches the phase the screen has finished
 * presenting. Only then does it start the turn timer, hand the turn to the local player or let the
 * API change phase. With a sequence controller assigned, the same flow also drives tutorial steps,
 * overlays and saved progress.
 */
using System;
using System.Collections.Generic;
using Animations;
using Core.API;
using Core.EvoScript;
using DarkTonic.MasterAudio;
using DG.Tweening;
using Evo;
using Evo.PlaySpace;
using EvoSequence;
using I2.Loc;
using UnityEngine;
using Object = UnityEngine.Object;
using PlayerPosition = Evo.PlaySpace.PlayerPosInPlaySpace;

public class PlaySpaceController : MonoBehaviour
{
    [HideInInspector]
    public Vector3 WATERING_HOLE_LOCATION = new Vector3(0f, 0f, 0f);

    public AnimationSpeedOnInput AnimationSpeedOnInput;
    /// <summary>
    /// Update reads whether this queue is empty to decide when the turn timer may start, when the
    /// local player gets control and when the API's pending phase change is triggered.
    /// </summary>
    public AnimationQueue AnimationQueue;
    public AnimationQueue LocalPlayerAnimationQueue;
    /// <summary>
    /// OnTagTriggered matches these names. A script name containing PHASE with the tag PHASE_ON_END
    /// queues the phase-ending animation. PHASE_FOOD_CARD and PHASE_TRAIT_PLAY choose which phase
    /// is reported as ending.
    /// </summary>
    public const string PHASE = "Phase";
    public const string PHASE_ON_START = "ONSTART";
    public const string PHASE_ON_END = "ONEND";
    public const string PHASE_FOOD_CARD = "FoodCardPhase";
    public const string PHASE_TRAIT_PLAY = "TraitPlayPhase";
    public const string PHASE_FEEDING = "FeedingPhase";

    /// <summary>
    /// Sound that OnUIReadyForLocalPlayerTurn plays through MasterAudio when the local player's
    /// food card turn begins.
    /// </summary>
    private const string SFX_TURN = "Turn Notification";

    /// <summary>
    /// Reused across calls. UpdateFatTissues clears it before the game API fills it with matching
    /// species.
    /// </summary>
    private List<ISpecies> _fatSpecies = new List<ISpecies>();
    private List<int> _dynamicPlantCounts = new List<int>();

    public float EditorAnimationSpeed = 1f;

    public DragController DragController;

    public Transform PlayersMat;
    public PSWateringHole WateringHole;
    public PlaySpaceUI UIController;
    public WorldSpaceUI WorldSpaceUI;
    [HideInInspector]
    public BadgeContainer[] BadgeContainers;
    [HideInInspector]
    public CardContainer[] CardContainers;
    public SpeciesAvatarManager SpeciesAvatars;
    [HideInInspector]
    public PlaySpaceAnimator SceneAnimator;
    public EvoArrow Arrow;
    public CardDeck CardDeck;
    public DynamicTerrain DynamicTerrain;
    [HideInInspector]
    public GameObject LocalPlayerFoodCard;
    [HideInInspector]
    public SequenceController SequenceManager;
    public TurnTimer TurnTimer;

    [HideInInspector]
    public Dictionary<int, CardUI> FoodCards = new Dictionary<int, CardUI>();

    [HideInInspector]
    public bool IsIntelligenceActive;
    [HideInInspector]
    public bool OverrideZoomOnPlayerInput;

    public AmbushAvatar AmbushCroc;
    public IntelligenceAvatar IntelligenceMonkey;
    public ParticleSystem ArrowSpeciesFeedingFX;
    public ParticleSystem ArrowFoodCardFX;

    public FXPool FXPool;

    public PlaySpaceMusicSync MusicSync;

    [HideInInspector]
    public bool[] PlayerEndTraitPlayTurnInPlaySpaceQueued;
    [HideInInspector]
    public bool[] PlayerEndedTraitPlayTurnInPlaySpace;
    [HideInInspector]
    public bool[] PlayerStartedTraitPlayTurnInPlaySpace;

    [HideInInspector]
    public bool IsAutoFeedActive;

    private Animator _arrowSpeciesFeedingFXAnimator;
    /// <summary>
    /// Set by OnPlayerTakeTurn for timed phases that are not simultaneous. Update then starts the
    /// local timer once the animation queue empties and the visible phase has caught up, and clears
    /// the flag so the timer starts only once.
    /// </summary>
    private bool _shouldStartTimerAfterAnimations;
    private Animator _arrowFoodCardFXAnimator;
    /// <summary>
    /// Limits the feeding arrow to one showing per game outside scripted sequences. Initialize
    /// resets it.
    /// </summary>
    private bool _hasShownFeedingArrow;
    /// <summary>
    /// Records whether RegisterEvents subscribed to the drop-player event, so OnDisable removes
    /// exactly that subscription.
    /// </summary>
    private bool _isMatchmaker;

    /// <summary>
    /// Phase the screen has finished presenting. AfterPhaseStartAnimationComplete sets it, or phase
    /// handlers set it directly when a sequence hides phase indicators. Update does nothing
    /// turn-related until it equals the API's active phase.
    /// </summary>
    private Phase _currentVisiblePhase = Phase.GAME_START;

    /// <summary>
    /// True from the end of the feeding phase intro until ROUND_END. OnBadgeSelected shows attack
    /// targets only while it holds.
    /// </summary>
    private bool _canShowCarnivoreAttackHUD;

    /// <summary>
    /// Pending hand-off of the turn to the local player. AllowLocalPlayerInput sets it and Update
    /// consumes it. OnSpeciesFoodEvent cancels it when the local player's own attack, carnivore or
    /// intelligence feeding arrives.
    /// </summary>
    private bool _shouldPlayerTakeTurn;
    /// <summary>
    /// Set only in OnPlayerTakeTurn for the local player. The FEEDING branch of
    /// OnUIReadyForLocalPlayerTurn and CheckSkipTurn dereference it, so that call must have
    /// happened first.
    /// </summary>
    private IPlayer _currentLocalPlayer;

    /// <summary>
    /// Makes OnGameEndHandler show the end-game tally, and restart a simulation, only once.
    /// </summary>
    private bool _gameEndShown;
    /// <summary>
    /// Re-checked by the looping coroutines every 3 seconds. Clearing a flag stops its arrow from
    /// replaying.
    /// </summary>
    private bool _loopFeedingArrow;
    private bool _loopFoodCardArrow;

    public Vector3 CardStartingPosition;
    public Vector3 CardStartingRotationAngles;
    public Transform MidpointDealTransform;

    /// <summary>
    /// format is cast to GameFormat, and nameplate icons are shown only for MP and MP_Reload.
    /// Containers are built before RegisterEvents, because handlers such as OnGameStartEvent and
    /// OnPhaseChanged index them by player number.
    /// </summary>
    public void Initialize(List<PlayerState> players, int format, string historySave = null)
    {
        var gameFormat = (GameFormat) format;
        var shouldShowIcons = gameFormat == GameFormat.MP || gameFormat == GameFormat.MP_Reload;

        AssignBadges(players);
        AssignCardContainers(players.Count);
        UIController.InitializeUI(players, this, gameFormat, shouldShowIcons, historySave);

        TurnTimer.Initialize(players, this);

        SceneAnimator.LightAnimator.Initialize(players.Count);

        // In sequence mode the UI opens on the current step. The watering hole's food count is
        // hidden when the sequence turns food totals off.
        if (IsSequenceMode)
        {
            UIController.InitializeSequence(SequenceManager.CurrentStep);
            if (!SequenceManager.ShowFoodTotal)
                WateringHole.FoodText.gameObject.SetActive(false);
        }

        RegisterEvents();

        Arrow.gameObject.SetActive(false);

        // Tutorial sequences with index 0 or 1 start on terrain without plants. Every other
        // sequence or game gets the normal terrain.
        var shouldInitTerrainNoPlants = PlatformManager.Instance.SelectedSequenceType == SequenceType.Tutorial &&
                                        PlatformManager.Instance.SelectedSequenceIndex < 2;
        DynamicTerrain.InitializeTerrain(shouldInitTerrainNoPlants);

        _arrowSpeciesFeedingFXAnimator = ArrowSpeciesFeedingFX.GetComponent<Animator>();
        _arrowFoodCardFXAnimator = ArrowFoodCardFX.GetComponent<Animator>();

        _hasShownFeedingArrow = false;

        // Sized by player count so player numbers index them directly.
        PlayerEndedTraitPlayTurnInPlaySpace = new bool[players.Count];
        PlayerEndTraitPlayTurnInPlaySpaceQueued = new bool[players.Count];
        PlayerStartedTraitPlayTurnInPlaySpace = new bool[players.Count];

        SceneAnimator.IntroduceNameplatesOnGameStart(shouldShowIcons);
    }

    private void OnApplicationQuit()
    {
        // Only sequence mode reports quitting to the sequence controller.
        if (IsSequenceMode)
            SequenceManager.SendSequenceQuitEvent();
    }

    /// <summary>
    /// The whole sequence feature depends on a SequenceManager being assigned, and null means an
    /// ordinary game. In sequence mode exactly one of IsScriptedSequence and IsScenario is true.
    /// </summary>
    public bool IsSequenceMode => SequenceManager != null;

    /// <summary>
    /// Gates writing progress to PlatformManager in OnUIReadyForLocalPlayerTurn and clearing it in
    /// OnGameEndHandler.
    /// </summary>
    public bool ShouldSaveSequence => IsSequenceMode && SequenceManager.HasWinCondition;

    public bool IsScriptedSequence => IsSequenceMode && SequenceManager.HasScriptedSteps;

    public bool IsScenario => IsSequenceMode && !SequenceManager.HasScriptedSteps;

    /// <summary>
    /// Runs when a scripted step advances and does nothing for scenarios. Each overlay (arrow,
    /// card, circle, cross-out) is either animated from the current step's data or reset, so
    /// nothing from the previous step lingers.
    /// </summary>
    public void OnSequenceAdvanced()
    {
        if (!SequenceManager.HasScriptedSteps)
            return;

        UIController.ShowNextSequenceStep(SequenceManager.CurrentStep, false);

        // Tutorial effects are cleared first, so at most the new step's effect remains visible.
        FXPool.DisableTutorialFX();

        if (SequenceManager.HasAnimation)
        {
            if (SequenceManager.HasArrowAnimation)
                UIController.AnimateTelestratorArrow(SequenceManager.CurrentStep.ArrowAnchorMin,
                    SequenceManager.CurrentStep.ArrowAnchorMax, SequenceManager.CurrentStep.ArrowPosition,
                    SequenceManager.CurrentStep.ArrowSize,
                    SequenceManager.CurrentStep.ArrowRotation);
            else
                UIController.ResetTelestratorArrow();

            if (SequenceManager.HasCardAnimation)
            {
                // With a positive delay, the card animation waits that many seconds in a DOTween
                // sequence. The callback reads CurrentStep when it fires, not when it is
                // scheduled.
                var s = DOTween.Sequence();
                if (SequenceManager.CurrentStep.CardAnimationDelay > 0) s.AppendInterval(SequenceManager.CurrentStep.CardAnimationDelay);
                s.AppendCallback(() => UIController.AnimateCard(SequenceManager.CurrentStep.CardAnimationTrigger));
            }
            else
                UIController.ResetCard();

            if (SequenceManager.HasCircleAnimation)
                UIController.AnimateTelestratorCircle(SequenceManager.CurrentStep.CircleAnchorMin,
                    SequenceManager.CurrentStep.CircleAnchorMax, SequenceManager.CurrentStep.CirclePosition,
                    SequenceManager.CurrentStep.CircleSize);
            else
                UIController.ResetTelestratorCircle();

            if (SequenceManager.HasCrossOutAnimation)
                UIController.AnimateTelestratorCrossOut(SequenceManager.CurrentStep.CrossOutAnchorMin,
                    SequenceManager.CurrentStep.CrossOutAnchorMax, SequenceManager.CurrentStep.CrossOutPosition,
                    SequenceManager.CurrentStep.CrossOutSize);
            else
                UIController.ResetTelestratorCrossOut();

            // HasFXAnimation holds a TutorialFX value rather than a bool, and None means no
            // effect. A positive DelayBeforeFX postpones enabling it through a DOTween sequence.
            if (SequenceManager.HasFXAnimation != TutorialFX.None)
            {
                if (SequenceManager.DelayBeforeFX > 0)
                {
                    var s = DOTween.Sequence();
                    s.AppendInterval(SequenceManager.DelayBeforeFX);
                    s.AppendCallback(() => FXPool.EnableTutorialFX(SequenceManager.HasFXAnimation));
                }
                else
                {
                    FXPool.EnableTutorialFX(SequenceManager.HasFXAnimation);
                }
            }
        }
        else
        {
            // Steps without animation reset all four overlays.
            UIController.ResetCard();
            UIController.ResetTelestratorArrow();
            UIController.ResetTelestratorCircle();
            UIController.ResetTelestratorCrossOut();
        }

        UIController.ResetTooltip();
    }

    public void OnSequenceCompleted()
    {
        // Only scripted sequences show the completion screen. Scenarios subscribe to this event
        // too but show nothing here.
        if (SequenceManager.HasScriptedSteps)
            UIController.ShowSequenceCompletion();
    }
    
    public void OnSequenceFailure()
    {
        // On failure, scripted sequences clear every tutorial overlay and effect and show the
        // failure screen.
        if (SequenceManager.HasScriptedSteps)
        {
            FXPool.DisableTutorialFX();
            UIController.ShowSequenceFailure();
            UIController.ResetTelestratorArrow();
            UIController.ResetTelestratorCircle();
            UIController.ResetTelestratorCrossOut();
            UIController.ResetTooltip();
        }
    }

    /// <summary>
    /// Every subscription here has a matching removal in OnDisable. Adding a handler needs both, or
    /// the API keeps calling into a disabled controller.
    /// </summary>
    private void RegisterEvents()
    {
        Evo.EvoManager.Instance.EvoAPI.onAutoFeedStart += OnAutoFeedStart;
        Evo.EvoManager.Instance.EvoAPI.onPhaseChange += OnPhaseChanged;
        Evo.EvoManager.Instance.EvoAPI.onAddBodySize += OnAddBodySize;
        Evo.EvoManager.Instance.EvoAPI.onRemoveBodySize += OnRemoveBodySize;
        Evo.EvoManager.Instance.EvoAPI.onAddPopulation += OnAddPopulation;
        Evo.EvoManager.Instance.EvoAPI.onRemovePopulation += OnRemovePopulation;
        Evo.EvoManager.Instance.EvoAPI.onGroupStatChangeEvent += OnGroupStatChangeEvent;
        Evo.EvoManager.Instance.EvoAPI.onPlayerTakeTurn += OnPlayerTakeTurn;
        Evo.EvoManager.Instance.EvoAPI.onAllowLocalPlayerInput += AllowLocalPlayerInput;
        Evo.EvoManager.Instance.EvoAPI.onFoodCardDiscard += OnFoodCardDiscard;
        Evo.EvoManager.Instance.EvoAPI.onFoodCardsTuckIn += OnFoodCardTuckIn;
        Evo.EvoManager.Instance.EvoAPI.onFoodCardReload += OnFoodCardReload;
        Evo.EvoManager.Instance.EvoAPI.onAddTrait += OnAddTrait;
        Evo.EvoManager.Instance.EvoAPI.onRemoveTrait += OnRemoveTrait;
        Evo.EvoManager.Instance.EvoAPI.onGameStart += OnGameStartEvent;
        Evo.EvoManager.Instance.EvoAPI.onNewSpecies += OnNewSpecies;
        Evo.EvoManager.Instance.EvoAPI.onSpeciesExtinct += OnSpeciesExtinct;
        Evo.EvoManager.Instance.EvoAPI.onDealCardToPlayer += OnDealCardToPlayer;
        Evo.EvoManager.Instance.EvoAPI.onRemoveCardFromPlayer += OnRemoveCardFromPlayer;
        Evo.EvoManager.Instance.EvoAPI.onPlayerStarvationEvent += OnPlayerStarvation;
        Evo.EvoManager.Instance.EvoAPI.onFoodCardsRevealed += OnFoodCardsRevealedEvent;
        Evo.EvoManager.Instance.EvoAPI.onSpeciesFoodEvent += OnSpeciesFoodEvent;
        Evo.EvoManager.Instance.EvoAPI.onSpeciesRemoveFoodEvent += OnSpeciesRemoveFoodEvent;
        Evo.EvoManager.Instance.EvoAPI.onTagTriggered += OnTagTriggered;
        Evo.EvoManager.Instance.EvoAPI.onGameEnd += OnGameEndEvent;
        Evo.EvoManager.Instance.EvoAPI.onSetFoodOnPlayerSpecies += OnSetFoodOnPlayerSpecies;
        Evo.EvoManager.Instance.EvoAPI.onChangeFoodInWH += OnChangeFoodInWH;
        Evo.EvoManager.Instance.EvoAPI.onSetPlayerSpotlight += OnSetPlayerSpotlight;
        Evo.EvoManager.Instance.EvoAPI.onPlayerEndTraitsResolve += OnEndTraitPlayResolve;
        Evo.EvoManager.Instance.EvoAPI.onPlayerStartTraitsResolve += OnStartTraitPlayResolve;
        Evo.EvoManager.Instance.EvoAPI.onPlayerTookFeedingTurn += OnPlayerTookFeedingTurn;

        // The drop-player event is only used in a started online game. _isMatchmaker remembers
        // this for OnDisable.
        if (PlatformManager.Instance.IsInGame && PlatformManager.Instance.HasGameStarted)
        {
            _isMatchmaker = true;
            Evo.EvoManager.Instance.EvoAPI.mpOnDropPlayer += MPOnDropPlayer;
        }

        // Scripted sequences listen for advance, completion and failure and enable their tutorial
        // events. Scenarios listen only for completion.
        if (IsScriptedSequence)
        {
            SequenceManager.OnSequenceAdvance += OnSequenceAdvanced;
            SequenceManager.OnSequenceComplete += OnSequenceCompleted;
            SequenceManager.OnSequenceFailure += OnSequenceFailure;
            SequenceManager.RegisterTutorialEvents();
        }
        else if (IsScenario)
        {
            SequenceManager.OnSequenceComplete += OnSequenceCompleted;
        }
    }

    /// <summary>
    /// Mirrors RegisterEvents step by step, including the conditional drop-player and sequence
    /// subscriptions.
    /// </summary>
    private void OnDisable()
    {
        Evo.EvoManager.Instance.EvoAPI.onAutoFeedStart -= OnAutoFeedStart;
        Evo.EvoManager.Instance.EvoAPI.onPhaseChange -= OnPhaseChanged;
        Evo.EvoManager.Instance.EvoAPI.onAddBodySize -= OnAddBodySize;
        Evo.EvoManager.Instance.EvoAPI.onRemoveBodySize -= OnRemoveBodySize;
        Evo.EvoManager.Instance.EvoAPI.onAddPopulation -= OnAddPopulation;
        Evo.EvoManager.Instance.EvoAPI.onRemovePopulation -= OnRemovePopulation;
        Evo.EvoManager.Instance.EvoAPI.onGroupStatChangeEvent -= OnGroupStatChangeEvent;
        Evo.EvoManager.Instance.EvoAPI.onPlayerTakeTurn -= OnPlayerTakeTurn;
        Evo.EvoManager.Instance.EvoAPI.onAllowLocalPlayerInput -= AllowLocalPlayerInput;
        Evo.EvoManager.Instance.EvoAPI.onFoodCardDiscard -= OnFoodCardDiscard;
        Evo.EvoManager.Instance.EvoAPI.onFoodCardsTuckIn -= OnFoodCardTuckIn;
        Evo.EvoManager.Instance.EvoAPI.onFoodCardReload -= OnFoodCardReload;
        Evo.EvoManager.Instance.EvoAPI.onAddTrait -= OnAddTrait;
        Evo.EvoManager.Instance.EvoAPI.onRemoveTrait -= OnRemoveTrait;
        Evo.EvoManager.Instance.EvoAPI.onGameStart -= OnGameStartEvent;
        Evo.EvoManager.Instance.EvoAPI.onNewSpecies -= OnNewSpecies;
        Evo.EvoManager.Instance.EvoAPI.onSpeciesExtinct -= OnSpeciesExtinct;
        Evo.EvoManager.Instance.EvoAPI.onDealCardToPlayer -= OnDealCardToPlayer;
        Evo.EvoManager.Instance.EvoAPI.onRemoveCardFromPlayer -= OnRemoveCardFromPlayer;
        Evo.EvoManager.Instance.EvoAPI.onPlayerStarvationEvent -= OnPlayerStarvation;
        Evo.EvoManager.Instance.EvoAPI.onFoodCardsRevealed -= OnFoodCardsRevealedEvent;
        Evo.EvoManager.Instance.EvoAPI.onSpeciesFoodEvent -= OnSpeciesFoodEvent;
        Evo.EvoManager.Instance.EvoAPI.onSpeciesRemoveFoodEvent -= OnSpeciesRemoveFoodEvent;
        Evo.EvoManager.Instance.EvoAPI.onTagTriggered -= OnTagTriggered;
        Evo.EvoManager.Instance.EvoAPI.onGameEnd -= OnGameEndEvent;
        Evo.EvoManager.Instance.EvoAPI.onSetFoodOnPlayerSpecies -= OnSetFoodOnPlayerSpecies;
        Evo.EvoManager.Instance.EvoAPI.onChangeFoodInWH -= OnChangeFoodInWH;
        Evo.EvoManager.Instance.EvoAPI.onSetPlayerSpotlight -= OnSetPlayerSpotlight;
        Evo.EvoManager.Instance.EvoAPI.onPlayerEndTraitsResolve -= OnEndTraitPlayResolve;
        Evo.EvoManager.Instance.EvoAPI.onPlayerStartTraitsResolve -= OnStartTraitPlayResolve;
        Evo.EvoManager.Instance.EvoAPI.onPlayerTookFeedingTurn -= OnPlayerTookFeedingTurn;

        if (_isMatchmaker)
            Evo.EvoManager.Instance.EvoAPI.mpOnDropPlayer -= MPOnDropPlayer;

        if (IsScriptedSequence)
        {
            SequenceManager.OnSequenceAdvance -= OnSequenceAdvanced;
            SequenceManager.OnSequenceComplete -= OnSequenceCompleted;
            SequenceManager.OnSequenceFailure -= OnSequenceFailure;
            SequenceManager.DisableTutorialEvents();
        }
        else if (IsScenario)
        {
            SequenceManager.OnSequenceComplete -= OnSequenceCompleted;
        }

        // The history log's events are disabled only when both the UI controller and its log still
        // exist.
        if (UIController != null && UIController.GameHistoryLog != null)
        {
            UIController.GameHistoryLog.DisableEvents();
        }
    }

    /// <summary>
    /// The order matters: sequence handling can end the frame early, then the timer, the local turn
    /// and the phase change are each released only after the animation queue drains.
    /// </summary>
    private void Update()
    {
        if (IsSequenceMode)
        {
            SequenceManager.UpdateController();
            
            // Holding back the next button needs both conditions. The guide is typing, or waiting
            // to start typing, and the step has a tap gate. For example, typing without a tap gate
            // still allows the button once the user lacks control.
            var dontInstantAdvance = SequenceManager.IsTyping || SequenceManager.IsWaitingForGuideAnimationToStartTyping();
            dontInstantAdvance = dontInstantAdvance && SequenceManager.DoesUserHaveATapGate;
            
            //at the last text box where they have to click next, but also failed steps that dont have a win condition
            var shouldShowNextButton = SequenceManager.HasFailed || 
                                       (!SequenceManager.DoesUserHaveControl && !dontInstantAdvance);
            
            // The next button appears only in unfinished scripted sequences and only after all
            // queued animations have played.
            if (IsScriptedSequence && !SequenceManager.HasFinished && shouldShowNextButton)
            {
                if (AnimationQueue.IsEmpty())
                    UIController.ShowSequenceNextButton();
            }

            // After a failure nothing below runs: no timer, no turn hand-off, no phase change and
            // no AI update.
            if (SequenceManager.HasFailed)
                return;
        }
        
        // The timer starts only once animations are done and the screen shows the same phase as
        // the API. Otherwise a phase intro would eat into the player's time.
        if (_shouldStartTimerAfterAnimations && AnimationQueue.IsEmpty() && Evo.EvoManager.Instance.EvoAPI.ActivePhase == _currentVisiblePhase)
        {
            _shouldStartTimerAfterAnimations = false;
            TurnTimer.StartTimer(Evo.EvoManager.Instance.LocalPlayerIndex);
        }
        
        // The hand-off normally waits for an empty queue. AllowUserInputBeforeTurn lets food card
        // and trait play start earlier. The flag is cleared after one hand-off.
        if (_shouldPlayerTakeTurn && Evo.EvoManager.Instance.EvoAPI.ActivePhase == _currentVisiblePhase)
        {
            if (AnimationQueue.IsEmpty() || AllowUserInputBeforeTurn())
            {
                OnUIReadyForLocalPlayerTurn();
                _shouldPlayerTakeTurn = false;
            }
        }
        // The API holds phase changes until the UI triggers them. Triggering only on an empty
        // queue keeps the next phase from starting over unfinished animations.
        if (Evo.EvoManager.Instance.EvoAPI != null && Evo.EvoManager.Instance.EvoAPI.IsWaitingForPhaseChangeTrigger())
        {
            if (AnimationQueue.IsEmpty())
                Evo.EvoManager.Instance.EvoAPI.TriggerNewPhaseChangeFromUI();
        }

        if (Evo.EvoManager.Instance.AIProdInterface != null)
        {
            Evo.EvoManager.Instance.AIProdInterface.UpdateAI();
        }
    }
    
    /// <summary>
    /// Updates every name display for the dropped player and, when there is one, the new host.
    /// PlayerToUIIndex converts a player number into the nameplate index.
    /// </summary>
    private void MPOnDropPlayer(IPlayer droppedPlayer, IPlayer newHost)
    {
        //Update NamePlates
        UIController.StatusBarSetNameOnPlayerDrop(newHost);
        UIController.EndGamePipTally.SetNameOnPlayerDrop(droppedPlayer);
        int badgeIndex = Evo.EvoManager.Instance.PlayerToUIIndex(droppedPlayer.PlayerNum);
        WorldSpaceUI.PlayerNameplates[badgeIndex].SetNameOnPlayerDrop(droppedPlayer, true);
        UIController.MobileUI.SetNameOnPlayerDrop(droppedPlayer, true, false);
        if (newHost != null)
        {
            int badgeIndex2 = Evo.EvoManager.Instance.PlayerToUIIndex(newHost.PlayerNum);
            WorldSpaceUI.PlayerNameplates[badgeIndex2].SetNameOnPlayerDrop(newHost, false);
            UIController.MobileUI.SetNameOnPlayerDrop(newHost, false, true);
        }
    }

    /// <summary>
    /// UItoPlayerIndex converts a screen slot into a player number, so each player's entry gets the
    /// badge container at that player's seat. Slot 0 is always the bottom seat. With 2 players slot
    /// 1 is the top seat. With 3 players slots 1 and 2 are the left and right seats. With 4 players
    /// slots 1, 2 and 3 are left, top and right. With one player only the bottom seat is filled.
    /// </summary>
    private void AssignBadges(List<PlayerState> players)
    {
        BadgeContainers = new BadgeContainer[players.Count];
        // Each seat also copies the player's avatar and avatar colour from its PlayerState.
        BadgeContainers[Evo.EvoManager.Instance.UItoPlayerIndex(0)] = PlayersMat.Find("PlayerBottom/BadgeContainer").GetComponent<BadgeContainer>();
        BadgeContainers[Evo.EvoManager.Instance.UItoPlayerIndex(0)].AvatarIndex = players[Evo.EvoManager.Instance.UItoPlayerIndex(0)].Avatar;
        BadgeContainers[Evo.EvoManager.Instance.UItoPlayerIndex(0)].AvatarColorIndex =
            players[Evo.EvoManager.Instance.UItoPlayerIndex(0)].AvatarColor;
        switch (players.Count)
        {
            case 2:
                BadgeContainers[Evo.EvoManager.Instance.UItoPlayerIndex(1)] = PlayersMat.Find("PlayerTop/BadgeContainer").GetComponent<BadgeContainer>();
                BadgeContainers[Evo.EvoManager.Instance.UItoPlayerIndex(1)].AvatarIndex = players[Evo.EvoManager.Instance.UItoPlayerIndex(1)].Avatar;
                BadgeContainers[Evo.EvoManager.Instance.UItoPlayerIndex(1)].AvatarColorIndex =
                    players[Evo.EvoManager.Instance.UItoPlayerIndex(1)].AvatarColor;
                break;
            case 3:
                BadgeContainers[Evo.EvoManager.Instance.UItoPlayerIndex(1)] = PlayersMat.Find("PlayerLeft/BadgeContainer").GetComponent<BadgeContainer>();
                BadgeContainers[Evo.EvoManager.Instance.UItoPlayerIndex(1)].AvatarIndex = players[Evo.EvoManager.Instance.UItoPlayerIndex(1)].Avatar;
                BadgeContainers[Evo.EvoManager.Instance.UItoPlayerIndex(1)].AvatarColorIndex =
                    players[Evo.EvoManager.Instance.UItoPlayerIndex(1)].AvatarColor;
                BadgeContainers[Evo.EvoManager.Instance.UItoPlayerIndex(2)] = PlayersMat.Find("PlayerRight/BadgeContainer").GetComponent<BadgeContainer>();
                BadgeContainers[Evo.EvoManager.Instance.UItoPlayerIndex(2)].AvatarIndex = players[Evo.EvoManager.Instance.UItoPlayerIndex(2)].Avatar;
                BadgeContainers[Evo.EvoManager.Instance.UItoPlayerIndex(2)].AvatarColorIndex =
                    players[Evo.EvoManager.Instance.UItoPlayerIndex(2)].AvatarColor;
                break;
            case 4:
                BadgeContainers[Evo.EvoManager.Instance.UItoPlayerIndex(1)] = PlayersMat.Find("PlayerLeft/BadgeContainer").GetComponent<BadgeContainer>();
                BadgeContainers[Evo.EvoManager.Instance.UItoPlayerIndex(1)].AvatarIndex = players[Evo.EvoManager.Instance.UItoPlayerIndex(1)].Avatar;
                BadgeContainers[Evo.EvoManager.Instance.UItoPlayerIndex(1)].AvatarColorIndex =
                    players[Evo.EvoManager.Instance.UItoPlayerIndex(1)].AvatarColor;
                BadgeContainers[Evo.EvoManager.Instance.UItoPlayerIndex(2)] = PlayersMat.Find("PlayerTop/BadgeContainer").GetComponent<BadgeContainer>();
                BadgeContainers[Evo.EvoManager.Instance.UItoPlayerIndex(2)].AvatarIndex = players[Evo.EvoManager.Instance.UItoPlayerIndex(2)].Avatar;
                BadgeContainers[Evo.EvoManager.Instance.UItoPlayerIndex(2)].AvatarColorIndex =
                    players[Evo.EvoManager.Instance.UItoPlayerIndex(2)].AvatarColor;
                BadgeContainers[Evo.EvoManager.Instance.UItoPlayerIndex(3)] = PlayersMat.Find("PlayerRight/BadgeContainer").GetComponent<BadgeContainer>();
                BadgeContainers[Evo.EvoManager.Instance.UItoPlayerIndex(3)].AvatarIndex = players[Evo.EvoManager.Instance.UItoPlayerIndex(3)].Avatar;
                BadgeContainers[Evo.EvoManager.Instance.UItoPlayerIndex(3)].AvatarColorIndex =
                    players[Evo.EvoManager.Instance.UItoPlayerIndex(3)].AvatarColor;
                break;
        }
    }

    /// <summary>
    /// Linear search by reference that returns the player number owning the container. It throws if
    /// the container is not in the array.
    /// </summary>
    public int GetIndexOfBadgeContainer(BadgeContainer badgeContainer)
    {
        for (int i = 0; i < BadgeContainers.Length; i++)
        {
            if (BadgeContainers[i] == badgeContainer)
            {
                return i;
            }
        }
        
        throw new Exception("Badge container not assigned");
    }

    /// <summary>
    /// Same seat layout as AssignBadges, finding the card container under each seat's transform.
    /// </summary>
    private void AssignCardContainers(int playerCount)
    {
        CardContainers = new CardContainer[playerCount];
        CardContainers[Evo.EvoManager.Instance.UItoPlayerIndex(0)] = PlayersMat.Find("PlayerBottom/CardContainerBottom").GetComponent<CardContainer>();
        switch (playerCount)
        {
            case 2:
                CardContainers[Evo.EvoManager.Instance.UItoPlayerIndex(1)] = PlayersMat.Find("PlayerTop/CardContainerTop").GetComponent<CardContainer>();
                break;
            case 3:
                CardContainers[Evo.EvoManager.Instance.UItoPlayerIndex(1)] = PlayersMat.Find("PlayerLeft/CardContainerLeft").GetComponent<CardContainer>();
                CardContainers[Evo.EvoManager.Instance.UItoPlayerIndex(2)] = PlayersMat.Find("PlayerRight/CardContainerRight").GetComponent<CardContainer>();
                break;
            case 4:
                CardContainers[Evo.EvoManager.Instance.UItoPlayerIndex(1)] = PlayersMat.Find("PlayerLeft/CardContainerLeft").GetComponent<CardContainer>();
                CardContainers[Evo.EvoManager.Instance.UItoPlayerIndex(2)] = PlayersMat.Find("PlayerTop/CardContainerTop").GetComponent<CardContainer>();
                CardContainers[Evo.EvoManager.Instance.UItoPlayerIndex(3)] = PlayersMat.Find("PlayerRight/CardContainerRight").GetComponent<CardContainer>();
                break;
        }
    }

    private void OnDealCardToPlayer(List<CardDealingInfo> dealingInfo, bool isUndo, bool areReplacementCards, Card newAddOrReplaceCard)
    {
        // Empty deal lists are ignored, so no animation is queued.
        if (dealingInfo.Count == 0)
            return;

        // Card values are hidden only in sequences that turn food card values off.
        var shouldHideCardValues = IsSequenceMode && !SequenceManager.ShowFoodCardValue;
        SceneAnimator.EnqueueCardDealing(dealingInfo, shouldHideCardValues, isUndo, newAddOrReplaceCard);
    }

    private void OnRemoveCardFromPlayer(IPlayer player, Card card, bool shouldAffectImmediately, bool isAutoUndoOnReplace)
    {
        // Removals are animated only when the API asks for an immediate effect.
        if(shouldAffectImmediately)
            SceneAnimator.EnqueueCardRemoval(player, card);
    }

    private void OnAddBodySize(IPlayer player, ISpecies species, int change, SpeciesStatChangeType changeType, Card discardedCard)
    {
        SceneAnimator.EnqueueAddBodySize(player, species, change, changeType, discardedCard);
    }

    private void OnRemoveBodySize(IPlayer player, ISpecies species, int change, SpeciesStatChangeType changeType)
    {
        // The change is negated before queueing. For example, a change of -2 reaches the animator
        // as 2.
        change *= -1;
        SceneAnimator.EnqueueRemoveBodySize(player, species, change, changeType);
    }

    private void OnAddPopulation(IPlayer player, ISpecies species, int change, SpeciesStatChangeType changeType, Card discardedCard)
    {
        SceneAnimator.EnqueueAddPopulation(player, species, change, changeType, discardedCard);
    }

    private void OnRemovePopulation(IPlayer player, ISpecies species, int change, SpeciesStatChangeType changeType)
    {
        // Negated the same way as body size. For example, -1 becomes 1.
        change *= -1;
        SceneAnimator.EnqueueRemovePopulation(player, species, change, changeType);
    }

    private void OnGroupStatChangeEvent(List<SpeciesStatChangeInfo> groupStateChangeInfo)
    {
        SceneAnimator.EnqueueGroupStatChangeAnimation(groupStateChangeInfo);
    }

    private void OnAddTrait(IPlayer player, ISpecies species, Card trait, int traitSlot, bool isUndo, bool hideTrait,
        bool isReset)
    {
        SceneAnimator.EnqueueAddTrait(player, species, trait, traitSlot, isUndo, hideTrait, isReset);
    }

    private void OnRemoveTrait(IPlayer player, ISpecies species, Card trait, int traitSlot, bool isUndo, bool hideTrait,
        bool isReset)
    {
        SceneAnimator.EnqueueRemoveTrait(player, species, trait, traitSlot, isUndo);
    }

    private void OnNewSpecies(TraitPlayAnimationData animationData, bool isAFreeSpecies)
    {
        SceneAnimator.EnqueueNewSpecies(animationData);
    }

    private void OnSpeciesExtinct(List<SpeciesExtinctionInfo> speciesExtinctionInfo)
    {
        SceneAnimator.EnqueueSpeciesExtinct(speciesExtinctionInfo);
    }

    private void OnPlayerStarvation(List<PlayerStarvationInfo> playerStarvationInfo)
    {
        SceneAnimator.EnqueueStarvingSpeciesHighlight(playerStarvationInfo);
    }

    public void OnAutoFeedStart()
    {
        SceneAnimator.EnqueueAutoFeedStarting();
    }

    public void OnFoodCardsRevealedEvent(FoodSourceType foodSource, int amount)
    {
        // The map is passed to the reveal animation, then cleared so the next round's reloads
        // start from an empty map.
        SceneAnimator.EnqueueFoodCardReveal(FoodCards, amount, false);
        FoodCards.Clear();
    }

    private void OnFoodCardDiscard(IPlayer player, Card card)
    {
        SceneAnimator.EnqueueFoodCardDiscardAnimation(player, card);

        // When a human discards a food card, the looping food card arrow stops at its next check
        // and the camera zoom-out is queued.
        if (player.PlayerType == PlayerType.Human)
        {
            _loopFoodCardArrow = false;
            SceneAnimator.EnqueueCameraZoomOut();
        }
    }

    private void OnFoodCardTuckIn()
    {
        // No tuck-in is animated when the API bypasses the food card phase.
        if (!Evo.EvoManager.Instance.EvoAPI.BypassFoodCardPhase)
            SceneAnimator.EnqueueFoodCardTuckIn();
    }

    /// <summary>
    /// Builds a face card for any player from the local player's card pool. During FOOD_CARD it is
    /// placed at that player's first watering hole slot, otherwise at the first tuck-in slot. The
    /// card is stored in FoodCards under the player's number for the later reveal or removal.
    /// </summary>
    private void OnFoodCardReload(IPlayer player, Card card, Phase phase)
    {
        var cardUI = GetLocalPlayerCardContainer().CardPool.GetCardFromPool();
        CardLocations cardLocationInWH = SceneAnimator.GetCardLocationsInWHFromPlayerNumber(player.PlayerNum);
        CardLocations cardLocationInTuckIn = SceneAnimator.GetCardLocationsTuckInFromPlayerNumber(player.PlayerNum);
        Vector3 cardPosition = (phase == Phase.FOOD_CARD) ? cardLocationInWH.CardPositions[0] : cardLocationInTuckIn.CardPositions[0];
        Vector3 cardRotation = (phase == Phase.FOOD_CARD) ? cardLocationInWH.CardRotations[0] : cardLocationInTuckIn.CardRotations[0];
        // In the food card phase, cards for players not on the bottom seat get 180 degrees added
        // about z. For example, a slot rotation of (90, 0, 0) becomes (90, 0, 180).
        if(phase == Phase.FOOD_CARD && CardContainers[player.PlayerNum].PlayerPosition != PlayerPosition.Bottom)
        {
            cardRotation = cardRotation + new Vector3(0, 0, 180);
        }
        cardUI.transform.position = cardPosition;
        cardUI.transform.rotation = Quaternion.Euler(cardRotation);
        cardUI.gameObject.SetActive(true);
        cardUI.Initialize(card, CardContainers[player.PlayerNum]);
        CardView cardView = cardUI.GetComponentInChildren<CardView>();
        cardView.SetCardType(card.CardType, true);
        cardView.SetValue(card.FoodValue);
        cardView.SetLayer(true);
        cardUI.CardAnimator.FoodCardDiscardPosition = CardContainers[player.PlayerNum].PlayerPosition;
        cardUI.CardAnimator.ObjectAnimator.enabled = true;
        FoodCards[player.PlayerNum] = cardUI;
    }

    private void OnSpeciesFoodEvent(GroupFeedingInfo groupFeedingInfo)
    {
        // Only matters while a local turn hand-off is pending. The first species in the list
        // identifies the feeding player, so the list must be non-empty for these trigger types.
        if (PlatformManager.Instance.HasActiveGame && _shouldPlayerTakeTurn)
        {
            var feedingTriggerType = groupFeedingInfo.FeedingTrigger;
            if (feedingTriggerType == FeedingTriggerType.Attack ||
                feedingTriggerType == FeedingTriggerType.Carnivore ||
                feedingTriggerType == FeedingTriggerType.Intelligence)
            {
                var playerFeeding = Evo.EvoManager.Instance.EvoAPI.GetPlayerWithSpecies(groupFeedingInfo.SpeciesFeedingInfoList[0].Species);
                if (Evo.EvoManager.Instance.EvoAPI.GetLocalPlayer().PlayerNum == playerFeeding.PlayerNum)
                {
                    // Cancelling the pending hand-off stops Update from starting a local turn
                    // after this feeding has already been resolved for the local player.
                    _shouldPlayerTakeTurn = false;
                }
            }
        }
        SceneAnimator.EnqueueSpeciesFeeding(groupFeedingInfo);
    }

    private void OnSpeciesRemoveFoodEvent(GroupFeedingInfo groupFeedingInfo)
    {
        SceneAnimator.EnqueueSpeciesRemoveFood(groupFeedingInfo);
    }

    private void OnSetFoodOnPlayerSpecies(IPlayer player)
    {
        SceneAnimator.EnqueueSetFoodOnPlayer(player);
    }

    private void OnChangeFoodInWH(int amount)
    {
        SceneAnimator.EnqueueChangeFoodFromWateringHole(amount);
    }

    /// <summary>
    /// Only records the request. Update performs the hand-off once animations and the visible phase
    /// allow it.
    /// </summary>
    public void AllowLocalPlayerInput(IPlayer player)
    {
        _shouldPlayerTakeTurn = true;
    }

    /// <summary>
    /// For the local player in a timed phase, the time limit is set now. In sequential play the
    /// timer starts in Update after animations. In simultaneous play it starts at the end of
    /// OnUIReadyForLocalPlayerTurn.
    /// </summary>
    public void OnPlayerTakeTurn(IPlayer player)
    {
        if (player.IsLocalPlayer())
        {
            _currentLocalPlayer = player;
            if (TurnTimer.IsCurrentPhaseTimed())
            {
                TurnTimer.SetTimeLimitForLocalPlayer(player.PlayerNum);
                if (!TurnTimer.IsCurrentPhaseSimulPlay())
                    _shouldStartTimerAfterAnimations = true;
            }
        }

        switch (Evo.EvoManager.Instance.EvoAPI.ActivePhase)
        {
            case Phase.TRAIT_PLAY:
                // In sequential trait play only the active player's nameplate stays on. In
                // simultaneous play each player's nameplate is switched on without turning others
                // off.
                if (!Evo.EvoManager.Instance.EvoAPI.SimulPlay)
                {
                    TurnOnlyThisPlayerNamePlateOn(player.PlayerNum);
                }
                else
                {
                    SceneAnimator.EnqueueNamePlateOn(player.PlayerNum);
                }

                // Auto-zoom rules: AllPlayers pans to every player in sequential play but only to
                // the local player in simultaneous play. YourPlayer pans only to the local player.
                // For example, AllPlayers in simultaneous play with a remote player gives false.
                var shouldAutoZoom = PlatformManager.Instance.AutoZoom == AutoZoomProfiles.AllPlayers && !Evo.EvoManager.Instance.EvoAPI.SimulPlay;
                shouldAutoZoom = shouldAutoZoom ||
                                 (PlatformManager.Instance.AutoZoom == AutoZoomProfiles.AllPlayers &&
                                  Evo.EvoManager.Instance.EvoAPI.SimulPlay && player.IsLocalPlayer());
                shouldAutoZoom = shouldAutoZoom ||
                                 (PlatformManager.Instance.AutoZoom == AutoZoomProfiles.YourPlayer &&
                                  player.IsLocalPlayer());
                
                if (shouldAutoZoom)
                    SceneAnimator.EnqueuePanCameraToPlayer(player.PlayerNum);
                
                if (Evo.EvoManager.Instance.EvoAPI.SimulPlay && player.IsLocalPlayer())
                    SceneAnimator.EnqueueSetPlayerSpotlight(player.PlayerNum, true);
                break;
            case Phase.FEEDING:
                // In feeding only the active player's nameplate stays lit. The take-turn UI is
                // queued only for remote human players, not for AI or the local player.
                TurnOnlyThisPlayerNamePlateOn(player.PlayerNum);
                if (!player.IsLocalPlayer() && !player.IsAI())
                {
                    SceneAnimator.EnqueuePlayerTakeTurnUI(player);
                }
                break;
        }
    }

    public void SetShouldTimersStartOnPlayerTurn(bool shouldStart)
    {
        _shouldStartTimerAfterAnimations = shouldStart;
    }

    /// <summary>
    /// The cast to AIPlayer happens only after the type check, so other player types return false.
    /// </summary>
    private bool IsAIAndHostedLocally(IPlayer player)
    {
        if (player.PlayerType == PlayerType.AI)
        {
            AIPlayer aiPlayer = (AIPlayer)player;
            return aiPlayer.IsHostedLocally;
        }

        return false;
    }

    /// <summary>
    /// Called by Update once the local turn may begin, and skipped entirely in simulations. Each of
    /// the three phases first saves sequence progress when the sequence has a win condition. The
    /// JSON state records the current step index, together with the sequence index.
    /// </summary>
    public void OnUIReadyForLocalPlayerTurn()
    {
        
        if (Evo.EvoManager.Instance.EvoAPI.IsSimulation())
        {
            return;
        }
        
        if (IsScriptedSequence)
            SequenceManager.OnUIReadyForPhase(Evo.EvoManager.Instance.EvoAPI.ActivePhase);
        
        switch (Evo.EvoManager.Instance.EvoAPI.ActivePhase)
        {
            case Phase.FOOD_CARD:
                if (ShouldSaveSequence)
                {
                    PlatformManager.Instance.SavedSequence = Evo.EvoManager.Instance.EvoAPI.ToJSON(SequenceManager.StepIndex);
                    PlatformManager.Instance.SavedSequenceIndex = SequenceManager.SequenceIndex;
                }

                MasterAudio.PlaySoundAndForget(SFX_TURN);

                // The last-round status text is never used in sequence mode.
                if (Evo.EvoManager.Instance.EvoAPI.IsRoundLast() && !IsSequenceMode)
                    UIController.SetStatusBarTerm("Status_Food_Card_Last_Round");
                else
                    UIController.SetStatusBarTerm("Status_Food_Card_Start");
                

                // During food card turns the discard area accepts food cards, and the local hand
                // is enabled for dragging.
                UIController.DiscardDroppable.DiscardType = DiscardObjectType.FoodCard;
                GetLocalPlayerCardContainer().SetEnabled(true);
                break;
            case Phase.TRAIT_PLAY:
                if (ShouldSaveSequence)
                {
                    PlatformManager.Instance.SavedSequence = Evo.EvoManager.Instance.EvoAPI.ToJSON(SequenceManager.StepIndex);
                    PlatformManager.Instance.SavedSequenceIndex = SequenceManager.SequenceIndex;     
                }

                // The hand is re-enabled only if something disabled it. The end turn and undo
                // buttons are then enabled, and OnStartTraitPlay offers new species buttons.
                if (GetLocalPlayerCardContainer().IsDisabled)
                {
                    GetLocalPlayerCardContainer().SetEnabled(true);
                }

                UIController.SetStatusBarTerm("Status_Trait_Play_Start");
                WorldSpaceUI.SetEndTurnButtonEnabled(true);
                WorldSpaceUI.SetUndoButtonEnabled(true);
                OnStartTraitPlay();
                break;
            case Phase.FEEDING:
                if (ShouldSaveSequence)
                {
                    PlatformManager.Instance.SavedSequence = Evo.EvoManager.Instance.EvoAPI.ToJSON(SequenceManager.StepIndex);
                    PlatformManager.Instance.SavedSequenceIndex = SequenceManager.SequenceIndex;     
                }

                // The intelligence monkey animates either when hungry omnivores can use
                // intelligence food and it has not yet jumped this feeding, or when the player can
                // skip and has such omnivores.
                var playedAnimation = false;
                if (_currentLocalPlayer.HasHungryOmnivoresWithAvailableIntelligenceFood())
                {
                    UIController.DiscardDroppable.SetupMultipleCardDropForOmnivoreIntelligence(_currentLocalPlayer.HasOnlyHungryIntelligentOmnivoresToFeed());
                    if (!IntelligenceMonkey.HasJumpedOnFirstFeedingTurnAfterIntelligencePlay)
                    {
                        playedAnimation = true;
                    }
                }

                // Runs before the second check so the skip status text and end turn button are set
                // up for this turn.
                CheckSkipTurn();
                if (_currentLocalPlayer.CanSkipFeedingTurn() && _currentLocalPlayer.HasHungryOmnivoresWithAvailableIntelligenceFood())
                {
                    playedAnimation = true;
                }

                if (playedAnimation)
                {
                    IntelligenceMonkey.Animate(IntelligenceMonkey.ActionState);
                }
                
                // Scripted sequences with a feeding arrow loop it on every feeding turn. Otherwise
                // the arrow plays once per game, and never in a scripted sequence without that
                // arrow.
                _loopFeedingArrow = IsSequenceMode && SequenceManager.HasScriptedSteps && SequenceManager.HasFeedingArrowAnimation;
                if ((!IsScriptedSequence && !_hasShownFeedingArrow) || _loopFeedingArrow)
                {
                    if(!_loopFeedingArrow)
                        _hasShownFeedingArrow = true;
                    PlayArrowSpeciesFeedingFX();
                }

                GlowLocalPlayerSpeciesForFeeding();
                break;
        }

        // Simultaneous timed phases start the local timer here, because OnPlayerTakeTurn left the
        // deferred start unset for them.
        if (TurnTimer.IsCurrentPhaseSimulPlay() && TurnTimer.IsCurrentPhaseTimed())
        {
            TurnTimer.StartTimer(Evo.EvoManager.Instance.EvoAPI.GetLocalPlayer().PlayerNum);
        }
    }

    public void OnUIReadyForOtherPlayerTurn(IPlayer player)
    {
        // Remote players' species glow when they can feed. The local player's glow is handled by
        // GlowLocalPlayerSpeciesForFeeding.
        if (!player.IsLocalPlayer())
        {
            GlowPlayerSpeciesForFeeding(player);    
        }
    }

    /// <summary>
    /// Chooses the status text for the local feeding turn. Skippable with intelligence food and
    /// hungry omnivores gives the omnivore text and lights the watering hole. Skippable with
    /// intelligence food but no such omnivores gives the carnivore text. Skippable without
    /// intelligence food gives the fat tissue text. Any skippable turn enables end turn.
    /// </summary>
    public void CheckSkipTurn()
    {
        if (_currentLocalPlayer.CanSkipFeedingTurn())
        {
            if (_currentLocalPlayer.HasHungrySpeciesWithAvailableIntelligenceFood())
            {
                if (_currentLocalPlayer.HasHungryOmnivoresWithAvailableIntelligenceFood())
                {
                    UIController.SetStatusBarTerm("Status_Can_Skip_Intelligence_Omnivore");
                    WateringHole.UpdateGlow(GlowState.Available);
                }
                else
                {
                    UIController.SetStatusBarTerm("Status_Carnivore_Intelligence");
                }
            }
            else
            {
                UIController.SetStatusBarTerm("Status_Fat_Tissue");
            }
            WorldSpaceUI.SetEndTurnButtonEnabled(true);
        }
        else if (_currentLocalPlayer.CanOnlyFeedCarnivoreWithOwnSpecies())
        {
            UIController.SetStatusBarTerm("Status_Attack_Own_Species");
        }
    }

    /// <summary>
    /// Writes the trait types of every non-human player's species onto their badges, running when
    /// trait play ends. Empty trait slots are skipped, and slots are read up to the API's
    /// MaximumTraits.
    /// </summary>
    public void RevealTraits()
    {
        for (int i = 0; i < Evo.EvoManager.Instance.EvoAPI.Players.Count; i++)
        {
            var player = Evo.EvoManager.Instance.EvoAPI.Players[i];
            if (player.PlayerType != PlayerType.Human)
            {
                var badgeContainer = BadgeContainers[player.PlayerNum];
                for (int j = 0; j < badgeContainer.Count; j++)
                {
                    var badge = BadgeContainers[player.PlayerNum].GetItem(j);
                    for (int k = 0; k < Evo.EvoManager.Instance.EvoAPI.MaximumTraits; k++)
                    {
                        var trait = badge.Species.Traits[k];
                        if (trait == null) continue;
                        badge.SetTraitType(trait.CardType, k);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Finds each species with FatTissue through its owner and uses its index in AllSpecies as the
    /// badge index, so badge order must match species order. Trait play ending enables the empty
    /// pips, and the round end disables them.
    /// </summary>
    public void UpdateFatTissues(bool shouldEnable)
    {
        _fatSpecies.Clear();
        Evo.EvoManager.Instance.EvoAPI.GetAllSpeciesWithTrait("FatTissue", _fatSpecies);
        for (int i = 0; i < _fatSpecies.Count; i++)
        {
            var species = _fatSpecies[i];
            var speciesPlayer = Evo.EvoManager.Instance.EvoAPI.GetPlayerWithSpecies(species);
            int speciesIndex = speciesPlayer.AllSpecies.IndexOf(species);
            var badge = BadgeContainers[speciesPlayer.PlayerNum].GetItem(speciesIndex);
            if (shouldEnable)
            {
                badge.EnableEmptyFoodPipsOnFatTissue();
            }
            else
            {
                badge.DisableEmptyFoodPipsOnFatTissue();
            }
        }
    }

    public void OnRoundEnd()
    {
        // At GAME_END the watering hole and fat tissue badges are left untouched.
        if (Evo.EvoManager.Instance.EvoAPI.ActivePhase == Phase.GAME_END) return;
        WateringHole.SetFoodValue(Evo.EvoManager.Instance.EvoAPI.WateringHole.GetFood(), true, false, false);
        UpdateFatTissues(false);
    }

    /// <summary>
    /// Fails fast on a player count that does not match the seats built in Initialize, then sizes
    /// the deck display from the API.
    /// </summary>
    public void OnGameStartEvent()
    {
        if (BadgeContainers.Length != Evo.EvoManager.Instance.EvoAPI.Players.Count)
        {
            throw (new Exception("There should be exactly as many Badge containers as players"));
        }

        CardDeck.NumberOfCards = Evo.EvoManager.Instance.EvoAPI.DeckSize;
    }

    /// <summary>
    /// Classic, Scenario and Sequence games report results to PlatformManager. Player 0 fills the
    /// player fields, and players 1 to 3 fill the AI fields in order. Those players must be
    /// AIPlayer, or the cast throws.
    /// </summary>
    public void OnGameEndEvent()
    {
        var gameMode = Evo.EvoManager.Instance.EvoAPI.GetCurrentGameFormat();
        if (gameMode == GameFormat.Classic || gameMode == GameFormat.Scenario || gameMode == GameFormat.Sequence)
        {
            GameResultState result = new GameResultState()
            {
                PlayerCount = Evo.EvoManager.Instance.EvoAPI.Players.Count,
                PlayerScore = Evo.EvoManager.Instance.EvoAPI.Players[0].GetTotalScore(),
                PlayerTrait = Evo.EvoManager.Instance.EvoAPI.Players[0].GetTraitsOnAllSpecies(),
                PlayerPop = Evo.EvoManager.Instance.EvoAPI.Players[0].GetPopulationOnAllSpecies()
            };
            if (Evo.EvoManager.Instance.EvoAPI.Players.Count > 1)
            {
                result.AIOneDifficulty = ((AIPlayer)Evo.EvoManager.Instance.EvoAPI.Players[1]).Difficulty.ToString();
                result.AIOneScore = Evo.EvoManager.Instance.EvoAPI.Players[1].GetTotalScore();
                result.AIOneTrait = Evo.EvoManager.Instance.EvoAPI.Players[1].GetTraitsOnAllSpecies();
                result.AIOnePop = Evo.EvoManager.Instance.EvoAPI.Players[1].GetPopulationOnAllSpecies();
                if (Evo.EvoManager.Instance.EvoAPI.Players.Count > 2)
                {
                    result.AITwoDifficulty = ((AIPlayer)Evo.EvoManager.Instance.EvoAPI.Players[2]).Difficulty.ToString();
                    result.AITwoScore = Evo.EvoManager.Instance.EvoAPI.Players[2].GetTotalScore();
                    result.AITwoTrait = Evo.EvoManager.Instance.EvoAPI.Players[2].GetTraitsOnAllSpecies();
                    result.AITwoPop = Evo.EvoManager.Instance.EvoAPI.Players[2].GetPopulationOnAllSpecies();
                    if (Evo.EvoManager.Instance.EvoAPI.Players.Count > 3)
                    {
                        result.AIThreeDifficulty =
                            ((AIPlayer)Evo.EvoManager.Instance.EvoAPI.Players[3]).Difficulty.ToString();
                        result.AIThreeScore = Evo.EvoManager.Instance.EvoAPI.Players[3].GetTotalScore();
                        result.AIThreeTrait = Evo.EvoManager.Instance.EvoAPI.Players[3].GetTraitsOnAllSpecies();
                        result.AIThreePop = Evo.EvoManager.Instance.EvoAPI.Players[3].GetPopulationOnAllSpecies();
                    }
                }
            }

            PlatformManager.Instance.OnRegisterSPGame(result);
        }

        WorldSpaceUI.PlayerProgression.OnGameEndEvent();

        // The end-game tally is queued for every game except scripted sequences without a win
        // condition.
        if (!IsScriptedSequence || SequenceManager.HasWinCondition)
            SceneAnimator.EnqueueEndGamePipTally();
    }

    /// <summary>
    /// Runs once per game. Outside sequences with a win condition, it just marks the end as shown.
    /// With a win condition, it clears saved progress and lets a scenario finish. In both paths the
    /// tally is shown. Simulations restart after a delay.
    /// </summary>
    public void OnGameEndHandler(float speedMultiplier)
    {
        if (!_gameEndShown)
        {
            if (ShouldSaveSequence)
            {
                PlatformManager.Instance.SavedSequence = null;
                PlatformManager.Instance.SavedSequenceIndex = -1;

                if (SequenceManager.HasWinCondition)
                {
                    _gameEndShown = true;
                    
                    if (IsScenario)
                        SequenceManager.OnEndGame();
                }
            }
            else
            {
                _gameEndShown = true;
            }

            if (_gameEndShown)
            {
                UIController.EndGamePipTally.gameObject.SetActive(true);
                UIController.EndGamePipTally.EndGameTally(speedMultiplier);
            }

            if (Evo.EvoManager.Instance.EvoAPI.GetCurrentGameFormat() == GameFormat.Simulation)
            {
                StartCoroutine(RestartGame());
            }
        }
    }

    /// <summary>
    /// Waits 20 seconds before reloading the play space, so a simulation runs game after game.
    /// </summary>
    private System.Collections.IEnumerator RestartGame()
    {
        yield return new WaitForSeconds(20);
        PlatformManager.Instance.ReloadPlaySpace();
    }

    /// <summary>
    /// Queues the end-of-turn animation and marks it queued for this player. In simultaneous play
    /// it switches only this player's nameplate off.
    /// </summary>
    public void OnEndTraitPlayResolve(IPlayer player)
    {
        SceneAnimator.EnqueueEndTraitPlayTurn(player.PlayerNum);
        PlayerEndTraitPlayTurnInPlaySpaceQueued[player.PlayerNum] = true;

        if (Evo.EvoManager.Instance.EvoAPI.SimulPlay)
        {
            SceneAnimator.EnqueueSinglePlayerNamePlatesOff(player.PlayerNum);
        }

        if (player.IsLocalPlayer())
        {
            // The local player's camera zooms out under YourPlayer, or under AllPlayers when
            // OverrideZoomOnPlayerInput is set.
            if (PlatformManager.Instance.AutoZoom == AutoZoomProfiles.YourPlayer ||
                (PlatformManager.Instance.AutoZoom == AutoZoomProfiles.AllPlayers && OverrideZoomOnPlayerInput))
            {
                SceneAnimator.EnqueueCameraZoomOut();
            }    
        }
        
        // In sequential play the function stops here. In simultaneous play the spotlight is turned
        // off and the camera zoomed out only when no other remote player has started a turn whose
        // end is not yet queued.
        if (!Evo.EvoManager.Instance.EvoAPI.SimulPlay || HasAPlayerStartedTraitPlayTurnButNotFinished(player.PlayerNum))
            return;

        SceneAnimator.EnqueueSetPlayerSpotlight(player.PlayerNum, false);
        SceneAnimator.EnqueueCameraZoomOut();
    }

    public void OnStartTraitPlayResolve(IPlayer player)
    {
        // Marks the start for HasAPlayerStartedTraitPlayTurnButNotFinished. The camera pans only
        // under AllPlayers, while the spotlight is always enabled.
        PlayerStartedTraitPlayTurnInPlaySpace[player.PlayerNum] = true;
        if (PlatformManager.Instance.AutoZoom == AutoZoomProfiles.AllPlayers)
        {
            SceneAnimator.EnqueuePanCameraToPlayer(player.PlayerNum);
        }

        SceneAnimator.EnqueueSetPlayerSpotlight(player.PlayerNum, true);
    }

    public void OnPlayerTookFeedingTurn(IPlayer player)
    {
        // The player's feeding turn is over, so the glow on that player's species badges is
        // removed.
        DisableGlowOnPlayerSpecies(player);
    }

    public void OnSetPlayerSpotlight(IPlayer player, bool enableSpotlight)
    {
        SceneAnimator.EnqueueSetPlayerSpotlight(player.PlayerNum, enableSpotlight);
    }

    /// <summary>
    /// Handles the API's phase change. Phase intros are queued only when no sequence is running, or
    /// when the sequence shows phase indicators.
    /// </summary>
    private void OnPhaseChanged(Phase phase)
    {
        switch (phase)
        {
            case Phase.GAME_START:
                // Status text is built as the first localized term, the starting player's name and
                // the second term, joined by spaces.
                var gameStartingPlayer = Evo.EvoManager.Instance.EvoAPI.Players[Evo.EvoManager.Instance.EvoAPI.StartingPlayer].PlayerName;
                var status1 = LocalizationManager.GetTermTranslation("Status_Round1").ToString();
                var status2 = LocalizationManager.GetTermTranslation("Status_Starts_First").ToString();
                var statusBarText = status1 + " " + gameStartingPlayer + " " + status2;
                UIController.SetStatusBarText(statusBarText, false);
                CardDeck.AdjustDeckHeight();

                break;
            case Phase.ROUND_START:
                // The dino meeple moves to the starting player's beacon at each round start unless
                // the game has ended or a sequence hides it.
                if (!IsSequenceMode || SequenceManager.ShowDinoMeeple)
                {
                    if (!Evo.EvoManager.Instance.EvoAPI.HasGameEnded())
                    {
                        var playerWithStartingSpecies = Evo.EvoManager.Instance.EvoAPI.StartingPlayer;
                        SceneAnimator.EnqueueMoveDinoMeeple(WorldSpaceUI.DinoMeepleGameObject,
                            WorldSpaceUI.GetIndicatorBeaconPositionForPlayer(playerWithStartingSpecies),
                            BadgeContainers[playerWithStartingSpecies].PlayerPosInPlaySpace);
                    }
                }
                
                if (!IsSequenceMode || SequenceManager.ShowPhaseIndicator)
                {
                    bool hasGameEnded = Evo.EvoManager.Instance.EvoAPI.HasGameEnded();
                    if (!hasGameEnded)
                    {
                        SceneAnimator.EnqueuePhaseStarting(phase);
                    }
                }

                // Clears any attack-target state left on badges from the previous round.
                OnBadgeDeSelected();
                break;
            case Phase.FOOD_CARD:

                if (IsScriptedSequence)
                    SequenceManager.OnPhaseChanged(phase);
                
                if (!IsSequenceMode || SequenceManager.ShowPhaseIndicator)
                {
                    SceneAnimator.EnqueuePhaseStarting(phase);
                }
                else if (IsSequenceMode && !SequenceManager.ShowPhaseIndicator)
                {
                    _currentVisiblePhase = Phase.FOOD_CARD;
                }
                break;
            case Phase.TRAIT_PLAY:
                WateringHole.UpdateGlow(GlowState.None);
                
                if (IsScriptedSequence)
                    SequenceManager.OnPhaseChanged(phase);
                
                if (!IsSequenceMode || SequenceManager.ShowPhaseIndicator)
                {
                    SceneAnimator.EnqueuePhaseStarting(phase);
                }
                else if (IsSequenceMode && !SequenceManager.ShowPhaseIndicator)
                {
                    _currentVisiblePhase = Phase.TRAIT_PLAY;
                }
                break;
            case Phase.FEEDING:
                // A new feeding phase clears all per-player trait-play flags, so the next trait
                // play starts fresh.
                for (int i = 0; i < Evo.EvoManager.Instance.TotalPlayers; i++)
                {
                    PlayerEndedTraitPlayTurnInPlaySpace[i] = false;
                    PlayerEndTraitPlayTurnInPlaySpaceQueued[i] = false;
                    PlayerStartedTraitPlayTurnInPlaySpace[i] = false;
                }

                if (IsScriptedSequence)
                    SequenceManager.OnPhaseChanged(phase);
                
                // When the trait phase is bypassed, leftover food cards are removed from their
                // containers, the map is replaced, and the discard area is turned off before
                // feeding.
                if (Evo.EvoManager.Instance.EvoAPI.BypassTraitPhase)
                {
                    foreach (var cardUI in FoodCards)
                    {
                        CardContainers[cardUI.Key].RemoveCard(cardUI.Value.card, true);
                    }

                    FoodCards = new Dictionary<int, CardUI>();
                    Destroy(LocalPlayerFoodCard);
                    UIController.SetDiscardAreaEnabled(false);
                }

                SceneAnimator.EnqueueTurnAllNamePlatesOff();
                if (!IsSequenceMode || SequenceManager.ShowPhaseIndicator)
                {
                    SceneAnimator.EnqueuePhaseStarting(phase);
                }
                else if (IsSequenceMode && !SequenceManager.ShowPhaseIndicator)
                {
                    _currentVisiblePhase = Phase.FEEDING;
                }
                break;
            // Round end resets the round state. It clears auto-feed, zoom override, badge
            // selection, glows, spotlight, food and nameplates, and hides a revealed ambush
            // avatar.
            case Phase.ROUND_END:
                if (IsScriptedSequence)
                    SequenceManager.OnPhaseChanged(phase);
                
                IsAutoFeedActive = false;
                if (AmbushCroc.CurrentState == EnvironmentAvatarState.Revealed)
                    AmbushCroc.Hide();
                OverrideZoomOnPlayerInput = false;
                OnBadgeDeSelected();
                DisableGlowOnAllSpecies();
                SceneAnimator.EnqueueDisableSpotlight(false);
                SceneAnimator.EnqueueClearFoodRoundEnd();
                SceneAnimator.EnqueueTurnAllNamePlatesOff();
                _canShowCarnivoreAttackHUD = false;
                break;
            case Phase.GAME_END:
                IsAutoFeedActive = false;
                break;
            default:
                break;
        }

        if (!IsSequenceMode || SequenceManager.ShowDinoMeeple)
        {
            // Runs after every phase change until the beacon is initialized, so the meeple reaches
            // the starting player on the first phase change of a game.
            if (!WorldSpaceUI.IsBeaconInitialized) // first use of indicator beacon on new game
            {
                var playerWithStartingSpecies = Evo.EvoManager.Instance.EvoAPI.StartingPlayer;
                SceneAnimator.EnqueueMoveDinoMeeple(WorldSpaceUI.DinoMeepleGameObject,
                    WorldSpaceUI.GetIndicatorBeaconPositionForPlayer(playerWithStartingSpecies),
                    BadgeContainers[playerWithStartingSpecies].PlayerPosInPlaySpace);
            }
        }

        if (IsSequenceMode)
        {
            // Sequences can reveal body size, population or traits during play. Each check runs
            // after every phase change and only ever switches the elements on.
            if (SequenceManager.HasDynamicBodySizeVisibility && SequenceManager.ShowBodySize)
                ShowBSForAllBadges();

            if (SequenceManager.HasDynamicPopulationVisibility && SequenceManager.ShowPopulation)
                ShowPopForAllBadges();

            if (SequenceManager.HasDynamicTraitsVisibility && SequenceManager.ShowTraits)
                ShowTraitsForAllBadges();   
        }
    }

    /// <summary>
    /// Every case breaks without doing anything, so calling this has no effect.
    /// </summary>
    public void BeforePhaseStarting(Phase newPhase)
    {
        switch (newPhase)
        {
            case Phase.FOOD_CARD:
            case Phase.TRAIT_PLAY:
            case Phase.FEEDING:
            case Phase.ROUND_END:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Called when a phase intro finishes. Setting _currentVisiblePhase last lets Update release
    /// the timer, the turn and the next phase change.
    /// </summary>
    public void AfterPhaseStartAnimationComplete(Phase newPhase)
    {
        switch (newPhase)
        {
            case Phase.FOOD_CARD:
                // Under either auto-zoom profile the mobile UI zooms in. Cards are highlighted,
                // the discard area opens, the food card arrow starts looping and the watering hole
                // glows as available.
                if (PlatformManager.Instance.AutoZoom == AutoZoomProfiles.AllPlayers ||
                    PlatformManager.Instance.AutoZoom == AutoZoomProfiles.YourPlayer)
                    UIController.MobileUI.ZoomIn(0);

                SceneAnimator.EnqueueCardHighlighting(true, true);
                UIController.SetDiscardAreaEnabled(true);
                _loopFoodCardArrow = true;
                WateringHole.UpdateGlow(GlowState.Available);
                break;
            case Phase.TRAIT_PLAY:
                break;
            case Phase.FEEDING:
                _canShowCarnivoreAttackHUD = true;
                break;
            case Phase.ROUND_END:
                OnRoundEnd();
                break;
            default:
                break;
        }

        _currentVisiblePhase = newPhase;
    }

    public void OnPhaseEnding(Phase endingPhase)
    {
        switch (endingPhase)
        {
            // When indicators are hidden, the next visible phase is set as the current one ends,
            // since no intro animation will set it.
            case Phase.FOOD_CARD:
                if (IsSequenceMode && !SequenceManager.ShowPhaseIndicator)
                {
                    _currentVisiblePhase = Phase.TRAIT_PLAY;
                }
                break;
            case Phase.TRAIT_PLAY:
                // When trait play ends, traits are revealed and fat tissue pips are shown. Every
                // badge is set back to the Selectable layer and carnivore prey lists are cleared.
                RevealTraits();
                UpdateFatTissues(true);
                if (IsSequenceMode && !SequenceManager.ShowPhaseIndicator)
                {
                    _currentVisiblePhase = Phase.FEEDING;
                }

                TurnAllBadgesSelectable();
                ResetCarnivorePreyList();
                break;
            case Phase.FEEDING:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Walks every player's badges and clears each carnivore animator's prey list.
    /// </summary>
    private void ResetCarnivorePreyList()
    {
        for (int i = 0; i < Evo.EvoManager.Instance.EvoAPI.Players.Count; i++)
        {
            var player = Evo.EvoManager.Instance.EvoAPI.Players[i];
            var badgeContainer = BadgeContainers[player.PlayerNum];
            for (int j = 0; j < badgeContainer.Count; j++)
            {
                var badge = BadgeContainers[player.PlayerNum].GetItem(j);
                badge.SpeciesAnimator.CarnivoreAnimator.ResetCarnivorePreyList();
            }
        }
    }

    private bool AllowUserInputBeforeTurn()
    {
        // Lets the local player act during food card and trait play while animations are still queued,
        // e.g. an intelligence avatar moving after cards are drawn but before trait play starts
        Phase currentPhase = Evo.EvoManager.Instance.EvoAPI.ActivePhase;

        // Scripted sequences and simulations always wait for the queue to empty, and feeding
        // always waits.
        return (currentPhase == Phase.FOOD_CARD ||
                currentPhase == Phase.TRAIT_PLAY) &&
                (!IsSequenceMode || !SequenceManager.HasScriptedSteps) && 
                !Evo.EvoManager.Instance.EvoAPI.IsSimulation();
    }

    /// <summary>
    /// Stops and clears the particles, then restarts the animator state from normalized time 0 on
    /// any layer, so each showing begins from its start. While looping is on, it schedules the next
    /// showing.
    /// </summary>
    public void PlayArrowSpeciesFeedingFX()
    {
        ArrowSpeciesFeedingFX.Stop();
        ArrowSpeciesFeedingFX.Clear();
        _arrowSpeciesFeedingFXAnimator.StopPlayback();
        _arrowSpeciesFeedingFXAnimator.Play("ArrowUvAnim", -1, 0);
        ArrowSpeciesFeedingFX.Play();
        if (_loopFeedingArrow)
        {
            StartCoroutine(LoopSpeciesFeedingFX());
        }
    }

    private System.Collections.IEnumerator LoopSpeciesFeedingFX()
    {
        // The flag is checked again after 3 seconds, so turning looping off ends the chain without
        // another showing.
        yield return new WaitForSeconds(3);
        if (_loopFeedingArrow)
        {
            PlayArrowSpeciesFeedingFX();
        }
    }

    /// <summary>
    /// Does nothing in simulations. Only the Available state plays the arrow, and other states just
    /// stop it. While looping is on, the next showing is scheduled with Available whatever state
    /// was passed.
    /// </summary>
    public void PlayDiscardToWHArrowFX(GlowState state)
    {
        if (Evo.EvoManager.Instance.EvoAPI.IsSimulation())
        {
            return;
        }
        
        ArrowFoodCardFX.Stop();
        ArrowFoodCardFX.Clear();
        _arrowFoodCardFXAnimator.StopPlayback();
        if (state == GlowState.Available)
        {
            _arrowFoodCardFXAnimator.Play("ArrowUvAnim");
            ArrowFoodCardFX.Play();
        }

        if (_loopFoodCardArrow)
        {
            StartCoroutine(LoopFoodCardFX());
        }
    }

    public void SetFoodCardArrowLooping(bool enable)
    {
        _loopFoodCardArrow = enable;
        // Disabling also stops and clears the current particles at once, rather than waiting for
        // the loop's next check.
        if (!enable)
        {
            ArrowFoodCardFX.Stop();
            ArrowFoodCardFX.Clear();
        }
    }

    private System.Collections.IEnumerator LoopFoodCardFX()
    {
        yield return new WaitForSeconds(3);
        if (_loopFoodCardArrow)
        {
            PlayDiscardToWHArrowFX(GlowState.Available);
        }
    }

    /// <summary>
    /// Matching is case-sensitive. For example, script FoodCardPhase with tag ONEND ends FOOD_CARD.
    /// FeedingPhase contains Phase but has no case, so it reports GAME_START.
    /// </summary>
    public void OnTagTriggered(String tagName, String scriptName, ISpecies species)
    {
        if (scriptName.Contains(PHASE) && tagName.Equals(PHASE_ON_END))
        {
            var endingPhase = Phase.GAME_START;
            switch (scriptName)
            {
                case PHASE_FOOD_CARD:
                    endingPhase = Phase.FOOD_CARD;
                    break;
                case PHASE_TRAIT_PLAY:
                    endingPhase = Phase.TRAIT_PLAY;
                    break;
            }
            SceneAnimator.EnqueueDisableSpotlight(true);
            SceneAnimator.EnqueuePhaseEnding(endingPhase);
        }
    }

    public void OnStartTraitPlay()
    {
        var badgeContainer = GetLocalPlayerBadgeContainer();
        // New species buttons appear only while the local player has fewer species than the API
        // maximum.
        if (Evo.EvoManager.Instance.EvoAPI.GetLocalPlayer().AllSpecies.Count < Evo.EvoManager.Instance.EvoAPI.MaxSpeciesPerPlayer)
        {
            badgeContainer.SetNewSpeciesButtonsActive(true);
        }
    }

    public void OnBadgeSelected(PSSpecies selectedBadge, bool isHoveringOver = false)
    {
        // During feeding, selecting a carnivore turns every other assigned species badge into a
        // drop target that shows its defensive body size. A badge glows as available when the
        // attack score is above -1. The third argument is true when the score is 0 and the badge
        // has no Horns.
        if (_canShowCarnivoreAttackHUD && selectedBadge.Species.IsCarnivore())
        {
            for (int i = 0; i < BadgeContainers.Length; i++)
            {
                var badgeContainer = BadgeContainers[i];
                for (int j = 0; j < badgeContainer.Count; j++)
                {
                    var badge = badgeContainer.GetItem(j);
                    if (badge != selectedBadge)
                    {
                        if (badge.Species.IsAssignedToAPlayer() && selectedBadge.Species.IsAssignedToAPlayer())
                        {
                            int attackScore = Evo.EvoManager.Instance.EvoAPI.GetAttackScore(badge.Species, selectedBadge.Species);
                            bool hasHorns = badge.Species.HasTrait("Horns");
                            badge.gameObject.layer = LayerMask.NameToLayer("FoodDroppable");
                            badge.ShowDefenseBodysize();
                            if (attackScore > -1)
                                badge.UpdateGlowOnBadge(GlowState.Available, false, (!hasHorns && attackScore == 0));
                            else
                                badge.UpdateGlowOnBadge(GlowState.None);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Badges not on the Selectable layer are treated as changed by a selection and are restored
    /// and made Selectable again. Carnivores outside the local container get their carnivore effect
    /// set back to Available.
    /// </summary>
    public void OnBadgeDeSelected()
    {
        for (int i = 0; i < BadgeContainers.Length; i++)
        {
            var badgeContainer = BadgeContainers[i];
            for (int j = 0; j < badgeContainer.Count; j++)
            {
                var badge = badgeContainer.GetItem(j);
                // The layer is the only marker of selection state, so code that changes badge
                // layers affects this test.
                bool isLocalPlayerBadge = badge.gameObject.layer == LayerMask.NameToLayer("Selectable") ? true : false;
                if (!isLocalPlayerBadge)
                {
                    badge.ShowModifiedBodysize(false);
                    badge.UpdateGlowOnBadge(GlowState.None, isLocalPlayerBadge);
                    badge.gameObject.layer = LayerMask.NameToLayer("Selectable");
                }

                if (badge.HasTrait("Carnivore") && !badgeContainer.IsLocalPlayerContainer())
                {
                    badge.SpeciesGlow.UpdateCarnivoreFX(GlowState.Available);
                }
            }
        }
    }

    /// <summary>
    /// In trait play, selecting a card highlights every place it could go: the new species buttons,
    /// population and body size below the maximum, and every trait slot.
    /// </summary>
    public void OnCardSelected(CardUI card)
    {
        var badgeContainer = GetLocalPlayerBadgeContainer();
        var phase = Evo.EvoManager.Instance.EvoAPI.ActivePhase;
        
        if (phase == Phase.TRAIT_PLAY)
        {
            badgeContainer.SetNewSpeciesButtonGlowsActive(true);
            for (int i = 0; i < badgeContainer.Count; i++)
            {
                var speciesInterface = badgeContainer.GetItem(i).Species;
                if (speciesInterface != null)
                {
                    var badge = badgeContainer.GetItem(i);
                    if (IsPopLessThanMax(badge))
                    {
                        badge.UpdateGlowOnPopulation(GlowState.Available);
                    }

                    if (IsBSLessThanMax(badge))
                    {
                        badge.UpdateGlowOnBodySize(GlowState.Available);
                    }

                    for (int j = 0; j < Evo.EvoManager.Instance.EvoAPI.MaximumTraits; j++)
                    {
                        badge.UpdateGlowOnTrait(GlowState.Available, j);
                    }
                }
            }
        }

        // In sequences with a card overlay, picking up a card removes the overlay.
        if (IsSequenceMode && SequenceManager.HasCardAnimation)
        {
            UIController.ResetCard();
        }
    }

    public void OnCardDeslectedOrDropped(CardUI cardDeselected)
    {
        var playerLocal = Evo.EvoManager.Instance.EvoAPI.GetLocalPlayer();
        if (cardDeselected != null)
        {
            // Passing the deselected card lets the container treat it separately from the rest
            // when restoring glows.
            CardContainers[playerLocal.PlayerNum].UpdateGlowOnCards(GlowState.Available, cardDeselected);
        }
        else
        {
            CardContainers[playerLocal.PlayerNum].UpdateGlowOnCards(GlowState.Available);
        }

        var phase = Evo.EvoManager.Instance.EvoAPI.ActivePhase;
        // Leaving trait play targets clears the local species glows and the new species button
        // glows.
        if (phase == Phase.TRAIT_PLAY)
        {
            DisableGlowOnLocalPlayerSpecies();
            BadgeContainers[0].SetNewSpeciesButtonGlowsActive(false);
        }
    }

    public void GlowPlayerSpeciesForFeeding(IPlayer player)
    {
        GlowAllSpecies(BadgeContainers[player.PlayerNum]);
    }

    public void GlowLocalPlayerSpeciesForFeeding()
    {
        GlowAllSpecies(GetLocalPlayerBadgeContainer());
    }

    /// <summary>
    /// Only species that can feed and have available food glow.
    /// </summary>
    private void GlowAllSpecies(BadgeContainer container)
    {
        for (int i = 0; i < container.Count; i++)
        {
            var badge = container.GetItem(i);
            if (badge.Species.CanFeed() && badge.Species.HasAvailableFood())
            {
                badge.UpdateGlowOnBadge(GlowState.Available, true);
            }
        }
    }

    public void DisableGlowOnLocalPlayerSpecies()
    {
        DisableGlowOnAllSpecies(GetLocalPlayerBadgeContainer());
    }
    
    public void DisableGlowOnPlayerSpecies(IPlayer player)
    {
        DisableGlowOnAllSpecies(BadgeContainers[player.PlayerNum]);
    }

    /// <summary>
    /// Clears glows on every player's badges, counting players through TotalPlayers.
    /// </summary>
    public void DisableGlowOnAllSpecies()
    {
        for (int i = 0; i < Evo.EvoManager.Instance.TotalPlayers; i++)
        {
            DisableGlowOnAllSpecies(BadgeContainers[i]);
        }
    }
    
    private void DisableGlowOnAllSpecies(BadgeContainer container)
    {
        for (int i = 0; i < container.Count; i++)
        {
            var badge = container.GetItem(i);
            badge.DisableAllGlows();
        }
    }

    /// <summary>
    /// Ends the local feeding prompt. It clears glows, the intelligence discard and the end turn
    /// button, stops the feeding arrow loop, and tells the timer the turn was taken.
    /// </summary>
    public void OnLocalPlayerTookFeedingAction(bool completedCarnivoreIntelligence = false)
    {
        DisableGlowOnLocalPlayerSpecies();
        UIController.DisableIntelligenceDiscard(false, completedCarnivoreIntelligence);
        UIController.ShowLocalPlayerNameOnStatusBar();
        WorldSpaceUI.SetEndTurnButtonEnabled(false);
        WateringHole.UpdateGlow(GlowState.None);
        _loopFeedingArrow = false;
        TurnTimer.OnLocalPlayerTookTurn();
    }

    /// <summary>
    /// Both steps go through the animation queue, so the nameplate switches happen in order with
    /// other queued animations.
    /// </summary>
    private void TurnOnlyThisPlayerNamePlateOn(int playerNum)
    {
        SceneAnimator.EnqueueNamePlatesOff(playerNum);
        SceneAnimator.EnqueueNamePlateOn(playerNum);
    }

    /// <summary>
    /// OnBadgeDeSelected treats badges on other layers as changed by a selection, so this restores
    /// the normal state for all badges.
    /// </summary>
    private void TurnAllBadgesSelectable()
    {
        for (int i = 0; i < BadgeContainers.Length; i++)
        {
            var badgeContainer = BadgeContainers[i];
            for (int j = 0; j < badgeContainer.Count; j++)
            {
                var badge = badgeContainer.GetItem(j);
                badge.gameObject.layer = LayerMask.NameToLayer("Selectable");
            }
        }
    }

    /// <summary>
    /// Puts every badge on the Droppable layer.
    /// </summary>
    private void TurnAllBadgesDroppable()
    {
        for (int i = 0; i < BadgeContainers.Length; i++)
        {
            var badgeContainer = BadgeContainers[i];
            for (int j = 0; j < badgeContainer.Count; j++)
            {
                var badge = badgeContainer.GetItem(j);
                badge.gameObject.layer = LayerMask.NameToLayer("Droppable");
            }
        }
    }

    private void ShowBSForAllBadges()
    {
        for (int i = 0; i < BadgeContainers.Length; i++)
        {
            var badgeContainer = BadgeContainers[i];
            for (int j = 0; j < badgeContainer.Count; j++)
            {
                var badge = badgeContainer.GetItem(j);
                badge.BodySizeChild.gameObject.SetActive(true);
            }
        }
    }

    private void ShowPopForAllBadges()
    {
        for (int i = 0; i < BadgeContainers.Length; i++)
        {
            var badgeContainer = BadgeContainers[i];
            for (int j = 0; j < badgeContainer.Count; j++)
            {
                var badge = badgeContainer.GetItem(j);
                badge.PopulationChild.gameObject.SetActive(true);
            }
        }
    }

    private void ShowTraitsForAllBadges()
    {
        for (int i = 0; i < BadgeContainers.Length; i++)
        {
            var badgeContainer = BadgeContainers[i];
            for (int j = 0; j < badgeContainer.Count; j++)
            {
                var badge = badgeContainer.GetItem(j);
                for (int k = 0; k < badge.Traits.Length; k++)
                {
                    badge.Traits[k].TraitBoxChild.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Both getters index by the local player's number, not by screen slot.
    /// </summary>
    public CardContainer GetLocalPlayerCardContainer()
    {
        return CardContainers[Evo.EvoManager.Instance.EvoAPI.GetLocalPlayer().PlayerNum];
    }

    public BadgeContainer GetLocalPlayerBadgeContainer()
    {
        return BadgeContainers[Evo.EvoManager.Instance.EvoAPI.GetLocalPlayer().PlayerNum];
    }

    public bool IsPopLessThanMax(PSSpecies badge)
    {
        // Strictly below the maximum, so with a maximum of 6 a population of 6 does not glow.
        return badge.GetTotalPopulation() < Evo.EvoManager.Instance.EvoAPI.MaximumPopulation;
    }

    public bool IsBSLessThanMax(PSSpecies badge)
    {
        return badge.GetTotalBodySize() < Evo.EvoManager.Instance.EvoAPI.MaximumBodySize;
    }

    /// <summary>
    /// Returns true only when the first unresolved player, counted from the starting player, is
    /// local. For example, with 4 players and starting player 2 the order is 2, 3, 0, 1. If 2 is
    /// resolved and 3 is not, the result is true only when the local player is 3. If all are
    /// resolved it is false.
    /// </summary>
    public bool IsLocalPlayerTraitPlayTurnInPlaySpace()
    {
        if(Evo.EvoManager.Instance.EvoAPI.ActivePhase != Phase.TRAIT_PLAY)
        {
            return false;
        }

        int startingPlayerNum = Evo.EvoManager.Instance.EvoAPI.StartingPlayer;
        //Handle the positive roll over case
        //The PlayerNums are re-ordered from 0 to n-1 when dropping players w/in the Core so we do not need to handle the
        //corresponding negative case
        for(int i = 0; i < Evo.EvoManager.Instance.TotalPlayers; ++i)
        {
            int currentPlayerNum = startingPlayerNum + i;
            if(currentPlayerNum >= Evo.EvoManager.Instance.TotalPlayers)
            {
                currentPlayerNum -= Evo.EvoManager.Instance.TotalPlayers;
            }
            if(!HasPlayerResolvedTraitPlayTurnInPlaySpace(currentPlayerNum))
            {
                if(currentPlayerNum == Evo.EvoManager.Instance.LocalPlayerIndex)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Outside trait play the result is always false. During trait play it returns the per-player
    /// ended flag.
    /// </summary>
    public bool HasPlayerResolvedTraitPlayTurnInPlaySpace(int playerNum)
    {
        if(Evo.EvoManager.Instance.EvoAPI.ActivePhase != Phase.TRAIT_PLAY)
        {
            return false;
        }
        return PlayerEndedTraitPlayTurnInPlaySpace[playerNum];
    }

    /// <summary>
    /// Skips the given player and the local player. Another player counts as started but not
    /// finished when their start was seen or the API has registered their turn end, but their end
    /// animation is not queued yet.
    /// </summary>
    public bool HasAPlayerStartedTraitPlayTurnButNotFinished(int playerNumNotToConsider)
    {
        for(int i = 0; i < Evo.EvoManager.Instance.TotalPlayers; ++i)
        {
            if(i != playerNumNotToConsider && i != Evo.EvoManager.Instance.LocalPlayerIndex)
            {
                if (PlayerStartedTraitPlayTurnInPlaySpace[i] || Evo.EvoManager.Instance.EvoAPI.HasPlayerRegisteredTurnEnd(i))
                {
                    if (!PlayerEndTraitPlayTurnInPlaySpaceQueued[i])
                        return true;
                }
            }
        }
        return false;
    }
}
