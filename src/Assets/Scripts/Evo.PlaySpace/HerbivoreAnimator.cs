/*
 * Adds nothing to the base class, so it uses the base feeding animation unchanged.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using Core.API;

namespace Evo.PlaySpace
{
    public class HerbivoreAnimator : SpeciesFeedingBaseAnimator
    {
    }
}
