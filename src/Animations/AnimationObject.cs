using System;
using System.Collections.Generic;

namespace Animations
{
    /// <summary>
    /// The steps played, in order, for one AnimationTrigger.
    /// </summary>
    [Serializable]
    public class AnimationObject
    {
        public AnimationTrigger Trigger;
        public float SpeedMultiplier = 1f;
        public List<AnimationStep> AnimationSteps = new List<AnimationStep>();
    }
}
