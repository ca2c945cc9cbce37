/*
 * Holds turn-timer state: elapsed time, limit, and flags for ticking, display, safe table colour
 * and waiting on the local player.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using Evo;
using Evo.UI;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TimerData
{
    public float CurrentElapsedTime; // turn elapsed time

    public float TimeLimit; // MAX time limit

    public bool ShouldUpdateTimer;

    public bool ShowPlayerTimer;

    public bool IsSafe; // table color: false - red

    public bool IsWaitingForLocalPlayerEndTurn;

    public TimerData()
    {
        CurrentElapsedTime = 0;

        ShouldUpdateTimer = false;

        ShowPlayerTimer = false;

        IsSafe = true;
        IsWaitingForLocalPlayerEndTurn = false;
    }

    /// <summary>
    /// Clears elapsed time, stops ticking and restores the safe state; TimeLimit and the other two
    /// flags keep their values.
    /// </summary>
    public void ResetTimer()
    {
        CurrentElapsedTime = 0;
        ShouldUpdateTimer = false;
        IsSafe = true;
    }
}
