/*
 * Runs one scripted tutorial or campaign sequence: it holds the sequence definition, tracks which
 * introduction page, scripted step and text line is current, and reveals that text a few
 * characters at a time from UpdateController, which the host calls every frame. Game events from
 * the EvoAPI (subscribed in RegisterTutorialEvents) count the player's actions against the step's
 * allowance; when the allowance runs out the step's conditions are checked, and either
 * AdvanceTutorial moves on or the fail text is shown and the next advance undoes the player's
 * actions and restarts the step. Scripted steps only begin once OnUIReadyForPhase reports a phase
 * other than game start or round start. In sequences with a win condition, the main steps are
 * followed by win or lose steps chosen by OnEndGame, and CompleteSequence records progress on
 * PlatformManager before loading the next scene or the campaign map. All analytics events share
 * one static dictionary that is cleared before each event.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using I2.Loc;
using Core.API;
using Evo;

namespace EvoSequence
{
    public class SequenceController
    {
        /// <summary>
        /// Static and shared by every controller; each analytics send clears it and fills it again
        /// before logging, so no key carries over from one event to the next.
        /// </summary>
        private static Dictionary<string, object> _eventData = new Dictionary<string, object>();

        /// <summary>
        /// Static flag that stays true until the first analytics event of any controller sets it
        /// false; it is sent as "first" with the start and restart events.
        /// </summary>
        private static bool _firstSequence = true;

        public const int SEQUENCE_REQUIRED_TUTORIAL = 3;

        public const int SEQUENCE_NORMAL_LOCKED     = 13;

        public const int SEQUENCE_HARD_LOCKED       = 4;

        public const int CAMPAIGN_COMPLETED         = 25;

        /// <summary>
        /// Raised at the end of InitializeNextStep, after counters and texts for the new step are
        /// set, so listeners read the new step's state.
        /// </summary>
        public OnSequenceAdvancement OnSequenceAdvance;

        /// <summary>
        /// Raised by CompleteSequence before the game is halted and progress is written.
        /// </summary>
        public OnSequenceAdvancement OnSequenceComplete;

        /// <summary>
        /// Raised when a condition fails; AdvanceTutorial also retries a failed step only while
        /// this delegate has a subscriber.
        /// </summary>
        public OnSequenceAdvancement OnSequenceFailure;

        /// <summary>
        /// True while introduction pages are shown; during that time _stepIndex indexes
        /// IntroductionTexts instead of the scripted steps.
        /// </summary>
        private bool _isIntroVisible;

        /// <summary>
        /// Set once by OnUIReadyForPhase; until then UpdateController only types introduction text
        /// and OnPhaseChanged does nothing.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Position of this sequence; analytics event names add 100 to it in hard mode.
        /// </summary>
        private int _sequenceIndex;

        private int _sequencePart;

        /// <summary>
        /// Shared index: the introduction page while the intro is visible, then an index into
        /// SequenceSteps, or into WinConditionSteps or LoseConditionSteps once _hasFinishedSequence
        /// is set.
        /// </summary>
        private int _stepIndex;

        /// <summary>
        /// Index of the last text line of the current step appended to _fullText; it reaches
        /// TextLines.Count after the last line's delay, which ends the line timer and IsTyping.
        /// </summary>
        private int _lineIndex;

        /// <summary>
        /// Time the current text finished typing; the next line is appended TextDelays[_lineIndex]
        /// seconds later. The -10 start lets the first comparisons pass at once.
        /// </summary>
        private float _lineTime = -10;

        /// <summary>
        /// Time of the last typewriter tick; starting at -10 means the first tick is not delayed.
        /// </summary>
        private float _typewriterTime = -10;

        /// <summary>
        /// False while a guide-centered step waits for a tap; only OnUserPassTapGate sets it back
        /// to true.
        /// </summary>
        private bool _hasPassedTapGate = true;

        /// <summary>
        /// Start of the whole sequence, used for the duration sent in the end and quit events.
        /// </summary>
        private float _sequenceStartTime = -10;

        /// <summary>
        /// Start of the current step, reset again on each failure; drives AdvanceOnTimer steps and
        /// the step and condition analytics times.
        /// </summary>
        private float _stepStartTime = -10;

        /// <summary>
        /// Prefix of _fullText already shown; UpdateController grows it until both lengths match.
        /// </summary>
        private StringBuilder _visibleText;

        /// <summary>
        /// Text to be typed so far; later lines are appended to it as their delays pass.
        /// </summary>
        private StringBuilder _fullText;
        
        /// <summary>
        /// All lines of the current step joined at once, so the whole text can be shown without
        /// waiting for the typewriter.
        /// </summary>
        private StringBuilder _completeText;

        private ScriptedSequence _currentSequence;

        private PlatformManager _platformManager;

        /// <summary>
        /// Actions the player may still take in this step; game events decrement it, some undo
        /// events give one back, and reaching zero triggers the condition check.
        /// </summary>
        private int _actionsLeft;

        /// <summary>
        /// How many actions ReloadTutorial undoes after a failure.
        /// </summary>
        private int _actionsToUndo;

        private bool _delayAdvancement;

        private bool _enableAnalytics;

        private int _foodCardDiscarded;
        
        /// <summary>
        /// Cleared whenever the step advances; once set, IsGuideCenteredFirstTime is false for the
        /// rest of the step.
        /// </summary>
        private bool _hasFailedCurrentStepAtleastOnce;
        
        /// <summary>
        /// Set when a condition fails and cleared by ReloadTutorial; while set, further lines are
        /// not appended and removal events are ignored.
        /// </summary>
        private bool _hasFailed;

        /// <summary>
        /// Set when the main steps are used up in a sequence with a win condition; from then on
        /// CurrentStep reads from the win or lose list.
        /// </summary>
        private bool _hasFinishedSequence;
        
        /// <summary>
        /// Set by CompleteSequence; AdvanceTutorial does nothing after it.
        /// </summary>
        private bool _hasCompleted;

        /// <summary>
        /// Result computed by OnEndGame; stays false if OnEndGame has not run.
        /// </summary>
        private bool _hasWon;

        private bool _shouldReplay;

        /// <summary>
        /// While true, UpdateController returns at once and IsTyping is false.
        /// </summary>
        private bool _waitForGuideAnimation;

        /// <summary>
        /// Sequence index picked by SelectOption; a value above zero makes CompleteSequence reload
        /// the play space with it, zero returns to the campaign map.
        /// </summary>
        private int _nextSceneToLoad;

        /// <summary>
        /// Local player's score minus the best opponent's score, set by OnEndGame and sent as
        /// "margin".
        /// </summary>
        private int _winMargin;


        /// <summary>
        /// This and the next two flags are copied from the step being left, before _stepIndex is
        /// incremented.
        /// </summary>
        private bool _lastStepHadCondition;

        /// <summary>
        /// Consumed in UpdateController: the trait undo stack is cleared only once the phase is
        /// TRAIT_PLAY, then the flag is reset.
        /// </summary>
        private bool _lastStepClearedUndoStack;

        /// <summary>
        /// While set, FEEDING phase change and FEEDING UI ready do not advance the step.
        /// </summary>
        private bool _lastStepEndedTraitPlay;

        /// <summary>
        /// Failures of the current step, reset by InitializeNextStep and sent in the condition
        /// event.
        /// </summary>
        private int _stepsFailed;

        /// <summary>
        /// Undo events counted while the step's first condition is an UndoCondition; handed to that
        /// condition before evaluation and reset on step start and reload.
        /// </summary>
        private int _stepsUndone;

        private const int STARTING_CAPACITY = 750;

        /// <summary>
        /// Minimum seconds between typewriter ticks; at most one tick happens per UpdateController
        /// call, so at normal frame rates it ticks every frame.
        /// </summary>
        private const float TYPEWRITER_INTERVAL = 0.01f;

        /// <summary>
        /// Two newlines put a blank line between the lines of a step.
        /// </summary>
        private const string NEW_LINE = "\n\n";

        /// <summary>
        /// Chooses CampaignHardProgress over TutorialProgress and adds 100 to sequence numbers in
        /// analytics names.
        /// </summary>
        private bool _hardMode;

        public int SequenceIndex
        {
            get { return _sequenceIndex; }
        }

        public int SequencePart
        {
            get { return _sequencePart; }
        }

        public int StepIndex
        {
            get { return _stepIndex; }
        }

        public bool HasAnimationSpeed
        {
            get { return _currentSequence.HasAnimationSpeed; }
        }

        public float AnimationSpeed
        {
            get { return _currentSequence.AnimationSpeed; }
        }

        /// <summary>
        /// A positive ShowBodySizeAtStep means body size is revealed part way through the sequence;
        /// the same pattern holds for population and traits below.
        /// </summary>
        public bool HasDynamicBodySizeVisibility
        {
            get { return _currentSequence.ShowBodySizeAtStep > 0; }
        }

        public bool ShowBodySize
        {
            // ShowBodySizeAtStep is a one-based step number: with 3, body size stays hidden at
            // _stepIndex 0 and 1 and appears from _stepIndex 2; with 0 it follows ShowBodySize
            // alone.
            get { return _currentSequence.ShowBodySize && !(_stepIndex + 1 < _currentSequence.ShowBodySizeAtStep); }
        }

        public bool ShowCardTooltips
        {
            get { return _currentSequence.ShowCardTooltips; }
        }
        
        public bool ShowDeckSize
        {
            get { return _currentSequence.ShowDeckSize; }
        }

        public bool ShowDinoMeeple
        {
            get { return _currentSequence.ShowDinoMeeple; }
        }

        public bool ShowEndGameCollectionAnimations
        {
            get { return _currentSequence.ShowEndGameCollectionAnimations; }
        }

        public bool ShowEndTurnButton
        {
            get { return _currentSequence.ShowEndTurnButton; }
        }

        public bool ShowFoodCardValue
        {
            get { return _currentSequence.ShowFoodCardValue; }
        }

        public bool ShowFoodTotal
        {
            get { return _currentSequence.ShowFoodTotal; }
        }
        
        public bool ShowNameplate
        {
            get { return _currentSequence.ShowNameplate; }
        }

        public bool ShowNewSpecies
        {
            get { return _currentSequence.ShowNewSpecies; }
        }

        public bool ShowPhaseIndicator
        {
            get { return _currentSequence.ShowPhaseIndicator; }
        }

        public bool HasDynamicPopulationVisibility
        {
            get { return _currentSequence.ShowPopulationAtStep > 0; }
        }

        public bool ShowPopulation
        {
            // Same one-based rule as ShowBodySize, using ShowPopulationAtStep.
            get { return _currentSequence.ShowPopulation && !(_stepIndex + 1 < _currentSequence.ShowPopulationAtStep); }
        }

        public bool HasDynamicTraitsVisibility
        {
            get { return _currentSequence.ShowTraitsAtStep > 0; }
        }

        public bool ShowTraits
        {
            // Same one-based rule as ShowBodySize, using ShowTraitsAtStep.
            get { return _currentSequence.ShowTraits && !(_stepIndex + 1 < _currentSequence.ShowTraitsAtStep); }
        }

        public bool HasIntroduction
        {
            get { return _currentSequence.HasIntroduction; }
        }

        public bool IsIntroVisible
        {
            get { return _isIntroVisible; }
        }

        public bool HasWinCondition
        {
            get { return _currentSequence.HasWinCondition; }
        }

        public bool HasScriptedSteps
        {
            get { return _currentSequence.HasScriptedSteps; }
        }

        /// <summary>
        /// Returns null without scripted steps; otherwise picks the main, win or lose list and
        /// indexes it with _stepIndex, which must lie inside the chosen list.
        /// </summary>
        public SequenceStep CurrentStep
        {
            get
            {
                if (!HasScriptedSteps)
                {
                    return null;
                }

                if (_hasFinishedSequence && _currentSequence.HasWinCondition)
                {
                    if (_hasWon)
                    {
                        return _currentSequence.WinConditionSteps[_stepIndex];
                    }
                    else
                    {
                        return _currentSequence.LoseConditionSteps[_stepIndex];
                    }
                }
                else
                {
                    return _currentSequence.SequenceSteps[_stepIndex];
                }
            }
        }

        /// <summary>
        /// This and TextLines read through CurrentStep, so they only make sense when
        /// HasScriptedSteps is true.
        /// </summary>
        public List<string> OptionTexts
        {
            get { return CurrentStep.OptionTexts;  }
        }

        private List<string> TextLines
        {
            get { return CurrentStep.TextLines;  }
        }

        public bool IsGuideCentered
        {
            get { return HasScriptedSteps && (IsGuideCenteredFirstTime || IsGuideCenteredOnFailure); }
        }

        public bool IsGuideCenteredFirstTime
        {
            // The first-time centering applies only until the step has failed once.
            get { return CurrentStep.IsGuideCenter && !_hasFailedCurrentStepAtleastOnce; }
        }

        public bool IsGuideCenteredOnFailure
        {
            get { return CurrentStep.IsGuideCenterOnFailure && HasFailed;  }
        }

        /// <summary>
        /// True while characters remain to reveal, or while scripted lines are still to be
        /// appended; &amp;&amp; binds tighter than ||, and the HasScriptedSteps test keeps
        /// TextLines from being read without steps.
        /// </summary>
        public bool IsTyping
        {
            get
            {
                return !_waitForGuideAnimation && (_isInitialized || _isIntroVisible) && 
                    (_visibleText.Length < _fullText.Length || HasScriptedSteps && _lineIndex < TextLines.Count); 
            }
        }

        public string CurrentText
        {
            get { return _visibleText.ToString();  }
        }

        public string CompleteText
        {
            get { return _completeText.ToString(); }
        }

        /// <summary>
        /// During the intro, _stepIndex is the page index, so IntroHasCard and IntroCard are read
        /// per page.
        /// </summary>
        public bool IntroductionHasCard
        {
            get { return _isIntroVisible && _currentSequence.IntroHasCard[_stepIndex]; }
        }

        public string IntroductionCard
        {
            get { return IntroductionHasCard ? _currentSequence.IntroCard[_stepIndex] : null; }
        }

        public float DelayBeforeFX
        {
            // Zero whenever the step has no FX, so callers can wait on it without checking the FX
            // first.
            get {  return HasFXAnimation != TutorialFX.None ? CurrentStep.DelayBeforeFX : 0;  }
        }

        public bool DidLastStepHaveCondition
        {
            get { return _lastStepHadCondition; }
        }

        public bool DidLastStepEndTraitPlay
        {
            get { return _lastStepEndedTraitPlay; }
        }

        public bool DoesStepHaveCondition
        {
            get { return HasScriptedSteps && CurrentStep.HasCondition; }
        }

        public bool DoesStepHaltPhaseProgression
        {
            get { return HasScriptedSteps && CurrentStep.HaltPhaseProgression; }
        }

        public bool DoesStepAdvanceOnPhaseChange
        {
            get { return HasScriptedSteps && CurrentStep.AdvanceOnPhaseChange; }
        }

        public bool DoesStepAdvanceOnUIReadyForPhase
        {
            get { return HasScriptedSteps && CurrentStep.AdvanceOnUIReadyForPhase; }
        }

        public bool DoesStepAdvanceOnRoundChange
        {
            get { return HasScriptedSteps && CurrentStep.AdvanceOnRoundChange; }
        }

        public bool DoesStepEnableConfirmButton
        {
            get { return HasScriptedSteps && CurrentStep.EnableConfirmButton; }
        }

        public bool DoesStepEnableUndoButton
        {
            get { return HasScriptedSteps && CurrentStep.EnableUndoButton; }
        }

        public bool DoesStepEvaluateCondtionOnConfirm
        {
            get { return HasScriptedSteps && CurrentStep.EvaluateConditionOnConfirm; }
        }

        public bool DoesStepActionsAllowedEqualsHandSize
        {
            get { return HasScriptedSteps && CurrentStep.ActionsAllowedEqualsHandSize;  }
        }

        public bool DoesUserHaveControl
        {
            // Control is withheld while a tap gate is pending; otherwise the player acts when
            // there are no scripted steps, when the step waits on a condition, phase or round, or
            // after the main steps end. Steps that advance on a timer or a tap keep control away.
            get 
            {   return  !DoesUserHaveATapGate && (!HasScriptedSteps || 
                    DoesStepHaveCondition ||
                    DoesStepAdvanceOnPhaseChange ||
                    DoesStepAdvanceOnUIReadyForPhase ||
                    DoesStepAdvanceOnRoundChange || 
                    _hasFinishedSequence); 
            }
        }

        public bool DoesUserHaveATapGate
        {
            // InitializeNextStep closes the gate for each guide-centered step; it is only
            // consulted while the guide is centered.
            get { return IsGuideCentered && !_hasPassedTapGate; }
        }

        public bool HasFailed
        {
            get { return _hasFailed; }
        }

        public bool HasFinished
        {
            // True once _stepIndex reaches the last main step; OnEndGame sets the index to exactly
            // that value before advancing.
            get { return HasScriptedSteps && HasWinCondition && _stepIndex >= _currentSequence.SequenceSteps.Count - 1; }
        }

        public bool HasCompleted
        {
            get { return _hasCompleted;  }
        }

        public bool HasAnimation
        {
            get { return HasScriptedSteps && CurrentStep.HasAnimation; }
        }

        public bool HasArrowAnimation
        {
            get { return HasAnimation && CurrentStep.HasArrowAnimation; }
        }

        public bool HasCardAnimation
        {
            get { return HasAnimation && CurrentStep.HasCardAnimation; }
        }

        public bool HasCircleAnimation
        {
            get { return HasAnimation && CurrentStep.HasCircleAnimation; }
        }

        public bool HasCrossOutAnimation
        {
            get { return HasAnimation && CurrentStep.HasCrossOutAnimation; }
        }

        public bool HasBadgeGlowAnimation
        {
            // With no scripted steps every glow and arrow below reports true; && binds tighter
            // than ||.
            get { return !HasScriptedSteps || HasAnimation && CurrentStep.HasBadgeGlowAnimation; }
        }

        public bool HasBodySizeGlowAnimation
        {
            get { return !HasScriptedSteps || HasAnimation && CurrentStep.HasBodySizeGlowAnimation; }
        }

        public TutorialFX HasFXAnimation
        {
            // TutorialFX.None when the step has no animation, which DelayBeforeFX relies on.
            get { return HasAnimation ? CurrentStep.HasFX : TutorialFX.None; }
        }

        public bool HasNewSpeciesGlowAnimation
        {
            get { return !HasScriptedSteps || HasAnimation && CurrentStep.HasNewSpeciesGlowAnimation; }
        }

        public bool HasPopulationGlowAnimation
        {
            get { return !HasScriptedSteps || HasAnimation && CurrentStep.HasPopulationGlowAnimation; }
        }

        public bool HasTraitGlowAnimation
        {
            get { return !HasScriptedSteps || HasAnimation && CurrentStep.HasTraitGlowAnimation;  }
        }

        public bool HasFeedingArrowAnimation
        {
            get { return !HasScriptedSteps || HasAnimation && CurrentStep.HasFeedingArrowAnimation; }
        }

        public bool HasFoodArrowAnimation
        {
            get { return !HasScriptedSteps || HasAnimation && CurrentStep.HasFoodArrowAnimation; }
        }

        public bool HasOption
        {
            get { return HasScriptedSteps && CurrentStep.HasOption; }
        }

        public bool HasTextInput
        {
            get { return HasScriptedSteps && CurrentStep.HasTextInput; }
        }

        public bool HasTooltip
        {
            get { return HasScriptedSteps && CurrentStep.HasTooltip; }
        }

        public bool HasButtonOverride
        {
            get { return HasScriptedSteps && CurrentStep.OverrideButtons; }
        }

        public bool DoesNextStepHaveCondition
        {
            // Looks at the step after the current one in the same list that CurrentStep uses;
            // false when the current step is the last in that list.
            get 
            { 
                if (_hasFinishedSequence && _currentSequence.HasWinCondition)
                {
                    if (_hasWon)
                    {
                        return _stepIndex + 1 < _currentSequence.WinConditionSteps.Count && _currentSequence.WinConditionSteps[_stepIndex + 1].HasCondition;
                    }
                    else
                    {
                        return _stepIndex + 1 < _currentSequence.LoseConditionSteps.Count && _currentSequence.LoseConditionSteps[_stepIndex + 1].HasCondition;
                    }
                }
                else
                {
                    return _stepIndex + 1 < _currentSequence.SequenceSteps.Count && _currentSequence.SequenceSteps[_stepIndex + 1].HasCondition; 
                }
            }
        }

        /// <summary>
        /// Starts a sequence from the beginning. Analytics name the sequence by type plus number,
        /// where the number is the index plus 100 in hard mode: hard sequence 5 logs
        /// "sequenceStarted" followed by the type and 105.
        /// </summary>
        public SequenceController(int sequenceIndex, bool hard, ScriptedSequence sequence, bool enableAnalytics)
        {
            _sequenceStartTime = Time.time;
            _sequenceIndex = sequenceIndex;
            _currentSequence = sequence;
            _platformManager = PlatformManager.Instance;
            _sequencePart = _platformManager.SelectedSequencePart;
            _hardMode = hard;

            _visibleText = new StringBuilder(STARTING_CAPACITY);
            _fullText = new StringBuilder(STARTING_CAPACITY);
            _completeText = new StringBuilder(STARTING_CAPACITY);

            _enableAnalytics = enableAnalytics;
            if (_enableAnalytics)
            {
                _eventData.Clear();
                _eventData.Add("version", UnityEngine.Application.version);
                _eventData.Add("os", UnityEngine.SystemInfo.operatingSystem);
                _eventData.Add("first", _firstSequence.ToString());
                EvoAnalytics.LogCustomEvent("sequenceStarted" + _platformManager.SelectedSequenceType.ToString() + ((_hardMode ? 100 : 0) + _sequenceIndex), _eventData);
                _firstSequence = false;
            }
            
            // With an introduction, the first page goes into _fullText and _completeText while
            // _visibleText stays empty, so typing starts from the first character;
            // IntroductionTexts must then hold at least one entry.
            if (HasIntroduction)
            {
                _isIntroVisible = true;
                _fullText.Length = 0;
                _fullText.Append(LocalizationManager.GetTermTranslation(_currentSequence.IntroductionTexts[0]));
                _visibleText.Length = 0;
                _completeText.Length = 0;
                _completeText.Append(LocalizationManager.GetTermTranslation(_currentSequence.IntroductionTexts[0]));
            }
        }

        /// <summary>
        /// Restarts at a given step with no introduction and logs "sequenceRestarted". The step's
        /// texts and allowance are only set up later, when OnUIReadyForPhase initializes the
        /// controller at _stepIndex.
        /// </summary>
        public SequenceController(int sequenceIndex, int sequenceStep, bool hard, ScriptedSequence sequence, bool enableAnalytics)
        {
            _sequenceStartTime = Time.time;
            _sequenceIndex = sequenceIndex;
            _currentSequence = sequence;
            _stepIndex = sequenceStep;
            _platformManager = PlatformManager.Instance;
            _sequencePart = _platformManager.SelectedSequencePart;
            _hardMode = hard;

            _visibleText = new StringBuilder(STARTING_CAPACITY);
            _fullText = new StringBuilder(STARTING_CAPACITY);
            _completeText = new StringBuilder(STARTING_CAPACITY);

            _enableAnalytics = enableAnalytics;
            if (_enableAnalytics)
            {
                _eventData.Clear();
                _eventData.Add("version", UnityEngine.Application.version);
                _eventData.Add("os", UnityEngine.SystemInfo.operatingSystem);
                _eventData.Add("first", _firstSequence.ToString());
                EvoAnalytics.LogCustomEvent("sequenceRestarted" + _platformManager.SelectedSequenceType.ToString() + ((_hardMode ? 100 : 0) + _sequenceIndex), _eventData);
                _firstSequence = false;
            }
        }

        /// <summary>
        /// Called once per frame: reveals text, appends the next line once its delay passes, and
        /// handles timed advancement and the deferred undo-stack clear.
        /// </summary>
        public void UpdateController()
        {
            if ((!_isInitialized && !_isIntroVisible) || _waitForGuideAnimation)
            {
                return;
            }

            // Letters per tick adapt to frame rate: at 15 fps three letters are shown, at 30 fps
            // two, at 60 fps one, so typing speed stays close across devices.
            float frameRate = 1 / Time.smoothDeltaTime;
            int lettersPerFrame = frameRate < 20 ? 3 : frameRate < 40 ? 2 : 1;

            if (_visibleText.Length < _fullText.Length && Time.time > _typewriterTime + TYPEWRITER_INTERVAL)
            {
                _typewriterTime = Time.time;
                char nextChar = ' ';
                int lettersThisFrame = 0;
                // The loop runs on while the last character was a space or newline, so a tick
                // never ends on whitespace; nextChar starts as a space to force the first pass.
                while (nextChar == ' ' || nextChar == '\n' || lettersThisFrame < lettersPerFrame)
                {
                    nextChar = _fullText.ToString(_visibleText.Length, 1)[0];

                    // A rich-text tag from '<' to '>' is copied whole in one pass and does not
                    // count toward the letters of this tick, so a partial tag is never shown. Each
                    // '<' needs a matching '>' later in the text.
                    while (nextChar == '<')
                    {
                        do
                        {
                            _visibleText.Append(nextChar);
                            nextChar = _fullText.ToString(_visibleText.Length, 1)[0];
                        } while (nextChar != '>');
                        _visibleText.Append(nextChar);

                        // The text can end right after a tag, so the length is checked before
                        // reading again.
                        if (_visibleText.Length >= _fullText.Length)
                        {
                            break;
                        }

                        nextChar = _fullText.ToString(_visibleText.Length, 1)[0];
                    }
                                        
                    if (_visibleText.Length >= _fullText.Length)
                    {
                        break;
                    }

                    _visibleText.Append(nextChar);
                    lettersThisFrame++;

                    if (_visibleText.Length >= _fullText.Length)
                    {
                        break;
                    }
                }

                // Marks the moment typing completed, which starts the delay before the next line.
                if (_visibleText.Length == _fullText.Length)
                {
                    _lineTime = Time.time;
                }
            }
            else if (_isInitialized && HasScriptedSteps && !_hasFailed && _visibleText.Length == _fullText.Length && _lineIndex < TextLines.Count && Time.time > _lineTime + CurrentStep.TextDelays[_lineIndex])
            {
                if (_lineIndex < TextLines.Count - 1)
                {
                    _fullText.Append(NEW_LINE);
                    _fullText.Append(LocalizationManager.GetTermTranslation(TextLines[_lineIndex + 1]));
                }

                _lineIndex++;
            }

            if (_isInitialized && HasScriptedSteps)
            {
                // Timed steps advance on their own TimeToAdvance seconds after the step started or
                // last failed.
                if (CurrentStep.AdvanceOnTimer && Time.time > _stepStartTime + CurrentStep.TimeToAdvance)
                {
                    AdvanceTutorial();
                }

                // The clear asked for by the previous step waits until the phase is TRAIT_PLAY and
                // then runs once.
                if (_lastStepClearedUndoStack && (Evo.EvoManager.Instance.EvoAPI.ActivePhase == Core.API.Phase.TRAIT_PLAY))
                {
                    Evo.EvoManager.Instance.EvoAPI.ClearTraitsUndoStack(Evo.EvoManager.Instance.EvoAPI.GetLocalPlayer());
                    _lastStepClearedUndoStack = false;
                }
            }
        }

        /// <summary>
        /// Moves to the next introduction page, resetting the visible text so it types from the
        /// start; past the last page it ends the intro through SkipIntro.
        /// </summary>
        public void AdvanceIntro()
        {
            if (_isIntroVisible)
            {
                _stepIndex++;

                if (_stepIndex < _currentSequence.IntroductionTexts.Count)
                {
                    _fullText.Length = 0;
                    _fullText.Append(LocalizationManager.GetTermTranslation(_currentSequence.IntroductionTexts[_stepIndex]));
                    _visibleText.Length = 0;
                    _completeText.Length = 0;
                    _completeText.Append(LocalizationManager.GetTermTranslation(_currentSequence.IntroductionTexts[_stepIndex]));
                }
                else
                {
                    SkipIntro();
                }
            }
        }

        /// <summary>
        /// Ends the intro, resets _stepIndex to 0 so the scripted steps begin at the first one, and
        /// starts the game; does nothing when the intro is not showing.
        /// </summary>
        public void SkipIntro()
        {
            if (_isIntroVisible)
            {
                _isIntroVisible = false;
                _stepIndex = 0;
                EvoManager.Instance.GameController.StartGame();
            }
        }
        
        /// <summary>
        /// Central step machine: the intro comes first, then a failed step is retried, then win or
        /// lose steps, then the switch from main steps to the win or lose list, and otherwise the
        /// next main step. After completion it does nothing.
        /// </summary>
        public void AdvanceTutorial()
        {
            if (_isIntroVisible)
            {
                AdvanceIntro();
                return;
            }

            if (!HasScriptedSteps)
            {
                return;
            }
            else if (_hasFailed && OnSequenceFailure != null)
            {
                // A failed step is retried only when OnSequenceFailure has a subscriber: the
                // player's actions are undone and the same step is initialized again, restoring
                // its allowance and text.
                ReloadTutorial();
                InitializeNextStep();
            }
            else if (!_hasCompleted)
            {
                if (_currentSequence.HasWinCondition && _hasFinishedSequence)
                {
                    // The last win or lose step completes the sequence.
                    if ((_hasWon && _stepIndex >= _currentSequence.WinConditionSteps.Count - 1) ||
                        (!_hasWon && _stepIndex >= _currentSequence.LoseConditionSteps.Count - 1))
                    {
                        CompleteSequence();
                    }
                    else
                    {
                        // These values are read from CurrentStep before the index moves, because
                        // the increment changes which step CurrentStep returns.
                        _lastStepEndedTraitPlay = CurrentStep.EndTraitPlayOnCompletion;
                        _lastStepClearedUndoStack = CurrentStep.ClearUndoStackOnCompletion;
                        _lastStepHadCondition = CurrentStep.HasCondition;
                        _hasFailedCurrentStepAtleastOnce = false;
                        _stepIndex++;
                        InitializeNextStep();
                    }
                }
                else if (_stepIndex >= _currentSequence.SequenceSteps.Count - 1)
                {
                    // After the last main step, a sequence with a win condition continues at index
                    // 0 of the win or lose list, chosen by _hasWon; without a win condition it
                    // completes.
                    if (_currentSequence.HasWinCondition)
                    {
                        _hasFinishedSequence = true;
                        _stepIndex = 0;
                        InitializeNextStep();
                    }
                    else
                    {
                        CompleteSequence();
                    }
                }
                else
                {
                    if (_enableAnalytics)
                    {
                        // Only normal main-step advances send a step event, named with the
                        // one-based number of the step being left.
                        SendSequenceStepEvent();
                    }

                    _lastStepEndedTraitPlay = CurrentStep.EndTraitPlayOnCompletion;
                    _lastStepClearedUndoStack = CurrentStep.ClearUndoStackOnCompletion;
                    _lastStepHadCondition = CurrentStep.HasCondition;
                    _hasFailedCurrentStepAtleastOnce = false;
                    _stepIndex++;
                    InitializeNextStep();
                }
            }
        }

        /// <summary>
        /// Prepares the step at _stepIndex. A hand-size step allows one action per card in hand at
        /// this moment, so four cards give four actions and four undos; other steps take both
        /// counts from the step.
        /// </summary>
        private void InitializeNextStep()
        {
            if (DoesStepActionsAllowedEqualsHandSize)
            {
                int difference = Evo.EvoManager.Instance.EvoAPI.GetLocalPlayer().CardsInHand.Count;
                _actionsLeft = difference;
                _actionsToUndo = difference;
            }
            else
            {
                _actionsLeft = CurrentStep.NumberOfActionsAllowed;
                _actionsToUndo = CurrentStep.StepsToUndoOnFailure;
            }

            // Counters and the line index restart, and only the first line goes into _fullText;
            // later lines are appended by UpdateController.
            _stepsFailed = 0;
            _stepsUndone = 0;
            _lineIndex = 0;
            _fullText.Length = 0;

            if (TextLines.Count > 0)
            {
                _fullText.Append(LocalizationManager.GetTermTranslation(TextLines[_lineIndex]));
            }

            _visibleText.Length = 0;

            _completeText.Length = 0;
            // The complete text holds every line at once, joined with the same separator used
            // while typing.
            for (int i = 0; i < TextLines.Count; i++)
            {
                _completeText.Append(LocalizationManager.GetTermTranslation(TextLines[i]));
                if (i < TextLines.Count - 1)
                {
                    _completeText.Append(NEW_LINE);
                }
            }

            // Only guide-centered steps close the tap gate; other steps leave the flag as it was,
            // which has no effect while the guide is not centered.
            if (IsGuideCentered)
            {
                _hasPassedTapGate = false;
            }

            _stepStartTime = Time.time;

            // Raised last so listeners see the new step fully set up.
            if (OnSequenceAdvance != null)
            {
                OnSequenceAdvance();
            }
        }

        /// <summary>
        /// Opens the tap gate for the current guide-centered step, which gives control back through
        /// DoesUserHaveControl.
        /// </summary>
        public void OnUserPassTapGate()
        {
            _hasPassedTapGate = true;
        }

        /// <summary>
        /// Appends the translation of the line at _lineIndex to _fullText with no separator.
        /// </summary>
        private void AddNewLineToText()
        {
            _fullText.Append(LocalizationManager.GetTermTranslation(TextLines[_lineIndex]));
        }

        /// <summary>
        /// Counts one action. At zero or below the conditions are checked; while actions remain in
        /// the feeding phase, the check also runs if the player has no feeding moves left. The
        /// second test reads _actionsLeft again, after ValidateCondition may have moved to a new
        /// step and reset it.
        /// </summary>
        private void DecrementActionsLeft()
        {
            _actionsLeft--;
            
            if (_actionsLeft <= 0)
            {
                ValidateCondition();
            }

            if (_actionsLeft > 0)
            {
                ValidateConditionIfPlayerHasNoMoves();
            }
        }

        /// <summary>
        /// Checks a discarded food card against the step's first condition when that is a
        /// FoodCardCondition; on failure it shows the fail text and marks the step failed like
        /// ValidateCondition, but never advances on success. Other condition types return true and
        /// steps without a condition return false.
        /// </summary>
        public bool ValidateFoodCard(int foodCardDiscarded)
        {
            SequenceStep step = CurrentStep;

            if (step.HasCondition && step.Conditions[0] is FoodCardCondition)
            {
                FoodCardCondition fcc = (step.Conditions[0] as FoodCardCondition);
                // The selected card is stored on the condition before evaluating it.
                fcc.SelectFoodCard(foodCardDiscarded);
                if (fcc.EvaluateCondition())
                {
                    return true;
                }
                else
                {
                    _lineIndex = 0;
                    _fullText.Length = 0;
                    _fullText.Append(LocalizationManager.GetTermTranslation(fcc.FailText));
                    _visibleText.Length = 0;
                    _completeText.Length = 0;
                    _completeText.Append(LocalizationManager.GetTermTranslation(fcc.FailText));
                    _hasFailed = true;
                    _hasFailedCurrentStepAtleastOnce = true;
                    _stepsFailed++;

                    _stepStartTime = Time.time;

                    if (OnSequenceFailure != null)
                    {
                        OnSequenceFailure();
                    }
                    return false;
                }
            }
            else if (step.HasCondition)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Evaluates the step's conditions in order and stops at the first that fails, showing its
        /// fail text and raising OnSequenceFailure. When all pass it logs analytics and advances.
        /// Steps without conditions return true without advancing.
        /// </summary>
        public bool ValidateCondition()
        {
            SequenceStep step = CurrentStep;
            IPlayer player = EvoManager.Instance.EvoAPI.Players[0];

            if (step.HasCondition)
            {
                bool isValid = true;

                for (int i = 0; i < step.Conditions.Count; i++)
                {
                    // An UndoCondition is given the undo count gathered by the removal handlers
                    // before it is evaluated.
                    if (step.Conditions[i] is UndoCondition)
                    {
                        (step.Conditions[i] as UndoCondition).SetStepsUndone(_stepsUndone);
                    }

                    isValid = isValid && step.Conditions[i].EvaluateCondition();

                    // A failure restarts the text with the fail message alone and resets the step
                    // timer, so timed advancement and analytics count from the failure.
                    if (!isValid)
                    {
                        _lineIndex = 0;
                        _fullText.Length = 0;
                        _fullText.Append(LocalizationManager.GetTermTranslation(step.Conditions[i].FailText));
                        _visibleText.Length = 0;
                        _completeText.Length = 0;
                        _completeText.Append(LocalizationManager.GetTermTranslation(step.Conditions[i].FailText));
                        _hasFailed = true;
                        _hasFailedCurrentStepAtleastOnce = true;
                        _stepsFailed++;

                        _stepStartTime = Time.time;

                        if (OnSequenceFailure != null)
                        {
                            OnSequenceFailure();
                        }

                        break;
                    }
                }

                if (isValid)
                {
                    if (_enableAnalytics)
                    {
                        SendSequenceConditionEvent();
                    }

                    // The step was captured before advancing, so the EndTraitPlayOnCompletion
                    // check below refers to the step just passed, not the new current step.
                    AdvanceTutorial();

                    if (step.EndTraitPlayOnCompletion && (Evo.EvoManager.Instance.EvoAPI.ActivePhase == Core.API.Phase.TRAIT_PLAY))
                    {
                        Evo.EvoManager.Instance.PlaySpaceController.UIController.OnConfirmPlayerAction(true);
                    }
                }
                
                return isValid;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// In the feeding phase, checks the conditions early when the local player has no feeding
        /// moves left, so a step does not wait on actions that cannot happen.
        /// </summary>
        public void ValidateConditionIfPlayerHasNoMoves()
        {
            if (Evo.EvoManager.Instance.EvoAPI.ActivePhase == Core.API.Phase.FEEDING)
            {
                IPlayer player = EvoManager.Instance.EvoAPI.GetLocalPlayer();
                if (!player.HasAvailableFeedingMoves())
                {
                    ValidateCondition();
                }
            }
        }

        /// <summary>
        /// With no option step the sequence completes and returns to the map. Otherwise the option
        /// maps to a sequence to load, or 0 when out of range. With OptionSequenceToLoad {7, 0} and
        /// OptionLoadImmediate {true, false}, option 0 completes and reloads with sequence 7, while
        /// option 1 advances the tutorial.
        /// </summary>
        public void SelectOption(int option)
        {
            if (!HasScriptedSteps || !CurrentStep.HasOption)
            {
                _nextSceneToLoad = 0;
                CompleteSequence();
            }
            else
            {
                _nextSceneToLoad = option < CurrentStep.OptionSequenceToLoad.Count ? CurrentStep.OptionSequenceToLoad[option] : 0;

                if (CurrentStep.OptionLoadImmediate.Count > 0 && !CurrentStep.OptionLoadImmediate[option])
                {
                    AdvanceTutorial();
                }
                else
                {
                    CompleteSequence();
                }
            }
        }

        /// <summary>
        /// Undoes the player's actions for the failed step in the current phase. A hand-size step
        /// undoes only actions taken: five allowed with two left gives three undos; other steps
        /// undo StepsToUndoOnFailure. Phases other than TRAIT_PLAY and FEEDING undo nothing.
        /// </summary>
        private void ReloadTutorial()
        {
            Phase phase = Evo.EvoManager.Instance.EvoAPI.ActivePhase;
            IPlayer player = Evo.EvoManager.Instance.EvoAPI.GetLocalPlayer();

            int stepsToUndo = _actionsToUndo;
            if (DoesStepActionsAllowedEqualsHandSize)
            {
                stepsToUndo -= _actionsLeft;
            }

            for (int i = 0; i < stepsToUndo; i++)
            {
                switch (phase)
                {
                    case Phase.TRAIT_PLAY:
                        Evo.EvoManager.Instance.EvoAPI.UndoTraitPlay(player);
                        break;
                    case Phase.FEEDING:
                        Evo.EvoManager.Instance.EvoAPI.UndoFeeding();
                        break;
                }
            }

            // To clear the food on the card
            if (phase == Phase.FEEDING)
            {
                Evo.EvoManager.Instance.EvoAPI.ResetFeedingAfterUndo();
            }

            // _hasFailed is cleared only after the undo loop, so removal events raised while it
            // runs are ignored by the handlers below.
            _stepsUndone = 0;
            _hasFailed = false;
        }

        /// <summary>
        /// Sends time spent on the step. The name joins "sequenceStep", the type, the sequence
        /// number and "Step" with the one-based step, so normal sequence 3 leaving _stepIndex 1
        /// ends in "3Step2".
        /// </summary>
        private void SendSequenceStepEvent()
        {
            _eventData.Clear();
            _eventData.Add("version", UnityEngine.Application.version);
            _eventData.Add("os", UnityEngine.SystemInfo.operatingSystem);
            _eventData.Add("time", Time.time - _stepStartTime);

            EvoAnalytics.LogCustomEvent("sequenceStep" + _platformManager.SelectedSequenceType.ToString() + ((_hardMode ? 100 : 0) + _sequenceIndex) + "Step" + (_stepIndex + 1), _eventData);
        }

        /// <summary>
        /// Same naming as the step event, with the failure count added; sent when all conditions of
        /// a step pass.
        /// </summary>
        private void SendSequenceConditionEvent()
        {
            _eventData.Clear();
            _eventData.Add("version", UnityEngine.Application.version);
            _eventData.Add("os", UnityEngine.SystemInfo.operatingSystem);
            _eventData.Add("failures", _stepsFailed);
            _eventData.Add("time", Time.time - _stepStartTime);

            EvoAnalytics.LogCustomEvent("sequenceCondition" + _platformManager.SelectedSequenceType.ToString() + ((_hardMode ? 100 : 0) + _sequenceIndex) + "Step" + (_stepIndex + 1), _eventData);
        }

        /// <summary>
        /// Sends the result with the total time: won or lost with the margin when there is a win
        /// condition, otherwise always "sequenceWon". A second event names the next sequence, with
        /// the same hard-mode offset of 100.
        /// </summary>
        private void SendSequenceEndEvent(int nextSequence)
        {
            _eventData.Clear();
            _eventData.Add("version", UnityEngine.Application.version);
            _eventData.Add("os", UnityEngine.SystemInfo.operatingSystem);
            _eventData.Add("time", Time.time - _sequenceStartTime);

            if (_currentSequence.HasWinCondition)
            {
                _eventData.Add("won", _hasWon);
                _eventData.Add("margin", _winMargin);
                EvoAnalytics.LogCustomEvent((_hasWon ? "sequenceWon" : "sequenceLost") + _platformManager.SelectedSequenceType.ToString() + ((_hardMode ? 100 : 0) + _sequenceIndex), _eventData);
            }
            else
            {
                EvoAnalytics.LogCustomEvent("sequenceWon" + _platformManager.SelectedSequenceType.ToString() + ((_hardMode ? 100 : 0) + _sequenceIndex), _eventData);
            }

            _eventData.Clear();
            _eventData.Add("version", UnityEngine.Application.version);
            _eventData.Add("os", UnityEngine.SystemInfo.operatingSystem);
            EvoAnalytics.LogCustomEvent("sequenceNext" + _platformManager.SelectedSequenceType.ToString() + ((_hardMode ? 100 : 0) + nextSequence), _eventData);
            _firstSequence = false;
        }

        /// <summary>
        /// Sends the one-based step reached, failures and total time when the player leaves the
        /// sequence.
        /// </summary>
        public void SendSequenceQuitEvent()
        {
            _eventData.Clear();
            _eventData.Add("version", UnityEngine.Application.version);
            _eventData.Add("os", UnityEngine.SystemInfo.operatingSystem);
            _eventData.Add("step", _stepIndex + 1);
            _eventData.Add("failures", _stepsFailed);
            _eventData.Add("time", Time.time - _sequenceStartTime);

            EvoAnalytics.LogCustomEvent("sequenceQuit" + _platformManager.SelectedSequenceType.ToString() + ((_hardMode ? 100 : 0) + _sequenceIndex), _eventData);
        }

        /// <summary>
        /// Marks completion, notifies listeners, halts the game, logs analytics, records progress,
        /// then loads the next part, the chosen sequence or the campaign map, in that order.
        /// </summary>
        private void CompleteSequence()
        {
            _hasCompleted = true;
            
            if (OnSequenceComplete != null)
            {
                OnSequenceComplete();
            }

            if (Evo.EvoManager.Instance != null)
            {
                if (Evo.EvoManager.Instance.EvoAPI != null)
                {
                    Evo.EvoManager.Instance.EvoAPI.HaltGame();
                }
            }

            bool scriptedTraining = false;

            if (_enableAnalytics)
            {
                // SelectedSequenceIndex is read here, before it is changed to _nextSceneToLoad
                // below, so the "next" event reports the selection as it stood.
                SendSequenceEndEvent(_platformManager.SelectedSequenceIndex);
            }

            // Progress is recorded only for scripted sequences or when the player won.
            if (HasScriptedSteps || _hasWon)
            {
                // With NumberOfParts 3, scriptedTraining is false for parts 0 to 2 and true at
                // part 3. The part then advances: 0 goes to 2, 2 goes to 3.
                scriptedTraining = _currentSequence.HasParts && !(_currentSequence.NumberOfParts > _platformManager.SelectedSequencePart);

                if (_currentSequence.HasParts && !scriptedTraining)
                {
                    _platformManager.SelectedSequencePart = (_platformManager.SelectedSequencePart > 0) ?  _platformManager.SelectedSequencePart + 1 : 2;
                }
                else if (_platformManager.TutorialProgress <= 1 && _sequenceIndex == 0)
                {
                    // Completing sequence 0 while tutorial progress is at most 1 sets progress to
                    // 4, keeping the old value in the cached field.
                    _platformManager.TutorialProgressCached = _platformManager.TutorialProgress;
                    _platformManager.TutorialProgress = 4;
                }
                else if ((_hardMode ? _platformManager.CampaignHardProgress : _platformManager.TutorialProgress) <= _sequenceIndex)
                {
                    // Progress is raised only when this sequence has not already been passed: with
                    // progress 5, completing sequence 5 sets it to 6, while completing sequence 3
                    // leaves it unchanged. The old value is cached first.
                    if (_hardMode)
                    {   
                        _platformManager.CampaignProgressCached = _platformManager.CampaignHardProgress;
                        _platformManager.CampaignHardProgress = _sequenceIndex + 1;
                    }
                    else
                    {
                        _platformManager.TutorialProgressCached = _platformManager.TutorialProgress;
                        _platformManager.TutorialProgress = _sequenceIndex + 1;
                    }
                }
            }

            // A further part reloads the play space with the part just set; a chosen option
            // reloads with that sequence; otherwise the type is cleared and the map is loaded.
            if (_currentSequence.HasParts && !scriptedTraining)
            {
                _platformManager.ReloadPlaySpace();
            }
            else if (_nextSceneToLoad > 0)
            {
                _platformManager.SelectedSequenceIndex = _nextSceneToLoad;
                _platformManager.ReloadPlaySpace();
            }
            else
            {
                _platformManager.SelectedSequenceType = SequenceType.None;
                _platformManager.LoadCampaignMap();
            }
        }

        /// <summary>
        /// Subscribes the handlers to EvoAPI game events. DisableTutorialEvents removes the same
        /// set, and both check HasScriptedSteps, so for a given sequence the two calls stay paired.
        /// </summary>
        public void RegisterTutorialEvents()
        {
            if (!HasScriptedSteps)
            {
                return;
            }

            EvoManager.Instance.EvoAPI.onFoodCardDiscard        += OnFoodCardDiscard;
            EvoManager.Instance.EvoAPI.onAddBodySize            += OnAddBodySize;
            EvoManager.Instance.EvoAPI.onRemoveBodySize         += OnRemoveBodySize;
            EvoManager.Instance.EvoAPI.onAddPopulation          += OnAddPopulation;
            EvoManager.Instance.EvoAPI.onRemovePopulation       += OnRemovePopulation;
            EvoManager.Instance.EvoAPI.onAddTrait               += OnAddTrait;
            EvoManager.Instance.EvoAPI.onRemoveTrait            += OnRemoveTrait;
            EvoManager.Instance.EvoAPI.onNewSpecies             += OnNewSpecies;
            EvoManager.Instance.EvoAPI.onSpeciesExtinct         += OnSpeciesExtinct;
            EvoManager.Instance.EvoAPI.onSpeciesFoodEvent       += OnSpeciesFoodEvent;
        }

        public void DisableTutorialEvents()
        {
            if (!HasScriptedSteps)
            {
                return;
            }

            EvoManager.Instance.EvoAPI.onFoodCardDiscard        -= OnFoodCardDiscard;
            EvoManager.Instance.EvoAPI.onAddBodySize            -= OnAddBodySize;
            EvoManager.Instance.EvoAPI.onRemoveBodySize         -= OnRemoveBodySize;
            EvoManager.Instance.EvoAPI.onAddPopulation          -= OnAddPopulation;
            EvoManager.Instance.EvoAPI.onRemovePopulation       -= OnRemovePopulation;
            EvoManager.Instance.EvoAPI.onAddTrait               -= OnAddTrait;
            EvoManager.Instance.EvoAPI.onRemoveTrait            -= OnRemoveTrait;
            EvoManager.Instance.EvoAPI.onNewSpecies             -= OnNewSpecies;
            EvoManager.Instance.EvoAPI.onSpeciesExtinct         -= OnSpeciesExtinct;
            EvoManager.Instance.EvoAPI.onSpeciesFoodEvent       -= OnSpeciesFoodEvent;
        }

        /// <summary>
        /// Advances steps that advance on phase change when the game enters food card, trait play,
        /// feeding or round end; feeding is skipped when the last step ended trait play. Ignored
        /// until the controller is initialized.
        /// </summary>
        public void OnPhaseChanged(Phase phase)
        {
            if (!_isInitialized)
            {
                return;
            }

            switch (phase)
            {
                case Phase.FOOD_CARD:
                    if (DoesStepAdvanceOnPhaseChange)
                    {
                        AdvanceTutorial();
                    }
                    break;
                case Phase.TRAIT_PLAY:
                    if (DoesStepAdvanceOnPhaseChange)
                    {
                        AdvanceTutorial();
                    }
                    break;
                case Phase.FEEDING:
                    if (DoesStepAdvanceOnPhaseChange && !_lastStepEndedTraitPlay)
                    {
                        AdvanceTutorial();
                    }
                    break;
                case Phase.ROUND_END:
                    if (DoesStepAdvanceOnPhaseChange)
                    {
                        AdvanceTutorial();
                    }
                    break;
                default:
                    break;
            }
        }

        public void OnUIReadyForPhase(Phase phase)
        {
            // The first UI-ready notice for a phase other than game start or round start
            // initializes the step at _stepIndex, and that call does not also advance. Later
            // notices advance according to the phase.
            if (phase != Phase.GAME_START && phase != Phase.ROUND_START && !_isInitialized)
            {
                _isInitialized = true;
                InitializeNextStep();
            }
            else
            {
                switch (phase)
                {
                    case Phase.FOOD_CARD:
                        // A step that advances on round change moves on when the food card UI is
                        // ready, or at trait play when the API reports BypassFoodCardPhase.
                        if (DoesStepAdvanceOnUIReadyForPhase || DoesStepAdvanceOnRoundChange)
                        {
                            AdvanceTutorial();
                        }
                        break;
                    case Phase.TRAIT_PLAY:
                        if (DoesStepAdvanceOnUIReadyForPhase || (DoesStepAdvanceOnRoundChange && EvoManager.Instance.EvoAPI.BypassFoodCardPhase))
                        {
                            AdvanceTutorial();
                        }
                        break;
                    case Phase.FEEDING:
                        if (DoesStepAdvanceOnUIReadyForPhase && !_lastStepEndedTraitPlay)
                        {
                            AdvanceTutorial();
                        }
                        break;
                    case Phase.ROUND_END:
                        if (DoesStepAdvanceOnUIReadyForPhase)
                        {
                            AdvanceTutorial();
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Each food card discarded by a human in the food card phase counts as one action.
        /// </summary>
        private void OnFoodCardDiscard(IPlayer player, Card card)
        {
            if (EvoManager.Instance.EvoAPI.ActivePhase != Phase.FOOD_CARD || player.PlayerType != PlayerType.Human)
            {
                return;
            }

            DecrementActionsLeft();
        }

        /// <summary>
        /// Additions by a human in trait play count as actions unless the step evaluates its
        /// condition on confirm; the same holds for population, traits and new species below.
        /// </summary>
        public void OnAddBodySize(IPlayer player, ISpecies species, int change, SpeciesStatChangeType changeType, Card discardedCard)
        {
            if (EvoManager.Instance.EvoAPI.ActivePhase != Phase.TRAIT_PLAY || player.PlayerType != PlayerType.Human)
            {
                return;
            }

            if (!DoesStepEvaluateCondtionOnConfirm)
            {
                DecrementActionsLeft();
            }
        }

        /// <summary>
        /// Removals are ignored while failed or unless changeType is none. When the step's first
        /// condition is an UndoCondition the removal is an undo to count; otherwise it gives back
        /// an action, so with two allowed, adding body size then undoing it returns the count to
        /// two.
        /// </summary>
        public void OnRemoveBodySize(IPlayer player, ISpecies species, int change, SpeciesStatChangeType changeType)
        {
            if (_hasFailed || EvoManager.Instance.EvoAPI.ActivePhase != Phase.TRAIT_PLAY || player.PlayerType != PlayerType.Human || changeType != SpeciesStatChangeType.none)
            {
                return;
            }

            if (DoesStepHaveCondition && CurrentStep.Conditions[0] is UndoCondition)
            {
                _stepsUndone++;
                if (!DoesStepEvaluateCondtionOnConfirm)
                {
                    DecrementActionsLeft();
                }
            }
            else
            {
                _actionsLeft++;
            }
        }

        public void OnAddPopulation(IPlayer player, ISpecies species, int change, SpeciesStatChangeType changeType, Card discardedCard)
        {
            if (EvoManager.Instance.EvoAPI.ActivePhase != Phase.TRAIT_PLAY || player.PlayerType != PlayerType.Human)
            {
                return;
            }

            if (!DoesStepEvaluateCondtionOnConfirm)
            {
                DecrementActionsLeft();
            }
        }

        /// <summary>
        /// Same handling as OnRemoveBodySize, for population.
        /// </summary>
        public void OnRemovePopulation(IPlayer player, ISpecies species, int change, SpeciesStatChangeType changeType)
        {
            if (_hasFailed || EvoManager.Instance.EvoAPI.ActivePhase != Phase.TRAIT_PLAY || player.PlayerType != PlayerType.Human || changeType != SpeciesStatChangeType.none)
            {
                return;
            }

            if (DoesStepHaveCondition && CurrentStep.Conditions[0] is UndoCondition)
            {
                _stepsUndone++;
                if (!DoesStepEvaluateCondtionOnConfirm)
                {
                    DecrementActionsLeft();
                }
            }
            else
            {
                _actionsLeft++;
            }
        }

        public void OnAddTrait(IPlayer player, ISpecies species, Card trait, int traitSlot, bool isUndo, bool hideTrait, bool isReset)
        {
            if (EvoManager.Instance.EvoAPI.ActivePhase != Phase.TRAIT_PLAY || player.PlayerType != PlayerType.Human)
            {
                return;
            }

            if (!DoesStepEvaluateCondtionOnConfirm)
            {
                DecrementActionsLeft();
            }
        }

        /// <summary>
        /// Unlike the other removal handlers there is no changeType filter; outside an undo step an
        /// action is given back only when isUndo is true.
        /// </summary>
        public void OnRemoveTrait(IPlayer player, ISpecies species, Card trait, int traitSlot, bool isUndo, bool hideTrait, bool isReset)
        {
            if (_hasFailed || EvoManager.Instance.EvoAPI.ActivePhase != Phase.TRAIT_PLAY || player.PlayerType != PlayerType.Human)
            {
                return;
            }

            if (DoesStepHaveCondition && CurrentStep.Conditions[0] is UndoCondition)
            {
                _stepsUndone++;
                if (!DoesStepEvaluateCondtionOnConfirm)
                {
                    DecrementActionsLeft();
                }
            }
            else if (isUndo)
            {
                _actionsLeft++;
            }
        }

        /// <summary>
        /// The player is looked up from traitData.PlayerIndex, since this event carries no player
        /// argument.
        /// </summary>
        public void OnNewSpecies(TraitPlayAnimationData traitData, bool isAFreeSpecies)
        {
            if (EvoManager.Instance.EvoAPI.ActivePhase != Phase.TRAIT_PLAY || EvoManager.Instance.EvoAPI.Players[traitData.PlayerIndex].PlayerType != PlayerType.Human)
            {
                return;
            }

            if (!DoesStepEvaluateCondtionOnConfirm)
            {
                DecrementActionsLeft();
            }
        }

        /// <summary>
        /// Only extinctions caused by undo count, judged from the first entry of the list; they are
        /// handled like the other removals.
        /// </summary>
        public void OnSpeciesExtinct(List<SpeciesExtinctionInfo> speciesExtinctionInfo)
        {
            if (_hasFailed || EvoManager.Instance.EvoAPI.ActivePhase != Phase.TRAIT_PLAY || speciesExtinctionInfo.Count <= 0 || speciesExtinctionInfo[0].ExtinctionType != ExtinctionType.Undo)
            {
                return;
            }

            if (DoesStepHaveCondition && CurrentStep.Conditions[0] is UndoCondition)
            {
                _stepsUndone++;
                if (!DoesStepEvaluateCondtionOnConfirm)
                {
                    DecrementActionsLeft();
                }
            }
            else
            {
                _actionsLeft++;
            }
        }

        /// <summary>
        /// Empty feedings and feedings triggered by the feeding-phase script are ignored. The owner
        /// of the first species decides the rest: a human feeding counts as an action, while an AI
        /// feeding marks every condition flagged FailOnAIAction and re-evaluates the step.
        /// </summary>
        public void OnSpeciesFoodEvent(GroupFeedingInfo groupFeedingInfo)
        {
            if (groupFeedingInfo.SpeciesFeedingInfoList.Count <= 0 || groupFeedingInfo.FeedingTrigger == FeedingTriggerType.FeedingPhaseScript)
            {
                return;
            }
        
            if (EvoManager.Instance.EvoAPI.GetPlayerWithSpecies(groupFeedingInfo.SpeciesFeedingInfoList[0].Species).PlayerType == PlayerType.Human)
            {
                DecrementActionsLeft();
            }
            else if (CurrentStep.HasCondition)
            {
                bool ai = false;

                for (int i = 0; i < CurrentStep.Conditions.Count; i++)
                {
                    if (CurrentStep.Conditions[i].FailOnAIAction)
                    {
                        ai = true;
                        CurrentStep.Conditions[i].DidAITakeAction = true;
                    }
                }

                if (ai)
                {
                    ValidateCondition();
                }
            }
        }

        /// <summary>
        /// Opponents are players from index 1 on, ranked by score, then traits, then population: of
        /// (10, 3 traits, 5 pop) and (10, 4 traits, 2 pop) the second is best. The local player
        /// wins on a higher score or by the same tie-breaks; a full tie is a loss.
        /// </summary>
        public void OnEndGame()
        {
            if (_currentSequence.HasWinCondition)
            {
                int botScore = EvoManager.Instance.EvoAPI.Players[1].GetTotalScore();
                int botPopulation = EvoManager.Instance.EvoAPI.Players[1].GetPopulationOnAllSpecies();
                int botTraits = EvoManager.Instance.EvoAPI.Players[1].GetTraitsOnAllSpecies();

                for (int i = 2; i < EvoManager.Instance.EvoAPI.Players.Count; i++)
                {
                    int score = EvoManager.Instance.EvoAPI.Players[i].GetTotalScore();
                    int population = EvoManager.Instance.EvoAPI.Players[i].GetPopulationOnAllSpecies();
                    int traits = EvoManager.Instance.EvoAPI.Players[i].GetTraitsOnAllSpecies();
                    if (botScore < score || (botScore == score && (botTraits < traits || (botTraits == traits &&
                        botPopulation < population))))
                    {
                        botScore = score;
                        botPopulation = population;
                        botTraits = traits;
                    }
                }

                int playerScore = EvoManager.Instance.EvoAPI.GetLocalPlayer().GetTotalScore();
                int playerPopulation = EvoManager.Instance.EvoAPI.GetLocalPlayer().GetPopulationOnAllSpecies();
                int playerTraits = EvoManager.Instance.EvoAPI.GetLocalPlayer().GetTraitsOnAllSpecies();

                _winMargin = playerScore - botScore;
                _hasWon = _winMargin > 0 || (_winMargin == 0 && (playerTraits > botTraits || (playerTraits == botTraits &&
                    playerPopulation > botPopulation)));
                    
                // Placing the index on the last main step makes the following AdvanceTutorial
                // switch to the win or lose list.
                _stepIndex = _currentSequence.SequenceSteps.Count - 1;

                if (HasScriptedSteps)
                {
                    AdvanceTutorial();
                }
            }
        }

        /// <summary>
        /// Set by the UI while the guide animates; typing and text updates pause until it is
        /// cleared.
        /// </summary>
        public void WaitForGuideAnimationToStartTyping(bool wait)
        {
            _waitForGuideAnimation = wait;
        }

        public bool IsWaitingForGuideAnimationToStartTyping()
        {
            return _waitForGuideAnimation;
        }
    }
}
