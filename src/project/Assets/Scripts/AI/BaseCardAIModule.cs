using System.Collections.Generic;
using UnityEngine;
using Core.API;
using Evo;

namespace AI
{
    /// <summary>
    /// Abstract base for per-card AI scoring. Each virtual returns a neutral default (0, false,
    /// null or 1.0), so a card module overrides only the scores its card affects. AIModule must be
    /// set before any non-trivial member is called.
    /// </summary>
    public abstract class BaseCardAIModule : ScriptableObject, ICardAIModule
    {
		#region Properties

		/// <summary>
		/// Gets the card type.
		/// </summary>
		/// <value>The card type.</value>
		public abstract string CardType { get; }
		
		/// <summary>
		/// Gets or sets the AI module.
		/// </summary>
		/// <value>The AI module.</value>
		public AIModule AIModule { get; set; }

        #endregion

        #region Unity Methods

        public void OnEnable()
		{
            // These flags are reapplied each time the asset is enabled, which keeps card module
            // instances out of the hierarchy and inspector.
            hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
        }
		
		#endregion

		#region Methods

		/// <summary>
		/// True only for a carnivore whose defense is not already covered by ShouldAddBSAsDefense.
		/// It also needs trait defense at or below the threshold, plus either a qualifying
		/// carnivore risk or any opposing carnivore.
		/// </summary>
		public virtual bool IsCarnivoreAndRequiresDefenseFromTraits(ISpecies species)
		{
			if (species.IsCarnivore()
				&& !this.AIModule.CarnivoreModule.ShouldAddBSAsDefense(species, this.AIModule))
			{
				bool defenseLessThanThreshold = (this.AIModule.GetSpeciesScoresheet(species).DefenseScoreFromTraits <= this.AIModule.DefenseThresholdProperty);
				// This holds when the risk score reaches the threshold, not when it is below it.
				bool speciesNewRiskLessThanThreshold = (this.AIModule.GetSpeciesScoresheet(species).CarnivoreRiskScore >= this.AIModule.SpeciesNewRiskThresholdProperty);
				// The risk counts only if the riskiest attacker is strictly bigger than this
				// species. For example, risk above threshold against an attacker of the same body
				// size yields false here.
				speciesNewRiskLessThanThreshold &= (this.AIModule.GetSpeciesScoresheet(species).HighestRiskSpeciesBodysize > species.BodySize);
				bool opponentsHaveCarnivore = this.AIModule.PlayerScoresheet.OpponentsHaveCarnivore;
				// Low trait defense is mandatory. Either a real risk or any opposing carnivore is
				// enough to make the defense needed.
				return ((speciesNewRiskLessThanThreshold || opponentsHaveCarnivore) && defenseLessThanThreshold);
			}

			return false;
		}
		
		/// <summary>
		/// Determines whether this instance is going later in turn order the specified playerTurnOrder.
		/// </summary>
		/// <returns><c>true</c> if this instance is going later in turn order the specified playerTurnOrder; otherwise, <c>false</c>.</returns>
		/// <param name="playerTurnOrder">Player turn order.</param>
		public virtual bool IsGoingLaterInTurnOrder(int playerTurnOrder)
		{
			// Turn order is zero-based. With 4 players, seats 2 and 3 count as later. Otherwise
			// only the last seat does, so in a 3-player game seat 1 is neither earlier nor later.
			if (EvoManager.Instance.TotalPlayers == 4)
			{
				//in 4 player, 3rd and 4th are considered later in the turn order
				return (playerTurnOrder >= 2);
			}
			else
			{
				return (playerTurnOrder == (EvoManager.Instance.TotalPlayers - 1));
			}
		}
		
		/// <summary>
		/// Determines whether this instance is going earlier in turn order the specified playerTurnOrder.
		/// </summary>
		/// <returns><c>true</c> if this instance is going earlier in turn order the specified playerTurnOrder; otherwise, <c>false</c>.</returns>
		/// <param name="playerTurnOrder">Player turn order.</param>
		public virtual bool IsGoingEarlierInTurnOrder(int playerTurnOrder)
		{
			if (EvoManager.Instance.TotalPlayers == 4)
			{
				//in 4 player, 1st and 2nd are considered earlier in the turn order
				return (playerTurnOrder < 2);
			}
			else
			{
				// Outside 4-player games only seat 0 is earlier. Together with the check above,
				// 2-player games split cleanly into earlier and later.
				return (playerTurnOrder == 0);
			}
		}
		
		public bool IsGoingToDiscardTrait(ISpecies species, string traitType)
		{
			//if a species doesn't have a trait, you're not discarding
			int traitToDiscard = this.AIModule.GetSpeciesScoresheet(species).GetTraitToDiscard();
			// -1 from GetTraitToDiscard means nothing is discarded. Testing it first means a -1
			// never matches any slot value.
			return (traitToDiscard != -1 && traitToDiscard == species.GetTraitSlot(traitType));
		}
		
		/// <summary>
		/// Determines whether species should apply undefended multiplier for the current intermediate AI.
		/// </summary>
		/// <returns><c>true</c> if species is undefended on intermediate AI; otherwise, <c>false</c>.</returns>
		/// <param name="species">Species.</param>
		public bool IsSpeciesUndefendedOnIntermediateAI(ISpecies species)
		{
			// A null species or a non-intermediate AI always reports defended (false).
			if (species != null && this.AIModule.IsIntermediate)
			{
				// This uses the full DefenseScore, not only the trait part. A score equal to the
				// threshold still counts as undefended.
				bool speciesIsUndefended = (this.AIModule.GetSpeciesScoresheet(species).DefenseScore <= this.AIModule.DefenseThresholdProperty);
				return speciesIsUndefended;
			}

			return false;
		}
		
		#endregion

		#region Virtual Methods

		/// <summary>
		/// Gets the priority score for attacking the prey, taking in consideration what other carnivores are attacking that prey if any.
		/// </summary>
		/// <returns>The attack priority score.</returns>
		/// <param name="carnivore">Carnivore.</param>
		/// <param name="prey">Prey.</param>
		/// <param name="carnivoreAttackInfo">Carnivore attack info.</param>
		public virtual float GetAttackPriorityScore(ISpecies carnivore, ISpecies prey, List<AttackInfo> carnivoreAttackInfo)
		{
			return 0.0f;
		}

		public virtual float GetBodySizeScore(ISpecies species)
		{
			return 0.0f;
		}

		public virtual float GetBodySizeScoreForDefense(ISpecies species)
		{
			return 0.0f;
		}

		/// <summary>
		/// Nullable overrides use null to mean this card expresses no opinion, while true or false
		/// forces the outcome.
		/// </summary>
		public virtual bool? GetBodySizeThresholdOverride(ISpecies species)
		{
			return null;
		}

		/// <summary>
		/// How many cards must a carnivore use to overcome the traitInHand for that particular prey species
		/// </summary>
		public virtual int GetCardsToNegateDefense(ISpecies carnivore, ISpecies prey, Card traitInHand, bool addPotentialAttack)
		{
			// Zero means this card adds no extra cards the carnivore must spend to attack.
			return 0;
		}

		/// <summary>
		/// Gets the risk of not increasing your body size in case a carnivore attacks that species.
		/// </summary>
		/// <returns>The carnivore risk score.</returns>
		/// <param name="carnivore">Carnivore.</param>
		/// <param name="prey">Prey.</param>
		public virtual float GetCarnivoreRiskScore(ISpecies carnivore, ISpecies prey)
		{
			return 0.0f;
		}

		public virtual float GetCarnivoreTraitWeight(ISpecies species)
		{
			return 0.0f;
		}

		/// <summary>
		/// Implementation of the score that a card provides when on your own species in case there's a carnivore opponent.
		/// </summary>
		/// <returns>The current defense score.</returns>
		/// <param name="species">Species.</param>
		/// <param name="adjacent">If set to <c>true</c> adjacent.</param>
		public virtual float GetCurrentDefenseScore(ISpecies species, bool adjacent)
		{
			return 0.0f;
		}

		/// <summary>
		/// Implementation of the score that a card provides in terms of intake when on your own species.
		/// </summary>
		/// <returns>The current intake score.</returns>
		/// <param name="species">Species.</param>
		/// <param name="adjacent">If set to <c>true</c> adjacent.</param>
		public virtual float GetCurrentIntakeScore(ISpecies species, bool adjacent)
		{
			return 0.0f;
		}

		public virtual bool GetDefenseActiveForPrey(ISpecies carnivore, ISpecies prey, string traitInHand)
		{
			return false;
		}

		public virtual bool? GetDiscardOverride()
		{
			return null;
		}

		/// <summary>
		/// Gets the score for feeding that species
		/// </summary>
		/// <returns>The feeding priority score.</returns>
		/// <param name="species">Species.</param>
		public virtual float GetFeedingPriorityScore(ISpecies species)
		{
			return 0.0f;
		}

		public virtual int GetGeneratedFoodScore(ISpecies species)
		{
			return 0;
		}

		/// <summary>
		/// Gets the intake of a certain species considering body size, max food, and active traits
		/// </summary>
		/// <returns>The intake.</returns>
		/// <param name="species">Species.</param>
		public virtual int GetIntakeSpeed(ISpecies species)
		{
			return 0;
		}
		
		/// <summary>
		/// Gets the score for placing a new prey species x body size, used in case of intelligence being in your hand.
		/// </summary>
		/// <returns>The new species score.</returns>
		/// <param name="rightSide">If set to <c>true</c> right side.</param>
		public virtual float GetNewSpeciesScore(bool rightSide)
		{
			return 0.0f;
		}

		public virtual bool? GetNewSpeciesUndefendedOverride()
		{
			return null;
		}

		/// <summary>
		/// Gets the score for a no action at all.
		/// </summary>
		/// <returns>The no action score.</returns>
		/// <param name="species">Species.</param>
		public virtual float GetNoActionScore(ISpecies species)
		{
			return 0.0f;
		}

		/// <summary>
		/// Gets the score for attaching that card to the existing species
		/// </summary>
		/// <returns>The population score.</returns>
		/// <param name="species">Species.</param>
		public virtual float GetPopulationScore(ISpecies species)
		{
			return 0.0f;
		}

		/// <summary>
		/// Implementation of whether the card overrides the positive and negative thresholds in the scoresheet
		/// </summary>
		/// <returns>The population threshold override.</returns>
		/// <param name="species">Species.</param>
		public virtual bool? GetPopulationThresholdOverride(ISpecies species)
		{
			return null;
		}

		public virtual float GetPotentialDefenseForNewSpecies(bool rightSide)
		{
			return 0.0f;
		}

		public virtual float GetPotentialDefenseForNewSpeciesFromAdjacentSpecies(ISpecies species)
		{
			return 0.0f;
		}

		public virtual float GetPotentialIntakeForNewSpecies(bool rightSide)
		{
			return 0.0f;
		}

		/// <summary>
		/// Gets the intake value from the potential card in your hand
		/// </summary>
		/// <returns>The food score from potential trait.</returns>
		public virtual float GetSpeciesFoodScoreFromPotentialTrait()
		{
			return 0.0f;
		}

		public virtual float GetSpeciesFoodScoreForPotentialFoodSourceTrait(int intake, int playerTurnOrder)
		{
			return 0.0f;
		}

		/// <summary>
		/// Determines whether the attack can win in the dice comparison and if we should account for it when calculating the trait value for defense.
		/// </summary>
		/// <returns><c>true</c> if attack is higher than defense;Otherwise, <c>false</c>.</returns>
		/// <param name="attack">Attack.</param>
		/// <param name="defense">Defense.</param>
		public virtual bool GetProbabilityAttackEnabled(int attack, int defense)
		{
			return false;
		}

		public virtual float GetProbabilityAttackValue()
		{
			return 0.0f;
		}

		public virtual float GetProbabilityFaceDownDefended(ISpecies species, bool leftDefended, bool rightDefended, string traitInHand)
		{
			// Probabilities default to 1.0 rather than 0, so a card that does not override them
			// leaves the result unchanged.
			return 1.0f;
		}

		public virtual float GetProbabilityUndefended(ISpecies species, bool leftDefended, bool rightDefended, string traitInHand)
		{
			return 1.0f;
		}

		/// <summary>
		/// Gets the penalty for a species having a second player food source
		/// </summary>
		/// <returns>The second food source penalty.</returns>
		/// <param name="species">Species whose score we're evaluating</param>
		public virtual float GetSecondFoodSourcePenalty(ISpecies species)
		{
			return 0.0f;
		}

		public virtual float GetSecondFoodSourcePenaltyCounter(ISpecies species, Card comparingAgainst)
		{
			return 0.0f;
		}
		
		/// <summary>
		/// Gets the attack bonus per species, to reduce the likelihood of opponents surviving when not on their turn.
		/// </summary>
		/// <returns>The species attack bonus.</returns>
		/// <param name="population">Population.</param>
		public virtual int GetSpeciesAttackBonus(int population)
		{
			return 0;
		}

		/// <summary>
		/// Gets the species defense bonus, a number per body size and population.
		/// Acts as an ICE (index of concentration of evo cards), a higher number just means the AI will try to gather more cards of the same species.
		/// </summary>
		/// <returns>The species defense bonus.</returns>
		/// <param name="bodySize">species' Body size.</param>
		/// <param name="population">Population.</param>
		public virtual int GetSpeciesDefenseBonus(int bodySize, int population)
		{
			return 0;
		}

		/// <summary>
		/// Gets the food score for species when this trait potentially becomes an active trait.
		/// </summary>
		/// <returns>The species food score.</returns>
		/// <param name="species">species</param>
		/// <param name="intake">Intake.</param>
		public virtual float GetSpeciesFoodScoreFromActiveTrait(ISpecies species, int intake)
		{
			return 0.0f;
		}
		
		public virtual float GetTraitAttackScore(Card trait, ISpecies species, bool discardCalculation)
		{
			return 0.0f;
		}

		/// <summary>
		/// Gets the defense score for a trait for the specified Species.
		/// </summary>
		/// <returns>The trait defense score.</returns>
		/// <param name="trait">Trait.</param>
		/// <param name="species">Species.</param>
		/// <param name="discardCalculation">If set to <c>true</c> discard calculation.</param>
		public virtual float GetTraitDefenseScore(Card trait, ISpecies species, bool discardCalculation)
		{
			return 0.0f;
		}
		
		/// <summary>
		/// Gets the trait defense score.
		/// </summary>
		/// <returns>The trait defense score.</returns>
		/// <param name="trait">Trait.</param>
		/// <param name="species">Species.</param>
		protected virtual float GetTraitDefenseScoreRaw(Card trait, ISpecies species, bool discardCalculation)
		{
			return 0.0f;
		}
		
		/// <summary>
		/// Gets the trait intake score for a certain species.
		/// </summary>
		/// <returns>The trait intake score.</returns>
		/// <param name="trait">Trait.</param>
		/// <param name="species">Species.</param>
		/// <param name="discardCalculation">If set to <c>true</c> discard calculation.</param>
		public virtual float GetTraitIntakeScore(Card trait, ISpecies species, bool discardCalculation)
		{
			return 0.0f;
		}

		public virtual float GetTraitNoActionScore(Card trait)
		{
			return 0.0f;
		}
		
		public virtual float GetTraitPopulationScore(Card trait, ISpecies species, bool discardCalculation)
		{
			return 0.0f;
		}
		
		public virtual bool IsPotentialAttackTrait()
		{
			return false;
		}
		
		/// <summary>
		/// Determines whether we should apply an undefended multiplier to the score on the current intermediate AI.
		/// </summary>
		/// <returns><c>true</c> if should apply undefended multiplier on intermediate AI; otherwise, <c>false</c>.</returns>
		/// <param name="species">Species.</param>
		/// <param name="discardCalculation">If set to <c>true</c> discard calculation.</param>
		/// <param name="isDefense">If set to <c>true</c> is defense.</param>
		/// <param name="traitCurrentDefenseScore">Trait current defense score.</param>
		public virtual bool ShouldApplyUndefendedMultiplierOnIntermediateAI(ISpecies species, bool discardCalculation, bool isDefense = false, float traitCurrentDefenseScore = 0)
		{
			// For intermediate AI only. Outside a discard calculation it is simply whether the
			// species is undefended. In a discard calculation it asks whether removing this card
			// would make the species undefended.
			bool shouldApplyDefenseAndUndefended = false;
			if (species != null && this.AIModule.IsIntermediate)
			{
				bool speciesIsUndefended = (this.AIModule.GetSpeciesScoresheet(species).DefenseScore <= this.AIModule.DefenseThresholdProperty);
				
				if (!discardCalculation)
				{
					shouldApplyDefenseAndUndefended = speciesIsUndefended;
				}
				else if (!speciesIsUndefended) //if it's defended, check whether losing this card's defense would leave it undefended
				{
					// Example: DefenseScore 5, card defense 2, threshold 3 gives 5 - 2 = 3 <= 3,
					// so the multiplier applies.
					shouldApplyDefenseAndUndefended = ((this.AIModule.GetSpeciesScoresheet(species).DefenseScore - traitCurrentDefenseScore) <= this.AIModule.DefenseThresholdProperty);
				}
				else //if it's undefended, apply the criteria only if the card isn't being scored for defense
				{
					// An already undefended species keeps the multiplier for non-defense scores
					// only.
					shouldApplyDefenseAndUndefended = !isDefense;
				}
			}
			
			return shouldApplyDefenseAndUndefended;
		}
		
		#endregion
	}
}
