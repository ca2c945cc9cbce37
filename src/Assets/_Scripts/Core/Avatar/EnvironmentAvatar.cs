/*
 * Base state machine for an Animator-driven scene avatar. Hide, Reveal and Animate each switch
 * CurrentState and play the matching animation state, and subclasses override ShouldReveal and
 * OnComplete to choose what follows an action.
 */
using UnityEngine;

public class EnvironmentAvatar : MonoBehaviour
{
    // Animation states
    public string HiddenState;
    public string RevealState;
    public string ActionState;

    public Animator AvatarAnimator;

    public EnvironmentAvatarState CurrentState { get; set; }

    public void Hide()
    {
        // Avoids repeatedly calling Hide from some edge cases at gameplay start
        if (CurrentState != EnvironmentAvatarState.Hidden)
        {
            CurrentState = EnvironmentAvatarState.Hidden;
            AvatarAnimator.Play(HiddenState);
        }
    }

    public virtual void Reveal()
    {
        if (CurrentState != EnvironmentAvatarState.Revealed)
        {
            CurrentState = EnvironmentAvatarState.Revealed;
            AvatarAnimator.Play(RevealState);
        }
    }

    public virtual void Animate()
    {
        // Animate only acts from Revealed, so a hidden avatar must be revealed first; the guard
        // also stops a repeated call from restarting the action.
        if (CurrentState == EnvironmentAvatarState.Revealed)
        {
            CurrentState = EnvironmentAvatarState.Acting;
            AvatarAnimator.Play(ActionState);
        }
    }

    public virtual bool ShouldReveal
    {
        get { return false; }
    }

    public virtual void OnComplete()
    {
    }
}
