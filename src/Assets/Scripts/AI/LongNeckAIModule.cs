using System;
using Core.API;
using UnityEngine;
using static Database.Gameplay;

namespace AI
{
    /// <summary>
    /// AI Module for LongNeck
    /// </summary>
    public sealed class LongNeckAIModule : BaseCardAIModule, ICardAIModule
    {
        #region Variables - Inspector

        /// <summary>
        /// Tuning weights set in the Inspector, read through the matching properties that add the
        /// base module's value.
        /// </summary>
        public float BurrowingActive;
        public float CarnivoreActive;
        public float CarnivoreRisk;
        public float CooperationActive;
        public float CarnivoreWeight;
        public float CooperationChainStart;
        public float IntakeScoreForPlayerEarlyInTurnOrder;
        public float IntakeScoreForPlayerLateInTurnOrder;
        public float IntakeScoreFromExcessFoodVeryHigh;
        public float IntakeScoreFromExcessFoodHigh;
        public float IntakeScoreFromExcessFoodMid;
        public float IntakeScoreFromExcessFoodLow;
        public float IntakeValue;
        public float ForagingActive;
        public float NewSpeciesValue;
        public float TraitValue;
        public float FoodScoreFromActiveTrait;

        #endregion

        #region Properties

        /// <summary>
        /// Get total BurrowingActive score including bonus
        /// </summary>
        public float BurrowingActiveProperty
        {
            // Every property below follows this rule. The base module's raw LongNeck field is
            // added to the local value when a base module exists.
            get { return this.AIModule.BaseAIModule == null ? this.BurrowingActive : this.AIModule.BaseAIModule.LongNeckModule.BurrowingActive + this.BurrowingActive; }
        }

        /// <summary>
        /// Get total CarnivoreActive score including bonus
        /// </summary>
        public float CarnivoreActiveProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.CarnivoreActive : this.AIModule.BaseAIModule.LongNeckModule.CarnivoreActive + this.CarnivoreActive; }
        }

        /// <summary>
        /// Get total CarnivoreRisk score including bonus
        /// </summary>
        public float CarnivoreRiskProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.CarnivoreRisk : this.AIModule.BaseAIModule.LongNeckModule.CarnivoreRisk + this.CarnivoreRisk; }
        }

        /// <summary>
        /// Get total CarnivoreWeight score including bonus
        /// </summary>
        public float CarnivoreWeightProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.CarnivoreWeight : this.AIModule.BaseAIModule.LongNeckModule.CarnivoreWeight + this.CarnivoreWeight; }
        }

        /// <summary>
        /// Get total CooperationActive score including bonus
        /// </summary>
        public float CooperationActiveProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.CooperationActive : this.AIModule.BaseAIModule.LongNeckModule.CooperationActive + this.CooperationActive; }
        }

        /// <summary>
        /// Get total CooperationChainStart score including bonus
        /// </summary>
        public float CooperationChainStartProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.CooperationChainStart : this.AIModule.BaseAIModule.LongNeckModule.CooperationChainStart + this.CooperationChainStart; }
        }

        /// <summary>
        /// Get total IntakeScoreForPlayerEarlyInTurnOrder score including bonus
        /// </summary>
        public float IntakeScoreForPlayerEarlyInTurnOrderProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.IntakeScoreForPlayerEarlyInTurnOrder : this.AIModule.BaseAIModule.LongNeckModule.IntakeScoreForPlayerEarlyInTurnOrder + this.IntakeScoreForPlayerEarlyInTurnOrder; }
        }

        /// <summary>
        /// Get total IntakeScoreForPlayerLateInTurnOrder score including bonus
        /// </summary>
        public float IntakeScoreForPlayerLateInTurnOrderProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.IntakeScoreForPlayerLateInTurnOrder : this.AIModule.BaseAIModule.LongNeckModule.IntakeScoreForPlayerLateInTurnOrder + this.IntakeScoreForPlayerLateInTurnOrder; }
        }

        /// <summary>
        /// Get total IntakeScoreFromExcessFoodVeryHigh score including bonus
        /// </summary>
        public float IntakeScoreFromExcessFoodVeryHighProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.IntakeScoreFromExcessFoodVeryHigh : this.AIModule.BaseAIModule.LongNeckModule.IntakeScoreFromExcessFoodVeryHigh + this.IntakeScoreFromExcessFoodVeryHigh; }
        }

        /// <summary>
        /// Get total IntakeScoreFromExcessFoodHigh score including bonus
        /// </summary>
        public float IntakeScoreFromExcessFoodHighProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.IntakeScoreFromExcessFoodHigh : this.AIModule.BaseAIModule.LongNeckModule.IntakeScoreFromExcessFoodHigh + this.IntakeScoreFromExcessFoodHigh; }
        }

        /// <summary>
        /// Get total IntakeScoreFromExcessFoodMid score including bonus
        /// </summary>
        public float IntakeScoreFromExcessFoodMidProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.IntakeScoreFromExcessFoodMid : this.AIModule.BaseAIModule.LongNeckModule.IntakeScoreFromExcessFoodMid + this.IntakeScoreFromExcessFoodMid; }
        }

        /// <summary>
        /// Get total IntakeScoreFromExcessFoodLow score including bonus
        /// </summary>
        public float IntakeScoreFromExcessFoodLowProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.IntakeScoreFromExcessFoodLow : this.AIModule.BaseAIModule.LongNeckModule.IntakeScoreFromExcessFoodLow + this.IntakeScoreFromExcessFoodLow; }
        }

        /// <summary>
        /// Get total IntakeValue score including bonus
        /// </summary>
        public float IntakeValueProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.IntakeValue : this.AIModule.BaseAIModule.LongNeckModule.IntakeValue + this.IntakeValue; }
        }

        /// <summary>
        /// Get total ForagingActive score including bonus
        /// </summary>
        public float ForagingActiveProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.ForagingActive : this.AIModule.BaseAIModule.LongNeckModule.ForagingActive + this.ForagingActive; }
        }

        /// <summary>
        /// Get total NewSpeciesValue score including bonus
        /// </summary>
        public float NewSpeciesValueProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.NewSpeciesValue : this.AIModule.BaseAIModule.LongNeckModule.NewSpeciesValue + this.NewSpeciesValue; }
        }

        /// <summary>
        /// Get total TraitValue score including bonus
        /// </summary>
        public float TraitValueProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.TraitValue : this.AIModule.BaseAIModule.LongNeckModule.TraitValue + this.TraitValue; }
        }

        /// <summary>
        /// Get total FoodScoreFromActiveTrait score including bonus
        /// </summary>
        public float FoodScoreFromActiveTraitProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.FoodScoreFromActiveTrait : this.AIModule.BaseAIModule.LongNeckModule.FoodScoreFromActiveTrait + this.FoodScoreFromActiveTrait; }
        }

        #endregion

        #region Methods

        public override String CardType
        {
            get { return LongNeck; }
        }

        /// <summary>
        /// Gets current carnivore attack risk score based on the board currently
        /// </summary>
        /// <returns>Score</returns>
        public override float GetCarnivoreRiskScore(ISpecies carnivore, ISpecies prey)
        {
            // A carnivore counts as hard to deal with when it is not yet a face-up carnivore but
            // holds face-down traits.
            bool isHardToDeal = !carnivore.IsFaceUpCarnivore() && carnivore.FaceDownTraits > 0;

            // Carnivore would have to kill it to first deal with long neck
            if (this.AIModule.IsIntermediate && isHardToDeal && carnivore.HasFaceUpTrait(LongNeck))
            {
                return this.CarnivoreRiskProperty;
            }

            return 0;
        }

        /// <summary>
        /// Get score for LongNeck as a carnivore trait
        /// </summary>
        public override float GetCarnivoreTraitWeight(ISpecies species)
        {
            // Only intermediate AIs weight LongNeck as a carnivore trait.
            if (this.AIModule.IsIntermediate)
            {
                return this.CarnivoreWeightProperty;
            }
            return 0;
        }

        /// <summary>
        /// Get score for intake
        /// </summary>
        public override float GetCurrentIntakeScore(ISpecies species, bool adjacent)
        {
            // Adjacent evaluations never score, even when the species has LongNeck.
            if (!adjacent && species.HasTrait(LongNeck))
            {
                return this.IntakeValueProperty;
            }
            return 0;
        }

        /// <summary>
        /// Returns score for the generated food in a given species (including the Food Tokens placed in them)
        /// </summary>
        /// <param name="species">Species with LongNeck trait</param>
        /// <returns>Count of species' food</returns>
        public override int GetGeneratedFoodScore(ISpecies species)
        {
            // Generated food equals the cooperation chain intake starting from this species.
            return this.AIModule.CooperationChainIntake(species, false);
        }

        #endregion

        #region Methods - Used in Other AI Modules

        /// <summary>
        /// Gets score for taking new card
        /// </summary>
        /// <returns>Card score</returns>
        public override float GetPotentialIntakeForNewSpecies(bool rightSide)
        {
            // The new-species value is given regardless of hand size, unlike Intelligence, which
            // needs more than two cards.
            return this.NewSpeciesValueProperty;
        }

        /// <summary>
        /// Get score penalty with yourself
        /// </summary>
        /// <param name="species">Species with the trait</param>
        /// <returns>Score penalty if another trait would take over</returns>
        public override float GetSecondFoodSourcePenalty(ISpecies species)
        {
            // Unlike Intelligence, Carnivore also counts as a competing food source for LongNeck.
            if (species.HasTrait(Intelligence) || species.HasTrait(Scavenger) || species.HasTrait(Carnivore))
            {
                return this.AIModule.SecondFoodSourcePenaltyProperty;
            }
            return 0;
        }

        /// <summary>
        /// Get score penalty with comparing card
        /// </summary>
        /// <param name="species">Species with the first trait</param>
        /// <param name="comparingAgainst">Trait card that is being compared</param>
        /// <returns>Score penalty if another trait would take over</returns>
        public override float GetSecondFoodSourcePenaltyCounter(ISpecies species, Card comparingAgainst)
        {
            // This mirrors GetSecondFoodSourcePenalty, checked against the compared card's type.
            if (comparingAgainst.CardType.Equals(Intelligence) || comparingAgainst.CardType.Equals(Scavenger) || comparingAgainst.CardType.Equals(Carnivore))
            {
                return this.AIModule.SecondFoodSourcePenaltyProperty;
            }
            return 0;
        }

        /// <summary>
        /// Get score for potential intake with the trait
        /// </summary>
        /// <param name="intake">Amount of food tokens it can eat with the trait</param>
        /// <param name="playerTurnOrder">Turn order of the player</param>
        /// <returns>Score</returns>
        public override float GetSpeciesFoodScoreForPotentialFoodSourceTrait(int intake, int playerTurnOrder)
        {
            float score = 0;

            // Unlike the active-trait score, intake is not clamped here, so zero intake scores
            // zero and no herbivore population is required.
            score = this.FoodScoreFromActiveTraitProperty * intake;

            return score;
        }

        /// <summary>
        /// Get the food score from an active trait
        /// </summary>
        /// <param name="species">Species that this card is on</param>
        /// <returns>Score</returns>
        public override float GetSpeciesFoodScoreFromActiveTrait(ISpecies species, int intake)
        {
            float score = 0;

            // Minimum value for no intake
            if (intake < 1)
            {
                intake = 1;
            }

            score = this.FoodScoreFromActiveTraitProperty * intake;

            // If has Foraging
            if (species.HasTrait(Foraging))
            {
                score += this.ForagingActiveProperty;
            }

            return score;
        }

        /// <summary>
        /// Get score when using Intake
        /// </summary>
        /// <param name="species">Species with the trait</param>
        /// <param name="discardCalculation">If score should be calculated for using trait on discard pile</param>
        /// <returns>Score for intake</returns>
        public override float GetTraitIntakeScore(Card trait, ISpecies species, bool discardCalculation)
        {
            // The undefended multiplier is applied once, inside ComputeTraitIntakeScore.
            return this.ComputeTraitIntakeScore(trait, species, discardCalculation);
        }

        #endregion

        #region Methods - Helpers

        /// <summary>
        /// Get score when using Intake
        /// </summary>
        /// <param name="species">Species with the trait</param>
        /// <param name="discardCalculation">If score should be calculated for using trait on discard pile</param>
        /// <returns>Score for intake</returns>
        private float ComputeTraitIntakeScore(Card trait, ISpecies species, bool discardCalculation)
        {
            float score = 0;

            // If already carnivore, there is no other use
            if (!species.HasTrait(Carnivore))
            {
                // Base value
                score += this.TraitValueProperty;

                // Slightly add score if it has Foraging to
                if (species.HasTrait(Foraging))
                {
                    // If not a intermediate AI player or not a hypothetical discard pile calculation
                    // Or if the Foraging trait is already active, add the bonus
                    // So the AI was more willing to keep the trait
                    if (!this.AIModule.IsIntermediate || (!discardCalculation && !IsGoingToDiscardTrait(species, Foraging)))
                    {
                        score += this.ForagingActiveProperty;
                    }
                }

                // Has cooperation bonus
                if (species.HasTrait(CoOperation))
                {
                    // If not a intermediate AI player or not a hypothetical discard pile calculation
                    // Or if the CoOperation trait is already active, add the bonus
                    // So the AI was more willing to keep the trait
                    if (!this.AIModule.IsIntermediate || (!discardCalculation && !IsGoingToDiscardTrait(species, CoOperation)))
                    {
                        score += this.CooperationActiveProperty;
                    }
                }

                // Plan Ahead scores
                switch (this.AIModule.PlayerScoresheet.ExcessFoodScenario)
                {
                    case ExcessFoodScenario.VeryHigh:
                        score += this.IntakeScoreFromExcessFoodVeryHighProperty;
                        break;

                    case ExcessFoodScenario.High:
                        score += this.IntakeScoreFromExcessFoodHighProperty;
                        break;

                    case ExcessFoodScenario.Mid:
                        score += this.IntakeScoreFromExcessFoodMidProperty;
                        break;

                    case ExcessFoodScenario.Low:
                        score += this.IntakeScoreFromExcessFoodLowProperty;
                        break;

                    default:
                        break;
                }

                // The early and late bonuses are exclusive. A turn index matching neither adds
                // nothing.
                if (IsGoingEarlierInTurnOrder(this.AIModule.PlayerScoresheet.PlayerTurnIndex))
                {
                    score += this.IntakeScoreForPlayerEarlyInTurnOrderProperty;
                }
                else if (IsGoingLaterInTurnOrder(this.AIModule.PlayerScoresheet.PlayerTurnIndex))
                {
                    score += this.IntakeScoreForPlayerLateInTurnOrderProperty;
                }

                // Stronger herbivore in the case of intermediate AI
                if (this.AIModule.IsIntermediate)
                {
                    if (this.AIModule.IsFoodChainStart(species))
                    {
                        score += this.CooperationChainStartProperty;
                    }

                    // Bonus for Burrowing
                    if (species.Population == 1 && species.HasTrait(Burrowing) && !discardCalculation && !IsGoingToDiscardTrait(species, Burrowing))
                    {
                        score += this.BurrowingActiveProperty;
                    }
                }
            }
            else if (this.AIModule.IsIntermediate && discardCalculation)
            {
                score += this.CarnivoreActiveProperty;
            }

            // The multiplier scales the full score, including the carnivore discard value from the
            // branch above.
            if (this.ShouldApplyUndefendedMultiplierOnIntermediateAI(species, discardCalculation))
            {
                score *= this.AIModule.DefenseLackIntakeProperty;
            }

            return score;
        }

        #endregion
    }
}
