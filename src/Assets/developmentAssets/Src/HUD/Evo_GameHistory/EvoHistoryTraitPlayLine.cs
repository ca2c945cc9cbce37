using System;
using System.Collections.Generic;
using Evo.PlaySpace;

namespace EvoHistory
{
    /// <summary>
    /// What the players did in the trait play phase of a round.
    /// </summary>
    public class EvoHistoryTraitPlayLine : EvoHistoryLine
    {
        public TraitPlayInfo TraitPlayInfo = new TraitPlayInfo();

        public EvoHistoryTraitPlayLine() : base(EvoHistoryLineType.TraitPlay)
        {
        }

        public List<SpeciesSnapshot> GetPlayerSnapshots(int playerNum)
        {
            return TraitPlayInfo.GetPlayer(playerNum).Snapshots;
        }

        public List<string> GetPlayerTraits(int playerNum)
        {
            return TraitPlayInfo.GetPlayer(playerNum).Traits;
        }
    }

    /// <summary>
    /// Saved part of a trait play line; lists are indexed by player number.
    /// </summary>
    [Serializable]
    public class TraitPlayInfo
    {
        public int Round;
        public int StartingPlayer;
        public List<int> Populations = new List<int>();
        public List<int> BodySizes = new List<int>();
        public List<int> Species = new List<int>();
        public List<PlayerTraitPlay> Players = new List<PlayerTraitPlay>();

        public PlayerTraitPlay GetPlayer(int playerNum)
        {
            while (Players.Count <= playerNum)
            {
                Players.Add(new PlayerTraitPlay());
            }

            return Players[playerNum];
        }
    }

    /// <summary>
    /// One player's species at the end of the trait play phase and the traits they played in it.
    /// </summary>
    [Serializable]
    public class PlayerTraitPlay
    {
        public List<SpeciesSnapshot> Snapshots = new List<SpeciesSnapshot>();
        public List<string> Traits = new List<string>();
    }
}
