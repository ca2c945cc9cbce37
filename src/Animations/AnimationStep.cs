using System;
using DG.Tweening;

namespace Animations
{
    /// <summary>
    /// One step of an AnimationObject: a tween, a Mecanim state, a preset animation, or nothing (callbacks only).
    /// </summary>
    [Serializable]
    public class AnimationStep
    {
        public bool HasTween;
        public AnimationTweenType TweenType;
        public float Duration;
        public float Delay;
        public Ease Easing;

        public bool HasMecanimAnimation;
        public string InitialStateName;
        public bool DoesMechanimRequireTrigger;

        public bool IsPresetAnimation;
        public PresetAnimationType PresetAnimationType;

        public bool UseForLocalPlayer = true;
        public bool UseForProxyPlayer = true;
    }
}
