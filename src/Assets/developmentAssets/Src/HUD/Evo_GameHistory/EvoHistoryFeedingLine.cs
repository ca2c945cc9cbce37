using System;
using System.Collections.Generic;
using Evo.PlaySpace;

namespace EvoHistory
{
    /// <summary>
    /// What the players' species ate and lost in the feeding phase of a round.
    /// </summary>
    public class EvoHistoryFeedingLine : EvoHistoryLine
    {
        public FeedingRoundInfo FeedingRoundInfo = new FeedingRoundInfo();

        public EvoHistoryFeedingLine() : base(EvoHistoryLineType.Feeding)
        {
        }

        /// <summary>
        /// The species of the player that went extinct this round.
        /// </summary>
        public List<SpeciesSnapshot> GetPlayerSpeciesSnapshots(int playerNum)
        {
            while (FeedingRoundInfo.ExtinctSpecies.Count <= playerNum)
            {
                FeedingRoundInfo.ExtinctSpecies.Add(new PlayerSpeciesSnapshots());
            }

            return FeedingRoundInfo.ExtinctSpecies[playerNum].Snapshots;
        }
    }

    /// <summary>
    /// Saved part of a feeding line; lists are indexed by player number.
    /// </summary>
    [Serializable]
    public class FeedingRoundInfo
    {
        public int Round;
        public List<int> FoodCollected = new List<int>();
        public List<int> PopulationStarved = new List<int>();
        public List<int> PopulationLostToCarnivores = new List<int>();
        public List<int> SpeciesExtinct = new List<int>();
        public List<PlayerSpeciesSnapshots> ExtinctSpecies = new List<PlayerSpeciesSnapshots>();
    }

    [Serializable]
    public class PlayerSpeciesSnapshots
    {
        public List<SpeciesSnapshot> Snapshots = new List<SpeciesSnapshot>();
    }
}
