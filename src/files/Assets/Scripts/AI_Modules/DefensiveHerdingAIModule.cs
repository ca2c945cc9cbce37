using System.Collections.Generic;
using Evo;
using Core.API;
using UnityEngine;

namespace AI
{
	/// <summary>
	/// Scores the DefensiveHerding trait for AI decisions. Each tunable field below is an offset.
	/// When a BaseAIModule is set, the matching value from its DefensiveHerdingModule is added to
	/// it.
	/// </summary>
	public sealed class DefensiveHerdingAIModule : BaseCardAIModule, ICardAIModule
	{
		[Tooltip("Generic AI for Carnivore Weight.")]
		public float CarnivoreWeight;
		
		[Tooltip("Generic AI for Defense Value.")]
		public float DefenseValue;
		
		[Tooltip("Generic AI for Active Horns.")]
		public float HornsActive;
		
		[Tooltip("Generic AI for Population Value.")]
		public float PopulationValue;
		
		[Tooltip("Generic AI for Population having a full increment.")]
		public float PopulationFullActive;
		
		[Tooltip("Generic AI for Trait Value.")]
		public float TraitValue;
		
		private const int MAX_POP = 6;
		/// <summary>
		/// Reused across calls to GetPopulationScore and cleared before each fill, so no new list
		/// is made per call.
		/// </summary>
		private List<ISpecies> _carnivores = new List<ISpecies>();

		public DefensiveHerdingAIModule() { }

		public float CarnivoreWeightProperty
		{
			// With a base module the result is base plus local, e.g. 2 + 0.5 = 2.5. Without one,
			// only the local value is used. The other properties follow the same rule.
			get { return AIModule.BaseAIModule == null ? CarnivoreWeight : AIModule.BaseAIModule.DefensiveHerdingModule.CarnivoreWeight + CarnivoreWeight; }
		}

		public float DefenseValueProperty
		{
			get { return AIModule.BaseAIModule == null ? DefenseValue : AIModule.BaseAIModule.DefensiveHerdingModule.DefenseValue + DefenseValue; }
		}

		public float HornsActiveProperty
		{
			get { return AIModule.BaseAIModule == null ? HornsActive : AIModule.BaseAIModule.DefensiveHerdingModule.HornsActive + HornsActive; }
		}

		public float PopulationValueProperty
		{
			get { return AIModule.BaseAIModule == null ? PopulationValue : AIModule.BaseAIModule.DefensiveHerdingModule.PopulationValue + PopulationValue; }
		}

		public float PopulationFullActiveProperty
		{
			get { return AIModule.BaseAIModule == null ? PopulationFullActive : AIModule.BaseAIModule.DefensiveHerdingModule.PopulationFullActive + PopulationFullActive; }
		}

		public float TraitValueProperty
		{
			get { return AIModule.BaseAIModule == null ? TraitValue : AIModule.BaseAIModule.DefensiveHerdingModule.TraitValue + TraitValue; }
		}

		public override string CardType { get { return "DefensiveHerding"; } } // The type of trait this module handles.

		/* METHODS */
		
		// Get the number of cards a carnivore needs to negate this defense.
		public override int GetCardsToNegateDefense(ISpecies carnivore, ISpecies prey, Core.API.Card traitInHand, bool addPotentialAttack)
		{
			// The defense holds only when the prey's population is at least the carnivore's.
			if (prey.HasFaceUpTrait("DefensiveHerding") && prey.Population >= carnivore.Population) // Requires attacker to be >= to activate.
			{
				if (carnivore.HasTrait("Intelligence")) { return 1; } // Intelligence only discards one card.
				// Without Intelligence the cost is every card in hand but one, e.g. 5 cards gives
				// 4.
				return AIModule.AIPlayer.CardsInHand.Count - 1;
			}
			return 0;
		}
		
		public override float GetCarnivoreTraitWeight(ISpecies species)
		{
			return (AIModule.IsIntermediate) ? CarnivoreWeightProperty : 0; // Normal AI does not use this.
		}
		
		// Get the score to use for the current defensive setup of a species.
		public override float GetCurrentDefenseScore(ISpecies species, bool adjacent)
		{
			if (!adjacent && species.HasTrait("DefensiveHerding"))
			{
				if (AIModule.IsIntermediate)
				{
					float currentDefenseScore = 0;
					// A non-negative result means this population is at least that of every
					// opponent species counted.
					if (MinimumPopulationSizeDifference(species.Population) >= 0)
					{
						currentDefenseScore += DefenseValueProperty;
						// The Defender bonus is added only when no opponent carnivore can still
						// get past this population.
						if (AIModule.IsAIPersonality(AIPersonality.Defender) && IsSafeForDefenderAI(species.Population, AIModule.PlayerScoresheet.PlayerTurnIndex))
						{
							currentDefenseScore += AIModule.DefenseThresholdExistingCarnivoresProperty;
						}
					}
					return currentDefenseScore;
				}
				return DefenseValueProperty;
			}
			return 0;
		}
		
		// Let the AI know whether an attempted attack will succeed or fail.
		public override bool GetDefenseActiveForPrey(ISpecies carnivore, ISpecies prey, string traitInHand)
		{
			if (prey.HasFaceUpTrait("DefensiveHerding") && prey.Population >= carnivore.Population) // Requires attacker to be >= to activate.
			{
				// Intelligence already on the carnivore, or about to be played from hand, beats
				// the defense.
				if (carnivore.HasTrait("Intelligence") || (traitInHand != null && traitInHand.Equals("Intelligence"))) { return false; }
				return true;
			}
			return false;
		}

		
		public override float GetPopulationScore(ISpecies species)
		{
			float popScore = 0;
			if (AIModule.IsIntermediate && species.HasTrait("DefensiveHerding"))
			{
				_carnivores.Clear();
				EvoManager.Instance.EvoAPI.GetAllSpeciesWithFaceUpTrait("Carnivore", _carnivores);
				for (int i = 0; i < _carnivores.Count; i++)
				{
					ISpecies carnivore = _carnivores[i];
					if (EvoManager.Instance.EvoAPI.GetAttackScore(species, carnivore) > 0) // Not immune
					{
						// Only carnivores larger than this species count. A gap of 0 or less is
						// already covered by the defense.
						int popDifference = carnivore.Population - species.Population;
						// The gap must be smaller than hand size minus one, e.g. with 5 cards only
						// gaps of 1 to 3 count.
						if (popDifference > 0 && popDifference < AIModule.AIPlayer.CardsInHand.Count - 1) // Within range
						{
							popScore += PopulationValueProperty;
						}
					}
				}
			}
			return popScore;
		}
		
		// Get the score for a potential defense added to a new species.
		public override float GetPotentialDefenseForNewSpecies(bool rightSide)
		{
			if (AIModule.IsIntermediate)
			{
				// The assumed population of the new species is 2 when more than one card is in
				// hand, else 1.
				int numCards = (AIModule.AIPlayer.CardsInHand.Count > 1) ? 2 : 1;
				return (MinimumPopulationSizeDifference(numCards) >= 0) ? DefenseValueProperty : 0;
			}
			return DefenseValueProperty;
		}
		
		// Get the score for a trait that improves this species' defense.
		public override float GetTraitDefenseScore(Core.API.Card trait, ISpecies species, bool discardCalculation)
		{
			float defScore = GetTraitDefenseScoreRaw(trait, species, discardCalculation);
			// The undefended multiplier is checked against the current defense score, not against
			// this trait's own score.
			if (ShouldApplyUndefendedMultiplierOnIntermediateAI(species, discardCalculation, true, GetCurrentDefenseScore(species, false))) {
				defScore = defScore*AIModule.DefenseLackDefenseProperty;
			}

			return defScore;
		}

		protected override float GetTraitDefenseScoreRaw(Core.API.Card trait, ISpecies species, bool discardCalculation)
		{
			float traitDefScore = 0;
			if (!species.HasTrait("Carnivore")
				|| IsCarnivoreAndRequiresDefenseFromTraits(species))
			{
				if (AIModule.IsIntermediate) {
					// A margin of at least 2 over every opponent species after this AI's turn is
					// needed. No earlier opponent may have a larger species either.
					if (MinimumPopulationSizeDifference(species.Population, AIModule.PlayerScoresheet.PlayerTurnIndex) >= 2 && !PreviousCarnivorePopulationRisk(species)) {
						traitDefScore = TraitValueProperty;
						if (species.HasTrait("Horns") && !discardCalculation && !IsGoingToDiscardTrait(species, "Horns")) {
							traitDefScore += HornsActiveProperty;
						}
					}
					// A species already at MAX_POP gets this bonus even when the margin check
					// fails.
					if (species.Population == MAX_POP) {
						traitDefScore += PopulationFullActiveProperty;
					}
				}
				else
				{ // NORMAL - return something very small for deciding when protection is needed:
					// For example, population 4, body size 2 and TraitValue 0.5 give 1. The result
					// is negative when body size exceeds population.
					traitDefScore = ((species.Population - species.BodySize) * TraitValueProperty);
				}
			}
			// The species' existing DefenseScore is subtracted, except in discard calculations or
			// when the species counts as undefended.
			if (!discardCalculation && !IsSpeciesUndefendedOnIntermediateAI(species)) {// Reduce priority since it already has good defense.
				traitDefScore -= AIModule.GetSpeciesScoresheet(species).DefenseScore;
			}
			return traitDefScore;
		}

		// Negative value means vulnerable to one or more opponent species.
		private int MinimumPopulationSizeDifference(int speciesPopulation, int position = -1)
		{
			// With no opponent species to compare, the result stays 10.
			int minDifference = 10; // Uses arbitrarily high value to begin.
			for (int i = 0; i < EvoManager.Instance.EvoAPI.Players.Count; i++)
			{
				IPlayer player = EvoManager.Instance.EvoAPI.Players[i];
				// Only opponents whose turn index is greater than position are counted. The
				// default of -1 admits every index above -1.
				if (player != AIModule.AIPlayer && AIModule.GetPlayerTurn(player.PlayerNum) > position)
				{
					for (int j = 0; j < player.AllSpecies.Count; j++)
					{
						ISpecies species = player.AllSpecies[j];
						// Every opponent species is compared, not only carnivores.
						if (speciesPopulation - species.Population < minDifference) {
							minDifference = speciesPopulation - species.Population;
						}
					}
				}
			}
			return minDifference;
		}

		
		// Only safe if there are no remaining species after AI that can be attacked.
		private bool IsSafeForDefenderAI(int speciesPopulation, int position)
		{
			// Returns true when no opponent has a carnivore.
			for (int i = 0; i < EvoManager.Instance.EvoAPI.Players.Count; i++)
			{
				IPlayer player = EvoManager.Instance.EvoAPI.Players[i];
				int playerTurn = AIModule.GetPlayerTurn(player.PlayerNum);
				if (player != AIModule.AIPlayer)
				{
					for (int j = 0; j < player.AllSpecies.Count; j++)
					{
						ISpecies species = player.AllSpecies[j];
						if (species.IsCarnivore())
						{
							// Before this AI. Not safe if any species can be attacked.
							if (playerTurn < position) {
								if (speciesPopulation < species.Population) {
									return false;
								}
							}
							// After this AI - at best will have a max-population species
							else if (speciesPopulation < MAX_POP)
							{
								return false;
							}
						}
					}
				}
			}
			return true;
		}
		
		/// <summary>
		/// True if any opponent acting before this AI has a larger species. Whether that species is
		/// a carnivore is not checked. The scan stops at the first match.
		/// </summary>
		private bool PreviousCarnivorePopulationRisk(ISpecies species)
		{
			bool carnivoreAttackRisk = false;
			for (int i = 0; i < EvoManager.Instance.EvoAPI.Players.Count; i++)
			{
				IPlayer player = EvoManager.Instance.EvoAPI.Players[i];
				if (player != AIModule.AIPlayer && AIModule.GetPlayerTurn(player.PlayerNum) < AIModule.PlayerScoresheet.PlayerTurnIndex) {
					for (int j = 0; j < player.AllSpecies.Count; j++)
					{
						ISpecies carnivore = player.AllSpecies[j];
						if (species.Population < carnivore.Population)
						{
							carnivoreAttackRisk = true;
							break;
						}
					}
					if (carnivoreAttackRisk) { break; }
				}
			}
			return carnivoreAttackRisk;
		}
		
	} // public sealed class DefensiveHerdingAIModule
} // namespace AI
