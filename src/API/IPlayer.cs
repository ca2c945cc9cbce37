/*
 * Player contract covering identity, hand, species, food-bag score, player type and feeding state.
 * It also holds many yes/no queries about which hungry species can still eat, and by which means.
 * Several Has... queries have a Get... partner that takes a list instead of returning a bool.
 * Those partners return void, so they deliver species only through the list supplied. Scoring and
 * multiplayer host members round it out.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core.API
{
    public interface IPlayer
    {
        bool HasSkippedFeeding { get; set; }
        int PlayerNum { get; }
        string PlayerName { get; }
        int FoodBagScore { get; set; }
        List<ISpecies> AllSpecies { get; }
        PlayerType PlayerType { get; set; }
        List<Card> CardsInHand { get; }

        bool HasCardWithType(string cardType);
        bool HasMultipleCardsWithType(string cardType);
        /// <summary>
        /// Answers with an int rather than a bool.
        /// </summary>
        int HasOtherCardWithType(Card card);
        bool HasCard(Card card);
        /// <summary>
        /// Only the card is required; shouldAffectImmediately defaults to true, isAutoUndoOnReplace
        /// to false and sendEvent to true.
        /// </summary>
        Card RemoveCardFromHand(Card card, bool shouldAffectImmediately = true, bool isAutoUndoOnReplace = false, bool sendEvent = true);
        /// <summary>
        /// isUndo defaults to false, so a plain call adds the card as a normal deal.
        /// </summary>
        void AddCardToHand(Card card, bool isUndo = false);
        bool HasAvailableFeedingMoves();
        bool CanSkipFeedingTurn();
        bool HasFertileWithIntelligenceOrFatTissue();
        bool HasHungrySpeciesWithAvailableIntelligenceFood();
        bool HasHungryOmnivoresWithAvailableIntelligenceFood();
        bool HasHungryCarnivoresWithAvailableIntelligenceFood();
        bool HasHungryCarnivoresWithAvailableFood();
        bool HasOnlyHungryIntelligentOmnivoresToFeed();
        bool HasHungrySpeciesWithAvailableFreeFood();
        /// <summary>
        /// Same query as the matching Has... method, but it fills the given list rather than
        /// returning a bool.
        /// </summary>
        void GetHungrySpeciesWithAvailableIntelligenceFood(List<ISpecies> speciesList);
        void GetHungryOmnivoresWithAvailableIntelligenceFood(List<ISpecies> speciesList);
        void GetHungryCarnivoresWithAvailableIntelligenceFood(List<ISpecies> speciesList);
        void GetHungrySpeciesWithAvailableFreeFood(List<ISpecies> speciesList);
        void GetAllHungrySpeciesWithAvailableFood(List<ISpecies> speciesList);
        int GetCurrentPlantFoodCapacity();
        bool PlayerHasSpeciesWithTrait(string traitType);
        bool CanOnlyFeedCarnivoreWithOwnSpecies();
        
        /// <summary>
        /// Returns its outcome as a PlayerStarvationInfo.
        /// </summary>
        PlayerStarvationInfo Starvation();
        
        void EndRoundScoring(bool isRoundLast);
        int GetTotalScore();
        int GetFoodOnFoodBag();
        int GetPopulationOnAllSpecies();
        int GetTraitsOnAllSpecies();
        bool IsLocalPlayer();
        bool IsActivePlayer();
        bool CanTakeTurn();
        bool IsAI();
        bool IsHost();
        void MakePlayerNewMPHost();
    }
}
