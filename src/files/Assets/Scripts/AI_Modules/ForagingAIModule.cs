/*
 * Scores the Foraging trait for the AI player from designer-set weights. Each weight property
 * returns this instance's field, plus the base module's Foraging weight when AIModule.BaseAIModule
 * is set. The main path is ComputeTraitIntakeScore. For a non-carnivore it sums a base value, a
 * LongNeck bonus, a bonus picked by the player's ExcessFoodScenario and, on intermediate AI,
 * population, Burrowing and food-chain-end bonuses. For a carnivore it adds a value only during
 * discard calculations. On intermediate AI it adds an inactive-trait penalty outside the food card
 * phase, then may scale the total by DefenseLackIntakeProperty. Other overrides return fixed
 * values or small checks on population and face-up traits.
 */
using System.Linq;
using Core;
using Core.API;
using Evo;
using UnityEngine;

namespace AI
{
    public sealed class ForagingAIModule : BaseCardAIModule, ICardAIModule
    {
	    [Tooltip("Generic AI for active Burrowing. Adds to priority if a species has Foraging and Burrowing in order to selectively use Intake.")]
	    public float BurrowingActive;
	    
	    [Tooltip("Generic AI for active Carnivore.")]
	    public float CarnivoreActive;
	    
	    [Tooltip("Generic AI added as weight for Carnivore consideration by opponents.")]
	    public float CarnivoreWeight;
	    
	    [Tooltip("Generic AI penalty for the risk of playing an all-inactive species.")]
	    public float CarnivoreRisk;
	    
	    [Tooltip("Generic AI for an inactive Foraging trait. Makes the trait less desirable.")]
	    public float InactiveTraitPenalty;
	    
	    [Tooltip("Generic AI for generating additional Food scenario value when it's no longer enough. This is the value when Very High.")]
	    public float IntakeScoreFromExcessFoodVeryHigh;
	    
	    [Tooltip("Generic AI for generating additional Food scenario value when it's no longer enough. This is the value when High.")]
	    public float IntakeScoreFromExcessFoodHigh;
	    
	    [Tooltip("Generic AI for generating additional Food scenario value when it's no longer enough. This is the value when Mid.")]
	    public float IntakeScoreFromExcessFoodMid;
	    
	    [Tooltip("Generic AI for generating additional Food scenario value when it's no longer enough. This is the value when Low.")]
	    public float IntakeScoreFromExcessFoodLow;
	    
	    [Tooltip("Generic AI for extra Food consumption. A higher value increases prioritization for Foraging.")]
	    public float IntakeValue;
	    
	    [Tooltip("Generic AI for priority for species with uneven population.")]
	    public float FeedingPriority;
	    
	    [Tooltip("Generic AI for priority for one species in a multi-end food chain.")]
	    public float PopulationEven;
	    
	    [Tooltip("Generic AI for priority for generic trait upgrade.")]
	    public float TraitValue;
	    
	    [Tooltip("Generic AI for active LongNeck. Adds to priority if a species has Foraging and LongNeck in order to make selective use of Intake.")]
	    public float LongNeckActive;
	    
	    [Tooltip("Generic AI for when Foraging will be last in food chain.")]
	    public float LastInChainActive;
	    
	    [Tooltip("Generic AI for Food score when Foraging will be active again.")]
	    public float FoodScoreFromActiveTrait;
	    

        public override string CardType { get { return "Foraging"; } } // The type of trait this module handles.
        
		public ForagingAIModule() { }
		
		public float BurrowingActiveProperty
		{
			// Adds the base module's weight when a base module exists, otherwise returns the field
			// alone; every property below follows this rule.
			get { return AIModule.BaseAIModule == null ? BurrowingActive : AIModule.BaseAIModule.ForagingModule.BurrowingActive + BurrowingActive; }
		}

		public float CarnivoreActiveProperty
		{
			get { return AIModule.BaseAIModule == null ? CarnivoreActive : AIModule.BaseAIModule.ForagingModule.CarnivoreActive + CarnivoreActive; }
		}

		public float CarnivoreRiskProperty
		{
			get { return AIModule.BaseAIModule == null ? CarnivoreRisk : AIModule.BaseAIModule.ForagingModule.CarnivoreRisk + CarnivoreRisk; }
		}

		public float CarnivoreWeightProperty
		{
			get { return AIModule.BaseAIModule == null ? CarnivoreWeight : AIModule.BaseAIModule.ForagingModule.CarnivoreWeight + CarnivoreWeight; }
		}

		public float InactiveTraitPenaltyProperty
		{
			get { return AIModule.BaseAIModule == null ? InactiveTraitPenalty : AIModule.BaseAIModule.ForagingModule.InactiveTraitPenalty + InactiveTraitPenalty; }
		}

		public float IntakeScoreFromExcessFoodVeryHighProperty
		{
			get { return AIModule.BaseAIModule == null ? IntakeScoreFromExcessFoodVeryHigh : AIModule.BaseAIModule.ForagingModule.IntakeScoreFromExcessFoodVeryHigh + IntakeScoreFromExcessFoodVeryHigh; }
		}

		public float IntakeScoreFromExcessFoodHighProperty
		{
			get { return AIModule.BaseAIModule == null ? IntakeScoreFromExcessFoodHigh : AIModule.BaseAIModule.ForagingModule.IntakeScoreFromExcessFoodHigh + IntakeScoreFromExcessFoodHigh; }
		}

		public float IntakeScoreFromExcessFoodMidProperty
		{
			get { return AIModule.BaseAIModule == null ? IntakeScoreFromExcessFoodMid : AIModule.BaseAIModule.ForagingModule.IntakeScoreFromExcessFoodMid + IntakeScoreFromExcessFoodMid; }
		}

		public float IntakeScoreFromExcessFoodLowProperty
		{
			get { return AIModule.BaseAIModule == null ? IntakeScoreFromExcessFoodLow : AIModule.BaseAIModule.ForagingModule.IntakeScoreFromExcessFoodLow + IntakeScoreFromExcessFoodLow; }
		}

		public float IntakeValueProperty
		{
			get { return AIModule.BaseAIModule == null ? IntakeValue : AIModule.BaseAIModule.ForagingModule.IntakeValue + IntakeValue; }
		}

		public float FeedingPriorityProperty
		{
			get { return AIModule.BaseAIModule == null ? FeedingPriority : AIModule.BaseAIModule.ForagingModule.FeedingPriority + FeedingPriority; }
		}

		public float PopulationEvenProperty
		{
			get { return AIModule.BaseAIModule == null ? PopulationEven : AIModule.BaseAIModule.ForagingModule.PopulationEven + PopulationEven; }
		}

		public float LongNeckActiveProperty
		{
			get { return AIModule.BaseAIModule == null ? LongNeckActive : AIModule.BaseAIModule.ForagingModule.LongNeckActive + LongNeckActive; }
		}

		public float LastInChainActiveProperty
		{
			get { return AIModule.BaseAIModule == null ? LastInChainActive : AIModule.BaseAIModule.ForagingModule.LastInChainActive + LastInChainActive; }
		}

		public float TraitValueProperty
		{
			get { return AIModule.BaseAIModule == null ? TraitValue : AIModule.BaseAIModule.ForagingModule.TraitValue + TraitValue; }
		}

		public float FoodScoreFromActiveTraitProperty
		{
			get { return AIModule.BaseAIModule == null ? FoodScoreFromActiveTrait : AIModule.BaseAIModule.ForagingModule.FoodScoreFromActiveTrait + FoodScoreFromActiveTrait; }
		}




	//// INHERITED METHODS
	
	// Get the score for carnivore risk when this species adds a card to put it over the attack threshold.
	public override float GetCarnivoreRiskScore(ISpecies carnivore, ISpecies prey)
	{
		// preyCanChange is true when the carnivore is not yet a face-up carnivore but still has
		// face-down traits. The prey argument is not read.
		bool preyCanChange = !carnivore.IsFaceUpCarnivore() && carnivore.FaceDownTraits>0;
		// The risk value applies only on intermediate AI and only when that carnivore shows
		// Foraging face up. Every other case gives 0.
		if (AIModule.IsIntermediate && preyCanChange && carnivore.HasFaceUpTrait("Foraging")) { return CarnivoreRiskProperty; }
		return 0;
	}
	
	// Get the weight value to use for a carnivorous trait.
	public override float GetCarnivoreTraitWeight(ISpecies species)
	{
		return (AIModule.IsIntermediate) ? CarnivoreWeightProperty : 0; // Normal AI does not use this.
	}

	public override float GetCurrentIntakeScore(ISpecies species, bool adjacent)
	{
		// Returns 0 for an adjacent species, so the intake value counts only for the species
		// holding Foraging.
		if (!adjacent && species.HasTrait("Foraging")) { return IntakeValueProperty; }
		return 0;
	}

	// Get the amount of food intake a species can consume.
	public override int GetIntakeSpeed(ISpecies species)
	{
		// Reports an intake of 1 for every species, whatever its traits.
		return 1;
	}

	public override float GetPopulationScore(ISpecies species)
	{
		// Rewards odd populations on intermediate AI: population 3 gets PopulationEven, while
		// population 4 gets 0.
		return (AIModule.IsIntermediate && species.HasTrait("Foraging") && species.Population%2 == 1) ? PopulationEvenProperty : 0;
	}

	// Food score adjustments from playing a trait on this particular species.
	public override float GetSpeciesFoodScoreFromPotentialTrait()
	{
		// A potential Foraging card scores half the active value (4 becomes 2). Neither this nor
		// the active-trait score checks the AI level.
		return FoodScoreFromActiveTraitProperty / 2f;
	}

	// Food score adjustments from playing a trait on this particular species.
	public override float GetSpeciesFoodScoreFromActiveTrait(ISpecies species, int intake)
	{
		return FoodScoreFromActiveTraitProperty;
	}

	// Get the score for a trait that improves this species' food intake, adjusted for the current ExcessFoodScenario.
	public override float GetTraitIntakeScore(Core.API.Card trait, ISpecies species, bool discardCalculation)
	{
		return ComputeTraitIntakeScore(trait, species, discardCalculation);
	}

	private float ComputeTraitIntakeScore(Core.API.Card trait, ISpecies species, bool discardCalculation)
	{
		float traitIntakeScore = 0;
		// Non-carnivores build the score up from TraitValue. Carnivores skip every bonus in this
		// branch.
		if (!species.HasTrait("Carnivore"))
		{
			traitIntakeScore += TraitValueProperty;
			// Normal AI always counts LongNeck. Intermediate AI counts it only outside a discard
			// calculation and while LongNeck is not about to be discarded.
			if (species.HasTrait("LongNeck") && (!AIModule.IsIntermediate || (!discardCalculation && !IsGoingToDiscardTrait(species, "LongNeck")))) {
				traitIntakeScore += LongNeckActiveProperty;
			}
			// Scenario values not listed here add nothing.
			switch (AIModule.PlayerScoresheet.ExcessFoodScenario)
			{
				case ExcessFoodScenario.VeryHigh: traitIntakeScore += IntakeScoreFromExcessFoodVeryHighProperty; break;
				case ExcessFoodScenario.High: traitIntakeScore += IntakeScoreFromExcessFoodHighProperty; break;
				case ExcessFoodScenario.Mid: traitIntakeScore += IntakeScoreFromExcessFoodMidProperty; break;
				case ExcessFoodScenario.Low: traitIntakeScore += IntakeScoreFromExcessFoodLowProperty; break;
			}
			if (AIModule.IsIntermediate)
			{
				// Population 4 adds 3. Max keeps populations 0 and 1 from adding a negative or
				// zero term.
				traitIntakeScore += Mathf.Max(0, species.Population-1); // Prioritizes species with higher population.
				if (species.HasTrait("Burrowing") && !discardCalculation && !IsGoingToDiscardTrait(species, "Burrowing")) {
					traitIntakeScore += BurrowingActiveProperty;
				}
				// Adds a bonus when AIModule reports this species as the end of a food chain.
				// Worked example: intermediate AI, population 3, TraitValue 2, Mid scenario worth
				// 1, no partner traits, not a chain end, food card phase: 2 + 1 + 2 = 5.
				if (AIModule.IsFoodChainEnd(species)) {
					traitIntakeScore += LastInChainActiveProperty;
				}
			}
		}
		else if (AIModule.IsIntermediate)
		{
			// On intermediate AI a carnivore gains CarnivoreActive only during a discard
			// calculation. On normal AI a carnivore keeps 0 from this branch.
			if (discardCalculation) { traitIntakeScore += CarnivoreActiveProperty; }
		}
		// Outside the food card phase, intermediate AI adds the penalty to a species that
		// IsCarnivore reports as a carnivore or that has population 1.
		if (!EvoManager.Instance.EvoAPI.IsFoodCardPhase() && AIModule.IsIntermediate)
		{
			if (species.IsCarnivore() || species.Population==1) {
				traitIntakeScore += InactiveTraitPenaltyProperty;
			}
		}
		
		// The multiplier is applied last, so it scales penalties as well as bonuses.
		if (ShouldApplyUndefendedMultiplierOnIntermediateAI(species, discardCalculation, false, 0)) {
			traitIntakeScore = traitIntakeScore*(float)AIModule.DefenseLackIntakeProperty;
		}

		return traitIntakeScore;
	}

	
    } // public sealed class ForagingAIModule
} // namespace AI
