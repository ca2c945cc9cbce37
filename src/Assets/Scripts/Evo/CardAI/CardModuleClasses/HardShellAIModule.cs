/*
 * Scores the Hard Shell card for an AI player. It estimates how much the trait adds to a species'
 * defense, how much it favors growing a shelled species' body size, how many cards a carnivore
 * needs to get past the shell, and what weight the trait gets in carnivore planning. Each tuning
 * number is read through a property that adds the base AI module's matching Hard Shell value when
 * one is set. Most intermediate-level branches scan every player's species through the game
 * manager singleton. Several methods share one private scratch list for those lookups.
 */
using System.Collections.Generic;
using Core.API;
using UnityEngine;

namespace AI
{
	public sealed class HardShellAIModule : BaseCardAIModule, ICardAIModule
	{
		public float BodySizeValue;
		public float BodySizeScoreForHeavySpecies;
		public float CarnivoreWeight;
		public float CompromisedDefenseValue;
		public float DefenseValue;
		public float NoBigSpeciesActive;
		public float NoPackHuntingActive;
		/// <summary>
		/// Scratch list filled by GetCurrentDefenseScore, GetPotentialDefenseForNewSpecies and
		/// GetTraitDefenseScoreRaw. Each caller clears it before filling, so its contents only hold
		/// for the call that filled it. GetTraitDefenseScoreRaw also uses it to collect big
		/// opponent species, not only pack hunters.
		/// </summary>
		private readonly List<ISpecies> _packHunters = new List<ISpecies>();
		public float TraitValue;

		public override string CardType { get { return "HardShell"; } }
		/// <summary>
		/// Each Property getter adds the base module's field to this module's own when a base
		/// module exists, e.g. base 2 plus own 0.5 gives 2.5. With no base module, the own field is
		/// used alone.
		/// </summary>
		public float BodySizeValueProperty { get { return AIModule.BaseAIModule == null ? BodySizeValue : AIModule.BaseAIModule.HardShellModule.BodySizeValue + BodySizeValue; } }
		public float BodySizeScoreForHeavySpeciesProperty { get { return AIModule.BaseAIModule == null ? BodySizeScoreForHeavySpecies : AIModule.BaseAIModule.HardShellModule.BodySizeScoreForHeavySpecies + BodySizeScoreForHeavySpecies; } }
		public float CarnivoreWeightProperty { get { return AIModule.BaseAIModule == null ? CarnivoreWeight : AIModule.BaseAIModule.HardShellModule.CarnivoreWeight + CarnivoreWeight; } }
		public float CompromisedDefenseValueProperty { get { return AIModule.BaseAIModule == null ? CompromisedDefenseValue : AIModule.BaseAIModule.HardShellModule.CompromisedDefenseValue + CompromisedDefenseValue; } }
		public float DefenseValueProperty { get { return AIModule.BaseAIModule == null ? DefenseValue : AIModule.BaseAIModule.HardShellModule.DefenseValue + DefenseValue; } }
		public float NoBigSpeciesActiveProperty { get { return AIModule.BaseAIModule == null ? NoBigSpeciesActive : AIModule.BaseAIModule.HardShellModule.NoBigSpeciesActive + NoBigSpeciesActive; } }
		public float NoPackHuntingActiveProperty { get { return AIModule.BaseAIModule == null ? NoPackHuntingActive : AIModule.BaseAIModule.HardShellModule.NoPackHuntingActive + NoPackHuntingActive; } }
		public float TraitValueProperty { get { return AIModule.BaseAIModule == null ? TraitValue : AIModule.BaseAIModule.HardShellModule.TraitValue + TraitValue; } }

		public override float GetBodySizeScore(ISpecies species)
		{
			// Only intermediate AI scores body size here, and only for shelled species of size 1
			// or 2. Every other case falls through to 0.
			if (AIModule.IsIntermediate)
			{
				//Increase body size if it's intermediate and it has hard shell and it"s less than 3
				if (species.HasTrait("HardShell") && species.BodySize <= 2 && ShouldIncreaseBodySize())
				{
					var score = BodySizeValueProperty;
					var hasHeavySpecies = false;
					//Increase a little more if there is already a body size 6 carnivore or a big (3+ for carnis, 4+ for others) species.
					if (species.BodySize == 1)
					{
						// Scans every player, the AI itself included. The break only leaves the
						// species loop, but once the flag is set no later player can clear it.
						for (var playerNum = 0; playerNum < Evo.EvoManager.Instance.EvoAPI.Players.Count; playerNum++)
						{
							var player = Evo.EvoManager.Instance.EvoAPI.Players[playerNum];
							// Players whose turn index is below the AI's index are only checked
							// for a size 6 carnivore. Every other player is checked against the
							// size limits below.
							var isPlayerAheadInTurns = AIModule.GetPlayerTurn(player.PlayerNum) < AIModule.PlayerScoresheet.PlayerTurnIndex;
							for (var speciesNum = 0; speciesNum < player.AllSpecies.Count; speciesNum++)
							{
								var speciesInPlay = player.AllSpecies[speciesNum];
								if (isPlayerAheadInTurns && speciesInPlay.IsCarnivore() && speciesInPlay.BodySize == 6)
								{
									hasHeavySpecies = true;
									break;
								}
								if (!isPlayerAheadInTurns)
								{
									var score2 = speciesInPlay.IsCarnivore() ? 2 : 3;
									if (speciesInPlay.BodySize > score2)
									{
										hasHeavySpecies = true;
										break;
									}
								}
							}
						}
						if (hasHeavySpecies)
						{
							// The heavy-species bonus applies only at body size 1, so a size 2
							// species gets just the base value.
							score += BodySizeScoreForHeavySpeciesProperty;
						}
					}
					return score;
				}
			}
			return 0;
		}

		/// <summary>
		/// Returns true if some opponent already has a large species. The AI player is skipped. The
		/// break stops only the current player's species loop, and the flag stays true afterwards.
		/// </summary>
		private bool ShouldIncreaseBodySize()
		{
			var result = false;
			for (var playerNum = 0; playerNum < Evo.EvoManager.Instance.EvoAPI.Players.Count; playerNum++)
			{
				var player = Evo.EvoManager.Instance.EvoAPI.Players[playerNum];
				if (AIModule.AIPlayer == player) continue;
				// Opponents whose turn comes before the AI's need a size 6 species that is a
				// face-up carnivore or has any face-down trait. The other opponents need any
				// species larger than 2.
				var playerHasPlayedBeforeAI = AIModule.PlayerScoresheet.PlayerTurnIndex > AIModule.GetPlayerTurn(player.PlayerNum);
				for (var speciesNumber = 0; speciesNumber < player.AllSpecies.Count; speciesNumber++)
				{
					var species = player.AllSpecies[speciesNumber];
					if (playerHasPlayedBeforeAI)
					{
						if (species.HasFaceUpTrait("Carnivore") || species.FaceDownTraits > 0)
						{
							if (species.BodySize == 6)
							{
								result = true;
								break;
							}
						}
					}
					else if (species.BodySize > 2)
					{
						result = true;
						break;
					}
				}
			}
			return result;
		}

		public override int GetCardsToNegateDefense(ISpecies carnivore, ISpecies prey, Card traitInHand, bool addPotentialAttack)
		{
			if (prey.HasFaceUpTrait("HardShell"))
			{
				// The shell counts as 4 on top of the prey's body size, the same amount
				// GetSpeciesDefenseBonus reports. For example, prey size 3 gives 7. A size 4
				// carnivore with population 4 and PackHunting (owned or in hand) reaches 8 > 7 and
				// needs 0 cards.
				var preyStat = prey.BodySize + 4;
				var carnivoreBodySize = carnivore.BodySize;
				var carnivorePopulationBonus = carnivore.Population;
				var totalCarnivoreStat = carnivoreBodySize + (carnivore.HasTrait("PackHunting") || (traitInHand != null && traitInHand.CardType.Equals("PackHunting")) ? carnivorePopulationBonus : 0);
				if (totalCarnivoreStat > preyStat) return 0;
				if (carnivore.HasTrait("Intelligence")) return 1;
				// Without Intelligence, the result is the AI's hand size minus one. An empty hand
				// gives -1.
				return AIModule.AIPlayer.CardsInHand.Count - 1;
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
			if (!adjacent && species.HasTrait("HardShell"))
			{
				if (AIModule.IsIntermediate)
				{
					var score = 0f;
					_packHunters.Clear();
					Evo.EvoManager.Instance.EvoAPI.GetAllCarnisWithFaceUpTrait("PackHunting", _packHunters);
					// With no face-up PackHunting carnivore the full defense value is used. If
					// even one is in play, the compromised value is used instead.
					score += _packHunters.Count == 0 ? DefenseValueProperty : CompromisedDefenseValueProperty;
					// Defender personalities get the extra threshold score only when the species
					// is larger than 1, opponents own a carnivore and no pack hunter is out.
					if (AIModule.PlayerScoresheet.OpponentsHaveCarnivore && AIModule.IsAIPersonality(AIPersonality.Defender) && species.BodySize > 1 && _packHunters.Count == 0)
					{
						score += AIModule.DefenseThresholdExistingCarnivoresProperty;
					}
					return score;
				}
				return DefenseValueProperty;
			}
			return 0;
		}

		public override float GetPotentialDefenseForNewSpecies(bool rightSide)
		{
			if (AIModule.IsIntermediate)
			{
				_packHunters.Clear();
				Evo.EvoManager.Instance.EvoAPI.GetAllCarnisWithFaceUpTrait("PackHunting", _packHunters);
				// Each face-up pack hunter removes 2, floored at 0. For example, defense 5 with 2
				// pack hunters gives 1, and with 3 pack hunters gives 0.
				return Mathf.Max(DefenseValueProperty - (_packHunters.Count * 2), 0);
			}
			return DefenseValueProperty;
		}

		public override int GetSpeciesDefenseBonus(int bodySize, int population)
		{
			// A flat bonus that does not depend on body size or population.
			return 4;
		}

		public override float GetTraitDefenseScore(Card trait, ISpecies species, bool discardCalculation)
		{
			var score = GetTraitDefenseScoreRaw(trait, species, discardCalculation);
			// The raw score is scaled by the lack-of-defense multiplier when the base-class check,
			// given the species' current shell defense, decides the species counts as undefended.
			if (ShouldApplyUndefendedMultiplierOnIntermediateAI(species, discardCalculation, true, GetCurrentDefenseScore(species, false)))
			{
				score *= AIModule.DefenseLackDefenseProperty;
			}
			return score;
		}

		protected override float GetTraitDefenseScoreRaw(Card trait, ISpecies species, bool discardCalculation)
		{
			var score = 0f;
			// Only non-carnivores, or carnivores that still need trait defense, get the trait
			// value. Other carnivores start from 0.
			if (!species.HasTrait("Carnivore") || IsCarnivoreAndRequiresDefenseFromTraits(species))
			{
				score = TraitValueProperty;
				if (AIModule.IsIntermediate)
				{
					_packHunters.Clear();
					// Collects opponent species whose population plus body size exceeds 5. If none
					// exist, the no-big-species bonus is added.
					FindSpeciesOverValue(5, _packHunters);
					if (_packHunters.Count == 0)
					{
						score += NoBigSpeciesActiveProperty;
					}
					_packHunters.Clear();
					Evo.EvoManager.Instance.EvoAPI.GetAllCarnisWithFaceUpTrait("PackHunting", _packHunters);
					// This bonus is added when at least one face-up PackHunting carnivore is in
					// play.
					if (_packHunters.Count > 0)
					{
						score += NoPackHuntingActiveProperty;
					}
				}
			}
			if (!discardCalculation && !IsSpeciesUndefendedOnIntermediateAI(species))
			{
				// Outside discard calculations, the species' existing defense score is subtracted,
				// so a species that is already defended gains less.
				score -= AIModule.GetSpeciesScoresheet(species).DefenseScore;
			}
			return score;
		}

		/// <summary>
		/// Appends to the list without clearing it and skips the AI player. For example, population
		/// 3 plus body 3 gives 6 &gt; 5 and is added, while 2 plus 3 gives 5 and is not.
		/// </summary>
		private void FindSpeciesOverValue(int val, List<ISpecies> speciesList)
		{
			for (var playerNumber = 0; playerNumber < Evo.EvoManager.Instance.EvoAPI.Players.Count; playerNumber++)
			{
				var player = Evo.EvoManager.Instance.EvoAPI.Players[playerNumber];
				if (player == AIModule.AIPlayer) continue;
				for (var speciesNumber = 0; speciesNumber < player.AllSpecies.Count; speciesNumber++)
				{
					var species = player.AllSpecies[speciesNumber];
					if (species.Population + species.BodySize > val)
					{
						speciesList.Add(species);
					}
				}
			}
		}
	}
}
