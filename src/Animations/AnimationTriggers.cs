/*
 * Names the animation triggers; the first block numbers itself implicitly from 0 to 29, and the
 * rest carry explicit values from 31 to 44.
 */
using Core;

namespace Animations
{
    public enum AnimationTrigger
    {
        #region shared animations

        RemoveCardFromPlayer,
        RevealBodySizeModifier,
        AddBodySize,
        RemoveBodySize,
        AddPopulation,
        RemovePopulation,
        AddTrait,
        RemoveTrait,
        NewSpecies,
        ExtinctSpecies,
        RevealCarnivore,
        HighlightObjectsAndAdjustLighting,
        SetSpotlight,
        StarvationEvent,
        SetFoodOnPlayerSpecies,
        RemoveFoodFromWH,
        IntroduceNameplate,
        FeedFatTissue,
        MoveDinoMeeple,
        PhaseStarting,
        PhaseEnding,
        FoodTotalRevealed,
        TraitPulse,
        HornsExtinction,
        GameEndTraitCount,
        ReturnPlayerCardsToPlayer,
        PanCamera,
        CameraZoomOut,
        GameEndPopulationCount,
        /// <summary>
        /// This member is 29; a member added right after it takes 30, and a second one takes 31,
        /// the same value as FoodCardDiscard.
        /// </summary>
        IntroduceSlidingNameplate,
        
        #endregion
        
        #region food-card-animation
        
        /// <summary>
        /// From here on the values are explicit: 30 and 32 to 35 stay unused, and NameplateOn and
        /// NameplateOff fill 38 and 39 between the food-card values.
        /// </summary>
        FoodCardDiscard = 31,
        FoodCardsTuckIn = 36,
        FoodCardsReveal = 37,
        DealCards = 40,
        ClearFoodRoundEnd = 41,
        FoodToBag = 42,
        Feeding = 43,
        
        #endregion

        NameplateOn = 38,
        NameplateOff = 39,
        
        #region dummy-animations
        
        EmptyAnimationWithBeforeCallback = 44
        
        #endregion
    }
}
