/*
 * Scores the CoOperation trait card for an AI player, mostly through intake and feeding values
 * that depend on a species' left and right neighbours in the AI's row. Tuning weights are read
 * through *Property accessors that add AIModule.BaseAIModule.CooperationModule's field when a base
 * module exists. GetTraitIntakeScore hands off to the private ComputeTraitIntakeScore, which
 * builds a score from neighbour traits, the excess-food scenario, turn order and, for intermediate
 * AI, cooperation chain intake; the undefended multiplier is applied afterwards. The other
 * overrides are standalone checks that read AIModule's scoresheets, neighbouring species and the
 * EvoAPI.
 */
using Core.API;

namespace AI
{
    /// <summary>
    /// The CardType string "CoOperation" is the same trait name used in every HasTrait and
    /// HasFaceUpTrait check in this class.
    /// </summary>
    public sealed class CooperationAIModule : BaseCardAIModule, ICardAIModule
    {
        /// <summary>
        /// Raw tuning weights; scoring code reads them only through the matching *Property
        /// accessors.
        /// </summary>
        public float CarnivoreRisk;
        public float CarnivoreWeight;
        public float ForagingActive;
        public float FeedingPriority;
        public float InactiveTraitPenalty;
        public float IntelligenceActive;
        public float IntakeScoreForPlayerEarlyInTurnOrder;
        public float IntakeScoreForPlayerLateInTurnOrder;
        public float IntakeScoreFromExcessFoodVeryHigh;
        public float IntakeScoreFromExcessFoodHigh;
        public float IntakeScoreFromExcessFoodMid;
        public float IntakeScoreFromExcessFoodLow;
        public float IntakeValue;
        public float LongNeckActive;
        public float NoActionValue;
        public float PopulationEven;
        public float ScavengerActive;
        public float TraitActive;
        public float TraitValue;
        public float NewSpeciesValue;
        public float FoodScoreFromActiveTrait;

        /// <summary>
        /// With a base module, the base module's raw field plus this field is returned: base 1 and
        /// own -0.25 give 0.75. With no base, only this field is returned. The base's field is
        /// read, not its Property, so offsets stack one level deep.
        /// </summary>
        public float CarnivoreWeightProperty => AIModule.BaseAIModule == null ? CarnivoreWeight : AIModule.BaseAIModule.CooperationModule.CarnivoreWeight + CarnivoreWeight;
        public float CarnivoreRiskProperty => AIModule.BaseAIModule == null ? CarnivoreRisk : AIModule.BaseAIModule.CooperationModule.CarnivoreRisk + CarnivoreRisk;
        public float ForagingActiveProperty => AIModule.BaseAIModule == null ? ForagingActive : AIModule.BaseAIModule.CooperationModule.ForagingActive + ForagingActive;
        public float FeedingPriorityProperty => AIModule.BaseAIModule == null ? FeedingPriority : AIModule.BaseAIModule.CooperationModule.FeedingPriority + FeedingPriority;
        public float InactiveTraitPenaltyProperty => AIModule.BaseAIModule == null ? InactiveTraitPenalty : AIModule.BaseAIModule.CooperationModule.InactiveTraitPenalty + InactiveTraitPenalty;
        public float IntelligenceActiveProperty => AIModule.BaseAIModule == null ? IntelligenceActive : AIModule.BaseAIModule.CooperationModule.IntelligenceActive + IntelligenceActive;

        public float IntakeScoreForPlayerEarlyInTurnOrderProperty =>
            AIModule.BaseAIModule == null
                ? IntakeScoreForPlayerEarlyInTurnOrder
                : AIModule.BaseAIModule.CooperationModule.IntakeScoreForPlayerEarlyInTurnOrder +
                  IntakeScoreForPlayerEarlyInTurnOrder;

        public float IntakeScoreForPlayerLateInTurnOrderProperty =>
            AIModule.BaseAIModule == null
                ? IntakeScoreForPlayerLateInTurnOrder
                : AIModule.BaseAIModule.CooperationModule.IntakeScoreForPlayerLateInTurnOrder +
                  IntakeScoreForPlayerLateInTurnOrder;

        public float IntakeScoreFromExcessFoodVeryHighProperty =>
            AIModule.BaseAIModule == null
                ? IntakeScoreFromExcessFoodVeryHigh
                : AIModule.BaseAIModule.CooperationModule.IntakeScoreFromExcessFoodVeryHigh + IntakeScoreFromExcessFoodVeryHigh;

        public float IntakeScoreFromExcessFoodHighProperty =>
            AIModule.BaseAIModule == null
                ? IntakeScoreFromExcessFoodHigh
                : AIModule.BaseAIModule.CooperationModule.IntakeScoreFromExcessFoodHigh + IntakeScoreFromExcessFoodHigh;

        public float IntakeScoreFromExcessFoodMidProperty =>
            AIModule.BaseAIModule == null
                ? IntakeScoreFromExcessFoodMid
                : AIModule.BaseAIModule.CooperationModule.IntakeScoreFromExcessFoodMid + IntakeScoreFromExcessFoodMid;

        public float IntakeScoreFromExcessFoodLowProperty =>
            AIModule.BaseAIModule == null
                ? IntakeScoreFromExcessFoodLow
                : AIModule.BaseAIModule.CooperationModule.IntakeScoreFromExcessFoodLow + IntakeScoreFromExcessFoodLow;

        public float IntakeValueProperty => AIModule.BaseAIModule == null ? IntakeValue : AIModule.BaseAIModule.CooperationModule.IntakeValue + IntakeValue;
        public float LongNeckActiveProperty => AIModule.BaseAIModule == null ? LongNeckActive : AIModule.BaseAIModule.CooperationModule.LongNeckActive + LongNeckActive;
        public float NoActionValueProperty => AIModule.BaseAIModule == null ? NoActionValue : AIModule.BaseAIModule.CooperationModule.NoActionValue + NoActionValue;
        public float PopulationEvenProperty => AIModule.BaseAIModule == null ? PopulationEven : AIModule.BaseAIModule.CooperationModule.PopulationEven + PopulationEven;
        public float ScavengerActiveProperty => AIModule.BaseAIModule == null ? ScavengerActive : AIModule.BaseAIModule.CooperationModule.ScavengerActive + ScavengerActive;
        public float TraitActiveProperty => AIModule.BaseAIModule == null ? TraitActive : AIModule.BaseAIModule.CooperationModule.TraitActive + TraitActive;
        public float NewSpeciesValueProperty => AIModule.BaseAIModule == null ? NewSpeciesValue : AIModule.BaseAIModule.CooperationModule.NewSpeciesValue + NewSpeciesValue;
        
        public float FoodScoreFromActiveTraitProperty => AIModule.BaseAIModule == null ? FoodScoreFromActiveTrait : AIModule.BaseAIModule.CooperationModule.FoodScoreFromActiveTrait + FoodScoreFromActiveTrait;

        public float TraitValueProperty => AIModule.BaseAIModule == null ? TraitValue : AIModule.BaseAIModule.CooperationModule.TraitValue + TraitValue;

        public override string CardType => "CoOperation";


        /// <summary>
        /// Intermediate AI only. The risk value applies when the carnivore is not face up as a
        /// carnivore yet has face-down traits, and either it or its left neighbour shows
        /// CoOperation face up. prey is not read.
        /// </summary>
        public override float GetCarnivoreRiskScore(ISpecies carnivore, ISpecies prey)
        {
            ISpecies leftSpecies = carnivore.GetSpeciesToLeft();
            // True when the carnivore is not shown as a carnivore face up but has at least one
            // face-down trait.
            bool carnivoreCloakOrCamouflage = !carnivore.IsFaceUpCarnivore() && carnivore.FaceDownTraits > 0;

            if (AIModule.IsIntermediate && carnivoreCloakOrCamouflage)
            {
                if (carnivore.HasFaceUpTrait("CoOperation") ||
                    leftSpecies != null && leftSpecies.HasFaceUpTrait("CoOperation"))
                {
                    return CarnivoreRiskProperty;
                }
            }

            return 0;
        }

        /// <summary>
        /// Intermediate AI gives a flat weight whatever the species; the argument is not read.
        /// </summary>
        public override float GetCarnivoreTraitWeight(ISpecies species)
        {
            if (AIModule.IsIntermediate)
            {
                return CarnivoreWeightProperty;
            }
            return 0;
        }

        /// <summary>
        /// Adjacent queries always score 0. Intermediate AI takes the value from
        /// AIModule.CooperationChainIntake without checking the trait here. Other AI gets
        /// IntakeValue only for a species that has CoOperation.
        /// </summary>
        public override float GetCurrentIntakeScore(ISpecies species, bool adjacent)
        {
            if (!adjacent && AIModule.IsIntermediate)
            {
                return AIModule.CooperationChainIntake(species, false);
            }
            
            if (!adjacent && species.HasTrait("CoOperation"))
            {
                return IntakeValueProperty;
            }
            
            return 0;
        }

        /// <summary>
        /// Always returns true and never null, the nullable result's no-override case.
        /// </summary>
        public override bool? GetDiscardOverride()
        {
            return true;
        }

        /// <summary>
        /// Only species with CoOperation score. Non-intermediate AI always adds FeedingPriority
        /// once. Intermediate AI can add it twice, from the two independent checks below.
        /// </summary>
        public override float GetFeedingPriorityScore(ISpecies species)
        {
            float score = 0;
            bool speciesHasTrait = species.HasTrait("CoOperation");

            if (speciesHasTrait)
            {
                if (AIModule.IsIntermediate)
                {
                    // A chain intake above 1 adds FeedingPriority plus the chain intake itself: a
                    // chain intake of 3 and a priority of 2 add 5. A chain intake of exactly 1
                    // adds nothing.
                    float chainIntake = AIModule.CooperationChainIntakeForFeeding(null, species,species.IsCarnivore());
                    if (chainIntake > 1)
                    {
                        score += FeedingPriorityProperty + chainIntake;
                    }
                    
                    // Second bonus. It applies when there is no excess food, the player's maximum
                    // intake exceeds 2, this species is one of more than one species sharing that
                    // maximum, and its defense score is above the threshold.
                    if (AIModule.PlayerScoresheet.ExcessFood <= 0 &&
                        AIModule.PlayerScoresheet.MaxIntake > 2 &&
                        AIModule.PlayerScoresheet.MaxIntakeSpecies.Contains(species) &&
                        AIModule.PlayerScoresheet.MaxIntakeSpecies.Count > 1 &&
                        AIModule.GetSpeciesScoresheet(species).DefenseScore > AIModule.DefenseThresholdProperty)
                    {
                        score += FeedingPriorityProperty;
                    }
                }
                else
                {
                    score += FeedingPriorityProperty;
                }
            }
            
            return score;
        }

        /// <summary>
        /// The speed is 1 when there is a right-hand neighbour without Carnivore, else 0. The
        /// species' own traits are not checked.
        /// </summary>
        public override int GetIntakeSpeed(ISpecies species)
        {
            ISpecies right = species.GetSpeciesToRight();
            if (right != null && !right.HasTrait("Carnivore"))
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// A species added on the right sits next to the last entry of AllSpecies, so that entry
        /// must have CoOperation for the new species to score. This needs AllSpecies to be
        /// non-empty. Left-side placement scores 0.
        /// </summary>
        public override float GetNewSpeciesScore(bool rightSide)
        {
            if (rightSide)
            {
                ISpecies right = AIModule.AIPlayer.AllSpecies[AIModule.AIPlayer.AllSpecies.Count - 1];
                if (right != null && right.HasTrait("CoOperation"))
                {
                    return NewSpeciesValueProperty;
                }
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Intermediate AI only. The score applies when the left neighbour has CoOperation and a
        /// larger population than this species: left 4 and this 2 score, while equal populations do
        /// not.
        /// </summary>
        public override float GetPopulationScore(ISpecies species)
        {
            float score = 0;
            if (AIModule.IsIntermediate)
            {
                ISpecies left = species.GetSpeciesToLeft();
                if (left != null && left.HasTrait("CoOperation") && species.Population < left.Population)
                {
                    score = PopulationEvenProperty;
                }
            }
            return score;
        }

        /// <summary>
        /// Uses the same last-species neighbour as GetNewSpeciesScore, but scores when that species
        /// lacks CoOperation and is not in a food chain, so the new species could still gain from
        /// it.
        /// </summary>
        public override float GetPotentialIntakeForNewSpecies(bool rightSide)
        {
            if (rightSide)
            {
                ISpecies right = AIModule.AIPlayer.AllSpecies[AIModule.AIPlayer.AllSpecies.Count - 1];
                if (right != null && !right.HasTrait("CoOperation") && !AIModule.IsInFoodChain(right))
                {
                    return NewSpeciesValueProperty;
                }
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Flat value whatever the species.
        /// </summary>
        public override float GetSpeciesFoodScoreFromPotentialTrait()
        {
            return FoodScoreFromActiveTraitProperty;
        }

        /// <summary>
        /// intake is not read; only the presence of CoOperation on the species matters.
        /// </summary>
        public override float GetSpeciesFoodScoreFromActiveTrait(ISpecies species, int intake)
        {
            if (species.HasTrait("CoOperation"))
            {
                return FoodScoreFromActiveTraitProperty;
            }
            return 0;
        }

        /// <summary>
        /// The helper's defense flag is false with a defense score of 0 here, unlike the
        /// defense-based calls in other modules.
        /// </summary>
        public override float GetTraitIntakeScore(Card trait, ISpecies species, bool discardCalculation)
        {
            float intakeScore = ComputeTraitIntakeScore(species, discardCalculation);
            if (ShouldApplyUndefendedMultiplierOnIntermediateAI(species, discardCalculation, false, 0f))
            {
                intakeScore *= AIModule.DefenseLackIntakeProperty;
            }
        
            return intakeScore;
        }

        /// <summary>
        /// Intermediate AI gets a flat NoActionValue; other AI scores 0.
        /// </summary>
        public override float GetTraitNoActionScore(Card trait)
        {
            float score = 0;
            if (AIModule.IsIntermediate)
            {
                score = NoActionValueProperty;
            }
        
            return score;
        }
        
        /// <summary>
        /// Species with Carnivore score 0. Others start at TraitValue. Species with a right-hand
        /// neighbour add TraitActive plus bonuses for Foraging on the neighbour, own LongNeck, the
        /// excess-food scenario, turn order and, for intermediate AI, chain intake, Scavenger and
        /// Intelligence. A species with no right neighbour gets a second TraitValue and LongNeck,
        /// but only for non-intermediate AI. Intermediate AI outside the food card phase finally
        /// adds InactiveTraitPenalty.
        /// </summary>
        private float ComputeTraitIntakeScore(ISpecies species, bool discardCalculation)
        {
            float intakeScore = 0;
            if (!species.HasTrait("Carnivore"))
            {
                intakeScore += TraitValueProperty;
                
                ISpecies right = species.GetSpeciesToRight();  
                if (right != null)   
                {
                    intakeScore += TraitActiveProperty;
                    if (right.HasTrait("Foraging"))
                    {
                        intakeScore += ForagingActiveProperty;
                    }
                    
                    // Intermediate AI counts LongNeck only when this is not a discard calculation
                    // and LongNeck is not about to be discarded; non-intermediate AI always counts
                    // it.
                    if (species.HasTrait("LongNeck"))
                    {
                        if (!AIModule.IsIntermediate ||
                            (!discardCalculation && !IsGoingToDiscardTrait(species, "LongNeck")))
                        {
                            intakeScore += LongNeckActiveProperty;
                        }
                    }
        
                    // Scenarios other than these four add nothing.
                    switch (AIModule.PlayerScoresheet.ExcessFoodScenario)
                    {
                        case ExcessFoodScenario.VeryHigh:
                            intakeScore += IntakeScoreFromExcessFoodVeryHighProperty;
                            break;
                        case ExcessFoodScenario.High:
                            intakeScore += IntakeScoreFromExcessFoodHighProperty;
                            break;
                        case ExcessFoodScenario.Mid:
                            intakeScore += IntakeScoreFromExcessFoodMidProperty;
                            break;
                        case ExcessFoodScenario.Low:
                            intakeScore += IntakeScoreFromExcessFoodLowProperty;
                            break;
                    }
        
                    // Early turn order is checked first, so a player matching both gets only the
                    // early bonus; a player matching neither gets no turn bonus.
                    if (IsGoingEarlierInTurnOrder(AIModule.PlayerScoresheet.PlayerTurnIndex))
                    {
                        intakeScore += IntakeScoreForPlayerEarlyInTurnOrderProperty;
                    }
                    else if (IsGoingLaterInTurnOrder(AIModule.PlayerScoresheet.PlayerTurnIndex))
                    {
                        intakeScore += IntakeScoreForPlayerLateInTurnOrderProperty;
                    }
                    
                    if (AIModule.IsIntermediate)
                    {
                        intakeScore += AIModule.CooperationChainIntake(species, false);
        
                        // Scavenger and Intelligence count only in play calculations and only
                        // while the trait is kept.
                        if (species.HasTrait("Scavenger") &&
                            !discardCalculation && !IsGoingToDiscardTrait(species, "Scavenger"))
                        {
                            intakeScore += ScavengerActiveProperty;
                        }
                    
                        if (species.HasTrait("Intelligence") &&
                            !discardCalculation && !IsGoingToDiscardTrait(species, "Intelligence"))
                        {
                            intakeScore += IntelligenceActiveProperty;
                        }
                    }
                }
                
                else if (!AIModule.IsIntermediate)
                {
                    // Non-intermediate AI with no right neighbour adds TraitValue again, so the
                    // total is twice TraitValue plus LongNeckActive when LongNeck is present:
                    // TraitValue 1 and LongNeck 0.5 give 2.5.
                    intakeScore += TraitValueProperty;
                    if (species.HasTrait("LongNeck"))
                    {
                        intakeScore += LongNeckActiveProperty;
                    }
                }
                
                // The penalty is added when the species has no right neighbour, or when the
                // species is not a carnivore by IsCarnivore and its right neighbour is one.
                if (!Evo.EvoManager.Instance.EvoAPI.IsFoodCardPhase() && AIModule.IsIntermediate)
                {
                    if (right == null || (!species.IsCarnivore() && HasCarnivoreToRight(right)))
                    {
                        intakeScore += InactiveTraitPenaltyProperty;
                    }
                }
            }
            return intakeScore;
        }
        /// <summary>
        /// Tests the species it is given, which ComputeTraitIntakeScore passes as the right-hand
        /// neighbour. A null species returns false.
        /// </summary>
        private bool HasCarnivoreToRight(ISpecies species)
        {
            return species != null && species.IsCarnivore();
        }
    }
}
