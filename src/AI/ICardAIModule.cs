/*
 * Contract for a scoring module that covers one card type. Each implementation reports its
 * CardType string and holds a settable AIModule reference. Given species, cards or attack data, it
 * answers with float scores, integer counts and yes/no or nullable answers. Every method returns a
 * value and none returns void, so the module is consulted rather than driven. Parameters are
 * inputs such as carnivore and prey pairs, intake figures and a side flag for a new species.
 */
using System.Collections.Generic;
using Core;
using Core.API;
using UnityEngine;

namespace AI
{
    public interface ICardAIModule
    {
        /// <summary>
        /// The setter lets the AIModule link be assigned after the module is created.
        /// </summary>
        AIModule AIModule { get; set; }
        string CardType { get; }
        float GetAttackPriorityScore(ISpecies carnivore, ISpecies prey, List<AttackInfo> carnivoreAttackInfo);
        float GetBodySizeScore(ISpecies species);
        float GetBodySizeScoreForDefense(ISpecies species);
        /// <summary>
        /// Nullable return, so an implementation may answer true, false or null; the same shape is
        /// used by GetDiscardOverride, GetNewSpeciesUndefendedOverride and
        /// GetPopulationThresholdOverride.
        /// </summary>
        bool? GetBodySizeThresholdOverride(ISpecies species);
        /// <summary>
        /// traitInHand is a Card here but a string in GetDefenseActiveForPrey and the two
        /// probability methods, so callers must supply the matching form for each.
        /// </summary>
        int GetCardsToNegateDefense(ISpecies carnivore, ISpecies prey, Card traitInHand, bool addPotentialAttack);
        float GetCarnivoreRiskScore(ISpecies carnivore, ISpecies prey);
        float GetCarnivoreTraitWeight(ISpecies species);
        float GetCurrentDefenseScore(ISpecies species, bool adjacent);
        float GetCurrentIntakeScore(ISpecies species, bool adjacent);
        bool GetDefenseActiveForPrey(ISpecies carnivore, ISpecies prey, string traitInHand);
        bool? GetDiscardOverride();
        float GetFeedingPriorityScore(ISpecies species);
        int GetGeneratedFoodScore(ISpecies species);
        int GetIntakeSpeed(ISpecies species);
        float GetNewSpeciesScore(bool rightSide);
        bool? GetNewSpeciesUndefendedOverride();
        float GetNoActionScore(ISpecies species);
        float GetPopulationScore(ISpecies species);
        bool? GetPopulationThresholdOverride(ISpecies species);
        bool IsPotentialAttackTrait();
        float GetPotentialDefenseForNewSpecies(bool rightSide);
        float GetPotentialDefenseForNewSpeciesFromAdjacentSpecies(ISpecies species);
        float GetPotentialIntakeForNewSpecies(bool rightSide);
        float GetSpeciesFoodScoreFromPotentialTrait();
        float GetSpeciesFoodScoreForPotentialFoodSourceTrait(int intake, int playerTurnOrder);
        /// <summary>
        /// Takes raw attack and defense numbers rather than species.
        /// </summary>
        bool GetProbabilityAttackEnabled(int attack, int defense);
        float GetProbabilityAttackValue();
        float GetProbabilityFaceDownDefended(ISpecies species, bool leftDefended, bool rightDefended, string traitInHand);
        float GetProbabilityUndefended(ISpecies species, bool leftDefended, bool rightDefended, string traitInHand);
        float GetSecondFoodSourcePenalty(ISpecies species);
        float GetSecondFoodSourcePenaltyCounter(ISpecies species, Card comparingAgainst);
        int GetSpeciesAttackBonus(int population);
        int GetSpeciesDefenseBonus(int bodySize, int population);
        float GetSpeciesFoodScoreFromActiveTrait(ISpecies species, int intake);
        /// <summary>
        /// The per-trait score methods share a (trait, species, discardCalculation) signature,
        /// while GetTraitNoActionScore takes only the trait.
        /// </summary>
        float GetTraitAttackScore(Card trait, ISpecies species, bool discardCalculation);
        float GetTraitDefenseScore(Card trait, ISpecies species, bool discardCalculation);
        float GetTraitIntakeScore(Card trait, ISpecies species, bool discardCalculation);
        float GetTraitNoActionScore(Card trait);
        float GetTraitPopulationScore(Card trait, ISpecies species, bool discardCalculation);
    }
}
