/*
 * Names the preset animation kinds, numbered implicitly from 0 to 30 in declaration order, so
 * inserting a member renumbers every one that follows.
 */
using DG.Tweening;

namespace Animations
{
    public enum PresetAnimationType
    {
        FoodCardTuckIn,
        FoodCardReveal,
        /// <summary>
        /// NameplateOn is 2 here but 38 in AnimationTrigger; names the two enums share do not share
        /// numbers, so a value cast between them lands on a different name.
        /// </summary>
        NameplateOn,
        NameplateOff,
        BadgeFeeding,
        DealCards,
        FatTissueTransfer,
        ClearFoodRoundEnd,
        FoodToBag,
        Feeding,
        TraitPulse,
        MoveDinoMeeple,
        ChangeBodySize,
        ChangePopulation,
        Extinction,
        FoodPipsRevealed,
        AddTrait,
        RemoveTrait,
        RevealCarnivore,
        HighlightObjectsAndAdjustLighting,
        SetSpotlight,
        NewSpecies,
        StarvationEvent,
        PanCamera,
        CameraZoomOut,
        GameEndTraitCount,
        GameEndPopulationCount,
        PhaseStarting,
        RevealBodySizeModifier,
        IntroduceNameplate,
        IntroduceSlidingNameplate,
    
    }
}
