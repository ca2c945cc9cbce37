/*
 * Scores the Horns card for an AI player. It covers the trait's defensive value, its pull on body
 * size and population choices, carnivore attack priority against horned prey, and the cards a
 * carnivore needs to get past it. Tuning fields are read through properties that add the base AI
 * module's Horns values when a base module exists. Only intermediate AI drops attack priority when
 * a carnivore's targets are all horned, and only intermediate AI adds a bonus for pairing Horns
 * with DefensiveHerding.
 */
using System.Collections.Generic;
using Core.API;
using UnityEngine;

namespace AI
{
	public sealed class HornsAIModule : BaseCardAIModule, ICardAIModule
	{
		public float AttackPriority;
		public float BodySizeValue;
		public float CarnivoreWeight;
		public float DefenseValue;
		public float DefensiveHerdingActive;
		public float PopulationValue;
		/// <summary>
		/// Population at or above which a Defender personality with horns gets the
		/// existing-carnivore threshold bonus.
		/// </summary>
		private const int SAFE_POP_DEFENDER_AI = 3;
		public float TraitValue;

		public override string CardType { get { return "Horns"; } }
		/// <summary>
		/// Each Property getter returns base module value plus own value when a base module is set,
		/// otherwise the own value alone.
		/// </summary>
		public float AttackPriorityProperty { get { return AIModule.BaseAIModule == null ? AttackPriority : AIModule.BaseAIModule.HornsModule.AttackPriority + AttackPriority; } }
		public float BodySizeValueProperty { get { return AIModule.BaseAIModule == null ? BodySizeValue : AIModule.BaseAIModule.HornsModule.BodySizeValue + BodySizeValue; } }
		public float CarnivoreWeightProperty { get { return AIModule.BaseAIModule == null ? CarnivoreWeight : AIModule.BaseAIModule.HornsModule.CarnivoreWeight + CarnivoreWeight; } }
		public float DefenseValueProperty { get { return AIModule.BaseAIModule == null ? DefenseValue : AIModule.BaseAIModule.HornsModule.DefenseValue + DefenseValue; } }
		public float DefensiveHerdingActiveProperty { get { return AIModule.BaseAIModule == null ? DefensiveHerdingActive : AIModule.BaseAIModule.HornsModule.DefensiveHerdingActive + DefensiveHerdingActive; } }
		public float PopulationValueProperty { get { return AIModule.BaseAIModule == null ? PopulationValue : AIModule.BaseAIModule.HornsModule.PopulationValue + PopulationValue; } }
		public float TraitValueProperty { get { return AIModule.BaseAIModule == null ? TraitValue : AIModule.BaseAIModule.HornsModule.TraitValue + TraitValue; } }

		/// <summary>
		/// Returns false at the first target that lacks Horns and needs food. A target needs food
		/// when it is not the AI's own species, or is the AI's own species with no available food.
		/// An empty target list returns true.
		/// </summary>
		private bool CanAttackOnlyHorns(ISpecies carnivore, List<AttackInfo> carnivoreAttackInfo)
		{
			for (var indexTarget = 0; indexTarget < carnivoreAttackInfo.Count; indexTarget++)
			{
				var species = carnivoreAttackInfo[indexTarget].Species;
				var needsFood = !AIModule.AIPlayer.AllSpecies.Contains(species) || !species.HasAvailableFood();
				if (!species.HasTrait("Horns") && needsFood) return false;
			}
			return true;
		}

		public override float GetAttackPriorityScore(ISpecies carnivore, ISpecies prey, List<AttackInfo> carnivoreAttackInfo)
		{
			if (AIModule.IsIntermediate)
			{
				//Avoid known attacks on horns when carnivore cant attack anything else
				var onlyAttackingHorns = CanAttackOnlyHorns(carnivore, carnivoreAttackInfo) && !carnivore.IsHungry() && carnivore.Population > 1 && Mathf.Min(carnivore.GetCurrentFoodCapacity(), prey.BodySize) > 1;
				return onlyAttackingHorns ? 0 : AttackPriorityProperty;
			}
			return AttackPriorityProperty;
		}

		public override float GetBodySizeScore(ISpecies species)
		{
			if (AIModule.IsAdvanced || AIModule.IsIntermediate)
			{
				if (species.HasTrait("Horns"))
				{
					return BodySizeValueProperty;
				}
			}
			return 0;
		}

		public override int GetCardsToNegateDefense(ISpecies carnivore, ISpecies prey, Card traitInHand, bool addPotentialAttack)
		{
			if (prey.HasFaceUpTrait("Horns"))
			{
				// Face-up horns need one card from an Intelligence carnivore. Any other carnivore
				// is treated as needing none.
				if (carnivore.HasTrait("Intelligence")) return 1;
				return 0;
			}
			return 0;
		}

		public override float GetCarnivoreTraitWeight(ISpecies species)
		{
			if (AIModule.IsIntermediate)
			{
				return CarnivoreWeightProperty;
			}
			return 0;
		}

		public override float GetCurrentDefenseScore(ISpecies species, bool adjacent)
		{
			if (!adjacent && species.HasTrait("Horns"))
			{
				var score = DefenseValueProperty;
				// The Defender bonus needs opponents with a carnivore and a population of at least
				// SAFE_POP_DEFENDER_AI (3).
				if (AIModule.PlayerScoresheet.OpponentsHaveCarnivore && AIModule.IsAIPersonality(AIPersonality.Defender) && species.Population >= SAFE_POP_DEFENDER_AI)
				{
					score += AIModule.DefenseThresholdExistingCarnivoresProperty;
				}
				return score;
			}
			return 0;
		}

		public override bool GetDefenseActiveForPrey(ISpecies carnivore, ISpecies prey, string traitInHand)
		{
			// Active for any carnivore whenever the horns are face up. The carnivore and the trait
			// in hand do not change the result.
			if (prey.HasFaceUpTrait("Horns"))
			{
				return true;
			}
			return false;
		}

		public override float GetPopulationScore(ISpecies species)
		{
			var score = 0f;
			// Advanced and intermediate AI favor population growth for horned species. Other
			// levels score 0.
			if (AIModule.IsAdvanced || AIModule.IsIntermediate)
			{
				if (species.HasTrait("Horns"))
				{
					score = PopulationValueProperty;
				}
			}
			return score;
		}

		public override float GetPotentialDefenseForNewSpecies(bool rightSide)
		{
			// Unlike Hard Shell, the potential defense for a new species is the same at every AI
			// level.
			return DefenseValueProperty;
		}

		public override float GetTraitDefenseScore(Card trait, ISpecies species, bool discardCalculation)
		{
			var score = GetTraitDefenseScoreRaw(trait, species, discardCalculation);
			// The raw score is scaled by the lack-of-defense multiplier when the base-class check,
			// given the current horn defense, marks the species as undefended.
			if (ShouldApplyUndefendedMultiplierOnIntermediateAI(species, discardCalculation, true, GetCurrentDefenseScore(species, false)))
			{
				score *= AIModule.DefenseLackDefenseProperty;
			}
			return score;
		}

		protected override float GetTraitDefenseScoreRaw(Card trait, ISpecies species, bool discardCalculation)
		{
			var score = 0f;
			if (!species.HasTrait("Carnivore") || IsCarnivoreAndRequiresDefenseFromTraits(species))
			{
				score = TraitValueProperty;
				if (AIModule.IsIntermediate)
				{
					score = TraitValueProperty;
					// The DefensiveHerding bonus counts only when the species keeps that trait. It
					// is skipped in discard calculations and when the AI plans to discard
					// DefensiveHerding.
					if (species.HasTrait("DefensiveHerding") && !discardCalculation && !IsGoingToDiscardTrait(species, "DefensiveHerding"))
					{
						score += DefensiveHerdingActiveProperty;
					}
				}
			}
			if (!discardCalculation && !IsSpeciesUndefendedOnIntermediateAI(species))
			{
				// Outside discard calculations, the species' existing defense score is subtracted,
				// so an already defended species gains less from the card.
				score -= AIModule.GetSpeciesScoresheet(species).DefenseScore;
			}
			return score;
		}
	}
}
