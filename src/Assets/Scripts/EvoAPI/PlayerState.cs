using System;
using System.Collections.Generic;
using Core.API;

// This file is specifically so that we can serialize the entire
// game state (possibly, to send it over a network connection)

namespace Core.API
{
    /// <summary>
    /// Per-player snapshot. Species, Hand and Deck start empty rather than null.
    /// </summary>
    [Serializable]
    public class PlayerState
    {
        public bool UseSavedProfile;
        public string Name;
        public int Avatar;
        public int AvatarColor;
        public int PlayerAvatar;
        public int PlayerColor;
        public int PlantFood;
        public int MeatFood;
        public string Type;
        public string Difficulty;
        public string Personality;
        public bool IsLocal;

        public string ID;
        public string PID;
        public int Ranking;
        public int Wins;
        public int Elo;

        /// <summary>
        /// PlantFood and MeatFood are separate fields from this Food total.
        /// </summary>
        public int Food; // Player food total for pass-and-play/multiplayer food eating simulation
        public List<SpeciesState> Species;
        public List<CardState> Hand;

        public List<DeckState> Deck; // For personal decks. Replaces existing personal deck when any card is added/removed.

        public PlayerState()
        {
            Species = new List<SpeciesState>();
            Hand = new List<CardState>();
            Deck = new List<DeckState>();
        }
    }
}
