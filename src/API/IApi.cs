/*
 * Interface to the rules engine. It exposes the players, the active phase, the watering hole and
 * the deck and discard sizes. It also carries the actions a turn can take: trait play with undo,
 * feeding, attacks and discards. Trait actions take the acting player plus a species and a slot
 * index. GetAllSpeciesWithTrait, GetAllCarnisWithTrait and CarnivoreTargets return void, so they
 * hand results back only through the list passed in.
 */
using System.Collections.Generic;
using Core.EvoScript;
using UnityEngine;

namespace Core.API
{
    public interface IApi
    {
        List<IPlayer> Players { get; }
        Phase ActivePhase { get; }
        FoodSource WateringHole { get; }
        bool SimulPlay { get; }
        int StartingPlayer { get; }
        int CurrentRound { get; }

        void ChangeActivePhase(Phase newPhase);
        bool CanTakeTurn(IPlayer palyer);
        
        void GetAllSpeciesWithTrait(string traitNamem, List<ISpecies> speciesList);
        void GetAllCarnisWithTrait(string traitName, List<ISpecies> speciesList);

        int DeckSize { get; }
        int DiscardSize { get; }

        void TriggerNewPhaseChangeFromUI();
        bool IsWaitingForPhaseChangeTrigger();

        void DiscardFoodCard(IPlayer player, Card card);

        string ToJSON();

        /// <summary>
        /// Boolean flags mark undo, automatic undo on replace, reset and hidden placement;
        /// traitSlot selects the slot.
        /// </summary>
        void AddTrait(IPlayer player, ISpecies species, Card traitToAdd, int traitSlot, bool isUndo,
            bool isAutoUndoOnReplace, bool isReset, bool hideTrait);

        /// <summary>
        /// RemoveTrait and ReplaceTrait return a Card, unlike AddTrait.
        /// </summary>
        Card RemoveTrait(IPlayer player, ISpecies species, int traitSlot, bool isUndo);
        Card ReplaceTrait(IPlayer player, ISpecies species, Card newTrait, int traitSlot, bool isUndo);
        void AddPopulation(IPlayer player, ISpecies species, Card discardedCard);
        void AddBodySize(IPlayer player, ISpecies species, Card discardedCard);
        void AddSpecies(IPlayer player, SpeciesPosition position, Card discardedCard);

        void UndoTraitPlay(IPlayer player);
        bool CanUndo(IPlayer player);
        void EndTraitsPlayTurn(IPlayer player);

        /// <summary>
        /// Maps species to an int for the given prey.
        /// </summary>
        Dictionary<ISpecies, int> PreyAttackers(ISpecies prey);
        void CarnivoreTargets(ISpecies attacker, List<AttackInfo> result);

        void FeedFromWateringHole(ISpecies species, bool isAutoFeed);
        void FeedCarnivore(ISpecies prey, ISpecies attacker);
        void IntelligenceDiscard(ISpecies species, List<Card> cards);
        int GetAttackScore(ISpecies prey, ISpecies attacker);

        void SkipFeedingTurn(IPlayer player);
    }
}
