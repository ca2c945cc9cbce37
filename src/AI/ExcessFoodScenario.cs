/*
 * Ranks excess-food levels from VeryHigh down to Low, with Invalid as the trailing value.
 */
using Core;
using Core.API;
using UnityEngine;

namespace AI
{
    public enum ExcessFoodScenario
    {
        VeryHigh,
        High,
        Mid,
        Low,
        Invalid
    }
}
