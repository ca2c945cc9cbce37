/*
 * Drives the play space's HUD from calls made by the play-space code. InitializeUI must run first:
 * it stores the PlaySpaceController that the click and hover handlers use, and it reorders
 * PlayerNameplates to the seats in play. After that, the per-player calls for timers and the dino
 * meeple beacon map a player number to a nameplate through EvoManager.PlayerToUIIndex, so they
 * depend on that list's order. Button handlers forward to the controller's UIController or to the
 * EvoAPI, while hover handlers show and hide the shared tool tip. The sequence helpers show or
 * hide the card animator, the telestrator marks, the tooltip and the completion panel, and
 * InitializeSequence hides all of them at once.
 */
using System.Collections.Generic;
using Core.API;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Evo.PlaySpace
{
    /// <summary>
    /// The HUD that lives in the play space: end turn, undo and cancel buttons, the players' nameplates with their timers,
    /// the dino meeple that marks the starting player, the phase banner, points texts, and the scripted sequence
    /// helpers (card animation, telestrator marks, tool tip).
    /// </summary>
    public class WorldSpaceUI : MonoBehaviour
    {
        [Header("Buttons")]
        public EndTurnButton EndTurnButton;
        public UndoButton UndoButton;
        public Button CancelButton;

        [Header("Nameplates")]
        // The nameplate of every seat; InitializeUI keeps those of the seats in play, in UI order (local player first)
        public List<PlaySpaceNameplate> PlayerNameplates = new List<PlaySpaceNameplate>();
        public PlayerAvatarManager PlayerAvatarManager;

        [Header("Dino Meeple")]
        public GameObject DinoMeepleGameObject;
        [HideInInspector]
        public bool IsBeaconInitialized;

        [Header("Phase Indicator")]
        public Transform PhaseIndicatorParent;
        public Transform PhaseBanner;
        public TextMeshProUGUI PhaseText;
        public Localize PhaseLocalization;

        [Header("Points")]
        public TextMeshProUGUI ExtraPointsText;
        public Localize ExtraPointsLocalize;
        public RectTransform ScoreIcon;
        public PlayerProgression PlayerProgression;
        [HideInInspector]
        public bool IsShowingEndGameMenu;

        public ToolTipCard ToolTipCard;

        [Header("Sequence")]
        public Animator SequenceCardAnimator;
        public RectTransform TelestratorArrow;
        public RectTransform TelestratorCircle;
        public RectTransform TelestratorCrossOut;
        public GameObject SequenceTooltip;
        public RectTransform SequenceTooltipBox;
        public RectTransform SequenceTooltipArrow;
        public Localize SequenceTooltipText;
        public GameObject SequenceCompletion;

        private const string TOOLTIP_UNDO = "Tooltip_Undo";
        private const string TOOLTIP_STARTING_PLAYER = "Tooltip_StartingPlayer";

        /// <summary>
        /// Set only by InitializeUI; the handlers that read it work only after that call.
        /// </summary>
        private PlaySpaceController _playSpace;

        /// <summary>
        /// Looked up with GetComponent on every read; null if the object has no DinoMeeple.
        /// </summary>
        public DinoMeeple DinoMeeple
        {
            get { return DinoMeepleGameObject.GetComponent<DinoMeeple>(); }
        }

        public void InitializeUI(List<PlayerState> players, PlaySpaceController playSpace)
        {
            _playSpace = playSpace;

            PlayerProgression.Initialize();

            // The inspector list is copied before clearing because it is the pool the seats are
            // looked up in. Example: with 3 players the seats Bottom, Left and Right become
            // indexes 0, 1 and 2, and the Top nameplate is left out.
            List<PlaySpaceNameplate> seatNameplates = new List<PlaySpaceNameplate>(PlayerNameplates);
            PlayerNameplates.Clear();
            foreach (PlayerPosInPlaySpace seat in GetSeatsInUIOrder(players.Count))
            {
                // Find returns null when no nameplate has this seat, and the first match when
                // several do.
                PlayerNameplates.Add(seatNameplates.Find(nameplate => nameplate.Position == seat));
            }

            // Nameplates kept for a seat are shown and every other one is hidden.
            foreach (PlaySpaceNameplate nameplate in seatNameplates)
            {
                nameplate.gameObject.SetActive(PlayerNameplates.Contains(nameplate));
            }

            // Player i's nameplate is found through PlayerToUIIndex, not at index i, since the
            // list is now in UI order.
            for (int i = 0; i < players.Count; i++)
            {
                PlayerNameplates[EvoManager.Instance.PlayerToUIIndex(i)].InitializeNameplate(players[i], i);
            }

            CancelButton.onClick.AddListener(OnCancelClicked);

            // All three buttons start hidden; in these setters, enabled means the button object is
            // active.
            SetEndTurnButtonEnabled(false);
            SetUndoButtonEnabled(false);
            SetCancelButtonEnabled(false);
        }

        // Seats around the play space as PlaySpaceController assigns the badge and card containers
        private static PlayerPosInPlaySpace[] GetSeatsInUIOrder(int playerCount)
        {
            // Any count other than 2, 3 or 4, such as 1, gets the Bottom seat alone.
            switch (playerCount)
            {
                case 2:
                    return new[] { PlayerPosInPlaySpace.Bottom, PlayerPosInPlaySpace.Top };
                case 3:
                    return new[] { PlayerPosInPlaySpace.Bottom, PlayerPosInPlaySpace.Left, PlayerPosInPlaySpace.Right };
                case 4:
                    return new[] { PlayerPosInPlaySpace.Bottom, PlayerPosInPlaySpace.Left, PlayerPosInPlaySpace.Top, PlayerPosInPlaySpace.Right };
                default:
                    return new[] { PlayerPosInPlaySpace.Bottom };
            }
        }

        #region Buttons

        public void SetEndTurnButtonEnabled(bool isEnabled)
        {
            EndTurnButton.gameObject.SetActive(isEnabled);
        }

        public void SetUndoButtonEnabled(bool isEnabled)
        {
            UndoButton.gameObject.SetActive(isEnabled);
        }

        public void SetCancelButtonEnabled(bool isEnabled)
        {
            CancelButton.gameObject.SetActive(isEnabled);
        }

        public void OnConfirmClicked()
        {
            _playSpace.UIController.OnConfirmPlayerAction();
        }

        /// <summary>
        /// Undo is sent only when the API reports that the local player can undo; otherwise the
        /// click does nothing.
        /// </summary>
        public void OnUndoButtonClick()
        {
            IPlayer localPlayer = EvoManager.Instance.EvoAPI.GetLocalPlayer();
            if (EvoManager.Instance.EvoAPI.CanUndo(localPlayer))
            {
                EvoManager.Instance.EvoAPI.UndoTraitPlay(localPlayer);
            }
        }

        public void OnCancelClicked()
        {
            _playSpace.UIController.DisableIntelligenceDiscard(true);
        }

        /// <summary>
        /// The tool tip is placed at the undo button's world position with the Tooltip_Undo term;
        /// leaving the button only hides it.
        /// </summary>
        public void OnMouseOverUndo()
        {
            _playSpace.UIController.SetToolTipEnabled(true);
            _playSpace.UIController.SetToolTipDisplayParameters(UndoButton.transform.position, TOOLTIP_UNDO);
        }

        public void OnMouseExitUndo()
        {
            _playSpace.UIController.SetToolTipEnabled(false);
        }

        #endregion

        #region Nameplates and Dino Meeple

        /// <summary>
        /// Searches by seat, so the result does not depend on UI order; it is null when that seat
        /// is not in play.
        /// </summary>
        public PlaySpaceNameplate GetNameplateForPlayerPosition(PlayerPosInPlaySpace position)
        {
            return PlayerNameplates.Find(nameplate => nameplate.Position == position);
        }

        /// <summary>
        /// playerNum is an index into the players list given to InitializeUI, mapped to the
        /// nameplate through PlayerToUIIndex.
        /// </summary>
        public void SetPlayerTimerEnabled(int playerNum, bool isEnabled)
        {
            PlayerNameplates[EvoManager.Instance.PlayerToUIIndex(playerNum)].Timer.SetActive(isEnabled);
        }

        public void UpdatePlayerTimer(int playerNum, float currentTime, float totalTime, int timeRemaining)
        {
            PlayerNameplates[EvoManager.Instance.PlayerToUIIndex(playerNum)].UpdatePlayerTimer(currentTime, totalTime, timeRemaining);
        }

        /// <summary>
        /// Where the dino meeple stands to mark the player as the starting player.
        /// </summary>
        public Transform GetIndicatorBeaconPositionForPlayer(int playerNum)
        {
            // Every lookup sets the flag; this class never sets it back to false.
            IsBeaconInitialized = true;
            return PlayerNameplates[EvoManager.Instance.PlayerToUIIndex(playerNum)].DinoMeepleBeacon;
        }

        public void OnMouseOverDino()
        {
            DinoMeeple dinoMeeple = DinoMeeple;

            _playSpace.UIController.SetToolTipEnabled(true);
            // The tool tip is positioned at the meeple with the side the meeple stands on, and the
            // meeple's own offset is then added to the anchored position those parameters
            // produced.
            _playSpace.UIController.SetToolTipDisplayParameters(DinoMeepleGameObject.transform.position, TOOLTIP_STARTING_PLAYER, true, dinoMeeple.IsOnRight());
            _playSpace.UIController.ToolTip.ToolTipTransform.anchoredPosition += dinoMeeple.GetToolTipOffset();
        }

        public void OnMouseExitDino()
        {
            _playSpace.UIController.SetToolTipEnabled(false);
        }

        #endregion

        #region Sequence

        public void InitializeSequence()
        {
            ResetCard();
            ResetTelestratorArrow();
            ResetTelestratorCircle();
            ResetTelestratorCrossOut();
            ResetTooltip();
            SequenceCompletion.SetActive(false);
        }

        /// <summary>
        /// The animator object is activated and the animator enabled before SetTrigger, because
        /// ResetCard leaves both off.
        /// </summary>
        public void AnimateCard(string trigger)
        {
            SequenceCardAnimator.gameObject.SetActive(true);
            SequenceCardAnimator.enabled = true;
            SequenceCardAnimator.SetTrigger(trigger);
        }

        public void ResetCard()
        {
            SequenceCardAnimator.enabled = false;
            SequenceCardAnimator.gameObject.SetActive(false);
        }

        public void AnimateTelestratorArrow(Vector2 anchorMin, Vector2 anchorMax, Vector3 position, Vector2 size, float rotation)
        {
            ShowTelestratorMark(TelestratorArrow, anchorMin, anchorMax, position, size, rotation);
        }

        public void AnimateTelestratorCircle(Vector2 anchorMin, Vector2 anchorMax, Vector3 position, Vector2 size)
        {
            ShowTelestratorMark(TelestratorCircle, anchorMin, anchorMax, position, size, 0f);
        }

        public void AnimateTelestratorCrossOut(Vector2 anchorMin, Vector2 anchorMax, Vector3 position, Vector2 size)
        {
            ShowTelestratorMark(TelestratorCrossOut, anchorMin, anchorMax, position, size, 0f);
        }

        /// <summary>
        /// Arrows take a rotation about z in degrees; circles and cross-outs are always passed 0.
        /// The anchors are set before the position and size, which are measured from them.
        /// </summary>
        private void ShowTelestratorMark(RectTransform mark, Vector2 anchorMin, Vector2 anchorMax, Vector3 position, Vector2 size, float rotation)
        {
            mark.gameObject.SetActive(true);
            mark.anchorMin = anchorMin;
            mark.anchorMax = anchorMax;
            mark.anchoredPosition3D = position;
            mark.sizeDelta = size;
            mark.localRotation = Quaternion.Euler(0f, 0f, rotation);
        }

        public void ResetTelestratorArrow()
        {
            TelestratorArrow.gameObject.SetActive(false);
        }

        public void ResetTelestratorCircle()
        {
            TelestratorCircle.gameObject.SetActive(false);
        }

        public void ResetTelestratorCrossOut()
        {
            TelestratorCrossOut.gameObject.SetActive(false);
        }

        /// <summary>
        /// term is a localization term set through Localize.SetTerm rather than as literal text;
        /// the box and the arrow are placed independently in anchored space.
        /// </summary>
        public void ShowTooltip(string term, Vector2 boxPosition, Vector2 arrowPosition, float arrowRotation)
        {
            SequenceTooltip.SetActive(true);
            SequenceTooltipText.SetTerm(term);
            SequenceTooltipBox.anchoredPosition = boxPosition;
            SequenceTooltipArrow.anchoredPosition = arrowPosition;
            SequenceTooltipArrow.localRotation = Quaternion.Euler(0f, 0f, arrowRotation);
        }

        public void ResetTooltip()
        {
            SequenceTooltip.SetActive(false);
        }

        /// <summary>
        /// Within this class, only InitializeSequence hides the completion panel again.
        /// </summary>
        public void ShowSequenceCompletion()
        {
            SequenceCompletion.SetActive(true);
        }

        #endregion
    }
}
