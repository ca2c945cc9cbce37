/*
 * Scores the Fertile trait for the AI by checking the food on the watering hole, where any amount
 * above zero is read as the trait being able to act. The generated-food score and the
 * potential-trait food score depend on that check, while the active-trait food score does not. The
 * population score for a Fertile card combines a base value, a penalty for an empty watering hole
 * outside the food card phase, and the undefended-species multiplier applied last. Weights combine
 * with AIModule.BaseAIModule's Fertile weights when that base is set.
 */
using Evo;
using UnityEngine;
using Core.API;

namespace AI
{
    public sealed class FertileAIModule : BaseCardAIModule, ICardAIModule
    {
	    [Tooltip("Generic AI weight for Carnivore.")]
	    public float CarnivoreWeight;
	    
	    [Tooltip("Generic AI for an inactive Fertile trait. Makes the trait less desirable.")]
	    public float InactiveTraitPenalty;
	    
	    [Tooltip("Generic AI effectiveness for Food score when Fertile will be active again.")]
	    public float FoodScoreFromActiveTrait;
	    
	    [Tooltip("Generic AI for priority for generic trait upgrade.")]
	    public float TraitValue;
	    
	    public FertileAIModule() {}
	    
		public float CarnivoreWeightProperty
		{
			// Adds the base module's weight to this field when a base module exists, otherwise
			// returns the field alone.
			get { return AIModule.BaseAIModule == null ? CarnivoreWeight : AIModule.BaseAIModule.FertileModule.CarnivoreWeight + CarnivoreWeight; }
		}

		public float InactiveTraitPenaltyProperty
		{
			get { return AIModule.BaseAIModule == null ? InactiveTraitPenalty : AIModule.BaseAIModule.FertileModule.InactiveTraitPenalty + InactiveTraitPenalty; }
		}

		public float FoodScoreFromActiveTraitProperty
		{
			get { return AIModule.BaseAIModule == null ? FoodScoreFromActiveTrait : AIModule.BaseAIModule.FertileModule.FoodScoreFromActiveTrait + FoodScoreFromActiveTrait; }
		}

		public float TraitValueProperty
		{
			get { return AIModule.BaseAIModule == null ? TraitValue : AIModule.BaseAIModule.FertileModule.TraitValue + TraitValue; }
		}

		
        public override string CardType { get { return "Fertile"; } } // The type of trait this module handles.


	
	/* METHODS */

	
	public override float GetCarnivoreTraitWeight(ISpecies species)
	{
		return (AIModule.IsIntermediate) ? CarnivoreWeightProperty : 0;  // Normal AI does not use this.
	}

	public override int GetGeneratedFoodScore(ISpecies species)
	{
		// Returns -1 whenever the watering hole holds any food and 0 otherwise, on both AI levels
		// and for any species.
		return (EvoManager.Instance.EvoAPI.WateringHole.GetFood() > 0) ? -1 : 0;
	}
	
	public override float GetSpeciesFoodScoreFromPotentialTrait()
	{
		// The bonus needs both intermediate AI and food on the watering hole, unlike
		// GetSpeciesFoodScoreFromActiveTrait below, which ignores the food amount.
		if (AIModule.IsIntermediate && EvoManager.Instance.EvoAPI.WateringHole.GetFood() > 0) {
			return FoodScoreFromActiveTraitProperty;
		}
		return 0;
	}

	public override float GetSpeciesFoodScoreFromActiveTrait(ISpecies species, int intake)
	{
		return (AIModule.IsIntermediate) ? FoodScoreFromActiveTraitProperty : 0; // Only intermediate AI uses this value.
	}
	
	// Get the score for a trait that improves this species' population status.
	public override float GetTraitPopulationScore(Core.API.Card trait, ISpecies species, bool discardCalculation)
	{
		return ComputeTraitPopulationScore(trait, species, discardCalculation);
	}

	private float ComputeTraitPopulationScore(Core.API.Card trait, ISpecies species, bool discardCalculation)
	{
		float traitPopScore = 0;
		// Normal AI always gets TraitValue. Intermediate AI gets it only when there is food and
		// the species lacks Carnivore.
		if (!AIModule.IsIntermediate || (EvoManager.Instance.EvoAPI.WateringHole.GetFood() > 0 && !species.HasTrait("Carnivore"))) {
			traitPopScore = TraitValueProperty; // All AI 
		}
		
		// Example: an intermediate carnivore outside the food card phase with an empty watering
		// hole skips TraitValue above and scores only the penalty.
		if (!EvoManager.Instance.EvoAPI.IsFoodCardPhase() && AIModule.IsIntermediate && EvoManager.Instance.EvoAPI.WateringHole.GetFood() <= 0) {
			traitPopScore += InactiveTraitPenaltyProperty;
		}

		// The multiplier comes after the penalty, so it scales the penalty as well as the base
		// value.
		if (ShouldApplyUndefendedMultiplierOnIntermediateAI(species, discardCalculation, false, 0)) {
			traitPopScore = traitPopScore*AIModule.DefenseLackPopulationProperty;
		}

		return traitPopScore;
	}
	
    } // public sealed class FertileAIModule
} // namespace AI
