/*
 * AI scoring for the Ambush card. Each tuning field is read through a property that adds the
 * matching value from AIModule.BaseAIModule's Ambush module when one is set, so the fields act as
 * offsets from that base. Carnivore weight is nonzero only for intermediate AI when some other
 * player has a species with face-up WarningCall. Attack score rewards a species that has Carnivore
 * and will keep it, and the no-action score is always 0.
 */
using System.Collections.Generic;
using Core.API;
using Core;
using Evo;

namespace AI
{
	public sealed class AmbushAIModule : BaseCardAIModule, ICardAIModule 
	{
		public float CarnivoreActive;
		public float CarnivoreWeight;
		public float NoActionValue;
		public float TraitValue;
        private List<ISpecies> _warningCallSpecies = new List<ISpecies>();
        
		public float CarnivoreActiveProperty
		{
			get
			{
				// Example: base CarnivoreActive 2 plus own 0.5 gives 2.5. With no base module the
				// result is just 0.5.
				return (AIModule.BaseAIModule == null ? CarnivoreActive : AIModule.BaseAIModule.AmbushModule.CarnivoreActive 
                    + CarnivoreActive);
			}
		}

		public float CarnivoreWeightProperty
		{
			get
			{
				return (AIModule.BaseAIModule == null ? CarnivoreWeight : AIModule.BaseAIModule.AmbushModule.CarnivoreWeight + CarnivoreWeight);
			}
		}

		public float NoActionValueProperty
		{
			get
			{
				return (AIModule.BaseAIModule == null ? NoActionValue : AIModule.BaseAIModule.AmbushModule.NoActionValue + NoActionValue);
			}
		}

		public float TraitValueProperty
		{
			get
			{
				return (AIModule.BaseAIModule == null ? TraitValue : AIModule.BaseAIModule.AmbushModule.TraitValue + TraitValue);
			}
		}

		public override string CardType { get { return "Ambush"; } }

		public override float GetCarnivoreTraitWeight(ISpecies species)
		{
			if (AIModule.IsIntermediate)
            {
                // The list is reused and cleared before each query, so counts never include
                // results from earlier calls.
                _warningCallSpecies.Clear();
                EvoManager.Instance.EvoAPI.GetOtherPlayerSpeciesWithFaceUpTrait("WarningCall", 
                     AIModule.AIPlayer, _warningCallSpecies);

                if (_warningCallSpecies.Count > 0)
                {
                    return CarnivoreWeightProperty;
                }
			}

			return 0;
		}

		public override bool IsPotentialAttackTrait()
		{
			return true;
		}

		public override float GetTraitAttackScore(Card trait, ISpecies species, bool discardCalculation)
		{
			float attackScore = 0;
			// A species without Carnivore, or one about to discard it, keeps a score of 0, and the
			// multiplier below leaves 0 unchanged.
			if (species.HasTrait ("Carnivore") && !IsGoingToDiscardTrait(species, "Carnivore"))
			{
				if (AIModule.IsIntermediate)
                {
                    attackScore += TraitValueProperty; // active value
					attackScore += AIModule.CarnivoreAIModule.EvaluateCarnivoreMaintenance (species, CardType, true, false);
				} else {
                    _warningCallSpecies.Clear();
                    // Unlike the intermediate weight check, this counts WarningCall species of all
                    // players, not just other players.
                    EvoManager.Instance.EvoAPI.GetAllSpeciesWithFaceUpTrait("WarningCall", _warningCallSpecies);
                    // Returns early and so skips the undefended multiplier. Example: two
                    // WarningCall species and a TraitValueProperty of 1.5 give (2 + 1) × 1.5 =
                    // 4.5.
                    return (_warningCallSpecies.Count + 1) * TraitValueProperty;
				}
            }

			// Only the intermediate-path score can reach this point nonzero.
			if (ShouldApplyUndefendedMultiplierOnIntermediateAI(species, discardCalculation, false, 0))
			{
				attackScore *= AIModule.DefenseLackAttackProperty;
			}

			return attackScore;
		}

		public override float GetTraitNoActionScore(Card trait)
		{
			float noActionScore = 0;
			return noActionScore;
		}
	}
}
