/*
 * Conditions a scripted sequence checks against the state of the player at index 0. Each is a
 * hidden ScriptableObject that reports its ConditionType and overrides EvaluateCondition; the base
 * passes with type None. The per-species list conditions pair list entry i with species i and fail
 * outright when the species count and list length differ. The food and fully-fed conditions fail
 * once after an AI action when FailOnAIAction is set. Every OnEnable override hides the asset and
 * replaces a null list with an empty one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EvoSequence {
    [Serializable]
    public sealed class SpeciesMaximumCondition  : ISequenceCondition
    {
        public int SpeciesMaximum;

        public override void OnEnable()
        {
            hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
        }

        public override SequenceConditionType ConditionType { get { return SequenceConditionType.SpeciesMaximum; } }

        public override bool EvaluateCondition()
        {
            // Passes when the species count is at most the maximum; a player with no species
            // passes any maximum of zero or more.
            return Evo.EvoManager.Instance.EvoAPI.Players[0].AllSpecies.Count <= SpeciesMaximum;
        }
    }

    [Serializable]
    public sealed class SpeciesMinimumCondition : ISequenceCondition
    {
        public int SpeciesMinimum;

        public override void OnEnable()
        {
            hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
        }

        public override SequenceConditionType ConditionType { get { return SequenceConditionType.SpeciesMinimum; } }

        public override bool EvaluateCondition()
        {
            // Passes when the player has at least SpeciesMinimum species.
            return Evo.EvoManager.Instance.EvoAPI.Players[0].AllSpecies.Count >= SpeciesMinimum;
        }
    }

    [Serializable]
    public sealed class BodySizeMaximumCondition : ISequenceCondition
    {
        public List<int> BodySizeMaximums;

        public override void OnEnable()
        {
            if (BodySizeMaximums == null)
                BodySizeMaximums = new List<int>();
            hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
        }

        public override SequenceConditionType ConditionType { get { return SequenceConditionType.BodySizeMaximum; } }

        public override bool EvaluateCondition()
        {
            var player = Evo.EvoManager.Instance.EvoAPI.Players[0];

            // The lengths must match before any entry is compared. Two species against [3] fails
            // at once; sizes 3 and 1 against [3, 2] pass.
            bool passed = player.AllSpecies.Count == BodySizeMaximums.Count;
            for (int i = 0; passed && i < player.AllSpecies.Count; i++)
                passed = passed && player.AllSpecies[i].BodySize <= BodySizeMaximums[i];

            return passed;
        }
    }

    [Serializable]
    public sealed class BodySizeMinimumCondition : ISequenceCondition
    {
        public List<int> BodySizeMinimums;

        public override void OnEnable()
        {
            if (BodySizeMinimums == null)
                BodySizeMinimums = new List<int>();
            hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
        }

        public override SequenceConditionType ConditionType { get { return SequenceConditionType.BodySizeMinimum; } }

        public override bool EvaluateCondition()
        {
            var player = Evo.EvoManager.Instance.EvoAPI.Players[0];

            // Each species must be at least as large as its paired entry, with the same length
            // rule as the maximum check.
            bool passed = player.AllSpecies.Count == BodySizeMinimums.Count;
            for (int i = 0; passed && i < player.AllSpecies.Count; i++)
                passed = passed && player.AllSpecies[i].BodySize >= BodySizeMinimums[i];

            return passed;
        }
    }

    [Serializable]
    public sealed class PopulationMaximumCondition : ISequenceCondition
    {
        public List<int> PopulationMaximums = new List<int>();

        public override void OnEnable()
        {
            if (PopulationMaximums == null)
                PopulationMaximums = new List<int>();
            hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
        }

        public override SequenceConditionType ConditionType { get { return SequenceConditionType.PopulationMaximum; } }

        public override bool EvaluateCondition()
        {
            var player = Evo.EvoManager.Instance.EvoAPI.Players[0];

            // Compares population per species with the same index pairing and length rule.
            bool passed = player.AllSpecies.Count == PopulationMaximums.Count;
            for (int i = 0; passed && i < player.AllSpecies.Count; i++)
                passed = passed && player.AllSpecies[i].Population <= PopulationMaximums[i];

            return passed;
        }
    }

    [Serializable]
    public sealed class PopulationMinimumCondition : ISequenceCondition
    {
        public List<int> PopulationMinimums = new List<int>();

        public override void OnEnable()
        {
            if (PopulationMinimums == null)
                PopulationMinimums = new List<int>();
            hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
        }

        public override SequenceConditionType ConditionType { get { return SequenceConditionType.PopulationMinimum; } }

        public override bool EvaluateCondition()
        {
            var player = Evo.EvoManager.Instance.EvoAPI.Players[0];

            // Each species' population must reach its paired minimum; a length mismatch fails.
            bool passed = player.AllSpecies.Count == PopulationMinimums.Count;
            for (int i = 0; passed && i < player.AllSpecies.Count; i++)
                passed = passed && player.AllSpecies[i].Population >= PopulationMinimums[i];

            return passed;
        }
    }

    [Serializable]
    public sealed class PopulationTotalCondition : ISequenceCondition
    {
        public int PopulationTotal;

        public override void OnEnable()
        {
            hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
        }

        public override SequenceConditionType ConditionType { get { return SequenceConditionType.PopulationTotal; } }

        public override bool EvaluateCondition()
        {
            var player = Evo.EvoManager.Instance.EvoAPI.Players[0];

            // Sums population over all species, so populations 2 and 3 meet a total of 5.
            int totalPopulation = 0;
            for (int i = 0; i < player.AllSpecies.Count; i++)
                totalPopulation += player.AllSpecies[i].Population;

            return totalPopulation >= PopulationTotal;
        }
    }

    [Serializable]
    public sealed class FoodMaximumCondition : ISequenceCondition
    {
        public List<int> FoodMaximums = new List<int>();

        public override void OnEnable()
        {
            if (FoodMaximums == null)
                FoodMaximums = new List<int>();
            hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
        }

        public override SequenceConditionType ConditionType { get { return SequenceConditionType.FoodMaximum; } }

        public override bool EvaluateCondition()
        {
            // A one-shot failure: clearing the flag lets the next evaluation check the real state
            // again.
            if (FailOnAIAction && DidAITakeAction)
            {
                DidAITakeAction = false;
                return false;
            }

            var player = Evo.EvoManager.Instance.EvoAPI.Players[0];

            bool passed = player.AllSpecies.Count == FoodMaximums.Count;
            // Compares GetFoodOnPopulation per species, with the same index pairing and length
            // rule.
            for (int i = 0; passed && i < player.AllSpecies.Count; i++)
                passed = passed && player.AllSpecies[i].GetFoodOnPopulation() <= FoodMaximums[i];

            return passed;
        }
    }

    [Serializable]
    public sealed class FoodMinimumCondition : ISequenceCondition
    {
        public List<int> FoodMinimums = new List<int>();

        public override void OnEnable()
        {
            if (FoodMinimums == null)
                FoodMinimums = new List<int>();
            hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
        }

        public override SequenceConditionType ConditionType { get { return SequenceConditionType.FoodMinimum; } }

        public override bool EvaluateCondition()
        {
            // Fails once after an AI action, then clears the flag, as in FoodMaximumCondition.
            if (FailOnAIAction && DidAITakeAction)
            {
                DidAITakeAction = false;
                return false;
            }

            var player = Evo.EvoManager.Instance.EvoAPI.Players[0];

            bool passed = player.AllSpecies.Count == FoodMinimums.Count;
            for (int i = 0; passed && i < player.AllSpecies.Count; i++)
                passed = passed && player.AllSpecies[i].GetFoodOnPopulation() >= FoodMinimums[i];

            return passed;
        }
    }

    [Serializable]
    public sealed class FullyFedCondition : ISequenceCondition
    {
        public override void OnEnable()
        {
            hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
        }

        public override SequenceConditionType ConditionType { get { return SequenceConditionType.FullyFed; } }

        public override bool EvaluateCondition()
        {
            // Shares the one-shot AI-action failure used by the food conditions.
            if (FailOnAIAction && DidAITakeAction)
            {
                DidAITakeAction = false;
                return false;
            }

            var player = Evo.EvoManager.Instance.EvoAPI.Players[0];

            bool fullyFed = true;
            // Passes when no species is hungry; a player with no species passes.
            for (int i = 0; fullyFed && i < player.AllSpecies.Count; i++)
                fullyFed = fullyFed && !player.AllSpecies[i].IsHungry();

            return fullyFed;
        }
    }

    [Serializable]
    public sealed class FoodCardCondition : ISequenceCondition
    {
        public int FoodCardDiscarded;
        public List<string> FoodCardFailures;
        
        private int _foodCardSelected;

        public override void OnEnable()
        {
            if (FoodCardFailures == null)
                FoodCardFailures = new List<string>();
            hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
        }

        /// <summary>
        /// Records the chosen index and picks its fail text. Indices past the end use the last
        /// entry, so index 5 with two entries uses entry 1.
        /// </summary>
        public void SelectFoodCard(int foodCardIndex)
        {
            this._foodCardSelected = foodCardIndex;
            if (FoodCardFailures.Count > 0)
                FailText = FoodCardFailures[foodCardIndex < FoodCardFailures.Count ? foodCardIndex : FoodCardFailures.Count - 1];
        }

        public override SequenceConditionType ConditionType { get { return SequenceConditionType.FoodCard; } }

        public override bool EvaluateCondition()
        {
            // Passes only when the recorded index equals FoodCardDiscarded; before SelectFoodCard
            // runs, the recorded index is 0.
            return _foodCardSelected == FoodCardDiscarded;
        }
    }

    [Serializable]
    public sealed class CardsRemainingCondition : ISequenceCondition
    {
        public bool RequireSpecificCards;
        public List<string> Cards = new List<string>();

        public override void OnEnable()
        {
            if (Cards == null)
                Cards = new List<string>();
            hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
        }

        public override SequenceConditionType ConditionType { get { return SequenceConditionType.CardsRemaining; } }

        public override bool EvaluateCondition()
        {
            var player = Evo.EvoManager.Instance.EvoAPI.Players[0];

            bool passed = true;
            // With specific cards required, the hand size must equal the list length. Each hand
            // card must also match a different list entry, so duplicates count. Hand [A, B]
            // against [A, A] fails: B matches nothing left.
            if (RequireSpecificCards)
            {
                passed = player.CardsInHand.Count == Cards.Count;
                List<int> alreadyChosen = new List<int>();
                for (int i = 0; passed && i < player.CardsInHand.Count; i++)
                {
                    for (int j = 0; j < Cards.Count; j++)
                    {
                        if (!alreadyChosen.Contains(j) && player.CardsInHand[i].CardType.Equals(Cards[j]))
                        {
                            alreadyChosen.Add(j);
                            break;
                        }
                    }
                    // After checking card i, alreadyChosen has i + 1 entries only if that card
                    // found a match.
                    passed = passed && i < alreadyChosen.Count;
                }
            }
            else
            {
                // Otherwise only the hand size matters: at least as many cards as listed, whatever
                // their types.
                passed = player.CardsInHand.Count >= Cards.Count;
            }

            return passed;
        }
    }

    /// <summary>
    /// Base asset type. Its defaults always pass and report None. FailText can be overwritten by
    /// FoodCardCondition.SelectFoodCard.
    /// </summary>
    [Serializable]
    public class ISequenceCondition : ScriptableObject
    {
        public virtual void OnEnable()
        {
            hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
        }

        public string FailText;
        public bool FailOnAIAction;

        public virtual SequenceConditionType ConditionType { get { return SequenceConditionType.None; } }

        /// <summary>
        /// Of these conditions, only the food and fully-fed ones read this flag, and they reset it
        /// after failing.
        /// </summary>
        public bool DidAITakeAction { get; set; }

        public virtual bool EvaluateCondition()
        {
            return true;
        }
    }
}
