/*
 * Scores the Scavenger trait card for the AI, mostly from how many carnivores are face up in the
 * game and how large their populations are. Public fields are tuning offsets that the getters
 * combine with the base module's values. One private list is reused as scratch space by every
 * helper that queries face-up carnivores. Intake, feeding, population and food scores come from
 * those counts, the excess-food scenario and turn order. Most of the extra weighting applies only
 * to the intermediate AI.
 */
using System.Collections.Generic;
using System;
using Evo;
using Evo.UI;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Core;
using Core.API;
using System.Linq;

namespace AI
{
    public sealed class ScavengerAIModule : BaseCardAIModule, ICardAIModule
    {
        // Reward for having Cooperation and Scavengers in the same turn so that they can chain off each other. Intermediate will always value Cooperation.
        public float CooperationChainStart;

        // The value of countering a defending carnivore.
        public float CarnivoreRisk;

        // The value of countering a defending carnivore.
        public float CarnivoreWeight;

        // The base score for species intake when the player is early in the turn order on a multi-player game.
        public float IntakeScoreForPlayerEarlyInTurnOrder;

        // The base score for species intake when the player is late in the turn order on a multi-player game.
        public float IntakeScoreForPlayerLateInTurnOrder;

        // The base score for species intake when there is a very high amount of food.
        public float IntakeScoreFromExcessFoodVeryHigh;

        // The base score for species intake when there is a high amount of food.
        public float IntakeScoreFromExcessFoodHigh;

        // The base score for species intake when there is a moderate amount of food.
        public float IntakeScoreFromExcessFoodMid;

        // The base score for species intake when there is a low amount of food.
        public float IntakeScoreFromExcessFoodLow;

        public float IntakeValue;

        // Value for prioritizing Scavenger during the Food Chain Start phase over other species.
        public float FeedingPriority;

        public float NewSpeciesValue;

        public float PopulationValue;

        // The base score for gaining this trait.
        public float TraitValue;

        // The base score for Scavenger's food equation (intake * ExpectedCarnivoreAttacks).
        public float FoodScoreFromActiveTrait;

        private const int POPULATION_BENEFIT = 2;
        /// <summary>
        /// This list is cleared and refilled by each helper that queries carnivores. Its contents
        /// are only valid until the next such call, so a count must be read before another helper
        /// runs.
        /// </summary>
        private List<ISpecies> _carnivoreList = new List<ISpecies>();

        public float CooperationChainStartProperty
        {
            // If there is no base module, the getter returns the field alone; otherwise it returns
            // the base module's value plus this field. The getters below follow the same rule.
            get { return AIModule.BaseAIModule == null ? CooperationChainStart : AIModule.BaseAIModule.ScavengerModule.CooperationChainStart + CooperationChainStart; }
        }

        public float CarnivoreRiskProperty
        {
            get { return AIModule.BaseAIModule == null ? CarnivoreRisk : AIModule.BaseAIModule.ScavengerModule.CarnivoreRisk + CarnivoreRisk; }
        }

        public float CarnivoreWeightProperty
        {
            get { return AIModule.BaseAIModule == null ? CarnivoreWeight : AIModule.BaseAIModule.ScavengerModule.CarnivoreWeight + CarnivoreWeight; }
        }

        public float IntakeScoreForPlayerEarlyInTurnOrderProperty
        {
            get { return AIModule.BaseAIModule == null ? IntakeScoreForPlayerEarlyInTurnOrder : AIModule.BaseAIModule.ScavengerModule.IntakeScoreForPlayerEarlyInTurnOrder + IntakeScoreForPlayerEarlyInTurnOrder; }
        }

        public float IntakeScoreForPlayerLateInTurnOrderProperty
        {
            get { return AIModule.BaseAIModule == null ? IntakeScoreForPlayerLateInTurnOrder : AIModule.BaseAIModule.ScavengerModule.IntakeScoreForPlayerLateInTurnOrder + IntakeScoreForPlayerLateInTurnOrder; }
        }

        public float IntakeScoreFromExcessFoodVeryHighProperty
        {
            get { return AIModule.BaseAIModule == null ? IntakeScoreFromExcessFoodVeryHigh : AIModule.BaseAIModule.ScavengerModule.IntakeScoreFromExcessFoodVeryHigh + IntakeScoreFromExcessFoodVeryHigh; }
        }

        public float IntakeScoreFromExcessFoodHighProperty
        {
            get { return AIModule.BaseAIModule == null ? IntakeScoreFromExcessFoodHigh : AIModule.BaseAIModule.ScavengerModule.IntakeScoreFromExcessFoodHigh + IntakeScoreFromExcessFoodHigh; }
        }

        public float IntakeScoreFromExcessFoodMidProperty
        {
            get { return AIModule.BaseAIModule == null ? IntakeScoreFromExcessFoodMid : AIModule.BaseAIModule.ScavengerModule.IntakeScoreFromExcessFoodMid + IntakeScoreFromExcessFoodMid; }
        }

        public float IntakeScoreFromExcessFoodLowProperty
        {
            get { return AIModule.BaseAIModule == null ? IntakeScoreFromExcessFoodLow : AIModule.BaseAIModule.ScavengerModule.IntakeScoreFromExcessFoodLow + IntakeScoreFromExcessFoodLow; }
        }

        public float IntakeValueProperty
        {
            get { return AIModule.BaseAIModule == null ? IntakeValue : AIModule.BaseAIModule.ScavengerModule.IntakeValue + IntakeValue; }
        }

        public float FeedingPriorityProperty
        {
            get { return AIModule.BaseAIModule == null ? FeedingPriority : AIModule.BaseAIModule.ScavengerModule.FeedingPriority + FeedingPriority; }
        }

        public float NewSpeciesValueProperty
        {
            get { return AIModule.BaseAIModule == null ? NewSpeciesValue : AIModule.BaseAIModule.ScavengerModule.NewSpeciesValue + NewSpeciesValue; }
        }

        public float PopulationValueProperty
        {
            get { return AIModule.BaseAIModule == null ? PopulationValue : AIModule.BaseAIModule.ScavengerModule.PopulationValue + PopulationValue; }
        }

        public float FoodScoreFromActiveTraitProperty
        {
            get { return AIModule.BaseAIModule == null ? FoodScoreFromActiveTrait : AIModule.BaseAIModule.ScavengerModule.FoodScoreFromActiveTrait + FoodScoreFromActiveTrait; }
        }

        public float TraitValueProperty
        {
            get { return AIModule.BaseAIModule == null ? TraitValue : AIModule.BaseAIModule.ScavengerModule.TraitValue + TraitValue; }
        }

        public override string CardType { get { return "Scavenger"; } }

        /// <summary>
        /// The carnivore only counts as a risk here when it is not face up as a carnivore, still
        /// has face-down traits, and shows Scavenger face up. The prey argument is not consulted.
        /// </summary>
        public override float GetCarnivoreRiskScore(ISpecies carnivore, ISpecies prey)
        {
            bool carnivoreIsActive = !carnivore.IsFaceUpCarnivore() && carnivore.FaceDownTraits > 0;

            if (AIModule.IsIntermediate && carnivoreIsActive && carnivore.HasFaceUpTrait("Scavenger"))
            {
                return CarnivoreRiskProperty;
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

        /// <summary>
        /// Adjacent lookups get 0. For the intermediate AI, intake scales with the number of
        /// face-up carnivores: with IntakeValue 2 and 3 carnivores the result is 6, and with no
        /// carnivores it is 0. Other levels get the flat IntakeValue.
        /// </summary>
        public override float GetCurrentIntakeScore(ISpecies species, bool adjacent)
        {
            if (!adjacent && species.HasTrait("Scavenger"))
            {
                if (AIModule.IsIntermediate)
                {
                    _carnivoreList.Clear();
                    EvoManager.Instance.EvoAPI.GetAllSpeciesWithFaceUpTrait("Carnivore", _carnivoreList);
                    return IntakeValueProperty * _carnivoreList.Count;
                }
                return IntakeValueProperty;
            }

            return 0;
        }

        public override float GetFeedingPriorityScore(ISpecies species)
        {
            float score = 0;

            // Species that are the food chain start are excluded, so this priority only helps
            // Scavengers that are fed later.
            if (AIModule.IsIntermediate && species.HasTrait("Scavenger") && !AIModule.IsFoodChainStart(species))
            {
                score = FeedingPriorityProperty;
            }
            else
            {
                score = 0;
            }

            return score;
        }

        /// <summary>
        /// Food generated per round is capped by population and then multiplied by the cooperation
        /// chain intake. For example, carnivores of population 3 and 4 give ceil(1.5) + ceil(2) = 4
        /// expected attacks. A species with population 3 is capped at 3, which is then multiplied
        /// by the chain intake.
        /// </summary>
        public override int GetGeneratedFoodScore(ISpecies species)
        {
            int foodScore = (int)ExpectedCarnivoreAttacks();
            foodScore = Mathf.Min(foodScore, species.Population);
            foodScore *= AIModule.CooperationChainIntake(species, true);

            return foodScore;
        }

        public override float GetPopulationScore(ISpecies species)
        {
            // Population is only rewarded while it is below the expected number of carnivore
            // attacks, because each attack can feed at most one more individual.
            if (AIModule.IsIntermediate && species.HasTrait("Scavenger") && species.Population < ExpectedCarnivoreAttacks())
            {
                return PopulationValueProperty;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// The value depends only on how many carnivores are face up; the side argument does not
        /// change it.
        /// </summary>
        public override float GetPotentialIntakeForNewSpecies(bool rightSide)
        {
            _carnivoreList.Clear();
            EvoManager.Instance.EvoAPI.GetAllSpeciesWithFaceUpTrait("Carnivore", _carnivoreList);
            return NewSpeciesValueProperty * _carnivoreList.Count;
        }

        public override float GetSecondFoodSourcePenalty(ISpecies species)
        {
            // The penalty applies when the species already has LongNeck, Intelligence or
            // Carnivore, which are treated here as another food source.
            if (species.HasTrait("LongNeck") || species.HasTrait("Intelligence") || species.HasTrait("Carnivore"))
            {
                return AIModule.SecondFoodSourcePenaltyProperty;
            }

            return 0;
        }

        public override float GetSecondFoodSourcePenaltyCounter(ISpecies species, Card comparingAgainst)
        {
            // This mirrors the check above, but looks at the card being compared instead of the
            // species' traits.
            if (comparingAgainst.CardType.Equals("Intelligence") || comparingAgainst.CardType.Equals("LongNeck") || comparingAgainst.CardType.Equals("Carnivore"))
            {
                return AIModule.SecondFoodSourcePenaltyProperty;
            }

            return 0;
        }

        public override float GetSpeciesFoodScoreForPotentialFoodSourceTrait(int intake, int playerTurnOrder)
        {
            float score = 0;

            // When a carnivore is face up, the score is tuning × intake × expected attacks. For
            // example, 0.5 × 2 × 4 gives 4. If none is face up but the AI plays later and holds a
            // Carnivore card, the score drops to tuning × intake. Otherwise it is 0.
            if (GameHasFaceUpCarnivore())
            {
                score = FoodScoreFromActiveTraitProperty * intake * ExpectedCarnivoreAttacks();
            }
            else if (IsGoingLaterInTurnOrder(playerTurnOrder) && AIModule.AIPlayer.HasCardWithType("Carnivore"))
            {
                score = (FoodScoreFromActiveTraitProperty * intake);
            }

            return score;
        }

        /// <summary>
        /// Only the intermediate AI scores this, using the same product as the
        /// potential-food-source case with face-up carnivores.
        /// </summary>
        public override float GetSpeciesFoodScoreFromActiveTrait(ISpecies species, int intake)
        {
            float score = 0;

            if (AIModule.IsIntermediate)
            {
                score = intake * FoodScoreFromActiveTraitProperty * ExpectedCarnivoreAttacks();
            }

            return score;
        }

        /// <summary>
        /// The raw score is kept separate from the undefended multiplier so the unmultiplied value
        /// can also be computed on its own.
        /// </summary>
        public override float GetTraitIntakeScore(Card trait, ISpecies species, bool discardCalculation)
        {
            float score = ComputeTraitIntakeScore(species, discardCalculation);

            if (ShouldApplyUndefendedMultiplierOnIntermediateAI(species, discardCalculation, false, 0))
            {
                score *= AIModule.DefenseLackIntakeProperty;
            }

            return score;
        }

        // This contains the original implementation of the "GetTraitIntakeScore" method so that we may use this value elsewhere.
        private float ComputeTraitIntakeScore(ISpecies species, bool discardCalculation)
        {
            // Carnivores get 0. For every other species, the score builds up from the excess-food
            // bucket, the turn-order position and then the difficulty extras.
            float score = 0;

            if (!species.HasTrait("Carnivore"))
            {
                // Scenarios other than the four listed add nothing.
                switch (AIModule.PlayerScoresheet.ExcessFoodScenario)
                {
                    case ExcessFoodScenario.VeryHigh:
                        score += IntakeScoreFromExcessFoodVeryHighProperty;
                        break;
                    case ExcessFoodScenario.High:
                        score += IntakeScoreFromExcessFoodHighProperty;
                        break;
                    case ExcessFoodScenario.Mid:
                        score += IntakeScoreFromExcessFoodMidProperty;
                        break;
                    case ExcessFoodScenario.Low:
                        score += IntakeScoreFromExcessFoodLowProperty;
                        break;
                }

                // A turn index that is neither early nor late adds no turn-order bonus.
                if (IsGoingEarlierInTurnOrder(AIModule.PlayerScoresheet.PlayerTurnIndex))
                {
                    score += IntakeScoreForPlayerEarlyInTurnOrderProperty;
                }
                else if (IsGoingLaterInTurnOrder(AIModule.PlayerScoresheet.PlayerTurnIndex))
                {
                    score += IntakeScoreForPlayerLateInTurnOrderProperty;
                }

                if (AIModule.IsIntermediate)
                {
                    score += TraitValueProperty;

                    // This uses integer division before adding, so 5 from opponents plus 2 of the
                    // AI's own gives 7 / 2 = 3.
                    score += (TotalCarnivorePop() + PlayerCarnivorePop(AIModule.AIPlayer)) / 2;

                    if (AIModule.IsFoodChainStart(species))
                    {
                        score += CooperationChainStartProperty;
                    }

                    // Population above 2 adds one point each: a population of 4 adds 2, and a
                    // population of 2 or less adds 0.
                    score += Mathf.Max(0, species.Population - 2);
                }
                else
                {
                    score += TraitValueProperty;
                }
            }

            return score;
        }

        /// <summary>
        /// Each face-up carnivore is expected to attack once per two population, rounded up.
        /// Population 5 gives 3 and population 4 gives 2, and the results are summed across all
        /// carnivores in the game.
        /// </summary>
        private float ExpectedCarnivoreAttacks()
        {
            float carnivoreAttacks = 0;

            _carnivoreList.Clear();
            EvoManager.Instance.EvoAPI.GetAllSpeciesWithFaceUpTrait("Carnivore", _carnivoreList);
            for (int i = 0; i < _carnivoreList.Count; i++)
            {
                carnivoreAttacks += Mathf.Ceil((float)_carnivoreList[i].Population / 2);
            }

            return carnivoreAttacks;
        }

        /// <summary>
        /// This overwrites the shared list, so any count read from it earlier is lost.
        /// </summary>
        private bool GameHasFaceUpCarnivore()
        {
            _carnivoreList.Clear();
            EvoManager.Instance.EvoAPI.GetAllSpeciesWithFaceUpTrait("Carnivore", _carnivoreList);

            return _carnivoreList.Count > 0;
        }

        /// <summary>
        /// This sums only other players' face-up carnivores; the AI's own are added separately by
        /// the next helper.
        /// </summary>
        private int TotalCarnivorePop()
        {
            int pop = 0;

            _carnivoreList.Clear();
            EvoManager.Instance.EvoAPI.GetOtherPlayerSpeciesWithFaceUpTrait("Carnivore", AIModule.AIPlayer, _carnivoreList);
            for (int i = 0; i < _carnivoreList.Count; i++)
            {
                pop += _carnivoreList[i].Population;
            }

            return pop;
        }

        /// <summary>
        /// This counts every species of the player that has Carnivore, face up or not, unlike the
        /// face-up queries above.
        /// </summary>
        private int PlayerCarnivorePop(IPlayer player)
        {
            int pop = 0;

            for (int i = 0; i < player.AllSpecies.Count; i++)
            {
                if (player.AllSpecies[i].HasTrait("Carnivore"))
                {
                    pop += player.AllSpecies[i].Population;
                }
            }

            return pop;
        }
    }
}
