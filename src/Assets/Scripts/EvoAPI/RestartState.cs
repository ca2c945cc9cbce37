/*
 * Serializable snapshot for restarting a game: host, deck and setup choices, turn position,
 * watering hole, card piles as plain integers, player states and a list of ServerAction records.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Core.API
{
    [System.Serializable]
    public class RestartState
    {
        public int Host;

        public string DeckName;
        public int Biome;
        public int Challenge;

        public bool DeckReshuffled;
        public int Phase;
        public int Round;
        public int StartingPlayer;
        public int ActivePlayer;

        public bool SimulPlay;

        public float FoodCardTime;
        public float TraitsTime;
        public bool AIFeeding;
        public bool Async;

        public WateringHoleState WateringHole;

        /// <summary>
        /// Lists are initialized inline so a new instance has empty collections; HasEndedTurn and
        /// WateringHole have no initializer and start null.
        /// </summary>
        public List<int> Deck = new List<int>();
        public List<int> Discard = new List<int>();
        public List<int> ShuffleOrder = new List<int>();
        public List<int> ReshuffleOrder = new List<int>();

        public List<PlayerState> Players = new List<PlayerState>();

        public List<ServerAction> Actions = new List<ServerAction>();

        public List<bool> HasEndedTurn;
    }
}
