using UnityEngine;

/// <summary>
/// Base of every object the AnimationQueue plays animations on. The queue resets the handler when a step
/// starts and waits until OnComplete has been called (by a tween callback or a Mecanim animation event).
/// </summary>
public class AnimationEventHandler : MonoBehaviour
{
    public Animator ObjectAnimator;

    public bool IsComplete { get; private set; }

    public void ResetHandler()
    {
        IsComplete = false;
    }

    public virtual void OnComplete()
    {
        IsComplete = true;
    }
}
