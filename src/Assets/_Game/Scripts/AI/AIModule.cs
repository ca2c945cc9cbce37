/*
 * Scores an AI player's decisions in a card game: which card to give as food, where to place a
 * trait, body size or population, whether to start a new species, and which species to feed or
 * attack. It combines tunable weights with per-trait module callbacks. Each tuning value is read
 * through a getter that adds an optional base module's value, and InitalizeAI clones one module
 * per trait type, keyed by card type. In each phase one of the three ScorePlayerFor* methods must
 * run first; it recycles pooled scoresheets, estimates food and fills the player and per-species
 * sheets that the matching ScoreCard* methods then read. Many private collections are reused
 * scratch space, valid only until the next call that refills them.
 */
using Core.API;
using System.Collections.Generic;
using UnityEngine;
using Evo;

namespace AI
{
    /// <summary>
    /// Asset that holds the tuning numbers for one AI profile. IsIntermediate gates most of the
    /// heuristic branches, IsExpert is read only when estimating opponents' food, and IsAdvanced is
    /// read only in the new-species check.
    /// </summary>
    public class AIModule : ScriptableObject
    {
        /// <summary>
        /// Loads the asset from a Resources path and returns a clone, so runtime fields such as
        /// AIPlayer and the scoresheet pools are set on the copy rather than on the shared asset. A
        /// path that loads nothing leaves Instantiate without an object to copy, so it fails.
        /// </summary>
        public static AIModule InstantiateModule(string path)
        {
            return Instantiate(Resources.Load<AIModule>(path));
        }

        /// <summary>
        /// Difficulty flags, read directly rather than through a base module, so a derived module
        /// must set its own.
        /// </summary>
        public bool IsAdvanced;
        public bool IsExpert;
        public bool IsIntermediate;

        /// <summary>
        /// Weights that ScoreTrait and ScoreTraitDiscard multiply against the attack, defense,
        /// intake and population scores returned by a trait module before summing them.
        /// </summary>
        public float AttackWeight;
        public float DefenseWeight;
        public float DiscardWeight;
        public float IntakeWeight;
        public float PopulationWeight;

        /// <summary>
        /// Tuning fields in the groups below are not read directly by the scoring code; each is
        /// read through the matching *Property getter further down, which folds in BaseAIModule.
        /// </summary>
        public float AttackHuman;
        public float AttackHungrySpecies;
        public float AttackIntake;
        public float AttackLeader;
        public float AttackOwnSpecies;

        public float AverageIntakeIncrease;

        public float BodySizeBase;
        public float BodySizeDiff;
        public float BodySizePopulationDiff;
        public float BodySizeCarnivoreRiskThreshold;
        public float BodySizeForDefense;
        public float BodySizeThreshold;
        public float BodySizeThresholdWeight;

        public float CarnivoreRiskBodySize;
        public float CarnivoreRiskTraitsMultipleFaceDown;
        public float CarnivoreRiskTraitsSingleFaceDown;
        public float CarnivoreRiskPopulation;
        public float CarnivoreRiskWateringHoleEmpty;
        public float CarnivoreRiskWateringHoleFull;

        public float DefenseThreshold;
        public float DefenseThresholdExistingCarnivores;
        public float DefenseLackAttack;
        public float DefenseLackDefense;
        public float DefenseLackIntake;
        public float DefenseLackPopulation;

        public float ExcessFoodThresholdVeryHigh;
        public float ExcessFoodThresholdHigh;
        public float ExcessFoodThresholdMid;

        /// <summary>
        /// Integer adders: the first three become the extra feeding-turn estimate, and the last two
        /// are added to new-species and population scores when one or more extra turns are
        /// expected.
        /// </summary>
        public int ExtraFeedingTurnsVeryHighExcessFood;
        public int ExtraFeedingTurnsHighExcessFood;
        public int ExtraFeedingTurnsMidExcessFood;
        public int ExtraTwoFeedingTurnsSpecies;
        public int ExtraOneFeedingTurnSpecies;

        public float PopAdderExcessFoodVeryHigh;
        public float PopAdderExcessFoodHigh;
        public float PopAdderExcessFoodMid;
        public float PopAdderExcessFoodLow;

        public float FeedingAttackLeaderProbability;
        public float FeedingIntake;
        public float FeedingStarvation;
        public float FeedingStarvationDefendedFirst;
        public float FeedingStarvationBodySizeFirst;
        public float FeedingExcessFoodVulnerableFirst;
        public float FeedingNoExcessFoodLowMaxIntakeFeedEachSpeciesOnce;
        public float FeedingNoExcessFoodLowMaxIntakeFeedEachSpeciesOnceDefendedFirst;
        public float FeedingNoExcessFoodLowMaxIntakeFeedEachSpeciesOnceStarvingFirst;

        public float FoodCardStartingPlayer;
        public float FoodCardLastPlayer;
        public float FoodCardPopulation;
        public float FoodCardRemainingFood;
        public float FoodScorePotentialPopPerCard;
        public float FoodScoreThresholdHigh;
        public float FoodScoreThresholdLow;

        public float HighFoodThreshold;

        public float MatchHighestRiskSpeciesBSRiskScoreThreshold;

        public float PopulationBase;
        public float PopulationDefense;
        public float PopulationExisting;
        public float PopulationIntake;
        public float PopulationIntakeMinimum;
        public float PopulationIntakeThreshold;
        public float PopulationIntakeWateringHoleBypass;
        public float PopulationMinimumDefense;
        public float PopulationCarnivoreRiskThreshold;
        public float PopulationStartingPlayer;

        public float ProbabilityAfterTwo;
        public float ProbabilityAfterThree;
        public float ProbabilityFaceDownOne;
        public float ProbabilityFaceDownTwo;

        public int SpeciesCountMin;
        public int SpeciesCountMax;
        public float SpeciesNewCarnivoreSize;
        public float SpeciesNewIntakeThreshold;
        public float SpeciesNewLastPlayer;
        public float SpeciesNewPotentialDefense;
        public float SpeciesNewPotentialDefenseThreshold;
        public float SpeciesNewRiskThreshold;
        public float SpeciesNewRiskWeight;
        public float SpeciesNewSecondSpecies;
        public float SpeciesNewThirdSpecies;
        public float SpeciesNewFourthSpecies;
        public float SpeciesNewTraitsFull;

        public float SecondFoodSourcePenalty;

        public float TraitPlayThreshold;

        // Modules
        public AmbushAIModule AmbushModule;
        /// <summary>
        /// Module templates assigned on the asset. InitalizeAI clones each one, so a template left
        /// unassigned makes initialization fail at that step.
        /// </summary>
        public BurrowingAIModule BurrowingModule;
        public CarnivoreAIModule CarnivoreModule;
        public ClimbingAIModule ClimbingModule;
        public CooperationAIModule CooperationModule;
        public DefensiveHerdingAIModule DefensiveHerdingModule;
        public FatTissueAIModule FatTissueModule;
        public FertileAIModule FertileModule;
        public ForagingAIModule ForagingModule;
        public HardShellAIModule HardShellModule;
        public HornsAIModule HornsModule;
        public IntelligenceAIModule IntelligenceModule;
        public LongNeckAIModule LongNeckModule;
        public PackHuntingAIModule PackHuntingModule;
        public ScavengerAIModule ScavengerModule;
        public SymbiosisAIModule SymbiosisModule;
        public WarningCallAIModule WarningCallModule;

        // runtime variables
        public IPlayer AIPlayer { get; set; }

        /// <summary>
        /// Species count the AI aims for, drawn once in InitalizeAI. ScoreTraitNewSpecies squares
        /// the gap between it and the current count, so the pull toward a new species fades as the
        /// target nears.
        /// </summary>
        private int _targetMaxSpecies;

        /// <summary>
        /// Optional parent profile. When set, every *Property returns the parent's value plus this
        /// asset's value, so this asset's fields act as offsets rather than replacements.
        /// </summary>
        public AIModule BaseAIModule;

        /// <summary>
        /// Scoresheets for the current pass. Card sheets sit in a list; species sheets sit in a
        /// dictionary for lookup and in a list so ResetScoresheets can return them to the pool.
        /// </summary>
        private AIPlayerScoresheet _playerScoresheet;
        private List<AICardScoresheet> _cardScoresheets;
        private Dictionary<ISpecies, AISpeciesScoresheet> _speciesScoresheets;

        private List<AISpeciesScoresheet> _speciesSheetList;
        /// <summary>
        /// Pools of reusable scoresheets. They start with the fixed sizes below and grow when a
        /// pass needs more, because sheets handed out are returned rather than discarded.
        /// </summary>
        private Queue<AISpeciesScoresheet> _speciesSheetPool;
        private Queue<AICardScoresheet> _cardSheetPool;

        /// <summary>
        /// When the watering hole holds fewer than this much food, the food-card estimates add the
        /// no-food-source score for herbivores lacking LongNeck, Carnivore, Scavenger or
        /// Intelligence.
        /// </summary>
        private const int HERBIVORE_FOOD_SOURCE_REQUIRED_THRESHOLD = 4;

        /// <summary>
        /// Sentinel for "not playable". Scores at or below it are treated as invalid, and every
        /// later comparison tests for a value greater than it before using the score.
        /// </summary>
        public const float MINIMUM_SCORE = -9999.0f;
        /// <summary>
        /// Upper anchor for the intermediate food-card formulas in ScoreFoodCards; each result
        /// there is this value minus a penalty.
        /// </summary>
        public const float MAXIMUM_SCORE = 10f;

        /// <summary>
        /// Example: with a base AttackWeight of 1.5 and this asset's AttackWeight of 0.5 the getter
        /// returns 2.0; without a base module it returns 0.5.
        /// </summary>
        public float AttackWeightProperty { get { return BaseAIModule == null ? AttackWeight : BaseAIModule.AttackWeight + AttackWeight; } }
        public float DefenseWeightProperty { get { return BaseAIModule == null ? DefenseWeight : BaseAIModule.DefenseWeight + DefenseWeight; } }
        public float DiscardWeightProperty { get { return BaseAIModule == null ? DiscardWeight : BaseAIModule.DiscardWeight + DiscardWeight; } }
        public float IntakeWeightProperty { get { return BaseAIModule == null ? IntakeWeight : BaseAIModule.IntakeWeight + IntakeWeight; } }
        public float PopulationWeightProperty { get { return BaseAIModule == null ? PopulationWeight : BaseAIModule.PopulationWeight + PopulationWeight; } }
        public float AttackHungrySpeciesProperty { get { return BaseAIModule == null ? AttackHungrySpecies : BaseAIModule.AttackHungrySpecies + AttackHungrySpecies; } }
        public float AttackIntakeProperty { get { return BaseAIModule == null ? AttackIntake : BaseAIModule.AttackIntake + AttackIntake; } }
        public float AttackLeaderProperty { get { return BaseAIModule == null ? AttackLeader : BaseAIModule.AttackLeader + AttackLeader; } }
        public float AttackOwnSpeciesProperty { get { return BaseAIModule == null ? AttackOwnSpecies : BaseAIModule.AttackOwnSpecies + AttackOwnSpecies; } }
        public float AverageIntakeIncreaseProperty { get { return BaseAIModule == null ? AverageIntakeIncrease : BaseAIModule.AverageIntakeIncrease + AverageIntakeIncrease; } }
        public float BodySizeBaseProperty { get { return BaseAIModule == null ? BodySizeBase : BaseAIModule.BodySizeBase + BodySizeBase; } }
        public float BodySizeDiffProperty { get { return BaseAIModule == null ? BodySizeDiff : BaseAIModule.BodySizeDiff + BodySizeDiff; } }
        public float BodySizePopulationDiffProperty { get { return BaseAIModule == null ? BodySizePopulationDiff : BaseAIModule.BodySizePopulationDiff + BodySizePopulationDiff; } }
        public float BodySizeCarnivoreRiskThresholdProperty { get { return BaseAIModule == null ? BodySizeCarnivoreRiskThreshold : BaseAIModule.BodySizeCarnivoreRiskThreshold + BodySizeCarnivoreRiskThreshold; } }
        public float BodySizeForDefenseProperty { get { return BaseAIModule == null ? BodySizeForDefense : BaseAIModule.BodySizeForDefense + BodySizeForDefense; } }
        public float BodySizeThresholdProperty { get { return BaseAIModule == null ? BodySizeThreshold : BaseAIModule.BodySizeThreshold + BodySizeThreshold; } }
        public float BodySizeThresholdWeightProperty { get { return BaseAIModule == null ? BodySizeThresholdWeight : BaseAIModule.BodySizeThresholdWeight + BodySizeThresholdWeight; } }
        public float CarnivoreRiskBodySizeProperty { get { return BaseAIModule == null ? CarnivoreRiskBodySize : BaseAIModule.CarnivoreRiskBodySize + CarnivoreRiskBodySize; } }
        public float CarnivoreRiskTraitsMultipleFaceDownProperty { get { return BaseAIModule == null ? CarnivoreRiskTraitsMultipleFaceDown : BaseAIModule.CarnivoreRiskTraitsMultipleFaceDown + CarnivoreRiskTraitsMultipleFaceDown; } }
        public float CarnivoreRiskTraitsSingleFaceDownProperty { get { return BaseAIModule == null ? CarnivoreRiskTraitsSingleFaceDown : BaseAIModule.CarnivoreRiskTraitsSingleFaceDown + CarnivoreRiskTraitsSingleFaceDown; } }
        public float CarnivoreRiskPopulationProperty { get { return BaseAIModule == null ? CarnivoreRiskPopulation : BaseAIModule.CarnivoreRiskPopulation + CarnivoreRiskPopulation; } }
        public float CarnivoreRiskWateringHoleEmptyProperty { get { return BaseAIModule == null ? CarnivoreRiskWateringHoleEmpty : BaseAIModule.CarnivoreRiskWateringHoleEmpty + CarnivoreRiskWateringHoleEmpty; } }
        public float CarnivoreRiskWateringHoleFullProperty { get { return BaseAIModule == null ? CarnivoreRiskWateringHoleFull : BaseAIModule.CarnivoreRiskWateringHoleFull + CarnivoreRiskWateringHoleFull; } }
        /// <summary>
        /// Unlike the other getters, this one queries the game on every read. It adds the
        /// existing-carnivore adder when any other player has a species with a face-up Carnivore
        /// trait, so its result can change between reads within one pass.
        /// </summary>
        public float DefenseThresholdProperty
        {
            get
            {
                // The list is shared scratch space, so it is emptied before the query refills it.
                _existingCarnivoresForThreshold.Clear();
                float defenseThreshold = BaseAIModule == null ? DefenseThreshold : BaseAIModule.DefenseThreshold + DefenseThreshold;
                EvoManager.Instance.EvoAPI.GetOtherPlayerSpeciesWithFaceUpTrait("Carnivore", AIPlayer, _existingCarnivoresForThreshold);
                // Example: a base threshold of 1, an own offset of 2 and an existing-carnivore
                // adder of 1.5 give 4.5 when an opponent shows a Carnivore, and 3 otherwise.
                defenseThreshold += _existingCarnivoresForThreshold.Count > 0 ? DefenseThresholdExistingCarnivoresProperty : 0;
                return defenseThreshold;
            }
        }
        public float DefenseThresholdExistingCarnivoresProperty { get { return BaseAIModule == null ? DefenseThresholdExistingCarnivores : BaseAIModule.DefenseThresholdExistingCarnivores + DefenseThresholdExistingCarnivores; } }
        public float DefenseLackAttackProperty { get { return BaseAIModule == null ? DefenseLackAttack : BaseAIModule.DefenseLackAttack + DefenseLackAttack; } }
        public float DefenseLackDefenseProperty { get { return BaseAIModule == null ? DefenseLackDefense : BaseAIModule.DefenseLackDefense + DefenseLackDefense; } }
        public float DefenseLackIntakeProperty { get { return BaseAIModule == null ? DefenseLackIntake : BaseAIModule.DefenseLackIntake + DefenseLackIntake; } }
        public float DefenseLackPopulationProperty { get { return BaseAIModule == null ? DefenseLackPopulation : BaseAIModule.DefenseLackPopulation + DefenseLackPopulation; } }
        public float ExcessFoodThresholdVeryHighProperty { get { return BaseAIModule == null ? ExcessFoodThresholdVeryHigh : BaseAIModule.ExcessFoodThresholdVeryHigh + ExcessFoodThresholdVeryHigh; } }
        public float ExcessFoodThresholdHighProperty { get { return BaseAIModule == null ? ExcessFoodThresholdHigh : BaseAIModule.ExcessFoodThresholdHigh + ExcessFoodThresholdHigh; } }
        public float ExcessFoodThresholdMidProperty { get { return BaseAIModule == null ? ExcessFoodThresholdMid : BaseAIModule.ExcessFoodThresholdMid + ExcessFoodThresholdMid; } }
        /// <summary>
        /// These int getters add integer fields, so their results stay whole numbers even when they
        /// are later added to float scores.
        /// </summary>
        public int ExtraFeedingTurnsVeryHighExcessFoodProperty { get { return BaseAIModule == null ? ExtraFeedingTurnsVeryHighExcessFood : BaseAIModule.ExtraFeedingTurnsVeryHighExcessFood + ExtraFeedingTurnsVeryHighExcessFood; } }
        public int ExtraFeedingTurnsHighExcessFoodProperty { get { return BaseAIModule == null ? ExtraFeedingTurnsHighExcessFood : BaseAIModule.ExtraFeedingTurnsHighExcessFood + ExtraFeedingTurnsHighExcessFood; } }
        public int ExtraFeedingTurnsMidExcessFoodProperty { get { return BaseAIModule == null ? ExtraFeedingTurnsMidExcessFood : BaseAIModule.ExtraFeedingTurnsMidExcessFood + ExtraFeedingTurnsMidExcessFood; } }
        public int ExtraTwoFeedingTurnsSpeciesProperty { get { return BaseAIModule == null ? ExtraTwoFeedingTurnsSpecies : BaseAIModule.ExtraTwoFeedingTurnsSpecies + ExtraTwoFeedingTurnsSpecies; } }
        public int ExtraOneFeedingTurnSpeciesProperty { get { return BaseAIModule == null ? ExtraOneFeedingTurnSpecies : BaseAIModule.ExtraOneFeedingTurnSpecies + ExtraOneFeedingTurnSpecies; } }
        public float PopAdderExcessFoodVeryHighProperty { get { return BaseAIModule == null ? PopAdderExcessFoodVeryHigh : BaseAIModule.PopAdderExcessFoodVeryHigh + PopAdderExcessFoodVeryHigh; } }
        public float PopAdderExcessFoodHighProperty { get { return BaseAIModule == null ? PopAdderExcessFoodHigh : BaseAIModule.PopAdderExcessFoodHigh + PopAdderExcessFoodHigh; } }
        public float PopAdderExcessFoodMidProperty { get { return BaseAIModule == null ? PopAdderExcessFoodMid : BaseAIModule.PopAdderExcessFoodMid + PopAdderExcessFoodMid; } }
        public float PopAdderExcessFoodLowProperty { get { return BaseAIModule == null ? PopAdderExcessFoodLow : BaseAIModule.PopAdderExcessFoodLow + PopAdderExcessFoodLow; } }
        public float FeedingAttackLeaderProbabilityProperty { get { return BaseAIModule == null ? FeedingAttackLeaderProbability : BaseAIModule.FeedingAttackLeaderProbability + FeedingAttackLeaderProbability; } }
        public float FeedingStarvationProperty { get { return BaseAIModule == null ? FeedingStarvation : BaseAIModule.FeedingStarvation + FeedingStarvation; } }
        public float FeedingStarvationDefendedFirstProperty { get { return BaseAIModule == null ? FeedingStarvationDefendedFirst : BaseAIModule.FeedingStarvationDefendedFirst + FeedingStarvationDefendedFirst; } }
        public float FeedingStarvationBodySizeFirstProperty { get { return BaseAIModule == null ? FeedingStarvationBodySizeFirst : BaseAIModule.FeedingStarvationBodySizeFirst + FeedingStarvationBodySizeFirst; } }
        public float FeedingExcessFoodVulnerableFirstProperty { get { return BaseAIModule == null ? FeedingExcessFoodVulnerableFirst : BaseAIModule.FeedingExcessFoodVulnerableFirst + FeedingExcessFoodVulnerableFirst; } }
        public float FeedingNoExcessFoodLowMaxIntakeFeedEachSpeciesOnceProperty { get { return BaseAIModule == null ? FeedingNoExcessFoodLowMaxIntakeFeedEachSpeciesOnce : BaseAIModule.FeedingNoExcessFoodLowMaxIntakeFeedEachSpeciesOnce + FeedingNoExcessFoodLowMaxIntakeFeedEachSpeciesOnce; } }
        public float FeedingNoExcessFoodLowMaxIntakeFeedEachSpeciesOnceDefendedFirstProperty { get { return BaseAIModule == null ? FeedingNoExcessFoodLowMaxIntakeFeedEachSpeciesOnceDefendedFirst : BaseAIModule.FeedingNoExcessFoodLowMaxIntakeFeedEachSpeciesOnceDefendedFirst + FeedingNoExcessFoodLowMaxIntakeFeedEachSpeciesOnceDefendedFirst; } }
        public float FeedingNoExcessFoodLowMaxIntakeFeedEachSpeciesOnceStarvingFirstProperty { get { return BaseAIModule == null ? FeedingNoExcessFoodLowMaxIntakeFeedEachSpeciesOnceStarvingFirst : BaseAIModule.FeedingNoExcessFoodLowMaxIntakeFeedEachSpeciesOnceStarvingFirst + FeedingNoExcessFoodLowMaxIntakeFeedEachSpeciesOnceStarvingFirst; } }
        public float FoodCardStartingPlayerProperty { get { return BaseAIModule == null ? FoodCardStartingPlayer : BaseAIModule.FoodCardStartingPlayer + FoodCardStartingPlayer; } }
        public float FoodCardLastPlayerProperty { get { return BaseAIModule == null ? FoodCardLastPlayer : BaseAIModule.FoodCardLastPlayer + FoodCardLastPlayer; } }
        public float FoodCardPopulationProperty { get { return BaseAIModule == null ? FoodCardPopulation : BaseAIModule.FoodCardPopulation + FoodCardPopulation; } }
        public float FoodCardRemainingFoodProperty { get { return BaseAIModule == null ? FoodCardRemainingFood : BaseAIModule.FoodCardRemainingFood + FoodCardRemainingFood; } }
        public float FoodScorePotentialPopPerCardProperty { get { return BaseAIModule == null ? FoodScorePotentialPopPerCard : BaseAIModule.FoodScorePotentialPopPerCard + FoodScorePotentialPopPerCard; } }
        public float FoodScoreThresholdHighProperty { get { return BaseAIModule == null ? FoodScoreThresholdHigh : BaseAIModule.FoodScoreThresholdHigh + FoodScoreThresholdHigh; } }
        public float FoodScoreThresholdLowProperty { get { return BaseAIModule == null ? FoodScoreThresholdLow : BaseAIModule.FoodScoreThresholdLow + FoodScoreThresholdLow; } }
        public float HighFoodThresholdProperty { get { return BaseAIModule == null ? HighFoodThreshold : BaseAIModule.HighFoodThreshold + HighFoodThreshold; } }
        public float MatchHighestRiskSpeciesBSRiskScoreThresholdProperty { get { return BaseAIModule == null ? MatchHighestRiskSpeciesBSRiskScoreThreshold : BaseAIModule.MatchHighestRiskSpeciesBSRiskScoreThreshold + MatchHighestRiskSpeciesBSRiskScoreThreshold; } }
        public float PopulationBaseProperty { get { return BaseAIModule == null ? PopulationBase : BaseAIModule.PopulationBase + PopulationBase; } }
        public float PopulationExistingProperty { get { return BaseAIModule == null ? PopulationExisting : BaseAIModule.PopulationExisting + PopulationExisting; } }
        public float PopulationIntakeProperty { get { return BaseAIModule == null ? PopulationIntake : BaseAIModule.PopulationIntake + PopulationIntake; } }
        public float PopulationIntakeMinimumProperty { get { return BaseAIModule == null ? PopulationIntakeMinimum : BaseAIModule.PopulationIntakeMinimum + PopulationIntakeMinimum; } }
        public float PopulationIntakeThresholdProperty { get { return BaseAIModule == null ? PopulationIntakeThreshold : BaseAIModule.PopulationIntakeThreshold + PopulationIntakeThreshold; } }
        public float PopulationIntakeWateringHoleBypassProperty { get { return BaseAIModule == null ? PopulationIntakeWateringHoleBypass : BaseAIModule.PopulationIntakeWateringHoleBypass + PopulationIntakeWateringHoleBypass; } }
        public float PopulationMinimumDefenseProperty { get { return BaseAIModule == null ? PopulationMinimumDefense : BaseAIModule.PopulationMinimumDefense + PopulationMinimumDefense; } }
        public float PopulationCarnivoreRiskThresholdProperty { get { return BaseAIModule == null ? PopulationCarnivoreRiskThreshold : BaseAIModule.PopulationCarnivoreRiskThreshold + PopulationCarnivoreRiskThreshold; } }
        public float PopulationStartingPlayerProperty { get { return BaseAIModule == null ? PopulationStartingPlayer : BaseAIModule.PopulationStartingPlayer + PopulationStartingPlayer; } }
        public float ProbabilityAfterTwoProperty { get { return BaseAIModule == null ? ProbabilityAfterTwo : BaseAIModule.ProbabilityAfterTwo + ProbabilityAfterTwo; } }
        public float ProbabilityAfterThreeProperty { get { return BaseAIModule == null ? ProbabilityAfterThree : BaseAIModule.ProbabilityAfterThree + ProbabilityAfterThree; } }
        public float ProbabilityFaceDownOneProperty { get { return BaseAIModule == null ? ProbabilityFaceDownOne : BaseAIModule.ProbabilityFaceDownOne + ProbabilityFaceDownOne; } }
        public float ProbabilityFaceDownTwoProperty { get { return BaseAIModule == null ? ProbabilityFaceDownTwo : BaseAIModule.ProbabilityFaceDownTwo + ProbabilityFaceDownTwo; } }
        public int SpeciesCountMinProperty { get { return BaseAIModule == null ? SpeciesCountMin : BaseAIModule.SpeciesCountMin + SpeciesCountMin; } }
        public int SpeciesCountMaxProperty { get { return BaseAIModule == null ? SpeciesCountMax : BaseAIModule.SpeciesCountMax + SpeciesCountMax; } }
        public float SpeciesNewCarnivoreSizeProperty { get { return BaseAIModule == null ? SpeciesNewCarnivoreSize : BaseAIModule.SpeciesNewCarnivoreSize + SpeciesNewCarnivoreSize; } }
        public float SpeciesNewIntakeThresholdProperty { get { return BaseAIModule == null ? SpeciesNewIntakeThreshold : BaseAIModule.SpeciesNewIntakeThreshold + SpeciesNewIntakeThreshold; } }
        public float SpeciesNewLastPlayerProperty { get { return BaseAIModule == null ? SpeciesNewLastPlayer : BaseAIModule.SpeciesNewLastPlayer + SpeciesNewLastPlayer; } }
        public float SpeciesNewPotentialDefenseProperty { get { return BaseAIModule == null ? SpeciesNewPotentialDefense : BaseAIModule.SpeciesNewPotentialDefense + SpeciesNewPotentialDefense; } }
        public float SpeciesNewPotentialDefenseThresholdProperty { get { return BaseAIModule == null ? SpeciesNewPotentialDefenseThreshold : BaseAIModule.SpeciesNewPotentialDefenseThreshold + SpeciesNewPotentialDefenseThreshold; } }
        public float SpeciesNewRiskThresholdProperty { get { return BaseAIModule == null ? SpeciesNewRiskThreshold : BaseAIModule.SpeciesNewRiskThreshold + SpeciesNewRiskThreshold; } }
        public float SpeciesNewRiskWeightProperty { get { return BaseAIModule == null ? SpeciesNewRiskWeight : BaseAIModule.SpeciesNewRiskWeight + SpeciesNewRiskWeight; } }
        public float SpeciesNewSecondSpeciesProperty { get { return BaseAIModule == null ? SpeciesNewSecondSpecies : BaseAIModule.SpeciesNewSecondSpecies + SpeciesNewSecondSpecies; } }
        public float SpeciesNewThirdSpeciesProperty { get { return BaseAIModule == null ? SpeciesNewThirdSpecies : BaseAIModule.SpeciesNewThirdSpecies + SpeciesNewThirdSpecies; } }
        public float SpeciesNewFourthSpeciesProperty { get { return BaseAIModule == null ? SpeciesNewFourthSpecies : BaseAIModule.SpeciesNewFourthSpecies + SpeciesNewFourthSpecies; } }
        public float SpeciesNewTraitsFullProperty { get { return BaseAIModule == null ? SpeciesNewTraitsFull : BaseAIModule.SpeciesNewTraitsFull + SpeciesNewTraitsFull; } }
        public float SecondFoodSourcePenaltyProperty { get { return BaseAIModule == null ? SecondFoodSourcePenalty : BaseAIModule.SecondFoodSourcePenalty + SecondFoodSourcePenalty; } }
        public float TraitPlayThresholdProperty { get { return BaseAIModule == null ? TraitPlayThreshold : BaseAIModule.TraitPlayThreshold + TraitPlayThreshold; } }

        /// <summary>
        /// Food card chosen for the round, set from outside. EstimateFood adds its FoodValue, or an
        /// assumed 2 while it is null.
        /// </summary>
        public Card RoundFoodCard
        {
            get; set;
        }

        public int RoundPopulationPlays
        {
            get; set;
        }

        /// <summary>
        /// Four parallel collections describing the attack scenarios in ScoreCarnivoreAttacks: the
        /// ordered scenario names, the attack value per name, whether face-down traits are judged
        /// without regard to existing carnivores, and which trait type drives probability lookups
        /// (null for the built-in scenarios).
        /// </summary>
        private List<string> _attackScenarioList = new List<string>(20);
        private Dictionary<string, int> _attackScenarios = new Dictionary<string, int>(20);
        private Dictionary<string, bool> _ignoreCarnivores = new Dictionary<string, bool>(20);
        private Dictionary<string, string> _traitToUse = new Dictionary<string, string>(20);

        /// <summary>
        /// Filled with one carnivore's targets in ScorePlayerForFeeding and passed unchanged to
        /// each module's GetAttackPriorityScore for the same carnivore.
        /// </summary>
        private List<AttackInfo> _attackInfo = new List<AttackInfo>();
        private List<ISpecies> _unfedSpecies = new List<ISpecies>();
        /// <summary>
        /// Scratch list refilled by ScoreTraitNewSpecies, ShouldAddBSAsDefense and
        /// ScoreCarnivoreAttacks; each clears it before use.
        /// </summary>
        private List<ISpecies> _existingCarnivores = new List<ISpecies>();
        private List<ISpecies> _coopChainSpecies = new List<ISpecies>();

        // use this when faces are restricted
        private List<ISpecies> _existingCarnivoresForThreshold = new List<ISpecies>();

        /// <summary>
        /// Receives the tied highest-intake species during EstimateFeedingTurns; only the returned
        /// intake value is used there.
        /// </summary>
        private List<ISpecies> _maxIntakeSpecies = new List<ISpecies>();

        /// <summary>
        /// Card modules keyed by CardType for trait lookups, plus the same instances in a list for
        /// callbacks that ask every module. Lookups by a card type with no registered module throw.
        /// </summary>
        private Dictionary<string, ICardAIModule> _internalCardModules = new Dictionary<string, ICardAIModule>(17);
        private List<ICardAIModule> _internalCardModuleList = new List<ICardAIModule>(17);

        /// <summary>
        /// Starting sizes for the scoresheet pools. A species pool of five covers five species;
        /// more are created on demand.
        /// </summary>
        public const int CARD_POOL_SIZE = 10;
        public const int SPECIES_POOL_SIZE = 5;

        /// <summary>
        /// Must run before any scoring call: it sets the base profile, draws the species target,
        /// builds the pools and registers a clone of each of the 17 trait modules with a back
        /// reference to this instance.
        /// </summary>
        public void InitalizeAI(AIModule baseAIModule = null)
        {
            BaseAIModule = baseAIModule;
            // The int overload of UnityEngine.Random.Range excludes its upper bound, so a min of 2
            // and a max of 5 yields 2, 3 or 4. The min and max already include the base module's
            // offsets, which is why BaseAIModule is assigned first.
            _targetMaxSpecies = UnityEngine.Random.Range(SpeciesCountMinProperty, SpeciesCountMaxProperty);

            _playerScoresheet = new AIPlayerScoresheet();

            _cardScoresheets = new List<AICardScoresheet>(CARD_POOL_SIZE);
            _speciesScoresheets = new Dictionary<ISpecies, AISpeciesScoresheet>(5);

            _speciesSheetList = new List<AISpeciesScoresheet>(5);
            _speciesSheetPool = new Queue<AISpeciesScoresheet>(5);
            for (int i = 0; i < SPECIES_POOL_SIZE; ++i)
            {
                _speciesSheetPool.Enqueue(new AISpeciesScoresheet());
            }

            _cardSheetPool = new Queue<AICardScoresheet>(CARD_POOL_SIZE);
            for (int i = 0; i < CARD_POOL_SIZE; ++i)
            {
                _cardSheetPool.Enqueue(new AICardScoresheet());
            }

            // Each clone gets AIModule pointing back here so it can read these weights and sheets.
            // Dictionary.Add throws if two modules report the same CardType, so each module needs
            // a distinct type.
            ICardAIModule module = Instantiate(AmbushModule);
            module.AIModule = this;
            _internalCardModules.Add(module.CardType, module);
            _internalCardModuleList.Add(module);

            module = Instantiate(BurrowingModule);
            module.AIModule = this;
            _internalCardModules.Add(module.CardType, module);
            _internalCardModuleList.Add(module);

            module = Instantiate(CarnivoreModule);
            module.AIModule = this;
            _internalCardModules.Add(module.CardType, module);
            _internalCardModuleList.Add(module);

            module = Instantiate(ClimbingModule);
            module.AIModule = this;
            _internalCardModules.Add(module.CardType, module);
            _internalCardModuleList.Add(module);

            module = Instantiate(CooperationModule);
            module.AIModule = this;
            _internalCardModules.Add(module.CardType, module);
            _internalCardModuleList.Add(module);

            module = Instantiate(DefensiveHerdingModule);
            module.AIModule = this;
            _internalCardModules.Add(module.CardType, module);
            _internalCardModuleList.Add(module);

            module = Instantiate(FatTissueModule);
            module.AIModule = this;
            _internalCardModules.Add(module.CardType, module);
            _internalCardModuleList.Add(module);

            module = Instantiate(FertileModule);
            module.AIModule = this;
            _internalCardModules.Add(module.CardType, module);
            _internalCardModuleList.Add(module);

            module = Instantiate(ForagingModule);
            module.AIModule = this;
            _internalCardModules.Add(module.CardType, module);
            _internalCardModuleList.Add(module);

            module = Instantiate(HardShellModule);
            module.AIModule = this;
            _internalCardModules.Add(module.CardType, module);
            _internalCardModuleList.Add(module);

            module = Instantiate(HornsModule);
            module.AIModule = this;
            _internalCardModules.Add(module.CardType, module);
            _internalCardModuleList.Add(module);

            module = Instantiate(IntelligenceModule);
            module.AIModule = this;
            _internalCardModules.Add(module.CardType, module);
            _internalCardModuleList.Add(module);

            module = Instantiate(LongNeckModule);
            module.AIModule = this;
            _internalCardModules.Add(module.CardType, module);
            _internalCardModuleList.Add(module);

            module = Instantiate(PackHuntingModule);
            module.AIModule = this;
            _internalCardModules.Add(module.CardType, module);
            _internalCardModuleList.Add(module);

            module = Instantiate(ScavengerModule);
            module.AIModule = this;
            _internalCardModules.Add(module.CardType, module);
            _internalCardModuleList.Add(module);

            module = Instantiate(SymbiosisModule);
            module.AIModule = this;
            _internalCardModules.Add(module.CardType, module);
            _internalCardModuleList.Add(module);

            module = Instantiate(WarningCallModule);
            module.AIModule = this;
            _internalCardModules.Add(module.CardType, module);
            _internalCardModuleList.Add(module);
        }

        /// <summary>
        /// Returns every handed-out sheet to its pool and empties the player sheet. Each
        /// ScorePlayerFor* calls it first, because re-adding a species to the sheet dictionary
        /// without clearing it would throw on the duplicate key.
        /// </summary>
        public void ResetScoresheets()
        {
            // Card sheets taken by ScoreCard* calls since the last reset go back to the pool here,
            // so a caller must finish reading an AICardScoresheet before the next ScorePlayerFor*
            // call.
            for (int i = 0; i < _cardScoresheets.Count; ++i)
            {
                _cardSheetPool.Enqueue(_cardScoresheets[i]);
            }
            _cardScoresheets.Clear();

            for (int i = 0; i < _speciesSheetList.Count; ++i)
            {
                _speciesSheetPool.Enqueue(_speciesSheetList[i]);
            }

            // Both the dictionary and the list are cleared; the list was the only route back to
            // the pool, and a stale dictionary entry would block the next Add for that species.
            _speciesScoresheets.Clear();
            _speciesSheetList.Clear();

            _playerScoresheet.ClearScoresheet();
        }

        public AIPlayerScoresheet PlayerScoresheet { get { return _playerScoresheet; } }

        /// <summary>
        /// Uses the dictionary indexer, so it throws for any species not scored in the current
        /// pass, which includes every opponent species.
        /// </summary>
        public AISpeciesScoresheet GetSpeciesScoresheet(ISpecies species)
        {
            return _speciesScoresheets[species];
        }

        /// <summary>
        /// Prepares sheets for the food-card choice: turn order, round, food estimate and
        /// requirements, per-species defense and intake, optional carnivore attack forecasts, then
        /// the round food score. ScoreCardForFoodCard reads RoundFoodScore, so this must run before
        /// it.
        /// </summary>
        public void ScorePlayerForFoodCard()
        {
            ResetScoresheets();

            _playerScoresheet.PlayerTurnIndex = GetPlayerTurn();

            _playerScoresheet.CurrentRound = EvoManager.Instance.EvoAPI.CurrentRound;
            _playerScoresheet.IsFirstRound = _playerScoresheet.CurrentRound == 1;
            // Passing false keeps experts from reading opponents' actual food cards while food
            // cards are still being chosen; see EstimateFoodFromOpponents.
            _playerScoresheet.FoodEstimate = EstimateFood(false);
            _playerScoresheet.FoodRequirementPlayer = EstimateWateringHoleRequirement(true);
            _playerScoresheet.FoodRequirementTotal = EstimateWateringHoleRequirement(false);

            // Records whether any opponent shows a face-up Carnivore; later branches read the flag
            // instead of querying again.
            _existingCarnivoresForThreshold.Clear();
            EvoManager.Instance.EvoAPI.GetOtherPlayerSpeciesWithFaceUpTrait("Carnivore", AIPlayer, _existingCarnivoresForThreshold);
            _playerScoresheet.OpponentsHaveCarnivore = _existingCarnivoresForThreshold.Count > 0;

            for (int i = 0; i < AIPlayer.AllSpecies.Count; ++i)
            {
                ISpecies species = AIPlayer.AllSpecies[i];
                // Pool refill: when more species exist than pooled sheets, a fresh sheet is
                // created so the Dequeue below never runs on an empty queue.
                if (_speciesSheetPool.Count == 0)
                {
                    _speciesSheetPool.Enqueue(new AISpeciesScoresheet());
                }

                AISpeciesScoresheet scoresheet = _speciesSheetPool.Dequeue();
                scoresheet.ResetScoresheet(species);

                _speciesScoresheets.Add(species, scoresheet);
                _speciesSheetList.Add(scoresheet);

                // Two defense figures are kept: the first asks every trait except Carnivore for
                // its defense score, the second includes the Carnivore trait's contribution as
                // well.
                scoresheet.DefenseScoreFromTraits = ScoreSpeciesCurrentDefense(species, false);
                scoresheet.DefenseScore = ScoreSpeciesCurrentDefense(species, true);

                scoresheet.IntakeScore = ScoreSpeciesCurrentIntake(species);

                // Attack forecasts run only in intermediate mode, and only for a species that
                // already has Carnivore or when a Carnivore card in hand could make it one.
                if (IsIntermediate)
                {
                    if (species.HasTrait("Carnivore") || AIPlayer.HasCardWithType("Carnivore"))
                    {
                        ScoreCarnivoreAttacks(species);
                    }
                }
            }

            // Runs after the loop because it reads PlayerTurnIndex set above.
            CalculateFoodStrategy();
        }
        /// <summary>
        /// Prepares sheets for trait play in two passes. The first fills carnivore risk, defense
        /// and intake; feeding-turn estimates that rely on those defense scores come next; the
        /// second pass computes discard, body-size, no-action and population scores, which read
        /// both.
        /// </summary>
        public void ScorePlayerForTraitPlay()
        {
            ResetScoresheets();

            _playerScoresheet.PlayerTurnIndex = GetPlayerTurn();

            _playerScoresheet.CurrentRound = EvoManager.Instance.EvoAPI.CurrentRound;
            _playerScoresheet.IsFirstRound = _playerScoresheet.CurrentRound == 1;
            _playerScoresheet.FoodEstimate = EstimateFood(true);
            _playerScoresheet.FoodRequirementPlayer = EstimateWateringHoleRequirement(true);
            _playerScoresheet.FoodRequirementTotal = EstimateWateringHoleRequirement(false);
            // Excess food is the estimate minus the requirement of every player; the scenario
            // buckets that number against three thresholds.
            _playerScoresheet.ExcessFood = EstimateExcessFood();
            _playerScoresheet.ExcessFoodScenario = EstimateExcessFoodScenario();

            _existingCarnivoresForThreshold.Clear();
            EvoManager.Instance.EvoAPI.GetOtherPlayerSpeciesWithFaceUpTrait("Carnivore", AIPlayer, _existingCarnivoresForThreshold);
            _playerScoresheet.OpponentsHaveCarnivore = _existingCarnivoresForThreshold.Count > 0;

            for (int i = 0; i < AIPlayer.AllSpecies.Count; ++i)
            {
                ISpecies species = AIPlayer.AllSpecies[i];
                if (_speciesSheetPool.Count == 0)
                {
                    _speciesSheetPool.Enqueue(new AISpeciesScoresheet());
                }
                AISpeciesScoresheet scoresheet = _speciesSheetPool.Dequeue();
                scoresheet.ResetScoresheet(species);

                _speciesScoresheets.Add(species, scoresheet);
                _speciesSheetList.Add(scoresheet);

                // ExistingCarnivore marks that the AI already owns a Carnivore species; it is only
                // ever set to true here.
                if (species.HasTrait("Carnivore"))
                {
                    _playerScoresheet.ExistingCarnivore = true;
                }

                // Risk is scored right after the sheet is registered because ScoreCarnivoreRisk
                // writes the highest-risk opponent's body size and score into this species' sheet,
                // which ShouldAddBSAsDefense reads later.
                scoresheet.CarnivoreRiskScore = ScoreCarnivoreRisk(species);
                scoresheet.DefenseScoreFromTraits = ScoreSpeciesCurrentDefense(species, false);
                scoresheet.DefenseScore = ScoreSpeciesCurrentDefense(species, true);
                // The override is the OR of every trait's answer, so one trait module returning
                // true marks the species as not counting toward the undefended total; null answers
                // are ignored.
                for (int j = 0; j < species.Traits.Count; ++j)
                {
                    if (species.Traits[j] != null)
                    {
                        bool? undefendedOverride = _internalCardModules[species.Traits[j].CardType].GetNewSpeciesUndefendedOverride();
                        scoresheet.UndefendedOverride = scoresheet.UndefendedOverride || (undefendedOverride.HasValue && undefendedOverride.Value);
                    }
                }
                // Holding more than one WarningCall card also sets the override for every species.
                scoresheet.UndefendedOverride = scoresheet.UndefendedOverride || GetTwoWCOverride();

                scoresheet.IntakeScore = ScoreSpeciesCurrentIntake(species);

                if (IsIntermediate)
                {
                    if (species.HasTrait("Carnivore") || AIPlayer.HasCardWithType("Carnivore"))
                    {
                        ScoreCarnivoreAttacks(species);
                    }
                }
            }

            // EstimateFeedingTurns fills the per-player turn counts and returns extra turns from
            // leftover food; the player-specific figure needs those counts, and choosing the
            // max-intake species needs that figure, so this order is fixed.
            _playerScoresheet.EstimatedExtraFeedingTurns = EstimateFeedingTurns(_playerScoresheet.EstimatedFeedingTurns);
            _playerScoresheet.EstimatedExtraFeedingTurnsForPlayer = EstimateExtraFeedingTurnsForPlayer();
            _playerScoresheet.MaxIntakeSpeciesForPopulation = GetMaxIntakeSpeciesToAddPopulation();

            // Second pass over the sheets created above; every species already has an entry, so
            // the indexer is safe here.
            for (int i = 0; i < AIPlayer.AllSpecies.Count; ++i)
            {
                ISpecies species = AIPlayer.AllSpecies[i];
                AISpeciesScoresheet scoresheet = _speciesScoresheets[species];

                scoresheet.DiscardScores = ScoreSpeciesTraitDiscard(species);
                scoresheet.BodySizeScore = ScoreBodySize(species);
                scoresheet.NoActionScore = ScoreNoAction(species);
                scoresheet.PopulationScore = ScorePopulation(species);

                // The counters below feed the new-species check in ScoreTraitNewSpecies; in the
                // first round they stay at whatever ResetScoresheets left.
                if (!_playerScoresheet.IsFirstRound)
                {
                    // Example: a defense score of 2 against a threshold of 3 fails, but the
                    // species still counts as defended when its risk is below the new-species risk
                    // threshold and the AI plays last this round.
                    bool hasEnoughDefense = scoresheet.DefenseScore > DefenseThresholdProperty;
                    bool willBeDefendedLater = scoresheet.CarnivoreRiskScore < SpeciesNewRiskThresholdProperty &&
                                               _playerScoresheet.PlayerTurnIndex == EvoManager.Instance.TotalPlayers - 1;
                    bool defenseOk = hasEnoughDefense || willBeDefendedLater;

                    if (!defenseOk)
                    {
                        if (!scoresheet.UndefendedOverride)
                        {
                            _playerScoresheet.UndefendedSpeciesCount++;
                        }
                    }

                    // A species whose intake score is below SpeciesNewIntakeThreshold counts as
                    // unfed, which blocks a new species unless food is plentiful.
                    if (scoresheet.IntakeScore < SpeciesNewIntakeThresholdProperty)
                    {
                        _playerScoresheet.UnfedSpeciesCount++;
                    }

                    // TraitsFull stays true only if every species already holds three or more
                    // traits.
                    if (species.GetTotalTraits() < 3)
                    {
                        _playerScoresheet.TraitsFull = false;
                    }
                }
            }
        }

        /// <summary>
        /// Prepares sheets for the feeding phase: random rolls for this decision, actual
        /// watering-hole food, max intake, per-species scores, then prey lists and feeding
        /// priorities for hungry species that can still eat.
        /// </summary>
        public void ScorePlayerForFeeding()
        {
            ResetScoresheets();

            // Both rolls are drawn once per feeding decision in 0..1; ScoreAttackPriority compares
            // the leader roll against FeedingAttackLeaderProbability, so the leader bonus applies
            // to all targets of this decision or none.
            _playerScoresheet.CurrentLeaderProbability = UnityEngine.Random.Range(0f, 1f);
            _playerScoresheet.CurrentWarningCallProbability = UnityEngine.Random.Range(0f, 1f);
            _playerScoresheet.PlayerTurnIndex = GetPlayerTurn();

            _playerScoresheet.CurrentRound = EvoManager.Instance.EvoAPI.CurrentRound;
            _playerScoresheet.IsFirstRound = _playerScoresheet.CurrentRound == 1;
            // During feeding the real watering-hole food is used instead of an estimate.
            _playerScoresheet.FoodEstimate = EvoManager.Instance.EvoAPI.WateringHole.GetFood();
            _playerScoresheet.FoodRequirementPlayer = EstimateWateringHoleRequirement(true);
            _playerScoresheet.FoodRequirementTotal = EstimateWateringHoleRequirement(false);
            _playerScoresheet.ExcessFood = EstimateExcessFood();
            _playerScoresheet.ExcessFoodScenario = EstimateExcessFoodScenario();
            // MaxIntakeSpecies receives every species tied for the largest one-turn intake, and
            // MaxIntake the intake itself, which ScoreForLowExcessFood reads.
            _playerScoresheet.MaxIntake = CalculateMaxIntakeSpeciesForPlayer(_playerScoresheet.MaxIntakeSpecies);

            _existingCarnivoresForThreshold.Clear();
            EvoManager.Instance.EvoAPI.GetOtherPlayerSpeciesWithFaceUpTrait("Carnivore", AIPlayer, _existingCarnivoresForThreshold);
            _playerScoresheet.OpponentsHaveCarnivore = _existingCarnivoresForThreshold.Count > 0;

            // Only hungry species with available food get feeding scores; other species keep the
            // values ResetScoresheet gave them.
            _unfedSpecies.Clear();
            AIPlayer.GetAllHungrySpeciesWithAvailableFood(_unfedSpecies);

            for (int i = 0; i < AIPlayer.AllSpecies.Count; ++i)
            {
                ISpecies species = AIPlayer.AllSpecies[i];
                if (_speciesSheetPool.Count == 0)
                {
                    _speciesSheetPool.Enqueue(new AISpeciesScoresheet());
                }
                AISpeciesScoresheet scoresheet = _speciesSheetPool.Dequeue();
                scoresheet.ResetScoresheet(species);

                _speciesScoresheets.Add(species, scoresheet);
                _speciesSheetList.Add(scoresheet);

                scoresheet.DefenseScoreFromTraits = ScoreSpeciesCurrentDefense(species, false);
                scoresheet.DefenseScore = ScoreSpeciesCurrentDefense(species, true);

                scoresheet.IntakeScore = ScoreSpeciesCurrentIntake(species);
                if (IsIntermediate)
                {
                    if (species.HasTrait("Carnivore") || AIPlayer.HasCardWithType("Carnivore"))
                    {
                        ScoreCarnivoreAttacks(species);
                    }
                }
            }

            // Runs after every species has a sheet, because attack and feeding scores read other
            // species' defense scores.
            for (int i = 0; i < _unfedSpecies.Count; ++i)
            {
                ISpecies species = _unfedSpecies[i];
                AISpeciesScoresheet scoresheet = _speciesScoresheets[species];

                if (species.HasTrait("Carnivore"))
                {
                    _attackInfo.Clear();
                    EvoManager.Instance.EvoAPI.CarnivoreTargets(species, _attackInfo);
                    // The three prey lists are filled in step, so entry n in each describes the
                    // same target: the species, the attack score the game reported and the AI's
                    // priority for it.
                    for (int j = 0; j < _attackInfo.Count; ++j)
                    {
                        scoresheet.Prey.Add(_attackInfo[j].Species);
                        scoresheet.PreyIntelligence.Add(_attackInfo[j].AttackScore);
                        scoresheet.PreyScore.Add(ScoreAttackPriority(species, _attackInfo[j].Species));
                    }
                }

                // Computed for every hungry species, carnivore or not; see ScoreFeedingPriority
                // for the herbivore-only adders.
                scoresheet.FeedingScore = ScoreFeedingPriority(species);
            }
        }

        /// <summary>
        /// Scores one hand card as the round's food card. Each species gets the card's trait value
        /// in slot 0, falling back to the species' no-action score, and the best of those values
        /// becomes the opportunity cost passed to ScoreFoodCards. The returned sheet belongs to the
        /// pool and is reclaimed on the next reset.
        /// </summary>
        public AICardScoresheet ScoreCardForFoodCard(Card card)
        {
            if (_cardSheetPool.Count == 0)
            {
                _cardSheetPool.Enqueue(new AICardScoresheet());
            }
            AICardScoresheet cardScoresheet = _cardSheetPool.Dequeue();
            cardScoresheet.ResetScoresheet(card, AIPlayer);

            _cardScoresheets.Add(cardScoresheet);

            float maxTraitScore = MINIMUM_SCORE;

            for (int i = 0; i < cardScoresheet.Species.Count; ++i)
            {
                {
                    ISpecies species = cardScoresheet.Species[i];
                    cardScoresheet.TraitScore[i][0] = ScoreTrait(card, species);
                    // A trait the card cannot usefully add is replaced with what doing nothing on
                    // that species is worth, so a card useless as a trait still has a finite cost.
                    if (cardScoresheet.TraitScore[i][0] <= MINIMUM_SCORE)
                    {
                        cardScoresheet.TraitScore[i][0] = ScoreNoAction(cardScoresheet.Species[i]);
                    }
                    maxTraitScore = Mathf.Max(cardScoresheet.TraitScore[i][0], maxTraitScore);
                }
            }

            // A module can force a card to stay out of the watering hole; then the food score is
            // the sentinel, whatever the formulas would give.
            bool? discardOverride = _internalCardModules[card.CardType].GetDiscardOverride();
            cardScoresheet.FoodCardScore = discardOverride.HasValue && discardOverride.Value ? MINIMUM_SCORE : ScoreFoodCards(card, maxTraitScore);
            return cardScoresheet;
        }

        /// <summary>
        /// Scores every way to play one card. TraitScore[i][j] is the value of putting the card
        /// into slot j of species i over whatever sits there; body-size and population options are
        /// reduced by the trait value given up; new-species options are reduced by the best trait
        /// placement. Results below TraitPlayThreshold become the sentinel.
        /// </summary>
        public AICardScoresheet ScoreCardForTraitPlay(Card card)
        {
            if (_cardSheetPool.Count == 0)
            {
                _cardSheetPool.Enqueue(new AICardScoresheet());
            }
            AICardScoresheet cardScoresheet = _cardSheetPool.Dequeue();
            cardScoresheet.ResetScoresheet(card, AIPlayer);
            _cardScoresheets.Add(cardScoresheet);

            float maxTraitScore = MINIMUM_SCORE;
            for (int i = 0; i < cardScoresheet.Species.Count; ++i)
            {
                var species = cardScoresheet.Species[i];
                float traitScore = ScoreTrait(card, species);
                float maxNewTraitScore = MINIMUM_SCORE;

                // The loop does not run when the card is useless on this species, leaving that row
                // as ResetScoresheet set it.
                for (int j = 0; traitScore > MINIMUM_SCORE && j < EvoManager.Instance.EvoAPI.MaximumTraits; ++j)
                {
                    float traitDiscardScore = _speciesScoresheets[species].DiscardScores[j];
                    if (traitDiscardScore > MINIMUM_SCORE)
                    {
                        if (species.Traits[j] != null)
                        {
                            // Example: a trait score of 5 over a slot whose current trait has a
                            // discard score of 2 and a counter of 0 gives 3; an empty slot has a
                            // discard score of 0, so the full 5 remains.
                            traitDiscardScore += _internalCardModules[species.Traits[j].CardType].GetSecondFoodSourcePenaltyCounter(species, card);
                        }
                        cardScoresheet.TraitScore[i][j] = traitScore - traitDiscardScore;
                    }
                    else
                    {
                        // A slot whose discard score is the sentinel (a face-down trait in
                        // intermediate mode) cannot be overwritten.
                        cardScoresheet.TraitScore[i][j] = MINIMUM_SCORE;
                    }
                    maxNewTraitScore = Mathf.Max(cardScoresheet.TraitScore[i][j], maxNewTraitScore);
                    maxTraitScore = Mathf.Max(cardScoresheet.TraitScore[i][j], maxTraitScore);
                }
                // Example: a body-size score of 6 with a trait score of 4 leaves 2, which becomes
                // the sentinel if the threshold is 3. A useless trait subtracts nothing.
                if (_speciesScoresheets[species].BodySizeScore > MINIMUM_SCORE)
                {
                    cardScoresheet.BodySizeScore[i] = _speciesScoresheets[species].BodySizeScore - (traitScore > MINIMUM_SCORE ? traitScore : 0f);
                    if (cardScoresheet.BodySizeScore[i] < TraitPlayThresholdProperty)
                    {
                        cardScoresheet.BodySizeScore[i] = MINIMUM_SCORE;
                    }
                }
                if (_speciesScoresheets[species].PopulationScore > MINIMUM_SCORE)
                {
                    cardScoresheet.PopulationScore[i] = _speciesScoresheets[species].PopulationScore - (traitScore > MINIMUM_SCORE ? traitScore : 0f);
                    if (cardScoresheet.PopulationScore[i] < TraitPlayThresholdProperty)
                    {
                        cardScoresheet.PopulationScore[i] = MINIMUM_SCORE;
                    }
                }
                // The no-action score sums every species' no-action value and then the card's own
                // value below.
                cardScoresheet.NoActionScore += _speciesScoresheets[species].NoActionScore;
            }

            float newSpeciesLeftTraitScore = ScoreTraitNewSpecies(card, false);
            float newSpeciesRightTraitScore = ScoreTraitNewSpecies(card, true);
            // The best trait placement is subtracted only when both values are real. Example: a
            // new-species score of 7 and a best placement of 4 leave 3, which must still reach
            // TraitPlayThreshold.
            cardScoresheet.NewSpeciesLeftScore = newSpeciesLeftTraitScore - (newSpeciesLeftTraitScore > MINIMUM_SCORE && maxTraitScore > MINIMUM_SCORE ? maxTraitScore : 0f);
            cardScoresheet.NewSpeciesRightScore = newSpeciesRightTraitScore - (newSpeciesRightTraitScore > MINIMUM_SCORE && maxTraitScore > MINIMUM_SCORE ? maxTraitScore : 0f);
            if (cardScoresheet.NewSpeciesLeftScore < TraitPlayThresholdProperty)
            {
                cardScoresheet.NewSpeciesLeftScore = MINIMUM_SCORE;
            }
            if (cardScoresheet.NewSpeciesRightScore < TraitPlayThresholdProperty)
            {
                cardScoresheet.NewSpeciesRightScore = MINIMUM_SCORE;
            }

            cardScoresheet.NoActionScore += ScoreTraitNoAction(card);
            return cardScoresheet;
        }

        /// <summary>
        /// Scores one hand card for discarding during feeding: the discard score is the negated
        /// best trait value, so cards least useful as traits rank highest.
        /// </summary>
        public AICardScoresheet ScoreCardForFeedingDiscard(Card card)
        {
            if (_cardSheetPool.Count == 0)
            {
                _cardSheetPool.Enqueue(new AICardScoresheet());
            }
            AICardScoresheet cardScoresheet = _cardSheetPool.Dequeue();
            cardScoresheet.ResetScoresheet(card, AIPlayer);

            _cardScoresheets.Add(cardScoresheet);

            float maxTraitScore = MINIMUM_SCORE;

            for (int i = 0; i < cardScoresheet.Species.Count; ++i)
            {
                ISpecies species = cardScoresheet.Species[i];
                cardScoresheet.TraitScore[i][0] = ScoreTrait(card, species);
                maxTraitScore = Mathf.Max(cardScoresheet.TraitScore[i][0], maxTraitScore);
            }

            bool? discardOverride = _internalCardModules[card.CardType].GetDiscardOverride();
            // With the override the score is 9999. When no species can use the card, the best
            // value stays at the sentinel, and negating it gives 9999 as well.
            cardScoresheet.FeedingDiscardScore = discardOverride.HasValue && discardOverride.Value ? 9999 : -maxTraitScore;
            return cardScoresheet;
        }

        /// <summary>
        /// Builds the AI's round food score, which ScoreFoodCards compares with its high and low
        /// thresholds. It adds each active trait's food-score answer, a no-food-source term when
        /// the watering hole is low, per-card and per-population adders and a turn-position adder.
        /// </summary>
        public void CalculateFoodStrategy()
        {
            float estimatedScore = 0f;
            int maxIntake = 0;
            for (int i = 0; i < AIPlayer.AllSpecies.Count; ++i)
            {
                ISpecies species = AIPlayer.AllSpecies[i];
                // Intake here is the uncapped cooperation-chain intake, so a species with Foraging
                // leading a CoOperation chain counts every linked species.
                int intake = CooperationChainIntake(species, false);
                for (int j = 0; j < species.Traits.Count; ++j)
                {
                    if (species.Traits[j] != null)
                    {
                        estimatedScore += _internalCardModules[species.Traits[j].CardType].GetSpeciesFoodScoreFromActiveTrait(species, intake);
                    }
                }

                // Only species without a food-source trait can set maxIntake, because those depend
                // on the watering hole.
                if (intake > maxIntake && !SpeciesHasFoodSourceTrait(species))
                {
                    maxIntake = intake;
                }
            }

            // Example: with the threshold at 4, a watering hole holding 3 food and a herbivore
            // lacking a food-source trait, the scores for food-source cards in hand are added.
            if (EvoManager.Instance.EvoAPI.WateringHole.GetFood() < HERBIVORE_FOOD_SOURCE_REQUIRED_THRESHOLD)
            {
                if (AIPlayerHasHerbivoreWithoutFoodSourceTrait())
                {
                    estimatedScore += ScoreNoFoodSourceOnHerbivore(maxIntake);
                }
            }

            // Example: four cards in hand and a per-card value of 0.5 add 1.5; one card is held
            // back from the count.
            estimatedScore += (AIPlayer.CardsInHand.Count - 1) * FoodScorePotentialPopPerCardProperty;

            for (int i = 0; i < AIPlayer.CardsInHand.Count; ++i)
            {
                Card card = AIPlayer.CardsInHand[i];
                estimatedScore += _internalCardModules[card.CardType].GetSpeciesFoodScoreFromPotentialTrait();
            }

            // Multiplies the AI's total population by FoodCardPopulation.
            estimatedScore += Mathf.Max(TotalPopulation(AIPlayer), 0) * FoodCardPopulationProperty;

            // The first player to act gets the starting-player adder and the last the last-player
            // adder; players in between get neither.
            if (_playerScoresheet.PlayerTurnIndex == 0)
            {
                estimatedScore += FoodCardStartingPlayerProperty;
            }
            else if (_playerScoresheet.PlayerTurnIndex == EvoManager.Instance.TotalPlayers - 1)
            {
                estimatedScore += FoodCardLastPlayerProperty;
            }

            _playerScoresheet.RoundFoodScore = estimatedScore;
        }

        /// <summary>
        /// Turns the round food score and the card's best trait value into a food-card score.
        /// Intermediate mode uses three bands around the high and low thresholds; other modes use
        /// simple ratios.
        /// </summary>
        private float ScoreFoodCards(Card card, float traitScore)
        {
            float eScore = _playerScoresheet.RoundFoodScore;
            // cScore spreads the current watering-hole food over the player count.
            float cScore = EvoManager.Instance.EvoAPI.WateringHole.GetFood() / EvoManager.Instance.TotalPlayers;

            if (IsIntermediate)
            {
                // Example: high threshold 8, eScore 12, 6 food with 3 players gives cScore 2 and
                // mcScore 1. A 5-food card with trait score 0 scores 10 - 3 = 7, while a 10-food
                // card scores 10 + 2 = 12, so bigger cards win.
                if (eScore > FoodScoreThresholdHighProperty)
                {
                    // Dump High food cards
                    // Y=-1/2(x-10-C)(z-10)+A
                    float mcScore = (eScore - FoodScoreThresholdHighProperty - cScore) / 2f;
                    float zScore = card.FoodValue - FoodScoreThresholdHighProperty;
                    float finalScore = MAXIMUM_SCORE - (-1.0f * mcScore * zScore + traitScore);
                    return finalScore;
                }
                else if (eScore < FoodScoreThresholdLowProperty)
                {
                    // Keep Low Card
                    // Y = -(x-L)(z-L)+A;
                    float finalScore = MAXIMUM_SCORE - (-1.0f * ((float)eScore - FoodScoreThresholdLowProperty) * ((float)card.FoodValue - FoodScoreThresholdLowProperty) + traitScore);
                    // Example: low threshold 2, eScore 0, trait score 0. A 1-food card gives
                    // -((0-2)(1-2)) = -2 and scores 12, while a 5-food card gives 6 and scores 4,
                    // so small cards win.
                    return finalScore;
                }
                else
                {
                    // use Average
                    // Y=-1/2*(|x-(10-C)|)+A
                    float finalScore = MAXIMUM_SCORE - (Mathf.Abs((float)card.FoodValue - eScore) / 2.0f + traitScore);
                    // Example: eScore 6, a 3-food card and trait score 1 give 10 - (1.5 + 1) =
                    // 7.5; cards nearest the estimate lose least.
                    return finalScore;
                }
            }
            else
            {
                // Outside intermediate mode a non-negative round score divides the card's food
                // value by its trait value; a negative one scores the reciprocal of their sum.
                if (eScore >= 0)
                {
                    return card.FoodValue / traitScore;
                }
                else
                {
                    return 1 / (card.FoodValue + traitScore);
                }
            }
        }

        /// <summary>
        /// Adds the food-source score of the Scavenger, LongNeck and Intelligence modules, each
        /// only when the AI's own hand holds that card type.
        /// </summary>
        private float ScoreNoFoodSourceOnHerbivore(int maxIntake)
        {
            float foodScore = 0f;
            if (AIPlayer.HasCardWithType("Scavenger"))
            {
                foodScore += _internalCardModules["Scavenger"].GetSpeciesFoodScoreForPotentialFoodSourceTrait(maxIntake, _playerScoresheet.PlayerTurnIndex);
            }
            if (AIPlayer.HasCardWithType("LongNeck"))
            {
                foodScore += _internalCardModules["LongNeck"].GetSpeciesFoodScoreForPotentialFoodSourceTrait(maxIntake, _playerScoresheet.PlayerTurnIndex);
            }
            if (AIPlayer.HasCardWithType("Intelligence"))
            {
                foodScore += _internalCardModules["Intelligence"].GetSpeciesFoodScoreForPotentialFoodSourceTrait(maxIntake, _playerScoresheet.PlayerTurnIndex);
            }
            return foodScore;
        }

        // if trait/card exists on species, leave it alone since playing doubles has no point
        // if trait/card gets blocked by another trait, then weigh that in, but this trait will be blocked eventually, still worthy of being played for purpose of discard
        private float ScoreTrait(Card card, ISpecies species)
        {
            // Returns the weighted value of giving this card's trait to this species, or the
            // sentinel when the species already has the trait, a duplicate copy in hand outranks
            // this card, or the weighted sum falls short of TraitPlayThreshold.
            if (species.HasTrait(card.CardType))
            {
                return MINIMUM_SCORE;
            }

            // Don't Score Duplicate Traits
            if(!ShouldScoreDuplicateTrait(card))
            {
                return MINIMUM_SCORE;
            }

            // The last argument false asks each module for the value of adding the trait;
            // ScoreTraitDiscard asks the same modules with true.
            ICardAIModule module = _internalCardModules[card.CardType];
            float attackScore = module.GetTraitAttackScore(card, species, false);
            float defenseScore = module.GetTraitDefenseScore(card, species, false);
            float intakeScore = module.GetTraitIntakeScore(card, species, false);
            float populationScore = module.GetTraitPopulationScore(card, species, false);
            float secondFoodSourcePenalty = module.GetSecondFoodSourcePenalty(species);

            float weightedAttack = AttackWeightProperty * attackScore;
            float weightedDefense = DefenseWeightProperty * defenseScore;
            float weightedIntake = IntakeWeightProperty * intakeScore;
            float weightedPopulation = PopulationWeightProperty * populationScore;

            // Example: weights 1, 2, 1, 1 on scores 0, 1.5, 0.5, 0 with a penalty of -1 give 0 + 3
            // + 0.5 + 0 - 1 = 2.5, which is kept when the threshold is 1.
            float outScore = weightedAttack + weightedDefense + weightedIntake + weightedPopulation + secondFoodSourcePenalty;

            if (outScore >= TraitPlayThresholdProperty)
            {
                return outScore;
            }
            else
            {
                return MINIMUM_SCORE;
            }
        }

        /// <summary>
        /// Delegates to the card's module; the zero assignment is replaced at once.
        /// </summary>
        private float ScoreTraitNoAction(Card card)
        {
            float score = 0;

            score = _internalCardModules[card.CardType].GetTraitNoActionScore(card);

            return score;
        }

        /// <summary>
        /// Scores placing the card as a new species on the left or right end. It returns the
        /// sentinel when the species limit is reached, or when the round is neither first nor free
        /// of restrictions and intake, risk or existing-species defense fails. Otherwise it adds
        /// the squared gap to the species target, module scores, and either intermediate adders or
        /// a penalty per face-up carnivore.
        /// </summary>
        private float ScoreTraitNewSpecies(Card card, bool right)
        {
            float score = 0;
            int food = _playerScoresheet.FoodEstimate;
            int foodReq = _playerScoresheet.FoodRequirementPlayer;
            int index = _playerScoresheet.PlayerTurnIndex;

            bool traitsFull = _playerScoresheet.TraitsFull;
            int undefendedSpecies = _playerScoresheet.UndefendedSpeciesCount;
            int unfedSpecies = _playerScoresheet.UnfedSpeciesCount;

            float potentialDefenseForNewSpecies = GetPotentialDefenseForNewSpecies(card, right);
            float potentialIntakeForNewSpecies = GetPotentialIntakeForNewSpecies(card, right);

            // in advanced mode, carnivore score isn't a thing, so final condition is ignored by setting it 0
            float newSpeciesCarnivoreRiskScore = IsIntermediate ? ScoreCarnivoreRisk(null) : 0f;
            // True outside both intermediate and advanced modes, or in the first round; either
            // skips the intake, risk and defense checks.
            bool firstOrAdvanced = (!IsAdvanced && !IsIntermediate) || _playerScoresheet.IsFirstRound;
            bool willBeDefendedLater = newSpeciesCarnivoreRiskScore <= SpeciesNewRiskThresholdProperty && 
                _playerScoresheet.PlayerTurnIndex == EvoManager.Instance.TotalPlayers - 1;
            bool defenseOk = undefendedSpecies == 0;
            // Intake passes when no species is unfed, or when the food estimate beats
            // HighFoodThreshold and is not below the AI's own requirement.
            bool intakeOk = unfedSpecies == 0 || (food > HighFoodThresholdProperty && !(food < foodReq));
            bool riskOk = potentialDefenseForNewSpecies > DefenseThresholdProperty || willBeDefendedLater;
            // The species limit comes from the game and is checked before anything else.
            if (AIPlayer.AllSpecies.Count < EvoManager.Instance.EvoAPI.MaxSpeciesPerPlayer)
            {
                if (firstOrAdvanced || (intakeOk && riskOk && defenseOk))
                {
                    // Example: a target of 4 with 2 species gives (4 - 2)^2 = 4; at 4 species it
                    // gives 0.
                    score = Mathf.Pow(_targetMaxSpecies - (float)AIPlayer.AllSpecies.Count, 2);
                    for (int i = 0; i < _internalCardModuleList.Count; ++i)
                    {
                        score += _internalCardModuleList[i].GetNewSpeciesScore(right);
                    }

                    if (IsIntermediate)
                    {
                        // The per-count adders apply for the second, third and fourth species
                        // only; the potential intake from other hand cards is added with them.
                        if (firstOrAdvanced || AIPlayer.AllSpecies.Count == 1 || potentialIntakeForNewSpecies > 0.0f)
                        {
                            switch (AIPlayer.AllSpecies.Count)
                            {
                                case 1:
                                    score += SpeciesNewSecondSpeciesProperty + potentialIntakeForNewSpecies;
                                    break;
                                case 2:
                                    score += SpeciesNewThirdSpeciesProperty + potentialIntakeForNewSpecies;
                                    break;
                                case 3:
                                    score += SpeciesNewFourthSpeciesProperty + potentialIntakeForNewSpecies;
                                    break;
                                default:
                                    break;
                            }
                        }

                        // Extra feeding turns estimated for the round add the one- or two-turn
                        // adder.
                        score += ScoreExcessFeedingTurnsForNewSpecies();

                        // Example: with 4 players this is true only at index 3, since 3 > 2.
                        if (index > EvoManager.Instance.TotalPlayers / 2)
                        {
                            score += SpeciesNewLastPlayerProperty;
                        }

                        if (traitsFull)
                        {
                            score += SpeciesNewTraitsFullProperty;
                        }
                    }
                    else
                    {
                        // Outside intermediate mode every face-up carnivore in play lowers the
                        // score, the AI's own included.
                        _existingCarnivores.Clear();
                        EvoManager.Instance.EvoAPI.GetAllSpeciesWithFaceUpTrait("Carnivore", _existingCarnivores);
                        for (int i = 0; i < _existingCarnivores.Count; ++i)
                        {
                            ISpecies carni = _existingCarnivores[i];
                            // Example: a carnivore with body size 4, PackHunting and population 2,
                            // against a hand of 4, gives max(4 + 2 - 3, 1) = 3 multiples of
                            // SpeciesNewCarnivoreSize; the factor never drops below 1.
                            score -= Mathf.Max((carni.BodySize + (carni.HasFaceUpTrait("PackHunting") ? carni.Population : 0) - (AIPlayer.CardsInHand.Count - 1)), 1) * SpeciesNewCarnivoreSizeProperty;
                        }
                    }
                    // The potential defense computed above always adds its weighted share,
                    // whatever the mode.
                    score += potentialDefenseForNewSpecies * SpeciesNewPotentialDefenseProperty;

                    return score;
                }
            }
            return MINIMUM_SCORE;
        }

        /// <summary>
        /// Scores adding one body size to a species, or returns the sentinel at the maximum size or
        /// when, in intermediate mode after the first round without a trait override, the risk rule
        /// fails. The score adds a base, the gap to the largest species, population over body size,
        /// module scores, a small-size weight and a defense term.
        /// </summary>
        private float ScoreBodySize(ISpecies species)
        {
            float bodySize = 0f;
            int sizeWithPop = species.BodySize + species.Population;
            float carnivoreRisk = IsIntermediate ? GetSpeciesScoresheet(species).CarnivoreRiskScore : 0f;
            bool bodySizeThresholdOverride = false;
            // Any trait module answering true lifts the intermediate gate; null answers leave it
            // unchanged.
            for (int i = 0; i < species.Traits.Count; i++)
            {
                Card trait = species.Traits[i];
                if (trait != null)
                {
                    bool? traitOverride = _internalCardModules[trait.CardType].GetBodySizeThresholdOverride(species);
                    if (traitOverride != null)
                    {
                        bodySizeThresholdOverride = bodySizeThresholdOverride || traitOverride.Value;
                    }

                }
            }

            bool firstPlayerOrAdvanced = !IsIntermediate || _playerScoresheet.IsFirstRound || bodySizeThresholdOverride;
            // && binds tighter than ||: the play is allowed below the risk threshold, at or above
            // it when body size plus population exceeds 3, or for a species with Carnivore.
            bool playIfCarnivore = carnivoreRisk < BodySizeCarnivoreRiskThresholdProperty ||
                                     carnivoreRisk >= BodySizeCarnivoreRiskThresholdProperty && sizeWithPop > 3 ||
                                     species.HasTrait("Carnivore");
            if (species.BodySize < EvoManager.Instance.EvoAPI.MaximumBodySize)
            {
                if (firstPlayerOrAdvanced || playIfCarnivore)
                {
                    // Example: the largest body size in play is 5 and this species has 2, so 3 is
                    // multiplied by BodySizeDiff. The species itself is in the scan, so the gap is
                    // never negative.
                    float maxDiff = GetMaxBodyDifference(species) * BodySizeDiffProperty;
                    // Only population above body size counts: population 4 and body size 2 give 2;
                    // the reverse gives 0.
                    float popDiff = Mathf.Max(species.Population - species.BodySize, 0) * BodySizePopulationDiffProperty;

                    float cardScore = 0;
                    float bsThresholdScore = 0;
                    float defenseScore = 0;

                    bodySize += BodySizeBaseProperty;
                    bodySize += maxDiff;
                    bodySize += popDiff;

                    for (int i = 0; i < _internalCardModuleList.Count; ++i)
                    {
                        cardScore += _internalCardModuleList[i].GetBodySizeScore(species);
                    }

                    bodySize += cardScore;

                    // Example: outside FatTissue and Carnivore, body size 3 below a threshold of 4
                    // adds 2 times BodySizeThresholdWeight; body size 1 adds nothing.
                    if (!(species.HasTrait("FatTissue") || (species.HasTrait("Carnivore"))) && species.BodySize < BodySizeThresholdProperty)
                    {
                        bsThresholdScore += BodySizeThresholdWeightProperty * Mathf.Max((species.BodySize - 1), 0);
                    }

                    bodySize += bsThresholdScore;

                    // A carnivore takes its defense term from the Carnivore module; any other
                    // species adds the fixed defense product only when ShouldAddBSAsDefense
                    // agrees.
                    if (species.IsCarnivore())
                    {
                        int slot = species.GetTraitSlot("Carnivore");
                        defenseScore += _internalCardModules["Carnivore"].GetBodySizeScoreForDefense(species);
                    }
                    else if (ShouldAddBSAsDefense(species))
                    {
                        defenseScore += BodySizeForDefenseProperty * DefenseLackDefenseProperty;
                    }
                    bodySize += defenseScore;

                    return bodySize;
                }
            }
            return MINIMUM_SCORE;
        }

        /// <summary>
        /// Decides whether a non-carnivore should grow for defense. It refuses when a defensive
        /// card is in hand, when the species is already above the defense threshold, or when any
        /// opposing carnivore has PackHunting. Otherwise it compares the body size with the largest
        /// opposing carnivore, or with the highest-risk face-down species when no opponent shows a
        /// carnivore.
        /// </summary>
        private bool ShouldAddBSAsDefense(ISpecies species)
        {
            if (!species.IsCarnivore())
            {

                // This list is filled before DefenseThresholdProperty is read below. That getter
                // refills its own separate list, so the carnivores gathered here survive for
                // ActivePH and the size comparison.
                _existingCarnivores.Clear();
                EvoManager.Instance.EvoAPI.GetOtherPlayerSpeciesWithFaceUpTrait("Carnivore", AIPlayer, _existingCarnivores);

                bool containsCarnivores = PlayerScoresheet.OpponentsHaveCarnivore;
                bool lacksDefense = GetSpeciesScoresheet(species).DefenseScore <= DefenseThresholdProperty;
                bool lastLayer = PlayerScoresheet.PlayerTurnIndex == EvoManager.Instance.TotalPlayers - 1;
                bool threatenedBySC = GetSpeciesScoresheet(species).CarnivoreRiskScore >= SpeciesNewRiskThresholdProperty;

                bool hasDefense = HasDefenseInHand();
                if (hasDefense || !lacksDefense || ActivePH(_existingCarnivores))
                {
                    return false;
                }

                if (containsCarnivores)
                {
                    // Dynamic BS for adding defense:
                    // BS is able to add defense if it is within (bsGap) of the highest BS carnivore
                    ISpecies currentBsCarnivore = GetHighestBodySizeOnOtherCarnivores(_existingCarnivores);
                    // A missing carnivore counts as size 1. Example: a carnivore of size 5 and a
                    // species of size 2 leave a gap of 3, which fails the test of at most 2; size
                    // 3 would pass.
                    int carnivoreBodySize = currentBsCarnivore != null ? currentBsCarnivore.BodySize : 1;
                    int bsGap = (carnivoreBodySize - species.BodySize);
                    bool defensePassesBsTest = bsGap <= 2;
                    return defensePassesBsTest;
                }
                else if (threatenedBySC)
                {
                    // BS is less than defenseThreshold and is in threat of Species with highest carnivore risk
                    // This combination means BS is a target for defense.
                    // Determine size of BS for defense by comparing it to similarly targeted species size:
                    float recipientSpeciesSize = _speciesScoresheets[species].HighestRiskSpeciesBodysize;
                    float recipientSpeciesRiskScore = _speciesScoresheets[species].HighestRiskSpeciesScore;
                    // The values come from ScoreCarnivoreRisk in the first pass. Example: a
                    // recorded highest-risk size of 4, a score above the threshold and a species
                    // of size 2 give a gap of 2, so growth is approved.
                    bool addDefenseToBs = recipientSpeciesRiskScore > MatchHighestRiskSpeciesBSRiskScoreThresholdProperty
                        && recipientSpeciesSize > 1
                        && recipientSpeciesSize - species.BodySize <= 2;
                    return addDefenseToBs;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks seven defensive card types; holding any one makes ShouldAddBSAsDefense refuse
        /// growth.
        /// </summary>
        private bool HasDefenseInHand()
        {
            // given a bs with no defense,
            // determine if defense is somewhere in hand. If so, don't add 
            // this is often worth waiting for then adding it with a defense.
            if (AIPlayer.HasCardWithType("Burrowing") || AIPlayer.HasCardWithType("Climbing")
                || AIPlayer.HasCardWithType("DefensiveHerding") || AIPlayer.HasCardWithType("HardShell")
                || AIPlayer.HasCardWithType("Horns") || AIPlayer.HasCardWithType("Symbiosis") || AIPlayer.HasCardWithType("WarningCall"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scores adding one population, or returns the sentinel at the maximum population or when
        /// the intermediate intake and defense conditions fail. The score is a base plus weighted
        /// intake, minus weighted existing population, plus module scores, a starting-half adder
        /// and extra-feeding-turn adders for non-carnivores.
        /// </summary>
        private float ScorePopulation(ISpecies species)
        {
            float populationScore = 0f;
            float defenseScore = _speciesScoresheets[species].DefenseScore;
            float intakeScore = _speciesScoresheets[species].IntakeScore;
            float carnivoreRisk = IsIntermediate ? GetSpeciesScoresheet(species).CarnivoreRiskScore : 0f;
            bool popThresholdOverride = false;
            for (int i = 0; i < species.Traits.Count; i++)
            {
                Card trait = species.Traits[i];
                if (trait != null)
                {
                    bool? traitOverride = _internalCardModules[trait.CardType].GetPopulationThresholdOverride(species);
                    if (traitOverride != null)
                    {
                        popThresholdOverride = popThresholdOverride || traitOverride.Value;
                    }

                }
            }

            bool firstPlayerOrAdvanced = !IsIntermediate || _playerScoresheet.IsFirstRound || popThresholdOverride;
            // Intake passes when population is below the minimum, intake reaches its threshold, or
            // this is the species picked for extra feeding turns.
            bool playIfHighIntake = species.Population < PopulationIntakeMinimumProperty ||
                                    intakeScore >= PopulationIntakeThresholdProperty ||
                                    _playerScoresheet.MaxIntakeSpeciesForPopulation == species;
            // Parsed as (low risk and last to act) or defense at least PopulationMinimumDefense.
            bool playIfLateOrHighDefense = carnivoreRisk < PopulationCarnivoreRiskThresholdProperty &&
                                           _playerScoresheet.PlayerTurnIndex == EvoManager.Instance.TotalPlayers - 1 ||
                                           defenseScore >= PopulationMinimumDefenseProperty;
            if (species.Population < EvoManager.Instance.EvoAPI.MaximumPopulation)
            {
                if (firstPlayerOrAdvanced || (playIfHighIntake && playIfLateOrHighDefense))
                {
                    // Example: base 1, intake 2 at weight 0.5 and population 3 at weight 0.2 give
                    // 1 + 1 - 0.6 = 1.4 before module scores.
                    populationScore += PopulationBaseProperty;
                    populationScore += intakeScore * PopulationIntakeProperty;
                    populationScore -= species.Population * PopulationExistingProperty;

                    for (int i = 0; i < _internalCardModuleList.Count; ++i)
                    {
                        populationScore += _internalCardModuleList[i].GetPopulationScore(species);
                    }

                    // Example: with 4 players, indices 0 and 1 get the starting-player adder.
                    if (IsIntermediate && _playerScoresheet.PlayerTurnIndex < EvoManager.Instance.TotalPlayers / 2)
                    {
                        populationScore += PopulationStartingPlayerProperty;
                    }

                    if (!species.IsCarnivore())
                    {
                        populationScore += ScoreExcessFeedingTurnsForNewPop(species);
                    }

                    return populationScore;
                }
            }
            return MINIMUM_SCORE;
        }

        private float ScoreExcessFoodForNewSpeciesAndNewPop()
        {
            if (IsIntermediate)
            {
                switch (_playerScoresheet.ExcessFoodScenario)
                {
                    case ExcessFoodScenario.VeryHigh:
                        return PopAdderExcessFoodVeryHighProperty;
                    case ExcessFoodScenario.High:
                        return PopAdderExcessFoodHighProperty;
                    case ExcessFoodScenario.Mid:
                        return PopAdderExcessFoodMidProperty;
                    case ExcessFoodScenario.Low:
                        return PopAdderExcessFoodLowProperty;
                    case ExcessFoodScenario.Invalid:
                        return PopAdderExcessFoodLowProperty;
                    default:
                        return 0.0f;
                }
            }
            return 0f;
        }

        /// <summary>
        /// Only the species picked by GetMaxIntakeSpeciesToAddPopulation gains; two or more extra
        /// turns give the larger adder, exactly one the smaller.
        /// </summary>
        private float ScoreExcessFeedingTurnsForNewPop(ISpecies species)
        {
            if (species == _playerScoresheet.MaxIntakeSpeciesForPopulation)
            {
                if (_playerScoresheet.EstimatedExtraFeedingTurns > 1)
                {
                    return ExtraTwoFeedingTurnsSpeciesProperty;
                }
                else if (_playerScoresheet.EstimatedExtraFeedingTurns > 0)
                {
                    return ExtraOneFeedingTurnSpeciesProperty;
                }
            }
            return 0.0f;
        }

        /// <summary>
        /// Same banding as for population, applied to a new species whichever species it would be.
        /// </summary>
        private float ScoreExcessFeedingTurnsForNewSpecies()
        {
            if (_playerScoresheet.EstimatedExtraFeedingTurns > 1)
            {
                return ExtraTwoFeedingTurnsSpeciesProperty;
            }
            else if (_playerScoresheet.EstimatedExtraFeedingTurns > 0)
            {
                return ExtraOneFeedingTurnSpeciesProperty;
            }
            return 0.0f;
        }

        /// <summary>
        /// Returns one discard score per trait slot, in slot order, so ScoreCardForTraitPlay can
        /// index it by slot. An empty slot scores 0, a face-down trait in intermediate mode scores
        /// the sentinel, and other traits score through ScoreTraitDiscard.
        /// </summary>
        private List<float> ScoreSpeciesTraitDiscard(ISpecies species)
        {
            List<float> discardScores = new List<float>();

            for (int i = 0; i < species.Traits.Count; ++i)
            {
                Card trait = species.Traits[i];
                if (trait != null)
                {
                    // Outside intermediate mode every trait is scored as if face up.
                    if (!IsIntermediate || species.HasFaceUpTrait(trait.CardType))
                    {
                        discardScores.Add(ScoreTraitDiscard(trait, species));
                        continue;
                    }
                }

                if (trait == null)
                {
                    discardScores.Add(0f);
                }
                else
                {
                    discardScores.Add(MINIMUM_SCORE);
                }
            }

            return discardScores;
        }

        /// <summary>
        /// Same weighted sum as ScoreTrait, but the modules are asked for the value of removing the
        /// trait, and there is no penalty or threshold.
        /// </summary>
        private float ScoreTraitDiscard(Card card, ISpecies species)
        {
            ICardAIModule module = _internalCardModules[card.CardType];
            float attackScore = module.GetTraitAttackScore(card, species, true);
            float defenseScore = module.GetTraitDefenseScore(card, species, true);
            float intakeScore = module.GetTraitIntakeScore(card, species, true);
            float populationScore = module.GetTraitPopulationScore(card, species, true);

            float outScore = AttackWeightProperty * attackScore + DefenseWeightProperty * defenseScore + IntakeWeightProperty * intakeScore + PopulationWeightProperty * populationScore;
            return outScore;
        }

        /// <summary>
        /// Sums what each trait on the species reports for taking no action; a species without
        /// traits scores 0.
        /// </summary>
        private float ScoreNoAction(ISpecies species)
        {
            float actionScore = 0f;

            for (int i = 0; i < species.Traits.Count; ++i)
            {
                Card trait = species.Traits[i];
                if (trait != null)
                {
                    actionScore += _internalCardModules[trait.CardType].GetNoActionScore(species);
                }
            }
            return actionScore;
        }

        /// <summary>
        /// Sums trait feeding priorities. For non-carnivores it adds a bonus for vulnerable species
        /// when excess food is expected, or the low-food rules otherwise.
        /// </summary>
        private float ScoreFeedingPriority(ISpecies species)
        {
            float feedingScore = 0f;
            for (int i = 0; i < species.Traits.Count; ++i)
            {
                Card trait = species.Traits[i];
                if (trait != null)
                {
                    feedingScore += _internalCardModules[trait.CardType].GetFeedingPriorityScore(species);
                }
            }

            // Vulnerable means defense at or below DefenseThresholdProperty; defended herbivores
            // get no bonus when food is plentiful.
            if (!species.IsCarnivore())
            {
                if (_playerScoresheet.ExcessFood > 0)
                {
                    if (_speciesScoresheets[species].DefenseScore <= DefenseThresholdProperty)
                    {
                        feedingScore += FeedingExcessFoodVulnerableFirstProperty;
                    }
                }
                else if (_playerScoresheet.ExcessFood <= 0)
                {
                    feedingScore += ScoreForLowExcessFood(species);
                }
            }
            return feedingScore;
        }

        /// <summary>
        /// Applies the low-food feeding rules. When the best intake is below 2 every species gets a
        /// per-hunger share plus defended and starving bonuses. At exactly 2 with at most 6 food,
        /// starving species and starving cooperation partners get starvation bonuses.
        /// </summary>
        private float ScoreForLowExcessFood(ISpecies species)
        {
            float feedingScore = 0f;
            if (_playerScoresheet.MaxIntake < 2)
            {
                // Example: a hunger of 3 gives three times the weight, so hungrier species rank
                // higher.
                feedingScore += FeedingNoExcessFoodLowMaxIntakeFeedEachSpeciesOnceProperty * species.GetHunger();
                if (_speciesScoresheets[species].DefenseScore > DefenseThresholdProperty)
                {
                    feedingScore += FeedingNoExcessFoodLowMaxIntakeFeedEachSpeciesOnceDefendedFirstProperty;
                }
                if (species.GetFoodOnPopulation() == 0)
                {
                    feedingScore += FeedingNoExcessFoodLowMaxIntakeFeedEachSpeciesOnceStarvingFirstProperty;
                }
            }
            else if (_playerScoresheet.MaxIntake == 2 && EvoManager.Instance.EvoAPI.WateringHole.GetFood() <= 6)
            {
                // A species with no food on its population gets the starvation bonus, a defended
                // bonus and a per-body-size share.
                if (species.GetFoodOnPopulation() == 0)
                {
                    feedingScore += FeedingStarvationProperty;
                    if (_speciesScoresheets[species].DefenseScore > DefenseThresholdProperty)
                    {
                        feedingScore += FeedingStarvationDefendedFirstProperty;
                    }
                    feedingScore += FeedingStarvationBodySizeFirstProperty * species.BodySize;
                }
                // Example: a chain of three where the second and third have no food adds the
                // starvation bonus twice; the head, at index 0, is skipped because it was scored
                // above.
                if (species.HasTrait("CoOperation"))
                {
                    _coopChainSpecies.Clear();
                    CooperationChainIntakeForFeeding(_coopChainSpecies, species, species.IsCarnivore());
                    for (int i = 0; i < _coopChainSpecies.Count; ++i)
                    {
                        if (i != 0 && _coopChainSpecies[i].GetFoodOnPopulation() == 0)
                        {
                            feedingScore += FeedingStarvationProperty;
                        }
                    }
                }
            }
            return feedingScore;
        }

        // Attack Priority:
        // - defended / not defended
        // - Body Size
        // - How much food we'll get
        // - personality/leader
        // hungry species on their feet HAVE to be taken care of before this species
        private float ScoreAttackPriority(ISpecies carnivore, ISpecies prey)
        {
            // Sums trait priorities on the prey, then adds the prey's body size beyond the
            // carnivore's current food capacity, weighted intake, the leader adder, hungry-prey
            // adders and an own-species adder.
            float score = 0f;
            for (int i = 0; i < prey.Traits.Count; ++i)
            {
                Card trait = prey.Traits[i];
                if (trait != null)
                {
                    score += _internalCardModules[trait.CardType].GetAttackPriorityScore(carnivore, prey, _attackInfo);
                }
            }

            // The owner is needed for the leader adder and for the hungry-species rule.
            IPlayer owner = EvoManager.Instance.EvoAPI.GetPlayerWithSpecies(prey);
            // Example: prey of body size 4 against a carnivore that can still eat 2 adds 2; a
            // smaller prey adds 0.
            score += Mathf.Max(prey.BodySize - carnivore.GetCurrentFoodCapacity(), 0);

            // attack target which gives highest feeding turn increase
            score += ScoreSpeciesCurrentIntake(prey) * AttackIntakeProperty; //prioritize higher attack traits

            // randomize leader attack
            if (owner != AIPlayer && _playerScoresheet.CurrentLeaderProbability < FeedingAttackLeaderProbabilityProperty)
            {
                // Scales with the owner's total score, so the player with the higher score draws
                // more of this bonus.
                score += owner.GetTotalScore() * AttackLeaderProperty;
            }

            // prioritize attacking human species with excess food
            if (PlayerScoresheet.ExcessFood > 0 && !prey.IsCarnivore() && prey.IsHungry() && prey.HasAvailableFood() && !AIPlayer.AllSpecies.Contains(prey))
            {
                // Applies only to other players' hungry, non-carnivore prey that still has food
                // available while excess food is expected.
                score += AttackHungrySpeciesProperty;
            }

            // Own prey that can still eat gets AttackOwnSpecies instead.
            if (AIPlayer.AllSpecies.Contains(prey) && prey.HasAvailableFood())
            {
                score += AttackOwnSpeciesProperty;
            }

            return score;
        }

        /// <summary>
        /// Adds the species' own trait intake scores with the neighbor flag false, then asks traits
        /// on the species to the left and right for their effect on it with the flag true.
        /// </summary>
        private float ScoreSpeciesCurrentIntake(ISpecies species)
        {
            float intakeScore = 0f;
            for (int j = 0; j < species.Traits.Count; ++j)
            {
                Card trait = species.Traits[j];
                if (trait != null)
                {
                    intakeScore += _internalCardModules[trait.CardType].GetCurrentIntakeScore(species, false);
                }
            }

            // End species have a null neighbor on one side, which is skipped.
            ISpecies leftOfSpecies = species.GetSpeciesToLeft();

            if (leftOfSpecies != null)
            {
                for (int j = 0; j < leftOfSpecies.Traits.Count; ++j)
                {
                    Card trait = leftOfSpecies.Traits[j];
                    if (trait != null)
                    {
                        intakeScore += _internalCardModules[trait.CardType].GetCurrentIntakeScore(species, true);
                    }
                }
            }

            ISpecies rightOfSpecies = species.GetSpeciesToRight();

            if (rightOfSpecies != null)
            {
                for (int j = 0; j < rightOfSpecies.Traits.Count; ++j)
                {
                    Card trait = rightOfSpecies.Traits[j];
                    if (trait != null)
                    {
                        intakeScore += _internalCardModules[trait.CardType].GetCurrentIntakeScore(species, true);
                    }
                }
            }

            return intakeScore;
        }

        /// <summary>
        /// Adds the species' own trait defense scores, then the neighbors' contributions with the
        /// neighbor flag true.
        /// </summary>
        private float ScoreSpeciesCurrentDefense(ISpecies species, bool considerBS)
        {
            float defenseBaseScore = 0f;

            for (int j = 0; j < species.Traits.Count; ++j)
            {
                Card trait = species.Traits[j];
                if (trait != null)
                {
                    // With the flag false the Carnivore trait's own defense score is skipped.
                    if (considerBS || !trait.CardType.Equals("Carnivore"))
                    {
                        defenseBaseScore += _internalCardModules[trait.CardType].GetCurrentDefenseScore(species, false);
                    }
                }
            }

            ISpecies leftOfSpecies = species.GetSpeciesToLeft();

            if (leftOfSpecies != null)
            {
                for (int j = 0; j < leftOfSpecies.Traits.Count; ++j)
                {
                    Card trait = leftOfSpecies.Traits[j];
                    if (trait != null)
                    {
                        defenseBaseScore += _internalCardModules[trait.CardType].GetCurrentDefenseScore(species, true);
                    }
                }
            }

            ISpecies rightOfSpecies = species.GetSpeciesToRight();

            if (rightOfSpecies != null)
            {
                for (int j = 0; j < rightOfSpecies.Traits.Count; ++j)
                {
                    Card trait = rightOfSpecies.Traits[j];
                    if (trait != null)
                    {
                        defenseBaseScore += _internalCardModules[trait.CardType].GetCurrentDefenseScore(species, true);
                    }
                }
            }

            return defenseBaseScore;
        }

        /// <summary>
        /// Determines whether or not there are any potential attack traits in hand.
        /// </summary>
        public bool HasPotentialAttackTraits()
        {
            for (int i = 0; i < AIPlayer.CardsInHand.Count; ++i)
            {
                Card card = AIPlayer.CardsInHand[i];
                if (_internalCardModules[card.CardType].IsPotentialAttackTrait())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sums the defense other hand cards could give a new species, skipping the card being
        /// scored, then adds what traits on the end species the new one would sit beside report.
        /// The AI must own at least one species.
        /// </summary>
        public float GetPotentialDefenseForNewSpecies(Card card, bool rightSide)
        {
            float defenseScore = 0f;
            for (int i = 0; i < AIPlayer.CardsInHand.Count; ++i)
            {
                Card newCard = AIPlayer.CardsInHand[i];
                if (newCard != card) // skip evaluating the trait that's currently going through score
                {
                    defenseScore += _internalCardModules[newCard.CardType].GetPotentialDefenseForNewSpecies(rightSide);
                }
            }

            ISpecies adjacentSpecies = rightSide ? AIPlayer.AllSpecies[AIPlayer.AllSpecies.Count - 1] : AIPlayer.AllSpecies[0];

            for (int j = 0; j < adjacentSpecies.Traits.Count; ++j)
            {
                if (adjacentSpecies.Traits[j] != null)
                {
                    defenseScore += _internalCardModules[adjacentSpecies.Traits[j].CardType].GetPotentialDefenseForNewSpeciesFromAdjacentSpecies(adjacentSpecies);
                }
            }
            return defenseScore;
        }

        /// <summary>
        /// Like the defense estimate but without neighbor traits.
        /// </summary>
        public float GetPotentialIntakeForNewSpecies(Card card, bool rightSide)
        {
            float intakeScore = 0f;
            for (int i = 0; i < AIPlayer.CardsInHand.Count; ++i)
            {
                Card newCard = AIPlayer.CardsInHand[i];
                if (newCard != card) // skip evaluating the trait that's currently going through score
                {
                    intakeScore += _internalCardModules[newCard.CardType].GetPotentialIntakeForNewSpecies(rightSide);
                }
            }

            return intakeScore;
        }

        //
        // Carnivore Scoring:
        //
        public CarnivoreAIModule CarnivoreAIModule
        {
            // Returns the registered Carnivore module clone cast to its concrete type.
            get { return _internalCardModules["Carnivore"] as CarnivoreAIModule; }
        }

        /// <summary>
        /// True when the hand holds more than one WarningCall card; see the undefended override.
        /// </summary>
        private bool GetTwoWCOverride()
        {
            return AIPlayer.HasMultipleCardsWithType("WarningCall");
        }

        /// <summary>
        /// Estimates how much food one carnivore could take under several attack scenarios. For
        /// each player and scenario it builds defense values and a defended flag per species, then
        /// adds probability-weighted body size times population for players acting before the AI,
        /// or a low-population estimate for others. Totals go to CarnivoreFood per scenario, or to
        /// NewCarnivoreFood.
        /// </summary>
        private void ScoreCarnivoreAttacks(ISpecies carnivore)
        {
            // Index of the carnivore in the AI's row, used to exclude it from its own target list.
            int speciesIndex = AIPlayer.AllSpecies.IndexOf(carnivore);
            int bsBase = carnivore.BodySize;
            int population = carnivore.Population;

            _existingCarnivores.Clear();
            EvoManager.Instance.EvoAPI.GetAllSpeciesWithFaceUpTrait("Carnivore", _existingCarnivores);

            bool hasExistingCarnivore = _existingCarnivores.Count > 0;

            AISpeciesScoresheet scoresheet = _speciesScoresheets[carnivore];

            // Built-in scenarios: current stats, one or two extra body size, and one extra
            // population.
            _attackScenarioList.Clear();
            _attackScenarioList.Add("Current");
            _attackScenarioList.Add("BodySizeOne");
            _attackScenarioList.Add("BodySizeTwo");
            _attackScenarioList.Add("Population");

            _attackScenarios.Clear();
            _attackScenarios.Add("Current", bsBase);
            _attackScenarios.Add("BodySizeOne", bsBase + 1);
            _attackScenarios.Add("BodySizeTwo", bsBase + 2);
            _attackScenarios.Add("Population", bsBase);

            _ignoreCarnivores.Clear();
            _ignoreCarnivores.Add("Current", false);
            _ignoreCarnivores.Add("BodySizeOne", false);
            _ignoreCarnivores.Add("BodySizeTwo", false);
            _ignoreCarnivores.Add("Population", false);

            _traitToUse.Clear();
            _traitToUse.Add("Current", null);
            _traitToUse.Add("BodySizeOne", null);
            _traitToUse.Add("BodySizeTwo", null);
            _traitToUse.Add("Population", null);

            // Body Size and Population are +1 if targeting carnivore has traits that affect BS and Population
            for (int i = 0; i < carnivore.Traits.Count; ++i)
            {
                // Each trait adds its attack bonus; the population scenario asks with population +
                // 1.
                Card trait = carnivore.Traits[i];
                if (trait != null)
                {
                    _attackScenarios["Current"] += _internalCardModules[trait.CardType].GetSpeciesAttackBonus(population);

                    _attackScenarios["BodySizeOne"] += _internalCardModules[trait.CardType].GetSpeciesAttackBonus(population);

                    _attackScenarios["BodySizeTwo"] += _internalCardModules[trait.CardType].GetSpeciesAttackBonus(population);

                    _attackScenarios["Population"] += _internalCardModules[trait.CardType].GetSpeciesAttackBonus((population + 1));
                    // CarnivoreModifier sums every trait's weight for this carnivore.
                    scoresheet.CarnivoreModifier += _internalCardModules[trait.CardType].GetCarnivoreTraitWeight(carnivore);
                }
            }

            // test carnivore with new attack traits
            for (int i = 0; i < AIPlayer.CardsInHand.Count; ++i)
            {
                Card card = AIPlayer.CardsInHand[i];
                // Each potential attack card adds two scenarios keyed by its type and its type
                // plus "PlusOne". ContainsKey stops a second copy of the same card from adding
                // keys a second time.
                if (_internalCardModules[card.CardType].IsPotentialAttackTrait() && !_attackScenarios.ContainsKey(card.CardType))
                {
                    _attackScenarioList.Add(card.CardType);
                    _attackScenarios.Add(card.CardType, _attackScenarios["Current"]);
                    _ignoreCarnivores.Add(card.CardType, true);
                    _traitToUse.Add(card.CardType, card.CardType);
                    _attackScenarios[card.CardType] += _internalCardModules[card.CardType].GetSpeciesAttackBonus(population);

                    _attackScenarioList.Add(card.CardType + "PlusOne");
                    _attackScenarios.Add(card.CardType + "PlusOne", _attackScenarios["Current"] + 1);
                    _ignoreCarnivores.Add(card.CardType + "PlusOne", true);
                    _traitToUse.Add(card.CardType + "PlusOne", card.CardType);
                    _attackScenarios[card.CardType + "PlusOne"] += _internalCardModules[card.CardType].GetSpeciesAttackBonus(population);
                }
            }

            // CarnivoreFood gets a 0 entry per scenario here, before "New" may be added, so "New"
            // has no entry and its food goes to PlayerScoresheet.NewCarnivoreFood.
            for (int i = 0; i < _attackScenarioList.Count; ++i)
            {
                scoresheet.CarnivoreFood.Add(_attackScenarioList[i], 0f);
            }

            // custom scenario for keeping a copy of face-up traits
            if (AIPlayer.CardsInHand.Count > 3 && PlayerScoresheet.NewCarnivoreFood == -999)
            {
                // The "New" scenario uses a fixed attack of 2 and is added only with more than
                // three cards in hand while NewCarnivoreFood still equals -999.
                _attackScenarioList.Add("New");
                _attackScenarios.Add("New", 2);
                _ignoreCarnivores.Add("New", false);
                _traitToUse.Add("New", null);
            }

            for (int i = 0; i < EvoManager.Instance.EvoAPI.Players.Count; ++i)
            {
                IPlayer player = EvoManager.Instance.EvoAPI.Players[i];
                // True when this player acts before the AI this round; a player acting later is
                // estimated differently below.
                bool lastPlayer = GetPlayerTurn(player.PlayerNum) < _playerScoresheet.PlayerTurnIndex;
                for (int j = 0; j < _attackScenarioList.Count; ++j)
                {
                    string scenario = _attackScenarioList[j];
                    List<int> defenses = new List<int>();
                    List<bool> attackable = new List<bool>();
                    for (int k = 0; k < player.AllSpecies.Count; ++k)
                    {
                        ISpecies spec = player.AllSpecies[k];
                        // The carnivore itself gets placeholder entries so the per-player lists
                        // stay aligned with species indexes.
                        if (AIPlayer.PlayerNum == player.PlayerNum && speciesIndex == k)
                        {
                            defenses.Add(0);
                            attackable.Add(false);
                        }
                        else
                        {

                            // Defense starts at body size and gains bonuses from face-up traits
                            // only.
                            bool hasDefenseVsCarnivore = false;
                            int defense = spec.BodySize;

                            for (int l = 0; l < spec.Traits.Count; ++l)
                            {
                                Card trait = spec.Traits[l];
                                if (trait != null && spec.HasFaceUpTrait(trait.CardType))
                                {
                                    defense += _internalCardModules[trait.CardType].GetSpeciesDefenseBonus(spec.BodySize, spec.Population);
                                    hasDefenseVsCarnivore = hasDefenseVsCarnivore || _internalCardModules[trait.CardType].GetDefenseActiveForPrey(carnivore, spec, _traitToUse[scenario]);
                                }
                            }

                            ISpecies adjacentSpecies = spec.GetSpeciesToLeft();
                            if (adjacentSpecies != null)
                            {
                                for (int k2 = 0; k2 < spec.Traits.Count; ++k2)
                                {
                                    Card trait = adjacentSpecies.Traits[k2];
                                    if (trait != null)
                                    {
                                        hasDefenseVsCarnivore = hasDefenseVsCarnivore || _internalCardModules[trait.CardType].GetDefenseActiveForPrey(carnivore, spec, _traitToUse[scenario]);
                                    }
                                }
                            }

                            ISpecies adjacentSpecies2 = spec.GetSpeciesToRight();
                            if (adjacentSpecies2 != null)
                            {
                                for (int k2 = 0; k2 < spec.Traits.Count; ++k2)
                                {
                                    Card trait = adjacentSpecies2.Traits[k2];
                                    if (trait != null)
                                    {
                                        hasDefenseVsCarnivore = hasDefenseVsCarnivore || _internalCardModules[trait.CardType].GetDefenseActiveForPrey(carnivore, spec, _traitToUse[scenario]);
                                    }
                                }
                            }

                            // An entry in attackable is true when any trait on the species or a
                            // neighbor reports defense against this carnivore; such species are
                            // skipped below.
                            defenses.Add(defense);
                            attackable.Add(hasDefenseVsCarnivore);
                        }
                    }

                    float finalScore = 0f;

                    // For players acting before the AI, each species beaten by the attack value
                    // and not flagged adds body size times population times a probability.
                    if (lastPlayer)
                    {
                        for (int k = 0; k < player.AllSpecies.Count; ++k)
                        {
                            ISpecies spec = player.AllSpecies[k];
                            if (AIPlayer.PlayerNum == player.PlayerNum && speciesIndex == k)
                            {
                                continue;
                            }
                            if (_attackScenarios[scenario] > defenses[k] && !attackable[k])
                            {
                                float probability = 1.0f;
                                // Face-down traits on the target lower the probability, unless
                                // carnivores already exist and the scenario does not ignore them.
                                if (spec.FaceDownTraits > 0 && (!hasExistingCarnivore || _ignoreCarnivores[scenario]))
                                {
                                    if (_traitToUse[scenario] != null && _internalCardModules[_traitToUse[scenario]].GetProbabilityAttackEnabled(_attackScenarios[scenario], defenses[k]))
                                    {
                                        probability = _internalCardModules[_traitToUse[scenario]].GetProbabilityAttackValue();
                                    }
                                    else
                                    {
                                        // Example: two face-down traits use
                                        // ProbabilityFaceDownTwo; one uses ProbabilityFaceDownOne.
                                        probability = spec.FaceDownTraits > 1 ? ProbabilityFaceDownTwoProperty : ProbabilityFaceDownOneProperty;
                                    }
                                    ISpecies adjacentSpecies = spec.GetSpeciesToLeft();
                                    ISpecies adjacentSpecies2 = spec.GetSpeciesToRight();
                                    bool hasDefenseLeft = adjacentSpecies != null && attackable[k - 1];
                                    bool hasDefenseRight = adjacentSpecies2 != null && attackable[k + 1];
                                    // Every module multiplies in its own factor, so a single
                                    // factor of 0 removes the target.
                                    for (int l = 0; l < _internalCardModuleList.Count; ++l)
                                    {
                                        probability *= _internalCardModuleList[l].GetProbabilityFaceDownDefended(spec, hasDefenseLeft, hasDefenseRight, _traitToUse[scenario]);
                                    }
                                }
                                else
                                {
                                    ISpecies adjacentSpecies = spec.GetSpeciesToLeft();
                                    ISpecies adjacentSpecies2 = spec.GetSpeciesToRight();
                                    bool hasDefenseLeft = adjacentSpecies != null && attackable[k - 1];
                                    bool hasDefenseRight = adjacentSpecies2 != null && attackable[k + 1];
                                    for (int l = 0; l < _internalCardModuleList.Count; ++l)
                                    {
                                        probability *= _internalCardModuleList[l].GetProbabilityUndefended(spec, hasDefenseLeft, hasDefenseRight, _traitToUse[scenario]);
                                    }
                                }

                                // Example: a target of body size 2 and population 3 at probability
                                // 0.5 adds 3.
                                finalScore += spec.BodySize * spec.Population * probability;
                            }
                        }
                    }
                    else
                    {
                        // For players acting after the AI, only the two lowest-population
                        // attackable species count, weighted by the two- and three-target
                        // probabilities.
                        int attackCount = 0;
                        // count of lowest species
                        int lowCount = EvoManager.Instance.EvoAPI.MaximumPopulation + 1;
                        int lowSpeciesAmount = 0;
                        // count of second lowest species
                        int secondLowCount = EvoManager.Instance.EvoAPI.MaximumPopulation + 1;
                        int secondLowSpeciesAmount = 0;

                        for (int k = 0; k < player.AllSpecies.Count; ++k)
                        {
                            ISpecies spec = player.AllSpecies[k];
                            if (AIPlayer.PlayerNum == player.PlayerNum && speciesIndex == k)
                            {
                                continue;
                            }
                            if (_attackScenarios[scenario] > defenses[k] && !attackable[k])
                            {
                                attackCount++;

                                // Example: populations 3, 1 and 2 with body sizes 2, 4 and 1 end
                                // with the lowest at population 1 (amount 4) and the second at
                                // population 2 (amount 2); three targets add 4 times
                                // ProbabilityAfterTwo plus 2 times ProbabilityAfterThree.
                                if (spec.Population < lowCount)
                                {
                                    secondLowCount = lowCount;
                                    secondLowSpeciesAmount = lowSpeciesAmount;

                                    lowCount = spec.Population;
                                    lowSpeciesAmount = spec.BodySize * spec.Population;
                                }
                                else if (spec.Population < secondLowCount)
                                {
                                    secondLowCount = spec.Population;
                                    secondLowSpeciesAmount = spec.BodySize * spec.Population;
                                }
                            }
                        }

                        // One attackable target adds nothing.
                        if (attackCount > 1)
                        {
                            finalScore += lowSpeciesAmount * ProbabilityAfterTwoProperty;
                            if (attackCount > 2)
                            {
                                finalScore += secondLowSpeciesAmount * ProbabilityAfterThreeProperty;

                            }
                        }
                    }

                    // "New" has no CarnivoreFood entry, so its total goes to the player sheet.
                    if (scenario.Equals("New"))
                    {
                        PlayerScoresheet.NewCarnivoreFood += finalScore;
                    }
                    else
                    {
                        scoresheet.CarnivoreFood[scenario] += finalScore;
                    }
                }
            }
        }

        /// <summary>
        /// Sums the risk that opponents pose to the target, or to a new species when target is
        /// null. Opponents acting before the AI add module risk plus body size, face-down count and
        /// face-down bonus for each face-down non-carnivore species. Opponents acting after add
        /// weighted body size and population, and watering-hole food adjusts the total.
        /// </summary>
        private float ScoreCarnivoreRisk(ISpecies target)
        {
            float carnivoreRisk = 0;
            int maxBodySize = 0;
            float maxRiskScore = 0.0f;
            float newRisk = 0.0f;
            int aiTurn = _playerScoresheet.PlayerTurnIndex;
            int opponentTurn = 0;

            for (int i = 0; i < EvoManager.Instance.EvoAPI.Players.Count; ++i)
            {
                IPlayer otherPlayer = EvoManager.Instance.EvoAPI.Players[i];
                if (otherPlayer != AIPlayer)
                {
                    opponentTurn = GetPlayerTurn(otherPlayer.PlayerNum);
                    // Turn order decides which estimate applies to this opponent's species.
                    bool playerTurnBefore = opponentTurn < aiTurn;
                    for (int j = 0; j < otherPlayer.AllSpecies.Count; ++j)
                    {
                        newRisk = 0.0f;
                        ISpecies opponentSpecies = otherPlayer.AllSpecies[j];
                        for (int k = 0; k < _internalCardModuleList.Count; ++k)
                        {
                            newRisk += _internalCardModuleList[k].GetCarnivoreRiskScore(opponentSpecies, target);
                        }
                        if (playerTurnBefore && !opponentSpecies.IsFaceUpCarnivore() && opponentSpecies.FaceDownTraits > 0)
                        {
                            // Example: body size 3 with two face-down traits adds 2 + 2 = 4 before
                            // the face-down bonus.
                            newRisk += Mathf.Max((opponentSpecies.BodySize -1), 0) + opponentSpecies.FaceDownTraits;
                            newRisk += ScoreCarnivoreRiskForFaceDownTraits(opponentSpecies, target);
                            carnivoreRisk += newRisk;
                            // On equal or higher risk the size is recorded, but maxBodySize only
                            // rises, so it tracks the largest size among species that set a new
                            // maximum.
                            if (maxRiskScore <= newRisk)
                            {
                                maxRiskScore = newRisk;
                                maxBodySize = Mathf.Max(maxBodySize, opponentSpecies.BodySize);
                            }
                        }
                        else if(!playerTurnBefore)
                        {
                            // Example: body size 3 and population 2 add 2 times
                            // CarnivoreRiskBodySize and 1 times CarnivoreRiskPopulation.
                            carnivoreRisk += Mathf.Max((opponentSpecies.BodySize - 1), 0) * CarnivoreRiskBodySizeProperty;
                            carnivoreRisk += Mathf.Max((opponentSpecies.Population - 1), 0) * CarnivoreRiskPopulationProperty;
                        }
                    }
                }
            }

            // The highest-risk figures are stored on the target's sheet for ShouldAddBSAsDefense;
            // a null target stores nothing.
            if (maxBodySize > 0 && target != null)
            {
                _speciesScoresheets[target].HighestRiskSpeciesBodysize = maxBodySize;
                _speciesScoresheets[target].HighestRiskSpeciesScore = maxRiskScore;
            }

            // An empty watering hole adds the empty adder, more than 3 food adds the full adder,
            // and 1 to 3 food adds neither.
            int wateringholeFood = EvoManager.Instance.EvoAPI.WateringHole.GetFood();
            if (wateringholeFood == 0)
            {
                carnivoreRisk += CarnivoreRiskWateringHoleEmptyProperty;
            }
            else if(wateringholeFood > 3)
            {
                carnivoreRisk += CarnivoreRiskWateringHoleFullProperty;
            }

            return carnivoreRisk;
        }

        /// <summary>
        /// Returns the single or multiple face-down risk adder when the species' threat beats the
        /// target's body size, or always when target is null.
        /// </summary>
        private float ScoreCarnivoreRiskForFaceDownTraits(ISpecies species, ISpecies target)
        {
            if (species.FaceDownTraits <= 0)
            {
                return 0;
            }
            float score = 0f;

            float riskScore = 0f;
            if (species.FaceDownTraits > 1)
            {
                riskScore = CarnivoreRiskTraitsMultipleFaceDownProperty;
            }
            else if (species.FaceDownTraits > 0)
            {
                riskScore = CarnivoreRiskTraitsSingleFaceDownProperty;
            }

            bool hasPackHunting = species.HasFaceUpTrait("PackHunting") && !species.IsFaceUpCarnivore();
            // Threat is population plus body size with two or more face-down traits or a face-up
            // PackHunting, otherwise body size alone. Example: body size 2, population 3, two
            // face-down traits give 5, beating a target of size 4.
            int bsRisk = species.FaceDownTraits > 1 || hasPackHunting ? species.Population + species.BodySize : species.BodySize;
            if (target != null)
            {
                // ScoreCarnivoreRisk only calls this for species that are not face-up carnivores,
                // so from there the plain body size is compared.
                int speciesBs = species.IsFaceUpCarnivore() ? target.BuffedBodySize : target.BodySize;

                if (bsRisk > speciesBs)
                {
                    score += riskScore;
                }
            }
            else
            {
                score += riskScore;
            }

            return score;
        }

        /// <summary>
        /// Position of the AI in this round's turn order, 0 being the starting player.
        /// </summary>
        public int GetPlayerTurn()
        {
            return GetPlayerTurn(AIPlayer.PlayerNum);
        }

        /// <summary>
        /// Example: with 4 players, starting player 3 and player 1, 1 - 3 = -2 wraps to 2.
        /// </summary>
        public int GetPlayerTurn(int numPlayer)
        {
            int playerTurn = numPlayer - EvoManager.Instance.EvoAPI.StartingPlayer;
            if (playerTurn < 0)
            {
                playerTurn += (EvoManager.Instance.EvoAPI.Players.Count);
            }
            return playerTurn;
        }

        /// <summary>
        /// Estimates the food available this round: watering-hole food plus this round's food card
        /// (or 2) plus an estimate for each opponent's card.
        /// </summary>
        private int EstimateFood(bool isTraitPlay)
        {
            int food = EvoManager.Instance.EvoAPI.WateringHole.GetFood();
            if (RoundFoodCard != null)
            {
                food += RoundFoodCard.FoodValue;
            }
            else
            {
                food += 2; // presume average food card
            }

            int playerCount = 0;
            for (int i = 0; i < EvoManager.Instance.EvoAPI.Players.Count; ++i)
            {
                IPlayer player = EvoManager.Instance.EvoAPI.Players[i];
                if (player != AIPlayer)
                {
                    playerCount++;
                    food += EstimateFoodFromOpponents(player, isTraitPlay);
                }
            }

            return food;
        }

        private int EstimateFoodFromOpponents(IPlayer player, bool isTraitPlay)
        {
            int opponentFoodEstimate = 0;
            Card playerFoodCard = EvoManager.Instance.EvoAPI.GetPlayerFoodCard(player);
            // Experts read the opponent's actual food card only during trait play; intermediate
            // players estimate it from the opponent's board; everyone else assumes 2.
            if (IsExpert && isTraitPlay)
            {
                opponentFoodEstimate += playerFoodCard.FoodValue;
            }
            else if (IsIntermediate)
            {
                opponentFoodEstimate += EstimateOpponentFoodForIntermediate(player);
            }
            else
            {
                opponentFoodEstimate += 2;// presume average food card
            }
            return opponentFoodEstimate;
        }

        /// <summary>
        /// Runs the food-score heuristic of CalculateFoodStrategy on an opponent's board and maps
        /// the result to an assumed food card of 5, 3 or -1.
        /// </summary>
        private int EstimateOpponentFoodForIntermediate(IPlayer player)
        {
            float foodScore = 0f;
            int estimatedScore = 0;
            int maxIntake = 0;

            for (int i = 0; i < player.AllSpecies.Count; ++i)
            {
                ISpecies species = player.AllSpecies[i];
                int intake = CooperationChainIntake(species, false);
                for (int j = 0; j < species.Traits.Count; ++j)
                {
                    if (species.Traits[j] != null)
                    {
                        foodScore += _internalCardModules[species.Traits[j].CardType].GetSpeciesFoodScoreFromActiveTrait(species, intake);
                    }
                }

                if (intake > maxIntake && !SpeciesHasFoodSourceTrait(species))
                {
                    maxIntake = intake;
                }
            }

            if (EvoManager.Instance.EvoAPI.WateringHole.GetFood() < HERBIVORE_FOOD_SOURCE_REQUIRED_THRESHOLD)
            {
                if (PlayerHasHerbivoreWithoutFoodSourceTrait(player))
                {
                    foodScore += ScoreNoFoodSourceOnHerbivore(maxIntake);
                }
            }

            // Unlike the AI's own estimate, the held-back card count is clamped at zero here.
            int remainingCards = Mathf.Max(player.CardsInHand.Count - 1, 0);
            foodScore += remainingCards * FoodScorePotentialPopPerCardProperty;

            foodScore += Mathf.Max(TotalPopulation(player), 0) * FoodCardPopulationProperty;

            int opponentTurn = GetPlayerTurn(player.PlayerNum);
            if (opponentTurn == 0)
            {
                foodScore += FoodCardStartingPlayerProperty;
            }
            else if (opponentTurn == EvoManager.Instance.TotalPlayers - 1)
            {
                foodScore += FoodCardLastPlayerProperty;
            }

            // The high and low thresholds match those used by ScoreFoodCards.
            if (foodScore > FoodScoreThresholdHighProperty)
            {
                estimatedScore = 5; // likely to play/feed herbivore so estimate high food card
            }
            else if (foodScore < FoodScoreThresholdLowProperty)
            {
                estimatedScore = -1; // likely to play/feed carnivore or play less food heavy specis, so estimate low food card
            }
            else
            {
                estimatedScore = 3; // average food card otherwise
            }

            return estimatedScore;
        }

        /// <summary>
        /// Positive when the estimate exceeds every player's combined requirement.
        /// </summary>
        private int EstimateExcessFood()
        {
            return _playerScoresheet.FoodEstimate - _playerScoresheet.FoodRequirementTotal;
        }

        /// <summary>
        /// Example: an estimate of 12 against a requirement of 7 gives 5; above the very-high
        /// threshold it is VeryHigh, and so on down, with Low for anything at or under the mid
        /// threshold.
        /// </summary>
        private ExcessFoodScenario EstimateExcessFoodScenario()
        {
            int excessFood = _playerScoresheet.FoodEstimate - _playerScoresheet.FoodRequirementTotal;
            if (excessFood > ExcessFoodThresholdVeryHighProperty)
            {
                return ExcessFoodScenario.VeryHigh;
            }
            else if (excessFood > ExcessFoodThresholdHighProperty)
            {
                return ExcessFoodScenario.High;
            }
            else if (excessFood > ExcessFoodThresholdMidProperty)
            {
                return ExcessFoodScenario.Mid;
            }
            return ExcessFoodScenario.Low;
        }

        // Calculate a feeding simulation as simplistic as I could get it
        // There won't be 100% matching scenarios of future food intake
        // Since it's not possible to know what AI will play during rounds 2/3
        // These scenarios depend greatly on what the AI's plans will be in terms of maximizing intake, 
        // which will vary from AI player to AI player.
        // Also any Cooperation chain species will muck feeding up a LOT.
        private int EstimateFeedingTurns(List<int> estimatedFeedingTurns)
        {
            // Simulates feeding in rounds: each player, in turn order, takes the smaller of its
            // max intake, its remaining requirement and the remaining food. The loop ends when
            // food runs out or a full round takes nothing. Leftover food is then banded into extra
            // feeding turns, and the list argument receives turns per player.
            int playerCount = EvoManager.Instance.EvoAPI.Players.Count;
            int foodEstimate = EstimateFood(true);
            float remainingFood = foodEstimate;
            float[] maxSpeciesIntake = new float[playerCount];
            float[] playerWateringHoleReq = new float[playerCount];
            int[] playerFeedingTurns = new int[playerCount];
            float turnIntake;
            float roundIntake;
            int turns = 0;
            int extraTurns = 0;
            int playerTurnStart = EvoManager.Instance.EvoAPI.StartingPlayer;
            for (int i = 0; i < playerCount; ++i)
            {
                estimatedFeedingTurns.Add(0);
                playerTurnStart++;
                if (playerTurnStart == playerCount)
                {
                    playerTurnStart = 0;
                }
                _maxIntakeSpecies.Clear();
                maxSpeciesIntake[i] = CalculateMaxIntakeSpeciesForPlayer(_maxIntakeSpecies) + AverageIntakeIncreaseProperty; // average intake increase from all starting species can be pretty low, so we can add a variable
                // Requirements are measured from the AI's turn position, as in
                // EstimateWateringHoleRequirement.
                playerWateringHoleReq[i] = EstimateWateringHoleRequirementForPlayer(EvoManager.Instance.EvoAPI.Players[i], _playerScoresheet.PlayerTurnIndex);
            }

            // Example: 10 food, two players with intake 2 and requirement 3: round one takes 4,
            // round two 2, round three 0 and stops with 4 food left, each player credited with two
            // turns.
            while (remainingFood > 0)
            {
                roundIntake = 0;
                playerTurnStart = EvoManager.Instance.EvoAPI.StartingPlayer;
                for (int i = 0; i < playerCount; ++i)
                {
                    turnIntake = Mathf.Min(maxSpeciesIntake[playerTurnStart], playerWateringHoleReq[playerTurnStart]);
                    turnIntake = Mathf.Min(turnIntake, remainingFood);

                    remainingFood -= turnIntake;
                    playerWateringHoleReq[playerTurnStart] -= turnIntake;
                    roundIntake += turnIntake;
                    if (turnIntake > 0)
                    {
                        estimatedFeedingTurns[playerTurnStart]++;
                    }
                    playerTurnStart++;

                    if (playerTurnStart == playerCount)
                    {
                        playerTurnStart = 0;
                    }
                }
                // Ends the loop once every requirement is met even though food remains, so the
                // leftover can be banded.
                if (roundIntake == 0)
                {
                    break;
                }
                turns++;
            }

            // Leftover food is compared with the raw ExcessFoodThreshold fields; above very high,
            // above high, or at least mid selects the matching adder, else 0.
            if (remainingFood > ExcessFoodThresholdVeryHigh)
            {
                extraTurns = ExtraFeedingTurnsVeryHighExcessFoodProperty;
            }
            else if (remainingFood > ExcessFoodThresholdHigh)
            {
                extraTurns = ExtraFeedingTurnsHighExcessFoodProperty;
            }
            else if (remainingFood >= ExcessFoodThresholdMid)
            {
                extraTurns = ExtraFeedingTurnsMidExcessFoodProperty;
            }

            return extraTurns;
        }

        /// <summary>
        /// Counts how many of the AI's estimated turns remain after its species are fed. It hands
        /// each turn to the highest-intake species with unfed capacity and stops once no herbivore
        /// needs food.
        /// </summary>
        private int EstimateExtraFeedingTurnsForPlayer()
        {
            _speciesUnfedPopulation.Clear();

            for (int i = 0; i < AIPlayer.AllSpecies.Count; ++i)
            {
                ISpecies species = AIPlayer.AllSpecies[i];
                // Each species starts with its maximum food capacity as unfed room.
                _speciesUnfedPopulation[species] = species.GetMaximumFoodCapacity();
            }

            int initialExtraTurns = PlayerScoresheet.EstimatedFeedingTurns[AIPlayer.PlayerNum] + PlayerScoresheet.EstimatedExtraFeedingTurns;
            int extraTurns = initialExtraTurns;
            // Example: 4 turns, species A with room 2 and B with room 1, A more defended: A, A,
            // then B empties all room, breaking before the third decrement and returning 2.
            for (int i = 0; i < initialExtraTurns; ++i)
            {
                ISpecies species = GetNextHighestIntakeUnfedSpecies(AIPlayer.AllSpecies);
                AssignFeedingTurnToSpecies(species);

                if (!HasUnfedPopulation())
                {
                    break;
                }

                extraTurns--;
            }

            return extraTurns;
        }

        /// <summary>
        /// Picks the species that would gain most from extra population: the highest
        /// cooperation-chain intake among species below the population maximum, ties going to
        /// higher defense. Returns null when the AI has no extra turns or no species qualifies.
        /// </summary>
        private ISpecies GetMaxIntakeSpeciesToAddPopulation()
        {
            int extraTurnsForPlayer = PlayerScoresheet.EstimatedExtraFeedingTurnsForPlayer;
            ISpecies maxSpeciesToAdd = null;
            int maxIntake = 0;
            if (extraTurnsForPlayer > 0)
            {
                for (int i = 0; i < AIPlayer.AllSpecies.Count; ++i)
                {
                    ISpecies species = AIPlayer.AllSpecies[i];
                    bool isFaceUpCarnivore = species.IsFaceUpCarnivore();
                    // Face-up carnivores count meat intake, so Foraging adds nothing and the
                    // watering-hole stop is skipped.
                    int intake = CooperationChainIntakeForFeeding(null, species, isFaceUpCarnivore);

                    ISpecies rightNeighborSpecies = species.GetSpeciesToRight();

                    if (rightNeighborSpecies != null && species.HasTrait("CoOperation") && species.Population > rightNeighborSpecies.Population)
                    {
                        // if a popped species is the leftmost species of a cooperation chain if its population is more than the right neighbor
                        // therefore there will be more food left for the species rightmost - say less is more here
                        continue;
                    }

                    if (species.Population < EvoManager.Instance.EvoAPI.MaximumPopulation)
                    {
                        // A tie replaces the pick only for a positive intake and strictly higher
                        // defense, so the first species keeps ties on equal defense.
                        if (intake > maxIntake)
                        {
                            maxSpeciesToAdd = species;
                            maxIntake = intake;
                        }
                        else if (intake == maxIntake && maxIntake > 0 && GetSpeciesScoresheet(maxSpeciesToAdd).DefenseScore < GetSpeciesScoresheet(species).DefenseScore)
                        {
                            maxSpeciesToAdd = species;
                            maxIntake = intake;
                        }
                    }
                }

                return maxSpeciesToAdd;
            }
            return null;
        }

        /// <summary>
        /// Only non-carnivores count; carnivores with room left do not keep the turn loop going.
        /// </summary>
        private bool HasUnfedPopulation()
        {
            for (int i = 0; i < AIPlayer.AllSpecies.Count; ++i)
            {
                ISpecies species = AIPlayer.AllSpecies[i];
                if (!species.IsCarnivore() && _speciesUnfedPopulation[species] > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A turn removes 2 room with Foraging or 1 without, never below 0, and passes a turn along
        /// the CoOperation chain to the right.
        /// </summary>
        private void AssignFeedingTurnToSpecies(ISpecies species)
        {
            _speciesUnfedPopulation[species] -= species.HasTrait("Foraging") ? 2 : 1;
            _speciesUnfedPopulation[species] = Mathf.Max(0, _speciesUnfedPopulation[species]);

            ISpecies rightNeighborSpecies = species.GetSpeciesToRight();
            if (species.HasTrait("CoOperation") && rightNeighborSpecies != null)
            {
                AssignFeedingTurnToSpecies(rightNeighborSpecies);
            }
        }

        /// <summary>
        /// Returns the unfed species with the highest feeding intake, ties going to higher defense,
        /// or null when none has positive intake.
        /// </summary>
        private ISpecies GetNextHighestIntakeUnfedSpecies(List<ISpecies> speciesList)
        {
            int highestIntake = 0;
            ISpecies highestSpecies = null;
            for (int i = 0; i < speciesList.Count; ++i)
            {
                ISpecies species = speciesList[i];
                if (_speciesUnfedPopulation[species] > 0)
                {
                    bool isFaceUpCarnivore = species.IsFaceUpCarnivore();
                    int intake = CooperationChainIntakeForFeeding(null, species, isFaceUpCarnivore);
                    // Intake here uses the species' real current capacity, not the simulated room
                    // in _speciesUnfedPopulation.
                    if (intake > highestIntake)
                    {
                        highestSpecies = species;
                        highestIntake = intake;
                    }
                    else if (intake == highestIntake && highestIntake > 0)
                    {
                        if (highestSpecies == null)
                        {
                            UnityEngine.Debug.Log("Max intake species null" + highestIntake);

                        }
                        else
                        {
                            if (species == null)
                            {
                                UnityEngine.Debug.Log("Species null");

                            }
                            if (GetSpeciesScoresheet(highestSpecies).DefenseScore < GetSpeciesScoresheet(species).DefenseScore)
                            {
                                highestSpecies = species;
                                highestIntake = intake;
                            }
                        }
                    }
                }
            }
            return highestSpecies;
        }

        /// <summary>
        /// Sums the watering-hole requirement for the AI alone or for every player, the AI
        /// included, measured from the AI's turn position.
        /// </summary>
        private int EstimateWateringHoleRequirement(bool playerOnly)
        {
            int req = 0;
            int aiTurn = _playerScoresheet.PlayerTurnIndex;

            // For one player a new list is built so the shared game list is left unchanged.
            List<IPlayer> players = playerOnly ? new List<IPlayer>() : EvoManager.Instance.EvoAPI.Players;
            if (playerOnly)
            {
                players.Add(AIPlayer);
            }

            for (int i = 0; i < players.Count; ++i)
            {
                IPlayer p = players[i];
                req += EstimateWateringHoleRequirementForPlayer(p, aiTurn);
            }
            return req;
        }

        /// <summary>
        /// Estimates how much food a player needs: total population, plus hand cards as potential
        /// population when it is the food card phase or when the player acts after the AI, minus
        /// food its traits generate.
        /// </summary>
        private int EstimateWateringHoleRequirementForPlayer(IPlayer player, int aiPlayerPosition)
        {
            int req = 0;
            int popFoodEstimate = TotalPopulation(player);
            int playerTurn = GetPlayerTurn(player.PlayerNum);
            if (EvoManager.Instance.EvoAPI.ActivePhase == Phase.FOOD_CARD || (EvoManager.Instance.EvoAPI.ActivePhase != Phase.FOOD_CARD && playerTurn > aiPlayerPosition))
            {
                // The per-card value is cast to int before multiplying, so 0.7 becomes 0 and 1.5
                // becomes 1. Example: population 5, 3 cards at 1.0 and 2 generated food give 6.
                popFoodEstimate += player.CardsInHand.Count * (int)FoodScorePotentialPopPerCardProperty; // they may play these trait cards
            }

            for (int i = 0; i < player.AllSpecies.Count; ++i)
            {
                ISpecies species = player.AllSpecies[i];
                for (int j = 0; j < species.Traits.Count; ++j)
                {
                    Card trait = species.Traits[j];
                    if (trait != null)
                    {
                        req += _internalCardModules[trait.CardType].GetGeneratedFoodScore(species);
                    }
                }
            }

            return popFoodEstimate - req;
        }

        /// <summary>
        /// Intake of one feeding turn along a CoOperation chain: 1 per species, plus 1 for Foraging
        /// on plant food. Example: a Foraging CoOperation species beside a plain one gives 2 + 1 =
        /// 3. Capacity is not checked.
        /// </summary>
        public int CooperationChainIntake(ISpecies species, bool meatFood)
        {
            int intake = 1;
            if (!meatFood && species.HasTrait("Foraging"))
            {
                intake += 1;
            }
            if (species.HasTrait("CoOperation") && species.GetSpeciesToRight() != null)
            {
                intake += CooperationChainIntake(species.GetSpeciesToRight(), meatFood);
            }

            return intake;
        }

        /// <summary>
        /// Like CooperationChainIntake but capped by each species' current food capacity and
        /// optionally recording the chain. A full species adds 0 and stops the chain; on plant food
        /// the chain also stops when the watering hole would be empty.
        /// </summary>
        public int CooperationChainIntakeForFeeding(List<ISpecies> coopChainSpecies, ISpecies species, bool meatFood)
        {
            int intake = 1;
            if (!meatFood && species.HasTrait("Foraging"))
            {
                intake++;
            }
            // Example: Foraging with room for 1 gives 1; a full species gives 0.
            intake = Mathf.Min(intake, species.GetCurrentFoodCapacity());

            if (coopChainSpecies != null && intake > 0)
            {
                coopChainSpecies.Add(species);
            }

            bool willFeedIfHerbi = true;
            if (!meatFood)
            {
                // Example: 1 food and an intake of 1 leave 0, which is not above zero, so the
                // chain is not followed; meat feeding always continues.
                willFeedIfHerbi = EvoManager.Instance.EvoAPI.WateringHole.GetFood() - intake > 0;
            }

            if (species.HasTrait("CoOperation") && species.GetSpeciesToRight() != null && intake > 0 && willFeedIfHerbi)
            {
                intake += CooperationChainIntakeForFeeding(coopChainSpecies, species.GetSpeciesToRight(), meatFood);
            }

            return intake;
        }

        /// <summary>
        /// Caps only the first species by capacity; the rest of the chain is counted uncapped. A
        /// full first species returns 0 and stops.
        /// </summary>
        public int StarvingSpeciesCooperationChainWillFeed(ISpecies species, bool meatFood)
        {
            int intake = 1;
            if (!meatFood && species.HasTrait("Foraging"))
            {
                intake += 1;
            }
            intake = Mathf.Min(intake, species.GetCurrentFoodCapacity());
            if (species.HasTrait("CoOperation") && species.GetSpeciesToRight() != null && intake > 0)
            {
                intake += CooperationChainIntake(species.GetSpeciesToRight(), meatFood);
            }

            return intake;
        }

        /// <summary>
        /// Returns the AI's largest feeding intake and fills the list with every species tied at
        /// it. The list is cleared whenever a larger value appears, so it holds only the final
        /// ties; species with 0 are gathered while nothing higher is found.
        /// </summary>
        public int CalculateMaxIntakeSpeciesForPlayer(List<ISpecies> maxIntakeSpecies)
        {
            int maxIntake = 0;
            for (int i = 0; i < AIPlayer.AllSpecies.Count; i++)
            {
                bool isFaceUpCarnivore = AIPlayer.AllSpecies[i].IsFaceUpCarnivore();
                int intake = CooperationChainIntakeForFeeding(null, AIPlayer.AllSpecies[i], isFaceUpCarnivore);
                if (intake > maxIntake)
                {
                    maxIntakeSpecies.Clear();
                    maxIntake = intake;
                    maxIntakeSpecies.Add(AIPlayer.AllSpecies[i]);
                }
                else if (intake == maxIntake)
                {
                    maxIntakeSpecies.Add(AIPlayer.AllSpecies[i]);
                }
            }
            return maxIntake;
        }

        /// <summary>
        /// A chain starts at a CoOperation species whose left neighbor is missing or lacks
        /// CoOperation.
        /// </summary>
        public bool IsFoodChainStart(ISpecies species)
        {
            if (species.HasTrait("CoOperation"))
            {
                ISpecies leftSpecies = species.GetSpeciesToLeft();

                if (leftSpecies == null)
                {
                    return true;
                }

                if (leftSpecies.HasTrait("CoOperation"))
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// A chain ends at a species without CoOperation whose left neighbor has it.
        /// </summary>
        public bool IsFoodChainEnd(ISpecies species)
        {
            ISpecies leftSpecies = species.GetSpeciesToLeft();
            return (leftSpecies != null && leftSpecies.HasTrait("CoOperation") && !species.HasTrait("CoOperation"));
        }

        /// <summary>
        /// True for every species after the head of a chain; the head itself returns false.
        /// </summary>
        public bool IsInFoodChain(ISpecies species)
        {
            ISpecies leftSpecies = species.GetSpeciesToLeft();

            return (leftSpecies != null && leftSpecies.HasTrait("CoOperation"));
        }

        /// <summary>
        /// Walks left while the left neighbor has CoOperation and returns the leftmost such link,
        /// or the species itself.
        /// </summary>
        public ISpecies FindFoodChainStart(ISpecies species)
        {
            ISpecies foodChainStart = species;
            ISpecies leftSpecies = species.GetSpeciesToLeft();

            if (leftSpecies != null && leftSpecies.HasTrait("CoOperation"))
            {
                foodChainStart = FindFoodChainStart(leftSpecies);
            }

            return foodChainStart;
        }

        /// <summary>
        /// True when any species in the list has PackHunting; an empty list returns false.
        /// </summary>
        public bool ActivePH(List<ISpecies> speciesList)
        {
            for (int i = 0; i < speciesList.Count; i++)
            {
                ISpecies species = speciesList[i];

                if (species.HasTrait("PackHunting"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Casts to the concrete AIPlayer type, so a non-AI player object throws
        /// InvalidCastException.
        /// </summary>
        public bool IsAIPersonality(AIPersonality personalityCheck)
        {
            var aiPlayer = ((AIPlayer)AIPlayer);
            return (aiPlayer.Personality == personalityCheck);
        }

        /// <summary>
        /// For the five card types checked here, only the earliest copy in hand is scored; every
        /// other card type always passes.
        /// </summary>
        private bool ShouldScoreDuplicateTrait(Card card)
        {
            // HasOtherCardWithType returns -1 if card does not exist
            if(card.CardType != "Carnivore" && card.CardType != "Ambush" 
                && card.CardType != "PackHunting" && card.CardType != "Intelligence"
                && card.CardType != "FatTissue")
            {
                return true;
            }

            // Example: Carnivore cards at hand indexes 1 and 4: the one at 1 sees 4 and scores,
            // the one at 4 sees 1 and does not.
            int cardIndex = AIPlayer.CardsInHand.IndexOf(card);
            int otherCardIndex = AIPlayer.HasOtherCardWithType(card);
            bool shouldScore = otherCardIndex == -1 || cardIndex < otherCardIndex;
            return shouldScore;
        }

        //
        // Utility
        //
        private int TotalPopulation(IPlayer player)
        {
            // Sum of population across the player's species; 0 when it has none.
            int population = 0;
            for (int i = 0; i < player.AllSpecies.Count; ++i)
            {
                population += player.AllSpecies[i].Population;
            }
            return population;
        }

        /// <summary>
        /// Returns the first species with the largest body size above 1, or null when none exceeds
        /// 1.
        /// </summary>
        public ISpecies GetHighestBodySizeOnOtherCarnivores(List<ISpecies> speciesList)
        {
            int maxBS = 1;
            ISpecies maxSpecies = null;

            for (int i = 0; i < speciesList.Count; i++)
            {
                ISpecies species = speciesList[i];

                if (species.BodySize > maxBS)
                {
                    maxBS = species.BodySize;
                    maxSpecies = species;
                }
            }

            return maxSpecies;
        }

        /// <summary>
        /// Largest body size minus the target's, over every species in play; the target counts
        /// itself, so a target in play yields at least 0, and no species at all leaves -999.
        /// </summary>
        public int GetMaxBodyDifference(ISpecies target)
        {
            int maxDiff = -999;
            for (int i = 0; i < EvoManager.Instance.EvoAPI.Players.Count; ++i)
            {
                IPlayer player = EvoManager.Instance.EvoAPI.Players[i];
                for (int j = 0; j < player.AllSpecies.Count; ++j)
                {
                    maxDiff = Mathf.Max(maxDiff, (player.AllSpecies[j].BodySize - target.BodySize));
                }
            }

            return maxDiff;
        }

        private bool AIPlayerHasHerbivoreWithoutFoodSourceTrait()
        {
            return PlayerHasHerbivoreWithoutFoodSourceTrait(AIPlayer);
        }

        /// <summary>
        /// True when the player has a non-carnivore lacking all four food-source traits.
        /// </summary>
        private bool PlayerHasHerbivoreWithoutFoodSourceTrait(IPlayer player)
        {
            for (int i = 0; i < player.AllSpecies.Count; ++i)
            {
                ISpecies species = player.AllSpecies[i];
                if (!species.IsCarnivore() && !SpeciesHasFoodSourceTrait(species))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Four trait types count as food sources: LongNeck, Carnivore, Scavenger and Intelligence.
        /// </summary>
        private bool SpeciesHasFoodSourceTrait(ISpecies species)
        {
            if (species.HasTrait("LongNeck") ||
                species.HasTrait("Carnivore") || 
                species.HasTrait("Scavenger") ||
                species.HasTrait("Intelligence"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Simulated unfed room per AI species, rebuilt by EstimateExtraFeedingTurnsForPlayer and
        /// read by the turn-assignment helpers.
        /// </summary>
        private Dictionary<ISpecies, int> _speciesUnfedPopulation = new Dictionary<ISpecies, int>();
        private List<ISpecies> _speciesCopy = new List<ISpecies>();
    }
}
