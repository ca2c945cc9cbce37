/*
 * Per-player state for the AI, held as public fields that other code fills in and reads.
 * ClearScoresheet puts them back to their starting values so the same instance and its lists can
 * be reused.
 */
using Core.API;
using System.Collections.Generic;

namespace AI
{
    public class AIPlayerScoresheet
    {
        public float CurrentLeaderProbability;
        public float CurrentWarningCallProbability;
        public int CurrentRound;
        public List<int> EstimatedFeedingTurns = new List<int>();
        public int EstimatedExtraFeedingTurns;
        public int EstimatedExtraFeedingTurnsForPlayer;
        public int ExcessFood;
        public ExcessFoodScenario ExcessFoodScenario;
        public bool ExistingCarnivore;
        public int FoodEstimate;
        public int FoodRequirementPlayer;
        public int FoodRequirementTotal;
        public bool IsFirstRound;
        public int MaxIntake;
        public List<ISpecies> MaxIntakeSpecies = new List<ISpecies>();

        public ISpecies MaxIntakeSpeciesForPopulation;

        public float NewCarnivoreFood;
        public bool OpponentsHaveCarnivore;
        public int PlayerTurnIndex;
        public float RoundFoodScore;
        public bool TraitsFull;
        public int UndefendedSpeciesCount;
        public int UnfedSpeciesCount;

        /// <summary>
        /// Value NewCarnivoreFood gets on clear, marking that no new-carnivore food figure has been
        /// worked out yet.
        /// </summary>
        public const float NEW_CARNIVORE_NOT_CALCUATED = -999;

        public AIPlayerScoresheet()
        {
        }

        /// <summary>
        /// Most numbers go back to zero, but TraitsFull starts as true and ExcessFoodScenario as
        /// Invalid. ExcessFood, ExistingCarnivore and OpponentsHaveCarnivore are left untouched
        /// here and keep their previous values.
        /// </summary>
        public void ClearScoresheet()
        {
            CurrentLeaderProbability = 0.0f;
            CurrentWarningCallProbability = 0.0f;
            CurrentRound = 0;
            // Lists are emptied rather than replaced, so any code holding a reference to them
            // still sees the same instance.
            EstimatedFeedingTurns.Clear();
            EstimatedExtraFeedingTurns = 0;
            EstimatedExtraFeedingTurnsForPlayer = 0;
            ExcessFoodScenario = ExcessFoodScenario.Invalid;
            FoodEstimate = 0;
            FoodRequirementPlayer = 0;
            FoodRequirementTotal = 0;
            IsFirstRound = false;
            MaxIntake = 0;
            MaxIntakeSpecies.Clear();
            MaxIntakeSpeciesForPopulation = null;
            NewCarnivoreFood = NEW_CARNIVORE_NOT_CALCUATED;
            PlayerTurnIndex = 0;
            RoundFoodScore = 0;
            TraitsFull = true;
            UndefendedSpeciesCount = 0;
            UnfedSpeciesCount = 0;
        }
    }
}
