using System.Collections.Generic;
using UnityEngine;

namespace Animations
{
    /// <summary>
    /// One queued step of an animation, with the objects it plays on. Pooled by the AnimationQueue.
    /// </summary>
    public class AnimationInstance
    {
        public AnimationStep Step;
        public List<GameObject> AffectedElements = new List<GameObject>();
        public Vector3 Destination;
        public Quaternion TargetQuaternion;
        public float SpeedMultiplier;
        public BeforeAnimationInitialization BeforeInitialization;
        public OnAnimationComplete OnComplete;

        public void ResetInstance()
        {
            Step = null;
            AffectedElements = new List<GameObject>();
            Destination = Vector3.zero;
            TargetQuaternion = Quaternion.identity;
            SpeedMultiplier = 1f;
            BeforeInitialization = null;
            OnComplete = null;
        }
    }
}
