/*
 * Serializable settings for starting a game, a subset of RestartState's fields without turn
 * progress, card piles or action history; its three lists start empty rather than null.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Core.API
{
    [System.Serializable]
    public class StartState
    {
        public string DeckName;
        public int Biome;
        public int Challenge;
        public int StartingPlayer;
        public bool SimulPlay;
        public float FoodCardTime;
        public float TraitsTime;
        public bool AIFeeding;
        public bool Async;

        public List<int> ShuffleOrder = new List<int>();
        public List<int> ReshuffleOrder = new List<int>();
        public List<PlayerState> Players = new List<PlayerState>();
    }
}
