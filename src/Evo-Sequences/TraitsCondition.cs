/*
 * Passes only when the first player has exactly as many species as there are entries in Traits,
 * and species i has every trait named in the comma-separated entry i.
 */
using Evo;
using System.Collections.Generic;

namespace EvoSequence
{
    [System.Serializable]
    public sealed class TraitsCondition : ISequenceCondition
    {
        public List<string> Traits = new List<string>();
        
        public override void OnEnable()
        {
            if (Traits == null) Traits = new List<string>();
            base.hideFlags = UnityEngine.HideFlags.HideAndDontSave;
        }
        public override SequenceConditionType ConditionType
        {
            get
            {
                return SequenceConditionType.Traits;
            }
        }

        public override bool EvaluateCondition()
        {
            var player = EvoManager.Instance.EvoAPI.Players[0];

            // A count mismatch fails at once, because the loop below only runs while hasTraits is
            // true.
            bool hasTraits = (player.AllSpecies.Count == Traits.Count);
            

            for (int i = 0; hasTraits && i < player.AllSpecies.Count; i++)
            {
                var traits = Traits[i].Split(',');

                // An empty entry splits into a single empty string and is skipped, so it sets no
                // requirement for that species. For example, ["A,B", ""] requires A and B on the
                // first species and nothing on the second.
                if (traits.Length > 1 || string.IsNullOrEmpty(traits[0]) == false)
                {
                    for (int j = 0; j < traits.Length; j++)
                    {
                        hasTraits = hasTraits && player.AllSpecies[i].HasTrait(traits[j]);
                    }
                }
            }

            return hasTraits;
        }
    }
}
