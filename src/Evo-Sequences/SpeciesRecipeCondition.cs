/*
 * Checks the first player's species against a recipe of optional minimums for body size,
 * population and food on population, plus a comma-separated trait list. Each minimum applies only
 * when its Required flag is set. Depending on RequiredForAllSpecies, the check passes when any one
 * species meets every enabled requirement, or only when all species do.
 */
using Evo;
using UnityEngine;

namespace EvoSequence
{
    [System.Serializable]
    public sealed class SpeciesRecipeCondition : ISequenceCondition
    {
        public bool RequiredForAllSpecies;

        public bool BodySizeRequired;
        public int BodySizeRequirement;

        public bool PopulationRequired;
        public int PopulationRequirement;

        public bool TraitsRequired;
        public string TraitsRequirement;

        public bool FoodRequired;
        public int FoodRequirement;

        public override void OnEnable()
        {
            // HideAndDontSave keeps this object out of the hierarchy and out of saved scenes.
            base.hideFlags = HideFlags.HideAndDontSave;
        }

        public override SequenceConditionType ConditionType
        {
            get { return SequenceConditionType.SpeciesRecipe; }
        }

        public override bool EvaluateCondition()
        {
            var player = EvoManager.Instance.EvoAPI.Players[0];

            var traits = TraitsRequirement.Split(',');

            bool hasSpecies = true;

            for (int i = 0; i < player.AllSpecies.Count; i++)
            {
                // In any-species mode the flag is reset for each species, so one species failing
                // does not count against the next. In all-species mode it is never reset, so a
                // single failure stays false.
                if (RequiredForAllSpecies == false)
                    hasSpecies = true;

                if (BodySizeRequired)
                    hasSpecies = hasSpecies && player.AllSpecies[i].BodySize >= BodySizeRequirement;

                if (PopulationRequired)
                    hasSpecies = hasSpecies && player.AllSpecies[i].Population >= PopulationRequirement;

                for (int j = 0; (hasSpecies && TraitsRequired && j < traits.Length); j++)
                {
                    hasSpecies = hasSpecies && player.AllSpecies[i].HasTrait(traits[j]);
                }

                if (FoodRequired)
                    hasSpecies = hasSpecies && player.AllSpecies[i].GetFoodOnPopulation() >= FoodRequirement;

                // Example: with BodySizeRequirement 3 and body sizes 2 then 4, any-species mode
                // returns true here on the second species, while all-species mode ends false.
                if (hasSpecies && RequiredForAllSpecies == false)
                    return true;
            }

            // With no species at all, all-species mode returns true and any-species mode returns
            // false.
            if (RequiredForAllSpecies)
                return hasSpecies;
            else
                return false;
        }
    }
}
