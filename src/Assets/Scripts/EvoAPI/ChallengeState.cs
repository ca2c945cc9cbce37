/*
 * Serializable bundle of challenge settings: a win condition with its numeric factor, then
 * starting population, body size, deck and card-dealing values, each preceded by a boolean
 * Override flag.
 */
using UnityEngine;
using System;

namespace Core.API
{
    [Serializable]
    public class ChallengeState
    {

        #region WIN CONDITION
        public WinCondition WinState;

        public int WinFactor;
        #endregion
        #region STARTING STATE
        public bool OverrideStartingPopulation;
        public int StartingPopulation;

        public bool OverrideStartingBodySize;
        public int StartingBodySize;

        #endregion
        #region DECK CONFIG
        /// <summary>
        /// The deck is held only as a name string, not as card data.
        /// </summary>
        public bool OverrideDeck;
        public string Deck;
        public bool OverrideStartingCards;
        public int StartingCards;
        #endregion

        public bool OverrideMinimumDealtCards;
        public int MinimumCardsToDeal;

        public bool OverrideCardsPerSpecies;
        public int CardsPerSpecies;
    }
}
