/*
 * Maps each AnimationTrigger to its AnimationObject by a linear scan of the serialized list: the
 * first entry with a matching trigger wins, and an unknown trigger logs an error and returns null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Animations
{
    public class AnimationDatabase : ScriptableObject
    {
        public List<AnimationObject> Animations = new List<AnimationObject>();

        public AnimationObject GetAnimationObject(AnimationTrigger trigger)
        {
            for (int i = 0; i < Animations.Count; i++)
            {
                if (Animations[i].Trigger == trigger)
                {
                    return Animations[i];
                }
            }

            Debug.LogError("No animation for trigger " + trigger);
            return null;
        }
    }
}
