/*
 * Scores the WarningCall trait for the AI: attack priority, body size, the defense given by
 * neighbours that carry it, placement of new species next to it, and the value of playing it as a
 * trait. Each tuning field is read through a matching property that adds the base module's value
 * when this module has a base. Several methods count the carnivores in play that have a face-up
 * Ambush trait, and any such carnivore lowers or cancels the defense value. IsIntermediate and
 * IsAdvanced decide which parts of the scoring apply.
 */
using System.Collections.Generic;
using UnityEngine;
using Core.API;
using Evo;

namespace AI
{
	public sealed class WarningCallAIModule : BaseCardAIModule, ICardAIModule
	{
		/// <summary>
		/// These are this module's own values; scoring reads them through the matching Property
		/// below.
		/// </summary>
		public float AttackPriority;
		public float AttackProbabilityThreshold;
		public float BodySizeValue;
		public float BurrowingActive;
		public float CarnivoreWeight;
		public float CompromisedDefenseValue;
		public float DefenseScoreForProtectingCarnivore;
		public float DefenseValue;
		public float DefenseAdjacentUndefended;
		public float NewSpeciesValue;
		public float ProbabilityDefended;
		public float SymbiosisActive;
		public float TraitActive;
		public float TraitValue;
		
		/// <summary>
		/// With a base module, the values add; for example, a base AttackPriority of 2 and an own
		/// value of 0.5 give 2.5. Without a base, the own value is used alone.
		/// </summary>
		public float AttackPriorityProperty => AIModule.BaseAIModule == null ? AttackPriority : AIModule.BaseAIModule.WarningCallModule.AttackPriority + AttackPriority;
		public float AttackProbabilityThresholdProperty => AIModule.BaseAIModule == null ? AttackProbabilityThreshold : AIModule.BaseAIModule.WarningCallModule.AttackProbabilityThreshold + AttackProbabilityThreshold;
		public float BodySizeValueProperty => AIModule.BaseAIModule == null ? BodySizeValue : AIModule.BaseAIModule.WarningCallModule.BodySizeValue + BodySizeValue;
		public float BurrowingActiveProperty => AIModule.BaseAIModule == null ? BurrowingActive : AIModule.BaseAIModule.WarningCallModule.BurrowingActive + BurrowingActive;
		public float CarnivoreWeightProperty => AIModule.BaseAIModule == null ? CarnivoreWeight : AIModule.BaseAIModule.WarningCallModule.CarnivoreWeight + CarnivoreWeight;
		public float CompromisedDefenseValueProperty => AIModule.BaseAIModule == null ? CompromisedDefenseValue : AIModule.BaseAIModule.WarningCallModule.CompromisedDefenseValue + CompromisedDefenseValue;
		public float DefenseScoreForProtectingCarnivoreProperty => AIModule.BaseAIModule == null ? DefenseScoreForProtectingCarnivore : AIModule.BaseAIModule.WarningCallModule.DefenseScoreForProtectingCarnivore + DefenseScoreForProtectingCarnivore;
		public float DefenseValueProperty => AIModule.BaseAIModule == null ? DefenseValue : AIModule.BaseAIModule.WarningCallModule.DefenseValue + DefenseValue;
		public float DefenseAdjacentUndefendedProperty => AIModule.BaseAIModule == null ? DefenseAdjacentUndefended : AIModule.BaseAIModule.WarningCallModule.DefenseAdjacentUndefended + DefenseAdjacentUndefended;
		public float NewSpeciesValueProperty => AIModule.BaseAIModule == null ? NewSpeciesValue : AIModule.BaseAIModule.WarningCallModule.NewSpeciesValue + NewSpeciesValue;
		public float SymbiosisActiveProperty => AIModule.BaseAIModule == null ? SymbiosisActive : AIModule.BaseAIModule.WarningCallModule.SymbiosisActive + SymbiosisActive;
		public float ProbabilityDefendedProperty => AIModule.BaseAIModule == null ? ProbabilityDefended : AIModule.BaseAIModule.WarningCallModule.ProbabilityDefended + ProbabilityDefended;
		public float TraitActiveProperty => AIModule.BaseAIModule == null ? TraitActive : AIModule.BaseAIModule.WarningCallModule.TraitActive + TraitActive;
		public float TraitValueProperty => AIModule.BaseAIModule == null ? TraitValue : AIModule.BaseAIModule.WarningCallModule.TraitValue + TraitValue;
		
		public override string CardType => "WarningCall";

		/// <summary>
		/// Scratch list shared by every Ambush count. It is cleared before each fill, so its
		/// contents hold only until the next call.
		/// </summary>
		private List<ISpecies> _ambushers = new List<ISpecies>();
		
		public override float GetAttackPriorityScore(ISpecies carnivore, ISpecies prey, List<AttackInfo> carnivoreAttackInfo)
		{
			float score = 0;
			// Adds priority only on Intermediate, for a carnivore without Ambush attacking prey
			// that is not the AI's own, while the current WarningCall probability is below the
			// threshold.
			if (AIModule.IsIntermediate && !carnivore.HasTrait("Ambush") && !AIModule.AIPlayer.AllSpecies.Contains(prey) && AIModule.PlayerScoresheet.CurrentWarningCallProbability < AttackProbabilityThresholdProperty) {
				score += AttackPriorityProperty;
			}
			return score;
		}

		public override float GetBodySizeScore(ISpecies species)
		{
			if ((AIModule.IsAdvanced || AIModule.IsIntermediate) && species.HasTrait("WarningCall")) {
				return BodySizeValueProperty;
			}
			return 0;
		}

		/// <summary>
		/// Only face-up WarningCall on a neighbour counts. Ambush on the carnivore or as the card
		/// in hand needs 0 cards and Intelligence needs 1. Otherwise the AI's hand size minus one
		/// is returned; a hand of 4 gives 3.
		/// </summary>
		public override int GetCardsToNegateDefense(ISpecies carnivore, ISpecies prey, Card traitInHand, bool addPotentialAttack)
		{
			ISpecies left = prey.GetSpeciesToLeft();
			ISpecies right = prey.GetSpeciesToRight();
			if ((left != null && left.HasFaceUpTrait("WarningCall")) || (right != null && right.HasFaceUpTrait("WarningCall"))) {
				if (carnivore.HasTrait("Ambush") || (traitInHand != null && traitInHand.CardType == "Ambush")) {
					return 0;
				} else if (carnivore.HasTrait("Intelligence")) {
					return 1;
				} else {
					return AIModule.AIPlayer.CardsInHand.Count - 1;
				}
			}
			return 0;
		}

		public override float GetCarnivoreTraitWeight(ISpecies species)
		{
			if (AIModule.IsIntermediate) {
				return CarnivoreWeightProperty;
			}
			return 0;	
		}

		/// <summary>
		/// Needs adjacent to be true and either neighbour to have WarningCall, face-up or not. On
		/// Intermediate or Advanced, any face-up Ambush carnivore in play lowers the value to
		/// CompromisedDefenseValue.
		/// </summary>
		public override float GetCurrentDefenseScore(ISpecies species, bool adjacent)
		{
			ISpecies left = species.GetSpeciesToLeft();
			ISpecies right = species.GetSpeciesToRight();
			if (adjacent && ((left != null && left.HasTrait("WarningCall")) || (right != null && right.HasTrait("WarningCall")))) {
				if (AIModule.IsAdvanced || AIModule.IsIntermediate) {
					_ambushers.Clear();
					EvoManager.Instance.EvoAPI.GetAllCarnisWithFaceUpTrait("Ambush", _ambushers);
					return _ambushers.Count == 0 ? DefenseValueProperty : CompromisedDefenseValueProperty;
				} else {
					return DefenseValueProperty;
				}
			}
			return 0;
		}

		/// <summary>
		/// Scores what this species' own WarningCall gives the given neighbour; the neighbour must
		/// exist and one side flag must be set.
		/// </summary>
		public float GetCurrentDefenseScoreForAdjacent(ISpecies species, ISpecies adjacentSpecies, bool leftAdjacent = false, bool rightAdjacent = false)
		{
			if ((leftAdjacent && adjacentSpecies != null && species.HasTrait("WarningCall")) || (rightAdjacent && adjacentSpecies != null && species.HasTrait("WarningCall"))) {
				if (AIModule.IsAdvanced || AIModule.IsIntermediate) {
					_ambushers.Clear();
					EvoManager.Instance.EvoAPI.GetAllCarnisWithFaceUpTrait("Ambush", _ambushers);
					return _ambushers.Count == 0 ? DefenseValueProperty : CompromisedDefenseValueProperty;
				} else {
					return DefenseValueProperty;
				}
			}
			return 0;
		}

		/// <summary>
		/// Yes/no form of the card count above, except that an Intelligence card in hand also
		/// cancels the defense here.
		/// </summary>
		public override bool GetDefenseActiveForPrey(ISpecies carnivore, ISpecies prey, string traitInHand)
		{
			ISpecies left = prey.GetSpeciesToLeft();
			ISpecies right = prey.GetSpeciesToRight();
			if ((left != null && left.HasFaceUpTrait("WarningCall")) || (right != null && right.HasFaceUpTrait("WarningCall"))) {
				if (carnivore.HasTrait("Ambush") || (traitInHand != null && traitInHand.Equals("Ambush"))) {
					return false;
				} else if (carnivore.HasTrait("Intelligence") || (traitInHand != null && traitInHand.Equals("Intelligence"))) {
					return false;
				} else {
					return true;
				}
			}
			return false;
		}

		public override float GetNewSpeciesScore(bool rightSide)
		{
			// Right side picks the last species and left side the first, so AllSpecies must not be
			// empty. On Intermediate, the value is given only when no Ambush carnivore is in play.
			ISpecies adjacentSpecies = AIModule.AIPlayer.AllSpecies[rightSide ? AIModule.AIPlayer.AllSpecies.Count - 1 : 0];
			_ambushers.Clear();
			EvoManager.Instance.EvoAPI.GetAllCarnisWithFaceUpTrait("Ambush", _ambushers);
			if (adjacentSpecies != null && adjacentSpecies.HasTrait("WarningCall") && (!AIModule.IsIntermediate || _ambushers.Count == 0)) {
				return NewSpeciesValueProperty;
			}
			return 0;
		}

		/// <summary>
		/// On Intermediate, any Ambush carnivore in play makes the value zero; other difficulties
		/// always give the full DefenseValue.
		/// </summary>
		public override float GetPotentialDefenseForNewSpeciesFromAdjacentSpecies(ISpecies adjacentSpecies)
		{
			if (adjacentSpecies != null && adjacentSpecies.HasTrait("WarningCall")) {
				if (AIModule.IsIntermediate) {
					_ambushers.Clear();
					EvoManager.Instance.EvoAPI.GetAllCarnisWithFaceUpTrait("Ambush", _ambushers);
					return _ambushers.Count == 0 ? DefenseValueProperty : 0;
				} else {
					return DefenseValueProperty;
				}
			}
			return 0;
		}
		
		/// <summary>
		/// Returns 1 for undefended. Ambush in hand always gives 1. A neighbour is treated as
		/// possibly hiding WarningCall when it has more than one face-down trait, or exactly one
		/// and either its side flag is set or its own left neighbour has face-down traits; in that
		/// case ProbabilityDefended is returned.
		/// </summary>
		public override float GetProbabilityUndefended(ISpecies species, bool leftDefended, bool rightDefended, string traitInHand)
		{
			if (traitInHand != null && traitInHand.Equals("Ambush")) {
				return 1;
			} else {
				ISpecies left = species.GetSpeciesToLeft();
				ISpecies right = species.GetSpeciesToRight();
				bool defended = false;
				if (left != null) {
					ISpecies leftOfLeft = left.GetSpeciesToLeft();
					defended = left.FaceDownTraits > 1 || (left.FaceDownTraits == 1 && (leftDefended || (leftOfLeft != null && leftOfLeft.FaceDownTraits > 0)));
				}
				if (right != null) {
					ISpecies leftOfRight = right.GetSpeciesToLeft();
					defended = defended || right.FaceDownTraits > 1 || (right.FaceDownTraits == 1 && (rightDefended || (leftOfRight != null && leftOfRight.FaceDownTraits > 0)));
				}
				bool ambush = traitInHand != null && traitInHand.Equals("Ambush");
				return defended && !ambush ? ProbabilityDefendedProperty : 1;
			}
		}

		public override float GetTraitDefenseScore(Card trait, ISpecies species, bool discardCalculation)
		{
			float score = GetTraitDefenseScoreRaw(trait, species, discardCalculation);

			ISpecies left = species.GetSpeciesToLeft();
			ISpecies right = species.GetSpeciesToRight();

			float leftScore = GetCurrentDefenseScoreForAdjacent(species, left, true, false);
			float rightScore = GetCurrentDefenseScoreForAdjacent(species, right, false, true);

			// The raw score is multiplied by DefenseLackDefenseProperty when the base-class check
			// passes for either neighbour, given the defense score this species would give that
			// neighbour.
			if (ShouldApplyUndefendedMultiplierOnIntermediateAI(left, discardCalculation, true, leftScore) || ShouldApplyUndefendedMultiplierOnIntermediateAI(right, discardCalculation, true, rightScore)) {
				score *= AIModule.DefenseLackDefenseProperty;
			}

			return score;
		}

		protected override float GetTraitDefenseScoreRaw(Card trait, ISpecies species, bool discardCalculation)
		{
			// Carnivores get no value. Symbiosis and Burrowing add bonuses only while the species'
			// own defense score is above the threshold.
			if (species.IsCarnivore()) {
				return 0;
			}
			float score = TraitValueProperty;
			bool defenseThreshold = AIModule.GetSpeciesScoresheet(species).DefenseScore > AIModule.DefenseThresholdProperty;
			if (species.HasTrait("Symbiosis") && defenseThreshold) {
				score += SymbiosisActiveProperty;
			}
			if (species.HasTrait("Burrowing") && defenseThreshold) {
				score += BurrowingActiveProperty;
			}
			_ambushers.Clear();
			EvoManager.Instance.EvoAPI.GetAllCarnisWithFaceUpTrait("Ambush", _ambushers);

			ISpecies left = species.GetSpeciesToLeft();
			ISpecies right = species.GetSpeciesToRight();
			if (AIModule.IsIntermediate) {
				int adjacentDefended = 0;
				int adjacentCarnis = 0;
				// Neighbours are counted when no Ambush carnivore is in play. A Defender
				// personality still counts them when there is exactly one, but not when there are
				// two or more.
				bool defender = AIModule.IsAIPersonality(AIPersonality.Defender) && !(_ambushers.Count > 1);
				if (_ambushers.Count == 0 || defender) {
					if (left != null) {
						float leftScore = AIModule.GetSpeciesScoresheet(left).DefenseScore;
						if (leftScore > AIModule.DefenseThresholdProperty) {
							adjacentDefended += 1;
							if (left.IsCarnivore()) {
								adjacentCarnis += 1;
							}
						}
					}
					if (right != null) {
						float rightScore = AIModule.GetSpeciesScoresheet(right).DefenseScore;
						if (rightScore > AIModule.DefenseThresholdProperty) {
							adjacentDefended += 1;
							if (right.IsCarnivore()) {
								adjacentCarnis += 1;
							}
						}
					}
				}
				// Example: with both neighbours above the threshold and the species itself above
				// it, the score gains TraitActive plus twice DefenseAdjacentUndefended.
				if (adjacentDefended > 0) {
					score += TraitActiveProperty;
					if (AIModule.GetSpeciesScoresheet(species).DefenseScore > AIModule.DefenseThresholdProperty) {
						score += adjacentDefended * DefenseAdjacentUndefendedProperty;
					}
				}
				// Added once, however many defended neighbours are carnivores.
				if (adjacentCarnis > 0) {
					score += DefenseScoreForProtectingCarnivore * AIModule.DefenseLackDefenseProperty;
				}
			}
			return score;
		}
	}
}
