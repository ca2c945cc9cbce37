/*
 * Scores the Carnivore card and carnivore species for the AI. It turns board state, scoresheet
 * data and serialized weights into float scores for body size, population, defense, risk, feeding
 * order, trait value and new-species creation. Weights are read through properties that add this
 * module's value to a matching value on a base module when one is set. Scoring branches on the AI
 * level and reads AIModule scoresheets, EvoAPI board queries and the hand. Creation and
 * maintenance estimates funnel into EvaluateCreationEstimate, which compares a food total against
 * population plus tiered thresholds, optionally lowered by the excess-food scenario and a random
 * amount.
 */
using Core.API;
using Evo;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;

namespace AI
{
	/// <summary>
	/// Carnivore scoring module. Its override methods supply the base-module scoring hooks, and its
	/// other public methods expose the shelter and maintenance estimates.
	/// </summary>
	public sealed class CarnivoreAIModule : BaseCardAIModule, ICardAIModule
	{
		#region Serialized Fields
		/// <summary>
		/// Tuning weights set in serialized data. The methods in this class read them only through
		/// the matching Property getters, so any base module's values are added in.
		/// </summary>
		public float BodySizeOnePenalty;
		public float BodySizePotentialTargets;
		public float BodySizeStarvation;
		/// <summary>
		/// The lower and higher bounds of the random extra added to creation thresholds; only their
		/// integer parts set the spread of the draw.
		/// </summary>
		public float CarnivoreCreationMaintenanceThresholdReductionVariabilityLower;
		public float CarnivoreCreationMaintenanceThresholdReductionVariabilityHigher;
		public float CarnivoreCreationMaintenanceThresholdReductionForLowFood;
		public float CarnivoreCreationMaintenanceThresholdReductionForMidFood;
		/// <summary>
		/// Intermediate AI adds this during discard evaluation, once or twice depending on turn
		/// index and remaining attack traits.
		/// </summary>
		public float CarnivoreDiscardValue;
		public float CarnivoreRiskValue;
		/// <summary>
		/// Creation thresholds and the values returned when a food total clears them.
		/// EvaluateCreationEstimate tests High, then Mid, then Min.
		/// </summary>
		public float CreationHighThreshold;
		public float CreationHighValue;
		public float CreationMidThreshold;
		public float CreationMidValue;
		public float CreationMinThreshold;
		public float CreationMinValue;
		public float CreationOneCardPenalty;
		public float CreationTwoCardPenalty;
		public float CooperationPenalty;
		public float BodySizeForDefense;
		public float DefenseValue;
		public float ExistingCarnivores;
		public float FaceDownTraitsActive;
		public float FeedingPriority;
		public float ForagingPenalty;
		public float HungryPopulation;
		public float IntakeScoreForPlayerEarlyInTurnOrder;
		public float IntakeScoreForPlayerLateInTurnOrder;
		public float IntakeScoreFromExcessFoodVeryHigh;
		public float IntakeScoreFromExcessFoodHigh;
		public float IntakeScoreFromExcessFoodMid;
		public float IntakeScoreFromExcessFoodLow;
		public float IntakeValue;
		/// <summary>
		/// LongNeck, Foraging and CoOperation weights are added as they are set, only in the
		/// advanced branch of ComputeTraitAttackScore.
		/// </summary>
		public float LongNeckPenalty;
		public float MaintenanceHighThreshold;
		public float MaintenanceHighValue;
		public float MaintenanceMidThreshold;
		public float MaintenanceMidValue;
		public float MaintenanceMinThreshold;
		public float MaintenanceMinValue;
		public float MaintenanceOneCardPenalty;
		public float MaintenanceTwoCardPenalty;
		public float PackHuntingActive;
		public float PopulationPotentialTargets;
		public float PopulationValue;
		public float TargetVulnerable;
		public float TargetBodySize;
		public float TraitValue;
		public float VulnerablePrey;
		public float WateringHolePenalty;
		public float FoodScoreFromActiveTrait;
		#endregion

		#region Properties
		/// <summary>
		/// With no AIModule.BaseAIModule this returns the serialized weight alone; otherwise it
		/// adds this module's weight to the base module's, so local values act as offsets on shared
		/// ones.
		/// </summary>
		public float BodySizeForDefenseProperty { get { return (AIModule.BaseAIModule == null) ? BodySizeForDefense : AIModule.BaseAIModule.CarnivoreModule.BodySizeForDefense + BodySizeForDefense; } }
		public float BodySizeOnePenaltyProperty { get { return (AIModule.BaseAIModule == null) ? BodySizeOnePenalty : AIModule.BaseAIModule.CarnivoreModule.BodySizeOnePenalty + BodySizeOnePenalty; } }
		public float BodySizePotentialTargetsProperty { get { return (AIModule.BaseAIModule == null) ? BodySizePotentialTargets : AIModule.BaseAIModule.CarnivoreModule.BodySizePotentialTargets + BodySizePotentialTargets; } }
		public float BodySizeStarvationProperty { get { return (AIModule.BaseAIModule == null) ? BodySizeStarvation : AIModule.BaseAIModule.CarnivoreModule.BodySizeStarvation + BodySizeStarvation; } }
		public float CarnivoreCreationMaintenanceThresholdReductionVariabilityLowerProperty { get { return (AIModule.BaseAIModule == null) ? CarnivoreCreationMaintenanceThresholdReductionVariabilityLower : AIModule.BaseAIModule.CarnivoreModule.CarnivoreCreationMaintenanceThresholdReductionVariabilityLower + CarnivoreCreationMaintenanceThresholdReductionVariabilityLower; } }
		public float CarnivoreCreationMaintenanceThresholdReductionVariabilityHigherProperty { get { return (AIModule.BaseAIModule == null) ? CarnivoreCreationMaintenanceThresholdReductionVariabilityHigher : AIModule.BaseAIModule.CarnivoreModule.CarnivoreCreationMaintenanceThresholdReductionVariabilityHigher + CarnivoreCreationMaintenanceThresholdReductionVariabilityHigher; } }
		public float CarnivoreCreationMaintenanceThresholdReductionForLowFoodProperty { get { return (AIModule.BaseAIModule == null) ? CarnivoreCreationMaintenanceThresholdReductionForLowFood : AIModule.BaseAIModule.CarnivoreModule.CarnivoreCreationMaintenanceThresholdReductionForLowFood + CarnivoreCreationMaintenanceThresholdReductionForLowFood; } }
		public float CarnivoreCreationMaintenanceThresholdReductionForMidFoodProperty { get { return (AIModule.BaseAIModule == null) ? CarnivoreCreationMaintenanceThresholdReductionForMidFood : AIModule.BaseAIModule.CarnivoreModule.CarnivoreCreationMaintenanceThresholdReductionForMidFood + CarnivoreCreationMaintenanceThresholdReductionForMidFood; } }
		public float CarnivoreDiscardValueProperty { get { return (AIModule.BaseAIModule == null) ? CarnivoreDiscardValue : AIModule.BaseAIModule.CarnivoreModule.CarnivoreDiscardValue + CarnivoreDiscardValue; } }
		public float CarnivoreRiskValueProperty { get { return (AIModule.BaseAIModule == null) ? CarnivoreRiskValue : AIModule.BaseAIModule.CarnivoreModule.CarnivoreRiskValue + CarnivoreRiskValue; } }
		public float CreationHighThresholdProperty { get { return (AIModule.BaseAIModule == null) ? CreationHighThreshold : AIModule.BaseAIModule.CarnivoreModule.CreationHighThreshold + CreationHighThreshold; } }
		public float CreationHighValueProperty { get { return (AIModule.BaseAIModule == null) ? CreationHighValue : AIModule.BaseAIModule.CarnivoreModule.CreationHighValue + CreationHighValue; } }
		public float CreationMidThresholdProperty { get { return (AIModule.BaseAIModule == null) ? CreationMidThreshold : AIModule.BaseAIModule.CarnivoreModule.CreationMidThreshold + CreationMidThreshold; } }
		public float CreationMidValueProperty { get { return (AIModule.BaseAIModule == null) ? CreationMidValue : AIModule.BaseAIModule.CarnivoreModule.CreationMidValue + CreationMidValue; } }
		public float CreationMinThresholdProperty { get { return (AIModule.BaseAIModule == null) ? CreationMinThreshold : AIModule.BaseAIModule.CarnivoreModule.CreationMinThreshold + CreationMinThreshold; } }
		public float CreationMinValueProperty { get { return (AIModule.BaseAIModule == null) ? CreationMinValue : AIModule.BaseAIModule.CarnivoreModule.CreationMinValue + CreationMinValue; } }
		public float CreationOneCardPenaltyProperty { get { return (AIModule.BaseAIModule == null) ? CreationOneCardPenalty : AIModule.BaseAIModule.CarnivoreModule.CreationOneCardPenalty + CreationOneCardPenalty; } }
		public float CreationTwoCardPenaltyProperty { get { return (AIModule.BaseAIModule == null) ? CreationTwoCardPenalty : AIModule.BaseAIModule.CarnivoreModule.CreationTwoCardPenalty + CreationTwoCardPenalty; } }
		public float CooperationPenaltyProperty { get { return (AIModule.BaseAIModule == null) ? CooperationPenalty : AIModule.BaseAIModule.CarnivoreModule.CooperationPenalty + CooperationPenalty; } }
		public float DefenseValueProperty { get { return (AIModule.BaseAIModule == null) ? DefenseValue : AIModule.BaseAIModule.CarnivoreModule.DefenseValue + DefenseValue; } }
		public float ExistingCarnivoresProperty { get { return (AIModule.BaseAIModule == null) ? ExistingCarnivores : AIModule.BaseAIModule.CarnivoreModule.ExistingCarnivores + ExistingCarnivores; } }
		public float FaceDownTraitsActiveProperty { get { return (AIModule.BaseAIModule == null) ? FaceDownTraitsActive : AIModule.BaseAIModule.CarnivoreModule.FaceDownTraitsActive + FaceDownTraitsActive; } }
		public float FeedingPriorityProperty { get { return (AIModule.BaseAIModule == null) ? FeedingPriority : AIModule.BaseAIModule.CarnivoreModule.FeedingPriority + FeedingPriority; } }
		public float ForagingPenaltyProperty { get { return (AIModule.BaseAIModule == null) ? ForagingPenalty : AIModule.BaseAIModule.CarnivoreModule.ForagingPenalty + ForagingPenalty; } }
		public float HungryPopulationProperty { get { return (AIModule.BaseAIModule == null) ? HungryPopulation : AIModule.BaseAIModule.CarnivoreModule.HungryPopulation + HungryPopulation; } }
		public float IntakeScoreForPlayerEarlyInTurnOrderProperty { get { return (AIModule.BaseAIModule == null) ? IntakeScoreForPlayerEarlyInTurnOrder : AIModule.BaseAIModule.CarnivoreModule.IntakeScoreForPlayerEarlyInTurnOrder + IntakeScoreForPlayerEarlyInTurnOrder; } }
		public float IntakeScoreForPlayerLateInTurnOrderProperty { get { return (AIModule.BaseAIModule == null) ? IntakeScoreForPlayerLateInTurnOrder : AIModule.BaseAIModule.CarnivoreModule.IntakeScoreForPlayerLateInTurnOrder + IntakeScoreForPlayerLateInTurnOrder; } }
		public float IntakeScoreFromExcessFoodVeryHighProperty { get { return (AIModule.BaseAIModule == null) ? IntakeScoreFromExcessFoodVeryHigh : AIModule.BaseAIModule.CarnivoreModule.IntakeScoreFromExcessFoodVeryHigh + IntakeScoreFromExcessFoodVeryHigh; } }
		public float IntakeScoreFromExcessFoodHighProperty { get { return (AIModule.BaseAIModule == null) ? IntakeScoreFromExcessFoodHigh : AIModule.BaseAIModule.CarnivoreModule.IntakeScoreFromExcessFoodHigh + IntakeScoreFromExcessFoodHigh; } }
		public float IntakeScoreFromExcessFoodMidProperty { get { return (AIModule.BaseAIModule == null) ? IntakeScoreFromExcessFoodMid : AIModule.BaseAIModule.CarnivoreModule.IntakeScoreFromExcessFoodMid + IntakeScoreFromExcessFoodMid; } }
		public float IntakeScoreFromExcessFoodLowProperty { get { return (AIModule.BaseAIModule == null) ? IntakeScoreFromExcessFoodLow : AIModule.BaseAIModule.CarnivoreModule.IntakeScoreFromExcessFoodLow + IntakeScoreFromExcessFoodLow; } }
		public float IntakeValueProperty { get { return (AIModule.BaseAIModule == null) ? IntakeValue : AIModule.BaseAIModule.CarnivoreModule.IntakeValue + IntakeValue; } }
		public float LongNeckPenaltyProperty { get { return (AIModule.BaseAIModule == null) ? LongNeckPenalty : AIModule.BaseAIModule.CarnivoreModule.LongNeckPenalty + LongNeckPenalty; } }
		public float MaintenanceHighThresholdProperty { get { return (AIModule.BaseAIModule == null) ? MaintenanceHighThreshold : AIModule.BaseAIModule.CarnivoreModule.MaintenanceHighThreshold + MaintenanceHighThreshold; } }
		public float MaintenanceHighValueProperty { get { return (AIModule.BaseAIModule == null) ? MaintenanceHighValue : AIModule.BaseAIModule.CarnivoreModule.MaintenanceHighValue + MaintenanceHighValue; } }
		public float MaintenanceMidThresholdProperty { get { return (AIModule.BaseAIModule == null) ? MaintenanceMidThreshold : AIModule.BaseAIModule.CarnivoreModule.MaintenanceMidThreshold + MaintenanceMidThreshold; } }
		public float MaintenanceMidValueProperty { get { return (AIModule.BaseAIModule == null) ? MaintenanceMidValue : AIModule.BaseAIModule.CarnivoreModule.MaintenanceMidValue + MaintenanceMidValue; } }
		public float MaintenanceMinThresholdProperty { get { return (AIModule.BaseAIModule == null) ? MaintenanceMinThreshold : AIModule.BaseAIModule.CarnivoreModule.MaintenanceMinThreshold + MaintenanceMinThreshold; } }
		public float MaintenanceMinValueProperty { get { return (AIModule.BaseAIModule == null) ? MaintenanceMinValue : AIModule.BaseAIModule.CarnivoreModule.MaintenanceMinValue + MaintenanceMinValue; } }
		public float MaintenanceOneCardPenaltyProperty { get { return (AIModule.BaseAIModule == null) ? MaintenanceOneCardPenalty : AIModule.BaseAIModule.CarnivoreModule.MaintenanceOneCardPenalty + MaintenanceOneCardPenalty; } }
		public float MaintenanceTwoCardPenaltyProperty { get { return (AIModule.BaseAIModule == null) ? MaintenanceTwoCardPenalty : AIModule.BaseAIModule.CarnivoreModule.MaintenanceTwoCardPenalty + MaintenanceTwoCardPenalty; } }
		public float PackHuntingActiveProperty { get { return (AIModule.BaseAIModule == null) ? PackHuntingActive : AIModule.BaseAIModule.CarnivoreModule.PackHuntingActive + PackHuntingActive; } }
		public float PopulationPotentialTargetsProperty { get { return (AIModule.BaseAIModule == null) ? PopulationPotentialTargets : AIModule.BaseAIModule.CarnivoreModule.PopulationPotentialTargets + PopulationPotentialTargets; } }
		public float PopulationValueProperty { get { return (AIModule.BaseAIModule == null) ? PopulationValue : AIModule.BaseAIModule.CarnivoreModule.PopulationValue + PopulationValue; } }
		public float TargetVulnerableProperty { get { return (AIModule.BaseAIModule == null) ? TargetVulnerable : AIModule.BaseAIModule.CarnivoreModule.TargetVulnerable + TargetVulnerable; } }
		public float TargetBodySizeProperty { get { return (AIModule.BaseAIModule == null) ? TargetBodySize : AIModule.BaseAIModule.CarnivoreModule.TargetBodySize + TargetBodySize; } }
		public float TraitValueProperty { get { return (AIModule.BaseAIModule == null) ? TraitValue : AIModule.BaseAIModule.CarnivoreAIModule.TraitValue + TraitValue; } }
		public float VulnerablePreyProperty { get { return (AIModule.BaseAIModule == null) ? VulnerablePrey : AIModule.BaseAIModule.CarnivoreModule.VulnerablePrey + VulnerablePrey; } }
		public float WateringHolePenaltyProperty { get { return (AIModule.BaseAIModule == null) ? WateringHolePenalty : AIModule.BaseAIModule.CarnivoreModule.WateringHolePenalty + WateringHolePenalty; } }
		public float FoodScoreFromActiveTraitProperty { get { return (AIModule.BaseAIModule == null) ? FoodScoreFromActiveTrait : AIModule.BaseAIModule.CarnivoreModule.FoodScoreFromActiveTrait + FoodScoreFromActiveTrait; } }
		#endregion

		#region Fields

		/// <summary>
		/// Reused buffer for CarnivoreTargets results. It is cleared before every fill, so nothing
		/// carries over between calls.
		/// </summary>
		private List<AttackInfo> _attackInfo = new List<AttackInfo>();
        /// <summary>
        /// Shared buffer for species queries. ShouldAddBSAsDefense, GetCurrentDefenseScore and
        /// ComputeTraitAttackScore each clear and refill it, so its contents are valid only until
        /// the next of them runs.
        /// </summary>
        private List<ISpecies> _speciesList = new List<ISpecies>();

        #endregion

        #region ICardAIModule implementation
        /// <summary>
        /// The same string is used in the trait checks throughout this class.
        /// </summary>
        public override string CardType { get { return "Carnivore"; } }

		/// <summary>
		/// Only carnivores get a score. Intermediate AI takes the body-size maintenance estimate.
		/// Other levels count species this one could overpower, subtract the attacks
		/// CarnivoreTargets reports as open, and add a starvation weight when none are open. The
		/// body-size-one penalty is subtracted after either branch.
		/// </summary>
		public override float GetBodySizeScore(ISpecies species)
        {
            float score = 0;
            if (species.HasTrait("Carnivore"))
			{
                if (AIModule.IsIntermediate)
                {
                    score += EvaluateCarnivoreBSMaintenance(species, true);
                }
                else
                {
                    int foodAvailable = 0;
                    int numValidTargets = 0;
                    // Attack strength is body size plus population when the species has
                    // PackHunting. Example: body size 2 with PackHunting and population 3 gives 5.
                    int canEatTargets = species.BodySize + (species.HasTrait("PackHunting") ? species.Population : 0);

                    // Scans every player's species, the AI's own included, skipping only this
                    // species itself.
                    for (int p = 0; p < Evo.EvoManager.Instance.EvoAPI.Players.Count; ++p)
                    {
                        IPlayer player = Evo.EvoManager.Instance.EvoAPI.Players[p];
                        for (int s = 0; s < player.AllSpecies.Count; ++s)
                        {
                            ISpecies speciesTarget = player.AllSpecies[s];
                            // The target owner's hand size is added to strength. Example: with
                            // strength 5 and a 2-card hand, targets of body size 6 or less are
                            // counted.
                            if (speciesTarget != species && canEatTargets + player.CardsInHand.Count > speciesTarget.BodySize)
                                ++foodAvailable;
                        }
                    }

                    // Cleared before CarnivoreTargets fills it, so entries from an earlier call
                    // are never counted.
                    _attackInfo.Clear();
                    EvoManager.Instance.EvoAPI.CarnivoreTargets(species, _attackInfo);
                    for (int st = 0; st < _attackInfo.Count; ++st)
                    {
                        AttackInfo a = _attackInfo[st];
                        // Attacks with a score of zero or below count as valid targets.
                        if (a.AttackScore <= 0)
                            ++numValidTargets;
                    }

                    // Clamped so the count multiplier never drops below zero. Example: 4 counted
                    // species and 1 valid target add 3 times BodySizePotentialTargets.
                    score += (Mathf.Max(foodAvailable - numValidTargets, 0) * BodySizePotentialTargetsProperty);
                    if (numValidTargets == 0)
                        score += BodySizeStarvationProperty;
                }
                // Applies after both AI-level branches.
                if (species.BodySize == 1)
                    score -= BodySizeOnePenaltyProperty;
			}
            return score;
        }

        /// <summary>
        /// Only intermediate AI scores body size as defense, and only when ShouldAddBSAsDefense
        /// agrees. The weight is then scaled by DefenseLackDefense when the undefended check
        /// passes, given the species' current defense score.
        /// </summary>
        public override float GetBodySizeScoreForDefense(ISpecies species)
        {
            float score = 0f;
            if (AIModule.IsIntermediate && ShouldAddBSAsDefense(species, AIModule))
            {
                score = BodySizeForDefenseProperty;
                //If undefended reduce valuation
                if (ShouldApplyUndefendedMultiplierOnIntermediateAI(species, false, true, GetCurrentDefenseScore(species, false)))
                {
                    // The defense score passed to the check above came from
                    // GetCurrentDefenseScore, which refilled _speciesList after
                    // ShouldAddBSAsDefense had finished with it.
                    score *= AIModule.DefenseLackDefenseProperty;
                }
            }
            return score;
        }

        /// <summary>
        /// Decides whether growing body size is worth scoring as protection. It refuses when
        /// ActivePH is true for the buffered species or the species' trait defense exceeds
        /// DefenseThreshold. Without opposing carnivores it matches a high-risk species within 2
        /// body size, or otherwise adds body size for small species going earlier, with no Climbing
        /// or WarningCall in hand. With opposing carnivores it matches the largest one when the gap
        /// is 2 or less.
        /// </summary>
        public bool ShouldAddBSAsDefense(ISpecies species, AIModule aiModule)
        {            
            _speciesList.Clear();
            // Refills the shared buffer through GetOtherPlayerSpeciesWithFaceUpTrait for the AI
            // player; ActivePH and the largest-carnivore lookup below read it.
            EvoManager.Instance.EvoAPI.GetOtherPlayerSpeciesWithFaceUpTrait("Carnivore", aiModule.AIPlayer, _speciesList);
            // The branch choice below follows this scoresheet flag, while the largest-carnivore
            // lookup reads the buffer.
            bool opponentsHaveCarnivore = aiModule.PlayerScoresheet.OpponentsHaveCarnivore;
            bool speciesDefenseFromTraitsBelowThreshold = aiModule.GetSpeciesScoresheet(species).DefenseScoreFromTraits <= aiModule.DefenseThresholdProperty;
            // Holding either card type in hand counts.
            bool playerHasClimbing = aiModule.AIPlayer.HasCardWithType("Climbing") || aiModule.AIPlayer.HasCardWithType("WarningCall");
            bool isGoingLater = IsGoingLaterInTurnOrder(aiModule.PlayerScoresheet.PlayerTurnIndex);
            bool speciesRiskScoreHigh = aiModule.GetSpeciesScoresheet(species).CarnivoreRiskScore >= aiModule.SpeciesNewRiskThresholdProperty;

            if (aiModule.ActivePH(_speciesList) || !speciesDefenseFromTraitsBelowThreshold)
                return false;

            if (!opponentsHaveCarnivore)
            {
                if (speciesRiskScoreHigh)
                {
                    float highestRiskSpeciesBodysize = aiModule.GetSpeciesScoresheet(species).HighestRiskSpeciesBodysize;
                    float highestRiskSpeciesScore = aiModule.GetSpeciesScoresheet(species).HighestRiskSpeciesScore;
                    // Example: a high-risk species of body size 5 against this species at 3 gives
                    // a gap of 2 and passes; at 2 the gap is 3 and fails. A high-risk body size of
                    // 1 never qualifies.
                    bool shouldAdd = highestRiskSpeciesScore > aiModule.MatchHighestRiskSpeciesBSRiskScoreThresholdProperty && highestRiskSpeciesBodysize > 1 && highestRiskSpeciesBodysize - species.BodySize <= 2;

                    return shouldAdd;
                }                
                //Evade Carnivores but don't waste BS if...
                else if (!playerHasClimbing && !isGoingLater && species.BodySize < 3)
                {
                    return true;
                }
            }
            else if (opponentsHaveCarnivore)
            {
                //Dodge highest BS Carnivore(if it's not too far off from the species we're differing, at most 2 bodysize difference)
                ISpecies carnivore = aiModule.GetHighestBodySizeOnOtherCarnivores(_speciesList);
                // A null carnivore also returns true. Example: a largest carnivore of body size 4
                // against this species at 2 passes.
                bool shouldAdd = carnivore == null || (carnivore.BodySize - species.BodySize) <= 2;
                return shouldAdd;
            }
            return false;
        }

        /// <summary>
        /// Returns true for any species.
        /// </summary>
        public override bool? GetBodySizeThresholdOverride(ISpecies species)
        {
            return true;
        }

        /// <summary>
        /// Only advanced and intermediate AI score risk. A face-up Carnivore adds the base risk. It
        /// also adds the vulnerable-prey weight when no prey is given or the prey's attack score
        /// against this carnivore is exactly 0. Face-down traits add their own weight per trait
        /// whether or not Carnivore is face up. Example: 3 face-down traits add 3 times
        /// FaceDownTraitsActive.
        /// </summary>
        public override float GetCarnivoreRiskScore(ISpecies carnivore, ISpecies prey)
        {
            float score = 0;
            if (AIModule.IsAdvanced || AIModule.IsIntermediate)
            {
                if (carnivore.HasFaceUpTrait("Carnivore"))
                {
                    score = CarnivoreRiskValueProperty;
                    if (prey != null && EvoManager.Instance.EvoAPI.GetAttackScore(prey, carnivore) == 0)
                    {
                        score += VulnerablePreyProperty;
                    }
                    else if (prey == null)
                    {
                        score += VulnerablePreyProperty;
                    }
                }

                if (carnivore.FaceDownTraits > 0)
                {
                    score += (FaceDownTraitsActiveProperty * carnivore.FaceDownTraits);
                }
            }
            return score;
        }

        /// <summary>
        /// For a non-adjacent carnivore species, returns DefenseThreshold when its body size
        /// reaches the size it must match, else 0. The size to match is the largest buffered
        /// opposing carnivore when one is found. With no opposing carnivores it is the highest-risk
        /// species' size when risk is high, 3 when going earlier, or the species' own size, which
        /// always passes.
        /// </summary>
        public override float GetCurrentDefenseScore(ISpecies species, bool adjacent)
        {
            if (!adjacent && species.HasTrait("Carnivore"))
            {
                _speciesList.Clear();
                EvoManager.Instance.EvoAPI.GetOtherPlayerSpeciesWithFaceUpTrait("Carnivore", AIModule.AIPlayer, _speciesList);
                bool opponentsHaveCarnivore = AIModule.PlayerScoresheet.OpponentsHaveCarnivore;
                bool speciesRiskScoreHigh = AIModule.GetSpeciesScoresheet(species).CarnivoreRiskScore >= AIModule.SpeciesNewRiskThresholdProperty;

                // ActivePH on the buffered species zeroes the score before any size comparison.
                if (AIModule.ActivePH(_speciesList))
                    return 0;

                int carnivoreBSToDefendAgainst = species.BodySize;

                if (!opponentsHaveCarnivore)
                {
                    // Example: a body-size-2 species going earlier must match 3 and scores 0;
                    // going later it matches itself and scores the threshold.
                    int willingToScoreBSProtection = IsGoingEarlierInTurnOrder(AIModule.PlayerScoresheet.PlayerTurnIndex) ? 3 : species.BodySize;
                    carnivoreBSToDefendAgainst = speciesRiskScoreHigh ? AIModule.GetSpeciesScoresheet(species).HighestRiskSpeciesBodysize : willingToScoreBSProtection;                    
                }
                else if (opponentsHaveCarnivore)
                {
                    ISpecies carnivore = AIModule.GetHighestBodySizeOnOtherCarnivores(_speciesList);
                    if (carnivore != null)
                    {
                        carnivoreBSToDefendAgainst = carnivore.BodySize;
                    }
                }

                // Equal body size counts as defended.
                return (species.BodySize >= carnivoreBSToDefendAgainst) ? AIModule.DefenseThresholdProperty : 0f;
            }
            return 0;
        }

        /// <summary>
        /// Returns a flat intake weight for a non-adjacent species carrying Carnivore.
        /// </summary>
        public override float GetCurrentIntakeScore(ISpecies species, bool adjacent)
        {
            if (!adjacent && species.HasTrait("Carnivore"))
            {
                return IntakeValueProperty;
            }
            return 0f;
        }

        /// <summary>
        /// Intermediate AI only. Subtracts the feeding-priority weight when there is prey and all
        /// of it belongs to the AI player. Otherwise it adds the weight when excess food is zero or
        /// more or a burrower should be attacked first, and subtracts it in the remaining cases.
        /// </summary>
        public override float GetFeedingPriorityScore(ISpecies species)
        {
            float score = 0;

            if (AIModule.IsIntermediate)
            {
				// Zero counts as excess here, while ShouldAttackABurrowerFirst requires ExcessFood
				// of zero or less, so at exactly zero both conditions hold.
				bool excessFood = AIModule.PlayerScoresheet.ExcessFood >= 0;

				// An empty prey list starts false, so a carnivore with no prey falls to the else
				// branch.
				bool allPreyCanBeEaten = AIModule.GetSpeciesScoresheet (species).Prey.Count > 0 ? true : false;
				for (int p = 0; p < AIModule.GetSpeciesScoresheet (species).Prey.Count; ++p) {
					if (!AIModule.AIPlayer.AllSpecies.Contains (AIModule.GetSpeciesScoresheet (species).Prey [p]))
						allPreyCanBeEaten = false;
				}

				if (allPreyCanBeEaten) {
					score -= FeedingPriorityProperty;
				} else {
					bool burrowerFirst = ShouldAttackABurrowerFirst(species);
					score += (excessFood || burrowerFirst) ? FeedingPriorityProperty : -FeedingPriorityProperty;
				}
            }
            return score;
        }

		/// <summary>
		/// True only when there is no excess food and no free non-burrowing prey, and some
		/// burrowing prey with PreyIntelligence 0 would fill the carnivore up to MaxIntake. Prey
		/// and PreyIntelligence are read at the same index, so the two lists must line up.
		/// </summary>
		private bool ShouldAttackABurrowerFirst(ISpecies carnivore)
		{
			AISpeciesScoresheet scoresheet = AIModule.GetSpeciesScoresheet (carnivore);
			if (AIModule.PlayerScoresheet.ExcessFood <= 0 && !HasAFreePreyWithoutBurrowing(carnivore))
			{
				for (int p = 0; p < scoresheet.Prey.Count; ++p)
				{
					if (scoresheet.Prey [p].HasTrait ("Burrowing") && scoresheet.PreyIntelligence[p] == 0) {
						// Food gained is capped by remaining capacity. Example: capacity 3 and
						// prey body size 4 give 3, which returns true when MaxIntake is 3 or less.
						int burrowedFoodValue = Mathf.Min (carnivore.GetCurrentFoodCapacity (), scoresheet.Prey [p].BodySize);
						if (burrowedFoodValue >= AIModule.PlayerScoresheet.MaxIntake) {
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// A free prey is one not owned by the AI player, lacking Burrowing, with PreyIntelligence
		/// 0 at the matching index.
		/// </summary>
		private bool HasAFreePreyWithoutBurrowing(ISpecies carnivore)
		{
			AISpeciesScoresheet scoresheet = AIModule.GetSpeciesScoresheet (carnivore);
			for (int p = 0; p < scoresheet.Prey.Count; ++p)
			{
				if (!AIModule.AIPlayer.AllSpecies.Contains (scoresheet.Prey [p]) && 
					!scoresheet.Prey [p].HasTrait ("Burrowing") && scoresheet.PreyIntelligence [p] == 0)
					return true;
			}
			return false;
		}

        public override int GetGeneratedFoodScore(ISpecies species)
        {
            // Population times the cooperation-chain intake of meat food for this species.
            return species.Population * AIModule.CooperationChainIntake(species, meatFood: true);
        }

        /// <summary>
        /// A NewCarnivoreFood of -999 or lower skips scoring. Otherwise the food total goes through
        /// EvaluateCreationEstimate with population 1, and only positive values are returned.
        /// </summary>
        public override float GetNewSpeciesScore(bool rightSide)
        {
            if (AIModule.PlayerScoresheet.NewCarnivoreFood > -999)
            {
                float bestFoodtotal = AIModule.PlayerScoresheet.NewCarnivoreFood;
                float creationValue = EvaluateCreationEstimate(bestFoodtotal, 1);
                if (creationValue > 0)
                {
                    return (creationValue);
                }
            }
            return 0f;
        }

        /// <summary>
        /// Uses the same food test as GetNewSpeciesScore but returns true or false, never null.
        /// EvaluateCreationEstimate draws fresh random variability here, so the two methods can
        /// land in different tiers for the same food total.
        /// </summary>
        public override bool? GetNewSpeciesUndefendedOverride()
        {
            if (AIModule.PlayerScoresheet.NewCarnivoreFood > -999)
            {
                float bestFoodtotal = AIModule.PlayerScoresheet.NewCarnivoreFood;
                float creationValue = EvaluateCreationEstimate(bestFoodtotal, 1);
                if (creationValue > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Advanced and intermediate AI, carnivores only. Food from the scoresheet's "Population"
        /// entry beyond population times HungryPopulation is scored per unit. PackHunting adds its
        /// weight. Body size 1 without PackHunting adds BodySizeOnePenalty, so that term's sign
        /// follows the configured value.
        /// </summary>
        public override float GetPopulationScore(ISpecies species)
        {
            float score = 0;
            if (AIModule.IsAdvanced || AIModule.IsIntermediate)
            {
                if (species.HasTrait("Carnivore"))
                {
                    // Indexing the dictionary directly throws KeyNotFoundException if the
                    // scoresheet lacks this entry.
                    float foodAvailable = AIModule.GetSpeciesScoresheet(species).CarnivoreFood["Population"];
                    if (foodAvailable >= (species.Population * HungryPopulationProperty))
                    {
                        // Example: food 6, population 2 and HungryPopulation 1.5 leave 3 units to
                        // multiply by PopulationPotentialTargets.
                        score += Mathf.Max(foodAvailable - (species.Population * HungryPopulationProperty), 0) * PopulationPotentialTargetsProperty;
                    }

                    if (species.HasTrait("PackHunting"))
                    {
                        score += PackHuntingActiveProperty;
                    }
                    if (species.BodySize == 1 && !species.HasTrait("PackHunting"))
                    {
                        score += BodySizeOnePenaltyProperty;
                    }
                }
            }
            return score;
        }

        public override bool? GetPopulationThresholdOverride(ISpecies species)
        {
            // Returns true for any species, as the body-size override does.
            return true;
        }

        public override float GetSecondFoodSourcePenalty(ISpecies species)
        {
			// Species already holding LongNeck or Scavenger take the second-food-source penalty.
			if (species.HasTrait ("LongNeck") || species.HasTrait("Scavenger"))
				return AIModule.SecondFoodSourcePenaltyProperty;
			else
				return 0f;
        }

		public override float GetSecondFoodSourcePenaltyCounter(ISpecies species, Card comparingAgainst)
		{
			// Compares the other card's type using ordinal, case-sensitive string equality.
			if (comparingAgainst.CardType.Equals ("LongNeck") || comparingAgainst.CardType.Equals ("Scavenger"))
				return AIModule.SecondFoodSourcePenaltyProperty;
			else
				return 0f;
		}

		public override float GetSpeciesFoodScoreFromActiveTrait(ISpecies species, int intake)
		{
			float score = 0;
			// Intermediate AI only: the weight scales with population, and other levels score 0.
			if (AIModule.IsIntermediate) 
			{
				score += FoodScoreFromActiveTraitProperty * species.Population;
			}

			return score;
        }

        /// <summary>
        /// Computes the raw value, then scales it by DefenseLackAttack when the undefended check
        /// passes; that check is given no defense score here.
        /// </summary>
        public override float GetTraitAttackScore(Card trait, ISpecies species, bool discardCalculation)
        {
            float traitValue = ComputeTraitAttackScore(trait, species, discardCalculation);
            if (ShouldApplyUndefendedMultiplierOnIntermediateAI(species, discardCalculation, false, 0f))
            {
                traitValue *= AIModule.DefenseLackAttackProperty;
            }
            return traitValue;
        }

        /// <summary>
        /// Scores only for non-intermediate AI, discard evaluations, or a player with no existing
        /// carnivore; otherwise returns 0. Scored cases start from the trait weight plus
        /// watering-hole food times its weight. They then add level-specific terms,
        /// ExistingCarnivores times the size of the Carnivore query result, and a body-size-one
        /// term.
        /// </summary>
        private float ComputeTraitAttackScore(Card trait, ISpecies species, bool discardCalculation)
        {            
            float score = 0;
            if (!AIModule.IsIntermediate || discardCalculation || !AIModule.PlayerScoresheet.ExistingCarnivore)
            {
                score = TraitValueProperty;
                // Computed up front but read only by the intermediate discard branch.
                bool hasPotentialTraits = AIModule.HasPotentialAttackTraits();
                score += EvoManager.Instance.EvoAPI.WateringHole.GetFood() * WateringHolePenaltyProperty;

                // PackHunting counts if the species has it or the AI holds it in hand.
                bool hasPackHunting = species.HasTrait("PackHunting") || AIModule.AIPlayer.HasCardWithType("PackHunting");

                #region Intermediate scoring
                if (AIModule.IsIntermediate)
                {
                    // The intermediate value comes from the creation cascade plus the scoresheet's
                    // per-species modifier.
                    float carnivoreCreationScore = EvaluateCarnivoreCreation(species);
                    score += carnivoreCreationScore;
					score += AIModule.GetSpeciesScoresheet (species).CarnivoreModifier; 
                    if (discardCalculation)
                    {
                        if (AIModule.PlayerScoresheet.PlayerTurnIndex < 2) // Probably their second card, and chances are they can still play a card this turn so some more value to saving this card
                        {
                            score += CarnivoreDiscardValueProperty;
                        }
                        if (!hasPotentialTraits)	// Might not be getting anymore traits this round, they may be waiting for a carnivore to be formed
                        {
                            // Together with the bonus above, a discard can gain this weight twice.
                            score += CarnivoreDiscardValueProperty;
                        }
                    }
                }
                #endregion
                #region Advanced Scoring
                else
                {
                    // Same strength rule as GetBodySizeScore, except that PackHunting in hand also
                    // counts.
                    int canEatTargets = species.BodySize + (hasPackHunting ? species.Population : 0);

                    // Find possible targets for current (potential) species - assume no leftover traits
                    for (int p = 0; p < Evo.EvoManager.Instance.EvoAPI.Players.Count; ++p)
                    {
                        IPlayer player = Evo.EvoManager.Instance.EvoAPI.Players[p];
                        for (int s = 0; s < player.AllSpecies.Count; ++s)
                        {
                            ISpecies speciesTarget = player.AllSpecies[s];
                            if (speciesTarget != species && canEatTargets + player.CardsInHand.Count > speciesTarget.BodySize)
                            {
                                // Example: strength 4 against body size 2 adds 1 times
                                // TargetVulnerable plus 2 times TargetBodySize. A body-size-4
                                // target whose owner holds one card still qualifies but adds minus
                                // 1 times TargetVulnerable.
                                score += ((canEatTargets - (speciesTarget.BodySize + 1)) * TargetVulnerableProperty) + (speciesTarget.BodySize * TargetBodySizeProperty);
                            }
                        }
                    }

                    // Has long neck
                    score += species.HasTrait("LongNeck") ? LongNeckPenaltyProperty : 0f;

                    // Has foraging
                    score += species.HasTrait("Foraging") ? ForagingPenaltyProperty : 0f;

                    // Has coop
                    score += species.HasTrait("CoOperation") ? CooperationPenaltyProperty : 0f;
                }
                #endregion

                // Existing carnivores, less valuable for more carnivores exist
                _speciesList.Clear();
                // Unlike the queries in the defense methods, this fills the buffer with
                // GetAllSpeciesWithFaceUpTrait, which takes no player to exclude.
                EvoManager.Instance.EvoAPI.GetAllSpeciesWithFaceUpTrait("Carnivore", _speciesList);
                score += ExistingCarnivoresProperty * _speciesList.Count;

                // Strength one species without food - slightly less valuable, avoid body size one species sacrifice
                score += (species.BodySize == 1 && !hasPackHunting && AIModule.AIPlayer.CardsInHand.Count <= 1) ? BodySizeOnePenaltyProperty : 0f;
            }

            return score;
        }

        /// <summary>
        /// Walks food estimates in order and returns the first positive creation value: current
        /// food, the best single hand card, BodySizeOne, the best "PlusOne" hand entry, then
        /// BodySizeTwo. Steps past the first add CreationOneCardPenalty under 5 cards or
        /// CreationTwoCardPenalty under 6. Each step calls EvaluateCreationEstimate anew, drawing
        /// fresh variability.
        /// </summary>
        private float EvaluateCarnivoreCreation(ISpecies species)
        {
            AISpeciesScoresheet scoresheet = AIModule.GetSpeciesScoresheet(species);
            // "Current", "BodySizeOne" and "BodySizeTwo" are indexed directly and must exist in
            // CarnivoreFood.
            float bestFoodtotal = scoresheet.CarnivoreFood["Current"];

            float creationValue = EvaluateCreationEstimate(bestFoodtotal, species.Population);
            if (creationValue > 0)
            {
                return creationValue;
            }
            else
            {
                bestFoodtotal = 0;
                // Starting at 0 keeps only positive food totals from hand cards, and ContainsKey
                // skips types missing from the dictionary.
                for (int i = 0; i < AIModule.AIPlayer.CardsInHand.Count; ++i)
                {
                    string cardType = AIModule.AIPlayer.CardsInHand[i].CardType;
                    if (scoresheet.CarnivoreFood.ContainsKey(cardType) && bestFoodtotal < scoresheet.CarnivoreFood[cardType])
                        bestFoodtotal = scoresheet.CarnivoreFood[cardType];
                }
                creationValue = EvaluateCreationEstimate(bestFoodtotal, species.Population);
                if (creationValue > 0)
                {
                    return creationValue + (AIModule.AIPlayer.CardsInHand.Count < 5 ? CreationOneCardPenaltyProperty : 0);
                }
                else
                {
                    bestFoodtotal = scoresheet.CarnivoreFood["BodySizeOne"];
                    creationValue = EvaluateCreationEstimate(bestFoodtotal, species.Population);
                    if (creationValue > 0)
                    {
                        return creationValue + (AIModule.AIPlayer.CardsInHand.Count < 5 ? CreationOneCardPenaltyProperty : 0);
                    }
                    else
                    {
                        bestFoodtotal = 0;
                        for (int i = 0; i < AIModule.AIPlayer.CardsInHand.Count; ++i)
                        {
                            string cardType = AIModule.AIPlayer.CardsInHand[i].CardType;
                            // Looks up each hand card type with a "PlusOne" suffix and keeps the
                            // largest positive value.
                            if (scoresheet.CarnivoreFood.ContainsKey(cardType+"PlusOne") && bestFoodtotal < scoresheet.CarnivoreFood[cardType + "PlusOne"])
                                bestFoodtotal = scoresheet.CarnivoreFood[cardType + "PlusOne"];
                        }
                        creationValue = EvaluateCreationEstimate(bestFoodtotal, species.Population);
                        if (creationValue > 0)
                        {
                            return creationValue + (AIModule.AIPlayer.CardsInHand.Count < 6 ? CreationTwoCardPenaltyProperty : 0);
                        }
                        else
                        {
                            bestFoodtotal = scoresheet.CarnivoreFood["BodySizeTwo"];
                            creationValue = EvaluateCreationEstimate(bestFoodtotal, species.Population);
                            if (creationValue > 0)
                            {
                                return creationValue + (AIModule.AIPlayer.CardsInHand.Count < 6 ? CreationTwoCardPenaltyProperty : 0);
                            }
                        }
                    }
                }
            }

            return 0;
        }


        #endregion

        #region Carnivore specific functionality
        /// <summary>
        /// Body-size-only form of the creation cascade, used by intermediate GetBodySizeScore. With
        /// includeBodySize it tries BodySizeOne, the best "PlusOne" hand entry, then BodySizeTwo,
        /// returning the first positive value plus the card-count penalty. reduceThresholds is
        /// false, so there is no scenario reduction or randomness and the result repeats for the
        /// same state. With includeBodySize false it returns 0.
        /// </summary>
        public float EvaluateCarnivoreBSMaintenance(ISpecies species, bool includeBodySize)
        {
            AISpeciesScoresheet scoresheet = AIModule.GetSpeciesScoresheet(species);
            float bestFoodtotal = scoresheet.CarnivoreFood["Current"];
            if (includeBodySize)
            {
                bestFoodtotal = scoresheet.CarnivoreFood["BodySizeOne"];
                float maintenanceValue = EvaluateCreationEstimate(bestFoodtotal, species.Population, false);
                if (maintenanceValue > 0)
                {
                    return maintenanceValue + (AIModule.AIPlayer.CardsInHand.Count < 5 ? CreationOneCardPenaltyProperty : 0);
                }
            }
            if (includeBodySize)
            {
                bestFoodtotal = 0;
                for (int i = 0; i < AIModule.AIPlayer.CardsInHand.Count; ++i)
                {
                    string cardType = AIModule.AIPlayer.CardsInHand[i].CardType;
                    if (scoresheet.CarnivoreFood.ContainsKey(cardType + "PlusOne") && bestFoodtotal < scoresheet.CarnivoreFood[cardType + "PlusOne"])
                        bestFoodtotal = scoresheet.CarnivoreFood[cardType + "PlusOne"];
                }
                float maintenanceValue = EvaluateCreationEstimate(bestFoodtotal, species.Population, false);
                if (maintenanceValue > 0)
                {
                    return maintenanceValue + (AIModule.AIPlayer.CardsInHand.Count < 6 ? CreationTwoCardPenaltyProperty : 0);
                }
            }
            if (includeBodySize)
            {
                bestFoodtotal = scoresheet.CarnivoreFood["BodySizeTwo"];
                float maintenanceValue = EvaluateCreationEstimate(bestFoodtotal, species.Population, false);
                if (maintenanceValue > 0)
                {
                    return maintenanceValue + (AIModule.AIPlayer.CardsInHand.Count < 6 ? CreationTwoCardPenaltyProperty : 0);
                }
            }

            return 0;
        }

        /// <summary>
        /// Maintenance estimate for one named card type. With includeTrait it first tries that
        /// card's own food entry. Then, if either flag is set, it tries the card's "PlusOne" entry,
        /// which is taken as found even if negative. Both steps use threshold reduction with random
        /// variability and add the one- or two-card penalty under 5 or 6 cards in hand.
        /// </summary>
        public float EvaluateCarnivoreMaintenance(ISpecies species, string cardType, bool includeTrait, bool includeBodySize)
        {
            AISpeciesScoresheet scoresheet = AIModule.GetSpeciesScoresheet(species);
            float bestFoodtotal = 0;
            float maintenanceValue = 0;
            if (includeTrait)
            {
                bestFoodtotal = 0;
                // The comparison against 0 drops non-positive entries, leaving the estimate at 0.
                if (scoresheet.CarnivoreFood.ContainsKey(cardType) && bestFoodtotal < scoresheet.CarnivoreFood[cardType])
                    bestFoodtotal = scoresheet.CarnivoreFood[cardType];

                maintenanceValue = EvaluateCreationEstimate(bestFoodtotal, species.Population);
                if (maintenanceValue > 0)
                {
                    return maintenanceValue + (AIModule.AIPlayer.CardsInHand.Count < 5 ? CreationOneCardPenaltyProperty : 0);
                }
            }

            if (includeTrait || includeBodySize)
            {
                bestFoodtotal = 0;
                if (scoresheet.CarnivoreFood.ContainsKey(cardType + "PlusOne"))
                    bestFoodtotal = scoresheet.CarnivoreFood[cardType + "PlusOne"];
                maintenanceValue = EvaluateCreationEstimate(bestFoodtotal, species.Population);
                if (maintenanceValue > 0)
                {
                    return maintenanceValue + (AIModule.AIPlayer.CardsInHand.Count < 6 ? CreationTwoCardPenaltyProperty : 0);
                }
            }

            return 0;
        }
        #endregion

        #region Creation estimate
        /// <summary>
        /// Maps a food total to a creation value by tiers. Each tier's bar is population plus its
        /// threshold plus a reduction. Comparisons are strict and run High, Mid, Min, so the first
        /// cleared tier wins, and 0 is returned if none is cleared.
        /// </summary>
        private float EvaluateCreationEstimate(float foodEstimate, int population, bool reduceThresholds = true)
        {
            float excessFoodReduction = 0;
            if (reduceThresholds)
            {
                // The Low and Mid excess-food scenarios add their own reduction; any other
                // scenario adds none here.
                if (AIModule.PlayerScoresheet.ExcessFoodScenario == ExcessFoodScenario.Low)
                {
                    excessFoodReduction = CarnivoreCreationMaintenanceThresholdReductionForLowFoodProperty;
                } else if (AIModule.PlayerScoresheet.ExcessFoodScenario == ExcessFoodScenario.Mid)
                {
                    excessFoodReduction = CarnivoreCreationMaintenanceThresholdReductionForMidFoodProperty;
                }

                // The spread uses the integer parts of the two bounds. Example: lower 1 and higher
                // 3 give a spread of 2.
                int differenceBetweenThresholds = (int) CarnivoreCreationMaintenanceThresholdReductionVariabilityHigherProperty - (int) CarnivoreCreationMaintenanceThresholdReductionVariabilityLowerProperty;
                // Fully qualified because both System and UnityEngine define Random. The integer
                // overload excludes its maximum, so the +1 makes the draw run from 0 to the spread
                // inclusive: 0, 1 or 2 in the example, for a total of 1 to 3 with the lower bound.
                int variability = UnityEngine.Random.Range(0, differenceBetweenThresholds + 1);
                excessFoodReduction += CarnivoreCreationMaintenanceThresholdReductionVariabilityLowerProperty + variability;
            }

            // Example: population 2, reduction 1 and thresholds 4, 2 and 0 put the bars at 7, 5
            // and 3. Food 8 gives the high value, 6 the mid value, 4 the min value, and 3 gives 0.
            if (foodEstimate > population + (CreationHighThresholdProperty + excessFoodReduction))
            {
                return CreationHighValueProperty;
            }
            else if (foodEstimate > population + (CreationMidThresholdProperty + excessFoodReduction))
            {
                return CreationMidValueProperty;
            }
            else if (foodEstimate > population + (CreationMinThresholdProperty + excessFoodReduction))
            {
                return CreationMinValueProperty;
            }

            return 0;
        }
        #endregion
    }
}
