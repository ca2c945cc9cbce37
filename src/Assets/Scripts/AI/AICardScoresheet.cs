/*
 * Scores every way the AI could play one card for a player. ResetScoresheet copies the player's
 * species, in order, into parallel score lists that start at -9999. Other code then fills in the
 * scores. SelectTraitPlayAction walks all options and records the best action, score, species and
 * slot. Reset must come before scoring, and scoring before selection.
 */
using Core.API;
using Evo;
using System.Collections.Generic;

namespace AI
{
    public class AICardScoresheet
    {
        public Core.API.Card Card;
        public List<ISpecies> Species;

        public List<float> BodySizeScore;
        public List<float> DiscardScore;
        public float FeedingDiscardScore;
        public float FoodCardScore;
        public float NewSpeciesLeftScore;
        public float NewSpeciesRightScore;
        public float NoActionScore;
        public List<float> PopulationScore;
        /// <summary>
        /// The outer index matches the Species list and the inner index is a trait slot.
        /// </summary>
        public List<List<float>> TraitScore;

        /// <summary>
        /// Also sets how many inner TraitScore lists exist. ResetScoresheet indexes TraitScore[i]
        /// for each species, so the player may have at most this many species.
        /// </summary>
        private const int LIST_CAPACITY = 5;

        public AICardScoresheet()
        {
            Species = new List<ISpecies>(LIST_CAPACITY);

            BodySizeScore = new List<float>(LIST_CAPACITY);
            DiscardScore = new List<float>(LIST_CAPACITY);
            PopulationScore = new List<float>(LIST_CAPACITY);
            TraitScore = new List<List<float>>(LIST_CAPACITY);

            for (int i = 0; i < LIST_CAPACITY; i++)
            {
                TraitScore.Add(new List<float>(3));
            }
        }

        public TraitPlayOptions SelectedAction { get; private set; }
        public float SelectedScore { get; private set; }
        public ISpecies SelectedSpecies { get; private set; }
        public int SelectedTraitSlot { get; private set; }

        /// <summary>
        /// Inner trait lists are refilled to exactly MaximumTraits entries. NoActionScore is set to
        /// 0 and serves as the baseline that the other options must beat. The Selected* properties
        /// are not cleared here.
        /// </summary>
        public void ResetScoresheet(Card card, IPlayer player)
        {
            Card = card;
            Species.Clear();
            BodySizeScore.Clear();
            DiscardScore.Clear();
            PopulationScore.Clear();

            for (int i = 0; i < player.AllSpecies.Count; i++)
            {
                Species.Add(player.AllSpecies[i]);
                BodySizeScore.Add(-9999f);
                DiscardScore.Add(-9999f);
                PopulationScore.Add(-9999f);
                TraitScore[i].Clear();
                for (int j = 0; j < EvoManager.Instance.EvoAPI.MaximumTraits; j++)
                {
                    TraitScore[i].Add(-9999f);
                }
            }

            FeedingDiscardScore = -9999f;
            FoodCardScore = -9999f;
            NewSpeciesLeftScore = -9999f;
            NewSpeciesRightScore = -9999f;
            NoActionScore = 0f;
        }

        /// <summary>
        /// Options are tried in a fixed order: new species left, then right, then each species'
        /// body size, population and trait slot. Each one takes over only when
        /// AIController.ShouldReplace prefers it over the current best. For None and AddSpecies,
        /// SelectedSpecies keeps whatever value it had.
        /// </summary>
        public void SelectTraitPlayAction()
        {
            SelectedAction = TraitPlayOptions.None;
            SelectedScore = NoActionScore;

            if (AIController.ShouldReplace(NewSpeciesLeftScore, SelectedScore))
            {
                SelectedAction = TraitPlayOptions.AddSpecies;
                SelectedScore = NewSpeciesLeftScore;
                // Slot 0 means a new species on the left and slot 1 on the right.
                SelectedTraitSlot = 0;
            }
            if (AIController.ShouldReplace(NewSpeciesRightScore, SelectedScore))
            {
                SelectedAction = TraitPlayOptions.AddSpecies;
                SelectedScore = NewSpeciesRightScore;
                SelectedTraitSlot = 1;
            }
            for (int i = 0; i < Species.Count; i++)
            {
                if (AIController.ShouldReplace(BodySizeScore[i], SelectedScore))
                {
                    SelectedAction = TraitPlayOptions.AddBodysize;
                    SelectedScore = BodySizeScore[i];
                    SelectedSpecies = Species[i];
                    SelectedTraitSlot = 0;
                }

                if (AIController.ShouldReplace(PopulationScore[i], SelectedScore))
                {
                    SelectedAction = TraitPlayOptions.AddPopulation;
                    SelectedScore = PopulationScore[i];
                    SelectedSpecies = Species[i];
                    SelectedTraitSlot = 0;
                }

                // A species already at MaximumTraits can only replace a trait, so every slot is
                // considered. Otherwise only the next free slot counts. With a maximum of 3 and
                // one trait present, only TraitScore[i][1] is checked, giving slot 1.
                int curTraitCount = Species[i].GetTotalTraits();
                if (curTraitCount >= EvoManager.Instance.EvoAPI.MaximumTraits)
                {
                    for (int traitSlot = 0; traitSlot < EvoManager.Instance.EvoAPI.MaximumTraits; traitSlot++)
                    {
                        if (AIController.ShouldReplace(TraitScore[i][traitSlot], SelectedScore))
                        {
                            SelectedAction = TraitPlayOptions.ReplaceTrait;
                            SelectedScore = TraitScore[i][traitSlot];
                            SelectedSpecies = Species[i];
                            SelectedTraitSlot = traitSlot;
                        }
                    }
                }
                else
                {
                    // curTraitCount is below MaximumTraits here, so the index stays within the
                    // inner list that ResetScoresheet filled.
                    if (AIController.ShouldReplace(TraitScore[i][curTraitCount], SelectedScore))
                    {
                        SelectedAction = TraitPlayOptions.AddTrait;
                        SelectedScore = TraitScore[i][curTraitCount];
                        SelectedSpecies = Species[i];
                        SelectedTraitSlot = curTraitCount;
                    }
                }
            }
        }
    }
}
