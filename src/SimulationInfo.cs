/*
 * Holds the settings for an AI simulation batch: run count, player count, each AI's difficulty and
 * personality, and flags choosing which statistics are logged. LogTraitAddedCount has one flag per
 * CardType value in enum order. The Select methods set groups of these flags. Any code that reads
 * them must walk CardType in the same order to match flags to cards.
 */
using System;
using System.Collections.Generic;
using Core.API;

public class SimulationInfo
{
    /// <summary>
    /// Defaults to 10 runs with 4 players.
    /// </summary>
    public int MaxNumberOfSimulations = 10;
    public int Players = 4;
    public List<AIDifficulty> AIDifficulties = new List<AIDifficulty>();
    public List<AIPersonality> AIPersonalities = new List<AIPersonality>();
    public int BottomPlayerIndex;
    public int StartingPlayerIndex;

    // Options for statistics
    public List<bool> LogTraitAddedCount;
    public bool ShowTraitStatistics;
    public bool ShowFeedingStatistics;
    public bool FoodAddedToWH;

    // Food sources
    public bool FoodFromPlants;
    public bool FoodFromMeat;
    public bool FoodFromCarnivoreAttacks;
    public bool FoodFromIntelligentAttacks;
    public bool FoodFromIntelligence;
    public bool FoodFromLongNeck;
    public bool FoodFromScavenger;
    public bool FoodFromWateringHole;

    public bool NewSpeciesCreated;
    public bool PopAdded;

    // Population loss
    public bool PopLossFromStarvation;
    public bool PopLossFromCarniAttacks;
    public bool PopLossFromHornsAttacks;

    // Species loss
    public bool SpeciesLossFromAttacks;
    public bool SpeciesLossFromStarvation;

    /// <summary>
    /// Adds one false flag per CardType value, Null and Hidden included, so index i matches the
    /// i-th value of Enum.GetValues.
    /// </summary>
    public SimulationInfo()
    {
        LogTraitAddedCount = new List<bool>();
        foreach (CardType card in Enum.GetValues(typeof(CardType)))
        {
            LogTraitAddedCount.Add(false);
        }
    }

    /// <summary>
    /// Sets or clears every trait flag at once, keeping the list length.
    /// </summary>
    public void SelectAllTraits(bool selectOrDeselect)
    {
        for (int i = 0; i < LogTraitAddedCount.Count; i++)
            LogTraitAddedCount[i] = selectOrDeselect;
    }

    /// <summary>
    /// Exclusive: defense cards are set and every other trait is cleared, which replaces any
    /// earlier selection.
    /// </summary>
    public void SelectAllDefenses()
    {
        int traitIndex = 0;
        foreach (CardType card in Enum.GetValues(typeof(CardType)))
        {
            if (IsCardDefense(card))
            {
                LogTraitAddedCount[traitIndex] = true;
            }
            else
            {
                LogTraitAddedCount[traitIndex] = false;
            }
            traitIndex++;
        }
    }

    /// <summary>
    /// Also exclusive; Climbing belongs to both this set and the defense set, so it stays selected
    /// either way.
    /// </summary>
    public void SelectAllAttackCards()
    {
        int traitIndex = 0;
        foreach (CardType card in Enum.GetValues(typeof(CardType)))
        {
            if (IsCardAttack(card))
            {
                LogTraitAddedCount[traitIndex] = true;
            }
            else
            {
                LogTraitAddedCount[traitIndex] = false;
            }
            traitIndex++;
        }
    }

    /// <summary>
    /// Changes only the eight food source flags. ShowFeedingStatistics and the population and
    /// species loss flags keep their values, and the statistics code logs none of these unless
    /// ShowFeedingStatistics is true.
    /// </summary>
    public void SelectAllFeedingStatistics(bool selectOrDeselect)
    {
        FoodFromPlants = selectOrDeselect;
        FoodFromMeat = selectOrDeselect;
        FoodFromCarnivoreAttacks = selectOrDeselect;
        FoodFromIntelligentAttacks = selectOrDeselect;
        FoodFromIntelligence = selectOrDeselect;
        FoodFromLongNeck = selectOrDeselect;
        FoodFromScavenger = selectOrDeselect;
        FoodFromWateringHole = selectOrDeselect;
    }

    bool IsCardDefense(CardType card)
    {
        // The seven cards treated as defenses.
        return card == CardType.Burrowing || card == CardType.Climbing || card == CardType.DefensiveHerding || card == CardType.HardShell || card == CardType.Horns || card == CardType.Symbiosis || card == CardType.WarningCall;
    }
    bool IsCardAttack(CardType card)
    {
        // The five cards treated as attack cards.
        return card == CardType.Carnivore || card == CardType.Climbing || card == CardType.PackHunting || card == CardType.Ambush || card == CardType.Intelligence;
    }
}
