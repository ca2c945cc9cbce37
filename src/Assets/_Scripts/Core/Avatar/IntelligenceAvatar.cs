/*
 * Avatar that queues requested animations and plays one each time an animation completes.
 * OnComplete dequeues the next action or, with the queue empty, picks a weighted random idle, and
 * a dequeued walk-off marks the avatar hidden.
 */
using DarkTonic.MasterAudio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class IntelligenceAvatar : EnvironmentAvatar
{
    public string IdleState1;
    public string IdleState2;
    public string IdleState3;
    public string WalkOffState;

    public float[] IdleAnimationsProbability;

    public bool HasJumpedOnFirstFeedingTurnAfterIntelligencePlay = false;

    // Audio Categories
    const string SFX_WALK_ON = "Monkey Appear";
    const string SFX_WALK_OFF = "Monkey Disappear";
    const string SFX_FLIP = "Monkey Flip";

    /// <summary>
    /// Filled by Animate and drained one entry per OnComplete.
    /// </summary>
    public Queue<string> _nextActionQueue = new Queue<string>();

    public void OnWalkOn()
    {
        MasterAudio.PlaySoundAndForget(SFX_WALK_ON);
    }

    public void OnWalkOff()
    {
        MasterAudio.PlaySoundAndForget(SFX_WALK_OFF);
    }

    public void OnFlip()
    {
        MasterAudio.PlaySoundAndForget(SFX_FLIP);
    }

    public override void OnComplete()
    {
        if (!IsHidden())
        {
            if (_nextActionQueue.Count > 0)
            {
                var action = _nextActionQueue.Dequeue();
                AvatarAnimator.Play(action);
                // The flag stays true until a walk-off is dequeued.
                if (action == ActionState && !HasJumpedOnFirstFeedingTurnAfterIntelligencePlay)
                    HasJumpedOnFirstFeedingTurnAfterIntelligencePlay = true;

                if(action == WalkOffState)
                {
                    HasJumpedOnFirstFeedingTurnAfterIntelligencePlay = false;
                    // Hidden is set as the walk-off starts, so later completions and Animate calls
                    // are ignored until something reveals the avatar again.
                    CurrentState = EnvironmentAvatarState.Hidden;
                }
            }
            else
                PlayRandomIdle();
        }
    }

    public void Animate(string animationToPlay)
    {
        // While hidden, requests are dropped, not queued.
        if (!IsHidden())
        {
            CurrentState = EnvironmentAvatarState.Acting;
            _nextActionQueue.Enqueue(animationToPlay);
        }
    }

    public void PlayRandomIdle()
    {
        string idleAction = GetRandomIdleState();
        AvatarAnimator.Play(idleAction);
    }

    string GetRandomIdleState()
    {
        float change = Random.Range(0.0f, 1.0f);
        // Example with IdleAnimationsProbability[1]=0.3 and [2]=0.2: a roll above 0.8 picks idle
        // 3, a roll above 0.7 picks idle 2, and anything else picks idle 1, giving shares of 20%,
        // 10% and 70%.
        if (change > 1 - IdleAnimationsProbability[2]) //Third idle state occurrence
            return IdleState3;
        if (change > 1 - IdleAnimationsProbability[1]) //Second idle state occurrence
            return IdleState2;
        return IdleState1; //First idle state occurrence
    }

    public bool IsHidden()
    {
        return CurrentState == EnvironmentAvatarState.Hidden;
    }
}
