/*
 * Per-species scores for the AI. ResetScoresheet ties the sheet to one species and marks its
 * scores as unscored. Other code then fills the parallel prey lists and DiscardScores.
 * SelectPreyForFeeding and GetTraitToDiscard read those lists to pick a prey or a trait slot, so
 * they only give meaningful results after that filling.
 */
using Core.API;
using System.Collections.Generic;

namespace AI
{
    public class AISpeciesScoresheet
    {
        public ISpecies Species;

        public float BodySizeScore;
        public Dictionary<string, float> CarnivoreFood;
        public float CarnivoreModifier;
        public float CarnivoreRiskScore;
        public float DefenseScore;
        public float DefenseScoreFromTraits;
        public List<float> DiscardScores;
        public float FeedingScore;
        public int HighestRiskSpeciesBodysize;
        public float HighestRiskSpeciesScore;
        public float IntakeScore;
        public float NoActionScore;
        public float PopulationScore;
        public float PotentiallyVulnerable;
        /// <summary>
        /// Prey, PreyIntelligence and PreyScore are parallel lists read at the same index. The
        /// selection loop runs up to Prey.Count, so the other two lists must be at least as long.
        /// </summary>
        public List<ISpecies> Prey;
        public List<int> PreyIntelligence;
        public List<float> PreyScore;
        public bool UndefendedOverride;

        public const string CARNIVORE_CURRENT = "Current";
        public const string CARNIVORE_BODY_SIZE_ONE = "BodySizeOne";
        public const string CARNIVORE_BODY_SIZE_TWO = "BodySizeTwo";
        public const string CARNIVORE_NEW = "New";
        public const string CARNIVORE_POPULATION = "Population";
        public const string CARNIVORE_PLUS_ONE = "PlusOne";

        /// <summary>
        /// Only the initial capacity of the collections; they can still grow beyond it.
        /// </summary>
        public const int LIST_CAPACITY = 10;

        public AISpeciesScoresheet()
        {
            CarnivoreFood = new Dictionary<string, float>(LIST_CAPACITY);
            Prey = new List<ISpecies>(LIST_CAPACITY);
            PreyIntelligence = new List<int>(LIST_CAPACITY);
            PreyScore = new List<float>(LIST_CAPACITY);
        }

        public ISpecies SelectedPrey { get; private set; }
        public int SelectedIntelligence { get; private set; }
        public float SelectedScore { get; private set; }
        public bool CanDiscardTrait { get; private set; }
        public int TraitToDiscard { get; private set; }

        /// <summary>
        /// -9999 marks a score as not yet calculated. DiscardScores and the Selected* properties
        /// are not touched and keep whatever they held before.
        /// </summary>
        public void ResetScoresheet(ISpecies species)
        {
            Species = species;
            BodySizeScore = -9999f;
            CarnivoreModifier = 0.0f;
            DefenseScore = -9999f;
            FeedingScore = -9999f;
            HighestRiskSpeciesBodysize = 0;
            HighestRiskSpeciesScore = 0;
            IntakeScore = -9999f;
            NoActionScore = 0;
            PopulationScore = -9999f;
            PotentiallyVulnerable = 0;
            CarnivoreRiskScore = -9999f;
            UndefendedOverride = false;
            CarnivoreFood.Clear();
            Prey.Clear();
            PreyIntelligence.Clear();
            PreyScore.Clear();
        }

        /// <summary>
        /// Lower PreyIntelligence wins. The first prey is always taken, because
        /// SelectedIntelligence starts at int.MaxValue. After that, a prey with lower intelligence
        /// only takes over if its score is non-negative, and equal intelligence falls back to
        /// AIController.ShouldReplace. Example: A (intelligence 2, score -1) then B (intelligence
        /// 1, score -3) leaves A selected. With an empty Prey list, SelectedPrey keeps its old
        /// value.
        /// </summary>
        public void SelectPreyForFeeding()
        {
            SelectedScore = -9999f;
            SelectedIntelligence = int.MaxValue;

            for (int foodIndex = 0; foodIndex < Prey.Count; foodIndex++)
            {
                bool isStrickScoreBetter = AIController.ShouldReplace(PreyScore[foodIndex], SelectedScore);
                bool goodScore = PreyScore[foodIndex] >= 0.0f;
                if ((PreyIntelligence[foodIndex] < SelectedIntelligence && (SelectedIntelligence == int.MaxValue || goodScore))
                    || (PreyIntelligence[foodIndex] == SelectedIntelligence && isStrickScoreBetter))
                {
                    SelectedPrey = Prey[foodIndex];
                    SelectedIntelligence = PreyIntelligence[foodIndex];
                    SelectedScore = PreyScore[foodIndex];
                }
            }
        }

        /// <summary>
        /// Returns the index of the smallest score strictly above the -9999 marker. It returns -1
        /// when DiscardScores is null, empty or holds only markers. Because the comparison is
        /// strict, a tie keeps the first index: [-9999, 3, 1, 1] gives 2.
        /// </summary>
        public int GetTraitToDiscard()
        {
            int traitIndexToDiscard = -1;
            float discardScoreToReplace = float.PositiveInfinity;

            if (DiscardScores == null)
            {
                return traitIndexToDiscard;
            }

            for (int traitIndex = 0; traitIndex < DiscardScores.Count; traitIndex++)
            {
                if (DiscardScores[traitIndex] < discardScoreToReplace && DiscardScores[traitIndex] > -9999f)
                {
                    traitIndexToDiscard = traitIndex;
                    discardScoreToReplace = DiscardScores[traitIndex];
                }
            }

            return traitIndexToDiscard;
        }
    }
}
