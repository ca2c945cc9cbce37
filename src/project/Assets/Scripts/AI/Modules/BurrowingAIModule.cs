using System;
using System.Collections.Generic;
using UnityEngine;
using Core.API;

namespace AI
{
	/// <summary>
	/// Scoring for the Burrowing card. The public fields are tuning values, and each property below
	/// combines them with the base AI module.
	/// </summary>
	public sealed class BurrowingAIModule : BaseCardAIModule, ICardAIModule
	{
		#region Fields

		public float AttackPriority;
		public float AttackPriorityHighBodysize;
		public float BodySizeValue;
		public float CarnivoreWeight;
		public float CooperationActive;
		public float DefenseValue;
		public float DefenseActive;
		public float FeedingPriority;
		public float FirstPlayerActive;
		public float LongNeckActive;
		public float QuickBurrowActive;
		public float SinglePopulationActive;
		public float TraitValue;

		#endregion

		#region Properties

		/// <summary>
		/// With a BaseAIModule set, each property is the base module's Burrowing value plus this
		/// one's. For example, base 3 and own 2 gives 5; without a base it is just 2. The base
		/// module's BurrowingModule must then be non-null.
		/// </summary>
		public float AttackPriorityProperty { get { return (this.AIModule.BaseAIModule == null ? this.AttackPriority : this.AIModule.BaseAIModule.BurrowingModule.AttackPriority + this.AttackPriority); } }
		public float AttackPriorityHighBodysizeProperty { get { return (this.AIModule.BaseAIModule == null ? this.AttackPriorityHighBodysize : this.AIModule.BaseAIModule.BurrowingModule.AttackPriorityHighBodysize + this.AttackPriorityHighBodysize); } }
		public float BodySizeValueProperty { get { return (this.AIModule.BaseAIModule == null ? this.BodySizeValue : this.AIModule.BaseAIModule.BurrowingModule.BodySizeValue + this.BodySizeValue); } }
		public float CarnivoreWeightProperty { get { return (this.AIModule.BaseAIModule == null ? this.CarnivoreWeight : this.AIModule.BaseAIModule.BurrowingModule.CarnivoreWeight + this.CarnivoreWeight); } }
		public float CooperationActiveProperty { get { return (this.AIModule.BaseAIModule == null ? this.CooperationActive : this.AIModule.BaseAIModule.BurrowingModule.CooperationActive + this.CooperationActive); } }
		public float DefenseValueProperty { get { return (this.AIModule.BaseAIModule == null ? this.DefenseValue : this.AIModule.BaseAIModule.BurrowingModule.DefenseValue + this.DefenseValue); } }
		public float DefenseActiveProperty { get { return (this.AIModule.BaseAIModule == null ? this.DefenseActive : this.AIModule.BaseAIModule.BurrowingModule.DefenseActive + this.DefenseActive); } }
		public float FeedingPriorityProperty { get { return (this.AIModule.BaseAIModule == null ? this.FeedingPriority : this.AIModule.BaseAIModule.BurrowingModule.FeedingPriority + this.FeedingPriority); } }
		public float FirstPlayerActiveProperty { get { return (this.AIModule.BaseAIModule == null ? this.FirstPlayerActive : this.AIModule.BaseAIModule.BurrowingModule.FirstPlayerActive + this.FirstPlayerActive); } }
		public float LongNeckActiveProperty { get { return (this.AIModule.BaseAIModule == null ? this.LongNeckActive : this.AIModule.BaseAIModule.BurrowingModule.LongNeckActive + this.LongNeckActive); } }
		public float QuickBurrowActiveProperty { get { return (this.AIModule.BaseAIModule == null ? this.QuickBurrowActive : this.AIModule.BaseAIModule.BurrowingModule.QuickBurrowActive + this.QuickBurrowActive); } }
		public float SinglePopulationActiveProperty { get { return (this.AIModule.BaseAIModule == null ? this.SinglePopulationActive : this.AIModule.BaseAIModule.BurrowingModule.SinglePopulationActive + this.SinglePopulationActive); } }
		public float TraitValueProperty { get { return (this.AIModule.BaseAIModule == null ? this.TraitValue : this.AIModule.BaseAIModule.BurrowingModule.TraitValue + this.TraitValue); } }
		
		/// <summary>
		/// This string matches the trait name passed to HasTrait throughout this class.
		/// </summary>
		public override string CardType { get { return "Burrowing"; } }
		
		#endregion
		
		#region Methods

		public override float GetAttackPriorityScore(ISpecies carnivore, ISpecies prey, List<AttackInfo> carnivoreAttackInfo)
		{
			//init attack priority
			float attackPriority = 0.0f;
			if (this.AIModule.IsIntermediate)
			{
				// Only intermediate AI adds attack priority for burrowers; other AIs return 0.
				attackPriority += AttackPriorityProperty;
				//if it's a highBodysize already, we need to add the modifier to make sure it's attacked
				if (prey.BodySize >= this.AIModule.PlayerScoresheet.MaxIntake)
				{
					// Extra priority applies when prey body size is at least the player's
					// MaxIntake.
					attackPriority += AttackPriorityHighBodysizeProperty;
				}
			}
			
			return attackPriority;
		}

		public override float GetBodySizeScore(ISpecies species)
		{
			float bodySizeScore = 0.0f;
			// This scores only species that already carry Burrowing, and only on intermediate AI.
			if (this.AIModule.IsIntermediate && species.HasTrait("Burrowing"))
			{
				bodySizeScore = BodySizeValueProperty;
			}
			
			return bodySizeScore;
		}

		/// <summary>
		/// If the prey is a burrower that will burrow immediately, return the cards the carnivore needs to overcome it:
		/// one if the carnivore has intelligence, otherwise all the other cards in the hand.
		/// Otherwise, return 0.
		/// </summary>
		/// <returns>The cards needed to negate the defenses of a prey.</returns>
		/// <param name="carnivore">Carnivore.</param>
		/// <param name="prey">Prey.</param>
		/// <param name="traitInHand">Trait in hand.</param>
		public override int GetCardsToNegateDefense(ISpecies carnivore, ISpecies prey, Card traitInHand, bool addPotentialAttack)
		{
			//if it's a burrowing prey
			if (prey.HasFaceUpTrait("Burrowing")
				&& WillBurrowingActivateImmediately(prey))
			{
				//if carnivore has intelligence, then it's not really adding cost to attack
				if (carnivore.HasTrait("Intelligence"))
				{
					// Intelligence negates Burrowing at the cost of a single card.
					return 1;
				}
				else //else we need to attack the same as the ammount of cards in your hand
				{
					// Without Intelligence the cost is one less than the hand size; for example, 5
					// cards in hand gives 4.
					return (this.AIModule.AIPlayer.CardsInHand.Count - 1);
				}
			}
			
			return 0;
		}

		public override float GetCarnivoreTraitWeight(ISpecies species)
		{
			if (this.AIModule.IsIntermediate)
			{
				return CarnivoreWeightProperty;
			}
			
			return 0.0f;
		}

		/// <summary>
		/// Gets the current defense score for a trait in the case of the Burrowing card.
		/// A bonus is given when the burrowing will be active immediately, or on the first player turn when the species needs only one turn to feed.
		/// </summary>
		/// <returns>The trait defense score.</returns>
		/// <param name="species">Species.</param>
		/// <param name="adjacent">If set to <c>true</c> adjacent.</param>
		public override float GetCurrentDefenseScore(ISpecies species, bool adjacent)
		{
			float defenseScore = 0.0f;
			
			// Adjacent evaluations never get Burrowing defense; it only protects the species that
			// carries it.
			if (!adjacent && species.HasTrait("Burrowing"))
			{
				defenseScore = DefenseValueProperty;
				// bonus for quick burrowing richer AI
				if ((this.AIModule.IsIntermediate && WillBurrowingActivateImmediately(species) )
					// or !richer AI's but only apply it while it's the first non action turn since routine seems to be complicated
					|| (this.AIModule.GetPlayerTurn() == 0 && RequiresOnlyOneTurnToFeed(species) && !HasAnotherBurrowerThatDoesntActivateImmediately(null)) )
				{
					// The active bonus applies when intermediate AI expects immediate burrowing.
					// Any AI on turn 0 also gets it when the species feeds in one turn and no
					// other own burrower is lagging.
					defenseScore += DefenseActiveProperty;

					//if opponents have a carnivore and this is a defender AI, add the existing carnivores threshold
					if (this.AIModule.PlayerScoresheet.OpponentsHaveCarnivore
						&& this.AIModule.IsAIPersonality(AIPersonality.Defender))
					{
						// Defender personalities add the existing-carnivore threshold only while
						// an opponent actually has a carnivore.
						defenseScore += this.AIModule.DefenseThresholdExistingCarnivoresProperty;
					}
				}
			}
			
			return defenseScore;
		}

		public override bool GetDefenseActiveForPrey(ISpecies carnivore, ISpecies prey, string traitInHand)
		{
			//if it's a burrowing prey
			if (prey.HasFaceUpTrait("Burrowing")
				&& WillBurrowingActivateImmediately(prey))
			{
				//if carnivore has intelligence, or has an intelligence in its hand and it's going to play it, then the defense won't be active
				if (carnivore.HasTrait("Intelligence")
					|| (traitInHand != null && traitInHand.Equals("Intelligence")))
				{
					return false;
				}
				
				return true;
			}
			
			return false;
		}

		public override float GetFeedingPriorityScore(ISpecies species)
		{
			float feedingPriority = 0.0f;
			
			bool speciesOnLeftIsCooperation = false;
			ISpecies speciesToLeft = species.GetSpeciesToLeft();
			// Carnivores never count a left CoOperation neighbour. That neighbour must also still
			// have food capacity above 0 to count.
			if (!species.IsCarnivore() && speciesToLeft != null && speciesToLeft.HasTrait("CoOperation") && speciesToLeft.GetCurrentFoodCapacity() > 0)
			{
				speciesOnLeftIsCooperation = true;
			}
			
			//if it's hungry and doesn't have cooperation to its left
			if (species.HasTrait("Burrowing") && !speciesOnLeftIsCooperation && species.IsHungry())
			{
				// Only a hungry burrower without an active CoOperation feeder on its left gets
				// feeding priority.
				return FeedingPriorityProperty;
			}
			
			return feedingPriority;
		}

		public override float GetPopulationScore(ISpecies species)
		{
			float populationScore = 0.0f;
			
			// The bonus applies when the species' total defense does not exceed what Burrowing
			// alone provides, meaning the species relies on Burrowing.
			if (this.AIModule.IsIntermediate && species.HasTrait("Burrowing") && this.AIModule.GetSpeciesScoresheet(species).DefenseScore <= GetCurrentDefenseScore(species, false))
			{
				populationScore += QuickBurrowActiveProperty;
			}

			return populationScore;
		}
		
		/// <summary>
		/// Gets the population threshold override if this burrowing instance will activate immediately
		/// </summary>
		/// <returns>The population threshold override.</returns>
		/// <param name="species">Species.</param>
		public override bool? GetPopulationThresholdOverride(ISpecies species)
		{
			// This never returns null, so Burrowing always overrides the population thresholds:
			// true when burrowing is immediate, false otherwise.
			return WillBurrowingActivateImmediately(species);
		}

		/// <summary>
		/// Gets the defense score of a new species on a certain side for Burrowing
		/// </summary>
		/// <returns>The potential defense for new species.</returns>
		/// <param name="rightSide">If set to <c>true</c> right side.</param>
		public override float GetPotentialDefenseForNewSpecies(bool rightSide)
		{
			if (this.AIModule.IsIntermediate)
			{
				//Only if getting the long neck will it quickburrow immediately
				//it can get long neck if there's an opponent on the left or the ai already has a long neck
				if (WillNewSpeciesBurrowImmediately(rightSide))
				{
					// Immediate burrowing earns the active bonus on top of the base defense value.
					return DefenseValueProperty + DefenseActiveProperty;
				}

				//otherwise it's not immediately active
				return DefenseValueProperty;
			}

			// Non-intermediate AI always assumes a new burrower is immediately active.
			return DefenseValueProperty + DefenseActiveProperty;
		}

		/// <summary>
		/// Gets the defense score for a Burrowing trait for the specified Species.
		/// </summary>
		/// <returns>The trait defense score.</returns>
		/// <param name="trait">Trait.</param>
		/// <param name="species">Species.</param>
		/// <param name="discardCalculation">If set to <c>true</c> discard calculation.</param>
		public override float GetTraitDefenseScore(Card trait, ISpecies species, bool discardCalculation)
		{
			// The current Burrowing defense is passed along so a discard calculation can test
			// whether losing it leaves the species undefended.
			float defenseScore = GetTraitDefenseScoreRaw(trait, species, discardCalculation);
			
			//Apply the defense and undefended multipliers here only if it's an intermediate AI (if it's undefended)
			if (ShouldApplyUndefendedMultiplierOnIntermediateAI(species, discardCalculation, true, GetCurrentDefenseScore(species, false)))
			{
				defenseScore *= this.AIModule.DefenseLackDefenseProperty;
			}
			
			return defenseScore;
		}

		/// <summary>
		/// Gets the trait defense score raw, for Burrowing.
		/// The intermediate AI will check if a species has cooperation and that the Burrowing species is on its right side
		/// It will also only consider the trait if it's neither a discard calculation
		/// </summary>
		/// <returns>The trait defense score.</returns>
		/// <param name="trait">Trait.</param>
		/// <param name="species">Species.</param>
		protected override float GetTraitDefenseScoreRaw(Card trait, ISpecies species, bool discardCalculation)
		{
			float defenseScore = 0.0f;
			
			// Non-carnivores always score. Carnivores score only when they need trait-based
			// defense.
			if (!species.HasTrait("Carnivore") || IsCarnivoreAndRequiresDefenseFromTraits(species))
			{
				defenseScore = TraitValueProperty;

				//Check for the risky versions of the AI
				if (this.AIModule.IsIntermediate)
				{
					//give a bonus when the species will be quick burrowing
					if (WillBurrowingActivateImmediately(species))
					{
						defenseScore += DefenseActiveProperty;
					}

					//if you have the long neck you will get quick burrowing
					if (species.HasTrait("LongNeck") && !discardCalculation && !IsGoingToDiscardTrait(species, "LongNeck"))
					{
						defenseScore += LongNeckActiveProperty;
					}

					//if the species only requires 1 turn to feed (pop 1 or pop 2 + foraging (active player turn) )
					if (RequiresOnlyOneTurnToFeed(species))
					{
						// One-turn feeders are population 1, or population 2 with Foraging.
						defenseScore += SinglePopulationActiveProperty;

						//if you have the first player turn
						if (this.AIModule.PlayerScoresheet.PlayerTurnIndex == 0 && !HasAnotherBurrowerThatDoesntActivateImmediately(species))
						{
							// This rewards the first turn seat, unless another own burrower would
							// still not activate immediately.
							defenseScore += FirstPlayerActiveProperty;
						}
					}

					//if your species has cooperation to its left
					if (species.HasTrait("CoOperation") && !discardCalculation && !IsGoingToDiscardTrait(species, "CoOperation"))
					{
						defenseScore += CooperationActiveProperty;
					}
				}
			}
			
			//if it's not Undefended, then we need to account for how much of a DefenseScore we need to reach to be defended
			if (!discardCalculation && !IsSpeciesUndefendedOnIntermediateAI(species))
			{
				// This turns the score into the gap above the current defense. For example, a
				// value of 4 with DefenseScore 3 gives 1, and the result can go negative.
				// Non-intermediate AI always subtracts outside discard calculations, because the
				// undefended test is false for it.
				defenseScore -= this.AIModule.GetSpeciesScoresheet(species).DefenseScore;
			}
			
			return defenseScore;
		}
		
		/// <summary>
		/// Determines whether this burrowing instance of species will activate immediately.
		/// </summary>
		/// <returns><c>true</c> if this burrowing instance of species will activate immediately; otherwise, <c>false</c>.</returns>
		/// <param name="species">Species.</param>
		private bool WillBurrowingActivateImmediately(ISpecies species)
		{
			//if it has a longneck, or it's getting a longneck for the next turn
			int foodAmount = 0;
			// LongNeck, or a CoOperation chain that carries it, yields 1 food, plus 1 more with
			// Foraging. Foraging counts only when LongNeck is reached.
			if (ReceivesLongNeck(species))
			{
				foodAmount++;
				if (species.HasTrait("Foraging"))
				{
					foodAmount++;
				}
			}
			
			if (species.HasTrait("FatTissue"))
			{
				// Food already stored in FatTissue also counts toward the total.
				foodAmount += species.GetFoodOnContainer("FatTissue");
			}
			
			// Example: population 2 with LongNeck and Foraging gives 2 >= 2, so true. Population 3
			// with LongNeck and 1 fat food gives 2 < 3, so false.
			if (foodAmount >= species.Population)
			{
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Determines whether new species will immediatedly burrow on that side.
		/// </summary>
		/// <returns><c>true</c> if new species will immediatedly burrow; otherwise, <c>false</c>.</returns>
		/// <param name="rightSide">If set to <c>true</c> right side.</param>
		private bool WillNewSpeciesBurrowImmediately(bool rightSide)
		{
			//add the cooperation and longneck boost that will count towards the defense of burrowing
			if (this.AIModule.AIPlayer.HasCardWithType("LongNeck") || (this.AIModule.GetPlayerTurn() == 0 && !HasAnotherBurrowerThatDoesntActivateImmediately(null) ))
			{
				// A LongNeck card in hand, or turn 0 with no lagging own burrower, is treated as
				// immediate burrowing for a new species.
				return true;
			}
			
			//only if the new species is on the right side will we check for cooperation existing to its left
			if (rightSide)
			{
				// A right-side new species sits next to the current rightmost one. AllSpecies must
				// be non-empty here, or indexing at Count - 1 throws.
				ISpecies rightMostSpecies = this.AIModule.AIPlayer.AllSpecies[this.AIModule.AIPlayer.AllSpecies.Count - 1];
				
				// A rightmost CoOperation species that itself receives LongNeck can pass the food
				// on to the new species.
				if (rightMostSpecies.HasTrait("CoOperation") && ReceivesLongNeck(rightMostSpecies))
				{
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Determines whether this AI has another burrowing species that doesn't activate immediately. Used in the special case of the first turn natural raising default opponent's necks.
		/// </summary>
		/// <returns><c>true</c> if this AI has another burrowing species that doesn't activate immediately; otherwise, <c>false</c>.</returns>
		/// <param name="species">Species.</param>
		private bool HasAnotherBurrowerThatDoesntActivateImmediately(ISpecies species)
		{
			// The given species is skipped by reference. Passing null skips nothing, so every own
			// burrower is checked.
			for (int i = 0; i < this.AIModule.AIPlayer.AllSpecies.Count; i++)
			{
				ISpecies tmpSpecies = this.AIModule.AIPlayer.AllSpecies[i];
				
				if ((tmpSpecies != species) && tmpSpecies.HasTrait("Burrowing") && !WillBurrowingActivateImmediately(tmpSpecies))
				{
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Determines whether this species receives long neck. Account for the possibility of cooperation chaining.
		/// </summary>
		/// <returns><c>true</c> if this species receives long neck; otherwise, <c>false</c>.</returns>
		/// <param name="species">Species.</param>
		private bool ReceivesLongNeck(ISpecies species)
		{
			bool receivesLongNeck = false;
			
			// This checks the left neighbour for CoOperation, not the species itself.
			ISpecies speciesToLeft = species.GetSpeciesToLeft();
			if (species.HasTrait("LongNeck"))
			{
				receivesLongNeck = true;
			}
			else if (speciesToLeft != null && speciesToLeft.HasTrait("CoOperation"))
			{
				// The recursion walks left through consecutive CoOperation species until one has
				// LongNeck. It stops with false at a species without CoOperation or past the
				// leftmost species.
				receivesLongNeck = ReceivesLongNeck(speciesToLeft);
			}
			
			return receivesLongNeck;
		}
		
		/// <summary>
		/// Determines whether the species requires only one turn to feed.
		/// </summary>
		/// <returns><c>true</c> if this instance requires only one turn to feed; otherwise, <c>false</c>.</returns>
		/// <param name="species">Species.</param>
		private bool RequiresOnlyOneTurnToFeed(ISpecies species)
		{
			// Population 1 feeds in one turn, and population 2 does too with Foraging; everything
			// else needs more turns.
			return (species.Population == 1 || (species.HasTrait("Foraging") && species.Population == 2));
		}
		
		#endregion
	}
}
