/*
 * Keeps one TimerData per player and advances the running timers each frame outside sequence mode.
 * It drives the world-space timer UI through PlaySpaceController, and Initialize must be called
 * first. The local player's timer counts silently until TimeLimit minus 20 seconds. Then it shows
 * and broadcasts its limit through mpOnSetTimer. Remote timers arrive through OnSetTimerHandler
 * and start at that same point. When a limit runs out, the turn ends, and for the local player an
 * automatic action for the active phase is taken.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core.API;
using Evo;

public class TurnTimer : MonoBehaviour {
    public List<Image> Timers;

    /// <summary>
    /// Indexed by player number and sized to the player count in Initialize.
    /// </summary>
    private TimerData[] _timerDataArray;
    private PlaySpaceController _playSpace;

    private bool _hasLocalPlayerTakenTurn;

    private bool _isInitialized;

    public void Initialize(List<PlayerState> players, PlaySpaceController playSpace) {
        _playSpace = playSpace;

        int playerCount = players.Count;
        _timerDataArray = new TimerData[playerCount];

        for (int i = 0; i < _timerDataArray.Length; i++) {
            _timerDataArray[i] = new TimerData();
        }

        _isInitialized = true;
    }

    #region Update

    private void Update () {
        // While any of these holds, time is not added, so running timers pause rather than skip
        // ahead.
        if (EvoManager.Instance.EvoAPI == null || EvoManager.Instance.PlaySpaceController == null || EvoManager.Instance.PlaySpaceController.IsSequenceMode || !_isInitialized) {
            return;
        }

        UpdateTimers();
    }

    private void UpdateTimers () {
        for (int i = 0; i < _timerDataArray.Length; i++) {
            // TimerData is a class, so changes through this local write straight to the array
            // element.
            TimerData timerData = _timerDataArray[i];

            if (timerData.ShouldUpdateTimer) {
                timerData.CurrentElapsedTime += Time.deltaTime;

                if (timerData.CurrentElapsedTime > timerData.TimeLimit) {
                    OnTimeLimitReached(i);
                }
                else {
                    // Only the local player has a safe phase. IsSafe turns false on the first
                    // crossing, so the show and broadcast happen once per turn.
                    if (IsSafeTimeLimitReached(i) && timerData.IsSafe) {
                        ShowTimer(i);
                        OnSafeTimeOver(i);

                    }

                    if (timerData.ShowPlayerTimer) {
                        UpdateTimerUI(i);
                    }
                }
            }
        }
    }
    #endregion Update

    #region Timer
    // This function sets the time limit for the local player based on the 
    // active phase and the number of cards in hand.
    public void SetTimeLimitForLocalPlayer (int playerNum) {
        _timerDataArray[playerNum].TimeLimit = GetTimeLimitForActivePhase(playerNum);
    }

    public void StartTimer (int playerNum) {
        // In an untimed phase ShouldUpdateTimer stays false, so the timer never runs.
        if (IsCurrentPhaseTimed()) {
            _timerDataArray[playerNum].CurrentElapsedTime = 0;
            _timerDataArray[playerNum].ShouldUpdateTimer = true;
        }
    }

    private void StartTimerAfterSafeTime (int playerNum) {
        // Starts a remote timer 20 seconds before its limit; for example, a limit of 88 starts at
        // 68. Only the countdown the owner made visible runs here.
        _timerDataArray[playerNum].CurrentElapsedTime = GetSafeTimeLimitForPlayer(playerNum);
        _timerDataArray[playerNum].ShouldUpdateTimer = true;
    }
    #endregion Timer

    #region Callbacks

    public void OnSetTimerHandler (int playerNum, bool isEnabled, float timeLimit) {
        EvoApi evoApi = EvoManager.Instance.EvoAPI;
        IPlayer player = evoApi.Players[playerNum];

        // The local player's own timer is driven here, so its echoed messages are ignored. A
        // disabled message means the remote turn ended.
        if (!player.IsLocalPlayer()) {
            if (isEnabled) {
                _timerDataArray[playerNum].TimeLimit = timeLimit;
                StartTimerAfterSafeTime(playerNum);
                ShowTimer(playerNum);

            } else {
                OnPlayerFinishedTurn(playerNum);
            }
        }
    }

    private void OnSafeTimeOver (int playerNum) {
        _timerDataArray[playerNum].IsSafe = false;

        EvoApi evoApi = EvoManager.Instance.EvoAPI;
        IPlayer player = evoApi.Players[playerNum];

        // Broadcasts only if a handler is subscribed.
        if (evoApi.mpOnSetTimer != null) {
            evoApi.mpOnSetTimer(player, true, _timerDataArray[playerNum].TimeLimit);
        }
    }

    private bool IsSafeTimeLimitReached (int playerNum) {
        if ((playerNum == EvoManager.Instance.LocalPlayerIndex) && 
            _timerDataArray[playerNum].CurrentElapsedTime >= GetSafeTimeLimitForPlayer(playerNum)) {
            return true;
        }

        return false;
    }

    private void OnTimeLimitReached (int playerNum) {
        EvoApi evoApi = EvoManager.Instance.EvoAPI;
        // Ending the turn first resets the timer, so the limit does not fire again on the next
        // frame.
        OnPlayerFinishedTurn(playerNum);

        IPlayer player = evoApi.Players[playerNum];
        if (player.IsLocalPlayer()) {
            EvoManager.Instance.PlaySpaceController.DragController.EndDraggingOnTimerEnd();

            // The fallback depends on the phase: trait play confirms the action, food card
            // discards the first card in hand, and feeding hands the move to the AI.
            if (evoApi.ActivePhase == Phase.TRAIT_PLAY) {
                _playSpace.UIController.OnConfirmPlayerAction(true);
            } else if (evoApi.ActivePhase == Phase.FOOD_CARD) {
                evoApi.DiscardFoodCard(player, player.CardsInHand[0]);
            } else if (evoApi.ActivePhase == Phase.FEEDING) {
                _playSpace.OnLocalPlayerTookFeedingAction(false);
                evoApi.HaveAITakeLocalPlayerAction(player);
            }
        }
    }

    private void OnPlayerFinishedTurn (int playerNum) {
        TimerData timerData = _timerDataArray[playerNum];
        // A stop is broadcast only for a shown timer, that is, one past its safe time. The reset
        // happens in every case.
        if (timerData.ShowPlayerTimer) {
            HideTimer(playerNum);

            if (playerNum == EvoManager.Instance.LocalPlayerIndex) {
                EvoApi evoApi = EvoManager.Instance.EvoAPI;
                IPlayer player = EvoManager.Instance.EvoAPI.Players[playerNum];

                if (evoApi.mpOnSetTimer != null) {
                    evoApi.mpOnSetTimer(player, false, 0);
                }
            }
        }
        timerData.ResetTimer();
    }

    public void OnLocalPlayerTookTurn () {
        int localPlayerIndex = EvoManager.Instance.LocalPlayerIndex;
        OnPlayerFinishedTurn(localPlayerIndex);
    }
    #endregion Callbacks

    #region UI

    private bool IsTraitsAndSimulPlay () {
        return EvoManager.Instance.EvoAPI.ActivePhase == Phase.TRAIT_PLAY && EvoManager.Instance.EvoAPI.SimulPlay;
    }

    private void UpdateTimerUI (int playerNum) {
        // Values are measured from the safe point. For example, with limit 88 and 75 s elapsed,
        // maxSafeDuration is 20, the elapsed value is 7 and the remaining time is 13, truncated by
        // the int cast.
        float maxSafeDuration = _timerDataArray[playerNum].TimeLimit - GetSafeTimeLimitForPlayer(playerNum);
        float timeRemaining = _timerDataArray[playerNum].TimeLimit - _timerDataArray[playerNum].CurrentElapsedTime;
        float currentElapsedTime = _timerDataArray[playerNum].CurrentElapsedTime - GetSafeTimeLimitForPlayer(playerNum);

        _playSpace.WorldSpaceUI.UpdatePlayerTimer(playerNum, currentElapsedTime, maxSafeDuration, (int)timeRemaining);
    }

    public void ShowTimer (int playerNum) {
        if (IsCurrentPhaseTimed()) {
            _timerDataArray[playerNum].ShowPlayerTimer = true;
            _playSpace.WorldSpaceUI.SetPlayerTimerEnabled(playerNum, true);
        }
    }

    public void HideTimer (int playerNum) {
        _timerDataArray[playerNum].ShowPlayerTimer = false;
        _playSpace.WorldSpaceUI.SetPlayerTimerEnabled(playerNum, false);
    }
    #endregion UI

    #region Helpers

    private bool IsTraitPlayTimed () {
        return EvoManager.Instance.EvoAPI.GetTraitPlayTimeLimitPerTurn() > 0;
    }

    private bool IsFoodCardTimed () {
        return EvoManager.Instance.EvoAPI.GetFoodCardTimeLimitPerTurn() > 0;
    }

    private bool IsFeedingTimed () {
        return EvoManager.Instance.EvoAPI.GetFeedingTimeLimitPerTurn() > 0;
    }

    /// <summary>
    /// A phase is timed when its per-turn limit is above 0.
    /// </summary>
    public bool IsCurrentPhaseTimed () {
        Phase phase = EvoManager.Instance.EvoAPI.ActivePhase;

        if ((phase == Phase.FOOD_CARD && IsFoodCardTimed()) || (phase == Phase.TRAIT_PLAY && IsTraitPlayTimed()) ||
            (phase == Phase.FEEDING && IsFeedingTimed())) {
            return true;
        }

        return false;
    }

    public bool IsCurrentPhaseSimulPlay () {
        Phase phase = EvoManager.Instance.EvoAPI.ActivePhase;

        if (phase == Phase.FOOD_CARD) {
            return true;
        }

        if (phase == Phase.TRAIT_PLAY) {
            return EvoManager.Instance.EvoAPI.SimulPlay;
        }

        if (phase == Phase.FEEDING) {
            return false;
        }

        return false;
    }

    private float GetTimeLimitForActivePhase (int playerNum) {
        EvoApi evoApi = EvoManager.Instance.EvoAPI;

        switch (evoApi.ActivePhase) {
            case Phase.FOOD_CARD:
                return evoApi.GetFoodCardTimeLimitPerTurn();
            case Phase.TRAIT_PLAY:
                const float traitCardMultiplier = 7.0f;
                // Adds 7 seconds per card in hand; for example, a base of 60 with 4 cards gives
                // 88.
                return evoApi.GetTraitPlayTimeLimitPerTurn() + (evoApi.Players[playerNum].CardsInHand.Count * traitCardMultiplier);
            case Phase.FEEDING:
                return evoApi.GetFeedingTimeLimitPerTurn();
            default:
                return 0;
        }
    }

    private float GetSafeTimeLimitForPlayer (int playerNum) {
        // With a limit under 20 this is negative, so a local timer counts as past its safe time on
        // its first update.
        return _timerDataArray[playerNum].TimeLimit - TimerData.TIME_OFFSET;
    }
    #endregion Helpers
}

#region DataClass

public class TimerData {
    public float TimeLimit;
    public float CurrentElapsedTime;
    public bool ShowPlayerTimer;
    public bool ShouldUpdateTimer;
    public bool IsSafe;

    /// <summary>
    /// Length of the visible final countdown that precedes the limit.
    /// </summary>
    public const float TIME_OFFSET = 20;
    public const float TRAIT_CARD_MULTIPLIER = 7.0f;

    public TimerData () {
        TimeLimit = 0;
        CurrentElapsedTime = 0;
        ShowPlayerTimer = false;
        ShouldUpdateTimer = false;
        IsSafe = true;
    }

    /// <summary>
    /// Restores the constructor state, including IsSafe, so the next turn can broadcast again.
    /// </summary>
    public void ResetTimer () {
        TimeLimit = 0;
        CurrentElapsedTime = 0;
        ShowPlayerTimer = false;
        ShouldUpdateTimer = false;
        IsSafe = true;
    }
}
#endregion DataClass
