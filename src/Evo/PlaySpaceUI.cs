/*
 * Runs the screen-space side of the play space: the status bar, the shared tooltip, the discard
 * area, the intelligence-discard flow and the scripted-sequence overlays, much of it by forwarding
 * to WorldSpaceUI and the play-space controller. InitializeUI must run first, since it stores
 * _playSpace, which Update and most methods use; Update returns early until it is set. Each frame,
 * Update watches the platform for invitations, copies the sequence manager's typed text into the
 * intro or guide overlay, and in multiplayer shows the disconnect alert. EnableIntelligenceDiscard
 * and DisableIntelligenceDiscard share _intelligentAttacker so that the attacker's raised height
 * and highlighting can be undone. Hover handlers such as the body-size and card-deck selectables
 * drive the tooltip through SetToolTipEnabled and SetToolTipDisplayParameters.
 */
using System.Collections.Generic;
using Core.API;
using DarkTonic.MasterAudio;
using DG.Tweening;
using Firebase.Messaging;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using I2.Loc;

namespace Evo.PlaySpace
{
	public class PlaySpaceUI : MonoBehaviour
	{
		public RectTransform CanvasRectTransform;
		public DiscardDroppable DiscardDroppable;
		public TextMeshPro StatusBarText;
		public Localize StatusBarLocalization;
		public GameOverView GameOverView;
		public ToolTip ToolTip;
		public GameHistoryLog GameHistoryLog;
		public MobileUI MobileUI;
		public AspectRatioFitter RatioController;
		public EndGamePipTally EndGamePipTally;
		public PlaySpaceChat PlaySpaceChat;
		public ChatButton PlaySpaceChatButton;
        public SettingsButton PlaySpaceSettingsButton;
        public BackgroundMatchmaker BackgroundMatchmaker;
        public GameObject DisconnectAlert;
        public GameInvitationDialog InviteDialog;
        public CreatureCreatorUI CreatureCreatorUI;

        /// <summary>
        /// While true, SetToolTipEnabled(false) is ignored; enabling the tooltip clears it again.
        /// </summary>
        public bool OverrideDisableToolTip;
        public bool OverrideDisableToolTipHoveredOutOnce;

        public const string CONFIRM_BUTTON = "Confirm";
        public const string END_TURN_BUTTON = "End_Turn";
        public const string SKIP_TURN_BUTTON = "Skip_Turn";

        public const string DISCARD_FOOD_CARD_TEXT = "Discard_Food_Card_Text";
        public const string DISCARD_FOOD_CONFIRM_TEXT = "Discard_Food_Confirm_Text";
        public const string DISCARD_INTELLIGENCE_TEXT = "Discard_Intelligence_Text";
        public const string DISCARD_HORNS_TEXT = "Discard_Horns_Text";
        public const string DISCARD_CARNIVORE_CONFIRM_TEXT = "Discard_Carnivore_Confirm_Text";
        public const string DISCARD_CARNIVORE_ONE_TEXT = "Discard_Carnivore_One_Text";
        public const string DISCARD_CARNIVORE_TWO_TEXT = "Discard_Carnivore_Two_Text";
        public const string DISCARD_CARNIVORE_THREE_TEXT = "Discard_Carnivore_Three_Text";
        public const string DISCARD_WAITING = "Discard_Waiting";

        public const string STATUS_FAT_TISSUE = "Status_Fat_Tissue";
        public const string STATUS_FOOD_CARD_START = "Status_Food_Card_Start";
        public const string STATUS_FOOD_CARD_LAST_ROUND = "Status_Food_Card_Last_Round";
        public const string STATUS_HERBIVORE_INTELLIGENCE = "Status_Herbivore_Intelligence";
        public const string STATUS_SELECT_HERBIVORE = "Status_Select_Herbivore";
        public const string STATUS_TRAIT_PLAY_START = "Status_Trait_Play_Start";
        public const string STATUS_WAITING = "Status_Waiting";

        public const string STATUS_CAN_SKIP_INTELLIGENCE_OMNIVORE = "Status_Can_Skip_Intelligence_Omnivore";
        public const string STATUS_CARNIVORE_INTELLIGENCE_OR_END_TURN = "Status_Carnivore_Intelligence";
        public const string STATUS_ROUND_1 = "Status_Round1";
        public const string STATUS_STARTS_FIRST = "Status_Starts_First";
        public const string STATUS_ATTACK_OWN_SPECIES = "Status_Attack_Own_Species";
        
        private const float UPDATE_ELLIPSE_TIME = 0.5f;
		private float _updateEllipseTime = -10f;
		private PlaySpaceController _playSpace;
		private SequenceIntroUI _sequenceIntro;
		private SequenceFadeUI _sequenceFade;
		private SequenceGuideUI _sequenceGuide;
		/// <summary>
		/// Previous frame's IsTyping value, which lets Update push the text once more on the frame
		/// typing stops.
		/// </summary>
		private bool _wasTyping;
		/// <summary>
		/// Set when the intro overlay is created, and cleared by Update once the sequence manager
		/// reports the intro hidden.
		/// </summary>
		private bool _isIntroVisible;
		private int _waitLabelIndex;
		private string _searchingEllipses;
		private GameObject _statusBarObject;
		private RectTransform _undoRectTransform;
		/// <summary>
		/// The carnivore currently raised and highlighted for intelligence; it is null when no
		/// carnivore intelligence is in progress.
		/// </summary>
		private PSSpecies _intelligentAttacker;
		private bool _isMultiplayer;
		/// <summary>
		/// True while the status bar holds the local player's name, so StatusBarSetNameOnPlayerDrop
		/// knows to refresh it.
		/// </summary>
		private bool _statusBarShowingPlayerName;
		/// <summary>
		/// Game ID of the last invitation shown, so the dialog opens once for each new invitation.
		/// </summary>
		private string _invitationID;
		private bool _invitationAccepted;

        private const int DISCARD_INSTRUCTIONS_BORDER_X = 220;
		private const int DISCARD_INSTRUCTIONS_BORDER_Y = 60;
		/// <summary>
		/// 16/9; wider screens are clamped to it.
		/// </summary>
		private const float MAX_RATIO = 1.7777778f;

		// Initialize after main player info has been filled.
		public void InitializeUI(List<PlayerState> players, PlaySpaceController playSpace, GameFormat gameFormat, bool isGameMultiplayer, string historySave)
		{
			// Example: a camera aspect of 2.0 becomes 1.7777778, while an aspect of 1.5 is kept as
			// it is.
			RatioController.aspectRatio = (Camera.main.aspect > MAX_RATIO) ? MAX_RATIO : Camera.main.aspect;
			
			_playSpace = playSpace;
			_isMultiplayer = isGameMultiplayer;
			_statusBarObject = StatusBarLocalization.gameObject;

			_playSpace.WorldSpaceUI.InitializeUI(players, playSpace);
			PlaySpaceChat.InitialzeWindow(players);
			PlaySpaceChatButton.InitializeButton();
            PlaySpaceSettingsButton.InitializeButton();
			GameOverView.InitializeView(players);

			// Sequence and Scenario games get no history log.
			if (gameFormat != GameFormat.Sequence && gameFormat != GameFormat.Scenario)
				GameHistoryLog.InitializeLog(players, historySave);
			EndGamePipTally.Initialize(players);

			// In case re-matched after initial search
			if (PlatformManager.Instance.BGMatchmakerSelected)
			    BackgroundMatchmaker.SetInitialSearchingState();
            // Dino meeples are shown outside sequence mode; in sequence mode the sequence manager
            // decides.
            MobileUI.PopulatePlayers(players, (!_playSpace.IsSequenceMode || _playSpace.SequenceManager.ShowDinoMeeple));
		}



		private void Update()
		{
            // Before InitializeUI there is nothing to drive, and once an accepted invitation has
            // started loading the main menu, all per-frame work stops.
            if (_playSpace == null || _invitationAccepted)
			    return;

		    // Single-player only: an invitation whose game ID differs from the last one shown
		    // opens the dialog once.
		    if (!_isMultiplayer && PlatformManager.Instance.CurrentInvitation != null &&
		        !PlatformManager.Instance.CurrentInvitation.GameID.Equals(_invitationID))
		    {
		        _invitationID = PlatformManager.Instance.CurrentInvitation.GameID;
                InviteDialog.InitializeDialog();
		    }
		    else if (_invitationID != null && PlatformManager.Instance.InPrivateGame)
		    {
                // Accepted invite before game scene finished loading (mobile), load it now
			    _invitationAccepted = true;
		        PlatformManager.Instance.LoadMainMenu();
		    }

			if (_playSpace.IsSequenceMode && _playSpace.SequenceManager.HasIntroduction && _isIntroVisible)
			{
				if (_playSpace.SequenceManager.IsTyping)
				{
					_sequenceIntro.UpdateText(_playSpace.SequenceManager.CurrentText, _playSpace.SequenceManager.IntroductionHasCard,
						_playSpace.SequenceManager.IntroductionCard);
				}
				else if (_wasTyping)
				{
					// Typing ended this frame, so one more update shows the final full text.
					_sequenceIntro.UpdateText(_playSpace.SequenceManager.CurrentText, _playSpace.SequenceManager.IntroductionHasCard,
						_playSpace.SequenceManager.IntroductionCard);
				}
				else if (!_playSpace.SequenceManager.IsIntroVisible && _isIntroVisible)
				{
					_isIntroVisible = false;
					_sequenceIntro.gameObject.SetActive(false);
				}

				// Remembered so the next frame can detect the end of typing.
				_wasTyping = _playSpace.SequenceManager.IsTyping;
			}
			else if (_playSpace.IsScriptedSequence)
			{
				if (_playSpace.SequenceManager.IsTyping)
				{
					_sequenceGuide.UpdateText(_playSpace.SequenceManager.CurrentText);
				}
				else if (_wasTyping)
				{
					_sequenceGuide.UpdateText(_playSpace.SequenceManager.CurrentText);

					// The sequence tooltip appears only on the frame typing ends, after the guide
					// text is complete.
					if (_playSpace.SequenceManager.HasTooltip)
					{
						ShowTooltip(_playSpace.SequenceManager.CurrentStep.TooltipText, _playSpace.SequenceManager.CurrentStep.TooltipBoxAnchoredPosition,
							_playSpace.SequenceManager.CurrentStep.TooltipArrowAnchoredPosition, _playSpace.SequenceManager.CurrentStep.TooltipArrowRotation);
					}
				}

				_wasTyping = _playSpace.SequenceManager.IsTyping;
			}

		    if (_isMultiplayer && PlatformManager.Instance.LostConnection)
			{
			    // Only activated here; this class never deactivates it.
			    DisconnectAlert.SetActive(true);
			}
		}

		public void OnConfirmButtonClickForFoodCard()
		{
			// Does nothing unless a food-card discard is waiting for confirmation.
			if (DiscardDroppable.IsWaitingForConfirmation)
			{
				_playSpace.WorldSpaceUI.SetEndTurnButtonEnabled(false);
				ShowLocalPlayerNameOnStatusBar();
				_playSpace.GetLocalPlayerCardContainer().SetEnabled(false);

				// Replaces the player name just shown with the waiting term while other players
				// still have to play their food card.
				if (!EvoManager.Instance.EvoAPI.HaveProxyPlayersPlayedFoodCard())
				{
					SetStatusBarTerm(DISCARD_WAITING);
				}

				DiscardDroppable.OnConfirmation();
				_playSpace.TurnTimer.OnLocalPlayerTookTurn();
			}
		}

		public void OnConfirmPlayerAction(bool shouldDisableEndTurn = true)
		{
			var localPlayer = EvoManager.Instance.EvoAPI.GetLocalPlayer();
			// When the local player cannot act, no sound plays and the turn timer is left alone.
			if (!EvoManager.Instance.EvoAPI.CanTakeTurn(localPlayer))
				return;

			MasterAudio.PlaySoundAndForget(CONFIRM_BUTTON);
			_playSpace.TurnTimer.OnLocalPlayerTookTurn();

			switch (EvoManager.Instance.EvoAPI.ActivePhase)
			{
				case Phase.FOOD_CARD:
					OnConfirmButtonClickForFoodCard();
					break;

				case Phase.TRAIT_PLAY:
					// Callers can pass false to keep the end-turn button enabled after the
					// trait-play turn ends.
					if (shouldDisableEndTurn)
						_playSpace.WorldSpaceUI.SetEndTurnButtonEnabled(false);
					
					_playSpace.SetShouldTimersStartOnPlayerTurn(false);
					_playSpace.WorldSpaceUI.SetUndoButtonEnabled(false);
					ShowLocalPlayerNameOnStatusBar();
					_playSpace.GetLocalPlayerBadgeContainer().SetNewSpeciesButtonsActive(false);
					_playSpace.GetLocalPlayerCardContainer().SetEnabled(false);
					
					EvoManager.Instance.EvoAPI.EndTraitsPlayTurn(localPlayer);
					break;

				case Phase.FEEDING:
					// Doing both actions to ensure they are always off when player clicks confirm button
					if (DiscardDroppable.IsWaitingForConfirmation)
					{
						DiscardDroppable.OnConfirmation();
					}
					else
					{
						_playSpace.OnLocalPlayerTookFeedingAction(false);
						EvoManager.Instance.EvoAPI.SkipFeedingTurn(localPlayer);
					}

					break;
			}
		}

		public void SetDiscardAreaEnabled(bool enable)
		{
			// Toggles the whole DiscardDroppable object, not just its input.
			DiscardDroppable.gameObject.SetActive(enable);
		}

		// For food card, carnivore or herbivore-based intelligence call this - no attacker specified for FC or herbivore intelligence
		public void EnableIntelligenceDiscard(bool highlightCards, PSSpecies attacker = null)
		{
			_playSpace.GetLocalPlayerCardContainer().SetEnabled(true);
			SetDiscardAreaEnabled(true);

			// Highlighting is queued on the scene animator, then the light animator applies it at
			// the platform's animation speed.
			if (highlightCards)
			{
				_playSpace.SceneAnimator.EnqueueCardHighlighting(true, false);
				_playSpace.SceneAnimator.LightAnimator.HighlightObjectsAndAdjustLight(PlatformManager.Instance.AnimationSpeed);
			}

			if (attacker != null)
			{
				_playSpace.WorldSpaceUI.SetCancelButtonEnabled(true);

				// Check if not already intelligent for double carnivore intelligence
				if (_intelligentAttacker == null)
				{
					attacker.SpeciesAnimator.CarnivoreAnimator.AdjustCarnivoreHeightForIntelligence(true);
					attacker.SpeciesView.TweenPropertyValueOnMaterial("_Highlighting", 0.6f, 1.0f);
				}

				_intelligentAttacker = attacker;
				_playSpace.SetFoodCardArrowLooping(true);
			}
			else if (EvoManager.Instance.EvoAPI.GetLocalPlayer().HasOnlyHungryIntelligentOmnivoresToFeed())
			{
				_playSpace.SetFoodCardArrowLooping(true);
			}
		}

		public void DisableIntelligenceDiscard(bool wasCanceled, bool completedCarnivoreIntelligence = false)
		{
			// Reverses EnableIntelligenceDiscard: the highlighting is removed, the card container,
			// buttons and discard area are disabled, and the status bar returns to the player name
			// before CheckSkipTurn runs on the reset state.
			_playSpace.SceneAnimator.EnqueueCardHighlighting(false, false);
			_playSpace.SceneAnimator.LightAnimator.HighlightObjectsAndAdjustLight(PlatformManager.Instance.AnimationSpeed);
            _playSpace.GetLocalPlayerCardContainer().SetEnabled(false);
			_playSpace.WorldSpaceUI.SetEndTurnButtonEnabled(false);
			_playSpace.WorldSpaceUI.SetCancelButtonEnabled(false);
			SetDiscardAreaEnabled(false);
			ShowLocalPlayerNameOnStatusBar();
			_playSpace.IsIntelligenceActive = false;
			_playSpace.SetFoodCardArrowLooping(false);
			_playSpace.CheckSkipTurn();

			// On cancel, the discard is undone; if hungry omnivores can still use intelligence
			// food, the multi-card drop is set up again for them.
			if (wasCanceled)
			{
				DiscardDroppable.OnCancel();

				// Back to herbivore chains
				if (EvoManager.Instance.EvoAPI.GetLocalPlayer().HasHungryOmnivoresWithAvailableIntelligenceFood())
				{
					DiscardDroppable.SetupMultipleCardDropForOmnivoreIntelligence(EvoManager.Instance.EvoAPI.GetLocalPlayer().HasOnlyHungryIntelligentOmnivoresToFeed());
				}
			}

			if (_intelligentAttacker != null)
			{
				// After completed carnivore intelligence the height is left as it is; in every
				// case the highlight fades to 0 and the stored attacker is cleared.
				if (!completedCarnivoreIntelligence)
					_intelligentAttacker.SpeciesAnimator.CarnivoreAnimator.AdjustCarnivoreHeightForIntelligence(false);
				
				_intelligentAttacker.SpeciesView.TweenPropertyValueOnMaterial("_Highlighting", 0.0f, 1.0f);
				_intelligentAttacker = null;
			}
		}

		// Green status bar, updating it as player and dino actions take place in each phase
		public void SetStatusBarText(string text, bool showingName = false)
		{
			_statusBarShowingPlayerName = showingName;
			// Resets the font and box size so a previous overflow term does not leave plain text
			// shrunk.
			ResetStatusBarTextMeshToDefault();
			_statusBarObject.SetActive(true);
			StatusBarText.SetText(text);
		}

		public void SetStatusBarTerm(string term)
		{
			_statusBarShowingPlayerName = false;
			// Sizing is set before the term is applied, so the localized text lays out in the
			// adjusted box.
			AdjustStatusBarTextMeshForOverflow(term);
			_statusBarObject.SetActive(true);
			StatusBarLocalization.SetTerm(term);
		}

		private void AdjustStatusBarTextMeshForOverflow(string term)
		{
			if (term == STATUS_CAN_SKIP_INTELLIGENCE_OMNIVORE)
			{
				// Both long terms drop the font from 6 to 5; only the skip-omnivore term also
				// widens the box from 13 to 20.
				StatusBarText.fontSize = 5;
				StatusBarText.rectTransform.sizeDelta = new Vector2(20, 1);
			} 
			else if (term == STATUS_HERBIVORE_INTELLIGENCE)
			{
				StatusBarText.fontSize = 5;
				StatusBarText.rectTransform.sizeDelta = new Vector2(13, 1);
			}
			else
			{
				// Ok to check each time, as default never changes
				ResetStatusBarTextMeshToDefault();
			}
		}

		private void ResetStatusBarTextMeshToDefault()
		{
			StatusBarText.fontSize = 6;
			StatusBarText.rectTransform.sizeDelta = new Vector2(13, 1);
		}

		public void ShowLocalPlayerNameOnStatusBar()
		{
			_statusBarObject.SetActive(true);
			// SetStatusBarText activates the bar too and marks it as showing a name.
			SetStatusBarText(EvoManager.Instance.EvoAPI.GetLocalPlayer().PlayerName.ToUpper(), true);
		}

		public void StatusBarSetNameOnPlayerDrop(IPlayer newHost)
		{
			// Rewrites the name only when the bar shows a name and the new host is the local
			// player.
			if (_statusBarShowingPlayerName && newHost != null && newHost.IsLocalPlayer())
			{
				SetStatusBarText(newHost.PlayerName.ToUpper(), true);
			}
		}


		// Sequence stuff
		public void InitializeSequence(EvoSequence.SequenceStep initialStep)
		{
			// Non-sequence games create no overlays at all.
			if (!_playSpace.IsSequenceMode)
				return;

			if (_playSpace.SequenceManager.HasIntroduction && _playSpace.SequenceManager.IsIntroVisible)
			{
				_isIntroVisible = true;
				// Overlays are loaded from Resources and parented under RatioController with
				// worldPositionStays false, so they keep their prefab layout inside the
				// aspect-ratio fitter.
				_sequenceIntro = Instantiate(Resources.Load<SequenceIntroUI>("ScriptedSequence/UI/SequenceIntro"));
				_sequenceIntro.transform.SetParent(RatioController.transform, false);
				_sequenceIntro.Controller = _playSpace.SequenceManager;
				_sequenceIntro.InitializeUI();
			}

			if (_playSpace.IsScriptedSequence)
			{
				_sequenceFade = Instantiate(Resources.Load<SequenceFadeUI>("ScriptedSequence/UI/SequenceFade"));
				_sequenceFade.transform.SetParent(RatioController.transform, false);
				_sequenceFade.InitializeUI();

				_sequenceGuide = Instantiate(Resources.Load<SequenceGuideUI>("ScriptedSequence/UI/SequenceHost"));
				_sequenceGuide.transform.SetParent(RatioController.transform, false);
				_sequenceGuide.Controller = _playSpace.SequenceManager;
				_sequenceGuide.InitializeUI();

				_playSpace.WorldSpaceUI.InitializeSequence();

			    // initial is true here, so the guide bubble is not updated for the first step.
			    ShowNextSequenceStep(initialStep, true);
			}
		}

		public void ShowNextSequenceStep(EvoSequence.SequenceStep nextStep, bool initial)
		{
			if (!_playSpace.IsSequenceMode)
				return;

			// A step with a condition sets the buttons from its own flags; otherwise, in trait
			// play right after a conditioned step, both buttons follow whether the user has
			// control.
			if (_playSpace.SequenceManager.DoesStepHaveCondition)
			{
				_playSpace.WorldSpaceUI.SetEndTurnButtonEnabled(nextStep.EnableConfirmButton);
				_playSpace.WorldSpaceUI.SetUndoButtonEnabled(nextStep.EnableUndoButton);
			}
			else if (EvoManager.Instance.EvoAPI.ActivePhase == Phase.TRAIT_PLAY && _playSpace.SequenceManager.DidLastStepHaveCondition)
			{
                _playSpace.WorldSpaceUI.SetEndTurnButtonEnabled(_playSpace.SequenceManager.DoesUserHaveControl);
                _playSpace.WorldSpaceUI.SetUndoButtonEnabled(_playSpace.SequenceManager.DoesUserHaveControl);
			}

			if (!initial)
			{
				_sequenceGuide.UpdateBubble(_playSpace.SequenceManager.CompleteText, _playSpace.SequenceManager.CurrentStep.ShownExpression,
					_playSpace.SequenceManager.DoesNextStepHaveCondition);
			}
            
			// A tap gate turns the fader on; any other step turns it off.
			if (_playSpace.SequenceManager.DoesUserHaveATapGate)
			{
				_sequenceFade.EnableFader();
            }
            else
				_sequenceFade.DisableFader();
		}

		public void SequenceNextButtonClickedOnCenteredGuide()
		{
			_sequenceFade.DisableFader();
		}

		public void ShowSequenceFailure()
		{
			if (!_playSpace.IsSequenceMode)
				return;

			// Failure disables both buttons, shows the fail expression and turns the fader on.
			_playSpace.WorldSpaceUI.SetEndTurnButtonEnabled(false);
			_playSpace.WorldSpaceUI.SetUndoButtonEnabled(false);
			_sequenceGuide.UpdateBubble(_playSpace.SequenceManager.CompleteText, _playSpace.SequenceManager.CurrentStep.FailExpression, true);
			_sequenceFade.EnableFader();
		}

        public void ShowSequenceNextButton()
        {
			_sequenceGuide.SetNextButtonEnabled(true);
		}


        /// <summary>
        /// This method and the animate, show and reset methods below it pass their arguments
        /// straight to WorldSpaceUI.
        /// </summary>
        public void AnimateCard(string trigger)
		{
			_playSpace.WorldSpaceUI.AnimateCard(trigger);
		}

		public void AnimateTelestratorArrow(Vector2 anchorMin, Vector2 anchorMax, Vector3 position, Vector2 size, float rotation)
		{
			_playSpace.WorldSpaceUI.AnimateTelestratorArrow(anchorMin, anchorMax, position, size, rotation);
		}

		public void AnimateTelestratorCircle(Vector2 anchorMin, Vector2 anchorMax, Vector3 position, Vector2 size)
		{
			_playSpace.WorldSpaceUI.AnimateTelestratorCircle(anchorMin, anchorMax, position, size);
		}

		public void AnimateTelestratorCrossOut(Vector2 anchorMin, Vector2 anchorMax, Vector3 position, Vector2 size)
		{
			_playSpace.WorldSpaceUI.AnimateTelestratorCrossOut(anchorMin, anchorMax, position, size);
		}

		public void ShowTooltip(string term, Vector2 boxPosition, Vector2 arrowPosition, float arrowRotation)
		{
			_playSpace.WorldSpaceUI.ShowTooltip(term, boxPosition, arrowPosition, arrowRotation);
		}

		public void ResetCard()
		{
			_playSpace.WorldSpaceUI.ResetCard();
		}

		public void ResetTelestratorArrow()
		{
			_playSpace.WorldSpaceUI.ResetTelestratorArrow();
		}

		public void ResetTelestratorCircle()
		{
			_playSpace.WorldSpaceUI.ResetTelestratorCircle();
		}

		public void ResetTelestratorCrossOut()
		{
			_playSpace.WorldSpaceUI.ResetTelestratorCrossOut();
		}

		public void ResetTooltip()
		{
			_playSpace.WorldSpaceUI.ResetTooltip();
		}

		public void ShowSequenceCompletion()
		{
			_playSpace.WorldSpaceUI.ShowSequenceCompletion();
			_sequenceGuide.OnSequenceComplete();
		}


        //ToolTip
        public void SetToolTipEnabled(bool isEnabled)
        {
            // Disabling plays the off animation instead of deactivating the object and is ignored
            // while the override is set; enabling clears the override and activates the tooltip.
            if (!isEnabled)
            {
                if(OverrideDisableToolTip)
                    return;
                ToolTip.PlayToolTipOffAnimation();
            }
            else
            {
                OverrideDisableToolTip = false;
                ToolTip.gameObject.SetActive(isEnabled);
            }
        }
		public void SetToolTipDisplayParameters(Vector3 worldPosition, string localizeTerm, bool isTerm = true, bool drawOnOppositeX = false)
		{
			// The tooltip is placed relative to the canvas from a world position; drawOnOppositeX
			// is passed through to that placement.
			ToolTip.SetAnchoredPosition(worldPosition, CanvasRectTransform, drawOnOppositeX);

			// isTerm true treats the string as a localization term; false shows it as literal,
			// already-translated text.
			if (isTerm)
				ToolTip.SetLocalizeTerm(localizeTerm);
			else
				ToolTip.SetLocalizeText(localizeTerm);
		}
	}
}
