using System;
using System.Collections.Generic;
using Core.API;
// This file is specifically so that we can serialize the entire
// game state (possibly, to send it over a network connection)

namespace Core.API
{
    /// <summary>
    /// Full game snapshot. The constructor fills in the defaults for the Base rule set.
    /// </summary>
    [Serializable]
    public class GameState
    {
        #region Meta
        public int GameFormat;
        public WinCondition WinCondition;
        public int WinFactor;
        public int SequenceType;
        public int SequenceIndex;
        public int SequenceStep;
        public string RuleSet;
        public string DeckName;
        public int ShuffleSeed;
        public int Phase;
        /// <summary>
        /// The constructor does not create HasEndedTurn, so it stays null until assigned.
        /// </summary>
        public List<bool> HasEndedTurn;
        #endregion
        public int Round;
        public bool DeckReshuffled;
        public int MaximumRounds;

        #region SPECIES CONSTRAINTS
        public int StartingPopulation; // i.e. the default/starting value of #{population}
        public int MaximumPopulation; // i.e. the maximum value #{population} can take on a given species
        public int StartingBodySize;
        public int MaximumBodySize;
        public int MaximumTraits;
        #endregion

        #region PLAYERS
        public int StartingPlayer;
        public int ActivePlayer;
        public List<PlayerState> Players;   // Ordered so that index is player index
        #endregion
        #region PLAY MODE
        public int TotalPlayers;
        public bool SimulPlay;
        #endregion

        // Specific to setup/rule choices

        public int StartingCards; // Player's initial card hand size at the start of the game
        public int MinimumCardsToDeal;
        public int CardsPerSpecies; // Player is required to draw more cards for each species bred this round

        public int MaximumSpeciesPerPlayer;

        public bool BypassFoodCard;
        public bool BypassTraits;

        public List<int> RoundFood; // i.e. Food amount determined by dice each round

        public bool StarveSpecies; // Kill off a species during feeding phase if fed 0
        public bool GiftSpecies;
        public bool GiftCards;
        public bool RotateStartingPlayer;
        public bool UsePersonalDecks;
        public float FoodCardTime;
        public float TraitsTime;

        // Un-dealt cards
        public WateringHoleState WateringHole;

        public List<int> ShuffleOrder;
        public List<int> ReshuffleOrder;

        public List<CardState> Deck;    // Remaining available cards for play
        public List<CardState> Discard;

        public GameState()
        {
            RuleSet = "Base";
            WinCondition = WinCondition.Standard;

            Deck = new List<CardState>();
            Discard = new List<CardState>();

            Phase = 0;
            Round = 0;
            DeckReshuffled = false;

            // Defaults to -1, a value no real round count takes. FoodCardTime and TraitsTime
            // default the same way.
            MaximumRounds = -1;
            StartingPopulation = 1;
            // By default population and body size both start at 1 and cap at 6.
            MaximumPopulation = 6;
            StartingBodySize = 1;
            MaximumBodySize = 6;

            MaximumTraits = 3;

            StartingPlayer = 0;
            ActivePlayer = 0;
            Players = new List<PlayerState>();
            TotalPlayers = 4;
            StartingCards = 4;

            SimulPlay = false;

            // By default there are four players, each starting with four cards, and at most five
            // species per player.
            MinimumCardsToDeal = 3;
            CardsPerSpecies = 1;
            MaximumSpeciesPerPlayer = 5;
            BypassFoodCard = false;
            RoundFood = new List<int>();
            BypassTraits = false;

            StarveSpecies = false;
            GiftSpecies = true;
            GiftCards = true;
            RotateStartingPlayer = true;
            UsePersonalDecks = false;
            FoodCardTime = -1;
            TraitsTime = -1;
        }
    }
}
