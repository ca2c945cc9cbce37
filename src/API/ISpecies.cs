/*
 * Species contract: population, body size, attack and defense with buffed variants, trait cards,
 * int-keyed food containers, and extinction info. Stat updates come in two overloads. One is
 * tagged by a SpeciesStatChangeType with an optional event flag and discarded card; the other is
 * tagged by a script name. Feeding goes through AddFood with explicit food type, source and
 * feeding method. GetSpeciesToLeft and GetSpeciesToRight return neighbouring species.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core.API
{
    public interface ISpecies
    {
        int Population { get; }
        int BodySize { get; }
        /// <summary>
        /// Defense and Attack are settable, while Population and BodySize are read-only here and
        /// change through the Update methods.
        /// </summary>
        int Defense { get; set; }
        int Attack { get; set; }
        int BuffedBodySize { get; set; }
        int BuffedPopulation { get; set; }
        int FaceDownTraits { get; }
        List<Card> Traits { get; }
        Dictionary<int, SpeciesFoodContainer> FoodContainers { get; }
        SpeciesExtinctionInfo ExtinctionInfo { get; }

        void ResetSpecies(IPlayer player);
        /// <summary>
        /// callEvent defaults to true and discardedCard to null, so a minimal call passes only the
        /// value and the change type.
        /// </summary>
        void UpdatePopulation(int value, SpeciesStatChangeType changeType, bool callEvent = true, Card discardedCard = null);
        void UpdateBodySize(int value, SpeciesStatChangeType changeType, bool callEvent = true, Card discardedCard = null);
        /// <summary>
        /// This overload takes a script name instead of a change type and has no optional
        /// parameters.
        /// </summary>
        void UpdatePopulation(int value, string scriptName);
        void UpdateBodySize(int value, string scriptName);
        bool RecentlyLostPopulationToHorns();

        /// <summary>
        /// Takes the amount plus food type, source and feeding method, and returns a
        /// SpeciesFeedingInfo.
        /// </summary>
        SpeciesFeedingInfo AddFood(int val, FoodType foodType, FoodSourceType foodSource,FeedingType feedingType);
        int GetMaximumFoodCapacity();
        int GetMaximumHunger();
        bool CanFeed();
        int GetCurrentFoodCapacity();
        int GetHunger();
        bool IsHungry();
        bool IsCarnivore();
        bool IsFaceUpCarnivore();
        bool IsCorrectFoodType(FoodType foodType);

        void SetFoodOnTrait(int val, string trait);
        void SetFoodOnPopulation(int val);

        void AddTrait(Card trait, int traitSlot, bool isFaceDown);
        Card RemoveTrait(int traitSlot);
        /// <summary>
        /// isUndo defaults to false.
        /// </summary>
        Card ReplaceTrait(Card newTrait, int traitSlot, bool isUndo = false);
        bool HasTrait(string traitName);
        bool HasFaceUpTrait(string traitName);
        /// <summary>
        /// Answers with an int, while HasTrait and HasFaceUpTrait return bool.
        /// </summary>
        int HasFaceDownTrait(string traitName);
        void RevealTraits();
        int GetTotalTraits();
        int GetTraitSlot(string traitName);

        bool HasAvailableFood();
        bool HasAvailableFreeFood();
        bool HasAvailableIntelligenceFood();
        bool HasToFeed();
        bool HasToAttackFriendlySpecies(IPlayer player);

        int GetFoodOnPopulation();
        void CollectFoodOnTraits();
        int GetFoodOnContainer(string foodContainerName);
        void RemoveFood(int val, string foodContainerName);
        void RemoveFoodFromPopulation(int amount);

        int GetRoundEndScores();
        int GetNumberOfActiveTraits();
        
        ISpecies GetSpeciesToLeft();
        ISpecies GetSpeciesToRight();
        bool IsAssignedToAPlayer();
        
        /// <summary>
        /// preyPlayer and prey default to null, so a call may name only the index and the
        /// extinction type.
        /// </summary>
        void OnSpeciesExtinction(int speciesIndex, ExtinctionType extinctionType, IPlayer preyPlayer = null,
            ISpecies prey = null);
    }
}
