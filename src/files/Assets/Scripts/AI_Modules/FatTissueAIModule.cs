/*
 * Scores the FatTissue trait for the AI player from designer-set weights. Each weight is read
 * through a property that returns this instance's field alone, or adds it to the matching
 * FatTissue weight of AIModule.BaseAIModule when one is set, so an instance works as an offset
 * over a base. Body-size and current-intake scores count only for a species that already holds
 * FatTissue. The score for a FatTissue card is built in ComputeTraitIntakeScore and then scaled by
 * DefenseLackIntakeProperty when ShouldApplyUndefendedMultiplierOnIntermediateAI allows it.
 */
using UnityEngine;
using Core.API;

namespace AI
{
    public sealed class FatTissueAIModule : BaseCardAIModule, ICardAIModule
    {
	    [Tooltip("Generic AI for active Burrowing. Adds to priority if a species has FatTissue and Burrowing in order to selectively use Intake.")]
	    public float BurrowingActive;
	    
	    [Tooltip("Generic AI for increased BodySize.")]
	    public float BodySizeValue;
	    
	    [Tooltip("Generic AI for active Carnivore.")]
	    public float CarnivoreActive;
	    
	    [Tooltip("Generic AI weight for Carnivore.")]
	    public float CarnivoreWeight;
	    
	    [Tooltip("Generic AI for increased Food consumption. For intermediate AI, this is adjusted by their respective personalities using their personal settings..")]
	    public float IntakeValue;
	    
	    [Tooltip("Generic AI for priority for generic trait upgrade.")]
	    public float TraitValue;
	    
		public FatTissueAIModule() {}

		public float BurrowingActiveProperty
		{
			// Same pattern for every weight below: with a base weight of 2 and this field at 0.5
			// the property yields 2.5, and with no base module it yields 0.5.
			get { return AIModule.BaseAIModule == null ? BurrowingActive : AIModule.BaseAIModule.FatTissueModule.BurrowingActive + BurrowingActive; }
		}

		public float BodySizeValueProperty
		{
			get { return AIModule.BaseAIModule == null ? BodySizeValue : AIModule.BaseAIModule.FatTissueModule.BodySizeValue + BodySizeValue; }
		}

		public float CarnivoreActiveProperty
		{
			get { return AIModule.BaseAIModule == null ? CarnivoreActive : AIModule.BaseAIModule.FatTissueModule.CarnivoreActive + CarnivoreActive; }
		}

		public float CarnivoreWeightProperty
		{
			get { return AIModule.BaseAIModule == null ? CarnivoreWeight : AIModule.BaseAIModule.FatTissueModule.CarnivoreWeight + CarnivoreWeight; }
		}

		public float IntakeValueProperty
		{
			get { return AIModule.BaseAIModule == null ? IntakeValue : AIModule.BaseAIModule.FatTissueModule.IntakeValue + IntakeValue; }
		}

		public float TraitValueProperty
		{
			get { return AIModule.BaseAIModule == null ? TraitValue : AIModule.BaseAIModule.FatTissueModule.TraitValue + TraitValue; }
		}


        public override string CardType { get {return "FatTissue";}
        } // The type of this card.


	//// INHERITED METHODS

	public override float GetBodySizeScore(ISpecies species)
	{
		float bodySizeScore = 0;
		if (species.HasTrait("FatTissue"))
		{
			bodySizeScore = BodySizeValueProperty;
			// Only intermediate AI adds the Burrowing bonus, so normal AI gets just
			// BodySizeValueProperty for a FatTissue species.
			if (AIModule.IsIntermediate && species.HasTrait("Burrowing")) {
				bodySizeScore += BurrowingActiveProperty;
			}
		}
		return bodySizeScore;
	}

	public override float GetCarnivoreTraitWeight(ISpecies species)
	{
		return (AIModule.IsIntermediate) ? CarnivoreWeightProperty : 0;  // Normal AI does not use this.
	}
	
	public override float GetCurrentIntakeScore(ISpecies species, bool adjacent)
	{
		// Returns 0 when adjacent is true, so the value counts only for the species holding the
		// trait and not for its neighbours.
		if (!adjacent && species.HasTrait("FatTissue")) { return IntakeValueProperty; }
		return 0;
	}

	// Get the score for a trait that improves this species' food intake.
	public override float GetTraitIntakeScore(Core.API.Card trait, ISpecies species, bool discardCalculation)
	{
		float intakeScore = ComputeTraitIntakeScore(species, discardCalculation);
		// The last two arguments are fixed at false and 0 here, while the DefensiveHerding module
		// passes true and the species' current defence score.
		if (ShouldApplyUndefendedMultiplierOnIntermediateAI(species, discardCalculation, false, 0)) {
			intakeScore = intakeScore*AIModule.DefenseLackIntakeProperty;
		}

		return intakeScore;
	}

	private float ComputeTraitIntakeScore(ISpecies species, bool discardCalculation)
	{
		float traitIntakeScore = 0;
		if (AIModule.IsIntermediate)
		{
			// Normal AI skips this block and scores 0. For intermediate AI the score grows with
			// body size: TraitValue 1.5 and BodySize 3 give 4.5 before any bonus.
			traitIntakeScore = TraitValueProperty*species.BodySize;
			// The Burrowing and Carnivore bonuses are skipped during a discard calculation and
			// when that partner trait is itself about to be discarded.
			if (species.HasTrait("Burrowing") && !discardCalculation && !IsGoingToDiscardTrait(species, "Burrowing")) {
				traitIntakeScore += BurrowingActiveProperty;
			}
			if (species.HasTrait("Carnivore") && !discardCalculation && !IsGoingToDiscardTrait(species, "Carnivore")) {
				traitIntakeScore += CarnivoreActiveProperty;
			}
		}
		return traitIntakeScore;
	}
	
    } // public sealed class FatTissueAIModule
} // namespace AI
