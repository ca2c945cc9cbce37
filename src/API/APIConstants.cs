/*
 * Shared game vocabulary: numeric limits, timer values, trait-name strings, and enums for cards,
 * feeding, food, phases, players and AI settings. Several enums declare aliases, where a second
 * name is set equal to an earlier member. The member after an alias keeps counting from the
 * alias's value, so aliases open no gaps in the numbering. Aliased names compare equal.
 */
using UnityEngine;

namespace Core.API
{
    public static class APIConstants
    {
        public const int MAX_TRAITS = 3;
        public const int MAX_PLAYERS = 4;
        /// <summary>
        /// Species count per player ranges from 1 to 5 inclusive.
        /// </summary>
        public const int MIN_SPECIES_ON_PLAYER = 1;
        public const int MAX_SPECIES_ON_PLAYER = 5;
        public const int MIN_CARDS_TO_DEAL = 3;

        /// <summary>
        /// Per-card amount; for three cards it totals 21.
        /// </summary>
        public const float TRAIT_PLAY_MULTIPLAYER_TIMER_PER_CARD = 7f;
        /// <summary>
        /// The int literal 20 converts implicitly to this float constant.
        /// </summary>
        public const float TIME_LEFT_WHEN_UI_TIMER_SHOWS_UP = 20;
        
        /// <summary>
        /// Each trait string below is spelled exactly like its CardType member, so
        /// CardType.CoOperation.ToString() gives "CoOperation", the same as TRAIT_COOPERATION;
        /// renaming one side without the other breaks that match.
        /// </summary>
        public const string PROPERTY_POPULATION = "Population";
        public const string TRAIT_AMBUSH = "Ambush";
        public const string TRAIT_BURROWING = "Burrowing";
        public const string TRAIT_CARNIVORE = "Carnivore";
        public const string TRAIT_CLIMBING = "Climbing";
        public const string TRAIT_COOPERATION = "CoOperation";
        public const string TRAIT_DEFENSIVE_HERDING = "DefensiveHerding";
        public const string TRAIT_FAT_TISSUE = "FatTissue";
        public const string TRAIT_FERTILE = "Fertile";
        public const string TRAIT_FORAGING = "Foraging";
        public const string TRAIT_HARD_SHELL = "HardShell";
        public const string TRAIT_HORNS = "Horns";
        public const string TRAIT_INSECTIVORE = "Insectivore";
        public const string TRAIT_INTELLIGENCE = "Intelligence";
        public const string TRAIT_LONG_NECK = "LongNeck";
        public const string TRAIT_PACK_HUNTING = "PackHunting";
        public const string TRAIT_SCAVENGER = "Scavenger";
        public const string TRAIT_SYMBIOSIS = "Symbiosis";
        public const string TRAIT_TIMID = "Timid";
        public const string TRAIT_TRAMPLING = "Trampling";
        public const string TRAIT_WARNING_CALL = "WarningCall";
        public const string TRAIT_HIDDEN = "Hidden";
    }

    /// <summary>
    /// Empty is 0 and Null aliases it, so Ambush takes 1 and Hidden 21; Enum.Parse of "Null" gives
    /// the same value as Empty.
    /// </summary>
    public enum CardType
    {
        Empty,
        Null = Empty,
        Ambush,
        Burrowing,
        Carnivore,
        Climbing,
        CoOperation,
        DefensiveHerding,
        FatTissue,
        Fertile,
        Foraging,
        HardShell,
        Horns,
        Insectivore,
        Intelligence,
        LongNeck,
        PackHunting,
        Scavenger,
        Symbiosis,
        Timid,
        Trampling,
        WarningCall,
        Hidden
    }

    public enum ExtinctionType
    {
        Starvation,
        Horns,
        Carnivore,
        Undo
    }

    public enum FeedingTriggerType
    {
        WateringHole,
        Carnivore,
        /// <summary>
        /// Attack aliases Carnivore, both 1, so FeedingPhaseScript follows at 2.
        /// </summary>
        Attack = Carnivore,
        FeedingPhaseScript,
        Scavenger,
        Intelligence,
        Insectivore,
    }

    public enum FeedingType
    {
        WateringHole,
        /// <summary>
        /// Normal aliases WateringHole at 0; Carnivore follows at 1.
        /// </summary>
        Normal = WateringHole,
        Carnivore,
        LongNeck,
        CoOperation,
        Scavenger,
        Intelligence,
        Foraging,
        FatTissue,
        Setup,
        Insectivore,
        Trampling,
    }

    public enum FoodSourceType
    {
        FB,
        WH,
        FatTissue
    }

    public enum FoodType
    {
        meatfood,
        /// <summary>
        /// meatfood is 0 and meat, Meat and CARNIVORE all share it; plantfood continues at 1, with
        /// Plant and HERBIVORE as its aliases.
        /// </summary>
        meat = meatfood,
        Meat = meatfood,
        CARNIVORE = meatfood,
        plantfood,
        Plant = plantfood,
        HERBIVORE = plantfood
    }
    
    public enum WinCondition
    {
        Standard,
        Miser,
        MeatLover,
        Vegetarian,
        NoAttack,
        SelfSufficient,
        Fertile
    }

    public enum TraitPlayOptions
    {
        AddPopulation,
        AddBodysize,
        AddSpecies,
        AddTrait,
        RemoveTrait,
        ReplaceTrait,
        None
    }

    public enum SpeciesPosition
    {
        Left,
        Right
    }
    
    public enum SpeciesStatChangeType
    {
        Undo,
        /// <summary>
        /// none aliases Undo, so both are 0 and Setup is 1.
        /// </summary>
        none = Undo,
        Setup,
        InitialStat,
        Starvation,
        CarnivoreAttack,
        DiscardCard,
        Fertile,
        Horns,
        Extinction
    }
    
    public enum PlayerType
    {
        LocalPlayer,
        /// <summary>
        /// Human and Local alias LocalPlayer at 0; ProxyPlayer is 1 and AI is 2.
        /// </summary>
        Human = LocalPlayer,
        Local = LocalPlayer,
        ProxyPlayer,
        AI
    }

    public enum AIPersonality
    {
        Easy,
        Balanced,
        Carnivore,
        Defender,
        Glutton,
        Proliferator,
        Scavenger,
        Hard,
        Sequence
    }

    public enum AIDifficulty
    {
        /// <summary>
        /// Beginner through Expert run from 0 to 3 in order, so ordered comparisons follow
        /// difficulty.
        /// </summary>
        Beginner,
        Intermediate,
        Advanced,
        Expert
    }

    public enum Phase
    {
        GAME_SETUP,
        /// <summary>
        /// NotStarted aliases GAME_SETUP at 0; Evolution aliases TRAIT_PLAY at 4 and Feeding
        /// aliases FEEDING at 5, so GAME_END is 7 and the values rise in phase order.
        /// </summary>
        NotStarted = GAME_SETUP,
        GAME_START,
        ROUND_START,
        FOOD_CARD,
        TRAIT_PLAY,
        Evolution = TRAIT_PLAY,
        FEEDING,
        Feeding = FEEDING,
        ROUND_END,
        GAME_END
    }
}
