/*
 * Scores the PackHunting trait card for the AI player. Each tuning getter combines a field with
 * the matching value from the base module when one exists. The scoring overrides then use those
 * getters, the AI's difficulty flags and the target species' traits to produce numbers. Most of
 * the weighting applies only when the AI is intermediate, and the undefended multiplier is applied
 * last.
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

namespace AI
{
    public sealed class PackHuntingAIModule : BaseCardAIModule, ICardAIModule
    {
        public float CarnivoreActive;

        public float CarnivoreWeight;

        // Prefer to play any other card when the score was equal. Since No Action requires a discard of the card, the score received needs to be higher than the No Action.
        public float NoActionValue;

        public float PopulationValue;

        public float ProbabilityAttack;

        // The value of having being able to potentially attack.
        public float TraitValue;
        private List<ISpecies> _hardShellSpecies = new List<ISpecies>();

        public float CarnivoreActiveProperty
        {
            get { return AIModule.BaseAIModule == null ? CarnivoreActive : AIModule.BaseAIModule.IntelligenceModule.CarnivoreActive + CarnivoreActive; }
        }

        /// <summary>
        /// This getter and those below return the field alone when there is no base module.
        /// Otherwise they return the base module's value plus this field, so the field works as an
        /// offset. For example, a base value of 2 and a field of 0.5 give 2.5.
        /// </summary>
        public float CarnivoreWeightProperty
        {
            get { return AIModule.BaseAIModule == null ? CarnivoreWeight : AIModule.BaseAIModule.PackHuntingModule.CarnivoreWeight + CarnivoreWeight; }
        }

        public float NoActionValueProperty
        {
            get { return AIModule.BaseAIModule == null ? NoActionValue : AIModule.BaseAIModule.PackHuntingModule.NoActionValue + NoActionValue; }
        }

        public float PopulationValueProperty
        {
            get { return AIModule.BaseAIModule == null ? PopulationValue : AIModule.BaseAIModule.PackHuntingModule.PopulationValue + PopulationValue; }
        }

        public float ProbabilityAttackProperty
        {
            get { return AIModule.BaseAIModule == null ? ProbabilityAttack : AIModule.BaseAIModule.PackHuntingModule.ProbabilityAttack + ProbabilityAttack; }
        }

        public float TraitValueProperty
        {
            get { return AIModule.BaseAIModule == null ? TraitValue : AIModule.BaseAIModule.PackHuntingModule.TraitValue + TraitValue; }
        }

        public override string CardType { get { return "PackHunting"; } }

        /// <summary>
        /// Only the intermediate AI weights this trait as carnivore-related; any other level gets
        /// 0.
        /// </summary>
        public override float GetCarnivoreTraitWeight(ISpecies species)
        {
            if (AIModule.IsIntermediate)
            {
                return CarnivoreWeightProperty;
            }

            return 0;
        }

        public override bool IsPotentialAttackTrait()
        {
            return true;
        }

        /// <summary>
        /// Only rewards population on a species that already carries PackHunting, and only for the
        /// intermediate AI.
        /// </summary>
        public override float GetPopulationScore(ISpecies species)
        {
            if (AIModule.IsIntermediate && species.HasTrait("PackHunting"))
            {
                return PopulationValueProperty;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Attack must exceed defense by more than 3. For example, attack 7 against defense 3 gives
        /// 7 &gt; 6 and returns true, while attack 6 gives 6 &gt; 6 and returns false.
        /// </summary>
        public override bool GetProbabilityAttackEnabled(int attack, int defense)
        {
            return attack > defense + 3;
        }

        public override float GetProbabilityAttackValue()
        {
            return ProbabilityAttackProperty;
        }

        /// <summary>
        /// The bonus equals the species' population, so a population of 4 adds 4 to attack.
        /// </summary>
        public override int GetSpeciesAttackBonus(int population)
        {
            return population;
        }

        /// <summary>
        /// The trait only scores on a species that has Carnivore and is not about to discard that
        /// Carnivore trait; every other species starts at 0.
        /// </summary>
        public override float GetTraitAttackScore(Card trait, ISpecies species, bool discardCalculation)
        {
            float score = 0;

            if (species.HasTrait("Carnivore"))
            {
                if (!IsGoingToDiscardTrait(species, "Carnivore"))
                {
                    if (AIModule.IsIntermediate)
                    {
                        score += TraitValueProperty;

                        // The carnivore module adds its own maintenance estimate for keeping this
                        // species' carnivore fed with PackHunting in play.
                        score += AIModule.CarnivoreAIModule.EvaluateCarnivoreMaintenance(species, "PackHunting", true, false);
                    }
                    else
                    {
                        // The score is still 0 here, so assigning gives the same result as adding.
                        score = TraitValueProperty;
                    }
                }
            }

            // The multiplier is applied last, so a score of 0 stays 0.
            if (ShouldApplyUndefendedMultiplierOnIntermediateAI(species, discardCalculation, false, 0))
            {
                score *= AIModule.DefenseLackAttackProperty;
            }

            return score;
        }

        /// <summary>
        /// PackHunting adds nothing to the No Action choice.
        /// </summary>
        public override float GetTraitNoActionScore(Card trait)
        {
            float score = 0;

            return score;
        }
    }
}
