using System;
using Core.API;
using UnityEngine;
using static Database.Gameplay;

namespace AI
{
    /// <summary>
    /// AI Module for Intelligence
    /// </summary>
    public sealed class IntelligenceAIModule : BaseCardAIModule, ICardAIModule
    {
        #region Variables - Inspector

        /// <summary>
        /// Tuning weights set in the Inspector. Scoring code reads them through the matching
        /// properties, which add the base module's value.
        /// </summary>
        public float CarnivoreActive;
        public float CarnivoreFirst;
        public float CarnivoreWeight;
        public float CooperationActive;
        public float CooperationChainStart;
        public float IntakeScoreForPlayerEarlyInTurnOrder;
        public float IntakeScoreForPlayerLateInTurnOrder;
        public float IntakeScoreFromExcessFoodVeryHigh;
        public float IntakeScoreFromExcessFoodHigh;
        public float IntakeScoreFromExcessFoodMid;
        public float IntakeScoreFromExcessFoodLow;
        public float IntakeValue;
        public float FeedingPriority;
        public float ForagingActive;
        public float NewSpeciesValue;
        public float NoActionCarnivore;
        public float NoActionCarnivoreMoreCards;
        public float NoActionHerbivore;
        public float NoActionTotalPopulation;
        public float PopulationEven;
        public float PopulationPerCard;
        public float PopulationWeight;
        public float RemainingCards;
        public float TargetVulnerable;
        public float TraitValue;
        public float FoodScoreFromActiveTrait;

        #endregion

        #region Properties

        /// <summary>
        /// Get total CarnivoreActive score including bonus
        /// </summary>
        public float CarnivoreActiveProperty
        {
            // Every property below follows this rule. Without a base module the local value is
            // used; with one, the base module's raw field is added to the local value. The base
            // field is read directly, not through its property, so the sum covers only one level.
            get { return this.AIModule.BaseAIModule == null ? this.CarnivoreActive : this.AIModule.BaseAIModule.IntelligenceModule.CarnivoreActive + this.CarnivoreActive; }
        }

        /// <summary>
        /// Get total CarnivoreFirst score including bonus
        /// </summary>
        public float CarnivoreFirstProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.CarnivoreFirst : this.AIModule.BaseAIModule.IntelligenceModule.CarnivoreFirst + this.CarnivoreFirst; }
        }

        /// <summary>
        /// Get total CarnivoreWeight score including bonus
        /// </summary>
        public float CarnivoreWeightProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.CarnivoreWeight : this.AIModule.BaseAIModule.IntelligenceModule.CarnivoreWeight + this.CarnivoreWeight; }
        }

        /// <summary>
        /// Get total CooperationActive score including bonus
        /// </summary>
        public float CooperationActiveProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.CooperationActive : this.AIModule.BaseAIModule.IntelligenceModule.CooperationActive + this.CooperationActive; }
        }

        /// <summary>
        /// Get total CooperationChainStart score including bonus
        /// </summary>
        public float CooperationChainStartProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.CooperationChainStart : this.AIModule.BaseAIModule.IntelligenceModule.CooperationChainStart + this.CooperationChainStart; }
        }

        /// <summary>
        /// Get total IntakeScoreForPlayerEarlyInTurnOrder score including bonus
        /// </summary>
        public float IntakeScoreForPlayerEarlyInTurnOrderProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.IntakeScoreForPlayerEarlyInTurnOrder : this.AIModule.BaseAIModule.IntelligenceModule.IntakeScoreForPlayerEarlyInTurnOrder + this.IntakeScoreForPlayerEarlyInTurnOrder; }
        }

        /// <summary>
        /// Get total IntakeScoreForPlayerLateInTurnOrder score including bonus
        /// </summary>
        public float IntakeScoreForPlayerLateInTurnOrderProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.IntakeScoreForPlayerLateInTurnOrder : this.AIModule.BaseAIModule.IntelligenceModule.IntakeScoreForPlayerLateInTurnOrder + this.IntakeScoreForPlayerLateInTurnOrder; }
        }

        /// <summary>
        /// Get total IntakeScoreFromExcessFoodVeryHigh score including bonus
        /// </summary>
        public float IntakeScoreFromExcessFoodVeryHighProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.IntakeScoreFromExcessFoodVeryHigh : this.AIModule.BaseAIModule.IntelligenceModule.IntakeScoreFromExcessFoodVeryHigh + this.IntakeScoreFromExcessFoodVeryHigh; }
        }

        /// <summary>
        /// Get total IntakeScoreFromExcessFoodHigh score including bonus
        /// </summary>
        public float IntakeScoreFromExcessFoodHighProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.IntakeScoreFromExcessFoodHigh : this.AIModule.BaseAIModule.IntelligenceModule.IntakeScoreFromExcessFoodHigh + this.IntakeScoreFromExcessFoodHigh; }
        }

        /// <summary>
        /// Get total IntakeScoreFromExcessFoodMid score including bonus
        /// </summary>
        public float IntakeScoreFromExcessFoodMidProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.IntakeScoreFromExcessFoodMid : this.AIModule.BaseAIModule.IntelligenceModule.IntakeScoreFromExcessFoodMid + this.IntakeScoreFromExcessFoodMid; }
        }

        /// <summary>
        /// Get total IntakeScoreFromExcessFoodLow score including bonus
        /// </summary>
        public float IntakeScoreFromExcessFoodLowProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.IntakeScoreFromExcessFoodLow : this.AIModule.BaseAIModule.IntelligenceModule.IntakeScoreFromExcessFoodLow + this.IntakeScoreFromExcessFoodLow; }
        }

        /// <summary>
        /// Get total IntakeValue score including bonus
        /// </summary>
        public float IntakeValueProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.IntakeValue : this.AIModule.BaseAIModule.IntelligenceModule.IntakeValue + this.IntakeValue; }
        }

        /// <summary>
        /// Get total FeedingPriority score including bonus
        /// </summary>
        public float FeedingPriorityProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.FeedingPriority : this.AIModule.BaseAIModule.IntelligenceModule.FeedingPriority + this.FeedingPriority; }
        }

        /// <summary>
        /// Get total ForagingActive score including bonus
        /// </summary>
        public float ForagingActiveProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.ForagingActive : this.AIModule.BaseAIModule.IntelligenceModule.ForagingActive + this.ForagingActive; }
        }

        /// <summary>
        /// Get total NewSpeciesValue score including bonus
        /// </summary>
        public float NewSpeciesValueProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.NewSpeciesValue : this.AIModule.BaseAIModule.IntelligenceModule.NewSpeciesValue + this.NewSpeciesValue; }
        }

        /// <summary>
        /// Get total NoActionCarnivore score including bonus
        /// </summary>
        public float NoActionCarnivoreProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.NoActionCarnivore : this.AIModule.BaseAIModule.IntelligenceModule.NoActionCarnivore + this.NoActionCarnivore; }
        }

        /// <summary>
        /// Get total NoActionCarnivoreMoreCards score including bonus
        /// </summary>
        public float NoActionCarnivoreMoreCardsProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.NoActionCarnivoreMoreCards : this.AIModule.BaseAIModule.IntelligenceModule.NoActionCarnivoreMoreCards + this.NoActionCarnivoreMoreCards; }
        }

        /// <summary>
        /// Get total NoActionHerbivore score including bonus
        /// </summary>
        public float NoActionHerbivoreProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.NoActionHerbivore : this.AIModule.BaseAIModule.IntelligenceModule.NoActionHerbivore + this.NoActionHerbivore; }
        }

        /// <summary>
        /// Get total NoActionTotalPopulation score including bonus
        /// </summary>
        public float NoActionTotalPopulationProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.NoActionTotalPopulation : this.AIModule.BaseAIModule.IntelligenceModule.NoActionTotalPopulation + this.NoActionTotalPopulation; }
        }

        /// <summary>
        /// Get total PopulationEven score including bonus
        /// </summary>
        public float PopulationEvenProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.PopulationEven : this.AIModule.BaseAIModule.IntelligenceModule.PopulationEven + this.PopulationEven; }
        }

        /// <summary>
        /// Get total PopulationPerCard score including bonus
        /// </summary>
        public float PopulationPerCardProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.PopulationPerCard : this.AIModule.BaseAIModule.IntelligenceModule.PopulationPerCard + this.PopulationPerCard; }
        }

        /// <summary>
        /// Get total PopulationWeight score including bonus
        /// </summary>
        public float PopulationWeightProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.PopulationWeight : this.AIModule.BaseAIModule.IntelligenceModule.PopulationWeight + this.PopulationWeight; }
        }

        /// <summary>
        /// Get total RemainingCards score including bonus
        /// </summary>
        public float RemainingCardsProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.RemainingCards : this.AIModule.BaseAIModule.IntelligenceModule.RemainingCards + this.RemainingCards; }
        }

        /// <summary>
        /// Get total TargetVulnerable score including bonus
        /// </summary>
        public float TargetVulnerableProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.TargetVulnerable : this.AIModule.BaseAIModule.IntelligenceModule.TargetVulnerable + this.TargetVulnerable; }
        }

        /// <summary>
        /// Get total TraitValue score including bonus
        /// </summary>
        public float TraitValueProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.TraitValue : this.AIModule.BaseAIModule.IntelligenceModule.TraitValue + this.TraitValue; }
        }

        /// <summary>
        /// Get total FoodScoreFromActiveTrait score including bonus
        /// </summary>
        public float FoodScoreFromActiveTraitProperty
        {
            get { return this.AIModule.BaseAIModule == null ? this.FoodScoreFromActiveTrait : this.AIModule.BaseAIModule.IntelligenceModule.FoodScoreFromActiveTrait + this.FoodScoreFromActiveTrait; }
        }

        #endregion

        #region Methods

        public override String CardType
        {
            get { return Intelligence; }
        }

        /// <summary>
        /// Get score for intake
        /// </summary>
        public override float GetCurrentIntakeScore(ISpecies species, bool adjacent)
        {
            float score = 0;
            // Adjacent evaluations never score, even when the species has Intelligence.
            if (!adjacent && species.HasTrait(Intelligence))
            {
                score = this.IntakeValueProperty;
            }

            return score;
        }

        /// <summary>
        /// Get score for Intelligence as a carnivore trait
        /// </summary>
        public override float GetCarnivoreTraitWeight(ISpecies species)
        {
            // Only intermediate AIs weight Intelligence as a carnivore trait.
            if (this.AIModule.IsIntermediate)
            {
                return this.CarnivoreWeightProperty;
            }
            return 0;
        }

        /// <summary>
        /// Get score for feeding an adjacent card
        /// </summary>
        public override float GetFeedingPriorityScore(ISpecies species)
        {
            float score = 0;

            // All four conditions must hold: intermediate AI, a non-empty hand, the species has
            // Intelligence, and it is not the start of a food chain.
            if (
                this.AIModule.IsIntermediate &&
                this.AIModule.AIPlayer.CardsInHand.Count > 0 &&
                species.HasTrait(Intelligence) &&
                !this.AIModule.IsFoodChainStart(species)
            )
            {
                score = this.FeedingPriorityProperty;
            }

            return score;
        }

        /// <summary>
        /// Return score for creating a new species with Intelligence
        /// </summary>
        /// <param name="species">Species</param>
        /// <returns>Score value</returns>
        public override float GetNoActionScore(ISpecies species)
        {
            float score = 0;

            if (species.HasTrait(Intelligence))
            {
                // Herbivore with last card in deck gets a huge score
                // If card was to be used as carnivore trait
                if (species.HasTrait(Carnivore) && this.AIModule.AIPlayer.CardsInHand.Count <= 3)
                {
                    // Last card gets higher score than 1 > cards in hand <= 3
                    if (this.AIModule.AIPlayer.CardsInHand.Count == 1)
                    {
                        score += this.NoActionCarnivoreProperty;
                    }
                    else if (this.AIModule.AIPlayer.CardsInHand.Count > 1 && this.AIModule.AIPlayer.CardsInHand.Count <= 3)
                    {
                        score += this.NoActionCarnivoreMoreCardsProperty;
                    }
                }
                // Herbivore that would not get any trait cards
                else if (this.AIModule.AIPlayer.CardsInHand.Count <= this.EstimateCardsToHoldForIntelligentHerbivore(species))
                {
                    score += this.NoActionHerbivoreProperty;
                }
            }

            return score;
        }

        public override float GetPopulationScore(ISpecies species)
        {
            float score = 0;

            int cardsNeeded = species.HasTrait(Foraging) ? 3 : 2;
            // Integer division rounds down, so a population of 5 without Foraging gives a goal of
            // 2, and with Foraging a goal of 1.
            int goalPopulation = species.Population / cardsNeeded;
            bool populationIsReachable = this.AIModule.AIPlayer.CardsInHand.Count >= goalPopulation;

            if (this.AIModule.IsIntermediate)
            {
                // Low Excess Food scenario
                if (!species.IsCarnivore() && species.HasTrait(Intelligence) && (this.AIModule.PlayerScoresheet.ExcessFoodScenario != ExcessFoodScenario.Low || populationIsReachable))
                {
                    // One card is held back from the count. With 4 cards and a weight of 0.5 this
                    // gives 1.5, and with a single card it gives zero.
                    score = this.PopulationPerCardProperty * (this.AIModule.AIPlayer.CardsInHand.Count - 1);

                    // An odd population gets the PopulationEven bonus, since adding one makes it
                    // even.
                    if (species.Population % 2 == 1)
                    {
                        score += this.PopulationEvenProperty;
                    }
                }
            }

            return score;
        }

        /// <summary>
        /// Returns if card as defense is a potential attack card
        /// </summary>
        /// <returns>True/False</returns>
        public override bool IsPotentialAttackTrait()
        {
            // Intelligence always counts as a potential attack trait.
            return true;
        }

        #endregion

        #region Methods - Used in Other AI Modules

        /// <summary>
        /// Gets score for taking new card
        /// </summary>
        /// <returns>Card score</returns>
        public override float GetPotentialIntakeForNewSpecies(bool rightSide)
        {
            float score = 0;

            // A new species is only valued when more than two cards are in hand.
            if (this.AIModule.AIPlayer.CardsInHand.Count > 2)
            {
                score += this.NewSpeciesValueProperty;
            }

            return score;
        }

        /// <summary>
        /// Get score penalty with yourself
        /// </summary>
        /// <param name="species">Species with the trait</param>
        /// <returns>Score penalty if another trait would take over</returns>
        public override float GetSecondFoodSourcePenalty(ISpecies species)
        {
            // The penalty applies when LongNeck or Scavenger already gives this species another
            // food source.
            if (species.HasTrait(LongNeck) || species.HasTrait(Scavenger))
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
            // This mirrors GetSecondFoodSourcePenalty, checked against the compared card's type
            // instead of the species.
            if (comparingAgainst.CardType.Equals(LongNeck) || comparingAgainst.CardType.Equals(Scavenger))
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

            // This needs at least one non-carnivore species with population 3 or more. Otherwise
            // the potential intake is worth nothing however large it is.
            if (HasHerbivoreWithAtleastPopulation(this.AIModule.AIPlayer, 3) == true)
            {
                score = intake * this.FoodScoreFromActiveTraitProperty;
            }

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

            // Only intermediate AIs on non-carnivore species score this. All other cases return 0.
            if (this.AIModule.IsIntermediate && !species.HasTrait(Carnivore))
            {
                // Minimum value for no intake
                if (intake < 1)
                {
                    intake = 1;
                }

                score = this.FoodScoreFromActiveTraitProperty * intake;

                // If has-Foraging bonus
                if (species.HasTrait(Foraging))
                {
                    score += this.ForagingActiveProperty;
                }
            }

            return score;
        }

        /// <summary>
        /// Get score when using Attack
        /// </summary>
        /// <param name="trait">Trait</param>
        /// <param name="species">Species with the trait</param>
        /// <param name="discardCalculation">If score should be calculated for using trait on discard pile</param>
        /// <returns>Score for attack</returns>
        public override float GetTraitAttackScore(Card trait, ISpecies species, bool discardCalculation)
        {
            return this.ComputeTraitAttackScore(species, discardCalculation);
        }

        /// <summary>
        /// Get score when using Intake
        /// </summary>
        /// <param name="trait">Trait</param>
        /// <param name="species">Species with the trait</param>
        /// <param name="discardCalculation">If score should be calculated for using trait on discard pile</param>
        /// <returns>Score for intake</returns>
        public override float GetTraitIntakeScore(Card trait, ISpecies species, bool discardCalculation)
        {
            float score = this.ComputeTraitIntakeScore(trait, species, discardCalculation);

            if (this.ShouldApplyUndefendedMultiplierOnIntermediateAI(species, discardCalculation))
            {
                score *= this.AIModule.DefenseLackAttackProperty;
            }

            return score;
        }

        #endregion

        #region Methods - Helpers

        /// <summary>
        /// Get score when using Attack
        /// </summary>
        /// <param name="species">Species with the trait</param>
        /// <param name="discardCalculation">If score should be calculated for using trait on discard pile</param>
        /// <returns>Score for attack</returns>
        private float ComputeTraitAttackScore(ISpecies species, bool discardCalculation)
        {
            float score = 0;

            // Count - 1 > 0 requires at least two cards in hand, so the attack bonus needs a spare
            // card beyond this one.
            if (this.AIModule.IsIntermediate && species.HasTrait(Carnivore) && (this.AIModule.AIPlayer.CardsInHand.Count - 1) > 0)
            {
                score += this.CarnivoreActiveProperty;
                score += this.TraitValueProperty;
                score += this.AIModule.CarnivoreAIModule.EvaluateCarnivoreMaintenance(species, Intelligence, true, false);
            }

            return score;
        }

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
                score += this.TraitValueProperty + species.Population * this.PopulationWeightProperty;

                // Has cooperation bonus
                if (species.HasTrait(CoOperation))
                {
                    // If not a intermediate AI player or not a hypothetical discard pile calculation
                    // Or if the Cooperation trait is already active, add the bonus
                    // So the AI was more willing to keep the trait
                    if (!this.AIModule.IsIntermediate || !discardCalculation && !IsGoingToDiscardTrait(species, CoOperation))
                    {
                        score += this.CooperationActiveProperty;
                    }
                }

                // Slightly add score if it has Foraging too
                if (species.HasTrait(Foraging))
                {
                    // If not a intermediate AI player or not a hypothetical discard pile calculation
                    // Or if the Foraging trait is already active, add the bonus
                    // So the AI was more willing to keep the trait
                    if (!this.AIModule.IsIntermediate || !discardCalculation && !IsGoingToDiscardTrait(species, Foraging))
                    {
                        score += this.ForagingActiveProperty;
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

                // The early and late bonuses are exclusive. A turn index that is neither adds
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
                    // The cooperation chain intake is added unscaled, as a raw food count.
                    score += this.AIModule.CooperationChainIntake(species, false);

                    if (this.AIModule.IsFoodChainStart(species))
                    {
                        score += this.CooperationChainStartProperty;
                    }
                }

                // Track of the cards remaining
                score += this.RemainingCardsProperty * this.AIModule.AIPlayer.CardsInHand.Count - 1;
            }

            // The multiplier scales the whole accumulated score, so every bonus above is affected.
            if (this.ShouldApplyUndefendedMultiplierOnIntermediateAI(species, discardCalculation))
            {
                score *= this.AIModule.DefenseLackIntakeProperty;
            }

            return score;
        }

        /// <summary>
        /// Estimate number of cards needed to afford the herbivore
        /// </summary>
        /// <param name="species">Herbivore</param>
        /// <returns>Number of cards deemed necessary</returns>
        private int EstimateCardsToHoldForIntelligentHerbivore(ISpecies species)
        {
            int popDifference = 0;
            switch (this.AIModule.PlayerScoresheet.ExcessFoodScenario)
            {
                // VeryHigh returns 0 at once and skips the population math entirely.
                case ExcessFoodScenario.VeryHigh:
                    return 0;
                case ExcessFoodScenario.High:
                    popDifference = 2;
                    break;
                case ExcessFoodScenario.Mid:
                    popDifference = 1;
                    break;
                case ExcessFoodScenario.Low:
                    popDifference = 0;
                    break;
                // Unknown scenarios keep popDifference at 0 and so behave like Low.
                default:
                    break;
            }

            // The population not covered by expected excess food is clamped at zero. With
            // population 5 under the High scenario this is 3, giving ceil(3 / 2) = 2 cards, or
            // ceil(3 / 3) = 1 card with Foraging.
            float popWithoutFood = Mathf.Max(species.Population - popDifference, 0);
            if (popWithoutFood > 0f)
            {
                float cardsNeeded = species.HasTrait(Foraging) ? 3 : 2;
                return (int)Mathf.Ceil(popWithoutFood / cardsNeeded);
            }

            return 0;
        }

        /// <summary>
        /// Returns if player has a herbivore with a certain population size
        /// </summary>
        /// <param name="aiPlayer">Player that control</param>
        /// <param name="popNumber">Size of population needed</param>
        /// <returns></returns>
        private bool HasHerbivoreWithAtleastPopulation(IPlayer aiPlayer, int popNumber)
        {
            // Returns on the first match. An empty species list yields false.
            for (int j = 0; j < aiPlayer.AllSpecies.Count; j++)
            {
                if (!aiPlayer.AllSpecies[j].IsCarnivore() && aiPlayer.AllSpecies[j].Population >= popNumber)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
